using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Briremex.Api.Infrastructure.Monitoring;

namespace Briremex.Api.Infrastructure;

/// <summary>Transactional e-mail over Brevo’s HTTP API.</summary>
public class BrevoMailSender : IMailSender
{
    /// <summary>Named <see cref="HttpClient"/> pooled by <see cref="IHttpClientFactory"/>.</summary>
    public const string HttpClientName = "brevo";

    private MailOptions opt;
    private IHttpClientFactory httpClients;
    private ILogger<BrevoMailSender> log;

    public BrevoMailSender(MailOptions opt, IHttpClientFactory httpClients, ILogger<BrevoMailSender> log)
    {
        this.opt = opt;
        this.httpClients = httpClients;
        this.log = log;
    }

    /// <summary>
    /// Web defaults give camelCase property names, and ignoring nulls drops replyTo, cc, headers,
    /// attachment and a null sender name from the JSON entirely.
    /// </summary>
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public async Task SendAsync(MailMessageData message, CancellationToken ct = default)
    {
        // Checked before any request is built, so an unconfigured sender never calls Brevo and
        // reports a bad request instead.
        if (!opt.IsConfigured) throw ApiException.BadRequest("E-mail nie je nastavený.");

        // The message's own sender name wins; a blank FromName becomes null and so no name is
        // sent.
        var senderName = message.SenderName ?? (string.IsNullOrWhiteSpace(opt.FromName) ? null : opt.FromName);
        var envelope = new
        {
            sender = new { email = opt.Sender, name = senderName },
            replyTo = string.IsNullOrWhiteSpace(message.ReplyTo) ? null : new { email = message.ReplyTo },
            to = message.To.Select(a => new { email = a }).ToArray(),
            cc = message.Cc.Count == 0 ? null : message.Cc.Select(a => new { email = a }).ToArray(),
            // A retried send with the same key is delivered once.
            headers = message.IdempotencyKey is { } key ? new { idempotencyKey = key } : null,
            subject = message.Subject,
            textContent = message.Body,
            attachment = message.Attachment == null ? null : new[]
            {
                new { name = message.Attachment.FileName, content = Convert.ToBase64String(message.Attachment.Content) },
            },
        };
        var serialized = JsonSerializer.Serialize(envelope, Json);

        var client = httpClients.CreateClient(HttpClientName);
        using var request = new HttpRequestMessage(HttpMethod.Post, opt.BrevoEndpoint)
        {
            Content = new StringContent(serialized, Encoding.UTF8, "application/json"),
        };
        // Brevo authenticates each call through the api-key header, added here on the request.
        request.Headers.Add("api-key", opt.ApiKey);

        using var response = await client.SendAsync(request, ct);
        if (response.IsSuccessStatusCode) return;

        // The body is read only on failure; it feeds both the duplicate-key check and the error
        // log.
        var detail = await response.Content.ReadAsStringAsync(ct);

        // A retried send whose first attempt already reached Brevo gets back exactly this: the key has
        // been seen, so the message is already out. Treating it as a failure would report an e-mail
        // that was delivered as lost.
        if (message.IdempotencyKey is not null
            && response.StatusCode == HttpStatusCode.BadRequest
            && AlreadySubmitted(detail)) return;

        // Brevo's text is scrubbed and cut to 300 characters plus an ellipsis. Recipients appear
        // only as a count and masked domains.
        var scrubbed = SentryMonitoring.ScrubText(detail) ?? "";
        log.LogError(
            "Brevo rejected an e-mail ({Category}) to {Recipients} recipient(s) at {RecipientDomains}: {Status} {Detail}",
            message.Category, message.To.Count, LogMask.EmailDomains(message.To),
            (int)response.StatusCode, scrubbed.Length > 300 ? scrubbed[..300] + "…" : scrubbed);

        // The caller gets just the status code as 502, never Brevo's body.
        throw new ApiException(502, "Odoslanie e-mailu zlyhalo", $"Poštová služba odmietla správu ({(int)response.StatusCode}).");
    }

    /// <summary>
    ///   Brevo answers a reused idempotency key with HTTP 400 and code
    ///   <c>duplicate_parameter</c> — the key has already been seen, so the original is on its way.
    ///
    ///   Matching the error code is not enough: a bad request from any other cause must still surface,
    ///   and the message has to mention idempotency explicitly.
    /// </summary>
    static bool AlreadySubmitted(string detail)
    {
        try
        {
            // A body that isn't an object, or lacks either property, yields false.
            using var doc = JsonDocument.Parse(detail);
            var root = doc.RootElement;
            return root.ValueKind == JsonValueKind.Object
                && root.TryGetProperty("code", out var code) && code.ToString() == "duplicate_parameter"
                && root.TryGetProperty("message", out var msg) && msg.ToString().Contains("idempotenc", StringComparison.OrdinalIgnoreCase);
        }
        catch (JsonException) { return false; } // A non-JSON body is by definition not the code we recognise.
    }
}
