/*
 * Sends HTTP requests without blocking the caller: the static Send overloads check a
 * RequestSettings, start Request.Send and return the Request at once. Because Request.Send is
 * async void, it runs until its first await and then finishes on a pool thread. It fills the
 * shared Response and sets IsDone last on every path. Callers poll IsDone or call IsSuccess, which
 * returns false until the request is done, and also on an exception or any status other than 200.
 */
namespace Match
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lime;
using Yuzu.Binary;
using Exception = System.Exception;

internal static class HTTP
{
	internal class Request : IRequest
	{
		private Exception exception = null;
		private System.Net.Http.HttpClient httpClient;
		private System.Net.Http.HttpRequestMessage request;
		private System.Net.Http.ByteArrayContent content;

		private Response response = new Response();
		public IResponse Response { get { return response; } }
		public Exception Exception { get { return exception; } }
		public bool IsDone { get; private set; }

		/// <summary>
		/// Control returns to the caller at the first await. Success, timeout and caught exception
		/// all end by setting IsDone, so a poller sees completion on every path.
		/// </summary>
		public async void Send(RequestSettings requestSettings)
		{
			try
			{
				IsDone = false;
				Logger.Write("[HttpClient]: HttpWrapper.Send");
				httpClient = new System.Net.Http.HttpClient(new Xamarin.Android.Net.AndroidClientHandler());
				httpClient.BaseAddress = requestSettings.URI;
				request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(requestSettings.Method), "");

				if (requestSettings.Data != null)
				{
					content = new System.Net.Http.ByteArrayContent(requestSettings.Data);
					request.Content = content;
				}

				if (requestSettings.Headers != null)
				{
					// Accept and Content-Type go to typed headers instead of request.Headers. Each
					// is removed from the caller's dictionary, so a RequestSettings sent twice
					// lacks them the second time.
					if (requestSettings.Headers.ContainsKey("Accept"))
					{
						var mediaType = requestSettings.Headers["Accept"];
						requestSettings.Headers.Remove("Accept");
						httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mediaType));
					}

					if (requestSettings.Headers.ContainsKey("Content-Type"))
					{
						var mediaType = requestSettings.Headers["Content-Type"];
						requestSettings.Headers.Remove("Content-Type");
						// With no body, nothing can carry the Content-Type, so that header is
						// dropped.
						if (request.Content != null)
						{
							request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mediaType);
						}
					}

					foreach (var header in requestSettings.Headers)
					{
						request.Headers.Add(header.Key, header.Value);
					}
				}

				var sendTask = httpClient.SendAsync(request);
				// Timeout is in milliseconds. Any value from 0 up races the send against
				// Task.Delay, while -1 or any lower value, such as -5, waits with no limit.
				if (requestSettings.Timeout > -1)
				{
					var timeoutTask = System.Threading.Tasks.Task.Delay(requestSettings.Timeout);
					if (await System.Threading.Tasks.Task.WhenAny(sendTask, timeoutTask).ConfigureAwait(continueOnCapturedContext: false) != sendTask)
					{
						// The delay won, so the request counts as done with no data and status
						// 0x198, which IsSuccess treats as a failure.
						response.Data = null;
						response.StatusCode = 0x198;
						IsDone = true;
						return;
					}
				}
				else
				{
					await sendTask.ConfigureAwait(continueOnCapturedContext: false);
				}

				// Both branches have already completed sendTask here, so Result does not block.
				var message = sendTask.Result;
				using (var ms = new System.IO.MemoryStream())
				{
					await message.Content.CopyToAsync(ms);
					ms.Seek(0, System.IO.SeekOrigin.Begin);

					response.Data = ms.ToArray();
					response.StatusCode = (int)message.StatusCode;
					IsDone = true;
				}
			}
			catch (Exception e)
			{
				// Any exception in the try becomes status 400 with null Data, and the exception is
				// kept for IsSuccess to log.
				exception = e;
				response.Data = null;
				response.StatusCode = 400;
				IsDone = true;
			}
		}
	}

	internal class Response : IResponse
	{
		public byte[] Data { get; set; }
		public int StatusCode { get; set; }
	}

	public class RequestSettings
	{
		public Uri URI;
		public string Method = "GET";
		public byte[] Data;
		public System.Collections.Generic.Dictionary<string, string> Headers;
		public int Timeout = -1;
	}

	public interface IRequest
	{
		IResponse Response { get; }
		Exception Exception { get; }
		bool IsDone { get; }
	}

	public interface IResponse
	{
		byte[] Data { get; }
		int StatusCode { get; }
	}

	/// <summary>
	/// Decodes the body as UTF-8. Data is null after a timeout or a caught exception.
	/// </summary>
	public static string DataString(this IResponse response)
	{
		return System.Text.Encoding.UTF8.GetString(response.Data);
	}

	public static IRequest Send(Uri uri, string method = "GET", string data = null)
	{
		return Send(new RequestSettings() { URI = uri, Method = method, Data = data == null ? null : System.Text.Encoding.UTF8.GetBytes(data) });
	}

	public static IRequest Send(Uri uri, string method = "GET", byte[] data = null, int timeout = -1)
	{
		return Send(new RequestSettings() { URI = uri, Method = method, Data = data, Timeout = timeout });
	}

	public static IRequest Send(RequestSettings requestSettings)
	{
		if (requestSettings.URI == null)
		{
			throw new ArgumentNullException("URI must not be null");
		}

		if (requestSettings.Method == null)
		{
			throw new ArgumentNullException("Method must not be null");
		}

		var request = new Request();
		request.Send(requestSettings);
		return request;
	}

	public static bool IsSuccess(IRequest request)
	{
		if (!request.IsDone)
		{
			return false;
		}

		if (request.Exception != null)
		{
			Logger.Write("(HTTPWrapper) " + request.Exception.ToString());
			var e = request.Exception;
			// Logs the message of every exception in the InnerException chain, outermost first.
			while (e != null)
			{
				Logger.Write("(HTTPWrapper) " + e.Message);
				e = e.InnerException;
			}
			return false;
		}

		// Only exactly 200 counts as success, so other 2xx codes fail too.
		if (request.Response.StatusCode != 200)
		{
			if (request.Response.Data != null)
			{
				Logger.Write("(HTTPWrapper) " + Encoding.UTF8.GetString(request.Response.Data));
			}
			return false;
		}

		return true;
	}
}
}
