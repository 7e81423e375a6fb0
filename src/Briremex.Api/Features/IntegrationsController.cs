/*
 * Declares immutable positional records that together form an integrations status snapshot. One
 * top-level record holds one sub-record per integration, and each sub-record carries counts,
 * latest dates or flags.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Briremex.Data;

namespace Briremex.Api.Features;

/// <summary>
/// As a record it compares by value over all nine members, so two snapshots built from equal
/// sub-records are equal.
/// </summary>
public record IntegrationsStatusDto(
    IntegrationApiKeys ApiKeys,
    IntegrationDevices Devices,
    IntegrationBank Bank,
    IntegrationExchangeRates ExchangeRates,
    IntegrationEkasa Ekasa,
    IntegrationMail Mail,
    IntegrationLegacyImport LegacyImport,
    IntegrationRegisterLookup RegisterLookup,
    IntegrationEInvoice EInvoice);

/// <summary>
/// The nullable date members here and below may be null, so any code reading them must handle a
/// missing date.
/// </summary>
public record IntegrationApiKeys(int Active, int Total, DateTime? LastUsedAt, bool CanManage);
public record IntegrationDevices(int Active);
public record IntegrationBank(int Accounts, int Statements, DateOnly? LastStatementDate);
public record IntegrationExchangeRates(int EcbRates, DateOnly? LastEcbDate, bool AutoDownload);
public record IntegrationEkasa(int Registers);
public record IntegrationEInvoice(string PeppolId, bool Derived, int PartnersAccepting, int ImportedDocuments);
