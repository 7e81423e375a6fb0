// Stand-in for DigitalOcean Spaces (S3-compatible object storage), path-style: {stand-in}/spaces/{bucket}/{key}.
// It keeps the objects in memory and answers PUT, GET, DELETE of an object and GET {bucket}?list-type=2 (ListObjectsV2
// XML, prefix, max-keys, continuation-token). Every request must carry an AWS Signature V4 (Authorization,
// x-amz-date, x-amz-content-sha256) made with the stand-in's key pair (Spaces:Key / Spaces:Secret, default
// standin-key / standin-secret); a wrong signature or a body whose SHA-256 differs from x-amz-content-sha256 is 403.
// Setting: Backup:Spaces:Endpoint = {stand-in}/spaces.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http.Features;

namespace StandIn;

public sealed class Spaces : IStandInHost
{
    private sealed record Stored(byte[] Body, string ContentType, DateTimeOffset Modified);

    private readonly SortedDictionary<string, Stored> objects = new(StringComparer.Ordinal); // "{bucket}/{key}"
    private static readonly XNamespace S3 = "http://s3.amazonaws.com/doc/2006-03-01/";

    public void Map(WebApplication app)
    {
        var accessKey = app.Configuration["Spaces:Key"] ?? "standin-key";
        var secret = app.Configuration["Spaces:Secret"] ?? "standin-secret";

        app.MapPut("/spaces/{bucket}/{**key}", async (HttpContext c, string bucket, string key) =>
        {
            using var ms = new MemoryStream();
            await c.Request.Body.CopyToAsync(ms);
            var body = ms.ToArray();
            if (Refused(c, accessKey, secret, body) is { } refused) return refused;
            // S3 answers a PUT with an ETag header; this stub sends none.
            lock (objects) objects[bucket + "/" + key] = new(body, c.Request.ContentType ?? "application/octet-stream", DateTimeOffset.UtcNow);
            return Results.Ok();
        });
        app.MapGet("/spaces/{bucket}/{**key}", (HttpContext c, string bucket, string key) =>
        {
            if (Refused(c, accessKey, secret, []) is { } refused) return refused;
            lock (objects)
                return objects.TryGetValue(bucket + "/" + key, out var o) ? Results.Bytes(o.Body, o.ContentType) : Error(404, "NoSuchKey");
        });
        app.MapDelete("/spaces/{bucket}/{**key}", (HttpContext c, string bucket, string key) =>
        {
            if (Refused(c, accessKey, secret, []) is { } refused) return refused;
            lock (objects) objects.Remove(bucket + "/" + key);
            return Results.NoContent();
        });
        app.MapGet("/spaces/{bucket}", (HttpContext c, string bucket) =>
        {
            if (Refused(c, accessKey, secret, []) is { } refused) return refused;
            var q = c.Request.Query;
            var prefix = q["prefix"].ToString();
            // Any max-keys value is used as given, while S3 returns at most 1000 keys per page.
            var max = int.TryParse(q["max-keys"], out var m) ? m : 1000;
            // Delimiter and start-after are ignored, so no CommonPrefixes come back, unlike S3.
            // The continuation token is the previous page's last key, compared ordinally.
            var after = q["continuation-token"].ToString();
            List<(string Key, Stored O)> all;
            lock (objects)
                all = objects.Where(o => o.Key.StartsWith(bucket + "/", StringComparison.Ordinal))
                    .Select(o => (Key: o.Key[(bucket.Length + 1)..], O: o.Value))
                    .Where(o => o.Key.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(o.Key, after) > 0).ToList();
            var page = all.Take(max).ToList();
            var truncated = all.Count > page.Count;
            var doc = new XElement(S3 + "ListBucketResult",
                new XElement(S3 + "Name", bucket), new XElement(S3 + "Prefix", prefix),
                new XElement(S3 + "KeyCount", page.Count), new XElement(S3 + "MaxKeys", max),
                new XElement(S3 + "IsTruncated", truncated ? "true" : "false"),
                truncated ? new XElement(S3 + "NextContinuationToken", page[^1].Key) : null,
                page.Select(o => new XElement(S3 + "Contents",
                    new XElement(S3 + "Key", o.Key),
                    new XElement(S3 + "LastModified", o.O.Modified.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture)),
                    new XElement(S3 + "Size", o.O.Body.Length))));
            return Results.Text(doc.ToString(), "application/xml");
        });
    }

    private static IResult Error(int status, string code) =>
        Results.Text(new XElement("Error", new XElement("Code", code)).ToString(), "application/xml", statusCode: status);

    /// <summary>Checks the request's AWS Signature V4 against the stand-in's key pair; null when it holds.</summary>
    private static IResult? Refused(HttpContext c, string accessKey, string secret, byte[] body)
    {
        var h = c.Request.Headers;
        var auth = h.Authorization.ToString();
        var amzDate = h["x-amz-date"].ToString();
        var payload = h["x-amz-content-sha256"].ToString();
        // Unlike S3, x-amz-date is not compared with the current time, so an old signed request is
        // still accepted.
        if (!auth.StartsWith("AWS4-HMAC-SHA256 ", StringComparison.Ordinal) || amzDate.Length != 16) return Error(403, "AccessDenied");
        var parts = auth["AWS4-HMAC-SHA256 ".Length..].Split(',', StringSplitOptions.TrimEntries)
            .Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        if (!parts.TryGetValue("Credential", out var credential) || !parts.TryGetValue("SignedHeaders", out var signed)
            || !parts.TryGetValue("Signature", out var signature)) return Error(403, "AccessDenied");
        var scope = credential.Split('/');
        if (scope.Length != 5 || scope[0] != accessKey) return Error(403, "InvalidAccessKeyId");
        // With a body, UNSIGNED-PAYLOAD in x-amz-content-sha256 is refused here, while S3 accepts
        // it. With an empty body, the header is not checked against a hash.
        if (body.Length > 0 && Convert.ToHexStringLower(SHA256.HashData(body)) != payload) return Error(403, "XAmzContentSHA256Mismatch");

        var raw = c.Features.Get<IHttpRequestFeature>()!.RawTarget;
        var q = raw.IndexOf('?');
        var path = q < 0 ? raw : raw[..q];
        var query = string.Join('&', (q < 0 ? "" : raw[(q + 1)..]).Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Contains('=') ? p : p + "=").OrderBy(p => p, StringComparer.Ordinal));
        var names = signed.Split(';');
        var canonical = string.Join('\n', c.Request.Method, path, query,
            string.Join('\n', names.Select(n => n + ":" + (n == "host" ? c.Request.Host.Value : h[n].ToString().Trim()))), "",
            signed, payload);
        var toSign = string.Join('\n', "AWS4-HMAC-SHA256", amzDate, string.Join('/', scope[1..]),
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(canonical))));
        var key = Encoding.UTF8.GetBytes("AWS4" + secret);
        foreach (var s in scope[1..]) key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(s));
        var expected = Convert.ToHexStringLower(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(toSign)));
        return expected == signature ? null : Error(403, "SignatureDoesNotMatch");
    }
}
