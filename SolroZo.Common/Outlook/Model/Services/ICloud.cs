using System;
using System.Threading.Tasks;
using SolroZo.Common.EventsArgs;
using SolroZo.Data.Entities;
using SolroZo.DataLayer.Entities.Anchor;
using SolroZo.Model.ModelEntities;
using SolroZo.Model.Representation;
using SolroZo.Model.Responses;
using SolroZo.Model.ValueObjects;

namespace SolroZo.Outlook.Model.Services
{
	public delegate void CloudAccessTokenRefreshedHandler(ICloud sender, AccessTokenRefreshedArgs args);

	/// <summary>
	/// The cloud file-sharing service, as its SDK offers it.
	/// </summary>
	public interface ICloud
	{
		/// <summary>
		/// Null clears the callbacks.
		/// </summary>
		void setAccessTokenCallbacks(IAccessTokenCallbacks callbacks);

		event CloudAccessTokenRefreshedHandler AccessTokenRefreshed;

		/// <summary>
		/// Logs in at the server's API URL; <paramref name="port"/> is the port the server answers
		/// on. <paramref name="authCode"/> is the second-factor code, or null.
		/// </summary>
		OperationResponse<IToken> Login(string apiUrl, out int port, string user, string password, string authCode);

		/// <summary>
		/// Checks the credentials only.
		/// </summary>
		OperationResponse<IToken> Login(string apiUrl, string user, string password);

		bool IsTokenValid(IToken token);

		OperationResponse<IUserInfo> GetUserInfoResponse(IToken token);

		OperationResponse<IPersonInfo> GetPersonInfoResponse(IToken token);

		OperationResponse<IFolderInfo> CreateFolder(Uri parent, string folderName, IToken token);

		OperationResponse<IFolderInfo> GetFolderInfo(Uri uri, IToken token);

		/// <summary>
		/// Success with a null Result when the folder does not exist.
		/// </summary>
		OperationResponse<IFolderInfo> GetFolderInfo(long rootId, string path, IToken token, bool create);

		Task<IFileInfo> UploadFile(IToken token, long rootId, string filePath, string folderPath);

		OperationResponse<IShareLinkContent> GetShareUri(IShareLinkRequestParams requestParams, IToken token);

		OperationResponse<bool> UpdateSubscriberPermissions(IUpdateSubscriberRequestParams requestParams, IToken token);

		/// <summary>
		/// The account's root node with its children.
		/// </summary>
		OperationResponse<INode> GetRepresentation(bool refresh, LoginInfo loginInfo);

		/// <summary>
		/// The node at <paramref name="itemUri"/> with its children.
		/// </summary>
		OperationResponse<INode> GetRepresentation(IToken token, Uri itemUri, bool refresh);
	}
}
