/*
 * Supplies folder browsers: the constructor stores a folder-name dialog factory and an Outlook
 * service, and each Create call passes both to a new AccountFoldersBrowser.
 */
using SolroZo.Outlook.Service;
using SolroZo.Outlook.UI.Interfaces;

namespace SolroZo.Outlook.UI.Forms
{
    public class AccountFoldersBrowserFactory : IFolderBrowserFactory
    {
        private readonly IOutlookService _outlookService;
        private readonly IFolderNameDialogFactory _folderNameDialogFactory;

        public AccountFoldersBrowserFactory(IFolderNameDialogFactory folderNameDialogFactory, IOutlookService outlookService)
        {
            _folderNameDialogFactory = folderNameDialogFactory;
            _outlookService = outlookService;
        }

        /// <summary>
        /// Builds a fresh browser on every call; earlier instances are not cached or reused.
        /// </summary>
        public IFolderBrowser Create()
        {
            return new AccountFoldersBrowser(_folderNameDialogFactory, _outlookService);
        }
    }
}
