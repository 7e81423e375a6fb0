/*
 * Maps the bank-rule endpoints under /bank/rules: list, create, update and delete rules, seed
 * rules from a default list, and dry-run a rule against recent statements. Each handler calls
 * RequireCompany first. Create and update run BankRules.ValidateAsync before Apply copies the
 * input onto the entity. Create, update and defaults then re-read the rules through
 * BankRules.ListAsync, so they return the same DTO shape as the list endpoint.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public sealed record BankRuleDefaultsResult(int Added, List<BankRuleDto> Rules);

public sealed record BankRuleTestResult(int Statements, List<BankRuleHit> Hits);

public static class BankRuleEndpoints
{
    public static void MapBankRules(this RouteGroupBuilder g)
    {
        var b = g.MapGroup("/bank/rules");

        b.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await BankRules.ListAsync(db));
        }).Produces<List<BankRuleDto>>();

        b.MapPost("", async (
            BankRuleInput input,
            AppDbContext db,
            ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            await BankRules.ValidateAsync(db, input);
            var rule = new BankRule { CompanyId = companyId };
            BankRules.Apply(rule, input);
            // A sequence of 0 places the rule after the current highest. If the highest is 30, the
            // new rule gets 40; with no rules it gets 10. The int? cast makes MaxAsync return null
            // on an empty table instead of throwing.
            if (rule.SequenceNo == 0)
                rule.SequenceNo = await db.BankRules.Select(x => (int?)x.SequenceNo).MaxAsync() is { } max
                    ? max + 10 : 10;
            db.BankRules.Add(rule);
            await db.SaveChangesAsync();
            // The response DTO is taken from the full list by id, so it is shaped exactly as in
            // the list endpoint.
            return Results.Created($"/api/bank/rules/{rule.Id}",
                (await BankRules.ListAsync(db)).First(d => d.Id == rule.Id));
        }).Produces<BankRuleDto>(StatusCodes.Status201Created);

        b.MapPut("/{id:guid}", async (
            Guid id,
            BankRuleInput input,
            AppDbContext db,
            ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // An unknown id fails with NotFound before the input is validated.
            var rule = await db.BankRules.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw ApiException.NotFound("Pravidlo");
            await BankRules.ValidateAsync(db, input);
            BankRules.Apply(rule, input);
            await db.SaveChangesAsync();
            return Results.Ok((await BankRules.ListAsync(db)).First(d => d.Id == rule.Id));
        }).Produces<BankRuleDto>();

        b.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var rule = await db.BankRules.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw ApiException.NotFound("Pravidlo");
            db.BankRules.Remove(rule);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(StatusCodes.Status204NoContent);

        // nové pravidlá zo štartového zoznamu — len ak existuje aj príslušný aktívny účet
        b.MapPost("/defaults", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var existing = await db.BankRules.Select(x => x.Name).ToListAsync();
            var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();
            // A default is added only if no existing rule has the same name and its account number
            // belongs to an active account. Running this again adds nothing whose name is already
            // present, and Added counts only the new rules.
            var added = BankRules.Defaults(companyId)
                .Where(d => !existing.Contains(d.Name) && accounts.Contains(d.AccountNumber))
                .ToList();
            db.BankRules.AddRange(added);
            await db.SaveChangesAsync();
            return Results.Ok(new BankRuleDefaultsResult(added.Count, await BankRules.ListAsync(db)));
        }).Produces<BankRuleDefaultsResult>();

        // test pravidla na naposledy nahratých výpisoch — bez toho, aby sa čokoľvek spárovalo
        b.MapPost("/test", async (BankRuleInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // The rule is never attached to the context, so testing saves nothing. IsActive is
            // forced to true on both the entity and the input, so an inactive draft can still be
            // tried.
            var rule = new BankRule { IsActive = true };
            BankRules.Apply(rule, input with { IsActive = true });
            // len posledných 50 výpisov
            var statements = await db.BankStatements.Include(s => s.Lines)
                .OrderByDescending(s => s.StatementDate).Take(50).ToListAsync();
            // A hit is flagged when the line already has a matched document or an account number.
            // Hits are sorted newest first and capped at 100, and Statements reports how many
            // statements were scanned, at most 50.
            var hits = statements
                .SelectMany(s => s.Lines.Where(l => BankRules.Matches(rule, l, s.BankAccountId))
                    .Select(l => new BankRuleHit(s.Id, s.Number, l.LineNo, l.Date, l.Amount,
                        l.CounterpartyName, l.Message, l.VariableSymbol, l.ConstantSymbol,
                        l.MatchedDocumentId.HasValue || l.AccountNumber is not null)))
                .OrderByDescending(h => h.Date).ThenBy(h => h.LineNo).Take(100).ToList();
            return Results.Ok(new BankRuleTestResult(statements.Count, hits));
        }).Produces<BankRuleTestResult>();
    }
}
