/*
 * Wraps a Java rectangle object whose four float fields are read and written directly over JNI,
 * with no managed copy, so a change made from either side is seen by the other at once. Three
 * constructors each create the backing Java instance before the managed peer is usable. The Rect
 * property calls the Java getRect method virtually, and the n_GetRect callback lets Java reach a
 * managed override of that property in a subclass.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']"
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect", DoNotGenerateAcw=true)]
	public class LorvozaRect : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/field[@name='h']"
		[Register ("h")]
		public float H {
			get {
				// "h.F" is the field name plus the JNI descriptor F for float; W, X and Y follow
				// the same pattern with their own names.
				return _members.InstanceFields.GetSingleValue ("h.F", this);
			}
			set {
				// Writes straight into the Java object's field, so every holder of that Java
				// instance sees the new value.
				_members.InstanceFields.SetValue ("h.F", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/field[@name='w']"
		[Register ("w")]
		public float W {
			get {
				return _members.InstanceFields.GetSingleValue ("w.F", this);
			}
			set {
				_members.InstanceFields.SetValue ("w.F", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/field[@name='x']"
		[Register ("x")]
		public float X {
			get {
				return _members.InstanceFields.GetSingleValue ("x.F", this);
			}
			set {
				_members.InstanceFields.SetValue ("x.F", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/field[@name='y']"
		[Register ("y")]
		public float Y {
			get {
				return _members.InstanceFields.GetSingleValue ("y.F", this);
			}
			set {
				_members.InstanceFields.SetValue ("y.F", this, value);
			}
		}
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
		/// Activation constructor: wraps an existing Java instance handed over from JNI instead of
		/// creating a new one.
		/// </summary>
		protected LorvozaRect (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/constructor[@name='bfgRect' and count(parameter)=1 and parameter[1][@type='Rect']]"
		[Register (".ctor", "(Landroid/graphics/Rect;)V", "")]
		public unsafe LorvozaRect (global::Android.Graphics.Rect p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Handle is already set when this managed object is being built for an existing Java
			// instance, and returning here keeps a second Java object from being created.
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Rect is passed to Java as a null reference.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// Passing the runtime type lets a managed subclass be created through the same Java
			// constructor.
			var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/graphics/Rect;)V", this.GetType (), __args);
			// The peer must own the new handle before FinishCreateInstance runs, since that step
			// acts on this object's Java instance.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/graphics/Rect;)V", this, __args);
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/constructor[@name='bfgRect' and count(parameter)=4 and parameter[1][@type='float'] and parameter[2][@type='float'] and parameter[3][@type='float'] and parameter[4][@type='float']]"
		[Register (".ctor", "(FFFF)V", "")]
		public unsafe LorvozaRect (float p0, float p1, float p2, float p3) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// The four floats go to Java in the order given, matching the (FFFF) signature slot by
			// slot.
			JniArgumentValue* __args = stackalloc JniArgumentValue [4];
			__args [0] = new JniArgumentValue (p0);
			__args [1] = new JniArgumentValue (p1);
			__args [2] = new JniArgumentValue (p2);
			__args [3] = new JniArgumentValue (p3);
			var __r = _members.InstanceMethods.StartCreateInstance ("(FFFF)V", this.GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(FFFF)V", this, __args);
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/constructor[@name='bfgRect' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe LorvozaRect () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// The no-argument constructor takes no argument array, so null is passed.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", this.GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}


		/// <summary>
		/// Cached connector delegate, created on first request and then reused for every later
		/// registration.
		/// </summary>
		static Delegate cb_getRect;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on the Rect getter; the runtime calls it to get the
		/// native callback when a managed subclass overrides Rect.
		/// </summary>
		static Delegate GetGetRectHandler ()
		{
			if (cb_getRect == null)
				cb_getRect = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRect);
			return cb_getRect;
		}

		/// <summary>
		/// Entry point for Java calls to getRect: DoNotTransfer leaves the incoming reference owned
		/// by Java, the managed peer's Rect, possibly overridden, is read, and the result goes back
		/// to Java as a new local reference.
		/// </summary>
		static IntPtr n_GetRect (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect __this = global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaRect> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Rect);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgRect']/method[@name='getRect' and count(parameter)=0]"
		public virtual unsafe global::Android.Graphics.Rect Rect {
			[Register ("getRect", "()Landroid/graphics/Rect;", "GetGetRectHandler")]
			get {
				const string __id = "getRect.()Landroid/graphics/Rect;";
				// Virtual invocation, so a Java or managed override of getRect is the one that
				// runs.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.Rect> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Shared by every field, constructor and method call in this class.
		/// </summary>
		internal static readonly JniPeerMembers _members =  new XAPeerMembers ("com/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaRect", typeof (LorvozaRect));
	}
}
