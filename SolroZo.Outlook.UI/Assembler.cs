/*
 * Maps the UI's interfaces to their implementations on the injection container, so callers resolve
 * dialog and form factories, a tree node comparer and two typed loggers through interfaces rather
 * than concrete classes.
 */
using System.Collections;
using SolroZo.Common.Abstractions;
using SolroZo.Common.Implementations;
using SolroZo.Injection;
using SolroZo.Outlook.UI.Forms;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI
{
	public class Assembler : IAssembler
	{
		public void RegisterDependencies(Container injector)
		{
			injector.RegisterType<IAttachmentNoticeDialogFactory, AttachmentNoticeDialogFactory>();
			injector.RegisterType<IAuthCodeDialogFactory, AuthCodeDialogFactory>();
			injector.RegisterType<ICloudBrowserFormFactory, CloudBrowserFormFactory>();
			// Resolving the non-generic IComparer yields the comparer that puts nodes with
			// children before leaf nodes and then orders by text.
			injector.RegisterType<IComparer, TreeNodeTypeAndTextComparer>();
            injector.RegisterType<IFolderBrowserFactory, AccountFoldersBrowserFactory>();
			injector.RegisterType<IFolderNameDialogFactory, FolderNameDialogFactory>();

			// Each closed logger type is registered separately, one per form class.
			injector.RegisterType<ILogger<AuthCodeDialog>, Logger<AuthCodeDialog>>();
			injector.RegisterType<ILogger<SettingsForm>, Logger<SettingsForm>>();
			injector.RegisterType<ISettingsFormFactory, SettingsFormFactory>();

			injector.RegisterType<ISetupWizardFormFactory, SetupWizardFormFactory>();
		}
	}
}
