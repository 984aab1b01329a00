using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
    /// <summary>
    /// Each Create call makes a new dialog, which the caller disposes.
    /// </summary>
    public class FolderNameDialogFactory : IFolderNameDialogFactory
    {
        public IFolderNameDialog Create()
        {
            return new FolderNameDialog();
        }
    }
}
