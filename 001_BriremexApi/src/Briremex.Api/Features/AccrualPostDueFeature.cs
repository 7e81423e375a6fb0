using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Data;
using Briremex.Data.Domain.Economy;
using Briremex.Api.Services.Economy;

namespace Briremex.Api.Features;

public record AccrualPostDueInput(System.DateOnly? AsOf = null);
