/*
 * Lets managed Android code drive a Java class, LorvozaRave, and its nested types through JNI,
 * with calls running in both directions. Each managed member turns its arguments into JNI values.
 * It then calls the Java member by a "name.signature" key and turns the result back into a managed
 * value. Each overridable member also has a static connector that builds, once, a delegate to an
 * n_ callback. Java calls that callback when a managed subclass overrides the member, and the
 * callback finds the managed peer and runs the override. Member lookups for each Java class go
 * through one static JniPeerMembers, which caches the IDs. The nested invoker classes wrap
 * Java-only listener and delegate implementations and hold a global reference to each object's
 * class until they are disposed.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Bfgreporting {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']"
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgreporting/lorvozaRave", DoNotGenerateAcw=true)]
	public class LorvozaRave : global::Java.Lang.Object, global::CO.Ravesocial.Sdk.Core.IRaveAppDataKeysManagerRaveAppDataKeysStateObserver, global::CO.Ravesocial.Sdk.Login.IRaveLoginStatusListener {
		/// <summary>
		/// Binds this wrapper to the Java class with this exact JNI path. Every instance and static
		/// call below resolves its method or field through this object by a "name.signature" key.
		/// If the path does not match the Java class, every lookup fails.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/dalrivel/bfglib/bfgreporting/lorvozaRave", typeof (LorvozaRave));

		/// <summary>
		/// Raw JNI handle of the declared Java class, read from the shared peer members. Because it
		/// is static, it names this class even when an instance is a managed subclass.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the shared peer members to the Java.Lang.Object base, so instance calls made
		/// through the base resolve against this Java class.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Works with ThresholdType to set where this binding stops. When an instance's runtime
		/// type is a managed subclass rather than this type, the invoke helpers call the Java
		/// method of this class non-virtually. A managed override that calls its base therefore
		/// reaches the Java code instead of calling itself again.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// The managed type that stands for the Java class. The invoke helpers compare it with
		/// GetType() of each instance to choose between virtual and non-virtual dispatch.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Activation constructor. It wraps a Java object that already exists instead of creating
		/// one. transfer says whether the wrapper takes over the passed reference or leaves it with
		/// the caller.
		/// </summary>
		protected LorvozaRave (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Registered as the Java no-argument constructor, signature ()V. It is protected, so only
		/// a subclass can create a new Java object this way.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		protected unsafe LorvozaRave ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A subclass constructor or an activation path may already have bound a Java object.
			// Returning here keeps a second Java object from being created for the same peer.
			if (Handle != IntPtr.Zero)
				return;

			try {
				JniObjectReference o;
				// GetType() is passed so that for a managed subclass the helper creates the
				// subclass's Java wrapper type rather than the bound class itself. It returns a
				// local reference to the new object.
				o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				// SetHandle takes over the local reference. From here on the Java object is tied
				// to this managed instance, so Java calls on it can find this peer.
				SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				// Completes creation after the handle is set. When the start step only allocated
				// the object, the Java constructor runs here, so any callbacks it makes can
				// already reach this managed instance.
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		/// <summary>
		/// Delegate for the getCurrentAuthenticatedPlugin callback, kept in a static field. The
		/// same delegate object stays referenced and is handed out on every later request.
		/// </summary>
		static Delegate cb_getCurrentAuthenticatedPlugin;
#pragma warning disable 0169
		/// <summary>
		/// Connector named as the third argument of the getter's Register attribute. The runtime
		/// calls it by that name when a managed subclass overrides CurrentAuthenticatedPlugin and
		/// registers the returned delegate as the Java native method. Nothing in C# calls it
		/// directly.
		/// </summary>
		static Delegate GetGetCurrentAuthenticatedPluginHandler ()
		{
			// The null check makes the wrapper only on the first request.
			// JNINativeWrapper.CreateDelegate wraps the n_ method so a managed exception is
			// handled at the JNI boundary rather than unwinding through Java frames.
			if (cb_getCurrentAuthenticatedPlugin == null)
				cb_getCurrentAuthenticatedPlugin = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentAuthenticatedPlugin);
			return cb_getCurrentAuthenticatedPlugin;
		}

		/// <summary>
		/// Entry point from Java. jnienv is the JNI environment of the calling thread, and
		/// native__this is the Java object that received the call.
		/// </summary>
		static IntPtr n_GetCurrentAuthenticatedPlugin (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because the this reference belongs to the JNI call frame.
			// GetObject looks up the managed peer already registered for that Java object.
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed string from the property, which may be an override, becomes a new Java
			// string. Its local reference is returned to Java, which then owns it.
			return JNIEnv.NewString (__this.CurrentAuthenticatedPlugin);
		}
#pragma warning restore 0169

		/// <summary>
		/// Calls the Java getter and takes over the local reference it returns. GetString copies
		/// the characters into a managed string and, because of TransferLocalRef, deletes the
		/// reference afterwards. The property is virtual, so a subclass override is wired to Java
		/// through the connector above.
		/// </summary>
		public virtual unsafe string CurrentAuthenticatedPlugin {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='getCurrentAuthenticatedPlugin' and count(parameter)=0]"
			[Register ("getCurrentAuthenticatedPlugin", "()Ljava/lang/String;", "GetGetCurrentAuthenticatedPluginHandler")]
			get { return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("getCurrentAuthenticatedPlugin.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
		}

		/// <summary>
		/// Cached delegate for the getCurrentUser callback, built on first request by the connector
		/// below.
		/// </summary>
		static Delegate cb_getCurrentUser;
#pragma warning disable 0169
		/// <summary>
		/// Connector for overrides of CurrentUser, found by the name given in that property's
		/// Register attribute.
		/// </summary>
		static Delegate GetGetCurrentUserHandler ()
		{
			if (cb_getCurrentUser == null)
				cb_getCurrentUser = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentUser);
			return cb_getCurrentUser;
		}

		/// <summary>
		/// Runs when Java calls getCurrentUser on an object whose managed subclass overrides
		/// CurrentUser.
		/// </summary>
		static IntPtr n_GetCurrentUser (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle turns the managed IRaveUser returned by the override into a local
			// reference for Java to use as the return value.
			return JNIEnv.ToLocalJniHandle (__this.CurrentUser);
		}
#pragma warning restore 0169

		/// <summary>
		/// Fetches the Java user object and presents it through the IRaveUser interface. GetObject
		/// reuses a managed peer if one is registered for that object, otherwise it wraps it. With
		/// TransferLocalRef the returned local reference is used up either way.
		/// </summary>
		public virtual unsafe global::CO.Ravesocial.Sdk.Core.IRaveUser CurrentUser {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='getCurrentUser' and count(parameter)=0]"
			[Register ("getCurrentUser", "()Lco/ravesocial/sdk/core/RaveUser;", "GetGetCurrentUserHandler")]
			get { return global::Java.Lang.Object.GetObject<global::CO.Ravesocial.Sdk.Core.IRaveUser> (_members.InstanceMethods.InvokeVirtualObjectMethod ("getCurrentUser.()Lco/ravesocial/sdk/core/RaveUser;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
		}

		/// <summary>
		/// Delegate cache for the Java getter getGoogleLoginEnabled. The setter has a separate
		/// cache below because Java sees the getter and setter as two methods.
		/// </summary>
		static Delegate cb_getGoogleLoginEnabled;
#pragma warning disable 0169
		/// <summary>
		/// Connector that the GoogleLoginEnabled getter's Register attribute names.
		/// </summary>
		static Delegate GetGetGoogleLoginEnabledHandler ()
		{
			// Created on the first request only; later requests return the same instance.
			if (cb_getGoogleLoginEnabled == null)
				cb_getGoogleLoginEnabled = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_GetGoogleLoginEnabled);
			return cb_getGoogleLoginEnabled;
		}

		/// <summary>
		/// A JNI boolean arrives and leaves as a plain bool, so this callback has no reference to
		/// create or release.
		/// </summary>
		static bool n_GetGoogleLoginEnabled (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the managed property, so an override in a subclass answers Java's call.
			return __this.GoogleLoginEnabled;
		}
#pragma warning restore 0169

		/// <summary>
		/// Delegate cache for setGoogleLoginEnabled. The _Z in the name repeats Z, the JNI type
		/// letter for the boolean parameter.
		/// </summary>
		static Delegate cb_setGoogleLoginEnabled_Z;
#pragma warning disable 0169
		/// <summary>
		/// Connector that the GoogleLoginEnabled setter's Register attribute names.
		/// </summary>
		static Delegate GetSetGoogleLoginEnabled_ZHandler ()
		{
			if (cb_setGoogleLoginEnabled_Z == null)
				cb_setGoogleLoginEnabled_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetGoogleLoginEnabled_Z);
			return cb_setGoogleLoginEnabled_Z;
		}

		/// <summary>
		/// Receives the new value from Java as p0.
		/// </summary>
		static void n_SetGoogleLoginEnabled_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Assigns through the managed property, so a setter override sees the value Java
			// passed.
			__this.GoogleLoginEnabled = p0;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='googleLoginEnabled']"
		public virtual unsafe bool GoogleLoginEnabled {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='getGoogleLoginEnabled' and count(parameter)=0]"
			[Register ("getGoogleLoginEnabled", "()Z", "GetGetGoogleLoginEnabledHandler")]
			get {
				// The key has the form "name.signature". Before the first dot is the Java method
				// name, getGoogleLoginEnabled. After it is the JNI signature ()Z, which means no
				// arguments and a boolean result.
				const string __id = "getGoogleLoginEnabled.()Z";
				// Called virtually unless this instance is a managed subclass. In that case the
				// Java method of this class is called non-virtually, as ThresholdType decides.
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='setGoogleLoginEnabled' and count(parameter)=1 and parameter[1][@type='boolean']]"
			[Register ("setGoogleLoginEnabled", "(Z)V", "GetSetGoogleLoginEnabled_ZHandler")]
			set {
				// Signature (Z)V means one boolean argument and no return value.
				const string __id = "setGoogleLoginEnabled.(Z)V";
				// One argument slot on the stack. A bool needs no JNI reference, so nothing has to
				// be released after the call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				// Nothing comes back from a void Java method. A Java exception raised by the
				// setter surfaces as a managed exception from this call.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		/// <summary>
		/// Delegate cache for the isBackgroundInitFinished callback.
		/// </summary>
		static Delegate cb_isBackgroundInitFinished;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the IsBackgroundInitFinished getter; it makes the delegate once.
		/// </summary>
		static Delegate GetIsBackgroundInitFinishedHandler ()
		{
			if (cb_isBackgroundInitFinished == null)
				cb_isBackgroundInitFinished = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsBackgroundInitFinished);
			return cb_isBackgroundInitFinished;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides IsBackgroundInitFinished.
		/// </summary>
		static bool n_IsBackgroundInitFinished (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed property's value, so the override decides what Java sees.
			return __this.IsBackgroundInitFinished;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='backgroundInitFinished']"
		public virtual unsafe bool IsBackgroundInitFinished {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='isBackgroundInitFinished' and count(parameter)=0]"
			[Register ("isBackgroundInitFinished", "()Z", "GetIsBackgroundInitFinishedHandler")]
			get {
				// The Java method uses the is prefix, with signature ()Z. The property has no
				// setter, so this value can only be read from managed code.
				const string __id = "isBackgroundInitFinished.()Z";
				// Dispatch follows the same virtual or non-virtual rule as the other instance
				// getters.
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Delegate cache for the isCurrentAuthenticated callback.
		/// </summary>
		static Delegate cb_isCurrentAuthenticated;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the IsCurrentAuthenticated getter.
		/// </summary>
		static Delegate GetIsCurrentAuthenticatedHandler ()
		{
			if (cb_isCurrentAuthenticated == null)
				cb_isCurrentAuthenticated = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsCurrentAuthenticated);
			return cb_isCurrentAuthenticated;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides IsCurrentAuthenticated.
		/// </summary>
		static bool n_IsCurrentAuthenticated (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The bool from the managed property goes straight back to Java as the boolean result.
			return __this.IsCurrentAuthenticated;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='currentAuthenticated']"
		public virtual unsafe bool IsCurrentAuthenticated {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='isCurrentAuthenticated' and count(parameter)=0]"
			[Register ("isCurrentAuthenticated", "()Z", "GetIsCurrentAuthenticatedHandler")]
			get {
				// Key for the Java method isCurrentAuthenticated, which takes no arguments and
				// returns a boolean.
				const string __id = "isCurrentAuthenticated.()Z";
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Delegate cache for the isCurrentGuest callback.
		/// </summary>
		static Delegate cb_isCurrentGuest;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the IsCurrentGuest getter; it builds the wrapper on its first call.
		/// </summary>
		static Delegate GetIsCurrentGuestHandler ()
		{
			if (cb_isCurrentGuest == null)
				cb_isCurrentGuest = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsCurrentGuest);
			return cb_isCurrentGuest;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides IsCurrentGuest.
		/// </summary>
		static bool n_IsCurrentGuest (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed property's value to Java.
			return __this.IsCurrentGuest;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='currentGuest']"
		public virtual unsafe bool IsCurrentGuest {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='isCurrentGuest' and count(parameter)=0]"
			[Register ("isCurrentGuest", "()Z", "GetIsCurrentGuestHandler")]
			get {
				// Key for the read-only Java method isCurrentGuest, signature ()Z.
				const string __id = "isCurrentGuest.()Z";
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Delegate cache for the isCurrentPersonalized callback.
		/// </summary>
		static Delegate cb_isCurrentPersonalized;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the IsCurrentPersonalized getter.
		/// </summary>
		static Delegate GetIsCurrentPersonalizedHandler ()
		{
			if (cb_isCurrentPersonalized == null)
				cb_isCurrentPersonalized = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsCurrentPersonalized);
			return cb_isCurrentPersonalized;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides IsCurrentPersonalized.
		/// </summary>
		static bool n_IsCurrentPersonalized (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed property's value to Java.
			return __this.IsCurrentPersonalized;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='currentPersonalized']"
		public virtual unsafe bool IsCurrentPersonalized {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='isCurrentPersonalized' and count(parameter)=0]"
			[Register ("isCurrentPersonalized", "()Z", "GetIsCurrentPersonalizedHandler")]
			get {
				// Key for the read-only Java method isCurrentPersonalized, signature ()Z.
				const string __id = "isCurrentPersonalized.()Z";
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Delegate cache for the isLastGuest callback.
		/// </summary>
		static Delegate cb_isLastGuest;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the IsLastGuest getter.
		/// </summary>
		static Delegate GetIsLastGuestHandler ()
		{
			if (cb_isLastGuest == null)
				cb_isLastGuest = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsLastGuest);
			return cb_isLastGuest;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides IsLastGuest.
		/// </summary>
		static bool n_IsLastGuest (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed property's value to Java.
			return __this.IsLastGuest;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='lastGuest']"
		public virtual unsafe bool IsLastGuest {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='isLastGuest' and count(parameter)=0]"
			[Register ("isLastGuest", "()Z", "GetIsLastGuestHandler")]
			get {
				// Key for the read-only Java method isLastGuest, signature ()Z.
				const string __id = "isLastGuest.()Z";
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Delegate cache for the isRaveInitialized callback.
		/// </summary>
		static Delegate cb_isRaveInitialized;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the IsRaveInitialized getter.
		/// </summary>
		static Delegate GetIsRaveInitializedHandler ()
		{
			if (cb_isRaveInitialized == null)
				cb_isRaveInitialized = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsRaveInitialized);
			return cb_isRaveInitialized;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides IsRaveInitialized.
		/// </summary>
		static bool n_IsRaveInitialized (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed property's value to Java.
			return __this.IsRaveInitialized;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='raveInitialized']"
		public virtual unsafe bool IsRaveInitialized {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='isRaveInitialized' and count(parameter)=0]"
			[Register ("isRaveInitialized", "()Z", "GetIsRaveInitializedHandler")]
			get {
				// Key for the read-only Java method isRaveInitialized, signature ()Z.
				const string __id = "isRaveInitialized.()Z";
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Delegate cache for getNewsletterSignedUp. The matching setter has its own cache next,
		/// because Java sees two separate methods.
		/// </summary>
		static Delegate cb_getNewsletterSignedUp;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the NewsletterSignedUp getter.
		/// </summary>
		static Delegate GetGetNewsletterSignedUpHandler ()
		{
			if (cb_getNewsletterSignedUp == null)
				cb_getNewsletterSignedUp = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_GetNewsletterSignedUp);
			return cb_getNewsletterSignedUp;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides the NewsletterSignedUp
		/// getter.
		/// </summary>
		static bool n_GetNewsletterSignedUp (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the managed property, so the override decides the value Java gets.
			return __this.NewsletterSignedUp;
		}
#pragma warning restore 0169

		/// <summary>
		/// Delegate cache for setNewsletterSignedUp, which takes one boolean.
		/// </summary>
		static Delegate cb_setNewsletterSignedUp_Z;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by the NewsletterSignedUp setter.
		/// </summary>
		static Delegate GetSetNewsletterSignedUp_ZHandler ()
		{
			if (cb_setNewsletterSignedUp_Z == null)
				cb_setNewsletterSignedUp_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetNewsletterSignedUp_Z);
			return cb_setNewsletterSignedUp_Z;
		}

		/// <summary>
		/// Receives the value that Java passes to setNewsletterSignedUp.
		/// </summary>
		static void n_SetNewsletterSignedUp_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Assigns through the managed property so a setter override runs.
			__this.NewsletterSignedUp = p0;
		}
#pragma warning restore 0169

		// Metadata.xml XPath property reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/property[@extendedtype='boolean' and @name='newsletterSignedUp']"
		public virtual unsafe bool NewsletterSignedUp {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='getNewsletterSignedUp' and count(parameter)=0]"
			[Register ("getNewsletterSignedUp", "()Z", "GetGetNewsletterSignedUpHandler")]
			get {
				// Java getter getNewsletterSignedUp with signature ()Z. It pairs with
				// setNewsletterSignedUp below to form one managed property.
				const string __id = "getNewsletterSignedUp.()Z";
				bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='setNewsletterSignedUp' and count(parameter)=1 and parameter[1][@type='boolean']]"
			[Register ("setNewsletterSignedUp", "(Z)V", "GetSetNewsletterSignedUp_ZHandler")]
			set {
				// Signature (Z)V: the single boolean is put in the argument array, and nothing is
				// returned.
				const string __id = "setNewsletterSignedUp.(Z)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				// The bool needs no reference, so no cleanup follows this call.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		/// <summary>
		/// Delegate cache for the appDataKeyStateChanged callback, the method through which this
		/// class acts as the app data keys state observer it implements.
		/// </summary>
		static Delegate cb_appDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by AppDataKeyStateChanged's Register attribute. The long name repeats
		/// the JNI parameter types String and List so that overloads would not collide.
		/// </summary>
		static Delegate GetAppDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_Handler ()
		{
			if (cb_appDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_ == null)
				cb_appDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_AppDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_);
			return cb_appDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_;
		}

		/// <summary>
		/// Java passes the string and the list as two borrowed references, native_p0 and native_p1.
		/// </summary>
		static void n_AppDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Copies the Java string into a managed string; DoNotTransfer leaves the reference
			// with the JNI frame.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			// Wraps the Java list as an IList of strings, borrowing the reference rather than
			// taking it over.
			global::System.Collections.Generic.IList<string> p1 = global::Android.Runtime.JavaList<string>.FromJniHandle (native_p1, JniHandleOwnership.DoNotTransfer);
			// Runs the managed method, which may be a subclass override, with the converted
			// arguments.
			__this.AppDataKeyStateChanged (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='appDataKeyStateChanged' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.util.List']]"
		[Register ("appDataKeyStateChanged", "(Ljava/lang/String;Ljava/util/List;)V", "GetAppDataKeyStateChanged_Ljava_lang_String_Ljava_util_List_Handler")]
		public virtual unsafe void AppDataKeyStateChanged (string p0, global::System.Collections.Generic.IList<string> p1)
		{
			// Signature (Ljava/lang/String;Ljava/util/List;)V: a String, then a java.util.List,
			// with no return value.
			const string __id = "appDataKeyStateChanged.(Ljava/lang/String;Ljava/util/List;)V";
			// Both managed arguments become local references that this method owns until the
			// finally block.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = global::Android.Runtime.JavaList<string>.ToLocalJniHandle (p1);
			try {
				// Two argument slots, in the order of the Java signature.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_p0);
				__args [1] = new JniArgumentValue (native_p1);
				// Called virtually or non-virtually by the same rule as the other instance
				// members.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Deleted in finally so that a Java exception, rethrown as a managed one, does not
				// leak either local reference. A JNI frame has only a limited number of local
				// reference slots.
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='changeRaveDisplayName' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("changeRaveDisplayName", "(Ljava/lang/String;)V", "")]
		public static unsafe void ChangeRaveDisplayName (string p0)
		{
			// The connector in the Register attribute is empty because the Java method is static.
			// Static methods cannot be overridden, so no callback exists for them.
			const string __id = "changeRaveDisplayName.(Ljava/lang/String;)V";
			// The display name becomes a local reference that only this call uses.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// StaticMethods calls the method on the Java class itself; no instance is
				// involved.
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				// Released in finally whether or not the Java call throws.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='currentRaveDisplayName' and count(parameter)=0]"
		[Register ("currentRaveDisplayName", "()Ljava/lang/String;", "")]
		public static unsafe string CurrentRaveDisplayName ()
		{
			// Static Java method with no arguments that returns a String.
			const string __id = "currentRaveDisplayName.()Ljava/lang/String;";
			// The returned local reference is passed to GetString with TransferLocalRef, which
			// copies the text and deletes the reference.
			return JNIEnv.GetString (_members.StaticMethods.InvokeObjectMethod (__id, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for the currentRaveId callback.
		/// </summary>
		static Delegate cb_currentRaveId;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by CurrentRaveId's Register attribute.
		/// </summary>
		static Delegate GetCurrentRaveIdHandler ()
		{
			if (cb_currentRaveId == null)
				cb_currentRaveId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_CurrentRaveId);
			return cb_currentRaveId;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides CurrentRaveId.
		/// </summary>
		static IntPtr n_CurrentRaveId (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The override's string result becomes a new Java string whose local reference is
			// returned to Java.
			return JNIEnv.NewString (__this.CurrentRaveId ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='currentRaveId' and count(parameter)=0]"
		[Register ("currentRaveId", "()Ljava/lang/String;", "GetCurrentRaveIdHandler")]
		public virtual unsafe string CurrentRaveId ()
		{
			// Unlike the static display-name method, this is an instance method and is virtual, so
			// a subclass can override it.
			const string __id = "currentRaveId.()Ljava/lang/String;";
			// The returned local reference is copied into a managed string and deleted.
			return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='fetchCurrentAppDataKey' and count(parameter)=0]"
		[Register ("fetchCurrentAppDataKey", "()V", "")]
		public static unsafe void FetchCurrentAppDataKey ()
		{
			// Static Java method with signature ()V: no arguments and no result.
			const string __id = "fetchCurrentAppDataKey.()V";
			// A null argument array stands for no arguments.
			_members.StaticMethods.InvokeVoidMethod (__id, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='finalizeGoogleLoginStatus' and count(parameter)=0]"
		[Register ("finalizeGoogleLoginStatus", "()V", "")]
		public static unsafe void FinalizeGoogleLoginStatus ()
		{
			// Static Java method with signature ()V. It has no managed callback because static
			// methods cannot be overridden.
			const string __id = "finalizeGoogleLoginStatus.()V";
			// Calls the method on the Java class with no arguments.
			_members.StaticMethods.InvokeVoidMethod (__id, null);
		}

		/// <summary>
		/// Delegate cache for the lastRaveId callback.
		/// </summary>
		static Delegate cb_lastRaveId;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by LastRaveId's Register attribute.
		/// </summary>
		static Delegate GetLastRaveIdHandler ()
		{
			if (cb_lastRaveId == null)
				cb_lastRaveId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_LastRaveId);
			return cb_lastRaveId;
		}

		/// <summary>
		/// Java reaches this only for a managed subclass that overrides LastRaveId.
		/// </summary>
		static IntPtr n_LastRaveId (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the override's string to Java as a new local reference.
			return JNIEnv.NewString (__this.LastRaveId ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='lastRaveId' and count(parameter)=0]"
		[Register ("lastRaveId", "()Ljava/lang/String;", "GetLastRaveIdHandler")]
		public virtual unsafe string LastRaveId ()
		{
			// Instance method with signature ()Ljava/lang/String;, virtual like CurrentRaveId.
			const string __id = "lastRaveId.()Ljava/lang/String;";
			// The result is copied into a managed string and its local reference deleted.
			return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for the listenForRaveReady callback.
		/// </summary>
		static Delegate cb_listenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by ListenForRaveReady's Register attribute. The nested type is written
		/// with $ in the JNI name and with _ in the field and method names here.
		/// </summary>
		static Delegate GetListenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_Handler ()
		{
			if (cb_listenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_ == null)
				cb_listenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ListenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_);
			return cb_listenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_;
		}

		/// <summary>
		/// Java passes the listener object as the borrowed reference native_p0.
		/// </summary>
		static void n_ListenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The listener may be a managed implementation or a Java-only one. GetObject returns
			// the registered managed peer, or else wraps the object in IRaveReadyListenerInvoker,
			// the type named in the interface's Register attribute.
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveReadyListener p0 = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveReadyListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Runs the managed method, which may be a subclass override.
			__this.ListenForRaveReady (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='listenForRaveReady' and count(parameter)=1 and parameter[1][@type='com.dalrivel.bfglib.bfgreporting.lorvozaRave.RaveReadyListener']]"
		[Register ("listenForRaveReady", "(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveReadyListener;)V", "GetListenForRaveReady_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveReadyListener_Handler")]
		public virtual unsafe void ListenForRaveReady (global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveReadyListener p0)
		{
			// The $ in the signature marks RaveReadyListener as a class nested inside lorvozaRave
			// on the Java side.
			const string __id = "listenForRaveReady.(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveReadyListener;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null listener goes to Java as a null reference (IntPtr.Zero). Otherwise the
			// listener's own handle is passed with no new reference, so nothing is deleted
			// afterwards. The cast requires the implementation to derive from Java.Lang.Object.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// The listener reaches Java as it is; this method keeps no managed copy of it.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the listenForRaveStarted callback.
		/// </summary>
		static Delegate cb_listenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by ListenForRaveStarted's Register attribute.
		/// </summary>
		static Delegate GetListenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_Handler ()
		{
			if (cb_listenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_ == null)
				cb_listenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ListenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_);
			return cb_listenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_;
		}

		/// <summary>
		/// Java passes the started-listener object as the borrowed reference native_p0.
		/// </summary>
		static void n_ListenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed peer for the listener, or wraps a Java-only implementation in
			// IRaveStartedListenerInvoker.
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveStartedListener p0 = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveStartedListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ListenForRaveStarted (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='listenForRaveStarted' and count(parameter)=1 and parameter[1][@type='com.dalrivel.bfglib.bfgreporting.lorvozaRave.RaveStartedListener']]"
		[Register ("listenForRaveStarted", "(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveStartedListener;)V", "GetListenForRaveStarted_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_RaveStartedListener_Handler")]
		public virtual unsafe void ListenForRaveStarted (global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveStartedListener p0)
		{
			// Signature: one RaveStartedListener argument, nested in lorvozaRave, and no return
			// value.
			const string __id = "listenForRaveStarted.(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveStartedListener;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null listener becomes a Java null; otherwise the handle is passed without creating
			// a new reference.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the logoutCurrentUser callback.
		/// </summary>
		static Delegate cb_logoutCurrentUser;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by LogoutCurrentUser's Register attribute.
		/// </summary>
		static Delegate GetLogoutCurrentUserHandler ()
		{
			if (cb_logoutCurrentUser == null)
				cb_logoutCurrentUser = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LogoutCurrentUser);
			return cb_logoutCurrentUser;
		}

		/// <summary>
		/// This callback has no arguments besides the environment and the target object.
		/// </summary>
		static void n_LogoutCurrentUser (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Runs the managed method, which may be a subclass override.
			__this.LogoutCurrentUser ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='logoutCurrentUser' and count(parameter)=0]"
		[Register ("logoutCurrentUser", "()V", "GetLogoutCurrentUserHandler")]
		public virtual unsafe void LogoutCurrentUser ()
		{
			// Instance method with signature ()V, the no-argument form of logout. The WithScene
			// overloads below pass an Activity, and one of them also passes a string.
			const string __id = "logoutCurrentUser.()V";
			// No argument array is needed for the ()V signature.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		/// <summary>
		/// Delegate cache for the one-argument overload of logoutCurrentUserWithScene. Each
		/// overload needs its own cache because JNI tells them apart by signature.
		/// </summary>
		static Delegate cb_logoutCurrentUserWithScene_Landroid_app_Activity_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the overload that takes only an Activity.
		/// </summary>
		static Delegate GetLogoutCurrentUserWithScene_Landroid_app_Activity_Handler ()
		{
			if (cb_logoutCurrentUserWithScene_Landroid_app_Activity_ == null)
				cb_logoutCurrentUserWithScene_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LogoutCurrentUserWithScene_Landroid_app_Activity_);
			return cb_logoutCurrentUserWithScene_Landroid_app_Activity_;
		}

		/// <summary>
		/// Java passes the Activity as the borrowed reference native_p0.
		/// </summary>
		static void n_LogoutCurrentUserWithScene_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Finds or creates the managed Activity wrapper for that Java object.
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.LogoutCurrentUserWithScene (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='logoutCurrentUserWithScene' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("logoutCurrentUserWithScene", "(Landroid/app/Activity;)V", "GetLogoutCurrentUserWithScene_Landroid_app_Activity_Handler")]
		public virtual unsafe void LogoutCurrentUserWithScene (global::Android.App.Activity p0)
		{
			// Signature (Landroid/app/Activity;)V: one Activity and no return value.
			const string __id = "logoutCurrentUserWithScene.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Activity reaches Java as a null reference.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the two-argument overload, which takes an Activity and a String.
		/// </summary>
		static Delegate cb_logoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the Activity plus String overload.
		/// </summary>
		static Delegate GetLogoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_Handler ()
		{
			if (cb_logoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_ == null)
				cb_logoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_LogoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_);
			return cb_logoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_;
		}

		/// <summary>
		/// Java passes the Activity and the string as borrowed references.
		/// </summary>
		static void n_LogoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Copies the Java string into a managed string without taking over the reference.
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			// Overload resolution in C# picks the two-argument managed method, so the override
			// that matches this Java signature runs.
			__this.LogoutCurrentUserWithScene (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='logoutCurrentUserWithScene' and count(parameter)=2 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='java.lang.String']]"
		[Register ("logoutCurrentUserWithScene", "(Landroid/app/Activity;Ljava/lang/String;)V", "GetLogoutCurrentUserWithScene_Landroid_app_Activity_Ljava_lang_String_Handler")]
		public virtual unsafe void LogoutCurrentUserWithScene (global::Android.App.Activity p0, string p1)
		{
			// Signature with an Activity and then a String, no return value.
			const string __id = "logoutCurrentUserWithScene.(Landroid/app/Activity;Ljava/lang/String;)V";
			// Only the string needs a new local reference; the Activity uses the handle it already
			// has.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// The Activity goes first, matching the order in the Java signature.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Only the string's local reference is deleted, because the Activity's handle
				// belongs to its managed wrapper.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Delegate cache for onLoginStatusChanged, the method through which this class acts as the
		/// login status listener it implements.
		/// </summary>
		static Delegate cb_onLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by OnLoginStatusChanged's Register attribute.
		/// </summary>
		static Delegate GetOnLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_Handler ()
		{
			if (cb_onLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_ == null)
				cb_onLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_);
			return cb_onLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_;
		}

		/// <summary>
		/// Java passes the status object and the exception as borrowed references.
		/// </summary>
		static void n_OnLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The status is a Java object, presented through its managed wrapper type.
			global::CO.Ravesocial.Sdk.Login.RaveLoginStatusListenerRaveLoginStatus p0 = global::Java.Lang.Object.GetObject<global::CO.Ravesocial.Sdk.Login.RaveLoginStatusListenerRaveLoginStatus> (native_p0, JniHandleOwnership.DoNotTransfer);
			// The exception argument is wrapped as a RaveException so the managed method can
			// inspect it.
			global::CO.Ravesocial.Sdk.RaveException p1 = global::Java.Lang.Object.GetObject<global::CO.Ravesocial.Sdk.RaveException> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnLoginStatusChanged (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='onLoginStatusChanged' and count(parameter)=2 and parameter[1][@type='co.ravesocial.sdk.login.RaveLoginStatusListener.RaveLoginStatus'] and parameter[2][@type='co.ravesocial.sdk.RaveException']]"
		[Register ("onLoginStatusChanged", "(Lco/ravesocial/sdk/login/RaveLoginStatusListener$RaveLoginStatus;Lco/ravesocial/sdk/RaveException;)V", "GetOnLoginStatusChanged_Lco_ravesocial_sdk_login_RaveLoginStatusListener_RaveLoginStatus_Lco_ravesocial_sdk_RaveException_Handler")]
		public virtual unsafe void OnLoginStatusChanged (global::CO.Ravesocial.Sdk.Login.RaveLoginStatusListenerRaveLoginStatus p0, global::CO.Ravesocial.Sdk.RaveException p1)
		{
			// The $ marks RaveLoginStatus as a type nested in RaveLoginStatusListener on the Java
			// side.
			const string __id = "onLoginStatusChanged.(Lco/ravesocial/sdk/login/RaveLoginStatusListener$RaveLoginStatus;Lco/ravesocial/sdk/RaveException;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// The exception is cast to Java.Lang.Throwable, its Java base type, to get its handle.
			// A null exception is sent as a Java null.
			__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Throwable) p1).Handle);
			// Called virtually unless this is a managed subclass, so a subclass can observe status
			// changes by overriding this method.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the performCrossAppLogin callback.
		/// </summary>
		static Delegate cb_performCrossAppLogin_Landroid_app_Activity_;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by PerformCrossAppLogin's Register attribute.
		/// </summary>
		static Delegate GetPerformCrossAppLogin_Landroid_app_Activity_Handler ()
		{
			if (cb_performCrossAppLogin_Landroid_app_Activity_ == null)
				cb_performCrossAppLogin_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PerformCrossAppLogin_Landroid_app_Activity_);
			return cb_performCrossAppLogin_Landroid_app_Activity_;
		}

		/// <summary>
		/// Java passes the Activity as the borrowed reference native_p0.
		/// </summary>
		static void n_PerformCrossAppLogin_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Runs the managed method, which may be an override, with the wrapped Activity.
			__this.PerformCrossAppLogin (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='performCrossAppLogin' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("performCrossAppLogin", "(Landroid/app/Activity;)V", "GetPerformCrossAppLogin_Landroid_app_Activity_Handler")]
		public virtual unsafe void PerformCrossAppLogin (global::Android.App.Activity p0)
		{
			// Signature: one Activity and no return value.
			const string __id = "performCrossAppLogin.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Activity is passed as a Java null; otherwise its existing handle is used.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the one-argument overload of presentNewsletterSignUp.
		/// </summary>
		static Delegate cb_presentNewsletterSignUp_Landroid_app_Activity_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the overload that takes only an Activity.
		/// </summary>
		static Delegate GetPresentNewsletterSignUp_Landroid_app_Activity_Handler ()
		{
			if (cb_presentNewsletterSignUp_Landroid_app_Activity_ == null)
				cb_presentNewsletterSignUp_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PresentNewsletterSignUp_Landroid_app_Activity_);
			return cb_presentNewsletterSignUp_Landroid_app_Activity_;
		}

		/// <summary>
		/// Java passes the Activity as the borrowed reference native_p0.
		/// </summary>
		static void n_PresentNewsletterSignUp_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Runs the one-argument managed overload.
			__this.PresentNewsletterSignUp (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='presentNewsletterSignUp' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("presentNewsletterSignUp", "(Landroid/app/Activity;)V", "GetPresentNewsletterSignUp_Landroid_app_Activity_Handler")]
		public virtual unsafe void PresentNewsletterSignUp (global::Android.App.Activity p0)
		{
			// Signature: one Activity and no return value.
			const string __id = "presentNewsletterSignUp.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Activity is sent as IntPtr.Zero.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the presentNewsletterSignUp overload that takes an Activity and a
		/// String.
		/// </summary>
		static Delegate cb_presentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the Activity plus String overload.
		/// </summary>
		static Delegate GetPresentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_Handler ()
		{
			if (cb_presentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_ == null)
				cb_presentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_PresentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_);
			return cb_presentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_;
		}

		/// <summary>
		/// Java passes two borrowed references: the Activity and the string.
		/// </summary>
		static void n_PresentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			// Runs the two-argument managed overload.
			__this.PresentNewsletterSignUp (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='presentNewsletterSignUp' and count(parameter)=2 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='java.lang.String']]"
		[Register ("presentNewsletterSignUp", "(Landroid/app/Activity;Ljava/lang/String;)V", "GetPresentNewsletterSignUp_Landroid_app_Activity_Ljava_lang_String_Handler")]
		public virtual unsafe void PresentNewsletterSignUp (global::Android.App.Activity p0, string p1)
		{
			// Signature with an Activity and a String, no return value.
			const string __id = "presentNewsletterSignUp.(Landroid/app/Activity;Ljava/lang/String;)V";
			// The string becomes a local reference that the finally block releases.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Released in finally so a Java exception does not leave the reference behind.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Delegate cache for the one-argument overload of presentProfile.
		/// </summary>
		static Delegate cb_presentProfile_Landroid_app_Activity_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the presentProfile overload that takes only an Activity.
		/// </summary>
		static Delegate GetPresentProfile_Landroid_app_Activity_Handler ()
		{
			if (cb_presentProfile_Landroid_app_Activity_ == null)
				cb_presentProfile_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PresentProfile_Landroid_app_Activity_);
			return cb_presentProfile_Landroid_app_Activity_;
		}

		/// <summary>
		/// Java passes the Activity as the borrowed reference native_p0.
		/// </summary>
		static void n_PresentProfile_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Runs the one-argument managed overload.
			__this.PresentProfile (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='presentProfile' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("presentProfile", "(Landroid/app/Activity;)V", "GetPresentProfile_Landroid_app_Activity_Handler")]
		public virtual unsafe void PresentProfile (global::Android.App.Activity p0)
		{
			// Signature: one Activity and no return value.
			const string __id = "presentProfile.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Activity is sent as a Java null.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the presentProfile overload that also takes a String.
		/// </summary>
		static Delegate cb_presentProfile_Landroid_app_Activity_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the Activity plus String overload.
		/// </summary>
		static Delegate GetPresentProfile_Landroid_app_Activity_Ljava_lang_String_Handler ()
		{
			if (cb_presentProfile_Landroid_app_Activity_Ljava_lang_String_ == null)
				cb_presentProfile_Landroid_app_Activity_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_PresentProfile_Landroid_app_Activity_Ljava_lang_String_);
			return cb_presentProfile_Landroid_app_Activity_Ljava_lang_String_;
		}

		/// <summary>
		/// Java passes the Activity and the string as borrowed references.
		/// </summary>
		static void n_PresentProfile_Landroid_app_Activity_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			// Runs the two-argument managed overload.
			__this.PresentProfile (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='presentProfile' and count(parameter)=2 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='java.lang.String']]"
		[Register ("presentProfile", "(Landroid/app/Activity;Ljava/lang/String;)V", "GetPresentProfile_Landroid_app_Activity_Ljava_lang_String_Handler")]
		public virtual unsafe void PresentProfile (global::Android.App.Activity p0, string p1)
		{
			// Signature with an Activity and a String, no return value.
			const string __id = "presentProfile.(Landroid/app/Activity;Ljava/lang/String;)V";
			// The string becomes a local reference owned by this call.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Released in finally whether the call succeeds or throws.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Delegate cache for the one-argument overload of presentSignIn.
		/// </summary>
		static Delegate cb_presentSignIn_Landroid_app_Activity_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the presentSignIn overload that takes only an Activity.
		/// </summary>
		static Delegate GetPresentSignIn_Landroid_app_Activity_Handler ()
		{
			if (cb_presentSignIn_Landroid_app_Activity_ == null)
				cb_presentSignIn_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PresentSignIn_Landroid_app_Activity_);
			return cb_presentSignIn_Landroid_app_Activity_;
		}

		/// <summary>
		/// Java passes the Activity as the borrowed reference native_p0.
		/// </summary>
		static void n_PresentSignIn_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Runs the one-argument managed overload.
			__this.PresentSignIn (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='presentSignIn' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("presentSignIn", "(Landroid/app/Activity;)V", "GetPresentSignIn_Landroid_app_Activity_Handler")]
		public virtual unsafe void PresentSignIn (global::Android.App.Activity p0)
		{
			// Signature: one Activity and no return value.
			const string __id = "presentSignIn.(Landroid/app/Activity;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Activity is sent as a Java null.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Delegate cache for the presentSignIn overload that also takes a String.
		/// </summary>
		static Delegate cb_presentSignIn_Landroid_app_Activity_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Connector for the Activity plus String overload.
		/// </summary>
		static Delegate GetPresentSignIn_Landroid_app_Activity_Ljava_lang_String_Handler ()
		{
			if (cb_presentSignIn_Landroid_app_Activity_Ljava_lang_String_ == null)
				cb_presentSignIn_Landroid_app_Activity_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_PresentSignIn_Landroid_app_Activity_Ljava_lang_String_);
			return cb_presentSignIn_Landroid_app_Activity_Ljava_lang_String_;
		}

		/// <summary>
		/// Java passes the Activity and the string as borrowed references.
		/// </summary>
		static void n_PresentSignIn_Landroid_app_Activity_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			// Runs the two-argument managed overload.
			__this.PresentSignIn (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='presentSignIn' and count(parameter)=2 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='java.lang.String']]"
		[Register ("presentSignIn", "(Landroid/app/Activity;Ljava/lang/String;)V", "GetPresentSignIn_Landroid_app_Activity_Ljava_lang_String_Handler")]
		public virtual unsafe void PresentSignIn (global::Android.App.Activity p0, string p1)
		{
			// Signature with an Activity and a String, no return value.
			const string __id = "presentSignIn.(Landroid/app/Activity;Ljava/lang/String;)V";
			// The string becomes a local reference for the length of this call.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Released in finally whether the call succeeds or throws.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='selectRaveAppDataKey' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("selectRaveAppDataKey", "(Ljava/lang/String;)V", "")]
		public static unsafe void SelectRaveAppDataKey (string p0)
		{
			// Static Java method that takes one String. Its connector is empty because it cannot
			// be overridden.
			const string __id = "selectRaveAppDataKey.(Ljava/lang/String;)V";
			// The key string becomes a local reference owned by this method.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// Called on the Java class, with no instance.
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				// Released in finally so a thrown Java exception does not leak it.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Delegate cache for the setDelegate callback.
		/// </summary>
		static Delegate cb_setDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by SetDelegate's Register attribute.
		/// </summary>
		static Delegate GetSetDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_Handler ()
		{
			if (cb_setDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_ == null)
				cb_setDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_);
			return cb_setDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_;
		}

		/// <summary>
		/// Java passes the delegate object as the borrowed reference native_p0.
		/// </summary>
		static void n_SetDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The delegate reference is borrowed. For a Java-only implementation an
			// ILorvozaRaveDelegateInvoker wraps it.
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate p0 = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Runs the managed method, which may be a subclass override.
			__this.SetDelegate (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='setDelegate' and count(parameter)=1 and parameter[1][@type='com.dalrivel.bfglib.bfgreporting.lorvozaRave.lorvozaRaveDelegate']]"
		[Register ("setDelegate", "(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$lorvozaRaveDelegate;)V", "GetSetDelegate_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_lorvozaRaveDelegate_Handler")]
		public virtual unsafe void SetDelegate (global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate p0)
		{
			// The $ marks lorvozaRaveDelegate as an interface nested in lorvozaRave on the Java
			// side.
			const string __id = "setDelegate.(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$lorvozaRaveDelegate;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null delegate is sent as a Java null; otherwise the object's own handle is passed
			// and no new reference is created.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// Once it has been passed here, the delegate's methods can be called back from Java,
			// through ILorvozaRaveDelegateInvoker for Java-only implementations or through the
			// registered callbacks for managed ones.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='setRaveAppDataKeyDelegate' and count(parameter)=1 and parameter[1][@type='com.dalrivel.bfglib.bfgreporting.lorvozaRaveAppDataKeyDelegate']]"
		[Register ("setRaveAppDataKeyDelegate", "(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRaveAppDataKeyDelegate;)V", "")]
		public static unsafe void SetRaveAppDataKeyDelegate (global::Com.Dalrivel.Bfglib.Bfgreporting.ILorvozaRaveAppDataKeyDelegate p0)
		{
			// Static Java method that takes one lorvozaRaveAppDataKeyDelegate. That type sits
			// directly in the package, not nested in lorvozaRave.
			const string __id = "setRaveAppDataKeyDelegate.(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRaveAppDataKeyDelegate;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null delegate becomes a Java null. A non-null one must derive from
			// Java.Lang.Object for the cast to succeed.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// Called on the Java class; no instance is involved.
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// Delegate cache for the setupLoginStatusCallbackWithExternalCallback callback.
		/// </summary>
		static Delegate cb_setupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_;
#pragma warning disable 0169
		/// <summary>
		/// Connector named by SetupLoginStatusCallbackWithExternalCallback's Register attribute.
		/// </summary>
		static Delegate GetSetupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_Handler ()
		{
			if (cb_setupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_ == null)
				cb_setupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_);
			return cb_setupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_;
		}

		/// <summary>
		/// Java passes the external listener as the borrowed reference native_p0.
		/// </summary>
		static void n_SetupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed peer for the listener, or a wrapper around a Java-only one.
			global::CO.Ravesocial.Sdk.Login.IRaveLoginStatusListener p0 = global::Java.Lang.Object.GetObject<global::CO.Ravesocial.Sdk.Login.IRaveLoginStatusListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetupLoginStatusCallbackWithExternalCallback (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='setupLoginStatusCallbackWithExternalCallback' and count(parameter)=1 and parameter[1][@type='co.ravesocial.sdk.login.RaveLoginStatusListener']]"
		[Register ("setupLoginStatusCallbackWithExternalCallback", "(Lco/ravesocial/sdk/login/RaveLoginStatusListener;)V", "GetSetupLoginStatusCallbackWithExternalCallback_Lco_ravesocial_sdk_login_RaveLoginStatusListener_Handler")]
		public virtual unsafe void SetupLoginStatusCallbackWithExternalCallback (global::CO.Ravesocial.Sdk.Login.IRaveLoginStatusListener p0)
		{
			// Signature: one RaveLoginStatusListener and no return value.
			const string __id = "setupLoginStatusCallbackWithExternalCallback.(Lco/ravesocial/sdk/login/RaveLoginStatusListener;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null listener is passed as a Java null.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='sharedInstance' and count(parameter)=0]"
		[Register ("sharedInstance", "()Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave;", "")]
		public static unsafe global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave SharedInstance ()
		{
			// Static Java method with no arguments that returns a lorvozaRave object.
			const string __id = "sharedInstance.()Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave;";
			// GetObject reuses the managed peer already registered for the returned Java object,
			// or else creates an activation wrapper. TransferLocalRef means the returned local
			// reference is used up either way.
			return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave> (_members.StaticMethods.InvokeObjectMethod (__id, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/method[@name='waitForRaveReady' and count(parameter)=0]"
		[Register ("waitForRaveReady", "()V", "")]
		public static unsafe void WaitForRaveReady ()
		{
			// Static Java method with signature ()V, called with no arguments.
			const string __id = "waitForRaveReady.()V";
			// Runs on the calling thread; whatever the Java method does happens before this call
			// returns.
			_members.StaticMethods.InvokeVoidMethod (__id, null);
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/class[@name='LoginDetails']"
		[global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$LoginDetails", DoNotGenerateAcw=true)]
		public class LoginDetails : global::Java.Lang.Object {
			/// <summary>
			/// Peer members for the nested Java class lorvozaRave$LoginDetails. The $ separates the
			/// outer class from the nested one in the JNI name.
			/// </summary>
			internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$LoginDetails", typeof (LoginDetails));

			/// <summary>
			/// Declared with new because it hides the outer class's class_ref by name. This one
			/// returns the handle of the nested Java class.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Hands the nested class's peer members to the base, so its fields and constructor
			/// resolve against lorvozaRave$LoginDetails.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Handle of the nested Java class, used with ThresholdType for the same dispatch rule
			/// as in the outer class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type compared with GetType() to tell whether this instance is a managed
			/// subclass.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Activation constructor that wraps an existing Java LoginDetails, such as the one
			/// passed to LorvozaRaveUserDidLogin.
			/// </summary>
			protected LoginDetails (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Public no-argument constructor mapped to the Java constructor ()V, so managed code
			/// can create a new Java LoginDetails.
			/// </summary>
			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public unsafe LoginDetails ()
				: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// Skips creation when a subclass or an activation path has already set the handle.
				if (Handle != IntPtr.Zero)
					return;

				try {
					JniObjectReference o;
					// Creates the Java object, or the subclass's Java wrapper type when GetType()
					// is a managed subclass.
					o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
					SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
					// Runs the Java constructor if the start step only allocated the object.
					_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
				} finally {
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/class[@name='LoginDetails']/field[@name='loginViaCAL']"
			[Register ("loginViaCAL")]
			public bool LoginViaCAL {
				get {
					// Field key "loginViaCAL.Z": the field name, then Z, the JNI type letter for
					// boolean.
					const string __id = "loginViaCAL.Z";
					// Reads the Java instance field directly; no Java getter method is involved.
					var __v = _members.InstanceFields.GetBooleanValue (__id, this);
					return __v;
				}
				set {
					// Same key as the getter, because a field has one name and one type for both
					// reading and writing.
					const string __id = "loginViaCAL.Z";
					try {
						// Writes the boolean straight into the Java field.
						_members.InstanceFields.SetValue (__id, this, value);
					} finally {
					}
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/class[@name='lorvozaRave']/class[@name='LoginDetails']/field[@name='previousRaveId']"
			[Register ("previousRaveId")]
			public string PreviousRaveId {
				get {
					// Field key: the name previousRaveId, then the JNI type of java.lang.String.
					const string __id = "previousRaveId.Ljava/lang/String;";
					
					// Reading an object field returns a new local reference.
					IntPtr __v = _members.InstanceFields.GetObjectValue (__id, this).Handle;
					// GetString copies the text and deletes that local reference because of
					// TransferLocalRef.
					return JNIEnv.GetString (__v, JniHandleOwnership.TransferLocalRef);
				}
				set {
					const string __id = "previousRaveId.Ljava/lang/String;";
					// The new value is created as a local reference that lasts only for this
					// assignment.
					IntPtr native_value = JNIEnv.NewString (value);
					try {
						// The Java field keeps its own reference to the string, so the local one
						// can be released afterwards.
						_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
					} finally {
						// Deleted in finally whether the field write succeeds or throws.
						JNIEnv.DeleteLocalRef (native_value);
					}
				}
			}

		}

		/// <summary>
		/// Maps this invoker to the Java interface lorvozaRave$RaveReadyListener. The runtime
		/// creates it when a Java object that implements that interface has no managed peer.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveReadyListener", DoNotGenerateAcw=true)]
		internal class IRaveReadyListenerInvoker : global::Java.Lang.Object, IRaveReadyListener {
			/// <summary>
			/// Peer members for the interface itself. They are used here only to get the
			/// interface's class handle for Validate.
			/// </summary>
			internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveReadyListener", typeof (IRaveReadyListenerInvoker));

			/// <summary>
			/// Global reference to the concrete Java class of the wrapped object, created in the
			/// constructor and released in Dispose. Method IDs are looked up against this class.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// Returns the managed view of a handle: the registered peer if there is one, otherwise
			/// a new invoker.
			/// </summary>
			public static new IRaveReadyListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IRaveReadyListener> (handle, transfer);
			}

			/// <summary>
			/// Runs through the constructor initializer before the base constructor. A handle whose
			/// object does not implement the Java interface is therefore rejected with
			/// InvalidCastException before any wrapper exists.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				// IsInstanceOf checks the object against the interface class, so any Java class
				// that implements RaveReadyListener passes.
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.dalrivel.bfglib.bfgreporting.lorvozaRave.RaveReadyListener"));
				// Returns the handle unchanged so it can be passed straight to the base
				// constructor.
				return handle;
			}

			/// <summary>
			/// Releases the class global reference before the base releases the object's own
			/// reference.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				// The check guards against a second Dispose, because the field is zeroed right
				// after the delete.
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				// The base then releases the wrapped object's reference and unregisters the peer.
				base.Dispose (disposing);
			}

			/// <summary>
			/// After Validate passes, the base takes the handle as transfer says, and the body
			/// caches the object's class.
			/// </summary>
			public IRaveReadyListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass gives a local reference that is valid only in the current native
				// frame.
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				// Promoting it to a global reference lets the class handle outlive this
				// constructor, for the later GetMethodID calls.
				class_ref = JNIEnv.NewGlobalRef (local_ref);
				// The local reference is no longer needed once the global one exists.
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Handle of the declared interface class, used only by Validate. ThresholdClass
			/// returns the concrete class instead.
			/// </summary>
			static IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Returns the concrete class of the wrapped object, not the interface.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Delegate cache for onComplete with a String argument. It is used when a managed
			/// class implements IRaveReadyListener and Java calls it.
			/// </summary>
			static Delegate cb_onComplete_Ljava_lang_String_;
#pragma warning disable 0169
			/// <summary>
			/// Connector named in IRaveReadyListener.OnComplete's Register attribute, together with
			/// this invoker type.
			/// </summary>
			static Delegate GetOnComplete_Ljava_lang_String_Handler ()
			{
				if (cb_onComplete_Ljava_lang_String_ == null)
					cb_onComplete_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnComplete_Ljava_lang_String_);
				return cb_onComplete_Ljava_lang_String_;
			}

			/// <summary>
			/// Java passes the message string as the borrowed reference native_message.
			/// </summary>
			static void n_OnComplete_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_message)
			{
				// Finds the managed implementation registered for the Java object that received
				// the call.
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveReadyListener __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveReadyListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Copies the message into a managed string, leaving the reference with the JNI
				// frame.
				string message = JNIEnv.GetString (native_message, JniHandleOwnership.DoNotTransfer);
				__this.OnComplete (message);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID cached per invoker instance; zero means it has not been looked up yet.
			/// </summary>
			IntPtr id_onComplete_Ljava_lang_String_;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.RaveReadyListener']/method[@name='onComplete' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			public unsafe void OnComplete (string p0)
			{
				// Looked up once against the concrete class and reused on later calls.
				if (id_onComplete_Ljava_lang_String_ == IntPtr.Zero)
					id_onComplete_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onComplete", "(Ljava/lang/String;)V");
				// The message becomes a local reference that is released after the call.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				// These invokers use the JValue argument form that JNIEnv.CallVoidMethod takes.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// Calls the method on the wrapped Java object through the cached method ID.
				JNIEnv.CallVoidMethod (Handle, id_onComplete_Ljava_lang_String_, __args);
				// Releases the message's local reference once Java has returned.
				JNIEnv.DeleteLocalRef (native_p0);
			}

		}

		/// <summary>
		/// Maps this invoker to the Java interface lorvozaRave$RaveStartedListener, for Java-only
		/// implementations that have no managed peer.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveStartedListener", DoNotGenerateAcw=true)]
		internal class IRaveStartedListenerInvoker : global::Java.Lang.Object, IRaveStartedListener {
			/// <summary>
			/// Peer members for the interface, used here for its class handle in Validate.
			/// </summary>
			internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveStartedListener", typeof (IRaveStartedListenerInvoker));

			/// <summary>
			/// Global reference to the wrapped object's concrete class, released in Dispose.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// Returns the registered peer for a handle, or a new invoker.
			/// </summary>
			public static new IRaveStartedListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IRaveStartedListener> (handle, transfer);
			}

			/// <summary>
			/// Called before the base constructor, so a handle that does not implement
			/// RaveStartedListener throws before a wrapper is built.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				// Any Java class that implements the interface passes this check.
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.dalrivel.bfglib.bfgreporting.lorvozaRave.RaveStartedListener"));
				return handle;
			}

			/// <summary>
			/// Releases the class global reference, zeroes the field against a repeated delete,
			/// then disposes the base.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Validates the handle first, then caches the concrete class as a global reference.
			/// </summary>
			public IRaveStartedListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// The local class reference from GetObjectClass is valid only in this native
				// frame.
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				// The global copy keeps the class handle for later method lookups.
				class_ref = JNIEnv.NewGlobalRef (local_ref);
				// The local copy is dropped right away.
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// The declared interface class, used only for the instance check.
			/// </summary>
			static IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Returns the wrapped object's concrete class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Delegate cache for the no-argument onComplete callback. It differs from
			/// IRaveReadyListener's onComplete by its signature ()V.
			/// </summary>
			static Delegate cb_onComplete;
#pragma warning disable 0169
			/// <summary>
			/// Connector named in IRaveStartedListener.OnComplete's Register attribute.
			/// </summary>
			static Delegate GetOnCompleteHandler ()
			{
				if (cb_onComplete == null)
					cb_onComplete = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnComplete);
				return cb_onComplete;
			}

			/// <summary>
			/// Java calls this on a managed IRaveStartedListener implementation, with no arguments
			/// beyond the target object.
			/// </summary>
			static void n_OnComplete (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveStartedListener __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.IRaveStartedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Runs the managed OnComplete.
				__this.OnComplete ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for onComplete ()V, looked up on first use.
			/// </summary>
			IntPtr id_onComplete;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.RaveStartedListener']/method[@name='onComplete' and count(parameter)=0]"
			public unsafe void OnComplete ()
			{
				// Resolved against the concrete class and cached for this invoker.
				if (id_onComplete == IntPtr.Zero)
					id_onComplete = JNIEnv.GetMethodID (class_ref, "onComplete", "()V");
				// No argument array is needed for a method that takes nothing.
				JNIEnv.CallVoidMethod (Handle, id_onComplete);
			}

		}

		/// <summary>
		/// Maps this invoker to the Java interface lorvozaRave$lorvozaRaveDelegate, for Java-only
		/// implementations that have no managed peer.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$lorvozaRaveDelegate", DoNotGenerateAcw=true)]
		internal class ILorvozaRaveDelegateInvoker : global::Java.Lang.Object, ILorvozaRaveDelegate {
			/// <summary>
			/// Peer members for the delegate interface, used for its class handle in Validate.
			/// </summary>
			internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$lorvozaRaveDelegate", typeof (ILorvozaRaveDelegateInvoker));

			/// <summary>
			/// Global reference to the concrete class of the wrapped delegate object. All eleven
			/// method IDs below are looked up against it.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// Returns the registered managed delegate for a handle, or a new invoker.
			/// </summary>
			public static new ILorvozaRaveDelegate GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<ILorvozaRaveDelegate> (handle, transfer);
			}

			/// <summary>
			/// Called before the base constructor. A handle that does not implement
			/// lorvozaRaveDelegate throws InvalidCastException before a wrapper exists.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.dalrivel.bfglib.bfgreporting.lorvozaRave.lorvozaRaveDelegate"));
				return handle;
			}

			/// <summary>
			/// Releases the class global reference, zeroes it, then lets the base release the
			/// object reference.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Validates the handle, then caches the concrete class as a global reference for
			/// method lookups.
			/// </summary>
			public ILorvozaRaveDelegateInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass returns a local reference valid only in this native frame.
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				// Promoted to a global reference so later calls can use it.
				class_ref = JNIEnv.NewGlobalRef (local_ref);
				// The local copy is released at once.
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// The declared interface class, used only for the instance check.
			/// </summary>
			static IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Returns the wrapped object's concrete class rather than the interface.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Delegate cache for the display-name failure callback. It is used when a managed
			/// class implements ILorvozaRaveDelegate.
			/// </summary>
			static Delegate cb_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_;
#pragma warning disable 0169
			/// <summary>
			/// Connector named in the interface's Register attribute for this method.
			/// </summary>
			static Delegate GetLorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_Handler ()
			{
				if (cb_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_ == null)
					cb_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_);
				return cb_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_;
			}

			/// <summary>
			/// Java passes the error as the borrowed reference native_error.
			/// </summary>
			static void n_LorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_error)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The error is wrapped as Java.Lang.Exception, the type in the Java signature.
				global::Java.Lang.Exception error = global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (native_error, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveChangeDisplayNameDidFailWithError (error);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for the display-name failure method, looked up on first use.
			/// </summary>
			IntPtr id_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveChangeDisplayNameDidFailWithError' and count(parameter)=1 and parameter[1][@type='java.lang.Exception']]"
			public unsafe void LorvozaRaveChangeDisplayNameDidFailWithError (global::Java.Lang.Exception p0)
			{
				// Resolved against the concrete class on the first call only.
				if (id_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_ == IntPtr.Zero)
					id_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "lorvozaRaveChangeDisplayNameDidFailWithError", "(Ljava/lang/Exception;)V");
				JValue* __args = stackalloc JValue [1];
				// A null error is sent as a Java null; otherwise the exception's existing handle
				// is passed and no new reference is created.
				__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// Calls the method on the wrapped Java delegate.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_, __args);
			}

			/// <summary>
			/// Delegate cache for the display-name success callback.
			/// </summary>
			static Delegate cb_lorvozaRaveChangeDisplayNameDidSucceed;
#pragma warning disable 0169
			/// <summary>
			/// Connector for the no-argument success method.
			/// </summary>
			static Delegate GetLorvozaRaveChangeDisplayNameDidSucceedHandler ()
			{
				if (cb_lorvozaRaveChangeDisplayNameDidSucceed == null)
					cb_lorvozaRaveChangeDisplayNameDidSucceed = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LorvozaRaveChangeDisplayNameDidSucceed);
				return cb_lorvozaRaveChangeDisplayNameDidSucceed;
			}

			/// <summary>
			/// Java calls this on a managed delegate with no arguments beyond the target object.
			/// </summary>
			static void n_LorvozaRaveChangeDisplayNameDidSucceed (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveChangeDisplayNameDidSucceed ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for the display-name success method, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveChangeDisplayNameDidSucceed;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveChangeDisplayNameDidSucceed' and count(parameter)=0]"
			public unsafe void LorvozaRaveChangeDisplayNameDidSucceed ()
			{
				// Looked up on the first call only.
				if (id_lorvozaRaveChangeDisplayNameDidSucceed == IntPtr.Zero)
					id_lorvozaRaveChangeDisplayNameDidSucceed = JNIEnv.GetMethodID (class_ref, "lorvozaRaveChangeDisplayNameDidSucceed", "()V");
				// Signature ()V, so no argument array is passed.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveChangeDisplayNameDidSucceed);
			}

			/// <summary>
			/// Delegate cache for the profile-cancelled callback.
			/// </summary>
			static Delegate cb_lorvozaRaveProfileCanceled;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveProfileCanceled.
			/// </summary>
			static Delegate GetLorvozaRaveProfileCanceledHandler ()
			{
				if (cb_lorvozaRaveProfileCanceled == null)
					cb_lorvozaRaveProfileCanceled = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LorvozaRaveProfileCanceled);
				return cb_lorvozaRaveProfileCanceled;
			}

			/// <summary>
			/// Java calls this on a managed delegate with no arguments.
			/// </summary>
			static void n_LorvozaRaveProfileCanceled (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveProfileCanceled ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveProfileCanceled, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveProfileCanceled;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveProfileCanceled' and count(parameter)=0]"
			public unsafe void LorvozaRaveProfileCanceled ()
			{
				// Looked up against the concrete class once.
				if (id_lorvozaRaveProfileCanceled == IntPtr.Zero)
					id_lorvozaRaveProfileCanceled = JNIEnv.GetMethodID (class_ref, "lorvozaRaveProfileCanceled", "()V");
				// A void call that takes no arguments.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveProfileCanceled);
			}

			/// <summary>
			/// Delegate cache for the profile-failure callback, which carries a Java exception.
			/// </summary>
			static Delegate cb_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveProfileFailedWithError.
			/// </summary>
			static Delegate GetLorvozaRaveProfileFailedWithError_Ljava_lang_Exception_Handler ()
			{
				if (cb_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_ == null)
					cb_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LorvozaRaveProfileFailedWithError_Ljava_lang_Exception_);
				return cb_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_;
			}

			/// <summary>
			/// Java passes the error as a borrowed reference.
			/// </summary>
			static void n_LorvozaRaveProfileFailedWithError_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_error)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Wraps the error as Java.Lang.Exception without taking over the reference.
				global::Java.Lang.Exception error = global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (native_error, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveProfileFailedWithError (error);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for the profile-failure method, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveProfileFailedWithError' and count(parameter)=1 and parameter[1][@type='java.lang.Exception']]"
			public unsafe void LorvozaRaveProfileFailedWithError (global::Java.Lang.Exception p0)
			{
				// Looked up on the first call only.
				if (id_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_ == IntPtr.Zero)
					id_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "lorvozaRaveProfileFailedWithError", "(Ljava/lang/Exception;)V");
				JValue* __args = stackalloc JValue [1];
				// A null error becomes a Java null; otherwise the existing handle is passed.
				__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveProfileFailedWithError_Ljava_lang_Exception_, __args);
			}

			/// <summary>
			/// Delegate cache for the profile-success callback.
			/// </summary>
			static Delegate cb_lorvozaRaveProfileSucceeded;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveProfileSucceeded.
			/// </summary>
			static Delegate GetLorvozaRaveProfileSucceededHandler ()
			{
				if (cb_lorvozaRaveProfileSucceeded == null)
					cb_lorvozaRaveProfileSucceeded = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LorvozaRaveProfileSucceeded);
				return cb_lorvozaRaveProfileSucceeded;
			}

			/// <summary>
			/// Java calls this on a managed delegate with no arguments.
			/// </summary>
			static void n_LorvozaRaveProfileSucceeded (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveProfileSucceeded ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveProfileSucceeded, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveProfileSucceeded;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveProfileSucceeded' and count(parameter)=0]"
			public unsafe void LorvozaRaveProfileSucceeded ()
			{
				// Looked up against the concrete class once.
				if (id_lorvozaRaveProfileSucceeded == IntPtr.Zero)
					id_lorvozaRaveProfileSucceeded = JNIEnv.GetMethodID (class_ref, "lorvozaRaveProfileSucceeded", "()V");
				// Signature ()V, so no argument array is passed.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveProfileSucceeded);
			}

			/// <summary>
			/// Delegate cache for lorvozaRaveSignInCOPPAResult, which takes one boolean.
			/// </summary>
			static Delegate cb_lorvozaRaveSignInCOPPAResult_Z;
#pragma warning disable 0169
			/// <summary>
			/// Connector for the boolean-result sign-in callback.
			/// </summary>
			static Delegate GetLorvozaRaveSignInCOPPAResult_ZHandler ()
			{
				if (cb_lorvozaRaveSignInCOPPAResult_Z == null)
					cb_lorvozaRaveSignInCOPPAResult_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_LorvozaRaveSignInCOPPAResult_Z);
				return cb_lorvozaRaveSignInCOPPAResult_Z;
			}

			/// <summary>
			/// The boolean arrives as a plain bool, so no conversion or reference handling is
			/// needed.
			/// </summary>
			static void n_LorvozaRaveSignInCOPPAResult_Z (IntPtr jnienv, IntPtr native__this, bool result)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveSignInCOPPAResult (result);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveSignInCOPPAResult, with signature (Z)V.
			/// </summary>
			IntPtr id_lorvozaRaveSignInCOPPAResult_Z;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveSignInCOPPAResult' and count(parameter)=1 and parameter[1][@type='boolean']]"
			public unsafe void LorvozaRaveSignInCOPPAResult (bool p0)
			{
				// Looked up on the first call only.
				if (id_lorvozaRaveSignInCOPPAResult_Z == IntPtr.Zero)
					id_lorvozaRaveSignInCOPPAResult_Z = JNIEnv.GetMethodID (class_ref, "lorvozaRaveSignInCOPPAResult", "(Z)V");
				JValue* __args = stackalloc JValue [1];
				// A bool becomes a JValue directly and needs no release afterwards.
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveSignInCOPPAResult_Z, __args);
			}

			/// <summary>
			/// Delegate cache for the sign-in-cancelled callback.
			/// </summary>
			static Delegate cb_lorvozaRaveSignInCancelled;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveSignInCancelled.
			/// </summary>
			static Delegate GetLorvozaRaveSignInCancelledHandler ()
			{
				if (cb_lorvozaRaveSignInCancelled == null)
					cb_lorvozaRaveSignInCancelled = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LorvozaRaveSignInCancelled);
				return cb_lorvozaRaveSignInCancelled;
			}

			/// <summary>
			/// Java calls this on a managed delegate with no arguments.
			/// </summary>
			static void n_LorvozaRaveSignInCancelled (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveSignInCancelled ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveSignInCancelled, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveSignInCancelled;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveSignInCancelled' and count(parameter)=0]"
			public unsafe void LorvozaRaveSignInCancelled ()
			{
				// Looked up against the concrete class once.
				if (id_lorvozaRaveSignInCancelled == IntPtr.Zero)
					id_lorvozaRaveSignInCancelled = JNIEnv.GetMethodID (class_ref, "lorvozaRaveSignInCancelled", "()V");
				// A void call that takes no arguments.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveSignInCancelled);
			}

			/// <summary>
			/// Delegate cache for the sign-in failure callback.
			/// </summary>
			static Delegate cb_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveSignInFailedWithError.
			/// </summary>
			static Delegate GetLorvozaRaveSignInFailedWithError_Ljava_lang_Exception_Handler ()
			{
				if (cb_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_ == null)
					cb_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LorvozaRaveSignInFailedWithError_Ljava_lang_Exception_);
				return cb_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_;
			}

			/// <summary>
			/// Java passes the error as a borrowed reference.
			/// </summary>
			static void n_LorvozaRaveSignInFailedWithError_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_error)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Wraps the error as Java.Lang.Exception.
				global::Java.Lang.Exception error = global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (native_error, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveSignInFailedWithError (error);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for the sign-in failure method, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveSignInFailedWithError' and count(parameter)=1 and parameter[1][@type='java.lang.Exception']]"
			public unsafe void LorvozaRaveSignInFailedWithError (global::Java.Lang.Exception p0)
			{
				// Looked up on the first call only.
				if (id_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_ == IntPtr.Zero)
					id_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "lorvozaRaveSignInFailedWithError", "(Ljava/lang/Exception;)V");
				JValue* __args = stackalloc JValue [1];
				// A null error becomes a Java null; otherwise the existing handle is passed.
				__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveSignInFailedWithError_Ljava_lang_Exception_, __args);
			}

			/// <summary>
			/// Delegate cache for the sign-in success callback.
			/// </summary>
			static Delegate cb_lorvozaRaveSignInSucceeded;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveSignInSucceeded.
			/// </summary>
			static Delegate GetLorvozaRaveSignInSucceededHandler ()
			{
				if (cb_lorvozaRaveSignInSucceeded == null)
					cb_lorvozaRaveSignInSucceeded = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LorvozaRaveSignInSucceeded);
				return cb_lorvozaRaveSignInSucceeded;
			}

			/// <summary>
			/// Java calls this on a managed delegate with no arguments.
			/// </summary>
			static void n_LorvozaRaveSignInSucceeded (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveSignInSucceeded ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveSignInSucceeded, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveSignInSucceeded;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveSignInSucceeded' and count(parameter)=0]"
			public unsafe void LorvozaRaveSignInSucceeded ()
			{
				// Looked up against the concrete class once.
				if (id_lorvozaRaveSignInSucceeded == IntPtr.Zero)
					id_lorvozaRaveSignInSucceeded = JNIEnv.GetMethodID (class_ref, "lorvozaRaveSignInSucceeded", "()V");
				// Signature ()V, so no argument array is passed.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveSignInSucceeded);
			}

			/// <summary>
			/// Delegate cache for the login callback, which carries a LoginDetails object.
			/// </summary>
			static Delegate cb_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveUserDidLogin.
			/// </summary>
			static Delegate GetLorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_Handler ()
			{
				if (cb_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_ == null)
					cb_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_);
				return cb_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_;
			}

			/// <summary>
			/// Java passes the login details as the borrowed reference native_loginDetails.
			/// </summary>
			static void n_LorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_ (IntPtr jnienv, IntPtr native__this, IntPtr native_loginDetails)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Wraps the details in the nested LoginDetails class, whose fields can then be
				// read through LoginViaCAL and PreviousRaveId.
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.LoginDetails loginDetails = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.LoginDetails> (native_loginDetails, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveUserDidLogin (loginDetails);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveUserDidLogin, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveUserDidLogin' and count(parameter)=1 and parameter[1][@type='com.dalrivel.bfglib.bfgreporting.lorvozaRave.LoginDetails']]"
			public unsafe void LorvozaRaveUserDidLogin (global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.LoginDetails p0)
			{
				// The signature names the nested Java type lorvozaRave$LoginDetails, so it must
				// stay in step with that class's JNI name.
				if (id_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_ == IntPtr.Zero)
					id_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_ = JNIEnv.GetMethodID (class_ref, "lorvozaRaveUserDidLogin", "(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$LoginDetails;)V");
				JValue* __args = stackalloc JValue [1];
				// Null details become a Java null; otherwise the LoginDetails handle is passed
				// with no new reference.
				__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// Calls the login method on the wrapped Java delegate.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_, __args);
			}

			/// <summary>
			/// Delegate cache for the logout callback.
			/// </summary>
			static Delegate cb_lorvozaRaveUserDidLogout;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveUserDidLogout.
			/// </summary>
			static Delegate GetLorvozaRaveUserDidLogoutHandler ()
			{
				if (cb_lorvozaRaveUserDidLogout == null)
					cb_lorvozaRaveUserDidLogout = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LorvozaRaveUserDidLogout);
				return cb_lorvozaRaveUserDidLogout;
			}

			/// <summary>
			/// Java calls this on a managed delegate with no arguments.
			/// </summary>
			static void n_LorvozaRaveUserDidLogout (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveUserDidLogout ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveUserDidLogout, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveUserDidLogout;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveUserDidLogout' and count(parameter)=0]"
			public unsafe void LorvozaRaveUserDidLogout ()
			{
				// Looked up against the concrete class once.
				if (id_lorvozaRaveUserDidLogout == IntPtr.Zero)
					id_lorvozaRaveUserDidLogout = JNIEnv.GetMethodID (class_ref, "lorvozaRaveUserDidLogout", "()V");
				// A void call that takes no arguments.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveUserDidLogout);
			}

			/// <summary>
			/// Delegate cache for the login-error callback.
			/// </summary>
			static Delegate cb_lorvozaRaveUserLoginError_Ljava_lang_Exception_;
#pragma warning disable 0169
			/// <summary>
			/// Connector for lorvozaRaveUserLoginError.
			/// </summary>
			static Delegate GetLorvozaRaveUserLoginError_Ljava_lang_Exception_Handler ()
			{
				if (cb_lorvozaRaveUserLoginError_Ljava_lang_Exception_ == null)
					cb_lorvozaRaveUserLoginError_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_LorvozaRaveUserLoginError_Ljava_lang_Exception_);
				return cb_lorvozaRaveUserLoginError_Ljava_lang_Exception_;
			}

			/// <summary>
			/// Java passes the error as a borrowed reference.
			/// </summary>
			static void n_LorvozaRaveUserLoginError_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_error)
			{
				global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.ILorvozaRaveDelegate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Wraps the error as Java.Lang.Exception without taking over the reference.
				global::Java.Lang.Exception error = global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (native_error, JniHandleOwnership.DoNotTransfer);
				__this.LorvozaRaveUserLoginError (error);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for lorvozaRaveUserLoginError, cached per invoker.
			/// </summary>
			IntPtr id_lorvozaRaveUserLoginError_Ljava_lang_Exception_;

			// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']/method[@name='lorvozaRaveUserLoginError' and count(parameter)=1 and parameter[1][@type='java.lang.Exception']]"
			public unsafe void LorvozaRaveUserLoginError (global::Java.Lang.Exception p0)
			{
				// Looked up on the first call only.
				if (id_lorvozaRaveUserLoginError_Ljava_lang_Exception_ == IntPtr.Zero)
					id_lorvozaRaveUserLoginError_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "lorvozaRaveUserLoginError", "(Ljava/lang/Exception;)V");
				JValue* __args = stackalloc JValue [1];
				// A null error becomes a Java null; otherwise the existing handle is passed.
				__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// The last of the eleven delegate methods. Each one follows the same pattern of
				// looking up the ID once and then making a void call.
				JNIEnv.CallVoidMethod (Handle, id_lorvozaRaveUserLoginError_Ljava_lang_Exception_, __args);
			}

		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.lorvozaRaveDelegate']"
		[Register ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$lorvozaRaveDelegate", "", "Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker")]
		public interface ILorvozaRaveDelegate : IJavaObject {

			/// <summary>
			/// Each Register attribute here gives the Java name, the JNI signature, and the
			/// connector qualified by the invoker type and assembly. An interface has no code of
			/// its own, so the runtime looks for the connector in the invoker when a managed class
			/// implements this method.
			/// </summary>
			[Register ("lorvozaRaveChangeDisplayNameDidFailWithError", "(Ljava/lang/Exception;)V", "GetLorvozaRaveChangeDisplayNameDidFailWithError_Ljava_lang_Exception_Handler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveChangeDisplayNameDidFailWithError (global::Java.Lang.Exception p0);

			/// <summary>
			/// Success notice for a display-name change, with signature ()V.
			/// </summary>
			[Register ("lorvozaRaveChangeDisplayNameDidSucceed", "()V", "GetLorvozaRaveChangeDisplayNameDidSucceedHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveChangeDisplayNameDidSucceed ();

			/// <summary>
			/// Profile-cancelled notice, with signature ()V.
			/// </summary>
			[Register ("lorvozaRaveProfileCanceled", "()V", "GetLorvozaRaveProfileCanceledHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveProfileCanceled ();

			/// <summary>
			/// Profile failure, which carries one Java exception.
			/// </summary>
			[Register ("lorvozaRaveProfileFailedWithError", "(Ljava/lang/Exception;)V", "GetLorvozaRaveProfileFailedWithError_Ljava_lang_Exception_Handler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveProfileFailedWithError (global::Java.Lang.Exception p0);

			/// <summary>
			/// Profile success notice, with signature ()V.
			/// </summary>
			[Register ("lorvozaRaveProfileSucceeded", "()V", "GetLorvozaRaveProfileSucceededHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveProfileSucceeded ();

			/// <summary>
			/// Takes one boolean; a managed implementation receives it as a plain bool.
			/// </summary>
			[Register ("lorvozaRaveSignInCOPPAResult", "(Z)V", "GetLorvozaRaveSignInCOPPAResult_ZHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveSignInCOPPAResult (bool p0);

			/// <summary>
			/// Sign-in-cancelled notice, with signature ()V.
			/// </summary>
			[Register ("lorvozaRaveSignInCancelled", "()V", "GetLorvozaRaveSignInCancelledHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveSignInCancelled ();

			/// <summary>
			/// Sign-in failure, which carries one Java exception.
			/// </summary>
			[Register ("lorvozaRaveSignInFailedWithError", "(Ljava/lang/Exception;)V", "GetLorvozaRaveSignInFailedWithError_Ljava_lang_Exception_Handler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveSignInFailedWithError (global::Java.Lang.Exception p0);

			/// <summary>
			/// Sign-in success notice, with signature ()V.
			/// </summary>
			[Register ("lorvozaRaveSignInSucceeded", "()V", "GetLorvozaRaveSignInSucceededHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveSignInSucceeded ();

			/// <summary>
			/// Login notice that carries the nested LoginDetails object.
			/// </summary>
			[Register ("lorvozaRaveUserDidLogin", "(Lcom/dalrivel/bfglib/bfgreporting/lorvozaRave$LoginDetails;)V", "GetLorvozaRaveUserDidLogin_Lcom_dalrivel_bfglib_bfgreporting_lorvozaRave_LoginDetails_Handler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveUserDidLogin (global::Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave.LoginDetails p0);

			/// <summary>
			/// Logout notice, with signature ()V.
			/// </summary>
			[Register ("lorvozaRaveUserDidLogout", "()V", "GetLorvozaRaveUserDidLogoutHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveUserDidLogout ();

			/// <summary>
			/// Login error, which carries one Java exception.
			/// </summary>
			[Register ("lorvozaRaveUserLoginError", "(Ljava/lang/Exception;)V", "GetLorvozaRaveUserLoginError_Ljava_lang_Exception_Handler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/ILorvozaRaveDelegateInvoker, TalriTia")]
			void LorvozaRaveUserLoginError (global::Java.Lang.Exception p0);
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.RaveReadyListener']"
		[Register ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveReadyListener", "", "Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/IRaveReadyListenerInvoker")]
		public interface IRaveReadyListener : IJavaObject {

			/// <summary>
			/// Takes one String. The signature (Ljava/lang/String;)V keeps this method apart from
			/// the no-argument onComplete of IRaveStartedListener, which has the same Java name.
			/// </summary>
			[Register ("onComplete", "(Ljava/lang/String;)V", "GetOnComplete_Ljava_lang_String_Handler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/IRaveReadyListenerInvoker, TalriTia")]
			void OnComplete (string p0);
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgreporting']/interface[@name='lorvozaRave.RaveStartedListener']"
		[Register ("com/dalrivel/bfglib/bfgreporting/lorvozaRave$RaveStartedListener", "", "Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/IRaveStartedListenerInvoker")]
		public interface IRaveStartedListener : IJavaObject {

			/// <summary>
			/// The no-argument onComplete, with signature ()V. Its connector lives in
			/// IRaveStartedListenerInvoker.
			/// </summary>
			[Register ("onComplete", "()V", "GetOnCompleteHandler:Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave/IRaveStartedListenerInvoker, TalriTia")]
			void OnComplete ();
		}
	}
}
