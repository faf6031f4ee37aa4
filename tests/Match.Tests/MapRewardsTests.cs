using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Lime;
using Match.RewardDialogs;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.Map;
using Match.Tutorial;
using Xunit;

namespace Match.Tests
{
	/// <summary>
	/// What the city map offers, through the classes the map builds over its scene. The map itself
	/// stops in a blank scene (LockedMapPresenter reads the mask image of Common/LockedGroup), so
	/// these build the same parts over the blank map scene and open what the map would open.
	/// </summary>
	[Collection(Game.Collection)]
	public class MapRewardsTests
	{
		static GameProgress Progress => ApplicationData.Instance.Progress;

		/// <summary>A city's config files: levels (their key tier), key buildings (unlocking levels, cost 10 batteries each), more JSON members, rewards file.</summary>
		static Dictionary<string, string> CityFiles(City city, int levels, int[] buildings, string more = "", string rewards = "", int keyTier = -1)
		{
			string Level(string group, int i) => $"\"AnOrder\": \"{i:000}\", \"Level\": {{\"Key\": \"00000000-0000-0000-{group}-{i:000000000000}\", \"Filename\": \"\"}}";
			var json = "{\"Version\": 1, \"Levels\": [" +
				string.Join(", ", Enumerable.Range(1, levels).Select(i => $"{{{Level("0003", i)}, \"TierToUnlockKB\": 0, \"KeyTier\": {keyTier}}}")) + "], \"KeyBuildings\": [" +
				string.Join(", ", buildings.Select((level, i) => $"{{{Level("0004", i + 1)}, \"Cost\": {{\"Values\": {{\"Resource1\": 10}}}}, \"UnlockingLevel\": {level}}}")) +
				"], \"RegularMatchArounds\": [], \"Branches\": []" + (more.Contains("\"Collectibles\"") ? "" : ", \"Collectibles\": []") +
				(more.Contains("\"Offers\"") ? "" : ", \"Offers\": []") + more + "}";
			var name = city.ConfigName();
			var baseName = "Levels/" + name.Split('.')[0];
			return new Dictionary<string, string> { ["Levels/" + name] = json, [baseName + ".txt"] = rewards, [baseName + "Dialogs.cfg"] = "" };
		}

		static Dictionary<string, string> Join(params Dictionary<string, string>[] parts) =>
			parts.SelectMany(p => p).ToDictionary(p => p.Key, p => p.Value);

		/// <summary>The player's progress in a city for the test: levels won (at a tier) and the key buildings' states.</summary>
		static void Played(City city, int levelsWon, int tier, params KbState[] buildings)
		{
			var data = new CityData();
			Progress.CityDataMap[(int)city] = data;
			for (var i = 0; i < levelsWon; i++) {
				data.Levels.Add(new LevelStats { tier = tier });
			}
			data.KeyBuildings.AddRange(buildings.Select(s => new KeyBuildingData { State = s, VisualState = s }));
			CityConfig.Invalidate();
		}

		/// <summary>
		/// The city's map scene (blank here), with the flying rewards' layer of the map screen, both
		/// loaded as the map loads them (Map.GetAsyncAssets), as the game's scene cache keeps the first.
		/// </summary>
		static (Widget map, FlyingStuff flyingStuff) MapScene(City city)
		{
			var screen = Node.CreateFromAssetBundle<Dialog.DialogFrame>("Shell/CityMapScreen");
			var flyingStuff = new FlyingStuff(new FlyngStuffOptions { FlyingResourcesContainer = screen["FlyingResources"], FlyingStars = screen["FlyingStars"] });
			return (Node.CreateFromAssetBundle<Dialog.DialogFrame>(city.MapScenePath()), flyingStuff);
		}

		/// <summary>The city's key buildings as the map makes them over its scene, with the map's camera (Map.cs:1032-1046, 448-449).</summary>
		static KeyBuildings Buildings(City city, Widget map, FlyingStuff flyingStuff, Action<int> build = null, Func<int> resources = null, Action<int> hint = null)
		{
			var camera = new Camera(map, map);
			camera.SetView(camera.Position, Game.Config.MapScaleMin, Game.Config.MapScaleMin);
			map.Tasks.Add(camera.DragTask);
			map.Updated += camera.Update;
			return new KeyBuildings(city, map, map, camera, new Bullets(), new GiftBoxes(city, map, flyingStuff), null, flyingStuff, false, id => { }, build ?? (id => { }), id => { },
				(first, id) => null, resources ?? (() => 0), hint ?? (id => { }));
		}

