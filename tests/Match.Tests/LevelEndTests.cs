/*
 * Tests how a level ends on the game screen: a time limit running out, a lost level's replay offer
 * and its play summary, buying extra moves with coins, a won level's gold, and the back button on
 * the replay offer. Each test runs in Game.Play, lays its level files over the bundle with
 * Game.Bundle, opens the level with PlayTests.Open, then taps named buttons and waits with
 * Game.RunUntil for the next dialog on top. LoseAndBeOfferedAReplay is the shared path from the
 * single move to the StartLevelDialog that two tests go on from.
 */
using Android.App;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Analytics.Types;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.GameScreen;
using Match.Tutorial;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class LevelEndTests
	{
		/// <summary>
		/// Read through ApplicationData.Instance on every access, so it always follows the current
		/// progress object.
		/// </summary>
		static GameProgress Progress => ApplicationData.Instance.Progress;

		[Fact]
		public void TimeLimitLevelEndsWhenItsTimeRunsOutAndIsLost() => Game.Play(() => {
			TutorialType.OutOfMoves.SetAsShown();
			using (Game.Bundle(new Dictionary<string, string> { [PlayTests.Pool + "1.txt"] = PlayTests.Level(5, 6, "timeLimit") })) {
				var screen = PlayTests.Open();
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;

				// The first 2-second wait must time out with no EndOfLimits, and the next 5-second
				// wait must see it. So the offer comes after about 2 seconds and within about 7
				// seconds of the level opening.
				Assert.False(Game.RunUntil(() => Dialog.Top is EndOfLimits, 2), "the time ran out early");
				Assert.True(Game.RunUntil(() => Dialog.Top is EndOfLimits, 5), "no more time was offered");
				Dialog.Top.Root["BtnGiveUp"].Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top is LoseLevel, 5), "the level was not lost");
				Dialog.Top.Root["BtnPlay"].Tap();

				// result is set only by the LevelCompleted handler hooked above, so a null here
				// means the screen never reported an end.
				Assert.True(Game.RunUntil(() => result != null, 5), "the level did not end");
				Assert.True(result.IsLose);
			}
		});

		/// <summary>Plays the one move of the level open on the screen, gives up and asks to play again.</summary>
		static void LoseAndBeOfferedAReplay(GameScreen screen)
		{
			// The swap uses the level's only turn; callers open levels whose summary shows
			// turnLimit: 1, so EndOfLimits follows.
			screen.board.TrySwapOrSwing(new IntVector2(2, 0), 1, 0);
			Assert.True(Game.RunUntil(() => Dialog.Top is EndOfLimits, 10), "no more moves were offered");
			Dialog.Top.Root["BtnGiveUp"].Tap();
			Assert.True(Game.RunUntil(() => Dialog.Top is LoseLevel, 5), "the level was not lost");
			Dialog.Top.Root["BtnPlay"].Tap();
			// Returns with StartLevelDialog on top; callers either tap its BtnPlay or press back.
			Assert.True(Game.RunUntil(() => Dialog.Top is StartLevelDialog, 5), "the level was not offered again");
		}

		[Fact]
		public void ReplayClosingALostLevelsScreenMakesItsPlaySummaryAsLostWithTheLevelsText() => Game.Play(() => {
			TutorialType.OutOfMoves.SetAsShown();
			using (Game.Bundle(new Dictionary<string, string> { [PlayTests.Pool + "1.txt"] = PlayTests.Level(1, 6) })) {
				var screen = PlayTests.Open();
				// Taken before the replay, because the replay opens a new GameScreen and the
				// asserts below read this old screen's summary.
				var summary = screen.LevelPlaySummary;
				LoseAndBeOfferedAReplay(screen);
				// LevelData is still empty at the replay offer and is only filled once the screen
				// closes on replay.
				Assert.Null(summary.LevelData);
				Dialog.Top.Root["BtnPlay"].Tap();
				// Waits for both the old screen to close and a new instance to finish
				// initialising; the ?. covers the moment when no instance exists.
				Assert.True(Game.RunUntil(() => screen.IsClosed && GameScreen.Instance?.IsInitialized == true, 10), "the level did not open again");

				Assert.Equal(LevelPlaySummary.Result.Lose, summary.LevelResult);
				Assert.Equal(FinishReasonFlags.Lose_OutOfMoves, summary.FinishReasonsDescription);
				Assert.Equal((0, "Marble1: 3, "), (summary.TurnsLeft, summary.RemainingGoals));
				Assert.Equal("00000000-0000-0000-00bb-000000000001", summary.LevelGuid);
				Assert.Contains("turnLimit: 1", summary.LevelData);
			}
		});

		[Fact]
		public void ExtraMovesAreBoughtWithEnoughCoinsAndNotWithTooFew() => Game.Play(() => {
			TutorialType.OutOfMoves.SetAsShown();
			using (Game.Bundle(new Dictionary<string, string> { [PlayTests.Pool + "1.txt"] = PlayTests.Level(1, 6) })) {
				var screen = PlayTests.Open();
				screen.board.TrySwapOrSwing(new IntVector2(2, 0), 1, 0);
				Assert.True(Game.RunUntil(() => Dialog.Top is EndOfLimits, 10), "no more moves were offered");
				var offer = Dialog.Top;
				// GoldShift takes a change, not a total: for a price of 90 and a balance of 250,
				// the shift is 90 - 1 - 250 = -161, which leaves 89, one coin short.
				Progress.GoldShift(Game.Config.ExtraMovesSmallPrice - 1 - Progress.Gold);

				offer.Root["BtnBuy"].Tap();
				// Any other dialog on top counts as the shortfall being shown; the unchanged gold
				// and turns show nothing was bought.
				Assert.True(Game.RunUntil(() => Dialog.Top != offer, 5), "too few coins were not told");
				Assert.Equal(Game.Config.ExtraMovesSmallPrice - 1, Progress.Gold);
				Assert.Equal(0, screen.GetTurnsLeft());
				// Closes every dialog above the offer, one at a time, waiting until each new top
				// counts as the top dialog so the offer can take the next tap.
				while (Dialog.Top != offer) {
					Dialog.Top.Close();
					Assert.True(Game.RunUntil(() => Dialog.Top.IsTopDialog(), 5));
				}

				// One more coin makes the balance equal the price, so a successful buy leaves
				// exactly 0.
				Progress.GoldShift(1);
				offer.Root["BtnBuy"].Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top == screen, 5), "the moves were not bought");
				Assert.Equal(0, Progress.Gold);
				Assert.Equal(Game.Config.ExtraMovesSmallGain, screen.GetTurnsLeft());
			}
		});

		[Fact]
		public void WonLevelPaysTheGoldOfItsTierAndShowsTheRecap() => Game.Play(() => {
			// A Planet Pizza config with one level, whose key names the pool file laid over beside
			// it, so that PlayTests.Open(City.PlanetPizza) plays that file.
			var files = new Dictionary<string, string> {
				["Levels/02_PlanetPizza.json"] = "{\"Version\": 1, \"Levels\": [{\"AnOrder\": \"001\", \"Level\": {\"Key\": \"00000000-0000-0000-0003-000000000001\", \"Filename\": \"\"}, " +
					"\"TierToUnlockKB\": 0, \"KeyTier\": -1}], \"KeyBuildings\": [], \"RegularMatchArounds\": [], \"Collectibles\": [], \"Offers\": [], \"Branches\": []}",
				["Levels/Pool/00000000-0000-0000-0003-000000000001.txt"] = PlayTests.Level(1, 3),
			};
			using (Game.Bundle(files)) {
				var screen = PlayTests.Open(City.PlanetPizza);
				var gold = Progress.Gold;

				screen.board.TrySwapOrSwing(new IntVector2(2, 0), 1, 0);

				PlayTests.CloseRecap();
				// Without a positive reward, the gold check below would also pass if nothing were
				// paid.
				Assert.True(Game.Config.GoldRewardTier1 > 0);
				Assert.Equal(gold + Game.Config.GoldRewardTier1, Progress.Gold);
				// The win adds exactly one LevelStats entry to the city, recorded at tier 1.
				Assert.Equal(1, Progress.GetCityData(City.PlanetPizza).Levels.Single().tier);
				Assert.True(Game.RunUntil(() => !Dialog.VisibleDialogs.Contains(screen), 5), "the level was not left");
			}
		});

		[Fact]
		public void BackOnTheReplayOfferLeavesTheLostLevelForTheMap() => Game.Play(() => {
			TutorialType.OutOfMoves.SetAsShown();
			// Keeps any entries already there and adds tier-1 ones until Andy's Room has two.
			var levels = Progress.GetCityData(City.AndysRoom).Levels;
			while (levels.Count < 2) levels.Add(new LevelStats { tier = 1 });
			using (Game.Bundle(new Dictionary<string, string> { [PlayTests.Pool + "1.txt"] = PlayTests.Level(1, 6) })) {
				var screen = PlayTests.Open();
				LoseAndBeOfferedAReplay(screen);
				// Presses the device back button while the replay offer is on top.
				AndroidHost.Back();
				Assert.True(Game.RunUntil(() => screen.IsClosed, 5), "back left the lost level's screen up");
			}
		});
	}
}
