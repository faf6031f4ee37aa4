// Stand-in for the vendor's Java class com.dalrivel.bfglib.bfgreporting.lorvozaRave: the vendor's layer over the social SDK stand-in.
using System.Collections.Generic;
using Android.App;
using CO.Ravesocial.Sdk;
using CO.Ravesocial.Sdk.Login;
using Com.Dalrivel.Bfglib.Bfgreporting;

namespace Com.Dalrivel.Bfglib.Replacements
{
	/// <summary>
	/// Rave is ready once the manager is initialized; ready listeners get the current user's id.
	/// A sign-in asked for signs the current user in at once (there is no sign-in screen), and the
	/// delegate and the login status listeners hear of it.
	/// </summary>
	public class LorvozaRaveJava
	{
		const string SignInProvider = "Email";

		static readonly LorvozaRaveJava instance = new LorvozaRaveJava();

		readonly object sync = new object();
		readonly List<LorvozaRave.IRaveReadyListener> readyListeners = new List<LorvozaRave.IRaveReadyListener>();
		LorvozaRave.ILorvozaRaveDelegate raveDelegate;
		bool ready;

		public static LorvozaRaveJava SharedInstance()
		{
			return instance;
		}

		internal void RaveReady()
		{
			LorvozaRave.IRaveReadyListener[] listeners;
			lock (sync) {
				ready = true;
				listeners = readyListeners.ToArray();
				readyListeners.Clear();
			}
			foreach (var listener in listeners) {
				listener.OnComplete(CurrentRaveId());
			}
		}

		public bool IsRaveInitialized()
		{
			lock (sync) {
				return ready;
			}
		}

		public void ListenForRaveReady(LorvozaRave.IRaveReadyListener listener)
		{
			lock (sync) {
				if (!ready) {
					readyListeners.Add(listener);
					return;
				}
			}
			listener.OnComplete(CurrentRaveId());
		}

		public string CurrentRaveId()
		{
			return RaveSocial.CurrentUser?.RaveId;
		}

		public bool IsCurrentGuest()
		{
			return RaveSocial.CurrentUser?.IsGuest ?? true;
		}

		public bool IsCurrentAuthenticated()
		{
			return RaveSocial.IsInitialized && !IsCurrentGuest();
		}

		public void SetDelegate(LorvozaRave.ILorvozaRaveDelegate raveDelegate)
		{
			lock (sync) {
				this.raveDelegate = raveDelegate;
			}
		}

		public void SetupLoginStatusCallbackWithExternalCallback(IRaveLoginStatusListener listener)
		{
			RaveSocial.AddLoginStatusListener(listener);
		}

		public void PresentSignIn(Activity activity, string origin)
		{
			var previousRaveId = CurrentRaveId();
			RaveSocial.LoginWith(SignInProvider, null);
			var d = Delegate;
			if (d == null) {
				return;
			}
			d.LorvozaRaveSignInSucceeded();
			d.LorvozaRaveUserDidLogin(new LorvozaRave.LoginDetails { PreviousRaveId = previousRaveId, LoginViaCAL = false });
		}

		public void PresentProfile(Activity activity, string origin)
		{
			Delegate?.LorvozaRaveProfileCanceled();
		}

		LorvozaRave.ILorvozaRaveDelegate Delegate
		{
			get {
				lock (sync) {
					return raveDelegate;
				}
			}
		}
	}

	/// <summary>
	/// Stand-in for the Java class lorvozaRave$LoginDetails: the two fields the binding reads and writes.
	/// </summary>
	public class LoginDetailsJava
	{
		public bool loginViaCAL;
		public string previousRaveId;
	}
}
