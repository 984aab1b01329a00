/*
 * Narrows the folder-criteria finder to folders whose name matches one of the given names, by
 * building a name predicate and passing it to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class ByFolderNameMailItemFinder : ByFolderCriteriaMailItemFinder
    {
        /// <summary>
        /// Case-insensitive exact match against any allowed name. An empty list matches no folder.
        /// </summary>
        private static Predicate<Outlook.MAPIFolder> CreateFolderNameMatchPredicate(
            IEnumerable<string> allowedFolderNames)
        {
            // The names are enumerated again for each folder tested, so a lazily built sequence is
            // re-evaluated per folder. With "Drafts" listed, a folder named "DRAFTS" matches.
            return folder => allowedFolderNames.Any(
                allowedName => allowedName.Equals(folder.Name, StringComparison.InvariantCultureIgnoreCase));
        }

        public ByFolderNameMailItemFinder(Outlook.Application comApplication, ILogger logger, IApplicationSettings settings, IEnumerable<string> folderNames)
            : base(comApplication, logger, settings, CreateFolderNameMatchPredicate(folderNames))
        {
        }
    }
}
