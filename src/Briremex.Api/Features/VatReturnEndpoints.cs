/*
 * Builds the VAT return and the VAT control statement from the VAT books and serves them as JSON,
 * PDF and XML over GET routes. RangeAsync turns the request into a period using the company's VAT
 * period. The inner Compute asks BuildRowsAsync for summed rows from documents, advances, VAT on
 * payment, instalments and journal entries that have no document. It then applies the deduction
 * coefficient, the annual coefficient settlement and the carried-over excess deduction, and maps
 * the result onto numbered return lines. For supplementary filings, both the return and the
 * control statement are compared with the JSON stored on the last cancelled closing of the period.
 * The Diff helpers subtract the stored state from the new one, row by row.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Hlásenie k dani z pridanej hodnoty a kontrolný výkaz DPH z kníh DPH</summary>
public static class VatReturnEndpoints
{
    /// <summary>
    /// One register row of the control statement; Diff pairs rows by DocumentNumber and Rate and
    /// keeps partner, name and date from the first row of each pair.
    /// </summary>
    public record KvRow(string PartnerIcDph, string PartnerName, string DocumentNumber, DateOnly Date,
        decimal Rate, decimal Base, decimal Tax);

    /// <summary>Kontrolný výkaz DPH uložený s uzávierkou</summary>
    public record StoredControl(
        List<KvRow> A1, List<KvRow> B2,
        List<KvRow>? B1 = null, List<KvA2Row>? A2 = null,
        List<KvCreditRow>? C1 = null, List<KvCreditRow>? C2 = null,
        KvSumRow? B31 = null, List<KvSupplierRow>? B32 = null,
        List<KvSumRow>? D1 = null, List<KvSumRow>? D2 = null)
    {
        /// <summary>
        /// Only A1 and B2 are required; the other sections are nullable, so stored JSON without
        /// them deserializes to null and the supplementary branch below substitutes empty lists.
        /// </summary>
        public static StoredControl From(ControlStatement s) =>
            new(s.A1, s.B2, s.B1, s.A2, s.C1, s.C2, s.B31, s.B32, s.D1, s.D2);
    }

    /// <summary>
    /// Registers the VAT routes on the group; each handler resolves the company through cc on every
    /// request.
    /// </summary>
    public static void MapVatReturn(this RouteGroupBuilder g)
    {
        // Kind and period are read from the query inside Compute(HttpRequest, …); an unknown kind
        // becomes "riadne".
        g.MapGet("/reports/vat-return", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await Compute(req, db, cc)))
            .Produces<VatReturn>();

        // Reports the company's VAT registration flags and picks the default rate code valid on
        // today's date from all configured rates.
        g.MapGet("/vat/policy", async (AppDbContext db, ICompanyContext cc) =>
        {
            var status = await VatPolicy.OfAsync(db, cc.RequireCompany());
            return Results.Ok(new Vat.VatPolicyDto(
                status.IsVatPayer, status.Registration, status.RegistrationLabel,
                status.BooksVat, status.FilesReturn, status.FilesControlStatement,
                status.FilesSummaryStatement,
                VatPolicy.DefaultRateCode(status, await VatRates.AllAsync(db), DateOnly.FromDateTime(DateTime.Today))));
        }).Produces<Vat.VatPolicyDto>();

        // Renders the same VatReturn that the JSON route returns; the file name combines the
        // period start as year and month with the kind.
        g.MapGet("/reports/vat-return/pdf", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var r = await Compute(req, db, cc);
            // The company entity is needed by the PDF renderer; a missing company ends the request
            // as NotFound.
            var company = await db.Companies.FindAsync(cc.RequireCompany())
                          ?? throw ApiException.NotFound("Firma");
            var bytes = VatReturnPdf.Render(r, company);
            return Results.File(bytes, "application/pdf", $"DPH_{r.From:yyyyMM}_{r.Kind}.pdf");
        }).Produces<Stream>(contentType: "application/pdf");

        // XML export of the return; unlike the JSON route, it leaves the content to
        // FilingXmlVatReturn and only maps the kind.
        g.MapGet("/reports/vat-return/xml", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var (from, to) = await RangeAsync(req, db, cc);
            // Matching is case-insensitive, and anything other than "opravne" or "dodatocne",
            // including a missing value, maps to Riadne.
            var kind = (req.Query["kind"].FirstOrDefault() ?? "").ToLowerInvariant() switch
            {
                "opravne" => Features.Filing.Models.VatReturnKind.Opravne,
                "dodatocne" => Features.Filing.Models.VatReturnKind.Dodatocne,
                _ => Features.Filing.Models.VatReturnKind.Riadne,
            };
            var (xml, fileName) = await Features.Filing.FilingXmlVatReturn.ForPeriodAsync(db, cc, from, to, kind);
            return Results.File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml", fileName);
        }).Produces<Stream>(contentType: "application/xml");

        // Control statement as JSON, optionally as a difference against the last cancelled
        // closing.
        g.MapGet("/reports/vat-control", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // Called only for its company check; the value is discarded because the range and
            // statement are looked up separately.
            _ = cc.RequireCompany();
            var (from, to) = await RangeAsync(req, db, cc);
            // The lowercased kind goes to ComputeAsync and into the response as given; only
            // "dodatocny" changes the flow below.
            var kind = (req.Query["kind"].FirstOrDefault() ?? "riadny").ToLowerInvariant();
            var s = await VatControlStatement.ComputeAsync(db, from, to, kind);

            int? previousNo = null;
            DateTime? previousCancelledAt = null;
            var hasPrevious = false;
            // Only a supplementary statement is turned into a difference; without a cancelled
            // closing that has ControlJson, the full current statement is returned and hasPrevious
            // stays false.
            if (kind == "dodatocny")
            {
                var last = await VatClosingEndpoints.LastCancelledAsync(db, from, to);
                if (last?.ControlJson is { } json)
                {
                    // A null deserialization becomes an empty statement, so every diff returns the
                    // current rows. B31 is a single sum row, so it is subtracted field by field,
                    // with a missing stored B31 counted as zero.
                    var stored = JsonSerializer.Deserialize<StoredControl>(json)
                                 ?? new StoredControl([], []);
                    // Dodatočný kontrolný výkaz = nový stav mínus stav podaný pri uzávierke, po riadkoch registrov.
                    s = s with
                    {
                        A1 = Diff(s.A1, stored.A1),
                        B2 = Diff(s.B2, stored.B2),
                        B1 = Diff(s.B1, stored.B1 ?? []),
                        C1 = DiffCredit(s.C1, stored.C1 ?? []),
                        C2 = DiffCredit(s.C2, stored.C2 ?? []),
                        A2 = DiffA2(s.A2, stored.A2 ?? []),
                        B31 = s.B31 with { Base = Money.R2(s.B31.Base - (stored.B31?.Base ?? 0)), Tax = Money.R2(s.B31.Tax - (stored.B31?.Tax ?? 0)) },
                        B32 = DiffSuppliers(s.B32, stored.B32 ?? []),
                        D1 = DiffSums(s.D1, stored.D1 ?? []),
                        D2 = DiffSums(s.D2, stored.D2 ?? []),
                    };
                    // Tells the client which cancelled closing the differences were computed
                    // against.
                    hasPrevious = true;
                    previousNo = last.SequenceNo;
                    previousCancelledAt = last.CancelledAt;
                }
            }
            // Returns the raw sections, with B31 under the key B31A2, along with D totals and
            // per-section rounded sums; the B.3 totals add the single B31 row to the sum of the
            // B32 supplier rows.
            return Results.Ok(new
            {
                from, to, kind, hasPrevious,
                previousNo, previousCancelledAt,
                A1 = s.A1, A2 = s.A2, B1 = s.B1, B2 = s.B2,
                B31A2 = s.B31, B32 = s.B32, C1 = s.C1, C2 = s.C2, D1 = s.D1, D2 = s.D2,
                D1Totals = VatControlStatement.DTotals(s.D1),
                D2Totals = VatControlStatement.DTotals(s.D2),
                totals = new
                {
                    A1Base = Money.R2(s.A1.Sum(r => r.Base)), A1Tax = Money.R2(s.A1.Sum(r => r.Tax)),
                    A2Base = Money.R2(s.A2.Sum(r => r.Base)),
                    B1Base = Money.R2(s.B1.Sum(r => r.Base)), B1Tax = Money.R2(s.B1.Sum(r => r.Tax)),
                    B2Base = Money.R2(s.B2.Sum(r => r.Base)), B2Tax = Money.R2(s.B2.Sum(r => r.Tax)),
                    B31Base = Money.R2(s.B31.Base + s.B32.Sum(r => r.Base)),
                    B31Tax = Money.R2(s.B31.Tax + s.B32.Sum(r => r.Tax)),
                    C1Base = Money.R2(s.C1.Sum(r => r.Base)), C1Tax = Money.R2(s.C1.Sum(r => r.Tax)),
                    C2Base = Money.R2(s.C2.Sum(r => r.Base)), C2Tax = Money.R2(s.C2.Sum(r => r.Tax)),
                    D1Base = Money.R2(s.D1.Sum(r => r.Base)), D1Tax = Money.R2(s.D1.Sum(r => r.Tax)),
                    D2Base = Money.R2(s.D2.Sum(r => r.Base)), D2Tax = Money.R2(s.D2.Sum(r => r.Tax)),
                },
            });
        });

        // XML export of the control statement; the kind is restricted to "opravny" or "dodatocny",
        // and any other value becomes "riadny".
        g.MapGet("/reports/vat-control/xml", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var (from, to) = await RangeAsync(req, db, cc);
            var raw = (req.Query["kind"].FirstOrDefault() ?? "").ToLowerInvariant();
            var kind = raw is "opravny" or "dodatocny" ? raw : "riadny";
            var (xml, fileName) =
                await Features.Filing.FilingXmlControlStatement.ForPeriodAsync(db, cc, from, to, kind);
            return Results.File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml", fileName);
        }).Produces<Stream>(contentType: "application/xml");
    }

    /// <summary>Rozdiel dvoch kontrolných výkazov kategórie C po riadkoch registra: (doklad, sadzba) nového stavu mínus minulého.</summary>
    public static List<KvCreditRow> DiffCredit(List<KvCreditRow> current, List<KvCreditRow> previous)
    {
        // Credit rows are converted to KvRow so the generic Diff can pair them by document and
        // rate; OriginalNumber is lost here and restored below.
        var diff = Diff(current.Select(r => new KvRow(r.PartnerIcDph, r.PartnerName, r.DocumentNumber, r.Date, r.Rate, r.Base, r.Tax)).ToList(),
            previous.Select(r => new KvRow(r.PartnerIcDph, r.PartnerName, r.DocumentNumber, r.Date, r.Rate, r.Base, r.Tax)).ToList());
        // Číslo pôvodnej faktúry sa berie z nového stavu; z minulého len pri riadku, ktorý v novom stave chýba.
        var originals = current.Concat(previous).GroupBy(r => r.DocumentNumber).ToDictionary(g => g.Key, g => g.First().OriginalNumber);
        // Every diff row comes from current or previous, so its document number is in originals;
        // because originals is keyed by document alone, all rates of one document share the same
        // original number.
        return diff.Select(r => new KvCreditRow(r.PartnerIcDph, r.PartnerName, r.DocumentNumber,
            originals.GetValueOrDefault(r.DocumentNumber), r.Date, r.Rate, r.Base, r.Tax)).ToList();
    }

    /// <summary>Rozdiel riadkov A.2 po doklade a kóde tovaru: základ a množstvo nového stavu mínus minulého.</summary>
    public static List<KvA2Row> DiffA2(List<KvA2Row> current, List<KvA2Row> previous) =>
        current.Concat(previous.Select(r => r with { Base = -r.Base, Quantity = -r.Quantity }))
            .GroupBy(r => (r.DocumentNumber, r.Code, r.Unit))
            .Select(g => g.First() with { Base = Money.R2(g.Sum(r => r.Base)), Quantity = g.Sum(r => r.Quantity) })
            .Where(r => r.Base != 0 || r.Quantity != 0).ToList();

    /// <summary>Rozdiel súhrnných riadkov D.1 a D.2 po sadzbe: nový stav mínus minulý, nulové rozdiely vypadnú.</summary>
    public static List<KvSumRow> DiffSums(List<KvSumRow> current, List<KvSumRow> previous) =>
        current.Concat(previous.Select(r => r with { Base = -r.Base, Tax = -r.Tax }))
            .GroupBy(r => r.Rate)
            .Select(g => g.First() with { Base = Money.R2(g.Sum(r => r.Base)), Tax = Money.R2(g.Sum(r => r.Tax)) })
            .Where(r => r.Base != 0 || r.Tax != 0).ToList();

    /// <summary>Rozdiel riadkov B.3.2 po dodávateľovi: nový stav mínus minulý, nulové rozdiely vypadnú.</summary>
    public static List<KvSupplierRow> DiffSuppliers(List<KvSupplierRow> current, List<KvSupplierRow> previous) =>
        current.Concat(previous.Select(r => r with { Base = -r.Base, Tax = -r.Tax }))
            .GroupBy(r => (r.PartnerIcDph, r.PartnerDic))
            .Select(g => g.First() with { Base = Money.R2(g.Sum(r => r.Base)), Tax = Money.R2(g.Sum(r => r.Tax)) })
            .Where(r => r.Base != 0 || r.Tax != 0).ToList();

    /// <summary>Riadky A1 a B2 riadneho kontrolného výkazu za obdobie – pre uzávierku</summary>
    public static async Task<(List<KvRow> A1, List<KvRow> B2)> ControlRowsAsync(AppDbContext db, DateOnly from, DateOnly to)
    {
        // Always computes the regular kind, whatever kind a closing is for; only A1 and B2 are
        // returned to the caller.
        var s = await VatControlStatement.ComputeAsync(db, from, to, "riadny");
        return (s.A1, s.B2);
    }

    /// <summary>Rozdiel dvoch sum riadkov kontrolného výkazu po párovaní dokladu a sadzby.</summary>
    public static List<KvRow> Diff(List<KvRow> current, List<KvRow> previous)
    {
        // Pairing key is document number plus rate, so the same document at two rates yields two
        // independent rows.
        static string Key(KvRow r) => $"{r.DocumentNumber}|{r.Rate}";
        // Duplicate keys are summed first, so several register rows of one document and rate are
        // compared as one total; the first row supplies partner, name and date.
        var prevBy = previous.GroupBy(Key).ToDictionary(g => g.Key, g => (g.Sum(x => x.Base), g.Sum(x => x.Tax), g.First()));
        var curBy = current.GroupBy(Key).ToDictionary(g => g.Key, g => (g.Sum(x => x.Base), g.Sum(x => x.Tax), g.First()));

        var rows = new List<KvRow>();
        foreach (var (k, c) in curBy)
        {
            // Paired keys report the signed change; for example, current 100/23 against previous
            // 80/18.40 gives base 20 and tax 4.60, and an unchanged pair is dropped.
            if (prevBy.TryGetValue(k, out var p))
            {
                var b = Money.R2(c.Item1 - p.Item1);
                var t = Money.R2(c.Item2 - p.Item2);
                if (b != 0 || t != 0) rows.Add(c.Item3 with { Base = b, Tax = t });
            }
            else rows.Add(c.Item3 with { Base = c.Item1, Tax = c.Item2 });
        }
        // Keys that exist only in the previous state are reversed; for example, a stored row of
        // 50/11.50 that no longer exists becomes −50/−11.50.
        foreach (var (k, p) in prevBy.Where(p => !curBy.ContainsKey(p.Key)))
            rows.Add(p.Item3 with { Base = -p.Item1, Tax = -p.Item2 });
        // Sorted by date and then document number, so the output order does not depend on
        // dictionary enumeration.
        return rows.OrderBy(r => r.Date).ThenBy(r => r.DocumentNumber).ToList();
    }

    /// <summary>
    /// Credit notes in both directions negate amounts; used for the return rows and for the
    /// coefficient supplies.
    /// </summary>
    private static decimal Sign(Document d) => d.Type is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote ? -1 : 1;

    /// <summary>
    /// Request entry point for Compute; it resolves the period and normalizes the kind to "riadne",
    /// "opravne" or "dodatocne".
    /// </summary>
    public static async Task<VatReturn> Compute(HttpRequest req, AppDbContext db, ICompanyContext cc)
    {
        var (from, to) = await RangeAsync(req, db, cc);
        var kind = (req.Query["kind"].FirstOrDefault() ?? "riadne").ToLowerInvariant();
        if (kind is not ("riadne" or "opravne" or "dodatocne")) kind = "riadne";
        return await Compute(from, to, kind, db, cc);
    }

    /// <summary>
    /// Výpočet obsahu hlásenia k DPH za obdobie. Pri dodatočnom priznaní obsahuje aj rozdiely riadkov
    /// oproti poslednej zrušenej uzávierke obdobia.
    /// </summary>
    public static async Task<VatReturn> Compute(DateOnly from, DateOnly to, string kind, AppDbContext db, ICompanyContext cc, VatClosing? against = null)
    {
        // Amounts are always computed fresh from the books; the kind only decides whether a
        // comparison is added.
        var r = await Compute(from, to, db, cc);
        // True when every line has a zero or null base and tax.
        var noLiability = r.Lines.All(l => (l.Base ?? 0) == 0 && (l.Tax ?? 0) == 0);
        // Regular and corrective returns carry no Previous or Differences.
        if (kind != "dodatocne") return r with { Kind = kind, NoLiability = noLiability };

        List<VatReturnLine>? previous = null;
        // A caller can pass the closing to compare with; otherwise the last cancelled closing of
        // the same period is used.
        var last = against ?? await VatClosingEndpoints.LastCancelledAsync(db, from, to);
        // Without stored return JSON, previous and Differences stay null, which a client can tell
        // apart from an empty list meaning nothing changed.
        if (last?.ReturnJson != null)
            previous = JsonSerializer.Deserialize<List<VatReturnLine>>(last.ReturnJson);

        List<VatReturnLine>? differences = null;
        if (previous != null)
        {
            differences = [];
            // Staršie uzávierky riadky s kódom „r…“ neukladali
            var legacyNoAugmentation = !previous.Any(x => x.Code.Length > 1 && x.Code[0] == 'r');

            // Mapovanie riadkov na staršie podanie (len daň)
            VatReturnLine? LegacyRow(VatReturnLine l)
            {
                // Maps a current code to the code that held the same tax in stored returns without
                // "r" codes; only these four codes have a counterpart.
                var source = l.Code switch
                {
                    "r20" => "24",
                    "r20a" => "26",
                    "r21" => "22",
                    "r35" => "31",
                    _ => null,
                };
                // Codes without a mapping have no counterpart, so the whole current value counts
                // as the difference.
                if (source == null) return null;
                var old = previous.FirstOrDefault(x => x.Code == source);
                // The synthesized line carries only the old tax; its base is null, so the base
                // difference for such a code is the full current base.
                return old == null ? null : new VatReturnLine(l.Code, l.Label, null, old.Tax);
            }

            // Only codes present in the current return are compared; stored codes that are no
            // longer produced do not appear in Differences.
            foreach (var l in r.Lines)
            {
                // An exact code match is tried first; the legacy mapping is used only when the
                // stored return has no "r" codes at all.
                var p = previous.FirstOrDefault(x => x.Code == l.Code)
                        ?? (legacyNoAugmentation ? LegacyRow(l) : null);
                // Null only when both sides are null; otherwise a missing side counts as 0, so a
                // current null against a stored 100 gives −100.
                decimal? b = l.Base is null && p?.Base is null ? null : Money.R2((l.Base ?? 0) - (p?.Base ?? 0));
                decimal? t = l.Tax is null && p?.Tax is null ? null : Money.R2((l.Tax ?? 0) - (p?.Tax ?? 0));
                // Lines whose base and tax both differ by zero are left out.
                if ((b ?? 0) != 0 || (t ?? 0) != 0) differences.Add(new(l.Code, l.Label, b, t));
            }
        }
        return r with
        {
            Kind = kind, NoLiability = noLiability, Previous = previous, Differences = differences,
            PreviousClosingNo = last?.SequenceNo, PreviousCancelledAt = last?.CancelledAt,
        };
    }

    /// <summary>Riadky hlásenia k DPH za obdobie z kníh DPH</summary>
    public static async Task<VatReturn> Compute(DateOnly from, DateOnly to, AppDbContext db, ICompanyContext cc)
    {
        // Throws through RequireReturn when the company's VAT status does not file a return.
        var vat = await VatPolicy.OfAsync(db, cc.RequireCompany());
        VatPolicy.RequireReturn(vat);
        var (rows, vatRows) = await BuildRowsAsync(from, to, db, vat);

        // Output tax is the sum of the book rows listed in PayableTaxRows.
        var payableTax = Money.R2(Vat.VatReturnRows.PayableTaxRows.Sum(r => rows[r]));
        // Deduction tax before any coefficient is applied; it is shown only in the informative 26k
        // line.
        var deductionTax = Money.R2(rows["18"] + rows["18a"] + rows["19"]);
        // Koeficient nároku na odpočítanie dane (§ 50) – mimo intervalu (0; 1] sa použije 1
        var company = await db.Companies.Where(c => c.Id == cc.RequireCompany())
            .Select(c => new { c.VatCoefficient, c.VatPeriod, c.FiscalYearStartMonth }).FirstAsync();
        // Coefficients outside (0; 1] are replaced by 1, so 0 or 1.2 become 1, while 0.85 stays
        // 0.85.
        var coefficient = company.VatCoefficient > 0 && company.VatCoefficient <= 1 ? company.VatCoefficient : 1m;

        decimal Row(string row) => Money.R2(rows[row]);
        // Only the coefficient part of a row is scaled; for example, row 1000 with a coefficient
        // part of 400 at 0.5 gives 1000 − 400 + 200 = 800.
        decimal Deduct(string row) => Money.R2(rows[row] - rows.CoefficientPart(row) + rows.CoefficientPart(row) * coefficient);

        // Ročné vysporiadanie koeficientu (§ 50 ods. 4 zák. č. 222/2004 Z. z.) v poslednom období roka
        var settlement = await AnnualSettlementAsync(db, vat, rows, coefficient, company.VatPeriod, company.FiscalYearStartMonth, from, to);
        // The annual settlement adjustment, which is zero outside the last period of the year, is
        // added to the deduction for each rate.
        var taxDeduction23 = Money.R2(Deduct("19") + settlement.Of("19"));
        var taxDeduction19 = Money.R2(Deduct("18") + settlement.Of("18"));
        var taxDeduction5 = Money.R2(Deduct("18a") + settlement.Of("18a"));
        var deductionTotal = Money.R2(taxDeduction23 + taxDeduction19 + taxDeduction5);
        // Coefficient lines and the coefficient label appear only when there is a coefficient part
        // or a nonzero settlement.
        var proportional = rows.HasCoefficientPart || settlement.Total != 0;

        // Correction rows are taken as booked; only rows 28 and 29 pass through the coefficient.
        var corrBase = Row("24");
        var corrTax = Row("25");
        var badDebtBase = Row("26");
        var badDebtTax = Row("27");
        var corrDeductionTax = Deduct("28");
        var corrRcDeductionTax = Deduct("29");

        // For example, output 500, deductions 300 and no corrections give 200 of own liability; a
        // balance of −100 gives a refund of 100 and zero liability.
        var balance = Money.R2(payableTax - deductionTotal + corrTax + badDebtTax + corrDeductionTax + corrRcDeductionTax);
        var ownLiability = balance > 0 ? balance : 0m;
        var refund = balance < 0 ? -balance : 0m;

        // Nadmerný odpočet predchádzajúceho obdobia (záporná povinnosť jeho uzávierky) sa odpočíta od vlastnej daňovej povinnosti
        var previousLiability = await db.VatClosings
            .Where(x => !x.IsCancelled && x.PeriodTo == from.AddDays(-1)).OrderByDescending(x => x.SequenceNo)
            .Select(x => x.Liability).FirstOrDefaultAsync();
        // Uses the latest uncancelled closing that ends the day before this period starts; a
        // stored liability of −150 against an own liability of 200 gives an offset of 150, so r35
        // shows 50, and the offset is capped at the own liability.
        var vatOffset = previousLiability is { } prev && prev < 0 ? Math.Min(ownLiability, Money.R2(-prev)) : 0m;

        // Line order here is output order, and line codes differ from row keys (line "01" takes
        // row "03"); line "27" must exist because the coefficient lines are inserted before it.
        var lines = new List<VatReturnLine>
        {
                new("01", "Dodanie tovaru a služby – základná sadzba 23 %", Row("03"), null),
                new("02", "Daň – základná sadzba 23 %", null, Row("04")),
                new("03", "Dodanie tovaru a služby – znížená sadzba 19 %", Row("01"), null),
                new("04", "Daň – znížená sadzba 19 %", null, Row("02")),
                new("05", "Dodanie tovaru a služby – znížená sadzba 5 %", Row("01a"), null),
                new("06", "Daň – znížená sadzba 5 %", null, Row("02a")),
                new("r05", "Nadobudnutie tovaru v tuzemsku z iného členského štátu (§ 11 a § 11a) – znížená sadzba 19 %", Row("05"), null),
                new("r06", "Daň z nadobudnutia tovaru – znížená sadzba 19 %", null, Row("06")),
                new("r05a", "Nadobudnutie tovaru v tuzemsku z iného členského štátu (§ 11 a § 11a) – znížená sadzba 5 %", Row("05a"), null),
                new("r06a", "Daň z nadobudnutia tovaru – znížená sadzba 5 %", null, Row("06a")),
                new("r07", "Nadobudnutie tovaru v tuzemsku z iného členského štátu (§ 11 a § 11a) – základná sadzba 23 %", Row("07"), null),
                new("r08", "Daň z nadobudnutia tovaru – základná sadzba 23 %", null, Row("08")),
                new("r09", "Tovar a služba, pri ktorých príjemca platí daň (§ 69 ods. 2, 3 a 9 až 12) – znížená sadzba 19 %", Row("09"), null),
                new("r10", "Daň, ktorú platí príjemca (§ 69 ods. 2, 3 a 9 až 12) – znížená sadzba 19 %", null, Row("10")),
                new("r09a", "Tovar a služba, pri ktorých príjemca platí daň (§ 69 ods. 2, 3 a 9 až 12) – znížená sadzba 5 %", Row("09a"), null),
                new("r10a", "Daň, ktorú platí príjemca (§ 69 ods. 2, 3 a 9 až 12) – znížená sadzba 5 %", null, Row("10a")),
                new("r09b", "Tovar a služba, pri ktorých príjemca platí daň (§ 69 ods. 2, 3 a 9 až 12) – základná sadzba 23 %", Row("09b"), null),
                new("r10b", "Daň, ktorú platí príjemca (§ 69 ods. 2, 3 a 9 až 12) – základná sadzba 23 %", null, Row("10b")),
                new("r11", "Trojstranný obchod – tovar, pri ktorom druhý odberateľ platí daň (§ 69 ods. 7) – znížená sadzba 19 %", Row("11"), null),
                new("r12", "Daň druhého odberateľa v trojstrannom obchode – znížená sadzba 19 %", null, Row("12")),
                new("r11a", "Trojstranný obchod – tovar, pri ktorom druhý odberateľ platí daň (§ 69 ods. 7) – znížená sadzba 5 %", Row("11a"), null),
                new("r12a", "Daň druhého odberateľa v trojstrannom obchode – znížená sadzba 5 %", null, Row("12a")),
                new("r11b", "Trojstranný obchod – tovar, pri ktorom druhý odberateľ platí daň (§ 69 ods. 7) – základná sadzba 23 %", Row("11b"), null),
                new("r12b", "Daň druhého odberateľa v trojstrannom obchode – základná sadzba 23 %", null, Row("12b")),
                new("15", "Dodanie tovaru a služby oslobodené od dane – spolu (§ 28 až § 48)", Row("13"), null),
                new("r14", "z toho: dodanie tovaru do iného členského štátu (§ 43 ods. 1 a 4)", Row("14"), null),
                new("r15", "z toho: vývoz tovaru a služby do tretích štátov (§ 46, § 47 a § 48 ods. 8)", Row("15"), null),
                new("19", "Daň spolu", null, payableTax),
                new("21", "Odpočítanie dane – základ 23 %", Money.R2(rows.DeductionBase(23)), null),
                new("22", "Odpočítanie dane 23 %", null, taxDeduction23),
                new("23", "Odpočítanie dane – základ 19 %", Money.R2(rows.DeductionBase(19)), null),
                new("24", "Odpočítanie dane 19 %", null, taxDeduction19),
                new("25", "Odpočítanie dane – základ 5 %", Money.R2(rows.DeductionBase(5)), null),
                new("26", "Odpočítanie dane 5 %", null, taxDeduction5),
                new("r21", "z toho: daň uplatnená tuzemským dodávateľom na faktúre (§ 51 ods. 1 písm. a)) – 23 %", null, Deduct("21")),
                new("r20", "z toho: daň uplatnená tuzemským dodávateľom na faktúre (§ 51 ods. 1 písm. a)) – 19 %", null, Deduct("20")),
                new("r20a", "z toho: daň uplatnená tuzemským dodávateľom na faktúre (§ 51 ods. 1 písm. a)) – 5 %", null, Deduct("20a")),
                new("r23", "z toho: daň zaplatená colnému orgánu pri dovoze tovaru (§ 51 ods. 1 písm. d)) – 23 %", null, Row("23")),
                new("r22", "z toho: daň zaplatená colnému orgánu pri dovoze tovaru (§ 51 ods. 1 písm. d)) – 19 %", null, Row("22")),
                new("r22a", "z toho: daň zaplatená colnému orgánu pri dovoze tovaru (§ 51 ods. 1 písm. d)) – 5 %", null, Row("22a")),
                new("27", proportional ? $"Odpočítanie dane spolu – pomerné odpočítanie koeficientom {coefficient:0.00} (§ 50)" : "Odpočítanie dane spolu", null, deductionTotal),
                new("07", "Oprava základu dane – vydané dobropisy a ťarchopisy (§ 25 ods. 1 až 3; dobropis −, ťarchopis +)", corrBase, null),
                new("08", "Oprava dane – vydané dobropisy a ťarchopisy (§ 25 ods. 1 až 3)", null, corrTax),
                new("r26", "Oprava základu dane pri nevymožiteľnej pohľadávke (§ 25a; +/−)", badDebtBase, null),
                new("r27", "Oprava dane pri nevymožiteľnej pohľadávke (§ 25a; +/−)", null, badDebtTax),
                new("28", "Oprava odpočítanej dane – prijaté dobropisy a ťarchopisy (§ 53 ods. 1; dobropis +, ťarchopis −)", null, corrDeductionTax),
                new("r29", "Oprava odpočítanej dane pri neuhradenom záväzku alebo opravnom doklade § 25a (§ 53b; +/−)", null, corrRcDeductionTax),
                new("31", "Vlastná daňová povinnosť", null, ownLiability),
                new("32", "Nadmerný odpočet", null, refund),
                new("r34", "Nadmerný odpočet predchádzajúceho obdobia odpočítaný od vlastnej daňovej povinnosti (§ 79 ods. 1)", null, vatOffset),
                new("r35", "Vlastná daňová povinnosť na úhradu", null, Money.R2(ownLiability - vatOffset)),
        };

        // Pri pomernom odpočítaní sa pred súčet odpočítania vložia informatívne riadky koeficientu
        if (proportional)
        {
            var index = lines.FindIndex(l => l.Code == "27");
            lines.Insert(index++, new("26k", $"Odpočítanie dane pred prepočtom koeficientom (koeficient {coefficient:0.00} na nákupy použité na oba druhy plnení – typ sumy Ak / aAk / bAk)", null, deductionTax));
            // The settlement lines appear only in the last period of a year in which the
            // settlement applies.
            if (settlement.Applies)
            {
                // Informative line: its base carries all supplies of the year and it has no tax,
                // so it does not change the balance.
                lines.Insert(index++, new("50k", $"Koeficient roka {settlement.YearLabel} (§ 50 ods. 2): dodania s nárokom na odpočet {settlement.WithRight:N2} € / všetky dodania {settlement.AllSupplies:N2} € = {settlement.FinalCoefficient:0.00} (zaokrúhlený nahor, bez predaja dlhodobého majetku na účte 641) – nastavte ho ako koeficient nasledujúceho roka", settlement.AllSupplies, null));
                lines.Insert(index, new("50v", $"Ročné vysporiadanie odpočtu (§ 50 ods. 4): koeficient roka {settlement.FinalCoefficient:0.00} namiesto {coefficient:0.00} – zahrnuté v odpočítaní dane 23 / 19 / 5 %", null, settlement.Total));
            }
        }

        // Output and deduction totals include the corrections; the kind is always "riadne" here
        // and the outer Compute overwrites it, and the coefficient is reported as 1 when there is
        // no proportional deduction.
        return new VatReturn(from, to, lines, Money.R2(payableTax + corrTax + badDebtTax),
            Money.R2(deductionTotal - corrDeductionTax - corrRcDeductionTax),
            balance, balance >= 0 ? "Vlastná daňová povinnosť" : "Nadmerný odpočet",
            vatRows, "riadne") { Coefficient = proportional ? coefficient : 1m, Registration = vat.Registration };
    }

    /// <summary>
    /// Ročné vysporiadanie koeficientu (§ 50 ods. 4 zák. č. 222/2004 Z. z.): rozdiel medzi odpočtom podľa ročného
    /// a predbežného koeficientu v riadkoch 18, 18a a 19, uplatnený v poslednom období roka.
    /// </summary>
    private sealed record CoefficientSettlement(bool Applies, string YearLabel, decimal WithRight,
        decimal AllSupplies, decimal FinalCoefficient, IReadOnlyDictionary<string, decimal> Rows)
    {
        /// <summary>
        /// Rows missing from the dictionary count as 0, so None yields zero for every row.
        /// </summary>
        public decimal Of(string row) => Rows.GetValueOrDefault(row);

        /// <summary>
        /// Net settlement over the rows 18, 18a and 19.
        /// </summary>
        public decimal Total => Money.R2(Rows.Values.Sum());

        /// <summary>
        /// Shared no-op result: it does not apply, its coefficient is 1, and it has no rows.
        /// </summary>
        public static readonly CoefficientSettlement None =
            new(false, "", 0, 0, 1, new Dictionary<string, decimal>());
    }

    private static async Task<CoefficientSettlement> AnnualSettlementAsync(AppDbContext db, Vat.VatStatus status,
        Vat.VatReturnRows current, decimal provisional, VatPeriod period, int fiscalYearStartMonth,
        DateOnly from, DateOnly to)
    {
        // A fiscal start month outside 1–12 is treated as January.
        var startMonth = fiscalYearStartMonth is >= 1 and <= 12 ? fiscalYearStartMonth : 1;
        // For a calendar year, to on 31 December gives yearEnd on 1 January; with a fiscal year
        // starting in July, to on 30 June gives 1 July and passes the check below.
        var yearEnd = to.AddDays(1); // prvý deň po konci roka
        // Len celé obdobie, ktoré končí posledným dňom hospodárskeho roka
        if (yearEnd.Day != 1 || yearEnd.Month != startMonth
            || !VatPeriods.IsWholePeriod(period, from, to)) return CoefficientSettlement.None;

        // The year covers exactly the twelve months before yearEnd.
        var yearStart = yearEnd.AddYears(-1);
        // Bez pomerného odpočítania (koeficient 1 a v roku žiadny typ sumy Ak) sa ročné vysporiadanie nerobí
        if (provisional == 1m && !current.HasCoefficientPart && !(await db.Documents
                .Where(d => (d.VatApplyDate ?? d.TaxDate) >= yearStart && (d.VatApplyDate ?? d.TaxDate) < yearEnd)
                .AnyAsync(d => d.Items.Any(i => i.VatSumType != null && i.VatSumType.Contains("Ak")))
            || await db.JournalEntries.Where(e => e.DocumentId == null
                    && e.Date >= yearStart && e.Date < yearEnd)
                .AnyAsync(e => e.Lines.Any(l => l.VatSumType != null && l.VatSumType.Contains("Ak")))))
            return CoefficientSettlement.None;

        // Riadky odpočítania dane, ktorých sa koeficient týka
        string[] deductionRows = ["18", "18a", "19"];
        // yearPart collects the unscaled coefficient parts; applied collects what was deducted
        // with the provisional coefficient, rounded per period.
        var yearPart = deductionRows.ToDictionary(r => r, _ => 0m);
        var applied = deductionRows.ToDictionary(r => r, _ => 0m);
        var periodMonths = VatPeriods.MonthsOf(period);
        // Walks the year in steps of one VAT period; the current period reuses the rows already
        // built, and every other period is rebuilt from the books.
        for (var p = yearStart; p < yearEnd; p = p.AddMonths(periodMonths))
        {
            var rows = p == from ? current
                : (await BuildRowsAsync(p, p.AddMonths(periodMonths).AddDays(-1), db, status)).Rows;
            foreach (var r in deductionRows)
            {
                yearPart[r] += rows.CoefficientPart(r);
                applied[r] += Money.R2(rows.CoefficientPart(r) * provisional);
            }
        }
        // Nothing to settle when no period in the year had a coefficient part.
        if (yearPart.Values.All(v => v == 0m)) return CoefficientSettlement.None;

        // Supplies are summed from the start of the year to the end of this period.
        var (yearWithRight, yearAllSupply) = await YearSuppliesAsync(db, status, yearStart, to);
        // Rounded up to two decimals: 850/1000 gives 0.85, while 8501/10000 = 0.8501 gives 0.86;
        // with no positive supplies the coefficient is 1.
        var final = yearAllSupply <= 0 ? 1m : Math.Clamp(Math.Ceiling(yearWithRight / yearAllSupply * 100) / 100, 0m, 1m);
        // For example, a yearly part of 1000 at a final coefficient of 0.86 minus 800 applied at
        // 0.80 gives a settlement of 60 for that row.
        var rowsOut = deductionRows.ToDictionary(r => r,
            r => Money.R2(Money.R2(yearPart[r] * final) - applied[r]));
        // A calendar year is labeled by its year; a fiscal year is labeled as a month/year range.
        var yearLabel = yearStart.Month == 1 ? $"{yearStart.Year}" : $"{yearStart:M/yyyy} – {to:M/yyyy}";
        return new CoefficientSettlement(true, yearLabel, Money.R2(yearWithRight), Money.R2(yearAllSupply), final, rowsOut);
    }

    /// <summary>Čitateľ a menovateľ koeficientu roka: dodania s nárokom na odpočet a všetky dodania, bez predaja dlhodobého majetku (účet 641).</summary>
    private static async Task<(decimal WithRight, decimal All)> YearSuppliesAsync(AppDbContext db, Vat.VatStatus status,
        DateOnly from, DateOnly to)
    {
        // Only issued invoices, credit notes and proformas enter the coefficient; credit notes are
        // negated through Sign.
        var docs = await VatClosingEndpoints.VatDocuments(db.Documents.Include(d => d.Items), from, to, status.SingleEntry)
            .Where(d => d.Type == DocumentType.IssuedInvoice || d.Type == DocumentType.IssuedCreditNote || d.Type == DocumentType.IssuedProforma).ToListAsync();
        // Stock items are loaded only when some item needs them to resolve its default sum type.
        var stockIds = Vat.VatSumTypes.StockIdsForDefault(docs);
        var stock = stockIds.Count == 0 ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.Where(s => stockIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);
        var suppliesWithRight = 0m;
        var exemptSupplies = 0m;
        foreach (var d in docs)
        {
            foreach (var i in d.Items)
            {
                // Odpočítané zálohy a predaj dlhodobého majetku (účet 641) sa do koeficientu nezapočítavajú
                if (i.AdvanceDocumentId != null || (i.AccountNumber?.StartsWith("641", StringComparison.Ordinal) ?? false)) continue;
                // Net amount in EUR, negated for credit notes.
                var eur = Money.ToEur(i.Net, d.Currency, d.ExchangeRate) * Sign(d);
                var st = i.StockItemId != null && stock.TryGetValue(i.StockItemId.Value, out var s) ? s : null;
                var effective = Vat.VatSumTypes.EffectiveOf(d, i, st, status);
                if (effective == null)
                {
                    // Bez typu sumy: zdaniteľné dodanie, ak má sadzbu dane
                    if (i.VatRate > 0) suppliesWithRight += eur;
                }
                else if (effective.Side == Vat.SumTypeSide.Output && effective.Role == Vat.SumTypeRole.Base && effective.Code != "V")
                {
                    // Oslobodené dodania (13, 13o) idú len do menovateľa
                    if (effective.Code is "13" or "13o") exemptSupplies += eur;
                    else suppliesWithRight += eur;
                }
            }
        }
        // The denominator is taxable plus exempt supplies; other items count in neither.
        return (suppliesWithRight, suppliesWithRight + exemptSupplies);
    }

    /// <summary>
    /// Sums every VAT source of the period into return rows and reports how many documents or
    /// entries contributed.
    /// </summary>
    private static async Task<(Vat.VatReturnRows Rows, int Count)> BuildRowsAsync(DateOnly from, DateOnly to, AppDbContext db, Vat.VatStatus status)
    {
        // Documents with VAT on payment, and documents that pay another document, are excluded
        // here because their VAT arrives through the separate row sources below.
        var documents = await VatClosingEndpoints.VatDocuments(db.Documents.Include(d => d.Items), from, to, status.SingleEntry)
            .Where(d => !d.VatOnPayment && d.PaysDocumentId == null)
            .ToListAsync();
        // Zálohy, DPH pri platbe a splátky sa hlásia ako samostatné riadky
        var instalments = await InstalmentPlanEndpoints.VatRowsAsync(db, from, to);
        var advances = await DocumentService.AdvanceVatAsync(db, from, to);
        var onPayment = await DocumentService.VatOnPaymentAsync(db, from, to, status.SingleEntry);
        // Advances, VAT on payment and instalments are merged; each carries its own direction,
        // rate, base and VAT.
        var advanceRows = advances.Concat(onPayment).Concat(instalments).ToList();
        var stockIds = Vat.VatSumTypes.StockIdsForDefault(documents);
        var stock = stockIds.Count == 0 ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.Where(s => stockIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);
        // Issued proformas are excluded from the output, while received proformas are kept on the
        // deduction side.
        var issuedInvoices = documents.Where(d => DocumentService.IsIssued(d.Type) && d.Type != DocumentType.IssuedProforma).ToList();
        var payableDocuments = documents.Where(d => DocumentService.IsPayable(d.Type) || d.Type == DocumentType.ReceivedProforma).ToList();
        var rows = new Vat.VatReturnRows();
        // Whether a typed item is also assigned by rate follows the company's BooksVat flag.
        var applyByRate = status.BooksVat;

        static bool IsCreditNote(Document d) => d.Type is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote;

        // Items of each document are grouped by effective sum-type code and VAT rate, so each
        // group adds one base/tax pair.
        foreach (var d in issuedInvoices.Concat(payableDocuments))
        {
            var issued = DocumentService.IsIssued(d.Type);
            var sign = Sign(d);
            foreach (var g in d.Items.GroupBy(i => (Code: Vat.VatSumTypes.EffectiveOf(d, i,
                         i.StockItemId != null && stock.TryGetValue(i.StockItemId.Value, out var s) ? s : null, status)?.Code,
                         i.VatRate)))
            {
                // Group net and VAT are converted to EUR at the document's rate and negated for
                // credit notes.
                var b = Money.ToEur(g.Sum(i => i.Net), d.Currency, d.ExchangeRate) * sign;
                var t = Money.ToEur(g.Sum(i => i.Vat), d.Currency, d.ExchangeRate) * sign;
                // Groups with a code from the catalog go through AddItem; groups with no code, or
                // a code missing from the catalog, fall back to AddByRate.
                if (g.Key.Code is { } code
                    && Vat.SumTypeCatalog.Find(code) is { } type)
                {
                    // Daň pri dovoze (15t) sa uplatní až po potvrdení colným orgánom, okrem dobropisu
                    if (type.Code == "15t" && !d.CustomsConfirmed && d.Type != DocumentType.IssuedCreditNote) continue;
                    // Pri samozdanení sa daň vypočíta zo sadzby typu sumy
                    if (Vat.VatSumTypes.IsSelfAssessedRegime(type.Regime) && type.RatePercent is { } ratePercent && ratePercent > 0)
                        t = Money.ToEur(SelfAssessment.TaxOf(g, ratePercent), d.Currency, d.ExchangeRate) * sign;
                    // Import tax (15t) reaches this line only after customs confirmation, except
                    // for issued credit notes. For self-assessed types, the tax comes from the
                    // type's rate rather than the item VAT.
                    rows.AddItem(type, b, t, applyByRate);
                }
                else
                    rows.AddByRate(issued, IsCreditNote(d), g.Key.VatRate, b, t);
            }
        }

        // Advance rows are never treated as credit notes.
        foreach (var a in advanceRows) rows.AddByRate(a.Issued, false, a.Rate, a.Base, a.Vat);

        // Interné zápisy v denníku bez dokladu s typom sumy DPH
        var journalEntries = await db.JournalEntries.Include(e => e.Lines)
            .Where(e => e.DocumentId == null && e.Date >= from && e.Date <= to && e.Period == JournalPeriod.Normal
                        && e.Lines.Any(l => l.VatSumType != null))
            .ToListAsync();
        // Counts journal entries that contributed at least one VAT line.
        var journalDocs = 0;
        foreach (var entry in journalEntries)
        {
            var anyVat = false;
            foreach (var line in entry.Lines)
            {
                // Lines without a code, with a code missing from the catalog, or with a non-VAT
                // type are skipped.
                if (line.VatSumType is not { } code || Vat.SumTypeCatalog.Find(code) is not { IsVat: true } type) continue;
                // Journal lines feed rows from their debit and credit amounts rather than from net
                // and VAT.
                rows.AddJournalLine(type, line.Debit, line.Credit);
                anyVat = true;
            }
            if (anyVat) journalDocs++;
        }

        // The count includes VAT-book documents, instalments and journal entries with VAT; advance
        // and on-payment rows are not counted.
        return (rows, documents.Count + instalments.Count + journalDocs);
    }

    /// <summary>Obdobie DPH z požiadavky podľa periódy firmy.</summary>
    private static async Task<(DateOnly From, DateOnly To)> RangeAsync(HttpRequest req, AppDbContext db, ICompanyContext cc)
    {
        // The company's VAT period (for example, monthly or quarterly) decides how the request is
        // turned into a date range.
        var period = await VatPeriods.OfCompanyAsync(db, cc.RequireCompany());
        // Today's date is passed as the reference that FromRequest may use to pick the period.
        return VatPeriods.FromRequest(req, period, DateOnly.FromDateTime(DateTime.Today));
    }
}