		/// <summary>
		/// A building built as the map builds it once its level is won (Map.ConstructKeyBuilding, here with no outro
		/// dialog): the construction saves it built and plays its building animation, then stops in a blank scene at
		/// the celebration that follows (FullScreenCelebrationFX.AnimationTask looks for its YieldThere marker;
		/// DESIGN.md "Blank scenes"), before it refreshes the next building's state.
		/// </summary>
		static void Build(KeyBuildings buildings, Widget map, int id)
		{
			Application.Instance.World.AddNode(map);
			map.Tasks.Add(buildings.ConstructKeyBuildingTask(id, null, () => { }, false, () => { }));
			Assert.Equal("InvalidOperationException in Match.ScreensAndDialogs.SceneElements.FullScreenCelebrationFX.AnimationTask", Game.StopInFrames(10));
			map.Unlink();
			Assert.Equal(KbState.Built, buildings[id].Data.State);
			Assert.Equal(KbState.Built, buildings[id].Data.VisualState);
		}

		/// <summary>
		/// The current city's map as the main menu's Play opens it. It stops at the read of its blank scene
		/// (LockedMapPresenter, Map.InitBgBehavior; DESIGN.md "Blank scenes") but stays up and keeps its updates.
		/// </summary>
		static void OpenMap()
		{
			Dialog.VisibleDialogs.OfType<MainMenu>().Single().Root["BtnPlay"].Tap();
			Assert.Equal("ArgumentException in Match.ScreensAndDialogs.SceneElements.LockedMapPresenter..ctor", Game.StopInFrames(5));
			Assert.IsAssignableFrom<Map>(Dialog.Top);
		}

		static void Tap(Widget button, Func<bool> done, string what)
		{
			button.Tap();
			Assert.True(Game.RunUntil(done, 5), what);
		}

		/// <summary>The chapter list as the map's chapters button opens it: each page's state from the first.</summary>
		static List<string> ChapterPages(int count)
		{
			var chapters = new Chapters(() => { });
			Assert.True(Game.RunUntil(() => Dialog.Top == chapters, 5), "the chapter list did not open");
			void Turn(string button)
			{
				chapters.Root[button].Tap();
				Game.RunUntil(() => false, 0.1f);
			}
			for (var i = 0; i < 3; i++) {
				Turn("BtnPrev");
			}
			var pages = new List<string>();
			for (var i = 0; i < count; i++) {
				pages.Add(chapters.Root["PlayGroup"].DefaultAnimation.RunningMarkerId);
				Turn("BtnNext");
			}
			chapters.Close();
			Assert.True(Game.RunUntil(() => chapters.IsClosed, 5), "the chapter list did not close");
			return pages;
		}

		/// <summary>
		/// The gift box dialog just opened stops in its blank scene at the next frame: WaitShakeEffect looks for
		/// the ShakeScreenHere marker among its Win animation's markers (DESIGN.md "Blank scenes"). The dialog
		/// stays up and its claim button closes it.
		/// </summary>
		internal static void GiftBoxDialogStops() =>
			Assert.Equal("InvalidOperationException in Match.GiftBoxDialog.WaitShakeEffect", Game.StopInFrames(0.1f));

		[Fact]
		public void CityWhoseBuildingsAreAllBuiltOpensTheNextInTheChapterList() => Game.Play(() => {
			using (Game.Bundle(Join(CityFiles(City.PlanetPizza, 3, new[] { 1 }), CityFiles(City.GrandCanyon, 3, new[] { 1 })))) {
				Game.Config.CityOrder = new List<City> { City.AndysRoom, City.PlanetPizza };
				Played(City.AndysRoom, 3, 1, KbState.Built, KbState.Built, KbState.ReachedAndCollected);
				Played(City.PlanetPizza, 0, 1);
				Assert.Equal(new[] { "Play", "Locked" }, ChapterPages(2));
				Assert.Equal(City.AndysRoom, Progress.GetCurrentCity());

				var (map, flyingStuff) = MapScene(City.AndysRoom);
				Build(Buildings(City.AndysRoom, map, flyingStuff), map, 2);

				Assert.Equal(City.PlanetPizza, Progress.GetCurrentCity());
				Assert.Equal(new[] { "Done", "Play" }, ChapterPages(2));
			}
		});

