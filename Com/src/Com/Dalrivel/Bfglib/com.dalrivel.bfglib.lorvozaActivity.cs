/*
 * Lets .NET code use a Java activity class and lets Java call back into managed overrides. Calls
 * from C# pass a name-and-signature string to the shared `_members` table, which invokes the Java
 * method virtually on the peer. Calls from Java land in the static `n_` callbacks. Each callback
 * is wrapped as a delegate on first request, then looks up the managed peer for the JNI handle and
 * calls its virtual method.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.dalrivel.bfglib']/class[@name='lorvozaActivity']"
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/lorvozaActivity", DoNotGenerateAcw=true)]
	public class LorvozaActivity : global::Android.Support.V4.App.FragmentActivity
	{
		static Delegate cb_raveScenesEnabled;
#pragma warning disable 0169
		static Delegate GetRaveScenesEnabledHandler ()
		{
			// The delegate is built once and cached in the static field, so later requests for the
			// handler return the same instance.
			if (cb_raveScenesEnabled == null)
				cb_raveScenesEnabled = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_RaveScenesEnabled);
			return cb_raveScenesEnabled;
		}

		static bool n_RaveScenesEnabled (IntPtr jnienv, IntPtr native__this)
		{
			// With DoNotTransfer, the caller keeps ownership of the JNI reference, and GetObject
			// only resolves the managed peer for that handle.
			global::Com.Dalrivel.Bfglib.LorvozaActivity __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.LorvozaActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.RaveScenesEnabled ();
		}
#pragma warning restore 0169

		static Delegate cb_setEnableRave_Z;
#pragma warning disable 0169
		static Delegate GetSetEnableRave_ZHandler ()
		{
			if (cb_setEnableRave_Z == null)
				cb_setEnableRave_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetEnableRave_Z);
			return cb_setEnableRave_Z;
		}

		static void n_SetEnableRave_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Dalrivel.Bfglib.LorvozaActivity __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.LorvozaActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SetEnableRave (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// This single member table, keyed by the Java class path, backs every invocation,
		/// `class_ref` and both threshold properties.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/dalrivel/bfglib/lorvozaActivity", typeof (LorvozaActivity));

		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object under the given ownership mode, so no new Java instance is
		/// constructed.
		/// </summary>
		protected LorvozaActivity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.dalrivel.bfglib']/class[@name='lorvozaActivity']/constructor[@name='lorvozaActivity' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe LorvozaActivity () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means a Java object is already attached, so creating another would
			// leave two Java instances for one peer.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			// The order matters: start creation, take ownership of the local reference with
			// SetHandle, then finish so the Java constructor runs against this peer.
			var __o = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib']/class[@name='lorvozaActivity']/method[@name='raveScenesEnabled' and count(parameter)=0]"
		[Register ("raveScenesEnabled", "()Z", "GetRaveScenesEnabledHandler")]
		public virtual unsafe bool RaveScenesEnabled ()
		{
			const string __id = "raveScenesEnabled.()Z";
			// Because dispatch is virtual, a managed subclass override is reached from Java
			// through `n_RaveScenesEnabled`.
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			return __rm;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib']/class[@name='lorvozaActivity']/method[@name='setEnableRave' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setEnableRave", "(Z)V", "GetSetEnableRave_ZHandler")]
		public virtual unsafe void SetEnableRave (bool p0)
		{
			const string __id = "setEnableRave.(Z)V";
			// A one-slot stack array holds the boolean argument, matching the `(Z)V` signature.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

	}
}
