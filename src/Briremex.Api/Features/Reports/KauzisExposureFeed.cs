/*
 * Keeps a cached view of Slovak change-feed events in four insolvency stages over the last seven
 * days. ReadAsync serves the cached snapshot while it is complete and its window is current in
 * UTC. Otherwise it reloads under a one-slot semaphore and backs off fifteen minutes after an
 * incomplete or failed load. LoadAsync finds a starting id, then pages each stage from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Briremex.Api.Features.Reports;

public record KauzisFeedEvent(long Id, string Ico, string Type, string Label, string CaseDetail, DateOnly Date, DateOnly Detected);
public record KauzisFeedSnapshot(DateOnly From, DateOnly? SourceAsOf, bool Complete, List<KauzisFeedEvent> Events);

public sealed class KauzisExposureFeed {
	private static readonly string[] Stages = ["konkurz_navrh", "konkurz_vyhlaseny", "restrukturalizacia_navrh", "restrukturalizacia_povolena"];
	private KauzisClient client;
	private ILogger<KauzisExposureFeed> log;
	private readonly SemaphoreSlim refresh = new(1);
	private KauzisFeedSnapshot? snapshot;
	/// <summary>
	/// Before this instant ReadAsync returns whatever snapshot exists, even null or incomplete,
	/// without calling the client.
	/// </summary>
	private DateTime retryAt;
	public KauzisExposureFeed(KauzisClient client, ILogger<KauzisExposureFeed> log) { this.client = client; this.log = log; }
	public async Task<KauzisFeedSnapshot?> ReadAsync(CancellationToken ct)
	{
		var now = DateTime.UtcNow;
		if (snapshot != null && snapshot.Complete && snapshot.From == DateOnly.FromDateTime(now).AddDays(-6)) return snapshot;
		if (retryAt > now) return snapshot;
		await refresh.WaitAsync(ct);
		try {
			now = DateTime.UtcNow;
			// Checked again under the lock, so callers that waited behind a refresh reuse its
			// result.
			if (snapshot != null && snapshot.Complete && snapshot.From == DateOnly.FromDateTime(now).AddDays(-6)) return snapshot;
			if (retryAt > now) return snapshot;
			try {
				snapshot = await LoadAsync(DateOnly.FromDateTime(now), client.FetchChangesPageAsync, ct);
				// An incomplete snapshot is still stored and served, but is reloaded after fifteen
				// minutes.
				retryAt = snapshot.Complete ? DateTime.MinValue : DateTime.UtcNow.AddMinutes(15);
				return snapshot;
			} catch (Exception ex) when ((ex is HttpRequestException or JsonException or IOException or InvalidDataException or OperationCanceledException) && !ct.IsCancellationRequested) {
				retryAt = DateTime.UtcNow.AddMinutes(15);
				log.LogWarning(ex, "Kauzis exposure screening data is unavailable.");
				// The stored snapshot is left as is; callers get a copy flagged incomplete, or
				// null if nothing has loaded.
				if (snapshot != null) return snapshot with { Complete = false }; return null;
			} } finally { refresh.Release(); }
	}
	/// <summary>
	/// For today D the window runs from D-6 to D.
	/// </summary>
	public static async Task<KauzisFeedSnapshot> LoadAsync(DateOnly today, Func<string, CancellationToken, Task<JsonElement>> fetch, CancellationToken ct)
	{
		var from = today.AddDays(-6);
		long? start = null;
		DateOnly? sourceAsOf = null;
		// Probes day by day and stops at the first day that yields a start; the last non-null
		// source date seen wins.
		for(var day = from; day<=today && start == null; day = day.AddDays(1)) {
			var page = await fetch($"zmeny?krajina=SK&den={day:yyyy-MM-dd}&limit=1", ct);
			var source = SourceDate(page); if (source != null) sourceAsOf = source; var rows = page.GetProperty("results");
			// A first row with id 5000 gives start 4999; an empty day that reports more rows uses
			// next_cursor instead.
			if (rows.GetArrayLength() > 0) start = rows[0].GetProperty("id").GetInt64() - 1;
			else if (page.GetProperty("has_more").GetBoolean() && page.GetProperty("next_cursor").TryGetInt64(out var cursor)) start = cursor; }
		// A null source date, or one older than yesterday, leaves sourceFresh false, so the
		// snapshot cannot be complete.
		var events = new List<KauzisFeedEvent>(); var seen = new HashSet<long>(); var sourceFresh = sourceAsOf >= today.AddDays(-1) && sourceAsOf <= today;
		if (start == null) return new KauzisFeedSnapshot(from, sourceAsOf, sourceFresh, events);
		var complete = true;
		foreach (var stage in Stages) {
			var cursor = start.Value;
			// Reads at most three pages of 100 per stage; a third page that still reports more
			// marks the result incomplete.
			for (var pageNo = 0; pageNo < 3; ++pageNo) {
				var page = await fetch($"zmeny?krajina=SK&typ={stage}&since_id={cursor}&limit=100", ct); var rows = page.GetProperty("results").EnumerateArray();
				while (rows.MoveNext()) { var row = rows.Current; if (Text(row, "krajina") != "SK" || Text(row, "zdroj") != "replik" || Text(row, "typ") != stage) continue;
					// Rows with another country, source or type are skipped quietly, but a
					// malformed matching row marks the snapshot incomplete.
					var ico = Text(row, "ico"); if (ico?.Length != 8 || !ico.All(char.IsAsciiDigit) || !DateOnly.TryParse(Text(row, "datum"), out var date) || !DateTimeOffset.TryParse(Text(row, "zistene"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var detected) || string.IsNullOrWhiteSpace(Text(row, "nazov"))) { complete = false; continue; }
					var found = DateOnly.FromDateTime(detected.UtcDateTime);
					// The UTC detection date must fall within the window; the id set drops
					// repeated rows.
					var id = row.GetProperty("id").GetInt64(); if (found < from || found > today || !seen.Add(id)) continue;
					events.Add(new(id, ico, stage, Text(row, "nazov"), Text(row, "nove"), date, found)); }
				if (!page.GetProperty("has_more").GetBoolean()) break;
				// A cursor that does not advance throws, which ReadAsync handles as unavailable
				// data.
				var next = page.GetProperty("next_cursor").GetInt64(); if (next <= cursor) throw new InvalidDataException("Invalid Kauzis change cursor.");
				cursor = next; if (pageNo == 2) complete = false; }
		}
		return new KauzisFeedSnapshot(from, sourceAsOf, complete && sourceFresh, events);
	}
	/// <summary>
	/// Returns the first replik source entry with a parsable aktualne_k date, or null.
	/// </summary>
	private static DateOnly? SourceDate(JsonElement page) { foreach (var row in page.GetProperty("zdroje").EnumerateArray()) if (Text(row, "kod") == "replik" && DateOnly.TryParse(Text(row, "aktualne_k"), out var d)) return d; return null; }
	private static string? Text(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null; }
