using System.Collections.Generic;
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
    /// <summary>
    /// Gives every wizard the one registry passed in; each Create call makes a new wizard over the
    /// caller's list, which it edits in place.
    /// </summary>
    public class SecureSharePermissionsWizardFactory : ISecureSharePermissionsWizardFactory
    {
        private readonly IRegistry _registry;

        public SecureSharePermissionsWizardFactory(IRegistry registry)
        {
            _registry = registry;
        }

        public ISecureSharePermissionsWizard Create(List<RecipientSharePermissions> recipients)
        {
            return new SecureSharePermissionsWizard(_registry, recipients);
        }
    }
}
