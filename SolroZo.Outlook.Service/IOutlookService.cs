using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;

using SolroZo.Data.Entities;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using Microsoft.Office.Interop.Outlook;

namespace SolroZo.Outlook.Service
{
	/// <summary>
	/// Service to interact with CloudAPI2
	/// </summary>
	public interface IOutlookService : IDisposable
	{
		/// <summary>
		/// Raised when Access Token is refreshed automatically
		/// </summary>
		event AccessTokenRefreshedHandler AccessTokenRefreshed;

		/// <summary>
		/// Raised when connection status to CloudAPI server changes
		/// </summary>
		event ConnectionStatusChangedHandler ConnectionStatusChanged;

		/// <summary>
		/// Sets callbacks regarding the access token
		/// </summary>
		/// <param name="accessTokenCallbacks">Access Token Callbacks</param>
		void setAccessTokenCallbacks(IAccessTokenCallbacks accessTokenCallbacks);

		/// <summary>
		/// Checks whether the current token is valid
		/// </summary>
		bool IsCurrentTokenValid();

		/// <summary>
		/// Login service using the account information from secured machine store
		/// </summary>
		ServiceReply AutoLogin();

		/// <summary>
		/// Login service using the account information from secured machine store asynchronously
		/// </summary>
		void AutoLoginAsync(Action<ServiceReply> callback);

		/// <summary>
		/// Gets the root node representation asynchronously
		/// </summary>
		void GetRepresentationAsync(bool refresh, Action<ServiceReply<INodeRepresentation>> callback);

		/// <summary>
		/// Gets the node representation of given item asynchronously
		/// </summary>
		void GetRepresentationAsync(Uri itemUri, bool refresh, Action<ServiceReply<INodeRepresentation>, Uri> callback);

		/// <summary>
		/// Login to CloudAPI server
		/// </summary>
		ServiceReply Login(string username, string password, string authCode = null);

		/// <summary>
		/// Login to a given host
		/// </summary>
		ServiceReply LoginToHost(string apiUrl, string username, string password, string authCode = null);

		/// <summary>
		/// Login to a given host asynchronously
		/// </summary>
		void LoginToHostAsync(string apiUrl, string username, string password, Action<ServiceReply> callback, string authCode = null);

		/// <summary>
		/// Tests the connection to a given host
		/// </summary>
		ServiceReply TestConnection(string apiUrl, string username, string password);

		/// <summary>
		/// Tests the connection to a given host asynchronously
		/// </summary>
		void TestConnectionAsync(string apiUrl, string username, string password, Action<ServiceReply> callback);

		/// <summary>
		/// Resets the access token and clears the session
		/// </summary>
		void ResetToken();

		/// <summary>
		/// Logout from the CloudAPI server
		/// </summary>
		ServiceReply Logout();

		/// <summary>
		/// Process attachments of Outlook Item to migrate appropriate to CloudAPI2
		/// </summary>
		Task<ServiceReply> ProcessSolroZos(MailItem comItem, List<RecipientSharePermissions> recipients);

		/// <summary>
		/// Discard service instance
		/// </summary>
		void Shutdown();

		/// <summary>
		/// Attaches a node to the MailItem using SolroZo
		/// </summary>
		ServiceReply CloudAttach(MailItem comItem, INodeRepresentation nodeRepresentation, INodeShareSettings nodeShareSettings);

		/// <summary>
		/// Attaches a local file to the MailItem
		/// </summary>
		ServiceReply LocalAttach(MailItem comItem, string fileName, INodeShareSettings nodeShareSettings, bool deleteSource);

		/// <summary>
		/// Create Folder with given name at specified Path
		/// </summary>
		ServiceReply<IFolderInfo> CreateFolder(Uri parent, string folderName);

		/// <summary>
		/// Get folder information from CloudAPI
		/// </summary>
		ServiceReply<IFolderInfo> GetFolderInfo(Uri uri);

		/// <summary>
		/// Process attachments of Outlook Item to migrate appropriate to CloudAPI2 asynchronously
		/// </summary>
		Task ProcessSolroZosAsync(MailItem comItem, List<RecipientSharePermissions> recipients, Action<OutlookServiceReply<string>> callback);

		/// <summary>
		/// Checks whether an attachment with given name is added internally
		/// </summary>
		bool IsInternalAttachmentAdd(string name);

		/// <summary>
		/// Gets the stored node representation of an attachment
		/// </summary>
		string GetNodeRepresentation(string attachmentId);

		/// <summary>
		/// Stores the node representation of an attachment
		/// </summary>
		void SetNodeRepresentation(string attachmentId, string value);

		/// <summary>
		/// Removes the stored node representation of an attachment
		/// </summary>
		void RemoveNodeRepresentation(string attachmentId);

		/// <summary>
		/// Checks whether the MailItem has secure share option
		/// </summary>
		bool HasSecureShareOption(MailItem comItem);

		/// <summary>
		/// Checks whether solrozo is allowed for the account
		/// </summary>
		bool SolroZoAllowed();

		/// <summary>
		/// Updates a local value indicating solrozo ability for the selected Account
		/// </summary>
		void RefreshSolroZoAllowed();

		/// <summary>
		/// Adds the mail addresses of an address entry to the subscribers
		/// </summary>
		void ProcessAddressEntry(AddressEntry comAddress, ref List<MailAddress> subscribers);

		/// <summary>
		/// Gets the Connection Status
		/// </summary>
		bool IsConnected { get; }
	}
}
