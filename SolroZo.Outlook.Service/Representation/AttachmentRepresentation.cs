namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Represent a single attachment's status with index
	/// </summary>
	public class AttachmentRepresentation
	{
		/// <summary>
		/// Initializes a instance of AttachmentRepresentation with index and status of attachment
		/// </summary>
		/// <param name="index">index of attachment in outlook.MailItem</param>
		/// <param name="status">status of attachment in outlook.MailItem</param>
		public AttachmentRepresentation(int index, AttachmentStatus status)
		{
			// Index is the position in the MailItem's Attachments collection, taken as given and
			// not checked. Both values are fixed after construction.
			this.Index = index;
			this.Status = status;
		}

		/// <summary>
		/// Gets the index of the attachment
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// Gets the status of the attachment
		/// </summary>
		public AttachmentStatus Status { get; private set; }
	}
}
