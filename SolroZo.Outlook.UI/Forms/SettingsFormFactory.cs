/*
 * Builds settings forms on demand. The constructor stores eight injected dependencies, and each
 * Create call passes those same references to a new SettingsForm. Forms made by one factory
 * therefore share the logger, the services and the registry. No call order is needed beyond
 * constructing the factory before calling Create.
 */
using SolroZo.Common.Abstractions;
using SolroZo.Common.PolicyManager;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
    public class SettingsFormFactory : ISettingsFormFactory
    {
        private readonly IAttachmentPolicyManager _attachmentPolicyManager;
        private readonly IAuthCodeDialogFactory _authCodeDialogFactory;
        private readonly IFolderBrowserFactory _folderBrowserFactory;
        private readonly IHostFormatter _formatter;
        /// <summary>
        /// Typed for SettingsForm rather than for this factory, and used here only to hand on to
        /// each form.
        /// </summary>
        private readonly ILogger<SettingsForm> _logger;
        private readonly IPolicyManager _policyManager;
        private readonly IOutlookService _outlookService;
        private readonly IRegistry _registry;

        public SettingsFormFactory(
            IAttachmentPolicyManager attachmentPolicyManager,
            IAuthCodeDialogFactory authCodeDialogFactory,
            IFolderBrowserFactory folderBrowserFactory,
            IHostFormatter formatter,
            ILogger<SettingsForm> logger,
            IOutlookService outlookService,
            IPolicyManager policyManager,
            IRegistry registry)
        {
            // Nothing is checked for null before it is stored, so a missing dependency reaches the
            // form unchanged.
            _attachmentPolicyManager       = attachmentPolicyManager;
            _authCodeDialogFactory         = authCodeDialogFactory;
            _folderBrowserFactory          = folderBrowserFactory;
            _formatter                     = formatter;
            _logger                        = logger;
            _outlookService                = outlookService;
            _policyManager                 = policyManager;
            _registry                      = registry;
        }

        public ISettingsForm Create()
        {
            // Arguments bind by position, so this order must follow SettingsForm's constructor. It
            // puts the outlook service before the policy manager, which matches this factory's own
            // parameter order rather than the order its fields are declared in.
            return new SettingsForm(
                _attachmentPolicyManager,
                _authCodeDialogFactory,
                _folderBrowserFactory,
                _formatter,
                _logger,
                _outlookService,
                _policyManager,
                _registry);
        }
    }
}
