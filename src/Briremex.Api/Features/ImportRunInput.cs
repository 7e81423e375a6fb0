namespace Briremex.Api.Features;

/// <summary>
/// Holds a path and five import flags, each true unless the caller passes false.
/// </summary>
public record ImportRunInput(
    string Path,
    bool ImportPartners = true,
    bool ImportAccounts = true,
    bool ImportInvoices = true,
    bool ImportStock = true,
    bool ImportAssets = true);