		[Fact]
		public void PlaysetCompletedByGiftsOpensItsBonusChapter() => Game.Play(() => {
			var woody = PlaysetModel.PlaysetConfigs.Single(p => p.BonusChapter == City.GrandCanyon && p.Name == "Woody");
			using (Game.Bundle(Join(CityFiles(City.PlanetPizza, 3, new[] { 1 }), CityFiles(City.GrandCanyon, 3, new[] { 1 })))) {
				Played(City.AndysRoom, 3, 1, KbState.Built, KbState.Built, KbState.Built);
				Played(City.GrandCanyon, 0, 1);
				Assert.Equal("LockedBonusChapter", ChapterPages(3)[2]);
				Assert.False(City.GrandCanyon.IsUnlocked());

				foreach (var item in woody.Items) {
					new GiftBoxReward { Type = GiftBoxRewardType.Playset, Playset = "Woody." + item.Name }.Apply();
				}

				Assert.True(woody.IsComplete());
				Assert.True(City.GrandCanyon.IsUnlocked());
				Assert.Equal("Play", ChapterPages(3)[2]);
			}
		});

		[Fact]
		public void GiftBoxReachedByTheLevelsWonGivesItsRewardsWhenOpened() => Game.Play(() => {
			var files = CityFiles(City.AndysRoom, 6, new[] { 3 },
				rewards: "UnlockingLevel: 2\nRewards: Coins(100), Lives(2), Shovel(1), Energy(2), InfiniteLives(15), Playset(Buzz)\nUnlockingLevel: 5\nRewards: Coins(1)\n");
			using (Game.Bundle(files)) {
				Played(City.AndysRoom, 1, 1, KbState.NextToUnlock);
				Progress.InfiniteLivesUntil = DateTime.MinValue;
				Progress.RestoreLives();
				Progress.AddLives(-3);
				var (gold, shovels, energy) = (Progress.Gold, PowerUpType.Shovel.GetCount(), BoosterType.Energy.GetCount());
				var (map, flyingStuff) = MapScene(City.AndysRoom);

				var box = new GiftBoxes(City.AndysRoom, map, flyingStuff).Single();

				Assert.Equal(GiftBoxState.Reached, box.Data.State);
				Assert.Equal(GiftBoxState.Hidden, City.AndysRoom.Data(Progress).GiftBoxes[1].State);
				// The box's TakeTask calls Take once the map is the top dialog, which the map, stopped at its blank scene,
				// is not: Take is called as TakeTask calls it.
				Application.Instance.World.AddNode(map);
				typeof(GiftBox).GetMethod("Take", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { 0 });
				GiftBoxDialogStops();
				Tap(Assert.IsType<GiftBoxDialog>(Dialog.Top).Root["BtnClaim"], () => box.Data.State == GiftBoxState.Taken, "the box was not taken");

				Assert.Equal(gold + 100, Progress.Gold);
				Assert.Equal(4, Progress.Lives);
				Assert.Equal(shovels + 1, PowerUpType.Shovel.GetCount());
				Assert.Equal(energy + 2, BoosterType.Energy.GetCount());
				Assert.InRange(Progress.GetInfiniteLivesTimeLeft(), 14 * 60, 15 * 60);
				Assert.True(PlaysetModel.PlaysetConfigs.Single(p => p.Name == "Buzz").IsUnlocked());
			}
		});

