/*
 * Creates folder name dialogs, and the assembler binds it to FolderNameDialogFactory.
 */
namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IFolderNameDialogFactory
	{
		IFolderNameDialog Create();
	}
}
