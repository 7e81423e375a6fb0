/*
 * Immutable result holding a paid count, a decimal total and a list of PayFailure entries.
 */
namespace Briremex.Api.Features;

public record PayDocumentsResultDto(int Paid, decimal Total, List<PayFailure> Failed);
