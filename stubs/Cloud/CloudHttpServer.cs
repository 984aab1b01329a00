// Stand-in for the cloud server's HTTP side (the real server cannot be had). An HttpListener on
// the loopback host the user logged in to (e.g. http://localhost:8080/) answers:
//   GET  /s/{id}[?h={hash}]       the shared file (or a plain listing of a shared folder); counts
//                                 downloads; 410 once the download limit is reached or the share
//                                 expired; a login-required share needs a subscriber's hash.
//   POST /api/secure-share/send   header "Authorization: Bearer {token}", JSON body
//                                 {"Email":"...","Hashes":["..."]}; appends a notice to outbox.txt.
//   GET  /account/recovery        a plain page (the two-factor recovery link).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolroZo.Common.Abstractions;
using SolroZo.DataLayer.Access.Anchor;

namespace SolroZo.Cloud.StandIn
{
	internal sealed class CloudHttpServer : IDisposable
	{
		private const string RecoveryPage =
			"<html><head><title>Account recovery</title></head><body><h1>Account recovery</h1>" +
			"<p>This is the cloud stand-in. Each account's password and second-factor code are kept in " +
			"accounts.txt of its data folder; ask the person who runs it.</p></body></html>";

		private readonly object _sync = new object();
		private readonly CloudStandIn _cloud;
		private readonly ILogger _logger;
		private HttpListener _listener;
		private string _prefix;

		public CloudHttpServer(CloudStandIn cloud, ILogger logger)
		{
			_cloud = cloud;
			_logger = logger;
		}

		/// <summary>
		/// Listens on <paramref name="baseUrl"/> (scheme://host:port), moving from another address
		/// if needed. Null when listening, else why not.
		/// </summary>
		public string Listen(string baseUrl)
		{
			string prefix = baseUrl.TrimEnd('/') + "/";
			lock (_sync)
			{
				if (_listener != null && _prefix == prefix)
					return null;

				Dispose();
				HttpListener listener = new HttpListener();
				try
				{
					listener.Prefixes.Add(prefix);
					listener.Start();
				}
				catch (Exception ex) when (ex is HttpListenerException || ex is SocketException || ex is InvalidOperationException || ex is ArgumentException)
				{
					listener.Close();
					return string.Format("The cloud stand-in cannot listen on {0}: {1}", prefix, ex.Message);
				}

				_listener = listener;
				_prefix = prefix;
				new Thread(() => Loop(listener)) { IsBackground = true, Name = "Cloud stand-in HTTP" }.Start();
				_logger.InfoFormat("Cloud stand-in: listening on {0}", prefix);
				return null;
			}
		}

		public void Dispose()
		{
			lock (_sync)
			{
				_listener?.Close();
				_listener = null;
				_prefix = null;
			}
		}

