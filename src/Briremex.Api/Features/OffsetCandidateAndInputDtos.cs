using System.ComponentModel.DataAnnotations;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>One open item available for offsetting (a receivable or payable of the selected partner).</summary>
public record OffsetCandidateDto(
    Guid DocumentId, DocumentType Type, string Number, OffsetSide Side, DocumentStatus Status,
    DateOnly IssueDate, DateOnly? DueDate, string VariableSymbol,
    decimal Total, decimal Paid, decimal Outstanding);

/// <summary>Open items of one partner, split into what they owe us (receivables) and what we owe them (payables).</summary>
public record OffsetCandidatesDto(
    Guid PartnerId, string PartnerName,
    List<OffsetCandidateDto> Receivables, List<OffsetCandidateDto> Payables,
    decimal ReceivablesTotal, decimal PayablesTotal);

/// <summary>A single offset line — which open item and how much of it to settle.</summary>
public record OffsetLineInput(Guid DocumentId, decimal? Amount = null);

/// <summary>A new offsetting (Dohoda o zápočtu pohledávek a závazků) — §34/1 ZÚ.</summary>
public record OffsetAgreementInput(DateOnly Date, Guid PartnerId, List<OffsetLineInput> Lines, string? Note = null, string? Number = null);
