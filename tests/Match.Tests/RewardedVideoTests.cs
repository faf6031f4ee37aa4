/*
 * Plays out of moves on the pool's first level and checks whether giving up leads to a video
 * offer, depending on whether IronSource reports a rewarded video as available. VideosOfferedFor
 * turns the offer on in the config and supplies the level. OutOfMoves makes the level's one turn
 * and gives up on the first offer. What follows depends on video availability: a second
 * EndOfLimits dialog offers the video, otherwise the lose dialog appears.
 */
using System;
using System.Collections.Generic;
using Com.Ironsource.Mediationsdk;
using Lime;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.GameScreen;
using Match.Tutorial;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class RewardedVideoTests
	{
		/// <summary>
		/// Returns the dialog that follows giving up if it is another EndOfLimits, which is the
		/// video offer, and null if it is anything else, such as LoseLevel.
		/// </summary>
		static EndOfLimits OutOfMoves(GameScreen screen)
		{
			screen.board.TrySwapOrSwing(new IntVector2(2, 0), 1, 0);
			Assert.True(Game.RunUntil(() => Dialog.Top is EndOfLimits, 10), "no more moves were offered");
			var dialog = (EndOfLimits)Dialog.Top;
			dialog.Root["BtnGiveUp"].Tap();
			// Waits until a different dialog that is not the game screen is on top.
			Assert.True(Game.RunUntil(() => Dialog.Top != dialog && !(Dialog.Top is GameScreen), 5), "giving up did nothing");
			return Dialog.Top as EndOfLimits;
		}

		/// <summary>The config offers continue-playing videos (the first out-of-moves tutorial seen) for this first level.</summary>
		static IDisposable VideosOfferedFor(string level)
		{
			TutorialType.OutOfMoves.SetAsShown();
			// Allows up to 10 rewarded video views per day, so the daily limit does not stop the
			// offer.
			Game.Config.RvContinuePlayingEnabled = 1;
			Game.Config.RvTotalViewsPerDay = 10;
			return Game.Bundle(new Dictionary<string, string> { [PlayTests.Pool + "1.txt"] = level });
		}

		[Fact]
		public void GivingUpOffersAVideoOnlyWhenOneIsAvailableAndWatchingItGivesTheExtraMoves() => Game.Play(() => {
			var config = Game.Config;
			using (VideosOfferedFor(PlayTests.Level(1, 6))) {
				// With no video available, giving up goes straight to the lose dialog.
				Assert.Null(OutOfMoves(PlayTests.Open()));
				Assert.IsType<LoseLevel>(Dialog.Top);
				Dialog.Top.Root["BtnPlay"].Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top is StartLevelDialog, 5), "the level was not offered again");

				IronSource.SetRewardedVideoAvailable(true);
				var screen = PlayTests.Open();
				var views = ApplicationData.Instance.Progress.RewardedVideoDailyViews;
				var video = OutOfMoves(screen);
				Assert.NotNull(video);
				// The buy button shows its WatchVideo caption, which means the offer is a video
				// and not a purchase.
				Assert.Equal("WatchVideo", video.Root["BtnBuy/CaptionMagic"].DefaultAnimation.RunningMarkerId);
				video.Root["BtnBuy"].Tap();

				Assert.True(Game.RunUntil(() => Dialog.Top == screen, 5), "the level did not go on");
				// The level's one turn is used up, so the turns left are just the extra moves the
				// video gives.
				Assert.Equal(config.RewardedVideoExtraMoves, screen.TurnsLeft);
				Assert.Equal(views + 1, ApplicationData.Instance.Progress.RewardedVideoDailyViews);
				// Watching the video uses it up, so IronSource no longer reports one as available.
				Assert.False(IronSource.IsRewardedVideoAvailable);
			}
		});

		/// <summary>A time bomb at 8x10 goes off at the first turn: the video gives moves, which can't save the level.</summary>
		[Fact]
		public void VideoWatchedAfterATimeBombWentOffLeavesTheLevelLost() => Game.Play(() => {
			// The Replace adds the bomb line after every tier's board. With 30 turns, only the
			// bomb can end the level on the first swap.
			using (VideosOfferedFor(PlayTests.Level(30, 99).Replace(" --------- \n\n", " --------- \nExtra: 1 turns limit at 8x10\n\n"))) {
				IronSource.SetRewardedVideoAvailable(true);
				var screen = PlayTests.Open();
				OutOfMoves(screen).Root["BtnBuy"].Tap();
				Assert.True(Game.RunUntil(() => Dialog.Top is LoseLevel, 5), "the level was not lost");
			}
		});
	}
}
