namespace Briremex.Api.Features.Sync;

/// <summary>Aktywna lease offline: id + wygaśnięcie + ostatnia sekwencja.</summary>
public sealed record OfflineLeaseDto(Guid LeaseId, DateTime ExpiresAt, long LastSeq);
