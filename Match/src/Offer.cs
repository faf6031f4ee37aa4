/*
 * Tracks one offer by widget name and checks it against the city's config. IsUnlocked needs enough
 * completed levels and, when a branch unlocks at that level, the whole branch finished.
 * IsReachable rejects offers that unlock past the first unbuilt key building.
 */
using System.Linq;
using Yuzu;

namespace Match
{
	public class Offer
	{
		[YuzuMember] public string WidgetName;
		[YuzuMember] public bool IsAccepted = false;
		[YuzuMember] public bool IsIntroduced = false;

		public Offer(){}

		public Offer(string widgetName)
		{
			WidgetName = widgetName;
		}

		public bool IsUnlocked(City city)
		{
			var data = city.Data(The.Progress);
			var config = city.GetConfig();
			var playerOffer = config.Offers.FirstOrDefault(o => o.WidgetName == WidgetName);
			if (playerOffer == null) {
				return false;
			}
			var unlockingLevel = playerOffer.UnlockingLevel;
			if (data.Levels.Count < unlockingLevel) {
				return false;
			}
			var unlockingBranch = config.Branches.FirstOrDefault(b => b.UnlockingLevel == unlockingLevel);
			if (unlockingBranch != null) {
				// Branch levels are keyed by the main level before the unlocking level: an
				// UnlockingLevel of 5 reads BranchLevels[4] and needs as many entries as the
				// branch config has levels.
				if (!data.BranchLevels.ContainsKey(unlockingLevel - 1) || data.BranchLevels[unlockingLevel - 1].Count < unlockingBranch.Levels.Count) {
					return false;
				}
			}
			return true;
		}

		public bool IsReachable(City city)
		{
			var data = city.Data(The.Progress);
			var config = city.GetConfig();
			var playerOffer = config.Offers.FirstOrDefault(o => o.WidgetName == WidgetName);
			if (playerOffer == null) {
				return false;
			}
			var playersRestrictingKb = data.KeyBuildings.FirstOrDefault(kb => !kb.IsBuilt);	
			// Player and config key buildings share indices, so the config entry of the first
			// unbuilt building gives the level cap.
			if (playersRestrictingKb != null && playerOffer.UnlockingLevel > config.KeyBuildings[data.KeyBuildings.IndexOf(playersRestrictingKb)].UnlockingLevel) {
				return false;
			}
			return true;
		}
	}
}
