namespace Briremex.Api.Infrastructure;

public class JwtOptions
{
    /// <summary>The placeholder key committed with the code. It is never a production configuration.</summary>
    public const string DevelopmentKey = "dev-only-change-me-in-production-0123456789abcdef";

    /// <summary>A deployment counts as configured only once a key of at least 32 characters other
    /// than the committed placeholder has reached this instance.</summary>
    public bool HasStrongKey => Key.Length >= 32 && Key != DevelopmentKey;

    /// <summary>
    /// Empty by default, so HasStrongKey stays false until configuration supplies a key of 32 or
    /// more characters.
    /// </summary>
    public string Key { get; set; } = "";
    public string Issuer { get; set; } = "app.example";
    public int ExpiresHours { get; set; } = 12;
}
