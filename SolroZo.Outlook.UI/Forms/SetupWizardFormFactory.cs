/*
 * Builds setup wizard forms from six services that are passed once to the factory's constructor.
 * Each Create call hands those same stored instances to a new SetupWizardForm, so every wizard it
 * produces shares the services but is a fresh form.
 */
using SolroZo.Common.Abstractions;
using SolroZo.Common.PolicyManager;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.UI.Forms;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
	public class SetupWizardFormFactory : ISetupWizardFormFactory
	{
		/// <summary>
		/// These six fields are only stored and forwarded to each new form, in constructor order.
		/// </summary>
		readonly IAttachmentPolicyManager _attachmentPolicyManager;
		readonly IFolderBrowserFactory _folderBrowserFactory;
		readonly IHostFormatter _formatter;
		readonly IOutlookService _outlookService;
		readonly IPolicyManager _policyManager;
		readonly IRegistry _registry;
		public SetupWizardFormFactory(IAttachmentPolicyManager attachmentPolicyManager, IFolderBrowserFactory folderBrowserFactory, IHostFormatter formatter, IOutlookService outlookService, IPolicyManager policyManager, IRegistry registry)
		{
			_attachmentPolicyManager = attachmentPolicyManager;
			_folderBrowserFactory = folderBrowserFactory;
			_formatter = formatter;
			_outlookService = outlookService;
			_policyManager = policyManager;
			_registry = registry;
		}

		/// <summary>
		/// Returns a new form on every call, and the caller owns it, so it should be disposed after
		/// it is shown.
		/// </summary>
		public ISetupWizardForm Create()
		{
			return new SetupWizardForm(_attachmentPolicyManager, _folderBrowserFactory, _formatter, _outlookService, _policyManager, _registry);
		}
	}
}
