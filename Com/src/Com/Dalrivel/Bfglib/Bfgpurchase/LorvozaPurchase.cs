/*
 * Binds a Java purchase class to .NET so that managed subclasses can implement its abstract
 * members and Java code can call them. All JNI lookups go through one shared member table
 * (_members), which resolves fields, the constructor and methods by Java name and signature. Each
 * abstract member is paired with a cached delegate, a handler getter named in its Register
 * attribute, and an n_ method. When Java calls one of these methods on a managed subclass, the n_
 * method finds the managed peer from the JNI handle, converts the arguments, calls the override
 * and converts the result back. Initialize and HandleActivityResult go the other way and invoke
 * the Java implementation, while SInstance and SharedInstance reach the Java-side shared instance.
 */
using System;
using System.Collections.Generic;

using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Bfgpurchase {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']"
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgpurchase/lorvozaPurchase", DoNotGenerateAcw=true)]
	public abstract class LorvozaPurchase : global::Java.Lang.Object {

		/// <summary>
		/// Exposes the protected static Java field sInstance to subclasses; each read and write
		/// crosses JNI, so nothing is cached on the managed side.
		/// </summary>
		[Register ("sInstance")]
		protected static global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase SInstance {
			get {
				// The id is the field name followed by its JNI type descriptor, and the descriptor
				// must match the Java field's declared type or the lookup fails; the setter uses
				// the identical string.
				const string __id = "sInstance.Lcom/dalrivel/bfglib/bfgpurchase/lorvozaPurchase;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				// TransferLocalRef hands the local reference returned by the field read to the
				// wrapper lookup, which releases it, so repeated reads do not pile up local
				// references.
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				const string __id = "sInstance.Lcom/dalrivel/bfglib/bfgpurchase/lorvozaPurchase;";

				// A fresh local reference to the value's Java object is created only for the
				// duration of the store.
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					_members.StaticFields.SetValue (__id, new JniObjectReference (native_value));
				} finally {
					// The local reference is deleted in finally so it is released even when
					// SetValue throws; once stored, the static field holds its own reference to
					// the object.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// The single member table for the Java class; typeof(LorvozaPurchase) ties it to this
		/// managed peer type, and every field, constructor and method call below resolves and
		/// caches its JNI ids through it.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/dalrivel/bfglib/bfgpurchase/lorvozaPurchase", typeof (LorvozaPurchase));

		/// <summary>
		/// Raw JNI handle of the Java class, taken from the same peer type that _members resolved.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, tells the Java.Lang.Object base where the boundary lies
		/// between this Java class and managed subclasses of it.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when the runtime wraps an already existing Java object; transfer decides whether
		/// this wrapper takes over the given reference or only borrows it.
		/// </summary>
		protected LorvozaPurchase (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/constructor[@name='lorvozaPurchase' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe LorvozaPurchase () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// JNI signature of the parameterless Java constructor.
			const string __id = "()V";

			// A nonzero handle means a Java object is already attached to this peer (it was
			// created from the Java side), so creating a second Java instance here would leave two
			// objects for one managed peer.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {
				// Passing the runtime type rather than the declared type lets a managed subclass
				// be created through its own Java peer class instead of this class.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				// The new local reference is handed to SetHandle, which turns it into the
				// reference this peer keeps for its lifetime.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor only after the handle is set, so any calls into
				// managed code during construction find this peer already bound.
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Cached delegate for the getAppstoreName callback; the null check is not synchronized, so
		/// concurrent first calls may each build one, and either stored delegate behaves the same.
		/// </summary>
		static Delegate cb_getAppstoreName;
#pragma warning disable 0169
		static Delegate GetGetAppstoreNameHandler ()
		{
			if (cb_getAppstoreName == null)
				cb_getAppstoreName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAppstoreName);
			return cb_getAppstoreName;
		}

		/// <summary>
		/// native__this belongs to the JNI call frame, so DoNotTransfer borrows it; the ! asserts
		/// that the lookup yields the managed peer for that object.
		/// </summary>
		static IntPtr n_GetAppstoreName (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// NewString copies the managed string into a new Java string, whose local reference
			// becomes the value Java receives from getAppstoreName.
			return JNIEnv.NewString (__this.AppstoreName);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Each subclass supplies this name, and Java calls to getAppstoreName() land here through
		/// n_GetAppstoreName.
		/// </summary>
		public abstract string AppstoreName {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/method[@name='getAppstoreName' and count(parameter)=0]"
			[Register ("getAppstoreName", "()Ljava/lang/String;", "GetGetAppstoreNameHandler")]
			get;
		}

		/// <summary>
		/// Cached delegate for the getCurrentUser half of the CurrentUser property.
		/// </summary>
		static Delegate cb_getCurrentUser;
#pragma warning disable 0169
		static Delegate GetGetCurrentUserHandler ()
		{
			if (cb_getCurrentUser == null)
				cb_getCurrentUser = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentUser);
			return cb_getCurrentUser;
		}

		/// <summary>
		/// Same shape as n_GetAppstoreName: borrow the this handle, read the managed property,
		/// return a new Java string.
		/// </summary>
		static IntPtr n_GetCurrentUser (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.CurrentUser);
		}
#pragma warning restore 0169

		/// <summary>
		/// Java's setter is a separate method with its own signature, so it has its own delegate
		/// and handler apart from the getter.
		/// </summary>
		static Delegate cb_setCurrentUser_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetCurrentUser_Ljava_lang_String_Handler ()
		{
			if (cb_setCurrentUser_Ljava_lang_String_ == null)
				cb_setCurrentUser_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetCurrentUser_Ljava_lang_String_);
			return cb_setCurrentUser_Ljava_lang_String_;
		}

		static void n_SetCurrentUser_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// GetString copies the Java string into a managed string and gives null for a null
			// Java reference, so the override's setter can receive null even though the property
			// is declared as non-nullable string.
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.CurrentUser = p0;
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Java's getCurrentUser and setCurrentUser both route to this one property; an override
		/// must implement both accessors.
		/// </summary>
		public abstract string CurrentUser {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/method[@name='getCurrentUser' and count(parameter)=0]"
			[Register ("getCurrentUser", "()Ljava/lang/String;", "GetGetCurrentUserHandler")]
			get;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/method[@name='setCurrentUser' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("setCurrentUser", "(Ljava/lang/String;)V", "GetSetCurrentUser_Ljava_lang_String_Handler")]
			set;
		}

		/// <summary>
		/// Cached delegate for the getVolatileInventory callback.
		/// </summary>
		static Delegate cb_getVolatileInventory;
#pragma warning disable 0169
		static Delegate GetGetVolatileInventoryHandler ()
		{
			if (cb_getVolatileInventory == null)
				cb_getVolatileInventory = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetVolatileInventory);
			return cb_getVolatileInventory;
		}

		static IntPtr n_GetVolatileInventory (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The cast to IJavaObject requires the override to return a Java-backed object; a
			// purely managed IPublicInventory implementation would throw InvalidCastException here
			// instead of reaching Java.
			return JNIEnv.ToLocalJniHandle ((IJavaObject) __this.VolatileInventory);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// The Java signature returns the PublicInventory class, which is surfaced to .NET as the
		/// IPublicInventory interface.
		/// </summary>
		public abstract IPublicInventory VolatileInventory {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/method[@name='getVolatileInventory' and count(parameter)=0]"
			[Register ("getVolatileInventory", "()Lcom/dalrivel/bfglib/bfgpurchase/PublicInventory;", "GetGetVolatileInventoryHandler")]
			get;
		}

		/// <summary>
		/// Cached delegate for the parameterless acquireProductInformation overload.
		/// </summary>
		static Delegate cb_acquireProductInformation;
#pragma warning disable 0169
		static Delegate GetAcquireProductInformationHandler ()
		{
			if (cb_acquireProductInformation == null)
				cb_acquireProductInformation = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_AcquireProductInformation);
			return cb_acquireProductInformation;
		}

		static bool n_AcquireProductInformation (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.AcquireProductInformation ();
		}
#pragma warning restore 0169

		/// <summary>
		/// There are three overloads of acquireProductInformation, and Java's choice is made by the
		/// JNI signature in each Register attribute, so each signature must stay paired with its
		/// own handler and override.
		/// </summary>
		[Register ("acquireProductInformation", "()Z", "GetAcquireProductInformationHandler")]
		public abstract bool AcquireProductInformation ();

		static Delegate cb_acquireProductInformation_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetAcquireProductInformation_Ljava_lang_String_Handler ()
		{
			if (cb_acquireProductInformation_Ljava_lang_String_ == null)
				cb_acquireProductInformation_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_AcquireProductInformation_Ljava_lang_String_);
			return cb_acquireProductInformation_Ljava_lang_String_;
		}

		/// <summary>
		/// The string argument is copied to a managed string, or null, before it reaches the
		/// override.
		/// </summary>
		static bool n_AcquireProductInformation_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.AcquireProductInformation (p0);
			return __ret;
		}
