using System.Collections.Generic;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
using Match.Testing;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class BotTests
	{
		/// <summary>
		/// The developer menu's "Testing / Initialize" loads the bot's weights (BotConfig.txt); on the game
		/// screen Y starts the bot and I lets it skip frames; it tries every move, makes the best one, and
		/// plays the level to a win.
		/// </summary>
		[Fact]
		public void TheBotStartedOnALevelPlaysItToAWin() => Game.Play(() => BoardTests.AsFirstLevel(() => {
			var level = BoardTests.Level("turnLimit: 15\nMarbleKindGoal: 4\nMarbleCountGoal: 9", BoardTests.Moves);
			using (Game.Bundle(new Dictionary<string, string> { [BoardTests.Pool] = level })) {
				Toolbox.InitializeTesting();
				var screen = PlayTests.Open();
				LevelCompleteArgs result = null;
				screen.LevelCompleted += (sender, e) => result = e;

				Lime.Application.Input.PressKey(Key.Y);
				Assert.True(Game.RunUntil(() => Bot.Running, 1), "the bot did not start");
				Lime.Application.Input.PressKey(Key.I);
				Assert.True(Game.RunUntil(() => result != null, 30), "the bot did not finish the level");

				Assert.True(result.IsWon);
				Assert.False(Bot.Running);
				PlayTests.CloseRecap();
				Bot.FrameSkipMode = false;
			}
		}));
	}
}
