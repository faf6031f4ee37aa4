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
		internal const string Pool = "Levels/Pool/00000000-0000-0000-0001-000000000001.txt";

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
			ApplicationData.Instance.Progress.GetCityData(City.AndysRoom).Levels.Clear();
			steps();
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

				// The line bomb swiped onto the area bomb clears three rows (9 to 11) and three columns (4 to 6)
				// about the cell it went to.
				var hit = board.EnumerateCells().Where(c => c.Y >= 9 || c.X >= 4 && c.X <= 6).Select(c => c.Item).ToList();
				Swap(board, 4, 10, 1, 0);
				Assert.DoesNotContain(board.EnumerateItems(), hit.Contains);
			}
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
				PlayTests.CloseRecap();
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
			}
		});

		/// <summary>
		/// Two bonuses side by side on the bottom row (p is a colour bomb in the board, the others are
		/// placed by the level) are swapped, the first onto the second at (4,10): once the board settles,
		/// the marbles of the cells the combo covers are gone. A kite flies to an armoured marble of row 2
		/// (armoured at the columns given), its first kind of target, and carries its partner there.
		/// </summary>
		[Theory]
		[InlineData("kite", "horizontal bomb", "4", "diamond 4 10 1, rows 2 2")]
		[InlineData("kite", "area bomb", "8", "diamond 4 10 1, diamond 8 2 2")]
		[InlineData("kite", "kite", "1 4 7", "square 4 10 1, diamond 1 2 0, diamond 4 2 0, diamond 7 2 0")]
		[InlineData("horizontal bomb", "vertical bomb", "", "rows 10 10, columns 4 4")]
		[InlineData("area bomb", "area bomb", "", "diamond 4 10 3")]
		[InlineData("p", "p", "", "rows 0 10")]
		[InlineData("p", "vertical bomb", "", "lines of a colour")]
		public void TwoSwappedBonusesFireTheirCombo(string first, string second, string armoured, string cleared) => Game.Play(() => {
			var rows = Moves.Take(10).Append($"|zxc{(first == "p" ? 'p' : 'v')}{(second == "p" ? 'p' : 'b')}zxcv|")
				.Concat(new[] { first, second }.Select((e, i) => e == "p" ? "" : $"Extra: {e} at {3 + i}x10").Where(e => e != "")).ToArray();
			foreach (var x in armoured.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse)) {
				rows[2] = rows[2].Remove(x + 1, 1).Insert(x + 1, "asdfg"["zxcvb".IndexOf(rows[2][x + 1])].ToString());
			}
			using (Game.Bundle(new Dictionary<string, string> { [Pool] = Level("turnLimit: 5\nMarbleKindGoal: 4\nMarbleCountGoal: 99", rows) })) {
				var screen = PlayTests.Open();
				var board = screen.board;
				Assert.True(board.GetCell(3, 10).Item.IsBonusOrFlash && board.GetCell(4, 10).Item.IsBonusOrFlash);
				var before = board.EnumerateCells().ToDictionary(c => c.Coordinate, c => c.Item);

				Swap(board, 3, 10, 1, 0);

				var left = board.EnumerateItems().ToHashSet();
				bool Gone(IntVector2 c) => !left.Contains(before[c]);
				bool LineGone(IntVector2 c) => before.Keys.Where(o => o.Y == c.Y).All(Gone) || before.Keys.Where(o => o.X == c.X).All(Gone);
				if (cleared == "lines of a colour") {
					// Each marble of one colour becomes a line bomb, across or down at random, that clears its line.
					Assert.Contains(before.Values.Where(i => i.IsMarble).Select(i => i.kind).Distinct(), kind => before.Keys.Where(c => before[c].kind == kind).All(LineGone));
				} else {
					foreach (var shape in cleared.Split(", ")) {
						Assert.All(before.Keys.Where(c => Covers(shape, c)), c => Assert.True(Gone(c), $"{shape}: ({c.X},{c.Y}) was not cleared"));
					}
				}
				Assert.Equal(1, board.TurnsMade);
			}
		});

		/// <summary>"rows a b" and "columns a b" (from, to), or the cells within r steps of (x, y): "diamond x y r" straight, "square x y r" diagonals too.</summary>
		static bool Covers(string shape, IntVector2 c)
		{
			var n = shape.Split(' ').Skip(1).Select(int.Parse).ToArray();
			switch (shape.Split(' ')[0]) {
			case "rows":
				return c.Y >= n[0] && c.Y <= n[1];
			case "columns":
				return c.X >= n[0] && c.X <= n[1];
			}
			var (dx, dy) = (System.Math.Abs(c.X - n[0]), System.Math.Abs(c.Y - n[1]));
			return (shape.StartsWith("diamond") ? dx + dy : System.Math.Max(dx, dy)) <= n[2];
		}

		/// <summary>A board of cells to fill (O) opens filled with the level's marbles, with no match and with moves.</summary>
		[Fact]
		public void ABoardOfCellsToFillOpensWithTheLevelsMarblesAndNoMatch() => Game.Play(() => {
			using (Game.Bundle(new Dictionary<string, string> { [Pool] = Level("turnLimit: 5\nMarbleKindGoal: 4\nMarbleCountGoal: 99", Enumerable.Repeat("|OOOOOOOOO|", 11).ToArray()) })) {
				var screen = PlayTests.Open();
				var board = screen.board;

				Assert.Equal(99, board.EnumerateItems().Count(i => i.kind >= ItemKind.ItemMarble1 && i.kind <= ItemKind.ItemMarble4));
				Assert.False(board.HasMatches());
			}
		});
	}
}
