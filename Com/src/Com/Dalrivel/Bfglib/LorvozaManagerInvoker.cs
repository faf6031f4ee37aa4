using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib {
	/// <summary>
	/// Wraps Java objects of the abstract lorvozaManager type (the one sharedInstance returns) when
	/// they cross into managed code. Every member calls the Java method of the same signature.
	/// </summary>
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/lorvozaManager", DoNotGenerateAcw=true)]
	internal class LorvozaManagerInvoker : global::Com.Dalrivel.Bfglib.LorvozaManager {

		/// <summary>
		/// The JNI type name here must match the Register attribute. Every member below is resolved
		/// against this class by its "name.descriptor" key.
		/// </summary>
		internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/dalrivel/bfglib/lorvozaManager", typeof (LorvozaManagerInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The transfer mode decides whether this wrapper takes over the handle's reference or
		/// leaves it with the caller.
		/// </summary>
		public LorvozaManagerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		/// <summary>
		/// Abstract invokes dispatch virtually, so the concrete Java subclass's implementation
		/// runs.
		/// </summary>
		public override unsafe bool IsShowingCcsButton {
			[global::Android.Runtime.Register ("isShowingCcsButton", "()Z", "GetIsShowingCcsButtonHandler")]
			get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isShowingCcsButton.()Z", this, null); }
		}

		public override unsafe global::Android.App.Activity TopMostViewController {
			// The returned local reference is handed to the wrapper with TransferLocalRef, so it
			// is not deleted here.
			[global::Android.Runtime.Register ("getTopMostViewController", "()Landroid/app/Activity;", "GetGetTopMostViewControllerHandler")]
			get { return global::Java.Lang.Object.GetObject<global::Android.App.Activity> (_members.InstanceMethods.InvokeAbstractObjectMethod ("getTopMostViewController.()Landroid/app/Activity;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
		}

		public override unsafe bool Windowed {
			[global::Android.Runtime.Register ("isWindowed", "()Z", "GetIsWindowedHandler")]
			get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isWindowed.()Z", this, null); }
			// The getter calls isWindowed and the setter calls setWindowed. Each key string must
			// match its own Register signature exactly.
			[global::Android.Runtime.Register ("setWindowed", "(Z)V", "GetSetWindowed_ZHandler")]
			set {
				// One slot is enough for the single boolean argument. stackalloc memory is valid
				// only for this call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("setWindowed.(Z)V", this, __args);
			}
		}

		/// <summary>
		/// The key "checkForInternetConnection.(Z)Z" must equal name plus descriptor. If it does
		/// not, the method lookup fails when the call is made, not at build time.
		/// </summary>
		[global::Android.Runtime.Register ("checkForInternetConnection", "(Z)Z", "GetCheckForInternetConnection_ZHandler")]
		public override unsafe bool CheckForInternetConnection (bool p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			return _members.InstanceMethods.InvokeAbstractBooleanMethod ("checkForInternetConnection.(Z)Z", this, __args);
		}

		[global::Android.Runtime.Register ("createCcsButtonBounds", "(Landroid/app/Activity;FLcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;)Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;", "GetCreateCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Handler")]
		public override unsafe global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect CreateCcsButtonBounds (global::Android.App.Activity p0, float p1, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation p2, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation p3)
		{
			// Slots follow the descriptor order: Activity, float, anchor, anchor. The two anchor
			// slots have the same type, so swapping them is not caught.
			JniArgumentValue* __args = stackalloc JniArgumentValue [4];
			__args [0] = new JniArgumentValue (p0);
			__args [1] = new JniArgumentValue (p1);
			__args [2] = new JniArgumentValue (p2);
			__args [3] = new JniArgumentValue (p3);
			var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("createCcsButtonBounds.(Landroid/app/Activity;FLcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;)Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;", this, __args);
			// The result's local reference goes to the wrapper with TransferLocalRef, as in
			// TopMostViewController.
			return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[global::Android.Runtime.Register ("currentPlaytime", "()J", "GetCurrentPlaytimeHandler")]
		public override unsafe long CurrentPlaytime ()
		{
			return _members.InstanceMethods.InvokeAbstractInt64Method ("currentPlaytime.()J", this, null);
		}

		[global::Android.Runtime.Register ("hideCcsButton", "(Landroid/app/Activity;)V", "GetHideCcsButton_Landroid_app_Activity_Handler")]
		public override unsafe void HideCcsButton (global::Android.App.Activity p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("hideCcsButton.(Landroid/app/Activity;)V", this, __args);
		}

		[global::Android.Runtime.Register ("isColdStart", "(Ljava/lang/String;)Z", "GetIsColdStart_Ljava_lang_String_Handler")]
		public override unsafe bool IsColdStart (string p0)
		{
			// The string becomes a new local reference that this method owns. The finally block
			// frees it even if the Java call throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isColdStart.(Ljava/lang/String;)Z", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		[global::Android.Runtime.Register ("navigateToURL", "(Ljava/lang/String;)Z", "GetNavigateToURL_Ljava_lang_String_Handler")]
		public override unsafe bool NavigateToURL (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				return _members.InstanceMethods.InvokeAbstractBooleanMethod ("navigateToURL.(Ljava/lang/String;)Z", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		[global::Android.Runtime.Register ("sendMoreGamesClosedMessage", "()V", "GetSendMoreGamesClosedMessageHandler")]
		public override unsafe void SendMoreGamesClosedMessage ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("sendMoreGamesClosedMessage.()V", this, null);
		}

		[global::Android.Runtime.Register ("setParentViewController", "(Landroid/app/Activity;)V", "GetSetParentViewController_Landroid_app_Activity_Handler")]
		public override unsafe void SetParentViewController (global::Android.App.Activity p0)
		{
			// Java object arguments are passed as their existing handles. No new reference is
			// created, so there is nothing to free.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("setParentViewController.(Landroid/app/Activity;)V", this, __args);
		}

		[global::Android.Runtime.Register ("setSessionEndEvent", "(Ljava/lang/String;)V", "GetSetSessionEndEvent_Ljava_lang_String_Handler")]
		public override unsafe void SetSessionEndEvent (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("setSessionEndEvent.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// The managed long maps directly to Java long (J), so no conversion is needed.
		/// </summary>
		[global::Android.Runtime.Register ("setUserID", "(J)V", "GetSetUserID_JHandler")]
		public override unsafe void SetUserID (long p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("setUserID.(J)V", this, __args);
		}

		[global::Android.Runtime.Register ("showAlert", "(Z)V", "GetShowAlert_ZHandler")]
		public override unsafe void ShowAlert (bool p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showAlert.(Z)V", this, __args);
		}

		[global::Android.Runtime.Register ("showCcsButton", "(Landroid/app/Activity;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;)V", "GetShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Handler")]
		public override unsafe void ShowCcsButton (global::Android.App.Activity p0, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect p1)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0);
			__args [1] = new JniArgumentValue (p1);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showCcsButton.(Landroid/app/Activity;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;)V", this, __args);
		}

		/// <summary>
		/// In this overload, only the string is a new local reference. The Activity and rect are
		/// existing handles, so only native_p2 is freed.
		/// </summary>
		[global::Android.Runtime.Register ("showCcsButton", "(Landroid/app/Activity;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;Ljava/lang/String;)V", "GetShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_Handler")]
		public override unsafe void ShowCcsButton (global::Android.App.Activity p0, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect p1, string p2)
		{
			IntPtr native_p2 = JNIEnv.NewString (p2);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (p0);
				__args [1] = new JniArgumentValue (p1);
				__args [2] = new JniArgumentValue (native_p2);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("showCcsButton.(Landroid/app/Activity;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p2);
			}
		}

		[global::Android.Runtime.Register ("showMoreGames", "()V", "GetShowMoreGamesHandler")]
		public override unsafe void ShowMoreGames ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showMoreGames.()V", this, null);
		}

		[global::Android.Runtime.Register ("showPrivacy", "()V", "GetShowPrivacyHandler")]
		public override unsafe void ShowPrivacy ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showPrivacy.()V", this, null);
		}

		[global::Android.Runtime.Register ("showSupport", "()V", "GetShowSupportHandler")]
		public override unsafe void ShowSupport ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showSupport.()V", this, null);
		}

		[global::Android.Runtime.Register ("showTerms", "()V", "GetShowTermsHandler")]
		public override unsafe void ShowTerms ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showTerms.()V", this, null);
		}

		[global::Android.Runtime.Register ("showView", "(Ljava/lang/Class;)V", "GetShowView_Ljava_lang_Class_Handler")]
		public override unsafe void ShowView (global::Java.Lang.Class p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showView.(Ljava/lang/Class;)V", this, __args);
		}

		/// <summary>
		/// This overload differs only by the Bundle argument. Each overload needs its own key
		/// string, because the lookup matches the full descriptor.
		/// </summary>
		[global::Android.Runtime.Register ("showView", "(Ljava/lang/Class;Landroid/os/Bundle;)V", "GetShowView_Ljava_lang_Class_Landroid_os_Bundle_Handler")]
		public override unsafe void ShowView (global::Java.Lang.Class p0, global::Android.OS.Bundle p1)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0);
			__args [1] = new JniArgumentValue (p1);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("showView.(Ljava/lang/Class;Landroid/os/Bundle;)V", this, __args);
		}

		[global::Android.Runtime.Register ("showWebBrowser", "(Ljava/lang/String;)V", "GetShowWebBrowser_Ljava_lang_String_Handler")]
		public override unsafe void ShowWebBrowser (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("showWebBrowser.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		[global::Android.Runtime.Register ("startBranding", "()Z", "GetStartBrandingHandler")]
		public override unsafe bool StartBranding ()
		{
			return _members.InstanceMethods.InvokeAbstractBooleanMethod ("startBranding.()Z", this, null);
		}

		/// <summary>
		/// Declared as a method, not a property, matching the Java userID()J. setUserID above is
		/// its setter.
		/// </summary>
		[global::Android.Runtime.Register ("userID", "()J", "GetUserIDHandler")]
		public override unsafe long UserID ()
		{
			return _members.InstanceMethods.InvokeAbstractInt64Method ("userID.()J", this, null);
		}
	}
}
