/*
 * Emits an error finding for each cash register and day whose cash book balance is below zero,
 * limited to the optional From/To window. Book documents are grouped by register, CashBook.Days
 * yields the per-day balances for each group, and each negative day becomes a finding linking to
 * that month's cash book view.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Control;

public static partial class ControlChecks
{
    // ——— pokladnica
    // Zostatok pokladnice nemôže byť záporný – kniha aj inventarizácia pri zápornom zostatku nesúhlasia so skutočnosťou.
    private static IEnumerable<ControlFinding> CashBookFindings(ControlData d)
    {
        // AllDocuments is preferred when non-null, and the date window is applied only after
        // balances are computed, so earlier documents still feed each day's balance.
        var docs = (d.AllDocuments ?? d.Documents).Where(CashBook.IsBookDocument).ToList();
        foreach (var grp in docs.GroupBy(x => CashBook.RegisterOf(x, d.CashRegisters)))
        {
            // The group key can be null, and reg stays null when no register matches. It is passed
            // as is to Days, Label and Format.
            var reg = d.CashRegisters.FirstOrDefault(r => r.Id == grp.Key);
            // Both bounds are inclusive, and each is ignored when null.
            foreach (var day in CashBook.Days(grp, reg).Where(x => x.Balance < 0
                         && (d.From is null || x.Date >= d.From) && (d.To is null || x.Date <= d.To)))
            {
                // The last day of the month comes from DaysInMonth, so a day in February of a leap
                // year gives an end on the 29th.
                var end = new DateOnly(day.Date.Year, day.Date.Month, DateTime.DaysInMonth(day.Date.Year, day.Date.Month));
                // The register parameter is appended only when the group key is non-null.
                var route = $"/cash/book?from={new DateOnly(day.Date.Year, day.Date.Month, 1):yyyy-MM-dd}&to={end:yyyy-MM-dd}{(grp.Key is { } k ? $"&register={k}" : "")}";
                // The id is built from the rule code, the register id (empty when null) and the
                // ISO date, so the same register and day give the same id on every run.
                yield return F("CASH_NEGATIVE_BALANCE", ControlSeverity.Error, ControlAreas.Eud, "CashRegister",
                    StableId(new[] { "CASH_NEGATIVE_BALANCE", grp.Key?.ToString() ?? "", day.Date.ToString("O") }), day.LastDocumentNumber,
                    "Záporný zostatok pokladnice",
                    $"{CashBook.Label(reg)}: po dokladoch z {D(day.Date)} je zostatok {CashBook.Format(day.Balance, reg)} (posledný doklad dňa {day.LastDocumentNumber}).",
                    "Hotovosť v pokladnici nemôže byť záporná – pokladničná kniha a inventarizácia pokladnice nesúhlasia so skutočnosťou, výdavok bol zaúčtovaný bez krytia príjmom.",
                    "Doplňte chýbajúci príjmový pokladničný doklad (napr. dotácia pokladnice z banky cez 261) k správnemu dátumu alebo opravte dátum či sumu výdavkového dokladu.",
                    route);
            }
        }
    }
}
