using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Interop.Outlook {

	/// <summary>
	/// These are copies of the Outlook types, so each numeric value must match Outlook's own.
	/// Gaps such as the absent 4 are not free to use.
	/// </summary>
	public enum OlAccountType {
		olExchange = 0,
		olImap = 1,
		olPop3 = 2,
		olHttp = 3,
		olOtherAccount = 5,
	}

	public enum OlAttachmentType {
		olByValue = 1,
		olByReference = 4,
		olEmbeddeditem = 5,
		olOLE = 6,
	}

	public enum OlBodyFormat {
		olFormatUnspecified = 0,
		olFormatPlain = 1,
		olFormatHTML = 2,
		olFormatRichText = 3,
	}

	public enum OlInspectorClose {
		olSave = 0,
		olDiscard = 1,
		olPromptForSave = 2,
	}

	/// <summary>
	/// The Guid and DispId values identify the Outlook interface and its members and must match
	/// Outlook exactly.
	/// </summary>
	[Guid("0006304A-0000-0000-C000-000000000046")]
	[ComImport]
	public interface AddressEntries : IEnumerable {

		[DispId(80)]
		int Count {
			get;
		}

		/// <summary>
		/// The index is passed as a VARIANT. Numeric indexes start at 1, as in all Outlook
		/// collections.
		/// </summary>
		[DispId(0)]
		AddressEntry this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}
	}

	[Guid("0006304B-0000-0000-C000-000000000046")]
	[ComImport]
	public interface AddressEntry {
		/// <summary>
		/// Returns null when the entry is not an Exchange user, so the result must be checked.
		/// </summary>
		[DispId(64241)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ExchangeUser GetExchangeUser();

		string Address {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12291)]
			get;
			[DispId(12291)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
		OlAddressEntryUserType AddressEntryUserType {
			[return: MarshalAs(UnmanagedType.I4)]
			[DispId(64242)]
			get;
		}

		/// <summary>
		/// Null unless the entry is a distribution list.
		/// </summary>
		AddressEntries Members {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(772)]
			get;
		}

		string Name {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12289)]
			get;
			[DispId(12289)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[Guid("00063045-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Recipient {
		AddressEntry AddressEntry {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(121)]
			get;
			[DispId(121)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		string Name {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12289)]
			get;
		}

		/// <summary>
		/// An OlMailRecipientType value (To, CC or BCC) held as an int.
		/// </summary>
		int Type {
			[DispId(3093)]
			get;
			[DispId(3093)]
			[param: In]
			set;
		}
	}

	[Guid("0006303B-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Recipients : IEnumerable {

		[DispId(80)]
		int Count {
			get;
		}

		[DispId(0)]
		Recipient this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}

		/// <summary>
		/// Adds a To recipient from a display name or an address. It stays unresolved until
		/// ResolveAll runs.
		/// </summary>
		[DispId(111)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Recipient Add([In, MarshalAs(UnmanagedType.BStr)] string Name);

		/// <summary>
		/// True when every recipient resolved to an address entry.
		/// </summary>
		[DispId(126)]
		bool ResolveAll();
	}

	[Guid("00063007-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Attachment {
		PropertyAccessor PropertyAccessor {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(64253)]
			get;
		}

		/// <summary>
		/// Starts at 1 and shifts down when an earlier attachment is removed.
		/// </summary>
		int Index {
			[return: MarshalAs(UnmanagedType.I4)]
			[DispId(91)]
			get;
		}

		object Parent {
			[return: MarshalAs(UnmanagedType.IDispatch)]
			[DispId(113)]
			get;
		}

		/// <summary>
		/// The file name without a path. DisplayName is the name shown in the mail and may differ.
		/// </summary>
		string FileName {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(14084)]
			get;
		}

		string DisplayName {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12289)]
			get;
		}

		/// <summary>
		/// In bytes.
		/// </summary>
		int Size {
			[DispId(64489)]
			get;
		}

		/// <summary>
		/// Writes the attachment's content to the given full path, replacing an existing file.
		/// </summary>
		[DispId(104)]
		void SaveAsFile([In, MarshalAs(UnmanagedType.BStr)] string Path);

		/// <summary>
		/// Removes the attachment from its item. Later attachments shift down by one.
		/// </summary>
		[DispId(105)]
		void Delete();
	}

	[Guid("0006303C-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Attachments : IEnumerable {

		[DispId(80)]
		int Count {
			get;
		}

		[DispId(0)]
		Attachment this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}

		/// <summary>
		/// Type, Position and DisplayName may be omitted. Outlook then applies its defaults.
		/// </summary>
		[DispId(101)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Attachment Add([In, MarshalAs(UnmanagedType.Struct)] object Source, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Type, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Position, [Optional, In, MarshalAs(UnmanagedType.Struct)] object DisplayName);

		/// <summary>
		/// Takes the 1-based position. Later attachments shift down, so remove several from the
		/// highest index first.
		/// </summary>
		[DispId(84)]
		void Remove([In] int Index);
	}

	[Guid("00063034-0000-0000-C000-000000000046")]
	[ComImport]
	public interface _MailItem {

		Attachments Attachments {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(63509)]
			get;
		}

		[DispId(12295)]
		DateTime CreationTime {
			get;
		}

		[DispId(61475)]
		void Close([In] OlInspectorClose SaveMode);

		[DispId(61514)]
		void Delete();

		[DispId(61606)]
		void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);

		[DispId(61512)]
		void Save();

		string Subject {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(55)]
			get;
			[DispId(55)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		Recipients Recipients {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(63508)]
			get;
		}

		[DispId(61557)]
		void Send();

		OlBodyFormat BodyFormat {
			[return: MarshalAs(UnmanagedType.I4)]
			[DispId(64073)]
			get;
			[DispId(64073)]
			[param: In]
			set;
		}

		PropertyAccessor PropertyAccessor {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(64253)]
			get;
		}

		Account SendUsingAccount {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(64209)]
			get;
			[DispId(64209)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		/// <summary>
		/// Empty until the item is saved for the first time.
		/// </summary>
		string EntryID {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(61470)]
			get;
		}

		string HTMLBody {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(62468)]
			get;
			[DispId(62468)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string SenderName {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(3098)]
			get;
		}

		string SentOnBehalfOfName {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(66)]
			get;
			[DispId(66)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[Guid("00063006-0000-0000-C000-000000000046")]
	[ComImport]
	public interface MAPIFolder {
		string Name {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12289)]
			get;
			[DispId(12289)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		Items Items {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(12544)]
			get;
		}

		/// <summary>
		/// The direct subfolders only.
		/// </summary>
		Folders Folders {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(8451)]
			get;
		}

		/// <summary>
		/// The path from the store root, such as \\user@example.com\Inbox.
		/// </summary>
		string FolderPath {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(64120)]
			get;
		}
	}

	public enum OlAddressEntryUserType {
		olExchangeUserAddressEntry = 0,
		olExchangeDistributionListAddressEntry = 1,
		olExchangePublicFolderAddressEntry = 2,
		olExchangeAgentAddressEntry = 3,
		olExchangeOrganizationAddressEntry = 4,
		olExchangeRemoteUserAddressEntry = 5,
		olOutlookContactAddressEntry = 10,
		olOutlookDistributionListAddressEntry = 11,
		olLdapAddressEntry = 20,
		olSmtpAddressEntry = 30,
		olOtherAddressEntry = 40,
	}

	public enum OlMailRecipientType {
		olOriginator = 0,
		olTo = 1,
		olCC = 2,
		olBCC = 3,
	}

	public enum OlDefaultFolders {
		olFolderDeletedItems = 3,
		olFolderOutbox = 4,
		olFolderSentMail = 5,
		olFolderInbox = 6,
		olFolderCalendar = 9,
		olFolderContacts = 10,
		olFolderJournal = 11,
		olFolderNotes = 12,
		olFolderTasks = 13,
		olFolderDrafts = 16,
		olPublicFoldersAllPublicFolders = 18,
		olFolderConflicts = 19,
		olFolderSyncIssues = 20,
		olFolderLocalFailures = 21,
		olFolderServerFailures = 22,
		olFolderJunk = 23,
		olFolderRssFeeds = 25,
		olFolderToDo = 28,
		olFolderManagedEmail = 29,
		olFolderSuggestedContacts = 30,
	}

	public enum OlExchangeStoreType {
		olPrimaryExchangeMailbox = 0,
		olExchangeMailbox = 1,
		olExchangePublicFolder = 2,
		olNotExchange = 3,
		olAdditionalExchangeMailbox = 4,
	}

	public enum OlItemType {
		olMailItem = 0,
		olAppointmentItem = 1,
		olContactItem = 2,
		olTaskItem = 3,
		olJournalItem = 4,
		olNoteItem = 5,
		olPostItem = 6,
		olDistributionListItem = 7,
	}

	/// <summary>
	/// The item events the add-in handles. Outlook raises them through the source interface
	/// ItemEvents_10 {0006302B-0000-0000-C000-000000000046} (AttachmentAdd 61451, Close 61444);
	/// here the item object itself raises them, so a managed item can implement this interface.
	/// </summary>
	[ComVisible(false)]
	public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);

	/// <summary>
	/// Setting Cancel to true keeps the item open.
	/// </summary>
	[ComVisible(false)]
	public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

	[ComVisible(false)]
	public interface ItemEvents_10_Event {

		/// <summary>
		/// Raised after an attachment was added to the item, including attachments added by code.
		/// </summary>
		event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;

		/// <summary>
		/// Raised when the item's window closes. The same name as _MailItem.Close, so subscribe
		/// through this interface: ((ItemEvents_10_Event)item).Close += ...
		/// </summary>
		event ItemEvents_10_CloseEventHandler Close;
	}

	/// <summary>
	/// Application events, raised by Outlook through the source interface ApplicationEvents_11
	/// {0006302C-0000-0000-C000-000000000046} (ItemSend 61442, Quit 61447).
	/// Setting Cancel to true stops the item from being sent and leaves it open.
	/// </summary>
	[ComVisible(false)]
	public delegate void ApplicationEvents_11_ItemSendEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object Item, ref bool Cancel);

	[ComVisible(false)]
	public delegate void ApplicationEvents_11_QuitEventHandler();

	[ComVisible(false)]
	public interface ApplicationEvents_11_Event {

		event ApplicationEvents_11_ItemSendEventHandler ItemSend;

		event ApplicationEvents_11_QuitEventHandler Quit;
	}

	/// <summary>
	/// Raised by Outlook through the source interface InspectorsEvents
	/// {00063079-0000-0000-C000-000000000046} (NewInspector 61441) when a window for an item opens,
	/// before it is shown.
	/// </summary>
	[ComVisible(false)]
	public delegate void InspectorsEvents_NewInspectorEventHandler([In, MarshalAs(UnmanagedType.Interface)] Inspector Inspector);

	[ComVisible(false)]
	public interface InspectorsEvents_Event {

		event InspectorsEvents_NewInspectorEventHandler NewInspector;
	}

	/// <summary>
	/// A mail item. Members come from _MailItem, events from ItemEvents_10_Event.
	/// </summary>
	[Guid("00063034-0000-0000-C000-000000000046")]
	[ComImport]
	public interface MailItem : _MailItem, ItemEvents_10_Event {
	}

	[Guid("00063001-0000-0000-C000-000000000046")]
	[ComImport]
	public interface _Application {

		NameSpace Session {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(61451)]
			get;
		}

		/// <summary>
		/// Such as "16.0.0.4266". The major number is the Office version (14 is Outlook 2010).
		/// </summary>
		string Version {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(278)]
			get;
		}

		/// <summary>
		/// The result is late bound, so it converts to the item interface the type asks for,
		/// for example MailItem for olMailItem.
		/// </summary>
		[DispId(266)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		dynamic CreateItem([In] OlItemType ItemType);

		/// <summary>
		/// The topmost Outlook window, an Explorer or an Inspector, or null when there is none.
		/// </summary>
		[DispId(287)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object ActiveWindow();

		/// <summary>
		/// Null when no item window is open.
		/// </summary>
		[DispId(274)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Inspector ActiveInspector();

		/// <summary>
		/// Null when no folder window is open.
		/// </summary>
		[DispId(273)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Explorer ActiveExplorer();

		/// <summary>
		/// "MAPI" is the only supported type. It returns the same object as Session.
		/// </summary>
		[DispId(272)]
		[return: MarshalAs(UnmanagedType.Interface)]
		NameSpace GetNamespace([In, MarshalAs(UnmanagedType.BStr)] string Type);

		Microsoft.Office.Core.COMAddIns COMAddIns {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(280)]
			get;
		}

		/// <summary>
		/// The open item windows.
		/// </summary>
		Inspectors Inspectors {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(282)]
			get;
		}
	}

	/// <summary>
	/// Outlook itself. Members come from _Application, events from ApplicationEvents_11_Event.
	/// </summary>
	[Guid("00063001-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Application : _Application, ApplicationEvents_11_Event {
	}

	/// <summary>
	/// A window showing a folder's contents. No member is called through this interface.
	/// </summary>
	[Guid("00063003-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Explorer {
	}

	/// <summary>
	/// A window showing one item.
	/// </summary>
	[Guid("00063005-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Inspector {

		object CurrentItem {
			[return: MarshalAs(UnmanagedType.IDispatch)]
			[DispId(8450)]
			get;
		}
	}

	[Guid("00063008-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Inspectors : IEnumerable, InspectorsEvents_Event {

		[DispId(80)]
		int Count {
			get;
		}

		[DispId(0)]
		Inspector this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}
	}

	[Guid("000630C5-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Account {

		string UserName {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(64211)]
			get;
		}

		OlAccountType AccountType {
			[return: MarshalAs(UnmanagedType.I4)]
			[DispId(64210)]
			get;
		}
	}

	[Guid("000630C9-0000-0000-C000-000000000046")]
	[ComImport]
	public interface ExchangeUser {

		string PrimarySmtpAddress {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(64245)]
			get;
		}
	}

	/// <summary>
	/// Reads and writes MAPI properties by schema name, such as
	/// "http://schemas.microsoft.com/mapi/proptag/0x37050003" or a named string property.
	/// </summary>
	[Guid("0006302D-0000-0000-C000-000000000046")]
	[ComImport]
	public interface PropertyAccessor {

		/// <summary>
		/// Throws a COMException with error code 0x8004010F when the property does not exist.
		/// PT_LONG properties come back as int and string properties as string.
		/// </summary>
		[DispId(64251)]
		[return: MarshalAs(UnmanagedType.Struct)]
		dynamic GetProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName);

		[DispId(64252)]
		void SetProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName, [In, MarshalAs(UnmanagedType.Struct)] object Value);

		[DispId(64401)]
		void DeleteProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName);
	}

	/// <summary>
	/// The MAPI session.
	/// </summary>
	[Guid("00063002-0000-0000-C000-000000000046")]
	[ComImport]
	public interface NameSpace {

		Stores Stores {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(64216)]
			get;
		}

		/// <summary>
		/// The folder of the given kind in the default store.
		/// </summary>
		[DispId(8459)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);
	}

	/// <summary>
	/// A mailbox or data file in the profile.
	/// </summary>
	[Guid("000630C7-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Store {

		string DisplayName {
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12289)]
			get;
		}

		OlExchangeStoreType ExchangeStoreType {
			[return: MarshalAs(UnmanagedType.I4)]
			[DispId(64218)]
			get;
		}

		/// <summary>
		/// The top of the store's folder tree, above Inbox, Drafts and the other folders.
		/// </summary>
		[DispId(64219)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MAPIFolder GetRootFolder();
	}

	[Guid("000630C6-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Stores : IEnumerable {

		[DispId(80)]
		int Count {
			get;
		}

		[DispId(0)]
		Store this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}
	}

	[Guid("00063040-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Folders : IEnumerable {

		[DispId(80)]
		int Count {
			get;
		}

		[DispId(0)]
		MAPIFolder this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}
	}

	/// <summary>
	/// A folder. Only MAPIFolder members are used through it.
	/// </summary>
	[Guid("00063006-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Folder : MAPIFolder {
	}

	/// <summary>
	/// The items of a folder, of any kind (mail, meeting, report, ...).
	/// </summary>
	[Guid("00063041-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Items : IEnumerable {

		[DispId(80)]
		int Count {
			get;
		}

		[DispId(0)]
		object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
			[return: MarshalAs(UnmanagedType.IDispatch)]
			[DispId(0)]
			get;
		}
	}
}
