/*
 * Yuzu-serialized level config types: tier packs name a level and its order, level packs add
 * unlock tiers, and match-around configs pair a hit count with a scene.
 */
using Yuzu;

namespace Match
{
	public class LevelTierPackConfig : TierPackConfig
	{
		[YuzuMember] public int TierToUnlockKB;
		
		[YuzuMember]
		public int KeyTier = -1;
		
		/// <summary>
		/// -1 means no key tier.
		/// </summary>
		public bool HaveKeyTier => KeyTier != -1;
	}

	public class MatchAroundConfig
	{
		[YuzuMember]
		public int HitCount { get; set; }
		
		[YuzuMember] 
		public string ScenePath;
	}

	public class TierPackConfig
	{
		public int   Order;

		[YuzuMember("AnOrder")]
		public string ParsedOrder
		{
			// Written as three digits under the name AnOrder, so Order 7 becomes "007"; the setter
			// discards its input, so reading data never sets Order.
			get => Order.ToString("000");
			set { }
		}
		
		[YuzuMember]
		public LevelIdentifier Level;
	}
}
