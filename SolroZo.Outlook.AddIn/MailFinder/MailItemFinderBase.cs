/*
 * Implements a depth-first search of an Outlook folder tree. A folder's own items are checked
 * before its subfolders, and the first mail item meeting the condition goes to the callback and
 * ends the whole search. Items are scanned from the highest index down, capped per folder by
 * MaxMailItemsCountToScan. Each COM object fetched on the way is released, except the matched
 * item.
 */
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;
using System;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public abstract class MailItemFinderBase
    {
        protected readonly ILogger _logger;
        readonly IApplicationSettings _settings;

        protected MailItemFinderBase(ILogger logger, IApplicationSettings settings)
        {
            _logger = logger;
            _settings = settings;
        }

        protected bool DeepFolderFind(Outlook.Folder comFolder, Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound)
        {
            return comFolder != null && DeepFolderFind(comFolder, condition, onFound, comFolder.Name);
        }

        private bool DeepFolderFind(Outlook.Folder comFolder, Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound, String parentPath)
        {
            if (comFolder == null) return false;

            Outlook.Folders comChildFolders = null;
            Outlook.Items comItems = comFolder.Items;

            try
            {
                string path = parentPath + " -> " + comFolder.Name;

                var shouldStop = ProcessFolderItems(condition, onFound, comItems);
                // A true result returns at once through every recursive frame, so no further
                // folders are visited once a match has been handled.
                if (shouldStop) return true;

                comChildFolders = comFolder.Folders;

                int cFolders = comChildFolders.Count;
                // Each child is released in its own finally right after its subtree is searched,
                // even when the recursion returns early or throws.
                for (int iFolder = 1; iFolder <= cFolders; iFolder++)
                {
                    Outlook.MAPIFolder comChildFolder = comChildFolders[iFolder];
                    try
                    {
                        if (DeepFolderFind(comChildFolder as Outlook.Folder, condition, onFound, path)) return true;
                    }
                    finally
                    {
                        COMReleaser.TryToReleaseComObject(ref comChildFolder, _logger);
                    }
                }
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref comItems, _logger);
                COMReleaser.TryToReleaseComObject(ref comChildFolders, _logger);
            }

            return false;
        }

        protected bool ProcessFolderItems(Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound, Outlook.Items comItems)
        {
            uint cItems = Convert.ToUInt32(comItems.Count);
            // Start is at least 1, so the unsigned counter stops at start - 1 and never wraps
            // below zero; an empty folder gives 0 >= 1 and skips the loop entirely.
            var start = CalculateStartIndexForBackwardsProcessing(cItems);

            // It's important to start at the end, so that most recent e-mails are scanned first
            for (uint iItem = cItems; iItem >= start; iItem--)
            {
                Boolean doRelease = true;

                object item = comItems[iItem];
                try
                {
                    var mailItem = item as Outlook.MailItem;
                    // Non-mail entries move on to the next index, but the finally block still
                    // releases them.
                    if (mailItem == null) continue;

                    if (condition(mailItem))
                    {
                        // The match is not released here because the callback receives it and
                        // takes over ownership.
                        doRelease = false;
                        onFound(mailItem, _logger);
                        return true;
                    }
                }
                finally
                {
                    if (doRelease)
                    {
                        COMReleaser.TryToReleaseComObject(ref item, _logger);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Example: with 120 items and a limit of 50, start is 71, so items 120 down to 71 are
        /// scanned, which is 50 items. With 30 items, start is 1.
        /// </summary>
        uint CalculateStartIndexForBackwardsProcessing(uint numberOfItems)
        {
            // Edge case: with a limit of 0 and 5 items, start is 5 - 0 + 1 = 6, so the loop check
            // 5 >= 6 fails and no item is scanned.
            if (numberOfItems > _settings.MaxMailItemsCountToScan)
                return (numberOfItems - _settings.MaxMailItemsCountToScan + 1);

            return 1;
        }
    }
}
