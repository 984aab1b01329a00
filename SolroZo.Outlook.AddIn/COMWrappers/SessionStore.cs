/*
 * Holds one Outlook store and fetches its root folder and that folder's child collection on the
 * first GetFolders call, reusing them afterwards. Dispose releases all three COM objects, children
 * first and the store last, so the store passed to the constructor becomes owned by this wrapper.
 */
using System;
using SolroZo.Common;
using SolroZo.Common.Abstractions;

namespace SolroZo.Outlook.AddIn.COMWrappers
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class SessionStore : IDisposable
    {
        Outlook.Store _comStore;
        Outlook.MAPIFolder _comRootFolder;
        Outlook.Folders _comFolders;
        readonly ILogger _logger;

        public SessionStore(Outlook.Store comStore, ILogger logger)
        {
            _comStore = comStore;
            _logger = logger;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                COMReleaser.TryToReleaseComObject(ref _comFolders, _logger);
                COMReleaser.TryToReleaseComObject(ref _comRootFolder, _logger);
                COMReleaser.TryToReleaseComObject(ref _comStore, _logger);
            }
        }

        public String DisplayName => _comStore.DisplayName;

        /// <summary>
        /// Only checks that a store was supplied; DisplayName and ExchangeStoreType throw
        /// NullReferenceException when it was not.
        /// </summary>
        public Boolean IsValid() => (_comStore != null);

        public Outlook.OlExchangeStoreType ExchangeStoreType => _comStore.ExchangeStoreType;

        public Outlook.Folders GetFolders()
        {
            if (_comFolders != null)
            {
                _logger.DebugFormat("{0}: returning previously fetched set for store: {1}", "GetFolders()", DisplayName);
                return _comFolders;
            }

            // If fetching the root folder throws or yields null, the field stays null and null is
            // returned, so a later call tries again instead of caching the failure.
            if (_comRootFolder == null)
            {
                _logger.DebugFormat("{0}: getting root folder for store: {1}", "GetFolders()", DisplayName);
                try
                {
                    _comRootFolder = _comStore.GetRootFolder();
                }
                catch (Exception exc)
                {
                    _logger.WarnFormat("{0}: unable to get root folder: {1}", "GetFolders()", exc.Message);
                    return null;
                }

                if (_comRootFolder == null)
                {
                    _logger.WarnFormat("{0}: unable to get root folder", "GetFolders()");
                    return null;
                }
            }

            _logger.DebugFormat("{0}: fetching folders for store: {1} path: {2}", "GetFolders()", DisplayName, _comRootFolder.FolderPath);

            // Cached here, so the next call takes the first branch and returns this same
            // collection without fetching it again.
            _comFolders = _comRootFolder.Folders;

            return _comFolders;
        }
    }
}
