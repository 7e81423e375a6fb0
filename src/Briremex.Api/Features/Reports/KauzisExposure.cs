/*
 * Defines records for partner exposure: invoices with outstanding amounts in their own currency
 * and in EUR, grouped with feed events and a EUR total.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Briremex.Api.Features.Reports;

public record KauzisExposedInvoice(Guid DocumentId, string Number, string Currency, decimal Outstanding, decimal OutstandingEur);
public record KauzisPartnerExposure(string Ico, string Name, List<KauzisFeedEvent> Events, List<KauzisExposedInvoice> Documents, decimal TotalEur);
