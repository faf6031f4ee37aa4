// Stand-in for the Facebook SDK core (tokens, callbacks, graph requests): no Facebook service is reached.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Xamarin.Facebook
{
	public sealed class LoggingBehavior : Java.Lang.Object
	{
	}

	public class FacebookException : Java.Lang.Exception
	{
		public FacebookException()
		{
		}

		public FacebookException(string message) : base(message)
		{
		}
	}

	public interface IFacebookCallback : global::Android.Runtime.IJavaObject
	{
		void OnCancel();
		void OnError(FacebookException error);
		void OnSuccess(Java.Lang.Object result);
	}

	public interface ICallbackManager : global::Android.Runtime.IJavaObject
	{
		bool OnActivityResult(int requestCode, int resultCode, Intent data);
	}

	public static class CallbackManagerFactory
	{
		public static ICallbackManager Create()
		{
			return new CallbackManagerImpl();
		}
	}

	/// <summary>
	/// No Facebook activity is ever started here, so no activity result is one of its own.
	/// </summary>
	public class CallbackManagerImpl : Java.Lang.Object, ICallbackManager
	{
		public bool OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			return false;
		}
	}

	public class AccessToken : Java.Lang.Object
	{
		/// <summary>
		/// Null while nobody is logged in to Facebook, which is always so here: the stand-in
		/// has no login service.
		/// </summary>
		public static AccessToken CurrentAccessToken { get; set; }

		public AccessToken(string token, IEnumerable<string> permissions)
		{
			Token = token;
			Permissions = new List<string>(permissions ?? new string[0]);
		}

		public string Token { get; }
		public ICollection<string> Permissions { get; }
	}

	public sealed class HttpMethod : Java.Lang.Object
	{
		public static readonly HttpMethod Get = new HttpMethod("GET");
		public static readonly HttpMethod Post = new HttpMethod("POST");
		public static readonly HttpMethod Delete = new HttpMethod("DELETE");

		readonly string name;

		HttpMethod(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	public class FacebookRequestError : Java.Lang.Object
	{
		public FacebookRequestError(string errorMessage)
		{
			ErrorMessage = errorMessage;
		}

		public string ErrorMessage { get; }

		public override string ToString()
		{
			return "{FacebookRequestError: " + ErrorMessage + "}";
		}
	}

	public class GraphResponse : Java.Lang.Object
	{
		public GraphResponse(GraphRequest request, FacebookRequestError error)
		{
			Request = request;
			Error = error;
		}

		public GraphRequest Request { get; }
		public FacebookRequestError Error { get; }
		public string RawResponse => null;
		public Org.Json.JSONObject JSONObject => null;
	}

	public class GraphRequest : Java.Lang.Object
	{
		public GraphRequest()
		{
		}

		public GraphRequest(AccessToken accessToken, string graphPath, Bundle parameters, HttpMethod httpMethod)
		{
			AccessToken = accessToken;
			GraphPath = graphPath;
			Parameters = parameters;
			HttpMethod = httpMethod;
		}

		public AccessToken AccessToken { get; set; }
		public string GraphPath { get; set; }
		public Bundle Parameters { get; set; }
		public HttpMethod HttpMethod { get; set; }

		/// <summary>
		/// The graph service is not reachable from the stand-in: every request ends with an error.
		/// </summary>
		public GraphResponse ExecuteAndWait()
		{
			var reason = AccessToken == null ? "An active access token must be used to query the graph." : "The Facebook graph service is not available.";
			return new GraphResponse(this, new FacebookRequestError(reason));
		}
	}
}
