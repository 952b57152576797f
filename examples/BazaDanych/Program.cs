using EF.BazaDanych;

// Arguments: Imię Nazwisko Miasto Ulica NumerDomu — adds that person, then prints everyone stored.
using var baza = new BazaDanychOsób();
if (args.Length >= 5) {
    baza.DodajOsobę(new Osoba {
        Imię = args[0],
        Nazwisko = args[1],
        Adres = new Adres { Miasto = args[2], Ulica = args[3], NumerDomu = int.Parse(args[4]) }
    });
}
foreach (var id in baza.IdentyfikatoryOsób)
    Console.WriteLine(baza[id]);
