// Stand-in for the Yuzu serializer: the attributes that mark saved and configured members.
using System;

namespace Yuzu
{
	public enum YuzuItemKind
	{
		Any,
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class YuzuMemberAttribute : Attribute
	{
		public readonly string Alias;

		public YuzuMemberAttribute() { }

		public YuzuMemberAttribute(string alias)
		{
			Alias = alias;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class YuzuOptionalAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class YuzuObsoleteAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class YuzuAfterDeserializationAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class YuzuAllAttribute : Attribute
	{
		public readonly YuzuItemKind Kind;

		public YuzuAllAttribute(YuzuItemKind kind = YuzuItemKind.Any)
		{
			Kind = kind;
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class YuzuAllowReadingFromAncestorAttribute : Attribute
	{
	}
}
