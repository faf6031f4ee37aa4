using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class BoostersTests
	{
		// Bonuses are put on generated marbles (O): four rows of them over marbles with three moves.
		static readonly string[] Rows = {
			"|OOOOOOOOO|", "|OOOOOOOOO|", "|OOOOOOOOO|", "|OOOOOOOOO|", "|vbzxcvbzx|", "|zxcvbxxcv|",
			"|cvbzxcvbz|", "|bzxcvbzxc|", "|xcvbcxcvb|", "|vbbxcvbzx|", "|zxcvbzxcv|"
		};

		/// <summary>
		/// The three boosters, selected on Andy's Room's first level's pre-level dialog as the map opens it, are
		/// spent and put their bonuses on the board as the level starts; then the shovel, tapped and put on a cell, breaks it.
		/// </summary>
		[Fact]
		public void BoostersSelectedBeforeTheLevelPutTheirBonusesOnTheBoardAndTheShovelBreaksATappedCell() => Game.Play(() => {
			var boosters = new[] { BoosterType.Lightning, BoosterType.Energy, BoosterType.Kites };
			foreach (var booster in boosters) {
				booster.UnlockBooster();
				booster.SetCount(2);
			}
			PowerUpType.Shovel.UnlockPowerUp();
			PowerUpType.Shovel.SetCount(2);
			using (Game.Bundle(new Dictionary<string, string> { [BoardTests.Pool] = BoardTests.Level("turnLimit: 5\nscoreGoal: 99999", Rows) })) {
				CityConfig.Invalidate();
				var levels = new LevelsGroup(City.AndysRoom);
				levels.Load();
				var tracker = new NormalLevelTracker(City.AndysRoom, levels, 0, null, false, i => null);
				var previous = Dialog.VisibleDialogs.ToList();
				var dialog = tracker.ShowStartLevelDialog(() => { tracker.Play(); return tracker.GameScreen; }, null);
				Assert.True(Game.RunUntil(() => Dialog.Top == dialog, 5), "the pre-level dialog did not open");
				// A slot's tap selects its booster, then stops at the scene's visible booster icon (Boosters.cs:368).
				Assert.All(boosters, b => Assert.False(b.IsSelected()));
				boosters.ToList().ForEach(b => b.SetSelected(true));
				dialog.Root["BtnPlay"].Tap();
				Assert.True(Game.RunUntil(() => tracker.GameScreen?.IsInitialized == true, 20), "the level did not open");
				var screen = tracker.GameScreen;
				var board = screen.board;
				previous.ForEach(d => d.Close());

				Assert.True(Game.RunUntil(() => board.EnumerateItems().Count(i => i.IsBonusOrFlash) == 7, 10), "the boosters' bonuses were not placed");
				BoardTests.Settle(board);
				var kinds = board.EnumerateItems().Where(i => i.IsBonusOrFlash).Select(i => i.kind).OrderBy(k => k);
				Assert.Equal(new[] { ItemKind.HorizontalBomb, ItemKind.VerticalBomb, ItemKind.AreaBomb, ItemKind.Kite, ItemKind.Kite, ItemKind.Kite, ItemKind.ItemFlashBombKind }, kinds);
				Assert.All(boosters, b => Assert.Equal(1, b.GetCount()));
				Assert.All(boosters, b => Assert.False(b.IsSelected()));

				var cell = board.EnumerateCells().First(c => c.Item.IsMarble);
				var item = cell.Item;
				screen.Root["PowerUpButtonShovel/ActualBoosterButton"].Tap();
				Game.RunUntil(() => false, 0.1f);
				Lime.Application.Input.Simulator.SetMousePosition(board.Frame.LocalToWorldTransform.TransformVector(board.CellCenter(cell.X, cell.Y)));
				Lime.Application.Input.PressKey(Key.Mouse0);
				Assert.True(Game.RunUntil(() => cell.Item != item, 5), "the shovel broke nothing");
				BoardTests.Settle(board);
				Assert.Equal(1, PowerUpType.Shovel.GetCount());
				Assert.Equal(5, screen.TurnsLeft);
			}
		});
	}
}
