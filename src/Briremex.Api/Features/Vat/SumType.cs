/*
 * Describes one VAT sum type: its side, role, optional rate, the DP rows and KV sections it feeds,
 * and its regime. The record derives its flags from these lists and chooses a KV section per
 * partner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Briremex.Api.Features.Vat;

public enum SumTypeSide { Any, Input, Output }

public enum SumTypeRegime
{
    None,
    Poskyt,
    Vratit,
    Pred2026,
    Obe,
    Korekce,
    // Režimy slovenského katalógu sum typov (Briremex.Api/Features/Vat/SumTypeCatalog.cs)
    Domestic, Correction, BadDebt, Exempt, TaxByRecipient, ReverseChargeA2, IntraCommunitySupply,
    TriangularFirstCustomer, EuService, Free, Export, Deduction, DeductionCoefficient, NoDeduction,
    DeductionCorrection, DeductionBadDebt, PersonalUse, SelfAssessment, SelfAssessmentCorrection,
    Acquisition, ImportCustoms, TriangularSecondCustomer, Oss,
}

/// <summary>
/// Base shares VatBase's underlying value, so the two compare equal.
/// </summary>
public enum SumTypeRole { VatBase, VatTax, Plain, Skip, Tax, Total, Advance, Base = VatBase }

public sealed record SumType(
    string Code,
    SumTypeSide Side,
    SumTypeRole Role,
    decimal? RatePercent,
    IReadOnlyList<string> DpRows,
    IReadOnlyList<string> KvSections,
    int? SvCode = null,
    SumTypeRegime Regime = SumTypeRegime.None,
    bool IsCorrection = false,
    string? PairCode = null,
    string? CaseId = null,
    string? Description = null
)
{
    /// <summary>
    /// Counts VatBase (and so Base) and Tax, but not VatTax.
    /// </summary>
    public bool IsVat => Role is SumTypeRole.VatBase or SumTypeRole.Tax;

    public bool InDp => DpRows.Count > 0;

    public bool InKv => KvSections.Count > 0;
    /// <summary>
    /// An empty list gives null. KvSectionFor falls back to this: for ["D2"] with a partner that
    /// has an ID, no non-D2 entry exists, so it returns "D2".
    /// </summary>
    public string? KvSection => KvSections.Count > 0 ? KvSections[0] : null;

    /// <summary>
    /// Pro partnera bez DIČ vrací D2, pokud ho typ má; jinak první oddíl KH jiný než D2.
    /// </summary>
    public string KvSectionFor(bool partnerWithoutVatId) =>
        partnerWithoutVatId && KvSections.Contains("D2") ? "D2"
        : KvSections.FirstOrDefault(s => s != "D2") ?? KvSection;

    /// <summary>
    /// Any on either side matches everything; e.g. an Input type asked about Output returns false.
    /// </summary>
    public bool AppliesTo(SumTypeSide side) => side == SumTypeSide.Any || Side == SumTypeSide.Any || Side == side;
}
