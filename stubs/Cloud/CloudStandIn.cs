// Stand-in for the cloud service's SDK (ICloud): the real service and SDK cannot be had. Accounts,
// settings, the users' trees and the share records live in a data folder (see CloudData.cs);
// tokens live in memory (a restart of the add-in is a server restart). Share links and the
// secure-share send are served over HTTP by CloudHttpServer on the host the user logged in to.
//
// Node URIs: {server}/api/nodes/{user}/{relative path}; the root ("{server}/api/nodes/{user}/") is
// also the workspace ContentsUrl under which CreateFolder makes relative paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.EventsArgs;
using SolroZo.Data.Entities;
using SolroZo.DataLayer.Access.Anchor;
using SolroZo.DataLayer.Entities.Anchor;
using SolroZo.Model.ModelEntities;
using SolroZo.Model.Representation;
using SolroZo.Model.Responses;
using SolroZo.Model.ValueObjects;
using SolroZo.Outlook.Model.Services;

namespace SolroZo.Cloud.StandIn
{
	public sealed class CloudStandIn : ICloud, IDisposable
	{
		/// <summary>
		/// The appSettings key of SolroZo.Outlook.config naming the data folder (empty: default).
		/// </summary>
		public const string DataFolderKey = "CloudStandInDataFolder";

		private const string NodesPath = "/api/nodes/";
		private const string InvalidTokenMessage = "The access token is not valid; please log in again.";

		private sealed class TokenState
		{
			public string User;
			public string BaseUrl;
			public DateTime Expires;
		}

		private sealed class Session
		{
			public CloudAccount Account;
			public string BaseUrl;
		}

		private readonly object _sync = new object();
		private readonly Dictionary<string, TokenState> _tokens = new Dictionary<string, TokenState>();
		private readonly ILogger _logger;
		private readonly IRegistry _registry;
		private readonly CloudHttpServer _server;
		private volatile IAccessTokenCallbacks _callbacks;

		public CloudStandIn(IConfigurationProvider configuration, IRegistry registry, ILogger<CloudStandIn> logger)
		{
			_logger = logger;
			_registry = registry;
			string folder = configuration[DataFolderKey];
			// A relative folder is taken from the config file's folder.
			folder = string.IsNullOrWhiteSpace(folder)
				? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolroZo", "CloudStandIn")
				: Path.Combine(Path.GetDirectoryName(configuration.FilePath), Environment.ExpandEnvironmentVariables(folder.Trim()));
			Data = new CloudData(folder);
			_server = new CloudHttpServer(this, logger);
		}

		/// <summary>
		/// The data folder this instance serves from.
		/// </summary>
		public string DataFolder => Data.Folder;

		internal CloudData Data { get; }

		public event CloudAccessTokenRefreshedHandler AccessTokenRefreshed;

		public void setAccessTokenCallbacks(IAccessTokenCallbacks callbacks)
		{
			_callbacks = callbacks;
		}

		public OperationResponse<IToken> Login(string apiUrl, out int port, string user, string password, string authCode)
		{
			int serverPort = 0;
			OperationResponse<IToken> reply = Guarded<IToken>("Login(apiUrl, out port, ...)", () =>
			{
				Uri server;
				CloudAccount account;
				string message = ParseServer(apiUrl, out server);
				if (message != null)
					return Reply<IToken>(Status.Failure, message, null);

				serverPort = server.Port;
				Status status = CheckCredentials(user, password, authCode, out account, out message);
				if (status != Status.Success)
					return Reply<IToken>(status, message, null);

				string baseUrl = server.GetLeftPart(UriPartial.Authority);
				message = _server.Listen(baseUrl);
				if (message != null)
					return Reply<IToken>(Status.Failure, message, null);

				Data.UserRoot(account);
				string value = CloudData.NewId(32);
				lock (_sync)
					_tokens[value] = new TokenState { User = account.User, BaseUrl = baseUrl, Expires = DateTime.UtcNow + Data.TokenLifetime };
				_logger.InfoFormat("Cloud stand-in: {0} logged in at {1}", account.User, baseUrl);
				return Ok<IToken>(new AccessToken(value));
			});
			port = serverPort;
			return reply;
		}

