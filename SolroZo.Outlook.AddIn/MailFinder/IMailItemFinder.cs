using System;
using SolroZo.Common.Abstractions;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    /// <summary>
    /// Walks some set of folders and hands each mail item that matches the condition to onFound,
    /// which then owns the item.
    /// </summary>
    public interface IMailItemFinder
    {
        void Find(Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound);
    }
}
