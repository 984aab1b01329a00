/*
 * Searches mail across the session's stores. Find walks each store by 1-based index through
 * ForEachStore and hands every valid, allowed store to ForEachFolderInStore. For each folder that
 * yields, it runs the base class's DeepFolderFind with the caller's mail condition and callback.
 * SessionStores and each SessionStore are disposed by using blocks, so their COM objects are
 * released once each store's payload returns.
 */
using System;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;
using SolroZo.Outlook.AddIn.COMWrappers;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public partial class ByFolderCriteriaMailItemFinder : MailItemFinderBase, IMailItemFinder
    {
        readonly Outlook.Application _comApplication;
        /// <summary>
        /// Folder filter supplied by the constructor, kept separate from the mail condition that is
        /// passed to Find.
        /// </summary>
        readonly Predicate<Outlook.MAPIFolder> _condition;

        public ByFolderCriteriaMailItemFinder(Outlook.Application comApplication, ILogger logger, IApplicationSettings settings, Predicate<Outlook.MAPIFolder> condition)
            : base(logger, settings)
        {
            this._comApplication = comApplication;
            this._condition = condition;
        }

        public void Find(Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound)
        {
            // Every allowed store is visited, even after a match was found in an earlier one.
            ForEachStore(store =>
            {
                ForEachFolderInStore(store,
                    comFolder => { DeepFolderFind(comFolder as Outlook.Folder, condition, onFound); });
            });
        }

        void ForEachStore(Action<SessionStore> payload)
        {
            using (var stores = new SessionStores(_comApplication, _logger))
            {
                int cStores = stores.Count();
                // Runs from 1 up to and including cStores because COM collections are 1-based, so
                // with 3 stores the indices are 1, 2 and 3.
                for (int iStore = 1; iStore <= cStores; iStore++)
                {
                    using (var store = new SessionStore(stores.Get(iStore), _logger))
                    {
                        // Stores whose lookup failed, or which IsAllowedStore rejects, are
                        // skipped. They are still disposed by the using block.
                        if (!store.IsValid() || !store.IsAllowedStore()) continue;

                        payload(store);
                    }
                }
            }
        }
    }
}
