// Stand-in for the RaveSocial SDK login types: status, listeners and the tokens of connected providers.
using CO.Ravesocial.Sdk.Core;

namespace CO.Ravesocial.Sdk.Login
{
	public sealed class RaveLoginStatusListenerRaveLoginStatus : Java.Lang.Object
	{
		public static readonly RaveLoginStatusListenerRaveLoginStatus LoggedIn = new RaveLoginStatusListenerRaveLoginStatus("LOGGED_IN");
		public static readonly RaveLoginStatusListenerRaveLoginStatus LoggedOut = new RaveLoginStatusListenerRaveLoginStatus("LOGGED_OUT");
		public static readonly RaveLoginStatusListenerRaveLoginStatus Error = new RaveLoginStatusListenerRaveLoginStatus("ERROR");

		readonly string name;

		RaveLoginStatusListenerRaveLoginStatus(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	public interface IRaveLoginStatusListener : Android.Runtime.IJavaObject
	{
		void OnLoginStatusChanged(RaveLoginStatusListenerRaveLoginStatus status, RaveException exception);
	}

	/// <summary>
	/// The local sign-in gets no token from any provider, so a provider's token is always absent.
	/// </summary>
	public static class RaveAuthentication
	{
		public static string GetCurrentTokenFrom(string provider)
		{
			return null;
		}

		public static Java.Lang.Object GetConnectPlugin(string provider)
		{
			return new Connect.RaveConnectPlugin(provider);
		}
	}
}

namespace CO.Ravesocial.Sdk.Connect
{
	public interface IRaveConnectPlugin : Android.Runtime.IJavaObject
	{
		void LogOut();
	}

	public class RaveConnectPlugin : Java.Lang.Object, IRaveConnectPlugin
	{
		public RaveConnectPlugin(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; }

		public void LogOut()
		{
		}
	}
}
