/*
 * Builds SigV4 signatures by hand. Encode and EncodePath produce the percent-encoding that the
 * canonical request needs. Sign derives the canonical request, the string to sign and the
 * date-scoped signing key, then writes the headers onto the request. The caller supplies the
 * payload hash in hex and must set the request URI before calling Sign.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Briremex.Api.Features.Ops;

/// <summary>AWS Signature Version 4 pre požiadavky na S3-kompatibilné úložisko (bez AWS SDK).</summary>
public static class AwsV4Signer
{
    /// <summary>URI kódovanie podľa SigV4: nezmenené ostávajú len A–Z, a–z, 0–9 a <c>-_.~</c>.</summary>
    public static string Encode(string value)
    {
        var sb = new StringBuilder();
        foreach (var b in Encoding.UTF8.GetBytes(value))
        {
            // Working on UTF-8 bytes means non-ASCII text is escaped per byte, so "é" becomes
            // "%C3%A9" and a space becomes "%20".
            var c = (char)b;
            if (c is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '-' or '_' or '.' or '~') sb.Append(c);
            else sb.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }

    /// <summary>Kľúč objektu v ceste: kóduje sa každý segment, lomky ostávajú.</summary>
    public static string EncodePath(string key) => string.Join('/', key.Split('/').Select(Encode));

    /// <summary>Podpíše požiadavku: doplní <c>x-amz-date</c>, <c>x-amz-content-sha256</c> a <c>Authorization</c>.</summary>
    public static void Sign(HttpRequestMessage req, string accessKey, string secretKey, string region, string service,
        DateTimeOffset now, string payloadSha256Hex)
    {
        var uri = req.RequestUri ?? throw new InvalidOperationException("request without an URI");
        var amzDate = now.UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
        var date = amzDate[..8];
        var host = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port.ToString(CultureInfo.InvariantCulture);
        req.Headers.Host = host;
        req.Headers.Remove("x-amz-date");
        req.Headers.Remove("x-amz-content-sha256");
        req.Headers.Add("x-amz-date", amzDate);
        req.Headers.Add("x-amz-content-sha256", payloadSha256Hex);

        var query = uri.Query.TrimStart('?');
        // Query pieces are used as they appear in the URI, and a name without a value gets "=".
        // They are sorted by name, then by the whole pair, so "b=2&a" becomes "a=&b=2".
        var canonicalQuery = string.Join('&', query.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Contains('=') ? p : p + "=")
            .OrderBy(p => p[..p.IndexOf('=')], StringComparer.Ordinal)
            .ThenBy(p => p, StringComparer.Ordinal));
        const string signedHeaders = "host;x-amz-content-sha256;x-amz-date";
        // The empty element produces the blank line that ends the header block; the three headers
        // here must match signedHeaders in name and order.
        var canonicalRequest = string.Join('\n',
            req.Method.Method, uri.AbsolutePath, canonicalQuery,
            "host:" + host, "x-amz-content-sha256:" + payloadSha256Hex, "x-amz-date:" + amzDate, "",
            signedHeaders, payloadSha256Hex);
        var scope = $"{date}/{region}/{service}/aws4_request";
        var stringToSign = string.Join('\n', "AWS4-HMAC-SHA256", amzDate, scope,
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest))));

        // The key is chained through date, region, service and the fixed terminator, so the
        // derived key belongs to that day's scope only.
        var key = Hmac(Encoding.UTF8.GetBytes("AWS4" + secretKey), date);
        key = Hmac(key, region);
        key = Hmac(key, service);
        key = Hmac(key, "aws4_request");
        var signature = Convert.ToHexStringLower(Hmac(key, stringToSign));
        req.Headers.TryAddWithoutValidation("Authorization",
            $"AWS4-HMAC-SHA256 Credential={accessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}");
    }

    private static byte[] Hmac(byte[] key, string data) => HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data));
}
