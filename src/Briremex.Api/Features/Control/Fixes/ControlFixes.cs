/*
 * Applies automatic repairs to control findings and records each repair as a ControlFix with
 * human-readable before and after texts. FixAsync validates one finding, delegates the data change
 * to ApplyAsync, and stamps the new fix on that finding and on every other unfixed finding with
 * the same code and entity. FixAllAsync walks a run's findings in sequence order and wraps each
 * FixAsync call in its own database transaction. ApplyAsync selects the repair by finding code,
 * and each branch first re-checks that the problem still exists before changing documents, stock
 * cards or accounts.
 */
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Control.Fixes;

public static class ControlFixes
{
	/// Kódy nálezov, ktoré majú automatickú opravu.
	public static readonly string[] FixableCodes =
	{
		"DOC_UNPOSTED",
		"ACCOUNT_INACTIVE_USED",
		"DOC_ENTRY_TOTAL_MISMATCH",
		"STOCK_ZERO_AVG_PRICE",
		"DOC_DUE_BEFORE_ISSUE",
	};

	/// <summary>
	/// Case-sensitive match against FixableCodes; ApplyAsync's switch handles exactly these codes.
	/// </summary>
	public static bool IsFixable(string code) => FixableCodes.Contains(code);

	private static readonly CultureInfo Sk = CultureInfo.GetCultureInfo("sk-SK");

	/// <summary>
	/// Date text for the before and after descriptions, using Slovak culture.
	/// </summary>
	private static string D(DateOnly d) => d.ToString("d. M. yyyy", Sk);
	/// <summary>
	/// Amount with two decimals and the Slovak comma separator, followed by the euro sign.
	/// </summary>
	private static string M(decimal v) => v.ToString("N2", Sk) + " €";

	public static ControlFixDto ToDto(ControlFix x) => new(
		x.Id, x.FindingId, x.RunId, x.Code, x.EntityType, x.EntityId, x.DocumentNumber,
		x.Before, x.After, x.JournalEntryId, x.FixedAt, x.FixedBy);

	/// <summary>
	/// Automaticky opraví nález a zapíše záznam opravy; zhodné neopravené nálezy
	/// označí tou istou opravou.
	/// </summary>
	public static async Task<ControlFix> FixAsync(
		AppDbContext db, DocumentService docs, Guid companyId, Guid findingId, string fixedBy)
	{
		// The finding is looked up by id alone; companyId is only copied onto the fix record.
		var f = await db.ControlFindings.FirstOrDefaultAsync(x => x.Id == findingId)
			?? throw ApiException.NotFound("Záznam kontroly");
		if (!IsFixable(f.Code))
			throw ApiException.Conflict($"Nález {f.Code} nemá automatickú opravu – opravte ho ručne („Oprav chybu“).");
		if (f.FixId is not null) throw ApiException.Conflict("Nález je už opravený.");
		if (f.Ignored)
			throw ApiException.Conflict(
				"Nález je označený ako „Nevykazovať“ – najprv ho vráťte do vykazovania.");

		// ApplyAsync may already save its own changes here, before the fix record exists.
		var (before, after, linkedId) = await ApplyAsync(db, docs, f);
		var entry = new ControlFix
		{
			CompanyId = companyId,
			FindingId = f.Id,
			RunId = f.RunId,
			Code = f.Code,
			EntityType = f.EntityType,
			EntityId = f.EntityId,
			DocumentNumber = f.DocumentNumber,
			Before = before,
			After = after,
			JournalEntryId = linkedId,
			FixedAt = DateTime.UtcNow,
			FixedBy = fixedBy,
		};
		// The mirror query below also returns f itself, because f still has a null FixId.
		db.ControlFixes.Add(entry);
		// Všetky neopravené nálezy s rovnakým kódom a objektom sa označia touto opravou,
		// aby sa ten istý objekt neopravoval viackrát.
		var mirrors = await db.ControlFindings
			.Where(x => x.Code == f.Code && x.EntityId == f.EntityId && x.FixId == null)
			.ToListAsync();
		// The same fix id covers duplicates from other runs, so they are not repaired a second
		// time.
		foreach (var m in mirrors) m.FixId = entry.Id;
		await db.SaveChangesAsync();
		return entry;
	}

