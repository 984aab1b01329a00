namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Status of an attachment in MailItem
	/// </summary>
	public enum AttachmentStatus
	{
		/// <summary>
		/// Attachment is below the threshold
		/// </summary>
		BelowThreshold = 0,

		/// <summary>
		/// Attachment is temporarily cloud attached
		/// </summary>
		TemporarySolroZo = 1,

		/// <summary>
		/// Attachment is invalid for security reasons
		/// </summary>
		SecurityInvalid = 2,

		/// <summary>
		/// No cloud attachments are allowed
		/// </summary>
		NoSolroZosAllowed = 3,

		/// <summary>
		/// Attachment is an embedded item
		/// </summary>
		Embedded = 4
	}
}
