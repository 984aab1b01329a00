/*
 * Creates folder browsers, and the assembler binds it to AccountFoldersBrowserFactory.
 */
namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IFolderBrowserFactory
	{
		IFolderBrowser Create();
	}
}
