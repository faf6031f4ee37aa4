// Stand-in for the Java VM behind JNIEnv and Java.Interop: routes the bindings' Java calls to C# replacements of Java classes.
//
// Registering a replacement Java class (once, e.g. from a [ModuleInitializer] of the replacement's
// assembly: the first call to a class nobody registered loads the assemblies that use this stand-in
// and runs their module initializers):
//
//	JavaReplacements.Register ("com/dalrivel/bfglib/lorvozaManager", typeof (LorvozaManagerJava));
//		Java static methods and fields -> static members of the type; Java constructors -> its
//		constructors; Java instance methods and fields -> its instance members.
//	JavaReplacements.Register ("com/dalrivel/bfglib/lorvozaManager", new LorvozaManagerJava ());
//		the same, but static methods and fields are served by that object's members.
//
// Members are looked up by the Java name ("addPolicyListener"; the same name with a capital first
// letter is accepted too) and the parameter count; overloads are told apart by the JNI signature,
// or exactly by [JavaSignature ("(Ljava/lang/String;)Z")] on the method. A Java field is a C# field
// or property of that name.
//
// Values as a replacement sees them:
//	Java primitives        bool, sbyte, char, short, int, long, float, double
//	java.lang.String       string; boxed Integer/Long/Float/Double/Boolean: boxed C# values
//	java.util.List/Set/Map System.Collections.IList / IEnumerable / IDictionary (e.g. List<string>)
//	arrays                 C# arrays
//	a registered class     the replacement instance
//	any other object       the managed Java.Lang.Object itself (an Activity, a Context, an Intent, or a
//	                       listener the game handed in)
// An object the game creates of a binding class (e.g. its activity, a subclass of a registered class)
// gets a new instance of the replacement as its Java side; with no replacement registered, the managed
// object is its own Java side.
// A parameter may be declared with the managed type it wants (string, IList<string>, Activity, a
// binding type); values are converted to it.
//
// Calling back:
//	JavaReplacements.Invoke (listener, "onComplete", "(Ljava/lang/String;)V", "ok")
//		calls a Java method on any Java object: a listener the game handed in reaches the managed
//		method bound to that name and signature by its [Register].
//	JavaReplacements.Invoke (this, "isWindowed", "()Z") inside a replacement of an abstract or
//		overridable class calls the game's override when the game subclassed the class (its managed
//		peer, JavaReplacements.Peer (this)), else the replacement's own method.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Android.Runtime;

