/*
 * Extension helpers that answer questions about a city from the global progress and config:
 * completion, unlock state, percentage, remaining unlock time and level counts, plus cheat helpers
 * that write completed state into a GameProgress. Several of them go through CityExtensions.Data,
 * which may add a record to progress. ShopDeal parses a discount from text and times it against
 * the server clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public static class CityTools
	{
		public static CityConfig GetConfig(this City city)
		{
			return CityConfig.Get(city);
		}

		public static bool IsCompleted(this City city)
		{
			return The.Progress.GetCityData(city).IsCityCompleted();
		}

		public static bool IsUnlocked(this City city)
		{
			return city.IsUnlockedInProgress(The.Progress);
		}

		public static int GetProgressPercent(this City city)
		{
			if (!city.IsUnlocked())
			{
				return 0;
			}

			var cityData      = The.Progress.GetCityData(city);
			// Ratio of recorded level stats to configured levels; Data pads key buildings but not
			// levels, so the ratio rises only as level stats are added.
			var completedPart = (float) city.Data(The.Progress).Levels.Count / city.GetConfig().Levels.Count;
			int result;
			// An incomplete city is clamped to 99, so 100 appears only when the city is complete
			// or, with no key buildings, when every level has stats. Example: 19 of 20 gives 95,
			// and 20 of 20 with an unbuilt key building gives 99.
			if (cityData.IsCityCompleted() ||
			    (cityData.KeyBuildings.Count == 0 && completedPart >= 1.0f)) // because of testing ratio for donut
			{
				result = 100; // because of for testing ratio for donut can not complete all levels
			}
			else
			{
				result = Mathf.Clamp((completedPart * 100).Round(), 0, 99);
			}

			return result;
		}

		public static TimeSpan GetUnlockRemainingTime(this City city)
		{
			var result = TimeSpan.Zero;

			var currentDate = TimeServer.GetTime(false);
			var timedUnlock = city.Data(The.Progress);
			// The result is the larger of the timed unlock and the promo range; a permanent unlock
			// or a time already past adds nothing.
			if (!timedUnlock.UnlockedUntil.Permanently() && currentDate < timedUnlock.UnlockedUntil)
			{
				result = timedUnlock.UnlockedUntil - currentDate;
			}

			var promoUnlock = city.PromoUnlock();
			if (promoUnlock.IsEffective(currentDate, The.Progress))
			{
				var promoRemaining = promoUnlock.TimeRemaining(currentDate);
				if (promoRemaining > result)
				{
					result = promoRemaining;
				}
			}

			return result;
		}

		public static void CheatComplete(this City city, GameProgress progress)
		{
			var cityData = progress.GetCityData(city);
			var config   = city.GetConfig();
			var levels   = new LevelsGroup(city);
			var success  = levels.TryLoad(false);
			// If the levels fail to load and the city has a bundle whose Attach returns true,
			// loading is tried once more.
			if (!success && city.GetMeta().Bundle?.Attach() == true)
			{
				success = levels.TryLoad(false);
			}

			if (success)
			{
				var levelsCount = levels.Count;
				while (cityData.Levels.Count < levelsCount)
				{
					// Existing level stats are kept and only missing ones are appended, at tier 1;
					// key buildings, by contrast, are replaced outright with built entries.
					cityData.Levels.Add(new LevelStats {tier = 1});
				}
			}
			cityData.KeyBuildings = new List<KeyBuildingData>();
			for (var i = 0; i < config.KeyBuildings.Count; ++i)
			{
				cityData.KeyBuildings.Add(new KeyBuildingData
				{
					State = KbState.Built, VisualState = KbState.Built
				});
			}
		}

		public static int CalcNumberOfLevels(this City city)
		{
			return CalcNumberOfLevels(GetConfig(city));
		}

		public static int CalcNumberOfLevels(CityConfig config)
		{
			// Ten levels per key building, so 5 key buildings give 50.
			return config.KeyBuildings.Count * 10;
		}

		public static bool IsUnlockedByPromo(this City city)
		{
			return !city.IsUnlockedInFlow(The.Progress) &&
			       city.PromoUnlock().IsEffective(TimeServer.GetTime(false), The.Progress);
		}

		public static bool IsKeybuildingFullyConstructed(this City city, int id)
		{
			var data = The.Progress.GetCityData(city);
			if (!(data.IsKeyBuildingConstructed(id)))
			{
				return false;
			}
			return true;
		}

		public static bool IsDefined(this City city)
		{
			return IsDefined((int) city);
		}

		public static bool IsDefined(int value)
		{
			return System.Enum.IsDefined(typeof(City), value);
		}

		public static IEnumerable<City> EnumerateCities()
		{
			return System.Enum.GetValues(typeof(City)).Cast<City>();
		}
	}

	public struct ShopDeal
	{
		public int      PercentOff;
		public DateTime Until;

		public bool IsActive()
		{
			// The comparison is strict, so a deal ending exactly at the server time is inactive.
			return Until > TimeServer.GetTime(false);
		}

		public string GetDealTimeString()
		{
			return Toolbox.GetFormattedTime(Until - TimeServer.GetTime(false), true);
		}

		/// <summary>
		/// Expects a percentage, then "% off until ", then a date read with the invariant culture;
		/// "25% off until " followed by a valid date gives PercentOff 25. On every false return,
		/// both fields are back at their defaults.
		/// </summary>
		public static bool TryParse(string s, out ShopDeal result)
		{
			result = new ShopDeal();

			// RemoveEmptyEntries means text with no number or no date splits into one piece and
			// fails the length check.
			string[] split = s.Split(new string[] {"% off until "}, StringSplitOptions.RemoveEmptyEntries);
			if (split.Length != 2)
			{
				return false;
			}

			if (!int.TryParse(split[0], out result.PercentOff))
			{
				return false;
			}

			if (!DateTime.TryParse(split[1], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result.Until))
			{
				result.PercentOff = 0;
				return false;
			}

			return true;
		}
	}
}
