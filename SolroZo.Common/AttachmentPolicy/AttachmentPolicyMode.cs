namespace SolroZo.Common.AttachmentPolicy
{
	/// <summary>
	/// When an attachment becomes a share link.
	/// </summary>
	public enum AttachmentPolicyMode
	{
		/// <summary>
		/// Never automatically ("Advanced": the user chooses).
		/// </summary>
		NeverCloud = 0,

		/// <summary>
		/// When the attachment is larger than the limit in MB.
		/// </summary>
		AutomaticWhenLimitExceeded = 1,

		/// <summary>
		/// Always.
		/// </summary>
		AlwaysCloud = 2,
	}
}
