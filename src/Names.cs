/// <summary>
/// Members are numbered implicitly from 0 in declaration order, so the first is 0, the second 1,
/// and the last holds the highest value, one less than the member count. No value is set
/// explicitly, so inserting, removing or reordering a member shifts every later value, and anything
/// stored or chosen as an integer would then map to a different member. The trailing comma after
/// the last member is legal and changes nothing.
/// </summary>
public enum Names
{
    Vidura, Wila, Finrod, Vaemond, Dranreb, Balzarina, Petruchio, Fridli, Parwiz, Siward, Sophus, Gert, Dudu,
    Caspian, Everest, Fisher, Montgomery, Cordelia, Denzel, Vaughn, Arrow, Wynn, Junter, Baihinsar,
     Burlig, Uidar, Kumakhan, Oldater, Alchibat, Yasun, Shiren, Kugis,
     Bigudar, Uiluun, Anagar, Terjam, Kokoder, Ketla, Nalugh, Odsar, Torbun,
    Jeril, Boradam, Toghbechi, Subeg, Ligmuge, Borsakha, Galdu, Kuzhdus, Massen, Chukhai, Tungchir, Khuluku, Dortai, Arkmal, Nogetei,
    Darolie, Kuzhsakha, Daiso, Kuttar, Savech, Tarasai, Turagh, Chitar, Thondas, Fonaer,
    Halozac, Ozedor, Ghidhol, Zanuc, Eles, Kerthyartac, Tebios, Methyes, Zantac, Harhac,
    Abazus, Nifnira, Anneco, Mosova, Ahhishi, Hinvida, Siarradahhe, Irolnye, Rottimme,
    Urur, Enki, Amare, Shubure, Sabum, Shulgi, Sagil, Ibbi,
    Paul, Greg, Jack, Torrid, Wash, Dewdrop, Gale, Brine, Rocky, Jewel, Umber, Gush, Seethe, Jumbo, Rohan, Buck, Ayalon, Roe,
    Boubou, Melrose, Daisy, Ivy, Ashley, Devin, Forest, Aspen, Dancer, Spruce, Woody, Ray, Grace, Hymn, Aphra, Febo, Haritz, Lisipo, Damokles, Tomas,
    Oskarbi, Egoitz, Babil, Lontzi, Axular, Akize, Urtsin, Blas, Aulo, Eladi, Zigor, Balendin, Murtuts, Esther, Mira, Mirari, Leire,
    Gari, Silbestre, Epimeteo, Karon, Arato, Paskal, Eamon, Prema, Meztli, Ivan, Inga, Kleisthenes, Luis, Banele, Armo, Wambdi, Edita,
    Raj, Lugaid, Rokuro,
}
