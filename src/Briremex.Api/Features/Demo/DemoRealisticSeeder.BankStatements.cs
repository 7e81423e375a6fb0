/*
 * Builds one month of a demo bank statement and then settles its lines. StatementAsync drains the
 * shared pending list up to the month end and adds generated incomes, a bank fee, a VAT payment
 * and self-employed insurance payments. It sorts these lines and creates the statement through
 * BankEndpoints.CreateAsync. It then walks the created rows beside the sorted input lines and
 * corrects their matching, rerunning AutoMatch if anything changed. In double-entry mode leftover
 * unmatched rows are posted to a fallback account and the statement is posted. Otherwise each
 * matched row records a payment on its document.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Bank;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

public sealed partial class DemoRealisticSeeder
{
    private sealed partial class Run
    {
        /// <summary>Zostaví výpis z banky za mesiac <paramref name="m"/>: príjmy bez dokladu, bankový poplatok,
        /// úhradu DPH a poistné SZČO, potom riadky spáruje s dokladmi alebo zaúčtuje na protiúčet.</summary>
        public async Task StatementAsync(int m)
        {
            // Lines are copied out before RemoveAll drops them from pending, so later months never
            // repeat them; swapping the two steps would lose them.
            var monthLines = pending.Where(x => x.Date <= MonthEnd(m)).OrderBy(x => x.Date).ToList();
            pending.RemoveAll(x => x.Date <= MonthEnd(m));
            // The statement date never passes today, so the current month ends on today's date.
            var statementEnd = MonthEnd(m) > today ? today : MonthEnd(m);
            // Posledný mesiac sa vynechá, ak sa ešte nič nestalo.
            if (m == Months && statementEnd.Day < 3 && monthLines.Count == 0)
                return;

            foreach (var income in profile.BankIncomes)
            {
                for (var i = 0; i < income.PerMonth; i++)
                {
                    // Quarterly incomes occur only when m % 3 == 1, so in months 1, 4, 7 and 10.
                    if (income.Text.Contains("{Q}") && m % 3 != 1)
                        continue;
                    if (income.Text.Contains("2 %") && m != 7)
                        continue;
                    if (!Chance(income.Chance))
                        continue;
                    // A null date skips this income occurrence.
                    var date = Day(m, 1, 31);
                    if (date is null)
                        continue;
                    monthLines.Add(new PendingLine(
                        date.Value,
                        Amount(income.Min, income.Max, 5m),
                        income.Text.Contains("Dar")
                            ? Pick(DonorNames)
                            : income.Text.Contains("2 %") ? "Finančné riaditeľstvo SR"
                                : "Mesto " + this.def.City,
                        null,
                        null,
                        Text(income.Text, m),
                        doubleEntry ? income.Account : null,
                        null));
                }
            }

            // The fee is dated on the statement end, so after sorting it falls at or near the
            // bottom.
            monthLines.Add(new PendingLine(statementEnd, -profile.BankFee, acc.BankName ?? "Banka", null, null,
                "Poplatok za vedenie účtu a transakcie", doubleEntry ? "568.000" : null, null));

            if (doubleEntry && vatPayer)
            {
                var every = VatPeriods.MonthsOf(def.VatPeriod);
                // The payment falls in the month after each full period. With every = 3 and m = 4,
                // 4 > 3 and 3 % 3 == 0, so the period is months 1–3 and the payment is due on the
                // 25th of month 4. For m = 1 the first condition is false.
                if (m > every && (m - 1) % every == 0)
                {
                    var pFrom = D(m - every, 1);
                    var pTo = MonthEnd(m - 1);
                    var due = D(m, 25);
                    // A due date still in the future adds no payment line.
                    if (due <= today)
                    {
                        try
                        {
                            // Only a positive result produces a payment line.
                            var vr = await VatReturnEndpoints.Compute(pFrom, pTo, db, company);
                            if (vr.Result > 0m)
                                monthLines.Add(new PendingLine(due, -vr.Result, "Daňový úrad", "SK2581800000007000012345",
                                    $"{year}{pFrom.Month:00}", "DPH " + VatPeriods.Label(def.VatPeriod, pFrom), "343.000", null));
                        }
                        catch (ApiException ex)
                        {
                            // A failed computation is only logged, and the statement is still
                            // built without the VAT line.
                            logger?.LogDebug("Demo {Key}: DPH – {Error}", def.Key, ex.Message);
                        }
                    }
                }
            }

            if (!doubleEntry && def.LegalForm.Contains("Fyzická"))
            {
                // Both insurance payments are dated on the 8th and are left out while that date is
                // in the future.
                var due = D(m, 8);
                if (due <= today)
                {
                    monthLines.Add(new PendingLine(due, -236.50m, "Sociálna poisťovňa", null, null,
                        $"Poistné SZČO {m:00}/{year}", null, null));
                    monthLines.Add(new PendingLine(due, -110.12m, "Zdravotná poisťovňa", null, null,
                        $"Preddavok na zdravotné poistenie {m:00}/{year}", null, null));
                }
            }

            // The loop below pairs created rows with these lines by index, so both lists must be
            // in the same order. Amount breaks ties within a date.
            monthLines = monthLines.OrderBy(x => x.Date).ThenBy(x => x.Amount).ToList();

            // Only month 1 carries an opening balance.
            var input = new BankStatementInput(acc.Id, null, statementEnd,
                m == 1 ? profile.OpeningBank : null,
                monthLines.Select(x => new BankLineInput(x.Date, x.Amount, x.Counterparty, x.Iban, x.VariableSymbol, x.Message, null, x.Account)).ToList());
            var statement = await BankEndpoints.CreateAsync(db, def.Id, documents, input);
            var rows = statement.Lines.OrderBy(l => l.LineNo).ToList();
            var byId = new Dictionary<Guid, Document>();
            var changed = false;
            // Pairing stops at the shorter of the two lists.
            for (var i = 0; i < rows.Count && i < monthLines.Count; i++)
            {
                var row = rows[i];
                var p = monthLines[i];
                // A line with a preset account drops any automatic match and is posted to that
                // account with its message as text.
                if (p.Account is not null)
                {
                    if (row.MatchedDocumentId is not null) changed = true;
                    row.MatchedDocumentId = null; row.MatchedDocumentNumber = null; row.AccountNumber = p.Account; row.Text = p.Message; row.Status = BankLineStatus.Posted;
                    continue;
                }
                // A preset document overrides whatever match was found, and the document is loaded
                // tracked so its number can be copied.
                if (p.DocumentId is { } did)
                {
                    if (row.MatchedDocumentId is not null && row.MatchedDocumentId != did) changed = true;
                    var target = await db.Documents.FirstAsync(d => d.Id == did);
                    row.MatchedDocumentId = target.Id;
                    row.MatchedDocumentNumber = target.Number;
                    row.Status = BankLineStatus.Posted;
                    continue;
                }
                // An automatic match is kept only if the variable symbols agree after leading
                // zeros are trimmed: "00123" and "123" agree. Looked-up documents are cached in
                // byId and read without tracking.
                if (row.MatchedDocumentId is { } mid && p.VariableSymbol is not null)
                {
                    if (!byId.TryGetValue(mid, out var doc))
                        byId[mid] = doc = await db.Documents.AsNoTracking().FirstAsync(d => d.Id == mid);
                    if ((doc.VariableSymbol ?? "").TrimStart('0') != p.VariableSymbol.TrimStart('0'))
                    {
                        row.MatchedDocumentId = null;
                        row.MatchedDocumentNumber = null;
                        row.Status = BankLineStatus.Unmatched;
                        changed = true;
                    }
                    continue;
                }
                // A line without a variable symbol must not stay matched to a document.
                if (row.MatchedDocumentId is not null && p.VariableSymbol is null) { row.MatchedDocumentId = null; row.MatchedDocumentNumber = null; row.Status = BankLineStatus.Unmatched; changed = true; }
            }
            // Rerunning AutoMatch gives the cleared rows another chance at a correct match.
            if (changed)
                await BankEndpoints.AutoMatch(db, statement);
            if (doubleEntry)
            {
                // Rows still unmatched go to a fallback account chosen by the sign of the amount,
                // and each one is logged as a warning.
                foreach (var row in statement.Lines.Where(l => l.Status == BankLineStatus.Unmatched))
                {
                    logger?.LogWarning("Demo {Key}: riadok výpisu {Statement} r. {Line} ({Date}, {Amount} €, VS {Vs}, {Message}) nemá doklad ani protiúčet – zaúčtovaný na {Account}",
                        def.Key, statement.Number, row.LineNo, row.Date, row.Amount, row.VariableSymbol, row.Message, row.Amount > 0 ? "648.000" : "548.000");
                    row.AccountNumber = row.Amount > 0 ? "648.000" : "548.000";
                    row.Text = (row.Message ?? "Platba") + " – nespárované";
                    row.Status = BankLineStatus.Posted;
                }
                // Row changes are saved before PostAsync runs.
                await db.SaveChangesAsync();
                await BankEndpoints.PostAsync(db, documents, statement.Id, null, null);
            }
            else
            {
                await db.SaveChangesAsync();
                // Single-entry mode has no posting step, so each matched row pays its document
                // instead.
                var settled = statement.Lines.Where(x => x.MatchedDocumentId is not null);
                foreach (var row in settled)
                {
                    var doc = await db.Documents.Include(d => d.Items).Include(d => d.Payments).FirstAsync(d => d.Id == row.MatchedDocumentId);
                    // The payment uses the absolute amount, so outgoing lines also settle their
                    // documents, and it is linked to the row id and the statement number.
                    await documents.AddPaymentAsync(doc, new PaymentInput(row.Date, Math.Abs(row.Amount), PaymentMethod.Transfer, null, null), row.Id,
                        statement.Number, null, true);
                }
                await db.SaveChangesAsync();
            }
        }
    }
}
