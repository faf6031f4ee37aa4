/*
 * Sends game HTTP requests through one shared HttpClient and reports each outcome as a TaskResult
 * instead of throwing. Each request method hands a lambda to WrapRequest. WrapRequest first
 * rejects a null or empty URL, then runs the lambda, whose own try/catch stores any exception in
 * the result. Last, it turns a stored exception into a Timeout or Error status. On success Status
 * keeps its default Ok and Value holds the body, bytes, stream copy or response, and the handler
 * and any proxy are fixed once when the singleton is built.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Match {
	public class GameHttpClient {
		/// <summary>
		/// Lazy with the default constructor builds the instance on the first read of Instance and,
		/// by default, lets only one thread run the constructor.
		/// </summary>
		private static readonly Lazy<GameHttpClient> instance = new Lazy<GameHttpClient>();
		public readonly HttpClient Client;

		public GameHttpClient() {
			string proxyHost = Java.Lang.JavaSystem.GetProperty("http.proxyHost");
			string proxyPort = Java.Lang.JavaSystem.GetProperty("http.proxyPort");
			WebProxy proxy = !string.IsNullOrEmpty(proxyHost) && !string.IsNullOrEmpty(proxyPort) ? new WebProxy($"{proxyHost}:{proxyPort}") : null;
			HttpMessageHandler handler;
			if (proxy == null) {
				handler = new Xamarin.Android.Net.AndroidClientHandler();
			} else {
				handler = new HttpClientHandler() {
					Proxy = proxy,
					UseProxy = true,
				};
			}

			// This timeout applies to every request; when it elapses HttpClient throws
			// TaskCanceledException, which WrapRequest reports as Timeout.
			Client = new HttpClient(handler) {Timeout = TimeSpan.FromSeconds(10)};
		}

		public static GameHttpClient Instance => instance.Value;

		public async Task<TaskResult<string>> GetServerTimeAsync(CancellationToken cancellationToken) {
			return await GetStringAsync(RemoteStorage.ServerUrl + "/time.php", cancellationToken);
		}

		public async Task<TaskResult<string>> PostPlayerProfile(string id, System.Collections.Generic.Dictionary<string, string> values)
		{
			// The id is escaped because it goes into the query string, while the form values are
			// encoded separately by FormUrlEncodedContent.
			id = Uri.EscapeDataString(id);

			string url = RemoteStorage.ServerUrl + "/update_profile.php?user_id=" + id;

			using (HttpContent content = new FormUrlEncodedContent(values)) {
				return await PostContentAsync(url, content, CancellationToken.None);
			}
		}

		public async Task<TaskResult<string>> PostString(string url, string stringToPost, CancellationToken cancellationToken) {
			using (HttpContent content = new StringContent(stringToPost)) {
				return await PostContentAsync(url, content, cancellationToken);
			}
		}

		public Task<TaskResult<string>> GetStringAsync(string url) {
			return GetStringAsync(url, CancellationToken.None);
		}

		public async Task<TaskResult<string>> GetStringAsync(string url, CancellationToken cancellationToken) {
			return await WrapRequest(url, async effectiveUrl => {
				var result = new TaskResult<string>();
				try {
					Lime.Logger.Write("HTTP Client. Getting string from " + url);
					using (HttpResponseMessage response = await Client.GetAsync(url, cancellationToken)) {
						// A non-2xx reply becomes an exception here, so it ends with Status Error
						// and no Value.
						response.EnsureSuccessStatusCode();
                        string message = await response.Content.ReadAsStringAsync();
						result.Value = message;
						return result;
					}
				} catch (Exception e) {
					result.Exception = e;
					return result;
				}
			});
		}

        public async Task<TaskResult<string>> GetStringAsync(HttpRequestMessage message)
        {
            // RequestUri must be set and absolute because AbsoluteUri is read before WrapRequest
            // runs, and an HttpRequestMessage can be sent only once, so the same message cannot be
            // passed here twice.
            return await WrapRequest(message.RequestUri.AbsoluteUri,
                async effectiveUrl =>
                {
                    var result = new TaskResult<string>();
                    Lime.Logger.Write("HTTP Client. Getting string from message " + message.RequestUri.AbsoluteUri);
                    try
                    {
                        using (HttpResponseMessage response =
                            await Client.SendAsync(message, CancellationToken.None))
                        {
                            response.EnsureSuccessStatusCode();
                            string responseString = await response.Content.ReadAsStringAsync();
                            result.Value = responseString;
                            return result;
                        }
                    }
                    catch (Exception e)
                    {
                        result.Exception = e;
                        return result;
                    }
                });
        }

		public async Task<TaskResult<System.IO.Stream>> GetStreamCopyAsync(string url) {
			return await WrapRequest(url, async effectiveUrl => {
				var result = new TaskResult<System.IO.Stream>();
				try {
					Lime.Logger.Write("HTTP Client. Getting stream from " + effectiveUrl);
					// ResponseHeadersRead returns once the headers arrive. The body is then copied
					// into a MemoryStream so the response can be disposed while the caller keeps
					// the data. Position is reset to 0 so reading starts at the beginning, and the
					// caller owns the returned stream.
					using (HttpResponseMessage response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead)) {
						response.EnsureSuccessStatusCode();
                        var copyStream = new System.IO.MemoryStream();
						await response.Content.CopyToAsync(copyStream);
                        copyStream.Position = 0;
						result.Value = copyStream;
						return result;
					}
				} catch (Exception e) {
					result.Exception = e;
					return result;
				}
			});
		}

		public async Task<TaskResult<byte[]>> GetBytesAsync(string url) {
			return await WrapRequest(url, async effectiveUrl => {
				var result = new TaskResult<byte[]>();
				try {
					Lime.Logger.Write("HTTP Client. Getting bytes from " + effectiveUrl);
					// GetByteArrayAsync throws on a non-success status, so such replies also end
					// as Error.
					byte[] bytes = await Client.GetByteArrayAsync(url);
					result.Value = bytes;
					return result;
				} catch (Exception e) {
					result.Exception = e;
					return result;
				}
			});
		}

		public async Task<TaskResult<HttpResponseMessage>> GetAsync(string url, CancellationToken cancellationToken) {
			return await WrapRequest(url, async effectiveUrl => {
				var result = new TaskResult<HttpResponseMessage>();
				try {
					Lime.Logger.Write("HTTP Client. Getting response from " + effectiveUrl);
					// The response is neither checked for success nor disposed here: a 404 still
					// returns Status Ok with the response as Value, and the caller must dispose
					// it.
					HttpResponseMessage response = await Client.GetAsync(url, cancellationToken);
					result.Value = response;
					return result;
				} catch (Exception e) {
					result.Exception = e;
					return result;
				}
			});
		}

		private async Task<TaskResult<string>> PostContentAsync(string url, HttpContent content, CancellationToken cancellationToken) {
			return await WrapRequest(url, async effectiveUrl => {
				var result = new TaskResult<string>();
				try {
					Lime.Logger.Write("HTTP Client. Sending " + content.Headers.ContentLength + " bytes");
					using (HttpResponseMessage response = await Client.PostAsync(effectiveUrl, content, cancellationToken)) {
						response.EnsureSuccessStatusCode();
                        string message = await response.Content.ReadAsStringAsync();
						result.Value = message;
						return result;
					}
				} catch (Exception e) {
					result.Exception = e;
					return result;
				}
			});
		}

		private static async Task<TaskResult<T>> WrapRequest<T>(string url, Func<string, Task<TaskResult<T>>> methodToWrap) {
			TaskResult<T> taskResult;
			if (CheckEmptyUrl(url, out taskResult)) {
				return taskResult;
			}

			taskResult = await methodToWrap(url);

			if (taskResult.Exception != null) {
				// Any TaskCanceledException, whether from the 10-second timeout or a cancelled
				// token, is reported as Timeout; every other exception is Error.
				if (taskResult.Exception is TaskCanceledException) {
					taskResult.Status = StatusCode.Timeout;
					Lime.Logger.Write("HTTP Client error: timed out");
				} else {
					taskResult.Status = StatusCode.Error;
					Lime.Logger.Write("HTTP Client error: " + taskResult.Exception.Message);
				}
			}
			return taskResult;
		}

		/// <summary>
		/// Returns true with a ready Error result when url is null or empty, so no request is made;
		/// otherwise returns false and leaves taskResult null.
		/// </summary>
		private static bool CheckEmptyUrl<T>(string url, out TaskResult<T> taskResult) {
			taskResult = null;
			if (!string.IsNullOrEmpty(url)) {
				return false;
			}

			string err = "Http Client error: empty url";
			Lime.Logger.Write(err);
			taskResult = new TaskResult<T> {
				Exception = new Exception(err),
				Status = StatusCode.Error
			};
			return true;
		}

		public class TaskResult<T> {
			/// <summary>
			/// Status starts as Ok because Ok is the enum's first member; only WrapRequest and
			/// CheckEmptyUrl change it.
			/// </summary>
			public StatusCode Status;
			public Exception Exception;
			public T Value;
		}

		public enum StatusCode {
			Ok,
			Timeout,
			Error,
		}
	}
}
