using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Interop.Outlook {

	/// <summary>
	/// TypeIdentifier marks this as a local copy of the Outlook type, so each numeric value must
	/// match Outlook's own. Gaps such as the absent 4 are not free to use.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlAccountType")]
	public enum OlAccountType {
		olExchange = 0,
		olImap = 1,
		olPop3 = 2,
		olHttp = 3,
		olOtherAccount = 5,
	}

	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlAttachmentType")]
	public enum OlAttachmentType {
		olByValue = 1,
		olByReference = 4,
		olEmbeddeditem = 5,
		olOLE = 6,
	}

	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlBodyFormat")]
	public enum OlBodyFormat {
		olFormatUnspecified = 0,
		olFormatPlain = 1,
		olFormatHTML = 2,
		olFormatRichText = 3,
	}

	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlInspectorClose")]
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
	[TypeIdentifier]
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
	[TypeIdentifier]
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
	[TypeIdentifier]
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
	[TypeIdentifier]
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
	[TypeIdentifier]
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
	[TypeIdentifier]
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
	[TypeIdentifier]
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
	[TypeIdentifier]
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
}
