namespace Briremex.Api.Features.SingleEntry;

/// <summary>Náhľad uzávierky pokladnice k dňu <see cref="To"/> s doloženým koncoročným prepočtom valút.</summary>
public sealed record CashFxPreviewInput(Guid RegisterId, DateOnly To, RegisterFxInput? Fx);

/// <summary>Uzavretie obdobia <see cref="From"/>–<see cref="To"/> jednej pokladnice; <see cref="PreviewRevision"/>
/// je odtlačok náhľadu, z ktorého používateľ uzatvára.</summary>
public sealed record CashCloseInput(Guid RegisterId, DateOnly From, DateOnly To, string PreviewRevision,
    string? Note, RegisterFxInput? Fx);

/// <summary>Identifikátor vytvoreného záznamu.</summary>
public sealed record Id<T>(T id);
