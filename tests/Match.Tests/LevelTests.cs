/*
 * Loads a two-tier level file from the bundle into a tier pack, checks its turns, board cells,
 * items and goals, and writes the board and the pack back to compare them with the source text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class LevelTests
	{
		/// <summary>
		/// 9 columns by 11 rows: one mixed row, then 10 rows of O cells.
		/// </summary>
		static readonly string Board =
			" --------- \n" +
			"|.zxcvbO?@|\n" +
			string.Concat(Enumerable.Repeat("|OOOOOOOOO|\n", 10)) +
			" --------- \n";

		static readonly string File =
			"Tier 1\n" +
			"StatisticsKey: 00000000-0000-0000-00aa-000000000001\n" +
			"turnLimit: 12\n" +
			"scoreGoal: 1000\n" +
			"MarbleKindGoal: 4\n" +
			"MarbleCountGoal: 30\n" +
			"items: 1234\n" +
			Board + "\n" +
			"Tier 2\n" +
			"StatisticsKey: 00000000-0000-0000-00aa-000000000002\n" +
			"turnLimit: 10\n" +
			"items: 1234\n" +
			Board + "\n";

		[Fact]
		public void LevelFileLoadsIntoABoardWithItsCellsItemsAndGoalsAndWritesBackTheSame() => Game.Play(() => {
			var key = Guid.NewGuid();
			LevelInfoTierPack pack;
			using (Game.Bundle(new Dictionary<string, string> { ["Levels/Pool/" + key + ".txt"] = File })) {
				pack = CityConfig.LoadTierPackFromDisk(new LevelTierPackConfig { Order = 4, Level = new LevelIdentifier(key) });
			}

			Assert.Equal(2, pack.Count);
			// An Order of 4 gives a LevelIndex of 3, so the index counts from zero.
			Assert.Equal(3, pack.LevelIndex);
			Assert.Equal(12, pack[0].turnLimit);
			Assert.Equal(10, pack[1].turnLimit);
			var board = pack[0].GetBoard<LogicBoard>();
			Assert.Null(board.GetCell(0, 0));
			Assert.Equal(new[] { ItemKind.ItemMarble1, ItemKind.ItemMarble2, ItemKind.ItemMarble3, ItemKind.ItemMarble4, ItemKind.ItemMarble5 },
				Enumerable.Range(1, 5).Select(x => board.GetCell(x, 0).Item.kind));
			Assert.Null(board.GetCell(6, 0).Item);
			Assert.Equal(CellBlocker.Chain, board.GetCell(7, 0).blocked);
			Assert.Equal(1, board.GetCell(8, 0).armour);
			// 9 × 11 = 99 cells, less the single null cell at (0,0), leaves 98.
			Assert.Equal(9 * 11 - 1, board.EnumerateCells().Count());
			var goals = BoardGoal.GetGoals(pack[0]);
			Assert.Equal(new[] { GoalType.Score, GoalType.Tile, GoalType.Marble1 }, goals.Select(g => g.Type));
			// The targets follow the goal order: 1000 from scoreGoal, 1, then 30 from
			// MarbleCountGoal.
			Assert.Equal(new[] { 1000, 1, 30 }, goals.Select(g => g.Target));

			Assert.Equal(Board, board.SaveToString());
			var saved = new MemoryStream();
			pack.SaveTiers(saved);
			// The UTF-8 save must match the file byte for byte, so the tier order, keys and
			// newlines all have to survive the load.
			Assert.Equal(File, Encoding.UTF8.GetString(saved.ToArray()));
		});
	}
}
