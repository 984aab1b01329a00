/*
 * Builds cloud browser forms on demand from dependencies supplied once, when the factory is
 * constructed. Each Create call hands the same six stored references to a new CloudBrowserForm, so
 * every form made by one factory shares them. The form receives the settings form factory rather
 * than a finished settings form.
 */
using System.Collections;
using System.Collections.Generic;
using SolroZo.Common.Abstractions;
using SolroZo.Common.PolicyManager;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
    public class CloudBrowserFormFactory : ICloudBrowserFormFactory
    {
        /// <summary>
        /// A non-generic IComparer, passed on to each form unchanged.
        /// </summary>
        private readonly IComparer _nodeSorter;
        private readonly INodeShareSettingsFactory _nodeShareSettingsFactory;
        private readonly IOutlookService _outlookService;
        private readonly IPolicyManager _policyManager;
        private readonly IRegistry _registry;
        private readonly ISettingsFormFactory _settingsFormFactory;

        public CloudBrowserFormFactory(
            IComparer nodeSorter,
            INodeShareSettingsFactory nodeShareSettingsFactory,
            IOutlookService outlookService,
            IPolicyManager policyManager,
            IRegistry registry,
            ISettingsFormFactory settingsFormFactory)
        {
            // There are no null checks here, so whatever is injected, including null, is stored
            // and later passed to every form.
            _nodeSorter                = nodeSorter;
            _nodeShareSettingsFactory  = nodeShareSettingsFactory;
            _outlookService            = outlookService;
            _policyManager             = policyManager;
            _registry                  = registry;
            _settingsFormFactory       = settingsFormFactory;
        }

        /// <summary>
        /// Returns a fresh instance on each call, and the factory neither caches nor tracks it
        /// afterwards.
        /// </summary>
        public ICloudBrowserForm Create()
        {
            return new CloudBrowserForm(
                _nodeSorter,
                _nodeShareSettingsFactory,
                _outlookService,
                _policyManager,
                _registry,
                _settingsFormFactory
            );
        }
    }
}
