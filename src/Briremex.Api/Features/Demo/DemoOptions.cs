/*
 * Two plain settings classes with defaults, one for the demo mode and one for the demo accounts.
 */
namespace Briremex.Api.Features.Demo;

/// <summary>Nastavenia ukážkového režimu.</summary>
public class DemoOptions
{
    public bool Autostart { get; set; }
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// The default of 24 matches the fallback DemoResetService uses when Demo:ResetEveryHours is
    /// missing.
    /// </summary>
    public int ResetEveryHours { get; set; } = 24;
}

/// <summary>Nastavenia ukážkových účtov.</summary>
public class DemoAccountsOptions
{
    public bool Enabled { get; set; }
    public string ResetAt { get; set; } = "03:00";
    public string TimeZone { get; set; } = "Europe/Bratislava";
}
