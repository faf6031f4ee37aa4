using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class InGameMenuTests
	{
		/// <summary>
		/// Leave from the in-game menu, after a turn has taken the level's life: the confirmation's OK
		/// ends the level as lost, and the life stays taken. (Andy's Room lets a player with two levels
		/// won leave its first levels.)
		/// </summary>
		[Fact]
		public void LeaveFromTheMenuAfterATurnIsConfirmedAndEndsTheLevelLostWithItsLife() => Game.Play(() => {
			var levelsWon = ApplicationData.Instance.Progress.GetCityData(City.AndysRoom).Levels;
			levelsWon.AddRange(Enumerable.Range(0, System.Math.Max(0, 2 - levelsWon.Count)).Select(i => new LevelStats()));
			var level = BoardTests.Level("turnLimit: 5\nMarbleKindGoal: 4\nMarbleCountGoal: 99", BoardTests.Moves);
			using (Game.Bundle(new Dictionary<string, string> { [BoardTests.Pool] = level })) {
				var screen = PlayTests.Open();
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;
				var lives = ApplicationData.Instance.Progress.Lives;
				BoardTests.Swap(screen.board, 4, 5, 0, 1);
				Assert.Equal(lives - 1, ApplicationData.Instance.Progress.Lives);

				screen.Root["BtnOptions"].Tap();
				Assert.True(Game.RunUntil(() => screen.Root["IngameMenu/BtnLeave"].GloballyVisible, 2));
				screen.Root["IngameMenu/BtnLeave"].Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top is ExitConfirmation, 5), "leaving was not confirmed");
				Dialog.Top.Root["BtnOk"].Tap();

				Assert.True(Game.RunUntil(() => result != null, 5), "the level did not end");
				Assert.True(result.IsLose);
				Assert.Equal(lives - 1, ApplicationData.Instance.Progress.Lives);
				// The map opens next and stops at the reads of its blank scene (DESIGN.md "Blank scenes"):
				// the mask among Common/LockedGroup's images, then the first building's Sounds folder.
				Assert.Equal("ArgumentException in Match.ScreensAndDialogs.SceneElements.LockedMapPresenter..ctor", Game.StopInFrames(1));
				Assert.Equal("InvalidOperationException in Match.KeyBuilding.MakeStateAndVisualStateConsistent", Game.StopInFrames(1));
				Assert.Null(Game.StopInFrames(1));
			}
		});
	}
}