#pragma warning restore 0169

		[Register ("acquireProductInformation", "(Ljava/lang/String;)Z", "GetAcquireProductInformation_Ljava_lang_String_Handler")]
		public abstract bool AcquireProductInformation (string p0);

		/// <summary>
		/// Delegate for the overload that takes a java.util.List.
		/// </summary>
		static Delegate cb_acquireProductInformation_Ljava_util_List_;
#pragma warning disable 0169
		static Delegate GetAcquireProductInformation_Ljava_util_List_Handler ()
		{
			if (cb_acquireProductInformation_Ljava_util_List_ == null)
				cb_acquireProductInformation_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_AcquireProductInformation_Ljava_util_List_);
			return cb_acquireProductInformation_Ljava_util_List_;
		}

		static bool n_AcquireProductInformation_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// FromJniHandle wraps the Java list without taking over its reference; the override
			// sees the Java list's contents through the IList<string> interface, and a null Java
			// list arrives as null.
			global::System.Collections.Generic.IList<string>? p0 = global::Android.Runtime.JavaList<string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.AcquireProductInformation (p0);
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// The list overload; its argument converts from a Java List, not from an arbitrary managed
		/// collection.
		/// </summary>
		[Register ("acquireProductInformation", "(Ljava/util/List;)Z", "GetAcquireProductInformation_Ljava_util_List_Handler")]
		public abstract bool AcquireProductInformation (global::System.Collections.Generic.IList<string> p0);

		static Delegate cb_beginPurchase;
