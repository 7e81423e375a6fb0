/*
 * Defines the micro-entity (MÚJ) financial statement template: three fixed row lists for
 * balance-sheet assets, balance-sheet liabilities and the income statement, plus an FsTemplate
 * that bundles them with form codes and XSD identifiers. Account rows are built with FsRowDef.Acc
 * from account-number strings, and total rows with FsRowDef.Sum from formulas over row numbers of
 * the same part, written as "a+b" lists or "a..b" ranges. FsTemplate.For(StatementSet.MUJ) returns
 * the Template field, and FsTemplate.Row finds rows by part and number with First. Numbers must
 * therefore stay unique within each list, while the three lists can each reuse numbers such as
 * "01".
 */
namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>Šablóna MÚJ (formuláre Úč MÚJ 1-01/2-01, UZMUJv14).</summary>
public static class UcMuj
{
    /// <summary>
    /// Short aliases for the three parts. Each row passes its part as the first argument, so a row
    /// moved into another list needs its alias changed too.
    /// </summary>
    private const FsPart A = FsPart.Assets, L = FsPart.Liabilities, I = FsPart.Income;

    /// <summary>
    /// Asset rows in form order. The integer after the name follows the mark hierarchy: 0 for the
    /// grand total, 1 for A. and B., 2 for roman-numbered sections and 3 for their numbered items.
    /// Totals nest: row 01 adds 02 and 14, and 02 adds 03, 04 and 09. Many account rows carry a
    /// second account string, for example 072 to 079 and 091 and 093 under row 03, next to the 01x
    /// accounts. Row 01 is FsTemplate.TotalAssetsRow for this set.
    /// </summary>
    public static readonly IReadOnlyList<FsRowDef> Assets =
    [
        FsRowDef.Sum(A, "01", "", "SPOLU MAJETOK", 0, "02+14"),
        FsRowDef.Sum(A, "02", "A.", "Neobežný majetok", 1, "03+04+09"),
        FsRowDef.Acc(A, "03", "A.I.", "Dlhodobý nehmotný majetok", 2, "012 013 014 015 019 01X 041 051", "072 073 074 075 079 07X 091 093"),
        FsRowDef.Sum(A, "04", "A.II.", "Dlhodobý hmotný majetok", 2, "05..08"),
        FsRowDef.Acc(A, "05", "A.II.1.", "Pozemky a stavby", 3, "021 031", "081"),
        FsRowDef.Acc(A, "06", "2.", "Samostatné hnuteľné veci a súbory hnuteľných vecí", 3, "022 023", "082 083"),
        FsRowDef.Acc(A, "07", "3.", "Ostatný dlhodobý hmotný majetok", 3, "025 026 029 02X 032 042 052", "085 086 089 08X 092 094 095"),
        FsRowDef.Acc(A, "08", "4.", "Opravná položka k nadobudnutému majetku", 3, "097", "098"),
        FsRowDef.Sum(A, "09", "A.III.", "Dlhodobý finančný majetok", 2, "10..13"),
        FsRowDef.Acc(A, "10", "A.III.1.", "Podielové cenné papiere", 3, "061 062 063 043 053", "096"),
        FsRowDef.Acc(A, "11", "2.", "Ostatný dlhodobý finančný majetok", 3, "065 066 067 069 06X", ""),
        FsRowDef.Acc(A, "12", "3.", "Účty v bankách s dobou viazanosti dlhšou ako jeden rok", 3, ""),
        FsRowDef.Acc(A, "13", "4.", "Ostatný dlhodobý finančný majetok so zostatkovou dobou splatnosti najviac jeden rok", 3, ""),
        FsRowDef.Sum(A, "14", "B.", "Obežný majetok", 1, "15+16+17+21"),
        FsRowDef.Acc(A, "15", "B.I.", "Zásoby", 2, "112 119 11X 121 122 123 124 12X 132 133 13X 139", "191 192 193 194 195 196 19X"),
        FsRowDef.Acc(A, "16", "B.II.", "Dlhodobé pohľadávky", 2, ""),
        FsRowDef.Sum(A, "17", "B.III.", "Krátkodobé pohľadávky", 2, "18..20"),
        FsRowDef.Acc(A, "18", "B.III.1.", "Pohľadávky z obchodného styku", 3, "311 312 313 314 315 316 31X", "391"),
        FsRowDef.Acc(A, "19", "2.", "Sociálne poistenie, daňové pohľadávky a dotácie", 3, "336 341 342 343 345 346 347 34X"),
        FsRowDef.Acc(A, "20", "3.", "Ostatné pohľadávky", 3, "335 33X 351 354 355 358 35X 371 373 374 375 376 378 381 382 385 395 397 398 39X"),
        FsRowDef.Sum(A, "21", "B.IV.", "Finančný majetok", 2, "22+23"),
        FsRowDef.Acc(A, "22", "B.IV.1.", "Peniaze a účty v bankách", 3, "211 213 21X 221 22X 261"),
        FsRowDef.Acc(A, "23", "2.", "Ostatné finančné účty", 3, "251 252 253 256 257 25X 259", "291 29X"),
    ];

