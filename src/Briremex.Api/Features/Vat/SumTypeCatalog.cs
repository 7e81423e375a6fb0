/*
 * Holds a fixed table of sum-type codes for classifying document amounts, each entry giving a
 * side, a role, a rate (null on some), lists of `dp` and `kv` identifiers, an optional `sv`
 * number, a regime, a correction flag, an optional partner code, a case identifier and a
 * description. The table is built once, when the class is first used, by running the `T` helper
 * for every row in the `All` initializer. Two dictionaries then index the same entries by code:
 * one exact, one ignoring case. `Find` trims the input, tries the exact index and then the
 * case-insensitive one, and can filter by side; `IsKnown` and `ForSide` build on the same data.
 */
namespace Briremex.Api.Features.Vat;

/// <summary>
/// Katalóg <see cref="SumType"/> kódov podľa prílohy k Inštrukcii GR k obsahu Výkazu k DPH.
/// </summary>
public static class SumTypeCatalog
{
    /// <summary>
    /// Passes its twelve arguments to the `SumType` constructor in the same order: code, side,
    /// role, rate, dp, kv, sv, regime, correction, pair, caseId, description. Each row of `All`
    /// relies on this order. For example, in `T("01", …, 19m, ["01"], ["A1", "D2"], null, …, false,
    /// "02", …)`, 19m is the rate, `["01"]` is dp, `["A1", "D2"]` is kv, null is sv, false is the
    /// correction flag and "02" is the pair. Many arguments share a type, so swapping two of them
    /// still compiles. dp and kv with the same type, or pair and caseId, would then silently land
    /// in the wrong fields.
    /// </summary>
    private static SumType T(
        string code,
        SumTypeSide side,
        SumTypeRole role,
        decimal? rate,
        IReadOnlyList<string> dp,
        IReadOnlyList<string> kv,
        int? sv,
        SumTypeRegime regime,
        bool correction,
        string? pair,
        string caseId,
        string description)
        => new(code, side, role, rate, dp, kv, sv, regime, correction, pair, caseId, description);