#pragma warning disable 0169
		static Delegate GetBeginPurchaseHandler ()
		{
			if (cb_beginPurchase == null)
				cb_beginPurchase = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_BeginPurchase);
			return cb_beginPurchase;
		}

		static bool n_BeginPurchase (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The override's bool is passed back to Java unchanged as the result of
			// beginPurchase().
			return __this.BeginPurchase ();
		}
#pragma warning restore 0169

		[Register ("beginPurchase", "()Z", "GetBeginPurchaseHandler")]
		public abstract bool BeginPurchase ();

		static Delegate cb_beginPurchase_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetBeginPurchase_Ljava_lang_String_Handler ()
		{
			if (cb_beginPurchase_Ljava_lang_String_ == null)
				cb_beginPurchase_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_BeginPurchase_Ljava_lang_String_);
			return cb_beginPurchase_Ljava_lang_String_;
		}

		/// <summary>
		/// The string overload of beginPurchase; the argument is converted the same way as in the
		/// other string callbacks.
		/// </summary>
		static bool n_BeginPurchase_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.BeginPurchase (p0);
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// The two BeginPurchase overloads are told apart by their JNI signatures, with and without
		/// the string parameter.
		/// </summary>
		[Register ("beginPurchase", "(Ljava/lang/String;)Z", "GetBeginPurchase_Ljava_lang_String_Handler")]
		public abstract bool BeginPurchase (string p0);

		static Delegate cb_canStartPurchase;
#pragma warning disable 0169
		static Delegate GetCanStartPurchaseHandler ()
		{
			if (cb_canStartPurchase == null)
				cb_canStartPurchase = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_CanStartPurchase);
			return cb_canStartPurchase;
		}

		/// <summary>
		/// Bridges Java's parameterless canStartPurchase() to the override and returns its answer
		/// unchanged.
		/// </summary>
		static bool n_CanStartPurchase (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.CanStartPurchase ();
		}
