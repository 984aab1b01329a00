/*
 * Rejects Outlook folders whose name contains any entry of a fixed keyword list, compared
 * case-insensitively as substrings.
 */
using SolroZo.Common;
using System.Collections.Generic;

namespace SolroZo.Outlook.Service.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public static class MAPIFolderExtension
    {
        public static bool IsAllowedFolder(this Outlook.MAPIFolder comFolder)
        {
            var folderName = comFolder.Name;
            // Matching is by substring, so "Sent Items" is rejected through "Sent", and any name
            // containing "set", such as "Settings" or "Reset", is rejected through "Set".
            foreach (var deprecatedKeyword in GetDeprecatedKeywords())
            {
                if (folderName.ToLower().Contains(deprecatedKeyword.ToLower()))
                    return false;
            }
            return true;

        }

        private static List<string> _deprecatedFolders;
        private static IEnumerable<string> GetDeprecatedKeywords()
        {
            // The keyword list is built on first use and reused for later calls.
            if (_deprecatedFolders == null)
            {
                _deprecatedFolders = new List<string>
                {
                    "Outbox", "Calendar", "Settings", "Chat", "Calendar", "Journal", "Notes", "Tasks",
                    "RSS", "Sync", "Sent", "Junk", "Archive", "Conversation", "Bulk",
                    "Contacts", "Filter", "Set"
                };
            }
            return _deprecatedFolders;
        } 
    }
}
