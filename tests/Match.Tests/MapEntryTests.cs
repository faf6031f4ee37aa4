/*
 * Checks how the map is entered: a city intro that stays up until its text is tapped, and a map
 * deep link that the activity receives and that is held until the main menu's Play takes it.
 */
using System.Linq;
using Android.App;
using Lime;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class MapEntryTests
	{
		[Fact]
		public void CityIntroWaitsForATapOnTheScreen() => Game.Play(() => {
			var intro = new IntroDialog(City.AndysRoom);
			// The intro must still be showing after one second with no tap.
			Assert.False(Game.RunUntil(() => !Dialog.VisibleDialogs.Contains(intro), 1), "the intro did not wait");
			intro.Root["Text"].Tap();
			Assert.True(Game.RunUntil(() => !Dialog.VisibleDialogs.Contains(intro), 1), "a tap did not close the intro");
		});

		[Fact]
		public void MapLinkThatReachesTheActivityIsQueuedUntilPlayTakesIt() => Game.Play(() => {
			var links = DeeplinkManager.Instance;
			AndroidHost.OpenUrl("spacegame://map/AndysRoom");
			Assert.Equal("map/AndysRoom", links.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Map));

			Dialog.VisibleDialogs.OfType<MainMenu>().Single().Root["BtnPlay"].Tap();
			// Taken means ProcessDeeplinks returns an empty string for the Map event.
			Assert.True(Game.RunUntil(() => links.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Map) == "", 1), "Play did not take the link");

			// The map that Play loads stops at its blank scene (DESIGN.md "Blank scenes").
			Assert.Equal("ArgumentException in Match.ScreensAndDialogs.SceneElements.LockedMapPresenter..ctor", Game.StopInFrames(5));
		});
	}
}
