/*
 * Defines the person and address entities and the EF Core context that stores them in the SQLite
 * file BazaDanych.db. Equality and hashing compare every field, including the nested address.
 * Creating a context creates the database and its tables if they are missing.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace EF.BazaDanych {
    /// <summary>
    /// EF Core maps the Adres reference as an optional foreign key to a row in the address table.
    /// </summary>
    public class Osoba {
        [Key]
        public int Id { get; set; }
        public string Imię { get; set; }
        public string Nazwisko { get; set; }
        public int? NumerTelefonu { get; set; }
        public Adres Adres { get; set; }

        public override bool Equals(object obj) {
            // Adres is compared with the static object.Equals, so two null addresses match and a
            // non-null one is compared through Adres.Equals.
            return obj is Osoba osoba &&
                   Id == osoba.Id &&
                   Imię == osoba.Imię &&
                   Nazwisko == osoba.Nazwisko &&
                   NumerTelefonu == osoba.NumerTelefonu &&
                   Equals(Adres, osoba.Adres);
        }

        public override string ToString() {
            return "Osoba(Id=" + Id +
                   ",Imię=" + Imię +
                   ",Nazwisko=" + Nazwisko +
                   ",NumerTelefonu=" + NumerTelefonu +
                   ",Adres=" + Adres +
                   ")";
        }

        public override int GetHashCode() {
            // Combines the same five fields that Equals compares, so equal objects get equal
            // hashes.
            return HashCode.Combine(Id, Imię, Nazwisko, NumerTelefonu, Adres);
        }
    }

    public class Adres { // Klasa w przeciwieństwie do rekordu Pythona aby miała właściwość Id i móc być w bazie danych
        [Key]
        public int Id { get; set; }
        public string Miasto { get; set; }
        public string Ulica { get; set; }
        public int NumerDomu { get; set; }
        public int? NumerMieszkania { get; set; }

        public override bool Equals(object obj) {
            return obj is Adres adres &&
                   Id == adres.Id &&
                   Miasto == adres.Miasto &&
                   Ulica == adres.Ulica &&
                   NumerDomu == adres.NumerDomu &&
                   NumerMieszkania == adres.NumerMieszkania;
        }

        public override int GetHashCode() {
            return HashCode.Combine(Id, Miasto, Ulica, NumerDomu, NumerMieszkania);
        }

        public override string ToString() {
            return "Adres(Id=" + Id +
                   ",Miasto=" + Miasto +
                   ",Ulica=" + Ulica +
                   ",NumerDomu=" + NumerDomu +
                   ",NumerMieszkania=" + NumerMieszkania +
                   ")";
        }
    }

    internal class BazaDanychOsóbDbContext : DbContext {
        public DbSet<Osoba> Osoby { get; set; }
        public DbSet<Adres> Adresy { get; set; }

        public BazaDanychOsóbDbContext() {
            // Runs on every construction, so the first context creates the file and schema; an
            // existing file is left unchanged even if the model has changed.
            Database.EnsureCreated();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
            optionsBuilder.UseSqlite("Data Source=BazaDanych.db");
        }
    }
}
