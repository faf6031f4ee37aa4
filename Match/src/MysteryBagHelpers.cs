/*
 * Finds per-bag Config fields by reflection, building each field name from the bag's enum name and
 * a suffix. A missing field or an absent Config gives null, which becomes UnlockInfo.Always or a
 * zero weight. IsBonus stands apart and lists the five bonus bags.
 */
using System.Reflection;

namespace Match
{
	/// <summary>
	/// Reads the per-bag settings of Config, which are named after the bag:
	/// MysteryBag&lt;Bag&gt;Unlock and MysteryBag&lt;Bag&gt;SpawnWeight.
	/// </summary>
	public static class MysteryBagHelpers
	{
		public static UnlockInfo GetUnlock(MysteryBagSpawn bag)
		{
			return GetConfigValue(bag, "Unlock") as UnlockInfo ?? UnlockInfo.Always;
		}

		public static float GetDefaultWeight(MysteryBagSpawn bag)
		{
			var value = GetConfigValue(bag, "SpawnWeight");
			// A field of any type other than float also gives 0.
			return value is float weight ? weight : 0;
		}

		public static bool IsBonus(this MysteryBagSpawn bag)
		{
			switch (bag) {
			case MysteryBagSpawn.VerLineBonus:
			case MysteryBagSpawn.HorLineBonus:
			case MysteryBagSpawn.AreaBomb:
			case MysteryBagSpawn.Kite:
			case MysteryBagSpawn.Lightning:
				return true;
			default:
				return false;
			}
		}

		private static object GetConfigValue(MysteryBagSpawn bag, string suffix)
		{
			var field = typeof(Config).GetField("MysteryBag" + bag + suffix, BindingFlags.Public | BindingFlags.Instance);
			return field == null || The.Config == null ? null : field.GetValue(The.Config);
		}
	}
}
