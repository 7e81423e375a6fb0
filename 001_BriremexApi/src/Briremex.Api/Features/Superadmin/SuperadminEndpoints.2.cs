using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Briremex.Api.Features.Auth;

namespace Briremex.Api.Features.Superadmin;

public static partial class SuperadminEndpoints
{
    public const string Prefix = "/superadmin";
    private const int PageSize = 50;
}
