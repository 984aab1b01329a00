/*
 * Creates setup wizard forms, and SetupWizardFormFactory is the registered implementation.
 */
namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ISetupWizardFormFactory
	{
		ISetupWizardForm Create();
	}
}
