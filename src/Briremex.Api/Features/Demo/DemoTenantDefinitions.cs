/*
 * Defines demo tenants as immutable records holding login data and their company definitions;
 * email and identifiers are computed from the slug or key rather than stored.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Demo;

public sealed record DemoCompanyDef(
    string Key, string Name, string Ico, string Dic, string IcDph,
    string Street, string City, string Zip, string Iban,
    bool IsVatPayer, VatPeriod VatPeriod, AccountingSystem AccountingSystem,
    bool PayrollEnabled, string LegalForm, AccountingUnitType UnitType, string SkNace,
    bool SampleData)
{
    /// <summary>
    /// Recomputed from the "company/" prefix and Key on each read; nothing is stored.
    /// </summary>
    public Guid Id => DemoAccounts.Id("company/" + Key);
}

public sealed record DemoTenant(
    string Slug,
    string Password,
    string Title,
    string UserName,
    string OrganizationName,
    IReadOnlyList<DemoCompanyDef> Companies)
{
    public string Email => Slug + "@demo.example";
    /// <summary>
    /// The "user/" and "organization/" prefixes give different inputs for the same slug.
    /// </summary>
    public Guid UserId => DemoAccounts.Id("user/" + Slug);
    public Guid OrganizationId => DemoAccounts.Id("organization/" + Slug);
}
