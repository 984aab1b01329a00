/*
 * Searches one of Outlook's default folders, chosen by folder type at construction, together with
 * all its subfolders, using the base class's depth-first walk. The namespace and the folder are
 * released in the finally block even when the search throws.
 */
using System;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class ByFolderTypeMailItemFinder : MailItemFinderBase, IMailItemFinder
    {
        readonly Outlook.Application _comApplication;
        readonly Outlook.OlDefaultFolders _folderType;

        public ByFolderTypeMailItemFinder(Outlook.Application comApplication, ILogger logger, IApplicationSettings settings, Outlook.OlDefaultFolders folderType)
            : base(logger, settings)
        {
            this._comApplication = comApplication;
            this._folderType = folderType;
        }

        public void Find(Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound)
        {
            Outlook.MAPIFolder comFolder = null;
            Outlook.NameSpace comNs = _comApplication.GetNamespace("MAPI");

            try
            {
                comFolder = comNs.GetDefaultFolder(_folderType);
                // If the default folder is not an Outlook.Folder, the cast yields null and the
                // base method returns false without searching; the found flag it returns is
                // discarded either way.
                DeepFolderFind(comFolder as Outlook.Folder, condition, onFound);
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref comFolder, _logger);
                COMReleaser.TryToReleaseComObject(ref comNs, _logger);
            }
        }
    }
}