#pragma warning restore 0169

		[Register ("canStartPurchase", "()Z", "GetCanStartPurchaseHandler")]
		public abstract bool CanStartPurchase ();

		static Delegate cb_canStartPurchase_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetCanStartPurchase_Ljava_lang_String_Handler ()
		{
			if (cb_canStartPurchase_Ljava_lang_String_ == null)
				cb_canStartPurchase_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_CanStartPurchase_Ljava_lang_String_);
			return cb_canStartPurchase_Ljava_lang_String_;
		}

		/// <summary>
		/// Bridges canStartPurchase(String) the same way, passing the converted string or null.
		/// </summary>
		static bool n_CanStartPurchase_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.CanStartPurchase (p0);
			return __ret;
		}
#pragma warning restore 0169

		[Register ("canStartPurchase", "(Ljava/lang/String;)Z", "GetCanStartPurchase_Ljava_lang_String_Handler")]
		public abstract bool CanStartPurchase (string p0);

		static Delegate cb_cleanupService;
#pragma warning disable 0169
		static Delegate GetCleanupServiceHandler ()
		{
			// Void Java methods use an Action delegate, so nothing is converted back to Java after
			// the override returns.
			if (cb_cleanupService == null)
				cb_cleanupService = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_CleanupService);
			return cb_cleanupService;
		}

		static void n_CleanupService (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The override runs on the thread that made the Java call.
			__this.CleanupService ();
		}
#pragma warning restore 0169

		[Register ("cleanupService", "()V", "GetCleanupServiceHandler")]
		public abstract void CleanupService ();

		static Delegate cb_completePurchase_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetCompletePurchase_Ljava_lang_String_Handler ()
		{
			if (cb_completePurchase_Ljava_lang_String_ == null)
				cb_completePurchase_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_CompletePurchase_Ljava_lang_String_);
			return cb_completePurchase_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the Java string argument and hands it to CompletePurchase; no value goes back
		/// to Java.
		/// </summary>
		static void n_CompletePurchase_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.CompletePurchase (p0);
		}
#pragma warning restore 0169

		[Register ("completePurchase", "(Ljava/lang/String;)V", "GetCompletePurchase_Ljava_lang_String_Handler")]
		public abstract void CompletePurchase (string p0);

		static Delegate cb_consumePurchase_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetConsumePurchase_Ljava_lang_String_Handler ()
		{
			if (cb_consumePurchase_Ljava_lang_String_ == null)
				cb_consumePurchase_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ConsumePurchase_Ljava_lang_String_);
			return cb_consumePurchase_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the Java string argument and hands it to ConsumePurchase; no value goes back to
		/// Java.
		/// </summary>
		static void n_ConsumePurchase_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ConsumePurchase (p0);
		}
#pragma warning restore 0169

		[Register ("consumePurchase", "(Ljava/lang/String;)V", "GetConsumePurchase_Ljava_lang_String_Handler")]
		public abstract void ConsumePurchase (string p0);

		static Delegate cb_defineConsumableSKUs_Ljava_util_Set_;
#pragma warning disable 0169
		static Delegate GetDefineConsumableSKUs_Ljava_util_Set_Handler ()
		{
			if (cb_defineConsumableSKUs_Ljava_util_Set_ == null)
				cb_defineConsumableSKUs_Ljava_util_Set_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_DefineConsumableSKUs_Ljava_util_Set_);
			return cb_defineConsumableSKUs_Ljava_util_Set_;
		}

		/// <summary>
		/// Receives a java.util.Set from the Java side and passes it to the override.
		/// </summary>
		static void n_DefineConsumableSKUs_Ljava_util_Set_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// JavaSet wraps the Java set without taking over its reference and presents it as
			// ICollection<string>; since the source is a Set, its elements are distinct.
			global::System.Collections.Generic.ICollection<string>? p0 = global::Android.Runtime.JavaSet<string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.DefineConsumableSKUs (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Receives the consumable identifiers as a collection converted from a Java Set.
		/// </summary>
		[Register ("defineConsumableSKUs", "(Ljava/util/Set;)V", "GetDefineConsumableSKUs_Ljava_util_Set_Handler")]
		public abstract void DefineConsumableSKUs (global::System.Collections.Generic.ICollection<string> p0);

		static Delegate cb_finishPurchase_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetFinishPurchase_Ljava_lang_String_Handler ()
		{
			if (cb_finishPurchase_Ljava_lang_String_ == null)
				cb_finishPurchase_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_FinishPurchase_Ljava_lang_String_);
			return cb_finishPurchase_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the Java string argument and hands it to FinishPurchase.
		/// </summary>
		static void n_FinishPurchase_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.FinishPurchase (p0);
		}
