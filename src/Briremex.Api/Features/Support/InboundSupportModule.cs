using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Briremex.Api.Features.Support;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Support;

/// <summary>
/// Príjem e-mailu podpory z poštovej brány. Route je anonymná na úrovni ASP.NET,
/// pretože požiadavku overuje podpis HMAC od brány, ktorý obsahuje čas, MIME odtlačok aj obálku.
/// </summary>
public sealed class InboundSupportModule : IEndpointModule
{
    public string Prefix => "/support/inbound";
    public string PermissionModule => "";

    public void Map(RouteGroupBuilder secured)
    {
        // AllowAnonymous overrides any authorization the group imposes, so the group's checks do
        // not stop requests before Receive. Accepts and Produces only add OpenAPI metadata and
        // reject no content type or body size, so any 413 or 415 comes from the handler.
        secured.MapPost(Prefix, InboundSupportMail.Receive)
            .AllowAnonymous()
            .Accepts<byte[]>("message/rfc822")
            .Produces(StatusCodes.Status201Created)
            .Produces(StatusCodes.Status200OK)
            .Produces(StatusCodes.Status401Unauthorized)
            .Produces(StatusCodes.Status413PayloadTooLarge)
            .Produces(StatusCodes.Status415UnsupportedMediaType)
            .Produces(StatusCodes.Status503ServiceUnavailable)
            .WithSummary("Príjem e-mailu podpory z overenej poštovej brány")
            .WithDescription("Brána podpisuje čas, obálku SMTP, výsledok overenia domény odosielateľa a SHA-256 pôvodnej MIME správy pomocou HMAC-SHA256. Úspešná odpoveď vráti odtlačok v hlavičke X-Briremex-Mail-Accepted.");
    }
}
