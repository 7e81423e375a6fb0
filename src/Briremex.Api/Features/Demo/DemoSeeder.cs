/*
 * Fills one company with a year of linked demo bookkeeping data: partners and stock items, stock
 * receipts and issues, received and issued invoices at different stages, cash and bank records,
 * fixed and small assets, a sales chain, a payment order, reminders, travel, valuables, a leasing
 * plan, an offset agreement and analytic tags on journal lines. Records are added to the shared
 * context and then passed through the document service and the static endpoint helpers, so
 * numbering, posting and payments follow the same paths as user actions. Later steps read what
 * earlier steps saved: the payment order and reminders query unpaid posted invoices, and the last
 * section retags every journal entry. Dates come from two local helpers that keep them inside the
 * demo year and no later than today, so how far each document gets depends on the current date.
 * Several later sections sit in try blocks that drop the rest of that section on ApiException (any
 * exception in the last one) without stopping the seed.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Assets;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

// Demo firma – podnikateľské náležitosti: partneri, sklad so zaúčtovaným príjmom a výdajom, doklady,
// pokladnica, bankový výpis, príkaz na úhradu, upomienky, majetok, pracovná cesta, ceniny,
// splátkový kalendár, zápočet a priradenie stredísk, činností, zamestnancov a projektov.
public partial class DemoSeeder(AppDbContext db, DemoCompanyScope scope, DocumentService docs)
{
    /// <summary>
    /// Seeds the given company with every document date placed in the given year through D and F.
    /// The company must already have a warehouse and a bank account, because both are fetched with
    /// FirstAsync, which throws when nothing matches. Steps run in order and save in between, so
    /// later queries see rows written earlier.
    /// </summary>
    public async Task SeedAsync(Guid companyId, int year)
    {
        // Stores the company on the injected scope first, before any query or document service
        // call runs.
        scope.CompanyId = companyId;
        // Today's local date is the cut-off used by F and by every "days ago", overdue and posting
        // decision below.
        var today = DateOnly.FromDateTime(DateTime.Today);

        // Each tuple is code, name, Ico, Dic, IcDph (null when the partner is not a VAT payer),
        // street, city, postal code and optional IBAN, mapped by ToPartner. Later code refers to
        // partners only by index into this list, so reordering rows changes who gets which
        // document.
        var partners = new (string, string, string, string, string?, string, string, string, string?)[]
        {
            ("00001", "Alfa Stavby s. r. o.", "36412587", "2021456789", "SK2021456789", "Hlavná 12", "Žilina", "010 01", "SK9011000000002611234567"),
            ("00002", "BioFarma Rajec, s. r. o.", "50234761", "2120897654", "SK2120897654", "Družstevná 4", "Rajec", "015 01", "SK3102000000003512345678"),
            ("00003", "Digitálna agentúra Pixelo, s. r. o.", "52876109", "2121901234", "SK2121901234", "Mlynské nivy 5", "Bratislava", "821 09", null),
            ("00004", "Horský hotel Fatran, s. r. o.", "47318905", "2023789012", "SK2023789012", "Terchová 820", "Terchová", "013 06", "SK5611000000002912345670"),
            ("00005", "Kysucké strojárne, a. s.", "31590327", "2020678901", "SK2020678901", "Priemyselná 1", "Kysucké Nové Mesto", "024 01", null),
            ("00006", "Žilinská pekáreň, s. r. o.", "44120983", "2022567890", "SK2022567890", "Pekárska 7", "Žilina", "010 08", "SK0909000000005012345678"),
            ("00007", "Ján Mrázik - KOVO", "40823456", "1045678901", null, "Kováčska 3", "Martin", "036 01", null),
            ("00008", "Slovak Telekom, a. s.", "35763469", "2020273893", "SK2020273893", "Bajkalská 28", "Bratislava", "817 62", "SK2811000000002611111111"),
            ("00009", "Papier Plus veľkoobchod, s. r. o.", "36555123", "2021888999", "SK2021888999", "Skladová 9", "Trnava", "917 01", null),
            ("00010", "CloudHost SK, s. r. o.", "51234567", "2120444555", "SK2120444555", "Einsteinova 24", "Bratislava", "851 01", "SK1183000000002012345678")
        }.Select(ToPartner).ToList();
        // Partners are only added here; the first save comes after the stock items, so both are
        // written in one batch.
        db.Partners.AddRange(partners);

        // IgnoreQueryFilters bypasses global filters, so only the explicit CompanyId condition
        // selects the warehouse.
        var wh = await db.Warehouses.IgnoreQueryFilters().FirstAsync(w => w.CompanyId == companyId);

        // Each tuple is code, name, unit, sale price, purchase price and minimum quantity, built
        // by ToStockItem; the last row uses unit "hod" and so becomes a service item.
        var items = new (string, string, string, decimal, decimal, decimal)[]
        {
            ("000001", "Posteľ DIANA 160×200", "ks", 110.57m, 88.21m, 2),
            ("000002", "Skriňa LEA 3-dverová", "ks", 219.00m, 164.50m, 1),
            ("000003", "Stôl jedálenský RUSTIK", "ks", 149.90m, 98.00m, 2),
            ("000004", "Stolička TEO", "ks", 39.90m, 24.10m, 10),
            ("000005", "Matrac ORTO 160×200", "ks", 189.00m, 121.00m, 2),
            ("000006", "Lepidlo na obklady 25 kg", "ks", 9.90m, 6.40m, 20),
            ("000007", "Omietka Baumit 25 kg", "ks", 7.50m, 4.95m, 30),
            ("000008", "Konzultačná hodina", "hod", 65.00m, 0m, 0m)
        }.Select(ToStockItem).ToList();
        db.StockItems.AddRange(items);
        // Partners and items are saved before any stock movement or document points at them.
        await db.SaveChangesAsync();

        (int month, (int item, decimal qty)[] lines)[] purchases =
        [
            (1, [(0, 6), (1, 4), (2, 5), (3, 24), (4, 6)]),
            (2, [(5, 60), (6, 80)]),
            (4, [(0, 4), (3, 12)])
        ];
        // Each purchase becomes one receipt on the 5th of its month from the partner at index 8.
        // Its lines point into items by index and are priced at each item's purchase price, so (3,
        // 24) receives 24 of the fourth item at 24.10.
        foreach (var (month, lines) in purchases)
        {
            // Each pass asks the document service for the next number in the yearly stock receipt
            // sequence.
            var m = new StockMovement
            {
                CompanyId = companyId,
                Type = StockMovementType.Receipt,
                WarehouseId = wh.Id,
                Date = F(month, 5),
                PartnerId = partners[8].Id,
                PartnerName = partners[8].Name,
                Number = await docs.NextNumberAsync(DocumentType.StockReceipt, year)
            };
            // Line numbers restart at 1 for every movement.
            var lineNo = 1;
            // Lines carry the movement's Id, read from the new object before it is added to the
            // context.
            foreach (var (item, qty) in lines)
                m.Lines.Add(new StockMovementLine { StockMovementId = m.Id, LineNo = lineNo++, StockItemId = items[item].Id, Quantity = qty, UnitPrice = items[item].PurchasePrice });
            db.StockMovements.Add(m);
            // The movement is added first and then posted, and the save that follows writes the
            // movement together with whatever posting changed.
            await StockEndpoints.PostMovement(m, db, docs);
            await db.SaveChangesAsync();
        }

        (int partner, int month, int day, string title, decimal qty, decimal price, string rate, string acct)[] receivedInvoices =
        [
            (7, 1, 12, $"Telekomunikačné služby 01/{year}", 1, 48.90m, "23", "518.000"),
            (9, 1, 15, "Hosting a doména", 1, 29.00m, "23", "518.000"),
            (8, 2, 3, "Kancelársky papier A4", 20, 4.20m, "23", "501.000"),
            (7, 2, 12, $"Telekomunikačné služby 02/{year}", 1, 48.90m, "23", "518.000"),
            (6, 3, 8, "Oprava brány skladu", 1, 380.00m, "23", "511.000"),
            (9, 4, 15, "Hosting a doména", 1, 29.00m, "23", "518.000")
        ];
        // Each row is partner index, month, day, text, quantity, unit price, VAT rate code and
        // expense account. It becomes a single-line received invoice due 14 days after its date,
        // which is then issued.
        foreach (var (partner, month, day, title, qty, price, rate, acct) in receivedInvoices)
        {
            var date = F(month, day);
            var received = await docs.CreateAsync(new DocumentInput(DocumentType.ReceivedInvoice, null,
                partners[partner].Id, date, date.AddDays(14), date, date, "EUR", 1, $"{year}{month:00}{day:00}", "0308", null, null, null, null, null, PaymentMethod.Transfer,
                [new DocumentItemDto(null, 1, title, qty, "ks", price, rate, 0, acct, null, null, null)]));
            await docs.IssueAsync(received);

            // Age decides how far the invoice goes: older than 20 days it is posted and paid in
            // full 10 days after its date; 6 to 20 days old it is only posted; newer ones,
            // including dates capped to today by F, stay issued. An invoice dated 12 days ago is
            // posted but left unpaid.
            if (date < today.AddDays(-20))
            {
                await docs.PostAsync(received);
                await docs.AddPaymentAsync(received,
                    new PaymentInput(date.AddDays(10), received.TotalGross, PaymentMethod.Transfer, null));
            }
            else if (date < today.AddDays(-5))
            {
                await docs.PostAsync(received);
            }
        }

        // Došlé faktúry z posledných dní – časť zaúčtovaná, časť len vystavená.
        (int pIdx, int daysAgo, string title, decimal gross, bool post)[] recentInvoices =
        [
            (7, 12, "Telekomunikačné služby – aktuálny mesiac", 48.90m, true),
            (9, 4, "Cloud hosting – aktuálny mesiac", 29.00m, false),
            (8, 9, "Obálky a tlačivá", 86.50m, true),
            (6, 30, "Servis klimatizácie skladu", 240.00m, true)
        ];
        // These invoices are dated a fixed number of days before today instead of by month and
        // day, so they always fall near the current date; post decides whether each one is posted
        // after it is issued.
        foreach (var (pIdx, daysAgo, title, gross, post) in recentInvoices)
        {
            var date = today.AddDays(-daysAgo);
            // The expense account depends on the partner index: 8 gets "501.000", 6 gets "511.000"
            // and every other index "518.000", so the row (6, 30, ...) is booked to "511.000".
            var received = await docs.CreateAsync(new DocumentInput(DocumentType.ReceivedInvoice, null,
                partners[pIdx].Id, date, date.AddDays(14), date, date, "EUR", 1, date.ToString("yyyyMMdd"), "0308", null, null, null, null, null, PaymentMethod.Transfer,
                [new DocumentItemDto(null, 1, title, 1, "ks", gross, "23", 0, pIdx == 8 ? "501.000" : pIdx == 6 ? "511.000" : "518.000", null, null, null)]));
            await docs.IssueAsync(received);
            if (post) await docs.PostAsync(received);
        }

        (int partner, int month, int day, (int item, decimal qty)[] lines, string status)[] orders =
        [
            (0, 1, 8, [(0, 2), (4, 2)], "paid"),
            (3, 1, 20, [(3, 8), (2, 2)], "paid"),
            (2, 2, 2, [(7, 12)], "paid"),
            (1, 2, 16, [(5, 20), (6, 30)], "paid"),
            (4, 3, 1, [(7, 30)], "posted"),
            (0, 3, 14, [(1, 1), (0, 1)], "posted"),
            (5, 3, 27, [(3, 6)], "overdue"),
            (2, 4, 4, [(7, 8)], "overdue"),
            (6, 4, 18, [(5, 10)], "posted"),
            (3, 5, 6, [(2, 1), (3, 4)], "issued"),
            (1, 5, 19, [(6, 20)], "issued"),
            (0, 6, 2, [(0, 1), (4, 1), (1, 1)], "draft")
        ];
        // The status word sets how far each issued invoice goes: "draft" is only created, "issued"
        // is also issued, and "posted", "overdue" and "paid" are issued, posted and given a stock
        // issue. Only "paid" also gets a payment. "overdue" takes the same path as "posted", so it
        // is past due only because of its earlier date and 14-day due date.
        foreach (var (partner, month, day, lines, status) in orders)
        {
            var date = F(month, day);
            // Every line is priced at the item's sale price, booked to "604.000" and carries its
            // stock item Id, the service item included.
            var itemLines = lines.Select((l, i) => new DocumentItemDto(null, i + 1, items[l.item].Name, l.qty, "ks", items[l.item].SalePrice, "23", 0,
                "604.000", null, null, null, StockItemId: items[l.item].Id)).ToList();
            var invoice = await docs.CreateAsync(new DocumentInput(DocumentType.IssuedInvoice, null, partners[partner].Id,
                date, date.AddDays(14), date, date, "EUR", 1, null, "0308", null, null, null, "Ďakujeme za Vašu objednávku.",
                "Tovar zostáva do úplného zaplatenia majetkom dodávateľa.", PaymentMethod.Transfer, itemLines));
            if (status == "draft") continue;
            await docs.IssueAsync(invoice);
            if (status == "issued") continue;
            await docs.PostAsync(invoice);

            // Výdajka k faktúre pre riadky so skladovou položkou.
            if (itemLines.Any(l => l.StockItemId != null))
            {
                // The stock issue points back to the invoice by Id and number and gets its own
                // number from the yearly stock issue sequence.
                var delivery = new StockMovement
                {
                    CompanyId = companyId,
                    Type = StockMovementType.Issue,
                    WarehouseId = wh.Id,
                    Date = date,
                    PartnerId = invoice.PartnerId,
                    PartnerName = invoice.PartnerName,
                    DocumentId = invoice.Id,
                    DocumentNumber = invoice.Number,
                    Note = $"Vyskladnenie k dokladu {invoice.Number}",
                    Number = await docs.NextNumberAsync(DocumentType.StockIssue, year)
                };
                var lineNo = 1;
                // Only lines with a stock item are copied, without a unit price, numbered from 1.
                foreach (var l in itemLines.Where(l => l.StockItemId != null))
                    delivery.Lines.Add(new StockMovementLine { StockMovementId = delivery.Id, LineNo = lineNo++, StockItemId = l.StockItemId!.Value, Quantity = l.Quantity });
                db.StockMovements.Add(delivery);
                // When posting the issue throws ApiException, the movement is removed again; EF
                // Core stops tracking an entity that is still in the Added state, so the next save
                // does not write it and the invoice stays posted without a stock issue.
                try { await StockEndpoints.PostMovement(delivery, db, docs); } catch (ApiException) { db.StockMovements.Remove(delivery); }
                await db.SaveChangesAsync();
            }

            // Paid orders are settled for the invoice's full gross total nine days after the
            // invoice date.
            if (status == "paid")
                await docs.AddPaymentAsync(invoice,
                    new PaymentInput(date.AddDays(9), invoice.TotalGross, PaymentMethod.Transfer, null));
        }

        // Pokladnica: príjem a výdaj v hotovosti.
        var cashIn = await docs.CreateAsync(new DocumentInput(DocumentType.CashReceipt, null, partners[6].Id,
            F(3, 10), null, F(3, 10), F(3, 10), "EUR", 1, null, null, null, null, null, null, null, PaymentMethod.Cash,
            [new DocumentItemDto(null, 1, "Predaj stoličiek TEO v hotovosti", 4, "ks", 39.90m, "23", 0, "604.000", null, null, null)]));
        // The cash receipt for 4 chairs at 39.90 from the partner at index 6 is posted without an
        // IssueAsync call, and so is the cash expense below, which has no partner.
        await docs.PostAsync(cashIn);
        var cashOut = await docs.CreateAsync(new DocumentInput(DocumentType.CashExpense, null, null,
            F(3, 12), null, F(3, 12), F(3, 12), "EUR", 1, null, null, null, null, null, null, null, PaymentMethod.Cash,
            [new DocumentItemDto(null, 1, "Poštovné a balné", 1, "ks", 12.40m, "23", 0, "518.000", null, null, null)]));
        await docs.PostAsync(cashOut);

        // Bankové hospodárstvo: účet firmy a februárový výpis s automatickým párovaním.
        var bank = await db.BankAccounts.IgnoreQueryFilters().FirstAsync(a => a.CompanyId == companyId);
        // The company's first bank account gets a fixed IBAN and an opening balance of 12500, the
        // same amount the opening journal entry further down puts on "221.000".
        bank.Iban = "SK8975000000000012345671";
        bank.OpeningBalance = 12500m;
        bank.Code = "HB";
        // Bank code, name, legacy account number and SWIFT are cleared before FillFromIban runs,
        // so whatever they hold afterwards comes from that call and not from the account's earlier
        // data.
        bank.BankCode = null;
        bank.BankName = null;
        bank.AccountNumberLegacy = null;
        bank.Swift = null;
        SkBanks.FillFromIban(bank);
        // Bic is taken from Swift only when it is still null.
        bank.Bic ??= bank.Swift;

        var statement = new BankStatement
        {
            CompanyId = companyId,
            BankAccountId = bank.Id,
            Number = $"BV{year}001",
            StatementDate = F(2, 28),
            OpeningBalance = 12500m
        };
        statement.Lines.Add(new BankLine { BankStatementId = statement.Id, LineNo = 1, Date = F(2, 27), Amount = -6.90m, CounterpartyName = "Banka", Message = "Poplatok za vedenie účtu" });
        statement.Lines.Add(new BankLine { BankStatementId = statement.Id, LineNo = 2, Date = F(2, 28), Amount = 250m, CounterpartyName = "Horský hotel Fatran", VariableSymbol = "999", Message = "Záloha na nábytok" });
        // The closing balance is the opening balance plus every line amount: 12500 - 6.90 + 250 =
        // 12743.10.
        statement.ClosingBalance = statement.OpeningBalance + statement.Lines.Sum(l => l.Amount);
        // AutoMatch runs on the statement with its lines already in place, before the statement is
        // added to the context.
        await BankEndpoints.AutoMatch(db, statement);
        db.BankStatements.Add(statement);

        // Majetok / odpisy: zaradenie majetku s odpisovým plánom.
        (string inv, string name, DateOnly acquired, decimal price, int group, string assetAcct, string deprAcct)[] assets =
        [
            ("0001", "Dodávka Ford Transit", D(1, 15), 28_500m, 1, "023.000", "083.000"),
            ("0002", "Notebook Lenovo ThinkPad", D(2, 3), 1890, 0, "022.000", "082.000"),
            ("0003", "Regálový systém skladu", D(1, 20), 6400, 2, "022.000", "082.000")
        ];
        // Each row is inventory number, name, acquisition date, price, group, asset account and
        // depreciation account; the acquisition date also serves as the in-service date, and the
        // expense account is the same for all.
        foreach (var (inv, name, acquired, price, group, assetAcct, deprAcct) in assets)
        {
            var asset = new Asset
            {
                CompanyId = companyId,
                InventoryNumber = inv,
                Name = name,
                AcquisitionDate = acquired,
                InServiceDate = acquired,
                AcquisitionPrice = price,
                Group = group,
                AssetAccount = assetAcct,
                DepreciationAccount = deprAcct,
                ExpenseAccount = "551.000",
                AccountingYears = 0
            };
            // The depreciation plan is rebuilt from the fields just set, before the asset is
            // added.
            AssetEndpoints.RebuildPlan(asset);
            db.Assets.Add(asset);
            // The in-service entry debits the asset account and credits "042.000" for the full
            // price. Its description, "Zaradenie majetku " plus the inventory number, is the key
            // the analytic section at the end uses to find entries without a document and give
            // them the asset's cost center, so both texts must stay identical.
            await docs.CreateEntryAsync(asset.InServiceDate, $"Zaradenie majetku {asset.InventoryNumber}",
                [
                    DocumentService.Line(asset.AssetAccount, asset.AcquisitionPrice, 0, null, $"Zaradenie {asset.Name}"),
                    DocumentService.Line("042.000", 0, asset.AcquisitionPrice, null, $"Zaradenie {asset.Name}")
                ], null, asset.Name);
        }

        // Zálohové faktúry: vydaná a uhradená, došlá a uhradená.
        var prepaid = await docs.CreateAsync(new DocumentInput(DocumentType.IssuedProforma, null, partners[3].Id,
            F(5, 3), F(5, 17), F(5, 3), F(5, 3), "EUR", 1, null, "0308", null, null,
            "Záloha 50 % na vybavenie izieb.", null, "Preddavková faktúra nie je daňovým dokladom.", PaymentMethod.Transfer,
            [new DocumentItemDto(null, 1, "Záloha na dodávku nábytku", 1, "ks", 1200m, "23", 0, "324.000", null, null, null)]));
        // The issued proforma is issued and then paid on F(5, 9) without being posted.
        await docs.IssueAsync(prepaid);
        // If any step in this block throws ApiException, the rest of it, including the whole
        // received proforma, is skipped and seeding goes on.
        try
        {
            await docs.AddPaymentAsync(prepaid, new PaymentInput(F(5, 9), prepaid.TotalGross, PaymentMethod.Transfer, null));

            // Besides the usual fields, the received proforma passes extra trailing arguments,
            // among them a date one day after its document date and a text built from the year.
            var receivedPrepaid = await docs.CreateAsync(new DocumentInput(DocumentType.ReceivedProforma, null, partners[8].Id,
                F(4, 14), F(4, 28), F(4, 14), F(4, 14), "EUR", 1, null, "0308", null, null,
                "Záloha na dodávku kancelárskeho papiera.", null, null, PaymentMethod.Transfer,
                [new DocumentItemDto(null, 1, "Záloha 50 % na dodávku papiera A4", 1, "ks", 500m, "23", 0, "501.000", null, null, null)],
                null, null, null, false, F(4, 15), $"ZF{year}0117"));
            await docs.IssueAsync(receivedPrepaid);
            await docs.AddPaymentAsync(receivedPrepaid, new PaymentInput(F(4, 20), receivedPrepaid.TotalGross, PaymentMethod.Transfer, null));
        }
        catch (ApiException)
        {
        }

        // The credit note takes back 2 of the fourth item at its sale price and is only issued,
        // not posted.
        var creditNote = await docs.CreateAsync(new DocumentInput(DocumentType.CreditNote, null, partners[0].Id,
            F(4, 22), F(5, 6), F(4, 22), F(4, 22), "EUR", 1, null, "0308", null, null,
            "Dobropis k vrátenému tovaru.", null, null, PaymentMethod.Transfer,
            [new DocumentItemDto(null, 1, $"{items[3].Name} – vrátenie", 2, "ks", items[3].SalePrice, "23", 0, "604.000", null, null, null, StockItemId: items[3].Id)]));
        await docs.IssueAsync(creditNote);

        // Obchodný reťazec: cenová ponuka → objednávka → dodací list.
        var quote = await docs.CreateAsync(Input(DocumentType.Quote, 3, F(4, 2), null, "Vybavenie 6 izieb – ponuka platí 30 dní.",
            [ItemLine(0, 6, 1), ItemLine(4, 6, 2), ItemLine(1, 6, 3)]));
        // The quote is issued before the customer order below cites quote.Number in its note.
        await docs.IssueAsync(quote);
        var consultingQuote = await docs.CreateAsync(Input(DocumentType.Quote, 2, F(5, 12), null, "Konzultácie k implementácii e-shopu.",
            [ItemLine(7, 40, 1)]));
        await docs.IssueAsync(consultingQuote);
        // This third quote is created but never issued, so it stays at its first status.
        await docs.CreateAsync(Input(DocumentType.Quote, 5, F(6, 1), null, "Regály do výdajne – rozpracovaná ponuka.",
            [ItemLine(6, 40, 1), ItemLine(5, 40, 2)]));

        // The customer order repeats the quote's three lines and takes its OrderNumber from the
        // text passed here.
        var customerOrder = await docs.CreateAsync(Input(DocumentType.OrderReceived, 3, F(4, 9), "OBJ-2026-117", $"Objednávka podľa cenovej ponuky {quote.Number}.",
            [ItemLine(0, 6, 1), ItemLine(4, 6, 2), ItemLine(1, 6, 3)]));
        await docs.IssueAsync(customerOrder);
        // Link only changes the tracked quote; the fields are written by the SaveChangesAsync
        // after the delivery notes.
        Link(quote, customerOrder);
        var materialOrder = await docs.CreateAsync(Input(DocumentType.OrderReceived, 1, F(5, 20), "PO-554", "Stavebný materiál na jún.",
            [ItemLine(5, 20, 1), ItemLine(6, 30, 2)]));
        await docs.IssueAsync(materialOrder);

        // The purchase order asks the partner at index 8 for 60 of the sixth and 80 of the seventh
        // item at purchase price, booked to "131.000".
        var purchaseOrder = await docs.CreateAsync(new DocumentInput(DocumentType.OrderIssued, null, partners[8].Id,
            F(5, 25), F(6, 10), F(5, 25), F(6, 10), "EUR", 1, null, null, null, null,
            "Doplnenie skladu stavebnej chémie.", null, null, PaymentMethod.Transfer,
            [
                new DocumentItemDto(null, 1, items[5].Name, 60, "ks", items[5].PurchasePrice, "23", 0, "131.000", null, null, null, StockItemId: items[5].Id),
                new DocumentItemDto(null, 2, items[6].Name, 80, "ks", items[6].PurchasePrice, "23", 0, "131.000", null, null, null, StockItemId: items[6].Id)
            ]));
        await docs.IssueAsync(purchaseOrder);

        // The delivery note cites the customer order's OrderNumber and repeats its three lines;
        // the partial delivery below ships only the first of the material order's two lines.
        var deliveryNote = await docs.CreateAsync(Input(DocumentType.DeliveryNote, 3, F(4, 30), customerOrder.OrderNumber, "Dodané v celom rozsahu, prevzal: p. Hudec.",
            [ItemLine(0, 6, 1), ItemLine(4, 6, 2), ItemLine(1, 6, 3)]));
        await docs.IssueAsync(deliveryNote);
        Link(customerOrder, deliveryNote);
        var partialDelivery = await docs.CreateAsync(Input(DocumentType.DeliveryNote, 1, F(6, 3), materialOrder.OrderNumber, "Prvá časť dodávky.",
            [ItemLine(5, 20, 1)]));
        await docs.IssueAsync(partialDelivery);
        // Saves the sales chain, including the Link fields, before the payment order queries the
        // documents.
        await db.SaveChangesAsync();

        // Príkaz na úhradu neuhradených došlých faktúr.
        var unpaid = (await db.Documents.Include(d => d.Payments)
                .Where(d => d.Type == DocumentType.ReceivedInvoice && d.Status == DocumentStatus.Posted)
                .ToListAsync())
            .Where(d => d.TotalGross - d.PaidAmount > 0.004m)
            .ToList();
        // A payment order is built only when at least one posted received invoice still has more
        // than 0.004 to pay. The filter runs in memory after loading with payments included, so
        // remainders below half a cent count as settled.
        if (unpaid.Count > 0)
        {
            // It is dated today, due in three days, and draws on the bank account set up above.
            var paymentOrder = new PaymentOrder
            {
                CompanyId = companyId,
                BankAccountId = bank.Id,
                Date = today,
                DueDate = today.AddDays(3),
                Number = await docs.NextNumberAsync(DocumentType.PaymentOrder, year),
                Note = "Úhrady dodávateľov – tento týždeň"
            };
            var lineNo = 1;
            foreach (var d in unpaid)
            {
                // The IBAN comes from the seeded partner list, and partners without one get a
                // fixed fallback IBAN. Each line pays the remaining balance rounded to two
                // decimals: a total of 60.15 with 20.00 paid gives 40.15.
                var partner = partners.FirstOrDefault(x => x.Id == d.PartnerId);
                paymentOrder.Lines.Add(new PaymentOrderLine
                {
                    PaymentOrderId = paymentOrder.Id,
                    LineNo = lineNo++,
                    DocumentId = d.Id,
                    DocumentNumber = d.Number,
                    PartnerName = d.PartnerName ?? "",
                    Iban = partner?.Iban ?? "SK3112000000198742637541",
                    Amount = Money.R2(d.TotalGross - d.PaidAmount),
                    VariableSymbol = d.VariableSymbol,
                    ConstantSymbol = "0308",
                    Message = d.Number
                });
            }
            db.PaymentOrders.Add(paymentOrder);
        }

        // Upomienky po splatnosti; pri 3. stupni úrok z omeškania 0,05 % denne.
        var interestRate = 0.05m;
        (int pIdx, int level)[] reminders = [(5, 1), (2, 3)];
        // Each row is partner index and reminder level. Only that partner's posted issued invoices
        // that are past due and not fully paid go in, and a partner with none gets no reminder.
        foreach (var (pIdx, level) in reminders)
        {
            var overdue = (await db.Documents.Include(d => d.Payments)
                    .Where(d => d.Type == DocumentType.IssuedInvoice && d.PartnerId == partners[pIdx].Id
                        && d.Status == DocumentStatus.Posted && d.DueDate < today)
                    .ToListAsync())
                .Where(d => d.TotalGross - d.PaidAmount > 0.004m)
                .ToList();
            if (overdue.Count == 0) continue;

            // Level 3 reminders are due in 14 days and the rest in 7; only level 1 gets a SentAt,
            // three days before now in UTC, so the others stay unsent.
            var reminder = new Reminder
            {
                CompanyId = companyId,
                PartnerId = partners[pIdx].Id,
                PartnerName = partners[pIdx].Name,
                Level = level,
                Date = today,
                DueDate = today.AddDays(level == 3 ? 14 : 7),
                Number = await docs.NextNumberAsync(DocumentType.Reminder, year),
                SentAt = level == 1 ? DateTime.UtcNow.AddDays(-3) : null
            };
            foreach (var d in overdue)
            {
                // Whole days since the due date; the value is positive because only invoices due
                // before today were loaded.
                var days = today.DayNumber - d.DueDate!.Value.DayNumber;
                var outstanding = Money.R2(d.TotalGross - d.PaidAmount);
                // Interest applies only at level 3, as outstanding × 0.05 / 100 × days, rounded to
                // two decimals: 200 outstanding for 30 days gives 3.00.
                reminder.Documents.Add(new ReminderDocument
                {
                    ReminderId = reminder.Id,
                    DocumentId = d.Id,
                    DocumentNumber = d.Number,
                    DueDate = d.DueDate.Value,
                    Outstanding = outstanding,
                    DaysOverdue = days,
                    Interest = level == 3 ? Money.R2(outstanding * interestRate / 100 * days) : 0
                });
            }
            // The reminder totals are the sums of the per-invoice outstanding amounts and
            // interest.
            reminder.Total = reminder.Documents.Sum(d => d.Outstanding);
            reminder.Interest = reminder.Documents.Sum(d => d.Interest);
            db.Reminders.Add(reminder);
            await db.SaveChangesAsync();
        }

        (string inv, string name, DateOnly date, decimal price, decimal qty, string loc, string person)[] smallAssets =
        [
            ("K0001", "Mobilný telefón Samsung A54", F(1, 10), 329m, 1, "Kancelária", "Peter Novák"),
            ("K0002", "Kancelárska stolička ERGO", F(1, 10), 189, 4, "Kancelária", "Peter Novák"),
            ("K0003", "Vŕtačka Bosch GSB 18V", F(2, 20), 145, 1, "Sklad", "Ján Kováč"),
            ("K0004", "Tlačiareň HP LaserJet M110", F(3, 5), 259, 1, "Kancelária", "Eva Malá"),
            ("K0005", "Kávovar DeLonghi", F(1, 12), 219, 1, "Kuchynka", "Eva Malá")
        ];
        // Small assets are added as plain rows with no journal entry; the sixth one, added
        // separately below, already has a disposed status, a disposal date and a reason.
        foreach (var (inv, name, date, price, qty, loc, person) in smallAssets)
        {
            db.SmallAssets.Add(new SmallAsset
            {
                CompanyId = companyId,
                InventoryNumber = inv,
                Name = name,
                AcquisitionDate = date,
                Price = price,
                Quantity = qty,
                Location = loc,
                ResponsiblePerson = person
            });
        }
        db.SmallAssets.Add(new SmallAsset
        {
            CompanyId = companyId,
            InventoryNumber = "K0006",
            Name = "Monitor Dell 24\" (starý)",
            AcquisitionDate = F(1, 12),
            Price = 149,
            Quantity = 1,
            Location = "Kancelária",
            Status = SmallAssetStatus.Disposed,
            DisposalDate = F(4, 15),
            DisposalReason = "Porucha – likvidácia"
        });

        // The opening entry debits "221.000" and credits "411.000" for 12500, matching the bank
        // account's opening balance; it is dated with D, so unlike F dates it is not capped at
        // today.
        await docs.CreateEntryAsync(D(1, 2), "Počiatočný stav – základné imanie a bankový účet",
            [
                DocumentService.Line("221.000", 12500m, 0, null, "Počiatočný stav bankového účtu"),
                DocumentService.Line("411.000", 0, 12500m, null, "Základné imanie")
            ]);
        await db.SaveChangesAsync();

        // Vozidlo, kniha jázd a pracovná cesta so zálohou.
        try
        {
            // The two trips are consecutive: the odometer runs 48250 → 48454 → 48658, 204 km each
            // way, and their 408 km is the distance put on the travel order.
            var vehicle = new Vehicle
            {
                CompanyId = companyId,
                Plate = "ZA123BC",
                Brand = "Škoda",
                Model = "Octavia Combi",
                FuelType = FuelType.Diesel,
                ConsumptionPer100Km = 5.4m,
                IsCompanyCar = true,
                DriverName = "Peter Novák",
                OdometerStart = 48_250m
            };
            db.Vehicles.Add(vehicle);
            db.TripLogs.AddRange(
                new TripLog
                {
                    CompanyId = companyId,
                    VehicleId = vehicle.Id,
                    Date = F(2, 3),
                    FromPlace = "Bratislava",
                    ToPlace = "Žilina",
                    Purpose = "Rokovanie – Alfa Stavby",
                    DistanceKm = 204m,
                    OdometerStart = 48_250m,
                    OdometerEnd = 48_454m,
                    DriverName = "Peter Novák"
                },
                new TripLog
                {
                    CompanyId = companyId,
                    VehicleId = vehicle.Id,
                    Date = F(2, 4),
                    FromPlace = "Žilina",
                    ToPlace = "Bratislava",
                    Purpose = "Návrat z pracovnej cesty",
                    DistanceKm = 204m,
                    OdometerStart = 48_454m,
                    OdometerEnd = 48_658m,
                    DriverName = "Peter Novák"
                });
            // The vehicle and trips are saved before the travel order is numbered.
            await db.SaveChangesAsync();
            // Departure is at 7:00 on F(2, 3) and arrival at 16:30 on F(2, 4), by own car with the
            // vehicle above, with an advance of 50 and one lunch provided.
            var order = new TravelOrder
            {
                CompanyId = companyId,
                Number = await TravelEndpoints.NextNumberAsync(db, year),
                EmployeeName = "Peter Novák",
                Purpose = "Rokovanie so zákazníkom – Alfa Stavby",
                Destination = "Žilina",
                DepartureAt = F(2, 3).ToDateTime(new TimeOnly(7, 0)),
                ArrivalAt = F(2, 4).ToDateTime(new TimeOnly(16, 30)),
                Transport = TravelTransport.OwnCar,
                VehicleId = vehicle.Id,
                DistanceKm = 408m,
                AdvanceAmount = 50m,
                LunchesProvided = 1
            };
            order.Expenses.Add(new TravelExpense { TravelOrderId = order.Id, Kind = TravelExpenseKind.Accommodation, Amount = 68m, Note = "Hotel Fatran – 1 noc" });
            // The calculation runs after the accommodation expense of 68 is added, so that expense
            // is part of the order Calculate sees.
            TravelEndpoints.ApplyCalculation(order, TravelCalculator.Calculate(order, vehicle));
            db.TravelOrders.Add(order);
            // Advance lines come from the order and their accounts are made to exist before the
            // entry is created, dated the day before departure and searchable by employee name.
            // The entry's Id is then stored on the order, which is marked approved on that same
            // day.
            var advanceLines = TravelEndpoints.AdvanceLines(order);
            await TravelEndpoints.EnsureAccountsAsync(db, companyId, advanceLines);
            var advanceEntry = await docs.CreateEntryAsync(F(2, 2), $"Záloha na pracovnú cestu {order.Number}", advanceLines, extraSearch: order.EmployeeName);
            order.AdvanceJournalEntryId = advanceEntry.Id;
            order.Status = TravelOrderStatus.Approved;
            order.ApprovedOn = F(2, 2);
            await db.SaveChangesAsync();
        }
        catch (ApiException)
        {
        }

        // Ceniny, leasing a zápočet.
        try
        {
            // Default valuable types are ensured first so the lookups by the codes "SL" and "PZ"
            // have rows to find.
            await ValuableEndpoints.EnsureDefaultsAsync(db, companyId);
            var stamps = await db.ValuableTypes.FirstAsync(v => v.Code == "SL");
            var postStamps = await db.ValuableTypes.FirstAsync(v => v.Code == "PZ");
            (ValuableType type, ValuableDirection dir, DateOnly date, decimal qty, string acc, string text, string? person)[] valuableMoves =
            [
                (stamps, ValuableDirection.In, F(1, 8), 200m, "211.000", $"Nákup stravných lístkov 01/{year}", null),
                (stamps, ValuableDirection.Out, F(1, 30), 120m, "527.000", "Výdaj stravných lístkov – január", "Peter Novák"),
                (postStamps, ValuableDirection.In, F(2, 5), 50, "211.000", "Nákup poštových známok", null),
                (postStamps, ValuableDirection.Out, F(2, 20), 18, "518.000", "Spotreba poštových známok", "Eva Malá")
            ];
            // Movement numbers run 1 to 4 in one sequence across both types.
            var stampIdx = 0;
            foreach (var (type, dir, date, qty, acc, text, person) in valuableMoves)
            {
                // The value is quantity times the type's nominal value, rounded to two decimals:
                // 200 pieces at a nominal value of 5.00 give 1000.00.
                var mv = new ValuableMovement
                {
                    CompanyId = companyId,
                    TypeId = type.Id,
                    Date = date,
                    Direction = dir,
                    Quantity = qty,
                    UnitValue = type.NominalValue,
                    Total = Money.R2(qty * type.NominalValue),
                    Text = text,
                    EmployeeName = person,
                    CounterAccount = acc,
                    Number = ++stampIdx
                };
                db.ValuableMovements.Add(mv);
                await ValuableEndpoints.PostAsync(db, docs, mv, type);
            }
            await db.SaveChangesAsync();

            // The leasing partner is created here with its own code instead of coming from the
            // partner list.
            var leasingPartner = new Partner
            {
                CompanyId = companyId, Code = "00090", Name = "Tatra Leasing, a. s.", Ico = "31326552", Dic = "2020350526",
                IcDph = "SK2020350526", Street = "Čiernovodská 8", City = "Bratislava", Zip = "821 07", Country = "SK",
                Iban = "SK5811000000002942020000", IsVatPayer = true,
                SearchKey = SearchText.Key(["00090", "Tatra Leasing, a. s.", "31326552", "Bratislava"])
            };
            db.Partners.Add(leasingPartner);
            var plan = new InstalmentPlan { CompanyId = companyId, Number = await InstalmentPlanEndpoints.NextNumberAsync(db, year) };
            plan.Name = "Leasing – dodávka Ford Transit";
            plan.PartnerId = leasingPartner.Id;
            plan.PartnerName = leasingPartner.Name;
            plan.Kind = InstalmentKind.Leasing;
            plan.ContractNumber = "LZ-2026-0417";
            plan.TotalPrincipal = 18000m;
            plan.InterestTotal = 1440m;
            plan.VatTotal = 4140m;
            plan.StartDate = D(1, 15);
            plan.Count = 36;
            plan.Frequency = InstalmentFrequency.Monthly;
            plan.Account = "479.000";
            plan.Note = "Finančný leasing dodávky, 36 mesačných splátok.";
            // Generate builds the instalments from the plan's totals, start date, count and
            // frequency, so all of these are set before the call.
            plan.Instalments = InstalmentPlanEndpoints.Generate(plan);
            db.InstalmentPlans.Add(plan);
            // Instalments due on or before today are posted in sequence order, and those due at
            // least five days ago are also paid two days after their due date. An instalment due
            // 10 days ago is posted and paid; one due 3 days ago is only posted.
            foreach (var inst in plan.Instalments.Where(i => i.DueDate <= today).OrderBy(i => i.SequenceNo))
            {
                await InstalmentPlanEndpoints.PostInstalmentAsync(db, docs, plan, inst, null);
                if (inst.DueDate <= today.AddDays(-5)) await InstalmentPlanEndpoints.PayInstalmentAsync(db, docs, plan, inst, new InstalmentPayInput(inst.DueDate.AddDays(2), true));
            }
            await db.SaveChangesAsync();

            // Candidates are looked up for the partner at index 6, who has both received invoices
            // and an issued invoice above. An agreement is built only when both receivables and
            // payables exist, and every candidate is passed in with a null amount.
            var offsetCandidates = await OffsetAgreementEndpoints.CandidatesAsync(db, partners[6].Id);
            if (offsetCandidates.Receivables.Count > 0 && offsetCandidates.Payables.Count > 0)
            {
                var agreement = new OffsetAgreement { CompanyId = companyId, Number = await OffsetAgreementEndpoints.NextNumberAsync(db, year) };
                await OffsetAgreementEndpoints.BuildAsync(db, agreement, new OffsetAgreementInput(today, partners[6].Id,
                    [
                        .. offsetCandidates.Receivables.Select(c => new OffsetLineInput(c.DocumentId, null)),
                        .. offsetCandidates.Payables.Select(c => new OffsetLineInput(c.DocumentId, null))
                    ],
                    "Vzájomný zápočet pohľadávok a záväzkov – návrh na podpis."));
                db.OffsetAgreements.Add(agreement);
                await db.SaveChangesAsync();
            }
        }
        catch (ApiException)
        {
        }

        // Strediská, zákazky, činnosti a zamestnanci; priradenie k riadkom denníka.
        try
        {
            // Three cost centers, three projects, three activities and three employees are added
            // together; the project closed in the previous year is only added and never assigned
            // to a line.
            var showroom = new CostCenter { CompanyId = companyId, Code = "S1", Name = "Predajňa nábytku", Note = "Showroom a predaj nábytku" };
            var buildingMaterials = new CostCenter { CompanyId = companyId, Code = "S2", Name = "Stavebniny", Note = "Sklad a predaj stavebného materiálu" };
            var administration = new CostCenter { CompanyId = companyId, Code = "S3", Name = "Správa a réžia" };
            var hotelProject = new Project
            {
                CompanyId = companyId,
                Code = $"Z-{year}-01",
                Name = "Vybavenie izieb – Horský hotel Fatran",
                PartnerId = partners[3].Id,
                DateFrom = D(1, 10),
                DateTo = D(6, 30)
            };
            var warehouseProject = new Project { CompanyId = companyId, Code = $"Z-{year}-02", Name = "Stavebný materiál – Alfa Stavby", PartnerId = partners[0].Id, DateFrom = D(2, 1) };
            var closedYear = year - 1;
            var closedProject = new Project
            {
                CompanyId = companyId,
                Code = $"Z-{closedYear}-07",
                Name = "Rekonštrukcia predajne",
                Status = ProjectStatus.Closed,
                DateFrom = new DateOnly(closedYear, 9, 1),
                DateTo = new DateOnly(closedYear, 12, 15),
                Note = "Uzavretá zákazka – na riadkoch sa už neponúka."
            };
            var sales = new Activity { CompanyId = companyId, Code = "C1", Name = "Predaj tovaru" };
            var services = new Activity { CompanyId = companyId, Code = "C2", Name = "Konzultácie a služby" };
            var overhead = new Activity { CompanyId = companyId, Code = "C3", Name = "Réžia" };
            var seller = new Employee { CompanyId = companyId, Code = "P001", Name = "Peter Novák", Position = "obchodný zástupca", Email = "novak@demo.example" };
            var accountant = new Employee { CompanyId = companyId, Code = "P002", Name = "Eva Malá", Position = "účtovníčka", Email = "mala@demo.example" };
            var clerk = new Employee { CompanyId = companyId, Code = "P003", Name = "Ján Kováč", Position = "skladník" };
            db.AddRange(showroom, buildingMaterials, administration, hotelProject, warehouseProject, closedProject, sales, services, overhead, seller, accountant, clerk);

            // Each asset gets a cost center by inventory number ("0002" goes to administration,
            // every other to building materials), and the map ties that asset's in-service entry
            // description to the same cost center.
            var assetMap = new Dictionary<string, Guid>();
            foreach (var a in await db.Assets.ToListAsync())
            {
                a.CostCenterId = a.InventoryNumber == "0002" ? administration.Id : buildingMaterials.Id;
                assetMap[$"Zaradenie majetku {a.InventoryNumber}"] = a.CostCenterId!.Value;
            }

            // Maps every document that has a partner to that partner, so entries linked to a
            // document can be given a project.
            var partnerByDocument = await db.Documents
                .Where(d => d.PartnerId != null)
                .ToDictionaryAsync(d => d.Id, d => d.PartnerId!.Value);
            var entryAll = await db.JournalEntries.Include(e => e.Lines).ToListAsync();
            foreach (var e in entryAll)
            {
                // Entries without a document whose description matches an asset entry get the
                // asset's cost center on every line and skip the account rules.
                if (e.DocumentId == null && assetMap.TryGetValue(e.Description, out var ccAsset))
                {
                    e.Lines.ForEach(l => l.CostCenterId = ccAsset);
                    continue;
                }

                // Only entries for documents of the partner at index 3 or 0 get a project; other
                // entries get null.
                Guid? projectMatch = null;
                if (e.DocumentId != null && partnerByDocument.TryGetValue(e.DocumentId.Value, out var partnerId))
                    projectMatch = partnerId == partners[3].Id ? hotelProject.Id
                        : partnerId == partners[0].Id ? warehouseProject.Id
                        : null;
                foreach (var l in e.Lines)
                {
                    // Rules use the first three characters of the account number, and shorter
                    // numbers give an empty group that ends in the last branch. "504" and "511"
                    // are checked before the general "5" branch, so moving that branch up would
                    // override them. "518.000" gives "518", which goes to administration and
                    // overhead with the accountant.
                    var group = l.AccountNumber.Length >= 3 ? l.AccountNumber[..3] : "";
                    if (group == "604")
                    {
                        l.CostCenterId = showroom.Id; l.ActivityId = sales.Id; l.EmployeeId = seller.Id;
                    }
                    else if (group == "602")
                    {
                        l.CostCenterId = administration.Id; l.ActivityId = services.Id; l.EmployeeId = seller.Id;
                    }
                    else if (group == "504")
                    {
                        l.CostCenterId = showroom.Id; l.ActivityId = sales.Id; l.EmployeeId = clerk.Id;
                    }
                    else if (group == "511")
                    {
                        l.CostCenterId = buildingMaterials.Id; l.ActivityId = overhead.Id; l.EmployeeId = clerk.Id;
                    }
                    else if (group.StartsWith('5'))
                    {
                        l.CostCenterId = administration.Id; l.ActivityId = overhead.Id;
                        // Within the general expense branch, only "512" goes to the seller.
                        l.EmployeeId = group == "512" ? seller.Id : accountant.Id;
                    }
                    else
                    {
                        // Lines outside these groups keep their existing tags and get no project
                        // either, since continue skips the assignment below.
                        continue;
                    }
                    // Every tagged line gets the entry's project, which may be null.
                    l.ProjectId = projectMatch;
                }
            }
            // Any exception in this section is swallowed, so a failure leaves the seed without
            // analytic tags instead of stopping it.
            await db.SaveChangesAsync();
        }
        catch (Exception)
        {
        }

        // Dátum v roku ukážky.
        DateOnly D(int month, int day) => new(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));

        // Dátum dokladu v roku ukážky – nie neskôr ako dnes.
        DateOnly F(int month, int day)
        {
            // D clamps the day to the month's length, so D(2, 31) gives the last day of February,
            // and F then caps the result at today: month 6 asked for while today is still in month
            // 3 comes back as today.
            var date = D(month, day);
            return date > today ? today : date;
        }

        // A partner is a VAT payer exactly when IcDph is given, and a natural person when IcDph is
        // missing and Dic starts with '1', as in the seventh row. Every partner gets 14 due days
        // and starts active.
        Partner ToPartner((string Code, string Name, string Ico, string Dic, string? IcDph, string Street, string City, string Zip, string? Iban) p) => new()
        {
            CompanyId = companyId, Code = p.Code, Name = p.Name, Ico = p.Ico, Dic = p.Dic, IcDph = p.IcDph,
            Street = p.Street, City = p.City, Zip = p.Zip, Country = "SK", Iban = p.Iban,
            IsVatPayer = p.IcDph != null, IsNaturalPerson = p.IcDph == null && p.Dic.StartsWith('1'),
            DefaultDueDays = 14, IsActive = true,
            SearchKey = SearchText.Key(p.Code, p.Name, p.Ico, p.IcDph, p.City)
        };

        // Položka skladu: kód, názov, MJ, predajná a nákupná cena, minimálna zásoba; hodinová položka je služba.
        StockItem ToStockItem((string Code, string Name, string Unit, decimal Sale, decimal Purchase, decimal Min) x) => new()
        {
            CompanyId = companyId, Code = x.Code, Name = x.Name, Unit = x.Unit,
            SalePrice = x.Sale, PurchasePrice = x.Purchase, MinQuantity = x.Min, VatRateCode = "23",
            Kind = x.Unit == "hod" ? StockItemKind.Service : StockItemKind.Simple,
            RevenueAccount = x.Unit == "hod" ? "602.000" : "604.000", IsActive = true, CreatedAt = D(1, 1),
            SearchKey = SearchText.Key(x.Code, x.Name)
        };

        // Obchodný doklad (ponuka, objednávka, dodací list) pre partnera zo zoznamu.
        DocumentInput Input(DocumentType type, int partner, DateOnly date, string? orderNumber, string? note, DocumentItemDto[] lines) => new(
            type, null, partners[partner].Id, date, date.AddDays(30), date, date, "EUR", 1m,
            null, null, null, orderNumber, note, null, null, PaymentMethod.Transfer, [.. lines]);

        // Riadok so skladovou položkou za predajnú cenu.
        DocumentItemDto ItemLine(int item, decimal quantity, int lineNo) => new(
            null, lineNo, items[item].Name, quantity, items[item].Unit, items[item].SalePrice, "23", 0,
            items[item].RevenueAccount ?? "604.000", null, null, null, StockItemId: items[item].Id);

        // Väzba v obchodnom reťazci: doklad bol prevedený na nasledujúci.
        void Link(Document from, Document to)
        {
            // Marks the earlier document as converted to the later one by Id and number; the later
            // document is left unchanged.
            from.ConvertedToId = to.Id;
            from.ConvertedToNumber = to.Number;
        }
    }
}
