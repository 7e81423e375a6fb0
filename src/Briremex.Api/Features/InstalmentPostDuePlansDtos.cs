using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Briremex.Api.Features;

/// <summary>
/// Wynik masowej operacji "Księguj należne raty" w jednym wywołaniu
/// (cron nightly lub UI master-admina). Tenant-scoped (resolve'owany po Host
/// header). <paramref name="Posted"/> to łączna liczba rat
/// zaksięgowanych we wszystkich planach — UI może pokazać toast "Zaksięgowano N rat".
/// <paramref name="Plans"/> to per-plan breakdown dla raportu w UI (który plan
/// dostał ile, jakie IDs faktur).
/// </summary>
public record InstalmentPostDueAllResult(
    int Posted,
    List<InstalmentPostDuePlan> Plans
);
