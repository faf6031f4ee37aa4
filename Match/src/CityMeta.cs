/*
 * Attaches type metadata to City and CityType values through field attributes and reads it back
 * with Meta() extension methods. A City value's attribute gives its CityType plus Common, Bonus
 * and Event flags, and a CityType value's attribute gives a starting index.
 */
using System;

namespace Match
{
	[AttributeUsage(AttributeTargets.Field)]
	public class CityMetaAttribute : Attribute
	{
		public readonly CityType Type;
		public bool IsCommon => Type == CityType.Common;
		public bool IsBonus => Type == CityType.Bonus;
		public bool IsEvent => Type == CityType.Event;
		public CityMetaAttribute(CityType type)
		{
			Type = type;
		}
	}

	public static class CityMetaExtensions
	{
		public static CityMetaAttribute Meta(this City city)
		{
			return city.GetAttributeOfType<CityMetaAttribute>();
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class CityTypeMetaAttribute : Attribute
	{
		public readonly int StartingIndex;
		public CityTypeMetaAttribute(int startingIndex)
		{
			StartingIndex = startingIndex;
		}
	}

	public static class CityTypeMetaExtensions
	{
		public static CityTypeMetaAttribute Meta(this CityType cityType)
		{
			return cityType.GetAttributeOfType<CityTypeMetaAttribute>();
		}
	}
}
