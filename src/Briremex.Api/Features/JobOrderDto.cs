using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

// --- DTOs ---

public record JobOrderDto(
	Guid Id, int Year, int Sequence, string Number,
	DateOnly ReceivedAt, DateOnly? PromisedAt,
	Guid PartnerId, string PartnerName, string ContactName, string ContactPhone,
	string SubjectDescription, string SerialNumber, string Defect,
	JobOrderStatus Status, string Resolution,
	DateOnly? CompletedAt, DateOnly? IssuedAt, decimal? EstimatedPrice,
	Guid? InvoiceId, string InvoiceNumber, bool IsInvoiced, Guid? CashDocumentId,
	string Note,
	decimal TotalNet, decimal TotalVat, decimal TotalGross,
	int LineCount, bool IsOverdue, int? DaysLeft,
	DateTime CreatedAt, DateTime UpdatedAt,
	List<JobOrderLineDto> Lines,
	List<Documents.VatLineDto> VatSummary);
