namespace Briremex.Api.Features;

/// <summary>Druh dimenzie SZČP: stredisko, zákazka, činnosť alebo pracovník.</summary>
public enum SzcpKind { CostCenter, Project, Activity, Employee }
