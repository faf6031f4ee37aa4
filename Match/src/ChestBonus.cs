/*
 * Describes one reward from a chest as a bonus type plus an amount, with both fields serialized by
 * Yuzu. Static helpers sort a type into booster, power-up or chest kind through switch tables, and
 * the instance methods build on them. IsAvailable filters out types the player can't use yet,
 * ToGiftBoxReward converts the bonus for gift-box rewards, and Apply credits it to a GameProgress.
 * Chest kinds are recognised by TryGetChestKind, but ToGiftBoxReward and Apply have no case for
 * them.
 */
using System;
using Yuzu;

namespace Match
{
	public class ChestBonus
	{
		[YuzuMember]
		public ChestBonusType Type;

		/// <summary>
		/// Count of items or coins for most types; for InfiniteLives, Apply reads it as a number of
		/// minutes.
		/// </summary>
		[YuzuMember]
		public int Amount;

		/// <summary>
		/// Uses the enum member's name, so ChestBonusType.Coins gives "Coins" and renaming a member
		/// changes every id derived from it.
		/// </summary>
		public string Id()
		{
			return Type.ToString();
		}

		public bool IsBooster { 
			get { return IsBoosterType(Type); } 
		}

		public bool IsPowerUp { 
			get { return IsPowerUpType(Type); } 
		}

		public ChestBonus()
		{
		}

		/// <summary>
		/// Amount defaults to 1, so new ChestBonus(ChestBonusType.Wind) is a single Wind power-up.
		/// </summary>
		public ChestBonus(ChestBonusType type, int amount = 1)
		{
			Type = type;
			Amount = amount;
		}

		/// <summary>
		/// Copies Amount and maps Type onto GiftBoxRewardType. Coins, InfiniteLives and Lives map
		/// directly, while each power-up and booster becomes Boosters with the matching Powerup or
		/// Booster field filled; for example, Stripes gives Type Boosters and Powerup Stripes.
		/// </summary>
		public GiftBoxReward ToGiftBoxReward()
		{
			var reward = new GiftBoxReward() { Amount = Amount };
			switch (Type)
			{
			case ChestBonusType.Coins:
				reward.Type = GiftBoxRewardType.Coins;
				return reward;

			case ChestBonusType.InfiniteLives:
				reward.Type = GiftBoxRewardType.InfiniteLives;
				return reward;

			case ChestBonusType.Shovel:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Powerup = PowerUpType.Shovel;
				return reward;

			case ChestBonusType.Earthquake:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Powerup = PowerUpType.Earthquake;
				return reward;

			case ChestBonusType.Wind:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Powerup = PowerUpType.Wind;
				return reward;

			case ChestBonusType.Waterfall:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Powerup = PowerUpType.Waterfall;
				return reward;

			case ChestBonusType.Stripes:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Powerup = PowerUpType.Stripes;
				return reward;

			case ChestBonusType.Shuffle:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Powerup = PowerUpType.Shuffle;
				return reward;

			case ChestBonusType.Energy:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Booster = BoosterType.Energy;
				return reward;

			case ChestBonusType.Lightning:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Booster = BoosterType.Lightning;
				return reward;

			case ChestBonusType.Kites:
				reward.Type = GiftBoxRewardType.Boosters;
				reward.Booster = BoosterType.Kites;
				return reward;

			case ChestBonusType.Lives:
				reward.Type = GiftBoxRewardType.Lives;
				return reward;
			}
			// Types with no case above, such as the chest kinds, yield null, so callers must
			// handle a missing reward.
			return null;
		}