		[Fact]
		public void CollectibleWhoseKeyTiersAreAllBeatenGivesItsRewardOnce() => Game.Play(() => {
			var files = CityFiles(City.AndysRoom, 3, new[] { 1 }, keyTier: 1, more:
				", \"Collectibles\": [{\"KbId\": 1, \"Reward\": {\"Values\": {\"Resource1\": 5}}, \"RewardGold\": 50, \"WidgetName\": \"Quest01\", \"QuestIcon\": \"Q\", \"Char\": \"Woody\"}]");
			using (Game.Bundle(files)) {
				Played(City.AndysRoom, 3, 2, KbState.Built);
				var gold = Progress.Gold;
				var (map, _) = MapScene(City.AndysRoom);
				Collectibles.CollectibleVisual claimed = null;
				var collectible = new Collectibles(City.AndysRoom, map, c => claimed = c, null).Single();
				Assert.Equal("Reward", map["Quest01/CollectibleBubble/Info"].DefaultAnimation.RunningMarkerId);

				map["Quest01"].Clicked();
				Assert.True(Game.RunUntil(() => Dialog.Top is ClaimRewards, 5), "the reward was not offered");
				var dialog = Dialog.Top;
				Tap(dialog.Root["BtnClaim"], () => dialog.IsClosed, "the reward was not claimed");

				Assert.Same(collectible, claimed);
				Assert.Equal(gold + 50, Progress.Gold);
				Assert.Equal(5, City.AndysRoom.Data(Progress).Resources[ResourceType.Resource1]);
				Assert.True(City.AndysRoom.Data(Progress).Collectibles.Single().IsRewarded);
				Assert.False(map["Quest01/CollectibleBubble"].Visible);
				map["Quest01"].Clicked();
				Assert.False(Dialog.Top is ClaimRewards);
			}
		});

		[Fact]
		public void OfferReachedTradesCoinsForBatteries() => Game.Play(() => {
			var files = CityFiles(City.AndysRoom, 3, new[] { 3 }, more:
				", \"Offers\": [{\"Article\": {\"Values\": {\"Resource1\": 10}}, \"ArticleGold\": 0, \"Price\": {\"Values\": {}}, \"PriceGold\": 200, \"UnlockingLevel\": 1, \"WidgetName\": \"Offer01\", \"Char\": \"\"}]");
			using (Game.Bundle(files)) {
				Played(City.AndysRoom, 1, 1, KbState.NextToUnlock);
				Progress.GoldShift(200);
				var gold = Progress.Gold;
				var (map, _) = MapScene(City.AndysRoom);
				Offers.OfferVisual accepted = null;
				var offer = new Offers(City.AndysRoom, null, map, o => accepted = o, () => { }).FirstReachableAndUntaken;
				Assert.True(offer.Widget.Visible);

				offer.Button.Clicked();
				Assert.True(Game.RunUntil(() => Dialog.Top is OfferDialog, 5), "the offer did not open");
				var dialog = Dialog.Top;
				Tap(dialog.Root["BtnBuy"], () => dialog.IsClosed, "the offer was not taken");

				Assert.Same(offer, accepted);
				Assert.True(offer.Data.IsAccepted);
				Assert.Equal(gold - 200, Progress.Gold);
				Assert.Equal(10, City.AndysRoom.Data(Progress).Resources[ResourceType.Resource1]);
			}
		});

		/// <summary>
		/// The map offers the promo rewards (its periodic ShowAlienRewardsIfRequired) only between the config's dates
		/// and once the config's city has its levels won; taken, they give the unlocked ones and are marked consumed.
		/// </summary>
		[Fact]
		public void PromoRewardsAreOfferedByTheMapBetweenTheirDatesFromTheirLevelAndGiveTheUnlockedOnes() => Game.Play(() => {
			var config = Game.Config;
			Played(City.AndysRoom, 3, 1, KbState.Built, KbState.Built, KbState.NextToUnlock);
			var (gold, wind) = (Progress.Gold, PowerUpType.Wind.GetCount());
			Progress.AlienRewardsConsumed = false;
			Progress.InfiniteLivesUntil = DateTime.MinValue;
			var now = TimeServer.GetTime(false);
			(config.AlienRewardsEnabled, config.AlienRewardsCity, config.AlienRewardsLevels) = (1, City.AndysRoom, 3);
			(config.AlienRewardsDateStart, config.AlienRewardsDateEnd) = (now.AddDays(-2), now.AddDays(-1));
			OpenMap();
			bool Offered() => Game.RunUntil(() => Dialog.Top is PromoCustomRewards, 1.5f);
			Assert.False(Offered());
			(config.AlienRewardsDateEnd, config.AlienRewardsLevels) = (now.AddDays(1), 4);
			Assert.False(Offered());
			config.AlienRewardsLevels = 3;
			Assert.True(Offered(), "the promo rewards were not offered");
			var dialog = Dialog.Top;
			Tap(dialog.Root["BtnOk"], () => dialog.IsClosed, "the promo rewards did not close");

			Assert.True(Progress.AlienRewardsConsumed);
			Assert.Equal(gold + 500, Progress.Gold);
			Assert.Equal(wind, PowerUpType.Wind.GetCount());
			Assert.InRange(Progress.GetInfiniteLivesTimeLeft(), 59 * 60, 60 * 60);
		});

