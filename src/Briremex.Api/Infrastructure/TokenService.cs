/*
 * Issues HMAC-SHA256 signed JWTs for a user. The short overloads fill in the current UTC time and
 * no device, then delegate to the full Create. That method builds the identity claims, adds device
 * and impersonator claims only when those are given, and sets the expiry through ExpiresAt.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Briremex.Api.Domain;

namespace Briremex.Api.Infrastructure;

public class TokenService
{
    private readonly JwtOptions _opt;
    /// <summary>Claim identifying which registered device a mobile token belongs to.</summary>
    public const string DeviceClaim = "device";
    public const string ImpersonatorClaim = "impersonator";
    public const string ImpersonatorIdClaim = "impersonator_id";
    public TokenService(JwtOptions opt) => _opt = opt;

    public string Create(User u) => Create(u, null, DateTime.UtcNow);

    /// <summary>
    /// The token identifies the target user and names the admin in extra claims; it never carries a
    /// device claim.
    /// </summary>
    public string CreateImpersonation(User target, User admin) => Create(target, null, DateTime.UtcNow, admin);

    public string Create(User u, Guid? device, DateTime now, User? impersonator = null)
    {
        // The configured key string is signed as its UTF-8 bytes.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_opt.Key));
        var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
        var claims = new List<Claim>
        {
            // Sub carries the immutable identifier; email is the display claim.
            new(JwtRegisteredClaimNames.Sub, u.Id.ToString()),
            new(JwtRegisteredClaimNames.Email, u.Email),
            new("name", u.Name),
            new(ClaimTypes.Role, u.Role.ToString()),
            // The user's security stamp.
            new("ver", u.SecurityStamp),
            new(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")),
        };
        if (device is { } d) claims.Add(new Claim(DeviceClaim, d.ToString()));
        // Both the admin's email and id are recorded.
        if (impersonator is not null)
        {
            claims.Add(new Claim(ImpersonatorClaim, impersonator.Email));
            claims.Add(new Claim(ImpersonatorIdClaim, impersonator.Id.ToString()));
        }
        // The issuer also serves as the audience. Expiry is now plus ExpiresHours: issued 10:00
        // with 8 hours, it expires 18:00.
        var token = new JwtSecurityToken(_opt.Issuer, _opt.Issuer, claims, expires: ExpiresAt(now), signingCredentials: creds);
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>Absolute expiry for a token issued <paramref name="now"/>.</summary>
    public DateTime ExpiresAt(DateTime now) => now.AddHours(_opt.ExpiresHours);
}
