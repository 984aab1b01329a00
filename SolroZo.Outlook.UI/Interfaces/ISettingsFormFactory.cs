/*
 * Creates settings forms, and the assembler binds it to SettingsFormFactory.
 */
namespace SolroZo.Outlook.UI.Interfaces
{
	public interface ISettingsFormFactory
	{
		ISettingsForm Create();
	}
}
