/*
 * Runs one Entity Framework test against a SQLite file in a fresh temporary folder, and skips it
 * on processes that are not x64. The test first registers the SQLite provider factories and points
 * the process-wide DataDirectory at that folder. It then creates the friend table from
 * tblFriend.sql beside the test binaries, saves two rows through one context and reads them back
 * through a second one.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EF;
using Xunit;

/// <summary>System.Data.SQLite.Core ships its native library for x64 only.</summary>
public sealed class X64FactAttribute : FactAttribute
{
    public X64FactAttribute()
    {
        // Setting Skip makes xUnit report the test as skipped instead of running it.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            Skip = "System.Data.SQLite.Core has no native library for " + RuntimeInformation.ProcessArchitecture;
    }
}

public class FriendListTests : IDisposable
{
    // DataDirectory is process-wide: Microsoft.Data.Sqlite resolves relative paths against it too.
    private readonly string dir = Path.Combine(Path.GetTempPath(), "friends-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // DataDirectory stays set for the whole process, so it is cleared here before later tests
        // resolve relative database paths.
        AppDomain.CurrentDomain.SetData("DataDirectory", null);
        Directory.Delete(dir, true);
    }

    [X64Fact]
    public void FriendsAreSavedAndReadBackInANewContext()
    {
        // Adds both factories under these invariant names to the process-wide DbProviderFactories
        // table, so that later lookups by those names succeed.
        DbProviderFactories.RegisterFactory("System.Data.SQLite", SQLiteFactory.Instance);
        DbProviderFactories.RegisterFactory("System.Data.SQLite.EF6", System.Data.SQLite.EF6.SQLiteProviderFactory.Instance);
        Directory.CreateDirectory(dir);
        AppDomain.CurrentDomain.SetData("DataDirectory", dir);
        // The table has to exist in dir's MemberSELLAZA.db before any context opens the database.
        using (var connection = new SQLiteConnection("data source=" + Path.Combine(dir, "MemberSELLAZA.db")))
        {
            connection.Open();
            using var create = new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tblFriend.sql")), connection);
            create.ExecuteNonQuery();
        }

        using (var db = new MemberSELLAZAEntities())
        {
            db.tblFriends.Add(new tblFriend { FriendName = "Zofia", Place = "Kraków", Mobile = "123", EmailAddress = "z@example.com" });
            db.tblFriends.Add(new tblFriend { FriendName = "Adam", Place = "Gdańsk", Mobile = "456" });
            Assert.Equal(2, db.SaveChanges());
        }
        using (var db = new MemberSELLAZAEntities())
        {
            // Both rows have a Mobile value, so the filter keeps both of them.
            var friends = db.tblFriends.Where(f => f.Mobile != null).OrderBy(f => f.FriendName).ToList();
            Assert.Equal(new[] { "Adam", "Zofia" }, friends.Select(f => f.FriendName));
            // Zofia, added first, is expected to get ID 1 and Adam ID 2, so ordering by name gives
            // IDs 2 and 1.
            Assert.Equal(new[] { 2, 1 }, friends.Select(f => f.FriendID));
            Assert.Equal("z@example.com", friends[1].EmailAddress);
        }
    }
}
