/*
 * Counts combos by length into 14 buckets, with any longer combo going into the last bucket. When
 * level-play summaries are enabled, it appends the counts as one tab-separated row to a companion
 * of the statistics file, so rows build up across calls until Clear resets the counts.
 */
namespace Match.Analytics.Types
{
	public class ComboSummary
	{
		private const int MaxCombo = 14;

		private int[] combos = new int[MaxCombo];

		public void AddCombo(int combo)
		{
			if (combo <= 0)
				return;

			if (combo > MaxCombo)
				combo = MaxCombo;

			// Combo 1 goes to index 0, and combo 20 is clamped to 14 and goes to index 13. Zero
			// and negative combos were dropped above.
			combos[combo - 1]++;
		}

		public async System.Threading.Tasks.Task SaveToTsvFileAsync()
		{
			if (!LevelPlaySummary.Enabled)
				return;

			var postFix = The.Application.CommandLineArguments.StatisticsFile;
			string comboFile = null;
			if (!string.IsNullOrWhiteSpace(postFix))
			{
				var extension = System.IO.Path.GetExtension(postFix);
				// A statistics file of "stats.tsv" gives "statsCombo.tsv" here.
				comboFile = postFix.Substring(0, postFix.Length - extension.Length) + "Combo" + extension;
			}

			var output = comboFile ?? "statisticsCombo.tsv";

			using (var writer = System.IO.File.AppendText(output))
			{
				// The header row 1…14 is written only when the file is empty. Each data row ends
				// with a trailing tab.
				if (writer.BaseStream.Length == 0)
					await writer.WriteLineAsync(string.Join("\t", System.Linq.Enumerable.Range(1, MaxCombo)));

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (var count in combos)
				{
					sb.Append(count);
					sb.Append('\t');
				}

				await writer.WriteLineAsync(sb.ToString());
			}
		}

		public void Clear()
		{
			combos = new int[MaxCombo];
		}
	}
}