		public OperationResponse<IToken> Login(string apiUrl, string user, string password)
		{
			return Guarded<IToken>("Login(apiUrl, user, password)", () =>
			{
				Uri server;
				CloudAccount account;
				string message = ParseServer(apiUrl, out server);
				if (message != null)
					return Reply<IToken>(Status.Failure, message, null);

				return Reply<IToken>(CheckCredentials(user, password, null, out account, out message), message, null);
			});
		}

		public bool IsTokenValid(IToken token)
		{
			return ActiveTokenUser(token?.Value, out _) != null;
		}

		public OperationResponse<IUserInfo> GetUserInfoResponse(IToken token)
		{
			return Call<IUserInfo>("GetUserInfoResponse()", token?.Value, s => Ok<IUserInfo>(new CloudUserInfo
			{
				Quota = new CloudQuotaInfo { Limit = Data.QuotaLimit, Usage = Data.Usage(s.Account), MaxFileSize = Data.MaxFileSizeMB },
				AllowUserCreateShare = s.Account.MayCreateShares,
				Workspace = new CloudWorkspaceInfo { DisplayName = s.Account.User, ContentsUrl = NodeUri(s, string.Empty).ToString() },
				RootId = s.Account.RootId,
			}));
		}

		public OperationResponse<IPersonInfo> GetPersonInfoResponse(IToken token)
		{
			return Call<IPersonInfo>("GetPersonInfoResponse()", token?.Value,
				s => Ok<IPersonInfo>(new CloudPersonInfo { SiteAdmin = s.Account.SiteAdmin, SystemAdmin = s.Account.SystemAdmin }));
		}

		/// <summary>
		/// Creates <paramref name="folderName"/> (a name or a relative path "a/b") below the folder
		/// at <paramref name="parent"/>; an existing folder is answered as created.
		/// </summary>
		public OperationResponse<IFolderInfo> CreateFolder(Uri parent, string folderName, IToken token)
		{
			return Call<IFolderInfo>("CreateFolder()", token?.Value, s =>
			{
				string parentPath = RelativePath(s, parent);
				if (parentPath == null || !Directory.Exists(Data.FullPath(s.Account, parentPath)))
					return Reply<IFolderInfo>(Status.Failure, "The parent folder does not exist.", null);
				if (CloudData.Segments(folderName).Length == 0)
					return Reply<IFolderInfo>(Status.Failure, "The folder needs a name.", null);

				string relative = Join(CloudData.Segments(parentPath).Concat(CloudData.Segments(folderName)));
				string full = Data.FullPath(s.Account, relative);
				if (File.Exists(full))
					return Reply<IFolderInfo>(Status.Failure, string.Format("A file named '{0}' already exists.", Path.GetFileName(full)), null);

				Directory.CreateDirectory(full);
				return Ok(FolderInfo(s, relative));
			});
		}

		public OperationResponse<IFolderInfo> GetFolderInfo(Uri uri, IToken token)
		{
			return Call<IFolderInfo>("GetFolderInfo(uri)", token?.Value, s =>
			{
				string relative = RelativePath(s, uri);
				return relative != null && Directory.Exists(Data.FullPath(s.Account, relative))
					? Ok(FolderInfo(s, relative))
					: Reply<IFolderInfo>(Status.Failure, "The folder does not exist.", null);
			});
		}

		public OperationResponse<IFolderInfo> GetFolderInfo(long rootId, string path, IToken token, bool create)
		{
			return Call<IFolderInfo>("GetFolderInfo(rootId, path)", token?.Value, s =>
			{
				if (rootId != s.Account.RootId)
					return Reply<IFolderInfo>(Status.Failure, "The account has no such root.", null);

				string relative = Join(CloudData.Segments(path));
				string full = Data.FullPath(s.Account, relative);
				if (File.Exists(full))
					return Reply<IFolderInfo>(Status.Failure, string.Format("'{0}' is a file.", path), null);
				if (!Directory.Exists(full))
				{
					if (!create)
						return Ok<IFolderInfo>(null);
					Directory.CreateDirectory(full);
				}
				return Ok(FolderInfo(s, relative));
			});
		}