    /// <summary>Register jednotlivých sum typov.</summary>
    public static IReadOnlyList<SumType> All { get; } =
    [
        // --- Tuzemské DP s 5 % DPH (OF) ---
        T("01a", SumTypeSide.Output, SumTypeRole.Base, 5m, ["01a"], ["A1", "D2"], null, SumTypeRegime.Domestic, false, "02a", "vystup-1", "Tuzemské dodanie tovaru/služby so slovenskou DPH (OF)"),
        T("02a", SumTypeSide.Output, SumTypeRole.Tax,  5m, ["02a"], ["A1", "D2"], null, SumTypeRegime.Domestic, false, "01a", "vystup-1", "Tuzemské dodanie tovaru/služby so slovenskou DPH (OF)"),
        // 19 % (OF)
        T("01",  SumTypeSide.Output, SumTypeRole.Base, 19m, ["01"],  ["A1", "D2"], null, SumTypeRegime.Domestic, false, "02", "vystup-1", "Tuzemské dodanie tovaru/služby so slovenskou DPH (OF)"),
        T("02",  SumTypeSide.Output, SumTypeRole.Tax,  19m, ["02"],  ["A1", "D2"], null, SumTypeRegime.Domestic, false, "01", "vystup-1", "Tuzemské dodanie tovaru/služby so slovenskou DPH (OF)"),
        // 23 % (OF)
        T("03",  SumTypeSide.Output, SumTypeRole.Base, 23m, ["03"],  ["A1", "D2"], null, SumTypeRegime.Domestic, false, "04", "vystup-1", "Tuzemské dodanie tovaru/služby so slovenskou DPH (OF)"),
        T("04",  SumTypeSide.Output, SumTypeRole.Tax,  23m, ["04"],  ["A1", "D2"], null, SumTypeRegime.Domestic, false, "03", "vystup-1", "Tuzemské dodanie tovaru/služby so slovenskou DPH (OF)"),

        // --- Dobropis/ťarchopis k tuzemskému DP, § 25 (2a) ---
        T("2401a", SumTypeSide.Output, SumTypeRole.Base, 5m, ["24"], ["C1", "D2"], null, SumTypeRegime.Correction, true, "2502a", "vystup-2a", "Tuzemský dobropis/ťarchopis – oprava základu dane a dane § 25"),
        T("2502a", SumTypeSide.Output, SumTypeRole.Tax,  5m, ["25"], ["C1", "D2"], null, SumTypeRegime.Correction, true, "2401a", "vystup-2a", "Tuzemský dobropis/ťarchopis – oprava základu dane a dane § 25"),
        // 19 %
        T("2401",  SumTypeSide.Output, SumTypeRole.Base, 19m, ["24"], ["C1", "D2"], null, SumTypeRegime.Correction, true, "2502", "vystup-2a", "Tuzemský dobropis/ťarchopis – oprava základu dane a dane § 25"),
        T("2502",  SumTypeSide.Output, SumTypeRole.Tax,  19m, ["25"], ["C1", "D2"], null, SumTypeRegime.Correction, true, "2401", "vystup-2a", "Tuzemský dobropis/ťarchopis – oprava základu dane a dane § 25"),
        // 23 %
        T("2403",  SumTypeSide.Output, SumTypeRole.Base, 23m, ["24"], ["C1", "D2"], null, SumTypeRegime.Correction, true, "2504", "vystup-2a", "Tuzemský dobropis/ťarchopis – oprava základu dane a dane § 25"),
        T("2504",  SumTypeSide.Output, SumTypeRole.Tax,  23m, ["25"], ["C1", "D2"], null, SumTypeRegime.Correction, true, "2403", "vystup-2a", "Tuzemský dobropis/ťarchopis – oprava základu dane a dane § 25"),

        // --- Opravný doklad k pohľadávke – nevymožiteľná pohľadávka § 25a (2b) ---
        T("2601an", SumTypeSide.Output, SumTypeRole.Base, 5m, ["26"], ["C1", "D2"], null, SumTypeRegime.BadDebt, true, "2702an", "vystup-2b", "Tuzemský opravný doklad – nevymožiteľná pohľadávka § 25a"),
        T("2702an", SumTypeSide.Output, SumTypeRole.Tax,  5m, ["27"], ["C1", "D2"], null, SumTypeRegime.BadDebt, true, "2601an", "vystup-2b", "Tuzemský opravný doklad – nevymožiteľná pohľadávka § 25a"),
        T("2601n", SumTypeSide.Output, SumTypeRole.Base, 19m, ["26"], ["C1", "D2"], null, SumTypeRegime.BadDebt, true, "2701n", "vystup-2b", "Tuzemský opravný doklad – nevymožiteľná pohľadávka § 25a"),
        T("2701n", SumTypeSide.Output, SumTypeRole.Tax,  19m, ["27"], ["C1", "D2"], null, SumTypeRegime.BadDebt, true, "2601n", "vystup-2b", "Tuzemský opravný doklad – nevymožiteľná pohľadávka § 25a"),
        T("2603n", SumTypeSide.Output, SumTypeRole.Base, 23m, ["26"], ["C1", "D2"], null, SumTypeRegime.BadDebt, true, "2704n", "vystup-2b", "Tuzemský opravný doklad – nevymožiteľná pohľadávka § 25a"),
        T("2704n", SumTypeSide.Output, SumTypeRole.Tax,  23m, ["27"], ["C1", "D2"], null, SumTypeRegime.BadDebt, true, "2603n", "vystup-2b", "Tuzemský opravný doklad – nevymožiteľná pohľadávka § 25a"),

        // --- Oslobodené plnenie § 28–42 (3–4) ---
        T("13",  SumTypeSide.Output, SumTypeRole.Base, 0m, ["13"], [], null, SumTypeRegime.Exempt, false, null, "vystup-3", "Oslobodené plnenie § 28–42"),
        T("13o", SumTypeSide.Output, SumTypeRole.Base, 0m, ["13"], [], null, SumTypeRegime.Exempt, true,  null, "vystup-4", "Dobropis/ťarchopis k oslobodenému plneniu § 28–42"),

        // --- Tuzemský prenos daňovej povinnosti § 69 ods. 12 ---
        T("O",    SumTypeSide.Output, SumTypeRole.Base, 0m, [], [],     null, SumTypeRegime.TaxByRecipient, false, null, "vystup-5", "Tuzemský prenos daňovej povinnosti § 69 ods. 12 písm. a) – kovový šrot, odpad (mimo DP aj KV)"),
        T("OA2",  SumTypeSide.Output, SumTypeRole.Base, 0m, [], ["A2"], null, SumTypeRegime.ReverseChargeA2, false, null, "vystup-7", "Tuzemský prenos daňovej povinnosti § 69 ods. 12 písm. f)–i) – KV A.2 (druh/kód tovaru, MJ, množstvo)"),

        // --- Dodanie tovaru do iného členského štátu § 43 – SV tovar (9–10) ---
        T("14",  SumTypeSide.Output, SumTypeRole.Base, 0m, ["13", "14"], [], 0, SumTypeRegime.IntraCommunitySupply, false, null, "vystup-9",  "Dodanie tovaru do iného členského štátu § 43 (odberateľ s IČ DPH) – SV tovar"),
        T("14o", SumTypeSide.Output, SumTypeRole.Base, 0m, ["13", "14"], [], 0, SumTypeRegime.IntraCommunitySupply, true,  null, "vystup-10", "Dobropis/ťarchopis k dodaniu tovaru do EÚ § 43"),

        // --- Trojstranný obchod § 45 – prvý odberateľ (SV kód 1, 12) ---
        T("TOof", SumTypeSide.Output, SumTypeRole.Base, 0m, [], [], 1, SumTypeRegime.TriangularFirstCustomer, false, null, "vystup-12", "Trojstranný obchod § 45 – prvý odberateľ (SV kód 1)"),

        // --- Služba do EÚ zdaniteľnej osobe (SV kód 2) ---
        T("Osv", SumTypeSide.Output, SumTypeRole.Base, 0m, [], [], 2, SumTypeRegime.EuService, false, null, "vystup-14", "Služba do EÚ zdaniteľnej osobe § 15 ods. 1 – daň platí príjemca (SV kód 2)"),

        // --- Voľný základ – mimo DP, KV aj SV (vystup-17; vstup-6, vstup-14, vstup-16) ---
        T("V", SumTypeSide.Any, SumTypeRole.Base, 0m, [], [], null, SumTypeRegime.Free, false, null,
            "vystup-17; vstup-6, vstup-14, vstup-16",
            "Voľný základ – mimo DP, KV aj SV (DPH iného štátu, oslobodené plnenie od neplatiteľa, tovar z tretích štátov bez dane)"),

        // --- Vývoz § 46–48 ---
        T("15t", SumTypeSide.Output, SumTypeRole.Base, 0m, ["13", "15"], [], null, SumTypeRegime.Export, false, null, "vystup-19", "Vývoz tovaru/služby do tretích štátov § 46–48"),
        T("15s", SumTypeSide.Output, SumTypeRole.Base, 0m, ["13", "15"], [], null, SumTypeRegime.Export, false, null, "vystup-19", "Vývoz tovaru/služby do tretích štátov § 46–48"),

        // --- Tuzemská DF od platiteľa – odpočet DPH v plnej výške ---
        // 5 %
        T("aA", SumTypeSide.Input,  SumTypeRole.Base, 5m,  [],                ["B2"],             null, SumTypeRegime.Deduction,           false, "18aA",  "vstup-1",  "Tuzemská DF od platiteľa – odpočet DPH v plnej výške"),
        T("18aA",SumTypeSide.Input,  SumTypeRole.Tax,  5m,  ["18a", "20a"],    ["B2"],             null, SumTypeRegime.Deduction,           false, "aA",    "vstup-1",  "Tuzemská DF od platiteľa – odpočet DPH v plnej výške"),
        // 19 %
        T("A",  SumTypeSide.Input,  SumTypeRole.Base, 19m, [],                ["B2"],             null, SumTypeRegime.Deduction,           false, "18A",   "vstup-1",  "Tuzemská DF od platiteľa – odpočet DPH v plnej výške"),
        T("18A",SumTypeSide.Input,  SumTypeRole.Tax,  19m, ["18", "20"],       ["B2"],             null, SumTypeRegime.Deduction,           false, "A",     "vstup-1",  "Tuzemská DF od platiteľa – odpočet DPH v plnej výške"),
        // 23 %
        T("bA", SumTypeSide.Input,  SumTypeRole.Base, 23m, [],                ["B2"],             null, SumTypeRegime.Deduction,           false, "19bA",  "vstup-1",  "Tuzemská DF od platiteľa – odpočet DPH v plnej výške"),
        T("19bA",SumTypeSide.Input, SumTypeRole.Tax,  23m, ["19", "21"],       ["B2"],             null, SumTypeRegime.Deduction,           false, "bA",    "vstup-1",  "Tuzemská DF od platiteľa – odpočet DPH v plnej výške"),

        // § 50 – odpočet krátený koeficientom
        T("aAk", SumTypeSide.Input, SumTypeRole.Base, 5m,  [],                ["B2"],             null, SumTypeRegime.DeductionCoefficient, false, "18aAk", "vstup-2", "Tuzemská DF od platiteľa – odpočet krátený koeficientom § 50"),
        T("18aAk",SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["18a", "20a"],    ["B2"],             null, SumTypeRegime.DeductionCoefficient, false, "aAk",   "vstup-2", "Tuzemská DF od platiteľa – odpočet krátený koeficientom § 50"),
        T("Ak", SumTypeSide.Input,  SumTypeRole.Base, 19m, [],                ["B2"],             null, SumTypeRegime.DeductionCoefficient, false, "18Ak",  "vstup-2", "Tuzemská DF od platiteľa – odpočet krátený koeficientom § 50"),
        T("18Ak",SumTypeSide.Input,  SumTypeRole.Tax,  19m, ["18", "20"],       ["B2"],             null, SumTypeRegime.DeductionCoefficient, false, "Ak",    "vstup-2", "Tuzemská DF od platiteľa – odpočet krátený koeficientom § 50"),
        T("bAk", SumTypeSide.Input, SumTypeRole.Base, 23m, [],                ["B2"],             null, SumTypeRegime.DeductionCoefficient, false, "19bAk", "vstup-2", "Tuzemská DF od platiteľa – odpočet krátený koeficientom § 50"),
        T("19bAk",SumTypeSide.Input, SumTypeRole.Tax,  23m, ["19", "21"],       ["B2"],             null, SumTypeRegime.DeductionCoefficient, false, "bAk",   "vstup-2", "Tuzemská DF od platiteľa – odpočet krátený koeficientom § 50"),

        // Bez nároku na odpočet (mimo DP aj KV)
        T("aAn", SumTypeSide.Input, SumTypeRole.Base, 5m,  [],                [],                 null, SumTypeRegime.NoDeduction,         false, "18aAn", "vstup-3", "Tuzemská DF od platiteľa – bez nároku na odpočet (mimo DP aj KV)"),
        T("18aAn",SumTypeSide.Input, SumTypeRole.Tax,  5m,  [],                [],                 null, SumTypeRegime.NoDeduction,         false, "aAn",   "vstup-3", "Tuzemská DF od platiteľa – bez nároku na odpočet (mimo DP aj KV)"),
        T("An", SumTypeSide.Input,  SumTypeRole.Base, 19m, [],                [],                 null, SumTypeRegime.NoDeduction,         false, "18An",  "vstup-3", "Tuzemská DF od platiteľa – bez nároku na odpočet (mimo DP aj KV)"),
        T("18An",SumTypeSide.Input,  SumTypeRole.Tax,  19m, [],                [],                 null, SumTypeRegime.NoDeduction,         false, "An",    "vstup-3", "Tuzemská DF od platiteľa – bez nároku na odpočet (mimo DP aj KV)"),
        T("bAn", SumTypeSide.Input, SumTypeRole.Base, 23m, [],                [],                 null, SumTypeRegime.NoDeduction,         false, "19bAn", "vstup-3", "Tuzemská DF od platiteľa – bez nároku na odpočet (mimo DP aj KV)"),
        T("19bAn",SumTypeSide.Input, SumTypeRole.Tax,  23m, [],                [],                 null, SumTypeRegime.NoDeduction,         false, "bAn",   "vstup-3", "Tuzemská DF od platiteľa – bez nároku na odpočet (mimo DP aj KV)"),

        // § 53 – oprava odpočítanej dane pri tuzemskom dobropise/ťarchopise (4a)
        // 5 %
        T("aAo",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28aAo",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28aAo", SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "aAo",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("aAko",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28aAko",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28aAko", SumTypeSide.Input, SumTypeRole.Tax, 5m,  ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "aAko",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("aAno",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28aAno",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28aAno", SumTypeSide.Input, SumTypeRole.Tax, 5m,  ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "aAno",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        // 19 %
        T("Ao",  SumTypeSide.Input, SumTypeRole.Base, 19m, [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28Ao",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28Ao", SumTypeSide.Input, SumTypeRole.Tax,  19m, ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "Ao",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("Ako",  SumTypeSide.Input, SumTypeRole.Base, 19m, [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28Ako",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28Ako", SumTypeSide.Input, SumTypeRole.Tax,  19m, ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "Ako",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("Ano",  SumTypeSide.Input, SumTypeRole.Base, 19m, [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28Ano",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28Ano", SumTypeSide.Input, SumTypeRole.Tax,  19m, ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "Ano",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        // 23 %
        T("bAo",  SumTypeSide.Input, SumTypeRole.Base, 23m, [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28bAo",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28bAo", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "bAo",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("bAko",  SumTypeSide.Input, SumTypeRole.Base, 23m, [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28bAko",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28bAko", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "bAko",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("bAno",  SumTypeSide.Input, SumTypeRole.Base, 23m, [],       ["C2"], null, SumTypeRegime.DeductionCorrection, true, "28bAno",  "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),
        T("28bAno", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["28"], ["C2"], null, SumTypeRegime.DeductionCorrection, true, "bAno",   "vstup-4a", "Tuzemský dobropis/ťarchopis od platiteľa § 53 – oprava odpočítanej dane"),

        // --- Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane (4b, NP) ---
        // 5 %
        T("NPaAo",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29aAo",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29aAo", SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPaAo",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("NPaAko",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29aAko",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29aAko", SumTypeSide.Input, SumTypeRole.Tax, 5m,  ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPaAko",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("NPaAno",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29aAno",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29aAno", SumTypeSide.Input, SumTypeRole.Tax, 5m,  ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPaAno",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        // 19 %
        T("NPAo",  SumTypeSide.Input, SumTypeRole.Base, 19m, [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29Ao",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29Ao",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPAo",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("NPAko",  SumTypeSide.Input, SumTypeRole.Base, 19m, [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29Ako",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29Ako",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPAko",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("NPAno",  SumTypeSide.Input, SumTypeRole.Base, 19m, [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29Ano",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29Ano",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPAno",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        // 23 %
        T("NPbAo",  SumTypeSide.Input, SumTypeRole.Base, 23m, [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29bAo",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29bAo", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPbAo",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("NPbAko",  SumTypeSide.Input, SumTypeRole.Base, 23m, [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29bAko",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29bAko", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPbAko",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("NPbAno",  SumTypeSide.Input, SumTypeRole.Base, 23m, [],       ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "29bAno",  "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),
        T("29bAno", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["29"], ["C2"], null, SumTypeRegime.DeductionBadDebt, true, "NPbAno",   "vstup-4b", "Opravný doklad § 25a / neuhradený záväzok § 53b – oprava odpočítanej dane"),

        // --- Tuzemská DF – časť na osobnú potrebu bez odpočtu ---
        T("YKV", SumTypeSide.Input, SumTypeRole.Base, 5m,  [], ["B2"], null, SumTypeRegime.PersonalUse, false, "KV05", "vstup-5",  "Tuzemská DF – časť na osobnú potrebu bez odpočtu (do KV B.2 celý základ a daň)"),
        T("KV05",SumTypeSide.Input, SumTypeRole.Tax,  5m,  [], ["B2"], null, SumTypeRegime.PersonalUse, false, "YKV",  "vstup-5",  "Tuzemská DF – časť na osobnú potrebu bez odpočtu (do KV B.2 celý základ a daň)"),
        // 19 %
        T("XKV", SumTypeSide.Input, SumTypeRole.Base, 19m, [], ["B2"], null, SumTypeRegime.PersonalUse, false, "KV19", "vstup-5",  "Tuzemská DF – časť na osobnú potrebu bez odpočtu (do KV B.2 celý základ a daň)"),
        T("KV19",SumTypeSide.Input, SumTypeRole.Tax,  19m, [], ["B2"], null, SumTypeRegime.PersonalUse, false, "XKV",  "vstup-5",  "Tuzemská DF – časť na osobnú potrebu bez odpočtu (do KV B.2 celý základ a daň)"),
        // 23 %
        T("KV",  SumTypeSide.Input, SumTypeRole.Base, 23m, [], ["B2"], null, SumTypeRegime.PersonalUse, false, "KV23", "vstup-5",  "Tuzemská DF – časť na osobnú potrebu bez odpočtu (do KV B.2 celý základ a daň)"),
        T("KV23",SumTypeSide.Input, SumTypeRole.Tax,  23m, [], ["B2"], null, SumTypeRegime.PersonalUse, false, "KV",   "vstup-5",  "Tuzemská DF – časť na osobnú potrebu bez odpočtu (do KV B.2 celý základ a daň)"),

        // --- Samozdanenie § 69 (7) – r. 09/10, KV B.1 ---
        T("09a", SumTypeSide.Input, SumTypeRole.Base, 5m,  ["09a"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "10a",  "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("10a", SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["10a"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "09a",  "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("aB",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [], ["B1"], null, SumTypeRegime.SelfAssessment, false, "18aB", "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("18aB",SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["18a"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "aB",   "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        // 19 %
        T("09",  SumTypeSide.Input, SumTypeRole.Base, 19m, ["09"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "10",  "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("10",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["10"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "09",  "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("B",   SumTypeSide.Input, SumTypeRole.Base, 19m, [], ["B1"], null, SumTypeRegime.SelfAssessment, false, "18B", "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("18B", SumTypeSide.Input, SumTypeRole.Tax,  19m, ["18"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "B",   "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        // 23 %
        T("09b", SumTypeSide.Input, SumTypeRole.Base, 23m, ["09b"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "10b", "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("10b", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["10b"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "09b", "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("bB",  SumTypeSide.Input, SumTypeRole.Base, 23m, [], ["B1"], null, SumTypeRegime.SelfAssessment, false, "19bB", "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),
        T("19bB",SumTypeSide.Input, SumTypeRole.Tax,  23m, ["19"], ["B1"], null, SumTypeRegime.SelfAssessment, false, "bB",  "vstup-7", "Samozdanenie § 69 – tuzemský prenos daňovej povinnosti (ods. 12: šrot, odpad, stavebné práce, mobily…), služba / tovar s montážou od zahraničného dodávateľa (ods. 2 a 3) – r. 09/10, KV B.1"),

        // --- Dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti (10) ---
        // 5 %
        T("2409a", SumTypeSide.Input, SumTypeRole.Base, 5m,  ["24"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "2510a", "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("2510a", SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["25"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "2409a", "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("aBo",   SumTypeSide.Input, SumTypeRole.Base, 5m,  [],       ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "28aBo",  "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("28aBo", SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["28"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "aBo",   "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        // 19 %
        T("2409",  SumTypeSide.Input, SumTypeRole.Base, 19m, ["24"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "2510", "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("2510",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["25"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "2409", "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("Bo",    SumTypeSide.Input, SumTypeRole.Base, 19m, [],       ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "28Bo",  "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("28Bo",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["28"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "Bo",   "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        // 23 %
        T("2409b", SumTypeSide.Input, SumTypeRole.Base, 23m, ["24"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "2510b", "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("2510b", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["25"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "2409b", "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("bBo",   SumTypeSide.Input, SumTypeRole.Base, 23m, [],       ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "28bBo",  "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),
        T("28bBo", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["28"], ["C2"], null, SumTypeRegime.SelfAssessmentCorrection, true, "bBo",   "vstup-10", "Tuzemský dobropis/ťarchopis § 53 pri tuzemskom prenose daňovej povinnosti"),

        // --- Nadobudnutie tovaru z EÚ – samozdanenie § 11 (11) ---
        // 5 %
        T("05a", SumTypeSide.Input, SumTypeRole.Base, 5m,  ["05a"], ["B1"], null, SumTypeRegime.Acquisition, false, "06a", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("06a", SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["06a"], ["B1"], null, SumTypeRegime.Acquisition, false, "05a", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("aC",  SumTypeSide.Input, SumTypeRole.Base, 5m,  [], ["B1"], null, SumTypeRegime.Acquisition, false, "18aC", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("18aC",SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["18a"], ["B1"], null, SumTypeRegime.Acquisition, false, "aC", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        // 19 %
        T("05",  SumTypeSide.Input, SumTypeRole.Base, 19m, ["05"], ["B1"], null, SumTypeRegime.Acquisition, false, "06", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("06",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["06"], ["B1"], null, SumTypeRegime.Acquisition, false, "05", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("C",   SumTypeSide.Input, SumTypeRole.Base, 19m, [], ["B1"], null, SumTypeRegime.Acquisition, false, "18C", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("18C", SumTypeSide.Input, SumTypeRole.Tax,  19m, ["18"], ["B1"], null, SumTypeRegime.Acquisition, false, "C", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        // 23 %
        T("07",  SumTypeSide.Input, SumTypeRole.Base, 23m, ["07"], ["B1"], null, SumTypeRegime.Acquisition, false, "08", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("08",  SumTypeSide.Input, SumTypeRole.Tax,  23m, ["08"], ["B1"], null, SumTypeRegime.Acquisition, false, "07", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("bC",  SumTypeSide.Input, SumTypeRole.Base, 23m, [], ["B1"], null, SumTypeRegime.Acquisition, false, "19bC", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),
        T("19bC",SumTypeSide.Input, SumTypeRole.Tax,  23m, ["19"], ["B1"], null, SumTypeRegime.Acquisition, false, "bC", "vstup-11", "Nadobudnutie tovaru z EÚ § 11 – samozdanenie"),

        // --- Odpočet od colného dokladu (JCD) pri dovoze (17) ---
        // 5 %
        T("aD", SumTypeSide.Input, SumTypeRole.Base, 5m,  [],           [], null, SumTypeRegime.ImportCustoms, false, "18aD", "vstup-17", "Colný doklad (JCD) pri dovoze – odpočet DPH"),
        T("18aD",SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["18a", "22a"], [], null, SumTypeRegime.ImportCustoms, false, "aD",  "vstup-17", "Colný doklad (JCD) pri dovoze – odpočet DPH"),
        // 19 %
        T("D",   SumTypeSide.Input, SumTypeRole.Base, 19m, [],           [], null, SumTypeRegime.ImportCustoms, false, "18D", "vstup-17", "Colný doklad (JCD) pri dovoze – odpočet DPH"),
        T("18D", SumTypeSide.Input, SumTypeRole.Tax,  19m, ["18", "22"],   [], null, SumTypeRegime.ImportCustoms, false, "D",   "vstup-17", "Colný doklad (JCD) pri dovoze – odpočet DPH"),
        // 23 %
        T("bD",  SumTypeSide.Input, SumTypeRole.Base, 23m, [],           [], null, SumTypeRegime.ImportCustoms, false, "19bD", "vstup-17", "Colný doklad (JCD) pri dovoze – odpočet DPH"),
        T("19bD",SumTypeSide.Input, SumTypeRole.Tax,  23m, ["19", "23"],   [], null, SumTypeRegime.ImportCustoms, false, "bD",  "vstup-17", "Colný doklad (JCD) pri dovoze – odpočet DPH"),

        // --- Trojstranný obchod – prvý odberateľ (18) ---
        T("Todf", SumTypeSide.Input, SumTypeRole.Base, 0m, [], [], null, SumTypeRegime.TriangularFirstCustomer, false, null, "vstup-18", "Trojstranný obchod § 45 – prvý odberateľ (DF)"),

        // --- Trojstranný obchod – druhý odberateľ – samozdanenie (19) ---
        T("11a", SumTypeSide.Input, SumTypeRole.Base, 5m,  ["11a"], ["B1"], null, SumTypeRegime.TriangularSecondCustomer, false, "12a", "vstup-19", "Trojstranný obchod § 45 – druhý odberateľ – samozdanenie"),
        T("12a", SumTypeSide.Input, SumTypeRole.Tax,  5m,  ["12a"], ["B1"], null, SumTypeRegime.TriangularSecondCustomer, false, "11a", "vstup-19", "Trojstranný obchod § 45 – druhý odberateľ – samozdanenie"),
        T("11",  SumTypeSide.Input, SumTypeRole.Base, 19m, ["11"], ["B1"], null, SumTypeRegime.TriangularSecondCustomer, false, "12", "vstup-19", "Trojstranný obchod § 45 – druhý odberateľ – samozdanenie"),
        T("12",  SumTypeSide.Input, SumTypeRole.Tax,  19m, ["12"], ["B1"], null, SumTypeRegime.TriangularSecondCustomer, false, "11", "vstup-19", "Trojstranný obchod § 45 – druhý odberateľ – samozdanenie"),
        T("11b", SumTypeSide.Input, SumTypeRole.Base, 23m, ["11b"], ["B1"], null, SumTypeRegime.TriangularSecondCustomer, false, "12b", "vstup-19", "Trojstranný obchod § 45 – druhý odberateľ – samozdanenie"),
        T("12b", SumTypeSide.Input, SumTypeRole.Tax,  23m, ["12b"], ["B1"], null, SumTypeRegime.TriangularSecondCustomer, false, "11b", "vstup-19", "Trojstranný obchod § 45 – druhý odberateľ – samozdanenie"),

        // --- OSS § 68b – DPH štátu spotreby; sadzba v hlavičke dokladu ---
        T("OSSXzd", SumTypeSide.Output, SumTypeRole.Base, null, [], [], null, SumTypeRegime.Oss, false, "OSSXd", "vzorka OSS",
          "OSS § 68b – dodanie občanovi do iného členského štátu, DPH štátu spotreby (sadzba v hlavičke dokladu, pole 21) – mimo DP, KV aj SV"),
        T("OSSXd", SumTypeSide.Output, SumTypeRole.Tax, null, [], [], null, SumTypeRegime.Oss, false, "OSSXzd", "vzorka OSS",
          "OSS § 68b – DPH štátu spotreby – mimo DP, KV aj SV"),

        // --- Súhrnné (nedaňové) hodnoty ---
        T("S", SumTypeSide.Any, SumTypeRole.Total, null, [], [], null, SumTypeRegime.None, false, null, "hárok EUD", "Suma spolu dokladu (pohľadávka/záväzok) – nedaňový riadok"),
        T("P", SumTypeSide.Any, SumTypeRole.Advance, null, [], [], null, SumTypeRegime.None, false, null, "hárok EUD", "Zápočet preddavku (vyúčtovanie preddavku) – nedaňový riadok")
    ];

    /// <summary>
    /// Static initializers run in the order they appear in the class, so `All` is already filled
    /// when this line runs. If this field were moved above `All`, `ToDictionary` would get a null
    /// source and the type initializer would fail. `ToDictionary` throws on a repeated key. So
    /// adding a row whose code exactly repeats an existing one, for example a second "01", breaks
    /// the whole class on first use rather than only that lookup. Ordinal comparison means "aA" and
    /// "AA" are different keys here. This exact index is the one `Find` tries first.
    /// </summary>
    private static readonly Dictionary<string, SumType> ByCode =
        All.ToDictionary(t => t.Code, StringComparer.Ordinal);

    /// <summary>
    /// Declared after both `All` and `ByCode`, so `BuildIgnoreCase` reads a filled `All`. A helper
    /// method is used instead of `ToDictionary` because the case-insensitive comparer can make two
    /// different exact codes collide. `ToDictionary` would throw on such a collision, while the
    /// helper keeps one entry and goes on.
    /// </summary>
    private static readonly Dictionary<string, SumType> ByCodeIgnoreCase = BuildIgnoreCase();

    /// <summary>
    /// Builds the fallback index used by `Find` when the exact lookup misses. It goes through `All`
    /// from first row to last and uses `TryAdd`. If two codes differ only in letter case, the row
    /// that comes earlier in `All` owns the shared key and the later one is skipped without an
    /// error. That later row is still reachable by its exact spelling through `ByCode`, because
    /// `Find` checks the exact index first.
    /// </summary>
    private static Dictionary<string, SumType> BuildIgnoreCase()
    {
        // `OrdinalIgnoreCase` compares the codes character by character with case folded and
        // ignores culture. For example, "18aa", "18AA" and "18aA" all map to one key here, and
        // that key resolves to the row "18aA".
        var dict = new Dictionary<string, SumType>(StringComparer.OrdinalIgnoreCase);
        // The loop order is the order of `All`, and that decides which row wins a case-only
        // collision. Reordering rows in the table can therefore change what a wrongly cased lookup
        // returns, even when no code is added or removed.
        foreach (var t in All)
            dict.TryAdd(t.Code, t);
        // The returned dictionary is stored once in a static readonly field and is not modified
        // afterwards in this class.
        return dict;
    }

    /// <summary>Sum typy použiteľné v zápise dokladu danej strany.</summary>
    public static IEnumerable<SumType> ForSide(SumTypeSide side) => All.Where(t => t.AppliesTo(side));

    /// <summary>
    /// Vyhľadá sum typ podľa kódu (najprv presne, potom bez ohľadu na veľkosť písmen),
    /// voliteľne v kontexte strany (<paramref name="side"/>).
    /// </summary>
    public static SumType? Find(string? code, SumTypeSide? side = null)
    {
        // Null, empty and whitespace-only input all return null before any lookup. This matters
        // because `Dictionary.TryGetValue` throws `ArgumentNullException` on a null key. For
        // example, `Find(null)`, `Find("")` and `Find("   ")` all give null, and `IsKnown` then
        // reports false for them.
        if (string.IsNullOrWhiteSpace(code))
            return null;
        // Only leading and trailing whitespace is removed, so " 01 " becomes "01" and matches.
        // Inner spaces are kept, so "0 1" still finds nothing.
        var trimmed = code.Trim();
        // Two-step lookup with a shared `out` variable. The exact, case-sensitive index is tried
        // first, and only on a miss is the case-folded index tried, which writes into the same
        // `t`. Example: "18aA" hits in the first step. "18aa" misses the exact index, hits the
        // case-insensitive one and returns the "18aA" row. "xyz" misses both and returns null.
        // Because the exact step comes first, correctly cased input always gets its own row, even
        // if a case-only twin held the shared key in the fallback index.
        if (!ByCode.TryGetValue(trimmed, out var t) && !ByCodeIgnoreCase.TryGetValue(trimmed, out t))
            return null;
        // With no side given, the matched entry is returned as is, which is how `IsKnown` checks
        // codes without regard to side. With a side given, the entry is returned only when its
        // `AppliesTo` accepts that side; otherwise the result is null, the same as an unknown
        // code. So a caller cannot tell "no such code" apart from "code exists but not for this
        // side" from the return value alone. The rule deciding which sides an entry accepts lies
        // in `SumType.AppliesTo`, not here.
        return side.HasValue && !t.AppliesTo(side.Value) ? null : t;
    }

    /// <summary>Pravda, ak je kód známy (bez ohľadu na stranu).</summary>
    public static bool IsKnown(string? code) => Find(code) is not null;
}
