// Stands in for QuestPDF.Settings: Program.cs sets the licence (QuestPDF.Settings.License = LicenseType.Community).
// The stand-in has no licence check; the value is kept for whoever reads it.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    public static LicenseType? License { get; set; }
}
