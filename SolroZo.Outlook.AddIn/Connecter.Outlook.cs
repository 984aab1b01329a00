#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolroZo.Common;
using SolroZo.Outlook.Service.Extensions;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.Interfaces;
using Extensibility;

#endregion

namespace SolroZo.Outlook.AddIn
{
	using Outlook = Microsoft.Office.Interop.Outlook;

	/// <summary>
	/// The Outlook side of the Connecter: connection and disconnection, the application, inspector
	/// and mail item events, attaching through the cloud browser and the copy that is sent in place
	/// of a mail with share links.
	/// </summary>
	public partial class Connecter
	{
		/// <summary>
		/// Kept so that the NewInspector handler stays hooked for the whole session.
		/// </summary>
		private Outlook.Inspectors _comInspectors;
		/// <summary>
		/// The first-run wizard is modeless, so the reference is kept until disconnection.
		/// </summary>
		private ISetupWizardForm _setupWizardForm;

		#region IDTExtensibility2 Members

		/// <summary>
		/// Outlook calls this first. An Outlook older than 2010 leaves the add-in inactive: the
		/// application stays null and every later entry point returns at once.
		/// </summary>
		public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
		{
			using (new MethodLogger(_logger, "Connecter(IDTExtensibility2).OnConnection()"))
			{
				this._logger.DebugFormat("IDTExtensibility2.OnConnection() - connectMode: {0}", ConnectMode);

				// Every other lifecycle and ribbon entry point checks this flag first.
				this._connectedToOutlook = true;

				try
				{
					var comApplication = Application as Outlook.Application;
					if (comApplication == null)
					{
						this._logger.Error(() => "OnConnection() was not given an Outlook Application");
						return;
					}

					string outlookVersion = comApplication.Version;
					this._logger.InfoFormat("Add-in version {0}; host {1} {2}; Outlook version {3}",
						GetAddInVersion(), GetAppName(), GetAppVersion(), outlookVersion);

					if (!OutlookVersionSupported(outlookVersion))
					{
						this._logger.WarnFormat("Outlook version `{0}` is not supported - add-in inactive", outlookVersion);
						COMReleaser.TryToReleaseComObject(ref comApplication, this._logger);
						return;
					}

					this._comApplication = comApplication;
					// The mail searcher behind the dummy-item cleaner is built from the container
					// and needs the Outlook Application.
					this._injector.RegisterInstance<Microsoft.Office.Interop.Outlook.Application>(comApplication);

					((Outlook.ApplicationEvents_11_Event) this._comApplication).ItemSend += comEventHandler_Application_ItemSend;
					((Outlook.ApplicationEvents_11_Event) this._comApplication).Quit += comEventHandler_Application_Quit;
					this._comInspectors = this._comApplication.Inspectors;
					((Outlook.InspectorsEvents_Event) this._comInspectors).NewInspector += comEventHandler_Inspectors_NewInspector;

					// Outlook raises OnStartupComplete only for add-ins loaded at its start-up.
					// One connected later (e.g. from the COM add-ins dialog) starts here instead.
					if (ConnectMode == ext_ConnectMode.ext_cm_AfterStartup)
					{
						InitAfterOutlookStartupComplete();
					}

					ShowSetupWizard();
				}
				catch (Exception ex)
				{
					this._logger.Error(() => "Error connecting to Outlook", ex);
				}
			}
		}

