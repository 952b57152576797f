using System;
using System.IO;
using EF.BazaDanych;
using Microsoft.Data.Sqlite;
using Xunit;

// Tests change the working directory and the engine's static state: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BazaDanychTests : IDisposable
{
    private readonly string oldDir = Directory.GetCurrentDirectory();
    private readonly string dir = Path.Combine(Path.GetTempPath(), "baza-" + Guid.NewGuid().ToString("N"));

    public BazaDanychTests()
    {
        // BazaDanych.db is relative to the working directory: each test gets a fresh one.
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
    }

    public void Dispose()
    {
        // Pooled connections keep the old directory's file open under the same connection string.
        SqliteConnection.ClearAllPools();
        Directory.SetCurrentDirectory(oldDir);
        Directory.Delete(dir, true);
    }

    private static Osoba Jan() => new Osoba
    {
        Imię = "Jan", Nazwisko = "Kowalski",
        Adres = new Adres { Miasto = "Kraków", Ulica = "Długa", NumerDomu = 5 }
    };

    [Fact]
    public void AddedPersonComesBackWithAddressAndLastsAcrossInstances()
    {
        int id;
        using (var baza = new BazaDanychOsób())
        {
            id = baza.DodajOsobę(Jan());
            Assert.True(id > 0);
            Assert.Equal(new[] { id }, baza.IdentyfikatoryOsób);
        }
        using (var baza = new BazaDanychOsób())
        {
            var osoba = baza.PobierzOsobę(id);
            Assert.Equal("Jan", osoba.Imię);
            Assert.Equal("Kraków", osoba.Adres.Miasto);
            Assert.Equal(osoba, baza[id]);
        }
    }

    [Fact]
    public void ExistingIdIsRefusedAndUnknownIdGivesNull()
    {
        using var baza = new BazaDanychOsób();
        int id = baza.DodajOsobę(Jan());
        var again = Jan();
        again.Id = id;
        Assert.Equal(-1, baza.DodajOsobę(again));
        Assert.Single(baza.IdentyfikatoryOsób);
        Assert.Null(baza.PobierzOsobę(id + 100));
        Assert.Null(baza[id + 100]);
    }
}
