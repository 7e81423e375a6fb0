/*
 * Record of one posting line with account, debit, credit and text.
 */
namespace Briremex.Api.Features.Assets;

public sealed record DisposalLine(string Account, decimal Debit, decimal Credit, string Text);