#pragma warning restore 0169

		[Register ("finishPurchase", "(Ljava/lang/String;)V", "GetFinishPurchase_Ljava_lang_String_Handler")]
		public abstract void FinishPurchase (string p0);

		static Delegate cb_handleActivityResult_IILandroid_content_Intent_;
#pragma warning disable 0169
		static Delegate GetHandleActivityResult_IILandroid_content_Intent_Handler ()
		{
			if (cb_handleActivityResult_IILandroid_content_Intent_ == null)
				cb_handleActivityResult_IILandroid_content_Intent_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, int, IntPtr, bool>) n_HandleActivityResult_IILandroid_content_Intent_);
			return cb_handleActivityResult_IILandroid_content_Intent_;
		}

		static bool n_HandleActivityResult_IILandroid_content_Intent_ (IntPtr jnienv, IntPtr native__this, int p0, int p1, IntPtr native_p2)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The Intent is borrowed with DoNotTransfer and wrapped, or left null when Java passed
			// null, which matches the nullable parameter of the override.
			global::Android.Content.Intent? p2 = global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (native_p2, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.HandleActivityResult (p0, p1, p2);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/method[@name='handleActivityResult' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='android.content.Intent']]"
		[Register ("handleActivityResult", "(IILandroid/content/Intent;)Z", "GetHandleActivityResult_IILandroid_content_Intent_Handler")]
		public virtual unsafe bool HandleActivityResult (int p0, int p1, global::Android.Content.Intent? p2)
		{
			// The id combines the Java method name with its full JNI signature, (int, int, Intent)
			// returning boolean.
			const string __id = "handleActivityResult.(IILandroid/content/Intent;)Z";
			try {
				// stackalloc keeps the three argument slots on the stack; their order must match
				// the Java parameter order.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (p0);
				__args [1] = new JniArgumentValue (p1);
				// A null Intent becomes a null JNI reference rather than throwing.
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				// The call is made through JNI on this object; when this peer's runtime type is a
				// managed subclass, Java.Interop calls the Java base method non-virtually, so a
				// base call from an override does not loop back into that override.
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
			}
		}

		static Delegate cb_initialize;
#pragma warning disable 0169
		static Delegate GetInitializeHandler ()
		{
			if (cb_initialize == null)
				cb_initialize = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Initialize);
			return cb_initialize;
		}

		/// <summary>
		/// Called by Java when it invokes initialize() on a managed subclass; it calls the managed
		/// Initialize, whose base version calls back into Java.
		/// </summary>
		static void n_Initialize (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Initialize ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/method[@name='initialize' and count(parameter)=0]"
		[Register ("initialize", "()V", "GetInitializeHandler")]
		public virtual unsafe void Initialize ()
		{
			// Id with an empty parameter list and void return.
			const string __id = "initialize.()V";
			try {
				// Passing null as the argument array is how a call with no parameters is made.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate cb_postCurrentInventory;
#pragma warning disable 0169
		static Delegate GetPostCurrentInventoryHandler ()
		{
			if (cb_postCurrentInventory == null)
				cb_postCurrentInventory = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_PostCurrentInventory);
			return cb_postCurrentInventory;
		}

		/// <summary>
		/// Bridges Java's postCurrentInventory() to the override and returns its bool unchanged.
		/// </summary>
		static bool n_PostCurrentInventory (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.PostCurrentInventory ();
		}
#pragma warning restore 0169

		[Register ("postCurrentInventory", "()Z", "GetPostCurrentInventoryHandler")]
		public abstract bool PostCurrentInventory ();

		static Delegate cb_productInformation;
#pragma warning disable 0169
		static Delegate GetProductInformationHandler ()
		{
			if (cb_productInformation == null)
				cb_productInformation = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ProductInformation);
			return cb_productInformation;
		}

		/// <summary>
		/// Converts the Hashtable from the override into a new local reference that Java receives
		/// as the return value.
		/// </summary>
		static IntPtr n_ProductInformation (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The Hashtable is already a Java object, so only a fresh local reference is made and
			// the table is not copied.
			return JNIEnv.ToLocalJniHandle (__this.ProductInformation ());
		}
#pragma warning restore 0169

		/// <summary>
		/// The two productInformation overloads differ by the string parameter, and each returns a
		/// java.util.Hashtable.
		/// </summary>
		[Register ("productInformation", "()Ljava/util/Hashtable;", "GetProductInformationHandler")]
		public abstract global::Java.Util.Hashtable ProductInformation ();

		static Delegate cb_productInformation_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetProductInformation_Ljava_lang_String_Handler ()
		{
			if (cb_productInformation_Ljava_lang_String_ == null)
				cb_productInformation_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_ProductInformation_Ljava_lang_String_);
			return cb_productInformation_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the string argument, calls the override, then returns a new local reference to
		/// the Hashtable it produced.
		/// </summary>
		static IntPtr n_ProductInformation_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.ProductInformation (p0));
			return __ret;
		}
