/*
 * Yuzu-serialized gift box unlock level and its reward list.
 */
using System.Collections.Generic;
using Yuzu;

namespace Match
{
	public class GiftBoxConfig
	{
		[YuzuMember] public int UnlockingLevel;

		[YuzuMember] public List<GiftBoxReward> Rewards;
	}
}
