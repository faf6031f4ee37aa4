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
		public void ChapterListShowsEachCityOpenOrLocked() => Game.Play(() => {
			var chapters = new Chapters(null);
			var states = Enumerable.Range(0, 4).Select(_ => {
				var shown = chapters.Root["PlayGroup"].DefaultAnimation.RunningMarkerId;
				chapters.Root["BtnNext"].Tap();
				Game.RunUntil(() => false, 0.1f);
				return shown;
			}).ToList();

			Assert.Equal(new[] { "Play", "Locked", "LockedBonusChapter", "Locked" }, states);
			chapters.Close();
		});

		[Fact]
		public void CityIntroWaitsForATapOnTheScreen() => Game.Play(() => {
			var intro = new IntroDialog(City.AndysRoom);
			Assert.False(Game.RunUntil(() => !Dialog.VisibleDialogs.Contains(intro), 1), "the intro did not wait");
			intro.Root["Text"].Tap();
			Assert.True(Game.RunUntil(() => !Dialog.VisibleDialogs.Contains(intro), 1), "a tap did not close the intro");
		});

		[Fact]
		public void MapLinkThatReachesTheActivityIsQueuedUntilPlayTakesIt() => Game.Play(() => {
			var links = DeeplinkManager.Instance;
			AndroidHost.OpenUrl("spacegame://map/AndysRoom");
			Assert.Equal("map/AndysRoom", links.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Map));

			var menu = Dialog.VisibleDialogs.OfType<MainMenu>().FirstOrDefault() ?? new MainMenu();
			var world = Application.Instance.World;
			var tasks = world.Tasks.ToList();
			var nodes = world.Nodes.ToList();
			menu.Root["BtnPlay"].Tap();
			Assert.True(Game.RunUntil(() => links.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Map) == "", 1), "Play did not take the link");

			// The map that Play loads stops at its blank scene (DESIGN.md "Blank scenes").
			world.Tasks.RemoveAll(t => !tasks.Contains(t));
			foreach (var loading in world.Nodes.Except(nodes).OfType<Widget>().ToList()) {
				loading.Input.DerestrictScope();
				loading.UnlinkAndDispose();
			}
			menu.Close();
		});
	}
}
