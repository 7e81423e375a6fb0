/*
 * Turns parsed export documents into import plans: invoices, proforma invoices and credit notes,
 * with their items, VAT and payments. Map passes each document through MapDocument and then runs
 * LinkAdvanceDates over the whole list, because an advance offset can point to a proforma anywhere
 * in the file. MapDocument fills the header fields, splits the posting lines into items and tax
 * lines, and lets DistributeVat spread the tax over the items. It then checks the totals, lets
 * MapPayments classify the payment lines and sets the plan kind with KindOf. Problems are
 * collected as EudIssue entries rather than thrown.
 */
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Import;

/// <summary>
/// Prevod dokladov z exportu na plány importu <see cref="EudDocumentPlan"/>: faktúry, preddavkové faktúry
/// a dobropisy s položkami, rozpisom DPH a úhradami.
/// </summary>
public static class EudDocumentMapper
{
    /// <summary>Vyfiltruje podporované doklady a namapuje ich na plány importu.</summary>
    public static List<EudDocumentPlan> Map(EudFile file)
    {
        // Plans keep file order, and documents whose type is not supported are left out of the
        // list.
        var plans = new List<EudDocumentPlan>();
        foreach (var doc in file.Documents)
        {
            var plan = MapDocument(doc);
            if (plan != null) plans.Add(plan);
        }
        // This must run after every document is mapped, since an offset may refer to a proforma
        // that appears later in the file.
        LinkAdvanceDates(plans);
        return plans;
    }

    /// <summary>Typ dokladu podľa okruhu dokladu: 100–150 vystavené, 300–350 prijaté; ostatné sa nemapujú.</summary>
    public static DocumentType? TypeOf(EudDocumentKind? kind) => kind?.Code switch
    {
        100 or 300 => DocumentType.IssuedInvoice,
        110 or 310 => DocumentType.IssuedProforma,
        120 or 320 => DocumentType.CreditNote,
        130 or 330 => DocumentType.ReceivedInvoice,
        140 or 340 => DocumentType.ReceivedProforma,
        150 or 350 => DocumentType.ReceivedCreditNote,
        _ => null,
    };

    /// <summary>
    /// The message repeats the document number and line, and both are also kept as separate fields
    /// so issues can be grouped per document or line.
    /// </summary>
    private static EudIssue Issue(EudDocument doc, int lineNo, EudIssueSeverity severity, string code, string message)
        => new(severity, code, $"Doklad {doc.Number}, riadok {lineNo}: {message}", lineNo, doc.Number);

