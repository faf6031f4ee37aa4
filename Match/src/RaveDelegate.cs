/*
 * Receives Rave account callbacks and turns the ones that change user data into dirty-flag updates
 * on RaveUsersProxy.Current; the remaining callbacks do nothing.
 */
using Android.Runtime;
using static Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave;
using System;
using System.Linq;

namespace Match
{
	public class RaveDelegate : Java.Lang.Object, Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate
	{
		public void LorvozaRaveChangeDisplayNameDidFailWithError(Java.Lang.Exception p0)
		{
		}

		public void LorvozaRaveChangeDisplayNameDidSucceed()
		{
			// Only the display name changed, so only that flag is propagated.
			RaveUsersProxy.Current.PropagateDirtyFlags(RaveUsersProxy.RaveUserDirtyFlags.DisplayName);
		}

		public void LorvozaRaveProfileCanceled()
		{
		}

		public void LorvozaRaveProfileFailedWithError(Java.Lang.Exception p0)
		{
		}

		public void LorvozaRaveProfileSucceeded()
		{
		}

		public void LorvozaRaveSignInCancelled()
		{
		}

		public void LorvozaRaveSignInCOPPAResult(bool p0)
		{
		}

		public void LorvozaRaveSignInFailedWithError(Java.Lang.Exception p0)
		{
		}

		public void LorvozaRaveSignInSucceeded()
		{
		}

		/// <summary>
		/// On login the Android social manager is set up first, then every user flag is marked
		/// dirty rather than a single field.
		/// </summary>
		public void LorvozaRaveUserDidLogin(LoginDetails p0)
		{
			(Match.SocialManager.CommonSocialManager.Instance as Match.SocialManager.AndroidSocialManager).InitilizeManagerAfterRaveInit();
			RaveUsersProxy.Current.PropagateDirtyFlags(RaveUsersProxy.RaveUserDirtyFlags.All);
		}

		public void LorvozaRaveUserDidLogout()
		{
			// Logout also marks every flag dirty, the same as login.
			RaveUsersProxy.Current.PropagateDirtyFlags(RaveUsersProxy.RaveUserDirtyFlags.All);
		}

		public void LorvozaRaveUserLoginError(Java.Lang.Exception p0)
		{
		}
	}
}