		/// <summary>
		/// Reached up to three times (Application.Quit, OnDisconnection, Dispose); only the first
		/// call does the work. The application is set to null, which later code reads as "Outlook
		/// has exited". The service is shut down only when Outlook itself is closing.
		/// </summary>
		void DisconnectFromOutlook(bool outlookClosing)
		{
			using (new MethodLogger(_logger, "Connecter.DisconnectFromOutlook()"))
			{
				if (this._comApplication == null)
				{
					this._logger.Debug(() => "Not connected to Outlook - nothing to disconnect");
					return;
				}

				this._logger.DebugFormat("Disconnecting from Outlook; Outlook closing: {0}", outlookClosing);

				try
				{
					((Outlook.ApplicationEvents_11_Event) this._comApplication).ItemSend -= comEventHandler_Application_ItemSend;
					((Outlook.ApplicationEvents_11_Event) this._comApplication).Quit -= comEventHandler_Application_Quit;
					if (this._comInspectors != null)
					{
						((Outlook.InspectorsEvents_Event) this._comInspectors).NewInspector -= comEventHandler_Inspectors_NewInspector;
					}
				}
				catch (Exception ex)
				{
					this._logger.Debug(() => "Error unhooking Outlook events", ex);
				}

				// Each tracked mail's cleaner unhooks its events and releases it.
				this._mailItemStore.removeAll();

				if (this._setupWizardForm != null)
				{
					this._setupWizardForm.Dispose();
					this._setupWizardForm = null;
				}

				if (outlookClosing)
				{
					// Waits for send jobs that are already running.
					this._outlookService.Shutdown();
				}

				COMReleaser.TryToReleaseComObject(ref this._comRibbonUI, this._logger);
				COMReleaser.TryToReleaseComObject(ref this._comInspectors, this._logger);
				COMReleaser.TryToReleaseComObject(ref this._comApplication, this._logger);
			}
		}

		/// <summary>
		/// Shows the first-run wizard, modeless over the Outlook window, while the ShowSetupWizard
		/// registry value is not "0". The wizard clears the value when it finishes, and so does the
		/// settings form after a successful connection test.
		/// </summary>
		void ShowSetupWizard()
		{
			using (new MethodLogger(_logger, "Connecter.ShowSetupWizard()"))
			{
				if (this._registry.GetValue("ShowSetupWizard", "0", false) == "0")
				{
					return;
				}

				this._logger.Debug(() => "Showing setup wizard");
				this._setupWizardForm = this._setupWizardFormFactory.Create();
				this._setupWizardForm.Show(GetOutlookWindowHandle());
			}
		}

		#endregion

		#region Outlook event handlers

