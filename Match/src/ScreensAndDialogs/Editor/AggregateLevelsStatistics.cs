/*
 * Aggregates raw per-attempt level statistics into one row per level group. It reads a
 * tab-separated file whose path comes from the command line, or defaults to "statistics.tsv", and
 * skips its first row as a header. Rows are grouped by level, tier and designed fail rate. Each
 * group counts wins and losses and sums shuffles, then is written to "aggregatedStatistics.tsv"
 * with the attempt count, fail rate, difference from the designed rate and shuffle chance. Any
 * exception, such as a missing file or a short row, is printed to the console, and no partial
 * handling follows.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Match.ScreensAndDialogs.Editor
{
	public static class AggregateLevelsStatistics
	{
		/// <summary>
		/// Accumulator for one group of rows; Win, Lose and Shuffles are filled in by Do while the
		/// identifying strings stay as read from the first row of the group.
		/// </summary>
		private class LevelData
		{
			public string Level { get; }
			public string Tier { get; }
			public string DesignedFailRate { get; }
			public int Win { get; set; }
			public int Lose { get; set; }
			public int Shuffles { get; set; }

			/// <summary>
			/// Percentage of attempts lost, e.g. 3 losses and 9 wins give 3/12*100 = 25. With no
			/// Win or Lose rows in the group, 0/0 in float gives NaN.
			/// </summary>
			public float FailRate => ((float)Lose/(Win+Lose))*100.0f;
			/// <summary>
			/// Shuffles per attempt as a percentage, so it can exceed 100; e.g. 18 shuffles over 12
			/// attempts give 150.
			/// </summary>
			public float ShuffleChance => ((float) Shuffles / (Win + Lose)) * 100.0f;

			/// <summary>
			/// Difference in percentage points between the measured and designed fail rate, e.g. 25
			/// measured against "20" gives "5.00". Returns null when the designed rate is not an
			/// integer, which writes an empty Diff column.
			/// </summary>
			public string GetDiff()
			{
				if (int.TryParse(DesignedFailRate, out int designedInt))
				{
					float diff = FailRate - designedInt;
					return $"{diff:F2}";
				}
				else
				{
					return null;
				}
			}

			public LevelData(string level, string tier, string designedFailRate)
			{
				Level = level;
				Tier = tier;
				DesignedFailRate = designedFailRate;
			}

			/// <summary>
			/// Builds the grouping key from columns 2, 4 and 3. The constructor call in Do reads
			/// the same columns, so each key maps to one level, tier and designed rate.
			/// </summary>
			public static string GetKey(string[] values)
			{
				return $"{values[2]};{values[4]};{values[3]}";
			}
		}
		
		public static void Do()
		{
			string fileDecsPath = The.Application.CommandLineArguments.StatisticsFile ?? "statistics.tsv";
			try
			{
				var statistics = new Dictionary<string, LevelData>();

				var allLines = File.ReadAllLines(fileDecsPath);
				bool firstLineSkipped = false;
				foreach (var row in allLines)
				{
					if (!firstLineSkipped)
					{
						firstLineSkipped = true;
						continue;
					}
					var splittedRow = row.Split('\t');
					var key = LevelData.GetKey(splittedRow);
					LevelData data;
					if (!statistics.TryGetValue(key, out data))
					{
						data = new LevelData(splittedRow[2], splittedRow[4], splittedRow[3]);
						statistics.Add(key, data);
					}
					var result = splittedRow[5];
					if (result == "Win")
					{
						data.Win++;
					}
					else if (result == "Lose")
					{
						data.Lose++;
					}

					// Column 30 holds the shuffle count; a non-integer cell adds nothing rather
					// than failing the row.
					if (int.TryParse(splittedRow[30], out int shuffles))
					{
						data.Shuffles += shuffles;
					}
				}

				if (File.Exists("aggregatedStatistics.tsv"))
				{
					File.Delete("aggregatedStatistics.tsv");
				}
				using (var streamWriter = File.CreateText("aggregatedStatistics.tsv"))
				{
					WriteHeader(streamWriter);
					foreach (var data in statistics.Values)
					{
						WriteLine(streamWriter, data);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		/// <summary>
		/// Column order here must match the field order written by WriteLine.
		/// </summary>
		private static void WriteHeader(StreamWriter streamWriter)
		{
			streamWriter.WriteLine("Level\tTier\tDesignedFailRate\tAttempts\tFailRate\tDiff\tShuffleChance");
		}

		private static void WriteLine(StreamWriter streamWriter, LevelData data)
		{
			streamWriter.WriteLine($"{data.Level}\t{data.Tier}\t" +
			                       $"{data.DesignedFailRate}" + "\t" + $"{data.Win + data.Lose}" + "\t" +
			                       $"{data.FailRate:F2}" + "\t" + $"{data.GetDiff()}" +
			                       "\t" + $"{data.ShuffleChance:F2}");
		}
	}
}