	/// <summary>
	/// Opraví všetky opraviteľné nálezy daného behu. Každá oprava beží vo vlastnej
	/// transakcii – ak jedna zlyhá, jej zmeny sa vrátia a ostatné opravy ostanú uložené.
	/// </summary>
	public static async Task<ControlFixAllResult> FixAllAsync(
		AppDbContext db, DocumentService docs, Guid companyId, Guid runId, string fixedBy)
	{
		// The findings are read without tracking, so FixId reflects the state at load time. A
		// finding marked by an earlier fix in this loop still reads as unfixed here. FixAsync then
		// rejects it with a Conflict, which is counted as a failure.
		var findings = await db.ControlFindings.AsNoTracking()
			.Where(x => x.RunId == runId).OrderBy(x => x.SequenceNo).ToListAsync();
		var fixes = new List<ControlFixDto>();
		var failures = new List<ControlFixFailure>();
		var skipped = 0;
		foreach (var f in findings)
		{
			// Neopraviteľné, ignorované alebo už opravené nálezy sa rátajú ako preskočené, nie ako neúspech.
			if (!IsFixable(f.Code) || f.Ignored || f.FixId is not null) { skipped++; continue; }
			// The transaction makes the saves inside FixAsync and ApplyAsync succeed or fail as
			// one unit.
			await using var tx = await db.Database.BeginTransactionAsync();
			try
			{
				fixes.Add(ToDto(await FixAsync(db, docs, companyId, f.Id, fixedBy)));
				await tx.CommitAsync();
			}
			catch (Exception e) when
				(e is ApiException or DbUpdateException or InvalidOperationException)
			{
				await tx.RollbackAsync();
				// After a rollback, the context would still hold the failed fix's tracked changes.
				// Clearing it stops the next finding's SaveChanges from writing them again.
				db.ChangeTracker.Clear();
				// An ApiException gives its detail, or its title when the detail is null. Other
				// exception types get a generic retry message.
				failures.Add(new ControlFixFailure(f.Id, f.Code, f.DocumentNumber,
					e is ApiException api
						? api.Detail ?? api.Title
						: "Opravu sa nepodarilo uložiť – skúste ju znova samostatne."));
			}
		}
		// The fixed count, the failure count and the skipped count add up to the number of
		// findings in the run.
		return new ControlFixAllResult(fixes.Count, failures.Count, skipped, fixes, failures);
	}

