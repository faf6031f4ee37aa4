using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.GameScreen;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class BoardTests
	{
		internal const string Pool = "Levels/Pool/00000000-0000-0000-0002-000000000001.txt";

		/// <summary>Five colours with no match and five moves, e.g. (4,5) down.</summary>
		internal static readonly string[] Moves = {
			"|zccvbzxcv|", "|cvbzxcvbz|", "|bzxcvbzxc|", "|xcvbzxczb|", "|vbzxcvbzx|", "|zxcvbxxcv|",
			"|cvbzxcvbz|", "|bzxcvbzxc|", "|xcvbcxcvb|", "|vbbxcvbzx|", "|zxcvbzxcv|"
		};

		/// <summary>Andy's Room's first level as its three tiers, each with these fields and board rows.</summary>
		internal static string Level(string fields, params string[] rows) => string.Concat(Enumerable.Range(1, 3).Select(tier =>
			$"Tier {tier}\nStatisticsKey: 00000000-0000-0000-00bb-00000000000{tier}\nitems: 1234\n{fields}\n --------- \n" +
			string.Concat(rows.Where(r => r[0] == '|').Select(r => r + "\n")) + " --------- \n" +
			string.Concat(rows.Where(r => r[0] != '|').Select(r => r + "\n")) + "\n"));

		/// <summary>
		/// The steps run with no level of Andy's Room won, so its first level is the one to play and a win
		/// offers the next level (a won level played again would open the map, whose scene is blank).
		/// </summary>
		internal static void AsFirstLevel(System.Action steps)
		{
			var levelsWon = ApplicationData.Instance.Progress.GetCityData(City.AndysRoom).Levels;
			var saved = levelsWon.ToList();
			levelsWon.Clear();
			try {
				steps();
			} finally {
				levelsWon.Clear();
				levelsWon.AddRange(saved);
				CityConfig.Invalidate();
			}
		}

		internal static void Settle(PlayBoard board)
		{
			Assert.True(Game.RunUntil(() => !board.IsProcessingTurn() && board.EnumerateCells().All(c => c.state == CellState.Idle), 10), "the board did not settle");
		}

		internal static void Swap(PlayBoard board, int x, int y, int dx, int dy)
		{
			Assert.True(board.CanSwap(new IntVector2(x, y), new IntVector2(dx, dy)), $"({x},{y}) can't be swapped");
			board.TrySwapOrSwing(new IntVector2(x, y), dx, dy);
			Settle(board);
		}

		/// <summary>The bonus a match made at (x, y) is swiped onto a neighbouring marble.</summary>
		static void Fire(PlayBoard board, int x, int y, ItemKind kind)
		{
			var at = new IntVector2(x, y);
			Assert.Equal(kind, board.GetCell(at).Item?.kind);
			var dir = new[] { IntVector2.Up, IntVector2.Down, IntVector2.Left, IntVector2.Right }
				.First(d => board.CanSwap(at, d) && board.GetCell(at + d).Item.IsMarble);
			Swap(board, x, y, dir.X, dir.Y);
			Assert.NotEqual(kind, board.GetCell(at).Item?.kind);
		}

		// Swap (2,0) down: five z across the top; (1,10) up: an L of c; (8,10) left: a square of x; the
		// bottom row holds a line bomb beside an area bomb.
		[Fact]
		public void FiveInARowACrossAndASquareMakeAColourBombAnAreaBombAndAKiteThatFireWhenSwipedAndTwoSwappedBonusesFireTogether() => Game.Play(() => {
			var level = Level("turnLimit: 30\nMarbleKindGoal: 4\nMarbleCountGoal: 99",
				"|zzmzznxcv|", "|cvzzxcvbz|", "|bzxcvbzxc|", "|xcvbzxcvb|", "|vbzxcvbzx|", "|zxcvbzxcv|",
				"|cvbzxcvbz|", "|bcxcvbzxc|", "|xcvbzxcvb|", "|vbccnvxxn|", "|zccvbzxcx|",
				"Extra: horizontal bomb at 4x10", "Extra: area bomb at 5x10");
			using (Game.Bundle(new Dictionary<string, string> { [Pool] = level })) {
				var screen = PlayTests.Open();
				var board = screen.board;

				Swap(board, 2, 0, 0, 1);
				Fire(board, 2, 0, ItemKind.ItemFlashBombKind);
				Assert.True(board.ExplodedLightningBombs > 0);

				Swap(board, 1, 10, 0, -1);
				Fire(board, 1, 9, ItemKind.AreaBomb);
				Assert.True(board.ExplodedAreaBombs > 0);

				Swap(board, 8, 10, -1, 0);
				Fire(board, 7, 10, ItemKind.Kite);
				Assert.True(board.ExplodedKites > 0);

				var lines = board.ExplodedLineBombs;
				var bombs = board.ExplodedAreaBombs;
				Swap(board, 4, 10, 1, 0);
				Assert.True(board.ExplodedLineBombs > lines);
				Assert.True(board.ExplodedAreaBombs > bombs);
				screen.Close();
			}
			CityConfig.Invalidate();
		});

		// One swap at the bottom matches three c under the drop (+) and beside the obstacle (1).
		[Fact]
		public void AMatchBesideAnObstacleBreaksItAndOneUnderADropLetsItFallOutAndBothGoalsWinTheLevel() => Game.Play(() => AsFirstLevel(() => {
			var level = Level("turnLimit: 5\nObstacleGoal: 1",
				"|zxcvbzxcv|", "|cvbzxcvbz|", "|bzxcvbzxc|", "|xcvbzxcvb|", "|vbzxcvbzx|", "|zxcvbzxcv|",
				"|cvbzxcvbz|", "|bzxc+bzxc|", "|xcvbcxcvb|", "|vbz1cvbzx|", "|zxcvbcxcv|");
			using (Game.Bundle(new Dictionary<string, string> { [Pool] = level })) {
				var screen = PlayTests.Open();
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;
				Assert.Equal(new[] { GoalType.Drop, GoalType.Obstacle }, screen.Goals.Select(g => g.Type).OrderBy(t => t));

				screen.board.TrySwapOrSwing(new IntVector2(5, 10), -1, 0);

				Assert.True(Game.RunUntil(() => result != null, 20), "the level did not end");
				Assert.True(result.IsWon);
				Assert.Equal(1, screen.board.RemovedObstacleCount);
				Assert.Equal(0, screen.board.NumCornerstones());
				Assert.True(Game.RunUntil(() => Dialog.Top is StartLevelDialog, 5), "the next level was not offered");
			}
		}));

		// Five colours along the diagonals: no swap makes a match.
		[Fact]
		public void ABoardWithNoMovesIsReshuffledIntoOneWithMoves() => Game.Play(() => {
			var level = Level("turnLimit: 5\nMarbleKindGoal: 4\nMarbleCountGoal: 99",
				"|zxcvbzxcv|", "|xcvbzxcvb|", "|cvbzxcvbz|", "|vbzxcvbzx|", "|bzxcvbzxc|", "|zxcvbzxcv|",
				"|xcvbzxcvb|", "|cvbzxcvbz|", "|vbzxcvbzx|", "|bzxcvbzxc|", "|zxcvbzxcv|");
			using (Game.Bundle(new Dictionary<string, string> { [Pool] = level })) {
				var screen = PlayTests.Open();
				var board = screen.board;
				var kinds = board.EnumerateItems().Select(i => i.kind).ToList();

				Assert.True(Game.RunUntil(() => screen.GetNumShuffles() > 0, 10), "the board was not reshuffled");
				Assert.NotEqual(kinds, board.EnumerateItems().Select(i => i.kind));
				Assert.Equal(kinds.OrderBy(k => k), board.EnumerateItems().Select(i => i.kind).OrderBy(k => k));
				Settle(board);
				Assert.True(board.HasMoves());
				screen.Close();
			}
			CityConfig.Invalidate();
		});
	}
}
