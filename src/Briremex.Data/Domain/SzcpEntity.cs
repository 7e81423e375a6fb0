namespace Briremex.Api.Domain;

/// <summary>Spoločný základ dimenzií SZČP (stredisko, zákazka, činnosť, pracovník): kód, názov, poznámka a aktivita.</summary>
public abstract class SzcpEntity : CompanyEntity
{
    /// <summary>
    /// Every subclass inherits these four columns. Whether Code is unique depends on each table's
    /// own index.
    /// </summary>
    public string Code { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = "";
    public string? Note { get; set; }
}
