using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
namespace Briremex.Api.Features
{
    /// <summary>Auditný log (append-only, aj z tabletu).</summary>
    public static partial class AuditEndpoints
    {
        /// <summary>Limit počtu riadkov veľkonásobného exportu do CSV.</summary>
        public const int ExportLimit = 100000;
        public static void MapAudit(this RouteGroupBuilder g)
        {
            g.MapGet("/audit", async (HttpRequest req, AppDbContext db, ICompanyContext cc, CancellationToken ct) =>
            {
                var scope = await ScopeAsync(db, cc, ct);
                var q = Filter(scope, req);
                // Page is at least 1. Page size is clamped to 1–500 and is 50 when missing or not
                // a number.
                var page = int.TryParse(req.Query["page"], out var p) ? Math.Max(1, p) : 1;
                var pageSize = int.TryParse(req.Query["pageSize"], out var ps) ? Math.Clamp(ps, 1, 500) : 50;
                // Total counts the filtered rows, while the entity and user choices come from the
                // whole unfiltered scope, so the options don't narrow as filters are applied.
                var total = await q.CountAsync();
                // Id breaks ties between equal timestamps, so pages neither overlap nor skip rows.
                var items = await q.OrderByDescending(x => x.At).ThenByDescending(x => x.Id).Skip((page - 1) * pageSize).Take(pageSize).ToListAsync();
                var entities = await scope.Select(x => x.Entity).Distinct().OrderBy(x => x).ToListAsync();
                var users = await scope.Select(x => x.User).Distinct().OrderBy(x => x).ToListAsync();
                return Results.Ok(new AuditPage(items.Select(Dto).ToList(), total, page, pageSize, entities, users));
            });

            // Export auditného logu do CSV: tie isté filtre ako v zázname (vrátane dátumu OD–DO), bez stránkovania
            // (kapuje sa ExportLimit). Export sa auditne zapisuje, aby sa dal spätne zistiť aj čo sa vyexportovalo.
            g.MapGet("/audit/export", async (HttpRequest req, AppDbContext db, ICompanyContext cc, CancellationToken ct) =>
            {
                var q = Filter((await ScopeAsync(db, cc, ct)), req);
                // Only the newest ExportLimit rows are exported; older matches are left out
                // without notice.
                var items = await q.AsNoTracking().OrderByDescending(x => x.At).ThenByDescending(x => x.Id).Take(ExportLimit).ToListAsync(ct);
                // The export record gets a fresh id and is saved before the file is built.
                db.Audit("Export", nameof(AuditEntry), Guid.CreateVersion7().ToString(), "Export auditného logu (CSV)", ExportFacts(req, items.Count), cc.CompanyId);
                await db.SaveChangesAsync(ct);
                var file = Csv(items);
                return Results.File(file, "text/csv; charset=utf-8", $"auditny-log-{DateTime.UtcNow:yyyyMMdd-HHmm}.csv");
            });
        }

        /// <summary>
        /// Key is the query parameter; Name is the label written into the export record.
        /// </summary>
        private static readonly (string Key, string Name)[] ExportFilters = { ("from", "From"), ("to", "To"), ("entity", "Entity"), ("user", "User"), ("action", "Action"), ("entityId", "EntityId"), ("search", "Search") };

        /// <summary>Čo sa exportovalo: počet riadkov + uplatnené filtre — aby sa z auditného záznamu o exporte dalo zistiť aj aký výsek logu odišiel von (rozsah OD–DO, entita, osoba…).</summary>
        public static IEnumerable<KeyValuePair<string, string>> ExportFacts(HttpRequest req, int rows)
        {
            yield return new("Rows", rows.ToString(System.Globalization.CultureInfo.InvariantCulture));
            foreach (var (key, name) in ExportFilters)
            {
                var v = req.Query[key].FirstOrDefault()?.Trim();
                // Values are trimmed, empty ones are skipped and long ones are cut to 200
                // characters.
                if (!string.IsNullOrEmpty(v)) yield return new(name, v.Length > 200 ? v[..200] : v);
            }
        }

        /// <summary>Technické entity platformy, ktoré patria do rozsahu auditu.</summary>
        public static readonly string[] PlatformEntities = { nameof(SupportTicket), nameof(SupportMessage), nameof(LoginToken), nameof(MailLog), Registration.AgreementEntity };

