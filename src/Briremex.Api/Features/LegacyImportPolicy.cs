using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Politika importu zo servera: cesta nikdy nepochádza z prehliadača – klient volí len názov
/// súboru v povolenom adresári servera (<c>Import:AllowedRoot</c>). Zoznam aj čítanie idú len
/// z tohto adresára. Nahrávací prenos súboru z prehliadača patrí do neskorších fáz.
/// </summary>
public sealed class ImportOptions
{
    /// <summary>
    /// Povolený adresár na serveri. Prázdny = import zo servera vypnutý.
    /// </summary>
    public string? AllowedRoot { get; set; }

    /// <summary>
    /// A whitespace-only root counts as disabled. RootOf relies on this being checked first.
    /// </summary>
    public bool Enabled => !string.IsNullOrWhiteSpace(AllowedRoot);
}

/// <summary>Súbor pre importér: vzdialený názov (relatívne, lomky) + veľkosť + čas.</summary>
public record LegacyImportSourceDto(string Path, long Size, DateTime ModifiedAt);

/// <summary>
/// Výsledok zoznamu: <c>Enabled</c> = je nastavený povolený adresár; <c>CompanyEnabled</c> = import
/// povolený pre firmu; <c>ReaderAvailable</c> = čítačka MDB je k dispozícii; <c>CanImport</c> = import
/// je možné spustiť.
/// </summary>
public record LegacyImportSourcesResult(
    bool Enabled,
    bool CompanyEnabled,
    bool ReaderAvailable,
    bool CanImport,
    List<LegacyImportSourceDto> Files);

public static class LegacyImportPolicy
{
    public static readonly string[] AllowedExtensions = [".mdb", ".accdb"];

    /// <summary>Zoznam sa na formulári nemá prehnať – realita sú desiatky, nie tisíce súborov.</summary>
    public const int MaxListed = 200;

    /// <summary>
    /// Windows and macOS file systems are usually case-insensitive, so a root spelled in a
    /// different case must still match. Elsewhere an exact ordinal match is required.
    /// </summary>
    private static readonly StringComparison PathComparison =
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

    /// <summary>
    /// Vzdialený názov (relatívne, lomky) → overená absolútna cesta v povolenom adresári.
    /// Prázdny vstup, pripojovací reťazec („=“, „;“), vypnutý import, neplatná cesta, cesta mimo
    /// adresára (absolútna cesta, „..“), nepovolená prípona (vrátane „názov.mdb.txt“), chýbajúci
    /// súbor a odkaz mimo povoleného adresára sa zamietnu 400.
    /// </summary>
    public static string ResolvePath(ImportOptions options, string? input)
    {
        var trimmed = input?.Trim() ?? "";
        if (trimmed.Length == 0)
            throw ApiException.BadRequest(
                "Vyberte databázu zo zoznamu súborov v povolenom adresári servera.",
                "import_path_required");
        // A connection-string-looking input is refused before the enabled check, so it gets this
        // specific error even when import is off.
        if (trimmed.Contains('=') || trimmed.Contains(';'))
            throw ApiException.BadRequest(
                "Pripojovací reťazec sa neprijíma: import číta len súbory .mdb z adresára servera povoleného v Import:AllowedRoot.",
                "import_connection_string_rejected");
        if (!options.Enabled)
            throw ApiException.BadRequest(
                "Import zo servera je vypnutý – správca servera musí nastaviť Import:AllowedRoot (adresár s databázami referenčného programu).",
                "import_disabled");

        var root = RootOf(options);
        string full;
        try
        {
            // Combine returns an absolute input unchanged, and GetFullPath collapses "..". Both
            // escapes therefore surface as a path outside the root in the check below.
            full = Path.GetFullPath(Path.Combine(root, trimmed));
        }
        catch (Exception e) when (e is ArgumentException or PathTooLongException or NotSupportedException)
        {
            throw ApiException.BadRequest("Neplatná cesta k súboru.", "import_path_not_allowed");
        }
        if (!IsInside(full, root))
            throw ApiException.BadRequest(
                "Súbor musí byť v povolenom adresári servera (Import:AllowedRoot); absolútne cesty a „..“ sa neprijímajú.",
                "import_path_not_allowed");
        // GetExtension returns only the last extension, so "name.mdb.txt" yields ".txt" and is
        // refused.
        var extension = Path.GetExtension(full);
        if (!AllowedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            throw ApiException.BadRequest(
                "Import číta len databázy Access (.mdb, .accdb).",
                "import_unsupported_file");
        // File.Exists is false for directories, so a folder name ending in ".mdb" is refused here.
        if (!File.Exists(full))
            throw ApiException.BadRequest(
                "Súbor sa v povolenom adresári nenašiel.",
                "import_file_not_found");
        // Odkaz (symlink, reparse point) sa preloží na skutočný cieľ a ten musí tiež ležať
        // v povolenom adresári.
        if (!IsInside(FinalTarget(full), root))
            throw ApiException.BadRequest(
                "Súbor je symbolický odkaz mimo povoleného adresára servera.",
                "import_path_not_allowed");
        return full;
    }

    /// <summary>Povolené <c>.mdb/.accdb</c> pod koreňom (rekurzívne do 3 úrovní, odkazy mimo koreňa sa preskočia).</summary>
    public static List<LegacyImportSourceDto> ListSources(ImportOptions options)
    {
        var list = new List<LegacyImportSourceDto>();
        if (!options.Enabled)
            return list;
        var root = RootOf(options);
        if (!Directory.Exists(root))
            return list;
        // Inaccessible subdirectories are skipped instead of throwing. Hidden and system files
        // never appear.
        var opts = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            MaxRecursionDepth = 3,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.Hidden | FileAttributes.System
        };
        // Sorting before the MaxListed cut keeps the same 200 files listed on every call. It reads
        // the whole enumeration first.
        foreach (var file in new DirectoryInfo(root).EnumerateFiles("*", opts)
                     .OrderBy(static f => f.FullName, StringComparer.Ordinal))
        {
            if (!AllowedExtensions.Contains(file.Extension, StringComparer.OrdinalIgnoreCase))
                continue;
            if (!IsInside(FinalTarget(file.FullName), root))
                continue;
            list.Add(new LegacyImportSourceDto(
                RelativeName(root, file.FullName),
                file.Length,
                file.LastWriteTimeUtc));
            // Files past the limit are not listed, but ResolvePath still accepts them by name.
            if (list.Count >= MaxListed)
                break;
        }
        return list;
    }

