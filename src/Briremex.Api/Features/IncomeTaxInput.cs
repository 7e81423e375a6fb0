/*
 * Declares immutable records that hold income tax input figures and their itemized adjustments.
 */
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features;

public record IncomeTaxAdjustment(
    string Kind,
    string Line,
    string Description,
    decimal Amount);

/// <summary>
/// The last two parameters are optional and default to null and false, so callers may leave them
/// out.
/// </summary>
public record IncomeTaxInput(
    string NonDeductibleAccounts,
    List<IncomeTaxAdjustment> Adjustments,
    decimal LossDeduction,
    decimal PaidAdvances,
    string Note,
    string? MinimumTaxExemption = null,
    bool DisabledEmployeesShare = false);