		[Fact]
		public void LastCityCompletedShowsTheEndOfContentWithTheConfigsLinksThatItsPortalHidesFromAnUnderAgePlayer() => Game.Play(() => {
			var config = Game.Config;
			config.AllowEndOfContentMessage = 1;
			config.FacebookLink = "facebook.com/game";
			config.YouTubeLink = "youtube.com/game";
			var device = AndroidHost.Output;
			var shown = new List<string>();
			AndroidHost.Output = shown.Add;
			try {
				Played(City.AndysRoom, 3, 1, KbState.Built, KbState.Built, KbState.Built);
				OpenMap();
				var map = Dialog.Top;
				EndOfContent Shown() => Game.RunUntil(() => Dialog.Top is EndOfContent e && !e.Root.Hidden, 5) ? (EndOfContent)Dialog.Top : null;

				var end = Shown();
				Assert.NotNull(end);
				Assert.True(City.AndysRoom.Data(Progress).EndOfContentShown);
				Assert.Equal("2", end.Root["Window"].DefaultAnimation.RunningMarkerId);
				Assert.Equal(new[] { "Facebook", "YouTube" }, new[] { "Btn01", "Btn02" }.Select(b => end.Root["Window/" + b + "/Caption"].DefaultAnimation.RunningMarkerId));
				Tap(end.Root["Window/Btn02"], () => shown.Any(), "the link did not open");
				Assert.Equal(new[] { "[browser] http://youtube.com/game" }, shown);
				Tap(end.Root["ExitBtn"], () => end.IsClosed, "the end of content stayed");

				Progress.PlayerAge = Game.Config.CoppaAge - 1;
				map.Root["BG/TravelToNext/Button"].Tap();
				end = Shown();
				Assert.NotNull(end);
				Assert.Equal("NoAnySocial", end.Root["Window"].DefaultAnimation.RunningMarkerId);
			} finally {
				AndroidHost.Output = device;
			}
		});

		[Fact]
		public void KeyBuildingGoesFromCollectingBatteriesToBuildableAndItsBuildOpensTheNext() => Game.Play(() => {
			using (Game.Bundle(CityFiles(City.AndysRoom, 3, new[] { 1, 3 }))) {
				Played(City.AndysRoom, 1, 1, KbState.NextToUnlock, KbState.FarAhead);
				var data = City.AndysRoom.Data(Progress);
				data.Resources.Add(ResourceType.Resource1, 4);
				var (map, flyingStuff) = MapScene(City.AndysRoom);
				var hints = new List<int>();
				var built = new List<int>();
				var buildings = Buildings(City.AndysRoom, map, flyingStuff, built.Add, () => data.Resources[ResourceType.Resource1], hints.Add);
				var first = buildings[0];
				Assert.Equal("4/10", first.Widget["KBTV/KBTV/KBTV/Resources/Resource1/Cost"].Text);
				first.Button.Clicked();
				Assert.Equal(new[] { 6 }, hints);

				data.Resources.Add(ResourceType.Resource1, 6);
				buildings.RefreshResources();
				Assert.Equal(KbState.Collected, first.Data.State);
				Application.Instance.World.AddNode(map);
				Assert.True(Game.RunUntil(() => first.Data.VisualState == KbState.ReachedAndCollected, 5), "the building did not become buildable");
				first.Button.Clicked();
				Assert.Equal(new[] { 0 }, built);
				Assert.Equal(KbState.FarAhead, buildings[1].Data.State);

				Build(buildings, map, 0);
				// What the construction does last, once the map is the top dialog again.
				buildings.UpdateStates(false);
				Assert.Equal(KbState.NextToUnlock, buildings[1].Data.State);
			}
		});