    /// <summary>Vzdialený názov (relatívne, lomky) pre súbor – reprezentácia, ktorá ide na klienta.</summary>
    public static string RelativeName(ImportOptions options, string fullPath) =>
        RelativeName(RootOf(options), fullPath);

    /// <summary>
    /// Names use '/', which Windows path APIs also accept when they come back to ResolvePath.
    /// </summary>
    private static string RelativeName(string root, string fullPath) =>
        Path.GetRelativePath(root, fullPath).Replace('\\', '/');

    /// <summary>Absolútny povolený adresár s jedným koncovým oddeľovačom.</summary>
    private static string RootOf(ImportOptions options) =>
        Path.GetFullPath(options.AllowedRoot!.Trim()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
        + Path.DirectorySeparatorChar;

    /// <summary>
    /// The root always ends in one separator, so a sibling such as "data2" never passes for "data",
    /// and the root itself never counts as inside.
    /// </summary>
    private static bool IsInside(string fullPath, string rootWithSeparator) =>
        fullPath.StartsWith(rootWithSeparator, PathComparison);

    /// <summary>
    /// Skutočný súbor za prípadným odkazom (symlink / reparse point). Ak odkaz nejde preložiť
    /// (chyba vstupu/výstupu alebo prístupu), vráti sa pôvodná cesta.
    /// </summary>
    private static string FinalTarget(string fullPath)
    {
        try
        {
            // ResolveLinkTarget returns null for a plain file, and then the path is kept. A link
            // that cannot be resolved is judged by its own location.
            return new FileInfo(fullPath).ResolveLinkTarget(returnFinalTarget: true)?.FullName ?? fullPath;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return fullPath;
        }
    }
}

/// <summary>
/// Otvára MDB cez Microsoft ACE OLEDB, len na Windows. Pripojovací reťazec sa skladá
/// z cesty overenej cez <see cref="LegacyImportPolicy"/>.
/// </summary>
public sealed class OleDbLegacySourceFactory : ILegacySourceFactory
{
    public bool IsAvailable => OperatingSystem.IsWindows();

    public System.Data.Common.DbConnection Open(string fullPath)
    {
        if (!OperatingSystem.IsWindows())
            throw ApiException.Conflict(
                "Čítanie .mdb vyžaduje Windows s Microsoft ACE OLEDB; čítačka pre Linux a nahratie súboru z prehliadača sa pripravujú (kontrakt K10).",
                "mdb_reader_unavailable");
        return OpenOleDb(fullPath);
    }

    /// <summary>
    /// OLE DB calls live here so that only the IsWindows-guarded path in Open reaches them.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static System.Data.Common.DbConnection OpenOleDb(string fullPath)
    {
        var builder = new System.Data.OleDb.OleDbConnectionStringBuilder
        {
            Provider = "Microsoft.ACE.OLEDB.16.0",
            DataSource = fullPath
        };
        // Opens the database read-only.
        builder["Mode"] = "Read";
        var cs = builder.ConnectionString;
        var connection = new System.Data.OleDb.OleDbConnection(cs);
        try
        {
            connection.Open();
        }
        catch (Exception e)
        {
            // The connection is disposed on failure, so nothing stays half-open. On success the
            // caller owns and must dispose it.
            connection.Dispose();
            throw ApiException.BadRequest("Nepodarilo sa otvoriť databázu MDB: " + e.Message, "import_open_failed");
        }
        return connection;
    }
}