        public static IQueryable<AuditEntry> Filter(IQueryable<AuditEntry> q, HttpRequest req)
        {
            // From is inclusive at midnight UTC. To is made inclusive by comparing against
            // midnight of the following day.
            if (DateOnly.TryParse(req.Query["from"], out var f)) { var from = f.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc); q = q.Where(x => x.At >= from); }
            if (DateOnly.TryParse(req.Query["to"], out var t)) { var to = t.AddDays(1).ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc); q = q.Where(x => x.At < to); }
            var entity = req.Query["entity"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(entity)) q = q.Where(x => x.Entity == entity);
            var user = req.Query["user"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(user)) q = q.Where(x => x.User == user);
            var action = req.Query["action"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(action)) q = q.Where(x => x.Action == action);
            var entityId = req.Query["entityId"].FirstOrDefault()?.Trim();
            if (!string.IsNullOrEmpty(entityId))
            {
                // Braces or upper case are normalised to the lowercase hyphenated form that
                // ToString produces before matching.
                if (Guid.TryParse(entityId, out var g)) entityId = g.ToString(); // storované ako UUIDv7 reťazec — accept aj Guid
                // Also matches entries that only mention the id inside their change JSON.
                q = q.Where(x => x.EntityId == entityId || x.Changes.Contains(entityId));
            }
            // Hľadanie v označení, ID záznamu aj v zmenách.
            var search = req.Query["search"].FirstOrDefault()?.Trim();
            if (!string.IsNullOrEmpty(search)) q = q.Where(x => (x.Label != null && x.Label.Contains(search)) || x.EntityId.Contains(search) || x.Changes.Contains(search));
            return q;
        }

        /// <summary>
        /// SpecifyKind marks the stored times as UTC without converting them.
        /// </summary>
        public static AuditEntryDto Dto(AuditEntry x) => new(x.Id, DateTime.SpecifyKind(x.At, DateTimeKind.Utc), x.User, x.Entity, x.EntityId, x.Action, x.Label, Changes(x.Changes), x.Origin, x.DeviceSessionId, x.CommandId, x.OccurredAt is { } ev ? DateTime.SpecifyKind(ev, DateTimeKind.Utc) : null);

        private static Dictionary<string, string[]> Changes(string json)
        {
            // Invalid JSON or a JSON null yields an empty map instead of failing the page or the
            // export.
            try { return JsonSerializer.Deserialize<Dictionary<string, string[]>>(json) ?? new(); }
            catch (JsonException) { return new(); }
        }

        /// <summary>CSV pre export (;, UTF-8 s BOM kvôli češtine v Exceli), bodkočiarkou — aby sa otvorilo správne podľa krajiny.</summary>
        public static byte[] Csv(IEnumerable<AuditEntry> items)
        {
            var head = new[] { "Čas (UTC)", "Užívateľ", "Entita", "ID záznamu", "Označenie", "Akcia", "Zmeny" };
            var sb = new System.Text.StringBuilder();
            // The BOM comes first, and CRLF follows every row, the header included.
            sb.Append('\uFEFF').Append(string.Join(';', head.Select(Cell))).Append("\r\n");
            foreach (var x in items)
            {
                // Arrays of any length other than one render as old → new, with ∅ for missing
                // items: ["a","b"] gives "k: a → b", and [] gives "k: ∅ → ∅".
                var zmeny = string.Join(" | ", Changes(x.Changes).Select(kv =>
                    kv.Value.Length != 1 ? $"{kv.Key}: {kv.Value.ElementAtOrDefault(0) ?? "∅"} → {kv.Value.ElementAtOrDefault(1) ?? "∅"}"
                    : kv.Key + ": " + (kv.Value.ElementAtOrDefault(0) ?? "∅")));
                var cells = new[]
                {
                    x.At.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                    x.User, x.Entity, x.EntityId, x.Label ?? "", x.Action, zmeny,
                };
                sb.Append(string.Join(';', cells.Select(Cell))).Append("\r\n");
            }
            return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Escapuje pole odolné voči tomu, že Excel/Calc bez médií CSV interpretuje ako výraz (CWE-1236):
        /// bunka začínajúca =,+,-,@ by sa pri otvorení vyhodnotila aj keď je v úvodzovkách.
        /// Pred leading znak dáme apostrof (Excel ho neprejaví); samotných menoviek sa to netýka (vždy začínajú
        /// veľkým písmenom). Pôvodný escaping (;, ", EOL v hodnote) ostáva.
        /// </summary>
        private static string Cell(string s)
        {
            // The apostrophe is added before quoting, so it stays inside the quotes: =1;2 becomes
            // "'=1;2".
            if (s.Length > 0 && (s[0] == '=' || s[0] == '+' || s[0] == '-' || s[0] == '@')) s = "'" + s;
            if (s.IndexOfAny([';', '"', '\n', '\r']) < 0) return s;
            // Embedded quotes are doubled: a"b becomes "a""b".
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }

}
