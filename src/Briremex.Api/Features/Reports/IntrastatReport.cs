namespace Briremex.Api.Features.Reports;

/// <summary>Parameter vun enger Intrastat-Ufro: Joer, Mount, Richtung.</summary>
public sealed record IntrastatQuery(int Year, int Month, string Direction);

/// <summary>Eng Codebezeechnung: Code an Numm.</summary>
public sealed record IntrastatCode(string Code, string Name);

/// <summary>Codelëschten: Transaktiounsaart, Liwwerbedéngungen, Transportaart.</summary>
public sealed record IntrastatCodes(
    System.Collections.Generic.List<IntrastatCode> TransactionKinds,
    System.Collections.Generic.List<IntrastatCode> DeliveryTerms,
    System.Collections.Generic.List<IntrastatCode> TransportModes);

/// <summary>Eng Zeil vum Intrastat-Bericht.</summary>
public sealed record IntrastatRow(
    string Key,
    string CnCode,
    string? Description,
    string PartnerCountry,
    string OriginCountry,
    string TransactionKind,
    string? DeliveryTerms,
    int? TransportMode,
    string? PartnerVatId,
    decimal InvoicedValue,
    decimal StatisticalValue,
    decimal NetWeightKg,
    decimal? SupplementaryQuantity,
    string? SupplementaryUnit,
    int Lines,
    int Documents);
