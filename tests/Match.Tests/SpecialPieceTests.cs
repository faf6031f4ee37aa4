using System.Collections.Generic;
using System.Linq;
using Android.App;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class SpecialPieceTests
	{
		// Marbles z, x, c, v; swapping (2,0) with the v below it makes four v in the top row.
		static readonly string Level = string.Concat(Enumerable.Range(1, 3).Select(tier =>
			$"Tier {tier}\nStatisticsKey: 00000000-0000-0000-00bb-000000000002\nturnLimit: 3\nMarbleKindGoal: 4\nMarbleCountGoal: 3\nitems: 1234\n" +
			" --------- \n|vvxvzxcvz|\n|cxvzcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n" +
			"|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n --------- \n\n"));

		[Fact]
		public void FourInARowMakeALineBonusAndTheTurnsLeftFireInTheWinCascade() => Game.Play(() => {
			using (Game.Bundle(new Dictionary<string, string> { [BoardTests.Pool] = Level })) {
				var screen = PlayTests.Open();
				var board = screen.board;
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;
				var levelsWon = ApplicationData.Instance.Progress.GetCityData(City.AndysRoom).Levels;
				var before = levelsWon.Count;

				board.TrySwapOrSwing(new IntVector2(2, 0), 0, 1);
				Assert.True(Game.RunUntil(() => board.EnumerateCells().Any(c => c.Item?.kind.IsLineBonus() == true), 5), "no line bonus was made");
				Assert.True(Game.RunUntil(() => board.FinalCascadeActive, 10), "the win cascade did not start");
				Assert.True(Game.RunUntil(() => result != null, 30), "the level did not end");

				Assert.True(result.IsWon);
				Assert.DoesNotContain(board.EnumerateCells(), c => c.Item?.IsBonusOrFlash == true);
				PlayTests.CloseRecap();
				levelsWon.RemoveRange(before, levelsWon.Count - before);
			}
			CityConfig.Invalidate();
		});
	}

	/// <summary>Runs after the other tests of the running game: the game ends here.</summary>
	[Collection(Game.Collection + ", its end")]
	public class ExitTests
	{
		[Fact]
		public void BackOnTheMainMenuAsksAndOkFinishesTheActivity() => Game.Play(() => {
			foreach (var dialog in Dialog.VisibleDialogs.ToList()) {
				dialog.Close();
			}
			new MainMenu();
			Assert.True(Game.RunUntil(() => Dialog.Top is MainMenu, 5), "the main menu did not open");

			AndroidHost.Back();
			Assert.True(Game.RunUntil(() => Dialog.Top is Confirmation, 5), "no exit confirmation");
			Assert.False(AndroidHost.Activity.IsFinishing);
			Dialog.Top.Root["BtnOk"].Tap();

			Assert.True(Game.RunUntil(() => AndroidHost.Activity == null, 5), "the activity did not finish");
		});
	}
}
