/*
 * Helper for building a list that holds every value of an enum type.
 */
using Lime;
using System.Collections.Generic;

namespace Match
{
	public static class Make
	{
		public static List<T> ListOfEnum<T>()
		{
			// Non-enum type arguments are rejected with an exception before GetValues is called.
			if (!typeof(T).IsEnum) {
				throw new Exception("{0} is not Enum.", typeof(T).Name);
			}
			return new List<T>((T[])System.Enum.GetValues(typeof(T)));
		}
	}
}
