/*
 * Builds the reward list from the configured alien rewards according to the unlock policy,
 * dropping null or zero rewards. Coins and infinite lives each get a dedicated slot. Up to three
 * other rewards fill Boost01 to Boost03, and any unused slot is hidden. Accepting, by button or
 * back, applies the whole list once, marks the rewards consumed, saves and closes.
 */
using System.Collections.Generic;
using Lime;
using RainbowDash;
using Match.ScreensAndDialogs.SceneElements;
using Match.Statistics;

namespace Match
{
	public class PromoCustomRewards : Dialog
	{
		public static bool ForcedEnabledCheat;

		List<ChestBonus> rewards;

		/// <summary>
		/// Guards against applying the rewards twice if both OK and back fire.
		/// </summary>
		bool closed;

		public PromoCustomRewards() : base("Shell/PromoCustomRewards", "Show")
		{
			rewards = new List<ChestBonus>();
			// Select rewards
			if (The.Config.AlienRewardsContents != null)
			{
				foreach (var reward in The.Config.AlienRewardsContents)
				{
					// The first policy passes false and the second unlocks the reward's type
					// before passing false. Any other policy passes true.
					if (The.Config.AlienRewardsUnlockPolicy == AlienRewardsUnlockPolicyType.OnlyNotOpenedRewards)
					{
						rewards.Add(reward.TryGenerateBonus(false));
					}
					else if (The.Config.AlienRewardsUnlockPolicy == AlienRewardsUnlockPolicyType.OnlyNotOpenedRewardsAndUnlock)
					{
						Unlock(reward.Type);
						rewards.Add(reward.TryGenerateBonus(false));
					}
					else
					{
						rewards.Add(reward.TryGenerateBonus(true));
					}
				}
			}
			// Remove empty bonuses
			rewards.RemoveAll(r => r == null || r.Amount == 0);
			// Copy reward list
			var remainRewards = new List<ChestBonus>(rewards);
			// Search for the Coin reward
			var boostCoins = Root["BoostCoins"];
			{
				// Only the first coins reward takes the coins slot. Any further coins reward falls
				// through to the generic slots.
				var rewardCoins = remainRewards.Find(r => r.Type == ChestBonusType.Coins);
				if (rewardCoins != null)
				{
					remainRewards.Remove(rewardCoins);
					Shop.SetupTemplate(boostCoins, rewardCoins.Type, rewardCoins.Amount, false);
				}
				else
				{
					boostCoins.Visible = false;
				}
				// Search for the InfLives reward
				var boostInfiniteLives = Root["BoostInfiniteLives"];
				{
					var rewardInfLives = remainRewards.Find(r => r.Type == ChestBonusType.InfiniteLives);
					if (rewardInfLives != null)
					{
						remainRewards.Remove(rewardInfLives);
						Shop.SetupTemplate(boostInfiniteLives, rewardInfLives.Type, rewardInfLives.Amount, false);
					}
					else
					{
						boostInfiniteLives.Visible = false;
					}
					// Setup other boosters (limmited by 3 at the moment).
					for (int i = 0; i < 3; ++i)
					{
						// For example, i = 0 selects "Boost01". Remaining rewards past the third
						// are not displayed but are still applied, since the full list is applied.
						var boost = Root[string.Format("Boost0{0}", i + 1)];
						if (i < remainRewards.Count)
						{
							var reward = remainRewards[i];
							Shop.SetupTemplate(boost, reward.Type, reward.Amount, true);
						}
						else
						{
							boost.Visible = false;
						}
					}
				}
			}
			// Setup buttons
			Root["BtnOk"].Clicked = AcceptAndClose;
		}

		/// <summary>
		/// A type may map to a power-up, a booster, both or neither. Each match is unlocked
		/// separately.
		/// </summary>
		static void Unlock(ChestBonusType type)
		{
			if (ChestBonus.TryGetPowerUpType(type, out var powerUpType))
			{
				PowerUps.UnlockPowerUp(powerUpType);
			}
			if (ChestBonus.TryGetBoosterType(type, out var boosterType))
			{
				Boosters.UnlockBooster(boosterType);
			}
		}

		void AcceptAndClose()
		{
			if (!closed)
			{
				closed = true;
				// Applies the full filtered list, including rewards that had no display slot,
				// under the alien rewards location.
				Toolbox.Apply(rewards, Statistics.Kontagent.Location.AlienRewards);
				The.Progress.AlienRewardsConsumed = true;
				The.ApplicationData.Save();
				Close();
			}
		}

		protected override bool HandleAndroidBackButton()
		{
			AcceptAndClose();

			return true;
		}
	}
}