		/// <summary>
		/// Boosters and power-ups count as available only once unlocked for City.AndysRoom,
		/// whatever city is current. Lives is unavailable while lives equal the maximum, and any
		/// other type is always available.
		/// </summary>
		public static bool IsAvailable(ChestBonusType type)
		{
			BoosterType booster;
			if (TryGetBoosterType(type, out booster)) {
				return Boosters.GetUnlocked(City.AndysRoom).Contains(booster);
			}
			PowerUpType powerUp;
			if (TryGetPowerUpType(type, out powerUp)) {
				return PowerUps.GetUnlocked(City.AndysRoom).Contains(powerUp);
			}
			if (type == ChestBonusType.Lives && The.Progress.Lives == The.Progress.GetMaxLives()) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Maps the three booster bonus types to BoosterType. For any other type it returns false
		/// and the out value is Energy, which then carries no meaning, so check the result first.
		/// </summary>
		public static bool TryGetBoosterType(ChestBonusType type, out BoosterType booster)
		{
			switch (type) {
			case ChestBonusType.Energy:
				booster = BoosterType.Energy;
				return true;
			case ChestBonusType.Lightning:
				booster = BoosterType.Lightning;
				return true;
			case ChestBonusType.Kites:
				booster = BoosterType.Kites;
				return true;
			}
			booster = BoosterType.Energy;
			return false;
		}

		/// <summary>
		/// Same pattern for the six power-up bonus types; Shovel is the out value when it returns
		/// false.
		/// </summary>
		public static bool TryGetPowerUpType(ChestBonusType type, out PowerUpType powerUp)
		{
			switch (type) {
			case ChestBonusType.Shovel:
				powerUp = PowerUpType.Shovel;
				return true;
			case ChestBonusType.Earthquake:
				powerUp = PowerUpType.Earthquake;
				return true;
			case ChestBonusType.Wind:
				powerUp = PowerUpType.Wind;
				return true;
			case ChestBonusType.Waterfall:
				powerUp = PowerUpType.Waterfall;
				return true;
			case ChestBonusType.Stripes:
				powerUp = PowerUpType.Stripes;
				return true;
			case ChestBonusType.Shuffle:
				powerUp = PowerUpType.Shuffle;
				return true;
			}
			powerUp = PowerUpType.Shovel;
			return false;
		}

		/// <summary>
		/// Recognises the four chest bonus types; Bronze is the out value when it returns false.
		/// </summary>
		public static bool TryGetChestKind(ChestBonusType type, out ChestKind kind)
		{
			switch (type)
			{
			case ChestBonusType.BronzeChest:
				kind = ChestKind.Bronze;
				return true;
			case ChestBonusType.SilverChest:
				kind = ChestKind.Silver;
				return true;
			case ChestBonusType.GoldChest:
				kind = ChestKind.Gold;
				return true;
			case ChestBonusType.DiamondChest:
				kind = ChestKind.Diamond;
				return true;
			}
			kind = ChestKind.Bronze;
			return false;
		}

		/// <summary>
		/// Credits the bonus to the given progress. Power-ups and boosters go through PowerUps.Add
		/// and Boosters.Add with Amount and the analytics location, Coins shifts gold and reports
		/// the change, and Lives adds lives. Chest kinds match no case and change nothing.
		/// </summary>
		public void Apply(Statistics.Kontagent.Location location, GameProgress progress)
		{
			switch (Type)
			{
			case ChestBonusType.Earthquake:
				PowerUps.Add(PowerUpType.Earthquake, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Shovel:
				PowerUps.Add(PowerUpType.Shovel, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Shuffle:
				PowerUps.Add(PowerUpType.Shuffle, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Stripes:
				PowerUps.Add(PowerUpType.Stripes, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Waterfall:
				PowerUps.Add(PowerUpType.Waterfall, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Wind:
				PowerUps.Add(PowerUpType.Wind, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Energy:
				Boosters.Add(BoosterType.Energy, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Lightning:
				Boosters.Add(BoosterType.Lightning, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Kites:
				Boosters.Add(BoosterType.Kites, Amount, location, true, false, progress);
				break;

			case ChestBonusType.Coins:
				progress.GoldShift(Amount);
				Statistics.Kontagent.FireGoldChangedEvent(location, Amount, "", "coins");
				break;

			case ChestBonusType.Lives:
				progress.AddLives(Amount);
				break;

			case ChestBonusType.InfiniteLives:
				// If the current period hasn't ended, it is extended from its end; otherwise a new
				// one starts now. With 10 minutes left and Amount 30, the end moves to 40 minutes
				// from now; after expiry it becomes now plus 30 minutes.
				var now = TimeServer.GetTime();
				if (now < progress.InfiniteLivesUntil) {
					progress.InfiniteLivesUntil = progress.InfiniteLivesUntil.AddMinutes(Amount);
				} else {
					progress.InfiniteLivesUntil = now.AddMinutes(Amount);
					// The start time is written to The.Progress, not to the progress argument, and
					// only when a new period begins.
					The.Progress.InfiniteLivesStarted = now;
				}
				break;
			}
		}

		/// <summary>
		/// Thin wrappers over the Try methods that discard the mapped value; IsBooster and
		/// IsPowerUp use them.
		/// </summary>
		public static bool IsBoosterType(ChestBonusType type)
		{
			BoosterType booster;
			return TryGetBoosterType(type, out booster);
		}

		public static bool IsPowerUpType(ChestBonusType type)
		{
			PowerUpType level;
			return TryGetPowerUpType(type, out level);
		}
	}
}
