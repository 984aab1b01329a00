/*
 * Rejects Outlook stores whose display name contains a fixed prefix, and treats a null store as
 * not allowed.
 */
using System.Collections.Generic;

namespace SolroZo.Outlook.Service.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public static class StoreExtensions
    {
        static List<string> deprecatedStoreNames = new List<string>
        {
            "Public Folders -" 
        };

        public static bool IsAllowedStore(this Outlook.Store comStore)
        {
            if (comStore == null)
            {
                return false;
            }

            var storeName = comStore.DisplayName;
            foreach (var deprecatedKeyword in deprecatedStoreNames)
            {
                // This match is case-sensitive, unlike the folder keyword check, so a differently
                // cased name is allowed.
                if (storeName.Contains(deprecatedKeyword))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
