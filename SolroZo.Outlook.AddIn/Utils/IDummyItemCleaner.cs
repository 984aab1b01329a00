namespace SolroZo.Outlook.AddIn.Utils
{
    /// <summary>
    /// Deletes the placeholder mail items left behind by a send that went through the add-in.
    /// </summary>
    public interface IDummyItemCleaner
    {
        void CleanupDummyItems(string itemId, string subject);
    }
}
