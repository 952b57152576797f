-- The friend list's table (SQLite).
CREATE TABLE tblFriend (
    FriendID INTEGER PRIMARY KEY AUTOINCREMENT,
    FriendName NVARCHAR(50),
    Place NVARCHAR(50),
    Mobile NVARCHAR(20),
    EmailAddress NVARCHAR(50)
);
