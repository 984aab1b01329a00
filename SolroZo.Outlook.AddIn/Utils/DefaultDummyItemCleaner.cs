/*
 * Removes placeholder mail items by searching, once for the drafts type and once for the
 * deleted-items type, a list of candidate folder names through IMailSearcher. It deletes the mail
 * whose id and subject both match. The two folder types are handled one after the other, and each
 * pass records only whether its delete callback ran.
 */
using System;
using System.Collections.Generic;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.AddIn.MailFinder;
using SolroZo.Outlook.Service.Extensions;

namespace SolroZo.Outlook.AddIn.Utils
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class DefaultDummyItemCleaner : IDummyItemCleaner
    {
        readonly ILogger _logger;
        readonly IMailSearcher _mailSearcher;

        public DefaultDummyItemCleaner(ILogger<DefaultDummyItemCleaner> logger, IMailSearcher mailSearcher)
        {
            _logger = logger;
            _mailSearcher = mailSearcher;
        }

        /// <summary>
        /// Deletes a placeholder matched by both message id (SSMailItemID) and subject, first from
        /// drafts and then from deleted items. A missing item is only logged.
        /// </summary>
        public void CleanupDummyItems(String itemId, String subject)
        {
            _logger.DebugFormat("{0}: Begin", "CleanupDummyItems()");

            _logger.DebugFormat("{0}: Scanning drafts folder for mail with subject '{1}' and id {2}", "CleanupDummyItems()", subject, itemId);
            // Each call is independent, so a match found in drafts does not skip the deleted-items
            // scan that follows.
            DeleteItemInFolder(itemId, subject, Outlook.OlDefaultFolders.olFolderDrafts);
            
            _logger.DebugFormat("{0}: Scanning deleted items folder for mail with subject '{1}' and id {2}", "CleanupDummyItems()", subject, itemId);
            DeleteItemInFolder(itemId, subject, Outlook.OlDefaultFolders.olFolderDeletedItems);

            _logger.DebugFormat("{0}: Complete", "CleanupDummyItems()");
        }

        private void DeleteItemInFolder(string itemId, string subject, Outlook.OlDefaultFolders folderType)
        {
            _logger.DebugFormat("{0}: Begin", "DeleteItemInFolder()");

            // The name list is produced lazily, and for folder types other than drafts and deleted
            // items it is empty.
            IEnumerable<String> folderNames = GetFolderNamesByType(folderType);

            // The id check runs first, so the subject is compared only for items whose id already
            // matches.
            Predicate<Outlook.MailItem> condition = (item) => { return (item.IdEquals(itemId, _logger) && item.SubjectEquals(subject)); };
            
            _logger.DebugFormat("{0}: Search folders", "DeleteItemInFolder()");
            // Captured by the callback below; it stays false when the searcher never invokes the
            // callback, and that is the only signal of a miss.
            var itemFound = false;
            _mailSearcher.SearchInFolders(folderNames).WhenMailMatches(condition, (foundDummyItem, logger) =>
            {
                _logger.DebugFormat("{0}: Deleting dummy mail item with subject '{1}'", "DeleteItemInFolder()", subject);
                itemFound = true;
                foundDummyItem.Delete();
            });

            if (!itemFound)
            {
                _logger.DebugFormat("{0}: Unable to delete with subject '{1}' id {2} since it was not found", "DeleteItemInFolder()", subject, itemId);
            }

            _logger.DebugFormat("{0}: Complete", "DeleteItemInFolder()");
        }

        private static IEnumerable<String> GetFolderNamesByType(Outlook.OlDefaultFolders folderType)
        {
            // Candidate names are yielded in the listed order, so the searcher receives them in
            // that order.
            if (Outlook.OlDefaultFolders.olFolderDeletedItems.Equals(folderType))
            {
                yield return "Deleted Items";
                yield return "Deleted";
                yield return "Trash";
                yield return "Borttaget";
            }
            if (Outlook.OlDefaultFolders.olFolderDrafts.Equals(folderType))
            {
                yield return "Drafts";
                yield return "Draft";
                yield return "Utkast";
            }

        }
    }
}
