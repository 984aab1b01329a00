namespace SolroZo.Outlook.AddIn.Utils
{
    /// <summary>
    /// The add-in's own message id (SSMailItemID) and the subject of a mail item to be found again.
    /// </summary>
    public class MailItemInfo
    {
        public string MailItemId { get; set; }

        public string MailSubject { get; set; }
    }
}