		/// <summary>
		/// Andy's Room's map as it first shows, after the two levels played before it: the bullets made for
		/// the shipped config reach the second level's, which AndysRoom.FirstTimeShowingMapTask refreshes. The
		/// scene's placeholders (Bullet_N), which a blank scene lacks, are given.
		/// </summary>
		[Fact]
		public void FirstShowingOfAndysRoomsMapHasTheBulletsOfTheLevelsPlayedBeforeIt() => Game.Play(() => {
			Played(City.AndysRoom, 2, 1, KbState.NextToUnlock, KbState.Disabled, KbState.Disabled);
			var (map, flyingStuff) = MapScene(City.AndysRoom);
			var container = map.Find<Frame>("Bullets");
			for (var i = 1; i <= 3; i++) {
				container.AddNode(new Frame { Id = "Bullet_" + i });
			}
			var levels = new LevelsGroup(City.AndysRoom);
			levels.Load();
			var bullets = new Bullets();
			var init = map.Tasks.Add(bullets.Init(City.AndysRoom, container, (level, sublevel) => { }, false, new GiftBoxes(City.AndysRoom, map, flyingStuff), false, levels));
			Application.Instance.World.AddNode(map);
			Assert.True(Game.RunUntil(() => init.Completed, 5), "the bullets were not made");
			Assert.NotNull(bullets.GetBullet(1, null));
		});

		[Fact]
		public void AchievementWhoseTargetIsReachedOffersItsClaimAndGivesTheTiersReward() => Game.Play(() => {
			var achievement = Achievement.List.Single(a => a.Name == "StepByStep");
			var energy = BoosterType.Energy.GetCount();
			TutorialType.Achievement.SetAsShown();
			Progress.Achievements.WinLevelsTier = 0;
			Progress.Achievements.WinLevelsCount = Game.Config.AchievementWinLevelsTier1Target;
			var dialog = new AchievementsDialog();
			var slot = dialog.Root.Descendants.OfType<Widget>().First(w => w.Id == "SpecificName" && w.DefaultAnimation.RunningMarkerId == achievement.Name).ParentWidget;
			Assert.True(Game.RunUntil(() => slot["Slot"].DefaultAnimation.RunningMarkerId == "Achieve", 5), "no claim was offered");
			Assert.Equal("Get", slot["Level1"].DefaultAnimation.RunningMarkerId);

			slot["BtnClaim"].Tap();
			GiftBoxDialogStops();
			var box = Assert.IsType<GiftBoxDialog>(Dialog.Top);
			Tap(box.Root["BtnClaim"], () => BoosterType.Energy.GetCount() == energy + 1, "the reward was not given");

			Assert.False(achievement.CanBeLeveledUp);
			Assert.Equal(Game.Config.AchievementWinLevelsTier2Target, achievement.GetCurrentTierMaxScore());
			Assert.Equal(energy + 1, BoosterType.Energy.GetCount());
		});

		/// <summary>The first claim drags its slot away over the dialog's intro: a tap on the claim button is the button's.</summary>
		[Fact]
		public void SlotDraggedAwayLeavesATapOnItsClaimButtonToTheButton()
		{
			var slot = new Frame { Size = new Vector2(200, 100), HitTestTarget = true };
			var claim = new Frame { Size = new Vector2(50, 50), HitTestTarget = true };
			slot.AddNode(claim);
			var dialog = new Frame { Size = slot.Size };
			dialog.AddNode(slot);
			new Match.ScreensAndDialogs.SceneElements.DragAwayPresenter { SourceWidget = slot };
			var args = new HitTestArgs(new Vector2(10, 10));
			Assert.True(dialog.LocalHitTest(ref args));
			Assert.Same(claim, args.Node);
		}

		[Fact]
		public void GiftBoxRewardNamedWithoutAnAmountGivesOne() => Game.Play(() => {
			Assert.True(GiftBoxReward.TryParse("Lives", out var lives));
			Assert.Equal((GiftBoxRewardType.Lives, 1), (lives.Type, lives.Amount));
		});
	}
}
