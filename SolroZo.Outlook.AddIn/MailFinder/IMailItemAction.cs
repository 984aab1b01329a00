using System;
using SolroZo.Common.Abstractions;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    /// <summary>
    /// A search whose location is already chosen. Nothing runs until WhenMailMatches is called.
    /// </summary>
    public interface IMailItemAction
    {
        void WhenMailMatches(Predicate<Outlook.MailItem> condition, Action<Outlook.MailItem, ILogger> onFound);
    }
}
