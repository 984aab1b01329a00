/*
 * Tracks Outlook mail items by COM identity and runs a per-item cleanup action when an item is
 * removed, or when the whole store is cleared or disposed. The key is the object's IUnknown
 * pointer, so two wrappers of the same underlying mail object map to one entry.
 */
using System;
using System.Collections.Generic;

namespace SolroZo.Outlook.AddIn.Utils
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class MailItemStore : IDisposable
    {
        Dictionary<IntPtr, StoredMailItem> _store = new Dictionary<IntPtr, StoredMailItem>();

        private class StoredMailItem : IDisposable
        {
            public Outlook.MailItem comItem { get; set; }
            public Action cleaner;

            public void Dispose()
            {
                Dispose(true);
            }

            protected virtual void Dispose(Boolean disposing)
            {
                if (disposing && (cleaner != null)) cleaner();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                removeAll();
            }
        }

        public IntPtr mailItemKey(Outlook.MailItem comItem)
        {
            var key = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(comItem);
            // GetIUnknownForObject adds a reference; releasing it at once keeps the key from
            // holding the object alive, so the pointer serves only as a lookup value.
            System.Runtime.InteropServices.Marshal.Release(key);
            
            return key;
        }

        public void add(Outlook.MailItem comItem, Action cleaner)
        {
            StoredMailItem storedItem = new StoredMailItem {comItem = comItem, cleaner = cleaner};
            // Dictionary.Add throws ArgumentException when the same mail object is added twice.
            _store.Add(mailItemKey(comItem), storedItem);
        }

        public bool remove(Outlook.MailItem comItem)
        {
            var key = mailItemKey(comItem);

            StoredMailItem storedItem;
            if (!_store.TryGetValue(key, out storedItem))
            {
                return false;
            }
            
            // The entry is removed before its cleaner runs, so the store no longer lists the item
            // even if the cleaner throws.
            _store.Remove(key);
            storedItem.Dispose();

            return true;
        }

        public void removeAll()
        {
            var itemEnum = _store.GetEnumerator();
            while (itemEnum.MoveNext())
            {
                StoredMailItem storedItem = itemEnum.Current.Value;
                storedItem.Dispose();
            }
            
            _store.Clear();
        }

        public int count()
        {
            return _store.Count;
        }

    }
}
