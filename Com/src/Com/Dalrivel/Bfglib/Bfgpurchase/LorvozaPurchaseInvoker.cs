/*
 * Forwards every member of the abstract purchase type to the Java object it wraps, so managed
 * callers can drive a Java-side implementation through managed signatures. Each member builds a
 * key of Java method name plus JNI signature, looks it up through the shared _members table and
 * invokes it virtually on the wrapped Java instance. String, list and set arguments are converted
 * to JNI local references before the call and deleted in a finally block afterwards, while
 * returned objects are wrapped with ownership of their local reference handed over. The class
 * keeps no state beyond the Java handle held by its base and enforces no order of calls itself.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Bfgpurchase {
	/// <summary>
	/// This invoker wraps Java objects of the abstract lorvozaPurchase type when they cross into
	/// managed code. DoNotGenerateAcw stops a Java callable wrapper being generated, because the
	/// Java class already exists. The name must match the one in _members.
	/// </summary>
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgpurchase/lorvozaPurchase", DoNotGenerateAcw=true)]
	internal class LorvozaPurchaseInvoker : global::Com.Dalrivel.Bfglib.Bfgpurchase.LorvozaPurchase {

		/// <summary>
		/// Shared by all instances; every invocation below resolves its Java method through this
		/// table, caching the lookup per "name.signature" key.
		/// </summary>
		internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/dalrivel/bfglib/bfgpurchase/lorvozaPurchase", typeof (LorvozaPurchaseInvoker));

		/// <summary>
		/// Returning this type's table makes the base class resolve members against the Java class
		/// named above rather than its own.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the managed peer type registered in _members, which the runtime compares with
		/// the instance's actual type.
		/// </summary>
		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java instance; transfer tells the base whether
		/// to take over, copy or leave the incoming reference.
		/// </summary>
		public LorvozaPurchaseInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		/// <summary>
		/// The Java call returns a local reference; TransferLocalRef lets GetString free it after
		/// copying the characters, so no reference leaks per read.
		/// </summary>
		public override unsafe string AppstoreName {
			[global::Android.Runtime.Register ("getAppstoreName", "()Ljava/lang/String;", "GetGetAppstoreNameHandler")]
			get { return JNIEnv.GetString (_members.InstanceMethods.InvokeAbstractObjectMethod ("getAppstoreName.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
		}

		public override unsafe string CurrentUser {
			[global::Android.Runtime.Register ("getCurrentUser", "()Ljava/lang/String;", "GetGetCurrentUserHandler")]
			get { return JNIEnv.GetString (_members.InstanceMethods.InvokeAbstractObjectMethod ("getCurrentUser.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
			// The setter creates its own local reference for the argument, so it must release it
			// whatever the Java side does.
			[global::Android.Runtime.Register ("setCurrentUser", "(Ljava/lang/String;)V", "GetSetCurrentUser_Ljava_lang_String_Handler")]
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					// One-slot argument array on the stack; it lives only for this call, which is
					// all the JNI invocation needs.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeAbstractVoidMethod ("setCurrentUser.(Ljava/lang/String;)V", this, __args);
				} finally {
					// Runs even when the Java method throws, keeping the local reference table
					// from filling up under repeated calls.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// The JNI signature returns the PublicInventory class, which GetObject wraps as the
		/// managed interface; the returned local reference is owned and released by the wrapper.
		/// </summary>
		public override unsafe global::Com.Dalrivel.Bfglib.Bfgpurchase.IPublicInventory VolatileInventory {
			[global::Android.Runtime.Register ("getVolatileInventory", "()Lcom/dalrivel/bfglib/bfgpurchase/PublicInventory;", "GetGetVolatileInventoryHandler")]
			get { return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgpurchase.IPublicInventory> (_members.InstanceMethods.InvokeAbstractObjectMethod ("getVolatileInventory.()Lcom/dalrivel/bfglib/bfgpurchase/PublicInventory;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
		}

		/// <summary>
		/// Overloads share the Java name and differ only by signature, so the key string must match
		/// the exact JNI signature or the lookup targets the wrong method.
		/// </summary>
		[global::Android.Runtime.Register ("acquireProductInformation", "()Z", "GetAcquireProductInformationHandler")]
		public override unsafe bool AcquireProductInformation ()
		{
			bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("acquireProductInformation.()Z", this, null);
			return __rm;
		}

		/// <summary>
		/// Same Java method as the parameterless form but with the "(Ljava/lang/String;)Z"
		/// signature, so one string is passed through.
		/// </summary>
		[global::Android.Runtime.Register ("acquireProductInformation", "(Ljava/lang/String;)Z", "GetAcquireProductInformation_Ljava_lang_String_Handler")]
		public override unsafe bool AcquireProductInformation (string p0)
		{
			// The managed string is copied into a new Java string here; that local reference is
			// freed in the finally block below.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("acquireProductInformation.(Ljava/lang/String;)Z", this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Takes a list of strings, matching the java.util.List overload of the same Java method.
		/// </summary>
		[global::Android.Runtime.Register ("acquireProductInformation", "(Ljava/util/List;)Z", "GetAcquireProductInformation_Ljava_util_List_Handler")]
		public override unsafe bool AcquireProductInformation (System.Collections.Generic.IList<string> p0)
		{
			// Builds a Java list holding the managed strings and returns a local reference to it,
			// released after the call like the string arguments.
			IntPtr native_p0 = global::Android.Runtime.JavaList<string>.ToLocalJniHandle (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("acquireProductInformation.(Ljava/util/List;)Z", this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Returns the boolean the Java method returns, unchanged.
		/// </summary>
		[global::Android.Runtime.Register ("beginPurchase", "()Z", "GetBeginPurchaseHandler")]
		public override unsafe bool BeginPurchase ()
		{
			bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("beginPurchase.()Z", this, null);
			return __rm;
		}

		[global::Android.Runtime.Register ("beginPurchase", "(Ljava/lang/String;)Z", "GetBeginPurchase_Ljava_lang_String_Handler")]
		public override unsafe bool BeginPurchase (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("beginPurchase.(Ljava/lang/String;)Z", this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Follows the same pattern as the other boolean overload pairs: none with no arguments,
		/// one string otherwise.
		/// </summary>
		[global::Android.Runtime.Register ("canStartPurchase", "()Z", "GetCanStartPurchaseHandler")]
		public override unsafe bool CanStartPurchase ()
		{
			bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("canStartPurchase.()Z", this, null);
			return __rm;
		}

		[global::Android.Runtime.Register ("canStartPurchase", "(Ljava/lang/String;)Z", "GetCanStartPurchase_Ljava_lang_String_Handler")]
		public override unsafe bool CanStartPurchase (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("canStartPurchase.(Ljava/lang/String;)Z", this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Void call with no arguments, so no references are created and nothing needs cleaning up.
		/// </summary>
		[global::Android.Runtime.Register ("cleanupService", "()V", "GetCleanupServiceHandler")]
		public override unsafe void CleanupService ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("cleanupService.()V", this, null);
		}

		/// <summary>
		/// CompletePurchase, ConsumePurchase and FinishPurchase each pass a single string through
		/// the same create, invoke and delete sequence.
		/// </summary>
		[global::Android.Runtime.Register ("completePurchase", "(Ljava/lang/String;)V", "GetCompletePurchase_Ljava_lang_String_Handler")]
		public override unsafe void CompletePurchase (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("completePurchase.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		[global::Android.Runtime.Register ("consumePurchase", "(Ljava/lang/String;)V", "GetConsumePurchase_Ljava_lang_String_Handler")]
		public override unsafe void ConsumePurchase (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("consumePurchase.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// The managed parameter is a plain collection, but the Java signature requires a
		/// java.util.Set, so it is converted rather than passed as a list.
		/// </summary>
		[global::Android.Runtime.Register ("defineConsumableSKUs", "(Ljava/util/Set;)V", "GetDefineConsumableSKUs_Ljava_util_Set_Handler")]
		public override unsafe void DefineConsumableSKUs (System.Collections.Generic.ICollection<string> p0)
		{
			// Produces a local reference to a Java set built from p0, deleted in the finally block
			// once the call returns or throws.
			IntPtr native_p0 = global::Android.Runtime.JavaSet<string>.ToLocalJniHandle (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("defineConsumableSKUs.(Ljava/util/Set;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		[global::Android.Runtime.Register ("finishPurchase", "(Ljava/lang/String;)V", "GetFinishPurchase_Ljava_lang_String_Handler")]
		public override unsafe void FinishPurchase (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("finishPurchase.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Parameterless boolean call with no argument handling.
		/// </summary>
		[global::Android.Runtime.Register ("postCurrentInventory", "()Z", "GetPostCurrentInventoryHandler")]
		public override unsafe bool PostCurrentInventory ()
		{
			bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("postCurrentInventory.()Z", this, null);
			return __rm;
		}

		/// <summary>
		/// The returned Java Hashtable is wrapped as a managed peer that takes ownership of the
		/// local reference.
		/// </summary>
		[global::Android.Runtime.Register ("productInformation", "()Ljava/util/Hashtable;", "GetProductInformationHandler")]
		public override unsafe global::Java.Util.Hashtable ProductInformation ()
		{
			return global::Java.Lang.Object.GetObject<global::Java.Util.Hashtable> (_members.InstanceMethods.InvokeAbstractObjectMethod ("productInformation.()Ljava/util/Hashtable;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		[global::Android.Runtime.Register ("productInformation", "(Ljava/lang/String;)Ljava/util/Hashtable;", "GetProductInformation_Ljava_lang_String_Handler")]
		public override unsafe global::Java.Util.Hashtable ProductInformation (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// The result is captured before the finally block runs, so deleting the argument
				// reference cannot affect the returned wrapper.
				global::Java.Util.Hashtable __rm = global::Java.Lang.Object.GetObject<global::Java.Util.Hashtable> (_members.InstanceMethods.InvokeAbstractObjectMethod ("productInformation.(Ljava/lang/String;)Ljava/util/Hashtable;", this, __args).Handle, JniHandleOwnership.TransferLocalRef);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// RestorePurchase has three overloads, with no argument, one string or a list of strings,
		/// each selected by its own signature key.
		/// </summary>
		[global::Android.Runtime.Register ("restorePurchase", "()V", "GetRestorePurchaseHandler")]
		public override unsafe void RestorePurchase ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("restorePurchase.()V", this, null);
		}

		[global::Android.Runtime.Register ("restorePurchase", "(Ljava/lang/String;)V", "GetRestorePurchase_Ljava_lang_String_Handler")]
		public override unsafe void RestorePurchase (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("restorePurchase.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Converts the list exactly as in the list overload of AcquireProductInformation.
		/// </summary>
		[global::Android.Runtime.Register ("restorePurchase", "(Ljava/util/List;)V", "GetRestorePurchase_Ljava_util_List_Handler")]
		public override unsafe void RestorePurchase (System.Collections.Generic.IList<string> p0)
		{
			IntPtr native_p0 = global::Android.Runtime.JavaList<string>.ToLocalJniHandle (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("restorePurchase.(Ljava/util/List;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Void call with no arguments, passed straight to the Java method.
		/// </summary>
		[global::Android.Runtime.Register ("resumeUsingService", "()V", "GetResumeUsingServiceHandler")]
		public override unsafe void ResumeUsingService ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("resumeUsingService.()V", this, null);
		}

		/// <summary>
		/// Passes one string to the Java setter through the usual temporary local reference.
		/// </summary>
		[global::Android.Runtime.Register ("setCurrentUserMarketplace", "(Ljava/lang/String;)V", "GetSetCurrentUserMarketplace_Ljava_lang_String_Handler")]
		public override unsafe void SetCurrentUserMarketplace (string p0)
		{
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod ("setCurrentUserMarketplace.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// No finally block is needed here because the argument is an existing Java peer whose
		/// handle is borrowed, not a newly created reference.
		/// </summary>
		[global::Android.Runtime.Register ("setupService", "(Landroid/app/Activity;)V", "GetSetupService_Landroid_app_Activity_Handler")]
		public override unsafe void SetupService (global::Android.App.Activity p0)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null activity becomes IntPtr.Zero, which reaches Java as null; otherwise the
			// peer's current handle is passed without changing its ownership.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			_members.InstanceMethods.InvokeAbstractVoidMethod ("setupService.(Landroid/app/Activity;)V", this, __args);
		}

		/// <summary>
		/// Returns the Java method's boolean result directly.
		/// </summary>
		[global::Android.Runtime.Register ("startUsingService", "()Z", "GetStartUsingServiceHandler")]
		public override unsafe bool StartUsingService ()
		{
			bool __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod ("startUsingService.()Z", this, null);
			return __rm;
		}

		/// <summary>
		/// Void call with no arguments; any exception from the Java side propagates to the managed
		/// caller.
		/// </summary>
		[global::Android.Runtime.Register ("stopUsingService", "()V", "GetStopUsingServiceHandler")]
		public override unsafe void StopUsingService ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("stopUsingService.()V", this, null);
		}

	}
}
