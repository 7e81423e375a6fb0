/*
 * Seeds a demo company with one month's events and the closings of the year. ProformaAsync and
 * FinalInvoiceAsync share the Run fields proformaId and proformaPaid, so a final invoice is only
 * billed after a proforma from an earlier call was issued and paid. Customer payments, payroll
 * payouts and levies are not booked here; each is queued in pending with its date, amount and
 * counterparty. Accounting depends on doubleEntry: payroll becomes either cash expenses or one
 * journal entry, and invoices are posted only in double-entry mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

public sealed partial class DemoRealisticSeeder
{
    private sealed partial class Run
    {
        private async Task ProformaAsync(int m)
        {
            int rate = 1;
            var date = Day(m, 1, 8); if (date is null) return;
            // Falls back to the first customer when no Slovak non-cash customer exists.
            int cIdx = profile.Customers.FindIndex(c => c.Country == "SK" && c.Pay != DemoPayStyle.Cash); if (cIdx < 0) cIdx = 0;
            // Prvá BEZ skladovej separácie (≥300 €), aby nevznikol skladový prevod.
            var r = profile.Revenues.First(x => x.Stock is null);
            // Both bounds are floored at 300 and 800, and the upper quantity is capped at 10, so a
            // large price range cannot inflate the advance.
            decimal bigAmount = Amount(Math.Max(300, r.PriceMin*r.QtyMin), Math.Max(800, r.PriceMax*Math.Min(r.QtyMax,10)), 10);
            var pf = await documents.CreateAsync(new DocumentInput(DocumentType.IssuedProforma, null, customers[cIdx].Id, date.Value, date.Value.AddDays(10),
                date.Value, date.Value, "EUR", rate, null, "0308", null, null, $"Záloha 50 % podľa objednávky.", null,
                "Preddavková faktúra nie je daňovým dokladom.", PaymentMethod.Transfer,
                [new(null, 1, $"Záloha – {Text(r.Text, m)}", 1, "ks", bigAmount, Vat(r.Vat, vatPayer), 0, "324.000", null, null, null, null, null)]));
            await documents.IssueAsync(pf);
            // These fields are how FinalInvoiceAsync finds the proforma later.
            proformaId = pf.Id; proformaPaid = pf.TotalGross;
            // rnd.Next(3,9) gives 3 to 8 days after issue.
            var duePay = date.Value.AddDays(rnd.Next(3,9));
            if (duePay <= today) pending.Add(new(duePay, pf.TotalGross, pf.PartnerName ?? "", profile.Customers[cIdx].Iban, pf.VariableSymbol, $"Záloha {pf.Number}"));
            else proformaId = null; // ešte nezaplatená → konečná faktúra nebude; proforma zostane otvorená
        }

        private async Task FinalInvoiceAsync(int m)
        {
            int rate = 1;
            if (proformaId is not { } pid) return;
            // Reloaded with items and payments because the deduction lines need them; without a
            // recorded payment there is nothing to settle.
            var pd = await db.Documents.Include(d => d.Items).Include(d => d.Payments).FirstOrDefaultAsync(d => d.Id == pid); if (pd is null || pd.PaidAmount <= 0) return;
            var date = Day(m, 5, 20); if (date is null) return;
            // Základ zákazku: netto pôvodného plnenia; odpočet = celá uhradená plnohodnotná záloha.
            var items = new List<DocumentItemDto> { new(null, 1, pd.Items[0].Description.Replace("Záloha – ", ""), 1, "ks", Money.R2(pd.TotalNet*2), pd.Items[0].VatRateCode, 0, "602.000", null, null, null, null, null) };
            // The whole paid amount is deducted, not just the proforma's net.
            items.AddRange(DocumentService.AdvanceDeductionLines(pd, pd.PaidAmount, 2));
            // customers and profile.Customers are parallel lists, so the entity's index picks its
            // profile definition.
            var cdef = profile.Customers[customers.FindIndex(c => c.Id == pd.PartnerId)];
            Document fin;
            try { fin = await documents.CreateAsync(new DocumentInput(DocumentType.IssuedInvoice, null, pd.PartnerId, date.Value, date.Value.AddDays(cdef.DueDays), date.Value, date.Value, "EUR", rate, null, "0308", null, null, null,
                $"Vyúčtovanie preddavkovej faktúry č. {pd.Number}", profile.TextBelow, PaymentMethod.Transfer, items)); }
            catch (ApiException ex) { logger?.LogWarning("Demo {Key}: konečná faktúra – {Error}", def.Key, ex.Message); return; }
            await documents.IssueAsync(fin);
            if (doubleEntry) await documents.PostAsync(fin);
            // The upper bound is exclusive, so payment falls 4 to DueDays days after issue.
            var duePay = date.Value.AddDays(rnd.Next(4, cdef.DueDays+1));
            // A zero total after deducting the advance queues no payment.
            if (duePay <= today && fin.TotalGross > 0) pending.Add(new(duePay, fin.TotalGross, fin.PartnerName ?? "", cdef.Iban, fin.VariableSymbol, $"Faktúra {fin.Number}"));
        }

        private async Task PayrollAsync(int m)
        {
            const int rate = 1;
            DateOnly monthEnd = MonthEnd(m); if (monthEnd > today) monthEnd = today;
            // December pays on today rather than in the next year's month.
            DateOnly payDay = m == 12 ? today : D(m + 1, 10);
            var lines = new List<JournalLine>();
            decimal gross=0, employer=0, employee=0, tax=0, net=0; var netLines = new List<(string Name,decimal Net)>();
            foreach (var e in profile.Employees)
            {
                decimal g = e.Gross;
                // For g = 1000 this gives 134 and 362 before Money.R2.
                decimal employeeInsurance = Money.R2(g*0.134m), employerInsurance = Money.R2(g*0.362m);
                decimal incomeTaxAdvance = Money.R2(Math.Max(0, g - employeeInsurance - 497.23m)*0.19m); // hrubé mzdy nezdaniteľné časti vo forme hrubej mzdy; zjednodušenie
                // Net plus insurance plus tax rebuilds g, which keeps the journal entry below
                // balanced.
                decimal netWage = Money.R2(g - employeeInsurance - incomeTaxAdvance);
                gross+=g; employer+=employerInsurance; employee+=employeeInsurance; tax+=incomeTaxAdvance; net+=netWage; netLines.Add((e.Name, netWage));
            }
            if (!doubleEntry)
            {
                if (payDay > today) return;
                foreach (var (nm, netWage) in netLines)
                {
                    // Stops paying the remaining employees once a payout would leave under 30 in
                    // cash: cash 1000 and net 980 leaves 20, so it breaks.
                    if (cash - netWage < 30) break;
                    var r = await documents.CreateAsync(new DocumentInput(DocumentType.CashExpense, null, null, payDay, null, payDay, payDay, "EUR", rate, null, null, null, null, null, null, null, PaymentMethod.Cash,
                        [new(null, 1, $"Výplata mzdy {m:00}/{year} – {nm}", 1, "ks", netWage, "0", 0, "521.000", null, null, null, null, null, "V")]));
                    await documents.IssueAsync(r);
                    cash -= netWage;
                }
                // Negative amounts mark outgoing payments; both levies go out even if some wages
                // were skipped.
                pending.Add(new(payDay, -(employee+employer), "Sociálna a zdravotná poisťovňa", null, null, $"Odvody za {m:00}/{year}"));
                pending.Add(new(payDay, -tax, "Daňový úrad", null, null, $"Preddavok na daň zo závislej činnosti {m:00}/{year}"));
                return;
            }
            // The first column totals gross + employer; the second totals net + insurance + tax,
            // which also equals gross + employer.
            lines.Add(DocumentService.Line("521.000", gross, 0, null, $"Hrubé mzdy {m:00}/{year} – {profile.Employees.Count} zamestnancov"));
            lines.Add(DocumentService.Line("524.000", employer, 0, null, $"Poistné zamestnávateľa {m:00}/{year}"));
            foreach (var (nm, netWage) in netLines) lines.Add(DocumentService.Line("331.000", 0, netWage, null, $"Čistá mzda – {nm}"));
            lines.Add(DocumentService.Line("336.000", 0, employee+employer, null, $"Sociálne a zdravotné poistenie {m:00}/{year}"));
            lines.Add(DocumentService.Line("342.000", 0, tax, null, $"Preddavok na daň zo závislej činnosti {m:00}/{year}"));
            // Booked at the month end, clamped to today for the current month.
            await documents.CreateEntryAsync(monthEnd, $"Mzdy {m:00}/{year}", lines, null, "mzdy");
            if (payDay > today) return;
            foreach (var (nm, netWage) in netLines) pending.Add(new(payDay, -netWage, nm, null, null, $"Mzda {m:00}/{year}", "331.000"));
            // The insurance total is split 74 % and remainder so the two payments add back
            // exactly: 496 becomes 367.04 and 128.96.
            pending.Add(new(payDay, -(Money.R2((employee+employer)*0.74m)), "Sociálna poisťovňa", "SK1181800000007000014580", null, $"Sociálne poistenie {m:00}/{year}", "336.000"));
            pending.Add(new(payDay, -(Money.R2(employee+employer - Money.R2((employee+employer)*0.74m))), "Zdravotná poisťovňa", "SK3781800000007000015231", null, $"Zdravotné poistenie {m:00}/{year}", "336.000"));
            pending.Add(new(payDay, -tax, "Daňový úrad", "SK4081800000007000014123", null, $"Daň zo závislej činnosti {m:00}/{year}", "342.000"));
        }

        private async Task AssetClosingsAsync()
        {
            // Covers months 1 to Months − 1.
            for (int m = 1; m < Months; m++)
            {
                try { await AssetClosings.CreateAsync(db, company, documents, new AssetClosingInput(AssetClosingKind.Accounting, MonthEnd(m), true, $"Účtovné odpisy {m:00}/{year}")); }
                catch (ApiException ex) { logger?.LogWarning("Demo {Key}: uzávierka majetku {Month} – {Error}", def.Key, m, ex.Message); }
                // Clearing tracked entities keeps a failed or finished month from leaking into the
                // next.
                db.ChangeTracker.Clear();
            }
        }

        private async Task VatClosingsAsync()
        {
            int perMonths = VatPeriods.MonthsOf(def.VatPeriod);
            DateOnly d = D(1, 1);
            // Only periods whose last day is already past are closed: with perMonths 3,
            // January–March closes once today is after March 31.
            while (d.AddMonths(perMonths).AddDays(-1) < today)
            {
                DateOnly end = d.AddMonths(perMonths).AddDays(-1);
                try { await VatClosingEndpoints.CreateAsync(db, company, new VatClosingInput(d, end, "Uzávierka DPH " + VatPeriods.Label(def.VatPeriod, d), true), ClosedBy); }
                catch (ApiException ex) { logger?.LogWarning("Demo {Key}: uzávierka DPH {From} – {Error}", def.Key, d, ex.Message); }
                // Cleared for the same reason as in the asset loop.
                db.ChangeTracker.Clear();
                d = d.AddMonths(perMonths);
            }
        }
    }
}