		/// <summary>
		/// A mail with no link placeholders is sent by Outlook as it is. Otherwise the original is
		/// never sent: it holds only empty placeholder files. It is cancelled, marked with the
		/// dummy id and discarded, and a copy marked with the message id is processed (uploads,
		/// share links written into the body, placeholders removed) and sent by the service. The
		/// dummy is deleted afterwards, or by ShowErrorMessage when processing fails.
		/// </summary>
		void comEventHandler_Application_ItemSend(object Item, ref bool Cancel)
		{
			using (new MethodLogger(_logger, "Connecter.comEventHandler_Application_ItemSend()"))
			{
				var comItem = Item as Outlook.MailItem;
				if (comItem == null)
				{
					return;
				}

				try
				{
					if (!HasCloudAttach(comItem))
					{
						this._logger.Debug(() => "No share links in the mail - Outlook sends it");
						return;
					}

					var recipients = new List<RecipientSharePermissions>();
					if (this._outlookService.HasSecureShareOption(comItem))
					{
						recipients = CollectRecipientSharePermissions(comItem);
						// The wizard edits the permissions in place. Cancel leaves the mail open.
						using (ISecureSharePermissionsWizard wizard =
							this._secureSharePermissionsWizardFactory.Create(recipients))
						{
							if (wizard.ShowDialog() != DialogResult.OK)
							{
								Cancel = true;
								return;
							}
						}
					}

					Cancel = true;

					string messageId = Guid.NewGuid().ToString();
					string dummyId = GetDummyId(messageId);
					string subject = comItem.Subject;

					comItem.SetItemID(this._logger, dummyId);
					Outlook.MailItem comCopy = CreateMailItemCopy2010(comItem);
					if (comCopy == null)
					{
						MessageBox.Show(Resources.Resources.Error_GenericRetry, Resources.Resources.ErrorMsgCaption,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					comCopy.SetItemID(this._logger, messageId);
					comCopy.SetSenderName(this._logger, RetrieveSenderName(comItem));
					// Saved so that FindDummyItem can find the copy after a failure.
					comCopy.Save();

					comItem.SafelyDiscardMailItem(this._logger);

					bool failed = false;
					Action<OutlookServiceReply<string>> onFailure = reply =>
					{
						failed = true;
						Action showErrorAction = () => ShowErrorMessage(reply);
						// The service may report from a worker thread, and message boxes and
						// Outlook calls belong on the main thread.
						if (this._mainThreadGuard.InvokeRequired)
						{
							this._mainThreadGuard.Invoke(showErrorAction);
						}
						else
						{
							showErrorAction();
						}
					};

					Task processing = this._outlookService.ProcessSolroZosAsync(comCopy, recipients, onFailure);
					// FindDeleteDummyItems blocks for a few seconds so that Outlook can finish the
					// send first, so it runs on a worker thread.
					processing.ContinueWith(task =>
					{
						if (task.IsFaulted)
						{
							this._logger.Error(() => "Processing the mail copy failed", task.Exception);
							return;
						}

						if (failed)
						{
							return;
						}

						try
						{
							FindDeleteDummyItems(dummyId, subject);
						}
						catch (Exception ex)
						{
							this._logger.Debug(() => "Error removing the dummy mail item", ex);
						}
					}, TaskScheduler.Default);
				}
				catch (Exception ex)
				{
					this._logger.Error(() => "Error sending mail with share links", ex);
					MessageBox.Show(Resources.Resources.Error_GenericRetry, Resources.Resources.ErrorMsgCaption,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comItem, this._logger);
				}
			}
		}

		/// <summary>
		/// One entry per e-mail address of the recipients, distribution lists expanded, all with
		/// upload and delete allowed until the wizard changes them. The addresses are built the
		/// same way as the share subscribers, so the service can match them.
		/// </summary>
		List<RecipientSharePermissions> CollectRecipientSharePermissions(Outlook.MailItem comItem)
		{
			using (new MethodLogger(_logger, "Connecter.CollectRecipientSharePermissions()"))
			{
				var addresses = new List<MailAddress>();
				Outlook.Recipients comRecipients = comItem.Recipients;
				try
				{
					int count = comRecipients.Count;
					for (int i = 1; i <= count; i++)
					{
						Outlook.AddressEntry comAddress = null;
						Outlook.Recipient comRecipient = comRecipients[i];
						try
						{
							comAddress = comRecipient.AddressEntry;
							if (comAddress != null)
							{
								this._outlookService.ProcessAddressEntry(comAddress, ref addresses);
							}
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

				return addresses
					.Select(address => address.Address)
					.Distinct(StringComparer.OrdinalIgnoreCase)
					.Select(address => new RecipientSharePermissions(address))
					.ToList();
			}
		}

		/// <summary>
		/// Tracks the mail of every new item window, so that attachments added while composing
		/// go through the attachment policy. Other item types are ignored.
		/// </summary>
		void comEventHandler_Inspectors_NewInspector(Outlook.Inspector comInspector)
		{
			using (new MethodLogger(_logger, "Connecter.comEventHandler_Inspectors_NewInspector()"))
			{
				object comCurrentItem = null;
				try
				{
					comCurrentItem = comInspector.CurrentItem;
					var comItem = comCurrentItem as Outlook.MailItem;
					if (comItem != null && TrackMailItem(comItem))
					{
						// The store owns the item now and releases it when it is removed.
						comCurrentItem = null;
					}
				}
				catch (Exception ex)
				{
					this._logger.Debug(() => "Error tracking the item of a new inspector", ex);
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comCurrentItem, this._logger);
					COMReleaser.TryToReleaseComObject(ref comInspector, this._logger);
				}
			}
		}

		/// <summary>
		/// Hooks AttachmentAdd and Close of the mail and keeps it in the mail item store with a
		/// cleaner that unhooks both and releases the mail. Returns false when the mail is already
		/// tracked.
		/// </summary>
		bool TrackMailItem(Outlook.MailItem comItem)
		{
			using (new MethodLogger(_logger, "Connecter.TrackMailItem()"))
			{
				var comEvents = (Outlook.ItemEvents_10_Event) comItem;
				Outlook.ItemEvents_10_CloseEventHandler closeHandler =
					(ref bool Cancel) => comEventHandler_MailItem_Close(comItem);

				try
				{
					this._mailItemStore.add(comItem, () =>
					{
						comEvents.AttachmentAdd -= comEventHandler_MailItem_AttachmentAdd;
						comEvents.Close -= closeHandler;
						Outlook.MailItem comTrackedItem = comItem;
						COMReleaser.TryToReleaseComObject(ref comTrackedItem, this._logger);
					});
				}
				catch (ArgumentException)
				{
					this._logger.Debug(() => "Mail item is already tracked");
					return false;
				}

				comEvents.AttachmentAdd += comEventHandler_MailItem_AttachmentAdd;
				comEvents.Close += closeHandler;
				this._logger.DebugFormat("Tracking {0} mail item(s)", this._mailItemStore.count());
				return true;
			}
		}

		/// <summary>
		/// The item window closed: stop tracking the mail.
		/// </summary>
		void comEventHandler_MailItem_Close(Outlook.MailItem comItem)
		{
			using (new MethodLogger(_logger, "Connecter.comEventHandler_MailItem_Close()"))
			{
				this._mailItemStore.remove(comItem);
			}
		}

		#endregion

		#region Attachments

		/// <summary>
		/// Opens the cloud browser for the mail being composed. Each chosen cloud file or folder
		/// becomes a share-link placeholder, and each local file a local-link placeholder that is
		/// uploaded at send time. The local file itself is never deleted.
		/// </summary>
		void HandleBrowserAttach()
		{
			using (new MethodLogger(_logger, "Connecter.HandleBrowserAttach()"))
			{
				Outlook.MailItem comItem = GetMailItem();
				if (comItem == null)
				{
					return;
				}

				try
				{
					using (ICloudBrowserForm browser = this._cloudBrowserFormFactory.Create())
					{
						if (browser.ShowDialog() != DialogResult.OK)
						{
							return;
						}

						foreach (var selected in browser.SelectedNodes)
						{
							INodeRepresentation node = selected.Key;
							ServiceReply reply = node.Type == NodeRepresentationType.LocalFile
								? this._outlookService.LocalAttach(comItem, node.Path, selected.Value, false)
								: this._outlookService.CloudAttach(comItem, node, selected.Value);

							if (reply.Status != ServiceStatus.Success)
							{
								// The reply message is the exception text, so it is only logged.
								this._logger.ErrorFormat("Unable to attach '{0}': {1}", node.DisplayName, reply.Message);
								MessageBox.Show(string.Format("{0}\r\n\r\n{1}", node.DisplayName, Resources.Resources.Error_GenericRetry),
									Resources.Resources.ErrorMsgCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comItem, this._logger);
				}
			}
		}

		/// <summary>
		/// Attaches the saved file as a local link. The file sits in a temp folder of its own, which
		/// is deleted after the upload at send time (deleteSource).
		/// </summary>
		void AttachAndRemoveTempFile(Outlook.MailItem comItem, string path)
		{
			using (new MethodLogger(_logger, "Connecter.AttachAndRemoveTempFile()"))
			{
				ServiceReply reply = this._outlookService.LocalAttach(comItem, path, CollectShareSettingsFromControl(), true);
				if (reply.Status != ServiceStatus.Success)
				{
					this._logger.ErrorFormat("Unable to attach '{0}' as a link: {1}", path, reply.Message);
					MessageBox.Show(string.Format("{0}\r\n\r\n{1}", Path.GetFileName(path), Resources.Resources.Error_GenericRetry),
						Resources.Resources.ErrorMsgCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		bool IsSolroZo(Outlook.Attachment comAttachment)
		{
			return comAttachment.IsSolroZo(this._logger);
		}

		bool IsLocalAttachment(Outlook.Attachment comAttachment)
		{
			return comAttachment.IsLocalAttachment(this._logger);
		}

		/// <summary>
		/// An inline image or other hidden attachment of the body. The attachment's own mail (its
		/// Parent) decides the body format, and that is the mail given here.
		/// </summary>
		bool IsEmbeddedAttachment(Outlook.Attachment comAttachment, Outlook.MailItem comItem)
		{
			return comAttachment.IsEmbedded(this._logger);
		}

		/// <summary>
		/// Re-adds the cloud-link placeholder to the copy and copies its node, share settings and
		/// temp path.
		/// </summary>
		void CopySolroZo(Outlook.MailItem comCopy, Outlook.Attachment comAttachment)
		{
			using (new MethodLogger(_logger, "Connecter.CopySolroZo()"))
			{
				Outlook.Attachment comNewAttachment = AddAttachmentCopy(comCopy, comAttachment, GetPlaceholderFile(comAttachment));
				try
				{
					comNewAttachment.CopySolroZoProperties(comAttachment, this._logger);
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comNewAttachment, this._logger);
				}
			}
		}

		/// <summary>
		/// Re-adds the local-link placeholder to the copy with the same file, share settings and
		/// delete-source flag, so the file is uploaded when the copy is processed.
		/// </summary>
		void CopyLocalAttachment(Outlook.MailItem comCopy, Outlook.Attachment comAttachment)
		{
			using (new MethodLogger(_logger, "Connecter.CopyLocalAttachment()"))
			{
				string placeholderPath = GetPlaceholderFile(comAttachment);
				Outlook.Attachment comNewAttachment = AddAttachmentCopy(comCopy, comAttachment, placeholderPath);
				try
				{
					comNewAttachment.SetLocalAttachmentProperties(this._logger,
						comAttachment.GetNodeShareSettings(this._logger), placeholderPath,
						comAttachment.GetFilePath(this._logger), comAttachment.GetDeleteSource(this._logger));
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comNewAttachment, this._logger);
				}
			}
		}

		/// <summary>
		/// Re-adds an inline attachment to the copy with its content id, so the cid: references in
		/// the copied HTML body still find it.
		/// </summary>
		void CopyEmbeddedAttachment(Outlook.MailItem comCopy, Outlook.Attachment comAttachment)
		{
			using (new MethodLogger(_logger, "Connecter.CopyEmbeddedAttachment()"))
			{
				Outlook.Attachment comNewAttachment = AddAttachmentCopy(comCopy, comAttachment, SaveToTempFolder(comAttachment));
				try
				{
					comNewAttachment.SetEmbeddedAttachment(this._logger, comAttachment.GetEmbeddedAttachment(this._logger));
				}
				finally
				{
					COMReleaser.TryToReleaseComObject(ref comNewAttachment, this._logger);
				}
			}
		}

		/// <summary>
		/// The placeholder's own temp file when it still exists, otherwise a fresh saved copy.
		/// </summary>
		string GetPlaceholderFile(Outlook.Attachment comAttachment)
		{
			string path = comAttachment.GetTempFilePath(this._logger);
			return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : SaveToTempFolder(comAttachment);
		}

		/// <summary>
		/// Saves the attachment into a new GUID-named temp folder, which keeps equal names apart.
		/// </summary>
		string SaveToTempFolder(Outlook.Attachment comAttachment)
		{
			DirectoryInfo directory =
				this._directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
			string path = Path.Combine(directory.FullName, comAttachment.FileName);
			comAttachment.SaveAsFile(path);
			return path;
		}

		/// <summary>
		/// Adds the file by value under the original attachment's display name. The caller owns
		/// and releases the returned attachment.
		/// </summary>
		Outlook.Attachment AddAttachmentCopy(Outlook.MailItem comCopy, Outlook.Attachment comAttachment, string path)
		{
			Outlook.Attachments comAttachments = comCopy.Attachments;
			try
			{
				return comAttachments.Add(path, Outlook.OlAttachmentType.olByValue, System.Type.Missing,
					comAttachment.DisplayName);
			}
			finally
			{
				COMReleaser.TryToReleaseComObject(ref comAttachments, this._logger);
			}
		}

		#endregion
	}
}
