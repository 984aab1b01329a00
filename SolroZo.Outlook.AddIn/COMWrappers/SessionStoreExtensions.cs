using System;

namespace SolroZo.Outlook.AddIn.COMWrappers
{
    public static class SessionStoreExtensions
    {
        /// <summary>
        /// Public folder stores are never searched. The name test is the same, case-sensitive
        /// substring match as StoreExtensions.IsAllowedStore on a plain Outlook store.
        /// </summary>
        public static Boolean IsAllowedStore(this SessionStore store)
        {
            return !store.DisplayName.Contains("Public Folders -");
        }
    }
}
