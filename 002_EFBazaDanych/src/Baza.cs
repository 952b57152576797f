/*
 * Wraps one EF Core context per instance, released by Dispose, to read a person with their address
 * loaded, list every stored id and add a person.
 */
using Microsoft.EntityFrameworkCore;

namespace EF.BazaDanych {
    public class BazaDanychOsób : IDisposable {
        private readonly BazaDanychOsóbDbContext _baza = new BazaDanychOsóbDbContext();

        public void Dispose() {
            _baza.Dispose();
        }

        public Osoba PobierzOsobę(int idOsoby) {
            // Returns null when no row has this id.
            return _baza.Osoby.Where(x => x.Id == idOsoby).Include(o => o.Adres).FirstOrDefault();
        }

        public Osoba this[int idOsoby] => PobierzOsobę(idOsoby);

        public int[] IdentyfikatoryOsób => _baza.Osoby.ToList().Select(x => x.Id).ToArray();

        public int DodajOsobę(Osoba osoba) {
            // An id already in the table yields -1 and nothing is saved.
            if(_baza.Osoby.Any(x => x.Id == osoba.Id))
                return -1;

            _baza.Osoby.Add(osoba);
            if (osoba.Adres != null) _baza.Adresy.Add(osoba.Adres);
            _baza.SaveChanges();
            return osoba.Id;
        }
    }
}
