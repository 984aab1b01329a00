using System;
using SolroZo.Common;
using SolroZo.Outlook.AddIn.COMWrappers;
using SolroZo.Outlook.Service.Extensions;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public partial class ByFolderCriteriaMailItemFinder
    {
        /// <summary>
        /// Hands every top-level folder of the store that meets the finder's condition, and is not
        /// a system folder such as Outbox or Calendar, to the payload. Subfolders are left to the
        /// payload's own descent. The folders collection belongs to the store wrapper and is not
        /// released here; each folder is released after its payload has run.
        /// </summary>
        void ForEachFolderInStore(SessionStore store, Action<Outlook.MAPIFolder> payload)
        {
            Outlook.Folders comFolders = store.GetFolders();
            if (comFolders == null) return;

            int cFolders = comFolders.Count;
            for (int iFolder = 1; iFolder <= cFolders; iFolder++)
            {
                Outlook.MAPIFolder comFolder = comFolders[iFolder];
                try
                {
                    if (_condition(comFolder) && comFolder.IsAllowedFolder())
                    {
                        payload(comFolder);
                    }
                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comFolder, _logger);
                }
            }
        }
    }
}
