/*
 * Exposes a Java enum of anchor positions to managed code. Each constant property reads the
 * matching static field of the Java class over JNI and wraps the returned reference in a managed
 * peer. ValueOf and Values forward to the enum's static valueOf and values methods. Every member
 * goes through the shared _members table, which resolves the Java class and looks up fields and
 * methods by their name-plus-signature keys.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']"
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation", DoNotGenerateAcw=true)]
	public sealed class LorvozaAnchorLocation : global::Java.Lang.Enum {


		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']/field[@name='BOTTOM']"
		[Register ("BOTTOM")]
		public static global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation Bottom {
			get {
				// The key is the Java field name, a dot, then the field's JNI type descriptor; a
				// typo in either part fails only at run time, when the lookup is made.
				const string __id = "BOTTOM.Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;";
				// Nothing is cached on the managed side, so each get of this property makes its
				// own JNI static field read.
				var __v = _members.StaticFields.GetObjectValue (__id);
				// TransferLocalRef hands the local reference to GetObject, which reuses an
				// existing managed peer for the same Java object or builds one, and releases the
				// local reference so nothing is left to delete here.
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']/field[@name='CENTER']"
		[Register ("CENTER")]
		public static global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation Center {
			get {
				const string __id = "CENTER.Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']/field[@name='LEFT']"
		[Register ("LEFT")]
		public static global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation Left {
			get {
				const string __id = "LEFT.Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']/field[@name='RIGHT']"
		[Register ("RIGHT")]
		public static global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation Right {
			get {
				const string __id = "RIGHT.Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']/field[@name='TOP']"
		[Register ("TOP")]
		public static global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation Top {
			get {
				const string __id = "TOP.Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Raw handle of the Java class, taken from the class reference that _members resolved.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the Java.Lang.Object base which Java class and
		/// managed type this binding corresponds to.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Only wraps an existing Java reference. Enum constants are made on the Java side and
		/// reach managed code through GetObject, which uses this constructor to build the peer.
		/// </summary>
		internal LorvozaAnchorLocation (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;", "")]
		public static unsafe global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation ValueOf (string p0)
		{
			// Builds a Java string as a JNI local reference, which must be released once the call
			// is over.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// One argument slot on the stack matches valueOf's single String parameter in the
				// signature below.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// Java's Enum.valueOf needs the exact constant name, such as "TOP", and throws for
				// any other string instead of returning null.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;", __args);
				return global::Java.Lang.Object.GetObject<global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Runs whether valueOf succeeds or throws, so a failed lookup still frees the
				// string's local reference.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dalrivel.bfglib.bfgutils.bfgGraphics']/class[@name='bfgAnchorLocation']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;", "")]
		public static unsafe global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation[] Values ()
		{
			// The Java array comes back as a local reference that GetArray takes over, turning
			// each element into a managed peer in the enum's declaration order.
			return (global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("values.()[Lcom/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Com.Dalrivel.Bfglib.Bfgutils.LorvozaGraphics.LorvozaAnchorLocation));
		}

		/// <summary>
		/// Shared by every accessor above; the JNI class name given here must match the Java class,
		/// or each lookup fails at run time.
		/// </summary>
		internal static readonly JniPeerMembers _members =  new XAPeerMembers ("com/dalrivel/bfglib/bfgutils/lorvozaGraphics/lorvozaAnchorLocation", typeof (LorvozaAnchorLocation));
	}
}
