/*
 * Groups a date range, a kind string and row collections for each section into one positional
 * record that callers build and read as a single value.
 */
using global::System;
using global::System.Collections.Generic;

#nullable enable

namespace Briremex.Api.Features
{
    /// <summary>
    /// As a record it compares by value, but its list properties compare by reference, so two
    /// instances whose rows match but sit in different list objects are unequal. B31 holds one row
    /// where every other section holds a list.
    /// </summary>
    public record ControlStatement(
        global::System.DateOnly From,
        global::System.DateOnly To,
        string Kind,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.VatReturnEndpoints.KvRow> A1,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.KvA2Row> A2,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.VatReturnEndpoints.KvRow> B1,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.VatReturnEndpoints.KvRow> B2,
        global::Briremex.Api.Features.KvSumRow B31,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.KvSupplierRow> B32,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.KvCreditRow> C1,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.KvCreditRow> C2,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.KvSumRow> D1,
        global::System.Collections.Generic.List<global::Briremex.Api.Features.KvSumRow> D2);
}
