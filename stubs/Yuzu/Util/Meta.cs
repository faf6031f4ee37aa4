// Stand-in for the Yuzu serializer: what a type saves, read from its Yuzu attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Yuzu.Util
{
	internal class Meta
	{
		internal class Item
		{
			public MemberInfo Info;
			public string Name;
			public bool IsOptional;
			public bool IsObsolete;
			public bool CanSet;
		}

		private const BindingFlags DeclaredInstance =
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public readonly List<Item> Items = new List<Item>();
		public readonly List<MethodInfo> AfterDeserialization = new List<MethodInfo>();

		public Meta(Type type)
		{
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				chain.Insert(0, t);
			bool all = type.GetCustomAttribute<YuzuAllAttribute>(true) != null;
			bool marked = chain.Any(t => Members(t).Any(IsMarked));
			var byName = new Dictionary<string, int>();
			foreach (var t in chain) {
				foreach (var m in Members(t)) {
					var item = marked || all ? MarkedItem(m, all) : PlainItem(m);
					if (item == null)
						continue;
					if (byName.TryGetValue(item.Name, out int index)) {
						Items[index] = item;
					} else {
						byName[item.Name] = Items.Count;
						Items.Add(item);
					}
				}
				foreach (var method in t.GetMethods(DeclaredInstance)) {
					if (method.IsDefined(typeof(YuzuAfterDeserializationAttribute), false)) {
						if (method.GetParameters().Length != 0)
							throw new InvalidOperationException(
								$"{t.Name}.{method.Name}: an after-deserialization method takes no parameters");
						AfterDeserialization.Add(method);
					}
				}
			}
		}

		private static IEnumerable<MemberInfo> Members(Type t)
		{
			foreach (var f in t.GetFields(DeclaredInstance))
				yield return f;
			foreach (var p in t.GetProperties(DeclaredInstance))
				if (p.GetIndexParameters().Length == 0)
					yield return p;
		}

		private static bool IsMarked(MemberInfo m)
		{
			return m.IsDefined(typeof(YuzuMemberAttribute), true) || m.IsDefined(typeof(YuzuOptionalAttribute), true);
		}

		private static bool CanSet(MemberInfo m)
		{
			return m is FieldInfo || ((PropertyInfo)m).GetSetMethod(true) != null;
		}

		private static bool IsPublic(MemberInfo m)
		{
			if (m is FieldInfo f)
				return f.IsPublic;
			var getter = ((PropertyInfo)m).GetGetMethod(false);
			return getter != null;
		}

		private static Item MarkedItem(MemberInfo m, bool all)
		{
			var member = m.GetCustomAttribute<YuzuMemberAttribute>(true);
			bool optional = m.IsDefined(typeof(YuzuOptionalAttribute), true);
			bool obsolete = m.IsDefined(typeof(YuzuObsoleteAttribute), true);
			if (member == null && !optional) {
				if (!all || !IsPublic(m) || !CanSet(m))
					return null;
			}
			if (m is PropertyInfo p && p.GetGetMethod(true) == null)
				throw new InvalidOperationException($"{m.DeclaringType.Name}.{m.Name}: a saved property needs a getter");
			return new Item {
				Info = m,
				Name = member?.Alias ?? m.Name,
				IsOptional = optional || obsolete,
				IsObsolete = obsolete,
				CanSet = CanSet(m),
			};
		}

		// A type that carries no Yuzu attribute (an engine value type such as a vector) is saved
		// by its public fields and its public properties that can be set.
		private static Item PlainItem(MemberInfo m)
		{
			if (!IsPublic(m) || !CanSet(m))
				return null;
			if (m is PropertyInfo p && p.GetSetMethod(false) == null)
				return null;
			if (m is FieldInfo f && f.IsInitOnly)
				return null;
			return new Item { Info = m, Name = m.Name, IsOptional = true, CanSet = true };
		}
	}
}
