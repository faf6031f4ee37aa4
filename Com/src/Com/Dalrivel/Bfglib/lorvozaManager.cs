/*
 * Exposes a Java manager class to C# as an abstract peer type. Its static members forward calls to
 * Java, and its abstract and virtual instance members let a managed subclass answer calls that
 * Java makes. Outgoing calls find the Java member in _members by a "name.signature" key, pass
 * arguments as JNI values and wrap the returned reference. Incoming calls reach a cached delegate
 * named by each Register connector, and its n_ method finds the managed peer for the Java object
 * and calls the override. The only state kept on the managed side is the cached delegates and the
 * weak listener shared by both policy events.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib
{
	/// <summary>
	/// Binds this type to the Java class with this slash-separated name. DoNotGenerateAcw tells the
	/// build not to emit a Java wrapper class for it, because the Java class already exists and
	/// this type only mirrors it.
	/// </summary>
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/lorvozaManager", DoNotGenerateAcw = true)]
	public abstract class LorvozaManager : global::Java.Lang.Object
	{
		/// <summary>
		/// Caches the JNI class reference and the method and field IDs looked up by each
		/// "name.signature" key used below. Every call, field read and field write in this type
		/// goes through this one object, so the class name string has to match the Java class
		/// exactly.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/dalrivel/bfglib/lorvozaManager", typeof (LorvozaManager));

		/// <summary>
		/// Each cb_ field holds the delegate that its matching Get...Handler method creates on the
		/// first request. Later requests for the same Java method reuse that delegate, and the
		/// field stays null until the runtime asks for that handler.
		/// </summary>
		static Delegate cb_isShowingCcsButton;
		static Delegate cb_getSafeParentViewController;
		static Delegate cb_getTopMostViewController;
		static Delegate cb_isWindowed;
		/// <summary>
		/// The suffix after the Java name spells out the JNI parameter descriptors, such as _Z for
		/// a boolean and _J for a long. This keeps overloads apart, like the two showCcsButton
		/// fields below that differ only in a trailing String.
		/// </summary>
		static Delegate cb_setWindowed_Z;
		static Delegate cb_checkForInternetConnection_Z;
		static Delegate cb_createCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_;
		static Delegate cb_currentPlaytime;
		static Delegate cb_hideCcsButton_Landroid_app_Activity_;
		static Delegate cb_isColdStart_Ljava_lang_String_;
		static Delegate cb_navigateToURL_Ljava_lang_String_;
		static Delegate cb_sendMoreGamesClosedMessage;
		static Delegate cb_setParentViewController_Landroid_app_Activity_;
		static Delegate cb_setSessionEndEvent_Ljava_lang_String_;
		static Delegate cb_setUserID_J;
		static Delegate cb_showAlert_Z;
		static Delegate cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_;
		static Delegate cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_;
		static Delegate cb_showMoreGames;
		static Delegate cb_showPrivacy;
		static Delegate cb_showSupport;
		static Delegate cb_showTerms;
		static Delegate cb_showView_Ljava_lang_Class_;
		static Delegate cb_showView_Ljava_lang_Class_Landroid_os_Bundle_;
		static Delegate cb_showWebBrowser_Ljava_lang_String_;
		static Delegate cb_startBranding;
		static Delegate cb_userID;

		/// <summary>
		/// Weak reference to the one policy-listener implementor shared by PoliciesCompleted and
		/// WillShowPolicies. Because it is weak, this field alone does not keep the implementor
		/// alive, and EventHelper builds a new one when the field is null or its target has been
		/// collected.
		/// </summary>
		private global::System.WeakReference weak_implementor_AddPolicyListener;

		/// <summary>
		/// The third Register argument names the static connector that supplies a delegate. When a
		/// managed subclass overrides this getter, Java calls to isShowingCcsButton are routed into
		/// the override.
		/// </summary>
		public abstract bool IsShowingCcsButton {
			[Register ("isShowingCcsButton", "()Z", "GetIsShowingCcsButtonHandler")]
			get;
		}

		public abstract global::Android.App.Activity TopMostViewController {
			[Register ("getTopMostViewController", "()Landroid/app/Activity;", "GetGetTopMostViewControllerHandler")]
			get;
		}

		/// <summary>
		/// The getter and setter map to two separate Java methods, isWindowed and setWindowed. Each
		/// has its own connector, cb_ field and n_ method.
		/// </summary>
		public abstract bool Windowed {
			[Register ("isWindowed", "()Z", "GetIsWindowedHandler")]
			get;
			[Register ("setWindowed", "(Z)V", "GetSetWindowed_ZHandler")]
			set;
		}

		/// <summary>
		/// Abstract members like this one make no Java call from C#. Java reaches the override
		/// through the connector, and any concrete subclass has to implement every abstract member
		/// declared here.
		/// </summary>
		[Register ("checkForInternetConnection", "(Z)Z", "GetCheckForInternetConnection_ZHandler")]
		public abstract bool CheckForInternetConnection (bool p0);

		/// <summary>
		/// The JNI signature string, with an Activity, a float and two anchor locations returning a
		/// rect, must match the Java method exactly, because the override is bound to Java by this
		/// name and signature.
		/// </summary>
		[Register ("createCcsButtonBounds", "(Landroid/app/Activity;FLcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;)Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;", "GetCreateCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Handler")]
		public abstract global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect CreateCcsButtonBounds (global::Android.App.Activity p0, float p1, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation p2, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation p3);

		[Register ("currentPlaytime", "()J", "GetCurrentPlaytimeHandler")]
		public abstract long CurrentPlaytime ();

		[Register ("hideCcsButton", "(Landroid/app/Activity;)V", "GetHideCcsButton_Landroid_app_Activity_Handler")]
		public abstract void HideCcsButton (global::Android.App.Activity p0);

		[Register ("isColdStart", "(Ljava/lang/String;)Z", "GetIsColdStart_Ljava_lang_String_Handler")]
		public abstract bool IsColdStart (string p0);

		[Register ("navigateToURL", "(Ljava/lang/String;)Z", "GetNavigateToURL_Ljava_lang_String_Handler")]
		public abstract bool NavigateToURL (string p0);

		[Register ("sendMoreGamesClosedMessage", "()V", "GetSendMoreGamesClosedMessageHandler")]
		public abstract void SendMoreGamesClosedMessage ();

		[Register ("setParentViewController", "(Landroid/app/Activity;)V", "GetSetParentViewController_Landroid_app_Activity_Handler")]
		public abstract void SetParentViewController (global::Android.App.Activity p0);

		[Register ("setSessionEndEvent", "(Ljava/lang/String;)V", "GetSetSessionEndEvent_Ljava_lang_String_Handler")]
		public abstract void SetSessionEndEvent (string p0);

		[Register ("setUserID", "(J)V", "GetSetUserID_JHandler")]
		public abstract void SetUserID (long p0);

		[Register ("showAlert", "(Z)V", "GetShowAlert_ZHandler")]
		public abstract void ShowAlert (bool p0);

		/// <summary>
		/// The two showCcsButton overloads share a Java name and differ only in signature. Each
		/// therefore gets its own connector, cb_ field and n_ method.
		/// </summary>
		[Register ("showCcsButton", "(Landroid/app/Activity;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;)V", "GetShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Handler")]
		public abstract void ShowCcsButton (global::Android.App.Activity p0, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect p1);

		[Register ("showCcsButton", "(Landroid/app/Activity;Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect;Ljava/lang/String;)V", "GetShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_Handler")]
		public abstract void ShowCcsButton (global::Android.App.Activity p0, global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect p1, string p2);

		[Register ("showMoreGames", "()V", "GetShowMoreGamesHandler")]
		public abstract void ShowMoreGames ();

		[Register ("showPrivacy", "()V", "GetShowPrivacyHandler")]
		public abstract void ShowPrivacy ();

		[Register ("showSupport", "()V", "GetShowSupportHandler")]
		public abstract void ShowSupport ();

		[Register ("showTerms", "()V", "GetShowTermsHandler")]
		public abstract void ShowTerms ();

		/// <summary>
		/// The Class argument arrives from Java as a Java.Lang.Class wrapper, not as a System.Type.
		/// </summary>
		[Register ("showView", "(Ljava/lang/Class;)V", "GetShowView_Ljava_lang_Class_Handler")]
		public abstract void ShowView (global::Java.Lang.Class p0);

		[Register ("showView", "(Ljava/lang/Class;Landroid/os/Bundle;)V", "GetShowView_Ljava_lang_Class_Landroid_os_Bundle_Handler")]
		public abstract void ShowView (global::Java.Lang.Class p0, global::Android.OS.Bundle p1);

		[Register ("showWebBrowser", "(Ljava/lang/String;)V", "GetShowWebBrowser_Ljava_lang_String_Handler")]
		public abstract void ShowWebBrowser (string p0);

		[Register ("startBranding", "()Z", "GetStartBrandingHandler")]
		public abstract bool StartBranding ();

		[Register ("userID", "()J", "GetUserIDHandler")]
		public abstract long UserID ();

		/// <summary>
		/// Reads and writes the Java instance field mActivityStack on every access. No managed copy
		/// of the list is kept between accesses.
		/// </summary>
		[Register ("mActivityStack")]
		protected global::System.Collections.IList MActivityStack {
			get {
				// The id joins the field name and its JNI type descriptor with a dot, and _members
				// uses it as the lookup key.
				const string __id = "mActivityStack.Ljava/util/ArrayList;";
				var __v = _members.InstanceFields.GetObjectValue (__id, this);
				// TransferLocalRef hands the local reference from the field read over to the
				// returned JavaList wrapper, which then owns releasing it.
				return global::Android.Runtime.JavaList.FromJniHandle (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				const string __id = "mActivityStack.Ljava/util/ArrayList;";
				// Converts the managed list to a local JNI reference only for the duration of
				// SetValue.
				IntPtr native_value = global::Android.Runtime.JavaList.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					// Runs even if SetValue throws. The Java field keeps its own reference after
					// the store, and deleting the local one keeps repeated sets from piling up
					// entries in the JNI local reference table.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Same pattern as MActivityStack, except the value is wrapped as a ConcurrentHashMap peer
		/// through GetObject instead of as a JavaList.
		/// </summary>
		[Register ("mActivityStates")]
		protected global::Java.Util.Concurrent.ConcurrentHashMap MActivityStates {
			get {
				const string __id = "mActivityStates.Ljava/util/concurrent/ConcurrentHashMap;";
				var __v = _members.InstanceFields.GetObjectValue (__id, this);
				return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.ConcurrentHashMap> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				const string __id = "mActivityStates.Ljava/util/concurrent/ConcurrentHashMap;";
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		[Register ("mNoKeyboardClosingActivityTable")]
		protected global::Java.Util.Concurrent.ConcurrentHashMap MNoKeyboardClosingActivityTable {
			get {
				const string __id = "mNoKeyboardClosingActivityTable.Ljava/util/concurrent/ConcurrentHashMap;";
				var __v = _members.InstanceFields.GetObjectValue (__id, this);
				return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.ConcurrentHashMap> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				const string __id = "mNoKeyboardClosingActivityTable.Ljava/util/concurrent/ConcurrentHashMap;";
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// A static Java boolean field, read and written as a primitive through StaticFields. There
		/// are no references to create or release.
		/// </summary>
		[Register ("mPerfMonForInitialLaunchFinished")]
		protected static bool MPerfMonForInitialLaunchFinished {
			get {
				const string __id = "mPerfMonForInitialLaunchFinished.Z";
				var __v = _members.StaticFields.GetBooleanValue (__id);
				return __v;
			}
			set {
				const string __id = "mPerfMonForInitialLaunchFinished.Z";
				_members.StaticFields.SetValue (__id, value);
			}
		}

		[Register ("mRootController")]
		protected global::Android.App.Activity MRootController {
			get {
				const string __id = "mRootController.Landroid/app/Activity;";
				var __v = _members.InstanceFields.GetObjectValue (__id, this);
				return global::Java.Lang.Object.GetObject<global::Android.App.Activity> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				const string __id = "mRootController.Landroid/app/Activity;";
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Accesses the static Java field sSharedInstance directly and does not call the Java
		/// sharedInstance() method. Setting it changes the object that Java code reading that field
		/// will see.
		/// </summary>
		[Register ("sSharedInstance")]
		protected static LorvozaManager SSharedInstance {
			get {
				const string __id = "sSharedInstance.Lcom/dalrivel/bfglib/lorvozaManager;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<LorvozaManager> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				const string __id = "sSharedInstance.Lcom/dalrivel/bfglib/lorvozaManager;";
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.StaticFields.SetValue (__id, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// A static Context field. Its setter releases the temporary local reference in finally,
		/// just like the instance field setters, because the static field holds its own reference.
		/// </summary>
		[Register ("sWorkingContext")]
		protected static global::Android.Content.Context SWorkingContext {
			get {
				const string __id = "sWorkingContext.Landroid/content/Context;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Android.Content.Context> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				const string __id = "sWorkingContext.Landroid/content/Context;";
				// A null Context becomes IntPtr.Zero here, which clears the Java field.
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.StaticFields.SetValue (__id, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Raw handle of the Java class reference cached in _members, for code that needs the
		/// jclass itself.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Lets the runtime use this type's cached member lookups for calls made through this
		/// instance.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType give the Java class and managed type that the runtime
		/// compares with an instance's actual type when it chooses between virtual and non-virtual
		/// dispatch.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object handle. transfer says whether this wrapper takes ownership
		/// of that reference or leaves it with the caller.
		/// </summary>
		protected LorvozaManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Builds the Java side of a new managed instance. Passing IntPtr.Zero to the base
		/// constructor leaves the peer without a Java object, so the body below can create one.
		/// </summary>
		[Register (".ctor", "()V", "")]
		public unsafe LorvozaManager () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "()V";

			// A handle may already be present when the Java object was constructed first and its
			// managed peer is being attached. In that case the body returns instead of creating a
			// second Java object.
			if (Handle != IntPtr.Zero)
				return;

			// Uses GetType() rather than this class, so a managed subclass gets an object of its
			// own Java class and its overrides are reachable from Java.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			// The handle is set between the two creation steps, so FinishCreateInstance runs the
			// Java constructor on an object already bound to this wrapper.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		/// <summary>
		/// A static Java getter exposed as a read-only static property. The wrapper takes over the
		/// returned local reference, and a Java null comes back as null.
		/// </summary>
		public static unsafe global::Android.Content.Context BaseContext {
			[Register ("getBaseContext", "()Landroid/content/Context;", "GetGetBaseContextHandler")]
			get {
				const string __id = "getBaseContext.()Landroid/content/Context;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return global::Java.Lang.Object.GetObject<global::Android.Content.Context> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Each read calls the Java static method again. The value is never cached on the managed
		/// side.
		/// </summary>
		public static unsafe bool IsInitialized {
			[Register ("isInitialized", "()Z", "GetIsInitializedHandler")]
			get {
				const string __id = "isInitialized.()Z";
				var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, null);
				return __rm;
			}
		}

		/// <summary>
		/// Same shape as IsInitialized: a fresh Java call on each read, returning Java's boolean.
		/// </summary>
		public static unsafe bool IsPaused {
			[Register ("isPaused", "()Z", "GetIsPausedHandler")]
			get {
				const string __id = "isPaused.()Z";
				var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, null);
				return __rm;
			}
		}

		/// <summary>
		/// Called by the runtime when it binds isShowingCcsButton for a managed subclass.
		/// JNINativeWrapper.CreateDelegate wraps n_IsShowingCcsButton so that a managed exception
		/// is handled by the runtime and does not unwind through the JNI frame.
		/// </summary>
		static Delegate GetIsShowingCcsButtonHandler ()
		{
			if (cb_isShowingCcsButton == null)
				cb_isShowingCcsButton = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsShowingCcsButton);
			return cb_isShowingCcsButton;
		}

		/// <summary>
		/// Entry point from Java, where JNI supplies jnienv and native__this. GetObject returns the
		/// managed peer for that Java object, and the property read dispatches to the subclass
		/// override. DoNotTransfer leaves the reference owned by the JNI call frame.
		/// </summary>
		static bool n_IsShowingCcsButton (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsShowingCcsButton;
		}

		/// <summary>
		/// Unlike SafeParentViewController, this is a static Java method and cannot be overridden,
		/// so it has no connector and no cb_ field.
		/// </summary>
		public static unsafe global::Android.App.Activity ParentViewController {
			[Register ("getParentViewController", "()Landroid/app/Activity;", "GetGetParentViewControllerHandler")]
			get {
				const string __id = "getParentViewController.()Landroid/app/Activity;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return global::Java.Lang.Object.GetObject<global::Android.App.Activity> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetSafeParentViewControllerHandler ()
		{
			if (cb_getSafeParentViewController == null)
				cb_getSafeParentViewController = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSafeParentViewController);
			return cb_getSafeParentViewController;
		}

		static IntPtr n_GetSafeParentViewController (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns a new local reference to the Activity chosen by the managed getter, or
			// IntPtr.Zero for null. JNI passes it back to Java as the method's result.
			return JNIEnv.ToLocalJniHandle (__this.SafeParentViewController);
		}

		/// <summary>
		/// Virtual rather than abstract: the Java class supplies an implementation, which this
		/// getter calls, and a subclass may override it. The connector lets Java calls reach such
		/// an override.
		/// </summary>
		public virtual unsafe global::Android.App.Activity SafeParentViewController {
			[Register ("getSafeParentViewController", "()Landroid/app/Activity;", "GetGetSafeParentViewControllerHandler")]
			get {
				const string __id = "getSafeParentViewController.()Landroid/app/Activity;";
				// InvokeVirtualObjectMethod makes a virtual call when this object is exactly this
				// type, and otherwise a non-virtual call to this class's Java implementation. That
				// way an override calling base.SafeParentViewController reaches Java instead of
				// looping back into itself.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.App.Activity> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetTopMostViewControllerHandler ()
		{
			if (cb_getTopMostViewController == null)
				cb_getTopMostViewController = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTopMostViewController);
			return cb_getTopMostViewController;
		}

		static IntPtr n_GetTopMostViewController (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Same return path as n_GetSafeParentViewController, but the value comes from the
			// abstract TopMostViewController that every subclass supplies.
			return JNIEnv.ToLocalJniHandle (__this.TopMostViewController);
		}

		static Delegate GetIsWindowedHandler ()
		{
			if (cb_isWindowed == null)
				cb_isWindowed = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsWindowed);
			return cb_isWindowed;
		}

		static bool n_IsWindowed (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Windowed;
		}

		static Delegate GetSetWindowed_ZHandler ()
		{
			if (cb_setWindowed_Z == null)
				cb_setWindowed_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetWindowed_Z);
			return cb_setWindowed_Z;
		}

		/// <summary>
		/// Java's setWindowed(boolean) lands here. The boolean arrives already converted to bool,
		/// so only the peer lookup is needed before the setter runs.
		/// </summary>
		static void n_SetWindowed_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Windowed = p0;
		}

		/// <summary>
		/// Static Java methods are registered with an empty connector because they cannot be
		/// overridden. Each call goes straight to Java and returns its boolean.
		/// </summary>
		[Register ("activitiesStateResumed", "()Z", "")]
		public static unsafe bool ActivitiesStateResumed ()
		{
			const string __id = "activitiesStateResumed.()Z";
			var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, null);
			return __rm;
		}

		[Register ("activityCreated", "(Landroid/app/Activity;)V", "")]
		public static unsafe void ActivityCreated (global::Android.App.Activity p0)
		{
			const string __id = "activityCreated.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Activity is sent as IntPtr.Zero, which Java receives as null. A non-null one
			// passes its existing handle, so no reference is created or released here.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		[Register ("activityFinished", "(Landroid/app/Activity;)V", "")]
		public static unsafe void ActivityFinished (global::Android.App.Activity p0)
		{
			const string __id = "activityFinished.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// String overload of activityFinished. The two overloads differ only in JNI signature, and
		/// C# overload resolution picks which Java method runs.
		/// </summary>
		[Register ("activityFinished", "(Ljava/lang/String;)V", "")]
		public static unsafe void ActivityFinished (string p0)
		{
			const string __id = "activityFinished.(Ljava/lang/String;)V";
			// NewString creates a Java string local reference from the managed string. The finally
			// block deletes it whether the Java call returns or throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Uses the same string marshaling and cleanup as the string overload of ActivityFinished.
		/// </summary>
		[Register ("activityStarted", "(Ljava/lang/String;)V", "")]
		public static unsafe void ActivityStarted (string p0)
		{
			const string __id = "activityStarted.(Ljava/lang/String;)V";
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		[Register ("addPauseResumeDelegate", "(Lcom/dalrivel/bfglib/lorvozaManagerPauseResumeDelegate;)V", "")]
		public static unsafe void AddPauseResumeDelegate (ILorvozaManagerPauseResumeDelegate p0)
		{
			const string __id = "addPauseResumeDelegate.(Lcom/dalrivel/bfglib/lorvozaManagerPauseResumeDelegate;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// The cast to Java.Lang.Object throws InvalidCastException if p0 implements the
			// interface without being a Java-backed object, because Java can only receive a
			// handle.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// Registers the listener through a static Java method, so the registration is not tied to
		/// any one instance. The PoliciesCompleted and WillShowPolicies accessors below call this
		/// to register their shared implementor.
		/// </summary>
		[Register ("addPolicyListener", "(Lcom/dalrivel/bfglib/lorvozaGdpr/lorvozaPolicyListener;)V", "")]
		public static unsafe void AddPolicyListener (global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListener p0)
		{
			const string __id = "addPolicyListener.(Lcom/dalrivel/bfglib/lorvozaGdpr/lorvozaPolicyListener;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		static Delegate GetCheckForInternetConnection_ZHandler ()
		{
			if (cb_checkForInternetConnection_Z == null)
				cb_checkForInternetConnection_Z = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool, bool>) n_CheckForInternetConnection_Z);
			return cb_checkForInternetConnection_Z;
		}

		/// <summary>
		/// Hands Java's boolean argument to the override and returns its answer to Java as the
		/// method's result.
		/// </summary>
		static bool n_CheckForInternetConnection_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.CheckForInternetConnection (p0);
		}

		[Register ("closeAllActivities", "()V", "")]
		public static unsafe void CloseAllActivities ()
		{
			const string __id = "closeAllActivities.()V";
			// No arguments, so null is passed in place of an argument array.
			_members.StaticMethods.InvokeVoidMethod (__id, null);
		}

		/// <summary>
		/// The Func type lists env and this, then one IntPtr for each object argument and a float
		/// for F, and ends with IntPtr for the returned rect. It has to line up with the JNI
		/// signature registered for createCcsButtonBounds.
		/// </summary>
		static Delegate GetCreateCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Handler ()
		{
			if (cb_createCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_ == null)
				cb_createCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, float, IntPtr, IntPtr, IntPtr>) n_CreateCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_);
			return cb_createCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_;
		}

		static IntPtr n_CreateCcsButtonBounds_Landroid_app_Activity_FLcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaAnchorLocation_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, float p1, IntPtr native_p2, IntPtr native_p3)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Each object argument is wrapped with DoNotTransfer because its reference belongs to
			// the JNI call frame. The float p1 arrives as a plain value.
			var p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			var p2 = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (native_p2, JniHandleOwnership.DoNotTransfer);
			var p3 = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (native_p3, JniHandleOwnership.DoNotTransfer);
			// The returned rect becomes a new local reference that JNI hands to Java as the return
			// value. A null rect becomes IntPtr.Zero, which Java sees as null.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CreateCcsButtonBounds (p0, p1, p2, p3));
			return __ret;
		}

		/// <summary>
		/// The delegate type Func&lt;IntPtr, IntPtr, long&gt; matches the ()J signature: two
		/// pointers for env and this, plus the long result.
		/// </summary>
		static Delegate GetCurrentPlaytimeHandler ()
		{
			if (cb_currentPlaytime == null)
				cb_currentPlaytime = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_CurrentPlaytime);
			return cb_currentPlaytime;
		}

		static long n_CurrentPlaytime (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.CurrentPlaytime ();
		}

		[Register ("didAcceptPolicyControl", "(Ljava/lang/String;)Z", "")]
		public static unsafe bool DidAcceptPolicyControl (string p0)
		{
			const string __id = "didAcceptPolicyControl.(Ljava/lang/String;)Z";
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// The result is read inside the try block, so the finally block still releases the
				// string reference after the value is returned.
				var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate GetHideCcsButton_Landroid_app_Activity_Handler ()
		{
			if (cb_hideCcsButton_Landroid_app_Activity_ == null)
				cb_hideCcsButton_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_HideCcsButton_Landroid_app_Activity_);
			return cb_hideCcsButton_Landroid_app_Activity_;
		}

		static void n_HideCcsButton_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.HideCcsButton (p0);
		}

		[Register ("hideSoftKeyboard", "(Landroid/app/Activity;)V", "")]
		public static unsafe void HideSoftKeyboard (global::Android.App.Activity p0)
		{
			const string __id = "hideSoftKeyboard.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		[Register ("initializeWithActivity", "(Landroid/app/Activity;Landroid/os/Bundle;)V", "")]
		public static unsafe void InitializeWithActivity (global::Android.App.Activity p0, global::Android.OS.Bundle p1)
		{
			const string __id = "initializeWithActivity.(Landroid/app/Activity;Landroid/os/Bundle;)V";
			// Two arguments, so the stack array has two slots. Either argument may be null and is
			// then passed to Java as null.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		static Delegate GetIsColdStart_Ljava_lang_String_Handler ()
		{
			if (cb_isColdStart_Ljava_lang_String_ == null)
				cb_isColdStart_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_IsColdStart_Ljava_lang_String_);
			return cb_isColdStart_Ljava_lang_String_;
		}

		static bool n_IsColdStart_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// GetString copies the Java string into a managed string without taking over the
			// argument reference. JNI frees that reference when the native call returns.
			var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.IsColdStart (p0);
			return __ret;
		}

		static Delegate GetNavigateToURL_Ljava_lang_String_Handler ()
		{
			if (cb_navigateToURL_Ljava_lang_String_ == null)
				cb_navigateToURL_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_NavigateToURL_Ljava_lang_String_);
			return cb_navigateToURL_Ljava_lang_String_;
		}

		static bool n_NavigateToURL_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.NavigateToURL (p0);
			return __ret;
		}

		/// <summary>
		/// Passes the Activity straight to Java's static pause. Resume, Start and Stop below follow
		/// the same shape with different Java methods.
		/// </summary>
		[Register ("pause", "(Landroid/app/Activity;)V", "")]
		public static unsafe void Pause (global::Android.App.Activity p0)
		{
			const string __id = "pause.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// PauseApp and ResumeApp take no Activity and pass no argument array.
		/// </summary>
		[Register ("pauseApp", "()V", "")]
		public static unsafe void PauseApp ()
		{
			const string __id = "pauseApp.()V";
			_members.StaticMethods.InvokeVoidMethod (__id, null);
		}

		/// <summary>
		/// The runnable must be a Java-backed object, because its handle is what Java receives.
		/// Post, PostDelayed and PostRunnable differ only in the Java method called and, for
		/// PostDelayed, the extra int.
		/// </summary>
		[Register ("post", "(Ljava/lang/Runnable;)V", "")]
		public static unsafe void Post (global::Java.Lang.IRunnable p0)
		{
			const string __id = "post.(Ljava/lang/Runnable;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		[Register ("postDelayed", "(Ljava/lang/Runnable;I)V", "")]
		public static unsafe void PostDelayed (global::Java.Lang.IRunnable p0, int p1)
		{
			const string __id = "postDelayed.(Ljava/lang/Runnable;I)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// The int is passed as a JNI int value with no conversion. What it means is decided by
			// the Java method.
			__args [1] = new JniArgumentValue (p1);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		[Register ("postRunnable", "(Ljava/lang/Runnable;)V", "")]
		public static unsafe void PostRunnable (global::Java.Lang.IRunnable p0)
		{
			const string __id = "postRunnable.(Ljava/lang/Runnable;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// Returns Java's boolean result unchanged, with no managed bookkeeping of the Activity.
		/// </summary>
		[Register ("removeDuplicateActivity", "(Landroid/app/Activity;)Z", "")]
		public static unsafe bool RemoveDuplicateActivity (global::Android.App.Activity p0)
		{
			const string __id = "removeDuplicateActivity.(Landroid/app/Activity;)Z";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, __args);
			return __rm;
		}

		/// <summary>
		/// Passes the handle of a Java-backed object, as AddPauseResumeDelegate does. A plain
		/// managed implementation of the interface throws at the cast.
		/// </summary>
		[Register ("removePauseResumeDelegate", "(Lcom/dalrivel/bfglib/lorvozaManagerPauseResumeDelegate;)V", "")]
		public static unsafe void RemovePauseResumeDelegate (ILorvozaManagerPauseResumeDelegate p0)
		{
			const string __id = "removePauseResumeDelegate.(Lcom/dalrivel/bfglib/lorvozaManagerPauseResumeDelegate;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// The event remove accessors call this once the shared implementor has no handlers left
		/// for either policy event.
		/// </summary>
		[Register ("removePolicyListener", "(Lcom/dalrivel/bfglib/lorvozaGdpr/lorvozaPolicyListener;)V", "")]
		public static unsafe void RemovePolicyListener (global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListener p0)
		{
			const string __id = "removePolicyListener.(Lcom/dalrivel/bfglib/lorvozaGdpr/lorvozaPolicyListener;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		[Register ("resume", "(Landroid/app/Activity;)V", "")]
		public static unsafe void Resume (global::Android.App.Activity p0)
		{
			const string __id = "resume.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		[Register ("resumeApp", "()V", "")]
		public static unsafe void ResumeApp ()
		{
			const string __id = "resumeApp.()V";
			_members.StaticMethods.InvokeVoidMethod (__id, null);
		}

		static Delegate GetSendMoreGamesClosedMessageHandler ()
		{
			if (cb_sendMoreGamesClosedMessage == null)
				cb_sendMoreGamesClosedMessage = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_SendMoreGamesClosedMessage);
			return cb_sendMoreGamesClosedMessage;
		}

		static void n_SendMoreGamesClosedMessage (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SendMoreGamesClosedMessage ();
		}

		static Delegate GetSetParentViewController_Landroid_app_Activity_Handler ()
		{
			if (cb_setParentViewController_Landroid_app_Activity_ == null)
				cb_setParentViewController_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetParentViewController_Landroid_app_Activity_);
			return cb_setParentViewController_Landroid_app_Activity_;
		}

		static void n_SetParentViewController_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetParentViewController (p0);
		}

		static Delegate GetSetSessionEndEvent_Ljava_lang_String_Handler ()
		{
			if (cb_setSessionEndEvent_Ljava_lang_String_ == null)
				cb_setSessionEndEvent_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetSessionEndEvent_Ljava_lang_String_);
			return cb_setSessionEndEvent_Ljava_lang_String_;
		}

		static void n_SetSessionEndEvent_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetSessionEndEvent (p0);
		}

		static Delegate GetSetUserID_JHandler ()
		{
			if (cb_setUserID_J == null)
				cb_setUserID_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_SetUserID_J);
			return cb_setUserID_J;
		}

		/// <summary>
		/// The Java long arrives as a C# long, and both are 64-bit, so no range check or conversion
		/// is needed.
		/// </summary>
		static void n_SetUserID_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetUserID (p0);
		}

		[Register ("sharedInstance", "()Lcom/dalrivel/bfglib/lorvozaManager;", "")]
		public static unsafe LorvozaManager SharedInstance ()
		{
			const string __id = "sharedInstance.()Lcom/dalrivel/bfglib/lorvozaManager;";
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			// Wraps the object the Java method returns and takes ownership of its local reference.
			// The SSharedInstance property reads the static field instead of calling this method.
			return global::Java.Lang.Object.GetObject<LorvozaManager> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		static Delegate GetShowAlert_ZHandler ()
		{
			if (cb_showAlert_Z == null)
				cb_showAlert_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_ShowAlert_Z);
			return cb_showAlert_Z;
		}

		static void n_ShowAlert_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowAlert (p0);
		}

		static Delegate GetShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Handler ()
		{
			if (cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_ == null)
				cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_);
			return cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_;
		}

		static void n_ShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			var p1 = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.ShowCcsButton (p0, p1);
		}

		static Delegate GetShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_Handler ()
		{
			if (cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_ == null)
				cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_ShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_);
			return cb_showCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_;
		}

		static void n_ShowCcsButton_Landroid_app_Activity_Lcom_dalrivel_bfglib_bfgutils_lorvozaGraphics_lorvozaRect_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			var p1 = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect> (native_p1, JniHandleOwnership.DoNotTransfer);
			// The three arguments are converted in order, two as object peers and one as a copied
			// string, all with DoNotTransfer because JNI owns the references.
			var p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			__this.ShowCcsButton (p0, p1, p2);
		}

		static Delegate GetShowMoreGamesHandler ()
		{
			if (cb_showMoreGames == null)
				cb_showMoreGames = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ShowMoreGames);
			return cb_showMoreGames;
		}

		static void n_ShowMoreGames (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowMoreGames ();
		}

		static Delegate GetShowPrivacyHandler ()
		{
			if (cb_showPrivacy == null)
				cb_showPrivacy = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ShowPrivacy);
			return cb_showPrivacy;
		}

		static void n_ShowPrivacy (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowPrivacy ();
		}

		[Register ("showSoftKeyboard", "(Landroid/app/Activity;)V", "")]
		public static unsafe void ShowSoftKeyboard (global::Android.App.Activity p0)
		{
			const string __id = "showSoftKeyboard.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		static Delegate GetShowSupportHandler ()
		{
			if (cb_showSupport == null)
				cb_showSupport = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ShowSupport);
			return cb_showSupport;
		}

		static void n_ShowSupport (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowSupport ();
		}

		static Delegate GetShowTermsHandler ()
		{
			if (cb_showTerms == null)
				cb_showTerms = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ShowTerms);
			return cb_showTerms;
		}

		static void n_ShowTerms (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowTerms ();
		}

		static Delegate GetShowView_Ljava_lang_Class_Handler ()
		{
			if (cb_showView_Ljava_lang_Class_ == null)
				cb_showView_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ShowView_Ljava_lang_Class_);
			return cb_showView_Ljava_lang_Class_;
		}

		static void n_ShowView_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ShowView (p0);
		}

		static Delegate GetShowView_Ljava_lang_Class_Landroid_os_Bundle_Handler ()
		{
			if (cb_showView_Ljava_lang_Class_Landroid_os_Bundle_ == null)
				cb_showView_Ljava_lang_Class_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ShowView_Ljava_lang_Class_Landroid_os_Bundle_);
			return cb_showView_Ljava_lang_Class_Landroid_os_Bundle_;
		}

		static void n_ShowView_Ljava_lang_Class_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_p0, JniHandleOwnership.DoNotTransfer);
			var p1 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.ShowView (p0, p1);
		}

		static Delegate GetShowWebBrowser_Ljava_lang_String_Handler ()
		{
			if (cb_showWebBrowser_Ljava_lang_String_ == null)
				cb_showWebBrowser_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ShowWebBrowser_Ljava_lang_String_);
			return cb_showWebBrowser_Ljava_lang_String_;
		}

		static void n_ShowWebBrowser_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ShowWebBrowser (p0);
		}

		/// <summary>
		/// Start and Stop pass the Activity to the Java static methods of those names. Nothing on
		/// the managed side records that either was called.
		/// </summary>
		[Register ("start", "(Landroid/app/Activity;)V", "")]
		public static unsafe void Start (global::Android.App.Activity p0)
		{
			const string __id = "start.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// Passes the Uri's existing handle, or IntPtr.Zero for null, so no reference is created
		/// here.
		/// </summary>
		[Register ("startActivityWithDataUri", "(Landroid/net/Uri;)V", "")]
		public static unsafe void StartActivityWithDataUri (global::Android.Net.Uri p0)
		{
			const string __id = "startActivityWithDataUri.(Landroid/net/Uri;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		static Delegate GetStartBrandingHandler ()
		{
			if (cb_startBranding == null)
				cb_startBranding = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_StartBranding);
			return cb_startBranding;
		}

		/// <summary>
		/// The answer to Java's startBranding comes from the override and is returned to Java as a
		/// JNI boolean.
		/// </summary>
		static bool n_StartBranding (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StartBranding ();
		}

		[Register ("stop", "(Landroid/app/Activity;)V", "")]
		public static unsafe void Stop (global::Android.App.Activity p0)
		{
			const string __id = "stop.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		[Register ("transformDeepLinkToRetailLink", "(Landroid/net/Uri;)Ljava/lang/String;", "")]
		public static unsafe string TransformDeepLinkToRetailLink (global::Android.Net.Uri p0)
		{
			const string __id = "transformDeepLinkToRetailLink.(Landroid/net/Uri;)Ljava/lang/String;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
			// The Java string result is copied into a managed string, and TransferLocalRef
			// releases its local reference. A Java null becomes a C# null.
			return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// This only sets the branding flag through Java. UsingLORVOZABranding reads it back.
		/// </summary>
		[Register ("useLORVOZABranding", "(Z)V", "")]
		public static unsafe void UseLORVOZABranding (bool p0)
		{
			// The bool goes across as a JNI boolean in a one-slot stack array. No reference is
			// created, so nothing needs releasing.
			const string __id = "useLORVOZABranding.(Z)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		static Delegate GetUserIDHandler ()
		{
			if (cb_userID == null)
				cb_userID = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_UserID);
			return cb_userID;
		}

		static long n_UserID (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<LorvozaManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.UserID ();
		}

		/// <summary>
		/// Calls Java on every use and returns its boolean. No managed copy of the flag is kept.
		/// </summary>
		[Register ("usingLORVOZABranding", "()Z", "")]
		public static unsafe bool UsingLORVOZABranding ()
		{
			const string __id = "usingLORVOZABranding.()Z";
			var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, null);
			return __rm;
		}

		/// <summary>
		/// Adding the first handler creates the implementor through
		/// __CreateILorvozaPolicyListenerImplementor, registers it with AddPolicyListener and
		/// stores it weakly. Later handlers, for either policy event, join that same implementor
		/// without registering again.
		/// </summary>
		public event global::System.EventHandler PoliciesCompleted {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListener, global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor>(
						ref weak_implementor_AddPolicyListener,
						__CreateILorvozaPolicyListenerImplementor,
						AddPolicyListener,
						(__h)=> __h.OnPoliciesCompletedHandler += value);
			}
			// Removing a handler keeps the Java registration until the implementor reports itself
			// empty through __IsEmpty. Only then is RemovePolicyListener called and the weak
			// reference cleared, so the registration lasts while any handler of either event
			// remains.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListener, global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor>(
						ref weak_implementor_AddPolicyListener,
						global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor.__IsEmpty,
						(__v) => RemovePolicyListener (__v),
						(__h)=> __h.OnPoliciesCompletedHandler -= value);
			}
		}
		/// <summary>
		/// Shares weak_implementor_AddPolicyListener with PoliciesCompleted, so subscribing to both
		/// events registers one Java listener, not two.
		/// </summary>
		public event global::System.EventHandler WillShowPolicies {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListener, global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor>(
						ref weak_implementor_AddPolicyListener,
						__CreateILorvozaPolicyListenerImplementor,
						AddPolicyListener,
						(__h)=> __h.WillShowPoliciesHandler += value);
			}
			// Mirrors the PoliciesCompleted remove accessor, except that it removes from
			// WillShowPoliciesHandler. The shared emptiness check still covers handlers of both
			// events.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListener, global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor>(
						ref weak_implementor_AddPolicyListener,
						global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor.__IsEmpty,
						(__v) => RemovePolicyListener (__v),
						(__h)=> __h.WillShowPoliciesHandler -= value);
			}
		}

		/// <summary>
		/// EventHelper calls this factory when no live implementor exists. Passing this ties the
		/// new implementor to this manager instance.
		/// </summary>
		global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor __CreateILorvozaPolicyListenerImplementor ()
		{
			return new global::Com.Dalrivel.Bfglib.LorvozaGdpr.ILorvozaPolicyListenerImplementor (this);
		}
	}
}
