/*
 * Pairs a string name with a read-only value of any type.
 */
namespace Match
{
	public class NameValuePair<T>
	{
		public readonly string Name;
		public readonly T Value;

		public NameValuePair(string name, T value)
		{
			Name = name;
			Value = value;
		}
	}
}
