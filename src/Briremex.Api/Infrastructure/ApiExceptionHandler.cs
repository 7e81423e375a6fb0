/*
 * Turns exceptions that reach the ASP.NET Core exception pipeline into JSON problem responses. It
 * maps each exception to a status, picks a title, detail and code by exception type, logs server
 * errors and database failures, records the code for request logging, and then writes the body.
 * Requests the client aborted are handled first and get no body. Only the Development environment
 * sees raw exception text.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Infrastructure;

using Microsoft.AspNetCore.Diagnostics;

/// <summary>IExceptionHandler: RFC 7807 problem responses for ApiException, bad requests and
/// database update failures; logs anything unexpected.</summary>
public class ApiExceptionHandler(IHostEnvironment env, ILogger<ApiExceptionHandler> log) : IExceptionHandler
{
    /// <summary>
    /// Public so other code can classify an exception the same way. Any DbUpdateException maps to
    /// 409 whatever its cause, and anything unrecognised maps to 500.
    /// </summary>
    public static int StatusOf(Exception ex) => ex switch
    {
        ApiException a => a.Status,
        BadHttpRequestException b => b.StatusCode,
        DbUpdateException => StatusCodes.Status409Conflict,
        _ => StatusCodes.Status500InternalServerError,
    };

    public async ValueTask<bool> TryHandleAsync(HttpContext ctx, Exception ex, CancellationToken ct)
    {
        // The client went away mid-request: not a server fault and not worth a stack trace
        // at error level. 499 is the convention for "client closed the connection" (the
        // response usually cannot be delivered at all at that point).
        if (ex is OperationCanceledException && ctx.RequestAborted.IsCancellationRequested)
        {
            ctx.Response.StatusCode = StatusCodes.Status499ClientClosedRequest;
            RequestLogging.SetCode(ctx, "client_disconnected");
            return true;
        }

        // Exception text is exposed only in Development, where a database failure prefers the
        // inner exception's message when there is one. Elsewhere a fixed Slovak message is sent
        // instead, and for a 500 it includes the trace identifier so the log entry can be found.
        var status = StatusOf(ex);
        (string title, string? detail, IDictionary<string, string[]>? errors, string? code) = ex switch
        {
            ApiException a => (a.Title, a.Detail, a.Errors, a.Code),
            BadHttpRequestException b => ("Neplatná požiadavka", b.Message, null, "bad_request"),
            DbUpdateException b => ("Konflikt v databáze",
                env.IsDevelopment() ? b.InnerException?.Message ?? b.Message : "Zmenu sa nepodarilo uložiť, skúste to znova.",
                null, "db_conflict"),
            _ => ("Interná chyba servera",
                env.IsDevelopment() ? ex.Message : "Neočakávaná chyba. Identifikátor požiadavky: " + ctx.TraceIdentifier,
                null, "internal_error"),
        };

        if (status >= 500)
            log.LogError(ex, "Unhandled exception on {Method} {Path} (request {RequestId})",
                ctx.Request.Method, ctx.Request.Path, ctx.TraceIdentifier);
        else if (ex is DbUpdateException)
            log.LogWarning(ex, "Database update failed on {Method} {Path} (request {RequestId})",
                ctx.Request.Method, ctx.Request.Path, ctx.TraceIdentifier);

        RequestLogging.SetCode(ctx, code);
        ctx.Response.StatusCode = status;
        var problem = new ProblemDetails { Status = status, Title = title, Detail = detail };
        if (errors is not null) problem.Extensions["errors"] = errors;
        if (code is not null) problem.Extensions["code"] = code;
        // ApiException extensions are copied after errors and code, so a key named errors or code
        // there overrides them. requestId is set last and always wins.
        if (ex is ApiException ae && ae.Extensions is not null)
            foreach (var (k, v) in ae.Extensions) problem.Extensions[k] = v;
        problem.Extensions["requestId"] = ctx.TraceIdentifier;
        await ctx.Response.WriteAsJsonAsync(problem, ct);
        return true;
    }
}
