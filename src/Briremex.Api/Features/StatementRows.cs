namespace Briremex.Api.Features;

/// <summary>Jeden řádek výkazu s běžným a minulým obdobím.</summary>
/// <param name="Code">Kód řádku výkazu.</param>
/// <param name="Label">Text řádku.</param>
/// <param name="Current">Částka běžného období.</param>
/// <param name="Previous">Částka minulého období.</param>
/// <param name="Level">Úroveň řádku.</param>
/// <param name="IsTotal">Zda jde o součtový řádek.</param>
public record StatementRow(string Code, string Label, decimal Current, decimal Previous, int Level, bool IsTotal);

/// <summary>Rozvaha k rozvahovému dni.</summary>
/// <param name="AsOf">Rozvahový den aktuálního období.</param>
/// <param name="PreviousAsOf">Rozvahový den minulého období.</param>
/// <param name="Assets">Řádky aktiv.</param>
/// <param name="Liabilities">Řádky pasiv.</param>
/// <param name="Balanced">Zda je rozvaha vyrovnaná.</param>
/// <param name="Difference">Rozdíl aktiv a pasiv.</param>
public record BalanceSheetResult(DateOnly AsOf, DateOnly PreviousAsOf, List<StatementRow> Assets, List<StatementRow> Liabilities, bool Balanced, decimal Difference);

/// <summary>Výkaz zisku a ztráty za období.</summary>
/// <param name="From">Počátek období.</param>
/// <param name="To">Konec období.</param>
/// <param name="Rows">Řádky výkazu.</param>
/// <param name="Revenue">Výnosy celkem.</param>
/// <param name="Costs">Náklady celkem.</param>
/// <param name="Profit">Výsledek hospodaření za období.</param>
public record IncomeStatementResult(DateOnly From, DateOnly To, List<StatementRow> Rows, decimal Revenue, decimal Costs, decimal Profit);

/// <summary>Definice řádku výkazu.</summary>
/// <param name="Key">Jedinečný klíč řádku.</param>
/// <param name="Code">Kód řádku výkazu.</param>
/// <param name="Label">Text řádku.</param>
/// <param name="Side">Strana výkazu.</param>
/// <param name="Pick">Výběr účtů, které do řádku patří.</param>
/// <param name="Credit">Zda se řádek počítá z kreditní strany.</param>
/// <param name="Level">Úroveň řádku.</param>
public record StatementRowDef(string Key, string Code, string Label, string Side, Func<string, SaldoAccounts, bool> Pick, bool Credit, int Level);
