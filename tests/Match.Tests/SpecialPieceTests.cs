/*
 * Plays a three-tier level in which one swap lines up four of a kind, and checks that the four
 * make a line bonus. It then checks that the turns left fire in the win cascade, the level is won
 * and no bonus or flash is left on the board.
 */
using System.Collections.Generic;
using System.Linq;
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
			// Placing the level under BoardTests.Pool is what makes PlayTests.Open load it.
			using (Game.Bundle(new Dictionary<string, string> { [BoardTests.Pool] = Level })) {
				var screen = PlayTests.Open();
				var board = screen.board;
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;

				board.TrySwapOrSwing(new IntVector2(2, 0), 0, 1);
				Assert.True(Game.RunUntil(() => board.EnumerateCells().Any(c => c.Item?.kind.IsLineBonus() == true), 5), "no line bonus was made");
				// The win cascade only starts once the level's goals are met, after the line
				// bonus.
				Assert.True(Game.RunUntil(() => board.FinalCascadeActive, 10), "the win cascade did not start");
				Assert.True(Game.RunUntil(() => result != null, 30), "the level did not end");

				Assert.True(result.IsWon);
				// The cascade must spend every bonus and flash it made before the level ends.
				Assert.DoesNotContain(board.EnumerateCells(), c => c.Item?.IsBonusOrFlash == true);
				PlayTests.CloseRecap();
			}
		});
	}
}
