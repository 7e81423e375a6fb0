/*
 * Gives the mail sender a company context without a company, reporting Guid.Empty as its id.
 */
using System.Linq.Expressions;
using System.Net.Mail;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Briremex.Api.Infrastructure;

public sealed partial class LoggingMailSender
{
    /// <summary>Scope without a company, used for the e-mail log.</summary>
    private sealed class PlatformScope : ICompanyContext
    {
        public Guid CompanyId => Guid.Empty;
        /// <summary>
        /// Code that requires a company fails here rather than carrying on with Guid.Empty.
        /// </summary>
        public Guid RequireCompany() => throw new InvalidOperationException("Denník e-mailov nemá firmu.");
    }
}
