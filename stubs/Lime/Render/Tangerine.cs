// Stand-in for the Lime engine: the attributes the Tangerine editor reads. Nothing reads them here.
using System;

namespace Lime
{
	public enum ValidationResult
	{
		Ok,
		Info,
		Warning,
		Error,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TangerineRegisterNodeAttribute : Attribute
	{
		public bool CanBeRoot;
		public int Order = int.MaxValue;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TangerineRegisterComponentAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TangerineVisualHintGroupAttribute : Attribute
	{
		public readonly string Group;
		public readonly string AliasTypeName;

		public TangerineVisualHintGroupAttribute(string group, string aliasTypeName = null)
		{
			Group = group;
			AliasTypeName = aliasTypeName;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class TangerineKeyframeColorAttribute : Attribute
	{
		public readonly int ColorIndex;

		public TangerineKeyframeColorAttribute(int colorIndex)
		{
			ColorIndex = colorIndex;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class TangerineInspectAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
	public sealed class TangerineIgnoreAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class TangerineGroupAttribute : Attribute
	{
		public readonly string Name;

		public TangerineGroupAttribute(string name)
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class TangerineDropDownListPropertyEditorAttribute : Attribute
	{
		public readonly string ValuesGetterMethodName;

		public TangerineDropDownListPropertyEditorAttribute(string valuesGetterMethodName)
		{
			ValuesGetterMethodName = valuesGetterMethodName;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class TangerineValidRangeAttribute : Attribute
	{
		public readonly object Min;
		public readonly object Max;
		public ValidationResult WarningLevel = ValidationResult.Error;

		public TangerineValidRangeAttribute(object min, object max)
		{
			Min = min;
			Max = max;
		}
	}
}
