/*
 * Drives the HTTP API end to end through the shared fixture's test server. Each test first calls
 * CompanyAsync, which signs in as the seeded administrator and creates a fresh company, so
 * vehicles, trips, rate periods, order numbers and contracts of one test are kept apart from the
 * others. Small builders turn a few arguments into anonymous request bodies, and Json asserts the
 * status code before parsing the response. Trip and contract data are dated in the previous year,
 * while travel orders use the current year so that the two periods SetRatesAsync installs are the
 * ones in force. The contract tests turn payroll on for their company and check versioning,
 * optimistic concurrency and validation.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Travel;

/// <summary>Vehicles and the trip log, trip closings, travel orders with their rate periods, payroll contracts —
/// each test in a company of its own.</summary>
[Collection("api")]
public sealed class TravelTests(ApiFixture api)
{
    /// <summary>
    /// Read once when the class is first used. Travel orders are built from it so they fall inside
    /// this year's periods set by SetRatesAsync, and trips and contracts use Y − 1.
    /// </summary>
    private static readonly int Y = DateTime.Today.Year;

    /// <summary>
    /// Returns a client that is already signed in and bound to a brand-new company. The bearer
    /// token has to be set before the company is created, and the new company's id then goes into
    /// X-Company-Id for every later request. The payroll argument sets payrollEnabled, which the
    /// contract endpoints require.
    /// </summary>
    private async Task<HttpClient> CompanyAsync(bool payroll = false)
    {
        var c = api.Factory.CreateClient();
        var login = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        login.EnsureSuccessStatusCode();
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The name gets the first six hex digits of a new GUID, so each call creates a differently
        // named company. The identifier and address fields are sent empty, which the success check
        // shows is accepted for a company that is not a VAT payer.
        var co = await c.PostAsJsonAsync("/api/companies", new
        {
            name = "Cesty " + Guid.NewGuid().ToString("N")[..6], ico = "", dic = "", icDph = "", street = "", city = "", zip = "",
            country = "SK", iban = "", isVatPayer = false, payrollEnabled = payroll,
        });
        co.EnsureSuccessStatusCode();
        c.DefaultRequestHeaders.Add("X-Company-Id", (await co.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString());
        return c;
    }

    /// <summary>
    /// Checks the status before parsing, so a failure message shows the numeric code followed by
    /// the raw body. An empty body yields a default JsonElement (ValueKind Undefined) instead of a
    /// parse error.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage r, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == expected, $"{(int)r.StatusCode}: {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Sends the plate exactly as written so that the server's normalisation can be tested.
    /// odometer and bodyCode are the two fields the validation test deliberately breaks.
    /// </summary>
    private static object Vehicle(string plate, decimal odometer = 10000, string? bodyCode = null) => new
    {
        plate, brand = "Škoda", model = "Octavia", fuelType = "Diesel", consumptionPer100Km = 5.5m, isCompanyCar = true,
        driverName = "Ján Novák", odometerStart = odometer, isActive = true, note = "", bodyCode,
    };

    /// <summary>
    /// Leaving odometerStart null lets the server continue from the vehicle's last reading.
    /// odometerEnd is always null, so the end is derived as start plus distanceKm, for example
    /// 10000 + 55 = 10055 in the chaining test.
    /// </summary>
    private static object Trip(string vehicleId, string date, decimal km, decimal? odometerStart = null, bool isPrivate = false) => new
    {
        vehicleId, date, fromPlace = "Bratislava", toPlace = "Trnava", purpose = "Rokovanie", distanceKm = km,
        odometerStart, odometerEnd = (decimal?)null, driverName = "", isPrivate, note = "",
    };

    /// <summary>
    /// Every order is the same own-car trip: 400 km at 5.5 l/100 km with fuel at 1.559 per litre.
    /// Only the times, the advance and the number of provided breakfasts and lunches vary, and
    /// these are what the meal and settlement figures depend on.
    /// </summary>
    private static object Order(string departure, string arrival, decimal advance = 0, int breakfasts = 0, int lunches = 0) => new
    {
        employeeName = "Ján Novák", purpose = "Rokovanie s klientom", destination = "Žilina",
        departureAt = departure, arrivalAt = arrival, transport = "OwnCar", vehicleId = (Guid?)null, distanceKm = 400m,
        consumptionPer100Km = 5.5m, fuelPrice = 1.559m, advanceAmount = advance,
        breakfastsProvided = breakfasts, lunchesProvided = lunches, dinnersProvided = 0, note = (string?)null,
        expenses = Array.Empty<object>(),
    };

    /// <summary>
    /// Builds one row of the rate table. The motorcycle rate is derived as 30 % of the car rate, so
    /// 0.25 becomes 0.075; the tests only ever check the car rate.
    /// </summary>
    private static object Period(string from, decimal m5, decimal m12, decimal m18, decimal car) => new
    {
        validFrom = from, mealAllowance5To12 = m5, mealAllowance12To18 = m12, mealAllowanceOver18 = m18,
        vehicleRatePerKmCar = car, vehicleRatePerKmMotorcycle = car * 0.3m, source = "test",
    };

    /// <summary>The company's own table: from 1 Jan and from 1 Jun of this year.</summary>
    private static async Task SetRatesAsync(HttpClient c) =>
        await Json(await c.PutAsJsonAsync("/api/travel-orders/rates/periods", new[]
        {
            Period($"{Y}-01-01", 5.00m, 7.50m, 12.00m, 0.25m),
            Period($"{Y}-06-01", 6.00m, 9.00m, 14.00m, 0.30m),
        }));

    /// <summary>
    /// Sums the amounts of every expense line of one kind, so a kind spread over several lines is
    /// compared as one total. A kind with no lines gives 0.
    /// </summary>
    private static decimal Expense(JsonElement order, string kind) =>
        order.GetProperty("expenses").EnumerateArray().Where(e => e.GetProperty("kind").GetString() == kind)
            .Sum(e => e.GetProperty("amount").GetDecimal());

    [Fact]
    public async Task AVehicleIsKeptUnderItsPlateWrittenPlainAndTheSamePlateAgainIsRefused()
    {
        var c = await CompanyAsync();
        var v = await Json(await c.PostAsJsonAsync("/api/vehicles", Vehicle("ba 123-ab")), HttpStatusCode.Created);
        // The plate comes back upper-cased, with the space and the hyphen removed.
        Assert.Equal("BA123AB", v.GetProperty("plate").GetString());

        // BA-123AB normalises to the same BA123AB, so it is refused as a duplicate instead of
        // being stored as a second vehicle.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/vehicles", Vehicle("BA-123AB"))).StatusCode);
        // A different plate is used so that only the two intended faults remain: a negative
        // starting odometer and an unknown body code. Each is reported under its own key in
        // errors.
        var bad = await Json(await c.PostAsJsonAsync("/api/vehicles", Vehicle("KE111AA", -1, "XX")), HttpStatusCode.BadRequest);
        Assert.True(bad.GetProperty("errors").TryGetProperty("bodyCode", out _));
        Assert.True(bad.GetProperty("errors").TryGetProperty("odometerStart", out _));
    }

    [Fact]
    public async Task TripsChainTheOdometerAndTheSummarySplitsBusinessFromPrivateKm()
    {
        var c = await CompanyAsync();
        var vid = (await Json(await c.PostAsJsonAsync("/api/vehicles", Vehicle("BA100TR")), HttpStatusCode.Created)).GetProperty("id").GetString()!;

        // No odometerStart is given, so the trip starts at the vehicle's initial 10000 and ends at
        // 10055.
        var first = await Json(await c.PostAsJsonAsync("/api/trips", Trip(vid, $"{Y - 1}-03-02", 55)), HttpStatusCode.Created);
        Assert.Equal(10055m, first.GetProperty("odometerEnd").GetDecimal());
        // Začiatok pod koncom predchádzajúcej jazdy.
        var back = await Json(await c.PostAsJsonAsync("/api/trips", Trip(vid, $"{Y - 1}-03-03", 20, 10050)), HttpStatusCode.BadRequest);
        Assert.True(back.GetProperty("errors").TryGetProperty("odometerStart", out _));
        // Without an explicit start, the private trip chains on from 10055 and ends at 10075,
        // which is the value next-odometer then offers.
        await Json(await c.PostAsJsonAsync("/api/trips", Trip(vid, $"{Y - 1}-03-03", 20, isPrivate: true)), HttpStatusCode.Created);

        Assert.Equal(10075m, (await Json(await c.GetAsync($"/api/trips/next-odometer?vehicleId={vid}"))).GetProperty("odometer").GetDecimal());
        // The March summary counts both trips and splits them into 55 business km and 20 private
        // km. It spans the odometer from the vehicle's start reading to the last trip's end.
        var row = (await Json(await c.GetAsync($"/api/trips/summary?month={Y - 1}-03")))[0];
        Assert.Equal((2, 55m, 20m, 10000m, 10075m), (row.GetProperty("trips").GetInt32(), row.GetProperty("businessKm").GetDecimal(),
            row.GetProperty("privateKm").GetDecimal(), row.GetProperty("odometerFrom").GetDecimal(), row.GetProperty("odometerTo").GetDecimal()));
        // A vehicle that has trips cannot be deleted.
        Assert.Equal(HttpStatusCode.Conflict, (await c.DeleteAsync($"/api/vehicles/{vid}")).StatusCode);
    }

    [Fact]
    public async Task ATripClosingLocksTheVehiclesTripsUntilItIsCancelled()
    {
        var c = await CompanyAsync();
        var vid = (await Json(await c.PostAsJsonAsync("/api/vehicles", Vehicle("BA200TC")), HttpStatusCode.Created)).GetProperty("id").GetString()!;
        await Json(await c.PostAsJsonAsync("/api/trips", Trip(vid, $"{Y - 1}-02-10", 30)), HttpStatusCode.Created);
        await Json(await c.PostAsJsonAsync("/api/trips", Trip(vid, $"{Y - 1}-03-10", 40)), HttpStatusCode.Created);

        // A closing preview requires a vehicle; without vehicleId the request is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync($"/api/trips/closings/preview?through={Y - 1}-02-28")).StatusCode);
        // Only the 10 February trip lies on or before 28 February, so the preview counts one trip
        // of 30 km and leaves out the March trip.
        var preview = await Json(await c.GetAsync($"/api/trips/closings/preview?through={Y - 1}-02-28&vehicleId={vid}"));
        Assert.Equal((1, 30m), (preview.GetProperty("tripCount").GetInt32(), preview.GetProperty("totalKm").GetDecimal()));

        var closing = await Json(await c.PostAsJsonAsync("/api/trips/closings", new { vehicleId = vid, closedThrough = $"{Y - 1}-02-28", note = "február" }), HttpStatusCode.Created);
        // Checks that createdAt is a recent UTC timestamp and not a default value.
        Assert.True(closing.GetProperty("createdAt").GetDateTime() > DateTime.UtcNow.AddHours(-1));
        // Once the vehicle is closed through 28 February, adding a trip dated inside the locked
        // span is refused.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/trips", Trip(vid, $"{Y - 1}-02-20", 5))).StatusCode);
        // A second closing that ends earlier than the existing lock is refused as well.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/trips/closings", new { vehicleId = vid, closedThrough = $"{Y - 1}-01-31" })).StatusCode);
        var status = await Json(await c.GetAsync("/api/trips/closings"));
        // The status lists the lock for each vehicle. This company has only one vehicle, so index
        // 0 is that vehicle.
        Assert.Equal($"{Y - 1}-02-28", status.GetProperty("vehicles")[0].GetProperty("lockedThrough").GetString());

        var id = closing.GetProperty("id").GetString();
        // Cancelling succeeds the first time; a second cancel of the same closing conflicts.
        await Json(await c.PostAsync($"/api/trips/closings/{id}/cancel", null));
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsync($"/api/trips/closings/{id}/cancel", null)).StatusCode);
        // With the lock removed, the February trip is accepted. It starts explicitly at 10030, the
        // end of the 10 February trip (10000 + 30).
        await Json(await c.PostAsJsonAsync("/api/trips", Trip(vid, $"{Y - 1}-02-20", 5, 10030)), HttpStatusCode.Created);
    }

    [Fact]
    public async Task ANineHourTripByOwnCarIsCalculatedFromThePeriodInForceSettledAndPrinted()
    {
        var c = await CompanyAsync();
        await SetRatesAsync(c);
        // 07:00–16:00 on 10 March is nine hours, rated under the 1 January period, with one lunch
        // provided.
        var order = await Json(await c.PostAsJsonAsync("/api/travel-orders", Order($"{Y}-03-10T07:00:00", $"{Y}-03-10T16:00:00", lunches: 1)), HttpStatusCode.Created);
        // The first order of a new company is numbered CP, then the year, then a counter starting
        // at 0001.
        Assert.Equal($"CP{Y}0001", order.GetProperty("number").GetString());
        var id = order.GetProperty("id").GetString();

        // The calculate call returns the order together with its expense lines, which Expense then
        // sums by kind.
        order = await Json(await c.PostAsync($"/api/travel-orders/{id}/calculate", null));
        // 5,00 € (5 – 12 h) − 40 % z 12,00 € za obed; 400 km × 0,25 € + 22 l × 1,559 €/l.
        Assert.Equal(0.20m, Expense(order, "MealAllowance"));
        Assert.Equal(134.30m, Expense(order, "VehicleCompensation"));

        Assert.Equal("Approved", (await Json(await c.PostAsJsonAsync($"/api/travel-orders/{id}/approve", new { }))).GetProperty("status").GetString());
        order = await Json(await c.PostAsJsonAsync($"/api/travel-orders/{id}/settle", new { }));
        // The total claim of 134.50 is the 0.20 meal allowance plus the 134.30 vehicle
        // compensation.
        Assert.Equal(("Settled", 134.50m), (order.GetProperty("status").GetString(), order.GetProperty("totalClaim").GetDecimal()));
        var entry = await Json(await c.GetAsync($"/api/journal/{order.GetProperty("settlementJournalEntryId").GetString()}"));
        // Settling posts a journal entry, and the full claim must appear among its lines as a
        // debit on account 512.000.
        Assert.Contains(entry.GetProperty("lines").EnumerateArray(), l => l.GetProperty("accountNumber").GetString() == "512.000" && l.GetProperty("debit").GetDecimal() == 134.50m);

        var pdf = await c.GetAsync($"/api/travel-orders/{id}/pdf");
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType?.MediaType);
        // Only the content type and the leading %PDF bytes are checked, not the document's text.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await pdf.Content.ReadAsByteArrayAsync())[..4]);
        // A settled order can no longer be edited: the PUT with a later arrival time gets 409.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PutAsJsonAsync($"/api/travel-orders/{id}", Order($"{Y}-03-10T07:00:00", $"{Y}-03-10T17:00:00"))).StatusCode);
    }

    [Fact]
    public async Task MealAllowanceFollowsTheHoursOfEachDayTheMealsProvidedAndTheDate()
    {
        var c = await CompanyAsync();
        await SetRatesAsync(c);
        // Local helper that posts an order to the preview endpoint and returns only its mealTotal.
        async Task<decimal> MealAsync(object o) =>
            (await Json(await c.PostAsJsonAsync("/api/travel-orders/preview", o))).GetProperty("mealTotal").GetDecimal();

        // Four hours (08:00–12:00) is below the 5-hour minimum, so no meal allowance is paid.
        Assert.Equal(0m, await MealAsync(Order($"{Y}-03-10T08:00:00", $"{Y}-03-10T12:00:00")));
        // 16 h (7,50 − 25 % z 12,00) a 20 h (12,00).
        Assert.Equal(16.50m, await MealAsync(Order($"{Y}-03-10T08:00:00", $"{Y}-03-11T20:00:00", breakfasts: 1)));
        // A nine-hour trip on 10 July falls under the 1 June period. The 5–12 h rate becomes 6.00
        // and the car rate 0.30, instead of 5.00 and 0.25.
        var july = await Json(await c.PostAsJsonAsync("/api/travel-orders/preview", Order($"{Y}-07-10T07:00:00", $"{Y}-07-10T16:00:00")));
        Assert.Equal((6.00m, 0.30m), (july.GetProperty("mealTotal").GetDecimal(), july.GetProperty("vehicleRatePerKm").GetDecimal()));

        // An arrival before the departure is refused, with the error keyed on arrivalAt.
        var bad = await Json(await c.PostAsJsonAsync("/api/travel-orders", Order($"{Y}-03-10T16:00:00", $"{Y}-03-10T07:00:00")), HttpStatusCode.BadRequest);
        Assert.True(bad.GetProperty("errors").TryGetProperty("arrivalAt", out _));
    }

    [Fact]
    public async Task ASettledOrderKeepsItsCalculationWhenTheRatesChangeAndAResetBringsBackTheBuiltInPeriods()
    {
        var c = await CompanyAsync();
        await SetRatesAsync(c);
        // The same nine-hour order, but with no meals provided and a 200 advance. It is settled
        // directly, without a calculate or approve call.
        var id = (await Json(await c.PostAsJsonAsync("/api/travel-orders", Order($"{Y}-03-10T07:00:00", $"{Y}-03-10T16:00:00", advance: 200)), HttpStatusCode.Created)).GetProperty("id").GetString();
        var settled = await Json(await c.PostAsJsonAsync($"/api/travel-orders/{id}/settle", new { }));
        // Záloha 200 € nad nárok 139,30 € – zamestnanec vráti 60,70 €.
        Assert.Equal(-60.70m, settled.GetProperty("balance").GetDecimal());
        // Because there is an advance, settling also records a journal entry for it.
        Assert.NotEqual(JsonValueKind.Null, settled.GetProperty("advanceJournalEntryId").ValueKind);
        // A settled order cannot be deleted.
        Assert.Equal(HttpStatusCode.Conflict, (await c.DeleteAsync($"/api/travel-orders/{id}")).StatusCode);

        await Json(await c.PutAsJsonAsync("/api/travel-orders/rates/periods", new[] { Period($"{Y}-01-01", 9.00m, 10.00m, 15.00m, 0.50m) }));
        // After the table is replaced with a single period paying 9.00, the settled order still
        // reports the 5.00 it was calculated with.
        Assert.Equal(5.00m, (await Json(await c.GetAsync($"/api/travel-orders/{id}"))).GetProperty("calculation").GetProperty("mealTotal").GetDecimal());

        // A table whose 12–18 h rate (8.00) is lower than its 5–12 h rate (9.00) is refused, with
        // the error keyed on the first row's mealAllowance.
        var wrong = await Json(await c.PutAsJsonAsync("/api/travel-orders/rates/periods", new[] { Period($"{Y}-01-01", 9.00m, 8.00m, 15.00m, 0.50m) }), HttpStatusCode.BadRequest);
        Assert.True(wrong.GetProperty("errors").TryGetProperty("[0].mealAllowance", out _));

        var reset = await Json(await c.PostAsync("/api/travel-orders/rates/periods/reset", null));
        // After the reset, every returned period is flagged isDefault.
        Assert.All(reset.EnumerateArray(), p => Assert.True(p.GetProperty("isDefault").GetBoolean()));
        // The built-in rates for a March date carry the 5-hour minimum and reductions of 25, 40
        // and 35 % for breakfast, lunch and dinner.
        var rates = await Json(await c.GetAsync($"/api/travel-orders/rates?date={Y}-03-10"));
        Assert.Equal((5m, 25m, 40m, 35m), (rates.GetProperty("minHoursForMealAllowance").GetDecimal(), rates.GetProperty("breakfastReductionPct").GetDecimal(),
            rates.GetProperty("lunchReductionPct").GetDecimal(), rates.GetProperty("dinnerReductionPct").GetDecimal()));
    }

    /// <summary>
    /// Builds one contract version. Every version shares the start date of 1 January last year
    /// while effectiveFrom moves. expectedVersion is the version the caller believes is current,
    /// with 0 meaning a new contract.
    /// </summary>
    private static object Terms(string employeeId, string effectiveFrom, decimal gross, decimal hours, string reason, int expected) => new
    {
        employeeId, startsOn = $"{Y - 1}-01-01", effectiveFrom, fixedUntil = (string?)null, endedOn = (string?)null,
        position = "Účtovníčka", monthlyGross = gross, weeklyHours = hours, reason, expectedVersion = expected,
    };

    [Fact]
    public async Task AContractEditedTwiceShowsThreeVersionsAndPrintsEach()
    {
        var c = await CompanyAsync(payroll: true);
        var emp = (await Json(await c.PostAsJsonAsync("/api/employees", new { code = "1", name = "Eva Malá", position = "Účtovníčka" }), HttpStatusCode.Created)).GetProperty("id").GetString()!;
        // The new employee is the only one in this company, so it is the first entry in the people
        // list.
        Assert.Equal(emp, (await Json(await c.GetAsync("/api/payroll/contracts/people")))[0].GetProperty("id").GetString());
        // The client chooses the contract key, and each PUT to that key adds a new version.
        var key = Guid.NewGuid();

        // Versions 1 to 3 are written with expectedVersion 0, 1 and 2, so each PUT names the
        // version just before it.
        await Json(await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-01-01", 1500, 40, "", 0)));
        await Json(await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-06-01", 1800, 40, "Povýšenie", 1)));
        await Json(await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-09-01", 1800, 30, "Kratší úväzok", 2)));

        var history = await Json(await c.GetAsync($"/api/payroll/contracts/{key}/history"));
        // History lists the versions newest first.
        Assert.Equal([3, 2, 1], history.EnumerateArray().Select(v => v.GetProperty("version").GetInt32()));
        // On 1 July last year, version 2 (effective from 1 June) is in force, because version 3
        // only starts on 1 September.
        var inForce = (await Json(await c.GetAsync($"/api/payroll/contracts?asOf={Y - 1}-07-01")))[0];
        Assert.Equal((2, "Eva Malá"), (inForce.GetProperty("contract").GetProperty("version").GetInt32(), inForce.GetProperty("employeeName").GetString()));

        var pdf = await c.GetAsync($"/api/payroll/contracts/{key}/versions/2/pdf");
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType?.MediaType);
        // Only versions 1 to 3 exist, so asking for version 4's PDF returns 404.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"/api/payroll/contracts/{key}/versions/4/pdf")).StatusCode);
    }

    [Fact]
    public async Task AContractChangeIsRefusedWhenStaleUnexplainedOrOutOfOrderAndPayrollMustBeOn()
    {
        var c = await CompanyAsync(payroll: true);
        var emp = (await Json(await c.PostAsJsonAsync("/api/employees", new { code = "2", name = "Peter Veľký" }), HttpStatusCode.Created)).GetProperty("id").GetString()!;
        var key = Guid.NewGuid();

        // The first version is refused when its effectiveFrom (1 February) differs from its
        // startsOn (1 January).
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-02-01", 1500, 40, "", 0))).StatusCode);
        // 45 weekly hours is refused, whereas 40 is accepted on the next line.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-01-01", 1500, 45, "", 0))).StatusCode);
        await Json(await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-01-01", 1500, 40, "", 0)));
        // expectedVersion 0 is stale once version 1 exists, so the change conflicts.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-03-01", 1600, 40, "Zvýšenie", 0))).StatusCode);
        // Even with the correct expectedVersion, a reason made only of whitespace is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PutAsJsonAsync($"/api/payroll/contracts/{key}", Terms(emp, $"{Y - 1}-03-01", 1600, 40, " ", 1))).StatusCode);

        // A second company created without payroll, where the contract list is forbidden.
        var off = await CompanyAsync();
        Assert.Equal(HttpStatusCode.Forbidden, (await off.GetAsync("/api/payroll/contracts")).StatusCode);
    }
}
