/*
 * Wraps the Items collection of one Outlook folder so callers can count its entries and fetch them
 * by position. Get hands back only mail items; other entries are released at once and null is
 * returned. Disposal releases the collection's COM reference, while the folder passed in stays
 * with the caller.
 */
using System;
using SolroZo.Common;
using SolroZo.Common.Abstractions;

namespace SolroZo.Outlook.AddIn.COMWrappers
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class FolderItems : IDisposable
    {
        readonly Outlook.Items _comItems;
        readonly ILogger _logger;

        public FolderItems(Outlook.MAPIFolder comFolder, ILogger logger)
        {
            _comItems = comFolder.Items;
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
                // The field is readonly and cannot be passed by ref outside the constructor, so a
                // local copy is what gets released.
                Outlook.Items comItems = _comItems;
                COMReleaser.TryToReleaseComObject(ref comItems, _logger);
            }
        }

        // Item key is 1-based!

        public Outlook.MailItem Get(int key)
        {
            try
            {
                dynamic item = _comItems[key];
                if (item is Outlook.MailItem) return item;
                COMReleaser.TryToReleaseComObject<object>(ref item, _logger);
            }
            catch (Exception exc)
            {
                _logger.WarnFormat("Unable to get mail item {0}: {1}", key, exc.Message);
            }

            return null;
        }

        public Int32 Count()
        {
            return _comItems.Count;
        }
    }
}
