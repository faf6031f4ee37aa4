using System;
using System.Collections.Generic;
using System.Linq;
using Match.ScreensAndDialogs.GameScreen;

namespace Match
{
	/// <summary>
	/// Plays the end-of-level summary: the effects directed during the win cascade, heaviest
	/// first. Playing an effect of some weight consumes the celebration, so the screen skips its
	/// own cheer.
	/// </summary>
	public class LevelCompleteSummaryDirector
	{
		readonly List<KeyValuePair<string, LevelCompleteSummary.Target>> directed = new List<KeyValuePair<string, LevelCompleteSummary.Target>>();

		public bool IsConsumed { get; private set; }

		public void Direct(string summary, LevelCompleteSummary.Target target)
		{
			directed.Add(new KeyValuePair<string, LevelCompleteSummary.Target>(summary, target));
			IsConsumed = false;
		}

		/// <summary>
		/// Shows each directed effect for stepSeconds, then forgets them.
		/// </summary>
		public IEnumerable<object> Update(float stepSeconds)
		{
			var effects = directed.OrderByDescending(p => p.Value.Weight).ToList();
			directed.Clear();
			foreach (var p in effects) {
				Console.WriteLine($"Level summary: {p.Value.Preset} (weight {p.Value.Weight}, score {p.Value.Score}) {p.Key}");
				if (p.Value.Weight > 0) {
					IsConsumed = true;
				}
				yield return stepSeconds;
			}
		}
	}
}
