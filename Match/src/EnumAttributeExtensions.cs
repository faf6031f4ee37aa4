using System;
using System.Reflection;

namespace Match
{
	public static class EnumAttributeExtensions
	{
		/// <summary>
		/// The attribute of type T on the enum field of this value, or null.
		/// </summary>
		public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
		{
			var name = Enum.GetName(value.GetType(), value);
			return name == null ? null : value.GetType().GetField(name)?.GetCustomAttribute<T>(false);
		}
	}
}