	/// <summary>
	/// Samotná oprava nálezu. Vráti (pred, po, súvisiaci účtovný zápis) pre záznam opravy.
	/// </summary>
	private static async Task<(string Before, string After, Guid? LinkedEntryId)> ApplyAsync(
		AppDbContext db, DocumentService docs, ControlFinding f)
	{
		switch (f.Code)
		{
			case "DOC_UNPOSTED":
			{
				// Vystavený doklad bez účtovného zápisu: bežné zaúčtovanie.
				var d = await LoadDocumentAsync(db, f);
				// Only an Issued document is posted, so a finding that is no longer current is
				// refused.
				if (d.Status != DocumentStatus.Issued)
					throw ApiException.Conflict(
						$"Doklad {d.Number} už nie je v stave Vystavený – nález je neaktuálny, spustite kontrolu znova.");
				await docs.PostAsync(d, false);
				// If there is no entry id, or no matching row, the after text shows an empty entry
				// number.
				var n = await EntryNumberAsync(db, d.JournalEntryId);
				return ("stav Vystavený, bez účtovného zápisu",
					$"stav Zaúčtovaný, účtovný zápis č. {n}", d.JournalEntryId);
			}
			case "DOC_ENTRY_TOTAL_MISMATCH":
			{
				// Zápis nesedí so sumou dokladu: doklad sa odúčtuje a znova zaúčtuje.
				var d = await LoadDocumentAsync(db, f);
				if (d.Status != DocumentStatus.Posted || d.JournalEntryId is null)
					throw ApiException.Conflict(
						$"Doklad {d.Number} nie je zaúčtovaný – nález je neaktuálny, spustite kontrolu znova.");
				// The old entry is read before unposting, so its debit total can be shown in the
				// before text.
				var old = await db.JournalEntries.Include(e => e.Lines)
					.FirstOrDefaultAsync(e => e.Id == d.JournalEntryId);
				var before = old is null
					? "účtovný zápis chýba"
					: $"účtovný zápis č. {old.Number} na {M(old.Lines.Sum(l => l.Debit))}";
				// The document is unposted first and then posted again. JournalEntryId on d then
				// points to the new entry.
				await docs.UnpostAsync(d);
				await docs.PostAsync(d, false);
				var newEntry = await db.JournalEntries.Include(e => e.Lines)
					.FirstAsync(e => e.Id == d.JournalEntryId);
				// The new debit total is shown next to the document's absolute gross total in EUR,
				// so the two can be compared.
				var after = $"nový účtovný zápis č. {newEntry.Number} na {M(newEntry.Lines.Sum(l => l.Debit))}"
					+ $" (doklad {M(Math.Abs(Money.ToEur(d.TotalGross, d.Currency, d.ExchangeRate)))})";
				return (before, after, newEntry.Id);
			}
			case "DOC_DUE_BEFORE_ISSUE":
			{
				// Splatnosť pred vystavením: nová splatnosť = vystavenie + splatnosť partnera (inak 14 dní).
				var d = await LoadDocumentAsync(db, f);
				if (d.DueDate is null || d.DueDate >= d.IssueDate)
					throw ApiException.Conflict(
						$"Doklad {d.Number} už nemá splatnosť pred vystavením – nález je neaktuálny.");
				// If the document has no partner, or no partner row is found, the due period
				// defaults to 14 days.
				var days = d.PartnerId is Guid pid
					? (await db.Partners.Where(p => p.Id == pid)
						.Select(p => (int?)p.DefaultDueDays).FirstOrDefaultAsync()) ?? 14
					: 14;
				// Zero or negative partner due days also fall back to 14. For example, a partner
				// with 30 days gets a due date of issue date plus 30 days.
				if (days <= 0) days = 14;
				var before = $"splatnosť {D(d.DueDate!.Value)} (vystavenie {D(d.IssueDate)})";
				d.DueDate = d.IssueDate.AddDays(days);
				d.UpdatedAt = DateTime.UtcNow;
				await db.SaveChangesAsync();
				return (before, $"splatnosť {D(d.DueDate!.Value)} = vystavenie + {days} dní (splatnosť partnera)", null);
			}
			case "STOCK_ZERO_AVG_PRICE":
			{
				// Karta so zásobou bez ocenenia: cena z poslednej príjemky (vrátane vedľajších
				// nákladov na kus), inak nákupná cena z karty.
				var s = await db.StockItems.FirstOrDefaultAsync(x => x.Id == f.EntityId)
					?? throw ApiException.NotFound("Skladová karta");
				if (s.AvgPrice != 0 || s.Quantity <= 0)
					throw ApiException.Conflict(
						$"Karta {s.Code} už má ocenenie alebo nemá zásobu – nález je neaktuálny.");
				// This finds the latest receipt by date that has a positive-price line for this
				// card. Within that receipt, it takes the item's line with the highest LineNo.
				var last = await db.StockMovements
					.Where(m => m.Type == StockMovementType.Receipt
						&& m.Lines.Any(l => l.StockItemId == s.Id && l.UnitPrice > 0))
					.OrderByDescending(m => m.Date)
					.Select(m => new { m.Number, m.Date,
						Line = m.Lines.Where(l => l.StockItemId == s.Id && l.UnitPrice > 0).OrderByDescending(l => l.LineNo).First() })
					.FirstOrDefaultAsync();
				decimal avg;
				string source;
				if (last is not null)
				{
					// Ancillary cost is spread per unit. For example, unit price 10 with ancillary
					// cost 5 over quantity 4 gives 10 + 1.25 = 11.25.
					var lot = last.Line.UnitPrice
						+ (last.Line.Quantity > 0 ? last.Line.AncillaryCost / last.Line.Quantity : 0m);
					avg = Math.Round(lot, 4);
					source = $"posledná príjemka {last.Number} z {D(last.Date)}";
				}
				else if (s.PurchasePrice > 0)
				{
					// The purchase price from the card is used only when no priced receipt exists.
					avg = s.PurchasePrice;
					source = "nákupná cena z karty";
				}
				else
					throw ApiException.Conflict(
						$"Karta {s.Code} nemá príjemku s cenou ani nákupnú cenu – ocenenie zadajte ručne (príjemka s obstarávacou cenou).");
				var before = $"priemerná cena 0 pri množstve {s.Quantity.ToString("0.###", Sk)} {s.Unit}";
				s.AvgPrice = avg;
				await db.SaveChangesAsync();   // mení sa len karta – nevzniká pohyb ani účtovný zápis
				// The stock value is the average price times the current quantity, rounded to
				// cents.
				return (before, $"priemerná cena {avg.ToString("N4", Sk)} € ({source}), hodnota zásoby {M(Math.Round(avg * s.Quantity, 2))}", null);
			}
			case "ACCOUNT_INACTIVE_USED":
			{
				// Neaktívny účet použitý v zápisoch: znova sa aktivuje.
				var acc = await db.Accounts.FirstOrDefaultAsync(x => x.Id == f.EntityId)
					?? throw ApiException.NotFound("Účet");
				// Reactivation is the whole repair; the entries that use the account are left
				// unchanged.
				if (acc.IsActive)
					throw ApiException.Conflict($"Účet {acc.Number} je už aktívny – nález je neaktuálny.");
				acc.IsActive = true;
				await db.SaveChangesAsync();
				return ($"účet {acc.Number} {acc.Name} neaktívny", $"účet {acc.Number} aktívny (zápisy ostávajú, účet sa znova ponúka v editore)", null);
			}
			// This is reached only if FixableCodes and the cases above stop matching.
			default:
				throw ApiException.Conflict($"Nález {f.Code} nemá automatickú opravu.");
		}
	}

    /// <summary>Načíta doklad z nálezu aj s položkami a úhradami.</summary>
    private static async Task<Document> LoadDocumentAsync(AppDbContext db, ControlFinding f) =>
        await db.Documents.Include(d => d.Items).Include(d => d.Payments)
            .FirstOrDefaultAsync(d => d.Id == f.EntityId) ?? throw ApiException.NotFound("Doklad");

    /// <summary>
    /// The result is null when the id is null or no entry has that id.
    /// </summary>
    private static async Task<int?> EntryNumberAsync(AppDbContext db, Guid? entryId) =>
        entryId is null ? null
        : await db.JournalEntries.Where(e => e.Id == entryId).Select(e => (int?)e.Number).FirstOrDefaultAsync();
}
