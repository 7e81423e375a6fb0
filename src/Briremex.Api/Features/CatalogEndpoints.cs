/*
 * Exposes HTTP endpoints on a route group for the chart of accounts, VAT rates (through
 * MapVatRates) and per-document-type posting rules. Each handler shown here calls RequireCompany
 * first, and create and rule insertion stamp its returned id onto new rows. Create and update both
 * run ValidateAccount and then Apply, so they normalise input the same way. Balance and
 * opening-balance handlers resolve the fiscal year through FiscalYears and pass the calculation to
 * AccountLedger. Bad input, duplicates and missing records are reported by throwing ApiException.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class CatalogEndpoints
{
    public static void MapCatalog(this RouteGroupBuilder g)
    {
        var a = g.MapGroup("/accounts");
        a.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return await db.Accounts.OrderBy(x => x.Number).ToListAsync();
        });
        // Create a new account.
        a.MapPost("", async (AccountInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Validation runs before the Trim on the next line, which is safe only because
            // ValidateAccount rejects a blank Number; the duplicate check then compares trimmed
            // values, so " 311 " conflicts with a stored "311".
            ValidateAccount(input);
            var number = input.Number.Trim();
            if (await db.Accounts.AnyAsync(x => x.Number == number))
                throw ApiException.Conflict($"Účet {input.Number} už existuje.");
            var x = new Account { CompanyId = companyId };
            Apply(x, input);
            db.Accounts.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/accounts/{x.Id}", x);
        });
        a.MapPut("/{id:guid}", async (Guid id, AccountInput input,
            AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            ValidateAccount(input);
            var number = input.Number.Trim();
            var x = await db.Accounts.FindAsync(id) ?? throw ApiException.NotFound("Účet");
            // The duplicate check excludes the account being edited, so saving it under its own
            // number succeeds.
            if (await db.Accounts.AnyAsync(o => o.Number == number && o.Id != id))
                throw ApiException.Conflict($"Účet {input.Number} už existuje.");
            // Journal lines refer to accounts by AccountNumber rather than by Id, so renumbering
            // an account that already has lines would detach them; the number is only frozen once
            // lines exist.
            if (x.Number != number
                && await db.JournalLines.AnyAsync(l => l.AccountNumber == x.Number))
                throw ApiException.Conflict("Číslo účtu s pohybmi nemožno zmeniť.");
            Apply(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });
        // Debit / credit turnover for every month of a year.
        a.MapGet("/{id:guid}/balances", async (Guid id, HttpRequest req,
            AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var account = await db.Accounts.FindAsync(id) ?? throw ApiException.NotFound("Účet");
            // A missing or non-numeric year query value falls back to the current calendar year,
            // e.g. ?year=abc behaves like no year at all.
            var year = int.TryParse((string?)req.Query["year"], out var y) ? y : DateTime.Today.Year;
            var fy = await FiscalYears.ByYearAsync(db, companyId, year)
                ?? throw ApiException.NotFound($"Účtovný rok {year}");
            return Results.Ok(await AccountLedger.MonthlyAsync(db, account, fy));
        });
        // Replace the opening balance of the given year.
        a.MapPost("/{id:guid}/opening-balance", async (Guid id, OpeningBalanceInput input,
            AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var account = await db.Accounts.FindAsync(id) ?? throw ApiException.NotFound("Účet");
            var fy = await FiscalYears.ByYearAsync(db, companyId, input.Year)
                ?? throw ApiException.NotFound($"Účtovný rok {input.Year}");
            return Results.Ok(await AccountLedger.SetOpeningBalanceAsync(
                db, companyId, account, fy, input.Debit, input.Credit));
        });
        a.MapGet("/{id:guid}/statements", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var account = await db.Accounts.FindAsync(id) ?? throw ApiException.NotFound("Účet");
            return Results.Ok(await AccountLedger.StatementsAsync(db, account));
        });
        a.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var x = await db.Accounts.FindAsync(id) ?? throw ApiException.NotFound("Účet");
            // An account referenced by journal lines is archived by clearing IsActive and returns
            // 200 with archived set to true; only an unused account is actually removed, returning
            // 204.
            if (await db.JournalLines.AnyAsync(l => l.AccountNumber == x.Number))
            {
                x.IsActive = false;
                await db.SaveChangesAsync();
                return Results.Ok(new { archived = true });
            }
            db.Accounts.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
        g.MapVatRates();
        var s = g.MapGroup("/settings");
        s.MapGet("/posting-rules", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Sorting happens in the query, while the ToDto projection runs in memory after
            // ToListAsync.
            return (await db.PostingRules.OrderBy(x => x.DocumentType).ToListAsync()).Select(ToDto);
        });
        s.MapPut("/posting-rules", async (List<PostingRuleDto> input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Upsert keyed by DocumentType against rules loaded once up front; stored rules whose
            // type is absent from the request are left unchanged.
            var rules = await db.PostingRules.ToListAsync();
            foreach (var dto in input)
            {
                var r = rules.FirstOrDefault(x => x.DocumentType == dto.DocumentType);
                if (r == null) { r = new PostingRule { CompanyId = companyId, DocumentType = dto.DocumentType }; db.PostingRules.Add(r); }
                // Every account field of a matched or new rule is overwritten from the DTO, so a
                // field omitted by the client replaces the stored value.
                r.ReceivableAccount = dto.ReceivableAccount; r.PayableAccount = dto.PayableAccount;
                r.VatOutputAccount = dto.VatOutputAccount; r.VatInputAccount = dto.VatInputAccount;
                r.DefaultRevenueAccount = dto.DefaultRevenueAccount; r.DefaultExpenseAccount = dto.DefaultExpenseAccount;
                r.CashAccount = dto.CashAccount; r.BankAccount = dto.BankAccount;
            }
            await db.SaveChangesAsync();
            // The list is read again after saving, so the response holds every stored rule,
            // including ones not in the request.
            return (await db.PostingRules.OrderBy(x => x.DocumentType).ToListAsync()).Select(ToDto);
        });
    }

    private static PostingRuleDto ToDto(PostingRule r) => new(r.DocumentType, r.ReceivableAccount, r.PayableAccount, r.VatOutputAccount, r.VatInputAccount, r.DefaultRevenueAccount, r.DefaultExpenseAccount, r.CashAccount, r.BankAccount);

    // Copy an AccountInput onto the entity (shared by create + update).
    private static void Apply(Account x, AccountInput i)
    {
        // Name is trimmed without a null check because ValidateAccount has already required it to
        // be non-blank.
        x.Number = i.Number.Trim(); x.Name = i.Name.Trim(); x.Type = i.Type; x.IsAnalytic = i.IsAnalytic; x.IsActive = i.IsActive;
        x.IsSaldoReceivable = i.IsSaldoReceivable;
        x.IsSaldoPayable = i.IsSaldoPayable;
        x.IsSaldoOther = i.IsSaldoOther;
        x.IsNonTax = i.IsNonTax;
        x.IsCorrective = i.IsCorrective;
        x.IsClosingAccount = i.IsClosingAccount;
        x.IsInternal = i.IsInternal;
        var carry = TrimOrNull(i.CarryOverAccount);
        // A carry-over account equal to the account's own number is stored as null, e.g. Number
        // "311" with CarryOverAccount " 311 " ends up with no carry-over.
        x.CarryOverAccount = carry == x.Number ? null : carry;
        x.Note = TrimOrNull(i.Note);
        x.ForeignName = TrimOrNull(i.ForeignName);
        var bs = TrimOrNull(i.BalanceSheetRow);
        // A row code is kept only if StatementCatalog knows it and it lies on the matching side:
        // balance-sheet rows must not be on the "income" side, and income-statement rows must be.
        // Unknown or mismatched codes become null silently instead of raising a validation error.
        x.BalanceSheetRow = bs != null && StatementCatalog.Find(bs) is { Side: not "income" } ? bs : null;
        var inc = TrimOrNull(i.IncomeStatementRow);
        x.IncomeStatementRow = inc != null && StatementCatalog.Find(inc) is { Side: "income" } ? inc : null;
        var tax = TrimOrNull(i.IncomeTaxLine);
        // Tax lines and analysis groups follow the same pattern: anything not recognised is
        // dropped to null.
        x.IncomeTaxLine = tax != null && IncomeTax.IsLine(tax) ? tax : null;
        var fa = TrimOrNull(i.FinancialAnalysisGroup);
        x.FinancialAnalysisGroup = fa != null && FinancialAnalysis.Groups.Contains(fa) ? fa : null;
    }

    private static void ValidateAccount(AccountInput i)
    {
        // Errors are gathered per field and thrown together, so the client sees every failing
        // field in one response.
        var err = new Dictionary<string, string[]>();
        // The pattern takes three digits with an optional dot and one to three digits, so "311",
        // "311.1" and "311.000" pass while "31", "311." and "311.0001" fail.
        if (string.IsNullOrWhiteSpace(i.Number) || !Regex.IsMatch(i.Number.Trim(), @"^\d{3}(\.\d{1,3})?$"))
            err["number"] = ["Číslo účtu musí mať tvar 311 alebo 311.000."];
        if (string.IsNullOrWhiteSpace(i.Name)) err["name"] = ["Názov účtu je povinný."];
        // Carry-over is optional; it is checked against the same pattern only when it is
        // non-blank.
        if (!string.IsNullOrWhiteSpace(i.CarryOverAccount) && !Regex.IsMatch(i.CarryOverAccount.Trim(), @"^\d{3}(\.\d{1,3})?$"))
            err["carryOverAccount"] = ["Účet pre prevod zostatku musí mať tvar 311 alebo 311.000."];
        if (err.Count > 0) throw ApiException.Validation(err);
    }

    /// <summary>
    /// Null, empty and whitespace-only strings all become null, and anything else is trimmed, e.g.
    /// " 602 " becomes "602".
    /// </summary>
    internal static string? TrimOrNull(string? v) => string.IsNullOrWhiteSpace(v) ? null : v.Trim();
}
