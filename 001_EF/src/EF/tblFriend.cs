/*
 * One friend record: an integer ID plus name, place, mobile and email strings.
 */
namespace EF 
{ 
public class tblFriend 
{ 
 public int FriendID { get; set; } 
 public string FriendName { get; set; } 
 public string Place { get; set; } 
 public string Mobile { get; set; } 
 public string EmailAddress { get; set; } 
}
}
