using System;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;

namespace SolroZo.Outlook.AddIn.Utils
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public static class MailScanner
    {
        /// <summary>
        /// True when the folder holds more items than the scan limit. An empty folder is never
        /// skipped.
        /// </summary>
        public static Boolean SkipFolder(Outlook.MAPIFolder comFolder, IApplicationSettings applicationSettings, ILogger logger)
        {
            using (new MethodLogger(logger, "MailScanner.SkipFolder()"))
            {
                Outlook.Items comItems = comFolder.Items;
                try
                {
                    return (comItems.Count > applicationSettings.MaxMailItemsCountToScan);
                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comItems, logger);
                }
            }
        }
    }
}
