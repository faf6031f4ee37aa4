using Yuzu;

namespace Match
{
	/// <summary>
	/// Serialized with Yuzu. Only the marked fields persist.
	/// </summary>
	public class LevelAttempt
	{

		// this class keeps record of how many times player attempts to pass a given level.

		[YuzuMember]
		public bool IsPunishedForGreediness;

		[YuzuMember]
		public bool IsPlayerGreedy;

		[YuzuMember]
		public int Attempt;
	}
}
