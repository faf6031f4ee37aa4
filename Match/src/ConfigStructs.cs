/*
 * Parses compact text settings into small configuration objects and turns chest bonus settings
 * into rewards. Each parser trims its input and returns false on malformed text, and the Parse
 * wrappers turn that false into a FormatException. Several formats share the "Name(args)" shape,
 * found with the last parentheses. ChestBonusConfig then draws a concrete amount from its range
 * and converts it into gift box rewards.
 */
using Lime;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Yuzu.Util;

namespace Match
{
	public struct CityUnlockRange 
	{
		/// <summary>
		/// Both timestamps are read and stored as UTC, so the Begin and End comparisons assume
		/// callers pass a UTC now.
		/// </summary>
		private static readonly DateTimeStyles parsingStyle =
			DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
			DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
		public string Event;

		public DateTime Begin;

		public DateTime End;

		public bool IsEffective(DateTime now, GameProgress progress)
		{
			// Both bounds are exclusive, so the range is not effective at exactly Begin or End.
			return now > Begin && now < End;
		}

		public TimeSpan TimeRemaining(DateTime now)
		{
			// The result is negative once now is past End.
			return End - now;
		}

		public static bool TryParse(string s, out CityUnlockRange result)
		{		
			result = new CityUnlockRange();
			// Accepts "from <date> until <date>" with an optional trailing "event <word>", where
			// the word is letters, digits or underscores; the lazy date groups stop at the first "
			// until" and before any event suffix.
			var match = Regex.Match(s, @"\A\s*from\s+(?<From>.+?)\s+until\s+(?<Until>.+?)(\s+event\s+(?<Event>[a-zA-Z0-9_]+))?\s*\z");
			if (!match.Success) {
				return false;
			}		
			// Both dates must match MM/dd/yyyy H:mm exactly, with a two-digit month and day and a
			// one- or two-digit hour.
			if (!DateTime.TryParseExact(match.Groups["From"].Value, "MM'/'dd'/'yyyy H':'mm", CultureInfo.InvariantCulture, parsingStyle, out result.Begin) ||
			    !DateTime.TryParseExact(match.Groups["Until"].Value, "MM'/'dd'/'yyyy H':'mm", CultureInfo.InvariantCulture, parsingStyle, out result.End)) {
				return false;
			}
			var eventGroup = match.Groups["Event"];
			result.Event = eventGroup.Success ? eventGroup.Value : null;
			return true;
		}
	}
	public class BoardItemRatio
	{	
		public int OffsetOfDefault;
		public int[] MainItemWeights;
		public int[] OtherItemWeights;

		public static BoardItemRatio Parse(string s)
		{
			BoardItemRatio result;
			if (!TryParse(s, out result)) {
				throw new FormatException("Unable to parse BoardItemRatio value");
			} else {
				return result;
			}
		}

		public static bool TryParse(string s, out BoardItemRatio result)
		{
			result = new BoardItemRatio();
			s = s.Trim();
			// A leading sign means only an offset is given, e.g. "+2" gives offset 2 and leaves
			// both weight arrays null.
			if (s.StartsWith("+") || s.StartsWith("-")) {
				return Int32.TryParse(s, out result.OffsetOfDefault);
			} else {
				string[] data = s.Split(',');
				// -1 marks an explicit weight list rather than an offset.
				result.OffsetOfDefault = -1;
				result.MainItemWeights = new int[data.Length];
				result.OtherItemWeights = new int[data.Length];
				for (int i = 0; i < data.Length; i++)
				{
					// Each comma item is "main" or "main/other", with other defaulting to 1; "3/2,
					// 5" gives main [3,5] and other [2,1].
					string[] data2 = data[i].Split('/');
					if (data2.Length != 1 && data2.Length != 2) {
						return false;
					}
					if (!Int32.TryParse(data2[0].Trim(), out result.MainItemWeights[i])) {
						return false;
					}
					result.OtherItemWeights[i] = 1;
					if (data2.Length == 2 && !Int32.TryParse(data2[1].Trim(), out result.OtherItemWeights[i])) {
						return false;
					}
				}
			}
			return true;
		}
	}
	public class BoardTrashPeriodRatio
	{	
		public int OffsetOfDefault;
		public float[] Factors;

		public static BoardTrashPeriodRatio Parse(string s)
		{
			BoardTrashPeriodRatio result;
			if (!TryParse(s, out result)) {
				throw new FormatException("Unable to parse BoardTrashPeriodRatio value");
			} else {
				return result;
			}
		}

		public static bool TryParse(string s, out BoardTrashPeriodRatio result)
		{
			result = new BoardTrashPeriodRatio();
			s = s.Trim();
			// As with BoardItemRatio, a signed value is an offset and anything else is a float
			// list with offset -1.
			if (s.StartsWith("+") || s.StartsWith("-")) {
				return Int32.TryParse(s, out result.OffsetOfDefault);
			} else {
				result.OffsetOfDefault = -1;
				return Toolbox.TryParseFloatArray(s, out result.Factors);
			}
		}
	}

