/*
 * Sends HTTP to the instance and the platform through one HttpClient per Request, whose cookie
 * container keeps cookies from one call to the next. Every public method ends in SendAsync; they
 * differ only in content type and in which Authorization header, if any, is attached.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Elrobex.API.Http
{
	/// <summary>HTTP to the instance and the platform: a session cookie, the bearer token when one is set, HttpError on a failing status.</summary>
	public class Request
	{
		readonly ElrobexAPI _api;
		/// <summary>
		/// Created once and reused for every call, so server cookies persist for this ElrobexAPI.
		/// </summary>
		readonly HttpClient _client = new HttpClient(new HttpClientHandler() { CookieContainer = new CookieContainer() });

		internal Request(ElrobexAPI api)
		{
			_api = api;
			// TryAddWithoutValidation stores the value without header-format parsing.
			_client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "ELROBEX-for-Excel/" + api.BuildNumber);
		}

		internal string InstanceUrl => _api.InstanceUrl;

		/// <summary>
		/// Recomputed on each use, so a new token applies at once; null when no token is set, and
		/// the header is then left out.
		/// </summary>
		internal string Authorization => JWT.Bearer.Header(_api.JwtToken);

		/// <summary>POSTs JSON; anonymous leaves out the bearer token, ignoreErrors returns the body of a failing status instead of throwing.</summary>
		public Task<string> PostAsync(string url, string json, bool anonymous = false, bool ignoreErrors = false)
		{
			return SendAsync(HttpMethod.Post, url, Json(json), anonymous ? null : Authorization, ignoreErrors);
		}

		/// <summary>
		/// The caller supplies the full header value; null sends none.
		/// </summary>
		public Task<string> PostRawAsync(string url, string json, string authorization)
		{
			return SendAsync(HttpMethod.Post, url, Json(json), authorization);
		}

		public Task<string> PostURLEncodedAsync(string url, FormUrlEncodedContent content)
		{
			return SendAsync(HttpMethod.Post, url, content, null);
		}

		public Task<string> GetRawAsync(string url)
		{
			return SendAsync(HttpMethod.Get, url, null, null);
		}

		internal Task<string> GetAsync(string url)
		{
			return SendAsync(HttpMethod.Get, url, null, Authorization);
		}

		static HttpContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

		async Task<string> SendAsync(HttpMethod method, string url, HttpContent content, string authorization, bool ignoreErrors = false)
		{
			// Disposing the message also disposes its content.
			using (var message = new HttpRequestMessage(method, url) { Content = content })
			{
				if (authorization != null) message.Headers.TryAddWithoutValidation("Authorization", authorization);
				using (var response = await _client.SendAsync(message).ConfigureAwait(false))
				{
					// Read before the status check so a thrown HttpError carries the server's
					// body.
					string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode && !ignoreErrors) throw new HttpError((int)response.StatusCode, body);
					return body;
				}
			}
		}
	}

	public class HttpError : Exception
	{
		public HttpError(int code, string content) : base($"HTTP {code}: {content}")
		{
			Code = code;
			Content = content;
		}

		public int Code { get; }
		public string Content { get; }
	}

	public class Token
	{
		[JsonProperty("access_token")] public string AccessToken { get; set; }
		[JsonProperty("refresh_token")] public string RefreshToken { get; set; }
	}
}

namespace Elrobex.API.Http.JWT
{
	internal static class Bearer
	{
		/// <summary>
		/// Null when there is no token or no access token.
		/// </summary>
		internal static string Header(Token token) => token?.AccessToken == null ? null : "Bearer " + token.AccessToken;
	}
}
