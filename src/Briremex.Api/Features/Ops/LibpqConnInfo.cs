using System.Globalization;
using Npgsql;
using Briremex.Api.Data;

namespace Briremex.Api.Features.Ops;

/// <summary>
/// Turns an app connection string (ADO.NET KV or <c>postgresql://</c> URI) into a libpq connection fragment
/// for <c>pg_dump --dbname</c> – URI DSNs are passed whole as the dbname there.
/// </summary>
public static class LibpqConnInfo
{
    /// <summary>
    /// The password is returned apart from the conninfo so it stays out of the --dbname argument.
    /// It is null when empty.
    /// </summary>
    public static (string ConnInfo, string? Password) From(string connectionString)
    {
        // Going through the builder lets URI and keyword/value inputs both end up in keyword form.
        var b = new NpgsqlConnectionStringBuilder(DbProviders.ToNpgsqlConnectionString(connectionString, null));
        var parts = new List<string>();
        Add("host", b.Host);
        // A port of 0 or less is omitted, leaving libpq its default.
        Add("port", b.Port > 0 ? b.Port.ToString(System.Globalization.CultureInfo.InvariantCulture) : null);
        Add("dbname", b.Database);
        Add("user", b.Username);
        // SslMode values outside these six add no sslmode key.
        Add("sslmode", b.SslMode switch
        {
            SslMode.Disable => "disable", SslMode.Allow => "allow", SslMode.Prefer => "prefer",
            SslMode.Require => "require", SslMode.VerifyCA => "verify-ca", SslMode.VerifyFull => "verify-full",
            _ => null,
        });
        Add("application_name", "briremex-backup");
        return (string.Join(' ', parts), string.IsNullOrEmpty(b.Password) ? null : b.Password);

        // quote when the value contains whitespace, quote or backslash characters (e.g. a socket path)
        static string Quote(string v) => v.Length > 0 && v.All(c => !char.IsWhiteSpace(c) && c != '\'' && c != '\\')
            ? v : "'" + v.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

        // Null or empty values add no key at all rather than key=''.
        void Add(string key, string? value) { if (!string.IsNullOrEmpty(value)) parts.Add(key + "=" + Quote(value)); }
    }
}
