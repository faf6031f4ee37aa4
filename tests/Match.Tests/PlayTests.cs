/*
 * Plays the first level of a city through the real game screen, with the level files supplied by
 * the test through Game.Bundle. Open marks the first level's tutorials as shown, loads the city's
 * levels and plays the first one through a NormalLevelTracker, then waits until the screen is
 * initialized and the dialogs that were up before have closed. Moves go through the board's
 * TrySwapOrSwing. Game.RunUntil runs the game until a condition holds or a limit passes, so each
 * assert sees the state after the animations end. Level writes the same board into all three
 * tiers, so the result does not depend on which tier is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.GameScreen;
using Match.Tutorial;
using Xunit;

namespace Match.Tests
{
	/// <summary>
	/// All tests in this collection share one running game and its saved progress, and xUnit never
	/// runs tests of the same collection in parallel.
	/// </summary>
	[Collection(Game.Collection)]
	public class PlayTests
	{
		/// <summary>
		/// Appending "1.txt" or "2.txt" gives the file of the pool's first or second level, which
		/// the tests replace through Game.Bundle.
		/// </summary>
		internal const string Pool = "Levels/Pool/00000000-0000-0000-0001-00000000000";

		// Marbles 1-4 (z, x, c, v) with no line of three; swapping (2,0) right makes v v v at (0-2,0).
		internal static string Level(int turns, int goal, string limit = "turnLimit") => string.Concat(Enumerable.Range(1, 3).Select(tier =>
			$"Tier {tier}\nStatisticsKey: 00000000-0000-0000-00bb-000000000001\n{limit}: {turns}\nMarbleKindGoal: 4\nMarbleCountGoal: {goal}\nitems: 1234\n" +
			" --------- \n|vvxvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n" +
			"|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n --------- \n\n"));

		/// <summary>
		/// The city's first level (Andy's Room's unless another is named), opened from the screen that
		/// was up as the map opens one; its board in test mode, so what falls in is the same on every run.
		/// </summary>
		internal static GameScreen Open(City city = City.AndysRoom)
		{
			// The player has seen the first level's tutorials (InGameTutorial.ShowIfRequired).
			TutorialType.Match3.SetAsShown();
			// Both tutorials are marked before the tracker plays the level, so no tutorial dialog
			// covers the board.
			TutorialType.Goals.SetAsShown();
			CityConfig.Invalidate();
			var levels = new LevelsGroup(city);
			levels.Load();
			// Index 0 selects the group's first level.
			var tracker = new NormalLevelTracker(city, levels, 0, null, false, i => null);
			// Takes a copy of the dialogs open before Play, because the list changes as the level
			// opens and these dialogs must be closed later.
			var previous = Dialog.VisibleDialogs.ToList();
			tracker.Play();
			// The old dialogs are closed only after the screen has initialized, which is what the
			// map does when it opens a level.
			tracker.GameScreen.DoAfterInitialization(() => previous.ForEach(d => d.Close()));
			// Waits up to 20 until the screen is initialized and no dialog from the earlier list
			// is still visible.
			Assert.True(Game.RunUntil(() => tracker.GameScreen.IsInitialized && !previous.Any(d => Dialog.VisibleDialogs.Contains(d)), 20), "the level did not open");
			// Test mode is switched on only after initialization, because the board is set up
			// during initialization.
			tracker.GameScreen.board.EnableTestMode();
			return tracker.GameScreen;
		}

		/// <summary>
		/// The recap a won level shows, closed. Behind it the map loads, and its frame flies in on Woody's
		/// hand before it can be claimed: both stop at their blank scenes (DESIGN.md "Blank scenes").
		/// </summary>
		internal static void CloseRecap()
		{
			// Matches the recap by its type name.
			Assert.True(Game.RunUntil(() => Dialog.Top?.GetType().Name == "LevelRecapDialog", 10), "no recap was shown");
			var recap = Dialog.Top;
			// Clearing OnAfterShow and stopping the recap's tasks keeps anything it has scheduled
			// from running after Close.
			recap.OnAfterShow = null;
			recap.Root.Tasks.Stop();
			recap.Close();
		}

		/// <summary>
		/// Swaps the cell at (x, y) with its right-hand neighbour, then waits up to 5 for that cell
		/// to go idle and the turn to finish.
		/// </summary>
		static void Swap(PlayBoard board, int x, int y)
		{
			board.TrySwapOrSwing(new IntVector2(x, y), 1, 0);
			Assert.True(Game.RunUntil(() => board.GetCell(x, y).state == CellState.Idle && !board.IsProcessingTurn(), 5), "the turn did not end");
		}

		/// <summary>
		/// Level(5, 6) gives five turns, so the swaps here cannot end the level.
		/// </summary>
		[Fact]
		public void SwapMakingALineOfThreeClearsCountsAndRefillsOneMakingNoneIsUndoneForFree() => Game.Play(() => {
			using (Game.Bundle(new Dictionary<string, string> { [Pool + "1.txt"] = Level(5, 6) })) {
				var screen = Open();
				var board = screen.board;
				var goal = screen.Goals.Single();
				// Stores the turn count so the test can show that only a swap that makes a match
				// uses a turn.
				var turns = board.MaxSwappingPairs;
				Assert.Equal(GoalType.Marble1, goal.Type);

				// In the bottom row, z x become x z, which makes no line, so the swap is undone:
				// both kinds are back in place and neither the turns nor the goal change.
				Swap(board, 0, 10);
				Assert.Equal(ItemKind.ItemMarble1, board.GetCell(0, 10).Item.kind);
				Assert.Equal(ItemKind.ItemMarble2, board.GetCell(1, 10).Item.kind);
				Assert.Equal(turns, board.MaxSwappingPairs);
				Assert.Equal(0, goal.Current());

				// (2,0) x and (3,0) v become v x, which makes v v v at (0-2,0); the three marbles
				// are cleared and counted, and one turn is used.
				Swap(board, 2, 0);
				Assert.Equal(3, goal.Current());
				Assert.Equal(turns - 1, board.MaxSwappingPairs);
				// The x moved in the swap stays at (3,0).
				Assert.Equal(ItemKind.ItemMarble2, board.GetCell(3, 0).Item.kind);
				Assert.All(Enumerable.Range(0, 3), x => Assert.True(board.GetCell(x, 0).Item?.IsMarble));
				// Cell (0,1) still holds its c, so the cleared top cells were refilled from above
				// and the row below did not move.
				Assert.Equal(ItemKind.ItemMarble3, board.GetCell(0, 1).Item.kind);
			}
		});

		/// <summary>
		/// Level(1, 3) gives one turn and a goal of 3, and the one swap that clears three marbles
		/// meets it. The second file is there so that a next level can be offered.
		/// </summary>
		[Fact]
		public void LevelWhoseGoalIsReachedWithinItsTurnsIsWonAndTheNextOneOffered() => Game.Play(() => {
			using (Game.Bundle(new Dictionary<string, string> { [Pool + "1.txt"] = Level(1, 3), [Pool + "2.txt"] = Level(1, 3) })) {
				var screen = Open();
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;
				// Counts the levels recorded as played in this city, so the test can check that
				// the win adds one.
				var levelsWon = ApplicationData.Instance.Progress.GetCityData(City.AndysRoom).Levels.Count;

				screen.board.TrySwapOrSwing(new IntVector2(2, 0), 1, 0);

				Assert.True(Game.RunUntil(() => result != null, 10), "the level did not end");
				Assert.True(result.IsWon);
				Assert.False(result.IsLose);
				Assert.Equal(levelsWon + 1, ApplicationData.Instance.Progress.GetCityData(City.AndysRoom).Levels.Count);
				CloseRecap();
				Assert.True(Game.RunUntil(() => Dialog.Top is StartLevelDialog, 5), "the next level was not offered");
			}
		});

		/// <summary>
		/// Level(1, 6) gives one turn for a goal of 6, so the single swap uses up the turns without
		/// reaching the goal.
		/// </summary>
		[Fact]
		public void LevelWhoseTurnsRunOutIsLostAndCostsALife() => Game.Play(() => {
			// Marked as shown so that running out of moves goes straight to the EndOfLimits
			// dialog.
			TutorialType.OutOfMoves.SetAsShown();
			using (Game.Bundle(new Dictionary<string, string> { [Pool + "1.txt"] = Level(1, 6) })) {
				var screen = Open();
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;
				var lives = ApplicationData.Instance.Progress.Lives;

				screen.board.TrySwapOrSwing(new IntVector2(2, 0), 1, 0);
				Assert.True(Game.RunUntil(() => Dialog.Top is EndOfLimits, 10), "no more moves were offered");
				// Giving up on the offer of more moves leads to the lose dialog, and tapping its
				// play button ends the level.
				Dialog.Top.Root["BtnGiveUp"].Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top is LoseLevel, 5), "the level was not lost");
				Dialog.Top.Root["BtnPlay"].Tap();

				Assert.True(Game.RunUntil(() => result != null, 5), "the level did not end");
				Assert.True(result.IsLose);
				Assert.False(result.IsWon);
				Assert.Equal(lives - 1, ApplicationData.Instance.Progress.Lives);
				Assert.True(Game.RunUntil(() => Dialog.Top is StartLevelDialog, 5), "the level was not offered again");
			}
		});
	}
}
