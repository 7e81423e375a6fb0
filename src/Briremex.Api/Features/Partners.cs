/*
 * Serves the partner endpoints under /partners: a filtered, sorted and paged list, a single read,
 * create, update, delete, and a per-partner summary of sales or purchase documents. Create and
 * update share one path: Validate checks the input fields, ValidatePriceLevelAsync checks the
 * referenced price level, and Apply copies trimmed values onto the entity and rebuilds the
 * SearchKey that the list searches. Delete removes a partner only when no document points to it.
 * Otherwise it clears IsActive, which hides the partner from the default list.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class PartnerEndpoints
{
    public static void MapPartners(this RouteGroupBuilder g)
    {
        var api = g.MapGroup("/partners");

        api.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // ListQuery supplies the search text, sort field, direction and paging values parsed
            // from the request.
            var q0 = ListQuery.From(req);
            var q = db.Partners.AsQueryable();
            // "inactive" zahŕňa aj neaktívnych partnerov; predvolene len aktívni.
            var incl = string.Equals(req.Query["inactive"], "true", StringComparison.OrdinalIgnoreCase)
                       || req.Query["inactive"] == "1";
            if (!incl) q = q.Where(x => x.IsActive);
            if (!string.IsNullOrWhiteSpace(q0.Search))
            {
                var s = SearchText.Normalize(q0.Search);
                // The search text is normalized and matched as a substring of SearchKey, which
                // Apply builds from code, name, IČO, IČ DPH, city, email and short name.
                q = q.Where(x => x.SearchKey.Contains(s));
            }

            // "property": partneri priradení k danej nehnuteľnosti cez TargetId priradenia.
            if (Guid.TryParse(req.Query["property"], out var property))
                q = q.Where(x => db.PropertyAssignments.Any(a =>
                    a.PropertyId == property && a.TargetId == x.Id));

            // The count is taken after every filter but before paging, so the total covers all
            // matches and not just the current page.
            var total = await q.CountAsync();
            var desc = q0.Dir.Equals("desc", StringComparison.OrdinalIgnoreCase);
            // The sort value is lowercased, and an unknown or missing value falls back to Name;
            // for example sort=CITY&dir=DESC orders by City descending.
            q = (q0.Sort?.ToLower()) switch
            {
                "code" => desc ? q.OrderByDescending(x => x.Code) : q.OrderBy(x => x.Code),
                "city" => desc ? q.OrderByDescending(x => x.City) : q.OrderBy(x => x.City),
                "ico" => desc ? q.OrderByDescending(x => x.Ico) : q.OrderBy(x => x.Ico),
                _ => desc ? q.OrderByDescending(x => x.Name) : q.OrderBy(x => x.Name)
            };
            var items = await q.Skip(q0.Skip).Take(q0.Take).ToListAsync();
            return Results.Ok(new Paged<Partner>(items, total, q0.Page, q0.Take));
        }).Produces<Paged<Partner>>();

        // A missing id raises not found from inside the expression, so the success branch always
        // has a partner.
        api.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            await db.Partners.FindAsync(id) is { } x ? Results.Ok(x) : throw ApiException.NotFound("Partner"))
            .Produces<Partner>();

        // Pohľad súvah partnera: "incoming" = naše vystavené (predaj, partner je odberateľ),
        // "outgoing" = prijaté (kúpa, partner je dodávateľ). Ostatné typy (náklady, banka,
        // výplatné pásky) sa sem neskladajú.
        api.MapGet("/{id:guid}/documents-summary", async (Guid id, string? side,
            AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // This only checks that the partner exists; the loaded entity is discarded.
            _ = await db.Partners.FindAsync(id) ?? throw ApiException.NotFound("Partner");
            // Any side other than "outgoing", including a missing one, selects the issued document
            // types.
            DocumentType[] types = side == "outgoing"
                ? [DocumentType.ReceivedInvoice, DocumentType.ReceivedProforma, DocumentType.ReceivedCreditNote]
                : [DocumentType.IssuedInvoice, DocumentType.IssuedProforma, DocumentType.IssuedCreditNote];
            var today = Dates.Today();

            var rows = await db.Documents
                .Where(d => types.Contains(d.Type) && d.PartnerId == id)
                .Select(d => new { d.TotalGross, d.PaidAmount, d.DueDate, Invoiced = d.ConvertedToId != null })
                .ToListAsync();
            // Documents with ConvertedToId set are left out of every bucket. A document counts as
            // paid when at most 0.004 remains unpaid: gross 100.00 with 99.997 paid leaves 0.003
            // and is paid, but 99.99 paid leaves 0.01 and stays open. Overpaid documents also
            // count as paid.
            var paid = rows.Where(d => !d.Invoiced && d.TotalGross - d.PaidAmount <= 0.004m).ToList();
            var open = rows.Where(d => !d.Invoiced && d.TotalGross - d.PaidAmount > 0.004m).ToList();
            // An open document is overdue only if its due date is strictly before today; one due
            // today or with no due date counts as in due.
            var overdue = open.Where(d => d.DueDate.HasValue && d.DueDate.Value < today).ToList();
            var inDue = open.Where(d => !(d.DueDate.HasValue && d.DueDate.Value < today)).ToList();
            // The buckets are, in order: all non-converted, paid, open, in due and overdue. Each
            // one sums TotalGross, not the unpaid remainder.
            return Results.Ok(new PartnerDocumentsSummary(
                Bucket(paid.Concat(open).ToList(), d => d.TotalGross), Bucket(paid, d => d.TotalGross),
                Bucket(open, d => d.TotalGross), Bucket(inDue, d => d.TotalGross), Bucket(overdue, d => d.TotalGross)));
        }).Produces<PartnerDocumentsSummary>();

        IdempotencyEndpoints.Idempotent(api.MapPost("", async (PartnerInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            Validate(input);
            await ValidatePriceLevelAsync(input, db);
            var x = new Partner { CompanyId = companyId };
            Apply(x, input);
            // A blank code is replaced by the next numeric code, and the uniqueness check below
            // then applies to both supplied and generated codes.
            if (string.IsNullOrWhiteSpace(x.Code))
                x.Code = await NextCode(db);
            if (await db.Partners.AnyAsync(o => o.Code == x.Code))
                throw ApiException.Conflict($"Partner s kódom {x.Code} už existuje.");
            db.Partners.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/partners/{x.Id}", x);
        }).Produces<Partner>(StatusCodes.Status201Created));

        api.MapPut("/{id:guid}", async (Guid id, PartnerInput input, AppDbContext db) =>
        {
            Validate(input);
            await ValidatePriceLevelAsync(input, db);
            var x = await db.Partners.FindAsync(id) ?? throw ApiException.NotFound("Partner");
            // The partner's own id is excluded, so saving an unchanged code does not conflict with
            // itself.
            if (await db.Partners.AnyAsync(o => o.Code == input.Code && o.Id != id))
                throw ApiException.Conflict($"Partner s kódom {input.Code} už existuje.");
            Apply(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        }).Produces<Partner>();

        api.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.Partners.FindAsync(id) ?? throw ApiException.NotFound("Partner");
            // A partner referenced by any document is archived and the call returns 200 with the
            // archived flag; otherwise the row is removed and the call returns 204.
            if (await db.Documents.AnyAsync(d => d.PartnerId == id))
            {
                x.IsActive = false;
                await db.SaveChangesAsync();
                return Results.Ok(new PartnerDeleteResult(true));
            }
            db.Partners.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces<PartnerDeleteResult>() // 200 {archived} z vetvy vyššie, 204 (void) z vetvy nižšie
          .Produces(StatusCodes.Status204NoContent);
    }

    internal static async Task<string> NextCode(AppDbContext db)
    {
        // Every code is loaded, and codes that are not integers count as 0. For example, codes
        // "00007", "ABC" and "00012" give "00013", and an empty table gives "00001". Past 99999
        // the format simply produces more digits.
        var codes = await db.Partners.Select(x => x.Code).ToListAsync();
        var n = codes.Select(c => int.TryParse(c, out var v) ? v : 0).DefaultIfEmpty(0).Max() + 1;
        return n.ToString("00000");
    }

    private static void Validate(PartnerInput i)
    {
        // Errors are collected per field key and thrown together, so the client receives every
        // failing field at once.
        var e = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) e["name"] = ["Názov partnera je povinný."];
        // IČO is optional, but when present its trimmed value must be exactly eight digits.
        if (!string.IsNullOrWhiteSpace(i.Ico) && (i.Ico.Trim().Length != 8 || !i.Ico.Trim().All(char.IsDigit)))
            e["ico"] = ["IČO musí mať 8 číslic."];
        if (i.DefaultDueDays is < 0 or > 365) e["defaultDueDays"] = ["Splatnosť musí byť 0 až 365 dní."];
        if (!string.IsNullOrWhiteSpace(i.Iban) && !IbanOk(i.Iban)) e["iban"] = ["Neplatný IBAN."];
        if (!string.IsNullOrWhiteSpace(i.Iban2) && !IbanOk(i.Iban2)) e["iban2"] = ["Neplatný IBAN."];
        // PeppolIds.Normalize gets the shared error dictionary before the count check; its return
        // value is not used here.
        Features.EInvoice.PeppolIds.Normalize(i.PeppolId, "peppolId", e);
        if (e.Count > 0) throw ApiException.Validation(e);
    }

    private static void Apply(Partner x, PartnerInput i)
    {
        // A missing code becomes an empty string, which the create handler then replaces with a
        // generated code.
        x.Code = i.Code?.Trim() ?? "";
        x.Name = i.Name.Trim();
        x.Ico = N(i.Ico); x.Dic = N(i.Dic); x.IcDph = N(i.IcDph);
        x.Street = N(i.Street); x.City = N(i.City); x.Zip = N(i.Zip);
        x.Country = string.IsNullOrWhiteSpace(i.Country) ? "SK" : i.Country.Trim();
        x.Email = N(i.Email); x.Phone = N(i.Phone);
        x.Iban = Iban(i.Iban);
        x.DefaultDueDays = i.DefaultDueDays; x.Note = N(i.Note);
        x.IsActive = i.IsActive;
        x.ShortName = N(i.ShortName);
        // When IsVatPayer is not sent, it is inferred from IcDph: a non-blank IČ DPH makes the
        // partner a VAT payer.
        x.IsVatPayer = i.IsVatPayer ?? !string.IsNullOrWhiteSpace(x.IcDph);
        x.IsNaturalPerson = i.IsNaturalPerson;
        x.ContactFirstName = N(i.ContactFirstName);
        x.ContactLastName = N(i.ContactLastName);
        x.Web = N(i.Web);
        x.Iban2 = Iban(i.Iban2);
        x.Bic = N(i.Bic)?.ToUpperInvariant();
        x.PriceLevelId = i.PriceLevelId;
        // PeppolId and AcceptsEInvoices change only when they are sent, so an update without them
        // keeps the stored values. Every other field is overwritten, and blank inputs clear it to
        // null.
        if (i.PeppolId is not null) x.PeppolId = Features.EInvoice.PeppolIds.Normalize(i.PeppolId, "peppolId", new Dictionary<string, string[]>());
        if (i.AcceptsEInvoices is { } accepts) x.AcceptsEInvoices = accepts;
        // SearchKey is rebuilt last, so it reflects the values just applied.
        x.SearchKey = SearchText.Key(x.Code, x.Name, x.Ico, x.IcDph, x.City, x.Email, x.ShortName);
    }

    private static async Task ValidatePriceLevelAsync(PartnerInput i, AppDbContext db)
    {
        // A partner without a price level needs no check.
        if (i.PriceLevelId is not { } id) return;
        // The level must exist and be active; an inactive level is rejected the same way as a
        // missing one.
        if (!await db.PriceLevels.AnyAsync(l => l.Id == id && l.IsActive))
            throw ApiException.Validation(new()
            {
                ["priceLevelId"] = ["Vyberte aktívnu cenovú úroveň firmy."]
            });
    }

    /// <summary>
    /// Blank or whitespace input becomes null; any other input is trimmed.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
    /// <summary>
    /// Spaces are removed and letters uppercased, so "ab12 3456" is stored as "AB123456".
    /// </summary>
    private static string? Iban(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Replace(" ", "").ToUpperInvariant();
    private static bool IbanOk(string s)
    {
        var v = s.Replace(" ", "").ToUpperInvariant();
        // Only the shape is checked: 15 to 34 characters after removing spaces, two letters then
        // two digits at the start, and only letters or digits throughout.
        return v.Length is >= 15 and <= 34 && char.IsLetter(v[0]) && char.IsLetter(v[1]) && char.IsDigit(v[2]) && char.IsDigit(v[3]) && v.All(char.IsLetterOrDigit);
    }

    /// <summary>
    /// An empty list gives a count of 0 and a sum of 0.
    /// </summary>
    internal static PartnerDocumentsBucket Bucket<T>(List<T> xs, Func<T, decimal> total) => new(xs.Count, xs.Sum(total));
}
