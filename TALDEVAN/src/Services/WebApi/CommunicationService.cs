/*
 * Sends the app's HTTP calls to a mobile web API whose host comes from a redirect learned at run
 * time, the locally stored "Remote" value, or a built-in default. Each request builds a new
 * HttpClient through GetHttpClient, which reads the current host via GetRemote, so once
 * _uriRedirect is set all later calls switch to the new host. CheckServerIsAlive and Request store
 * the first redirect they meet and then loop. RequestV2 packs its outcome into HttpResponse<T>
 * instead of throwing. GetBearerTokenTask fetches the token that Request and RequestV2 then
 * attach.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Authentication;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace TALDEVAN.Services.WebApi
{
	public class CommunicationService
	{
		/// <summary>
		/// Retries after the first token attempt, so GetBearerTokenTask makes MaxRetry + 1
		/// attempts: 4 with the value 3.
		/// </summary>
		public const int MaxRetry = 3;

		private static CommunicationService _instance;
		/// <summary>
		/// First redirect target seen by CheckServerIsAlive or Request; once set, only its Host is
		/// used for all later calls, and nothing here resets it.
		/// </summary>
		private Uri _uriRedirect;

		/// <summary>
		/// Created on first access and shared, so the redirect and token state below apply to every
		/// caller.
		/// </summary>
		public static CommunicationService Instance => _instance ?? (_instance = new CommunicationService());

		/// <summary>
		/// Error body parsed from the last token response that was not a success; cleared at the
		/// start of each token attempt.
		/// </summary>
		public WebApiError ApiError { get; set; }

		/// <summary>
		/// Set by GetBearerTokenTask; Request and RequestV2 send it as a Bearer Authorization
		/// header unless withoutToken is true or access_token is blank.
		/// </summary>
		public TokenResponseModel BearerToken { get; set; }


		public async Task<string> GetRemote()
		{
			try
			{
				// With no redirect known, the stored "Remote" host is used; a missing or empty
				// value, or any error while reading it, falls back to the default host.
				if (_uriRedirect == null)
				{
					var u = await LocalStoreService.Instance.GetRecordOrDefault<string>("Remote");

					return !string.IsNullOrEmpty(u) ? u : "api.portal.example";
				}

				return _uriRedirect.Host;
			}
			catch
			{
				return "api.portal.example";
			}
		}

		public async Task<string> GetBaseUri()
		{
			return "https://" + await GetRemote();
		}

		private async Task<HttpClient> GetHttpClient()
		{
			var u = await GetRemote();

			var httpClientHandler = new HttpClientHandler();

			// Turned off so a 3xx response reaches the caller and can be stored in _uriRedirect.
			httpClientHandler.AllowAutoRedirect = false;
			httpClientHandler.AutomaticDecompression = DecompressionMethods.GZip;

			// A new client per call; the caller owns it and disposes it in a using block.
			var httpClient = new HttpClient(httpClientHandler);

			httpClient.BaseAddress = new Uri(await GetBaseUri());

			return httpClient;
		}

		/// <summary>
		///     Checks if a mobile service API and a known route is alive.
		/// </summary>
		public async Task<bool> CheckServerIsAlive()
		{
			try
			{
				await Task.Yield();

				// The url can redirect once to change the api
				// We want to determine the last used uri

				do
				{
					// First pass with no redirect known: a 302 stores Location and loops; the
					// second pass targets the new host and, since _uriRedirect is now set, returns
					// its status. Any exception, including the 10 second timeout, gives false.
					using (var httpClient = await GetHttpClient())
					{
						httpClient.Timeout = TimeSpan.FromSeconds(10);

						var keepaliveUrl = $"{await GetBaseUri()}/mobile/keepalive";
						var response = await httpClient.GetAsync(keepaliveUrl);

						if (_uriRedirect == null
						    && response.StatusCode == HttpStatusCode.Found)
						{
							_uriRedirect = response.Headers.Location;
							continue;
						}

						return response.IsSuccessStatusCode;
					}
				} while (true);
			}
			catch (Exception)
			{
				return false;
			}
		}


		/// <summary>
		/// Sends a GET when jsonPost is null, otherwise a POST with a UTF-8 JSON body. Failures
		/// come back inside the returned wrapper instead of being thrown, and a redirect is not
		/// stored or followed here.
		/// </summary>
		public async Task<HttpResponse<T>> RequestV2<T>(string route, string jsonPost = null, bool withoutToken = false,
			bool isBinaryUpload = false)
		{
			try
			{
				await Task.Yield();

				var uri = $"{await GetBaseUri()}/mobile/{route}";

				var fullUri = new Uri(uri).ToString();

				using (var httpClient = await GetHttpClient())
				{
					if (isBinaryUpload)
					{
						// Only binary uploads change the timeout; other requests keep HttpClient's
						// default.
						httpClient.Timeout = TimeSpan.FromMinutes(Constants.ClientBinaryUploadTimeoutMinutes);
					}

					httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					// Device language at quality 0.9, with English at 0.2 as the fallback.
					httpClient.DefaultRequestHeaders.AcceptLanguage.Add(
						new StringWithQualityHeaderValue(await LanguageService.Instance.GetLanguage(), 0.9));
					httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en", 0.2));

					httpClient.DefaultRequestHeaders.Add("AppVersion", VersionTracking.CurrentBuild);
					httpClient.DefaultRequestHeaders.Add("Os", Device.RuntimePlatform.ToString());

					if (!withoutToken)
					{
						if (!string.IsNullOrWhiteSpace(BearerToken?.access_token))
						{
							httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {BearerToken.access_token}");
						}
					}

					HttpResponseMessage responseMessage;

					if (jsonPost == null)
					{
						responseMessage = await httpClient.GetAsync(fullUri);
					}
					else
					{
						responseMessage = await httpClient.PostAsync(fullUri,
							new StringContent(jsonPost, System.Text.Encoding.UTF8, "application/json"));
					}

					if (responseMessage == null) throw new Exception("HttpClient Response was null");

					var wrapper = new HttpResponse<T>(responseMessage);

					// ReadResponse needs HttpResponseMessage, which is set here because the
					// wrapper was built from the message.
					await wrapper.ReadResponse();

					// The login signal does not stop the flow; the wrapper is still returned, so
					// the caller also sees the failed status.
					if (responseMessage.StatusCode == HttpStatusCode.Unauthorized
					    || responseMessage.StatusCode == HttpStatusCode.Forbidden)
					{
						GotoLoginPage();
					}

					// Status 500 and above is reported to AppCenter as an error; the wrapper is
					// returned either way.
					if ((int) responseMessage.StatusCode >= 500)
					{
						AppCenterManager.Report(
							new Exception($@"Request failed for {fullUri} \n Internal server error ({responseMessage
								.StatusCode})\n
                            Response content: {responseMessage.Content}"),
							AppCenterManager.Severity.Error);
					}

					return wrapper;
				}
			}
			catch (SecurityException x)
			{
				GotoLoginPage();

				return new HttpResponse<T>(x);
			}
			catch (Exception x)
			{
				// The wrapper built from an exception has no message, so IsSuccessStatus and
				// IsValidResponse stay false.
				return new HttpResponse<T>(new InvalidOperationException(
					$"Exception occured for {route}\nApp version: {Constants.Version}\nMessage: {x.Message} - Inner: {x.InnerException}",
					x));
			}
		}

		/// <summary>
		/// Returns the body text on success. Other outcomes follow the numbered steps below: a
		/// stored redirect and retry, a thrown ServerException, the error body, or null.
		/// </summary>
		public async Task<string> Request(string route, string jsonLoad = null,
			bool withoutToken = false, bool returnErrorMessage = false, bool isBinaryUpload = false)
		{
			try
			{
				await Task.Yield();

				do
				{
					var uri = $"{await GetBaseUri()}/mobile/{route}";

					var fullUri = new Uri(uri).ToString();

					using (var httpClient = await GetHttpClient())
					{
						if (isBinaryUpload)
						{
							httpClient.Timeout = TimeSpan.FromMinutes(Constants.ClientBinaryUploadTimeoutMinutes);
						}

						httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
						httpClient.DefaultRequestHeaders.AcceptLanguage.Add(
							new StringWithQualityHeaderValue(await LanguageService.Instance.GetLanguage(), 0.9));
						httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en", 0.2));

						httpClient.DefaultRequestHeaders.Add("AppVersion", VersionTracking.CurrentBuild);
						httpClient.DefaultRequestHeaders.Add("Os", Device.RuntimePlatform.ToString());

						if (!withoutToken)
						{
							if (!string.IsNullOrWhiteSpace(BearerToken?.access_token))
							{
								httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {BearerToken.access_token}");
							}
						}

						HttpResponseMessage responseMessage;

						if (jsonLoad == null)
						{
							responseMessage = await httpClient.GetAsync(fullUri);
						}
						else
						{
							responseMessage = await httpClient.PostAsync(fullUri,
								new StringContent(jsonLoad, System.Text.Encoding.UTF8, "application/json"));
						}

						if (responseMessage == null) throw new Exception("HttpClient Response was null");

						var responseStream = await responseMessage.Content.ReadAsStreamAsync();

						string rawContent;
						using (responseStream)
						{
							rawContent = new StreamReader(responseStream).ReadToEnd();
						}

						// 1 => Successful requests:
						if (responseMessage.IsSuccessStatusCode)
						{
							return rawContent;
						}

						// 401 and 403 are also ≥ 400, so after this signal they still end in the
						// ServerException below.
						if (responseMessage.StatusCode == HttpStatusCode.Unauthorized
						    || responseMessage.StatusCode == HttpStatusCode.Forbidden)
						{
							GotoLoginPage();
						}

						// 2 => Unsuccessful requests:
						// Let's try to close the url fault hole
						if (_uriRedirect == null && (int) responseMessage.StatusCode >= 300 &&
						    (int) responseMessage.StatusCode <= 308)
						{
							_uriRedirect = responseMessage.Headers.Location;
							continue;
						}

						// 3 => Unsuccessful requests:
						// exception in the app that must be reported (a 400 goes on to a caller that asked for the error message)
						if ((int) responseMessage.StatusCode >= 400 && !(returnErrorMessage && responseMessage.StatusCode == HttpStatusCode.BadRequest))
						{
							throw new ServerException($"Exception occured for " +
							                          $"{route}" +
							                          $"\nApp version: {Constants.Version}" +
							                          $"\nMessage: {rawContent}", responseMessage.StatusCode);
						}

						// 4 => Unsuccessful requests (not critical)
						if (returnErrorMessage)
						{
							return rawContent;
						}

						// Reached for codes below 400 that are not a success, such as a 3xx once a
						// redirect is already stored.
						return null;
					}
				} while (true);
			}
			catch (SecurityException sx)
			{
				GotoLoginPage();

				return returnErrorMessage ? sx.Message : null;
			}
			catch (TaskCanceledException tx)
			{
				AppCenterManager.Report(tx, AppCenterManager.Severity.Warning);

				return returnErrorMessage ? tx.Message : null;
			}
			catch (MemberAccessException)
			{
				// These two types are rethrown unchanged so callers can catch them by type;
				// everything else is wrapped with the route and app version.
				throw;
			}
			catch (ServerException)
			{
				throw;
			}
			catch (Exception x)
			{
				throw new InvalidOperationException(
					$"Exception occured for {route}\nApp version: {Constants.Version}\nMessage: {x.Message} - Inner: {x.InnerException}",
					x);
			}
		}

		/// <summary>
		/// Notifies that the user must authenticate again.
		/// </summary>
		private void GotoLoginPage()
		{
			MessagingCenter.Send(new Exception("GotoLoginPage"), "AuthenticationRequired");
		}

		/// <summary>
		/// Posts a password grant and stores the token in BearerToken and in the local store. A
		/// non-success response fills ApiError and returns without throwing, so callers must check
		/// ApiError. Only exceptions lead to a retry.
		/// </summary>
		public async Task GetBearerTokenTask(string username, string password)
		{
			Exception lastError = null;

			for (var n = 0; n < Math.Max(MaxRetry + 1, 1); n++)
			{
				try
				{
					await Task.Yield();

					ApiError = null;

					var uri = $"{await GetBaseUri()}/mobile/Token";

					var fullUri = new Uri(uri).ToString();

					using (var httpClient = await GetHttpClient())
					{
						httpClient.DefaultRequestHeaders.Accept.Clear();

						// Unlike Request, the version comes from AuthenticationService, and no
						// Authorization header is sent.
						httpClient.DefaultRequestHeaders.Add("AppVersion", AuthenticationService.Instance.AppVersion);
						httpClient.DefaultRequestHeaders.Add("Os", Device.RuntimePlatform.ToString());

						httpClient.DefaultRequestHeaders.AcceptLanguage.Add(
							new StringWithQualityHeaderValue(await LanguageService.Instance.GetLanguage(), 0.9));
						httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en", 0.2));

						var content = new FormUrlEncodedContent(new Dictionary<string, string>
						{
							{"grant_type", "password"},
							{"username", username},
							{"password", password},
						});

						var responseMessage = await httpClient.PostAsync(fullUri, content);

						var responseStream = await responseMessage.Content.ReadAsStreamAsync();

						string rawContent;
						using (responseStream)
						{
							rawContent = new StreamReader(responseStream).ReadToEnd();
						}

						if (responseMessage.IsSuccessStatusCode)
						{
							var settings = new JsonSerializerSettings();

							// get "Wed, 09 Aug 1995 00:00:00 GMT"
							settings.Converters.Add(new IsoDateTimeConverter
							{
								Culture = new System.Globalization.CultureInfo("en"),
								DateTimeFormat = "EEE, dd MMM yyyy HH:mm:ss zzz",
								DateTimeStyles = System.Globalization.DateTimeStyles.AdjustToUniversal
							});

							// Stored under "Token" with the cache's longest expiry.
							var tokenResponse = JsonHelper.DeserializeObjectSafe<TokenResponseModel>(rawContent);
							BearerToken = tokenResponse;

							await LocalStoreService.Instance.PutRecord("Token", tokenResponse, ExpireDate
								.CacheMaxExpire);

							return;
						}

						ApiError =
							JsonHelper.DeserializeObjectSafe<WebApiError>(rawContent);

						return;
					}
				}
				catch (Exception x)
				{
					lastError = x;
					// continue
				}


				// Backoff after a thrown attempt, with Pow truncated to int: n=0 waits 3000 ms,
				// n=1 15000, n=2 45000, n=3 96000. It also waits after the last attempt, before
				// the throw.
				var ms = 3000 * (int) Math.Pow(n + 1, 2.5);
				await Task.Delay(ms);
			}

			// Reached only when every attempt threw; lastError holds the final attempt's
			// exception.
			throw new InvalidOperationException(
				$"Token request failed\nApp version: {Constants.Version}\nMessage: {lastError?.Message}", lastError);
		}

		/// <summary>
		/// Result of RequestV2, holding either a response message or an exception. Response is
		/// filled only when ReadResponse parses JSON successfully.
		/// </summary>
		public class HttpResponse<T>
		{
			public HttpResponse(HttpResponseMessage message)
			{
				HttpResponseMessage = message;
			}

			public HttpResponse(Exception ex)
			{
				Exception = ex;
			}

			public HttpResponseMessage HttpResponseMessage { get; }

			public bool IsSuccessStatus => Exception == null && (HttpResponseMessage?.IsSuccessStatusCode ?? false);

			public string RawContent { get; private set; }

			public bool IsValidResponse { get; private set; }

			public T Response { get; private set; }

			public Exception Exception { get; private set; }

			/// <summary>
			/// Call only on an instance built from a message. An exception-built instance has no
			/// HttpResponseMessage.
			/// </summary>
			public async Task ReadResponse()
			{
				// The body is read before the status check, so RawContent holds error bodies too.
				var responseStream = await HttpResponseMessage.Content.ReadAsStreamAsync();

				using (responseStream)
				{
					RawContent = new StreamReader(responseStream).ReadToEnd();
				}

				if (!IsSuccessStatus)
				{
					IsValidResponse = false;
					return;
				}

				if (string.IsNullOrEmpty(RawContent))
				{
					IsValidResponse = false;
					return;
				}

				// For string T the text stays in RawContent, and Response keeps its default of
				// null.
				if (typeof(T) == typeof(string))
				{
					IsValidResponse = true;
					return;
				}

				try
				{
					// TypeNameHandling.None: type names in the JSON do not pick the types that are
					// created.
					var settings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.None};

					Response = JsonConvert.DeserializeObject<T>(RawContent, settings);
					IsValidResponse = true;
				}
				catch (Exception x)
				{
					// Setting Exception here also makes IsSuccessStatus false afterwards.
					AppCenterManager.Report(x, AppCenterManager.Severity.Warning);

					Exception = x;
					IsValidResponse = false;
				}
			}
		}
	}
}
