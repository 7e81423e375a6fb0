namespace Briremex.Api.Domain;

/// <summary>
/// The same body with the same secret always hashes to the same Id, so a repeated selection lands
/// on the existing key. The hex form is 64 characters.
/// </summary>
public class VpdsSelection
{
    // SHA-256 (hex) of the raw body and the PDS secret
    public string Id { get; set; } = "";
    public int Attempts { get; set; }
    public string ContentType { get; set; } = "";
    public DateTime? ForwardedAt { get; set; }
    public int? LastHttpStatus { get; set; }
    public DateTime? NextAttemptAt { get; set; }
    public byte[] RawBody { get; set; } = [];
    public DateTime ReceivedAt { get; set; }
    public string Signature { get; set; } = "";
}