#pragma warning restore 0169

		[Register ("productInformation", "(Ljava/lang/String;)Ljava/util/Hashtable;", "GetProductInformation_Ljava_lang_String_Handler")]
		public abstract global::Java.Util.Hashtable ProductInformation (string p0);

		static Delegate cb_restorePurchase;
#pragma warning disable 0169
		static Delegate GetRestorePurchaseHandler ()
		{
			if (cb_restorePurchase == null)
				cb_restorePurchase = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_RestorePurchase);
			return cb_restorePurchase;
		}

		/// <summary>
		/// The parameterless restorePurchase callback; like the other void callbacks, nothing is
		/// returned to Java.
		/// </summary>
		static void n_RestorePurchase (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.RestorePurchase ();
		}
#pragma warning restore 0169

		[Register ("restorePurchase", "()V", "GetRestorePurchaseHandler")]
		public abstract void RestorePurchase ();

		static Delegate cb_restorePurchase_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetRestorePurchase_Ljava_lang_String_Handler ()
		{
			if (cb_restorePurchase_Ljava_lang_String_ == null)
				cb_restorePurchase_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RestorePurchase_Ljava_lang_String_);
			return cb_restorePurchase_Ljava_lang_String_;
		}

		/// <summary>
		/// The string overload of restorePurchase; the argument arrives as a managed string or
		/// null.
		/// </summary>
		static void n_RestorePurchase_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.RestorePurchase (p0);
		}
#pragma warning restore 0169

		[Register ("restorePurchase", "(Ljava/lang/String;)V", "GetRestorePurchase_Ljava_lang_String_Handler")]
		public abstract void RestorePurchase (string p0);

		static Delegate cb_restorePurchase_Ljava_util_List_;
#pragma warning disable 0169
		static Delegate GetRestorePurchase_Ljava_util_List_Handler ()
		{
			if (cb_restorePurchase_Ljava_util_List_ == null)
				cb_restorePurchase_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RestorePurchase_Ljava_util_List_);
			return cb_restorePurchase_Ljava_util_List_;
		}

		/// <summary>
		/// The List overload of restorePurchase; the list is wrapped without taking over its
		/// reference, as in the acquireProductInformation List overload.
		/// </summary>
		static void n_RestorePurchase_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<string>? p0 = global::Android.Runtime.JavaList<string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.RestorePurchase (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Java selects among the three RestorePurchase overloads by JNI signature: none, String,
		/// or List.
		/// </summary>
		[Register ("restorePurchase", "(Ljava/util/List;)V", "GetRestorePurchase_Ljava_util_List_Handler")]
		public abstract void RestorePurchase (global::System.Collections.Generic.IList<string> p0);

		static Delegate cb_resumeUsingService;
#pragma warning disable 0169
		static Delegate GetResumeUsingServiceHandler ()
		{
			if (cb_resumeUsingService == null)
				cb_resumeUsingService = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ResumeUsingService);
			return cb_resumeUsingService;
		}

		/// <summary>
		/// Bridges resumeUsingService() to the override.
		/// </summary>
		static void n_ResumeUsingService (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.ResumeUsingService ();
		}
