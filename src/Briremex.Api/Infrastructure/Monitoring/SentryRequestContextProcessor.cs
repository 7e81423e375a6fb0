/*
 * Runs on each Sentry event and uses the current HTTP request, when there is one, to attach
 * context. It drops events caused by a client disconnect, replaces the event's user with just the
 * authenticated user's id, and adds a company tag taken from the X-Company-Id header unless the
 * event already has one.
 */
using Microsoft.AspNetCore.Http;
using Sentry;
using Sentry.Extensibility;

namespace Briremex.Api.Infrastructure.Monitoring;

/// <summary>Adds the user id and company tag from the current request to Sentry events and drops
/// errors caused by a client disconnect.</summary>
public sealed class SentryRequestContextProcessor : ISentryEventProcessor
{
    private readonly IHttpContextAccessor _accessor;

    public SentryRequestContextProcessor(IHttpContextAccessor accessor) => _accessor = accessor;

    public SentryEvent? Process(SentryEvent @event)
    {
        var http = _accessor.HttpContext;

        if (http is not null && @event.Exception is { } ex
            && SentryMonitoring.IsClientDisconnect(ex, http)) return null;

        // Any user already on the event is replaced, and when there is no HTTP context the id is
        // null.
        @event.User = new SentryUser
        {
            Id = http is null ? null : SentryMonitoring.UserId(http.User)
        };

        // An existing company tag, such as one set by ClientErrorEvent, takes precedence over the
        // header.
        if (http is not null && !@event.Tags.ContainsKey("company"))
        {
            var header = http.Request.Headers["X-Company-Id"].FirstOrDefault();
            // Headers that are not a GUID, or are the empty GUID, are ignored.
            if (Guid.TryParse(header, out var companyId) && companyId != Guid.Empty)
                @event.SetTag("company", companyId.ToString());
        }

        return @event;
    }
}
