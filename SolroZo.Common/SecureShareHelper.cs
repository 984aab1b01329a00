/*
 * Sends the server one recipient's subscriber hashes in a single blocking call, holding the
 * calling thread until the server answers. Failure surfaces only as an exception: a rejected
 * request throws HttpRequestException, and network errors from SendAsync propagate as they are, so
 * callers must catch both.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common
{
	/// <summary>
	/// Asks the server to send a recipient the secure links it was given.
	/// </summary>
	public static class SecureShareHelper
	{
		private const string SendPath = "api/secure-share/send";

		/// <summary>
		/// POSTs <c>{"Email":"...","Hashes":["..."]}</c> to <c>{baseUrl}api/secure-share/send</c>
		/// with the header <c>Authorization: Bearer {secureToken}</c>. A status other than
		/// success throws HttpRequestException.
		/// </summary>
		public static void Send(string baseUrl, string secureToken, List<string> hashes, string email, ILogger logger)
		{
			using (new MethodLogger(logger, "SecureShareHelper.Send()"))
			{
				Uri requestUri = new Uri(new Uri(baseUrl), SendPath);
				// A null list is sent as an empty array, not as JSON null.
				string body = JsonConvert.SerializeObject(new SendRequest { Email = email, Hashes = hashes ?? new List<string>() });

				using (HttpClient client = new HttpClient())
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUri))
				{
					request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", secureToken);
					request.Content = new StringContent(body, Encoding.UTF8, "application/json");

					logger?.DebugFormat("Sending {0} secure link(s) to {1} through {2}", hashes?.Count ?? 0, email, requestUri);
					using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
					{
						if (!response.IsSuccessStatusCode)
						{
							// The server's error body goes only to the log; the exception message
							// carries just the status code and reason.
							string reply = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
							logger?.ErrorFormat("Secure share send to {0} failed: {1} {2} {3}", email, (int)response.StatusCode, response.ReasonPhrase, reply);
							throw new HttpRequestException(string.Format("Sending the secure links to {0} failed: {1} {2}", email, (int)response.StatusCode, response.ReasonPhrase));
						}
					}
				}
			}
		}

		private class SendRequest
		{
			public string Email { get; set; }

			public List<string> Hashes { get; set; }
		}
	}
}