    /// <summary>
    /// Returns null only for an unsupported document type; every other document yields a plan, even
    /// one with errors, so callers must inspect plan.Issues.
    /// </summary>
    private static EudDocumentPlan? MapDocument(EudDocument doc)
    {
        var h = doc.Header;
        var type = TypeOf(doc.Kind);
        if (type == null)
        {
            // No plan exists for this document, so the issue is stored on the source document
            // itself.
            doc.Issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Error, "import_unknown_document_type",
                $"okruh dokladu {h.DocumentTypeCode?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "?"} ({h.EvidenceCode}) sa neimportuje – podporované sú faktúry, preddavkové faktúry a dobropisy (100–150, 300–350)."));
            return null;
        }

        // The null-forgiving operator holds because TypeOf returns a type only for a non-null
        // kind. LineAmount flips the sign for received documents, so issued and received lines
        // share one sign convention from here on.
        bool received = doc.Kind!.IsReceived;
        decimal LineAmount(EudPostingLine l) => received ? -l.SignedAmount : l.SignedAmount;
        // Advance and credit flags drive the sign flip, the total checks, the opening-item rule
        // and the credited-document number below.
        var isAdvance = type is DocumentType.IssuedProforma or DocumentType.ReceivedProforma;
        var isCredit = type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote;

        // mena dokladu: inú ako EUR prepočíta kurz (bankový, inak NBS) delený množstvom jednotiek
        var currency = string.IsNullOrWhiteSpace(h.Currency) ? "EUR" : h.Currency.Trim().ToUpperInvariant();
        var issues = new List<EudIssue>();
        // Stays 1 for EUR, and also when a foreign currency has no rate; that case gets an error
        // but mapping continues.
        var exchangeRate = 1m;
        if (currency != "EUR")
        {
            // A missing or non-positive unit count is treated as 1, so the division below never
            // divides by zero; e.g. rate 25.30 for 100 units gives 0.253 per unit.
            var unit = h.UnitQuantity is > 0 ? h.UnitQuantity.Value : 1;
            var rate = h.RateBank is > 0 ? h.RateBank.Value : (h.RateNbs is > 0 ? h.RateNbs.Value : 0m);
            if (rate <= 0)
                issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Error, "import_currency_rate",
                    $"doklad v mene {currency} nemá kurz (polia 17/18)."));
            else
                exchangeRate = rate / unit;
        }

        // A missing issue date is an error, yet the tax date can still come from the accounting
        // date; if all three dates are missing, taxDate is null.
        if (h.IssueDate == null)
            issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Error, "import_missing_date", "chýba dátum vystavenia (pole 10)."));

        // dátum zdaniteľného plnenia, inak dátum účtovania alebo vystavenia;
        // dátum účtovania sa prenesie, len ak sa od neho líši
        var taxDate = h.TaxDate ?? h.AccountingDate ?? h.IssueDate;
        // When the tax date was itself taken from the accounting date, the two are equal and the
        // accounting date is dropped as redundant.
        DateOnly? accountingDate = h.AccountingDate is { } ad && ad != taxDate ? ad : null;

        // partner
        var vat = h.PartnerVatIdFull;
        // Keeps only the digits of the ID, e.g. "12 345 678" becomes "12345678"; it is null when
        // no digit is present.
        var ico = Digits(h.PartnerIco);
        // The explicit country code wins; otherwise a VAT ID starting with two letters gives its
        // prefix (e.g. "CZ123…" gives "CZ"), and everything else defaults to "SK".
        var country = (!string.IsNullOrWhiteSpace(h.PartnerVatCountryCode))
            ? h.PartnerVatCountryCode.Trim().ToUpperInvariant()
            : (vat is { Length: > 2 } v && char.IsLetter(v[0]) && char.IsLetter(v[1]) ? v[..2].ToUpperInvariant() : "SK");
        // DIČ začínajúce dvomi písmenami je v skutočnosti IČ DPH – zahodí sa
        var dic = h.PartnerDic is { Length: > 2 } d && char.IsLetter(d[0]) && char.IsLetter(d[1]) ? null : h.PartnerDic;

        // suma spolu = riadky typu S
        var totalLines = doc.PostingLines.Where(l => l.SumTypeCode == "S").ToList();
        // The total uses the same received-side sign flip as LineAmount.
        var total = totalLines.Sum(l => received ? -l.SignedAmount : l.SignedAmount);
        // The first S line that has any account supplies the counter account, with the debit side
        // tried first.
        var counterAccount = totalLines.Select(l => l.DebitAccount ?? l.CreditAccount).FirstOrDefault(a => a != null);
        // Without S lines the header total is used, or 0 when that is also missing; the absolute
        // value makes the credit-note sign irrelevant here.
        var gross = Math.Abs(totalLines.Count > 0 ? total : h.TotalDomestic ?? 0m);
        // Advances and documents without posting lines are exempt, because their S line is either
        // not needed or cannot exist.
        if (totalLines.Count == 0 && !isAdvance && doc.PostingLines.Count > 0)
            issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Warning, "import_total_line_missing",
                "doklad nemá riadok S (suma spolu) – suma spolu sa berie z hlavičky (pole 20)."));

        // A partner with neither IČO digits nor a VAT ID is flagged as a natural person, and the
        // KV section choice below depends on this. VAT on payment is kept only for issued
        // invoices, and Neúčtovať marks an opening item only for non-advance documents.
        var plan = new EudDocumentPlan
        {
            Source = doc,
            Type = type.Value,
            Number = h.InternalNumber,
            ExternalNumber = h.ExternalNumber is { } en && en != h.InternalNumber ? en : null,
            ImportKey = string.IsNullOrWhiteSpace(h.RecordId) ? null : h.RecordId.Trim(),
            SeriesCode = h.SeriesCode,
            PartnerName = h.PartnerName,
            PartnerIco = ico,
            PartnerDic = dic,
            PartnerIcDph = vat,
            PartnerCode = h.PartnerCode,
            PartnerCountry = country,
            PartnerIsNaturalPerson = ico == null && vat == null,
            IssueDate = h.IssueDate,
            DueDate = h.DueDate,
            TaxDate = taxDate,
            AccountingDate = accountingDate,
            DeliveryDate = h.GoodsDeliveryDate,
            Currency = currency,
            ExchangeRate = exchangeRate,
            ConstantSymbol = h.ConstantSymbol,
            SpecificSymbol = h.SpecificSymbol,
            Note = h.Note,
            HeaderText = h.HeaderText,
            DueDays = h.DueDays,
            VatOnPayment = h.VatOnPayment && type == DocumentType.IssuedInvoice,
            OpeningItem = h.DoNotPost && !isAdvance, // Neúčtovať = počiatočné saldokonto
            IsOss = h.IsOss,
            // pôvodný doklad dobropisu (pole 75)
            CreditedDocumentNumber = isCredit ? FirstNumber(h.OriginalDocumentNumbers) : null,
            CounterAccount = counterAccount,
            TotalGross = gross,
            Rounding = h.RoundingDifference ?? 0m,
        };
        // Issues raised before the plan existed (currency rate, missing date, missing S line) are
        // attached here in their original order.
        plan.Issues.AddRange(issues);

        // OSS documents are still mapped in full; only the error marks them to be skipped.
        if (h.IsOss)
        {
            plan.Issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Error, "import_oss_unsupported",
                "doklad patrí do OSS (pole 63) – režim OSS (cudzia sadzba, osobitné priznanie) import zatiaľ nepodporuje; doklad sa preskočí."));
        }

        // dobropisy majú sumy s opačným znamienkom
        var creditSign = isCredit ? -1m : 1m;

        // riadky S (suma spolu) a P (zápočet preddavku) sa do položiek nemapujú
        foreach (var line in doc.PostingLines)
        {
            var code = line.SumTypeCode;
            // S lines were already used for the total, and P lines become offset payments in
            // MapPayments.
            if (code is "S" or "P") continue;

            // Net gets the opposite sign of the direction-adjusted amount, and credit notes flip
            // it again. For example, an issued invoice line with SignedAmount -100 gives Net 100,
            // and the same line on a credit note gives -100.
            var signed = -LineAmount(line) * creditSign;
            // účet položky: prijatý doklad na strane MD, vystavený na strane Dal; inak druhá strana
            var account = (received ? line.DebitAccount : line.CreditAccount) ?? (received ? line.CreditAccount : line.DebitAccount);
            // A line with no account on either side cannot become an item or a tax line, so it is
            // reported and skipped.
            if (account == null)
            {
                plan.Issues.Add(Issue(doc, line.LineNo, EudIssueSeverity.Error, "import_line_account_missing",
                    "účtovný riadok nemá účet (polia 3–6)."));
                continue;
            }
            // daňový riadok: typ sumy s úlohou dane, alebo bez typu sumy na účte 343
            var sumType = line.SumType;
            // An unknown sum type is treated as tax only on a 343 account; a known sum type is tax
            // only by its role, whatever its account.
            if (sumType?.Role == SumTypeRole.Tax
                || (sumType == null && account.StartsWith("343", StringComparison.Ordinal)))
            {
                // daňový riadok sa do položiek neimportuje; daň zo samozdanenia sa preskočí
                if (!SelfAssessment.IsSelfAssessmentTaxCode(sumType))
                    plan.TaxLines.Add((sumType?.RatePercent, account, signed, line.SumTypeCode ?? ""));
                continue;
            }

            // The description falls back from the line text to the header text and then to a
            // generated label.
            var item = new EudItemPlan
            {
                LineNo = line.LineNo,
                Description = line.Text ?? h.HeaderText ?? $"Položka {line.LineNo}",
                Account = account,
                Net = signed,
                // samozdanenie a neznámy typ sumy sa importujú s 0 %; kód ostáva na položke
                RatePercent = SelfAssessment.IsSelfAssessed(sumType) ? 0m : sumType?.RatePercent ?? (sumType != null ? (decimal?)null : 0m),
                SumTypeCode = line.SumTypeCode ?? "",
                SumType = sumType,
                KvSection = line.KvSection ?? sumType?.KvSectionFor(plan.PartnerIsNaturalPerson || vat == null),
                SvCode = sumType?.SvCode,
                DeductedDocumentNumber = line.DeductedDocumentNumber,
                DeductedDocumentRecordId = line.DeductedDocumentRecordId,
                Szcp = line.Szcp,
            };
            plan.Items.Add(item);
            // Lines with no sum type code at all are given 0 % silently; only an unrecognised code
            // produces the warning.
            if (sumType == null && line.SumTypeCode != null)
                plan.Issues.Add(Issue(doc, line.LineNo, EudIssueSeverity.Warning, "import_sum_type_as_zero",
                    $"neznámy typ sumy „{line.SumTypeCode}“ – položka sa importuje so sadzbou 0 % a kód ostáva uložený na položke."));
        }

        // VAT is put onto the items here, before the total check reads ItemsNet and ItemsVat.
        DistributeVat(plan, doc);

        // súčet položiek + DPH vs. suma spolu (riadok S, pole 20)
        if (!isAdvance && doc.PostingLines.Count > 0)
        {
            // The tolerance is half a cent. For example, items 100.00 + VAT 20.00 + rounding 0.01
            // against a total of 120.01 pass, while a total of 120.02 fails.
            var diff = Math.Abs(plan.ItemsNet + plan.ItemsVat + plan.Rounding - plan.TotalGross);
            if (diff > 0.005m)
                plan.Issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Error, "import_header_mismatch",
                    $"súčet položiek {(plan.ItemsNet + plan.ItemsVat + plan.Rounding).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} sa nerovná sume spolu {plan.TotalGross.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} (riadok S / pole 20)."));
        }

        // Opening items are expected to have no posting lines, so they get no warning.
        if (!isAdvance && !plan.OpeningItem && doc.PostingLines.Count == 0)
            plan.Issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Warning, "import_no_posting_lines",
                "doklad nemá účtovné riadky (R02 typ 0) – importuje sa bez položiek ako počiatočné saldokonto (Neúčtovať)."));

        // Payments may set CounterAccount only when it is still empty, so the S-line account found
        // earlier keeps priority.
        MapPayments(plan, doc, received);
        // KindOf runs last because it reads the final items, including synthetic VAT items.
        plan.Kind = KindOf(plan);
        return plan;
    }

    /// <summary>
    /// Rozdelí DPH z daňových riadkov na položky rovnakej sadzby; DPH bez základu rovnakej sadzby
    /// pridá ako syntetickú položku s nulovým základom.
    /// </summary>
    private static void DistributeVat(EudDocumentPlan plan, EudDocument doc)
    {
        // DPH podľa sadzby
        var leftoverByRate = new Dictionary<decimal, decimal>();
        // Tax lines without a rate are summed under key -1, the same key that items without a rate
        // get.
        foreach (var t in plan.TaxLines)
            leftoverByRate[RateKey(t.RatePercent)] = leftoverByRate.GetValueOrDefault(RateKey(t.RatePercent)) + t.Amount;

        // The groups are materialised first because synthetic items are added to plan.Items
        // further down.
        foreach (var group in plan.Items.GroupBy(i => RateKey(i.RatePercent)).ToList())
        {
            // Ordering by line number fixes which item is last and receives the remainder.
            var items = group.OrderBy(i => i.LineNo).ToList();

            // Remove takes each matched rate out of the dictionary, so only tax with no base of
            // the same rate is left for the loop at the end.
            if (!leftoverByRate.Remove(group.Key, out var tax))
            {
                // Only a positive rate with some non-zero base is worth a warning; zero-rate or
                // all-zero groups without tax are normal.
                if (group.Key > 0 && items.Any(i => i.Net != 0))
                    plan.Issues.Add(Issue(doc, items[0].LineNo, EudIssueSeverity.Warning, "import_vat_missing",
                        $"základ so sadzbou {group.Key.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} % nemá riadok dane (343) – DPH položiek je 0."));
                continue;
            }

            // Zero and unknown (-1) rates cannot be spread proportionally, so the whole tax goes
            // to one item.
            if (group.Key <= 0)
            {
                // nulová alebo neznáma sadzba: celá DPH ide na poslednú položku
                items[^1].Vat = tax;
            }
            else
            {
                var acc = 0m;
                for (var i = 0; i < items.Count; i++)
                {
                    // Each earlier item gets its net times the rate over 100, and the last item
                    // takes the tax minus what was already assigned. This places any difference
                    // between per-item VAT and the tax lines on a single item.
                    var v = i == items.Count - 1 ? Money.R2(tax - acc) : Money.R2(items[i].Net * group.Key / 100m);
                    items[i].Vat = v;
                    acc += v;
                }
            }
        }

        // Leftover rates whose tax sums to zero are dropped without an item or issue.
        foreach (var (key, tax) in leftoverByRate.Where(p => p.Value != 0m).ToList())
        {
            // The -1 key turns back into a null rate.
            var rate = key < 0 ? (decimal?)null : key;
            // First cannot fail here, because every key in the dictionary came from a tax line.
            var t = plan.TaxLines.First(x => RateKey(x.RatePercent) == key);
            plan.Items.Add(new EudItemPlan
            {
                LineNo = doc.LineNo,
                Description = $"DPH {rate?.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) ?? "?"} % bez základu",
                Account = plan.Items.FirstOrDefault()?.Account ?? t.Account,
                Net = 0m,
                Vat = tax,
                RatePercent = rate,
                SumTypeCode = t.SumTypeCode,
                SumType = SumTypeCatalog.Find(t.SumTypeCode),
                Synthetic = true,
            });
            // Each synthetic item is paired with a warning so the zero-base VAT is visible to the
            // user.
            plan.Issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Warning, "import_vat_without_base",
                $"riadok dane {t.SumTypeCode} ({tax.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}) nemá základ rovnakej sadzby – importuje sa ako položka s nulovým základom."));
        }
    }

    private static void MapPayments(EudDocumentPlan plan, EudDocument doc, bool received)
    {
        // riadky P (zápočet preddavku)
        foreach (var line in doc.PostingLines.Where(l => l.SumTypeCode == "P"))
        {
            // On a P line the advance account is the credit side for received documents and the
            // debit side for issued ones; the counter is the opposite side.
            var money = received ? line.CreditAccount : line.DebitAccount;
            var counter = received ? line.DebitAccount : line.CreditAccount;
            if (money == null)
            {
                plan.Issues.Add(Issue(doc, line.LineNo, EudIssueSeverity.Error, "import_line_account_missing",
                    "riadok P (zápočet preddavku) nemá účet preddavku."));
                continue;
            }
            // Stored as an absolute amount; direction comes from the accounts, not from the sign.
            var amount = Math.Abs(line.AmountDomestic);
            // úhrada cez účet preddavku (324) s rovnakou sumou určí dátum zápočtu
            var cashLine = doc.Payments.FirstOrDefault(p =>
            {
                var a = p.DebitAccount ?? p.CreditAccount;
                return a != null && a.StartsWith("324", StringComparison.Ordinal)
                    && p.AmountDomestic == amount;
            });
            plan.Payments.Add(new EudPaymentPlan
            {
                LineNo = line.LineNo,
                Source = EudPaymentSource.OffsetAdvance,
                Date = cashLine?.Date,
                Amount = amount,
                Method = PaymentMethod.Offset,
                MoneyAccount = money,
                CounterAccount = counter,
                Number = line.DeductedDocumentNumber,
                AdvanceRecordId = line.DeductedDocumentRecordId,
            });
            // The counter account is filled from the first P line only if neither the S line nor
            // an earlier P line already set it.
            plan.CounterAccount ??= counter;
        }

        // úhrady
        foreach (var p in doc.Payments)
        {
            var debit = p.DebitAccount;
            var credit = p.CreditAccount;
            var amount = Math.Abs(p.AmountDomestic);
            // A payment line with no accounts is still recorded as Unknown with a reason, so it
            // shows up in the plan instead of being lost.
            if (debit == null && credit == null)
            {
                plan.Issues.Add(Issue(doc, p.LineNo, EudIssueSeverity.Warning, "import_payment_without_accounts",
                    "úhrada bez účtov (polia 10–13) sa neimportuje."));
                plan.Payments.Add(new EudPaymentPlan { LineNo = p.LineNo, Source = EudPaymentSource.Unknown, Date = p.Date, Amount = amount, Number = p.ByDocumentNumber, Reason = "bez účtov" });
                continue;
            }

            // For proformas the money account is simply the direction's side; there is no
            // duplicate or saldo check as for invoices.
            if (plan.IsProforma)
            {
                var money = received ? credit : debit;
                var cp = received ? debit : credit;
                plan.CounterAccount ??= cp;
                if (money == null)
                {
                    plan.Issues.Add(Issue(doc, p.LineNo, EudIssueSeverity.Warning, "import_payment_without_accounts",
                        "úhrada preddavkovej faktúry nemá peňažný účet – neimportuje sa."));
                    plan.Payments.Add(new EudPaymentPlan { LineNo = p.LineNo, Source = EudPaymentSource.Unknown, Date = p.Date, Amount = amount, Number = p.ByDocumentNumber, Reason = "bez peňažného účtu" });
                    continue;
                }
                plan.Payments.Add(PaymentOf(p, money, cp, amount));
                continue;
            }

            // úhrada cez účet preddavku je duplicitou riadku P
            var recv = received ? credit : debit;
            // Such lines repeat money already covered by a P line, so they are kept only as
            // skipped duplicates to avoid paying the document twice.
            if ((recv != null && recv.StartsWith("324", StringComparison.Ordinal)
                || (received && debit != null && debit.StartsWith("314", StringComparison.Ordinal))))
            {
                plan.Payments.Add(new EudPaymentPlan { LineNo = p.LineNo, Source = EudPaymentSource.SkippedDuplicate, Date = p.Date, Amount = amount, MoneyAccount = recv, Number = p.ByDocumentNumber, Reason = "duplicita riadku P (zápočet preddavku)" });
                continue;
            }

            // The debit side is tried first; the first account that is not a saldo account is
            // taken as the money account.
            var money2 = new[] { debit, credit }.FirstOrDefault(a => a != null && !IsSaldoAccount(a));
            if (money2 == null)
            {
                // When both sides are saldo accounts, no money moves, so the line becomes an
                // internal offset.
                plan.Payments.Add(new EudPaymentPlan { LineNo = p.LineNo, Source = EudPaymentSource.OffsetInternal, Date = p.Date, Amount = amount, Method = PaymentMethod.Offset, CounterAccount = debit ?? credit, Number = p.ByDocumentNumber });
                continue;
            }
            // The counter account is whichever side was not chosen as the money account.
            plan.Payments.Add(PaymentOf(p, money2, debit == money2 ? credit : debit, amount));
        }

        // preddavková faktúra bez úhrady
        if (plan.IsProforma && !doc.Payments.Any())
        {
            // Without a payment, the proforma's counter account can still come from the first
            // deduction line, again only if none is set yet.
            var deduction = doc.Deductions.FirstOrDefault();
            if (deduction != null) plan.CounterAccount ??= received ? deduction.CreditAccount : deduction.DebitAccount;
            plan.Issues.Add(Issue(doc, doc.LineNo, EudIssueSeverity.Warning, "import_advance_unpaid",
                "preddavková faktúra nemá v exporte úhradu (R02 typ 1) – importuje sa ako neuhradená; úhradu doplňte z bankového výpisu."));
        }
    }

    private static EudPaymentPlan PaymentOf(EudPaymentLine p, string money, string? counter, decimal amount)
    {
        // The first three characters of the money account choose the source: 211 means cash, 315 a
        // payment gateway, and anything else a bank transfer.
        var (source, method) = money[..3] switch
        {
            "211" => (EudPaymentSource.Cash, PaymentMethod.Cash),
            "315" => (EudPaymentSource.Gateway, PaymentMethod.Transfer),
            _ => (EudPaymentSource.Bank, PaymentMethod.Transfer),
        };
        return new EudPaymentPlan
        {
            LineNo = p.LineNo,
            Source = source,
            Date = p.Date,
            Amount = amount,
            Method = method,
            MoneyAccount = money,
            CounterAccount = counter,
            Number = p.ByDocumentNumber,
        };
    }

    /// <summary>Saldokontné účty (311, 321, 324, 314) nie sú peňažným účtom úhrady.</summary>
    private static bool IsSaldoAccount(string account)
        => account.StartsWith("311", StringComparison.Ordinal) || account.StartsWith("321", StringComparison.Ordinal)
            || account.StartsWith("324", StringComparison.Ordinal) || account.StartsWith("314", StringComparison.Ordinal);

    /// <summary>
    /// Zápočtom preddavkov bez dátumu doplní dátum odpočtu z preddavkovej faktúry (podľa ID záznamu alebo čísla),
    /// inak dátum vystavenia dokladu.
    /// </summary>
    private static void LinkAdvanceDates(List<EudDocumentPlan> plans)
    {
        foreach (var plan in plans)
        {
            // The index loop is needed because matching payments are replaced by new instances in
            // the list.
            for (var i = 0; i < plan.Payments.Count; i++)
            {
                var p = plan.Payments[i];
                // Only offset payments still lacking a date are touched, so dates found from 324
                // lines in MapPayments are kept.
                if (p.Source != EudPaymentSource.OffsetAdvance || p.Date != null) continue;
                // A proforma matches by record ID when it has one, or otherwise by document
                // number.
                var advance = plans.FirstOrDefault(x =>
                    x.IsProforma && ((x.ImportKey != null && x.ImportKey == p.AdvanceRecordId) || x.Number == p.Number));
                // The date is taken from the proforma's deduction line that names this document;
                // if there is none, the document's issue date is used.
                var paid = advance?.Source.Deductions.FirstOrDefault(d => d.ByDocumentNumber == plan.Number)?.Date;
                plan.Payments[i] = new EudPaymentPlan
                {
                    LineNo = p.LineNo, Source = p.Source, Date = paid ?? plan.IssueDate, Amount = p.Amount,
                    Method = p.Method, MoneyAccount = p.MoneyAccount, CounterAccount = p.CounterAccount,
                    Number = p.Number, AdvanceRecordId = p.AdvanceRecordId, Reason = p.Reason,
                };
            }
        }
    }

    /// <summary>Druh plánu: preddavková faktúra, dobropis, platobná, vyúčtovacia alebo bežná faktúra.</summary>
    private static EudPlanKind KindOf(EudDocumentPlan plan)
    {
        // The order of the checks matters: proforma and credit note win before the item-based
        // rules are applied.
        if (plan.IsProforma) return EudPlanKind.Advance;
        if (plan.IsCreditNote) return EudPlanKind.CreditNote;
        // Synthetic VAT items and zero lines are ignored, so they cannot change the kind.
        var items = plan.Items.Where(i => !i.Synthetic && i.Net != 0).ToList();
        // faktúra vystavená proti preddavku: položky sú na účtoch preddavkov
        if (items.Count > 0 && items.All(i => i.Account.StartsWith("324", StringComparison.Ordinal)
                || i.Account.StartsWith("314", StringComparison.Ordinal)))
        {
            // A document whose items are all on advance accounts but not all positive falls
            // through to the Final check below.
            if (items.All(i => i.Net > 0)) return EudPlanKind.PaymentInvoice;
        }
        // Any negative item that deducts a document or sits on an advance account marks a final
        // invoice that settles advances.
        if (items.Any(i => i.Net < 0 && (i.DeductedDocumentNumber != null
                || i.Account.StartsWith("324", StringComparison.Ordinal)
                || i.Account.StartsWith("314", StringComparison.Ordinal))))
            return EudPlanKind.Final;
        return EudPlanKind.Invoice;
    }

    private static string? Digits(string? s)
    {
        // Blank input and input without digits both give null, and the partner may then count as a
        // natural person.
        if (string.IsNullOrWhiteSpace(s)) return null;
        var d = new string(s.Where(char.IsDigit).ToArray());
        return d.Length > 0 ? d : null;
    }

    private static string? FirstNumber(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Only the first of several numbers is kept, e.g. "A1; A2" gives "A1".
        var first = s.Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return string.IsNullOrWhiteSpace(first) ? null : first.Trim();
    }

    // kľúč sadzby v slovníku (-1 = bez sadzby)
    internal static decimal RateKey(decimal? rate) => rate ?? -1m;
}
