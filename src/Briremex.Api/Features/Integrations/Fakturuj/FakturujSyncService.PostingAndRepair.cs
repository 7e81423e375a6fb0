using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Integrations.Fakturuj;

public sealed partial class FakturujSyncService
{
    /// <summary>
    /// True when the day falls in an open fiscal year, after the accounting lock and outside
    /// every active VAT closing.
    /// </summary>
    private async Task<bool> PeriodOpenAsync(DateOnly day, CancellationToken ct) =>
        (await db.FiscalYears.AsNoTracking()
             .FirstOrDefaultAsync(f => f.CompanyId == _companyId && f.From <= day && f.To >= day, ct)) is { IsClosed: false } &&
        ((await Closings.AccountingClosings.LockedThroughAsync(db)) is not { } lockedThrough || day > lockedThrough) &&
        !await db.VatClosings.AsNoTracking().AnyAsync(c => !c.IsCancelled && c.PeriodFrom <= day && c.PeriodTo >= day, ct);

    /// <summary>
    /// The rate for a foreign-currency document that carries none: the newest stored rate
    /// before its date, loading the ECB history once per run when nothing is stored yet.
    /// </summary>
    private async Task<decimal?> FallbackRateAsync(JsonElement d, string dateProperty, CancellationToken ct)
    {
        var currency = (Fk.Str(d, "currency") ?? "EUR").ToUpperInvariant();
        if (currency == "EUR" || Fk.Dec(d, "exchangeRate") is > 0m) return null;
        var issue = Fk.Day(d, dateProperty) ?? DateOnly.FromDateTime(DateTime.Today);

        Task<decimal?> Lookup() => db.ExchangeRates
            .Where(x => x.Currency == currency && x.Date < issue)
            .OrderByDescending(x => x.Date)
            .Select(x => (decimal?)x.Rate)
            .FirstOrDefaultAsync(ct);

        var rate = await Lookup();
        if (rate.HasValue || _historyLoaded || http == null) return rate;
        _historyLoaded = true;
        var history = await ExchangeRateEndpoints.DownloadEcbHistoryAsync(http, ct);
        var (days, imported) = await ExchangeRateEndpoints.ImportEcbHistoryAsync(db, _companyId, _syncFrom.AddDays(-10), history);
        await db.SaveChangesAsync(ct);
        log.LogInformation("fakturuj.si sync: ECB history imported for company {Company} – {Days} days, {Imported} rates",
            _companyId, days, imported);
        return await Lookup();
    }

    private static void Totals(Document doc)
    {
        doc.TotalNet = doc.Items.Sum(i => i.Net);
        doc.TotalVat = doc.Items.Sum(i => i.Vat);
        var raw = doc.TotalNet + doc.TotalVat;
        doc.Rounding = doc.PaymentMethod is PaymentMethod.Cash
            ? Money.R2(Math.Round(raw / 0.05m, MidpointRounding.AwayFromZero) * 0.05m - raw)
            : 0m;
        doc.TotalGross = raw + doc.Rounding;
    }

    /// <summary>
    /// Counts one more error for the run and notes the document as left for review.
    /// </summary>
    private static void Review(Document doc, string reason, IntegrationSyncRun run, List<string> errors)
    {
        run.Errors++;
        var label = doc.Number is { Length: > 0 } ? doc.Number : doc.ExternalNumber ?? doc.PartnerName ?? "doklad";
        errors.Add($"{label}: {reason} – doklad ostal rozpracovaný na kontrolu");
    }

    private async Task IssueAndPostAsync(Document doc, bool post, IntegrationConnection conn, IntegrationSyncRun run, List<string> errors)
    {
        var refer = doc.Number;
        try
        {
            await documents.IssueAsync(doc);
            if (post && conn.AutoPost && doc.Status == DocumentStatus.Issued) await documents.PostAsync(doc, false);
        }
        catch (ApiException ex) when (doc.Status != DocumentStatus.Draft)
        {
            run.Errors++;
            errors.Add($"{refer}: nezaúčtované – {ex.Detail ?? ex.Title}");
            db.ChangeTracker.Clear();
            Reattach(run);
            return;
        }
        if (doc.Status is DocumentStatus.Posted or DocumentStatus.Paid) run.Posted++;
    }

    public static bool IsRepair(string? trigger) => trigger is RepairPreviewTrigger or RepairTrigger;

