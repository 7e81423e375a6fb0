namespace Briremex.Api.Features.Reports;

/// <summary>Otvorené pohľadávkové riziko dodávateľa v KAUZISe (nezávislý read-only výpočet).</summary>
public record KauzisExposureReport(DateOnly From, DateOnly? SourceAsOf, bool Complete,
    List<KauzisPartnerExposure> Partners);
