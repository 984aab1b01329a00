/*
 * Hosts the add-in inside Outlook as a COM add-in and ribbon provider. The constructor builds a
 * dependency container and resolves the services; Outlook's IDTExtensibility2 calls drive startup
 * and shutdown; Ribbon XML callbacks route button clicks into the attach, convert and settings
 * flows. Login runs in three ways: synchronously when the service reports an expired token,
 * asynchronously after startup, power resume or session unlock, and interactively from the
 * settings button. A lock-guarded flag keeps only one asynchronous attempt running. Outlook COM
 * objects obtained here are released explicitly, mostly in finally blocks, and methods that return
 * a MailItem hand ownership to the caller.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;
using AttachmentPolicy = SolroZo.Common.AttachmentPolicy;
using SolroZo.Injection;
using SolroZo.Model.Responses;
using SolroZo.Outlook.AddIn.COMWrappers;
using SolroZo.Outlook.AddIn.Utils;
using SolroZo.Outlook.Resources;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.EventsArgs;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.CustomControls;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Explorer = Microsoft.Office.Interop.Outlook.Explorer;
using Exception = System.Exception;
using IRibbonControl = Microsoft.Office.Core.IRibbonControl;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Rectangle = System.Drawing.Rectangle;
using Shortcut = System.Windows.Forms.Shortcut;

#endregion

namespace SolroZo.Outlook.AddIn
{
	[Guid("b0c87e6a-1801-4b37-98b7-55d959f9faf0")]
	[ProgId("SolroZo.Outlook.AddIn.Connecter")]
	[ComVisible(true)]
	public partial class Connecter : IDisposable, IDTExtensibility2, IRibbonExtensibility
	{
		/// <summary>
		/// Adapter given to the outlook service. When the service reports an expired access token,
		/// the connecter's synchronous Login runs and its true or false result is returned to the
		/// service as the answer.
		/// </summary>
		private class AccessTokenCallbacks : IAccessTokenCallbacks
		{
			private Connecter _connecter;

			public AccessTokenCallbacks(Connecter connecter)
			{
				_connecter = connecter;
			}

			public bool expired(IOutlookService sender)
			{
				return _connecter.Login();
			}
		}

		private const uint OneSecond = 1000;
		private const uint OneMinute = 60000;
		/// <summary>
		/// Lock object for _isLoginInProcess. StartLoginHandling and EndLoginHandling both take it,
		/// so the test-and-set of that flag is atomic across threads.
		/// </summary>
		readonly object _loginMutex = new object();
		private readonly Container _injector;
		private readonly INodeShareSettingsFactory _nodeShareSettingsFactory;
		private readonly IApplicationSettings _applicationSettings;
		private readonly IDirectory _directory;
		private readonly ILogger _logger;
		private readonly IRegistry _registry;
		private readonly IOutlookService _outlookService;
		private readonly ICloudUploadService _cloudUploadService;
		private readonly IMainThreadGuard _mainThreadGuard;
		private SetupShareSettingsUserControl _setupShareSettingsControl;
		private readonly IAttachmentNoticeDialogFactory _attachmentNoticeDialogFactory;
		private readonly IAuthCodeDialogFactory _authCodeDialogFactory;
		/// <summary>
		/// Shared by the auth-code paths in Login and LoginAsync. Each reads Value and skips
		/// showing a dialog when it is already set, and each passes the field by reference to
		/// ShowCustomModalDialog.
		/// </summary>
		private Flag _authCodeDialogShown = new Flag(false);
		private readonly ICloudBrowserFormFactory _cloudBrowserFormFactory;
		private readonly ISecureSharePermissionsWizardFactory _secureSharePermissionsWizardFactory;
		private readonly ISettingsFormFactory _settingsFormFactory;
		private readonly ISetupWizardFormFactory _setupWizardFormFactory;
		private readonly IAttachmentPolicyManager _attachmentPolicyManager;
		/// <summary>
		/// True from a successful StartLoginHandling until the LoginAsync callback calls
		/// EndLoginHandling. The synchronous Login path does not consult it.
		/// </summary>
		private bool _isLoginInProcess;
		private MailItemStore _mailItemStore = new MailItemStore();
		private Microsoft.Office.Interop.Outlook.Application _comApplication;
		private IRibbonUI _comRibbonUI;
		/// <summary>
		/// The interval is 5,400,000 ms. With the default AutoReset the Elapsed handler repeats for
		/// the life of the instance. The timer is enabled in the constructor and is stopped,
		/// unhooked and nulled in Dispose(true).
		/// </summary>
		private System.Timers.Timer _settingsCheckerTimer = new System.Timers.Timer(5400000);
		/// <summary>
		/// The IDTExtensibility2 and ribbon entry points read this and log an error and return when
		/// it is false.
		/// </summary>
		private bool _connectedToOutlook = false;

		#region Initialization and deinitialization

		public Connecter()
		{
			// Needed for all UI dialogs, to support windows visual styles.
			Application.EnableVisualStyles();
			/*
			 * Note: Avoid doing CPU heavy tasks in this function, and instead postpone them to the OnStartupComplete() handler.
			 * Outlook is initializing its objects (e.g. shared Ribbon buttons) while it is instantiating
			 * the add-in/add-ins, and any delay in this function will lead to unexpected results:
			 * For example, Ribbon event handlers can be triggered before the relevant Ribbon buttons are actually created.
			 */
			try
			{
				// Container construction and AssemblyLoader.AutoLoad sit in their own try because
				// the logger itself is resolved from the container, so when any of this throws
				// there is no logger yet.
				this._injector = new Container();
				AssemblyLoader.AutoLoad(this._injector);
				this._logger = this._injector.Resolve<ILogger<Connecter>>();
			}
			catch (Exception ex)
			{
				// Log error to file, because the logger may fail to initialize in this case.
				// We save here full exception info, because in this case
				// we don't have _logger object to do this.
				using (var sw = new StreamWriter("c:\\Debug info.txt"))
					sw.WriteLine(ex);
				// Rethrowing makes the constructor fail, so no instance exists when the container
				// or the logger cannot be built.
				throw;
			}

			using (new MethodLogger(this._logger, "Connecter.Connecter()"))
			{
				// Failures from here on are logged and swallowed, so the instance is still
				// created. Any readonly service not resolved by then keeps its default null.
				try
				{
					this._logger.Info(() => "----==== Start logging session ====----");
					this._logger.Debug(() => "Resolving dependencies...");

					// This add-in is going to attach MSOComponents - needs STA apartment thread to prevent later errors: 
					// "OLE has not been initialized. Cannot operate correctly.", 
					// "Current thread must be set to single thread apartment (STA) mode"
					// and etc.
					if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA) System.Threading.Thread.CurrentThread.SetApartmentState(System.Threading.ApartmentState.STA);

					// resolve all needed services
					this._mainThreadGuard = this._injector.Resolve<IMainThreadGuard>();
					this._directory = this._injector.Resolve<IDirectory>();
					this._registry = this._injector.Resolve<IRegistry>();

					this._applicationSettings = this._injector.Resolve<IApplicationSettings>();

					this._nodeShareSettingsFactory = this._injector.Resolve<INodeShareSettingsFactory>();

					this._outlookService = this._injector.Resolve<IOutlookService>();
					this._cloudUploadService = this._injector.Resolve<ICloudUploadService>();

					this._attachmentNoticeDialogFactory = this._injector.Resolve<IAttachmentNoticeDialogFactory>();
					this._authCodeDialogFactory = this._injector.Resolve<IAuthCodeDialogFactory>();
					this._cloudBrowserFormFactory = this._injector.Resolve<ICloudBrowserFormFactory>();
					this._secureSharePermissionsWizardFactory = this._injector.Resolve<ISecureSharePermissionsWizardFactory>();
					this._settingsFormFactory = this._injector.Resolve<ISettingsFormFactory>();
					this._setupWizardFormFactory = this._injector.Resolve<ISetupWizardFormFactory>();

					this._attachmentPolicyManager = this._injector.Resolve<IAttachmentPolicyManager>();

					// The refresh timer starts at construction, not after Outlook connects, so its
					// first tick comes one full interval after this object is created.
					_settingsCheckerTimer.Elapsed += _settingsCheckerTimer_Elapsed;
					_settingsCheckerTimer.Enabled = true;

					// Loads the share-setting values from the registry once at startup.
					// ConvertToLink reloads them before each conversion, so later registry changes
					// are picked up.
					this._setupShareSettingsControl = new SetupShareSettingsUserControl();
					this._setupShareSettingsControl.SetupSettings(this._registry);

					this._logger.Debug( () => "All dependencies were resolved");

					// From here on the service can call back into Login whenever it detects an
					// expired token.
					this._outlookService.setAccessTokenCallbacks(new AccessTokenCallbacks(this));

					this._outlookService.ConnectionStatusChanged += this._outlookService_ConnectionStatusChanged;

					// SystemEvents are static, so these subscriptions keep this instance reachable
					// until Dispose(true) removes them.
					SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
					SystemEvents.SessionSwitch += this.SystemEvents_SessionSwitch;
				}
				catch (Exception ex)
				{
					if (_logger != null)
						this._logger.Error(() => "Error trying to start Connecter", ex);
				}
			}
		}

		/// <summary>
		/// Atomic test-and-set on _isLoginInProcess. Only the first caller gets true and sets the
		/// flag; every caller during a running login gets false. Example: a resume and an unlock
		/// firing together start one login, and the second call returns false.
		/// </summary>
		private bool StartLoginHandling()
		{
			bool ret;
			using (new MethodLogger(_logger, "Connecter.StartLoginHandling()"))
			{
				lock (_loginMutex)
				{
					if (_isLoginInProcess)
					{
						ret = false;
					}
					else
					{
						_isLoginInProcess = true;
						_logger.Debug(() => "Automatic login session has started");
						ret = true;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Clears the flag under the same lock. LoginAsync calls this from its callback's finally,
		/// so the flag is reset even when showing the auth-code dialog throws.
		/// </summary>
		private void EndLoginHandling()
		{
			using (new MethodLogger(_logger, "Connecter.EndLoginHandling()"))
			{
				lock (_loginMutex)
				{
					_isLoginInProcess = false;
					_logger.Debug( () => "Automatic login session has ended");
				}
			}
		}

		/// <summary>
		/// Ribbon callbacks such as getEnabled and getSupertip are only re-queried after
		/// IRibbonUI.Invalidate. Each status change other than Unknown therefore invalidates the
		/// ribbon to refresh enabled states and tooltips.
		/// </summary>
		private void _outlookService_ConnectionStatusChanged(IOutlookService sender
			, ConnectionStatusChangesArgs args)
		{
			using (new MethodLogger(_logger, "Connecter._outlookService_ConnectionStatusChanged()"))
			{
				this._logger.DebugFormat("_outlookService_ConnectionStatusChanged invoked; Status: '{0}'",
					args.ConnectionStatus);

				// An unexpected call that was seen after failed login but before dialog display in Outlook 2013
				if (args.ConnectionStatus == Status.Unknown)
					return;

				// Built as a delegate so the same code can run directly on the main thread or be
				// marshalled there by the guard.
				Action invalidateUiAction = () =>
				{
					using (new MethodLogger(_logger, "Connecter._outlookService_ConnectionStatusChanged(action)"))
					{
						// Only comEventHandler_Ribbon_OnLoad sets the ribbon reference, so before
						// Outlook loads the custom UI there is nothing to invalidate.
						if (this._comRibbonUI == null)
							return;
						bool wasSuccessful = true;
						this._logger.Debug(() => "Invalidating Ribbon UI");
						try
						{
							this._comRibbonUI.Invalidate();
						}
						catch (Exception ex)
						{
							// these exceptions can happen when COMAddIn is Deregistered and not disconnected;
							// it happens in specific flow and can't be reproduced
							wasSuccessful = false;
							this._logger.DebugFormat("Error during ribbon invalidating; Exception details: {0}"
								, ex);
						}

						if (wasSuccessful)
						{
							this._logger.Debug(() => "Ribbon UI invalidated");
						}
					}
				};
				
				// Invalidate is a COM call on Outlook's ribbon. When the event arrives on another
				// thread, the call is invoked through the main-thread guard.
				if (this._mainThreadGuard.InvokeRequired)
				{
					this._mainThreadGuard.Invoke(invalidateUiAction);
				}
				else
				{
					invalidateUiAction();
				}
			}
		}
		#endregion

		/// <summary>
		/// Runs on a thread-pool thread every 90 minutes and only asks the service to refresh
		/// whether solrozo is allowed. It does not touch COM or the UI directly.
		/// </summary>
		private void _settingsCheckerTimer_Elapsed(object sender, ElapsedEventArgs args)
		{
			using ( new MethodLogger(_logger, "Connecter._settingsCheckerTimer_Elapsed()" ) )
			{
				_outlookService.RefreshSolroZoAllowed();
			}
		}

		#region System event handlers

		// Documentation link: https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.systemevents.powermodechanged
		// Documentation link: https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.powermodes?view=netframework-4.8
		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs args)
		{
			/*
			 * Use to detect resume event after the entire process was suspended.
			 * (`SessionSwitch` event is only fired when user is logged in/out but the process keeps running)
			 */
			using ( new MethodLogger(_logger, "Connecter.SystemEvents_PowerModeChanged()" ) )
			{
				this._logger.DebugFormat("Power mode changed; Current mode is '{0}'", args.Mode);
				// Only a resume with an invalid token triggers a login; suspend and status-change
				// modes are just logged. LoginAsync returns at once if another login is already
				// running.
				if (args.Mode == PowerModes.Resume
				    && !_outlookService.IsCurrentTokenValid())
				{
					LoginAsync();
				}
			}
		}

		// https://learn.microsoft.com/en-us/dotnet/api/microsoft.win32.systemevents.sessionswitch?view=net-9.0
		private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs args)
		{
			using ( new MethodLogger(_logger, "Connecter.SystemEvents_SessionSwitch()" ) )
			{
				_logger.DebugFormat("User switched; Switch reason is '{0}'", args.Reason);
				// Unlock, logon and remote-control connect are the reasons that re-check the
				// token. Lock, logoff and the other reasons are only logged.
				if (args.Reason == SessionSwitchReason.SessionUnlock
				    || args.Reason == SessionSwitchReason.SessionLogon
				    || args.Reason == SessionSwitchReason.SessionRemoteControl)
				{
					if(!_outlookService.IsCurrentTokenValid())
					{
						LoginAsync();
					}
				}
			}
		}
		#endregion

		#region Outlook event handlers

		/// <summary>
		/// Resolves a sender display name through fallbacks. With no send account it uses the
		/// item's SenderName. With an account it tries the account's CurrentUser name, then the
		/// account's UserName, and "Sender" when all are empty. Example: an account is present,
		/// CurrentUser throws, and UserName is "user1", so the result is "user1".
		/// </summary>
		string RetrieveSenderName(MailItem comItem)
		{
			using (new MethodLogger(_logger, "Connecter.RetrieveSenderName()"))
			{
				Account comAccount = comItem.SendUsingAccount;
				try
				{
					string currentUserName = string.Empty;

					if (comAccount == null)
					{
						currentUserName = comItem.SenderName;
					}
					else
					{
						Recipient comRecipient = null;
						try
						{
							// CurrentUser is read through dynamic, so the call is bound at run
							// time. Any failure is logged, and the UserName fallback below is
							// tried next.
							comRecipient = ((dynamic) comAccount).CurrentUser;
							currentUserName = comRecipient.Name;
						}
						catch (Exception exc)
						{
							_logger.DebugFormat("Could not retrieve current user's name; Exception message: {0}"
									, exc);
						}
						finally
						{
							COMReleaser.TryToReleaseComObject(ref comRecipient, _logger);
						}

						if (string.IsNullOrEmpty(currentUserName))
						{
							currentUserName = comAccount.UserName;
						}
					}

					return string.IsNullOrEmpty(currentUserName)
						? "Sender"
						: currentUserName;
				}
				finally
				{
					// The account is released on every path, including the branch where it was
					// null.
					COMReleaser.TryToReleaseComObject(ref comAccount, _logger);
				}
			}
		}

		/// <summary>
		/// Builds a new MailItem from the given one. It saves the source, creates a blank mail,
		/// copies subject, HTML body, on-behalf name and send account, re-adds each recipient with
		/// its type, resolves them, and copies each attachment by kind. On any exception the
		/// partial copy is released and null is returned. On success the caller owns the returned
		/// COM object.
		/// </summary>
		public MailItem CreateMailItemCopy2010(MailItem comItem)
		{
			using (new MethodLogger(_logger, "Connecter.CreateMailItemCopy2010()"))
			{
				MailItem comCopy = null;
				try
				{
					comItem.Save();
					comCopy = _comApplication.CreateItem(OlItemType.olMailItem);
					comCopy.Subject = comItem.Subject;
					comCopy.BodyFormat = OlBodyFormat.olFormatHTML;
					comCopy.HTMLBody = comItem.HTMLBody;
					comCopy.SentOnBehalfOfName = comItem.SentOnBehalfOfName;
					Account comAccount = comItem.SendUsingAccount;
					try
					{
						if (comAccount != null)
						{
							comCopy.SendUsingAccount = comAccount;
						}
					}
					finally
					{
						COMReleaser.TryToReleaseComObject(ref comAccount, _logger);
					}

					// Recipients are copied through their AddressEntry, so AddAddressEntryClone
					// expands distribution lists into individual addresses. Each added address
					// keeps the source recipient's Type (To, CC or BCC).
					Recipients comRecipients = comItem.Recipients;
					try
					{
						int count = comRecipients.Count;
						// Outlook collections are 1-based, so the indexes run from 1 to Count.
						for (int i = 1; i <= count; i++)
						{
							AddressEntry comAddress = null;
							Recipient comRecipient = comRecipients[i];
							try
							{
								comAddress = comRecipient.AddressEntry;
								AddAddressEntryClone(comCopy, comAddress, (OlMailRecipientType)comRecipient.Type);
							}
							finally
							{
								COMReleaser.TryToReleaseComObject(ref comAddress, this._logger);
								COMReleaser.TryToReleaseComObject(ref comRecipient, this._logger);
							}
						}
					}
					finally
					{
						COMReleaser.TryToReleaseComObject(ref comRecipients, this._logger);
					}

					Recipients comCopyRecipients = comCopy.Recipients;
					try
					{
						// Resolves every added address against the address book. The copy's
						// Recipients collection is released right after.
						comCopyRecipients.ResolveAll();
					}
					finally
					{
						COMReleaser.TryToReleaseComObject(ref comCopyRecipients, this._logger);
					}

					Attachments comAttachments = comItem.Attachments;
					try
					{
						int count = comAttachments.Count;
						// CopyAttachment chooses how each attachment is copied, following its
						// order of checks.
						for (int i = 1; i <= count; i++)
						{
							Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];
							try
							{
								CopyAttachment(comItem, comCopy, comAttachment);
							}
							finally
							{
								COMReleaser.TryToReleaseComObject(ref comAttachment, this._logger);
							}
						}
					}
					finally
					{
						COMReleaser.TryToReleaseComObject(ref comAttachments, this._logger);
					}

					return comCopy;
				}
				catch (Exception ex)
				{
					this._logger.Error(() => "Failed to create Outlook 2010 MailItem copy", ex);
					COMReleaser.TryToReleaseComObject(ref comCopy, this._logger);
					return null;
				}
			}
		}

		/// <summary>
		/// Adds an address entry to the item's recipients and flattens groups. An entry without
		/// Members becomes one recipient of the given type. An entry with Members recurses into
		/// each member, so nested lists end up as individual addresses. A null entry adds nothing.
		/// Example: a list of two people added as CC yields two CC recipients.
		/// </summary>
		void AddAddressEntryClone(MailItem comItem, AddressEntry comAddress, OlMailRecipientType recipientType)
		{
			if (comAddress == null)
				return;

			using (new MethodLogger(_logger, "Connecter.AddAddressEntryClone()"))
			{
				AddressEntries comMembers = null;
				Recipients comRecipients = comItem.Recipients;
				try
				{
					comMembers = comAddress.Members;
					if (comMembers == null)
					{
						// The recipient is added by its Address string, and then the type is set
						// on the new Recipient.
						Recipient comRecipient = comRecipients.Add(comAddress.Address);
						try
						{
							comRecipient.Type = (int) recipientType;
						}
						finally
						{
							COMReleaser.TryToReleaseComObject(ref comRecipient, this._logger);
						}
					}
					else
					{
						int count = comMembers.Count;
						for (int i = 1; i <= count; i++)
						{
							AddressEntry comMember = comMembers[i];
							try
							{
								AddAddressEntryClone(comItem, comMember, recipientType);
							}
							finally
							{
								COMReleaser.TryToReleaseComObject(ref comMember, this._logger);
							}
						}
					}
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comMembers, this._logger);
					COMReleaser.TryToReleaseComObject(ref comRecipients, this._logger);
				}
			}
		}

		/// <summary>
		/// The first matching kind wins: IsSolroZo, then IsLocalAttachment, then
		/// IsEmbeddedAttachment (which needs the source item), and otherwise a plain file copy.
		/// Reordering the checks changes which copier handles an attachment that matches more than
		/// one kind.
		/// </summary>
		void CopyAttachment(MailItem comItem, MailItem comCopy, Microsoft.Office.Interop.Outlook.Attachment comAttachment)
		{
			using (new MethodLogger(_logger, "Connecter.CopyAttachment()"))
			{
				if (IsSolroZo(comAttachment))
				{
					CopySolroZo(comCopy, comAttachment);
				}
				else if (IsLocalAttachment(comAttachment))
				{
					CopyLocalAttachment(comCopy, comAttachment);
				}
				else if (IsEmbeddedAttachment(comAttachment, comItem))
				{
					CopyEmbeddedAttachment(comCopy, comAttachment);
				}
				else
				{
					CopyRegularAttachment(comCopy, comAttachment);
				}
			}
		}

		/// <summary>
		/// Copies the attachment through disk. It is saved into a new GUID-named temp directory, so
		/// files with equal names never collide, then added to the copy by value with the original
		/// file name as its display name.
		/// </summary>
		void CopyRegularAttachment(MailItem comCopy, Microsoft.Office.Interop.Outlook.Attachment comAttachment)
		{
			using (new MethodLogger(_logger, "Connecter.CopyRegularAttachment()"))
			{
				string fileName = comAttachment.FileName;
				DirectoryInfo directory =
					_directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
				string path = Path.Combine(directory.FullName, fileName);
				comAttachment.SaveAsFile(path);
				Attachments comAttachments = comCopy.Attachments;
				try
				{
					Microsoft.Office.Interop.Outlook.Attachment comNewAttachment = comAttachments.Add(path,
						OlAttachmentType.olByValue, System.Type.Missing, fileName);
					COMReleaser.TryToReleaseComObject(ref comNewAttachment, this._logger);
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comAttachments, _logger);
				}
			}
		}

		/// <summary>
		/// Waits for a delay that grows with the number of session stores, then resolves an
		/// IDummyItemCleaner from the container and asks it to remove items matching the id and
		/// subject. The sleep blocks the calling thread for the time GetSleepTimeout computes. When
		/// no application object is held, nothing is done.
		/// </summary>
		public void FindDeleteDummyItems(string itemId, string subject)
		{
			using (new MethodLogger(_logger, "Connecter.FindDeleteDummyItems()"))
			{
				var dummyItemInfo = new MailItemInfo {MailItemId = itemId, MailSubject = subject};

				if (this._comApplication == null)
				{
					this._logger.Debug(() => "Outlook has exited, skipping dummy cleanup");
					return;
				}

				this._logger.DebugFormat("{0}: Retrieve stores collection", "FindDeleteDummyItems()");
				// The stores wrapper is needed only for the count and is disposed before the
				// sleep.
				using (var stores = new SessionStores(this._comApplication, this._logger))
				{
					int sleepTimeout = GetSleepTimeout(stores.Count());
					this._logger.DebugFormat("{0}: Delay execution for {1} ms", "FindDeleteDummyItems()",
						sleepTimeout);
					Thread.Sleep(sleepTimeout);
				}

				this._logger.DebugFormat("{0}: Resolve cleaner interface", "FindDeleteDummyItems()");
				var dummyItemCleaner = this._injector.Resolve<IDummyItemCleaner>();
				this._logger.DebugFormat("{0}: Perform deletion", "FindDeleteDummyItems()");
				dummyItemCleaner.CleanupDummyItems(dummyItemInfo.MailItemId, dummyItemInfo.MailSubject);
				this._logger.DebugFormat("{0}: Complete", "FindDeleteDummyItems()");
			}
		}

		/// <summary>
		/// The delay is linear in the store count and capped. The step is (max - min) / 8, and the
		/// extra steps are storeCount - 1, or 8 above eight stores. With the defaults the step is
		/// 500 ms: 1 store gives 2000 ms, 3 give 3000 ms, 8 give 5500 ms, and 9 or more give 6000
		/// ms.
		/// </summary>
		int GetSleepTimeout(int storeCount, int minTimeout = 2000, int maxTimeout = 6000)
		{
			using (new MethodLogger(_logger, "Connecter.GetSleepTimeout()"))
			{
				int sleepStep = (maxTimeout - minTimeout) / 8;
				int storesOverHead = storeCount > 8 ? 8 : storeCount - 1;
				int sleepTimeout = minTimeout + (sleepStep * storesOverHead);
				return sleepTimeout;
			}
		}

		/// <summary>
		/// Searches every valid store for a mail matching the id and subject. It scans each
		/// top-level folder and then only that folder's direct subfolders; deeper levels are not
		/// visited. When MailScanner.SkipFolder rejects a top-level folder, its subfolders are
		/// skipped too. Returns the first match, owned by the caller, or null, and logs the elapsed
		/// time.
		/// </summary>
		public MailItem FindDummyItem(string itemId, string subject)
		{
			using (new MethodLogger(_logger, "Connecter.FindDummyItem()"))
			{
				var sw = new Stopwatch();
				sw.Start();
				this._logger.DebugFormat("Start finding dummy item with id '{0}' and subject '{1}'", itemId,
					subject);
				using (var stores = new SessionStores(this._comApplication, this._logger))
				{
					int nStoreCount = stores.Count();
					// Stores and folders are 1-based COM collections.
					for (int i = 1; i <= nStoreCount; i++)
					{
						using (var store = new SessionStore(stores.Get(i), this._logger))
						{
							if (!store.IsValid())
							{
								this._logger.DebugFormat("Skipping invalid store {0}", i);
								// continue leaves the using block, so the wrapper of the invalid
								// store is still disposed.
								continue;
							}


							var storeFolders = store.GetFolders();
							if (storeFolders == null)
							{
								this._logger.DebugFormat("Skipping null folder list from store {0}", store.DisplayName);
								continue;
							}

							int numFolders = storeFolders.Count;
							for (int folderIndex = 1; folderIndex <= numFolders; folderIndex++)
							{
								Folders subFolders = null;
								var folder = storeFolders[folderIndex];
								try
								{
									if (MailScanner.SkipFolder(folder, this._applicationSettings, this._logger))
									{
										// The finally below still runs on continue and on return,
										// so the folder and its subfolder collection are released
										// on every exit.
										continue;
									}

									var mail = MailScanner.ScanFolder(folder, itemId, subject, this._logger);
									if (mail != null)
									{
										sw.Stop();
										this._logger.DebugFormat(
											"Found item in store '{0}', folder '{1}'; Search took \t{2} ms",
											store.DisplayName, folder.Name, sw);
										// Returning the found mail ends the search across the
										// remaining stores. The mail itself is not released here.
										return mail;
									}

									subFolders = folder.Folders;
									var subFolderCount = subFolders.Count;
									for (int subFolderIndex = 1; subFolderIndex <= subFolderCount; subFolderIndex++)
									{
										var subFolder = subFolders[subFolderIndex];
										try
										{
											if (MailScanner.SkipFolder(subFolder, this._applicationSettings,
												this._logger))
											{
												continue;
											}

											var subMail = MailScanner.ScanFolder(subFolder, itemId, subject,
												this._logger);
											if (subMail != null)
											{
												sw.Stop();
												_logger.DebugFormat(
													"Found item in store '{0}', folder '{1}', subfolder {2}; Search took \t{3} ms",
													store.DisplayName, folder.Name, subFolder.Name, sw);

												return subMail;
											}
										}
										finally
										{
											COMReleaser.TryToReleaseComObject(ref subFolder, this._logger);
										}
									}
								}
								finally
								{
									COMReleaser.TryToReleaseComObject(ref subFolders, this._logger);
									COMReleaser.TryToReleaseComObject(ref folder, this._logger);
								}
							}
						}
					}
				}

				sw.Stop();
				this._logger.DebugFormat("Dummy item was not found - search took \t{0} ms", sw);
				return null;
			}
		}

		/// <summary>
		/// Stops at the first attachment that IsAddInAttachment accepts, because the loop condition
		/// checks ret. A COM error while reading the attachments is logged and reported as false.
		/// </summary>
		bool HasCloudAttach(MailItem comItem)
		{
			using (new MethodLogger(_logger, "Connecter.HasCloudAttach()"))
			{
				Attachments comAttachments = comItem.Attachments;
				try
				{
					bool ret = false;
					int count = comAttachments.Count;
					for (int i = 1; !ret && i <= count; i++)
					{
						Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];
						try
						{
							ret = IsAddInAttachment(comAttachment);
						}
						finally
						{
							COMReleaser.TryToReleaseComObject(ref comAttachment, this._logger);
						}
					}

					return ret;
				}
				catch (Exception exc)
				{
					this._logger.Debug(() => "COM Exception while trying to check HasCloudAttach", exc);
					return false;
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comAttachments, this._logger);
				}
			}
		}

		/// <summary>
		/// True when either IsSolroZo or IsLocalAttachment accepts the attachment. HasCloudAttach
		/// uses it to detect such attachments, and HandleConvertAttach uses it to leave them out.
		/// </summary>
		private bool IsAddInAttachment(Microsoft.Office.Interop.Outlook.Attachment comAttachment)
		{
			bool bRet;
			using (new MethodLogger(_logger, "Connecter.IsAddInAttachment()"))
			{
				bRet = IsSolroZo(comAttachment) || IsLocalAttachment(comAttachment);
			}

			return bRet;
		}

		/// <summary>
		/// Parses the major number from a dotted version string, by default the running Outlook's
		/// Version. Example: in "16.0.6326.1075" the first dot is at index 2, so "16" parses to 16.
		/// A string without a dot ("2016"), one starting with a dot, or one with a non-numeric
		/// prefix logs a warning and returns 0.
		/// </summary>
		public int GetMajorOutlookVersion(string versionString = null)
		{
			int retVal;
			using (new MethodLogger(_logger, "Connecter.GetMajorOutlookVersion()"))
			{
				// "16.0.6326.1075" instead of "2016"
				versionString = versionString ?? this._comApplication.Version;

				int firstDotAt = versionString.IndexOf('.');
				int majorAsInt;
				if (firstDotAt > 0 && Int32.TryParse(versionString.Substring(0, firstDotAt), out majorAsInt))
				{
					retVal = majorAsInt;
				}
				else
				{
					this._logger.WarnFormat("Unrecognized Outlook version: `{0}`", versionString);
					retVal = 0;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Supported means major version 14 or later, so the 0 returned for an unrecognized string
		/// counts as unsupported. Example: "15.0.4569.1506" gives true, and "12.0.0" gives false.
		/// </summary>
		public bool OutlookVersionSupported(string versionString = null)
		{
			bool retVal;
			using (new MethodLogger(_logger, "Connecter.OutlookVersionSupported()"))
			{
				retVal = GetMajorOutlookVersion(versionString) >= 14;
			}

			return retVal;
		}

		public static string GetAppVersion()
		{
			return Application.ProductVersion;
		}

		public static string GetAppName()
		{
			return Application.ProductName;
		}

		/// <summary>
		/// Returns the four-part version of the assembly that contains this class.
		/// </summary>
		string GetAddInVersion()
		{
			string ret;
			using (new MethodLogger(_logger, "Connecter.GetAddInVersion()"))
			{
				ret = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}

			return ret;
		}
		#endregion

		#region MailItem event handlers

		/// <summary>
		/// Filters each newly added attachment before asking the upload service. It skips names
		/// starting with "~WRD" (case-insensitive, e.g. "~wrd0003.jpg"), every attachment while the
		/// service disallows the feature, and attachments the service reports as its own internal
		/// additions. The policy decision then uses the current AttachmentPolicy, the file name and
		/// the size.
		/// </summary>
		void comEventHandler_MailItem_AttachmentAdd(Microsoft.Office.Interop.Outlook.Attachment comAttachment)
		{
			using (new MethodLogger(_logger, "Connecter.comEventHandler_MailItem_AttachmentAdd()"))
			{
				try
				{
					if (comAttachment.DisplayName.StartsWith("~WRD", true, CultureInfo.InvariantCulture))
					{
						// This may be triggered by Word editing of mail message, skip it
						return;
					}

					if (!this._outlookService.SolroZoAllowed())
					{
						return;
					}

					if (this._outlookService.IsInternalAttachmentAdd(comAttachment.DisplayName))
					{
						// Our own signature was added to the outgoing mail and we want to ignore this event
						return;
					}

					ServiceReply<bool> reply = _cloudUploadService.ShouldBeCloudAttached(
						_attachmentPolicyManager.AttachmentPolicy, comAttachment.FileName, comAttachment.Size);
					// Only a successful reply acts. True converts the file to a link and deletes
					// the original attachment. False with a non-empty message shows that message
					// as a policy error. A failed reply leaves the attachment untouched.
					if (reply.Status == ServiceStatus.Success)
					{
						if (reply.Result)
						{
							ConvertToLink(comAttachment);
							// Delete comes after ConvertToLink because the conversion first saves
							// the attachment to disk.
							comAttachment.Delete();
						}
						else if (reply.Message != string.Empty)
						{
							MessageBox.Show(reply.Message, "Attachment is not allowed by policy",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
				finally
				{
					// The attachment is released here on every path, so nothing in this handler
					// may keep it.
					COMReleaser.TryToReleaseComObject(ref comAttachment, this._logger);
				}
			}
		}
		#endregion

		#region Other methods

		/// <summary>
		/// Copies the control's current values into a fresh settings object from the factory. The
		/// values come from the control's most recent SetupSettings registry load.
		/// </summary>
		INodeShareSettings CollectShareSettingsFromControl()
		{
			using (new MethodLogger(_logger, "Connecter.CollectShareSettingsFromControl()"))
			{
				var settings = this._nodeShareSettingsFactory.Create();
				settings.NotifyOnUpload = this._setupShareSettingsControl.NotifyOnUpload;
				settings.NotifyOnDownload = this._setupShareSettingsControl.NotifyOnDownload;
				settings.DownloadLimit = this._setupShareSettingsControl.DownloadLimit;
				settings.ExpireShareAfter = this._setupShareSettingsControl.ExpireShareAfter;
				settings.SecureShare = this._setupShareSettingsControl.SecureShareByDefault;
				return settings;
			}
		}

		/// <summary>
		/// Saves the attachment to a new GUID-named temp directory, with leading spaces trimmed
		/// from the name. If the owning mail is passed in or can be found through the attachment's
		/// Parent, it reloads the share settings and passes the file to AttachAndRemoveTempFile.
		/// When the parent is not a MailItem, nothing is attached.
		/// </summary>
		void ConvertToLink(Microsoft.Office.Interop.Outlook.Attachment comAttachment,
			MailItem comItem = null)
		{
			using ( new MethodLogger(_logger, "Connecter.ConvertToLink()" ) )
			 {
				 var outputFilename = comAttachment.FileName.TrimStart();
				 DirectoryInfo directory =
					 _directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
				 var outputPath = Path.Combine(directory.FullName, outputFilename);
				 comAttachment.SaveAsFile(outputPath);

				 object comParent = null;
				 try
				 {
					// the MailItem may have been earlier resolved for the new inline response behavior of Outlook 2016
					// in that case respect the earlier resolved and not needed to attach it after refresh/update steps
					 if (comItem == null)
					 {
						 // Parent is fetched only when no item was passed. comParent therefore
						 // stays null for a caller-supplied item, and the finally never releases
						 // the caller's object.
						 comParent = comAttachment.Parent;
						 comItem = comParent as MailItem;
					 }

					 if ( comItem != null )
					 {
						 // Reloading here makes the upload use the registry values as they are
						 // now, not as they were at startup.
						 _setupShareSettingsControl.SetupSettings(_registry);
						 AttachAndRemoveTempFile(comItem, outputPath);
					 }
				 }
				 finally
				 {
					 COMReleaser.TryToReleaseComObject(ref comParent, this._logger);
				 }
			 }
		}

		/// <summary>
		/// Synchronous login, used by the expired-token callback. Success returns true. A request
		/// for a two-step code shows the auth-code dialog on the main thread and returns true only
		/// when the dialog closes with OK. Every other status returns false.
		/// </summary>
		bool Login()
		{
			using ( new MethodLogger(_logger, "Connecter.Login()" ) )
			{
				ServiceReply reply = _outlookService.AutoLogin();

				switch (reply.Status)
				{
					case ServiceStatus.Success:
						return true;

					case ServiceStatus.AuthenticationCodeRequired:
						Func<bool> authCodeCallback = () =>
						{
							using ( new MethodLogger(_logger, "Connecter.Login(2-phase authentication callback)") )
							{
								if (_authCodeDialogShown.Value)
								{
									this._logger.Debug(() => "AuthCode Dialog is already shown - skip showing another dialog");
									return false;
								}

								IAuthCodeDialog dlg = this._authCodeDialogFactory.Create();
								using (dlg)
								{
									this._logger.Debug(() => "Showing 2-step auth dialog");

									// If no form is active, we use the main outlook window
									IWin32Window activeForm = Form.ActiveForm;
									// The dialog is parented to the active WinForms form when
									// there is one, otherwise to the active Outlook window.
									IntPtr parentWindow = activeForm != null ? activeForm.Handle : GetOutlookWindowHandle();
									this._logger.DebugFormat( "activeForm is {0}null", activeForm == null ? "" : "not ");
									// With a zero parent handle the && short-circuits, so the
									// dialog is never shown and false is returned.
									return parentWindow != IntPtr.Zero && dlg.ShowCustomModalDialog(parentWindow, ref _authCodeDialogShown) == DialogResult.OK;
								}
							}
						};

						// Invoke returns object, so the marshalled result is cast back to bool.
						return this._mainThreadGuard.InvokeRequired
							? (bool) this._mainThreadGuard.Invoke(authCodeCallback)
							: authCodeCallback();

					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Shows the settings form modally and reports whether it closed with OK.
		/// </summary>
		bool InteractiveLogin()
		{
			using ( new MethodLogger(_logger, "Connecter.InteractiveLogin()" ) )
			{
				using (ISettingsForm settingsForm = this._settingsFormFactory.Create())
				{
					return settingsForm.ShowDialog() == DialogResult.OK;
				}
			}
		}

		/// <summary>
		/// Starts a background login through AutoLoginAsync unless one is already running. When a
		/// code is required, the callback shows the auth-code dialog on the main thread, parented
		/// to the Outlook window. It skips the dialog when there is no window or one is already
		/// open, and ignores the dialog's result. The in-progress flag stays set until the service
		/// calls back.
		/// </summary>
		void LoginAsync()
		{
			using (new MethodLogger(_logger, "Connecter.LoginAsync()"))
			{
				if (!StartLoginHandling())
				{
					this._logger.Debug(()=> "Login already in progress, so not starting another one");
					return;
				}

				Action<ServiceReply> callback = (ServiceReply reply) =>
				{
					using ( new MethodLogger(_logger, "Connecter.LoginAsync(callback)") )
					 {
						 try
						 {
							 if (reply.Status == ServiceStatus.AuthenticationCodeRequired)
							 {
								 Action authCallback = () =>
								 {
									 using ( new MethodLogger(_logger, "Connecter.LoginAsync(2-phase authentication callback)") )
									 {
										 if (_authCodeDialogShown.Value)
										 {
											 this._logger.Debug(() => "AuthCode Dialog is already shown - skip showing another dialog");
											 return;
										 }

										 var activeWindow = GetOutlookWindowHandle();
										 if (activeWindow == IntPtr.Zero)
										 {
											 this._logger.Debug(() => "No Outlook window currently open - skip showing AuthCode dialog");
											 return;
										 }

										 this._logger.Debug(() => "Showing 2-step auth dialog");
										 IAuthCodeDialog dlg = this._authCodeDialogFactory.Create();
										 using (dlg)
										 {
											 dlg.ShowCustomModalDialog(activeWindow, ref _authCodeDialogShown);
										 }
									 }
								 };

								 if (this._mainThreadGuard.InvokeRequired)
								 {
									 this._mainThreadGuard.Invoke(authCallback);
								 }
								 else
								 {
									 authCallback();
								 }
							 }
						 }
						 finally
						 {
							 // Runs for every reply status, so the next LoginAsync can start.
							 EndLoginHandling();
						 }
					 }
				};

				this._outlookService.AutoLoginAsync(callback);
			}
		}

		/// <summary>
		/// Converts every plain attachment of the mail being composed into a link, leaving add-in
		/// and embedded attachments alone. If none remain, an information box is shown and nothing
		/// changes. If no mail item is found, the method returns without a message.
		/// </summary>
		void HandleConvertAttach()
		{
			using (new MethodLogger(_logger, "Connecter.HandleConvertAttach()"))
			{
				List<Microsoft.Office.Interop.Outlook.Attachment> listAttachments =
					new List<Microsoft.Office.Interop.Outlook.Attachment>();

				MailItem comItem = GetMailItem();
				if (comItem == null)
				{
					return;
				}

				try
				{
					Attachments comAttachments = comItem.Attachments;
					try
					{
						int count = comAttachments.Count;
						for (int i = 1; i <= count; i++)
						{
							// Attachments kept in the list are not released here, so their COM
							// references stay valid for the convert step. The outer finally
							// releases them.
							bool doRelease = true;
							Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];
							try
							{
								if (!IsAddInAttachment(comAttachment) &&
								    !IsEmbeddedAttachment(comAttachment, comItem))
								{
									listAttachments.Add(comAttachment);
									doRelease = false;
								}
							}
							finally
							{
								if (doRelease)
								{
									COMReleaser.TryToReleaseComObject(ref comAttachment, this._logger);
								}
							}
						}
					}
					finally
					{
						COMReleaser.TryToReleaseComObject(ref comAttachments, this._logger);
					}

					if (listAttachments.Count == 0)
					{
						MessageBox.Show("There is nothing to convert.", "Information", MessageBoxButtons.OK,
							MessageBoxIcon.Information);
						return;
					}

					// Conversion and deletion happen only after the scan, because deleting while
					// indexing 1 to Count would shift the indexes of later attachments.
					foreach (var attachment in listAttachments)
					{
						this.ConvertToLink(attachment, null);
						attachment.Delete();
					}
				}
				finally
				{
					foreach (var comAttachment in listAttachments)
					{
						Microsoft.Office.Interop.Outlook.Attachment comAttachmentTmp = comAttachment;
						COMReleaser.TryToReleaseComObject(ref comAttachmentTmp, this._logger);
					}

					// The mail item is released only after all of its attachments.
					COMReleaser.TryToReleaseComObject(ref comItem, this._logger);
				}
			}
		}

		/// <summary>
		/// Finds the mail being composed. With an Explorer active it takes the explorer's inline
		/// response; otherwise it takes the active Inspector's current item when that item is a
		/// MailItem. A non-mail item is released and null is returned, and a COMException also
		/// gives null. The inspector and window objects are always released, and the caller owns
		/// the returned item.
		/// </summary>
		MailItem GetMailItem()
		{
			using ( new MethodLogger(_logger, "Connecter.GetMailItem()" ) )
			 {
				 Inspector comInspector = null;

				 MailItem comItem = null;
				 // ActiveWindow returns an Explorer or an Inspector as a plain object, which the
				 // branch below tests.
				 object activeWindow = _comApplication.ActiveWindow();
				 try
				 {
					 try
					 {
						 if (activeWindow is Explorer)
						 {
							 _logger.DebugFormat("{0}: Getting inline e-mail from active explorer (inline)", "GetMailItem()");

							 comItem = GetActiveInlineResponseMailItem();
						 }
						 else
						 {
							 _logger.DebugFormat("{0}: Getting e-mail from active inspector", "GetMailItem()");

							 comInspector = _comApplication.ActiveInspector();
						 
							
							 if (comInspector != null)
							 {
								 object comCurrentItem = comInspector.CurrentItem;
								 try
								 {
									 comItem = comCurrentItem as MailItem;
								 }
								 finally
								 {
									 // Release only if comItem was not assigned yet, otherwise it will be released later
									 if (comItem == null)
									 {
										 COMReleaser.TryToReleaseComObject(ref comCurrentItem, this._logger);
									 }
								 }
							 }
						 }
					 }
					 catch (COMException exc)
					 {
						 _logger.DebugFormat("{0}: COMException while getting MailItem: {1}", "GetMailItem()", exc.Message);
						 COMReleaser.TryToReleaseComObject(ref comItem, this._logger);
					 }
				 }
				 finally
				 {
					 COMReleaser.TryToReleaseComObject(ref comInspector, this._logger);
					 COMReleaser.TryToReleaseComObject(ref activeWindow, this._logger);
				 }
				 
				 _logger.DebugFormat("{0}: Returning {1} mail item", "GetMailItem()", comItem == null ? "no" : "the found");
				 return comItem;
			 }
		}

		/// <summary>
		/// Calls ActiveInlineResponse late-bound through dynamic. Any failure, including the
		/// exception noted below, returns null, and the explorer is released either way.
		/// </summary>
		MailItem GetActiveInlineResponseMailItem()
		{
			using (new MethodLogger(_logger, "Connecter.GetActiveInlineResponseMailItem()"))
			{
				object comExplorer = _comApplication.ActiveExplorer();
				try
				{
					// COMException with message: "The message is not currently open in an Outlook window"
					// if ActiveExplorer() did not have focus
					return ((dynamic) comExplorer).ActiveInlineResponse();
				}
				catch (Exception)
				{
					return null;
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comExplorer, this._logger);
				}
			}
		}

		/// <summary>
		/// Shows the reply's error text in a message box. When the reply carries a message id, it
		/// also finds the matching dummy mail and deletes items that have the derived dummy id and
		/// that mail's subject, only logging any error. If no dummy mail is found, reading its
		/// Subject throws and the catch logs it, so nothing is deleted.
		/// </summary>
		void ShowErrorMessage(OutlookServiceReply<string> outlookReply)
		{
			using (new MethodLogger(_logger, "Connecter.ShowErrorMessage()"))
				{
				var message = outlookReply.Result;
				var messageId = outlookReply.MessageId;
				var messageSubject = outlookReply.MessageSubject;

				this._logger.DebugFormat("Display error message: '{0}'", message);
				MessageBox.Show(message, Resources.Resources.ErrorMsgCaption, MessageBoxButtons.OK,
					MessageBoxIcon.Error);

				if (!string.IsNullOrEmpty(messageId))
				{
					// Undersized attachment is reported on Send.  Need to replace it with local mail
					MailItem comDummyItem = null;
					try
					{
						string dummyId = GetDummyId(messageId);

						// Find the dummy item again
						comDummyItem = FindDummyItem(messageId, messageSubject);

						FindDeleteDummyItems(dummyId, comDummyItem.Subject);
					}
					catch (Exception exc)
					{
						this._logger.DebugFormat(
							"Error removing rejected e-mail message; Subject '{0}', error details: '{1}'",
							messageSubject, exc);
					}
					finally
					{
						COMReleaser.TryToReleaseComObject(ref comDummyItem, this._logger);
					}
				}
			}
		}

		/// <summary>
		/// Appends the literal "dummy" to the id, so "ABC123" becomes "ABC123dummy".
		/// </summary>
		private static string GetDummyId(string originalId)
		{
			return String.Format("{0}{1}", originalId, "dummy");
		}
		#endregion

		#region Deinitialization interface implementation

		/// <summary>
		/// Cleanup runs only when disposing is true; the finalizer path only logs. The steps unhook
		/// the static system events, stop and dispose the timer, detach the service event and
		/// callbacks, dispose the settings control and mail store, and disconnect from Outlook. The
		/// container is disposed last because the outlook service used in the earlier steps was
		/// resolved from it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			using (new MethodLogger(this._logger, "Connecter.Dispose(bool)"))
			{
				if (disposing)
				{
					// Remove event handlers to break object references to this instance
					SystemEvents.PowerModeChanged -= this.SystemEvents_PowerModeChanged;
					SystemEvents.SessionSwitch -= this.SystemEvents_SessionSwitch;

					if (_settingsCheckerTimer != null)
					{
						// The timer is stopped before it is unhooked so no new Elapsed call
						// starts. Setting the field to null lets a second call skip this block.
						_settingsCheckerTimer.Stop();
						_settingsCheckerTimer.Elapsed -= _settingsCheckerTimer_Elapsed;
						_settingsCheckerTimer.Dispose();
						_settingsCheckerTimer = null;
					}

					this._outlookService.ConnectionStatusChanged -= this._outlookService_ConnectionStatusChanged;

					// Clearing the callbacks stops the service from calling Login on this instance
					// after disposal.
					this._outlookService.setAccessTokenCallbacks(null);

					if (this._setupShareSettingsControl != null)
					{
						this._setupShareSettingsControl.Dispose();
					}

					this._mailItemStore.Dispose();

					DisconnectFromOutlook(false);

					if (this._injector != null)
					{
						this._injector.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// SuppressFinalize keeps the finalizer from running after an explicit Dispose.
		/// </summary>
		public void Dispose()
		{
			using (new MethodLogger(_logger, "Connecter.Dispose()"))
			{
				// Dispose of unmanaged resources.
				Dispose(true);

				// Suppress finalization.
				System.GC.SuppressFinalize(this);
			}
		}

		~Connecter()
		{
			using (new MethodLogger(_logger, "Connecter.~Connecter()"))
			{
				Dispose(false);
			}
		}

		/// <summary>
		/// Finds the native handle of the active Outlook window through IOleWindow.GetWindow. It
		/// tries the active window, then the active Explorer, then the active Inspector. It returns
		/// zero when no application object is held or none of them exposes IOleWindow.
		/// </summary>
		IntPtr GetOutlookWindowHandle()
		{
			using (new MethodLogger(_logger, "Connecter(IDTExtensibility2).GetOutlookWindowHandle()"))
			 {
				 if ( this._comApplication == null )
					 return IntPtr.Zero;
				 
				// Determines the handle of the active Outlook window (Inspector or Explorer)
				Explorer comExplorer = null;
				Inspector comInspector = null;
				IOleWindow comWindow = null;
				object comWindowObject = _comApplication.ActiveWindow();
				try
				{
					comWindow = comWindowObject as IOleWindow;
					if (comWindow == null)
					{
						comExplorer = _comApplication.ActiveExplorer();
						comWindow = comExplorer as IOleWindow;
					}

					if (comWindow == null)
					{
						comInspector = _comApplication.ActiveInspector();
						comWindow = comInspector as IOleWindow;
					}

					if (comWindow == null)
					{
						return IntPtr.Zero;
					}

					IntPtr hwnd;
					comWindow.GetWindow(out hwnd);
					return hwnd;
				}
				finally
				{
					// comWindow is one of these objects cast to IOleWindow, so releasing them
					// covers it too.
					COMReleaser.TryToReleaseComObject(ref comInspector, this._logger);
					COMReleaser.TryToReleaseComObject(ref comExplorer, this._logger);
					COMReleaser.TryToReleaseComObject(ref comWindowObject, this._logger);
				}
			}
		}

		#region IDTExtensibility2 Members

		/// <summary>
		/// When not connected, it only logs an error. Otherwise DisconnectFromOutlook(true) tears
		/// down the connection.
		/// </summary>
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			using (new MethodLogger(_logger, "Connecter(IDTExtensibility2).OnDisconnection()"))
			{
				this._logger.DebugFormat("IDTExtensibility2.OnDisconnection() - disconnectMode: {0}", disconnectMode);

				if ( !this._connectedToOutlook )
				{
					this._logger.Error(() => "Got an unexpected Outlook OnDisconnection event");
					return;
				}

				DisconnectFromOutlook(true);
			}
		}

		/// <summary>
		/// Skips with an error when not connected and with a debug message when no application
		/// object is held. Otherwise it runs the deferred initialisation and logs how long it took.
		/// </summary>
		public void OnStartupComplete(ref Array custom)
		{
			using (new MethodLogger(_logger, "Connecter(IDTExtensibility2).OnStartupComplete()"))
			{
				if ( !this._connectedToOutlook )
				{
					this._logger.Error(() => "Got an unexpected Outlook OnStartupComplete event");
					return;
				}

				if (this._comApplication == null)
				{
					this._logger.Debug(()=> "Add-in inactive - ignoring Outlook IDTExtensibility2.OnStartupComplete() call");
					return;
				}

				var sw = new Stopwatch();
				sw.Start();
				try
				{
					InitAfterOutlookStartupComplete();
				}
				finally
				{
					// How long does add add-in (Connecter) take to initialize after Outlook's start-up 
					// has already been done and reported as completed. 
					sw.Stop();
					this._logger.DebugFormat("Add-in after-Outlook-startup initialization took: \t{0} ms", sw.ElapsedMilliseconds);
				}
			}
		}

		/// <summary>
		/// The deferred work is the first background login.
		/// </summary>
		private void InitAfterOutlookStartupComplete()
		{
			using (new MethodLogger(_logger, "Connecter(IDTExtensibility2).InitAfterOutlookStartupComplete()"))
			{
				LoginAsync();
			}
		}

		public void OnAddInsUpdate(ref Array custom)
		{
			using (new MethodLogger(_logger, "Connecter(IDTExtensibility2).OnAddInsUpdate()"))
			{
				if (!_connectedToOutlook)
				{
					this._logger.Error(() => "Got an unexpected Outlook OnAddInsUpdate event");
					return;
				}

				if (this._comApplication == null)
				{
					this._logger.Debug(()=> "Add-in inactive - ignoring Outlook IDTExtensibility2.OnAddInsUpdate() call");
					return;
				}

				logAddIns();
			}
		}
		/// <summary>
		/// Logs the connect state, creator, description, GUID and ProgId of each COM add-in. Item
		/// takes the 1-based index boxed in a ref object.
		/// </summary>
		void logAddIns()
		{
			COMAddIns comAddIns = this._comApplication.COMAddIns;
			try
			{
				int count = comAddIns.Count;
				this._logger.DebugFormat("Detected {0} Outlook COM add-ins", count);
				for (int i = 1; i <= count; i++)
				{
					object index = i;
					var comAddIn = comAddIns.Item(ref index);
					try
					{
						this._logger.DebugFormat("Add-in {0}:", i);
						this._logger.DebugFormat("  Connected: {0}", comAddIn.Connect);
						this._logger.DebugFormat("  Creator: {0}", comAddIn.Creator);
						this._logger.DebugFormat("  Description: `{0}`", comAddIn.Description);
						this._logger.DebugFormat("  GUID: `{0}`", comAddIn.Guid);
						this._logger.DebugFormat("  ProgId: `{0}`", comAddIn.ProgId);
					}
					finally
					{
						COMReleaser.TryToReleaseComObject(ref comAddIn, this._logger);
					}
				}
			}
			finally
			{
				COMReleaser.TryToReleaseComObject(ref comAddIns, this._logger);
			}
		}

		/// <summary>
		/// Applies the same guards as the other handlers and beyond that only logs a warning.
		/// </summary>
		public void OnBeginShutdown(ref Array custom)
		{
			using (new MethodLogger(_logger, "Connecter(IDTExtensibility2).OnBeginShutdown()"))
			{
				if (!_connectedToOutlook)
				{
					this._logger.Error(() => "Got an unexpected Outlook OnBeginShutdown event");
					return;
				}

				if (this._comApplication == null)
				{
					this._logger.Debug(()=> "Add-in inactive - ignoring Outlook IDTExtensibility2.OnBeginShutdown() call");
					return;
				}

				this._logger.Warn(
					() =>
						"IDTExtensibility2.OnBeginShutdown() - expected never to be triggered by supported Office 2010+ versions");
			}
		}

		/// <summary>
		/// Handles Outlook's Quit the same way as OnDisconnection.
		/// </summary>
		private void comEventHandler_Application_Quit()
		{
			using ( new MethodLogger(_logger, "Connecter(IDTExtensibility2).comEventHandler_Application_Quit()" ) )
			{
				if (!_connectedToOutlook)
				{
					this._logger.Error(() => "Got an unexpected Outlook Application.Quit event");
					return;
				}

				DisconnectFromOutlook(true);
			}
		}

		#endregion

		#region IRibbonExtensibility Members

		/// <summary>
		/// Returns Ribbon XML by ribbon id: the Explorer definition for the main window, the
		/// composer definition for the mail compose window, and an empty string, meaning no
		/// customisation, for any other ribbon. It also returns empty when not connected or when no
		/// application object is held.
		/// </summary>
		public string GetCustomUI(string ribbonID)
		{
			using (new MethodLogger(_logger, "Connecter(IRibbonExtensibility).GetCustomUI()"))
			{
				this._logger.DebugFormat("IRibbonExtensibility.GetCustomUI() - ribbonID: `{0}`", ribbonID);

				// N/A. OnConnection() was not invoked
				if (!_connectedToOutlook)
				{
					this._logger.Error(() => "Got an unexpected Outlook IRibbonExtensibility.GetCustomUI() call");
					return string.Empty;
				}

				if (this._comApplication == null)
				{
					this._logger.Debug(()=> "Add-in inactive - ignoring Outlook IRibbonExtensibility.GetCustomUI() call");
					return string.Empty;
				}

				switch (ribbonID)
				{
					case "Microsoft.Outlook.Explorer":
						return GetCustomUI_Explorer();

					case "Microsoft.Outlook.Mail.Compose":
						return GetCustomUI_MailComposer();


					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Split button shared by both definitions. Each callback attribute names a public method
		/// of this class that Office calls by name, so renaming either the method or the attribute
		/// value breaks that control.
		/// </summary>
		private const string ribbonDef_editEmail_splitButton =
		@"<splitButton id=""attachButtonAndMenu"" size=""large"" getEnabled=""comEventHandler_attachButtonAndMenu_GetEnabled"">
  <button
    id=""attachButton""
    getEnabled=""comEventHandler_attachButton_GetEnabled""
    getLabel=""comEventHandler_attachButton_GetLabel""
    getSupertip=""comEventHandler_attachButton_GetSupertip""
    onAction=""comEventHandler_attachButton_Action""
    getImage=""comEventHandler_attachButton_GetImage"" />
  <menu id=""attachButtonMenu"" getSupertip=""comEventHandler_attachButtonMenu_GetSupertip"">
    <button id=""attachButtonMenuItem_attach""
      getLabel=""comEventHandler_attachButtonMenuItem_attach_GetLabel""
      getSupertip=""comEventHandler_attachButtonMenuItem_attach_GetSupertip""
      onAction=""comEventHandler_attachButtonMenuItem_attach_Action""
      getImage=""comEventHandler_attachButtonMenuItem_attach_GetImage"" />
    <button id=""attachButtonMenuItem_convertToSolroZo""
      getLabel=""comEventHandler_attachButtonMenuItem_convertToSolroZo_GetLabel""
      getSupertip=""comEventHandler_attachButtonMenuItem_convertToSolroZo_GetSupertip""
      onAction=""comEventHandler_attachButtonMenuItem_convertToSolroZo_Action""
      getImage=""comEventHandler_attachButtonMenuItem_convertToSolroZo_GetImage"" />
  </menu>
</splitButton>";

		/// <summary>
		/// Adds a group with the settings button to the main Mail tab and overrides the built-in
		/// AttachFile command. For major version 15 or later it also places the attach split button
		/// on the compose-tools Message tab used by inline replies; version 14 gets no contextual
		/// tab.
		/// </summary>
		private string GetCustomUI_Explorer()
		{
			string ribbonDef_Explorer =
@"<customUI xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" onLoad=""comEventHandler_Ribbon_OnLoad"">
  <commands>
    <command idMso=""AttachFile"" onAction=""comEventHandler_BuiltInOutlookCommand_AttachFile"" />
  </commands>
  <ribbon>
    <tabs>
      <tab idMso=""TabMail"">
        <group id=""MainTabSolroZo""
          getLabel=""comEventHandler_RibbonTabGroup_GetLabel"">
          <button
              id=""settingsButton""
              getLabel=""comEventHandler_settingsButton_GetLabel""
              getSupertip=""comEventHandler_settingsButton_GetSupertip""
              onAction=""comEventHandler_settingsButton_Action""
              getImage=""comEventHandler_settingsButton_GetImage""
              getSize=""comEventHandler_settingsButton_GetSize"" />
        </group>
      </tab>
    </tabs>";

			var majorOutlookVersion = this.GetMajorOutlookVersion();

			if (majorOutlookVersion >= 15) //Only need contextual tab available in 2013 and beyond to attach at inline response
			{
				ribbonDef_Explorer += @"
    <contextualTabs>
      <tabSet idMso = ""TabComposeTools"">
        <tab idMso = ""TabMessage"">
          <group id = ""SolroZoInline"" getLabel=""comEventHandler_RibbonTabGroup_GetLabel"">
" + ribbonDef_editEmail_splitButton
					+ @"
          </group>
        </tab>
      </tabSet>
    </contextualTabs>";
			}

			ribbonDef_Explorer += @"
  </ribbon>
</customUI>";

			return ribbonDef_Explorer;
		}

		/// <summary>
		/// Places the attach split button on the new-mail tab and overrides AttachFile there as
		/// well.
		/// </summary>
		private string GetCustomUI_MailComposer()
		{
			string ribbonDef_MailComposer =
@"<customUI xmlns=""http://schemas.microsoft.com/office/2006/01/customui"" onLoad=""comEventHandler_Ribbon_OnLoad"">
  <commands>
    <command idMso=""AttachFile"" onAction=""comEventHandler_BuiltInOutlookCommand_AttachFile"" />
  </commands>
  <ribbon>
    <tabs>
      <tab idMso=""TabNewMailMessage"">
        <group id=""NewMailTabSolroZo""
          getLabel=""comEventHandler_RibbonTabGroup_GetLabel"">
" + ribbonDef_editEmail_splitButton
					+ @"
        </group>
      </tab>
    </tabs>
  </ribbon>
</customUI>";

			return ribbonDef_MailComposer;
		}

		/// <summary>
		/// Office calls this for each custom UI it loads. The previous IRibbonUI is released before
		/// the new one is stored, so invalidation always targets the last one loaded.
		/// </summary>
		public void comEventHandler_Ribbon_OnLoad(IRibbonUI comRibbonUI)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_Ribbon_OnLoad()" ) )
			{
				this._logger.Debug( () => "Connecter.comEventHandler_Ribbon_OnLoad()");

				COMReleaser.TryToReleaseComObject(ref this._comRibbonUI, this._logger);
				this._comRibbonUI = comRibbonUI;
			}
		}

		#region Ribbon handlers

		/// <summary>
		/// Reads the control's Id, so each handler calls this before it releases the control.
		/// </summary>
		void logRibbonControlEventHandler(string eventHandler, IRibbonControl comRibbonControl)
		{
			this._logger.DebugFormat("Connecter.{0}() - control-id: `{1}`", eventHandler, comRibbonControl.Id);
		}

		/// <summary>
		/// Intercepts the built-in Attach File command. Setting cancelDefault to true suppresses
		/// Outlook's own picker and opens the cloud browser instead. When solrozo is not
		/// allowed, the native command always runs.
		/// </summary>
		public void comEventHandler_BuiltInOutlookCommand_AttachFile(IRibbonControl comRibbonControl,
			ref bool cancelDefault)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_BuiltInOutlookCommand_AttachFile()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_BuiltInOutlookCommand_AttachFile", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				// The default false lets Outlook's own Attach File run; only the branches below
				// can switch to the cloud browser.
				cancelDefault = false;

				if (!this._outlookService.SolroZoAllowed())
					return;

				// Asks the user only while the notice is enabled and the policy is not
				// AlwaysCloud. Otherwise NativeClipDisabled alone decides.
				if (this._attachmentPolicyManager.ShowAttachmentNotice
				    && this._attachmentPolicyManager.AttachmentPolicy !=
				    AttachmentPolicy.AttachmentPolicyMode.AlwaysCloud)
				{
					using (var dialog = this._attachmentNoticeDialogFactory.Create())
					{
						var result = dialog.ShowCustomDialog();
						// Cancel leaves cancelDefault false, so the native picker still opens.
						if (result == DialogResult.Cancel)
							return;

						var attach = result == DialogResult.Yes;

						cancelDefault = attach;
						// "Don't show again" stores the choice: the notice is turned off,
						// NativeClipDisabled records it, and Yes also sets the policy to
						// AlwaysCloud. Example: after Yes with this box ticked, later clicks go
						// straight to the cloud browser.
						if (dialog.DontShowAgain)
						{
							this._attachmentPolicyManager.ShowAttachmentNotice = false;
							this._attachmentPolicyManager.NativeClipDisabled = attach;
							if (attach)
								this._attachmentPolicyManager.AttachmentPolicy = AttachmentPolicy
									.AttachmentPolicyMode
									.AlwaysCloud;
						}
					}
				}
				else
				{
					cancelDefault = this._attachmentPolicyManager.NativeClipDisabled;
				}

				if (cancelDefault)
					HandleBrowserAttach();
			}
		}

		/// <summary>
		/// Loads the program icon at 48×48 from the res folder one level above the assembly's
		/// directory and draws it onto a new bitmap of the same size. The caller receives the
		/// bitmap, or null when loading fails.
		/// </summary>
		private Bitmap GetBrandIcon()
		{
			using (new MethodLogger(_logger, "Connecter(IRibbonExtensibility).GetBrandIcon()"))
			{
				try
				{
					string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
						"../res/program-icon.ico");
					using (var icon = new Icon(filePath, 48, 48))
					{
						var bitmap = new Bitmap(icon.Size.Width, icon.Size.Height);
						using (var graphics = Graphics.FromImage(bitmap))
						{
							using (var clone = Icon.FromHandle(icon.Handle))
							{
								graphics.DrawIcon(clone, 0, 0);
							}
						}

						return bitmap;
					}
				}
				catch (Exception ex)
				{
					this._logger.Error(() => "Failed to load /res/program-icon.ico", ex);
					return null;
				}
			}
		}

		public string comEventHandler_RibbonTabGroup_GetLabel(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_RibbonTabGroup_GetLabel()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_RibbonTabGroup_GetLabel", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				// The group label comes from the BrandingName registry value, with an empty string
				// as the default.
				return _registry.GetValue("BrandingName", string.Empty, false);
			}
		}

		/// <summary>
		/// Builds the settings button image the same way GetBrandIcon builds its bitmap.
		/// </summary>
		public Bitmap comEventHandler_settingsButton_GetImage(IRibbonControl comRibbonControl)
		{
			using (new MethodLogger(this._logger, "Connecter(IRibbonExtensibility).comEventHandler_settingsButton_GetImage()"))
			{
				logRibbonControlEventHandler("comEventHandler_settingsButton_GetImage", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);
				try
				{
					string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
						"../res/program-icon.ico");
					using (var icon = new Icon(filePath, 48, 48))
					{
						var bitmap = new Bitmap(icon.Size.Width, icon.Size.Height);
						using (var graphics = Graphics.FromImage(bitmap))
						{
							using (var clone = Icon.FromHandle(icon.Handle))
							{
								graphics.DrawIcon(clone, 0, 0);
							}
						}

						return bitmap;
					}
				}
				catch (Exception ex)
				{
					this._logger.Error(() => "Failed to load /res/program-icon.ico", ex);
					return null;
				}
			}
		}

		public int comEventHandler_settingsButton_GetSize(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_settingsButton_GetSize()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_settingsButton_GetSize", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return (int) RibbonControlSize.rcsLarge;
			}
		}

		public void comEventHandler_settingsButton_Action(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_settingsButton_Action()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_settingsButton_Action", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				// The result of InteractiveLogin is ignored here.
				InteractiveLogin();
			}
		}

		public string comEventHandler_settingsButton_GetLabel(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_settingsButton_GetLabel()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_settingsButton_GetLabel", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return Resources.Resources.SettingsCaption;
			}
		}

		public string comEventHandler_settingsButton_GetSupertip(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_settingsButton_GetSupertip()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_settingsButton_GetSupertip", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return Resources.Resources.SettingsButton_ToolTip;
			}
		}

		/// <summary>
		/// The enabled state follows the service's allowed check and is re-read whenever a
		/// connection status change invalidates the ribbon.
		/// </summary>
		public bool comEventHandler_attachButtonAndMenu_GetEnabled(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonAndMenu_GetEnabled()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonAndMenu_GetEnabled", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return this._outlookService.SolroZoAllowed();
			}
		}

		public void comEventHandler_attachButton_Action(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButton_Action()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButton_Action", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				// Both this button and the attach menu item open the cloud browser through
				// HandleBrowserAttach.
				HandleBrowserAttach();
			}
		}

		public bool comEventHandler_attachButton_GetEnabled(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButton_GetEnabled()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButton_GetEnabled", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return this._outlookService.SolroZoAllowed();
			}
		}

		public string comEventHandler_attachButton_GetSupertip(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButton_GetSupertip()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButton_GetSupertip", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				// When the feature is allowed, the tooltip embeds the branding name; otherwise it
				// shows the disabled text.
				return this._outlookService.SolroZoAllowed()
					? string.Format(Resources.Resources.AttachButton_ToolTip,
						_registry.GetValue("BrandingName", string.Empty, false))
					: Resources.Resources.AttachButtonDisabled_ToolTip;
			}
		}

		public Bitmap comEventHandler_attachButton_GetImage(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButton_GetImage()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButton_GetImage", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return GetBrandIcon();
			}
		}

		public string comEventHandler_attachButton_GetLabel(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButton_GetLabel()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButton_GetLabel", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return Resources.Resources.Attach;
			}
		}

		public string comEventHandler_attachButtonMenu_GetSupertip(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenu_GetSupertip()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenu_GetSupertip", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				// The menu tooltip embeds the BrandingName registry value into the resource format
				// string.
				return string.Format(Resources.Resources.Menu_ToolTip,
					_registry.GetValue("BrandingName", string.Empty, false));
			}
		}

		public void comEventHandler_attachButtonMenuItem_attach_Action(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_attach_Action()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenuItem_attach_Action", comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				HandleBrowserAttach();
			}
		}

		public string comEventHandler_attachButtonMenuItem_attach_GetSupertip(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_attach_GetSupertip()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenuItem_attach_GetSupertip",
					comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return this._outlookService.SolroZoAllowed()
					? string.Format(Resources.Resources.AttachButton_ToolTip,
						_registry.GetValue("BrandingName", string.Empty, false))
					: Resources.Resources.AttachButtonDisabled_ToolTip;
			}
		}

		public Bitmap comEventHandler_attachButtonMenuItem_attach_GetImage(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_attach_GetImage()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenuItem_attach_GetImage",
					comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return Resources.Resources.link_attach_icon;
			}
		}

		public string comEventHandler_attachButtonMenuItem_attach_GetLabel(IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_attach_GetLabel()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenuItem_attach_GetLabel",
					comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return Resources.Resources.AttachFile;
			}
		}

		public string comEventHandler_attachButtonMenuItem_convertToSolroZo_GetSupertip(
			IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_convertToSolroZo_GetSupertip()" ) )
			{
				logRibbonControlEventHandler(
					"comEventHandler_attachButtonMenuItem_convertToSolroZo_GetSupertip",
					comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return string.Format(Resources.Resources.ConvertButton_ToolTip,
					_registry.GetValue("BrandingName", string.Empty, false));
			}
		}

		public string comEventHandler_attachButtonMenuItem_convertToSolroZo_GetLabel(
			IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_convertToSolroZo_GetLabel()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenuItem_convertToSolroZo_GetLabel",
					comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return string.Format(Resources.Resources.Convert,
					_registry.GetValue("BrandingName", string.Empty, false));
			}
		}

		public Bitmap comEventHandler_attachButtonMenuItem_convertToSolroZo_GetImage(
			IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_convertToSolroZo_GetImage()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenuItem_convertToSolroZo_GetImage",
					comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				return GetBrandIcon();
			}
		}

		public void comEventHandler_attachButtonMenuItem_convertToSolroZo_Action(
			IRibbonControl comRibbonControl)
		{
			using ( new MethodLogger(_logger, "Connecter(IRibbonExtensibility).comEventHandler_attachButtonMenuItem_convertToSolroZo_Action()" ) )
			{
				logRibbonControlEventHandler("comEventHandler_attachButtonMenuItem_convertToSolroZo_Action",
					comRibbonControl);
				COMReleaser.TryToReleaseComObject(ref comRibbonControl, this._logger);

				// Converts the current mail's plain attachments into links through
				// HandleConvertAttach.
				HandleConvertAttach();
			}
		}

		#endregion // Ribbon handlers
		#endregion // IRibbonExtensibility Members
		#endregion // Deinitialization interface implementation
	}
}
