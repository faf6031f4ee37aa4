using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// The combos of one kind made during a level, with the score they brought, for the
	/// end-of-level summary.
	/// </summary>
	public class ComboCompleteSummary
	{
		public class Combos
		{
			readonly SortedDictionary<int, int> byLength = new SortedDictionary<int, int>();

			public int Total { get; private set; }

			public IEnumerable<KeyValuePair<int, int>> ByLength => byLength;

			public void Add(int length)
			{
				byLength.TryGetValue(length, out var n);
				byLength[length] = n + 1;
				Total++;
			}
		}

		/// <summary>
		/// A cascade of four or more matches in one turn (the "vortex").
		/// </summary>
		public const int VortexLength = 4;

		public readonly Combos CombosSummary = new Combos();

		public int Score { get; private set; }

		public bool VortexMoveInvoked { get; private set; }

		public void Add(int comboLength, int score)
		{
			CombosSummary.Add(comboLength);
			Score += score;
			if (comboLength >= VortexLength) {
				VortexMoveInvoked = true;
			}
		}

		public string Summary()
		{
			var sb = new StringBuilder();
			foreach (var p in CombosSummary.ByLength) {
				sb.Append($"x{p.Key}: {p.Value}, ");
			}
			sb.Append($"score: {Score}");
			return sb.ToString();
		}
	}
}
