using System.Text.RegularExpressions;

namespace Match
{
	/// <summary>
	/// A level identity with a tier number.
	/// </summary>
	public class TierIdentity : LevelIdentity
	{
		public readonly int Tier;

		/// <summary>
		/// The key building index comes before the sublevel here, unlike in LevelIdentity.
		/// </summary>
		public TierIdentity(City city, int index, int? kbIndex, int? sublevel, int tier)
			: base(city, index, sublevel, kbIndex)
		{
			Tier = tier;
		}
	}
}
