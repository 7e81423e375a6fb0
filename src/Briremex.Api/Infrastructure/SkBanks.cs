/*
 * Holds a fixed table of Slovak bank codes with bank names and SWIFT codes, plus helpers that read
 * a Slovak IBAN and use the table to complete an account's bank details. SplitSkIban checks and
 * slices the IBAN. FillFromIban calls it to fill a blank bank code and legacy number, then looks
 * up the account's bank code in the table to fill a blank name and SWIFT.
 */
namespace Briremex.Api.Infrastructure;

/// <summary>
/// Compact catalog of Slovak banks by their 4-digit bank code, each with its SWIFT suggestion.
/// </summary>
public static class SkBanks
{
    /// <summary>
    /// Each code appears once, so a lookup by code finds at most one entry. Some names and SWIFT
    /// codes repeat (Prima banka, TATRSKBX), so neither works as a key.
    /// </summary>
    public static readonly IReadOnlyList<SkBank> All =
    [
        new SkBank("0200", "VÚB, a.s.", "SUBASKBX"),
        new SkBank("0720", "Národná banka Slovenska", "NBSBSKBX"),
        new SkBank("0900", "Slovenská sporiteľňa, a.s.", "GIBASKBX"),
        new SkBank("1100", "Tatra banka, a.s.", "TATRSKBX"),
        new SkBank("1111", "UniCredit Bank Czech Republic and Slovakia, a.s.", "UNCRSKBX"),
        new SkBank("3100", "Prima banka Slovensko, a.s.", "LUBASKBX"),
        new SkBank("5200", "OTP Banka Slovensko, a.s.", "OTPVSKBX"),
        new SkBank("5600", "Prima banka Slovensko, a.s.", "KOMASK2X"),
        new SkBank("7500", "Československá obchodná banka, a.s.", "CEKOSKBX"),
        new SkBank("8120", "Privatbanka, a.s.", "BSLOSK22"),
        new SkBank("8130", "Citibank Europe plc, pobočka zahraničnej banky", "CITISKBA"),
        new SkBank("8170", "ČSOB stavebná sporiteľňa, a.s.", "KBSPSKBX"),
        new SkBank("8320", "J&T Banka, a.s., pobočka zahraničnej banky", "JTBPSKBA"),
        new SkBank("8330", "Fio banka, a.s., pobočka zahraničnej banky", "FIOZSKBA"),
        new SkBank("8360", "mBank S.A., pobočka zahraničnej banky", "BREXSKBX"),
        new SkBank("8410", "Oberbank AG, pobočka zahraničnej banky", "OBKLSKBA"),
        new SkBank("8420", "BKS Bank AG, pobočka zahraničnej banky", "BFKKSKBB"),
        new SkBank("8430", "Komerční banka, a.s., pobočka zahraničnej banky", "KOMBSKBA"),
        new SkBank("9950", "365.bank, a.s.", "POBNSKBA"),
        new SkBank("9952", "Raiffeisen (Tatra banka, a.s., odštepný závod)", "TATRSKBX"),
    ];

    public record SkBank(string Code, string Name, string Swift);

    /// <summary>
    /// Blank input gives null. Otherwise the trimmed code must match exactly, so " 1100 " finds
    /// Tatra banka.
    /// </summary>
    public static SkBank? Find(string? code)
        => string.IsNullOrWhiteSpace(code) ? null : All.FirstOrDefault(b => b.Code == code.Trim());

    /// <summary>
    /// Null when the code is blank or not in the table.
    /// </summary>
    public static string? NameOf(string? code) => Find(code)?.Name;

    /// <summary>Splits a Slovak IBAN into its 4-digit bank code, 6-digit prefix, 10-digit account number and display form.</summary>
    public static (string BankCode, string PrefixDigits, string AccountDigits, string Number)? SplitSkIban(string? iban)
    {
        // Only spaces are removed below, so a tab or dash inside the IBAN leaves more than 24
        // characters and the IBAN is rejected.
        if (string.IsNullOrWhiteSpace(iban)) return null;
        var compact = iban.Replace(" ", "").ToUpperInvariant();
        if (compact.Length != 24 || !compact.StartsWith("SK") || !compact.Skip(2).All(char.IsDigit)) return null;
        // Example: "SK31 1200 0000 1987 4263 7541" compacts to 24 characters, giving bank "1200",
        // prefix "000019" and account "8742637541". Characters 2–3 are not part of the result.
        var bankCode = compact[4..8];
        var prefixDigits = compact[8..14];
        var accountDigits = compact[14..];
        var prefix = prefixDigits.TrimStart('0');
        var number = accountDigits.TrimStart('0');
        // An all-zero account number becomes "0", so the display form is never empty.
        if (number.Length == 0) number = "0";
        // The example above displays as "19-8742637541". With an all-zero prefix there is no
        // hyphen.
        var display = prefix.Length > 0 ? prefix + "-" + number : number;
        return (bankCode, prefixDigits, accountDigits, display);
    }

    /// <summary>Fills the derived SK bank fields of a persisted account from its IBAN.</summary>
    public static void FillFromIban(Domain.BankAccount x)
    {
        var parts = SplitSkIban(x.Iban);
        // An IBAN that cannot be parsed leaves every field unchanged.
        if (parts is null) return;
        // Only blank fields are filled, so values already on the account win over those derived
        // from the IBAN.
        if (string.IsNullOrWhiteSpace(x.BankCode)) x.BankCode = parts.Value.BankCode;
        if (string.IsNullOrWhiteSpace(x.AccountNumberLegacy)) x.AccountNumberLegacy = parts.Value.Number;
        // The lookup uses the account's own bank code, which may have been set earlier and differ
        // from the IBAN's. An unknown code stops before the name and SWIFT are filled.
        var bank = Find(x.BankCode);
        if (bank is null) return;
        if (string.IsNullOrWhiteSpace(x.BankName)) x.BankName = bank.Name;
        if (string.IsNullOrWhiteSpace(x.Swift)) x.Swift = bank.Swift;
    }
}
