// Stand-in for Outlook's object model. Outlook is the add-in's host and is not rebuilt: these
// plain in-memory classes implement the project's own embedded Outlook interop interfaces so the
// add-in can run under Mono, with the stand-in window (MainForm) or from tests without a window.
// One store with Inbox, Drafts, Sent Items, Deleted Items and Outbox; mails with real attachment
// bytes; a mail that is really sent is written as .eml into a pickup folder and moved to Sent Items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using OL = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn {

	/// <summary>
	/// The stand-in's settings (appSettings of OutlookStandIn.exe.config), with their defaults.
	/// </summary>
	public static class Settings {
		public static string PickupFolder => Get("PickupFolder", Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OutlookStandIn", "Pickup"));
		public static string UserName => Get("UserName", Environment.UserName);
		public static string UserAddress => Get("UserAddress", Environment.UserName + "@localhost");
		public static string AddInProgId => Get("AddInProgId", "SolroZo.Outlook.AddIn.Connecter");
		public static string AddInAssembly => Get("AddInAssembly", "SolroZo.Outlook.AddIn.dll");

		static string Get(string key, string fallback) {
			string value = ConfigurationManager.AppSettings[key];
			return string.IsNullOrWhiteSpace(value) ? fallback : Environment.ExpandEnvironmentVariables(value);
		}
	}

	/// <summary>
	/// The standard OLE interface Outlook's windows expose their native handle through.
	/// </summary>
	[ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleWindow {
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
	}

	static class Errors {
		public const int E_FAIL = unchecked((int)0x80004005);
		public const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
		public static int Index(object index, int count) {
			int i = Convert.ToInt32(index);
			if (i < 1 || i > count)
				throw new COMException("Array index out of bounds.", E_FAIL);
			return i - 1;
		}
	}

	public class Application : OL.Application {
		readonly List<OleWindow> _windows = new List<OleWindow>();
		Explorer _explorer;

		public Application() : this(Settings.UserName, Settings.UserAddress, Settings.PickupFolder) { }

		public Application(string userName, string userAddress, string pickupFolder) {
			DefaultAccount = new Account(userName, userAddress);
			Session = new NameSpace(userAddress);
			Inspectors = new Inspectors(this);
			COMAddIns = new COMAddIns();
			PickupFolder = pickupFolder;
		}

		/// <summary>The Outlook version this stand-in reports; the add-in reads its major number.</summary>
		public string Version { get; set; } = "16.0.0.0";
		/// <summary>Where sent mails are delivered as .eml files.</summary>
		public string PickupFolder { get; set; }
		public Account DefaultAccount { get; }
		public OL.NameSpace Session { get; }
		public OL.Inspectors Inspectors { get; }
		public Microsoft.Office.Core.COMAddIns COMAddIns { get; }
		/// <summary>The classes windows are made of: the host swaps in ones that also implement the add-in's IOleWindow.</summary>
		public Type ExplorerClass { get; set; } = typeof(Explorer);
		public Type InspectorClass { get; set; } = typeof(Inspector);
		/// <summary>The main folder window, created at first use.</summary>
		public Explorer Explorer => _explorer ?? (_explorer = (Explorer)Activator.CreateInstance(ExplorerClass, this));
		public Store DefaultStore => ((NameSpace)Session).DefaultStore;

		public event OL.ApplicationEvents_11_ItemSendEventHandler ItemSend;
		public event OL.ApplicationEvents_11_QuitEventHandler Quit;
		/// <summary>Raised (on the calling thread) when a mail is saved, moved, sent or deleted.</summary>
		public event EventHandler ItemsChanged;

		public dynamic CreateItem(OL.OlItemType ItemType) {
			if (ItemType != OL.OlItemType.olMailItem)
				throw new COMException("The stand-in creates mail items only.", Errors.E_FAIL);
			return new MailItem(this);
		}

		public object ActiveWindow() {
			lock (_windows) return _windows.LastOrDefault() ?? (object)Explorer;
		}

		public OL.Inspector ActiveInspector() {
			lock (_windows) return _windows.OfType<Inspector>().LastOrDefault();
		}

		public OL.Explorer ActiveExplorer() => Explorer;

		public OL.NameSpace GetNamespace(string Type) {
			if (Type != "MAPI")
				throw new COMException("Only the MAPI namespace exists.", Errors.E_FAIL);
			return Session;
		}

		/// <summary>Makes a window the active one (the host calls it when a form is activated).</summary>
		public void Activate(OleWindow window) {
			lock (_windows) {
				_windows.Remove(window);
				_windows.Add(window);
			}
		}

		internal void Forget(OleWindow window) {
			lock (_windows) _windows.Remove(window);
		}

		/// <summary>Raises Quit, as Outlook does when its last window closes.</summary>
		public void RaiseQuit() => Quit?.Invoke();

		internal void OnItemsChanged() => ItemsChanged?.Invoke(this, EventArgs.Empty);

		internal void Send(MailItem mail) {
			var recipients = mail.RecipientList;
			if (recipients.Count == 0)
				throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.", Errors.E_FAIL);
			if (!mail.Recipients.ResolveAll())
				throw new COMException("Outlook does not recognize one or more names.", Errors.E_FAIL);
			bool cancel = false;
			ItemSend?.Invoke(mail, ref cancel);
			if (cancel)
				return;
			Deliver(mail, recipients);
			mail.MarkSent();
			mail.MoveTo(DefaultStore.GetDefaultFolder(OL.OlDefaultFolders.olFolderSentMail));
			mail.CloseWindow();
			OnItemsChanged();
		}

		void Deliver(MailItem mail, List<Recipient> recipients) {
			var account = mail.SendUsingAccount as Account ?? DefaultAccount;
			using (var message = new MailMessage()) {
				message.From = new MailAddress(account.SmtpAddress, account.UserName);
				foreach (var recipient in recipients) {
					var list = recipient.Type == (int)OL.OlMailRecipientType.olCC ? message.CC
						: recipient.Type == (int)OL.OlMailRecipientType.olBCC ? message.Bcc : message.To;
					list.Add(new MailAddress(recipient.AddressEntry.Address, recipient.Name));
				}
				message.Subject = mail.Subject;
				message.Body = mail.HTMLBody;
				message.IsBodyHtml = mail.BodyFormat != OL.OlBodyFormat.olFormatPlain;
				foreach (Attachment attachment in mail.Attachments)
					message.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(attachment.Content), attachment.FileName));
				Directory.CreateDirectory(PickupFolder);
				using (var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = PickupFolder })
					smtp.Send(message);
			}
		}
	}

	public class NameSpace : OL.NameSpace {
		public NameSpace(string storeName) {
			DefaultStore = new Store(storeName);
			Stores = new Stores(DefaultStore);
		}

		public Store DefaultStore { get; }
		public OL.Stores Stores { get; }

		public OL.MAPIFolder GetDefaultFolder(OL.OlDefaultFolders FolderType) =>
			DefaultStore.GetDefaultFolder(FolderType) ?? throw new COMException("The folder does not exist in this store.", Errors.E_FAIL);
	}

	public class Stores : OL.Stores {
		readonly List<Store> _stores;
		public Stores(params Store[] stores) { _stores = stores.ToList(); }
		public int Count => _stores.Count;
		public OL.Store this[object Index] => _stores[Errors.Index(Index, _stores.Count)];
		public IEnumerator GetEnumerator() => _stores.GetEnumerator();
	}

	/// <summary>A personal store (not Exchange) named after the user's address.</summary>
	public class Store : OL.Store {
		readonly Dictionary<OL.OlDefaultFolders, Folder> _defaults = new Dictionary<OL.OlDefaultFolders, Folder>();

		public Store(string displayName) {
			DisplayName = displayName;
			Root = new Folder(null, displayName);
			Add(OL.OlDefaultFolders.olFolderInbox, "Inbox");
			Add(OL.OlDefaultFolders.olFolderDrafts, "Drafts");
			Add(OL.OlDefaultFolders.olFolderSentMail, "Sent Items");
			Add(OL.OlDefaultFolders.olFolderDeletedItems, "Deleted Items");
			Add(OL.OlDefaultFolders.olFolderOutbox, "Outbox");
		}

		void Add(OL.OlDefaultFolders kind, string name) => _defaults[kind] = Root.AddFolder(name);

		public string DisplayName { get; }
		public Folder Root { get; }
		public OL.OlExchangeStoreType ExchangeStoreType => OL.OlExchangeStoreType.olNotExchange;
		public OL.MAPIFolder GetRootFolder() => Root;
		public Folder GetDefaultFolder(OL.OlDefaultFolders kind) => _defaults.TryGetValue(kind, out var folder) ? folder : null;
	}

	public class Folder : OL.Folder {
		readonly Folders _folders = new Folders();

		public Folder(Folder parent, string name) {
			Parent = parent;
			Name = name;
			Items = new Items();
		}

		public string Name { get; set; }
		public Folder Parent { get; }
		public OL.Items Items { get; }
		public OL.Folders Folders => _folders;
		public string FolderPath => Parent == null ? "\\\\" + Name : Parent.FolderPath + "\\" + Name;
		public IEnumerable<Folder> SubFolders => _folders.Cast<Folder>();
		public IEnumerable<MailItem> Mails => Items.Cast<object>().OfType<MailItem>();

		public Folder AddFolder(string name) {
			var folder = new Folder(this, name);
			_folders.Add(folder);
			return folder;
		}
	}

	public class Folders : OL.Folders {
		readonly List<Folder> _list = new List<Folder>();
		public int Count => _list.Count;

		/// <summary>By 1-based position or by name, as in Outlook.</summary>
		public OL.MAPIFolder this[object Index] => Index is string name
			? _list.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
				?? throw new COMException("The folder does not exist.", Errors.MAPI_E_NOT_FOUND)
			: _list[Errors.Index(Index, _list.Count)];

		internal void Add(Folder folder) => _list.Add(folder);
		public IEnumerator GetEnumerator() => _list.GetEnumerator();
	}

	public class Items : OL.Items {
		readonly List<object> _list = new List<object>();
		public int Count { get { lock (_list) return _list.Count; } }
		public object this[object Index] { get { lock (_list) return _list[Errors.Index(Index, _list.Count)]; } }
		internal void Add(object item) { lock (_list) _list.Add(item); }
		internal void Remove(object item) { lock (_list) _list.Remove(item); }
		public IEnumerator GetEnumerator() { lock (_list) return _list.ToList().GetEnumerator(); }
	}

	public class MailItem : OL.MailItem {
		readonly Application _application;
		readonly Recipients _recipients;
		readonly Attachments _attachments;
		OL.ItemEvents_10_CloseEventHandler _close;

		public MailItem(Application application) {
			_application = application;
			_recipients = new Recipients();
			_attachments = new Attachments(this);
			PropertyAccessor = new PropertyAccessor();
			CreationTime = DateTime.Now;
			SendUsingAccount = application.DefaultAccount;
		}

		public Application Application => _application;
		public string Subject { get; set; } = string.Empty;
		public string HTMLBody { get; set; } = string.Empty;
		public OL.OlBodyFormat BodyFormat { get; set; } = OL.OlBodyFormat.olFormatHTML;
		public OL.Recipients Recipients => _recipients;
		public OL.Attachments Attachments => _attachments;
		public OL.PropertyAccessor PropertyAccessor { get; }
		public OL.Account SendUsingAccount { get; set; }
		public string SentOnBehalfOfName { get; set; } = string.Empty;
		public DateTime CreationTime { get; }
		/// <summary>Empty until the mail is saved for the first time.</summary>
		public string EntryID { get; private set; } = string.Empty;
		/// <summary>The folder holding the mail, null while it was never saved.</summary>
		public Folder Parent { get; private set; }
		public bool Sent { get; private set; }
		public DateTime? SentOn { get; private set; }
		public string SenderName => Sent ? (SendUsingAccount as Account)?.UserName ?? string.Empty : string.Empty;
		internal List<Recipient> RecipientList => _recipients.Cast<Recipient>().ToList();

		public event OL.ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
		event OL.ItemEvents_10_CloseEventHandler OL.ItemEvents_10_Event.Close { add { _close += value; } remove { _close -= value; } }
		/// <summary>Raised when an attachment is added or removed (the compose window lists them).</summary>
		public event EventHandler AttachmentsChanged;

		internal void OnAttachmentAdded(Attachment attachment) {
			AttachmentsChanged?.Invoke(this, EventArgs.Empty);
			AttachmentAdd?.Invoke(attachment);
		}

		internal void OnAttachmentsChanged() => AttachmentsChanged?.Invoke(this, EventArgs.Empty);

		public void Save() {
			if (EntryID.Length == 0)
				EntryID = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
			if (Parent == null)
				MoveTo(_application.DefaultStore.GetDefaultFolder(OL.OlDefaultFolders.olFolderDrafts));
			_application.OnItemsChanged();
		}

		public void Send() => _application.Send(this);

		/// <summary>Moves the mail to Deleted Items, or removes it for good when it is there already or was never saved.</summary>
		public void Delete() {
			CloseWindow();
			var deleted = _application.DefaultStore.GetDefaultFolder(OL.OlDefaultFolders.olFolderDeletedItems);
			if (Parent == null || Parent == deleted)
				MoveTo(null);
			else
				MoveTo(deleted);
			_application.OnItemsChanged();
		}

		/// <summary>Opens (or brings forward) the mail's window. The stand-in's windows are never modal.</summary>
		public void Display(object Modal = null) => ((Inspectors)_application.Inspectors).Open(this);

		/// <summary>Closes the mail's window; olSave and olPromptForSave save it first. The Close event can cancel.</summary>
		public void Close(OL.OlInspectorClose SaveMode) {
			if (SaveMode != OL.OlInspectorClose.olDiscard)
				Save();
			bool cancel = false;
			_close?.Invoke(ref cancel);
			if (!cancel)
				((Inspectors)_application.Inspectors).Remove(this);
		}

		internal void CloseWindow() {
			var inspectors = (Inspectors)_application.Inspectors;
			if (inspectors.Find(this) == null)
				return;
			bool cancel = false;
			_close?.Invoke(ref cancel);
			inspectors.Remove(this);
		}

		internal void MarkSent() {
			Sent = true;
			SentOn = DateTime.Now;
			if (EntryID.Length == 0)
				EntryID = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
		}

		internal void MoveTo(Folder folder) {
			((Items)Parent?.Items)?.Remove(this);
			Parent = folder;
			((Items)folder?.Items)?.Add(this);
		}
	}

	/// <summary>MAPI properties by schema name; a missing one gives MAPI_E_NOT_FOUND as Outlook does.</summary>
	public class PropertyAccessor : OL.PropertyAccessor {
		readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public dynamic GetProperty(string SchemaName) {
			lock (_values)
				if (_values.TryGetValue(SchemaName, out var value))
					return value;
			throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", Errors.MAPI_E_NOT_FOUND);
		}

		public void SetProperty(string SchemaName, object Value) {
			lock (_values) _values[SchemaName] = Value;
		}

		public void DeleteProperty(string SchemaName) {
			lock (_values)
				if (_values.Remove(SchemaName))
					return;
			throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", Errors.MAPI_E_NOT_FOUND);
		}
	}

	public class Attachments : OL.Attachments {
		readonly MailItem _mail;
		readonly List<Attachment> _list = new List<Attachment>();

		public Attachments(MailItem mail) { _mail = mail; }

		public int Count { get { lock (_list) return _list.Count; } }
		public OL.Attachment this[object Index] { get { lock (_list) return _list[Errors.Index(Index, _list.Count)]; } }

		/// <summary>
		/// Copies the file at Source (a path) into the mail, then raises the mail's AttachmentAdd.
		/// Omitted Type means by value; DisplayName defaults to the file name.
		/// </summary>
		public OL.Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null) {
			string path = Source as string;
			if (path == null || !File.Exists(path))
				throw new COMException("Cannot find this file. Verify the path and file name are correct.", Errors.E_FAIL);
			var type = Type is OL.OlAttachmentType t ? t : Type is int i ? (OL.OlAttachmentType)i : OL.OlAttachmentType.olByValue;
			string fileName = Path.GetFileName(path);
			string displayName = DisplayName as string;
			var attachment = new Attachment(_mail, fileName, string.IsNullOrEmpty(displayName) ? fileName : displayName, File.ReadAllBytes(path), type);
			lock (_list) _list.Add(attachment);
			_mail.OnAttachmentAdded(attachment);
			return attachment;
		}

		public void Remove(int Index) {
			lock (_list) _list.RemoveAt(Errors.Index(Index, _list.Count));
			_mail.OnAttachmentsChanged();
		}

		internal int IndexOf(Attachment attachment) { lock (_list) return _list.IndexOf(attachment); }
		internal void Delete(Attachment attachment) {
			lock (_list) _list.Remove(attachment);
			_mail.OnAttachmentsChanged();
		}

		public IEnumerator GetEnumerator() { lock (_list) return _list.ToList().GetEnumerator(); }
	}

	public class Attachment : OL.Attachment {
		const string AttachMethod = "http://schemas.microsoft.com/mapi/proptag/0x37050003";
		readonly MailItem _mail;

		public Attachment(MailItem mail, string fileName, string displayName, byte[] content, OL.OlAttachmentType type) {
			_mail = mail;
			FileName = fileName;
			DisplayName = displayName;
			Content = content;
			Type = type;
			PropertyAccessor = new PropertyAccessor();
			// PR_ATTACH_METHOD: ATTACH_BY_VALUE (1) for a file; the other kinds share Outlook's numbers.
			PropertyAccessor.SetProperty(AttachMethod, (int)type);
		}

		public byte[] Content { get; }
		public string FileName { get; }
		public string DisplayName { get; }
		public OL.OlAttachmentType Type { get; }
		public int Size => Content.Length;
		public object Parent => _mail;
		public OL.PropertyAccessor PropertyAccessor { get; }
		public int Index => ((Attachments)_mail.Attachments).IndexOf(this) + 1;
		public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
		public void Delete() => ((Attachments)_mail.Attachments).Delete(this);
	}

	public class Recipients : OL.Recipients {
		readonly List<Recipient> _list = new List<Recipient>();
		public int Count { get { lock (_list) return _list.Count; } }
		public OL.Recipient this[object Index] { get { lock (_list) return _list[Errors.Index(Index, _list.Count)]; } }

		/// <summary>Adds a To recipient from "address" or "Name &lt;address&gt;".</summary>
		public OL.Recipient Add(string Name) {
			var recipient = new Recipient(Name);
			lock (_list) _list.Add(recipient);
			return recipient;
		}

		public void Remove(int Index) { lock (_list) _list.RemoveAt(Errors.Index(Index, _list.Count)); }

		/// <summary>The stand-in has no address book: only SMTP addresses resolve.</summary>
		public bool ResolveAll() { lock (_list) return _list.All(r => r.Resolved); }

		public IEnumerator GetEnumerator() { lock (_list) return _list.ToList().GetEnumerator(); }
	}

	public class Recipient : OL.Recipient {
		public Recipient(string name) {
			Name = name;
			Type = (int)OL.OlMailRecipientType.olTo;
			try {
				var address = new MailAddress(name.Trim());
				Name = string.IsNullOrEmpty(address.DisplayName) ? address.Address : address.DisplayName;
				AddressEntry = new AddressEntry(Name, address.Address);
			}
			catch (FormatException) {
				// Not an SMTP address: the recipient stays unresolved.
			}
		}

		public string Name { get; }
		public int Type { get; set; }
		public OL.AddressEntry AddressEntry { get; set; }
		public bool Resolved => AddressEntry != null;
	}

	public class AddressEntry : OL.AddressEntry {
		public AddressEntry(string name, string address) {
			Name = name;
			Address = address;
		}

		public string Name { get; set; }
		public string Address { get; set; }
		public OL.OlAddressEntryUserType AddressEntryUserType => OL.OlAddressEntryUserType.olSmtpAddressEntry;
		/// <summary>Null: a plain SMTP address is not a distribution list.</summary>
		public OL.AddressEntries Members => null;
		/// <summary>Null: the stand-in has no Exchange directory.</summary>
		public OL.ExchangeUser GetExchangeUser() => null;
	}

	public class Account : OL.Account {
		public Account(string userName, string smtpAddress, OL.OlAccountType accountType = OL.OlAccountType.olPop3) {
			UserName = userName;
			SmtpAddress = smtpAddress;
			AccountType = accountType;
		}

		public string UserName { get; }
		public string SmtpAddress { get; }
		public string DisplayName => SmtpAddress;
		public OL.OlAccountType AccountType { get; }
		/// <summary>Reached by the add-in through dynamic, so it is public on the class.</summary>
		public OL.Recipient CurrentUser => new Recipient(UserName + " <" + SmtpAddress + ">");
	}

	/// <summary>An Outlook window: the host gives it the native handle of its form.</summary>
	public abstract class OleWindow : IOleWindow {
		protected OleWindow(Application application) { Application = application; }

		public Application Application { get; }
		public IntPtr Handle { get; set; }
		public bool ContextHelpMode { get; private set; }
		public virtual void GetWindow(out IntPtr phwnd) { phwnd = Handle; }
		public virtual void ContextSensitiveHelp(bool fEnterMode) { ContextHelpMode = fEnterMode; }
		public void Activate() => Application.Activate(this);
	}

	public class Explorer : OleWindow, OL.Explorer {
		public Explorer(Application application) : base(application) {
			CurrentFolder = application.DefaultStore.GetDefaultFolder(OL.OlDefaultFolders.olFolderInbox);
		}

		public Folder CurrentFolder { get; set; }

		/// <summary>
		/// Called by the add-in as a method through dynamic. The stand-in's explorer has no
		/// reading pane, so there is never an inline response (Outlook gives null then too).
		/// </summary>
		public object ActiveInlineResponse() => null;
	}

	public class Inspector : OleWindow, OL.Inspector {
		public Inspector(Application application, MailItem item) : base(application) { Item = item; }

		public MailItem Item { get; }
		public object CurrentItem => Item;
		/// <summary>Raised when the window closes (the host closes its form).</summary>
		public event EventHandler Closed;
		internal void OnClosed() => Closed?.Invoke(this, EventArgs.Empty);
	}

	public class Inspectors : OL.Inspectors {
		readonly Application _application;
		readonly List<Inspector> _list = new List<Inspector>();

		public Inspectors(Application application) { _application = application; }

		public int Count { get { lock (_list) return _list.Count; } }
		public OL.Inspector this[object Index] { get { lock (_list) return _list[Errors.Index(Index, _list.Count)]; } }
		public event OL.InspectorsEvents_NewInspectorEventHandler NewInspector;
		/// <summary>Raised after NewInspector, when the window is to be shown (the host shows a form).</summary>
		public event Action<Inspector> Opened;

		public Inspector Find(MailItem item) { lock (_list) return _list.FirstOrDefault(i => i.Item == item); }

		internal void Open(MailItem item) {
			var inspector = Find(item);
			if (inspector == null) {
				inspector = (Inspector)Activator.CreateInstance(_application.InspectorClass, _application, item);
				lock (_list) _list.Add(inspector);
				NewInspector?.Invoke(inspector);
				inspector.Activate();
				Opened?.Invoke(inspector);
			}
			inspector.Activate();
		}

		internal void Remove(MailItem item) {
			var inspector = Find(item);
			if (inspector == null)
				return;
			lock (_list) _list.Remove(inspector);
			_application.Forget(inspector);
			inspector.OnClosed();
		}

		public IEnumerator GetEnumerator() { lock (_list) return _list.ToList().GetEnumerator(); }
	}

	public class COMAddIns : Microsoft.Office.Core.COMAddIns {
		readonly List<COMAddIn> _list = new List<COMAddIn>();
		public int Count => _list.Count;

		/// <summary>By 1-based position, ProgId or GUID.</summary>
		public Microsoft.Office.Core.COMAddIn Item(ref object Index) {
			string key = Index as string;
			return key == null ? _list[Errors.Index(Index, _list.Count)]
				: _list.FirstOrDefault(a => string.Equals(a.ProgId, key, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(a.Guid, key, StringComparison.OrdinalIgnoreCase))
				?? throw new COMException("The add-in is not registered.", Errors.E_FAIL);
		}

		public void Add(COMAddIn addIn) => _list.Add(addIn);
	}

	public class COMAddIn : Microsoft.Office.Core.COMAddIn {
		public COMAddIn(string progId, string guid, string description) {
			ProgId = progId;
			Guid = guid;
			Description = description;
		}

		public string Description { get; set; }
		public string ProgId { get; }
		public string Guid { get; }
		public bool Connect { get; set; }
		/// <summary>The four-character code of the creating application ("OUTL").</summary>
		public int Creator => 0x4F55544C;
		/// <summary>The add-in object the host created.</summary>
		public object Object { get; set; }
	}
}