    /// <summary>
    /// Carries the source document's items into the existing one through the document
    /// service's own update, keeps the local partner fields, and refuses the result when it
    /// still does not match the source.
    /// </summary>
    private async Task RepairDocumentAsync(Document doc, JsonElement json, DocumentType type, CancellationToken ct)
    {
        var wasPosted = doc.Status is DocumentStatus.Posted or DocumentStatus.Paid;
        if (wasPosted) await documents.UnpostForRepairAsync(doc);
        var account = doc.Items.Where(i => i.AdvanceDocumentId == null)
            .OrderByDescending(i => Math.Abs(i.Net)).ThenBy(i => i.LineNo).Select(i => i.AccountNumber).FirstOrDefault();
        var partner = (doc.PartnerCode, doc.PartnerName, doc.PartnerIco, doc.PartnerDic, doc.PartnerIcDph, doc.PartnerStreet, doc.PartnerCity, doc.PartnerZip, doc.PartnerCountry);
        var items = FakturujMapper.Issued(json, type, doc.PartnerId, doc.ExchangeRate, _ => account, false).Items;
        await documents.UpdateAsync(doc, SameHeader(doc, doc.PartnerId, items));
        (doc.PartnerCode, doc.PartnerName, doc.PartnerIco, doc.PartnerDic, doc.PartnerIcDph, doc.PartnerStreet, doc.PartnerCity, doc.PartnerZip, doc.PartnerCountry) = partner;
        doc.SearchKey = SearchText.Key(doc.Number, doc.PartnerName, doc.PartnerIco, doc.VariableSymbol, doc.OrderNumber, doc.ExternalNumber);
        var mismatch = Reconcile(doc, FakturujMapper.SourceGross(json), null, FakturujMapper.IssuedVatCorrections(json));
        if (mismatch is not null)
            throw ApiException.Conflict("ani po oprave nesedí so zdrojom: " + mismatch);
        await db.SaveChangesAsync(ct);
        if (wasPosted) await documents.PostAsync(doc, false);
    }

    /// <summary>
    /// The incoming side's version of the same: refreshes the partner and saves the existing
    /// items again through the same update path a clerk's edit takes, refusing a change of total.
    /// </summary>
    private async Task RepairExpenseAsync(Document doc, JsonElement supplier, CancellationToken ct)
    {
        var wasPosted = doc.Status is DocumentStatus.Posted or DocumentStatus.Paid;
        var gross = doc.TotalGross;
        if (wasPosted) await documents.UnpostForRepairAsync(doc);
        await UpsertPartnerAsync(supplier, ct);
        var partner = await FindPartnerAsync(supplier, ct)
            ?? throw new InvalidOperationException("partner upsert lost");
        var items = doc.Items.OrderBy(i => i.LineNo).Select(i => new DocumentItemDto(
            null, i.LineNo, i.Description, i.Quantity, i.Unit, i.UnitPrice, i.VatRateCode, i.DiscountPercent, i.AccountNumber,
            null, null, null, i.StockItemId, i.AdvanceDocumentId, null, i.CustomsCode)).ToList();
        await documents.UpdateAsync(doc, SameHeader(doc, partner.Id, items));
        if (doc.TotalGross != gross)
            throw ApiException.Conflict($"suma dokladu by sa zmenila z {Money.Format(gross)} na {Money.Format(doc.TotalGross)}");
        if (wasPosted) await documents.PostAsync(doc, false);
    }

    /// <summary>
    /// Everything the header of a document accepts, unchanged – only the partner and the
    /// items come from the caller.
    /// </summary>
    private static DocumentInput SameHeader(Document doc, Guid? partnerId, List<DocumentItemDto> items) =>
        new(doc.Type, doc.Number, partnerId, doc.IssueDate, doc.DueDate, doc.TaxDate, doc.DeliveryDate, doc.Currency, doc.ExchangeRate,
            doc.VariableSymbol, doc.ConstantSymbol, doc.SpecificSymbol, doc.OrderNumber, doc.Note, doc.TextAbove, doc.TextBelow,
            doc.PaymentMethod, items, doc.DeliveryNoteNumber, doc.ContractNumber, doc.Transport, doc.VatOnPayment, doc.ReceivedDate,
            doc.ExternalNumber, doc.SupplierIban, null, doc.VatApplyDate, doc.VatNotApplied, doc.CustomsConfirmed, doc.CashRegisterId,
            doc.AccountingDate, doc.IsEkasaSummary, doc.IsSimplifiedInvoice, doc.EkasaRegisterId, doc.EkasaReceiptId, doc.EkasaPaidBy,
            doc.EkasaSentAt, doc.IntrastatTransactionKind, doc.IntrastatDeliveryTerms, doc.IntrastatTransportMode, doc.IntrastatExcluded);

    private static readonly TimeSpan CursorOverlap = TimeSpan.FromHours(1);

    private const decimal Tolerance = 0.05m;

    /// <summary>Up to five numbers from a list, with an ellipsis when there are more.</summary>
    internal static string ListSample<T>(List<T> list, Func<T, string> number) =>
        list.Count == 0 ? "" : " (" + string.Join(", ", list.Take(5).Select(number)) + (list.Count > 5 ? ", …" : "") + ")";

    internal static string SpreadSentence(decimal eur, string lower, string higher) =>
        eur >= 0 ? $"{lower} spolu o {Money.Format(eur)} €" : $"{higher} spolu o {Money.Format(-eur)} €";
}
