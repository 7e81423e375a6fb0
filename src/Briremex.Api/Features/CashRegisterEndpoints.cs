/*
 * Provides the HTTP endpoints for a company's cash registers: list, create, update and delete.
 * Each register has its own currency and chart-of-accounts account. Create and update call
 * Validate first. They then normalize the code to trimmed upper case for the uniqueness check, and
 * Apply copies the normalized input onto the entity. The create and update handlers clear the
 * default flag on other registers before the single SaveChangesAsync. The currency and account of
 * a register that has documents cannot be changed, and such a register cannot be deleted.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public record CashRegisterInput(
    string Code,
    string Name,
    string Currency,
    string AccountNumber,
    bool IsDefault,
    bool IsActive   = true,
    string? Note    = null,
    CashValuation Valuation = CashValuation.EcbDaily);

/// <summary>
/// Pokladnice firmy – každá má vlastnú menu a vlastný účet z osnovy.
/// </summary>
public static class CashRegisterEndpoints
{
    public static void MapCashRegisters(this RouteGroupBuilder g)
    {
        var e = g.MapGroup("/cash-registers");

        // Listing returns the default register first, then the rest ordered by code.
        e.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();

            // Seed-on-demand: firma bez pokladnice dostane predvolenú pokladnicu.
            if (!await db.CashRegisters.AnyAsync())
            {
                db.CashRegisters.Add(Seed.DefaultCashRegister(companyId));
                await db.SaveChangesAsync();
            }

            return Results.Ok(await db.CashRegisters
                .OrderByDescending(x => x.IsDefault).ThenBy(x => x.Code).ToListAsync());
        });

        e.MapPost("", async (CashRegisterInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            Validate(input);
            // This normalization matches Apply, so " kp1 " collides with an existing "KP1".
            var code = input.Code.Trim().ToUpperInvariant();
            if (await db.CashRegisters.AnyAsync(x => x.Code == code))
                throw ApiException.Conflict($"Pokladnica {code} už existuje.");

            var x = new CashRegister { CompanyId = companyId };
            Apply(x, input);

            // Prvá pokladnica je vždy predvolená.
            if (!x.IsDefault && !await db.CashRegisters.AnyAsync()) x.IsDefault = true;
            // This check runs after the first register is forced to be default. A first register
            // sent with IsActive false is therefore rejected even when IsDefault was false.
            if (x.IsDefault && !x.IsActive)
                throw ApiException.BadRequest("Predvolená pokladnica nemôže byť neaktívna.");
            // Old defaults are only changed in memory here and are saved together with the new row
            // by the SaveChangesAsync below.
            if (x.IsDefault)
                foreach (var o in await db.CashRegisters.Where(o => o.IsDefault).ToListAsync()) o.IsDefault = false;

            db.CashRegisters.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/cash-registers/{x.Id}", x);
        });

        e.MapPut("/{id:guid}", async (Guid id, CashRegisterInput input, AppDbContext db) =>
        {
            Validate(input);
            var x = await db.CashRegisters.FindAsync(id) ?? throw ApiException.NotFound("Pokladnica");
            var code = input.Code.Trim().ToUpperInvariant();
            // The register's own id is excluded, so saving it with an unchanged code passes.
            if (await db.CashRegisters.AnyAsync(o => o.Code == code && o.Id != id))
                throw ApiException.Conflict($"Pokladnica {code} už existuje.");

            // With a single register, clearing its default flag is refused, so at least one
            // default remains.
            if (!input.IsDefault && x.IsDefault && await db.CashRegisters.CountAsync() == 1)
                throw ApiException.BadRequest("Jediná pokladnica musí zostať predvolená.");
            // The stored flag is checked as well. Deactivating the current default is refused even
            // if the same request clears IsDefault, so another register must be made default
            // first.
            if (!input.IsActive && (input.IsDefault || x.IsDefault))
                throw ApiException.BadRequest("Predvolená pokladnica nemôže byť neaktívna.");

            // Menu a účet pokladnice, ktorá už má doklady, nemožno zmeniť.
            var currency = string.IsNullOrWhiteSpace(input.Currency) ? "EUR" : input.Currency.Trim().ToUpperInvariant();
            // Currency is normalized the same way as in Apply, so input " eur " equals a stored
            // "EUR" and counts as no change. The account is compared after trimming.
            if ((currency != x.Currency
                 || input.AccountNumber.Trim() != x.AccountNumber)
                && await db.Documents.AnyAsync(d => d.CashRegisterId == id))
                throw ApiException.Conflict($"Pokladnica {x.Code} už má doklady – menu a účet nemožno zmeniť. Založte novú pokladnicu.");

            // Other defaults are cleared before Apply sets this register's flag. Both changes are
            // saved in one call.
            if (input.IsDefault)
                foreach (var o in await db.CashRegisters.Where(o => o.IsDefault && o.Id != id).ToListAsync()) o.IsDefault = false;

            Apply(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });

        e.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.CashRegisters.FindAsync(id) ?? throw ApiException.NotFound("Pokladnica");
            // The last-register check comes first, so deleting the only register reports that
            // reason rather than its default status.
            if (await db.CashRegisters.CountAsync() == 1)
                throw ApiException.Conflict("Poslednú pokladnicu nemožno zmazať.");
            if (x.IsDefault)
                throw ApiException.Conflict("Predvolenú pokladnicu nemožno zmazať – najprv nastavte inú ako predvolenú.");
            if (await db.Documents.AnyAsync(d => d.CashRegisterId == id))
                throw ApiException.Conflict($"Pokladnica {x.Code} má doklady – nemožno ju zmazať, označte ju ako neaktívnu.");
            if (await db.CashRegisterClosings.AnyAsync(c => c.CashRegisterId == id))
                throw ApiException.Conflict("Pokladnica má históriu uzávierok. Označte ju ako neaktívnu.");

            db.CashRegisters.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// All field errors are collected under camelCase keys and thrown together, so one response
    /// lists every invalid field.
    /// </summary>
    private static void Validate(CashRegisterInput i)
    {
        var errs = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Code)) errs["code"] = ["Kód je povinný."];
        else if (i.Code.Trim().Length > 10) errs["code"] = ["Kód má najviac 10 znakov."];
        if (string.IsNullOrWhiteSpace(i.Name)) errs["name"] = ["Názov je povinný."];
        // A blank currency passes here and becomes EUR in Apply.
        if (!string.IsNullOrWhiteSpace(i.Currency)
            && !System.Text.RegularExpressions.Regex.IsMatch(i.Currency.Trim().ToUpperInvariant(), @"^[A-Z]{3}$"))
            errs["currency"] = ["Mena je 3-písmenový kód (EUR)."];
        // The account must be three digits with an optional dot and three more, e.g. "211" and
        // "211.000" pass, "2110" and "211.00" fail.
        if (string.IsNullOrWhiteSpace(i.AccountNumber)
            || !System.Text.RegularExpressions.Regex.IsMatch(i.AccountNumber.Trim(), @"^\d{3}(\.\d{3})?$"))
            errs["accountNumber"] = ["Zadajte účet z osnovy (napr. 211.000)."];
        if (errs.Count > 0) throw ApiException.Validation(errs);
    }

    private static void Apply(CashRegister x, CashRegisterInput i)
    {
        x.Code = i.Code.Trim().ToUpperInvariant();
        x.Name = i.Name.Trim();
        x.Currency = string.IsNullOrWhiteSpace(i.Currency) ? "EUR" : i.Currency.Trim().ToUpperInvariant();
        x.AccountNumber = i.AccountNumber.Trim();
        x.IsDefault = i.IsDefault;
        x.IsActive = i.IsActive;
        x.Note = string.IsNullOrWhiteSpace(i.Note) ? null : i.Note.Trim();
        // EUR registers always get EcbDaily valuation. Other currencies keep the requested
        // valuation.
        x.Valuation = x.Currency == "EUR" ? CashValuation.EcbDaily : i.Valuation;
    }
}
