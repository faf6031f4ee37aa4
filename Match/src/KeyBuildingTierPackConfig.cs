/*
 * Key-building tier pack entry that adds a serialized cost and unlocking level.
 */
using Yuzu;

namespace Match {
	public class KeyBuildingTierPackConfig : TierPackConfig {
		[YuzuMember]
		public Resources Cost;
		[YuzuMember]
		public int UnlockingLevel;
	}
}