namespace Java.Interop
{
	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = true)]
	public sealed class JavaSignatureAttribute : Attribute
	{
		public JavaSignatureAttribute (string signature)
		{
			Signature = signature;
		}

		public string Signature { get; }
	}

	public static class JavaReplacements
	{
		sealed class JavaClass
		{
			public string Name;
			public Type Type;
			public object Statics;
		}

		internal sealed class MethodId
		{
			public string Name;
			public string Signature;
		}

		static readonly object sync = new object ();
		static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass> ();
		static readonly Dictionary<Type, string> classNames = new Dictionary<Type, string> ();
		static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object> ();
		static readonly Dictionary<object, IntPtr> handles = new Dictionary<object, IntPtr> (ReferenceEqualityComparer.Instance);
		static readonly Dictionary<IntPtr, IJavaObject> peers = new Dictionary<IntPtr, IJavaObject> ();
		static readonly HashSet<IntPtr> locals = new HashSet<IntPtr> ();
		static readonly Dictionary<string, IntPtr> classRefs = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<string, IntPtr> methodIds = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<string, MemberInfo> memberCache = new Dictionary<string, MemberInfo> ();
		static Dictionary<string, List<Type>> bindingTypes;
		static int scannedAssemblies;
		static long nextHandle = 0x1000;

		public static void Register (string javaClass, Type type)
		{
			lock (sync) {
				classes [javaClass] = new JavaClass { Name = javaClass, Type = type };
				classNames [type] = javaClass;
			}
		}

		public static void Register (string javaClass, object statics)
		{
			lock (sync) {
				classes [javaClass] = new JavaClass { Name = javaClass, Type = statics.GetType (), Statics = statics };
				classNames [statics.GetType ()] = javaClass;
			}
		}

		public static bool IsRegistered (string javaClass)
		{
			lock (sync)
				return classes.ContainsKey (javaClass);
		}

		/// <summary>The game's managed object that stands for this Java object, if any.</summary>
		public static IJavaObject Peer (object javaObject)
		{
			if (javaObject is IJavaObject jo)
				return jo;
			lock (sync) {
				if (javaObject != null && handles.TryGetValue (javaObject, out var h) && peers.TryGetValue (h, out var p))
					return p;
			}
			return null;
		}

		/// <summary>The Java object behind a managed peer (the replacement instance, a string, ...).</summary>
		public static object JavaObject (IJavaObject peer)
		{
			return peer == null ? null : FromHandle (peer.Handle);
		}

		/// <summary>Converts a Java value to a managed type (a binding wrapper, string, IList&lt;T&gt;, ...).</summary>
		public static T ToManaged<T> (object javaValue)
		{
			return (T) ConvertTo (javaValue, typeof (T));
		}

		public static object InvokeStatic (string javaClass, string name, string signature, params object[] args)
		{
			var c = GetClass (javaClass);
			return CallReplacement (c.Statics ?? (object) c.Type, c.Statics == null, name, signature, args);
		}

		public static object New (string javaClass, string signature, params object[] args)
		{
			var c = GetClass (javaClass);
			var ctors = c.Type.GetConstructors (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Cast<MethodBase> ();
			var ctor = (ConstructorInfo) Choose (ctors, signature, c.Name + ".<init>");
			return ctor.Invoke (ConvertArgs (ctor, args));
		}

		/// <summary>Calls a Java instance method on a Java object (see the header).</summary>
		public static object Invoke (object target, string name, string signature, params object[] args)
		{
			if (target == null)
				throw new Java.Lang.NullPointerException ($"{name}{signature} on a null object");
			var peer = target as IJavaObject ?? Peer (target);
			if (peer != null) {
				var m = FindBound (peer.GetType (), name, signature);
				if (m != null && (target == (object) peer || IsManagedOverride (peer.GetType (), m)))
					return CallManaged (peer, m, args);
			}
			return CallReplacement (target, false, name, signature, args);
		}

		// ---- handles ----

		public static IntPtr ToHandle (object javaObject)
		{
			if (javaObject == null)
				return IntPtr.Zero;
			if (javaObject is IJavaObject jo)
				return jo.Handle;
			lock (sync) {
				if (IsValue (javaObject))
					return NewHandle (javaObject, true);
				if (handles.TryGetValue (javaObject, out var h))
					return h;
				return NewHandle (javaObject, false);
			}
		}

		public static object FromHandle (IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			lock (sync) {
				if (objects.TryGetValue (handle, out var o))
					return o;
			}
			throw new InvalidOperationException ($"JNI: invalid handle 0x{handle:x}");
		}

		static bool IsValue (object o)
		{
			return o is string || o.GetType ().IsPrimitive;
		}

		static IntPtr NewHandle (object o, bool local)
		{
			var h = new IntPtr (++nextHandle);
			objects [h] = o;
			if (local)
				locals.Add (h);
			else
				handles [o] = h;
			return h;
		}

		internal static void DeleteLocal (IntPtr handle)
		{
			lock (sync) {
				if (locals.Remove (handle))
					objects.Remove (handle);
			}
		}

		internal static IntPtr NewGlobal (IntPtr handle)
		{
			lock (sync) {
				if (!locals.Contains (handle))
					return handle;
				return NewHandle (objects [handle], true);
			}
		}

		/// <summary>Binds a managed peer to a handle; a zero handle makes the peer its own Java object.</summary>
		internal static IntPtr Bind (IJavaObject peer, IntPtr handle, JniHandleOwnership transfer = JniHandleOwnership.DoNotTransfer)
		{
			lock (sync) {
				if (handle == IntPtr.Zero) {
					handle = NewHandle (peer, false);
				} else if (locals.Contains (handle)) {
					if (transfer != JniHandleOwnership.TransferLocalRef)
						handle = NewHandle (objects [handle], true);
					locals.Remove (handle);
				}
				if (!peers.ContainsKey (handle))
					peers [handle] = peer;
				return handle;
			}
		}

		internal static IntPtr BindValue (IJavaObject peer, object value)
		{
			lock (sync) {
				var h = NewHandle (value, true);
				locals.Remove (h);
				peers [h] = peer;
				return h;
			}
		}

		internal static void Unbind (IJavaObject peer, IntPtr handle)
		{
			lock (sync) {
				if (peers.TryGetValue (handle, out var p) && p == peer) {
					peers.Remove (handle);
					if (objects.TryGetValue (handle, out var o) && o == (object) peer) {
						objects.Remove (handle);
						handles.Remove (peer);
					}
				}
			}
		}

		internal static IntPtr ClassRef (string javaClass)
		{
			lock (sync) {
				if (!classRefs.TryGetValue (javaClass, out var h))
					classRefs [javaClass] = h = new Java.Lang.Class (javaClass).Handle;
				return h;
			}
		}

		internal static IntPtr MethodRef (string name, string signature)
		{
			lock (sync) {
				var key = name + signature;
				if (!methodIds.TryGetValue (key, out var h))
					methodIds [key] = h = NewHandle (new MethodId { Name = name, Signature = signature }, false);
				return h;
			}
		}

		internal static string ClassNameOf (object javaObject)
		{
			// C# arrays match IList and so are named java/util/ArrayList, and a boxed number or a
			// set falls through to java/lang/Object unless a replacement is registered for its
			// type, where a JVM names an array class, a boxed type such as java/lang/Integer, or
			// the set's own class.
			switch (javaObject) {
			case null: return null;
			case string _: return "java/lang/String";
			case Java.Lang.Class _: return "java/lang/Class";
			case IList _: return "java/util/ArrayList";
			case IDictionary _: return "java/util/HashMap";
			}
			lock (sync) {
				for (var t = javaObject.GetType (); t != null; t = t.BaseType)
					if (classNames.TryGetValue (t, out var n))
						return n;
			}
			for (var t = javaObject.GetType (); t != null; t = t.BaseType) {
				var r = t.GetCustomAttribute<RegisterAttribute> (false);
				if (r != null)
					return r.Name;
			}
			return "java/lang/Object";
		}

		internal static bool IsInstanceOf (object javaObject, string javaClass)
		{
			if (javaObject == null)
				return false;
			if (ClassNameOf (javaObject) == javaClass || javaClass == "java/lang/Object")
				return true;
			if (javaObject is IJavaObject jo && !IsReplacement (jo)) {
				var t = jo.GetType ();
				return t.GetInterfaces ().Concat (Ancestors (t)).Any (i => i.GetCustomAttribute<RegisterAttribute> (false)?.Name == javaClass);
			}
			// Reached by plain values such as strings and lists, and by replacement instances:
			// they pass as instances of any class, so a string tested against java/util/List gives
			// true, whereas JNI's IsInstanceOf checks the real class chain.
			return true;
		}

		static bool IsReplacement (object o)
		{
			lock (sync) {
				for (var t = o.GetType (); t != null; t = t.BaseType)
					if (classNames.ContainsKey (t))
						return true;
			}
			return false;
		}

		static IEnumerable<Type> Ancestors (Type t)
		{
			for (; t != null; t = t.BaseType)
				yield return t;
		}

		// ---- the binding side (JniPeerMembers, JNIEnv) ----

		static JavaClass GetClass (string javaClass)
		{
			for (int attempt = 0; attempt < 2; attempt++) {
				lock (sync) {
					if (classes.TryGetValue (javaClass, out var c))
						return c;
				}
				if (attempt == 0)
					LoadReplacementAssemblies ();
			}
			// Missing classes and members come out as Java.Lang.RuntimeException carrying the Java
			// error's name, here and for NoSuchFieldError, NoSuchMethodError and
			// AbstractMethodError below; a JVM throws those errors themselves, which are not
			// RuntimeExceptions.
			throw new Java.Lang.RuntimeException ($"java.lang.NoClassDefFoundError: {javaClass} (no replacement is registered with JavaReplacements.Register)");
		}

		internal static IntPtr CreateInstance (string javaClass, string signature, object[] args)
		{
			if (!IsRegistered (javaClass))
				LoadReplacementAssemblies ();
			if (!IsRegistered (javaClass))
				return IntPtr.Zero;
			return ToHandle (New (javaClass, signature, args));
		}

		static readonly HashSet<string> initialized = new HashSet<string> ();

		/// <summary>
		/// Replacements register themselves from their assembly's module initializer. An assembly
		/// that uses this stand-in and that the game has not touched yet (one referenced by a loaded
		/// assembly, or one beside the program) is loaded here and its module initializer run.
		/// </summary>
		static void LoadReplacementAssemblies ()
		{
			var queue = new Queue<Assembly> (AppDomain.CurrentDomain.GetAssemblies ());
			foreach (var file in System.IO.Directory.GetFiles (AppContext.BaseDirectory, "*.dll")) {
				if (Skip (System.IO.Path.GetFileNameWithoutExtension (file)))
					continue;
				try {
					queue.Enqueue (Assembly.Load (AssemblyName.GetAssemblyName (file)));
				} catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException) {
				}
			}
			var self = typeof (JavaReplacements).Assembly.GetName ().Name;
			while (queue.Count > 0) {
				var a = queue.Dequeue ();
				if (a.IsDynamic || Skip (a.GetName ().Name))
					continue;
				lock (sync) {
					if (!initialized.Add (a.FullName))
						continue;
				}
				var refs = a.GetReferencedAssemblies ();
				if (refs.Any (r => r.Name == self))
					System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor (a.ManifestModule.ModuleHandle);
				foreach (var r in refs) {
					try {
						queue.Enqueue (Assembly.Load (r));
					} catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException) {
					}
				}
			}

			static bool Skip (string name) => name == "netstandard" || name == "mscorlib" || new [] { "System", "Microsoft", "xunit", "testhost", "NuGet", "Newtonsoft" }.Any (p => name.StartsWith (p, StringComparison.Ordinal));
		}

		internal static object CallStatic (string javaClass, string encodedMember, object[] args)
		{
			Split (encodedMember, out var name, out var sig);
			return InvokeStatic (javaClass, name, sig, args);
		}

		internal static object CallInstance (IJavaPeerable self, string encodedMember, object[] args)
		{
			Split (encodedMember, out var name, out var sig);
			var target = FromHandle (self.PeerReference.Handle);
			if (target == self)
				throw new Java.Lang.RuntimeException ($"java.lang.AbstractMethodError: {ClassNameOf (target)}.{name}{sig} has no Java replacement");
			return CallReplacement (target, false, name, sig, args);
		}

		internal static object CallByMethodId (IntPtr self, IntPtr methodId, object[] args)
		{
			var m = (MethodId) FromHandle (methodId);
			return Invoke (FromHandle (self), m.Name, m.Signature, args);
		}

		internal static object GetField (object target, bool isStatic, string javaClass, string encodedField)
		{
			Split (encodedField, out var name, out _);
			var owner = FieldOwner (target, isStatic, javaClass, out var flags);
			var member = FindField (owner is Type t ? t : owner.GetType (), name, flags);
			var o = owner is Type ? null : owner;
			return member is FieldInfo f ? f.GetValue (o) : ((PropertyInfo) member).GetValue (o);
		}

		internal static void SetField (object target, bool isStatic, string javaClass, string encodedField, object value)
		{
			Split (encodedField, out var name, out _);
			var owner = FieldOwner (target, isStatic, javaClass, out var flags);
			var member = FindField (owner is Type t ? t : owner.GetType (), name, flags);
			var o = owner is Type ? null : owner;
			if (member is FieldInfo f)
				f.SetValue (o, ConvertTo (value, f.FieldType));
			else
				((PropertyInfo) member).SetValue (o, ConvertTo (value, ((PropertyInfo) member).PropertyType));
		}

		static object FieldOwner (object target, bool isStatic, string javaClass, out BindingFlags flags)
		{
			flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			if (!isStatic) {
				flags |= BindingFlags.Instance;
				return target;
			}
			var c = GetClass (javaClass);
			flags |= c.Statics == null ? BindingFlags.Static : BindingFlags.Static | BindingFlags.Instance;
			return c.Statics ?? (object) c.Type;
		}

		static MemberInfo FindField (Type type, string name, BindingFlags flags)
		{
			var key = "F:" + type.AssemblyQualifiedName + ":" + name + ":" + (int) flags;
			lock (sync) {
				if (memberCache.TryGetValue (key, out var cached))
					return cached;
			}
			MemberInfo m = null;
			foreach (var n in Names (name)) {
				m = (MemberInfo) type.GetField (n, flags) ?? type.GetProperty (n, flags);
				if (m != null)
					break;
			}
			if (m == null)
				throw new Java.Lang.RuntimeException ($"java.lang.NoSuchFieldError: {name} in {type.FullName}");
			lock (sync)
				memberCache [key] = m;
			return m;
		}

		static void Split (string encoded, out string name, out string signature)
		{
			int i = encoded.IndexOf ('.');
			name = encoded.Substring (0, i);
			signature = encoded.Substring (i + 1);
		}

		static IEnumerable<string> Names (string javaName)
		{
			yield return javaName;
			if (javaName.Length > 0 && char.IsLower (javaName [0]))
				yield return char.ToUpperInvariant (javaName [0]) + javaName.Substring (1);
		}

		// ---- calls ----

		static object CallReplacement (object target, bool isStatic, string name, string signature, object[] args)
		{
			var type = target as Type ?? target.GetType ();
			var flags = BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance | BindingFlags.Static);
			var key = "M:" + type.AssemblyQualifiedName + ":" + name + signature + ":" + isStatic;
			MethodInfo m;
			lock (sync) {
				memberCache.TryGetValue (key, out var cached);
				m = (MethodInfo) cached;
			}
			if (m == null) {
				var candidates = Names (name).SelectMany (n => type.GetMethods (flags).Where (x => x.Name == n)).Cast<MethodBase> ();
				string owner;
				lock (sync)
					owner = target is Type t && classNames.TryGetValue (t, out var n) ? n : ClassNameOf (target);
				m = (MethodInfo) Choose (candidates, signature, owner + "." + name);
				lock (sync)
					memberCache [key] = m;
			}
			return Call (m, m.IsStatic ? null : target, args);
		}

		static object CallManaged (IJavaObject peer, MethodInfo m, object[] args)
		{
			var r = Call (m, peer, args);
			return r is IJavaObject jo ? FromHandle (jo.Handle) : r;
		}

		static object Call (MethodBase m, object target, object[] args)
		{
			try {
				return m.Invoke (target, ConvertArgs (m, args));
			} catch (TargetInvocationException e) when (e.InnerException != null) {
				ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
				throw;
			}
		}

		static object[] ConvertArgs (MethodBase m, object[] args)
		{
			var ps = m.GetParameters ();
			var r = new object [ps.Length];
			for (int i = 0; i < ps.Length; i++)
				r [i] = ConvertTo (args != null && i < args.Length ? args [i] : null, ps [i].ParameterType);
			return r;
		}

		static MethodBase Choose (IEnumerable<MethodBase> candidates, string signature, string what)
		{
			var ps = ParseSignature (signature, out _);
			MethodBase best = null;
			int bestScore = int.MinValue;
			foreach (var c in candidates) {
				var sigs = c.GetCustomAttributes<JavaSignatureAttribute> ().ToList ();
				if (sigs.Any (s => s.Signature == signature))
					return c;
				var cps = c.GetParameters ();
				if (cps.Length != ps.Count || sigs.Count > 0)
					continue;
				int score = 0;
				for (int i = 0; i < cps.Length; i++)
					score += Score (ps [i], cps [i].ParameterType);
				if (score > bestScore) {
					best = c;
					bestScore = score;
				}
			}
			// Unlike JNI, which needs the exact signature, any member with the right parameter
			// count is taken if its score reaches -50: (Ljava/util/List;)V binds a string
			// parameter at -5, and (Ljava/lang/String;I)V binds (object, int) at 1 + 3 = 4, while
			// one primitive mismatch, at -100, rules a one-parameter member out.
			if (best == null || bestScore < -50)
				throw new Java.Lang.RuntimeException ($"java.lang.NoSuchMethodError: {what}{signature} (no matching member in the replacement)");
			return best;
		}

		static int Score (string descriptor, Type t)
		{
			var want = PrimitiveType (descriptor);
			if (want != null)
				return t == want ? 3 : t == typeof (object) ? 0 : -100;
			if (t.IsPrimitive)
				return -100;
			if (descriptor == "Ljava/lang/String;")
				return t == typeof (string) ? 3 : t == typeof (object) ? 1 : -5;
			if (t == typeof (string))
				return -5;
			return 1;
		}

		static Type PrimitiveType (string descriptor)
		{
			switch (descriptor) {
			case "Z": return typeof (bool);
			case "B": return typeof (sbyte);
			case "C": return typeof (char);
			case "S": return typeof (short);
			case "I": return typeof (int);
			case "J": return typeof (long);
			case "F": return typeof (float);
			case "D": return typeof (double);
			case "V": return typeof (void);
			}
			return null;
		}

		internal static List<string> ParseSignature (string signature, out string returns)
		{
			var r = new List<string> ();
			int i = signature.IndexOf ('(') + 1;
			int end = signature.IndexOf (')');
			while (i < end) {
				int start = i;
				while (signature [i] == '[')
					i++;
				if (signature [i] == 'L')
					i = signature.IndexOf (';', i);
				i++;
				r.Add (signature.Substring (start, i - start));
			}
			returns = end >= 0 ? signature.Substring (end + 1) : signature;
			return r;
		}

		internal static unsafe object[] Decode (string signature, JniArgumentValue* args)
		{
			var ps = ParseSignature (signature, out _);
			var r = new object [ps.Count];
			if (args == null)
				return r;
			for (int i = 0; i < ps.Count; i++)
				r [i] = Decode (ps [i], args [i]);
			return r;
		}

		static object Decode (string d, JniArgumentValue v)
		{
			switch (d) {
			case "Z": return v.z != 0;
			case "B": return v.b;
			case "C": return v.c;
			case "S": return v.s;
			case "I": return v.i;
			case "J": return v.j;
			case "F": return v.f;
			case "D": return v.d;
			}
			return FromHandle (v.l);
		}

		// ---- managed peers (Java calling the game) ----

		static MethodInfo FindBound (Type type, string name, string signature)
		{
			var key = "B:" + type.AssemblyQualifiedName + ":" + name + signature;
			lock (sync) {
				if (memberCache.TryGetValue (key, out var cached))
					return (MethodInfo) cached;
			}
			MethodInfo found = null;
			const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			foreach (var t in Ancestors (type).Concat (type.GetInterfaces ())) {
				found = t.GetMethods (all).FirstOrDefault (m => m.GetCustomAttribute<RegisterAttribute> (false) is RegisterAttribute r && r.Name == name && r.Signature == signature);
				if (found != null)
					break;
			}
			lock (sync)
				memberCache [key] = found;
			return found;
		}

		static bool IsManagedOverride (Type peerType, MethodInfo bound)
		{
			if (bound.IsAbstract || bound.DeclaringType.IsInterface)
				return true;
			var b = bound.GetBaseDefinition ();
			return peerType.GetMethods (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.Any (m => m.Name == bound.Name && m.DeclaringType != bound.DeclaringType && m.GetBaseDefinition () == b
					&& bound.DeclaringType.IsAssignableFrom (m.DeclaringType));
		}

		// ---- conversions ----

		/// <summary>Converts a Java value to the type a replacement or a managed method asks for.</summary>
		public static object ConvertTo (object value, Type type)
		{
			if (type == typeof (void))
				return null;
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance (type) : null;
			if (type.IsByRef)
				type = type.GetElementType ();
			if (type.IsInstanceOfType (value))
				return value;
			if (value is IJavaObject peer) {
				var inner = JavaObject (peer);
				if (inner != (object) peer)
					return ConvertTo (inner, type);
			}
			if (type == typeof (string))
				return value.ToString ();
			if (type.IsEnum)
				return Enum.ToObject (type, value);
			if (type.IsPrimitive || type == typeof (decimal))
				return Convert.ChangeType (value, type);
			if (typeof (IJavaObject).IsAssignableFrom (type))
				return GetObject (ToHandle (value), type);
			if (type.IsArray && value is IEnumerable ea) {
				var items = ea.Cast<object> ().Select (x => ConvertTo (x, type.GetElementType ())).ToArray ();
				var arr = Array.CreateInstance (type.GetElementType (), items.Length);
				Array.Copy (items, arr, items.Length);
				return arr;
			}
			if (type.IsGenericType) {
				var g = type.GetGenericTypeDefinition ();
				var ga = type.GetGenericArguments ();
				if (ga.Length == 2 && value is IDictionary dict && (g == typeof (IDictionary<,>) || g == typeof (Dictionary<,>) || g == typeof (IReadOnlyDictionary<,>))) {
					var d = (IDictionary) Activator.CreateInstance (typeof (Dictionary<,>).MakeGenericType (ga));
					foreach (DictionaryEntry e in dict)
						d [ConvertTo (e.Key, ga [0])] = ConvertTo (e.Value, ga [1]);
					return d;
				}
				if (ga.Length == 1 && value is IEnumerable e1) {
					if (g == typeof (ISet<>) || g == typeof (HashSet<>)) {
						var set = Activator.CreateInstance (typeof (HashSet<>).MakeGenericType (ga));
						var add = set.GetType ().GetMethod ("Add");
						foreach (var x in e1)
							add.Invoke (set, new [] { ConvertTo (x, ga [0]) });
						return set;
					}
					var list = (IList) Activator.CreateInstance (typeof (List<>).MakeGenericType (ga));
					foreach (var x in e1)
						list.Add (ConvertTo (x, ga [0]));
					if (type.IsInstanceOfType (list))
						return list;
				}
			}
			return value;
		}

		internal static object GetObject (IntPtr handle, Type type, JniHandleOwnership transfer = JniHandleOwnership.DoNotTransfer)
		{
			if (handle == IntPtr.Zero)
				return null;
			object o;
			lock (sync) {
				if (peers.TryGetValue (handle, out var p) && type.IsInstanceOfType (p))
					return p;
				o = objects.TryGetValue (handle, out var x) ? x : throw new InvalidOperationException ($"JNI: invalid handle 0x{handle:x}");
				if (type.IsInstanceOfType (o) && o is IJavaObject)
					return o;
				if (!IsValue (o) && handles.TryGetValue (o, out var h) && peers.TryGetValue (h, out p) && type.IsInstanceOfType (p))
					return p;
			}
			var wt = WrapperType (o, type);
			var ctor = wt.GetConstructor (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new [] { typeof (IntPtr), typeof (JniHandleOwnership) }, null);
			if (ctor == null)
				throw new InvalidCastException ($"Unable to wrap {ClassNameOf (o)} as {type.FullName}: {wt.FullName} has no (IntPtr, JniHandleOwnership) constructor");
			lock (sync) {
				if (!locals.Contains (handle) && handles.TryGetValue (o, out var stable))
					handle = stable;
			}
			return ctor.Invoke (new object [] { handle, transfer });
		}

		static Type WrapperType (object o, Type type)
		{
			Type byValue = o switch {
				string _ => typeof (Java.Lang.String),
				int _ => typeof (Java.Lang.Integer),
				long _ => typeof (Java.Lang.Long),
				float _ => typeof (Java.Lang.Float),
				double _ => typeof (Java.Lang.Double),
				bool _ => typeof (Java.Lang.Boolean),
				short _ => typeof (Java.Lang.Short),
				sbyte _ => typeof (Java.Lang.Byte),
				IDictionary _ when type.IsAssignableFrom (typeof (Java.Util.Hashtable)) => typeof (Java.Util.Hashtable),
				_ => null,
			};
			if (byValue != null && type.IsAssignableFrom (byValue))
				return byValue;
			var name = ClassNameOf (o);
			foreach (var t in BindingTypes (name))
				if (type.IsAssignableFrom (t) && !t.IsAbstract && !t.IsInterface)
					return t;
			if (!type.IsAbstract && !type.IsInterface)
				return type;
			var invokerName = type.GetCustomAttribute<RegisterAttribute> (false)?.Connector;
			var invoker = string.IsNullOrEmpty (invokerName) ? null : type.Assembly.GetType (invokerName.Replace ('/', '+'));
			invoker ??= type.Assembly.GetType (type.FullName + "Invoker");
			if (invoker == null)
				throw new InvalidCastException ($"No invoker for {type.FullName}");
			return invoker;
		}

		static IEnumerable<Type> BindingTypes (string javaClass)
		{
			lock (sync) {
				var assemblies = AppDomain.CurrentDomain.GetAssemblies ();
				if (bindingTypes == null || scannedAssemblies != assemblies.Length) {
					bindingTypes = new Dictionary<string, List<Type>> ();
					scannedAssemblies = assemblies.Length;
					foreach (var a in assemblies) {
						Type[] ts;
						try {
							ts = a.GetTypes ();
						} catch (ReflectionTypeLoadException e) {
							ts = e.Types.Where (t => t != null).ToArray ();
						}
						foreach (var t in ts) {
							var r = t.GetCustomAttribute<RegisterAttribute> (false);
							if (r == null || !typeof (IJavaObject).IsAssignableFrom (t))
								continue;
							if (!bindingTypes.TryGetValue (r.Name, out var l))
								bindingTypes [r.Name] = l = new List<Type> ();
							l.Add (t);
						}
					}
				}
				return bindingTypes.TryGetValue (javaClass, out var list) ? list.ToArray () : Array.Empty<Type> ();
			}
		}
	}
}