	public class ChestBonusConfig
	{
		public ChestBonusType Type;
		public int MinAmount;
		public int MaxAmount;
		public int Amount { set { MinAmount = MaxAmount = value; } }

		public ChestBonus TryGenerateBonus(bool checkAvailable = true)
		{
			if (checkAvailable && !ChestBonus.IsAvailable(Type)) {
				return null;
			}
			int minAmount = MinAmount;
			int maxAmount = MaxAmount;
			// A reversed range is swapped, so min and max may be given in either order.
			if (maxAmount < minAmount) {
				(minAmount, maxAmount) = (maxAmount, minAmount);
			}
			if (Type == ChestBonusType.Lives) {
				// Lives bonuses are capped at the lives still missing; with a maximum of 5 and 3
				// lives held, a 1..4 range becomes 1..2.
				int maxAmountLimit = The.Progress.GetMaxLives() - The.Progress.Lives;
				if (minAmount > maxAmountLimit) {
					minAmount = maxAmountLimit;
				}
				if (maxAmount > maxAmountLimit) {
					maxAmount = maxAmountLimit;
				}
			}
			int amount = minAmount;
			// The random draw is skipped when the range is a single value.
			if (minAmount != maxAmount) {
				amount = Mathf.RandomInt(minAmount, maxAmount);
			}
			return new ChestBonus { Amount = amount, Type = Type };
		}

		/// <summary>
		/// Convert purchases to box reward
		/// </summary>
		/// <returns>The rewards.</returns>
		/// <param name="purchases">Purchases. (if null, only coins are rewarded)</param>
		/// <param name="coins">Coins.</param>
		public static List<GiftBoxReward> ConvertPurchases(List<ChestBonusConfig> purchases, int coins, bool checkBonusAvailable = true)
		{
			var rewards = new List<GiftBoxReward>();
			// With no purchase list, the result is one coins reward; otherwise the coins argument
			// is not read.
			if (purchases == null) {
				rewards.Add(new GiftBoxReward { Type = GiftBoxRewardType.Coins, Amount = coins });
				return rewards;
			}
			// Unavailable bonuses and those with no gift box form are dropped, so the result can
			// be shorter than the input.
			foreach (var purchase in purchases) {
				var chestBonus = purchase.TryGenerateBonus(checkBonusAvailable);
				if (chestBonus == null) {
					continue;
				}
				var reward = chestBonus.ToGiftBoxReward();
				if (reward == null) {
					continue;
				}
				rewards.Add(reward);
			}
			return rewards;
		}

		public static bool TryParse(string s, out ChestBonusConfig result)
		{
			result = null;
			s = s.Trim();
			// With no parentheses, the amount defaults to exactly 1.
			int a = 1;
			int b = 1;
			var typeStr = s;
			var j = s.LastIndexOf('(');
			// A '(' at index 0 is not treated as a range, and the whole string is parsed as the
			// type name.
			if (j > 0) {
				var k = s.LastIndexOf(')');
				if (k <= j + 1) {
					return false;
				}
				typeStr = s.Substring(0, j);
				var rangeStr = s.Substring(j + 1, k - j - 1);           
				// Empty pieces are dropped, so "Name(10..20)" gives 10 to 20, "Name(5)" gives
				// exactly 5, and "Name(..5)" also gives exactly 5.
				var rentAmountStr = rangeStr.Split(new []{ ".." }, StringSplitOptions.None).Where(val => val != "").ToList();
				if (rentAmountStr.Count == 0 || rentAmountStr.Count > 2) {
					return false;
				} else {
					if (!Int32.TryParse(rentAmountStr[0], out a)) {
						return false;
					}
					b = a;
					if (rentAmountStr.Count == 2 && !Int32.TryParse(rentAmountStr[1], out b)) {
						return false;
					}
				}
			}
			ChestBonusType type;
			if (!Toolbox.TryParseEnum(typeStr, out type)) {
				return false;
			}
			result = new ChestBonusConfig { MinAmount = a, MaxAmount = b, Type = type };
			return true;
		}
	}

	public class ABTestingConfig
	{
		public ABTests Test;
		public ABTestGroup Group;

		public static bool TryParse(string s, out ABTestingConfig result)
		{
			result = null;
			s = s.Trim();
			var t = s;
			var j = s.LastIndexOf('(');
			// Unlike the chest format, the parentheses are required here, as in "Name(A)".
			if (j <= 0) {
				return false;
			}
			var k = s.LastIndexOf(')');
			if (k <= j + 1) {
				return false;
			}
			t = s.Substring(0, j);
			var groupStr = s.Substring(j + 1, k - j - 1).Trim();
			// The group must be a single character after trimming.
			if (groupStr.Length != 1) {
				return false;
			}
			ABTestGroup group;
			if (!Toolbox.TryParseEnum(groupStr, out group)) {
				return false;
			}
			ABTests test;
			if (!Toolbox.TryParseEnum(t, out test)) {
				return false;
			}
			result = new ABTestingConfig { Group = group, Test = test };
			return true;
		}
	}
}
