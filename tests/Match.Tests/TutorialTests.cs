using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
using Match.Tutorial;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class TutorialTests
	{
		const string Building = "Levels/Pool/00000000-0000-0000-0002-000000000001.txt";

		// A drop (+) over a row where one swap matches three under it.
		static readonly string Level = BoardTests.Level("turnLimit: 5",
			"|zxcvbzxcv|", "|cvbzxcvbz|", "|bzxcvbzxc|", "|xcvbzxcvb|", "|vbzxcvbzx|", "|zxcvbzxcv|",
			"|cvbzxcvbz|", "|bzx+vbzxc|", "|xncczxcvb|", "|vbzxcvbzx|", "|zxcvbzxcv|");

		/// <summary>
		/// Andy's Room's first key building, played as the map plays one: as it starts, the drop
		/// tutorial points at the one swap under the drop, goes on when it is made and ends with "Got it"; it is then kept
		/// as shown (GameProgress.ShownTutorials), and the level played again shows it no more.
		/// </summary>
		[Fact]
		public void AKeyBuildingsDropTutorialIsShownOnceAndKeptAsShown() => Game.Play(() => {
			TutorialType.DropKB.Reset();
			using (Game.Bundle(new Dictionary<string, string> { [Building] = Level })) {
				var screen = Open();
				Assert.True(Game.RunUntil(() => Dialog.Top is TutorialDialog, 5), "no tutorial was shown");
				var first = Dialog.Top;
				var open = screen.board.EnumerateCells().Where(c => !c.isSqueezed).ToList();
				Assert.Equal(new[] { new IntVector2(4, 8), new IntVector2(4, 9) }, open.Select(c => c.Coordinate).OrderBy(c => c.Y));
				screen.board.TrySwapOrSwing(new IntVector2(4, 8), 0, 1);
				Assert.True(Game.RunUntil(() => Dialog.Top is TutorialDialog && Dialog.Top != first, 10), "the tutorial did not go on after the swap");
				Assert.False(TutorialType.DropKB.IsShown());
				Dialog.Top.Root["BtnX"].Tap();
				Assert.True(Game.RunUntil(() => TutorialType.DropKB.IsShown(), 5), "the tutorial did not end");
				screen.Close();

				Open();
				Assert.False(Game.RunUntil(() => Dialog.Top is TutorialDialog, 3), "the tutorial was shown again");
			}
		});

		/// <summary>
		/// Andy's Room's first key building as it ships: its level has the drop that its start reads
		/// (GameScreen.InitStoryStuff's soldiers).
		/// </summary>
		[Fact]
		public void TheFirstKeyBuildingsShippedLevelHasTheDropItsStartReads() => Game.Play(() => {
			TutorialType.DropKB.SetAsShown();
			var screen = Open();
			Game.RunUntil(() => false, 1);
			Assert.Contains(screen.Goals, g => g.Type == GoalType.Drop);
			screen.Close();
			CityConfig.Invalidate();
		});

		static GameScreen Open()
		{
			CityConfig.Invalidate();
			var levels = new LevelsGroup(City.AndysRoom);
			levels.Load();
			var previous = Dialog.VisibleDialogs.ToList();
			var tracker = new KeyBuildingLevelTracker(City.AndysRoom, levels, levels.KeyBuildings[0], 0, () => previous.ForEach(d => d.Close()), null, null, false, null);
			Assert.True(Game.RunUntil(() => tracker.GameScreen.IsInitialized && !previous.Any(d => Dialog.VisibleDialogs.Contains(d)), 20), "the level did not open");
			return tracker.GameScreen;
		}
	}
}
