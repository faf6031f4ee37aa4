// Stand-in for the Facebook login manager: there is no Facebook sign-in here, so a login request is cancelled.
using System.Collections.Generic;
using Android.App;

namespace Xamarin.Facebook.Login
{
	public class LoginResult : Java.Lang.Object
	{
		public LoginResult(AccessToken accessToken)
		{
			AccessToken = accessToken;
		}

		public AccessToken AccessToken { get; }
	}

	public class LoginManager : Java.Lang.Object
	{
		static LoginManager instance;

		public static LoginManager Instance => instance ?? (instance = new LoginManager());

		IFacebookCallback callback;

		public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
		{
			this.callback = callback;
		}

		/// <summary>
		/// The Facebook SDK opens its login screen here, but this stub reports a cancel to the
		/// callback at once.
		/// </summary>
		public void LogInWithPublishPermissions(Activity activity, ICollection<string> permissions)
		{
			callback?.OnCancel();
		}

		public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
		{
			callback?.OnCancel();
		}

		public void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}
	}
}
