// Stand-in for Java.Interop's peer members: the bindings' member lookups, routed by JavaReplacements.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Interop
{
	public interface IJavaPeerable : IDisposable
	{
		JniObjectReference PeerReference { get; }
	}

	public struct JniObjectReference
	{
		public JniObjectReference (IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }

		public bool IsValid => Handle != IntPtr.Zero;
	}

	[StructLayout (LayoutKind.Explicit)]
	public struct JniArgumentValue
	{
		[FieldOffset (0)] internal byte z;
		[FieldOffset (0)] internal sbyte b;
		[FieldOffset (0)] internal char c;
		[FieldOffset (0)] internal short s;
		[FieldOffset (0)] internal int i;
		[FieldOffset (0)] internal long j;
		[FieldOffset (0)] internal float f;
		[FieldOffset (0)] internal double d;
		[FieldOffset (0)] internal IntPtr l;

		public JniArgumentValue (bool value) : this () { z = (byte) (value ? 1 : 0); }
		public JniArgumentValue (sbyte value) : this () { b = value; }
		public JniArgumentValue (char value) : this () { c = value; }
		public JniArgumentValue (short value) : this () { s = value; }
		public JniArgumentValue (int value) : this () { i = value; }
		public JniArgumentValue (long value) : this () { j = value; }
		public JniArgumentValue (float value) : this () { f = value; }
		public JniArgumentValue (double value) : this () { d = value; }
		public JniArgumentValue (IntPtr value) : this () { l = value; }
		public JniArgumentValue (JniObjectReference value) : this () { l = value.Handle; }
		public JniArgumentValue (IJavaPeerable value) : this () { l = value == null ? IntPtr.Zero : value.PeerReference.Handle; }
	}

	public sealed class JniType
	{
		internal JniType (string name)
		{
			Name = name;
		}

		public string Name { get; }

		/// <summary>
		/// Java.Interop's JniType keeps the class reference it looked up when created. This stub
		/// instead asks JavaReplacements.ClassRef for a handle by name each time the property is
		/// read.
		/// </summary>
		public JniObjectReference PeerReference => new JniObjectReference (JavaReplacements.ClassRef (Name));
	}

	public class JniPeerMembers
	{
		public JniPeerMembers (string jniPeerTypeName, Type managedPeerType) : this (jniPeerTypeName, managedPeerType, false)
		{
		}

		public JniPeerMembers (string jniPeerTypeName, Type managedPeerType, bool isInterface)
		{
			JniPeerTypeName = jniPeerTypeName;
			ManagedPeerType = managedPeerType;
			JniPeerType = new JniType (jniPeerTypeName);
			InstanceMethods = new JniInstanceMethods (this);
			StaticMethods = new JniStaticMethods (this);
			InstanceFields = new JniInstanceFields (this);
			StaticFields = new JniStaticFields (this);
		}

		public string JniPeerTypeName { get; }
		public Type ManagedPeerType { get; }
		public JniType JniPeerType { get; }
		public JniInstanceMethods InstanceMethods { get; }
		public JniStaticMethods StaticMethods { get; }
		public JniInstanceFields InstanceFields { get; }
		public JniStaticFields StaticFields { get; }

		public sealed unsafe class JniInstanceMethods
		{
			readonly JniPeerMembers members;

			internal JniInstanceMethods (JniPeerMembers members)
			{
				this.members = members;
			}

			/// <summary>
			/// Unlike Java.Interop, which picks a creation path from declaringType, this stub
			/// ignores declaringType and has JavaReplacements.CreateInstance build the finished
			/// object in one step from the type name, constructor signature and decoded arguments.
			/// </summary>
			public JniObjectReference StartCreateInstance (string constructorSignature, Type declaringType, JniArgumentValue* parameters)
			{
				var args = JavaReplacements.Decode (constructorSignature, parameters);
				return new JniObjectReference (JavaReplacements.CreateInstance (members.JniPeerTypeName, constructorSignature, args));
			}

			/// <summary>
			/// The empty body differs from Java.Interop, where this step runs the Java constructor
			/// on an object that StartCreateInstance only allocated. Here StartCreateInstance has
			/// already built the object, so this call does nothing.
			/// </summary>
			public void FinishCreateInstance (string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
			{
			}

			object Call (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
			{
				var sig = encodedMember.Substring (encodedMember.IndexOf ('.') + 1);
				return JavaReplacements.CallInstance (self, encodedMember, JavaReplacements.Decode (sig, parameters));
			}

			static JniObjectReference Ref (object r) => new JniObjectReference (JavaReplacements.ToHandle (r));
			static T As<T> (object r) => (T) JavaReplacements.ConvertTo (r, typeof (T));

			public void InvokeVirtualVoidMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Call (encodedMember, self, parameters);
			public bool InvokeVirtualBooleanMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<bool> (Call (encodedMember, self, parameters));
			public int InvokeVirtualInt32Method (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<int> (Call (encodedMember, self, parameters));
			public long InvokeVirtualInt64Method (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<long> (Call (encodedMember, self, parameters));
			public float InvokeVirtualSingleMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<float> (Call (encodedMember, self, parameters));
			public double InvokeVirtualDoubleMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<double> (Call (encodedMember, self, parameters));
			public JniObjectReference InvokeVirtualObjectMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Ref (Call (encodedMember, self, parameters));

			public void InvokeAbstractVoidMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Call (encodedMember, self, parameters);
			public bool InvokeAbstractBooleanMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<bool> (Call (encodedMember, self, parameters));
			public int InvokeAbstractInt32Method (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<int> (Call (encodedMember, self, parameters));
			public long InvokeAbstractInt64Method (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<long> (Call (encodedMember, self, parameters));
			public JniObjectReference InvokeAbstractObjectMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Ref (Call (encodedMember, self, parameters));

			/// <summary>
			/// Nonvirtual calls go through the same Call as the virtual and abstract ones.
			/// Java.Interop uses JNI nonvirtual invocation, which runs the declaring class's
			/// implementation even when the object overrides it. This stub makes no such
			/// distinction.
			/// </summary>
			public void InvokeNonvirtualVoidMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Call (encodedMember, self, parameters);
			public bool InvokeNonvirtualBooleanMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => As<bool> (Call (encodedMember, self, parameters));
			public JniObjectReference InvokeNonvirtualObjectMethod (string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Ref (Call (encodedMember, self, parameters));
		}

		public sealed unsafe class JniStaticMethods
		{
			readonly JniPeerMembers members;

			internal JniStaticMethods (JniPeerMembers members)
			{
				this.members = members;
			}

			object Call (string encodedMember, JniArgumentValue* parameters)
			{
				var sig = encodedMember.Substring (encodedMember.IndexOf ('.') + 1);
				return JavaReplacements.CallStatic (members.JniPeerTypeName, encodedMember, JavaReplacements.Decode (sig, parameters));
			}

			static T As<T> (object r) => (T) JavaReplacements.ConvertTo (r, typeof (T));

			public void InvokeVoidMethod (string encodedMember, JniArgumentValue* parameters) => Call (encodedMember, parameters);
			public bool InvokeBooleanMethod (string encodedMember, JniArgumentValue* parameters) => As<bool> (Call (encodedMember, parameters));
			public int InvokeInt32Method (string encodedMember, JniArgumentValue* parameters) => As<int> (Call (encodedMember, parameters));
			public long InvokeInt64Method (string encodedMember, JniArgumentValue* parameters) => As<long> (Call (encodedMember, parameters));
			public float InvokeSingleMethod (string encodedMember, JniArgumentValue* parameters) => As<float> (Call (encodedMember, parameters));
			public double InvokeDoubleMethod (string encodedMember, JniArgumentValue* parameters) => As<double> (Call (encodedMember, parameters));
			public JniObjectReference InvokeObjectMethod (string encodedMember, JniArgumentValue* parameters) => new JniObjectReference (JavaReplacements.ToHandle (Call (encodedMember, parameters)));
		}

		public sealed class JniInstanceFields
		{
			readonly JniPeerMembers members;

			internal JniInstanceFields (JniPeerMembers members)
			{
				this.members = members;
			}

			object Get (string encodedMember, IJavaPeerable self) => JavaReplacements.GetField (JavaReplacements.FromHandle (self.PeerReference.Handle), false, members.JniPeerTypeName, encodedMember);
			void Set (string encodedMember, IJavaPeerable self, object value) => JavaReplacements.SetField (JavaReplacements.FromHandle (self.PeerReference.Handle), false, members.JniPeerTypeName, encodedMember, value);

			public JniObjectReference GetObjectValue (string encodedMember, IJavaPeerable self) => new JniObjectReference (JavaReplacements.ToHandle (Get (encodedMember, self)));
			public bool GetBooleanValue (string encodedMember, IJavaPeerable self) => (bool) JavaReplacements.ConvertTo (Get (encodedMember, self), typeof (bool));
			public int GetInt32Value (string encodedMember, IJavaPeerable self) => (int) JavaReplacements.ConvertTo (Get (encodedMember, self), typeof (int));
			public long GetInt64Value (string encodedMember, IJavaPeerable self) => (long) JavaReplacements.ConvertTo (Get (encodedMember, self), typeof (long));
			public float GetSingleValue (string encodedMember, IJavaPeerable self) => (float) JavaReplacements.ConvertTo (Get (encodedMember, self), typeof (float));
			public double GetDoubleValue (string encodedMember, IJavaPeerable self) => (double) JavaReplacements.ConvertTo (Get (encodedMember, self), typeof (double));

			public void SetValue (string encodedMember, IJavaPeerable self, JniObjectReference value) => Set (encodedMember, self, JavaReplacements.FromHandle (value.Handle));
			public void SetValue (string encodedMember, IJavaPeerable self, bool value) => Set (encodedMember, self, value);
			public void SetValue (string encodedMember, IJavaPeerable self, int value) => Set (encodedMember, self, value);
			public void SetValue (string encodedMember, IJavaPeerable self, long value) => Set (encodedMember, self, value);
			public void SetValue (string encodedMember, IJavaPeerable self, float value) => Set (encodedMember, self, value);
			public void SetValue (string encodedMember, IJavaPeerable self, double value) => Set (encodedMember, self, value);
		}

		public sealed class JniStaticFields
		{
			readonly JniPeerMembers members;

			internal JniStaticFields (JniPeerMembers members)
			{
				this.members = members;
			}

			object Get (string encodedMember) => JavaReplacements.GetField (null, true, members.JniPeerTypeName, encodedMember);
			void Set (string encodedMember, object value) => JavaReplacements.SetField (null, true, members.JniPeerTypeName, encodedMember, value);

			public JniObjectReference GetObjectValue (string encodedMember) => new JniObjectReference (JavaReplacements.ToHandle (Get (encodedMember)));
			public bool GetBooleanValue (string encodedMember) => (bool) JavaReplacements.ConvertTo (Get (encodedMember), typeof (bool));
			public int GetInt32Value (string encodedMember) => (int) JavaReplacements.ConvertTo (Get (encodedMember), typeof (int));
			public long GetInt64Value (string encodedMember) => (long) JavaReplacements.ConvertTo (Get (encodedMember), typeof (long));

			public void SetValue (string encodedMember, JniObjectReference value) => Set (encodedMember, JavaReplacements.FromHandle (value.Handle));
			public void SetValue (string encodedMember, bool value) => Set (encodedMember, value);
			public void SetValue (string encodedMember, int value) => Set (encodedMember, value);
			public void SetValue (string encodedMember, long value) => Set (encodedMember, value);
		}
	}

	public static class EventHelper
	{
		public static void AddEventHandler<TInterface, TImplementor> (ref WeakReference implementor, Func<TImplementor> creator, Action<TInterface> setListener, Action<TImplementor> add)
			where TImplementor : Java.Lang.Object, TInterface
		{
			var impl = implementor?.Target as TImplementor;
			if (impl == null) {
				impl = creator ();
				implementor = new WeakReference (impl, true);
				setListener (impl);
			}
			add (impl);
		}

		public static void RemoveEventHandler<TInterface, TImplementor> (ref WeakReference implementor, Func<TImplementor, bool> empty, Action<TInterface> unsetListener, Action<TImplementor> remove)
			where TImplementor : Java.Lang.Object, TInterface
		{
			if (!(implementor?.Target is TImplementor impl))
				return;
			remove (impl);
			if (empty (impl)) {
				unsetListener (impl);
				impl.Dispose ();
				implementor = null;
			}
		}
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute ()
		{
		}

		public ExportAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}
}
