/*
 * Carries everything the UBL export reads: document, company, VAT status, bank details, buyer
 * Peppol identifier, stock items keyed by id and advance numbers. It returns the XML together with
 * a list of problems.
 */
using System.Xml;
using System.Xml.Linq;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using static Briremex.Api.Features.EInvoice.UblCodes;

namespace Briremex.Api.Features.EInvoice;

public sealed record UblExportInput(
    Document Document, Company Company, VatStatus VatStatus,
    string? BankIban, string? BankBic, string? BuyerPeppolId,
    IReadOnlyDictionary<Guid, StockItem> Stock,
    IReadOnlyList<string> AdvanceNumbers
);

public sealed record UblExportResult(XDocument Xml, IReadOnlyList<string> Problems);
