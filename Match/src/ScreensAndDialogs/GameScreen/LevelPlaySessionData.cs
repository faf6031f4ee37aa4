/*
 * Counts, for one session, the power-ups and boosters used and bought, keyed by enum name in two
 * dictionaries, plus plain totals for lives and gold. Extra moves or time are recorded as both
 * bought and used under a composed key.
 */
using System.Collections.Generic;
using Match.Analytics.Types;
using System.Xml.Serialization;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class LevelPlaySessionData
	{
		public Dictionary<string, int> PowerUpsUsed { get; set; } = new Dictionary<string, int>();
		public Dictionary<string, int> PowerUpsBought { get; set; } = new Dictionary<string, int>();
		public int LivesCollected { get; set; }
		public int GoldBought { get; set; }
		public int GoldSpent { get; set; }

		public void RegisterPowerUpUsage(PowerUpType powerUp)
		{
			Register(powerUp.ToString(), PowerUpsUsed, 1);
		}
		
		public void RegisterPowerUpPurchase(PowerUpType powerUp, int count)
		{
			Register(powerUp.ToString(), PowerUpsBought, count);
		}
		
		public void RegisterBoosterUsage(BoosterType booster)
		{
			// Boosters share PowerUpsUsed with power-ups, so a booster and a power-up with the
			// same enum name add to one entry.
			Register(booster.ToString(), PowerUpsUsed, 1);
		}
		
		public void RegisterBoosterPurchase(BoosterType booster, int count)
		{
			Register(booster.ToString(), PowerUpsBought, count);
		}
		
		public void RegisterExtraMoves(int gain)
		{
			RegisterExtraTurns(gain, "moves");
		}
		
		public void RegisterExtraTime(int gain)
		{
			RegisterExtraTurns(gain, "time");
		}
		
		/// <summary>
		/// Creates a missing entry at zero first, because += on an absent key would throw.
		/// </summary>
		static void Register(string name, Dictionary<string, int> collection, int count)
		{
			if (!collection.ContainsKey(name)) {
				collection[name] = 0;
			}
			collection[name] += count;
		}
		
		void RegisterExtraTurns(int gain, string type)
		{
			// For example, RegisterExtraMoves(5) adds 1 to "plus5moves" in both dictionaries.
			var id = $"plus{gain}{type}";
			Register(id, PowerUpsBought, 1);
			Register(id, PowerUpsUsed, 1);
		}
	}	
}
