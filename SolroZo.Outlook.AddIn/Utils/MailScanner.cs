using System;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;
using SolroZo.Outlook.AddIn.COMWrappers;
using SolroZo.Outlook.Service.Extensions;

namespace SolroZo.Outlook.AddIn.Utils
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public static class MailScanner
    {
        /// <summary>
        /// True when the folder holds more items than the scan limit. An empty folder is never
        /// skipped.
        /// </summary>
        public static Boolean SkipFolder(Outlook.MAPIFolder comFolder, IApplicationSettings applicationSettings, ILogger logger)
        {
            using (new MethodLogger(logger, "MailScanner.SkipFolder()"))
            {
                Outlook.Items comItems = comFolder.Items;
                try
                {
                    return (comItems.Count > applicationSettings.MaxMailItemsCountToScan);
                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comItems, logger);
                }
            }
        }

        /// <summary>
        /// Returns the newest mail item of the folder whose add-in message id and subject match,
        /// or null. The returned item belongs to the caller; every other item is released.
        /// Callers skip folders that are too large first (SkipFolder).
        /// </summary>
        public static Outlook.MailItem ScanFolder(Outlook.MAPIFolder comFolder, String itemId, String subject, ILogger logger)
        {
            using (new MethodLogger(logger, "MailScanner.ScanFolder()"))
            {
                using (var items = new FolderItems(comFolder, logger))
                {
                    // Newest items are last, so the scan runs backwards.
                    for (int key = items.Count(); key >= 1; key--)
                    {
                        Outlook.MailItem comItem = items.Get(key);
                        if (comItem == null) continue;

                        if (comItem.IdEquals(itemId, logger) && comItem.SubjectEquals(subject))
                        {
                            return comItem;
                        }

                        COMReleaser.TryToReleaseComObject(ref comItem, logger);
                    }
                }

                return null;
            }
        }
    }
}
