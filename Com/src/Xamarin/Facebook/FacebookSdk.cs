/*
 * Exposes the static Java class com/facebook/FacebookSdk to managed code through JNI. Each
 * accessor packs its arguments into a stack-allocated JniArgumentValue array and calls the Java
 * member through the shared _members table, using a key made of the Java name and its JNI
 * signature. It then turns the returned local reference into a managed string, object or
 * collection and hands that reference over for release. Managed strings become temporary Java
 * strings that are deleted in a finally block, while Java objects are passed by their existing
 * handles. The nested invoker lets managed code call a Java-side initialize callback and routes
 * Java calls back to managed callbacks.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Xamarin.Facebook {
	[global::Android.Runtime.Register ("com/facebook/FacebookSdk", DoNotGenerateAcw=true)]
	public sealed class FacebookSdk : Java.Lang.Object {

		/// <summary>
		/// Lookup table for the Java class and the IDs of its members. Every accessor below
		/// resolves its Java member through this table, so each key string must match the Java
		/// method name and JNI signature exactly, or resolving that member fails.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/FacebookSdk", typeof (FacebookSdk));

		/// <summary>
		/// Raw JNI handle of the Java class, read from the peer-type reference held by _members.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType both report this binding's own Java class and managed
		/// type, and both are taken from _members.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// Wraps an existing Java reference. The transfer value decides whether this object takes
		/// over that reference or only borrows it.
		/// </summary>
		internal FacebookSdk (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[Register (".ctor", "()V", "")]
		public unsafe FacebookSdk () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a handle is already attached, a Java object already exists for this instance.
			// Creating another would replace it, so the constructor stops here.
			if (Handle != IntPtr.Zero)
				return;
			// Creation happens in three steps. StartCreateInstance builds the Java object through
			// the no-argument constructor, SetHandle binds it to this instance and takes over the
			// local reference, and FinishCreateInstance completes construction. The handle must be
			// set before the finishing step so that step acts on this instance.
			JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		public static unsafe global::Android.Content.Context ApplicationContext {
			[Register ("getApplicationContext", "()Landroid/content/Context;", "GetGetApplicationContextHandler")]
			get {
				// The key joins the Java method name and its JNI signature with a dot, and null
				// means there are no arguments. GetObject takes over the returned local reference
				// through TransferLocalRef, and a zero handle yields null.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getApplicationContext.()Landroid/content/Context;", null);
				return global::Java.Lang.Object.GetObject<global::Android.Content.Context> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		public static unsafe string ApplicationId {
			[Register ("getApplicationId", "()Ljava/lang/String;", "GetGetApplicationIdHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getApplicationId.()Ljava/lang/String;", null);
				// JNIEnv.GetString copies the Java string into a managed string and, under
				// TransferLocalRef, deletes the local reference. A null Java string comes back as
				// null.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setApplicationId", "(Ljava/lang/String;)V", "GetSetApplicationId_Ljava_lang_String_Handler")]
			set {
				// The managed value becomes a new Java local reference that lasts only for this
				// call. The finally block deletes it even if the Java setter throws, so repeated
				// sets do not pile up local references.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					// The array has one slot per Java parameter. Because it is stack-allocated, it
					// lives only until this accessor returns.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.StaticMethods.InvokeVoidMethod ("setApplicationId.(Ljava/lang/String;)V", __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		public static unsafe string ApplicationName {
			[Register ("getApplicationName", "()Ljava/lang/String;", "GetGetApplicationNameHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getApplicationName.()Ljava/lang/String;", null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setApplicationName", "(Ljava/lang/String;)V", "GetSetApplicationName_Ljava_lang_String_Handler")]
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.StaticMethods.InvokeVoidMethod ("setApplicationName.(Ljava/lang/String;)V", __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		public static unsafe Java.IO.File CacheDir {
			[Register ("getCacheDir", "()Ljava/io/File;", "GetGetCacheDirHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getCacheDir.()Ljava/io/File;", null);
				return global::Java.Lang.Object.GetObject<Java.IO.File> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setCacheDir", "(Ljava/io/File;)V", "GetSetCacheDir_Ljava_io_File_Handler")]
			set {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The File is passed by its existing handle, so no new reference is made and
				// nothing is deleted afterwards. A null File is sent as a zero handle, which
				// reaches Java as null.
				__args [0] = new JniArgumentValue (value == null ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				_members.StaticMethods.InvokeVoidMethod ("setCacheDir.(Ljava/io/File;)V", __args);
			}
		}

		public static unsafe int CallbackRequestCodeOffset {
			[Register ("getCallbackRequestCodeOffset", "()I", "GetGetCallbackRequestCodeOffsetHandler")]
			get {
				// Primitive results come straight back from InvokeInt32Method, with no reference
				// to release.
				var __rm = _members.StaticMethods.InvokeInt32Method ("getCallbackRequestCodeOffset.()I", null);
				return __rm;
			}
		}

		public static unsafe string ClientToken {
			[Register ("getClientToken", "()Ljava/lang/String;", "GetGetClientTokenHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getClientToken.()Ljava/lang/String;", null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setClientToken", "(Ljava/lang/String;)V", "GetSetClientToken_Ljava_lang_String_Handler")]
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.StaticMethods.InvokeVoidMethod ("setClientToken.(Ljava/lang/String;)V", __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		public static unsafe Java.Util.Concurrent.IExecutor Executor {
			[Register ("getExecutor", "()Ljava/util/concurrent/Executor;", "GetGetExecutorHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getExecutor.()Ljava/util/concurrent/Executor;", null);
				// The Java executor is returned as the managed IExecutor interface, and GetObject
				// takes over the local reference.
				return global::Java.Lang.Object.GetObject<Java.Util.Concurrent.IExecutor> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setExecutor", "(Ljava/util/concurrent/Executor;)V", "GetSetExecutor_Ljava_util_concurrent_Executor_Handler")]
			set {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The value is cast to Java.Lang.Object to reach its handle. An IExecutor
				// implementation that does not derive from Java.Lang.Object therefore throws
				// InvalidCastException here.
				__args [0] = new JniArgumentValue (value == null ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				_members.StaticMethods.InvokeVoidMethod ("setExecutor.(Ljava/util/concurrent/Executor;)V", __args);
			}
		}

		public static unsafe string FacebookDomain {
			[Register ("getFacebookDomain", "()Ljava/lang/String;", "GetGetFacebookDomainHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getFacebookDomain.()Ljava/lang/String;", null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setFacebookDomain", "(Ljava/lang/String;)V", "GetSetFacebookDomain_Ljava_lang_String_Handler")]
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.StaticMethods.InvokeVoidMethod ("setFacebookDomain.(Ljava/lang/String;)V", __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		public static unsafe bool IsDebugEnabled {
			[Register ("isDebugEnabled", "()Z", "GetIsDebugEnabledHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeBooleanMethod ("isDebugEnabled.()Z", null);
				return __rm;
			}
			[Register ("setIsDebugEnabled", "(Z)V", "GetSetIsDebugEnabled_ZHandler")]
			set {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The bool is packed as a JNI boolean to match the (Z)V signature.
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod ("setIsDebugEnabled.(Z)V", __args);
			}
		}

		public static unsafe bool IsInitialized {
			[Register ("isInitialized", "()Z", "GetIsInitializedHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeBooleanMethod ("isInitialized.()Z", null);
				return __rm;
			}
		}

		public static unsafe bool LegacyTokenUpgradeSupported {
			[Register ("isLegacyTokenUpgradeSupported", "()Z", "GetIsLegacyTokenUpgradeSupportedHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeBooleanMethod ("isLegacyTokenUpgradeSupported.()Z", null);
				return __rm;
			}
			[Register ("setLegacyTokenUpgradeSupported", "(Z)V", "GetSetLegacyTokenUpgradeSupported_ZHandler")]
			set {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod ("setLegacyTokenUpgradeSupported.(Z)V", __args);
			}
		}

		public static unsafe ICollection<LoggingBehavior> LoggingBehaviors {
			[Register ("getLoggingBehaviors", "()Ljava/util/Set;", "GetGetLoggingBehaviorsHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getLoggingBehaviors.()Ljava/util/Set;", null);
				// The returned Java Set is exposed as an ICollection of LoggingBehavior through
				// JavaSet.FromJniHandle, which takes over the local reference.
				return JavaSet<LoggingBehavior>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		public static unsafe long OnProgressThreshold {
			[Register ("getOnProgressThreshold", "()J", "GetGetOnProgressThresholdHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeInt64Method ("getOnProgressThreshold.()J", null);
				return __rm;
			}
			[Register ("setOnProgressThreshold", "(J)V", "GetSetOnProgressThreshold_JHandler")]
			set {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The long is packed as a JNI long to match the (J)V signature.
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod ("setOnProgressThreshold.(J)V", __args);
			}
		}

		public static unsafe string SdkVersion {
			[Register ("getSdkVersion", "()Ljava/lang/String;", "GetGetSdkVersionHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getSdkVersion.()Ljava/lang/String;", null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		public static unsafe int WebDialogTheme {
			[Register ("getWebDialogTheme", "()I", "GetGetWebDialogThemeHandler")]
			get {
				var __rm = _members.StaticMethods.InvokeInt32Method ("getWebDialogTheme.()I", null);
				return __rm;
			}
			[Register ("setWebDialogTheme", "(I)V", "GetSetWebDialogTheme_IHandler")]
			set {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The int is packed as a JNI int to match the (I)V signature.
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod ("setWebDialogTheme.(I)V", __args);
			}
		}

		[Register ("addLoggingBehavior", "(Lcom/facebook/LoggingBehavior;)V", "")]
		public static unsafe void AddLoggingBehavior (LoggingBehavior p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// LoggingBehavior values are Java objects, so each is passed by its handle, and a null
			// value is sent as a zero handle.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod ("addLoggingBehavior.(Lcom/facebook/LoggingBehavior;)V", __args);
		}

		[Register ("clearLoggingBehaviors", "()V", "")]
		public static unsafe void ClearLoggingBehaviors ()
		{
			// There are no Java parameters, so null is passed instead of an argument array.
			_members.StaticMethods.InvokeVoidMethod ("clearLoggingBehaviors.()V", null);
		}

		[Register ("getApplicationSignature", "(Landroid/content/Context;)Ljava/lang/String;", "")]
		public static unsafe string GetApplicationSignature (global::Android.Content.Context p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// The context goes in by its handle. The Java string result is copied out, and its
			// local reference is released by GetString.
			var __rm = _members.StaticMethods.InvokeObjectMethod ("getApplicationSignature.(Landroid/content/Context;)Ljava/lang/String;", __args);
			return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("getLimitEventAndDataUsage", "(Landroid/content/Context;)Z", "")]
		public static unsafe bool GetLimitEventAndDataUsage (global::Android.Content.Context p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			var __rm = _members.StaticMethods.InvokeBooleanMethod ("getLimitEventAndDataUsage.(Landroid/content/Context;)Z", __args);
			return __rm;
		}

		[Register ("isFacebookRequestCode", "(I)Z", "")]
		public static unsafe bool IsFacebookRequestCode (int p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			// The request code goes in as a JNI int, and the boolean answer comes straight from
			// the Java method.
			var __rm = _members.StaticMethods.InvokeBooleanMethod ("isFacebookRequestCode.(I)Z", __args);
			return __rm;
		}

		[Register ("isLoggingBehaviorEnabled", "(Lcom/facebook/LoggingBehavior;)Z", "")]
		public static unsafe bool IsLoggingBehaviorEnabled (LoggingBehavior p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			var __rm = _members.StaticMethods.InvokeBooleanMethod ("isLoggingBehaviorEnabled.(Lcom/facebook/LoggingBehavior;)Z", __args);
			return __rm;
		}

		[Register ("publishInstallAsync", "(Landroid/content/Context;Ljava/lang/String;)V", "")]
		public static unsafe void PublishInstallAsync (global::Android.Content.Context p0, string p1)
		{
			// Only the string needs a new local reference. The context is passed by its existing
			// handle, so the finally block deletes native_p1 alone.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// Slots follow the Java parameter order: the context first, then the string.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				_members.StaticMethods.InvokeVoidMethod ("publishInstallAsync.(Landroid/content/Context;Ljava/lang/String;)V", __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		[Register ("removeLoggingBehavior", "(Lcom/facebook/LoggingBehavior;)V", "")]
		public static unsafe void RemoveLoggingBehavior (LoggingBehavior p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod ("removeLoggingBehavior.(Lcom/facebook/LoggingBehavior;)V", __args);
		}

		[Register ("sdkInitialize", "(Landroid/content/Context;)V", "")]
		public static unsafe void SdkInitialize (global::Android.Content.Context p0)
		{
			// Four SdkInitialize overloads share the Java name and differ only in JNI signature.
			// Each key string selects the matching Java overload, so a key must agree with its own
			// argument array in count, order and types.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.StaticMethods.InvokeVoidMethod ("sdkInitialize.(Landroid/content/Context;)V", __args);
		}

		[Register ("sdkInitialize", "(Landroid/content/Context;Lcom/facebook/FacebookSdk$InitializeCallback;)V", "")]
		public static unsafe void SdkInitialize (global::Android.Content.Context p0, FacebookSdk.IInitializeCallback p1)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// The callback must derive from Java.Lang.Object so it has a handle that Java can call
			// back into. A null callback is sent as a zero handle.
			__args [1] = new JniArgumentValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			_members.StaticMethods.InvokeVoidMethod ("sdkInitialize.(Landroid/content/Context;Lcom/facebook/FacebookSdk$InitializeCallback;)V", __args);
		}

		[Register ("sdkInitialize", "(Landroid/content/Context;I)V", "")]
		public static unsafe void SdkInitialize (global::Android.Content.Context p0, int p1)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JniArgumentValue (p1);
			_members.StaticMethods.InvokeVoidMethod ("sdkInitialize.(Landroid/content/Context;I)V", __args);
		}

		[Register ("sdkInitialize", "(Landroid/content/Context;ILcom/facebook/FacebookSdk$InitializeCallback;)V", "")]
		public static unsafe void SdkInitialize (global::Android.Content.Context p0, int p1, FacebookSdk.IInitializeCallback p2)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// The int goes in slot 1, between the context and the callback, matching the (Context,
			// int, InitializeCallback) order of the signature.
			__args [1] = new JniArgumentValue (p1);
			__args [2] = new JniArgumentValue (p2 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
			_members.StaticMethods.InvokeVoidMethod ("sdkInitialize.(Landroid/content/Context;ILcom/facebook/FacebookSdk$InitializeCallback;)V", __args);
		}

		[Register ("setLimitEventAndDataUsage", "(Landroid/content/Context;Z)V", "")]
		public static unsafe void SetLimitEventAndDataUsage (global::Android.Content.Context p0, bool p1)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			// The context goes in by its handle, and the flag is packed as a JNI boolean in slot
			// 1.
			__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JniArgumentValue (p1);
			_members.StaticMethods.InvokeVoidMethod ("setLimitEventAndDataUsage.(Landroid/content/Context;Z)V", __args);
		}

		/// <summary>
		/// Used as a callback for FacebookSdk.sdkInitialize. This interface
		/// is optional. If your code must execute after the logic in
		/// sdkInitialize has completed, implement this interface and pass an
		/// instance to sdkInitialize.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/FacebookSdk$InitializeCallback", 
			DoNotGenerateAcw=true)]
		internal class IInitializeCallbackInvoker : Java.Lang.Object, IInitializeCallback {
			/// <summary>
			/// Global reference to the runtime class of the wrapped Java object, not the interface
			/// class. It is kept for the wrapper's lifetime so method IDs can be looked up on it,
			/// and Dispose releases it.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// The interface class from _members, which Validate uses for its instance check.
			/// </summary>
			static IntPtr java_class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override Java.Interop.JniPeerMembers JniPeerMembers {
				get {
					return _members;
				}
			}

			/// <summary>
			/// Reports the wrapped object's actual class, held in class_ref, rather than the
			/// interface class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get {
					return class_ref;
				}
			}

			protected override global::System.Type ThresholdType {
				get {
					return _members.ManagedPeerType;
				}
			}

			/// <summary>
			/// Converts a raw handle into an IInitializeCallback under the given ownership rule.
			/// </summary>
			public static IInitializeCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return Java.Lang.Object.GetObject<IInitializeCallback> (handle, transfer);
			}

			/// <summary>
			/// Runs inside the base-constructor call, before the handle is stored. A Java object
			/// that does not implement the callback interface is rejected with an
			/// InvalidCastException naming its actual class, before any wrapper state is built.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.facebook.FacebookSdk.InitializeCallback"));
				return handle;
			}

			/// <summary>
			/// Deletes the global class reference and then zeroes it, so a second Dispose does not
			/// delete it again. The base class then releases the object handle.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// GetObjectClass returns a local reference, which is valid only in the current native
			/// frame. It is promoted to a global reference because the wrapper may be used later,
			/// and the local one is then deleted.
			/// </summary>
			public IInitializeCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Delegate handed to the runtime for the onInitialized handler. It is built on the
			/// first request and reused after that.
			/// </summary>
			static Delegate cb_onInitialized;
#pragma warning disable 0169
			static Delegate GetOnInitializedHandler ()
			{
				if (cb_onInitialized == null)
					cb_onInitialized = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnInitialized);
				return cb_onInitialized;
			}

			/// <summary>
			/// Entry point when Java calls onInitialized on a managed implementation. It finds the
			/// managed object for native__this with DoNotTransfer, because the reference belongs to
			/// the Java caller, and then calls its OnInitialized.
			/// </summary>
			static void n_OnInitialized (IntPtr jnienv, IntPtr native__this)
			{
				IInitializeCallback __this = global::Java.Lang.Object.GetObject<IInitializeCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.OnInitialized ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID cached per wrapper after the first call. It is looked up on the object's
			/// own class through class_ref.
			/// </summary>
			IntPtr id_onInitialized;
			public unsafe void OnInitialized ()
			{
				// A zero ID means the method has not been resolved yet. Later calls skip the
				// lookup.
				if (id_onInitialized == IntPtr.Zero)
					id_onInitialized = JNIEnv.GetMethodID (class_ref, "onInitialized", "()V");
				// Invokes the Java onInitialized on the wrapped object, which takes no arguments
				// and returns nothing.
				JNIEnv.CallVoidMethod  (Handle, id_onInitialized);
			}

			/// <summary>
			/// Peer table for the interface class, read by java_class_ref, JniPeerMembers and
			/// ThresholdType. It is declared after them, but static initialisation completes before
			/// any of them is first used.
			/// </summary>
			static readonly Java.Interop.JniPeerMembers _members = new Java.Interop.JniPeerMembers ("com/facebook/FacebookSdk$InitializeCallback", typeof (IInitializeCallbackInvoker));
		}

		[global::Android.Runtime.Register ("com/facebook/FacebookSdk$InitializeCallback", "", "Xamarin.Facebook.FacebookSdk/IInitializeCallbackInvoker")]
		public partial interface IInitializeCallback : IJavaObject, IDisposable {
			/// <summary>
			/// The connector string tells the runtime to fetch the native handler from
			/// GetOnInitializedHandler on the invoker type.
			/// </summary>
			[global::Android.Runtime.Register ("onInitialized", "()V", "GetOnInitializedHandler:Xamarin.Facebook.FacebookSdk/IInitializeCallbackInvoker, TalriTia")]
			void OnInitialized ();
		}
	}
}
