/*
 * Holds a daily event: its word, one symbol per chosen level and its timing. The timing methods
 * compare server time against StartTime plus Duration seconds.
 */
using System;
using System.Collections.Generic;
using Lime;
using Yuzu;
using System.Text.RegularExpressions;

namespace Match
{
	public class DailyEventSymbol
	{
		[YuzuMember] public char Symbol;
		[YuzuMember] public bool Collected;
		[YuzuMember] public int LevelIndex;
	}

	public class DailyEvent
	{
		[YuzuMember] public DateTime StartTime;
		[YuzuMember] public string Word;
		[YuzuMember] public bool IsGoldFever;
		[YuzuMember] public int Duration;
		[YuzuMember] public List<DailyEventSymbol> Symbols = new List<DailyEventSymbol>();
		/// <summary>
		/// Neither this nor Rewards is marked YuzuMember, so neither is saved with the event.
		/// </summary>
		public int LastCollectedSymbolIndex;
		public List<ChestBonus> Rewards;
		/// <summary>
		/// The gold fever reward grows with word length: 5 symbols yield five times the configured
		/// per-symbol reward.
		/// </summary>
		public int GoldFeverReward => Symbols.Count * The.Config.GoldFeverSymbolReward;

		public bool IsCompleted()
		{
			foreach (var symbol in Symbols) {
				if (!symbol.Collected) {
					return false;
				}
			}
			return true;
		}

		public bool IsExpired()
		{
			return (TimeServer.GetTime(false) - StartTime).TotalSeconds >= Duration;
		}

		/// <summary>
		/// Needs both expiry and a change of local calendar date since the start, so an event that
		/// expires mid-day is not replaced until the next local day.
		/// </summary>
		public bool MustBeSwitched()
		{
			return IsExpired()
			&& StartTime.ToLocalTime().Date != TimeServer.GetTime(false).ToLocalTime().Date;
		}

		public int GetSecondsRemaining()
		{
			return (int)((StartTime.AddSeconds(Duration)) - TimeServer.GetTime(false)).TotalSeconds;
		}

		public string GetExpirationCountdownString()
		{
			return Toolbox.GetFormattedTime((StartTime.AddSeconds(Duration)) - TimeServer.GetTime(false), true);
		}
	}
}
