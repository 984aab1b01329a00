/*
 * Connects an Outlook add-in to a cloud file service: it logs in, keeps the session token in a
 * distributed cache under "Service_Token", and turns mail attachments into share links. Cloud
 * nodes and local files become empty placeholder attachments in GUID-named temp folders. Each
 * placeholder is tagged with a GUID whose serialized node is kept in an in-memory dictionary. When
 * mail is processed, those IDs are read back to request links, secure-share hashes are sent per
 * recipient, and the mail is either sent or stripped and deleted. Background calls run on an
 * injected thread pool behind a job counter that Shutdown closes and waits on.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using SolroZo.Outlook.Service.Extensions;
using Microsoft.Office.Interop.Outlook;
using SolroZo.Model.Representation;
using SolroZo.Outlook.Service.ServiceUtils;
using SolroZo.Outlook.Service.EventsArgs;
using SolroZo.Outlook.Model.Services;
using SolroZo.Common;
using SolroZo.Common.Exceptions;
using SolroZo.Model.ModelEntities;
using SolroZo.Data.Entities;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Model.Responses;
using SolroZo.Common.Abstractions;
using SolroZo.Common.EventsArgs;
using SolroZo.DataLayer.Entities.Anchor;
using SolroZo.DataLayer.Access.Anchor;
using SolroZo.Model.ValueObjects;
using Exception = System.Exception;

namespace SolroZo.Outlook.Service
{
    public partial class OutlookService : IOutlookService, IDisposable
    {
        /// <summary>
        /// Upper bound for a full placeholder file path, matching the classic Windows path limit.
        /// Longer paths built by AttachRepresentation and AttachLocalFile go through
        /// TruncateFilePath, which brings them down to 259 characters.
        /// </summary>
        private const int MaxPathLen = 260;

        /// <summary>
        /// Lock and Monitor wait object for the async job protocol. AsyncJobEnter, AsyncJobExit and
        /// Shutdown read or change _asyncTasksAllowed and _asyncTaskCounter only while holding it.
        /// </summary>
        private readonly object _asyncTaskMutex = new object();
        /// <summary>
        /// Cleared by Shutdown and never set back. After that, every queued async wrapper returns
        /// without running its work or calling its callback.
        /// </summary>
        private bool _asyncTasksAllowed = true;

        /// <summary>
        /// Supplies UploadFolder and UploadRootId for ConvertLocalToSolroZoAsync.
        /// </summary>
        private IAttachmentPolicyManager _attachmentPolicyManager;

        private readonly IBodyFormatter _bodyFormatter;
        private readonly ICloud _cloud;
        private readonly IDirectory _directory;
        private readonly IDistributedCache _distributedCache;
        private readonly ILogger _logger;
        private readonly INodeRepresentationFactory _nodeFactory;
        private readonly IRegistry _registry;

        /// <summary>
        /// Guards _nodeRepresentations. All three node representation methods take it, so
        /// thread-pool jobs and the Outlook thread can share the dictionary.
        /// </summary>
        private object _nodeRepresentationLocker = new object();
        /// <summary>
        /// Names of attachments being added by this service itself; the list also serves as its own
        /// lock. It is a List rather than a set, so a name added by two guards stays listed until
        /// both remove it.
        /// </summary>
        private List<string> _internallyAddedAttachmentNames = new List<string>();
        /// <summary>
        /// Number of async jobs between AsyncJobEnter and AsyncJobExit. When it falls back to zero
        /// the mutex is pulsed to wake Shutdown.
        /// </summary>
        private int _asyncTaskCounter;
        private readonly IThreadPool _threadPool;

        /// <summary>
        /// Adapter handed to the cloud SDK. Its expired callback forwards to this service's
        /// OnAccessTokenExpired, which in turn asks whatever callbacks were set through
        /// setAccessTokenCallbacks.
        /// </summary>
        private class AccessTokenCallbacks : SolroZo.Model.ModelEntities.IAccessTokenCallbacks
        {
            private OutlookService _outlookService;
            public AccessTokenCallbacks(OutlookService outlookService)
            {
                _outlookService = outlookService;
            }
            /// <summary>
            /// The SDK passes itself as sender, but it is not used; the answer comes from
            /// OnAccessTokenExpired.
            /// </summary>
            public Boolean expired(ICloud sender)
            {
                return _outlookService.OnAccessTokenExpired();
            }
        }

        private readonly INodeShareSettingsFactory _nodeShareSettingsFactory;
        private readonly ITokenFactory _tokenFactory;
        private readonly IShareLinkRequestParamsFactory _shareLinkRequestParamsFactory;
        private readonly IUpdateSubscriberRequestParamsFactory _updateSubscriberRequestParamsFactory;
        private readonly ISerializer _serializer;

        /// <summary>
        /// Stores the injected services, seeds a token if the cache has none, creates the node
        /// representation dictionary, and hooks the AppDomain and cloud events. These subscriptions
        /// keep this instance referenced by the SDK and the AppDomain until Dispose removes them.
        /// </summary>
        public OutlookService(IAttachmentPolicyManager attachmentPolicyManager,
                              IBodyFormatter bodyFormatter,
                              ICloud cloud,
                              IDirectory directory,
                              IDistributedCache distributedCache,
                              ILogger<OutlookService> logger,
                              INodeRepresentationFactory nodeFactory,
                              INodeShareSettingsFactory nodeShareSettingsFactory,
                              IRegistry registry,
                              ISerializer serializer,
                              IShareLinkRequestParamsFactory shareLinkRequestParamsFactory,
                              IThreadPool threadPool,
                              ITokenFactory tokenFactory,
                              IUpdateSubscriberRequestParamsFactory updateSubscriberRequestParamsFactory)
        {
            using(new MethodLogger(logger, "OutlookService.OutlookService()"))
            {
                _attachmentPolicyManager = attachmentPolicyManager;
                _bodyFormatter = bodyFormatter;
                _cloud = cloud;
                _directory = directory;
                _distributedCache = distributedCache;
                _logger = logger;
                _nodeFactory = nodeFactory;
                _nodeShareSettingsFactory = nodeShareSettingsFactory;
                _registry = registry;
                _serializer = serializer;
                _shareLinkRequestParamsFactory = shareLinkRequestParamsFactory;
                _threadPool = threadPool;
                _tokenFactory = tokenFactory;
                _updateSubscriberRequestParamsFactory = updateSubscriberRequestParamsFactory;


                // A new factory token is stored only when the cache holds none, so a token already
                // present in the cache is kept.
                if (distributedCache.Get<IToken>("Service_Token") == null)
                {
                    ResetToken();
                }

                // In-memory only: representation IDs stored on attachments by another process find
                // no entry here, and GetNodeRepresentation then returns an empty string.
                _nodeRepresentations = new Dictionary<string, string>();
                _currentDomain = AppDomain.CurrentDomain;
                // Logs any exception that reaches the AppDomain unhandled; the handler only logs
                // and does not stop termination.
                _currentDomain.UnhandledException += new UnhandledExceptionEventHandler(_currentDomain_UnhandledException);

                // Ties the cloud SDK's expiry callback and refresh event to this instance.
                // Dispose(true) clears the callbacks and both subscriptions.
                _cloud.setAccessTokenCallbacks(new AccessTokenCallbacks(this));
                _cloud.AccessTokenRefreshed += _cloud_AccessTokenRefreshed;
            }
        }

        /*
         * IDisposable implementation
         */
        public void Dispose()
        {
            using(new MethodLogger(_logger, "OutlookService.Dispose()"))
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Only the disposing path does any work: it detaches the SDK callbacks and both event
        /// handlers added in the constructor. With disposing false the method does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            using(new MethodLogger(_logger, "OutlookService.Dispose(bool)"))
            {
                if (disposing)
                {
                    _cloud.setAccessTokenCallbacks(null);
                    _cloud.AccessTokenRefreshed -= _cloud_AccessTokenRefreshed;
                    _currentDomain.UnhandledException -= _currentDomain_UnhandledException;
                }
            }
        }

        /// <summary>
        /// Sets the external callbacks consulted by OnAccessTokenExpired. Passing null makes every
        /// expiry report false to the SDK.
        /// </summary>
        public void setAccessTokenCallbacks(IAccessTokenCallbacks accessTokenCallbacks)
        {
            using(new MethodLogger(_logger, "OutlookService.setAccessTokenCallbacks()"))
            {
                _accessTokenCallbacks = accessTokenCallbacks;
            }
        }

        /// <summary>
        /// Bridges the SDK's AccessTokenRefreshed event to this service's own event, through the
        /// overridable OnAccessTokenRefreshed.
        /// </summary>
        private void _cloud_AccessTokenRefreshed(ICloud sender, AccessTokenRefreshedArgs args)
        {
            using(new MethodLogger(_logger, "OutlookService._cloud_AccessTokenRefreshed()"))
            {
                OnAccessTokenRefreshed(args);
            }
        }

        private void _currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            using(new MethodLogger(_logger, "OutlookService._currentDomain_UnhandledException()"))
            {
                _logger.ErrorFormat("Unhandled exception was raised in the add-in; Exception details: {0}", args.ExceptionObject);

                // When IsTerminating is true the runtime will end the process after this event;
                // the handler only adds a fatal log entry and cannot prevent that.
                if (args.IsTerminating)
                {
                    _logger.Fatal(() => "Add-in is terminating");
                }
            }
        }

        /*
         * IOutlookService implementation
         */
        public event ConnectionStatusChangedHandler ConnectionStatusChanged;
        /// <summary>
        /// Raised on whatever thread the cloud SDK uses for its refresh event; subscribers receive
        /// the SDK's AccessTokenRefreshedArgs unchanged.
        /// </summary>
        public event AccessTokenRefreshedHandler AccessTokenRefreshed;

        /*
         * Node representation implementation
         */
        private Dictionary<string, string> _nodeRepresentations;

        //thread safety
        public string GetNodeRepresentation(string reprId)
        {
            // An unknown ID yields string.Empty instead of throwing, so callers that deserialize
            // the result must cope with an empty input.
            using(new MethodLogger(_logger, "OutlookService.GetNodeRepresentation()"))
            {
                lock (_nodeRepresentationLocker)
                {
                    string value;
                    return _nodeRepresentations.TryGetValue(reprId, out value) ? value : string.Empty;
                }
            }
        }

        //thread safety
        public void SetNodeRepresentation(string reprId, string value)
        {
            using(new MethodLogger(_logger, "OutlookService.SetNodeRepresentation()"))
            {
                lock (_nodeRepresentationLocker)
                {
                    // Indexer assignment overwrites any existing entry for the same ID.
                    // AttachRepresentation and ConvertLocalToSolroZoAsync pass a new GUID each
                    // time, so entries accumulate until RemoveNodeRepresentation is called.
                    _nodeRepresentations[reprId] = value;
                }
            }
        }

        /// <summary>
        /// Removing an absent ID does nothing, so repeated removal does not throw.
        /// </summary>
        public void RemoveNodeRepresentation(string reprId)
        {
            using(new MethodLogger(_logger, "OutlookService.RemoveNodeRepresentation()"))
            {
                lock (_nodeRepresentationLocker)
                {
                    _nodeRepresentations.Remove(reprId);
                }
            }
        }

        /*
         * Cloud service stuff
         */
        private readonly AppDomain _currentDomain;

        /// <summary>
        /// Set true only by a successful LoginToHost, and set false by Logout or by
        /// IsCurrentTokenValid finding the token expired. SolroZoAllowed and RefreshSolroZoAllowed
        /// both read it.
        /// </summary>
        public Boolean IsConnected { get; private set; }

        private IAccessTokenCallbacks _accessTokenCallbacks;

        /*
         * Stops accepting new async jobs
         * if there are ongoing jobs that have entered critical zone, it will wait for them to terminate
         */
        public void Shutdown()
        {
            // Runs under the mutex, so no job can enter between clearing the flag and reading the
            // counter. Monitor.Wait releases the lock while waiting, letting running jobs reach
            // AsyncJobExit. It returns when the last job pulses or after 30000 ms, whichever comes
            // first, so jobs may still be running when Shutdown returns.
            using(new MethodLogger(_logger, "OutlookService.Shutdown()"))
            {
                lock (_asyncTaskMutex)
                {
                    _asyncTasksAllowed = false;
                    if (_asyncTaskCounter != 0)
                        System.Threading.Monitor.Wait(_asyncTaskMutex, 30000);
                }
            }
        }

        /// <summary>
        /// This function is called by the Cloud SDK whenever it attempts to send a request to the server but finds out that the token is expired. It is really up to the Cloud SDK's API on what to do after this.
        /// </summary>
        /// <returns>Whether the Cloud SDK should inform about the expiry of the token in its response</returns>
        protected virtual Boolean OnAccessTokenExpired()
        {
            using(new MethodLogger(_logger, "OutlookService.OnAccessTokenExpired()"))
            {
                // Copied to a local first, so a concurrent setAccessTokenCallbacks cannot swap it
                // between the null check and the call. With no callbacks set, the SDK is told
                // false.
                IAccessTokenCallbacks accessTokenCallbacks = _accessTokenCallbacks;
                return (accessTokenCallbacks != null && accessTokenCallbacks.expired(this));
            }
        }

        /// <summary>
        /// This event is raised by the SDK whenever the acces token gets refreshed
        /// </summary>
        protected virtual void OnAccessTokenRefreshed(AccessTokenRefreshedArgs args)
        {
            using(new MethodLogger(_logger, "OutlookService.OnAccessTokenRefreshed()"))
            {
                // The local copy keeps the null check and the invocation on the same delegate even
                // if subscribers change on another thread.
                var handler = AccessTokenRefreshed;

                if (handler != null)
                {
                    handler(this, args);
                }
            }
        }

        #region public API

        /// <summary>
        /// Thin pass-through: reads the cached token, asks the cloud to create folderName under
        /// parent and wraps the response. GetUploadFolderInfo uses it to build missing path
        /// segments.
        /// </summary>
        public ServiceReply<IFolderInfo> CreateFolder(Uri parent, string folderName)
        {
            using(new MethodLogger(_logger, "OutlookService.CreateFolder()"))
            {
                IToken currentToken = _distributedCache.Get<IToken>("Service_Token");
                OperationResponse<IFolderInfo> result=_cloud.CreateFolder(parent, folderName, currentToken);
                return ServiceReply<IFolderInfo>.FromOperationResponse(result, result.Result);
            }
        }

        /// <summary>
        /// Looks up folder info by URI with the cached token; unlike GetRepresentation, it does not
        /// attempt a re-login on an authentication failure.
        /// </summary>
        public ServiceReply<IFolderInfo> GetFolderInfo(Uri uri)
        {
            using(new MethodLogger(_logger, "OutlookService.GetFolderInfo()"))
            {
                IToken currentToken = _distributedCache.Get<IToken>("Service_Token");
                OperationResponse<IFolderInfo> result=_cloud.GetFolderInfo(uri,currentToken);
                return ServiceReply<IFolderInfo>.FromOperationResponse(result,result.Result);
            }
        }

        /// <summary>
        /// Checks if the currently stored token is valid
        /// </summary>
        /// <returns>Returns true if the current token is valid and false if the token is expired.</returns>
        public Boolean IsCurrentTokenValid()
        {
            // Only lowers IsConnected. A valid token does not set it back to true, so the
            // disconnected state is cleared only by a successful login.
            using(new MethodLogger(_logger, "OutlookService.IsCurrentTokenValid()"))
            {
                _logger.Debug(() => "Validating access token");
                IToken currentToken = _distributedCache.Get<IToken>("Service_Token");
                Boolean bIsValid = _cloud.IsTokenValid(currentToken);
                _logger.DebugFormat("Access token {0}", bIsValid ? "still valid" : "expired");

                if (bIsValid == false)
                {
                    IsConnected = false;
                }

                return bIsValid;
            }
        }

        /// <summary>
        /// Logs in with cached user credentials for autologin
        /// </summary>
        /// <returns>ServiceReply</returns>
        public ServiceReply AutoLogin()
        {
            using(new MethodLogger(_logger, "OutlookService.AutoLogin()"))
            {
                _logger.Info(() => "Auto-login");

                //Handle the auto-login case
                try
                {
                    // UserID and PWD are the entries CacheCredentials writes after a successful
                    // login; PWD is read with the same extra true flag it was written with.
                    string username = _registry.GetValue("UserID", string.Empty);
                    string password = _registry.GetValue("PWD", string.Empty, true);

                    // Either value missing means nothing usable is cached, so no network call is
                    // made.
                    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    {
                        // NOTE: Not actually any username/password in registry (could not find cached data)
                        return new ServiceReply(ServiceStatus.AuthenticationRequired, "Authentication required.");
                    }
                    else
                    {
                        // Login uses the host stored in the registry, so auto-login reconnects to
                        // the last host that logged in successfully.
                        var loginResponse = Login(username, password);

                        // Clearing both entries means the next AutoLogin returns
                        // AuthenticationRequired at once instead of sending rejected credentials
                        // to the server again.
                        if (loginResponse.Status == ServiceStatus.AuthenticationRequired)
                        {
                            // NOTE: all file attempts resulting in authentication error - need to clean credentials
                            _registry.SetValue("UserID", string.Empty);
                            _registry.SetValue("PWD", string.Empty);
                        }

                        return new ServiceReply(loginResponse.Status, loginResponse.Message);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, from the registry or from Login, becomes a Failure reply
                    // carrying the full exception text, so AutoLogin itself does not throw.
                    return new ServiceReply(ServiceStatus.Failure, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Queues AutoLogin on the injected thread pool and hands the reply to callback on that
        /// pool thread. AsyncJobEnter must succeed before any work is done; after Shutdown the job
        /// returns silently and callback is never invoked. The finally makes AsyncJobExit run even
        /// when AutoLogin or callback throws, keeping the counter balanced.
        /// </summary>
        public void AutoLoginAsync(Action<ServiceReply> callback)
        {
            using (new MethodLogger(_logger, "OutlookService.AutoLoginAsync()"))
            {
                _threadPool.QueueUserWorkItem(_logger, state =>
                {
                    using (new MethodLogger(_logger, "OutlookService.AutoLoginAsync(callback)"))
                    {
                        if (!AsyncJobEnter())
                            return; //Missed the barge

                        try
                        {
                            ServiceReply reply = AutoLogin();
                            callback(reply);
                        }
                        finally
                        {
                            AsyncJobExit();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Login with the given username and password
        /// </summary>
        /// <returns>ServiceReply</returns>
        public ServiceReply Login(string username, string password, string authCode = null)
        {
            using(new MethodLogger(_logger, "OutlookService.Login()"))
            {
                // Host holds only the scheme and host, as written by CacheCredentials; the
                // separately stored port is not passed here. An empty Host is passed on unchanged.
                var host = _registry.GetValue("Host", string.Empty);
                return LoginToHost(host, username, password, authCode);
            }
        }

        private void CacheCredentials(string host, int port, string username, string password)
        {
            using(new MethodLogger(_logger, "OutlookService.CacheCredentials()"))
            {
                var uri = new UriBuilder(host) { Port = port };
                _logger.DebugFormat("Storing host {0} to local cache", uri);

                _registry.SetValue("Port", uri.Port.ToString(CultureInfo.InvariantCulture));
                _registry.SetValue("Host", string.Format("{0}://{1}", uri.Scheme, uri.Host));

                _registry.SetValue("UserID", username);
                _registry.SetValue("PWD", password, true);
            }

        }

        /// <summary>
        /// Writes a block of account details to the log after login. When the user info response is
        /// null, the block is just two separator lines. When its Result, Quota or Workspace is
        /// null, the method returns early and the closing separator is not written.
        /// </summary>
        private void LogLoginInfo()
        {
            _logger.Info(() => "---------------");
            _logger.InfoFormat("Username: {0}", _registry.GetUsername());
            _logger.InfoFormat("Host: {0}", _registry.GetHost());
            IToken token = _distributedCache.Get<IToken>("Service_Token");
            OperationResponse<IUserInfo> response = _cloud.GetUserInfoResponse(token);
            if (response != null)
            {
                if (response.Result == null)
                    return;

                IQuotaInfo quotaInfo = response.Result.Quota;
                if (quotaInfo == null)
                    return;

                _logger.InfoFormat("Space limit: {0}", quotaInfo.Limit);
                _logger.InfoFormat("Space usage: {0}", quotaInfo.Usage);
                _logger.InfoFormat("Max file size allowed to upload: {0} MB", quotaInfo.MaxFileSize);
                _logger.InfoFormat("User is{0} allowed to create shares",
                    response.Result.AllowUserCreateShare ? "" : " not");

                IWorkspaceInfo workspaceInfo = response.Result.Workspace;
                if (workspaceInfo == null)
                    return;

                _logger.InfoFormat("Workspace name: {0}", workspaceInfo.DisplayName);
            }
            _logger.Info(() => "---------------");
        }

        /// <summary>
        /// Logs in through the cloud SDK, which also reports the port it used. On Success it caches
        /// the token and credentials, marks the service connected and refreshes the share
        /// permission flag; on a redirect it only records the new port. Every outcome raises
        /// ConnectionStatusChanged before the reply is returned.
        /// </summary>
        public ServiceReply LoginToHost(string apiUrl, string username, string password, string authCode = null)
        {
            using(new MethodLogger(_logger, "OutlookService.LoginToHost()"))
            {
                _logger.InfoFormat("Login{0}", string.IsNullOrEmpty(authCode) ? "" : " with auth code");

                int port;
                // port is filled by the SDK's out parameter and is used below only in the Success
                // and UriRedirect branches.
                OperationResponse<IToken> result = _cloud.Login(apiUrl, out port, username, password, authCode);
                
                _logger.DebugFormat("Login response: {0}", result.Status);

                if (result.Status == Status.Success)
                {
                    // The token must be cached and IsConnected set before
                    // RefreshSolroZoAllowed runs, because that method returns early when
                    // not connected and reads the token from the cache.
                    _distributedCache.Replace<IToken>("Service_Token", result.Result);
                    CacheCredentials(apiUrl, port, username, password);

                    IsConnected = true;
                    RefreshSolroZoAllowed();
                    LogLoginInfo();
                }
                else if (result.Status == Status.UriRedirect)
                {
                    // Only the port entry changes on a redirect; Host, UserID and PWD are left as
                    // they were.
                    _registry.SetValue("Port", port.ToString(CultureInfo.InvariantCulture));
                }

                // Raised for every status, including failures, and synchronously on the calling
                // thread, which for LoginToHostAsync is a pool thread. A throwing subscriber keeps
                // the reply from being returned.
                OnConnectionStatusChanged(result.Status);

                return ServiceReply.FromOperationResponse(result);
            }
        }

        protected virtual void OnConnectionStatusChanged(Status connectionStatus)
        {
            using(new MethodLogger(_logger, "OutlookService.OnConnectionStatusChanged()"))
            {
                // Local copy of the multicast delegate, so the subscriber count that is logged and
                // the invocation below refer to the same list.
                ConnectionStatusChangedHandler handler = ConnectionStatusChanged;
                if (handler == null)
                    return;

                // Executes each of the event handler delegates on the event and logs which ones it executed
                Delegate[] invocationList = handler.GetInvocationList();
                string eventName = "ConnectionStatusChanged";
                _logger.DebugFormat("Fire event '{0}', number of subscribers: {1}", eventName, invocationList.Count());

                // Invoking the multicast delegate runs each subscriber in order. If one throws,
                // the rest are skipped and the exception reaches LoginToHost's caller.
                handler(this, new ConnectionStatusChangesArgs(connectionStatus));

                _logger.DebugFormat("Event '{0}' was fired", eventName);
            }
        }

        /// <summary>
        /// Follows the same enter, run, callback, exit pattern as AutoLoginAsync, wrapping
        /// LoginToHost with the given arguments.
        /// </summary>
        public void LoginToHostAsync(string apiUrl, string username, string password, Action<ServiceReply> callback, string authCode = null)
        {
            using (new MethodLogger(_logger, "OutlookService.LoginToHostAsync()"))
            {
                _threadPool.QueueUserWorkItem(_logger, state =>
                {
                    using (new MethodLogger(_logger, "OutlookService.LoginToHostAsync(callback)"))
                    {
                        if (!AsyncJobEnter())
                            return; //Missed the barge

                        try
                        {
                            ServiceReply reply = LoginToHost(apiUrl, username, password, authCode);
                            callback(reply);
                        }
                        finally
                        {
                            AsyncJobExit();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Test connection with the given apiUrl, username and password
        /// </summary>
        /// <returns>ServiceReply</returns>
        public ServiceReply TestConnection(string apiUrl, string username, string password)
        {
            using(new MethodLogger(_logger, "OutlookService.TestConnection()"))
            {
                // Uses the Login overload without a port out parameter and, unlike LoginToHost,
                // stores nothing: the token, registry entries, IsConnected and
                // ConnectionStatusChanged are all left alone.
                OperationResponse<IToken> operationResponse = _cloud.Login(apiUrl, username, password);
                return ServiceReply.FromOperationResponse(operationResponse);
            }
        }

        /// <summary>
        /// Queued form of Login with the same job counting as AutoLoginAsync. callback runs on the
        /// pool thread, and not at all after Shutdown.
        /// </summary>
        public void LoginAsync(string username, string password, Action<ServiceReply> callback, string authCode = null)
        {
            using (new MethodLogger(_logger, "OutlookService.LoginAsync()"))
            {
                _threadPool.QueueUserWorkItem(_logger, state =>
                {
                    using (new MethodLogger(_logger, "OutlookService.LoginAsync(callback)"))
                    {
                        if (!AsyncJobEnter())
                            return; //Missed the barge

                        try
                        {
                            ServiceReply reply = Login(username, password, authCode);
                            callback(reply);
                        }
                        finally
                        {
                            AsyncJobExit();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Queued form of TestConnection; the reply goes to callback on the pool thread unless
        /// Shutdown has already stopped new jobs.
        /// </summary>
        public void TestConnectionAsync(string apiUrl, string username, string password, Action<ServiceReply> callback)
        {
            using (new MethodLogger(_logger, "OutlookService.TestConnectionAsync()"))
            {
                _threadPool.QueueUserWorkItem(_logger, state =>
                {
                    using (new MethodLogger(_logger, "OutlookService.TestConnectionAsync(callback)"))
                    {
                        if (!AsyncJobEnter())
                            return; //Missed the barge

                        try
                        {
                            ServiceReply reply = TestConnection(apiUrl, username, password);
                            callback(reply);
                        }
                        finally
                        {
                            AsyncJobExit();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Replaces the cached token with a new one from the token factory. The constructor relies
        /// on this when the cache is empty, and Logout uses it to drop the session.
        /// </summary>
        public void ResetToken()
        {
            using(new MethodLogger(_logger, "OutlookService.ResetToken()"))
            {
                IToken token = _tokenFactory.Create();
                _distributedCache.Replace<IToken>("Service_Token", token);
            }
        }

        /// <summary>
        /// Logs out of the cloud. 
        /// </summary>
        public ServiceReply Logout()
        {
            // Always returns Success. The token reset happens first, and a registry failure while
            // clearing credentials is only logged, so IsConnected still becomes false.
            using(new MethodLogger(_logger, "OutlookService.Logout()"))
            {
                ResetToken();

                try
                {
                    _registry.SetValue("UserID", string.Empty);
                    _registry.SetValue("PWD", string.Empty);
                }
                catch (Exception ex)
                {
                    _logger.Error(() => "Failed the clear credentials operation on the Registry", ex);
                }

                IsConnected = false;

                return new ServiceReply(ServiceStatus.Success, string.Empty);
            }
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name with symbol. Example: "a/b:c"
        /// with '_' gives "a_b_c" on Windows, where '/' and ':' are both in the invalid set.
        /// </summary>
        private string ReplaceIllegalFileCharacters(string fileName, char symbol)
        {
            using(new MethodLogger(_logger, "OutlookService.ReplaceIllegalFileCharacters()"))
            {
                char[] invalidChars = Path.GetInvalidFileNameChars();
                foreach(char c in invalidChars)
                    fileName = fileName.Replace(c, symbol);

                return fileName;
            }
        }

        /// <summary>
        /// Adds a cloud node to the mail as a placeholder attachment. Existing attachments are
        /// scanned first, and a solrozo with the same ReferenceUri ends the call. Otherwise an
        /// empty file named after the node is created in a new GUID-named temp folder and attached
        /// by value. It is tagged with a new representation ID plus serialized share settings, and
        /// the mail is saved. The serialized node itself stays in this process under that ID.
        /// </summary>
        private void AttachRepresentation(MailItem comItem, INodeRepresentation nodeRepresentation, INodeShareSettings nodeShareSettings)
        {
            using (new MethodLogger(_logger, "OutlookService.AttachRepresentation()"))
            {
                Microsoft.Office.Interop.Outlook.Attachments comAttachments = comItem.Attachments;

                try
                {
                    // Outlook collections are 1-based, hence the loop from 1 to Count inclusive.
                    // Each element is released in its own finally, so no COM reference outlives an
                    // iteration.
                    int count = comAttachments.Count;
                    for (int i = 1; i <= count; ++i)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];

                        try
                        {
                            if (comAttachment.IsSolroZo(_logger))
                            {
                                try
                                {
                                    var reprId = comAttachment.GetNodeRepresentation(_logger);
                                    var serializedNode = GetNodeRepresentation(reprId);
                                    // Deserializes using the runtime type of the argument, so the
                                    // stored text is read back as the same concrete representation
                                    // class the caller passed.
                                    var deserNode = _serializer.Deserialize(serializedNode, nodeRepresentation.GetType()) as INodeRepresentation;
                                    // An existing solrozo with the same ReferenceUri
                                    // makes the whole call a no-op, so attaching the same node
                                    // twice adds it once. One whose node this instance does not
                                    // hold (e.g. after a restart) is not compared.
                                    if (deserNode != null && deserNode.ReferenceUri == nodeRepresentation.ReferenceUri)
                                    {
                                        return;
                                    }
                                }
                                catch (System.Runtime.InteropServices.COMException ex)
                                {
                                    // A COM failure while reading one attachment's properties is
                                    // logged, and the scan moves on to the next attachment.
                                    _logger.Warn(() => string.Format("COM Exception trying to get the Anchor custom properties from attachment: {0}", nodeRepresentation.DisplayName), ex);
                                }
                            }
                        }
                        finally
                        {
                            COMReleaser.TryToReleaseComObject(ref comAttachment, _logger);
                        }
                    }

                    // A fresh GUID folder per attachment keeps placeholder files from colliding on
                    // disk, so two nodes with the same display name can both be attached.
                    DirectoryInfo directory = _directory.CreateDirectory(
                        Path.Combine(
                            Path.GetTempPath(),
                            Guid.NewGuid().ToString()
                        )
                    );
                    // The name is cleaned twice, first by Helper.ReplaceSpecialChars and then for
                    // invalid file name characters, and " (Share Link)" is appended. The same
                    // string serves as the attachment's display name and the guard key.
                    string fileName = string.Concat(ReplaceIllegalFileCharacters(Helper.ReplaceSpecialChars(nodeRepresentation.DisplayName), '_'), " (Share Link)");
                    string filePath = Path.Combine(directory.FullName, fileName);

                    // Only the path on disk is shortened; fileName, used as the display name and
                    // guard key, keeps its full length.
                    if (filePath.Length > MaxPathLen)
                    {
                        filePath = TruncateFilePath(filePath);
                    }

                    // File.Create returns an open stream. Disposing it at once leaves an empty
                    // file with no handle open when Outlook reads it during Add.
                    using(File.Create(filePath)) ;
                    string serializedRep = _serializer.Serialize(nodeRepresentation);
                    string serializedShareSettings = _serializer.Serialize(nodeShareSettings);

                    Microsoft.Office.Interop.Outlook.Attachment comAttach = null;
                    try
                    {
                        // The guard lists fileName in _internallyAddedAttachmentNames around the
                        // Add call, so a check of IsInternalAttachmentAdd made during the Add sees
                        // true for this name.
                        using (InternalAttachmentAddGuard(fileName))
                            comAttach = comAttachments.Add(filePath, OlAttachmentType.olByValue, Type.Missing, fileName);

                        string repId = Guid.NewGuid().ToString();

                        _logger.Info(() => string.Format("new Attach representation id: {0}", repId));
                        _logger.Info(() => string.Format("new Attach nodeRepresentation: {0}", nodeRepresentation));
                        _logger.Info(() => string.Format("new Attach nodeShareSettings: {0}", nodeShareSettings));

                        // Stored before the properties are written because the attachment carries
                        // only repId. ProcessAllAttachments and HasSecureShareOption later resolve
                        // the node through this dictionary.
                        SetNodeRepresentation(repId, serializedRep);
                        // The attachment receives the ID, the serialized share settings and the
                        // placeholder's path on disk.
                        comAttach.SetSolroZoProperties(_logger, repId, serializedShareSettings, filePath);
                    }
                    finally
                    {
                        COMReleaser.TryToReleaseComObject(ref comAttach, _logger);
                    }

                    // Saving persists the new attachment and its properties on the mail item; it
                    // is reached only when no matching solrozo was found.
                    comItem.Save();
                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comAttachments, _logger);
                }
            }
        }

        /// <summary>
        /// Cuts the path so that, once "..." and the extension are put back, it is MaxPathLen minus
        /// one characters long. Example: a 300-character path ending in ".pdf" keeps its first 252
        /// characters, then adds "..." and ".pdf", giving 259 characters.
        /// </summary>
        private static string TruncateFilePath(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            int lastIndex = filePath.LastIndexOf(extension);
            filePath = filePath.Substring(0, lastIndex);
            filePath = filePath.Substring(0, MaxPathLen - extension.Length - 4) + "...";
            filePath += extension;
            return filePath;
        }

        /// <summary>
        /// Tells whether the mail already has a local-file attachment whose stored file name
        /// matches fileName. Only the name part is compared, ignoring case with the invariant
        /// culture, so "Report.pdf" in one folder matches "report.PDF" in another. Attachments that
        /// are not local or have no stored path are skipped.
        /// </summary>
        private bool MailItemHasLocalAttachmentWithFileName(MailItem comItem, string fileName)
        {
            using(new MethodLogger(_logger, "OutlookService.MailItemHasLocalAttachmentWithFileName()"))
            {
                Microsoft.Office.Interop.Outlook.Attachments comAttachments = comItem.Attachments;

                try
                {
                    int count = comAttachments.Count;
                    for(int i = 1; i <= count; ++i)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];

                        try
                        {
                            if(comAttachment.IsLocalAttachment(_logger) == false)
                            {
                                continue;
                            }

                            string itemFilePath = comAttachment.GetFilePath(_logger);
                            if(string.IsNullOrWhiteSpace(itemFilePath))
                            {
                                continue;
                            }

                            string savedFileName = Path.GetFileName(itemFilePath);
                            string attachingFileName = Path.GetFileName(fileName);

                            _logger.DebugFormat("Comparing stored file: '{0}' with new one: '{1}'", savedFileName, attachingFileName);
                            if(String.Compare(savedFileName, attachingFileName, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
                            {
                                return true;
                            }
                        }
                        finally
                        {
                            COMReleaser.TryToReleaseComObject(ref comAttachment, _logger);
                        }
                    }
                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comAttachments, _logger);
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a local file to the mail as an empty placeholder named after it plus " (Share
        /// Link)"; the real file is only recorded by path. A file whose name is already attached
        /// locally is skipped. The source path, share settings and deleteSource flag are stored on
        /// the attachment for the later upload step.
        /// </summary>
        private void AttachLocalFile(MailItem comItem, string fileName, INodeShareSettings nodeShareSettings, Boolean deleteSource)
        {
            using(new MethodLogger(_logger, "OutlookService.AttachLocalFile()"))
            {
                string attachmentOnlyName = Path.GetFileName(fileName);
                string attachmentName = string.Concat(ReplaceIllegalFileCharacters(attachmentOnlyName, '_'), " (Share Link)");

                _logger.DebugFormat("Adding file '{0}' to list of attachments with protected name '{1}'", fileName, attachmentName);

                if(MailItemHasLocalAttachmentWithFileName(comItem, fileName) == true)
                {
                    _logger.DebugFormat("Attachment with file name '{0}' is already added to list of attachments", fileName);
                    return;
                }

                _logger.InfoFormat("Attachment info: '{0}' -> '{1}'", attachmentName, fileName);

                // A missing source file is only logged here, and the placeholder is still added.
                if(!File.Exists(fileName))
                {
                    _logger.ErrorFormat("File '{0}' does not exist", fileName);
                }

                // NOTE: we use temp directory and temp files to imitate attachication of local files
                DirectoryInfo directory = _directory.CreateDirectory(System.IO.Path.Combine(Path.GetTempPath(),
                                                                       Guid.NewGuid().ToString()));
                // Each placeholder gets its own GUID-named temp folder, so same-named files from
                // different sources do not clash on disk.
                string filePath = Path.Combine(directory.FullName, attachmentName);

                if (filePath.Length > MaxPathLen)
                {
                    filePath = TruncateFilePath(filePath);
                }

                using (File.Create(filePath)) ;
                // Null share settings are stored as an empty string. GetCurrentShareSettings
                // treats a blank value as absent and builds defaults from the registry.
                string serializedShareSettings = nodeShareSettings == null ? string.Empty : _serializer.Serialize(nodeShareSettings);

                Microsoft.Office.Interop.Outlook.Attachment comAttach = null;
                Microsoft.Office.Interop.Outlook.Attachments comAttachments = comItem.Attachments;

                try
                {
                    using (InternalAttachmentAddGuard(attachmentName))
                        comAttach = comAttachments.Add(filePath, OlAttachmentType.olByValue,
                                                       Type.Missing, attachmentName);
                    comAttach.SetLocalAttachmentProperties(_logger, serializedShareSettings, filePath, fileName, deleteSource);

                    comItem.TrySave(false, _logger);

                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comAttach, _logger);
                    COMReleaser.TryToReleaseComObject(ref comAttachments, _logger);
                }
            }
        }

        /// <summary>
        /// True only while the name is in the list that InternalAttachmentAddGuard's callbacks fill
        /// and empty. The match is exact and case-sensitive.
        /// </summary>
        public Boolean IsInternalAttachmentAdd(string name)
        {
            using(new MethodLogger(_logger, "OutlookService.IsInternalAttachmentAdd()"))
            {
                lock (_internallyAddedAttachmentNames)
                {
                    return _internallyAddedAttachmentNames.Contains(name);
                }
            }
        }

        /// <summary>
        /// Builds a Guard from two delegates. The entry-callback adds name to
        /// _internallyAddedAttachmentNames, and the exit-callback removes one occurrence of it,
        /// both under the list's own lock. AttachRepresentation and AttachLocalFile wrap their
        /// Attachments.Add call in a using over this guard.
        /// </summary>
        private Guard InternalAttachmentAddGuard(string name)
        {
            using(new MethodLogger(_logger, "OutlookService.InternalAttachmentAddGuard()"))
            {
                return new Guard(
                delegate {
                    using(new MethodLogger(_logger, "OutlookService.InternalAttachmentAddGuard(entry-callback)"))
                    {
                        lock (_internallyAddedAttachmentNames)
                        {
                            _internallyAddedAttachmentNames.Add(name);
                        }
                    }
                },
                delegate {
                    using(new MethodLogger(_logger, "OutlookService.InternalAttachmentAddGuard(exit-callback)"))
                    {
                        lock (_internallyAddedAttachmentNames)
                        {
                            _internallyAddedAttachmentNames.Remove(name);
                        }
                    }
                });
            }
        }

        #region Cloud Attachments

        /// <summary>
        /// Refreshes the stored bool which indicates whether or not the user is allowed to create new shares.
        /// Performs fresh check against AccountService.GetUserInfo() and AccountService.GetPersonInfo() server end points.
        /// </summary>
        public void RefreshSolroZoAllowed()
        {
            // Returns without touching the cached flag when disconnected or when either server
            // call fails, so the previous "SolroZoAllowed" value stays in the cache.
            using(new MethodLogger(_logger, "OutlookService.RefreshSolroZoAllowed()"))
            {
                if (!IsConnected)
                    return;

                IToken currentToken = _distributedCache.Get<IToken>("Service_Token");
                OperationResponse<IUserInfo> response = _cloud.GetUserInfoResponse(currentToken);
                if (response.Status != Status.Success)
                    return;

                // A user with AllowUserCreateShare is allowed outright. Only when it is false is
                // the person info fetched, and a system or site admin is then allowed anyway.
                Boolean allowed = response.Result.AllowUserCreateShare;

                if (!allowed) {
                    //Check if this person is an administrator
                    OperationResponse<IPersonInfo> personResponse = _cloud.GetPersonInfoResponse(currentToken);
                    if (personResponse.Status != Status.Success)
                        return;

                    allowed = personResponse.Result.SystemAdmin || personResponse.Result.SiteAdmin;
                }

                // Cached so that SolroZoAllowed can answer without a server call.
                _distributedCache.Replace<Boolean>("SolroZoAllowed", allowed);
            }
        }

        /// <summary>
        /// Gets whether or not the user is allowed to create new shares.
        /// This is determined by whether or not the account is administrator (SystemAdmin || SiteAdmin)
        /// or whether the AllowUserCreateShare is enabled
        /// </summary>
        /// <returns></returns>
        public Boolean SolroZoAllowed()
        {
            using (new MethodLogger(_logger, "OutlookService.SolroZoAllowed()"))
            {
                // Disconnected always means false, whatever the cache holds; otherwise the answer
                // is the value RefreshSolroZoAllowed stored.
                return IsConnected && _distributedCache.Get<Boolean> ("SolroZoAllowed");
            }
        }

        #region SolroZo Utils
        /// <summary>
        /// Flattens one Outlook address entry into SMTP addresses appended to subscribers. Exchange
        /// users, public folders, agents, organizations and remote users contribute their primary
        /// SMTP address. Exchange and Outlook distribution lists recurse into each member. Any
        /// other entry contributes its Address when that is not null. Nested lists are expanded to
        /// any depth, and a member listed twice is added twice.
        /// </summary>
        public void ProcessAddressEntry(AddressEntry comAddress, ref List<MailAddress> subscribers)
        {
            using (new MethodLogger(_logger, "OutlookService.ProcessAddressEntry()"))
            {
                try
                {
                    switch (comAddress.AddressEntryUserType)
                    {
                        case OlAddressEntryUserType.olExchangeUserAddressEntry:
                        case OlAddressEntryUserType.olExchangePublicFolderAddressEntry:
                        case OlAddressEntryUserType.olExchangeAgentAddressEntry:
                        case OlAddressEntryUserType.olExchangeOrganizationAddressEntry:
                        case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                            ExchangeUser user = comAddress.GetExchangeUser();
                            try
                            {
                                // MailAddress throws FormatException for an empty or malformed
                                // address; the outer catch logs it and no address is added for
                                // this entry.
                                subscribers.Add(new MailAddress(user.PrimarySmtpAddress));
                            }
                            finally
                            {
                                COMReleaser.TryToReleaseComObject(ref user, _logger);
                            }
                            break;
                        case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                        case OlAddressEntryUserType.olOutlookDistributionListAddressEntry:
                            AddressEntries entries = comAddress.Members;
                            try
                            {
                                int membersCount = entries.Count;
                                for (int i = 1; i <= membersCount; i++)
                                {
                                    AddressEntry memberEntry = entries[i];
                                    try
                                    {
                                        // Each member is handled by its own call, whose own catch
                                        // logs a failing member, so one bad member does not stop
                                        // the rest of the list.
                                        ProcessAddressEntry(memberEntry, ref subscribers);
                                    }
                                    finally
                                    {
                                        COMReleaser.TryToReleaseComObject(ref memberEntry, _logger);
                                    }
                                }
                            }
                            finally
                            {
                                COMReleaser.TryToReleaseComObject(ref entries, _logger);
                            }
                            break;
                        default:
                            if (comAddress.Address != null)
                            {
                                subscribers.Add(new MailAddress(comAddress.Address));
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged with the entry's name and swallowed; the caller just ends
                    // up with fewer subscribers.
                    _logger.Error(() => string.Format("Error processing address entry:{0} msg:{1}", comAddress.Name, e));
                }
            }
        }
        #endregion

        /// <summary>
        /// Processes the mail's solrozos, then either sends the mail or discards it. An exception
        /// from ProcessSolroZos is reported to callback with the full exception text. A Success
        /// reply leads to up to four send attempts. Any other reply strips the solrozos, shows and
        /// deletes the mail, and reports Failure. On success, callback is not called.
        /// </summary>
        public async Task ProcessSolroZosAsync(MailItem comItem, List<RecipientSharePermissions> recipients, Action<OutlookServiceReply<string>> callback)
        {
            using(new MethodLogger(_logger, "OutlookService.ProcessSolroZosAsync()"))
            {
                // Subject and ID are read up front so they are still available to the callback
                // after the item is sent or deleted.
                string mailSubject = comItem.Subject;
                string mailItemId = comItem.GetItemID(_logger, String.Empty);

                _logger.Debug(() => "--==Processing cloud attachments for mail item==--");

                Stopwatch watch = new Stopwatch();
                watch.Start();
                
                ServiceReply processReply = null;
                try
                {
                    processReply = await this.ProcessSolroZos(comItem, recipients);
                }
                catch(Exception ex)
                {
                    _logger.DebugFormat("Can't process MailItem '{0}'; Exception details: {1}", 
                                        mailItemId, ex);

                    // Errors whose message contains "inline response" get the localized
                    // InlineItemError text; other errors show the raw message.
                    string statusMessage = (ex.Message.Contains("inline response")) ?
                        Resources.Resources.InlineItemError :
                        string.Format("Can't process MailItem. Error: {0}", ex.Message);
                    
                    callback(new OutlookServiceReply<string>(ServiceStatus.Failure,
                                                             ex.ToString(),
                                                             mailItemId,
                                                             mailSubject,
                                                             statusMessage));
                }

                // A null reply here means the exception path above has already reported the
                // failure, so neither branch runs.
                if(processReply != null && processReply.Status == ServiceStatus.Success)
                {
                    _logger.Debug(() => "Sending copy of mail item after processing...");

                    // this could happen when outlook is in very bad state, that's why I have added such extra try-catch with limited attempts
                    Int32 attempts = 0;
                    Boolean bSent = false;
                    // attempts++ <= 3 compares before incrementing, so the values 0, 1, 2 and 3
                    // pass: up to four Send calls, stopping at the first that does not throw. If
                    // all four fail, only warnings are logged and the caller gets no callback.
                    while (!bSent && attempts++ <= 3)
                    {
                        try
                        {
                            comItem.Send();
                            bSent = true;
                            _logger.Debug(() => "Copy of mail item was sent after processing");
                        }
                        catch (Exception ex)
                        {
                            _logger.WarnFormat("Cannot send copy of mail item with subj: '{0}'; Exception details: {1}",
                                               mailSubject, ex);
                        }
                    }
                }
                else if(processReply != null)
                {
                    _logger.DebugFormat("Cannot process cloud attachments - raising an error for further processing; Error details: '{0}'", processReply.Message);

                    // The solrozos are removed, the item is shown non-modally and then deleted.
                    // The failure goes to callback with the mail ID in both the detail and ID
                    // positions.
                    comItem.RemoveSolroZos(_logger);

                    comItem.Display(false);
                    comItem.Delete();

                    callback(new OutlookServiceReply<string>(ServiceStatus.Failure,
                                                             mailItemId,
                                                             mailItemId,
                                                             mailSubject,
                                                             string.Format("Can't process cloud attachments. Error: {0}", processReply.Message)));
                }

                watch.Stop();
                _logger.DebugFormat("Process solrozo async took {0} ms", watch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Acts only when the attachment's delete-source flag is set: it deletes the parent folder
        /// of the stored file path together with all its contents. Any failure is logged as a
        /// warning and not rethrown.
        /// </summary>
        private void DeleteSource(Microsoft.Office.Interop.Outlook.Attachment comAttachment)
        {
            using(new MethodLogger(_logger, "OutlookService.DeleteSource()"))
            {
                try
                {
                    Boolean shouldDeleteFile = comAttachment.GetDeleteSource(_logger);
                    if(!shouldDeleteFile)
                    {
                        return;
                    }

                    string filePath = comAttachment.GetFilePath(_logger);
                    // A null parent leaves nothing to delete.
                    DirectoryInfo parent = _directory.GetParent(filePath);
                    if(parent == null)
                    {
                        return;
                    }

                    _logger.InfoFormat("Deleting parent folder with its contents of file '{0}'", filePath);
                    // recursive true removes every file in that folder, so this depends on the
                    // attachment's file sitting alone in its own folder, as the GUID temp folders
                    // provide.
                    _directory.Delete(parent.FullName, true);
                }
                catch(Exception ex)
                {
                    _logger.WarnFormat("Cannot delete attachment file; Exception details: '{0}'", ex);
                }
            }
        }

        /// <summary>
        /// Uploads the file behind a local placeholder to the cloud and turns the placeholder into
        /// a solrozo. Order matters: first the upload root and folder are resolved, then the file
        /// must exist and fit the quota, then it is uploaded. Finally the resulting node is stored
        /// under a new ID and written, with share settings, onto the attachment. Each failure
        /// throws before the attachment's properties change, leaving it a local attachment.
        /// </summary>
        private async Task ConvertLocalToSolroZoAsync(Microsoft.Office.Interop.Outlook.Attachment comAttachment)
        {
            using(new MethodLogger(_logger, "OutlookService.ConvertLocalToSolroZoAsync()"))
            {
                // Get the root id of the current authenticated user 
                IToken token = _distributedCache.Get<IToken>("Service_Token");
                string uploadFolderPath = _attachmentPolicyManager.UploadFolder;

                _logger.DebugFormat("Getting UploadFolder from registry: {0}", uploadFolderPath);

                // The root comes from the attachment policy when it sets one, otherwise from the
                // user's account.
                long rootId = GetUploadRootId(token);
                // Ensures the upload folder exists under that root, creating missing segments,
                // before any file check or upload.
                IFolderInfo folderInfo = GetUploadFolderInfo(token, rootId, uploadFolderPath);

                // The path stored on the placeholder must point at an existing file; otherwise
                // FileNotFoundException asks the user to re-attach.
                string filePath = comAttachment.GetFilePath(_logger);

                if (File.Exists(filePath) == false)
                {
                    throw new FileNotFoundException(string.Format("File '{0}' could not be found. Please re-attach.", filePath));
                }

                // get user workspace
                OperationResponse<IUserInfo> userInfoResponse = _cloud.GetUserInfoResponse(token);
                // Quota check before upload. Example: usage 900, file length 200 and limit 1000
                // give 1100 > 1000, so FileUploadException is thrown. With a file length of 100
                // the sum equals the limit and the upload goes ahead.
                FileInfo fi = new FileInfo(filePath);

                // check space availability
                if (userInfoResponse.Result.Quota.Usage + fi.Length > userInfoResponse.Result.Quota.Limit)
                {
                    throw new FileUploadException(string.Format("File '{0}' could not be uploaded to the cloud as there is not enough space left in your account.", filePath));
                }

                // Upload file
                IFileInfo fileInfoResponse = null;
                // Any exception from the SDK upload is logged and rethrown as FileUploadException
                // with the original as inner exception; a null result below is treated the same
                // way.
                try
                {
                    // (_cloud.UploadFile overload for local system file) 
                    fileInfoResponse = await _cloud.UploadFile(token, rootId, filePath, folderInfo.Path);
                }
                catch(Exception ex)
                {
                    _logger.ErrorFormat("File '{0}' could not be uploaded; Exception details: {1}", filePath, ex);
                    throw new FileUploadException(string.Format("Can't upload file '{0}'.", filePath), ex);
                }

                if (fileInfoResponse == null)
                {
                    throw new FileUploadException(string.Format("Can't upload file '{0}'.", filePath));
                }

                // The node is built from the server's file info, so its ReferenceUri is what later
                // share link requests use.
                INodeRepresentation nodeRepresentation = FileInfoToNodeRepresentation(fileInfoResponse);
                string repSerialized = _serializer.Serialize(nodeRepresentation);

                // A fresh GUID keys the node data in the in-memory dictionary; only this ID is
                // written to the attachment.
                string repId = Guid.NewGuid().ToString();
                SetNodeRepresentation(repId, repSerialized);

                // Share settings already on the attachment are kept; registry defaults are used
                // only when it has none.
                string serializedShareSettings = GetCurrentShareSettings(comAttachment);

                _logger.DebugFormat("Got seralizedShareSettings: {0}", serializedShareSettings);

                // Marks the attachment as a solrozo pointing at the uploaded node,
                // carrying the resolved share settings.
                comAttachment.SetSolroZoProperties(_logger, repId, serializedShareSettings);
                _logger.Debug(() => "Set solrozo properties with serializedShareSettings");
            }
        }

        /// <summary>
        /// UploadRootId from the policy wins when it has a value; otherwise GetRoot asks the server
        /// and throws if that call fails.
        /// </summary>
        private long GetUploadRootId(IToken token)
        {
            long? uploadRootId = _attachmentPolicyManager.UploadRootId;
            if (!uploadRootId.HasValue)
            {
                return GetRoot(token);
            }

            return uploadRootId.Value;
        }

        /// <summary>
        /// Returns the attachment's serialized share settings when they are not blank. Otherwise it
        /// builds a new settings object from the registry and serializes it. Registry flags count
        /// only when exactly "1", and DownloadLimit and ExpireShareAfter go through int.Parse,
        /// which throws FormatException on a non-numeric value. Secure share is on when the cached
        /// "SecureShare" flag is true or the registry default is 1.
        /// </summary>
        private string GetCurrentShareSettings(Microsoft.Office.Interop.Outlook.Attachment comAttachment)
        {
            using (new MethodLogger(_logger, "OutlookService.GetCurrentShareSettings()"))
            {
                string serializedShareSettings = comAttachment.GetNodeShareSettings(_logger);

                if (!String.IsNullOrWhiteSpace(serializedShareSettings))
                {
                    return serializedShareSettings;
                }

                var shareSettings = _nodeShareSettingsFactory.Create();
                shareSettings.NotifyOnUpload = _registry.GetValue("NotifyOnUpload", "0") == "1";
                shareSettings.NotifyOnDownload = _registry.GetValue("NotifyOnDownload", "0") == "1";
                shareSettings.DownloadLimit = int.Parse(_registry.GetValue("DownloadLimit", "0"));
                shareSettings.ExpireShareAfter = int.Parse(_registry.GetValue("ExpireShareAfter", "0"));
                bool secureShareEnabled = _distributedCache.Get<bool>("SecureShare") ||
                                          int.Parse(_registry.GetValue("SecureSharebyDefault", "0")) == 1;
                shareSettings.SecureShare = secureShareEnabled;

                serializedShareSettings = _serializer.Serialize(shareSettings);
                return serializedShareSettings;
            }
        }

        /// <summary>
        /// Maps an uploaded file's info onto a File node with no children, keeping its display
        /// name, reference URI, modification time and size.
        /// </summary>
        private INodeRepresentation FileInfoToNodeRepresentation(IFileInfo fileInfo)
        {
            using(new MethodLogger(_logger, "OutlookService.FileInfoToNodeRepresentation()"))
            {
                INodeRepresentation node = _nodeFactory.Create(
                                                displayName: fileInfo.DisplayName,
                                                referenceUri: fileInfo.ReferenceUri,
                                                lastModified: fileInfo.LastModified,
                                                size: fileInfo.Size,
                                                children: null,
                                                type: NodeRepresentationType.File);

                return node;
            }
        }

        // Generate and return a IFolderInfo with only the Path set.
        // The path is created to be the same as in IFolderInfo but without the hosting URL part.
        private IFolderInfo GetUploadFolderInfo(IToken token, long rootId, string folderPath)
        {
            // Makes sure folderPath exists under rootId and returns its info. An existing folder
            // is returned at once, and a failed lookup returns that lookup's result. Otherwise it
            // walks back to the deepest existing ancestor, creates each missing ancestor, then
            // creates the folder itself.
            using(new MethodLogger(_logger, "OutlookService.GetUploadFolderInfo()"))
            {
                // Backslashes become slashes and leading slashes are removed, so
                // "\Outlook\Sent\Files" becomes "Outlook/Sent/Files" and splits into three
                // segments.
                string normalizedFolderPath = folderPath.Replace('\\', '/').TrimStart('/');
                // A successful lookup with a null result means the folder is missing. Any other
                // outcome, an existing folder or a failed lookup, is returned as is via its
                // Result.
                string[] folders = normalizedFolderPath.Split('/');

                // Checking if folder exist already
                OperationResponse<IFolderInfo> folderInfo = _cloud.GetFolderInfo(rootId, normalizedFolderPath, token, false);

                // Folder already exists or could not be looked up
                if (!(folderInfo.Status == Status.Success && folderInfo.Result == null))
                    return folderInfo.Result;

                // Get and save base url for folders creating (to ensure it's exist)
                OperationResponse<IUserInfo> accountResponse = _cloud.GetUserInfoResponse(token);
                if (accountResponse.Status != Status.Success)
                    throw new Exception(accountResponse.Message);

                // Folders are created under the workspace contents URL from the account info;
                // rootId is used only for lookups.
                Uri workspaceLocation = new Uri(accountResponse.Result.Workspace.ContentsUrl, System.UriKind.RelativeOrAbsolute);

                // some folders on path may not be created - need to find first existing folder
                int folderOffset = folders.Length - 1;
                // Walks up from the parent of the target. With segments Outlook, Sent and Files,
                // folderOffset 2 checks "Outlook/Sent" and 1 checks "Outlook". It stops at the
                // first that exists and never checks an empty path. A failed lookup ends the
                // method with that lookup's result.
                for (; folderOffset > 0; folderOffset--)
                {
                    string subPath = String.Join("/", folders, 0, folderOffset);

                    OperationResponse<IFolderInfo> subFolder = _cloud.GetFolderInfo(rootId, subPath, token, false);
                    if (subFolder.Status != Status.Success)
                        return subFolder.Result;

                    if (subFolder.Result != null)
                        break;
                }
                // Now the index of the first missing ancestor. If "Outlook/Sent" exists, the loop
                // broke at 2 and this gives 3, so no ancestor is created; if none exists, the loop
                // ended at 0 and this gives 1.
                folderOffset++;

                // create all folders from path
                for (; folderOffset < folders.Length; folderOffset++)
                {
                    // Creates ancestors from the shallowest missing one: with offset 1 this joins
                    // "Outlook", with 2 "Outlook/Sent". A failed creation is logged and thrown.
                    string parentPath = String.Join("/", folders, 0, folderOffset);

                    ServiceReply<IFolderInfo> create = this.CreateFolder(workspaceLocation, parentPath);
                    if (create.Status != ServiceStatus.Success)
                    {
                        this._logger.ErrorFormat("error creating parent folder `{0}` in root {1}", parentPath, rootId);
                        throw new Exception(create.Message);
                    }
                }

                // The target itself is created last and its folder info returned.
                ServiceReply<IFolderInfo> createFolder = this.CreateFolder(workspaceLocation, normalizedFolderPath);
                if (createFolder.Status != ServiceStatus.Success)
                {
                    this._logger.ErrorFormat("error creating folder `{0}` in root {1}", normalizedFolderPath, rootId);
                    throw new Exception(createFolder.Message);
                }

                return createFolder.Result;
            }
        }

        /// <summary>
        /// Reads the user's root ID from the account info; a failed call throws with the server's
        /// message.
        /// </summary>
        private long GetRoot(IToken token)
        {
            using(new MethodLogger(_logger, "OutlookService.GetRoot()"))
            {
                OperationResponse<IUserInfo> accountResponse = _cloud.GetUserInfoResponse(token);
                if (accountResponse.Status != Status.Success)
                    throw new Exception(accountResponse.Message);

                return accountResponse.Result.RootId;
            }
        }

        /// <summary>
        /// True only when some attachment has share settings with SecureShare set and its stored
        /// node is a Folder. Any exception while reading one attachment, such as missing properties
        /// or an unknown ID, skips that attachment.
        /// </summary>
        public bool HasSecureShareOption(MailItem comItem)
        {
            using (new MethodLogger(_logger, "OutlookService.HasSecureShareOption()"))
            {
                // These default instances are created only to supply concrete types for
                // deserialization.
                var defaultShareSettings = _nodeShareSettingsFactory.Create();
                var @default = _nodeFactory.Create();
                Microsoft.Office.Interop.Outlook.Attachments comAttachments = comItem.Attachments;
                try
                {
                    int count = comAttachments.Count;
                    for (int i = 1; i <= count; ++i)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];

                        try
                        {
                            var nodeSettings = comAttachment.GetNodeShareSettings(_logger);
                            var settings = _serializer.Deserialize(nodeSettings, defaultShareSettings.GetType()) as INodeShareSettings;
                            if (settings == null || !settings.SecureShare)
                                continue;

                            var repId = comAttachment.GetNodeRepresentation(_logger);
                            var serializedRep = GetNodeRepresentation(repId);
                            var representationObject = _serializer.Deserialize(serializedRep, @default.GetType()) as INodeRepresentation;
                            // A secure file share does not count; only a secure folder share makes
                            // this true.
                            if (representationObject != null && representationObject.Type == NodeRepresentationType.Folder)
                            {
                                return true;
                            }
                        }
                        catch
                        {

                        }
                        finally
                        {
                            COMReleaser.TryToReleaseComObject(ref comAttachment, _logger);
                        }
                    }

                    return false;
                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comAttachments, _logger);
                }
            }
        }

        /// <summary>
        /// Builds a share link for each solrozo and returns URL-to-name pairs for the
        /// links shown in the body. Secure-share details go out per recipient after all attachments
        /// are done.
        /// </summary>
        private IDictionary<string, string> ProcessAllAttachments(MailItem comItem,
                                                                  List<Microsoft.Office.Interop.Outlook.Attachment> attachments,
                                                                  List<RecipientSharePermissions> recipients, out bool secureShareExist)
        {
            // For each attachment, resolves its node from the in-memory dictionary and reads its
            // share settings. For folder, file and sync workspace nodes it requests a share link
            // with every mail recipient as a subscriber. Non-secure links that succeed are
            // returned as URL to display name. Secure links are collected, secure folders get
            // per-recipient permissions, and secureShareExist is set. Other node types get no
            // link.
            using (new MethodLogger(_logger, "OutlookService.ProcessAllAttachments()"))
            {
                secureShareExist = false;
                Dictionary<string, string> updatedAttachNames = new Dictionary<string, string>();
                INodeRepresentation @default = this._nodeFactory.Create();
                INodeShareSettings defaultShareSettings = this._nodeShareSettingsFactory.Create();
                // The token is read once for all link requests; its Value is later passed to the
                // secure share sender.
                var token = this._distributedCache.Get<IToken>("Service_Token");
                List<IShareLinkContent> shareLinksContents = new List<IShareLinkContent>();
                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments)
                {
                    this._logger.Info(() => "Trying to get repId");
                    string repId = attachment.GetNodeRepresentation(this._logger);
                    this._logger.Info(() => String.Format("RepId is: {0}", repId));
                    this._logger.Info(() => "Trying to get NodeRepresentation");
                    string serializedRep = this.GetNodeRepresentation(repId);
                    this._logger.Info(() => String.Format("NodeRepresentation is: {0}", serializedRep));
                    var representation = this._serializer.Deserialize(serializedRep, @default.GetType()) as INodeRepresentation;

                    // A missing or unreadable node means the dictionary has no entry for this ID,
                    // for example in a process that did not attach it. The whole mail then fails
                    // rather than going out without that link.
                    if (representation == null)
                    {
                        throw new Exception("Mail message was detached from Outlook process, share links representation was lost, please reattach your cloud attachments.");
                    }

                    string nodeSettings = attachment.GetNodeShareSettings(this._logger);
                    var shareSettings = this._serializer.Deserialize(nodeSettings, defaultShareSettings.GetType()) as INodeShareSettings;

                    Boolean includeLink = true;

                    OperationResponse<IShareLinkContent> response = null;

                    switch (representation.Type)
                    {
                        case NodeRepresentationType.SyncWorkspace:
                        case NodeRepresentationType.Folder:
                        case NodeRepresentationType.File:
                            var requestParams = this._shareLinkRequestParamsFactory.Create();
                            requestParams.MetadataReferenceUri = representation.ReferenceUri;
                            requestParams.DownloadLimit = shareSettings.DownloadLimit;
                            requestParams.NotifyOnUpload = shareSettings.NotifyOnUpload;
                            requestParams.NotifyOnDownload = shareSettings.NotifyOnDownload;
                            requestParams.ExpireShareAfter = shareSettings.ExpireShareAfter;
                            requestParams.LoginRequired = shareSettings.SecureShare;

                            // Secure shares are left out of the body; their links reach recipients
                            // through the secure share step instead.
                            includeLink = !shareSettings.SecureShare;

                            var subscribers = new List<MailAddress>();

                            // Subscribers are rebuilt from the mail's recipients for every
                            // attachment, with distribution lists expanded by ProcessAddressEntry.
                            Microsoft.Office.Interop.Outlook.Recipients comRecipients = comItem.Recipients;
                            try
                            {
                                int recipientsComCount = comRecipients.Count;
                                for (int recipInd = 1; recipInd <= recipientsComCount; recipInd++)
                                {
                                    Microsoft.Office.Interop.Outlook.Recipient comRecipient = comRecipients[recipInd];
                                    AddressEntry comAddress = null;
                                    try
                                    {
                                        comAddress = comRecipient.AddressEntry;
                                        this.ProcessAddressEntry(comAddress, ref subscribers);
                                        // continue still runs the finally, so each recipient and
                                        // address entry is released before the next one.
                                        continue;
                                    }
                                    finally
                                    {
                                        COMReleaser.TryToReleaseComObject(ref comAddress, _logger);
                                        COMReleaser.TryToReleaseComObject(ref comRecipient, _logger);
                                    }
                                }
                            }
                            finally
                            {
                                COMReleaser.TryToReleaseComObject(ref comRecipients, _logger);
                            }

                            requestParams.Subscribers = subscribers;
                            
                            // For a non-secure link a failed response is tolerated; it simply adds
                            // no URL below.
                            response = this._cloud.GetShareUri(requestParams, token);

                            // A secure link the server refused stops the mail with its message.
                            if (!includeLink && response.Status != Status.Success)
                                throw new Exception(string.Format("Can't create the secure share link for '{0}': {1}", representation.DisplayName, response.Message));

                            if (!includeLink)
                                shareLinksContents.Add(response.Result);

                            // Only secure folder shares get per-recipient upload and delete
                            // rights. UpdateSubscribers throws if the response has no hash for a
                            // recipient.
                            if (!includeLink && representation.Type == NodeRepresentationType.Folder)
                            {
                                UpdateSubscribers(recipients, response);
                            }

                            break;
                        default:
                            break;
                    }

                    if (response != null)
                    {
                        // Dictionary.Add throws ArgumentException if two attachments return the
                        // same URL.
                        if (response.Status == Status.Success && includeLink)
                        {
                            updatedAttachNames.Add(response.Result.Url, representation.DisplayName);
                        }
                    }

                    if (includeLink == false)
                    {
                        secureShareExist = true;
                    }
                }

                // secure share is supposed to be unique for mail - thus there must be only string with all attachments inside
                ProcessAllAttachmentsInSingleEMail(shareLinksContents, token.Value);

                return updatedAttachNames;
            }
        }

        /// <summary>
        /// Groups secure-share hashes by recipient email across all links, then makes one
        /// SecureShareHelper.Send call per email. Example: two secure links, each carrying hashes
        /// for recipients A and B, give A two hashes and B two hashes, so there are two calls. The
        /// base URL comes from the first link, and all sends go to that server. With no links,
        /// nothing is sent.
        /// </summary>
        private void ProcessAllAttachmentsInSingleEMail(List<IShareLinkContent> shareLinksContents, string secureToken)
        {
            using (new MethodLogger(this._logger, "OutlookService.ProcessAllAttachmentsInSingleEMail()"))
            {
                Dictionary<string, List<string>> recipientsHashes = new Dictionary<string, List<string>>();
                foreach (IShareLinkContent shareLinkContent in shareLinksContents)
                {
                    foreach (ISubscriberHashContent hash in shareLinkContent.SubscriberHashes)
                    {
                        // Emails are used as keys exactly as given, so the same address in
                        // different letter case forms separate groups.
                        if (!recipientsHashes.ContainsKey(hash.Email))
                            recipientsHashes.Add(hash.Email, new List<String>());

                        recipientsHashes[hash.Email].Add(hash.Hash);
                    }
                }

                IShareLinkContent firstShareLink = shareLinksContents.FirstOrDefault();
                if (firstShareLink != null)
                {
                    Uri shareLinkUri = new Uri(firstShareLink.Url);
                    // The path and query of the first link are dropped; only its scheme, host and
                    // port remain.
                    UriBuilder baseUrl = new UriBuilder(shareLinkUri.Scheme, shareLinkUri.Host, shareLinkUri.Port);

                    foreach (var pair in recipientsHashes)
                    {
                        var email = pair.Key;
                        var hashes = pair.Value;

                        SecureShareHelper.Send(baseUrl.ToString(), secureToken, hashes, email, this._logger);
                    }
                }
            }
        }

        /// <summary>
        /// Applies each recipient's upload and delete rights to the given secure share; a recipient
        /// with no hash stops the loop with ArgumentException.
        /// </summary>
        private void UpdateSubscribers(List<RecipientSharePermissions> recipients, OperationResponse<IShareLinkContent> result)
        {
            using (new MethodLogger(_logger, "OutlookService.UpdateSubscribers()"))
            {
                foreach (RecipientSharePermissions recipient in recipients)
                {
                    UpdateSubscriberPermissions(result, recipient);
                }
            }
        }

        /// <summary>
        /// Finds the recipient's hash by exact string match on email, then sends its write and
        /// delete flags with the cached token. A false result is logged, not thrown.
        /// </summary>
        private void UpdateSubscriberPermissions(OperationResponse<IShareLinkContent> result, RecipientSharePermissions recipient)
        {
            using (new MethodLogger(_logger, "OutlookService.UpdateSubscriberPermissions()"))
            {
                ISubscriberHashContent hashEntry = result.Result.SubscriberHashes.FirstOrDefault(x => x.Email == recipient.Recipient);
                if (hashEntry == null)
                {
                    throw new ArgumentException("Secure Share functionality not supported on this host.");
                }

                IUpdateSubscriberRequestParams queryParams = _updateSubscriberRequestParamsFactory.Create();
                queryParams.Hash = hashEntry.Hash;
                queryParams.WriteAccess = recipient.CanUpload;
                queryParams.DeleteAccess = recipient.CanDelete;

                IToken token = _distributedCache.Get<IToken>("Service_Token");
                OperationResponse<bool> putUpdateResult = _cloud.UpdateSubscriberPermissions(queryParams, token);
                if (!putUpdateResult.Result)
                {
                    _logger.Error(() => string.Format("Error while trying to setup permissions for recipient: {0}", recipient.Recipient));
                }
            }
        }

        /// <summary>
        /// Wraps AttachRepresentation and turns any exception into a Failure reply with the full
        /// exception text. A duplicate node also gets Success, since AttachRepresentation just
        /// returns.
        /// </summary>
        public ServiceReply CloudAttach(MailItem comItem, INodeRepresentation nodeRepresentation, INodeShareSettings nodeShareSettings)
        {
            using (new MethodLogger(_logger, "OutlookService.CloudAttach()"))
            {
                try
                {
                    AttachRepresentation(comItem, nodeRepresentation, nodeShareSettings);
                }
                catch (Exception ex)
                {
                    _logger.Error(() => "Failed attaching a Synced Tool URI", ex);
                    return new ServiceReply(ServiceStatus.Failure, ex.ToString());
                }

                return new ServiceReply(ServiceStatus.Success, string.Empty);
            }
        }

        /// <summary>
        /// Gets called when user attaches new item
        /// </summary>
        /// <returns>ServiceReply</returns>
        public ServiceReply LocalAttach(MailItem comItem, string fileName, INodeShareSettings nodeShareSettings, Boolean deleteSource)
        {
            using(new MethodLogger(_logger, "OutlookService.LocalAttach()"))
            {
                try
                {
                    _logger.DebugFormat("----File name: '{0}'", fileName);
                    _logger.DebugFormat("----Mail item subject: '{0}'", comItem.Subject);
                    // Any exception, including COM errors from the mail item, becomes a Failure
                    // reply; a skipped duplicate still reports Success.
                    AttachLocalFile(comItem, fileName, nodeShareSettings, deleteSource);
                }
                catch(Exception ex)
                {
                    _logger.Error(() => "Failed attaching a Local File", ex);
                    return new ServiceReply(ServiceStatus.Failure, ex.ToString());
                }

                return new ServiceReply(ServiceStatus.Success, string.Empty);
            }
        }

        #endregion

        #region Node Representation
        /// <summary>
        /// Fetches the user's root representation. On AuthenticationRequired it auto-logs in once,
        /// rereads the token that login cached, and retries. A failed auto-login returns its status
        /// and message with no node. The second response is used whatever its status.
        /// </summary>
        private ServiceReply<INodeRepresentation> GetRepresentation(bool refresh)
        {
            using(new MethodLogger(_logger, "OutlookService.GetRepresentation(bool)"))
            {
                // get localy stored token
                IToken currentToken = _distributedCache.Get<IToken>("Service_Token");
                // try to get the representation
                OperationResponse<INode> responseRep = _cloud.GetRepresentation(refresh, new LoginInfo() { Token = currentToken.Value });

                // ServiceStatus.AuthenticationRequired means that most likely the server has recently restarted
                if (responseRep.Status == Status.AuthenticationRequired)
                {
                    ServiceReply response = this.AutoLogin();

                    if (response.Status != ServiceStatus.Success)
                        return new ServiceReply<INodeRepresentation>(response.Status, response.Message, null);

                    currentToken = _distributedCache.Get<IToken>("Service_Token");
                    // try refresh the representation again hopefully this time after it has logged back in
                    responseRep = _cloud.GetRepresentation(refresh, new LoginInfo() { Token = currentToken.Value });
                }

                // FromINode receives responseRep.Result even when the response failed; the reply's
                // status comes from the response itself.
                INodeRepresentation rootNode = _nodeFactory.FromINode(responseRep.Result);

                return ServiceReply<INodeRepresentation>.FromOperationResponse(responseRep, rootNode);
            }
        }

        /// <summary>
        /// Uses the same one-retry login flow as the parameterless overload, for the node at
        /// itemUri.
        /// </summary>
        private ServiceReply<INodeRepresentation> GetRepresentation(Uri itemUri, Boolean refresh)
        {
            using(new MethodLogger(_logger, "OutlookService.GetRepresentation(uri, bool)"))
            {
                // get localy stored token
                IToken currentToken = _distributedCache.Get<IToken>("Service_Token");

                // try to get the representation
                OperationResponse<INode> response = _cloud.GetRepresentation(currentToken, itemUri, refresh);

                // ServiceStatus.AuthenticationRequired means that most likely the server has recently restarted
                if (response.Status == Status.AuthenticationRequired)
                {
                    ServiceReply loginReply = this.AutoLogin();
                    if (loginReply.Status != ServiceStatus.Success)
                        return new ServiceReply<INodeRepresentation>(loginReply.Status, loginReply.Message, null);

                    currentToken = _distributedCache.Get<IToken>("Service_Token");
                    // try refresh the representation again hopefully this time after it has logged back in
                    response = _cloud.GetRepresentation(currentToken, itemUri, refresh);
                }

                INodeRepresentation node = _nodeFactory.FromINode(response.Result);

                return ServiceReply<INodeRepresentation>.FromOperationResponse(response, node);
            }
        }

        /// <summary>
        /// Runs GetRepresentation(refresh) on the pool with the usual job counting; after Shutdown
        /// the callback is not called.
        /// </summary>
        public void GetRepresentationAsync(bool refresh, Action<ServiceReply<INodeRepresentation>> callback)
        {
            using (new MethodLogger(_logger, "OutlookService.GetRepresentationAsync(bool)"))
            {
                _threadPool.QueueUserWorkItem(_logger, state =>
                {
                    using (new MethodLogger(_logger, "OutlookService.GetRepresentationAsync(bool; callback)"))
                    {
                        if (!AsyncJobEnter())
                            return; //Missed the barge

                        try
                        {
                            ServiceReply<INodeRepresentation> reply = GetRepresentation(refresh);
                            callback(reply);
                        }
                        finally
                        {
                            AsyncJobExit();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Like the other overload, but hands itemUri back to callback along with the reply, so
        /// replies for different URIs can be told apart.
        /// </summary>
        public void GetRepresentationAsync(Uri itemUri, bool refresh, Action<ServiceReply<INodeRepresentation>, Uri> callback)
        {
            using (new MethodLogger(_logger, "OutlookService.GetRepresentationAsync(uri, bool)"))
            {
                _threadPool.QueueUserWorkItem(_logger, state =>
                {
                    using (new MethodLogger(_logger, "OutlookService.GetRepresentationAsync(uri, bool; callback)"))
                    {
                        if (!AsyncJobEnter())
                            return; //Missed the barge

                        try
                        {
                            ServiceReply<INodeRepresentation> reply = GetRepresentation(itemUri, refresh);
                            callback(reply, itemUri);
                        }
                        finally
                        {
                            AsyncJobExit();
                        }
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// Registers one running job unless Shutdown has run, and returns false when new jobs are
        /// refused. Each true return must be paired with exactly one AsyncJobExit.
        /// </summary>
        private Boolean AsyncJobEnter()
        {
            using (new MethodLogger(_logger, "OutlookService.AsyncJobEnter()"))
            {
                lock (_asyncTaskMutex)
                {
                    if (!_asyncTasksAllowed)
                        return false;
                    ++_asyncTaskCounter;
                }
                return true;
            }
        }

        private void AsyncJobExit()
        {
            using (new MethodLogger(_logger, "OutlookService.AsyncJobExit()"))
            {
                lock (_asyncTaskMutex)
                {
                    // Pulse wakes Shutdown if it is waiting. A pulse with no waiter has no effect,
                    // and Shutdown reads the counter under the same lock before it waits, so it
                    // never waits on a count that is already zero.
                    if (--_asyncTaskCounter == 0)
                        System.Threading.Monitor.Pulse(_asyncTaskMutex);
                }
            }
        }
        #endregion
    }
}
