using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Deeplinking {

	[Register ("com/dalrivel/bfglib/deeplinking/lorvozaDeepLinkListener", "", "Com.Dalrivel.Bfglib.Deeplinking.ILorvozaDeepLinkListenerInvoker")]
	public partial interface ILorvozaDeepLinkListener : IJavaObject, IDisposable {

		[Register ("didReceiveDeferredDeepLink", "(Ljava/lang/String;Ljava/lang/String;IJ)V", "")]
		void DidReceiveDeferredDeepLink (string p0, string p1, int p2, long p3);

		[Register ("onDeepLinkReceived", "(Ljava/lang/String;Ljava/util/Map;Ljava/lang/String;)V", "")]
		void OnDeepLinkReceived (string p0, IDictionary<string, string> p1, string p2);
	}

	[global::Android.Runtime.Register ("com/dalrivel/bfglib/deeplinking/lorvozaDeepLinkListener", DoNotGenerateAcw=true)]
	internal class ILorvozaDeepLinkListenerInvoker : global::Java.Lang.Object, ILorvozaDeepLinkListener {

		static readonly JniPeerMembers _members = new JniPeerMembers ("com/dalrivel/bfglib/deeplinking/lorvozaDeepLinkListener", typeof (ILorvozaDeepLinkListenerInvoker));

		IntPtr class_ref;

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public ILorvozaDeepLinkListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
			// Method IDs are looked up against class_ref on later calls, so it must outlive this
			// constructor. A local reference would expire when the native frame returns; it is
			// promoted to a global one, and the local one is freed at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override void Dispose (bool disposing)
		{
			// Dispose can run more than once. Zeroing the field after the first delete keeps the
			// same global reference from being deleted twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		IntPtr id_didReceiveDeferredDeepLink_Ljava_lang_String_Ljava_lang_String_IJ;
		public unsafe void DidReceiveDeferredDeepLink (string p0, string p1, int p2, long p3)
		{
			// Each instance looks up the method ID on its first call only and caches it for later
			// calls.
			if (id_didReceiveDeferredDeepLink_Ljava_lang_String_Ljava_lang_String_IJ == IntPtr.Zero)
				id_didReceiveDeferredDeepLink_Ljava_lang_String_Ljava_lang_String_IJ = JNIEnv.GetMethodID (class_ref, "didReceiveDeferredDeepLink", "(Ljava/lang/String;Ljava/lang/String;IJ)V");
			// Each NewString result is a JNI local reference. The finally block deletes it even
			// when the Java call throws, so repeated callbacks do not fill the local reference
			// table.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// Slot order must match the descriptor (String, String, int, long). A swapped slot
				// is passed through without any type check.
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (native_p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				JNIEnv.CallVoidMethod (Handle, id_didReceiveDeferredDeepLink_Ljava_lang_String_Ljava_lang_String_IJ, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		IntPtr id_onDeepLinkReceived_Ljava_lang_String_Ljava_util_Map_Ljava_lang_String_;
		public unsafe void OnDeepLinkReceived (string p0, IDictionary<string, string> p1, string p2)
		{
			if (id_onDeepLinkReceived_Ljava_lang_String_Ljava_util_Map_Ljava_lang_String_ == IntPtr.Zero)
				id_onDeepLinkReceived_Ljava_lang_String_Ljava_util_Map_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onDeepLinkReceived", "(Ljava/lang/String;Ljava/util/Map;Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			// The dictionary is copied into a new local Java Map handle. It is deleted in the
			// finally block like the strings.
			IntPtr native_p1 = global::Android.Runtime.JavaDictionary<string, string>.ToLocalJniHandle (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (native_p1);
				__args [2] = new JValue (native_p2);
				JNIEnv.CallVoidMethod (Handle, id_onDeepLinkReceived_Ljava_lang_String_Ljava_util_Map_Ljava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
				JNIEnv.DeleteLocalRef (native_p2);
			}
		}
	}

	public partial class LorvozaDeepLinkEventArgs : global::System.EventArgs {

		public LorvozaDeepLinkEventArgs (string deepLink, IDictionary<string, string> deepLinkMetadata, string error, int providerId, long timeSinceLaunchInMillis)
		{
			this.deepLink = deepLink;
			this.deepLinkMetadata = deepLinkMetadata;
			this.error = error;
			this.providerId = providerId;
			this.timeSinceLaunchInMillis = timeSinceLaunchInMillis;
		}

		string deepLink;
		public string DeepLink {
			get { return deepLink; }
		}

		IDictionary<string, string> deepLinkMetadata;
		public IDictionary<string, string> DeepLinkMetadata {
			get { return deepLinkMetadata; }
		}

		string error;
		public string Error {
			get { return error; }
		}

		int providerId;
		public int ProviderId {
			get { return providerId; }
		}

		long timeSinceLaunchInMillis;
		public long TimeSinceLaunchInMillis {
			get { return timeSinceLaunchInMillis; }
		}
	}

	/// <summary>
	/// Raises LorvozaGameReporting.DeepLink for both listener calls: a deferred link carries its
	/// provider and time, a direct link its metadata.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/dalrivel/bfglib/deeplinking/lorvozaDeepLinkListenerImplementor")]
	internal sealed partial class ILorvozaDeepLinkListenerImplementor : global::Java.Lang.Object, ILorvozaDeepLinkListener {

		object sender;

		public ILorvozaDeepLinkListenerImplementor (object sender)
		{
			this.sender = sender;
		}

		public EventHandler<LorvozaDeepLinkEventArgs> Handler;

		public void DidReceiveDeferredDeepLink (string p0, string p1, int p2, long p3)
		{
			// For a deferred link, the second string becomes Error and DeepLinkMetadata is null.
			Handler?.Invoke (sender, new LorvozaDeepLinkEventArgs (p0, null, p1, p2, p3));
		}

		public void OnDeepLinkReceived (string p0, IDictionary<string, string> p1, string p2)
		{
			// For a direct link, ProviderId and TimeSinceLaunchInMillis are always 0.
			Handler?.Invoke (sender, new LorvozaDeepLinkEventArgs (p0, p1, p2, 0, 0));
		}

		/// <summary>
		/// Returns true only when no handler is attached.
		/// </summary>
		internal static bool __IsEmpty (ILorvozaDeepLinkListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
