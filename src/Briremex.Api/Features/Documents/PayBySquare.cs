/*
 * Turns payment data into a PAY by square string: Encode joins the values into tab-separated
 * fields, puts a CRC32 of their UTF-8 bytes in front, compresses the result with LzmaRaw, wraps it
 * in a 4-byte envelope and writes it as base32hex. QrPng renders such a string as a PNG QR image
 * through QRCoder. DecodeFields runs the chain backwards and checks the CRC, so an encoded payment
 * can be read back into its fields. Both directions share the CRC table built once at class
 * initialization.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace Briremex.Api.Features.Documents;

/// <summary>Údaje platby pre PAY by square QR kód.</summary>
/// <param name="Amount">Suma platby; pri encode formátovaná invariantne, najviac dve desatinné miesta</param>
/// <param name="Currency">ISO kód meny</param>
/// <param name="Iban">IBAN; medzery sa pri encode odstránia</param>
/// <param name="Bic">BIC</param>
/// <param name="VariableSymbol">Variabilný symbol</param>
/// <param name="ConstantSymbol">Konštantný symbol</param>
/// <param name="SpecificSymbol">Špecifický symbol</param>
/// <param name="DueDate">Dátum splatnosti</param>
/// <param name="Note">Poznámka pre príjemcu</param>
/// <param name="BeneficiaryName">Meno príjemcu (pole 17)</param>
/// <param name="InvoiceId">Identifikátor platby</param>
public sealed record PayBySquarePayment(
    decimal Amount,
    string Currency,
    string Iban,
    string? Bic = null,
    string? VariableSymbol = null,
    string? ConstantSymbol = null,
    string? SpecificSymbol = null,
    DateOnly? DueDate = null,
    string? Note = null,
    string? BeneficiaryName = null,
    string? InvoiceId = null);

/// <summary>
/// Kódovanie PAY by square: CRC32 LE + raw LZMA + base32hex bez paddingu.
/// </summary>
public static partial class PayBySquare
{
    private const string Base32Hex = "0123456789ABCDEFGHIJKLMNOPQRSTUV";

    /// <summary>
    /// Built once by the static initializer and read by every Crc32LittleEndian call.
    /// </summary>
    private static readonly uint[] CrcTable = BuildCrcTable();

    public static string Encode(PayBySquarePayment p)
    {
        // Missing optional values become empty strings, so every value keeps its fixed position
        // among the 19 entries; DecodeFields returns them in this same order. The amount drops
        // trailing zeros, so 100m gives "100" and 12.50m gives "12.5".
        string[] fields =
        {
            Deburr(p.InvoiceId ?? ""),
            "1",
            "1",
            p.Amount.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
            p.Currency,
            p.DueDate?.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) ?? "",
            Digits(p.VariableSymbol),
            Digits(p.ConstantSymbol),
            Digits(p.SpecificSymbol),
            "",
            Deburr(p.Note ?? ""),
            "1",
            (p.Iban ?? "").Replace(" ", "").ToUpperInvariant(),
            (p.Bic ?? "").Replace(" ", "").ToUpperInvariant(),
            "0",                                                  // StandingOrderExt, DirectDebitExt = false
            "0",
            Deburr(p.BeneficiaryName ?? ""),
            "",                                                   // BeneficiaryAddress
            ""
        };

        byte[] raw = Encoding.UTF8.GetBytes(string.Join('\t', fields));
        // The checksum covers only the joined field bytes, and it is placed in front of them
        // before compression.
        byte[] crc = Crc32LittleEndian(raw);

        var crcPlusData = new byte[4 + raw.Length];
        Buffer.BlockCopy(crc, 0, crcPlusData, 0, 4);
        Buffer.BlockCopy(raw, 0, crcPlusData, 4, raw.Length);

        byte[] lzma = LzmaRaw(crcPlusData);

        // Envelope: 2 B hlavička (0x00 0x00), 2 B dĺžka nekomprimovaných dát
        // vrátane CRC (LE), potom LZMA payload.
        var envelope = new byte[4 + lzma.Length];
        envelope[0] = 0x00;
        envelope[1] = 0x00;
        // The uncompressed length, CRC included, goes into bytes 2 and 3, low byte first; for
        // example, 300 bytes gives 0x2C then 0x01.
        envelope[2] = (byte)(crcPlusData.Length & 0xff);
        envelope[3] = (byte)((crcPlusData.Length >> 8) & 0xff);
        Buffer.BlockCopy(lzma, 0, envelope, 4, lzma.Length);

        return ToBase32Hex(envelope);
    }

    /// <summary>
    /// Uses error correction level M, and pixelsPerModule sets the side length of each QR module in
    /// pixels.
    /// </summary>
    public static byte[] QrPng(string code, int pixelsPerModule = 6)
    {
        using var gen = new QRCoder.QRCodeGenerator();
        using var data = gen.CreateQrCode(code, QRCoder.QRCodeGenerator.ECCLevel.M);
        using var png = new QRCoder.PngByteQRCode(data);
        return png.GetGraphic(pixelsPerModule);
    }

    /// <summary>Spätná dekódovačka (na verifikáciu QR roundtripu, nie pre produkčný tok).</summary>
    public static string[] DecodeFields(string code)
    {
        byte[] env = FromBase32Hex(code);
        // Reads back the length that Encode stored, which tells the decoder how many output bytes
        // to produce.
        int len = env[2] | (env[3] << 8);

        var dec = new SevenZip.Compression.LZMA.Decoder();
        // The envelope carries no LZMA properties header, so fixed properties are supplied here to
        // set up the decoder.
        byte[] props = { 0x5D, 0x00, 0x00, 0x02, 0x00 };
        dec.SetDecoderProperties(props);

        // Skips the 4 envelope bytes so the decoder sees only the compressed payload.
        using var src = new MemoryStream(env, 4, env.Length - 4);
        using var dst = new MemoryStream();
        dec.Code(src, dst, src.Length, len, null);

        byte[] crcPlusData = dst.ToArray();
        // The first 4 bytes are the stored CRC, and the rest is the tab-joined field text.
        byte[] data = crcPlusData[4..];
        // Recomputes the CRC over the text and compares it byte by byte with the stored one.
        if (!Crc32LittleEndian(data).AsSpan().SequenceEqual(crcPlusData.AsSpan(0, 4)))
            throw new InvalidDataException("PAY by square: CRC mismatch");
        return Encoding.UTF8.GetString(data).Split('\t');
    }

    /// <summary>
    /// Each entry is the reflected CRC32 of one byte value, worked out bit by bit, so the main loop
    /// can process a whole byte with a single lookup.
    /// </summary>
    private static uint[] BuildCrcTable()
    {
        var t = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            t[n] = c;
        }
        return t;
    }

    /// <summary>CRC32 (IEEE) little-endian 4 B.</summary>
    private static byte[] Crc32LittleEndian(byte[] data)
    {
        // The start value of all ones and the final inversion follow standard CRC-32, and the
        // result is written lowest byte first.
        uint crc = 0xFFFFFFFFu;
        foreach (byte b in data)
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        crc ^= 0xFFFFFFFFu;
        return new[]
        {
            (byte)((crc >> 0) & 0xFF),
            (byte)((crc >> 8) & 0xFF),
            (byte)((crc >> 16) & 0xFF),
            (byte)((crc >> 24) & 0xFF)
        };
    }

    /// <summary>
    /// Keeps only characters that char.IsDigit accepts, so "12-34 5" becomes "12345" and null
    /// becomes "".
    /// </summary>
    private static string Digits(string? s) => new((s ?? "").Where(char.IsDigit).ToArray());

    /// <summary>
    /// Odstránenie diakritiky (rozklad na FormD, vypustenie nespacing značiek, späť na FormC).
    /// </summary>
    public static string Deburr(string s)
    {
        var sb = new StringBuilder(s.Length);
        // Decomposition splits a letter such as "č" into "c" plus a combining caron, and the caron
        // is then skipped as a non-spacing mark.
        string d = s.Normalize(NormalizationForm.FormD);
        for (int i = 0; i < d.Length; i++)
        {
            char c = d[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                continue;
            sb.Append(c);
        }
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>MSB-first 5b → base32hex (RFC4648 alfabeta bez paddingu).</summary>
    private static string ToBase32Hex(byte[] bytes)
    {
        // The capacity is the number of 5-bit groups rounded up; 4 bytes are 32 bits, which gives
        // 7 characters.
        var sb = new StringBuilder((bytes.Length * 8 + 4) / 5);
        int buffer = 0, bits = 0;
        foreach (byte b in bytes)
        {
            // Bits shifted past the top of the int are lost harmlessly, because only the lowest
            // `bits` bits are still unread.
            buffer = (buffer << 8) | b;
            bits += 8;
            while (bits >= 5)
            {
                bits -= 5;
                sb.Append(Base32Hex[(buffer >> bits) & 0x1F]);
            }
        }
        // Leftover bits are padded with zeros on the right. With 4 bytes, 2 bits remain after six
        // characters and are shifted left by 3 to form the seventh.
        if (bits > 0)
            sb.Append(Base32Hex[(buffer << (5 - bits)) & 0x1F]);
        return sb.ToString();
    }

    private static byte[] FromBase32Hex(string s)
    {
        var bytes = new List<byte>(s.Length * 5 / 8);
        int buffer = 0, bits = 0;
        // Padding and lowercase are accepted here, although ToBase32Hex never emits them.
        string trimmed = s.TrimEnd('=');
        for (int i = 0; i < trimmed.Length; i++)
        {
            char c = trimmed[i];
            int idx = Base32Hex.IndexOf(char.ToUpperInvariant(c));
            if (idx < 0)
                throw new InvalidDataException("PAY by square: invalid base32hex character");
            buffer = (buffer << 5) | idx;
            bits += 5;
            // Fewer than 8 trailing bits are never turned into a byte, which drops the zero
            // padding; 7 characters are 35 bits, which gives 4 bytes with 3 bits discarded.
            if (bits >= 8)
            {
                bits -= 8;
                bytes.Add((byte)((buffer >> bits) & 0xFF));
            }
        }
        return bytes.ToArray();
    }
}