		/// <summary>
		/// Copies the file into the folder (replacing a file of the same name); failures throw.
		/// </summary>
		public Task<IFileInfo> UploadFile(IToken token, long rootId, string filePath, string folderPath)
		{
			return Task.Run(() =>
			{
				using (new MethodLogger(_logger, "CloudStandIn.UploadFile()"))
				{
					Session s;
					if (Authorize(token?.Value, out s) != Status.Success)
						throw new UnauthorizedAccessException(InvalidTokenMessage);
					if (rootId != s.Account.RootId)
						throw new ArgumentException("The account has no such root.");

					FileInfo source = new FileInfo(filePath);
					if (!Directory.Exists(Data.FullPath(s.Account, folderPath)))
						throw new DirectoryNotFoundException(string.Format("The folder '{0}' does not exist.", folderPath));
					if (source.Length > Data.MaxFileSizeMB * 1048576)
						throw new IOException(string.Format("'{0}' is larger than the {1} MB allowed.", source.Name, Data.MaxFileSizeMB));
					if (Data.Usage(s.Account) + source.Length > Data.QuotaLimit)
						throw new IOException("There is not enough space left in the account.");

					string relative = Join(CloudData.Segments(folderPath).Concat(new[] { source.Name }));
					File.Copy(source.FullName, Data.FullPath(s.Account, relative), true);
					CloudNode node = Node(s, relative, false);
					return (IFileInfo)new CloudFileInfo { DisplayName = node.DisplayName, ReferenceUri = node.ReferenceUri, LastModified = node.LastModified, Size = node.Size };
				}
			});
		}

		/// <summary>
		/// Creates a share record; subscriber hashes are made (and returned) only for a share that
		/// requires login. A download limit or expiry of 0 or null means none.
		/// </summary>
		public OperationResponse<IShareLinkContent> GetShareUri(IShareLinkRequestParams requestParams, IToken token)
		{
			return Call<IShareLinkContent>("GetShareUri()", token?.Value, s =>
			{
				if (!s.Account.MayCreateShares && !s.Account.SiteAdmin && !s.Account.SystemAdmin)
					return Reply<IShareLinkContent>(Status.Failure, "This account may not create shares.", null);

				string relative = requestParams == null ? null : RelativePath(s, requestParams.MetadataReferenceUri);
				if (string.IsNullOrEmpty(relative) || Node(s, relative, false) == null)
					return Reply<IShareLinkContent>(Status.Failure, "The item to share does not exist.", null);

				ShareRecord record = new ShareRecord
				{
					Id = CloudData.NewId(12),
					User = s.Account.User,
					Node = relative,
					Created = DateTime.UtcNow,
					Expires = requestParams.ExpireShareAfter > 0 ? DateTime.UtcNow.AddDays(requestParams.ExpireShareAfter.Value) : (DateTime?)null,
					DownloadLimit = requestParams.DownloadLimit > 0 ? requestParams.DownloadLimit : null,
					NotifyOnUpload = requestParams.NotifyOnUpload,
					NotifyOnDownload = requestParams.NotifyOnDownload,
					LoginRequired = requestParams.LoginRequired,
				};
				foreach (MailAddress address in requestParams.LoginRequired && requestParams.Subscribers != null ? requestParams.Subscribers : new List<MailAddress>())
				{
					if (address != null && !record.Subscribers.Any(x => string.Equals(x.Email, address.Address, StringComparison.OrdinalIgnoreCase)))
						record.Subscribers.Add(new ShareSubscriber { Email = address.Address, Hash = CloudData.NewId(16) });
				}
				Data.SaveShare(record);

				return Ok<IShareLinkContent>(new CloudShareLink
				{
					Url = ShareUrl(s.BaseUrl, record.Id),
					SubscriberHashes = record.Subscribers.Select(x => new CloudSubscriberHash { Email = x.Email, Hash = x.Hash }).ToList(),
				});
			});
		}

		public OperationResponse<bool> UpdateSubscriberPermissions(IUpdateSubscriberRequestParams requestParams, IToken token)
		{
			return Call<bool>("UpdateSubscriberPermissions()", token?.Value, s =>
			{
				ShareRecord found = requestParams == null ? null : Data.FindShareByHash(s.Account.User, requestParams.Hash);
				if (found == null)
					return Reply(Status.Failure, "No share of this account has that subscriber.", false);

				Data.UpdateShare(found.Id, r =>
				{
					ShareSubscriber subscriber = r.Subscribers.First(x => x.Hash == requestParams.Hash);
					subscriber.Write = requestParams.WriteAccess;
					subscriber.Delete = requestParams.DeleteAccess;
					return true;
				});
				return Ok(true);
			});
		}

