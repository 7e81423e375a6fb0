/*
 * Company-scoped stored response for a request Key: fingerprint, request hash, status code,
 * optional Location and the body, with CreatedAt starting at UTC now and ExpiresAt left to be set.
 */
namespace Briremex.Api.Domain;

public class IdempotencyRecord : CompanyEntity
{
    public string Key { get; set; } = "";
    public string Fingerprint { get; set; } = "";
    public string RequestHash { get; set; } = "";
    public int StatusCode { get; set; }
    public string? Location { get; set; }
    public string ResponseBody { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime ExpiresAt { get; set; }
}
