/*
 * Serves the HTTP endpoints for inventory records of assets and liabilities, and renders them as
 * PDF. Each inventory is built from ledger balances of accounts whose number starts with 0–4,
 * keyed either by full account number or by its first three characters (SumBySynthetic, set only
 * at creation). FillFromLedgerAsync creates and updates the items, both on creation and on
 * refresh. The other handlers that take an id load the inventory with its items through Load,
 * change it, save it and return ToDto; a closed inventory rejects edits, refresh and deletion
 * until it is reopened. Receivable and payable items can be filled with unpaid invoice amounts as
 * of the inventory date.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Inventarizácia majetku a záväzkov (zák. 431/2002 Z. z. o účtovníctve).
///
/// Inventarizačný zápis je sumárny: každý súvahový účet dostane účtovný stav k
/// dátumu inventarizácie z hlavnej knihy a skutočný stav zistený inventarizáciou.
/// Saldokontné účty sa dajú rozložiť na jednotlivé doklady (neuhradené zostatky),
/// ktoré sa zapíšu ako podrobnosti pod sumárny riadok.
/// </summary>
public static class InventoryEndpoints
{
    /// <summary>
    /// Registers all inventory routes under "/inventories" on the given route group.
    /// </summary>
    public static void MapInventories(this RouteGroupBuilder g)
    {
        var group = g.MapGroup("/inventories");

        // Items are included because Summary counts item states and sums differences. Results are
        // sorted newest AsOf first, with ties broken by creation time.
        group.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var all = await db.Inventories.Include(x => x.Items)
                .OrderByDescending(x => x.AsOf).ThenByDescending(x => x.CreatedAt).ToListAsync();
            return Results.Ok(all.Select(Summary).ToList());
        });

        group.MapPost("", async (InventoryCreateInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var x = new Inventory
            {
                CompanyId = companyId,
                AsOf = input.AsOf,
                Title = string.IsNullOrWhiteSpace(input.Title)
                    ? $"Inventarizácia majetku a záväzkov k {input.AsOf:d. M. yyyy}" : input.Title.Trim(),
                SumBySynthetic = input.SumBySynthetic,
            };
            // With initial set to true, new items are only added to x.Items and reach the database
            // together with the inventory added below; the returned change count is not used.
            await FillFromLedgerAsync(db, x, initial: true);
            // If no account has a nonzero balance, the request fails before anything is saved.
            if (x.Items.Count == 0)
                throw ApiException.BadRequest($"K {input.AsOf:d. M. yyyy} nemá žiadny súvahový účet zostatok.");
            db.Inventories.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/inventories/{x.Id}", ToDto(x));
        });

        group.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            Results.Ok(ToDto(await Load(db, id))));

        // Hlavička: dátum, názov, priebeh, komisia, závery.
        group.MapPut("/{id:guid}", async (Guid id, InventoryHeaderInput input, AppDbContext db) =>
        {
            // A blank title keeps the existing one, but every other header field is overwritten
            // with what was sent. N turns blank text into null, so omitted fields are cleared.
            var x = await Load(db, id);
            if (x.IsClosed) throw ApiException.Conflict("Inventarizácia je uzavretá.");
            if (!string.IsNullOrWhiteSpace(input.Title)) x.Title = input.Title.Trim();
            x.StartedAt = input.StartedAt;
            x.FinishedAt = input.FinishedAt;
            x.Commission = N(input.Commission);
            x.ResponsiblePerson = N(input.ResponsiblePerson);
            x.Statement = N(input.Statement);
            x.Conclusion = N(input.Conclusion);
            x.OrderText = N(input.OrderText);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x));
        });

        group.MapPut("/{id:guid}/items/{itemId:guid}", async (Guid id, Guid itemId, InventoryItemInput input, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (x.IsClosed) throw ApiException.Conflict("Inventarizácia je uzavretá.");
            // The item must belong to this inventory; an id from another inventory gives NotFound.
            var it = x.Items.FirstOrDefault(i => i.Id == itemId) ?? throw ApiException.NotFound("Položka inventarizácie");
            it.ActualBalance = input.ActualBalance;
            it.Note = N(input.Note);
            // A null Details list leaves the stored details untouched, an empty list clears them,
            // and any other list replaces them.
            if (input.Details is { } d)
                it.DetailsJson = d.Count == 0 ? null : JsonSerializer.Serialize(d);
            // Bez skutočného stavu ostáva položka nedokončená.
            it.State = input.State ?? (input.ActualBalance is null
                ? InventoryItemState.Pending : InventoryItemState.Done);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x));
        });

        // Znova načítať účtovný stav z hlavnej knihy (po novom zaúčtovaní).
        group.MapPost("/{id:guid}/refresh", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (x.IsClosed) throw ApiException.Conflict("Inventarizácia je uzavretá.");
            // With initial set to false, new items are also registered with db.InventoryItems and
            // counted. The count is returned so the client can tell whether anything moved.
            var changed = await FillFromLedgerAsync(db, x, initial: false);
            await db.SaveChangesAsync();
            return Results.Ok(new { changed, inventory = ToDto(x) });
        });

        // Rozklad saldokontného účtu na doklady (faktúry),
        // zo skutočných zostatkov k dátumu inventarizácie.
        group.MapPost("/{id:guid}/items/{itemId:guid}/fill-saldo", async (Guid id, Guid itemId, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (x.IsClosed) throw ApiException.Conflict("Inventarizácia je uzavretá.");
            var it = x.Items.FirstOrDefault(i => i.Id == itemId) ?? throw ApiException.NotFound("Položka inventarizácie");
            var acc = await SaldoAccounts.LoadAsync(db);
            var isReceivable = acc.IsReceivable(it.AccountNumber);
            var isPayable = acc.IsPayable(it.AccountNumber);
            if (!isReceivable && !isPayable)
                throw ApiException.BadRequest($"Účet {it.AccountNumber} nie je saldokontný – podrobné členenie zadajte ručne.");
            // Receivable accounts are filled from issued invoices, payable accounts from received
            // invoices. If an account is classified as both, the receivable branch wins.
            var type = isReceivable ? DocumentType.IssuedInvoice : DocumentType.ReceivedInvoice;
            // Neuhradený zostatok dokladov k dátumu inventarizácie.
            var rows = (await db.Documents.Include(d => d.Payments)
                    .Where(d => d.Type == type && d.Status != DocumentStatus.Cancelled
                             && d.Status != DocumentStatus.Draft && d.IssueDate <= x.AsOf)
                    .ToListAsync())
                .Select(d =>
                {
                    // Only payments dated on or before AsOf count. An invoice paid after the
                    // inventory date still shows its full open amount.
                    var paid = d.Payments.Where(p => p.Date <= x.AsOf).Sum(p => p.Amount);
                    // The open amount in the document currency is converted to EUR at the rate
                    // DocumentService gives for AsOf. For example, a total of 1000 with 400 paid
                    // by AsOf leaves 600 in that currency to convert.
                    var remEur = Money.ToEur(d.TotalGross - paid, d.Currency,
                        DocumentService.EffectiveRate(d, x.AsOf));
                    return new InventoryDetail(
                        $"{d.PartnerName} · splatnosť {d.DueDate:d. M. yyyy}",
                        Money.R2(remEur), d.Number);
                })
                .Where(d => d.Amount > 0.004m).OrderBy(d => d.DocumentNumber).ToList();
            it.DetailsJson = rows.Count == 0 ? null : JsonSerializer.Serialize(rows);
            // Book balances are debit minus credit, so liability accounts carry negative values.
            // The sum is negated for payables to match: unpaid received invoices of 120.50 and
            // 79.50 give −200.00.
            it.ActualBalance = Money.R2(rows.Sum(d => d.Amount)) * (isPayable ? -1m : 1m);
            // Filling always marks the item Done, overwriting any earlier state, including Error.
            it.State = InventoryItemState.Done;
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x));
        });

        group.MapPost("/{id:guid}/close", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // Closing does not check whether the inventory is already closed. FinishedAt is set to
            // the server's local date only when it is still empty.
            x.IsClosed = true;
            x.FinishedAt ??= DateOnly.FromDateTime(DateTime.Today);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x));
        });

        group.MapPost("/{id:guid}/reopen", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // Reopening only clears the flag; header and item data stay as they were.
            x.IsClosed = false;
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x));
        });

        group.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // Deletion requires an open inventory, so a closed one must be reopened first.
            if (x.IsClosed) throw ApiException.Conflict("Uzavretú inventarizáciu nemožno vymazať – najprv ju otvorte.");
            db.Inventories.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Zápis (?kind=zapis|podrobny) a príkaz (?kind=prikaz).
        group.MapGet("/{id:guid}/pdf", async (Guid id, HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await Load(db, id);
            var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            // The kind defaults to "zapis" and is lower-cased. Any value other than "prikaz" or
            // "podrobny" produces the summary report, and the value still appears in the file
            // name.
            var kind = (req.Query["kind"].FirstOrDefault() ?? "zapis").ToLowerInvariant();
            if (kind == "prikaz")
                return Results.File(OrderPdf(x, company), "application/pdf", $"inventarizacia-{x.AsOf:yyyyMMdd}-{kind}.pdf");
            var detailed = kind == "podrobny";
            return Results.File(ReportPdf(x, company, detailed), "application/pdf", $"inventarizacia-{x.AsOf:yyyyMMdd}-{kind}.pdf");
        });
    }

    /// <summary>
    /// Nahrá účtovné stavy (balance/syntetika) a podľa nich dopĺňa položky.
    /// Existujúcim dopíše aktuálny stav, položkám bez zostatku nastaví nulu a
    /// pri nových položkách dotiahne názov účtu z účtovej osnovy.
    /// </summary>
    public static async Task<int> FillFromLedgerAsync(AppDbContext db, Inventory x, bool initial)
    {
        // The ledger lines hold debit and credit totals as of the inventory date.
        var lines = await AccountingPeriods.BalanceLinesAsync(db, x.AsOf);
        var balances = new Dictionary<string, decimal>();
        foreach (var l in lines)
        {
            // Lines with an empty account number, or one not starting with 0–4, are skipped. Only
            // these accounts get inventory items.
            if (l.AccountNumber.Length == 0 || l.AccountNumber[0] is not ('0' or '1' or '2' or '3' or '4')) continue;
            // In synthetic mode the key is the first three characters, so balances of 311100 and
            // 311200 are summed under 311.
            var key = x.SumBySynthetic ? l.AccountNumber[..Math.Min(3, l.AccountNumber.Length)] : l.AccountNumber;
            balances[key] = balances.GetValueOrDefault(key) + l.Debit - l.Credit;
        }
        var accounts = await db.Accounts.ToListAsync();
        // Looks up the name by exact number first, then by the first account whose number starts
        // with the key; for a synthetic key this is usually an analytic account's name. Returns ""
        // when nothing matches.
        string NameOf(string number) =>
            accounts.FirstOrDefault(a => a.Number == number)?.Name
            ?? accounts.FirstOrDefault(a => a.Number.StartsWith(number))?.Name ?? "";

        var changed = 0;
        // Balances under half a cent in absolute value are treated as zero and produce no new
        // item. Keys are visited in ascending order.
        foreach (var (acc, bal) in balances.Where(b => Math.Abs(b.Value) >= 0.005m).OrderBy(b => b.Key))
        {
            var val = Money.R2(bal);
            var existing = x.Items.FirstOrDefault(i => i.AccountNumber == acc);
            if (existing is null)
            {
                var item = new InventoryItem
                {
                    InventoryId = x.Id, LineNo = x.Items.Count + 1,
                    AccountNumber = acc, AccountName = NameOf(acc), BookBalance = val,
                };
                x.Items.Add(item);
                if (!initial) { db.InventoryItems.Add(item); changed++; }
            }
            else if (existing.BookBalance != val)
            {
                existing.BookBalance = val;
                if (existing.State == InventoryItemState.Done) existing.State = InventoryItemState.Error;
                changed++;
            }
        }
        // Položka, ktorej účet už nemá zostatok, dostane účtovný stav nula.
        foreach (var it in x.Items.Where(i => Math.Abs(balances.GetValueOrDefault(i.AccountNumber)) < 0.005m && i.BookBalance != 0m))
        {
            it.BookBalance = 0m;
            if (it.State == InventoryItemState.Done) it.State = InventoryItemState.Error;
            changed++;
        }
        var no = 1;
        // Renumbering keeps LineNo in account order after new items were appended, for example an
        // item for 221 added after one for 311.
        foreach (var i in x.Items.OrderBy(i => i.AccountNumber)) i.LineNo = no++;
        return changed;
    }

    private static async Task<Inventory> Load(AppDbContext db, Guid id) =>
        await db.Inventories.Include(x => x.Items).FirstOrDefaultAsync(x => x.Id == id)
        ?? throw ApiException.NotFound("Inventarizácia");

    /// <summary>
    /// Trims text and maps null, empty and whitespace-only values to null, so optional text fields
    /// are stored either as null or as trimmed content.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Missing details, or JSON that deserializes to null, yield an empty list rather than null.
    /// </summary>
    private static List<InventoryDetail> Details(InventoryItem i) =>
        i.DetailsJson is null ? new() : JsonSerializer.Deserialize<List<InventoryDetail>>(i.DetailsJson) ?? new();

    public static InventoryItemDto ItemDto(InventoryItem i) => new(
        i.Id, i.LineNo, i.AccountNumber, i.AccountName, i.BookBalance, i.ActualBalance,
        i.ActualBalance is null ? null : Money.R2(i.ActualBalance.Value - i.BookBalance),
        i.State, i.Note, Details(i));

    public static InventoryDto ToDto(Inventory x) => new(
        x.Id, x.AsOf, x.Title, x.StartedAt, x.FinishedAt, x.Commission, x.ResponsiblePerson,
        x.Statement, x.Conclusion, x.OrderText, x.SumBySynthetic, x.IsClosed, x.CreatedAt,
        x.Items.OrderBy(i => i.LineNo).Select(ItemDto).ToList(),
        x.Items.Count(i => i.State == InventoryItemState.Done),
        x.Items.Count(i => i.State == InventoryItemState.Error),
        x.Items.Count(i => i.State == InventoryItemState.Pending),
        Money.R2(x.Items.Where(i => i.ActualBalance is not null).Sum(i => i.ActualBalance!.Value - i.BookBalance)));

    public static InventorySummaryDto Summary(Inventory x) => new(
        x.Id, x.AsOf, x.Title, x.IsClosed, x.Items.Count,
        x.Items.Count(i => i.State == InventoryItemState.Done),
        x.Items.Count(i => i.State == InventoryItemState.Error),
        Money.R2(x.Items.Where(i => i.ActualBalance is not null).Sum(i => i.ActualBalance!.Value - i.BookBalance)),
        x.CreatedAt);

    // ---------------------------------------------------------- PDF -----

    private static byte[] ReportPdf(Inventory x, Company company, bool detailed)
    {
        // Inside ReportPdf, the local N shadows the class-level N and formats amounts with two
        // decimals in Slovak number format.
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        string N(decimal? v) => v is null ? "" : v.Value.ToString("N2", sk);
        string D(DateOnly? d) => d is null ? "" : d.Value.ToString("d. M. yyyy", sk);
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));
            page.Header().Column(col =>
            {
                col.Item().Row(row =>
                {
                    row.RelativeItem(1).Column(h =>
                    {
                        h.Item().Text(company.Name).Bold();
                        h.Item().Text($"{company.Street}, {company.Zip} {company.City}");
                        h.Item().Text($"IČO: {company.Ico}  IČ DPH: {company.IcDph}");
                    });
                    row.ConstantItem(260).AlignRight().Column(h =>
                    {
                        h.Item().Text(detailed ? "Inventarizačný zápis – podrobný" : "Inventarizačný zápis – sumárny")
                            .Bold().FontSize(14);
                        h.Item().Text($"Inventarizácia majetku a záväzkov k {D(x.AsOf)}");
                    });
                });
                col.Item().PaddingTop(8).Text(x.Title).SemiBold();
                col.Item().Text($"Začiatok inventarizácie: {D(x.StartedAt)}    Ukončenie: {D(x.FinishedAt)}");
                if (x.Commission is not null) col.Item().Text($"Inventarizačná komisia: {x.Commission}");
                if (x.ResponsiblePerson is not null) col.Item().Text($"Hmotne zodpovedná osoba: {x.ResponsiblePerson}");
            });
            page.Content().PaddingTop(12).Column(col =>
            {
                // The table has six columns, and every row must supply exactly six cells. That is
                // why detail, note and total rows pad with empty cells or spans.
                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(60);   // účet
                        cd.RelativeColumn(4);    // názov
                        cd.ConstantColumn(80);   // účtovný
                        cd.ConstantColumn(80);   // skutočný
                        cd.ConstantColumn(75);   // rozdiel
                        cd.ConstantColumn(70);   // stav
                    });
                    static void H(TableCellDescriptor h, string s)
                        => h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(0.75f).Padding(3).Text(s).FontSize(8.5f).SemiBold();
                    static void Cell(TableDescriptor t, string s, bool right = false)
                    {
                        var c = t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3);
                        (right ? c.AlignRight() : c).Text(s);
                    }
                    t.Header(h =>
                    {
                        H(h, "Účet"); H(h, "Názov"); H(h, "Účtovný stav"); H(h, "Skutočný stav"); H(h, "Rozdiel"); H(h, "Stav");
                    });
                    foreach (var i in x.Items.OrderBy(i => i.LineNo))
                    {
                        var diff = i.ActualBalance is null ? (decimal?)null : Money.R2(i.ActualBalance.Value - i.BookBalance);
                        Cell(t, i.AccountNumber);
                        Cell(t, i.AccountName);
                        Cell(t, N(i.BookBalance), true);
                        Cell(t, N(i.ActualBalance), true);
                        Cell(t, N(diff), true);
                        Cell(t, i.State switch
                        {
                            InventoryItemState.Done => "dokončená",
                            InventoryItemState.Error => "chybne zadaná",
                            _ => "nedokončená",
                        });
                        // Detail rows put the document text in the name column and the amount in
                        // the actual-balance column. The note row uses one empty cell plus a span
                        // of five.
                        if (detailed)
                        {
                            foreach (var d in Details(i))
                            {
                                t.Cell();
                                t.Cell().PaddingLeft(12).Text((d.DocumentNumber is null ? "" : d.DocumentNumber + " · ") + d.Text).FontSize(8).FontColor(Colors.Grey.Darken1);
                                t.Cell();
                                t.Cell().AlignRight().Text(N(d.Amount)).FontSize(8).FontColor(Colors.Grey.Darken1);
                                t.Cell();
                                t.Cell();
                            }
                            if (i.Note is not null)
                            {
                                t.Cell();
                                t.Cell().ColumnSpan(5).PaddingLeft(12).Text(i.Note).FontSize(8).Italic();
                            }
                        }
                    }
                    // The book total covers all items, but the actual total and the difference
                    // total cover only items with an actual balance. With book 100 and 50 and only
                    // the first counted at 90, the totals are 150, 90 and −10.
                    decimal Sum(Func<decimal?, decimal?, bool> where, Func<decimal?, decimal?, decimal> val)
                        => x.Items.Where(i => where(i.BookBalance, i.ActualBalance)).Sum(i => val(i.BookBalance, i.ActualBalance));
                    var totBook = Sum((_, _) => true, (b, _) => b!.Value);
                    var totAct = Sum((_, a) => a is not null, (_, a) => a!.Value);
                    // The totals row also adds up to six cells: a span of two, three amount cells
                    // and one empty cell.
                    t.Cell().ColumnSpan(2).BorderTop(0.75f).Padding(3).Text("Spolu").Bold();
                    t.Cell().BorderTop(0.75f).Padding(3).AlignRight().Text(N(totBook)).Bold();
                    t.Cell().BorderTop(0.75f).Padding(3).AlignRight().Text(N(totAct)).Bold();
                    t.Cell().BorderTop(0.75f).Padding(3).AlignRight().Text(N(Money.R2(Sum((_, a) => a is not null, (b, a) => a!.Value - b!.Value)))).Bold();
                    t.Cell().BorderTop(0.75f);
                });
                if (x.Statement is not null)
                {
                    col.Item().PaddingTop(10).Text("Vyjadrenia k inventarizačným rozdielom").SemiBold();
                    col.Item().Text(x.Statement);
                }
                if (x.Conclusion is not null)
                {
                    col.Item().PaddingTop(10).Text("Záver inventarizácie").SemiBold();
                    col.Item().Text(x.Conclusion);
                }
                col.Item().PaddingTop(24).Row(row =>
                {
                    row.RelativeItem(1).Text("Predseda komisie: ______________________");
                    row.RelativeItem(1).Text("Člen komisie: ______________________");
                    row.RelativeItem(1).Text("Hmotne zodpovedná osoba: ______________________");
                });
            });
            // Page numbers are filled in by QuestPDF at render time, giving "Strana n / total" on
            // every page.
            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Strana "); t.CurrentPageNumber(); t.Span(" / "); t.TotalPages();
            });
        })).GeneratePdf();
    }

    private static byte[] OrderPdf(Inventory x, Company company)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // Missing dates print as a blank line to fill in by hand, unlike the report, where they
        // print as empty text.
        string D(DateOnly? d) => d?.ToString("d. M. yyyy", sk) ?? "____________";
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(48);
            page.DefaultTextStyle(t => t.FontSize(10.5f).FontFamily("Lato"));
            page.Header().Column(col =>
            {
                col.Item().Text(company.Name).Bold();
                col.Item().Text($"{company.Street}, {company.Zip} {company.City} · IČO {company.Ico}");
            });
            page.Content().PaddingTop(24).Column(col =>
            {
                col.Item().AlignCenter().Text("PRÍKAZ NA VYKONANIE INVENTARIZÁCIE").Bold().FontSize(15);
                col.Item().PaddingTop(16).Text($"V súlade so zákonom č. 431/2002 Z. z. o účtovníctve nariaďujem vykonať inventarizáciu majetku, záväzkov a rozdielu majetku a záväzkov ku dňu {D(x.AsOf)}.");
                col.Item().PaddingTop(8).Text($"Inventarizácia sa vykoná v čase od {D(x.StartedAt)} do {D(x.FinishedAt)}.");
                col.Item().PaddingTop(8).Text($"Inventarizačná komisia: {x.Commission ?? "____________________________________"}");
                col.Item().Text($"Hmotne zodpovedná osoba: {x.ResponsiblePerson ?? "____________________________________"}");
                // At most 40 accounts are listed in LineNo order, and an ellipsis marks that more
                // exist.
                col.Item().PaddingTop(8).Text("Predmet inventarizácie: " +
                    string.Join(", ", x.Items.OrderBy(i => i.LineNo).Select(i => i.AccountNumber + " " + i.AccountName).Take(40))
                    + (x.Items.Count > 40 ? " …" : ""));
                if (x.OrderText is not null) col.Item().PaddingTop(10).Text(x.OrderText);
                col.Item().PaddingTop(36).Row(row =>
                {
                    // The order is dated with today's server-local date at generation time; this
                    // date is not stored on the inventory.
                    row.RelativeItem(1).Text($"V ________________ dňa {D(DateOnly.FromDateTime(DateTime.Today))}");
                    row.RelativeItem(1).AlignRight().Text("______________________\nštatutárny orgán");
                });
            });
        })).GeneratePdf();
    }
}
