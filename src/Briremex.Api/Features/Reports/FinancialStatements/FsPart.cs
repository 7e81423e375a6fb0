namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>Časť výkazu: aktíva a pasíva súvahy, výkaz ziskov a strát.</summary>
public enum FsPart { Assets, Liabilities, Income }

/// <summary>Vzor účtovnej závierky: Úč POD (malá a veľká ÚJ) alebo Úč MÚJ (mikro ÚJ).</summary>
public enum StatementSet { POD, MUJ }