    /// <summary>
    /// Liability and equity rows, with row 24 as FsTemplate.TotalLiabilitiesRow. Several accounts
    /// are listed here and among the assets as well. Account 221 is in row 44 and in asset row 22.
    /// Account 336 and the 34x tax accounts are in rows 40 and 41 and in asset row 19. Accounts
    /// 373, 395, 397, 398 and 39X are in row 42 and in asset row 20. Row 33, named by
    /// FsTemplate.ProfitRowBalance, is a Sum with two expressions: the assets total 01 first, then
    /// equity rows 26 to 32 together with liabilities row 34. It is therefore derived from the
    /// other balance-sheet rows, not from accounts.
    /// </summary>
    public static readonly IReadOnlyList<FsRowDef> Liabilities =
    [
        FsRowDef.Sum(L, "24", "", "SPOLU VLASTNÉ IMANIE A ZÁVÄZKY", 0, "25+34"),
        FsRowDef.Sum(L, "25", "A.", "Vlastné imanie", 1, "26+29+30+31+32+33"),
        FsRowDef.Sum(L, "26", "A.I.", "Základné imanie", 2, "27+28"),
        FsRowDef.Acc(L, "27", "A.I.1.", "Základné imanie a zmeny základného imania", 3, "411 419 491"),
        FsRowDef.Acc(L, "28", "2.", "Pohľadávky za upísané vlastné imanie", 3, "353"),
        FsRowDef.Acc(L, "29", "A.II.", "Kapitálové fondy", 2, "412 413 417 418 41X"),
        FsRowDef.Acc(L, "30", "A.III.", "Fondy zo zisku", 2, "421 422 423 427 42X"),
        FsRowDef.Acc(L, "31", "A.IV.", "Oceňovacie rozdiely", 2, "414 415 416"),
        FsRowDef.Acc(L, "32", "A.V.", "Nerozdelený zisk alebo neuhradená strata minulých rokov", 2, "428 429 431"),
        FsRowDef.Sum(L, "33", "A.VI.", "Výsledok hospodárenia za účtovné obdobie po zdanení", 2, "01", "26+29+30+31+32+34"),
        FsRowDef.Sum(L, "34", "B.", "Záväzky", 1, "35+36+37+38+43+44+45"),
        FsRowDef.Acc(L, "35", "B.I.", "Dlhodobé záväzky okrem rezerv a úverov", 2, "471 472 473 474 475 476 478 479 47X 255"),
        FsRowDef.Acc(L, "36", "B.II.", "Dlhodobé rezervy", 2, "451 459 45X"),
        FsRowDef.Acc(L, "37", "B.III.", "Dlhodobé bankové úvery", 2, "461 46X"),
        FsRowDef.Sum(L, "38", "B.IV.", "Krátkodobé záväzky okrem rezerv, úverov a výpomoci", 2, "39..42"),
        FsRowDef.Acc(L, "39", "B.IV.1.", "Krátkodobé záväzky z obchodného styku", 3, "316 321 322 324 325 326 32X"),
        FsRowDef.Acc(L, "40", "2.", "Záväzky voči zamestnancom a zo sociálneho poistenia", 3, "331 333 336 33X"),
        FsRowDef.Acc(L, "41", "3.", "Daňové záväzky a dotácie", 3, "341 342 343 345 346 347 34X"),
        FsRowDef.Acc(L, "42", "4.", "Ostatné krátkodobé záväzky", 3, "361 364 365 366 367 368 36X 372 373 377 379 37X 383 384 395 397 398 39X"),
        FsRowDef.Acc(L, "43", "B.V.", "Krátkodobé rezervy", 2, "323"),
        FsRowDef.Acc(L, "44", "B.VI.", "Bežné bankové úvery", 2, "221 231 232 23X"),
        FsRowDef.Acc(L, "45", "B.VII.", "Krátkodobé finančné výpomoci", 2, "241 249 24X"),
    ];

