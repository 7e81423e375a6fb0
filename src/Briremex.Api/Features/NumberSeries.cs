/*
 * Serves the HTTP endpoints that list, create, update and delete document number series, each
 * belonging to a group made of one document type and one year. Create and update both go through
 * ApplyAsync, which normalizes and validates the input, rejects a duplicate code within the group
 * and keeps a single default series per group. Listing first runs NormalizeAsync, which fills
 * empty codes and names and repairs default flags, so a read can also write. Deleting refuses
 * series whose counter has advanced or that are the last in their group, and hands the default
 * flag to another series.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Request body for both POST and PUT; blank Code, Name and Format are replaced with fallbacks
/// inside ApplyAsync, and NextNumber starts at 1 unless given.
/// </summary>
public record NumberSeriesInput(DocumentType DocumentType, int Year, string Prefix, string? Code = null,
    string? Name = null, string? Format = null, int NextNumber = 1, bool IsDefault = false, string? AccountNumber = null,
    bool IsActive = true, bool ResetMonthly = false);

public static class NumberSeriesEndpoints
{
    public static void MapNumberSeries(this RouteGroupBuilder g)
    {
        var ns = g.MapGroup("/number-series");
        // Results come sorted by year, then type, with the default series first in each group and
        // the rest by code.
        ns.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            await NormalizeAsync(db);
            return await db.NumberSeries.OrderBy(x => x.Year).ThenBy(x => x.DocumentType)
                .ThenByDescending(x => x.IsDefault).ThenBy(x => x.Code).ToListAsync();
        });
        ns.MapPost("", async (NumberSeriesInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // DocumentType and Year are set only here; the PUT endpoint refuses to change them.
            var series = new NumberSeries { CompanyId = companyId, DocumentType = input.DocumentType, Year = input.Year };
            await ApplyAsync(series, input, db);
            db.NumberSeries.Add(series);
            await db.SaveChangesAsync();
            // The Id in the location URL is read after SaveChangesAsync has stored the new row.
            return Results.Created($"/api/number-series/{series.Id}", series);
        });
        ns.MapPut("/{id:guid}", async (Guid id, NumberSeriesInput input, AppDbContext db) =>
        {
            var series = await db.NumberSeries.FindAsync(id) ?? throw ApiException.NotFound("Číselný rad");
            if (series.DocumentType != input.DocumentType || series.Year != input.Year)
                throw ApiException.BadRequest("Druh dokladu a rok číselného radu nemožno zmeniť.");
            await ApplyAsync(series, input, db);
            await db.SaveChangesAsync();
            return Results.Ok(series);
        });
        ns.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var series = await db.NumberSeries.FindAsync(id) ?? throw ApiException.NotFound("Číselný rad");
            // A NextNumber above 1 means numbers have already been handed out, so such a series
            // can only be deactivated, not removed.
            if (series.NextNumber > 1)
                throw ApiException.Conflict("Číselný rad s vystavenými dokladmi nemožno zmazať. Označte ho ako neaktívny.");
            var others = await db.NumberSeries.Where(o => o.DocumentType == series.DocumentType && o.Year == series.Year && o.Id != id).ToListAsync();
            if (others.Count == 0)
                throw ApiException.Conflict("Posledný číselný rad druhu dokladu nemožno zmazať.");
            db.NumberSeries.Remove(series);
            // The replacement default is chosen from the remaining series only, preferring active
            // ones and then the lowest code; removal and promotion are stored by the same
            // SaveChangesAsync.
            if (series.IsDefault)
                others.OrderByDescending(o => o.IsActive).ThenBy(o => o.Code).First().IsDefault = true;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    private static async Task ApplyAsync(NumberSeries x, NumberSeriesInput i, AppDbContext db)
    {
        var errors = new Dictionary<string, string[]>();
        // Example: Prefix " fa " with a blank Code gives prefix "FA" and code "FA"; an empty
        // prefix with a blank Code fails the 1 to 10 length check.
        var prefix = (i.Prefix ?? "").Trim().ToUpperInvariant();
        var code = string.IsNullOrWhiteSpace(i.Code) ? prefix : i.Code.Trim().ToUpperInvariant();
        if (code.Length is 0 or > 10) errors["code"] = ["Kód radu má 1 až 10 znakov."];
        if (i.Year is < 2000 or > 2100) errors["year"] = ["Rok musí byť v rozsahu 2000 až 2100."];
        if (i.NextNumber < 1) errors["nextNumber"] = ["Ďalšie číslo musí byť aspoň 1."];
        // Only the substring "{number" is checked. If the monthly check below also fails, its
        // message replaces this one under the same "format" key.
        var format = string.IsNullOrWhiteSpace(i.Format) ? "{prefix}{year}{number:0000}" : i.Format.Trim();
        if (!format.Contains("{number"))
            errors["format"] = ["Vzor musí obsahovať bunku Počítadlo ({number} alebo {number:0000})."];
        if (i.ResetMonthly && !format.Contains("{month") && !format.Contains("{m}"))
            errors["format"] = ["Pri mesačnej periodicite musí vzor obsahovať bunku Mesiac ({month}), inak sa čísla opakujú."];
        var account = string.IsNullOrWhiteSpace(i.AccountNumber) ? null : i.AccountNumber.Trim();
        // Accepts three digits, optionally followed by a dot and one to three digits: "311" and
        // "311.000" pass, "3110" and "311." do not.
        if (account != null && !Regex.IsMatch(account, @"^\d{3}(\.\d{1,3})?$"))
            errors["accountNumber"] = ["Účet musí mať tvar 311 alebo 311.000."];
        // All field errors are collected and thrown together before the database is queried.
        if (errors.Count > 0) throw ApiException.Validation(errors);
        // Unikát je per rok a druh dokladu; rad s prázdnym kódom sa porovnáva podľa prefixu.
        if (await db.NumberSeries.AnyAsync(o => o.DocumentType == i.DocumentType && o.Year == i.Year && o.Id != x.Id
            && (o.Code == code || (o.Code == "" && o.Prefix == code))))
            throw ApiException.Conflict($"Číselný rad {code} pre rok {i.Year} už existuje.");

        // Fields are assigned only after every check has passed, so a rejected PUT leaves the
        // loaded entity unchanged.
        x.Prefix = prefix;
        x.Code = code;
        x.Name = string.IsNullOrWhiteSpace(i.Name) ? DefaultName(i.DocumentType) : i.Name.Trim();
        x.Format = format;
        x.NextNumber = i.NextNumber;
        x.AccountNumber = account;
        x.IsActive = i.IsActive;
        // Switching ResetMonthly in either direction clears the stored CounterPeriod.
        if (x.ResetMonthly != i.ResetMonthly) x.CounterPeriod = null;
        x.ResetMonthly = i.ResetMonthly;
        var others = await db.NumberSeries.Where(o => o.DocumentType == i.DocumentType && o.Year == i.Year && o.Id != x.Id).ToListAsync();
        // Example: if the group's only other series is a non-default A, a new series B becomes
        // default even when IsDefault is false; if A is default, B stays non-default.
        x.IsDefault = i.IsDefault || others.Count == 0 || !others.Any(o => o.IsDefault);
        // A lone series in its group is always forced to default, so it cannot be saved inactive.
        if (x.IsDefault && !x.IsActive) throw ApiException.BadRequest("Predvolený číselný rad musí byť aktívny.");
        // The other series are tracked entities, so clearing their flags is stored by the caller's
        // SaveChangesAsync.
        if (x.IsDefault)
            foreach (var o in others) o.IsDefault = false;
    }

    /// <summary>Doplní chýbajúci kód a názov a v každej skupine (rok a druh dokladu) nechá práve jedného predvoleného.</summary>
    public static async Task NormalizeAsync(AppDbContext db)
    {
        var list = await db.NumberSeries.ToListAsync();
        var changed = false;
        foreach (var x in list.Where(x => x.Code == "" || x.Name == ""))
        {
            if (x.Code == "") x.Code = x.Prefix;
            if (x.Name == "") x.Name = DefaultName(x.DocumentType);
            changed = true;
        }
        // Groups with exactly one default are left alone; groups with none or several get exactly
        // one.
        foreach (var g in list.GroupBy(x => (x.DocumentType, x.Year)))
        {
            var defaults = g.Where(x => x.IsDefault).ToList();
            if (defaults.Count == 1) continue;
            // An active existing default wins; otherwise any series in the group, active first and
            // then lowest code. Example: two inactive defaults plus an active non-default C leaves
            // C as the only default.
            var keep = defaults.FirstOrDefault(x => x.IsActive) ?? g.OrderByDescending(x => x.IsActive).ThenBy(x => x.Code).First();
            foreach (var s in g) s.IsDefault = ReferenceEquals(s, keep);
            changed = true;
        }
        // Saves only when a code, name or default flag was changed.
        if (changed) await db.SaveChangesAsync();
    }

    /// <summary>
    /// Maps each document type to a group label; any type not listed falls back to the first label.
    /// </summary>
    public static string GroupName(DocumentType t) => t switch
    {
        DocumentType.Invoice or DocumentType.IssuedProforma or DocumentType.CreditNote => "Účtovné doklady tuzemské",
        DocumentType.ReceivedInvoice or DocumentType.ReceivedCreditNote or DocumentType.ReceivedProforma => "Účtovné doklady tuzemské",
        DocumentType.CashReceipt or DocumentType.CashExpense or DocumentType.BankStatement or DocumentType.Internal => "Účtovné doklady tuzemské",
        DocumentType.StockReceipt or DocumentType.StockIssue or DocumentType.StockAdjustment => "Sklad",
        DocumentType.Quote or DocumentType.OrderReceived or DocumentType.OrderIssued => "Neúčtovné doklady",
        DocumentType.DeliveryNote or DocumentType.PaymentOrder or DocumentType.Reminder => "Neúčtovné doklady",
        _ => "Účtovné doklady tuzemské"
    };

    /// <summary>
    /// Fallback series name used when Name is blank; types not listed use their enum name.
    /// </summary>
    public static string DefaultName(DocumentType t) => t switch
    {
        DocumentType.Invoice => "Odoslané faktúry",
        DocumentType.IssuedProforma => "Odoslané preddavkové faktúry",
        DocumentType.CreditNote => "Odoslané dobropisy",
        DocumentType.ReceivedInvoice => "Došlé faktúry",
        DocumentType.ReceivedCreditNote => "Došlé dobropisy",
        DocumentType.ReceivedProforma => "Došlé preddavkové faktúry",
        DocumentType.CashReceipt => "Príjmové pokladničné doklady",
        DocumentType.CashExpense => "Výdavkové pokladničné doklady",
        DocumentType.BankStatement => "Bankové výpisy",
        DocumentType.Internal => "Interné doklady",
        DocumentType.StockReceipt => "Príjemky",
        DocumentType.StockIssue => "Výdajky",
        DocumentType.StockAdjustment => "Inventúrne doklady",
        DocumentType.Quote => "Cenové ponuky",
        DocumentType.OrderReceived => "Došlé objednávky",
        DocumentType.OrderIssued => "Odoslané objednávky",
        DocumentType.DeliveryNote => "Dodacie listy",
        DocumentType.PaymentOrder => "Príkazy na úhradu",
        DocumentType.Reminder => "Upomienky",
        _ => t.ToString()
    };
}
