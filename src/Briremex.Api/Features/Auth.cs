/*
 * Immutable records carry login and confirmation results to callers, pairing a token or email
 * status with a user snapshot.
 */
using System.ComponentModel.DataAnnotations;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Briremex.Api.Features;

namespace Briremex.Api.Features;

public record LoginResponse(string Token, UserDto User);
public record ConfirmResponse(string Token, UserDto User, bool FirstLogin);
/// <summary>
/// DevLink is nullable, so callers must handle its absence.
/// </summary>
public record LoginLinkResponse(bool EmailSent, string? DevLink);

/// <summary>
/// Record equality compares CompanyIds and Permissions by reference; omitted HasPassword defaults
/// to true.
/// </summary>
public record UserDto(Guid Id, string Email, string Name, string Role, Guid? GroupId = null, string? GroupName = null, List<Guid>? CompanyIds = null, Dictionary<string, int>? Permissions = null, Guid? OrganizationId = null, bool HasPassword = true, DateTime? EmailConfirmedAt = null, string? InviteLink = null);
