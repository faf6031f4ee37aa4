/*
 * Tests of the game's tools. They cover the script test driver run from a bundle, the developer
 * menu's time shift and progress reset, and the level editor's undo and redo. They also run the
 * command-line utilities for language characters, level statistics and the city checker. InFolder
 * writes files into a temporary folder and runs a tool with that folder (or a folder inside it) as
 * the working directory, restoring the previous one afterwards. CityTestReport captures what the
 * city checker prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.Editor;
using Match.Testing.Flow;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class ToolsTests
	{
		[Fact]
		public void TestDriverRunsAScriptFromTheBundleThatDrivesTheGameAndReportsWhetherItPassed() => Game.Play(() => {
			var log = new List<string>();
			Action<string> write = log.Add;
			// Log lines are collected through this handler, which the finally block removes so
			// later tests do not keep writing to this list.
			Logger.OnWrite += write;
			try {
				using (Game.Bundle(new Dictionary<string, string> {
					["Tests/Options.txt"] = "(wait-for BtnOptions)\n(tap BtnOptions)\n(wait-for BtnBack 5)\n(tap BtnBack)\n(wait 1)\n" +
						"(if (visible BtnBack) (fail \"the options stayed\"))\n",
					["Tests/Missing.txt"] = "(wait 0.5)\n(tap NoSuchButton)\n(log \"not reached\")\n",
				})) {
					Toolbox.InitializeTesting();
					Driver.ShowTestsScene();
					Game.RunUntil(() => false, 0.1f);
					// Finds the menu row labelled Options and taps that row's enter button.
					Application.Instance.World.Descendants.OfType<Widget>().First(w => w.Id == "Text" && w.Text == "Options").ParentWidget["BtnEnter"].Tap();
					Assert.True(Game.RunUntil(() => Driver.Running, 1), "the test menu ran nothing");
					Assert.True(Game.RunUntil(() => !Driver.Running, 10), "the script did not end");
					// This script stops at the tap of a missing widget, so its later log line
					// never runs.
					Driver.LoadAndRunTestFromBundle("Missing", false);
					Assert.True(Game.RunUntil(() => !Driver.Running, 10), "the script did not end");
					Driver.LoadAndRunTestFromBundle("Absent", false);
				}
				Assert.Contains("Test Options passed", log);
				Assert.Contains("Test Missing failed: No visible widget NoSuchButton to tap", log);
				Assert.DoesNotContain(log, l => l.Contains("not reached"));
				Assert.Contains("Test Absent failed: no test Tests/Absent.txt in the bundle", log);
				// The Options script closed the dialog it opened, as its final fail check
				// requires.
				Assert.False(Dialog.VisibleDialogs.OfType<Options>().Any());
			} finally {
				Logger.OnWrite -= write;
			}
		});

		[Fact]
		public void DeveloperMenuOverTheMainMenuShiftsTheTimeAndResetsTheProgressWhichAsksTheAgeAgain() => Game.Play(() => {
			var menu = new MainMenu();
			Assert.True(Game.RunUntil(() => Dialog.Top == menu, 5), "the main menu did not open");
			// The tests' game is the shipped Production build (asset E), which Globals.CheatsEnabled reads once;
			// in a QA build F1 opens this menu through Cheats.ProcessCheatKeys.
			Debug.Cheats.ShowMenu();
			var items = Application.Instance.World.Find<Widget>("RainbowDashMenu");
			var progress = ApplicationData.Instance.Progress;
			var time = TimeServer.GetTime();
			try {
				items.Find<Widget>("Add 1 hour").Tap();
				Game.RunUntil(() => false, 0.1f);
				// The upper bound of 1.01 hours leaves room for the frames run after the tap.
				Assert.InRange(TimeServer.GetTime() - time, TimeSpan.FromHours(1), TimeSpan.FromHours(1.01));

				// Adding a level makes the reset visible: the new progress must have none.
				progress.GetCityData(City.AndysRoom).Levels.Add(new LevelStats { tier = 1 });
				items.Find<Widget>("Reset progress").Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top is EnterAgeDialog, 5), "the age was not asked again");
				Assert.NotSame(progress, ApplicationData.Instance.Progress);
				Assert.Empty(ApplicationData.Instance.Progress.GetCityData(City.AndysRoom).Levels);
			} finally {
				// Shifting back an hour keeps the added hour from reaching later tests.
				TimeServer.AdvanceTimeCheat(TimeSpan.FromHours(-1));
			}
		});

		[Fact]
		public void LevelEditorBoardUndoesAndRedoesItsEditsAndANewEditDropsWhatWasUndone() => Game.Play(() => {
			// The board is saved padded to nine columns, as the expected rows show.
			var board = LevelInfo.LoadLevel("turnLimit: 10\nitems: 1234\n --- \n|zx.|\n|cvz|\n --- \n").GetBoard<EditorBoard>();
			board.Attach(new Frame());
			board.InitUndoRedo();
			var changes = 0;
			board.OnBoardChanged = () => changes++;
			var original = board.SaveToString();

			board.ShiftLeft();
			var shifted = board.SaveToString();
			// Shifting left wraps the first column to the last, so "zx." becomes "x.......z".
			Assert.Equal(new[] { "|x.......z|", "|vz......c|" }, shifted.Split('\n').Skip(1).Take(2));
			Assert.True(board.NeedSave());
			board.Undo();
			Assert.Equal(original, board.SaveToString());
			Assert.False(board.NeedSave());
			board.Redo();
			Assert.Equal(shifted, board.SaveToString());
			board.Saved();
			Assert.False(board.NeedSave());

			board.Undo();
			// A new edit after an undo drops the undone shift, so the Redo that follows does
			// nothing.
			board.ShiftUp();
			board.Redo();
			var rows = board.SaveToString().Split('\n');
			// Shifting up wraps the top row to the bottom row, index 11 of the split text.
			Assert.Equal(new[] { "|cvz......|", "|zx.......|" }, new[] { rows[1], rows[11] });
			Assert.True(board.NeedSave());
			board.Undo();
			board.Undo();
			Assert.Equal(original, board.SaveToString());
			// Six changes: shift, undo, redo, undo, shift up, undo. The empty Redo and the last
			// Undo, with nothing left to undo, raise no change.
			Assert.Equal(6, changes);
		});

		/// <summary>Runs with a folder of its own (or one in it) as the working directory, with these files in it.</summary>
		static void InFolder(string folder, Dictionary<string, string> files, Action action, string work = "")
		{
			var previous = Directory.GetCurrentDirectory();
			Directory.CreateDirectory(folder);
			foreach (var f in files) {
				// Creates each file's subfolders before writing it.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, f.Key)));
				File.WriteAllText(Path.Combine(folder, f.Key), f.Value);
			}
			Directory.CreateDirectory(Path.Combine(folder, work));
			// The working directory is restored in finally, even if the action throws.
			Directory.SetCurrentDirectory(Path.Combine(folder, work));
			try {
				action();
			} finally {
				Directory.SetCurrentDirectory(previous);
			}
		}

		[Fact]
		public void LanguageCharactersAreExtractedFromTheDictionariesWithTheOptionsOwnCharacters() => Game.Play(() => {
			var folder = Path.Combine(Path.GetTempPath(), "match-chars-" + Guid.NewGuid());
			var options = "{\"Languages\": {\"JP\": {\"IncludeCharacters\": \"0213\", \"ExcludeCharacters\": \"ー\", \"Comments\": []}}}";
			using (Game.Bundle(new Dictionary<string, string> {
				["Dictionary.JP.txt"] = "[Play]\nプレー\n[Two lines]\nあい\nう\n",
				["Dictionary.KR.txt"] = "[Play]\n플레이\n",
				["Dictionary.CN.txt"] = "[Play]\n玩\n",
				["Dictionary.TW.txt"] = "[Play]\n玩耍\n",
			})) {
				// The tool runs three folders deep, yet its output is read from the folder's
				// Tools/Localization.
				InFolder(folder, new Dictionary<string, string> { ["Tools/Localization/Options.json"] = options },
					Utility.ExtractJapaneseKoreanAndChineseCharacters, Path.Combine("a", "b", "c"));
			}

			string Characters(string file) => File.ReadAllText(Path.Combine(folder, "Tools", "Localization", file));
			// The result is the dictionary text plus IncludeCharacters, without the excluded "ー"
			// or the section names, in code-point order with no repeats.
			Assert.Equal("0123あいうプレ", Characters("JapaneseCharacters.txt"));
			Assert.Equal("레이플", Characters("KoreanCharacters.txt"));
			Assert.Equal("玩", Characters("ChineseCharacters.txt"));
			Assert.Equal("玩耍", Characters("ChineseTWCharacters.txt"));
			Directory.Delete(folder, true);
		});

		[Fact]
		public void LevelStatisticsAreAggregatedByLevelTierAndDesignedFailRate() => Game.Play(() => {
			string Row(string level, string failRate, string tier, string result, string shuffles) =>
				string.Join("\t", new[] { "0", "1", level, failRate, tier, result }.Concat(Enumerable.Repeat("", 24)).Concat(new[] { shuffles })) + "\n";
			var folder = Path.Combine(Path.GetTempPath(), "match-stats-" + Guid.NewGuid());
			var statistics = "header\n" + Row("L1", "50", "1", "Win", "1") + Row("L2", "hard", "2", "Win", "x") + Row("L1", "50", "1", "Lose", "0") +
				Row("L1", "50", "1", "Lose", "2") + Row("L1", "50", "1", "Lose", "") + Row("L1", "50", "2", "Abort", "");
			InFolder(folder, new Dictionary<string, string> { ["statistics.tsv"] = statistics }, AggregateLevelsStatistics.Do);

			// L1 tier 1 has 3 losses in 4 attempts: 75.00, and 25.00 above its designed 50. The
			// abort-only L1 tier 2 counts 0 attempts, so 0/0 gives NaN. The non-numeric "hard"
			// leaves Diff empty.
			Assert.Equal(new[] {
				"Level\tTier\tDesignedFailRate\tAttempts\tFailRate\tDiff\tShuffleChance",
				"L1\t1\t50\t4\t75.00\t25.00\t75.00",
				"L2\t2\thard\t1\t0.00\t\t0.00",
				"L1\t2\t50\t0\tNaN\tNaN\tNaN",
			}, File.ReadAllLines(Path.Combine(folder, "aggregatedStatistics.tsv")));
			Directory.Delete(folder, true);
		});

		/// <summary>CityTest's report on Andy's Room with this config file, a line a check.</summary>
		static string[] CityTestReport(string config)
		{
			var output = new StringWriter();
			var console = Console.Out;
			Console.SetOut(output);
			try {
				using (Game.Bundle(new Dictionary<string, string> { ["Levels/" + City.AndysRoom.ConfigName()] = config })) {
					// CityTest is found by name through reflection in City's assembly and run with
					// Andy's Room.
					var test = Activator.CreateInstance(typeof(City).Assembly.GetType("Match.CityTest"), City.AndysRoom);
					test.GetType().GetMethod("PerformTests").Invoke(test, null);
				}
			} finally {
				// Console output is restored even when the check throws.
				Console.SetOut(console);
			}
			// Empty lines are dropped, so each element is one line the checker printed.
			return output.ToString().Split(System.Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
		}

		[Fact]
		public void CityTestChecksACityToTheEndAndReportsWhatIsMissing() => Game.Play(() => {
			var withoutBuildings = "{\"Version\": 1, \"Levels\": [], \"KeyBuildings\": [], \"RegularMatchArounds\": [], \"Collectibles\": [], \"Offers\": [], \"Branches\": []}";
			Assert.Equal(new[] { "Performing tests for city AndysRoom...", "City config doesn't define any Key Buildings" }, CityTestReport(withoutBuildings));

			var damaged = CityTestReport("{ damaged");
			Assert.Equal(2, damaged.Length);
			// A config that cannot be parsed gives the heading and one error line.
			Assert.StartsWith("Can't load city config file: ", damaged[1]);
		});

		[Fact]
		public void TimeOfMoreThanADayIsShownWithItsDays() => Game.Play(() => {
			// 1500 minutes is 25 hours, shown as one day and one hour; 150 minutes has no days.
			Assert.Equal("1d 1h", Toolbox.GetPrettyFormattedTime(TimeSpan.FromMinutes(1500)));
			Assert.Equal("2h 30m", Toolbox.GetPrettyFormattedTime(TimeSpan.FromMinutes(150)));
		});
	}
}
