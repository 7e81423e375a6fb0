using System.Globalization;
using System.Security.Cryptography;

namespace Briremex.Api.Infrastructure;

/// <summary>PBKDF2-SHA256, salt and work factor in the stored string so raising <see cref="Iterations"/>
/// re-hashes on next login instead of locking out everyone whose row still says 100 000.
///
/// The previous format was `base64(salt).base64(hash)`, which had no way to be told apart from any
/// other two base64 blobs joined by a dot. It verifies, so existing accounts keep working and are
/// upgraded (<see cref="NeedsRehash"/>) on their next successful login.</summary>
public static class PasswordHasher
{
    // OWASP's 2023 recommendation for PBKDF2-HMAC-SHA256. The ceiling in TryParse is not this: it is
    // what a row is allowed to demand IN ORDER TO BE VERIFIED, and it must sit above the legacy 100 000
    // or an unedited login table locks everyone out on deploy while verifying nothing.
    public const int Iterations = 600_000;
    /// <summary>
    /// The work factor assumed for dot-format rows, which store none; NeedsRehash flags those rows
    /// for upgrade.
    /// </summary>
    const int LegacyIterations = 100_000;
    public const string Scheme = "pbkdf2-sha256";
    const int MaxIterations = 10_000_000;   // what a stored row may DEMAND of every login
    const int SaltBytes = 16;
    const int KeyBytes = 32;

    public static string Hash(string password)
    {
        // A fresh salt for each hash, so equal passwords produce different stored strings.
        var salt = RandomNumberGenerator.GetBytes(SaltBytes);
        var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeyBytes);
        // Stored as scheme$iterations$salt$key. Base64 never contains '$', so TryParse splits this
        // back into exactly four parts. Invariant digits with no separators satisfy its
        // NumberStyles.None.
        return $"{Scheme}${Iterations.ToString(CultureInfo.InvariantCulture)}${Convert.ToBase64String(salt)}${Convert.ToBase64String(key)}";
    }

    public static bool Verify(string password, string stored)
    {
        if (!TryParse(stored, out var iterations, out var salt, out var key))
        {
            // Dummy comes from Hash, so it always parses. This call runs one full verification and
            // cannot recurse.
            VerifyNothing(password);
            return false;
        }

        var derived = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, KeyBytes);

        // A login for an upgraded user and one for a user whose row is still at the legacy 100 000 take
        // the same time.
        if (iterations < Iterations)
            Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations - iterations, HashAlgorithmName.SHA256, KeyBytes);

        // Does not stop at the first differing byte. A stored key of another length returns false.
        return CryptographicOperations.FixedTimeEquals(derived, key);
    }

    /// <summary>True for any hash we would not write today. Callers re-hash on a successful login so raising
    /// <see cref="Iterations"/> upgrades the table over time.</summary>
    public static bool NeedsRehash(string stored) =>
        !TryParse(stored, out var iterations, out _, out _) || iterations < Iterations;

    /// <summary>Do the PBKDF2 work against a token that cannot match, and throw the answer away.
    ///
    /// If a missing account returns before paying for a verification, a login endpoint is an
    /// account-existence oracle: correct password and unknown address fail in milliseconds, a real one
    /// fails in tenths of a second. Nothing discloses which is which; the side channel does. Pair every
    /// early failure where NO verification has run with this, so the two paths cost the same.</summary>
    public static void VerifyNothing(string password) => Verify(password, Dummy.Value);

    static bool TryParse(string stored, out int iterations, out byte[] salt, out byte[] key)
    {
        iterations = 0; salt = key = [];
        var p = stored.Split('$');

        // A hash with an iteration count above the ceiling is not one this deployment will verify:
        // taking the cost from the row unchecked lets one login burn minutes of CPU.
        if (p.Length == 4 && p[0] == Scheme)
            return int.TryParse(p[1], NumberStyles.None, CultureInfo.InvariantCulture, out iterations)
                && iterations is >= 1 and <= MaxIterations
                && TryBase64(p[2], out salt) && TryBase64(p[3], out key);

        // Pre-scheme rows: exactly two dot-separated halves, iterations implied rather than demanded.
        p = stored.Split('.');
        // Base64 has no '.', so a legacy row splits into exactly two halves.
        if (p.Length != 2) return false;
        iterations = LegacyIterations;
        return TryBase64(p[0], out salt) && TryBase64(p[1], out key);
    }

    static bool TryBase64(string text, out byte[] bytes)
    {
        // This is an upper bound on the decoded length and is trimmed afterwards. A 16-byte salt
        // is 24 characters, which gives an 18-byte buffer and then 16 bytes.
        bytes = new byte[text.Length * 3 / 4];
        // An empty field fails the parse instead of yielding a zero-length salt or key.
        if (text.Length == 0 || !Convert.TryFromBase64String(text, bytes, out var n))
        {
            bytes = [];
            return false;
        }
        bytes = bytes[..n];
        return true;
    }

    /// <summary>A hash of a random password, built once on first use at this work factor.</summary>
    static readonly Lazy<string> Dummy = new(() =>
        Hash(Convert.ToBase64String(RandomNumberGenerator.GetBytes(24))));
}
