namespace SolroZo.Outlook.Service.ServiceUtils
{
	/// <summary>
	/// Contains Properties to be stored with MailItem and Attachment
	/// </summary>
	public static class Properties
	{
		/// <summary>
		/// Default Schema String Prefix
		/// </summary>
		public const string CustomSchemaStringPrefix = @"http://schemas.microsoft.com/mapi/string/{b0c87e6a-1801-4b37-98b7-55d959f9faf0}/";

		/// <summary>
		/// Contains Node Information of itme in CloudAPI2
		/// Using this information one can access external item and grant appropriate settings
		/// that were applied at the time of cloud attach
		/// </summary>
		public const string NodeRepresentationProperty = CustomSchemaStringPrefix + "NodeRepresentation";

		/// <summary>
		/// Contains Node Share Settings Internformation during CloudAttached
		/// </summary>
		public const string NodeShareSettingsProperty = CustomSchemaStringPrefix + "NodeShareSettings";

		/// <summary>
		/// Contains the temporary file path for Attachments
		/// Added during cloud attach when empty item is attached instead of the file bytes
		/// Item path contains this value
		/// </summary>
		public const string TempFilePathProperty = CustomSchemaStringPrefix + "TempFilePath";

		/// <summary>
		/// Contains bool value to indicate if the item was attached using SolroZo
		/// <para/>
		/// Default: false
		/// </summary>
		public const string IsSolroZoProperty = CustomSchemaStringPrefix + "IsSolroZo";

		

		/// <summary>
		/// Contains bool value to indicate if the item is Local Attachment
		/// <para/>
		/// Default: false
		/// </summary>
		public const string IsLocalAttachmentProperty = CustomSchemaStringPrefix + "IsLocalAttachment";

		/// <summary>
		/// Contains the source path for Attachments
		/// User in fetching attachment while local attch
		/// </summary>
		public const string FilePathProperty = CustomSchemaStringPrefix + "FilePath";

		/// <summary>
		/// Contains bool value to indicate if the source file is to be deleted
		/// <para/>
		/// Default: false
		/// </summary>
		public const string DeleteSourceProperty = CustomSchemaStringPrefix + "DeleteSource";



		/// <summary>
		/// Contains bool value to indicate whether an Outlook item is embedded.
		/// <para/>
		/// Default: false
		/// </summary>
		public const string EmbeddedAttachmentProperty = @"http://schemas.microsoft.com/mapi/proptag/0x3712001E";

		/// <miscellaneous>
		/// For example, if the Attach flag attTransportDSN is set, it indicates a delivery status notice.
		/// <para/>
		/// </miscellaneous>
		public const string AttachFlagsProperty = "http://schemas.microsoft.com/mapi/proptag/0x37140003";

		/// <summary>
		/// Indicates the method used to render the attachment.
		/// <para/>
		/// </summary>
		public const string AttachMethodProperty = "http://schemas.microsoft.com/mapi/proptag/0x37050003";

		/// <summary>
		/// SSMailItemID
		/// Contains UUID generated for uniquely identifying a message.
		/// Indicates the MailItem is
		/// </summary>
		public const string SSMailItemIDProperty = CustomSchemaStringPrefix + "SSMailItemID";

		/// <summary>
		/// Contain a array of CloudAPI nodes that are stored with MailItem to verify templatte usage
		/// to respective user sessions.
		/// </summary>
		public const string TemplateProperty = CustomSchemaStringPrefix + "Template";

		/// <summary>
		/// Contains name of the Sender to pass and use it for share while sending
		/// different mailid configured support.
		/// Email address of the sender is not passed.
		/// </summary>
		public const string SenderNameProperty = CustomSchemaStringPrefix + "SenderName";
	}
}
