/*
 * Maps three endpoints under /import/legacy that read another accounting program's database
 * through a connection from ILegacySourceFactory. /sources reports whether import is allowed and
 * which sources LegacyImportPolicy lists. /analyze only counts rows in the source tables. /run
 * copies the chart of accounts, partners, documents with items, warehouses and stock cards, and
 * assets with depreciation plans into AppDbContext inside one transaction, then adds an audit
 * entry and commits. Every endpoint first checks the caller's role, /analyze and /run also require
 * the company's ImportEnabled flag, and shared helpers normalize raw source values (DBNull, text
 * encoding, split day/month/year columns) before they reach entities.
 */
using System.Data;
using System.Globalization;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Import účtovnej evidencie z referenčného programu. <b>Iba Admin/Owner, iba pre firmy, ktoré majú import
/// povolený</b> (<c>Company.ImportEnabled</c>, zapína sa vo Všeobecných nastaveniach firmy). Zdroj je databáza
/// referenčného programu, ktorá sa prehľadáva <b>len ako databáza</b> – nespúšťa sa ani neruší.
/// </summary>
public static class LegacyImportEndpoints
{
    /// <summary>
    /// Extension on the route group; all three endpoints share the /import/legacy prefix created
    /// below.
    /// </summary>
    public static void MapImport(this RouteGroupBuilder g)
    {
        var import = g.MapGroup("/import/legacy");

        import.MapGet("/sources", async (ClaimsPrincipal me, AppDbContext db, ICompanyContext cc,
            ImportOptions options, ILegacySourceFactory sources) =>
        {
            // The role check runs before any database access, so a caller without the role gets
            // 403 even for a company that does not exist.
            RequireImportRole(me);
            var companyId = cc.RequireCompany();
            // A missing company yields false here instead of the 404 that
            // RequireImportEnabledAsync would throw, so this endpoint still answers with the
            // flags.
            var enabled = await db.Companies.Where(c => c.Id == companyId).Select(c => c.ImportEnabled).FirstOrDefaultAsync();
            var discovered = LegacyImportPolicy.ListSources(options);
            // Import is usable only when the global option, the company flag and the source
            // factory all agree; the fourth result flag additionally needs at least one discovered
            // source.
            var available = options.Enabled && enabled && sources.IsAvailable;
            return Results.Ok(new LegacyImportSourcesResult(options.Enabled, enabled, sources.IsAvailable,
                available && discovered.Count > 0, discovered));
        }).Produces<LegacyImportSourcesResult>();

        import.MapPost("/analyze", async (ImportAnalyzeInput input, ClaimsPrincipal me, AppDbContext db, ICompanyContext cc,
            ImportOptions options, ILegacySourceFactory sources) =>
        {
            RequireImportRole(me);
            await RequireImportEnabledAsync(db, cc);
            // The client-supplied path goes through LegacyImportPolicy before it reaches the
            // source factory.
            var path = LegacyImportPolicy.ResolvePath(options, input.Path);
            using var con = sources.Open(path);
            // ScalarAsync returns the first column of the first row, or null when there is no row
            // or the value is DBNull, so a table without matching rows gives "".
            var firm = await ScalarAsync(con, "SELECT C044_PartnerFirmaMeno FROM T228_Faktury WHERE C144_DodFirmaMeno IS NOT NULL") ?? "";
            var dod = await ScalarAsync(con, "SELECT C144_DodFirmaMeno FROM T228_Faktury");
            // MAX over an empty table is DBNull, which ScalarAsync turns into null, and that
            // becomes a null lastInvoiceYear.
            var lastYear = await ScalarAsync(con, "SELECT MAX(C062_RokVyst) FROM T228_Faktury");
            // Each count falls back to 0 when the scalar is null, and Convert.ToInt32 accepts
            // whatever integer type the provider returns for COUNT(*).
            return Results.Ok(new
            {
                company = dod ?? firm,
                lastInvoiceYear = lastYear == null ? (int?)null : Convert.ToInt32(lastYear),
                partners = Convert.ToInt32(await ScalarAsync(con, "SELECT COUNT(*) FROM T020_Partner WHERE C001_Vymazany = 0") ?? 0),
                accounts = Convert.ToInt32(await ScalarAsync(con, "SELECT COUNT(*) FROM T031_UctovnyRozvrh") ?? 0),
                invoices = Convert.ToInt32(await ScalarAsync(con, "SELECT COUNT(*) FROM T228_Faktury WHERE C100_TypDokladu IN (0,1,2)") ?? 0),
                otherDocs = Convert.ToInt32(await ScalarAsync(con, "SELECT COUNT(*) FROM T228_Faktury WHERE C100_TypDokladu NOT IN (0,1,2)") ?? 0),
                stockCards = Convert.ToInt32(await ScalarAsync(con, "SELECT COUNT(*) FROM T201_SkladovaKarta") ?? 0),
                assets = Convert.ToInt32(await ScalarAsync(con, "SELECT COUNT(*) FROM T150_IM") ?? 0)
            });
        });

        import.MapPost("/run", async (ImportRunInput input, ClaimsPrincipal me, AppDbContext db, ICompanyContext cc,
            ImportOptions options, ILegacySourceFactory sources) =>
        {
            RequireImportRole(me);
            var company = await RequireImportEnabledAsync(db, cc);
            var companyId = company.Id;
            var path = LegacyImportPolicy.ResolvePath(options, input.Path);
            // Set on the context before any entity is added in this request.
            db.AuditSkipAdded = true;
            var warnings = new List<string>();
            // Per-category counters feed both the response and the audit entry; each one counts
            // created and updated rows alike.
            var partnerCount = 0; var accountCount = 0; var invoiceCount = 0; var stockCount = 0; var assetCount = 0;

            // The source connection and the transaction live until the end of the handler; if
            // anything throws before CommitAsync, disposing the uncommitted transaction rolls back
            // every section saved so far.
            using var con = sources.Open(path);
            await using var tx = await db.Database.BeginTransactionAsync();

            // ---------- 1. Účtový rozvrh ----------
            if (input.ImportAccounts)
            {
                // Keyed by account number; ToDictionaryAsync throws if two loaded accounts share a
                // number.
                var accounts = await db.Accounts.ToDictionaryAsync(a => a.Number);
                var data = await QueryAsync(con, "SELECT C100_SyntetickyUcet, C101_AnalytickyUcet, C102_Nazov, C105_Aktivny, C106_Pasivny, C108_Nakladovy, C109_Vynosovy, C111_Uzavierkovy, C112_Podsuvahovy FROM T031_UctovnyRozvrh");
                foreach (DataRow r in data.Rows)
                {
                    var syn = S(r[0]); var ana = S(r[1]);
                    if (string.IsNullOrWhiteSpace(syn)) continue;
                    // The number is the synthetic account plus a three-digit analytic part: "311"
                    // with "1" gives "311.001", an empty analytic part gives "311.000", and an
                    // analytic part longer than three digits is kept whole because PadLeft never
                    // truncates.
                    var number = syn + "." + (string.IsNullOrWhiteSpace(ana) ? "000" : ana.PadLeft(3, '0'));
                    // The flags are checked in a fixed order: off-balance, closing, revenue
                    // (C109), expense (C108), liability (C106). The first one set wins. C105 is
                    // read but never tested, so an account with no flag set becomes Equity when
                    // its synthetic number starts with '4' and Asset otherwise.
                    var type = B(r[8]) ? AccountType.OffBalance
                        : B(r[7]) ? AccountType.Closing
                        : B(r[6]) ? AccountType.Revenue
                        : B(r[5]) ? AccountType.Expense
                        : B(r[4]) ? AccountType.Liability
                        : syn.StartsWith('4') ? AccountType.Equity : AccountType.Asset;
                    // An existing account keeps its other settings; only its name and type are
                    // overwritten from the source.
                    if (accounts.TryGetValue(number, out var current))
                    {
                        current.Name = S(r[2]);
                        current.Type = type;
                    }
                    else
                    {
                        // New accounts get Seed defaults and are always marked analytic.
                        var fresh = Seed.ApplyAccountDefaults(new Account
                        {
                            CompanyId = companyId, Number = number, Name = S(r[2]), Type = type, IsAnalytic = true
                        });
                        db.Accounts.Add(fresh);
                        // Registering the new entity lets a repeated source number update it
                        // instead of adding a second account with the same number.
                        accounts[number] = fresh;
                    }
                    accountCount++;
                }
                // Saved per section inside the open transaction.
                await db.SaveChangesAsync();
            }

            // ---------- 2. Partneri ----------
            var partnerByLegacy = await db.Partners.Where(p => p.LegacyId != null).ToDictionaryAsync(p => p.LegacyId!.Value);
            if (input.ImportPartners)
            {
                // Lets a source partner adopt an existing partner with the same code instead of
                // creating a duplicate.
                var existingByCode = await db.Partners.ToDictionaryAsync(p => p.Code);
                var data = await QueryAsync(con, "SELECT C000_ID, C021_Kod, C044_PartnerFirmaMeno, C051_PartnerICO, C053_PartnerDIC, C054_PartnerDICX, C047_PartnerUlica, C049_PartnerMesto, C048_PartnerPSC, C050_PartnerStat, C107_EMail, C116_SplatnostFaktur, C098_Poznamka, C090_Neaktivny FROM T020_Partner WHERE C001_Vymazany = 0");
                foreach (DataRow r in data.Rows)
                {
                    var legacyId = Convert.ToInt64(r[0]);
                    var code = S(r[1]);
                    var name = S(r[2]);
                    // Rows without a name are skipped entirely and are not counted.
                    if (string.IsNullOrWhiteSpace(name)) continue;
                    // A blank code is replaced by the source id padded to five digits, so 42
                    // becomes "00042"; ids above 99999 keep all their digits.
                    if (string.IsNullOrWhiteSpace(code)) code = legacyId.ToString("00000");
                    // Matching goes by source id first, then by code (the existing partner then
                    // receives the LegacyId), and otherwise a new partner is created. Both
                    // dictionaries are updated so later rows and the document section see the same
                    // entity.
                    if (!partnerByLegacy.TryGetValue(legacyId, out var p))
                    {
                        if (existingByCode.TryGetValue(code, out p)) { p.LegacyId = legacyId; }
                        else
                        {
                            p = new Partner { CompanyId = companyId, Code = code, LegacyId = legacyId };
                            db.Partners.Add(p);
                            existingByCode[code] = p;
                        }
                        partnerByLegacy[legacyId] = p;
                    }
                    // Every field is overwritten on each run, also for matched partners; blank
                    // source values become null through NN, and text fields pass through Fix.
                    p.Name = Fix(name);
                    p.Ico = NN(S(r[3]));
                    p.Dic = NN(S(r[4]));
                    p.IcDph = NN(S(r[5]));
                    p.Street = NN(Fix(S(r[6])));
                    p.City = NN(Fix(S(r[7])));
                    p.Zip = NN(S(r[8]));
                    // A blank country defaults to "SK", and at 143 a missing due-day value
                    // defaults to 14.
                    p.Country = string.IsNullOrWhiteSpace(S(r[9])) ? "SK" : S(r[9]);
                    p.Email = NN(S(r[10]));
                    p.DefaultDueDays = r[11] is DBNull ? 14 : Convert.ToInt32(r[11]);
                    p.Note = NN(Fix(S(r[12])));
                    p.IsActive = !B(r[13]);
                    // VAT-payer status is derived only from whether an IC DPH value is present.
                    p.IsVatPayer = p.IcDph != null;
                    // Computed after all fields are set, so the key reflects the imported values.
                    p.SearchKey = SearchText.Key(p.Code, p.Name, p.Ico, p.IcDph, p.City, p.Email);
                    partnerCount++;
                }
                await db.SaveChangesAsync();
            }

            // ---------- 3. Účtovné doklady (Typ 0,1,2) s položkami ----------
            if (input.ImportInvoices)
            {
                var rates = await VatRates.AllAsync(db);
                // Documents whose source id is already stored are skipped, so repeated runs do not
                // duplicate documents.
                var importedLegacyIds = await db.Documents.Where(d => d.LegacyId != null).Select(d => d.LegacyId!.Value).ToHashSetAsync();
                var itemRows = await QueryAsync(con,
                    "SELECT C010_IDFaktury, C020_PoradoveCislo, C109_Nazov, C100_Mnozstvo, C111_Jednotka, C104_JCenaKonecnaBezDPH, C103_PercZlava, C107_SadzbaDPH, C225_SyntetickyUcet, C226_AnalytickyUcet FROM T229_Faktury_Polozky");
                // Items are grouped by source document id and sorted by sequence number; a missing
                // sequence number sorts as 0.
                var itemsByDoc = itemRows.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt64(r[0]))
                    .ToDictionary(g => g.Key, g => g.OrderBy(r => r[1] is DBNull ? 0 : Convert.ToInt32(r[1])).ToList());

                var heads = await QueryAsync(con,
                    "SELECT C000_ID, C030_CisloFaktury, C022_KodEvidencia, C012_IDPartner, C044_PartnerFirmaMeno, C051_PartnerICO, C053_PartnerDIC, C054_PartnerDICX, C047_PartnerUlica, C049_PartnerMesto, C048_PartnerPSC, C060_DenVyst, C061_MesVyst, C062_RokVyst, C063_DenSplat, C064_MesSplat, C065_RokSplat, C066_DenPlnenia, C067_MesPlnenia, C068_RokPlnenia, C110_VariabilnySymbol, C111_Konstantny, C097_Poznamka, C200_Mena, C212_SadzbaDPHNizsia, C213_SadzbaDPHVyssia, C256_SadzbaDPHZnizena2, C105_Objednavka, C211_SumaSpolu, C214_ZakladDPHNizsi, C215_ZakladDPHVyssi, C216_ZakladDPHNulovy, C217_ZakladDPHNeobsahuje, C218_SumaDPHNizsia, C219_SumaDPHVyssia, C257_ZakladDPHZnizeny2, C258_SumaDPHZnizena2, C221_Zaokruhlenie, C202_Kurz, C210_SumaSpoluZahranicnaMena FROM T228_Faktury");
                var unsupported = new Dictionary<string, int>();

                foreach (DataRow r in heads.Rows)
                {
                    var legacyId = Convert.ToInt64(r[0]);
                    if (importedLegacyIds.Contains(legacyId)) continue; // idempotentne: už importované
                    // All leading 'z' or 'Z' characters are stripped before upper-casing, so "zof"
                    // and "OF" both map to an issued invoice.
                    var typ = S(r[2]).TrimStart('z', 'Z').ToUpperInvariant();
                    var type = typ switch { "OF" => DocumentType.Invoice, "OPF" => DocumentType.IssuedProforma, "OD" => DocumentType.CreditNote, "DF" => DocumentType.ReceivedInvoice, "DD" => DocumentType.ReceivedCreditNote, _ => (DocumentType?)null };
                    // Unsupported evidence codes are tallied so that the loop below emits one
                    // warning per code instead of one per document.
                    if (type == null) { unsupported[typ] = unsupported.GetValueOrDefault(typ) + 1; continue; }

                    var issueDate = Dt(r[11], r[12], r[13]);
                    // A document without an issue date is skipped with a warning and is not
                    // stored, so a later run tries it again.
                    if (issueDate == null) { warnings.Add($"Doklad {S(r[1])}: chýba dátum vystavenia."); continue; }

                    // Header rate columns default to 19, 23 and 5 when null; item rate classes 1,
                    // 2 and 4 select these three values.
                    var rate1 = r[24] is DBNull ? 19m : Convert.ToDecimal(r[24]);
                    var rate2 = r[25] is DBNull ? 23m : Convert.ToDecimal(r[25]);
                    var rate3 = r[26] is DBNull ? 5m : Convert.ToDecimal(r[26]);

                    // For credit notes, item quantity and price are made positive at 206; header
                    // totals are made positive with Math.Abs further down.
                    var isCredit = type == DocumentType.CreditNote || type == DocumentType.ReceivedCreditNote;
                    // PartnerId and PartnerCode stay null when the source partner id is missing or
                    // was never imported. The partner name and address come from the document
                    // header, not from the partner record. TaxDate falls back to the issue date,
                    // while DeliveryDate uses the same columns without a fallback.
                    var doc = new Document
                    {
                        CompanyId = companyId, LegacyId = legacyId, Type = type.Value, Number = S(r[1]), Status = DocumentStatus.Issued,
                        PartnerId = r[3] is DBNull ? null : partnerByLegacy.GetValueOrDefault(Convert.ToInt64(r[3]))?.Id,
                        PartnerCode = r[3] is DBNull ? null : partnerByLegacy.GetValueOrDefault(Convert.ToInt64(r[3]))?.Code,
                        PartnerName = NN(Fix(S(r[4]))), PartnerIco = NN(S(r[5])), PartnerDic = NN(S(r[6])), PartnerIcDph = NN(S(r[7])),
                        PartnerStreet = NN(Fix(S(r[8]))), PartnerCity = NN(Fix(S(r[9]))), PartnerZip = NN(S(r[10])),
                        IssueDate = issueDate.Value,
                        DueDate = Dt(r[14], r[15], r[16]),
                        TaxDate = Dt(r[17], r[18], r[19]) ?? issueDate.Value,
                        DeliveryDate = Dt(r[17], r[18], r[19]),
                        VariableSymbol = NN(S(r[20])), ConstantSymbol = NN(S(r[21])),
                        Note = NN(Fix(S(r[22]))),
                        Currency = string.IsNullOrWhiteSpace(S(r[23])) ? "EUR" : S(r[23]),
                        OrderNumber = NN(S(r[27]))
                    };

                    var lineNo = 1;
                    // A document without items gets an empty list and keeps only its header
                    // totals.
                    foreach (var it in itemsByDoc.GetValueOrDefault(legacyId) ?? new List<DataRow>())
                    {
                        var qty = it[3] is DBNull ? 1m : Convert.ToDecimal(it[3]);
                        var unitPrice = it[5] is DBNull ? 0m : Convert.ToDecimal(it[5]);
                        var discount = it[6] is DBNull ? 0m : Convert.ToDecimal(it[6]);
                        if (isCredit) { qty = Math.Abs(qty); unitPrice = Math.Abs(unitPrice); }
                        // A missing rate class counts as class 2, and any class other than 1, 2 or
                        // 4 gives 0 %.
                        var rateRaw = it[7] is DBNull ? 2 : Convert.ToInt32(it[7]);
                        var rate = rateRaw switch { 1 => rate1, 2 => rate2, 4 => rate3, _ => 0m };
                        // When no code matches the rate on the tax date, a zero rate gets "0".
                        // Otherwise the nearest positive rate's code is used, with ties going to
                        // the newest ValidFrom; for example, 19 % against 20 % and 23 % picks the
                        // 20 % code. rates[0] is used only if there is no positive rate, and the
                        // item keeps its original percentage.
                        var code = VatRates.CodeFor(rates, rate, doc.TaxDate);
                        if (code == null)
                        {
                            code = rate == 0m
                                ? "0"
                                : (rates.Where(x => x.Rate > 0).OrderBy(x => Math.Abs(x.Rate - rate)).ThenByDescending(x => x.ValidFrom).Select(x => x.Code).FirstOrDefault() ?? rates[0].Code);
                            if (rate != 0m) warnings.Add($"Doklad {S(r[1])}: sadzba DPH {rate} % nie je v číselníku – položka dostala kód '{code}', percento {rate} % ostáva.");
                        }
                        // Net is quantity × price × (1 − discount/100), rounded by Money.R2. For
                        // example, 3 × 10.00 with a 10 % discount gives 27.00, VAT at 23 % gives
                        // 6.21, and gross is 33.21.
                        var net = Money.R2(qty * unitPrice * (1 - discount / 100m));
                        var vat = Money.R2(net * rate / 100m);
                        // Item accounts use the same "synthetic.analytic" format as the chart of
                        // accounts, but blank synthetic accounts stay null.
                        var account = S(it[8]); var accSub = S(it[9]);
                        var itemTitle = Fix(S(it[2]));
                        doc.Items.Add(new DocumentItem
                        {
                            DocumentId = doc.Id, LineNo = lineNo++,
                            Description = itemTitle.Length > 500 ? itemTitle[..500] : itemTitle,
                            Quantity = qty,
                            Unit = string.IsNullOrWhiteSpace(S(it[4])) ? "ks" : S(it[4]),
                            UnitPrice = unitPrice, DiscountPercent = discount,
                            VatRateCode = code, VatRate = rate, Net = net, Vat = vat, Gross = net + vat,
                            AccountNumber = string.IsNullOrWhiteSpace(account) ? null : account + "." + (string.IsNullOrWhiteSpace(accSub) ? "000" : accSub.PadLeft(3, '0'))
                        });
                    }

                    // Hlavičkové sumy z databázy (autoritatívne).
                    var itemSum = doc.Items.Sum(x => x.Gross);
                    // Net is the sum of the five base columns (lower, higher, zero, none, second
                    // reduced), and VAT is the sum of the three VAT-amount columns. Math.Abs keeps
                    // credit notes positive; rounding keeps its sign.
                    doc.TotalNet = Math.Abs(Dec(29) + Dec(30) + Dec(31) + Dec(32) + Dec(35));
                    doc.TotalVat = Math.Abs(Dec(33) + Dec(34) + Dec(36));
                    doc.Rounding = Dec(37);
                    // The rate is 1 for EUR and whenever the source rate is missing or not
                    // positive.
                    doc.ExchangeRate = doc.Currency == "EUR" ? 1m : (Dec(38) > 0 ? Dec(38) : 1m);
                    // For EUR, gross is the header total. Otherwise it is the foreign-currency
                    // total, or, when that is zero, the header total multiplied by the rate: 100
                    // with rate 25 gives 2500.
                    doc.TotalGross = Math.Abs(doc.Currency == "EUR" ? Dec(28) : (Dec(39) != 0 ? Dec(39) : Dec(28) * doc.ExchangeRate));
                    // Only a header gross of exactly zero makes the totals fall back to the item
                    // sums computed above.
                    if (doc.TotalGross == 0 && itemSum != 0)
                    {
                        doc.TotalGross = itemSum;
                        doc.TotalNet = doc.Items.Sum(x => x.Net);
                        doc.TotalVat = doc.Items.Sum(x => x.Vat);
                    }
                    doc.SearchKey = SearchText.Key(doc.Number, doc.PartnerName, doc.PartnerIco, doc.VariableSymbol, doc.OrderNumber);
                    // Differences up to 0.05 are tolerated silently; larger ones produce a
                    // warning, and the header values are kept.
                    if (Math.Abs(doc.TotalGross - itemSum) > 0.05m)
                        warnings.Add($"Doklad {doc.Number}: položky {itemSum:N2} ≠ hlavička v databáze {doc.TotalGross:N2} (použitá hlavička).");

                    db.Documents.Add(doc);
                    invoiceCount++;

                    // Local function over the current row r, used for the header amount columns.
                    decimal Dec(int idx) => r[idx] is DBNull ? 0m : Convert.ToDecimal(r[idx]);
                }
                foreach (var (key, cnt) in unsupported)
                    warnings.Add($"Evidencia {key}: {cnt} dokladov sa neimportuje (dodacie listy, objednávky a iné neúčtovné doklady).");
                // All documents are saved in one SaveChangesAsync call after the loop.
                await db.SaveChangesAsync();
            }

            // ---------- 4. Sklad ----------
            if (input.ImportStock)
            {
                // Maps source warehouse ids to entities so that duplicate card codes can be
                // prefixed with the warehouse code.
                var warehousesByLegacy = new Dictionary<long, Warehouse>();
                var warehousesByCode = await db.Warehouses.ToDictionaryAsync(w => w.Code);
                var stockData = await QueryAsync(con, "SELECT C000_ID, C021_Kod, C100_Nazov, C225_SyntetickyUcet, C226_AnalytickyUcet FROM T200_Sklad");
                foreach (DataRow r in stockData.Rows)
                {
                    var code = S(r[1]);
                    if (string.IsNullOrWhiteSpace(code)) continue;
                    // Only warehouses whose code is new are created, with name and stock account
                    // (default "132.000"); existing warehouses are left unchanged.
                    if (!warehousesByCode.TryGetValue(code, out var w))
                    {
                        w = new Warehouse
                        {
                            CompanyId = companyId, Code = code, Name = Fix(S(r[2])),
                            StockAccount = string.IsNullOrWhiteSpace(S(r[3])) ? "132.000" : S(r[3]) + "." + (string.IsNullOrWhiteSpace(S(r[4])) ? "000" : S(r[4]).PadLeft(3, '0'))
                        };
                        db.Warehouses.Add(w);
                        warehousesByCode[code] = w;
                    }
                    // Recorded for both new and existing warehouses.
                    warehousesByLegacy[Convert.ToInt64(r[0])] = w;
                }

                var rates = await VatRates.AllAsync(db);
                var existingItems = await db.StockItems.ToDictionaryAsync(i => i.Code);
                var itemsData = await QueryAsync(con, "SELECT C030_CisloKarty, C100_Nazov, C107_Jednotka, C102_EAN, C111_SadzbaDPH, C109_Mnozstvo, C110_PriemernaCena, C112_PoslednaCena, C136_PredvolenaPredajnaCena, C105_Min, C090_Neaktivny, C097_Poznamka, C227_SyntetickyUcetFakt, C228_AnalytickyUcetFakt, C231_SyntetickyUcetNakl, C232_AnalytickyUcetNakl, C010_IDSklad FROM T201_SkladovaKarta");
                var cardList = itemsData.Rows.Cast<DataRow>().ToList();
                // kód karty sa opakuje vo viacerých skladoch – v takom prípade sa pri importe pripojí kód skladu
                var cardDupCount = cardList.GroupBy(r => S(r[0])).ToDictionary(g => g.Key, g => g.Count());
                foreach (DataRow r in cardList)
                {
                    var sourceCode = S(r[0]);
                    var name = Fix(S(r[1]));
                    if (string.IsNullOrWhiteSpace(sourceCode) || string.IsNullOrWhiteSpace(name)) continue;

                    var code = sourceCode;
                    // A repeated code is prefixed only when the card's warehouse id is present and
                    // known: card "A1" in warehouse "W2" becomes "W2/A1". Otherwise duplicates
                    // keep the bare code and update the same item, and the last row wins.
                    if (cardDupCount[sourceCode] > 1 && r[16] is not DBNull && warehousesByLegacy.TryGetValue(Convert.ToInt64(r[16]), out var wh))
                        code = wh.Code + "/" + sourceCode;

                    if (!existingItems.TryGetValue(code, out var item))
                    {
                        item = new StockItem { CompanyId = companyId, Code = code };
                        db.StockItems.Add(item);
                        existingItems[code] = item;
                    }
                    // The same class mapping as for document items, but with fixed percentages
                    // instead of header rates; the code is resolved for today's date and falls
                    // back to "23".
                    var typeRaw = r[4] is DBNull ? 2 : Convert.ToInt32(r[4]);
                    var rate = typeRaw switch { 1 => 19m, 2 => 23m, 4 => 5m, _ => 0m };
                    item.Name = name;
                    item.Unit = string.IsNullOrWhiteSpace(S(r[2])) ? "ks" : S(r[2]);
                    item.Ean = NN(S(r[3]));
                    item.VatRateCode = VatRates.CodeFor(rates, rate, DateOnly.FromDateTime(DateTime.Today)) ?? "23";
                    item.Quantity = r[5] is DBNull ? 0m : Convert.ToDecimal(r[5]);
                    // The average price is rounded to four decimals, and a missing last price at
                    // 313 falls back to it.
                    item.AvgPrice = r[6] is DBNull ? 0m : Math.Round(Convert.ToDecimal(r[6]), 4);
                    item.PurchasePrice = r[7] is DBNull ? item.AvgPrice : Convert.ToDecimal(r[7]);
                    item.SalePrice = r[8] is DBNull ? 0m : Convert.ToDecimal(r[8]);
                    item.MinQuantity = r[9] is DBNull ? 0m : Convert.ToDecimal(r[9]);
                    item.IsActive = !B(r[10]);
                    item.Note = NN(Fix(S(r[11])));
                    // Revenue and expense accounts use the "synthetic.analytic" format and stay
                    // null when the synthetic part is blank.
                    item.RevenueAccount = string.IsNullOrWhiteSpace(S(r[12])) ? null : S(r[12]) + "." + (string.IsNullOrWhiteSpace(S(r[13])) ? "000" : S(r[13]).PadLeft(3, '0'));
                    item.ExpenseAccount = string.IsNullOrWhiteSpace(S(r[14])) ? null : S(r[14]) + "." + (string.IsNullOrWhiteSpace(S(r[15])) ? "000" : S(r[15]).PadLeft(3, '0'));
                    item.SearchKey = SearchText.Key(item.Code, item.Name, item.Ean);
                    stockCount++;
                }
                await db.SaveChangesAsync();
            }

            // ---------- 5. Majetok a odpisový plán ----------
            if (input.ImportAssets)
            {
                // Plans are included so that the Posted check and the plan removal below work on
                // loaded rows; keyed by inventory number.
                var existingAssets = await db.Assets.Include(a => a.Plan).ToDictionaryAsync(a => a.InventoryNumber);
                var data = await QueryAsync(con, "SELECT C030_InventurneCislo, C105_Nazov, C066_Den_Zaradenia, C067_Mes_Zaradenia, C068_Rok_Zaradenia, C100_Obstaravacia_Cena, C111_Skupina, C113_Typ_Dan_Odpisu, C060_Den_Vyradenia, C061_Mes_Vyradenia, C062_Rok_Vyradenia, C133_SyntetickyUcetUcOdpMD, C134_AnalytickyUcetUcOdpMD, C120_SyntetickyUcetUcOdpDal, C121_AnalytickyUcetUcOdpDal, C097_Poznamka FROM T150_IM");
                foreach (DataRow r in data.Rows)
                {
                    var inv = S(r[0]);
                    var name = Fix(S(r[1]));
                    if (string.IsNullOrWhiteSpace(inv) || string.IsNullOrWhiteSpace(name)) continue;

                    var acquired = Dt(r[2], r[3], r[4]);
                    if (acquired == null) { warnings.Add($"Majetok {inv}: chýba dátum zaradenia."); continue; }

                    var existed = existingAssets.TryGetValue(inv, out var asset);
                    // An existing asset with any posted depreciation row is left completely
                    // untouched.
                    if (asset != null && asset.Plan.Any(p => p.Posted)) continue; // majetok s účtovanými odpismi nemeníme
                    asset ??= new Domain.Asset { CompanyId = companyId, InventoryNumber = inv };
                    if (!existed) db.Assets.Add(asset);
                    else
                    {
                        // The old plan rows are deleted and the collection is cleared before
                        // RebuildPlan fills it again.
                        db.DepreciationRows.RemoveRange(asset.Plan);
                        asset.Plan.Clear();
                    }
                    asset.Name = name;
                    asset.AcquisitionDate = acquired.Value;
                    asset.InServiceDate = acquired.Value;
                    asset.AcquisitionPrice = r[5] is DBNull ? 0m : Math.Abs(Convert.ToDecimal(r[5]));
                    var groupRaw = r[6] is DBNull ? 1 : Convert.ToInt32(r[6]);
                    // Groups 0–6 are kept, and anything else, including null, becomes 1.
                    asset.Group = groupRaw is >= 0 and <= 6 ? groupRaw : 1;
                    // Source type 2 means straight-line; everything else, including null, is
                    // accelerated.
                    asset.Method = (r[7] is DBNull ? 1 : Convert.ToInt32(r[7])) == 2 ? DepreciationMethod.Straight : DepreciationMethod.Accelerated;
                    asset.ExpenseAccount = string.IsNullOrWhiteSpace(S(r[11])) ? "551.000" : S(r[11]) + "." + (string.IsNullOrWhiteSpace(S(r[12])) ? "000" : S(r[12]).PadLeft(3, '0'));
                    asset.DepreciationAccount = string.IsNullOrWhiteSpace(S(r[13])) ? "082.000" : S(r[13]) + "." + (string.IsNullOrWhiteSpace(S(r[14])) ? "000" : S(r[14]).PadLeft(3, '0'));
                    // The asset account is derived from the depreciation account by swapping the
                    // prefix: "082.100" gives "022.100" and "073.000" gives "013.000"; any other
                    // prefix gives "022.000".
                    asset.AssetAccount = asset.DepreciationAccount.StartsWith("08") ? "02" + asset.DepreciationAccount[2..] : asset.DepreciationAccount.StartsWith("07") ? "01" + asset.DepreciationAccount[2..] : "022.000";
                    asset.Note = NN(Fix(S(r[15])));
                    asset.AccountingYears = 0;
                    var disposal = Dt(r[8], r[9], r[10]);
                    asset.Status = disposal == null ? AssetStatus.InService : AssetStatus.Disposed;
                    asset.DisposalDate = disposal;

                    // The price is an absolute value, so this catches zero and missing prices. A
                    // new asset is detached again, while an existing one keeps the fields set
                    // above.
                    if (asset.AcquisitionPrice <= 0) { warnings.Add($"Majetok {inv}: nulová obstarávacia cena, preskočený."); if (!existed) db.Assets.Remove(asset); continue; }
                    AssetEndpoints.RebuildPlan(asset);
                    foreach (var p in asset.Plan)
                    {
                        // Rows rebuilt for an already-tracked asset are forced to Added so that EF
                        // inserts them instead of treating them as existing rows.
                        if (existed) db.Entry(p).State = EntityState.Added;
                        // Plan years before the current calendar year are marked posted.
                        if (p.Year < DateTime.Today.Year) p.Posted = true; // staré roky sú už zaúčtované v referenčnom programe
                    }
                    assetCount++;
                }
                await db.SaveChangesAsync();
            }

            // The audit entry is added to the same context and saved by the final
            // SaveChangesAsync, so a rollback discards it together with the data.
            AuditImport(db, companyId, path, new Dictionary<string, int>
            {
                ["Partners"] = partnerCount, ["Accounts"] = accountCount, ["Invoices"] = invoiceCount, ["StockItems"] = stockCount, ["Assets"] = assetCount
            }, warnings.Count);
            await db.SaveChangesAsync();
            await tx.CommitAsync();

            return Results.Ok(new { partners = partnerCount, accounts = accountCount, invoices = invoiceCount, stockItems = stockCount, assets = assetCount, warnings });
        });
    }

    /// <summary>Audit importu v rovnakej transakcii ako dáta (rollback ho zruší). V zmenách je každá kategória s počtom a zdroj.</summary>
    public static void AuditImport(AppDbContext db, Guid companyId, string source, IReadOnlyDictionary<string, int> counts, int warnings)
    {
        // Counts are formatted with the invariant culture so the stored text does not depend on
        // server locale.
        var inv = CultureInfo.InvariantCulture;
        var sourceLabel = DescribeSource(source);
        var labelled = new Dictionary<string, string> { ["Zdroj"] = sourceLabel };
        foreach (var (key, count) in counts)
            labelled[CountLabel(key)] = count.ToString(inv);
        labelled["Upozornenia"] = warnings.ToString(inv);
        // A new version-7 Guid serves as the audited entity id, because an import has no single
        // entity.
        var entry = db.Audit("Import", "LegacyImport", Guid.CreateVersion7().ToString(), "Import z referenčného programu – " + sourceLabel, labelled, companyId);
        // When Audit returns an entry, its Changes are replaced with JSON that maps each label to
        // a [null, value] pair, for example {"Zdroj":[null,"firma.mdb"]}.
        if (entry is not null) entry.Changes = JsonSerializer.Serialize(labelled.ToDictionary(kv => kv.Key, kv => new string?[] { null, kv.Value }));
    }

    /// <summary>
    /// Keys outside the five known categories pass through unchanged.
    /// </summary>
    private static string CountLabel(string key) => key switch
    {
        "Partners" => "Partneri",
        "Accounts" => "Účty",
        "Invoices" => "Faktúry",
        "StockItems" => "Skladové karty",
        "Assets" => "Majetok",
        _ => key
    };

    /// <summary>Bezpečný popis zdroja do auditu: pre súbor názov súboru, pre spojenie odstráni heslá/mená účtov z reťazca.</summary>
    public static string DescribeSource(string path)
    {
        // Text containing "Data Source=" or "Server=" is treated as a connection string; anything
        // else is treated as a file path.
        if (path.Contains("Data Source=", StringComparison.OrdinalIgnoreCase) || path.Contains("Server=", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                // Parsing a malformed connection string throws ArgumentException, which yields the
                // bare label below.
                var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = path };
                // Returns the value of the first listed key that is present and not blank.
                string? Pick(params string[] keys) => keys.Select(k => builder.TryGetValue(k, out var v) ? v?.ToString() : null).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
                var host = Pick("Data Source", "Server", "Address", "Addr", "Network Address");
                var db = Pick("Initial Catalog", "Database");
                // Only host and database are reported: "Server=h;Database=d;Password=x" gives "SQL
                // Server h/d".
                return "SQL Server " + (host ?? "?") + (db == null ? "" : "/" + db);
            }
            catch (ArgumentException) { return "SQL Server"; }
        }
        // Everything after the last slash or backslash: "C:\\data\\firma.mdb" gives "firma.mdb";
        // with no separator, the index is −1 and the whole string is returned.
        return path[(path.LastIndexOfAny(['\\', '/']) + 1)..];
    }

    public static readonly string[] ImportRoles = ["Admin", "Owner"];

    public static void RequireImportRole(ClaimsPrincipal me)
    {
        // Only the first role claim is compared, with a case-sensitive match against ImportRoles.
        if (!ImportRoles.Contains(me.FindFirstValue(ClaimTypes.Role)))
            throw ApiException.Forbidden("Import z referenčného programu môže spustiť len vlastník organizácie alebo správca.", "import_role_required");
    }

    /// <summary>Import smie byť spustený len pre firmu, kde je zapnuté povolenie (<c>ImportEnabled</c>); inak 403.</summary>
    public static async Task<Company> RequireImportEnabledAsync(AppDbContext db, ICompanyContext cc)
    {
        var companyId = cc.RequireCompany();
        // Read without tracking because the returned company is only inspected; a missing company
        // gives 404.
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId)
                     ?? throw ApiException.NotFound("Firma", null);
        if (!company.ImportEnabled)
            throw ApiException.Forbidden(
                "Import pre túto firmu nie je povolený – zapnite ho vo Všeobecných nastaveniach firmy (záložka Účtovníctvo, „Povoliť import z referenčného programu“).",
                "import_not_enabled");
        return company;
    }

    // ---------- pomocníky ----------

    private static async Task<object?> ScalarAsync(System.Data.Common.DbConnection con, string sql)
    {
        // Commands are disposed after each call; a DBNull result becomes null so callers can use
        // "??".
        await using var cmd = con.CreateCommand(); cmd.CommandText = sql;
        var v = await cmd.ExecuteScalarAsync();
        return v is DBNull ? null : v;
    }

    private static async Task<DataTable> QueryAsync(System.Data.Common.DbConnection con, string sql)
    {
        await using var cmd = con.CreateCommand(); cmd.CommandText = sql;
        await using var r = await cmd.ExecuteReaderAsync();
        // DataTable.Load buffers the whole result set in memory before the reader is disposed.
        var t = new DataTable(); t.Load(r); return t;
    }

    /// <summary>
    /// DBNull and null become "", and other values are trimmed text.
    /// </summary>
    private static string S(object? v) => v is DBNull or null ? "" : v.ToString()!.Trim();

    private const string MojibakeMarkers = "èòïÈÒÏ¾¼½¹º»¿®¯©ª¶¡¥¬ã";
    /// <summary>
    /// Codepage encodings come from CodePagesEncodingProvider; the 1252 instance throws on any
    /// character it cannot encode, instead of substituting one.
    /// </summary>
    private static readonly System.Text.Encoding Cp1250 = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1250)!;
    private static readonly System.Text.Encoding Cp1252Strict = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252, System.Text.EncoderFallback.ExceptionFallback, System.Text.DecoderFallback.ExceptionFallback)!;

    /// <summary>Oprava double-encodingu v referenčnom programe: text bol pri zápise spracovaný ako WIN-1252
    /// a uložený ako WIN-1250 – Access bytovo sedí, ale my znaky čítame s cp1252. Spätná transformácia vráti pôvodné
    /// slovenské znaky. Text bez typických mojibake znakov necháme na pokoji.</summary>
    public static string Fix(string s)
    {
        // Conversion runs only when the text contains at least one character from MojibakeMarkers;
        // other text is returned as is.
        if (string.IsNullOrEmpty(s) || !s.Any(ch => MojibakeMarkers.Contains(ch))) return s;
        // Encoding as 1252 and decoding as 1250 reverses the stored mis-encoding; if any character
        // is not encodable in 1252, the original text is returned.
        try { return Cp1250.GetString(Cp1252Strict.GetBytes(s)); }
        catch { return s; }
    }
    private static string? NN(string s) => string.IsNullOrWhiteSpace(s) ? null : s;
    /// <summary>
    /// A value counts as true when it is present and converts to a nonzero integer.
    /// </summary>
    private static bool B(object? v) => v is not (DBNull or null) && Convert.ToInt32(v) != 0;

    private static DateOnly? Dt(object? d, object? m, object? y)
    {
        // A missing day, month or year gives no date at all.
        if (d is DBNull || m is DBNull || y is DBNull) return null;
        var day = Convert.ToInt32(d); var month = Convert.ToInt32(m); var year = Convert.ToInt32(y);
        // Years before 1900 and invalid months are rejected; an oversized day is clamped to the
        // month's end, so day 31 in February 2023 becomes 28 February 2023.
        if (year < 1900 || month < 1 || month > 12 || day < 1) return null;
        return new DateOnly(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
    }
}
