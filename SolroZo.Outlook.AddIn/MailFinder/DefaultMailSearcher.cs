/*
 * Builds a two-step search: SearchInFolders or SearchEverywhere picks a finder, and the returned
 * action's WhenMailMatches runs it with the condition and callback. Nothing touches Outlook until
 * WhenMailMatches is called, and each call runs a fresh search through the same finder.
 */
using System;
using System.Collections.Generic;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class DefaultMailSearcher : IMailSearcher
    {
        readonly Outlook.Application _comApplication;
        readonly ILogger _logger;
        readonly IApplicationSettings _settings;

        public DefaultMailSearcher(Outlook.Application comApplication, ILogger<DefaultMailSearcher> logger, IApplicationSettings settings)
        {
            _comApplication = comApplication;
            _logger = logger;
            _settings = settings;
        }

        public IMailItemAction SearchInFolders(params string[] folderNames)
        {
            // The cast selects the IEnumerable overload instead of calling this params overload
            // again.
            return SearchInFolders((IEnumerable<string>)folderNames);
        }

        public IMailItemAction SearchInFolders(IEnumerable<string> folderNames)
        {
            var finder = new ByFolderNameMailItemFinder(_comApplication, _logger, _settings, folderNames);
            return new DefaultMailItemAction(finder);
        }

        public IMailItemAction SearchEverywhere()
        {
            // The criteria lambda returns true for any argument it is given.
            var finder = new ByFolderCriteriaMailItemFinder(_comApplication, _logger, _settings, _ => true);
            return new DefaultMailItemAction(finder);
        }

        /// <summary>
        /// Holds only the finder; WhenMailMatches forwards straight to its Find, so how the
        /// condition and callback are applied is up to that finder.
        /// </summary>
        class DefaultMailItemAction : IMailItemAction
        {
            private readonly IMailItemFinder _finder;

            public DefaultMailItemAction(IMailItemFinder finder)
            {
                _finder = finder;
            }

            public void WhenMailMatches(Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound)
            {
                _finder.Find(condition, onFound);
            }
        }
    }
}