    /// <summary>
    /// Income statement rows. A range such as 02..07 for row 01 spans exactly the rows 02 to 07
    /// that are listed under it. Result rows take two expressions. Row 18 pairs the revenue total
    /// 01 with the cost total 08, and row 34 pairs 20 with 27. Row 38, named by
    /// FsTemplate.ProfitRowIncome, pairs the pre-tax result 35 with tax and profit-share rows
    /// 36+37. Row 19 uses the same two-expression form but sits outside this chain: no other row in
    /// the list refers to it. Rows 07 and 17 end with the broad entries 6XX and 5XX.
    /// </summary>
    public static readonly IReadOnlyList<FsRowDef> Income =
    [
        FsRowDef.Sum(I, "01", "*", "Výnosy z hospodárskej činnosti spolu", 1, "02..07"),
        FsRowDef.Acc(I, "02", "I.", "Tržby z predaja tovaru", 2, "604 607"),
        FsRowDef.Acc(I, "03", "II.", "Tržby z predaja vlastných výrobkov a služieb", 2, "601 602 606 60X"),
        FsRowDef.Acc(I, "04", "III.", "Zmena stavu vnútroorganizačných zásob (+/-)", 2, "61X"),
        FsRowDef.Acc(I, "05", "IV.", "Aktivácia", 2, "62X"),
        FsRowDef.Acc(I, "06", "V.", "Tržby z predaja dlhodobého nehmotného majetku, dlhodobého hmotného majetku a materiálu", 2, "641 642"),
        FsRowDef.Acc(I, "07", "VI.", "Ostatné výnosy z hospodárskej činnosti", 2, "644 645 646 648 655 657 64X 65X 6XX"),
        FsRowDef.Sum(I, "08", "*", "Náklady na hospodársku činnosť spolu", 1, "09..17"),
        FsRowDef.Acc(I, "09", "A.", "Náklady vynaložené na obstaranie predaného tovaru", 2, "504 507"),
        FsRowDef.Acc(I, "10", "B.", "Spotreba materiálu, energie a ostatných neskladovateľných dodávok", 2, "501 502 503 505 50X"),
        FsRowDef.Acc(I, "11", "C.", "Služby", 2, "51X"),
        FsRowDef.Acc(I, "12", "D.", "Osobné náklady", 2, "52X"),
        FsRowDef.Acc(I, "13", "E.", "Dane a poplatky", 2, "53X"),
        FsRowDef.Acc(I, "14", "F.", "Odpisy a opravné položky k dlhodobému nehmotnému majetku a dlhodobému hmotnému majetku", 2, "551 553"),
        FsRowDef.Acc(I, "15", "G.", "Zostatková cena predaného dlhodobého majetku a predaného materiálu", 2, "541 542"),
        FsRowDef.Acc(I, "16", "H.", "Opravné položky k pohľadávkam (+/-)", 2, "547"),
        FsRowDef.Acc(I, "17", "I.", "Ostatné náklady na hospodársku činnosť", 2, "543 544 545 546 548 549 555 557 54X 55X 5XX"),
        FsRowDef.Sum(I, "18", "**", "Výsledok hospodárenia z hospodárskej činnosti (+/-)", 0, "01", "08"),
        FsRowDef.Sum(I, "19", "*", "Pridaná hodnota", 0, "02+03+04+05", "09+10+11"),
        FsRowDef.Sum(I, "20", "*", "Výnosy z finančnej činnosti spolu", 1, "21..26"),
        FsRowDef.Acc(I, "21", "VII.", "Tržby z predaja cenných papierov a podielov", 2, "661"),
        FsRowDef.Acc(I, "22", "VIII.", "Výnosy z dlhodobého finančného majetku", 2, "665"),
        FsRowDef.Acc(I, "23", "IX.", "Výnosy z krátkodobého finančného majetku", 2, "666"),
        FsRowDef.Acc(I, "24", "X.", "Výnosové úroky", 2, "662"),
        FsRowDef.Acc(I, "25", "XI.", "Kurzové zisky", 2, "663"),
        FsRowDef.Acc(I, "26", "XII.", "Ostatné výnosy z finančnej činnosti", 2, "664 667 668 66X"),
        FsRowDef.Sum(I, "27", "*", "Náklady na finančnú činnosť spolu", 1, "28..33"),
        FsRowDef.Acc(I, "28", "J.", "Predané cenné papiere a podiely", 2, "561"),
        FsRowDef.Acc(I, "29", "K.", "Náklady na krátkodobý finančný majetok", 2, "566"),
        FsRowDef.Acc(I, "30", "L.", "Opravné položky k finančnému majetku (+/-)", 2, "565"),
        FsRowDef.Acc(I, "31", "M.", "Nákladové úroky", 2, "562"),
        FsRowDef.Acc(I, "32", "N.", "Kurzové straty", 2, "563"),
        FsRowDef.Acc(I, "33", "O.", "Ostatné náklady na finančnú činnosť", 2, "564 567 568 569 56X"),
        FsRowDef.Sum(I, "34", "**", "Výsledok hospodárenia z finančnej činnosti (+/-)", 0, "20", "27"),
        FsRowDef.Sum(I, "35", "**", "Výsledok hospodárenia za účtovné obdobie pred zdanením (+/-)", 0, "18+34"),
        FsRowDef.Acc(I, "36", "P.", "Daň z príjmov", 2, "591 592 595 59X"),
        FsRowDef.Acc(I, "37", "Q.", "Prevod podielov na výsledku hospodárenia spoločníkom (+/-)", 2, "596"),
        FsRowDef.Sum(I, "38", "***", "Výsledok hospodárenia za účtovné obdobie po zdanení (+/-)", 0, "35", "36+37"),
    ];

    /// <summary>
    /// Arguments follow FsTemplate's parameter order: set, balance form, income form, form code,
    /// XSD type, XSD version. Static fields initialize in textual order, so this field must stay
    /// below Assets, Liabilities and Income. If it were placed above them, it would capture null
    /// lists.
    /// </summary>
    public static readonly FsTemplate Template = new(StatementSet.MUJ, "Úč MÚJ 1-01", "Úč MÚJ 2-01", "UZMUJv14", "uz-muj", "uzmuj_2014", Assets, Liabilities, Income);
}
