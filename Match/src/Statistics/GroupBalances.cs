/*
 * Builds the "balances" statistics group from what the player holds now: gold, the first resource
 * type, lives, and each unlocked powerup and booster with a positive count. The optional rewards
 * only add to the resource balance, and a null rewards adds nothing. Powerups and boosters share
 * one dictionary and one running total. FillResources writes the currency and item fields first,
 * and then lives and the total are appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Match.ScreensAndDialogs.Map;

namespace Match.Statistics
{
    public class GroupBalances : StatGroupResources
    {
        public GroupBalances() : base("balances") {}
	    public GroupBalances([CanBeNull] Rewards rewards) : base("balances")
	    {
	        int goldBalance = The.Progress.Gold;
	        // The resource balance is the current city's stored Resource1 plus any pending reward
	        // of that type, so 120 stored and a reward of 30 gives 150.
	        int resourceBalance = The.Progress.GetCurrentCity().Data(The.Progress).Resources[ResourceType.Resource1]
	                              + (rewards != null
	                                     ? rewards.resources[ResourceType.Resource1]
	                                     : 0);

            var powerupsCollection = new Dictionary<string, object>();
	        int allPowerupsCount = 0;
            {
                var availablePowerups = PowerUps.GetUnlocked(The.Progress.GetCurrentCity());
                foreach (var powerupType in Make.ListOfEnum<PowerUpType>())
                {
                    int count = PowerUps.GetCount(powerupType);
                    // Items with a count of zero or less, or not unlocked in the current city, are
                    // left out of both the dictionary and the total.
                    if (count <= 0 || !availablePowerups.Contains(powerupType))
                        continue;

                    allPowerupsCount += count;
                    powerupsCollection[powerupType.ToSnakeCase()] = count;
                }
            }
            {
                var availableBoosters = Boosters.GetUnlocked(The.Progress.GetCurrentCity());
                foreach (var boosterType in Make.ListOfEnum<BoosterType>())
                {
                    int count = Boosters.GetCount(boosterType);
                    if (count <= 0 || !availableBoosters.Contains(boosterType))
                        continue;

                    // Boosters add to the same total that is reported as powerup_count, so that
                    // field counts both kinds.
                    allPowerupsCount += count;
                    powerupsCollection[boosterType.ToSnakeCase()] = count;
                }
            }

            FillResources(Json,
	                      goldBalance,
	                      resourceBalance,
	                      0,
	                      powerupsCollection);

	        Json["lives"] = The.Progress.Lives;
	        Json["powerup_count"] = allPowerupsCount;
	    }
	}
}
