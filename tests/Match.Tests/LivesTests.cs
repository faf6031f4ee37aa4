/*
 * Tests lives: a coin refill in the NeedLives dialog, lives regained over time as the map's
 * LivesControl shows them, a rewarded video shortening the wait, and infinite lives from a gift
 * keeping every life through a loss. LivesLeft gives each test a known lives count before it
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Ironsource.Mediationsdk;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
using Match.ScreensAndDialogs.Map;
using Match.Tutorial;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class LivesTests
	{
		static GameProgress Progress => ApplicationData.Instance.Progress;

		/// <summary>The player down to this many lives, as a lost level leaves them, the refill timer started.</summary>
		static void LivesLeft(int lives)
		{
			// Infinite lives are cleared first so the count below is a real, limited one.
			Progress.InfiniteLivesUntil = DateTime.MinValue;
			Progress.RestoreLives();
			// AddLives takes the difference: with a full count of 5, LivesLeft(2) adds -3.
			Progress.AddLives(lives - Progress.Lives);
		}

		[Fact]
		public void RefillInTheLivesDialogSpendsItsPriceAndFillsTheLives() => Game.Play(() => {
			LivesLeft(1);
			// Adds exactly the refill price, so the refill can be afforded whatever the starting
			// balance.
			Progress.GoldShift(Game.Config.RestoreLivesPrice);
			var gold = Progress.Gold;
			var closed = false;
			var dialog = NeedLives.Show(City.AndysRoom, () => closed = true);
			Assert.True(Game.RunUntil(() => Dialog.Top == dialog, 5), "the lives dialog did not open");

			dialog.Root["BtnRefill"].Tap();

			Assert.True(Game.RunUntil(() => closed, 5), "the lives dialog did not close");
			Assert.Equal(Progress.GetMaxLives(), Progress.Lives);
			Assert.Equal(gold - Game.Config.RestoreLivesPrice, Progress.Gold);
			// -1 means no life is being waited for, as at full lives.
			Assert.Equal(-1, Progress.GetSecondsUntilNextLife());
		});

		[Fact]
		public void LivesCounterOnTheMapGainsALifeForEachPeriodThatHasPassed() => Game.Play(() => {
			LivesLeft(2);
			var period = Game.Config.LifeAddPeriod;
			// Moving the last check back by 2 periods plus 100 seconds gives 2 lives back, from 2
			// to 4, and leaves 100 seconds spent of the next period, so the wait is period - 100,
			// with up to 10 more seconds allowed.
			Progress.LastLifeCheckTime -= TimeSpan.FromSeconds(2 * period + 100);
			var lives = Node.CreateFromAssetBundle<Dialog.DialogFrame>("Shell/CityMapScreen")["LivesGroup/Lives"];

			var control = new LivesControl(lives, () => { });

			// The count is already 4 before any Update, so building the control applies the time
			// that has passed.
			Assert.Equal("4", lives["LivesCount"].Text);
			Assert.Equal(4, Progress.Lives);
			Assert.InRange(Progress.GetSecondsUntilNextLife(), period - 110, period - 100);
			Assert.Equal("Time", lives.DefaultAnimation.RunningMarkerId);

			// Ten more periods would overshoot, and the count is capped at GetMaxLives.
			Progress.LastLifeCheckTime -= TimeSpan.FromSeconds(10 * period);
			control.Update();
			Assert.Equal(Progress.GetMaxLives().ToString(), lives["LivesCount"].Text);
			Assert.Equal(-1, Progress.GetSecondsUntilNextLife());
			Assert.Equal("Full", lives.DefaultAnimation.RunningMarkerId);
		});

		[Fact]
		public void VideoWatchedFromTheLivesDialogCutsTheWaitForTheNextLife() => Game.Play(() => {
			var config = Game.Config;
			config.RvReduceTimeEnabled = 1;
			config.RvTotalViewsPerDay = 10;
			LivesLeft(2);
			var wait = Progress.GetSecondsUntilNextLife();
			IronSource.SetRewardedVideoAvailable(true);
			var dialog = NeedLives.Show(City.AndysRoom, null);
			Assert.True(Game.RunUntil(() => Dialog.Top == dialog, 5), "the lives dialog did not open");
			// Cancel does not close the dialog; it switches WinGroup to the WatchVideo marker,
			// which offers BtnSpeedUp.
			dialog.Root["BtnCancel"].Tap();
			Assert.True(Game.RunUntil(() => dialog.Root["WinGroup"].DefaultAnimation.RunningMarkerId == "WatchVideo", 5), "no video was offered");

			dialog.Root["BtnSpeedUp"].Tap();

			Assert.True(Game.RunUntil(() => Progress.GetSecondsUntilNextLife() < wait - 60, 5), "the video did not cut the wait");
			// The video shortens the wait and gives no life.
			Assert.Equal(2, Progress.Lives);
			// The wait drops by exactly SpeedUpLivesRefillingInMinutes minutes, with 2 seconds
			// allowed for time that has passed.
			Assert.InRange(Progress.GetSecondsUntilNextLife(), wait - config.SpeedUpLivesRefillingInMinutes * 60 - 2, wait - config.SpeedUpLivesRefillingInMinutes * 60);
		});

		[Fact]
		public void InfiniteLivesFromAGiftLetALostLevelKeepEveryLife() => Game.Play(() => {
			TutorialType.OutOfMoves.SetAsShown();
			using (Game.Bundle(new Dictionary<string, string> { [PlayTests.Pool + "1.txt"] = PlayTests.Level(1, 6) })) {
				LivesLeft(3);
				new GiftBoxReward { Type = GiftBoxRewardType.InfiniteLives, Amount = 30 }.Apply();
				// The range allows up to a minute to pass after the 30-minute gift.
				Assert.InRange(Progress.GetInfiniteLivesTimeLeft(), 29 * 60, 30 * 60);
				var screen = PlayTests.Open();
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;

				screen.board.TrySwapOrSwing(new IntVector2(2, 0), 1, 0);
				Assert.True(Game.RunUntil(() => Dialog.Top is EndOfLimits, 10), "no more moves were offered");
				Dialog.Top.Root["BtnGiveUp"].Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top is LoseLevel, 5), "the level was not lost");
				Assert.True(Dialog.Top.Root["IcoHeartEndlessLives"].Visible);
				Dialog.Top.Root["BtnPlay"].Tap();

				Assert.True(Game.RunUntil(() => result != null, 5), "the level did not end");
				Assert.True(result.IsLose);
				// Still 3 after the loss, the count set before the gift.
				Assert.Equal(3, Progress.Lives);
			}
		});
	}
}
