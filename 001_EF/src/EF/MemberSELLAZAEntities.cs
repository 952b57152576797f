/*
 * Entity Framework context that takes its connection from a named configuration entry and exposes
 * friend records for querying and saving.
 */
namespace EF 
{ 
public class MemberSELLAZAEntities : System.Data.Entity.DbContext 
{ 
 public MemberSELLAZAEntities() : base("name=MemberSELLAZAEntities") 
 {   } 
 protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder) 
 { 
  // The model comes from connection metadata, so throwing stops Code First from building one.
  throw new System.Data.Entity.Infrastructure.UnintentionalCodeFirstException(); 
 } 
 public virtual System.Data.Entity.DbSet<tblFriend> tblFriends { get; set; } 
} 
} 
