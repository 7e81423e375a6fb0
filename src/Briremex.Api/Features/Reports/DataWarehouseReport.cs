using System;
using System.Collections.Generic;

namespace Briremex.Api.Features.Reports;

/// <summary>
/// Pełny raport hurtowni danych.
/// </summary>
public sealed record DataWarehouseReport(
    string GroupBy,
    DateOnly? From,
    DateOnly? To,
    Guid? PartnerId,
    Guid? StockItemId,
    string Search,
    int Years,
    DateOnly? FirstSale,
    DateOnly? LastSale,
    List<DataWarehouseRow> Rows,
    DataWarehouseTotals Totals);
