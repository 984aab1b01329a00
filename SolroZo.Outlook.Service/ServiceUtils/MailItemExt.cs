/*
 * Extension method that saves an Outlook mail item, logs any failure as a warning, and rethrows it
 * only when the caller asks.
 */
using System;
using SolroZo.Common.Abstractions;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace SolroZo.Outlook.Service.ServiceUtils
{
    public static class MailItemExt
    {
        public static void TrySave(this MailItem comItem, bool throwEx = false, ILogger logger = null)
        {
            try
            {
                comItem.Save();
            }
            catch (Exception e)
            {
                // With no logger, the failure passes without being logged.
                logger?.WarnFormat("Cannot save mail item; Exception details: {0}", e);

                // A bare throw keeps the original stack trace.
                if (throwEx) throw;
            }
        }
    }
}