		/// <summary>
		/// The account's root (NodeType.Cloud) with its top-level folders and files. The data is
		/// always read fresh, so <paramref name="refresh"/> changes nothing.
		/// </summary>
		public OperationResponse<INode> GetRepresentation(bool refresh, LoginInfo loginInfo)
		{
			return Call<INode>("GetRepresentation(refresh, loginInfo)", loginInfo?.Token, s => Ok<INode>(Node(s, string.Empty, true)));
		}

		public OperationResponse<INode> GetRepresentation(IToken token, Uri itemUri, bool refresh)
		{
			return Call<INode>("GetRepresentation(token, uri, refresh)", token?.Value, s =>
			{
				string relative = RelativePath(s, itemUri);
				CloudNode node = relative == null ? null : Node(s, relative, true);
				return node == null ? Reply<INode>(Status.Failure, "The item does not exist.", null) : Ok<INode>(node);
			});
		}

		public void Dispose()
		{
			_server.Dispose();
		}

		internal static string ShareUrl(string baseUrl, string id)
		{
			return string.Format("{0}/s/{1}", baseUrl, id);
		}

		/// <summary>
		/// The user of a known, unexpired token (the HTTP side does not refresh tokens), or null.
		/// </summary>
		internal string ActiveTokenUser(string value, out string baseUrl)
		{
			lock (_sync)
			{
				TokenState state;
				if (value == null || !_tokens.TryGetValue(value, out state) || state.Expires <= DateTime.UtcNow)
					state = null;
				baseUrl = state?.BaseUrl;
				return state?.User;
			}
		}

		/// <summary>
		/// An expired token is refreshed (new expiry, same value) when the callbacks answer false.
		/// When they answer true, the callbacks have signed in again: the request carries on under
		/// the same user's newest valid token on this instance, the expired one stays invalid; with
		/// no such login, or no callbacks, the request needs a new login.
		/// </summary>
		private Status Authorize(string tokenValue, out Session session)
		{
			session = null;
			TokenState state;
			bool expired;
			lock (_sync)
			{
				if (tokenValue == null || !_tokens.TryGetValue(tokenValue, out state))
					return Status.AuthenticationRequired;
				expired = state.Expires <= DateTime.UtcNow;
			}

			if (expired)
			{
				// Asked outside the lock: the callbacks may log in again through this instance.
				IAccessTokenCallbacks callbacks = _callbacks;
				if (callbacks == null)
					return Status.AuthenticationRequired;

				if (callbacks.expired(this))
				{
					TokenState expiredState = state;
					lock (_sync)
						state = _tokens.Values.Where(t => t != expiredState && t.User == expiredState.User && t.Expires > DateTime.UtcNow)
							.OrderBy(t => t.Expires).LastOrDefault();
					if (state == null)
						return Status.AuthenticationRequired;
				}
				else
				{
					lock (_sync)
						state.Expires = DateTime.UtcNow + Data.TokenLifetime;
					_logger.Info(() => "Cloud stand-in: access token refreshed");
					AccessTokenRefreshed?.Invoke(this, new AccessTokenRefreshedArgs());
				}
			}

			CloudAccount account = Data.FindAccount(state.User);
			if (account == null)
				return Status.AuthenticationRequired;
			session = new Session { Account = account, BaseUrl = state.BaseUrl };
			return Status.Success;
		}

		private OperationResponse<T> Call<T>(string method, string tokenValue, Func<Session, OperationResponse<T>> body)
		{
			return Guarded(method, () =>
			{
				Session session;
				Status status = Authorize(tokenValue, out session);
				return status == Status.Success ? body(session) : Reply(status, InvalidTokenMessage, default(T));
			});
		}

