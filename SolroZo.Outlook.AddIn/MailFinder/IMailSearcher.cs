using System.Collections.Generic;

namespace SolroZo.Outlook.AddIn.MailFinder
{
    /// <summary>
    /// Chooses where a mail search looks: folders with the given names, or every folder of every
    /// allowed store.
    /// </summary>
    public interface IMailSearcher
    {
        IMailItemAction SearchInFolders(params string[] folderNames);

        IMailItemAction SearchInFolders(IEnumerable<string> folderNames);

        IMailItemAction SearchEverywhere();
    }
}
