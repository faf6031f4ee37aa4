using Android.Runtime;
using Com.Dalrivel.Bfglib.Bfgreporting.BfgRave;
using System;
using System.Linq;

namespace Match
{
	/// <summary>
	/// Rave callbacks. Only a display-name change, a login and a logout do anything. The other
	/// callbacks are left empty.
	/// </summary>
	public class RaveDelegate : Java.Lang.Object, Com.Dalrivel.Bfglib.Bfgreporting.BfgRave.IBfgRaveDelegate
	{
		public void BfgRaveChangeDisplayNameDidFailWithError(Java.Lang.Exception p0)
		{
		}

		public void BfgRaveChangeDisplayNameDidSucceed()
		{
			RaveUsersProxy.Current.PropagateDirtyFlags(RaveUsersProxy.RaveUserDirtyFlags.DisplayName);
		}

		public void BfgRaveProfileCanceled()
		{
		}

		public void BfgRaveProfileFailedWithError(Java.Lang.Exception p0)
		{
		}

		public void BfgRaveProfileSucceeded()
		{
		}

		public void BfgRaveSignInCancelled()
		{
		}

		public void BfgRaveSignInCOPPAResult(bool p0)
		{
		}

		public void BfgRaveSignInFailedWithError(Java.Lang.Exception p0)
		{
		}

		public void BfgRaveSignInSucceeded()
		{
		}

		/// <summary>
		/// Expects the common social manager to be the Android one. Otherwise the cast yields null
		/// and the call throws.
		/// </summary>
		public void BfgRaveUserDidLogin(LoginDetails p0)
		{
			(Match.SocialManager.CommonSocialManager.Instance as Match.SocialManager.AndroidSocialManager).InitilizeManagerAfterRaveInit();
			RaveUsersProxy.Current.PropagateDirtyFlags(RaveUsersProxy.RaveUserDirtyFlags.All);
		}

		public void BfgRaveUserDidLogout()
		{
			// Logout marks every user field dirty, the same as login, so cached user data is
			// reloaded.
			RaveUsersProxy.Current.PropagateDirtyFlags(RaveUsersProxy.RaveUserDirtyFlags.All);
		}

		public void BfgRaveUserLoginError(Java.Lang.Exception p0)
		{
		}
	}
}
