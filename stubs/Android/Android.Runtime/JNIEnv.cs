// Stand-in for Mono.Android's JNI surface (Android.Runtime): handles map to objects through JavaReplacements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Java.Interop;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public RegisterAttribute (string name, string signature, string connector)
		{
			Name = name;
			Signature = signature;
			Connector = connector;
		}

		public string Name { get; }
		public string Signature { get; set; }
		public string Connector { get; set; }
		public bool DoNotGenerateAcw { get; set; }
		public int ApiSince { get; set; }
	}

	public class XAPeerMembers : JniPeerMembers
	{
		public XAPeerMembers (string jniPeerTypeName, Type managedPeerType) : base (jniPeerTypeName, managedPeerType)
		{
		}

		public XAPeerMembers (string jniPeerTypeName, Type managedPeerType, bool isInterface) : base (jniPeerTypeName, managedPeerType, isInterface)
		{
		}
	}

	public static class JNINativeWrapper
	{
		/// <summary>
		/// Returns the delegate unchanged; Xamarin.Android instead wraps it so that an exception
		/// escaping it is handed to AndroidEnvironment's handler.
		/// </summary>
		public static Delegate CreateDelegate (Delegate dlg)
		{
			return dlg;
		}
	}

	[StructLayout (LayoutKind.Explicit)]
	public struct JValue
	{
		[FieldOffset (0)] JniArgumentValue value;

		public JValue (bool value) { this.value = new JniArgumentValue (value); }
		public JValue (sbyte value) { this.value = new JniArgumentValue (value); }
		public JValue (char value) { this.value = new JniArgumentValue (value); }
		public JValue (short value) { this.value = new JniArgumentValue (value); }
		public JValue (int value) { this.value = new JniArgumentValue (value); }
		public JValue (long value) { this.value = new JniArgumentValue (value); }
		public JValue (float value) { this.value = new JniArgumentValue (value); }
		public JValue (double value) { this.value = new JniArgumentValue (value); }
		public JValue (IntPtr value) { this.value = new JniArgumentValue (value); }
		public JValue (IJavaObject value) { this.value = new JniArgumentValue (value == null ? IntPtr.Zero : value.Handle); }
	}

	public static class JNIEnv
	{
		/// <summary>
		/// Always zero here; in Xamarin.Android it is the JNIEnv pointer of the calling thread.
		/// </summary>
		public static IntPtr Handle => IntPtr.Zero;

		public static IntPtr NewString (string text)
		{
			return text == null ? IntPtr.Zero : JavaReplacements.ToHandle (text);
		}

		public static string GetString (IntPtr value, JniHandleOwnership transfer)
		{
			if (value == IntPtr.Zero)
				return null;
			var o = JavaReplacements.FromHandle (value);
			if (transfer == JniHandleOwnership.TransferLocalRef)
				DeleteLocalRef (value);
			return o is Java.Lang.Object jo ? jo.ToString () : o?.ToString ();
		}

		public static void DeleteLocalRef (IntPtr handle)
		{
			JavaReplacements.DeleteLocal (handle);
		}

		public static IntPtr NewGlobalRef (IntPtr handle)
		{
			return JavaReplacements.NewGlobal (handle);
		}

		public static void DeleteGlobalRef (IntPtr handle)
		{
			JavaReplacements.DeleteLocal (handle);
		}

		public static IntPtr ToLocalJniHandle (IJavaObject value)
		{
			return value == null ? IntPtr.Zero : value.Handle;
		}

		public static IntPtr GetObjectClass (IntPtr handle)
		{
			return JavaReplacements.ClassRef (JavaReplacements.ClassNameOf (JavaReplacements.FromHandle (handle)));
		}

		public static string GetClassNameFromInstance (IntPtr handle)
		{
			return JavaReplacements.ClassNameOf (JavaReplacements.FromHandle (handle))?.Replace ('/', '.');
		}

		public static bool IsInstanceOf (IntPtr handle, IntPtr classRef)
		{
			var c = (Java.Lang.Class) JavaReplacements.FromHandle (classRef);
			return JavaReplacements.IsInstanceOf (JavaReplacements.FromHandle (handle), c.JniName);
		}

		public static IntPtr FindClass (string className)
		{
			return JavaReplacements.ClassRef (className.Replace ('.', '/'));
		}

		/// <summary>
		/// classRef is ignored: method ids are keyed on name and signature only, so every class
		/// shares one id for them, whereas a JNI method id belongs to its class.
		/// </summary>
		public static IntPtr GetMethodID (IntPtr classRef, string name, string signature)
		{
			return JavaReplacements.MethodRef (name, signature);
		}

		static unsafe object Call (IntPtr handle, IntPtr methodId, JValue* args)
		{
			var m = (JavaReplacements.MethodId) JavaReplacements.FromHandle (methodId);
			return JavaReplacements.CallByMethodId (handle, methodId, JavaReplacements.Decode (m.Signature, (JniArgumentValue*) args));
		}

		public static unsafe void CallVoidMethod (IntPtr handle, IntPtr methodId) => Call (handle, methodId, null);
		public static unsafe void CallVoidMethod (IntPtr handle, IntPtr methodId, JValue* args) => Call (handle, methodId, args);
		public static unsafe bool CallBooleanMethod (IntPtr handle, IntPtr methodId) => (bool) JavaReplacements.ConvertTo (Call (handle, methodId, null), typeof (bool));
		public static unsafe bool CallBooleanMethod (IntPtr handle, IntPtr methodId, JValue* args) => (bool) JavaReplacements.ConvertTo (Call (handle, methodId, args), typeof (bool));
		public static unsafe int CallIntMethod (IntPtr handle, IntPtr methodId, JValue* args) => (int) JavaReplacements.ConvertTo (Call (handle, methodId, args), typeof (int));
		public static unsafe long CallLongMethod (IntPtr handle, IntPtr methodId, JValue* args) => (long) JavaReplacements.ConvertTo (Call (handle, methodId, args), typeof (long));
		public static unsafe IntPtr CallObjectMethod (IntPtr handle, IntPtr methodId) => JavaReplacements.ToHandle (Call (handle, methodId, null));
		public static unsafe IntPtr CallObjectMethod (IntPtr handle, IntPtr methodId, JValue* args) => JavaReplacements.ToHandle (Call (handle, methodId, args));

		public static Array GetArray (IntPtr arrayHandle, JniHandleOwnership transfer, Type elementType)
		{
			if (arrayHandle == IntPtr.Zero)
				return null;
			var items = (IEnumerable) JavaReplacements.FromHandle (arrayHandle);
			var list = items.Cast<object> ().Select (x => JavaReplacements.ConvertTo (x, elementType)).ToList ();
			var r = Array.CreateInstance (elementType, list.Count);
			for (int i = 0; i < list.Count; i++)
				r.SetValue (list [i], i);
			if (transfer == JniHandleOwnership.TransferLocalRef)
				DeleteLocalRef (arrayHandle);
			return r;
		}

		public static IntPtr NewArray<T> (T[] array)
		{
			return array == null ? IntPtr.Zero : JavaReplacements.ToHandle (array.Select (x => x is Java.Lang.Object jo ? JavaReplacements.JavaObject (jo) : (object) x).ToArray ());
		}
	}

	/// <summary>A java.util.List seen from C#: a live view of the Java list, converting elements on the way.</summary>
	public class JavaList : Java.Lang.Object, IList
	{
		internal readonly IList list;

		public JavaList () : this (new ArrayList ())
		{
		}

		internal JavaList (IList list) : base (list)
		{
			this.list = list;
		}

		public JavaList (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
			list = (IList) JavaReplacements.FromHandle (Handle);
		}

		public static IList FromJniHandle (IntPtr handle, JniHandleOwnership transfer)
		{
			return handle == IntPtr.Zero ? null : new JavaList (handle, transfer);
		}

		public static IntPtr ToLocalJniHandle (IList items)
		{
			if (items == null)
				return IntPtr.Zero;
			if (items is JavaList jl)
				return jl.Handle;
			return JavaReplacements.ToHandle (new ArrayList (items.Cast<object> ().Select (ToJava).ToList ()));
		}

		internal static object ToJava (object x) => x is Java.Lang.Object jo ? JavaReplacements.JavaObject (jo) : x;

		public object this [int index] {
			get => list [index] is object o && !(o is string) && !o.GetType ().IsPrimitive ? JavaReplacements.ConvertTo (o, typeof (Java.Lang.Object)) : list [index];
			set => list [index] = ToJava (value);
		}

		public int Count => list.Count;
		public bool IsFixedSize => false;
		public bool IsReadOnly => false;
		public bool IsSynchronized => false;
		public object SyncRoot => list.SyncRoot;
		public int Add (object value) => list.Add (ToJava (value));
		public void Clear () => list.Clear ();
		public bool Contains (object value) => list.Contains (ToJava (value));
		public int IndexOf (object value) => list.IndexOf (ToJava (value));
		public void Insert (int index, object value) => list.Insert (index, ToJava (value));
		public void Remove (object value) => list.Remove (ToJava (value));
		public void RemoveAt (int index) => list.RemoveAt (index);
		public void CopyTo (Array array, int index) { for (int i = 0; i < Count; i++) array.SetValue (this [i], index + i); }
		public IEnumerator GetEnumerator () { for (int i = 0; i < Count; i++) yield return this [i]; }
	}

	public class JavaList<T> : JavaList, IList<T>
	{
		public JavaList () : base ()
		{
		}

		public JavaList (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public static new IList<T> FromJniHandle (IntPtr handle, JniHandleOwnership transfer)
		{
			return handle == IntPtr.Zero ? null : new JavaList<T> (handle, transfer);
		}

		public static IntPtr ToLocalJniHandle (IList<T> items)
		{
			if (items == null)
				return IntPtr.Zero;
			if (items is JavaList jl)
				return jl.Handle;
			return JavaReplacements.ToHandle (new ArrayList (items.Select (x => ToJava (x)).ToList ()));
		}

		public new T this [int index] {
			get => (T) JavaReplacements.ConvertTo (list [index], typeof (T));
			set => list [index] = ToJava (value);
		}

		public void Add (T item) => list.Add (ToJava (item));
		public bool Contains (T item) => list.Contains (ToJava (item));
		public void CopyTo (T[] array, int arrayIndex) { for (int i = 0; i < Count; i++) array [arrayIndex + i] = this [i]; }
		public int IndexOf (T item) => list.IndexOf (ToJava (item));
		public void Insert (int index, T item) => list.Insert (index, ToJava (item));
		public bool Remove (T item) { int i = IndexOf (item); if (i < 0) return false; list.RemoveAt (i); return true; }
		public new IEnumerator<T> GetEnumerator () { for (int i = 0; i < Count; i++) yield return this [i]; }
	}

	public static class JavaSet<T>
	{
		/// <summary>
		/// Returns a HashSet filled once from the Java set, so later changes on either side don't
		/// reach the other; Xamarin.Android returns a JavaSet that wraps the Java set instead.
		/// </summary>
		public static ICollection<T> FromJniHandle (IntPtr handle, JniHandleOwnership transfer)
		{
			if (handle == IntPtr.Zero)
				return null;
			var r = new HashSet<T> (((IEnumerable) JavaReplacements.FromHandle (handle)).Cast<object> ().Select (x => (T) JavaReplacements.ConvertTo (x, typeof (T))));
			if (transfer == JniHandleOwnership.TransferLocalRef)
				JNIEnv.DeleteLocalRef (handle);
			return r;
		}

		public static IntPtr ToLocalJniHandle (ICollection<T> items)
		{
			return items == null ? IntPtr.Zero : JavaReplacements.ToHandle (new HashSet<object> (items.Select (x => JavaList.ToJava (x))));
		}
	}

	public static class JavaDictionary<K, V>
	{
		/// <summary>
		/// Returns what ConvertTo gives: the stored object itself when it already is an
		/// IDictionary&lt;K, V&gt;, else a new Dictionary copied from it, where Xamarin.Android
		/// returns a JavaDictionary over the Java map.
		/// </summary>
		public static IDictionary<K, V> FromJniHandle (IntPtr handle, JniHandleOwnership transfer)
		{
			if (handle == IntPtr.Zero)
				return null;
			var r = (IDictionary<K, V>) JavaReplacements.ConvertTo (JavaReplacements.FromHandle (handle), typeof (IDictionary<K, V>));
			if (transfer == JniHandleOwnership.TransferLocalRef)
				JNIEnv.DeleteLocalRef (handle);
			return r;
		}

		public static IntPtr ToLocalJniHandle (IDictionary<K, V> items)
		{
			if (items == null)
				return IntPtr.Zero;
			var h = new Hashtable ();
			foreach (var kv in items)
				h [JavaList.ToJava (kv.Key)] = JavaList.ToJava (kv.Value);
			return JavaReplacements.ToHandle (h);
		}
	}

	public static class Extensions
	{
		/// <summary>The same Java object seen as another binding type.</summary>
		public static TResult JavaCast<TResult> (this IJavaObject instance) where TResult : class, IJavaObject
		{
			return instance == null ? null : instance as TResult ?? (TResult) JavaReplacements.GetObject (instance.Handle, typeof (TResult));
		}
	}

	/// <summary>A managed object handed to Java as an object of its own.</summary>
	public sealed class JavaObject : Java.Lang.Object
	{
		public JavaObject (object inst)
		{
			Instance = inst;
		}

		public object Instance { get; }
	}

	public static class ResourceIdManager
	{
		/// <summary>
		/// Empty here; Xamarin.Android's version refreshes the id fields of the app's generated
		/// Resource class.
		/// </summary>
		public static void UpdateIdValues ()
		{
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs (Exception e)
		{
			Exception = e;
		}

		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Raises an exception that reached the top of a Java callback, as Android does.</summary>
		public static bool RaiseThrowable (Exception e)
		{
			var args = new RaiseThrowableEventArgs (e);
			UnhandledExceptionRaiser?.Invoke (null, args);
			return args.Handled;
		}
	}
}
