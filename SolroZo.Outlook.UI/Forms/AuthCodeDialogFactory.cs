/*
 * Creates a new AuthCodeDialog for each call. The factory holds the logger, service and registry,
 * so callers pass only the optional host, username and password.
 */
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
    public class AuthCodeDialogFactory : IAuthCodeDialogFactory
    {
        private readonly ILogger<AuthCodeDialog> _logger;
        private readonly IOutlookService _outlookService;
        private readonly IRegistry _registry;

        public AuthCodeDialogFactory(ILogger<AuthCodeDialog> logger, IOutlookService outlookService, IRegistry registry)
        {
            _logger = logger;
            _outlookService = outlookService;
            _registry = registry;
        }

        /// <summary>
        /// Null arguments are passed through, so the dialog falls back to its registry-based
        /// default host.
        /// </summary>
        public IAuthCodeDialog Create(string host = null, string username = null, string password = null)
        {
            return new AuthCodeDialog(_logger, _outlookService, _registry, host, username, password);
        }
    }
}
