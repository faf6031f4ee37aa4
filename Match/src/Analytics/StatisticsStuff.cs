/*
 * Declares two exceptions and four attributes. Each exception constructor takes no arguments and
 * always passes a fixed message to the base. The attributes may only be placed on properties, at
 * most one of each kind per property. Three of them store a single string set at construction, and
 * MedianAttribute carries no data, so it works as a bare marker.
 */
using System;
using System.Security.Cryptography;
using Lime;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Match.BFGServices;
using Exception = System.Exception;


namespace Match.Analytics
{
	public class StatisticsKeyFailException : Exception
	{
		
		public StatisticsKeyFailException () : base ("Statistics key mismatch")
		{
		}
	}

	public class LevelHashFailException : Exception
	{
		
		public LevelHashFailException () : base ("Level hash mismatch")
		{
		}
	}

	/// <summary>
	/// AllowMultiple = false makes a second Goal attribute on the same property a compile error.
	/// The same holds for the three attributes below.
	/// </summary>
	[AttributeUsage (AttributeTargets.Property, AllowMultiple = false)]
	public class GoalAttribute : Attribute
	{
		public string Value { get; private set; }
		public GoalAttribute (string value)
		{
			Value = value;
		}
	}

	[AttributeUsage (AttributeTargets.Property, AllowMultiple = false)]
	public class TableColumnAttribute : Attribute
	{
		public string Name { get; private set; }
		public TableColumnAttribute (string columnName)
		{
			Name = columnName;
		}
	}

	[AttributeUsage (AttributeTargets.Property, AllowMultiple = false)]
	public class MedianAttribute : Attribute
	{
		public MedianAttribute ()
		{
		}
	}

	[AttributeUsage (AttributeTargets.Property, AllowMultiple = false)]
	public class MedianTextAttribute : Attribute
	{
		public string Text { get; private set; }
		public MedianTextAttribute (string text)
		{
			Text = text;
		}
	}
}
