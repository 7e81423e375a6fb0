namespace Briremex.Api.Features.Import;

/// <summary>Výsledek parsování celého souboru EUD (může obsahovat více dokladů).</summary>
public sealed class EudFile
{
    /// <summary>Detekované kódování vstupu.</summary>
    public required string Encoding { get; init; }

    /// <summary>Soubor začínal byte order markem.</summary>
    public bool HadBom { get; init; }

    public int LineCount { get; init; }

    /// <summary>Rozpad řádkových konců v souboru.</summary>
    public EudLineEndings LineEndings { get; init; } = new(0, 0, 0, 0);

    public List<EudBlock> Blocks { get; } = [];
    public List<EudIssue> Issues { get; } = [];

    /// <summary>Všechny platné doklady napříč bloky.</summary>
    public IEnumerable<EudDocument> Documents =>
        Blocks.Where(b => !b.Skipped).SelectMany(b => b.Documents);

    /// <summary>Všechny problémy včetně problémů dokladů.</summary>
    public IEnumerable<EudIssue> AllIssues =>
        Issues.Concat(Documents.SelectMany(d => d.Issues));

    /// <summary>
    /// Error issues on documents in skipped blocks do not count here, because AllIssues reaches
    /// document issues only through Documents. File-level Issues always count.
    /// </summary>
    public bool HasErrors => AllIssues.Any(i => i.Severity == EudIssueSeverity.Error);
}

/// <summary>Počet konců řádků CR LF / CR CR LF / LF / CR v souboru.</summary>
public sealed record EudLineEndings(int CrLf, int CrCrLf, int Lf, int Cr);

public sealed record EudIssue(
    EudIssueSeverity Severity,
    string Code,
    string Message,
    int? LineNo = null,
    string? Document = null);

public sealed record EudSender(string Name, string Ico, string Street, string Zip, string City);

/// <summary>Jeden datový blok souboru.</summary>
public sealed class EudBlock
{
    public required string DataType { get; init; }

    /// <summary>Blok, který import nezpracovává; jeho doklady se do <see cref="EudFile.Documents"/>
    /// nezapočítávají.</summary>
    public bool Skipped { get; init; }

    public int LineNo { get; init; }
    public EudSender? Sender { get; init; }
    public List<EudDocument> Documents { get; } = [];
    public int SkippedLines { get; set; }
}

public sealed class EudDocument
{
    public EudDocument(int lineNo, EudHeader header, List<EudIssue> issues)
    {
        LineNo = lineNo;
        Header = header;
        PostingLines = [];
        Payments = [];
        Deductions = [];
        Issues = issues;
    }

    public int LineNo { get; }
    public EudHeader Header { get; }
    public List<EudPostingLine> PostingLines { get; }
    public List<EudPaymentLine> Payments { get; }
    public List<EudPaymentLine> Deductions { get; }
    public List<EudIssue> Issues { get; }

    public string? Number => Header.InternalNumber;

    public EudDocumentKind? Kind => EudDocumentTypes.Find(Header.DocumentTypeCode);

    public bool HasErrors => Issues.Any(i => i.Severity == EudIssueSeverity.Error);

    /// <summary>
    /// A line with both accounts set adds to both totals, and a line with neither adds to neither.
    /// </summary>
    public decimal DebitTotal => PostingLines.Where(l => l.DebitAccount is not null).Sum(l => l.AmountDomestic);
    public decimal CreditTotal => PostingLines.Where(l => l.CreditAccount is not null).Sum(l => l.AmountDomestic);
    /// <summary>
    /// This is an exact decimal comparison with no rounding tolerance. A document with no posting
    /// lines counts as balanced (0 == 0).
    /// </summary>
    public bool IsBalanced => DebitTotal == CreditTotal;

    /// <summary>Celkem dokladu z řádků typu S. U přijatých dokladů se znaménko
    /// obrací, aby šlo srovnávat s <see cref="EudHeader.TotalDomestic"/>.</summary>
    public decimal TotalFromLines
    {
        get
        {
            var value = PostingLines
                .Where(l => l.SumTypeCode == "S")
                .Sum(l => l.SignedAmount);

            // A type code that EudDocumentTypes cannot resolve gives a null Kind, so the sum keeps
            // its sign. Example: S lines summing to -1200 on a received document give 1200.
            return Kind is { IsReceived: true } ? -value : value;
        }
    }
}