#pragma warning restore 0169

		[Register ("resumeUsingService", "()V", "GetResumeUsingServiceHandler")]
		public abstract void ResumeUsingService ();

		static Delegate cb_setCurrentUserMarketplace_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetCurrentUserMarketplace_Ljava_lang_String_Handler ()
		{
			if (cb_setCurrentUserMarketplace_Ljava_lang_String_ == null)
				cb_setCurrentUserMarketplace_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetCurrentUserMarketplace_Ljava_lang_String_);
			return cb_setCurrentUserMarketplace_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the Java string argument and hands it to SetCurrentUserMarketplace.
		/// </summary>
		static void n_SetCurrentUserMarketplace_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetCurrentUserMarketplace (p0);
		}
#pragma warning restore 0169

		[Register ("setCurrentUserMarketplace", "(Ljava/lang/String;)V", "GetSetCurrentUserMarketplace_Ljava_lang_String_Handler")]
		public abstract void SetCurrentUserMarketplace (string p0);

		static Delegate cb_setupService_Landroid_app_Activity_;
#pragma warning disable 0169
		static Delegate GetSetupService_Landroid_app_Activity_Handler ()
		{
			if (cb_setupService_Landroid_app_Activity_ == null)
				cb_setupService_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetupService_Landroid_app_Activity_);
			return cb_setupService_Landroid_app_Activity_;
		}

		/// <summary>
		/// The Activity is borrowed from the call and wrapped as a managed Activity peer, or left
		/// null when Java passed null.
		/// </summary>
		static void n_SetupService_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Android.App.Activity? p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetupService (p0);
		}
#pragma warning restore 0169

		[Register ("setupService", "(Landroid/app/Activity;)V", "GetSetupService_Landroid_app_Activity_Handler")]
		public abstract void SetupService (global::Android.App.Activity p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgpurchase']/class[@name='lorvozaPurchase']/method[@name='sharedInstance' and count(parameter)=0]"
		[Register ("sharedInstance", "()Lcom/dalrivel/bfglib/bfgpurchase/lorvozaPurchase;", "")]
		public static unsafe global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase SharedInstance ()
		{
			// The id names the static sharedInstance method, which returns an instance of this
			// Java class.
			const string __id = "sharedInstance.()Lcom/dalrivel/bfglib/bfgpurchase/lorvozaPurchase;";
			try {
				// A static call passes no object reference, and null supplies no arguments.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// TransferLocalRef releases the returned local reference after wrapping; if a
				// managed peer is already bound to that Java object, the lookup returns it, so a
				// managed subclass instance comes back as itself.
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate cb_startUsingService;
#pragma warning disable 0169
		static Delegate GetStartUsingServiceHandler ()
		{
			if (cb_startUsingService == null)
				cb_startUsingService = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_StartUsingService);
			return cb_startUsingService;
		}

		/// <summary>
		/// Bridges startUsingService() to the override and returns its bool unchanged.
		/// </summary>
		static bool n_StartUsingService (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.StartUsingService ();
		}
#pragma warning restore 0169

		[Register ("startUsingService", "()Z", "GetStartUsingServiceHandler")]
		public abstract bool StartUsingService ();

		static Delegate cb_stopUsingService;
#pragma warning disable 0169
		static Delegate GetStopUsingServiceHandler ()
		{
			if (cb_stopUsingService == null)
				cb_stopUsingService = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_StopUsingService);
			return cb_stopUsingService;
		}

		/// <summary>
		/// Bridges stopUsingService() to the override; no value returns to Java.
		/// </summary>
		static void n_StopUsingService (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.StopUsingService ();
		}
#pragma warning restore 0169

		[Register ("stopUsingService", "()V", "GetStopUsingServiceHandler")]
		public abstract void StopUsingService ();
	}
}
