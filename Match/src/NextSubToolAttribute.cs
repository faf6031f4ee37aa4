/*
 * Attribute that attaches an EditorTool value to a field, readable through Value.
 */
using System;

namespace Match
{
	[AttributeUsage(AttributeTargets.Field)]
	public class NextSubToolAttribute: Attribute
	{
		public NextSubToolAttribute(EditorTool value)
		{
			Value = value;
		}

		public EditorTool Value { get; private set; }
	}
}
