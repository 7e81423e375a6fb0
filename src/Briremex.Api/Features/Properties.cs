/*
 * Defines the input and output records for properties, each tied to a scope, with a note, active
 * flag and sort order.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public record PropertyInput(PropertyScope Scope, string Code, string Name, string? Note = null, bool IsActive = true, int SortOrder = 0);
/// <summary>
/// Unlike the input, Code may be null here, and Used is an integer rather than a flag.
/// </summary>
public record PropertyDto(Guid Id, PropertyScope Scope, string? Code, string Name, string? Note, bool IsActive, int SortOrder, int Used);
