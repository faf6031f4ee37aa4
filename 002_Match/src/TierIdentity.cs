using System.Text.RegularExpressions;

namespace Match
{
	/// <summary>
	/// A level identity with a tier number.
	/// </summary>
	public class TierIdentity : LevelIdentity
	{
		public readonly int Tier;
	}
}
