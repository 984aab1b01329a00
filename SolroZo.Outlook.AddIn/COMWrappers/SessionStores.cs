/*
 * Opens the Outlook session's store collection from the application object and exposes its count
 * and its stores by index. Disposal releases the collection and the session. Stores returned by
 * Get are not tracked here, so the caller must release them, for example by handing them to
 * SessionStore, whose Dispose does so.
 */
using System;
using SolroZo.Common;
using SolroZo.Common.Abstractions;

namespace SolroZo.Outlook.AddIn.COMWrappers
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class SessionStores : IDisposable
    {
        Outlook.NameSpace _comSession;
        Outlook.Stores _comStores;
        readonly ILogger _logger;

        public SessionStores(Outlook._Application comApplication, ILogger logger)
        {
            if (comApplication == null)
            {
                throw new ArgumentNullException("application", @"Application in SessionStores is null");
            }
            _comSession = comApplication.Session;
            _comStores = _comSession.Stores;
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
                COMReleaser.TryToReleaseComObject(ref _comStores, _logger);
                COMReleaser.TryToReleaseComObject(ref _comSession, _logger);
            }
        }

        /// <summary>
        /// Outlook collections are indexed from 1 to Count; any failure while fetching or logging
        /// the store is logged as a warning and reported as null.
        /// </summary>
        public Outlook.Store Get(int key)
        {
            try
            {
                _logger.DebugFormat("Retrieving store {0}", key);
                var ret = _comStores[key];
                _logger.DebugFormat("Retrieved store {0}", ret.DisplayName);
                return ret;
            }
            catch (Exception exc)
            {
                _logger.WarnFormat("Unable to get store {0}: {1}", key, exc.Message);
                return null;
            }
        }

        public Int32 Count()
        {
            return _comStores.Count;
        }
    }
}
