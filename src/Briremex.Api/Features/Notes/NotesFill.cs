/*
 * Fills year-end notes items from ledger balances and turnover, company settings, employee
 * records, open invoices and the previous year's saved note. FillAsync is the entry point and
 * dispatches on the template key. Three keys are filled without touching the ledger and return
 * early. Every other key first loads closing balances for this year-end and the prior year-end,
 * plus debit/credit turnover for both calendar years, then builds labelled current/previous rows
 * from account-number prefixes. Asset, provision and equity schedules are written by their own
 * helpers with their own columns; plain lists go through SetRows, and the output lands in the
 * item's Text or RowsJson.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Notes;

/// <summary>Notes items that can be filled from the accounting ledger.</summary>
public static class NotesFill
{
    /// <summary>
    /// One output line of a two-column note: Current is this year's figure and Previous is last
    /// year's, both in the sign the note shows rather than the raw ledger sign.
    /// </summary>
    private record Row(string Label, decimal Current, decimal Previous);

    /// <summary>Net profit/loss from account balances: revenue (6xx, credit balances)
    /// minus expenses (5xx).</summary>
    private static decimal Profit(Dictionary<string, decimal> b)
        => Money.R2(b.Where(k => k.Key[0] == '6').Sum(k => -k.Value)
                    - b.Where(k => k.Key[0] == '5').Sum(k => k.Value));

    /// <summary>
    /// Unrecognised legal-form codes, including any not listed here, fall through to the company
    /// label.
    /// </summary>
    private static string LegalFormLabel(string f) => f switch
    {
        "szco"   => "Fyzická osoba – podnikateľ",
        "nezisk" => "Nezisková organizácia",
        _        => "Spoločnosť s ručením obmedzeným / obchodná spoločnosť",
    };

    /// <summary>Debit/credit turnover per account for posted entries in a date span.</summary>
    private static async Task<Dictionary<string, (decimal Debit, decimal Credit)>> Moves(
        AppDbContext db, DateOnly from, DateOnly to)
    {
        // The join attaches each line's entry date and period, so filtering happens on the entry.
        // Only entries with Period == Normal inside the inclusive date range are kept. The rows
        // are materialised before aggregation, so summing runs in memory.
        var rows = await db.JournalLines
            .Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id,
                (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
            .Where(x => x.Date >= from && x.Date <= to && x.Period == JournalPeriod.Normal)
            .ToListAsync();
        // Keyed by account number; each value is that account's total debit and total credit over
        // the span.
        var m = new Dictionary<string, (decimal Debit, decimal Credit)>();
        foreach (var r in rows)
        {
            // On an account's first line, GetValueOrDefault returns the default tuple (0, 0), so
            // there is no separate initialisation branch. Example: lines (100, 0) then (0, 40) on
            // one account give (100, 40).
            var p = m.GetValueOrDefault(r.AccountNumber);
            m[r.AccountNumber] = (p.Debit + r.Debit, p.Credit + r.Credit);
        }
        // Accounts with no lines in the span are absent rather than present with zeros; the sum
        // helpers treat absence as contributing nothing.
        return m;
    }

    /// <summary>Issued, uncancelled documents with a nonzero outstanding balance as of
    /// <paramref name="asOf"/> — receivables (sales) or payables (purchases). Returns
    /// (not-yet-due, overdue) in EUR at the documents' effective rates.</summary>
    private static async Task<(decimal NotDue, decimal Overdue)> OpenDocs(
        AppDbContext db, DateOnly asOf, bool receivable)
    {
        // Direction decides the document type: issued invoices for receivables, received invoices
        // for payables.
        var type = receivable ? DocumentType.IssuedInvoice : DocumentType.ReceivedInvoice;
        // Payments are loaded eagerly because the open amount is computed in memory. Drafts,
        // cancelled documents and documents issued after asOf are excluded, so the same call can
        // reconstruct the prior year-end position.
        var docs = await db.Documents.Include(d => d.Payments)
            .Where(d => d.Type == type
                        && d.Status != DocumentStatus.Cancelled
                        && d.Status != DocumentStatus.Draft
                        && d.IssueDate <= asOf)
            .ToListAsync();
        // Running totals in EUR, split by whether the due date had passed on asOf.
        decimal notDue = 0, overdue = 0;
        foreach (var d in docs)
        {
            // Payments dated after asOf are ignored, so a document paid in January still counts as
            // open at the previous 31 December.
            var paid = d.Payments.Where(p => p.Date <= asOf).Sum(p => p.Amount);
            // The unpaid remainder is converted with the rate DocumentService.EffectiveRate
            // returns for this document on asOf. Example: gross 1000, paid 400 before asOf, so 600
            // is converted.
            var open = Money.ToEur(d.TotalGross - paid, d.Currency, DocumentService.EffectiveRate(d, asOf));
            // Skips fully paid documents, overpaid ones (a negative remainder) and tiny leftovers
            // of at most 0.004 after conversion.
            if (open <= 0.004m) continue;
            // A document counts as overdue only if its due date is strictly before asOf. A
            // document due on asOf itself, or one with no due date, counts as not yet due.
            if (d.DueDate is { } due && due < asOf) overdue += open;
            else notDue += open;
        }
        // The totals are passed through Money.R2 once at the end rather than per document.
        return (Money.R2(notDue), Money.R2(overdue));
    }

    /// <summary>Previous-period cell values from the saved note of year-1
    /// (matched by template key). Empty when no prior note exists.</summary>
    private static async Task<List<Dictionary<string, System.Text.Json.JsonElement>>> PreviousRowsAsync(
        AppDbContext db, int year, string key)
    {
        // Takes the first saved notes document for the preceding year, together with its items. If
        // none exists, prev is null and the null-conditional chain below passes null on.
        var prev = await db.NotesDocuments.Include(d => d.Items)
            .FirstOrDefaultAsync(d => d.Year == year - 1);
        // Items are matched by template key, so previous values follow the item rather than its
        // position in the note.
        var item = prev?.Items.FirstOrDefault(i => i.Key == key);
        // The raw JSON of the matching item is handed to NotesEndpoints.Rows; the parsed rows keep
        // the property names written by SetRows.
        return NotesEndpoints.Rows(item?.RowsJson);
    }

    /// <summary>
    /// Reads the "current" cell of row index from last year's rows, so last year's current value
    /// becomes this year's previous value. An index past the end, a missing cell or a non-numeric
    /// cell yields 0. Example: rows [{current: 12}] gives 12 for index 0 and 0 for index 1.
    /// </summary>
    private static decimal Prev(List<Dictionary<string, System.Text.Json.JsonElement>> rows, int index)
        => rows.Count > index && rows[index].TryGetValue("current", out var v) && v.ValueKind == System.Text.Json.JsonValueKind.Number
            ? v.GetDecimal() : 0;

    /// <summary>
    /// Writes the standard label/current/previous row shape. The keys "label", "current" and
    /// "previous" must stay in step with what Prev reads back next year.
    /// </summary>
    private static void SetRows(NotesItem it, List<Row> rows, NotesTemplateItem tpl)
    {
        // An empty list is stored as null rather than an empty JSON array.
        it.RowsJson = rows.Count == 0 ? null : System.Text.Json.JsonSerializer.Serialize(
            rows.Select(r => new Dictionary<string, object>
            {
                ["label"] = r.Label, ["current"] = r.Current, ["previous"] = r.Previous,
            }),
            new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));
    }

    /// <summary>
    /// Mutates the passed NotesItem in place and saves nothing; persisting the item is the caller's
    /// job. Any key not handled by either switch throws before the item is touched.
    /// </summary>
    public static async Task FillAsync(AppDbContext db, Company company, int year,
        NotesTemplateItem tpl, NotesItem it)
    {
        // Both year-ends are balance cut-off dates: year is the reporting year and the previous
        // column uses the prior calendar year. Example: year 2024 gives 2024-12-31 and 2023-12-31.
        var to = new DateOnly(year, 12, 31);
        var prevTo = new DateOnly(year - 1, 12, 31);
        var from = new DateOnly(year, 1, 1);
        // This first switch handles the items that need no ledger data. Each case returns, so the
        // balance and turnover loads below run only for ledger-based keys.
        switch (tpl.Key)
        {
            case "company":
                // Builds a multi-line text block from company master data. The VAT line is added
                // only when IcDph is not null. The founding and registration dates are left as
                // blank placeholders for the user to complete.
                it.Text = $"Obchodné meno: {company.Name}\nSídlo: {company.Street}, {company.Zip} {company.City}"
                          + $"\nIČO: {company.Ico}\nDIČ: {company.Dic}"
                          + (company.IcDph is null ? "" : $"\nIČ DPH: {company.IcDph}")
                          + $"\nPrávna forma: {LegalFormLabel(company.LegalForm)}"
                          + "\nDátum založenia: ____________    Dátum vzniku (zápis do registra): ____________";
                return;
            // When SkNace is empty or whitespace, the text carries a placeholder and a prompt to
            // fill the field in company settings.
            case "activity":
                it.Text = string.IsNullOrWhiteSpace(company.SkNace)
                    ? "Hlavná činnosť podľa SK NACE: ____________ (doplňte v nastavení firmy – pole SK NACE)."
                    : $"Hlavná činnosť podľa SK NACE: {company.SkNace}.";
                return;
            case "employees":
            {
                // Counts employees flagged active at the time of the call, not as of the reporting
                // date. The same count is used for both headcount rows.
                var count = await db.Employees.CountAsync(e => e.IsActive);
                // Loads last year's rows of this same item so the previous column can be carried
                // forward by position.
                var previous = await PreviousRowsAsync(db, year, tpl.Key);
                // Goes straight to SetRows without the zero-row filter used further down, so all
                // three rows are always present. Row order must match the indices passed to Prev.
                SetRows(it, new List<Row>
                {
                    new("Priemerný prepočítaný počet zamestnancov", count, Prev(previous, 0)),
                    new("Stav zamestnancov ku dňu, ku ktorému sa zostavuje účtovná závierka", count, Prev(previous, 1)),
                    new("z toho počet vedúcich zamestnancov", 0, Prev(previous, 2)),
                }, tpl);
                return;
            }
        }

        // Closing balances as returned by StatementEndpoints.Balances for each year-end. They
        // appear to be signed debit-positive, since Profit and the credit helpers negate
        // credit-side accounts.
        var cur = await StatementEndpoints.Balances(db, to);
        var prev = await StatementEndpoints.Balances(db, prevTo);
        // Turnover is limited to the calendar year of each column, unlike the balances.
        var curMoves = await Moves(db, from, to);
        var prevMoves = await Moves(db, new DateOnly(year - 1, 1, 1), prevTo);

        // Shows debit-side balances as they stand, for both years, over the accounts pick selects.
        Row DebitRow(string label, Func<string, bool> pick)
            => new(label, BalanceSum(cur, pick, false), BalanceSum(prev, pick, false));
        // Negates the balances, so a credit balance of -5000 on an equity account shows as 5000.
        Row CreditRow(string label, Func<string, bool> pick)
            => new(label, BalanceSum(cur, pick, true), BalanceSum(prev, pick, true));
        // Net turnover for each year: debit minus credit by default, or credit minus debit when
        // credit is true, as used for revenue.
        Row Flow(string label, Func<string, bool> pick, bool credit = false)
            => new(label, TurnoverSum(curMoves, pick, credit), TurnoverSum(prevMoves, pick, credit));
        // Selects 34-prefixed accounts with a positive (debit) balance in the given dictionary.
        // Because each year is tested against its own balances, one tax account can be a
        // receivable in one column and a payable in the other.
        Func<string, bool> TaxReceivable(Dictionary<string, decimal> b) => n => n.StartsWith("34") && b.GetValueOrDefault(n) > 0;
        // The counterpart of TaxReceivable: 34-prefixed accounts with a negative balance, which
        // are reported through the credit-sign path. Example: a balance of -250 is picked and
        // shown as 250.
        Func<string, bool> TaxPayable(Dictionary<string, decimal> b) => n => n.StartsWith("34") && b.GetValueOrDefault(n) < 0;

        List<Row> rows;
        // Cases that write schedules return directly. Cases that assign rows break to the shared
        // zero-row filter and SetRows at the end.
        switch (tpl.Key)
        {
            // Each tuple pairs asset accounts with their accumulated amortisation accounts.
            // Additions, disposals and closing are computed from the asset side only.
            case "dnm": SetMovement(it, tpl, prev, cur, curMoves, new[]
            {
                ("Aktivované náklady na vývoj", Prefix("012"), Prefix("072")),
                ("Softvér", Prefix("013"), Prefix("073")),
                ("Oceniteľné práva", Prefix("014"), Prefix("074")),
                ("Goodwill", Prefix("015"), Prefix("075")),
                ("Ostatný dlhodobý nehmotný majetok", Prefix("019"), Prefix("079")),
                ("Obstarávaný dlhodobý nehmotný majetok", Prefix("041"), Prefix("093")),
                ("Poskytnuté preddavky na DNM", Prefix("051"), Prefix("095")),
            }); return;
            // Land and artworks split one prefix: land takes 092 except 092.9, and artworks take
            // 092.9. That keeps the two rows disjoint.
            case "dhm": SetMovement(it, tpl, prev, cur, curMoves, new[]
            {
                ("Pozemky", Prefix("031"), new Func<string, bool>(n => n.StartsWith("092") && !n.StartsWith("092.9"))),
                ("Stavby", Prefix("021"), Prefix("081")),
                ("Samostatné hnuteľné veci a súbory hnuteľných vecí", Prefix("022"), Prefix("082")),
                ("Pestovateľské celky trvalých porastov", Prefix("025"), Prefix("085")),
                ("Základné stádo a ťažné zvieratá", Prefix("026"), Prefix("086")),
                ("Ostatný dlhodobý hmotný majetok", Prefix("029"), Prefix("089")),
                ("Umelecké diela a zbierky", Prefix("032"), Prefix("092.9")),
                ("Obstarávaný dlhodobý hmotný majetok", Prefix("042"), Prefix("094")),
                ("Poskytnuté preddavky na DHM", Prefix("052"), Prefix("095")),
            }); return;
            // Financial investments are shown as debit balances only.
            case "dfm": rows = new List<Row>
            {
                DebitRow("Podielové cenné papiere a podiely v dcérskej účtovnej jednotke", Prefix("061")),
                DebitRow("Podielové cenné papiere a podiely v spoločnosti s podstatným vplyvom", Prefix("062")),
                DebitRow("Realizovateľné cenné papiere a podiely", Prefix("063")),
                DebitRow("Dlhové cenné papiere držané do splatnosti", Prefix("065")),
                DebitRow("Pôžičky prepojeným účtovným jednotkám", Prefix("066")),
                DebitRow("Ostatné pôžičky", Prefix("067")),
                DebitRow("Ostatný dlhodobý finančný majetok", Prefix("069")),
                DebitRow("Obstarávaný dlhodobý finančný majetok", Prefix("043")),
            }; break;
            // Inventory groups merge several related accounts per row. Advances are picked by the
            // sub-account prefixes 314.1 and 314.9.
            case "stock": rows = new List<Row>
            {
                DebitRow("Materiál", Prefix("111", "112", "119")),
                DebitRow("Nedokončená výroba a polotovary", Prefix("121", "122")),
                DebitRow("Výrobky", Prefix("123")),
                DebitRow("Zvieratá", Prefix("124")),
                DebitRow("Tovar", Prefix("131", "132", "139")),
                DebitRow("Poskytnuté preddavky na zásoby", Prefix("314.1", "314.9")),
            }; break;
            // Trade receivables come from open issued invoices rather than ledger balances, so
            // both columns depend on document due dates and payment dates.
            case "receivables":
            {
                // The previous column reruns the document query at the prior year-end, and ignores
                // payments made after that date.
                var (docNotDue, docOverdue) = await OpenDocs(db, to, true);
                var (docNotDueP, docOverdueP) = await OpenDocs(db, prevTo, true);
                // Rows with zero in both columns are dropped at the end, so an empty category does
                // not appear.
                rows = new List<Row>
                {
                    new("Pohľadávky z obchodného styku do lehoty splatnosti", docNotDue, docNotDueP),
                    new("Pohľadávky z obchodného styku po lehote splatnosti", docOverdue, docOverdueP),
                    DebitRow("Poskytnuté preddavky", Prefix("314")),
                    DebitRow("Pohľadávky voči zamestnancom a spoločníkom", Prefix("335", "355")),
                    new("Daňové pohľadávky a dotácie", BalanceSum(cur, TaxReceivable(cur), false), BalanceSum(prev, TaxReceivable(prev), false)),
                    DebitRow("Iné pohľadávky", Prefix("315", "378")),
                };
                break;
            }
            // Account 481 can hold either sign. The asset item keeps only a positive (debit)
            // balance and clamps a credit balance to 0.
            case "deferred_tax_asset":
                rows = new List<Row>
                {
                    new("Odložená daňová pohľadávka",
                        Math.Max(0m, BalanceSum(cur, Prefix("481"), false)),
                        Math.Max(0m, BalanceSum(prev, Prefix("481"), false))),
                }; break;
            // Short-term financial assets use the broader two-digit prefix 25, which takes in
            // every account starting with it.
            case "cash":
                rows = new List<Row>
                {
                    DebitRow("Pokladnica", Prefix("211")),
                    DebitRow("Ceniny", Prefix("213")),
                    DebitRow("Bankové účty", Prefix("221")),
                    DebitRow("Peniaze na ceste", Prefix("261")),
                    DebitRow("Krátkodobý finančný majetok", Prefix("25")),
                }; break;
            // The equity changes schedule has its own column set and always writes at least the
            // profit line.
            case "equity_changes":
                SetEquityChanges(it, tpl, prev, cur, curMoves); return;
            case "accruals_assets":
                rows = new List<Row>
                {
                    DebitRow("Náklady budúcich období", Prefix("381")),
                    DebitRow("Komplexné náklady budúcich období", Prefix("382")),
                    DebitRow("Príjmy budúcich období", Prefix("385")),
                }; break;
            // Profit for the period is derived from all 5xx and 6xx balances rather than read from
            // a result account.
            case "equity":
            {
                // Uses closing balances for each year-end, so each column reflects that year's
                // result as the balance dictionaries hold it.
                var profit = Profit(cur);
                var profitPrev = Profit(prev);
                rows = new List<Row>
                {
                    CreditRow("Základné imanie", Prefix("411")),
                    CreditRow("Emisné ážio", Prefix("412")),
                    CreditRow("Ostatné kapitálové fondy", Prefix("413")),
                    CreditRow("Zákonné rezervné fondy", Prefix("417", "418", "421", "422")),
                    CreditRow("Štatutárne a ostatné fondy", Prefix("423", "427")),
                    CreditRow("Nerozdelený zisk minulých rokov", Prefix("428")),
                    CreditRow("Neuhradená strata minulých rokov", Prefix("429")),
                    CreditRow("Výsledok hospodárenia v schvaľovaní", Prefix("431")),
                    new("Výsledok hospodárenia za účtovné obdobie", profit, profitPrev),
                };
                break;
            }
            // The 323 split mirrors the land split: one row excludes 323.9 and the next takes only
            // 323.9, so none of the groups overlap.
            case "reserves": SetReserve(it, tpl, prev, cur, curMoves, new[]
            {
                ("Rezervy zákonné krátkodobé", new Func<string, bool>(n => n.StartsWith("323") && !n.StartsWith("323.9"))),
                ("Ostatné krátkodobé rezervy", Prefix("323.9")),
                ("Rezervy zákonné dlhodobé", Prefix("451")),
                ("Ostatné dlhodobé rezervy", Prefix("459")),
            }); return;
            // Reuses the provisions schedule for a single fund group, with created and used
            // columns taken from turnover.
            case "social_fund": SetReserve(it, tpl, prev, cur, curMoves, new[]
            {
                ("Sociálny fond", Prefix("472")),
            }); return;
            // Trade payables come from open received invoices, built the same way as receivables.
            case "payables":
            {
                var (docNotDue, docOverdue) = await OpenDocs(db, to, false);
                var (docNotDueP, docOverdueP) = await OpenDocs(db, prevTo, false);
                rows = new List<Row>
                {
                    new("Záväzky z obchodného styku do lehoty splatnosti", docNotDue, docNotDueP),
                    new("Záväzky z obchodného styku po lehote splatnosti", docOverdue, docOverdueP),
                    CreditRow("Prijaté preddavky", Prefix("324", "475")),
                    CreditRow("Záväzky voči zamestnancom", Prefix("331", "333")),
                    CreditRow("Záväzky zo sociálneho poistenia", Prefix("336")),
                    new("Daňové záväzky", BalanceSum(cur, TaxPayable(cur), true), BalanceSum(prev, TaxPayable(prev), true)),
                    CreditRow("Záväzky voči spoločníkom", Prefix("365", "366", "367")),
                    CreditRow("Iné záväzky", Prefix("325", "379", "479")),
                };
                // The bank-loan row is appended only when the template title contains the phrase,
                // compared case-insensitively. Its accounts overlap the loans item.
                if (tpl.Title.Contains("bankové úvery", StringComparison.OrdinalIgnoreCase))
                    rows.Add(CreditRow("Bankové úvery a pôžičky", Prefix("231", "232", "461", "249")));
            }
            break;
            // Mirror of the deferred tax asset: the credit-sign value of 481 clamped at 0.
            // Example: a balance of -300 gives liability 300 and asset 0.
            case "deferred_tax_liability":
                rows = new List<Row>
                {
                    new("Odložený daňový záväzok",
                        Math.Max(0m, BalanceSum(cur, Prefix("481"), true)),
                        Math.Max(0m, BalanceSum(prev, Prefix("481"), true))),
                }; break;
            // Each bank-loan and borrowing account is reported separately as a credit balance.
            case "loans":
                rows = new List<Row>
                {
                    CreditRow("Krátkodobé bankové úvery", Prefix("231")),
                    CreditRow("Bežné bankové úvery", Prefix("232")),
                    CreditRow("Dlhodobé bankové úvery", Prefix("461")),
                    CreditRow("Ostatné krátkodobé finančné výpomoci", Prefix("249")),
                    CreditRow("Ostatné dlhodobé záväzky (pôžičky)", Prefix("479")),
                }; break;
            case "accruals_liabilities":
                rows = new List<Row>
                {
                    CreditRow("Výdavky budúcich období", Prefix("383")),
                    CreditRow("Výnosy budúcich období", Prefix("384")),
                }; break;
            // Revenue items use credit-minus-debit turnover, so normal sales appear positive.
            case "revenue":
            {
                rows = new List<Row>
                {
                    Flow("Tržby za vlastné výrobky", Prefix("601"), true),
                    Flow("Tržby z predaja služieb", Prefix("602"), true),
                    Flow("Tržby za tovar", Prefix("604"), true),
                    Flow("Výnosy zo zákazky a z nehnuteľnosti na predaj", Prefix("606", "607"), true),
                };
                // The extra 61x–66x revenue rows are added only when the template hint mentions
                // "61x". This lets one template key serve layouts that do or do not have a
                // separate other-revenue item.
                if (tpl.Hint?.Contains("61x") == true)
                    rows.AddRange(new[]
                    {
                        Flow("Zmena stavu vnútroorganizačných zásob", Prefix("61"), true),
                        Flow("Aktivácia", Prefix("62"), true),
                        Flow("Iné výnosy z hospodárskej činnosti", Prefix("64"), true),
                        Flow("Finančné výnosy", Prefix("66"), true),
                    });
                break;
            }
            // Prefix 64 in the revenue item covers everything under 64, while this item lists 641,
            // 642 and 644–648 explicitly.
            case "other_revenue":
            {
                rows = new List<Row>
                {
                    Flow("Zmena stavu vnútroorganizačných zásob", Prefix("61"), true),
                    Flow("Aktivácia", Prefix("62"), true),
                    Flow("Tržby z predaja dlhodobého majetku a materiálu", Prefix("641", "642"), true),
                    Flow("Ostatné výnosy z hospodárskej činnosti", Prefix("644", "645", "646", "648"), true),
                };
                break;
            }
            // Financial revenue rows also use credit turnover.
            case "fin_revenue":
                rows = new List<Row>
                {
                    Flow("Tržby z predaja cenných papierov a podielov", Prefix("661"), true),
                    Flow("Úroky", Prefix("662"), true),
                    Flow("Kurzové zisky", Prefix("663"), true),
                    Flow("Výnosy z dlhodobého a krátkodobého finančného majetku", Prefix("665", "666"), true),
                    Flow("Ostatné finančné výnosy", Prefix("668"), true),
                }; break;
            // Cost rows use the default debit-minus-credit turnover.
            case "costs":
            {
                rows = new List<Row>
                {
                    Flow("Spotreba materiálu a energie", Prefix("501", "502", "503")),
                    Flow("Predaný tovar", Prefix("504", "507")),
                    Flow("Služby", Prefix("51")),
                    Flow("Mzdové náklady", Prefix("521", "522")),
                    Flow("Náklady na sociálne poistenie a sociálne náklady", Prefix("524", "525", "526", "527", "528")),
                    Flow("Dane a poplatky", Prefix("53")),
                    Flow("Iné náklady na hospodársku činnosť", Prefix("54")),
                    Flow("Odpisy a opravné položky k dlhodobému majetku", Prefix("551", "553")),
                    Flow("Ostatné náklady – rezervy, opravné položky", Prefix("552", "554", "555", "557", "558", "559")),
                };
                // The finance cost row is appended only when the hint contains "56", as with the
                // revenue hint above.
                if (tpl.Hint?.Contains("56") == true) rows.Add(Flow("Finančné náklady", Prefix("56")));
                break;
            }
            // Splits the 56x accounts, with 568 reported on its own row.
            case "fin_costs":
                rows = new List<Row>
                {
                    Flow("Predané cenné papiere a podiely", Prefix("561")),
                    Flow("Nákladové úroky", Prefix("562")),
                    Flow("Kurzové straty", Prefix("563")),
                    Flow("Ostatné náklady na finančnú činnosť (vrátane bankových poplatkov)", Prefix("568")),
                    Flow("Ostatné finančné náklady", Prefix("564", "565", "566", "567", "569")),
                }; break;
            // Pre-tax result: Profit already subtracts the 59x accounts, so their turnover is
            // added back. Example: profit 800 with 200 of 59x turnover gives 1000.
            case "tax":
                rows = new List<Row>
                {
                    Flow("Daň z príjmov splatná", Prefix("591")),
                    Flow("Daň z príjmov odložená", Prefix("592")),
                    new("Výsledok hospodárenia pred zdanením",
                        Money.R2(Profit(cur) + TurnoverSum(curMoves, Prefix("59"))),
                        Money.R2(Profit(prev) + TurnoverSum(prevMoves, Prefix("59")))),
                }; break;
            // Any template key not handled here ends the fill with a bad-request error and leaves
            // the item unchanged.
            default: throw ApiException.BadRequest("Túto položku nemožno načítať z účtovníctva.");
        }

        // Drops rows that are zero in both columns. If every row is dropped, SetRows stores null.
        SetRows(it, rows.Where(r => r.Current != 0 || r.Previous != 0).ToList(), tpl);
    }

    /// <summary>
    /// Sums the balances of the picked accounts. When credit is true the sign is flipped, so credit
    /// balances read as positive amounts.
    /// </summary>
    internal static decimal BalanceSum(Dictionary<string, decimal> b, Func<string, bool> pick, bool credit = false)
        => Money.R2(b.Where(k => pick(k.Key)).Sum(k => credit ? -k.Value : k.Value));

    /// <summary>
    /// Net turnover of the picked accounts. Example: debit 100 and credit 40 give 60 on the debit
    /// side, or -60 with credit true.
    /// </summary>
    internal static decimal TurnoverSum(Dictionary<string, (decimal Debit, decimal Credit)> m, Func<string, bool> pick,
        bool credit = false)
        => Money.R2(m.Where(k => pick(k.Key)).Sum(k => credit ? k.Value.Credit - k.Value.Debit : k.Value.Debit - k.Value.Credit));

    /// <summary>Matches account numbers starting with any of the given prefixes.</summary>
    internal static Func<string, bool> Prefix(params string[] prefixes) => n => prefixes.Any(n.StartsWith);

    /// <summary>Movement schedule per asset group: opening = closing balance less
    /// additions plus disposals, with accumulated depreciation and net value.</summary>
    private static void SetMovement(NotesItem it, NotesTemplateItem tpl,
        Dictionary<string, decimal> prev, Dictionary<string, decimal> cur,
        Dictionary<string, (decimal Debit, decimal Credit)> moves,
        (string Label, Func<string, bool> Asset, Func<string, bool> Depr)[] groups)
    {
        // Each row is a dictionary, so the schedule columns are serialised as JSON keys exactly as
        // written.
        var rows = new List<Dictionary<string, object>>();
        foreach (var (label, asset, depr) in groups)
        {
            // All debit turnover on the asset accounts counts as additions and all credit turnover
            // as disposals. Reclassifications between accounts in the same group therefore raise
            // both figures.
            decimal additions = Money.R2(moves.Where(k => asset(k.Key)).Sum(k => k.Value.Debit));
            decimal disposals = Money.R2(moves.Where(k => asset(k.Key)).Sum(k => k.Value.Credit));
            // Closing cost is the debit balance of the asset accounts at the current year-end.
            decimal closing = Money.R2(cur.Where(k => asset(k.Key)).Sum(k => k.Value));
            // Opening is derived backwards rather than read from the prior-year balances. Example:
            // closing 10000, additions 3000 and disposals 1000 give opening 8000.
            decimal opening = Money.R2(closing - additions + disposals);
            // Accumulated depreciation sits on credit balances and is negated to show as a
            // positive figure.
            decimal deprClosing = Money.R2(-cur.Where(k => depr(k.Key)).Sum(k => k.Value));
            // A group with nothing in any column is left out of the schedule.
            if (opening == 0 && additions == 0 && disposals == 0 && closing == 0 && deprClosing == 0) continue;
            // Net value is cost at closing less accumulated depreciation. Example: 10000 less 4000
            // gives 6000.
            rows.Add(new Dictionary<string, object>
            {
                ["label"] = label, ["opening"] = opening, ["additions"] = additions,
                ["disposals"] = disposals, ["closing"] = closing,
                ["depreciation"] = deprClosing, ["net"] = Money.R2(closing - deprClosing),
            });
        }
        // As in SetRows, an empty schedule is stored as null.
        it.RowsJson = rows.Count == 0 ? null : System.Text.Json.JsonSerializer.Serialize(rows,
            new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));
    }

    /// <summary>Provisions and funds schedule per group: created (credit turnover),
    /// used (debit turnover) and closing balance.</summary>
    private static void SetReserve(NotesItem it, NotesTemplateItem tpl,
        Dictionary<string, decimal> prev, Dictionary<string, decimal> cur,
        Dictionary<string, (decimal Debit, decimal Credit)> moves,
        (string Label, Func<string, bool> Pick)[] groups)
    {
        var rows = new List<Dictionary<string, object>>();
        foreach (var (label, pick) in groups)
        {
            // Provision accounts carry credit balances, so credit turnover is treated as creation
            // and debit turnover as use.
            decimal created  = Money.R2(moves.Where(k => pick(k.Key)).Sum(k => k.Value.Credit));
            decimal used     = Money.R2(moves.Where(k => pick(k.Key)).Sum(k => k.Value.Debit));
            // Closing is negated so a normal credit-balance provision reads as positive.
            decimal closing  = Money.R2(-cur.Where(k => pick(k.Key)).Sum(k => k.Value));
            // Opening is derived from closing, the same way as in the asset schedule. Example:
            // closing 500, created 300 and used 100 give opening 300.
            decimal opening  = Money.R2(closing - created + used);
            if (opening == 0 && created == 0 && used == 0 && closing == 0) continue;
            // The released column is always written as 0; all debit movement is reported as used.
            rows.Add(new Dictionary<string, object>
            {
                ["label"] = label, ["opening"] = opening, ["created"] = created,
                ["used"] = used, ["released"] = 0m, ["closing"] = closing,
            });
        }
        it.RowsJson = rows.Count == 0 ? null : System.Text.Json.JsonSerializer.Serialize(rows,
            new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));
    }

    /// <summary>Changes in equity: movement per equity account group from its turnover
    /// and closing balance, followed by the profit-for-the-period line.</summary>
    private static void SetEquityChanges(NotesItem it, NotesTemplateItem tpl,
        Dictionary<string, decimal> prev, Dictionary<string, decimal> cur,
        Dictionary<string, (decimal Debit, decimal Credit)> moves)
    {
        (string Label, Func<string, bool> Pick)[] g =
        {
            ("Základné imanie", n => n.StartsWith("411")),
            ("Emisné ážio a kapitálové fondy", n => n.StartsWith("412") || n.StartsWith("413")),
            ("Zákonné rezervné fondy", n => n.StartsWith("417") || n.StartsWith("418") || n.StartsWith("421") || n.StartsWith("422")),
            ("Ostatné fondy zo zisku", n => n.StartsWith("423") || n.StartsWith("427")),
            ("Nerozdelený zisk / neuhradená strata minulých rokov", n => n.StartsWith("428") || n.StartsWith("429")),
            ("Výsledok hospodárenia v schvaľovaní", n => n.StartsWith("431")),
        };
        // Equity groups follow the credit-balance convention used for provisions.
        var rows = new List<Dictionary<string, object>>();
        foreach (var (label, pick) in g)
        {
            // Credit turnover on an equity group counts as additions and debit turnover as
            // disposals.
            var additions = Money.R2(moves.Where(k => pick(k.Key)).Sum(k => k.Value.Credit));
            var disposals = Money.R2(moves.Where(k => pick(k.Key)).Sum(k => k.Value.Debit));
            var closing = Money.R2(-cur.Where(k => pick(k.Key)).Sum(k => k.Value));
            // Opening is back-calculated. Example: closing 5000, additions 1000 and no disposals
            // give opening 4000.
            var opening = Money.R2(closing - additions + disposals);
            // Groups that are zero in every column are skipped; the profit line below is added
            // regardless.
            if (opening == 0 && additions == 0 && disposals == 0 && closing == 0) continue;
            rows.Add(new Dictionary<string, object>
            {
                ["label"] = label, ["opening"] = opening, ["additions"] = additions,
                ["disposals"] = disposals, ["closing"] = closing,
            });
        }
        // Profit-for-the-period line: opening = previous-year profit, closing =
        // current-year profit.
        var pprev = Profit(prev);
        // Both profit figures come from the balance-based Profit, one per year-end.
        var pcur = Profit(cur);
        // The columns are chosen so that opening + additions − disposals = closing. Example: prior
        // profit 500 and current loss 200 give additions 0, disposals 700 and closing -200. A
        // current profit of 300 instead gives additions 300 and disposals 500.
        rows.Add(new Dictionary<string, object>
        {
            ["label"] = "Výsledok hospodárenia za účtovné obdobie", ["opening"] = pprev,
            ["additions"] = pcur > 0 ? pcur : 0m, ["disposals"] = Money.R2(pprev + (pcur < 0 ? -pcur : 0)), ["closing"] = pcur,
        });
        // Never null, because the profit line is always present.
        it.RowsJson = System.Text.Json.JsonSerializer.Serialize(rows,
            new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));
    }
}