		private OperationResponse<T> Guarded<T>(string method, Func<OperationResponse<T>> body)
		{
			using (new MethodLogger(_logger, "CloudStandIn." + method))
			{
				try
				{
					return body();
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
				{
					_logger.Warn(() => "Cloud stand-in: " + method + " failed", ex);
					return Reply(Status.Failure, ex.Message, default(T));
				}
			}
		}

		/// <summary>
		/// Null when the address is usable; it must be http on a loopback host. Without a port the
		/// stored "Port" setting applies (the add-in stores "Host" and "Port" apart).
		/// </summary>
		private string ParseServer(string apiUrl, out Uri server)
		{
			server = null;
			if (string.IsNullOrWhiteSpace(apiUrl))
				return "No server address was given.";

			string url = apiUrl.Contains("://") ? apiUrl.Trim() : "http://" + apiUrl.Trim();
			if (Uri.TryCreate(url, UriKind.Absolute, out server) && !Regex.IsMatch(url, @"^[a-z][a-z0-9+.-]*://[^/?#]*:\d+([/?#]|$)", RegexOptions.IgnoreCase))
				url = new EndpointHostBuilder(_registry).GetHostWithPort(url);
			if (!Uri.TryCreate(url, UriKind.Absolute, out server))
				return string.Format("'{0}' is not a server address.", apiUrl);
			if (server.Scheme != Uri.UriSchemeHttp)
				return "The cloud stand-in serves http:// addresses only.";
			return server.IsLoopback ? null : "The cloud stand-in serves loopback hosts only (localhost, 127.0.0.1).";
		}

		private Status CheckCredentials(string user, string password, string authCode, out CloudAccount account, out string message)
		{
			account = Data.FindAccount(user);
			if (account == null || account.Password != password)
			{
				message = "Wrong user name or password.";
				return Status.AuthenticationRequired;
			}
			if (account.Code.Length > 0 && authCode?.Trim() != account.Code)
			{
				message = string.IsNullOrEmpty(authCode) ? "A second-factor code is required." : "The second-factor code is wrong.";
				return Status.AuthenticationCodeRequired;
			}
			message = string.Empty;
			return Status.Success;
		}

		/// <summary>
		/// The path below the user's root of a node URI of this user, or null.
		/// </summary>
		private static string RelativePath(Session s, Uri uri)
		{
			if (uri == null || !uri.IsAbsoluteUri || !uri.AbsolutePath.StartsWith(NodesPath, StringComparison.Ordinal))
				return null;

			string[] parts = uri.AbsolutePath.Substring(NodesPath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
			if (parts.Length == 0 || !string.Equals(parts[0], s.Account.User, StringComparison.OrdinalIgnoreCase))
				return null;
			return Join(CloudData.Segments(string.Join("/", parts.Skip(1))));
		}

		private static Uri NodeUri(Session s, string relative)
		{
			return new Uri(s.BaseUrl + NodesPath + Uri.EscapeDataString(s.Account.User) + "/" + string.Join("/", CloudData.Segments(relative).Select(Uri.EscapeDataString)));
		}

		/// <summary>
		/// A folder (the root as NodeType.Cloud) or a file; null when nothing is there. Folders
		/// always carry a Children list (empty when not listed, so the tree can expand them), files
		/// none.
		/// </summary>
		private CloudNode Node(Session s, string relative, bool listChildren)
		{
			string full = Data.FullPath(s.Account, relative);
			if (File.Exists(full))
			{
				FileInfo file = new FileInfo(full);
				return new CloudNode { DisplayName = file.Name, ReferenceUri = NodeUri(s, relative), LastModified = file.LastWriteTime, Size = file.Length, Type = NodeType.File };
			}
			if (!Directory.Exists(full))
				return null;

			CloudNode node = new CloudNode
			{
				DisplayName = relative.Length == 0 ? s.Account.User : Path.GetFileName(full),
				ReferenceUri = NodeUri(s, relative),
				LastModified = Directory.GetLastWriteTime(full),
				Type = relative.Length == 0 ? NodeType.Cloud : NodeType.Folder,
				Children = new Children(),
			};
			if (listChildren)
			{
				IEnumerable<string> names = Directory.GetDirectories(full).OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
					.Concat(Directory.GetFiles(full).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
					.Select(Path.GetFileName);
				node.Children.List.AddRange(names.Select(n => (INode)Node(s, Join(new[] { relative, n }), false)));
			}
			return node;
		}

		private static IFolderInfo FolderInfo(Session s, string relative)
		{
			return new CloudFolderInfo { Path = "/" + relative, RootId = s.Account.RootId };
		}

		private static string Join(IEnumerable<string> segments)
		{
			return string.Join("/", segments.Where(x => !string.IsNullOrEmpty(x)));
		}

		private static OperationResponse<T> Ok<T>(T result)
		{
			return Reply(Status.Success, string.Empty, result);
		}

		private static OperationResponse<T> Reply<T>(Status status, string message, T result)
		{
			return new OperationResponse<T> { Status = status, Message = message, Result = result };
		}
	}
}
