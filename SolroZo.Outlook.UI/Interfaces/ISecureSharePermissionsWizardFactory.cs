/*
 * Creates a permissions wizard from a list of RecipientSharePermissions entries supplied by the
 * caller.
 */
using System.Collections.Generic;
using SolroZo.Outlook.Service.Representation;

namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ISecureSharePermissionsWizardFactory
	{
		ISecureSharePermissionsWizard Create(List<RecipientSharePermissions> recipients);
	}
}
