/*
 * Maps account numbers onto rows of a balance sheet and an income statement. Each row holds a key,
 * a code, a label, a section and a predicate over the account number and optional saldo data.
 * Lookups return the first row whose predicate accepts the number, so array order decides any
 * overlap. Numbers starting 0–4 go to balance rows and numbers starting 5–6 go to income rows,
 * while saldo classification can move class-3 numbers between receivables and short-term payables.
 */
namespace Briremex.Api.Features;

public static class StatementCatalog
{
    /// <summary>
    /// True when the number starts with any listed prefix, and false when no prefixes are given.
    /// </summary>
    private static bool In(string n, params string[] p) => p.Any(n.StartsWith);
    /// <summary>
    /// Without saldo data this is false; otherwise it is true only for class-3 numbers marked
    /// receivable and not payable, so a number marked both ways counts as neither. It reads n[0],
    /// so the number must be non-empty.
    /// </summary>
    private static bool Rec(string n, SaldoAccounts? s) => s is not null && n[0] == '3' && s.IsReceivable(n) && !s.IsPayable(n);
    private static bool Pay(string n, SaldoAccounts? s) => s is not null && n[0] == '3' && s.IsPayable(n) && !s.IsReceivable(n);

    /// <summary>
    /// Matches on the key alone, searching assets, then liabilities, then income, and returns null
    /// if no row has that key.
    /// </summary>
    public static StatementRowDef? Find(string key) => Assets.Concat(Liabilities).Concat(Income).FirstOrDefault(r => r.Key == key);
    /// <summary>
    /// Rows are tested in order, assets first, and the first hit wins. Numbers starting 5–9, empty
    /// strings and unmatched numbers such as "043" give null.
    /// </summary>
    public static StatementRowDef? DefaultBalance(string number, SaldoAccounts? saldo)
        => number.Length > 0 && number[0] is >= '0' and <= '4'
            ? Assets.Concat(Liabilities).FirstOrDefault(r => r.Pick(number, saldo))
            : null;
    public static StatementRowDef? DefaultIncome(string number) => number.Length > 0 && number[0] is '5' or '6'
        ? Income.FirstOrDefault(r => r.Pick(number, null))
        : null;

    /// <summary>
    /// The boolean flag is false for every asset and expense row and true for every liability and
    /// revenue row.
    /// </summary>
    public static readonly StatementRowDef[] Assets =
    [
        new("assets:A.I.", "A.I.", "Dlhodobý nehmotný majetok", "assets", (n, s) => In(n, "01", "041", "07"), false, 2),
        new("assets:A.II.", "A.II.", "Dlhodobý hmotný majetok", "assets", (n, s) => In(n, "02", "03", "042", "08"), false, 2),
        new("assets:A.III.", "A.III.", "Dlhodobý finančný majetok", "assets", (n, s) => In(n, "06", "09"), false, 2),
        new("assets:B.I.", "B.I.", "Zásoby", "assets", (n, s) => n[0] == '1', false, 2),
        new("assets:B.II.", "B.II.", "Pohľadávky", "assets", (n, s) => (In(n, "31", "335", "35", "378", "391") || Rec(n, s)) && !Pay(n, s), false, 2),
        new("assets:B.III.", "B.III.", "Finančné účty", "assets", (n, s) => In(n, "21", "22", "25", "26"), false, 2),
        new("assets:C.", "C.", "Časové rozlíšenie", "assets", (n, s) => In(n, "381", "382", "385"), false, 1),
    ];

    public static readonly StatementRowDef[] Liabilities =
    [
        new("liabilities:A.I.", "A.I.", "Základné imanie", "liabilities", (n, s) => In(n, "41"), true, 2),
        new("liabilities:A.II.", "A.II.", "Fondy a výsledok hospodárenia minulých rokov", "liabilities", (n, s) => In(n, "42", "43"), true, 2),
        new("liabilities:B.I.", "B.I.", "Dlhodobé záväzky a úvery", "liabilities", (n, s) => In(n, "46", "47"), true, 2),
        new("liabilities:B.II.", "B.II.", "Krátkodobé záväzky", "liabilities", (n, s) => (n.StartsWith("321") || n.StartsWith("322") || n.StartsWith("324") || n.StartsWith("325") || n.StartsWith("326") || n.StartsWith("33") || n.StartsWith("34") || n.StartsWith("36") || n.StartsWith("37") || Pay(n, s)) && !n.StartsWith("335") && !n.StartsWith("378") && !Rec(n, s), true, 2),
        new("liabilities:B.III.", "B.III.", "Krátkodobé bankové úvery", "liabilities", (n, s) => In(n, "23", "24"), true, 2),
        new("liabilities:B.IV.", "B.IV.", "Rezervy", "liabilities", (n, s) => In(n, "323", "45"), true, 2),
        new("liabilities:C.", "C.", "Časové rozlíšenie", "liabilities", (n, s) => In(n, "383", "384"), true, 1),
    ];

    public static readonly StatementRowDef[] Income =
    [
        new("income:I.", "I.", "Tržby z predaja tovaru", "income", (n, s) => n.StartsWith("604"), true, 1),
        new("income:II.", "II.", "Tržby z predaja vlastných výrobkov a služieb", "income", (n, s) => n.StartsWith("601") || n.StartsWith("602"), true, 1),
        new("income:III.", "III.", "Ostatné výnosy z hospodárskej činnosti", "income", (n, s) => n[0] == '6' && !n.StartsWith("60") && !n.StartsWith("66"), true, 1),
        new("income:A.", "A.", "Náklady vynaložené na obstaranie predaného tovaru", "income", (n, s) => n.StartsWith("504"), false, 1),
        new("income:B.", "B.", "Spotreba materiálu, energie a služby", "income", (n, s) => n.StartsWith("50") && !n.StartsWith("504") || n.StartsWith("51"), false, 1),
        new("income:C.", "C.", "Osobné náklady", "income", (n, s) => n.StartsWith("52"), false, 1),
        new("income:D.", "D.", "Dane a poplatky", "income", (n, s) => n.StartsWith("53"), false, 1),
        new("income:E.", "E.", "Odpisy a opravné položky k dlhodobému majetku", "income", (n, s) => n.StartsWith("55"), false, 1),
        new("income:F.", "F.", "Ostatné náklady na hospodársku činnosť", "income", (n, s) => n.StartsWith("54"), false, 1),
        new("income:IV.", "IV.", "Finančné výnosy", "income", (n, s) => n.StartsWith("66"), true, 1),
        new("income:G.", "G.", "Finančné náklady", "income", (n, s) => n.StartsWith("56"), false, 1),
        new("income:H.", "H.", "Daň z príjmov", "income", (n, s) => n.StartsWith("59"), false, 1),
    ];
}
