namespace Briremex.Api.Features.Support;

/// <summary>The shared secret of the inbound-email webhook, the notification
/// inbox and the app URL for the back-link.</summary>
public sealed class SupportOptions
{
    public string InboundSecret { get; set; } = "";
    public string NotifyEmail { get; set; } = "";
    public string AppUrl { get; set; } = "https://app.studyportal.example";
    /// <summary>
    /// Length of the undo window in seconds; 60 unless configuration supplies another value.
    /// </summary>
    public int UndoSeconds { get; set; } = 60;
}