		private void Loop(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
				{
					// The listener was closed.
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			try
			{
				string path = request.Url.AbsolutePath;
				if (request.HttpMethod == "GET" && path.StartsWith("/s/", StringComparison.Ordinal))
					ServeShare(context.Response, path.Substring(3).Trim('/'), request.QueryString["h"]);
				else if (request.HttpMethod == "POST" && path.TrimEnd('/') == "/api/secure-share/send")
					SecureShareSend(request, context.Response);
				else if (request.HttpMethod == "GET" && path == AnchorHelper.AccessRecoveryPath)
					Write(context.Response, 200, "text/html", RecoveryPage);
				else
					Write(context.Response, 404, "text/plain", "Not found.");
			}
			catch (Exception ex)
			{
				_logger.Warn(() => "Cloud stand-in: " + request.HttpMethod + " " + request.Url + " failed", ex);
				TryAnswer(() => Write(context.Response, 500, "text/plain", ex.Message));
			}
			finally
			{
				TryAnswer(context.Response.Close);
			}
		}

		private void TryAnswer(Action answer)
		{
			try
			{
				answer();
			}
			catch (Exception ex) when (ex is InvalidOperationException || ex is HttpListenerException || ex is IOException || ex is ObjectDisposedException)
			{
				// The client went away or the answer was already under way.
				_logger.Debug(() => "Cloud stand-in: answer not completed", ex);
			}
		}

		private void ServeShare(HttpListenerResponse response, string id, string hash)
		{
			int status = 200;
			string full = null;
			ShareRecord share = _cloud.Data.UpdateShare(id, r =>
			{
				CloudAccount owner = _cloud.Data.FindAccount(r.User);
				full = owner == null ? null : _cloud.Data.FullPath(owner, r.Node);
				status = r.IsSpent ? 410
					: r.LoginRequired && !r.Subscribers.Any(x => x.Hash == hash) ? 403
					: full == null || !(File.Exists(full) || Directory.Exists(full)) ? 404
					: 200;
				if (status == 200)
					r.Downloads++;
				return status == 200;
			});

			if (share == null || status == 404)
			{
				Write(response, 404, "text/plain", "No such share link.");
				return;
			}
			if (status != 200)
			{
				Write(response, status, "text/plain", status == 410
					? "This share link has expired or reached its download limit."
					: "This share link needs the link sent to a recipient.");
				return;
			}

			if (File.Exists(full))
			{
				response.ContentType = "application/octet-stream";
				response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(Path.GetFileName(full)));
				response.ContentLength64 = new FileInfo(full).Length;
				using (FileStream file = File.OpenRead(full))
					file.CopyTo(response.OutputStream);
			}
			else
			{
				StringBuilder listing = new StringBuilder();
				foreach (string dir in Directory.GetDirectories(full).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
					listing.AppendLine(Path.GetFileName(dir) + "/");
				foreach (FileInfo file in new DirectoryInfo(full).GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
					listing.AppendLine(file.Name + "\t" + file.Length);
				Write(response, 200, "text/plain", listing.ToString());
			}

			if (share.NotifyOnDownload)
				_cloud.Data.AppendOutbox(string.Format("{0:o}\tdownload\t{1}\t{2}\t{3}", DateTime.UtcNow, share.User, share.Node, share.Id));
		}

		private void SecureShareSend(HttpListenerRequest request, HttpListenerResponse response)
		{
			string authorization = request.Headers["Authorization"] ?? string.Empty;
			string baseUrl = null;
			string user = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
				? _cloud.ActiveTokenUser(authorization.Substring(7).Trim(), out baseUrl)
				: null;
			if (user == null)
			{
				Write(response, 401, "text/plain", "The access token is not valid.");
				return;
			}

			string email;
			string[] hashes;
			try
			{
				using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
				{
					JObject body = JObject.Parse(reader.ReadToEnd());
					email = (string)body["Email"];
					hashes = body["Hashes"]?.Values<string>().ToArray() ?? new string[0];
				}
			}
			catch (Exception ex) when (ex is JsonException || ex is InvalidCastException)
			{
				Write(response, 400, "text/plain", "The body is not {\"Email\":\"...\",\"Hashes\":[\"...\"]}: " + ex.Message);
				return;
			}

			List<string> links = new List<string>();
			foreach (string hash in hashes)
			{
				ShareRecord share = _cloud.Data.FindShareByHash(user, hash);
				if (share == null || !share.Subscribers.Any(x => x.Hash == hash && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)))
				{
					Write(response, 400, "text/plain", string.Format("'{0}' is not a subscriber hash of {1}.", hash, email));
					return;
				}
				links.Add(CloudStandIn.ShareUrl(baseUrl, share.Id) + "?h=" + hash);
			}
			if (string.IsNullOrWhiteSpace(email) || links.Count == 0)
			{
				Write(response, 400, "text/plain", "An email and at least one hash are needed.");
				return;
			}

			_cloud.Data.AppendOutbox(string.Format("{0:o}\tsecure-share\t{1}\t{2}", DateTime.UtcNow, email, string.Join(" ", links)));
			Write(response, 200, "application/json", "{\"Sent\":" + links.Count + "}");
		}

		private static void Write(HttpListenerResponse response, int status, string contentType, string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = contentType + "; charset=utf-8";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
		}
	}
}
