/*
 * Places the reward chests on a city map and runs the sequence for claiming them. GiftBoxes reads
 * the city config and the player's saved progress, keeps one saved GiftBoxData per configured
 * chest, and builds a GiftBox for each chest that sits below the nearest locked key building. A
 * GiftBox puts its widget on the matching level bullet and then acts on its saved state. A Reached
 * chest rolls its rewards and queues a task that waits until the map is idle, opens the reward
 * dialog, applies the rewards, marks the chest Taken and saves. Random playset rewards come from
 * CalcRandomReward, which weighs past claims against the player's playset progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.Map;
using Match.Tutorial;
using Yuzu;

namespace Match
{
	public class GiftBox
	{
		private readonly Widget widget;
		public GiftBoxConfig Config;

		/// <summary>
		/// Added to the current context root by the first Reached chest constructed there and
		/// removed once a take sequence has saved its results; while it is present, a later Reached
		/// chest queues its take task only if its widget has no task tagged with itself yet.
		/// </summary>
		public class GiftBoxAnimationComponent : NodeComponent
		{
			public int UnlockingLevel;

			public GiftBoxAnimationComponent()
			{
				UnlockingLevel = -1;
			}
		}

		/// <summary>
		/// Filled only in the Reached branch of the constructor, which is the only path that queues
		/// TakeTask, so the take routine always finds it set.
		/// </summary>
		readonly List<GiftBoxReward> CalculatedRewards;
		public readonly GiftBoxData Data;
		private readonly FlyingStuff flyingStuff;
		private readonly City city;
		/// <summary>
		/// Set for the whole run of ShowTipTask so that repeated clicks do not stack tip
		/// animations.
		/// </summary>
		private bool tipDisplayed;

		public GiftBox(Widget widget, GiftBoxConfig config, GiftBoxData data, FlyingStuff flyingStuff, City city, int chestIndex)
		{
			this.widget = widget;
			Config = config;
			this.city = city;
			Data = data;
			this.flyingStuff = flyingStuff;

			SetWidgetPosition(ref widget, config);

			// NotReached plays the short tease and wires the tip button, Reached rolls the rewards
			// once and queues the take task tagged with the widget, and Taken or Hidden just hide
			// the chest.
			switch (Data.State) {
				case GiftBoxState.NotReached:
					Show(quick: true);
					break; case GiftBoxState.Reached:
					CalculatedRewards = GiftBoxes.CalcRandomRewards(city, this.Config.Rewards);

					if (!WidgetContext.Current.Root.Components.Any(c => c is GiftBoxAnimationComponent)) {
						var animationComponent = new GiftBoxAnimationComponent {
							UnlockingLevel = config.UnlockingLevel
						};
						WidgetContext.Current.Root.Components.Add(animationComponent);
						widget.Tasks.Add(TakeTask(chestIndex), widget);
					} 
					else {
						if (!widget.Tasks.AnyTagged(widget)) {
							widget.Tasks.Add(TakeTask(chestIndex), widget);
						}
					}
					break;
				case GiftBoxState.Taken:
				case GiftBoxState.Hidden:
					widget.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Looks up the root child named after the chest's level, for example "Bullet_12" for level
		/// 12, and converts its position into the chest's parent space so the chest sits on that
		/// level marker.
		/// </summary>
		private void SetWidgetPosition(ref Widget widget, GiftBoxConfig config)
		{
			var rootWidget = widget.GetRoot() as Widget;

			var bulletWidget = rootWidget[string.Format("Bullet_{0}", config.UnlockingLevel)].CalcPositionInSpaceOf(widget.Parent.AsWidget);
			widget.Position = bulletWidget;
		}

		IEnumerator<object> TakeTask(int chestIndex)
		{
			widget.RunAnimation("Tease");
			yield return 4.5F;
			// Polled every frame after the 4.5 second tease: the take waits until nothing is
			// flying, no resources are in flight, the map is the top dialog and the map reports no
			// significant activity.
			while (flyingStuff.IsSomethingFlying || !flyingStuff.CurrentlyFlyingResources.IsEmpty || !(Dialog.Top is Map) || ((Map)Dialog.Top).ExistAnySignificantActivity()) {
				yield return null;
			}
			Take(chestIndex);
		}

		IEnumerator<object> ShowTipTask()
		{
			tipDisplayed = true;
			yield return widget["ChestTipGroup"].RunAnimation("Show");

			yield return 2;

			yield return widget["ChestTipGroup"].RunAnimation("Hide");

			tipDisplayed = false;
		}

		/// <summary>
		/// The tip shows SpawnLevel - 1, so a chest that spawns at level 8 reads "Complete Level
		/// 7".
		/// </summary>
		public void Show(bool quick = false)
		{
			Data.State = GiftBoxState.NotReached;

			widget.Visible = true;
			widget.RunAnimation(quick ? "Tease" : "Show");
			widget["Tip"].Text = "[]Complete Level {0} to reach.".Localize(Data.SpawnLevel - 1);
			widget["Button"].Clicked = GiftBoxOnClick;
		}

		void GiftBoxOnClick()
		{
			if (!tipDisplayed) {
				widget.Tasks.Add(ShowTipTask);
			}
		}

		/// <summary>
		/// The take routine is owned by the parent widget's task list and tagged with this GiftBox,
		/// so a second call while it runs does not start it again.
		/// </summary>
		void Take(int chestIndex)
		{
			widget["Button"].Clicked = null;	// it is better if layout can't me clicked anymore
			if (!widget.ParentWidget.Tasks.AnyTagged(this)) {
				widget.ParentWidget.Tasks.Add(takeSoapDispenser(), this);
			}

			IEnumerator<object> takeSoapDispenser()
			{
				var mapScreen = Dialog.VisibleDialogs.OfType<Map>().FirstOrDefault();
				widget.RunAnimation("Hidden");
				widget["InnerLight"].RunAnimation("Hidden");
				var dialog = new GiftBoxDialog(CalculatedRewards, false, city);
				// Rewards are applied and progress is saved only after the dialog closes; the
				// chest is then marked Taken and saved before the reward flights finish.
				yield return Task.WaitWhile(() => !dialog.IsClosed);
				flyingStuff.FlyRewards(dialog.GetRewardWidgets());
				foreach (var reward in CalculatedRewards) {
					reward.Apply();
				}
				Data.State = GiftBoxState.Taken;
				The.Progress.Achievements.CollectedGiftChestsCount++;
				ApplicationData.Instance.Save(null);
				WidgetContext.Current.Root.Components.Remove<GiftBoxAnimationComponent>();
				yield return Task.WaitWhile(() => flyingStuff.IsSomethingFlying);
				widget.Visible = false;

				// If any reward is a playset, the first one opens the playset list, and on the
				// first time only a tutorial arrow points at the map's collection button.
				if (CalculatedRewards.Any(r => r.Type == GiftBoxRewardType.Playset)) {
					PlaysetModel.ResolvePlaysetById(CalculatedRewards.First(r => r.Type == GiftBoxRewardType.Playset).Playset, out var playsetConfig, out var itemConfig);
					var plij = new PlaysetListDialog(mapScreen != null ? new Action(mapScreen.Close) : null, city, playsetConfig);
					yield return Task.WaitWhile(() => !plij.IsClosed);
					if (!TutorialType.FirstPlaysetOnMap.IsShown()) {
						TutorialType.FirstPlaysetOnMap.SetAsShown();
						var tutorial = new TutorialData {
							IsCentered = false,
							Accent = Accent.Enabled,
							Highlight = Highlight.ArrowToBottom,
							Position = TutorialData.PositionMode.TopCenter,
							BubbleWidgetOffsetFunc = w => Vector2.Up * 150F,
							HighlightPositionFunc = () => mapScreen.Root["BtnCollection"].CalcAABBInSpaceOf(The.World).Center,
							Text = "[]You can check your playset progress here at any time!",
						};
						var tutorialDialog = mapScreen.NewTutorialDialog(tutorial, null);

						yield return Task.WaitWhile(() => !tutorialDialog.IsClosed);
					}
				}

				// Special case for the first chest in this city's config that carries an
				// InfiniteLives reward: the lives dialog opens with that reward's Amount as
				// minutes, and for chest index 0 a placement named "Post_Chest1" is logged.
				if(city == City.AndysRoom && Config == CityTools.GetConfig(city).GiftBoxes.First(gb => gb.Rewards.Any(r => r.Type == GiftBoxRewardType.InfiniteLives))) {
					int lives = Config.Rewards.First(r => r.Type == GiftBoxRewardType.InfiniteLives).Amount;
					mapScreen.TakeMapSnapshot();
					var waitDialog = NeedLives.Show(city, null, isFirstAwarded: true, minutes: lives);
					
					yield return Task.WaitWhile(() => !waitDialog.IsClosed);
					if (city == City.AndysRoom && chestIndex== 0) {
						Toolbox.LogCustomPlacement($"Post_Chest{chestIndex+1}");
					}
				}
			}
		}
	}

	public class GiftBoxes : IEnumerable<GiftBox>
	{
		private readonly City city;
		private readonly List<GiftBox> giftBoxes = new List<GiftBox>();

		public GiftBoxes(City city, Widget map, FlyingStuff flyingStuff)
		{
			this.city = city;
			var cityConfig = CityTools.GetConfig(city);
			var cityData = city.Data(The.Progress);
			// The first key building still above the completed level count, or the level count
			// when none is left. For example, with 10 levels done and key buildings at 5, 15 and
			// 30, this gives 15.
			var nearestKbUnlockLevel = cityConfig.KeyBuildings.FirstOrDefault(kb => kb.UnlockingLevel > cityData.Levels.Count)?.UnlockingLevel ?? cityConfig.Levels.Count;
			for (var i = 0; i < cityConfig.GiftBoxes.Count; i++) {
				var st = GetState(cityData.Levels.Count, cityConfig.GiftBoxes[i].UnlockingLevel, nearestKbUnlockLevel);
				// Only missing saved entries get the computed state. Entries that already exist
				// keep their saved state, and their SpawnLevel is refreshed from config.
				while (i >= cityData.GiftBoxes.Count)
				{
					cityData.GiftBoxes.Add(new GiftBoxData { State = st });
				}

				cityData.GiftBoxes[i].SpawnLevel = cityConfig.GiftBoxes[i].UnlockingLevel;
				// The next level to play counts as reached: with 10 levels done, a NotReached
				// chest at level 11 becomes Reached.
				if (cityData.GiftBoxes[i].SpawnLevel <= cityData.Levels.Count + 1 && cityData.GiftBoxes[i].State == GiftBoxState.NotReached) {
					cityData.GiftBoxes[i].State = GiftBoxState.Reached;
				}
				// Only chests before the key building get a GiftBox; index 0 uses the widget named
				// "GiftBox01".
				if (cityConfig.GiftBoxes[i].UnlockingLevel < nearestKbUnlockLevel) {
					var config = cityConfig.GiftBoxes[i];
					var data = cityData.GiftBoxes[i];
					var giftBox = new GiftBox(map[string.Format("GiftBox{0:00}", i + 1)], config, data, flyingStuff, city, i);
					giftBoxes.Add(giftBox);
				}
			}

			// With current level 10 and key building 15: a chest at 12 is NotReached, and chests
			// at 8 or 20 are Hidden.
			GiftBoxState GetState(int curLevel, int unlockingLevel, int nearestKbUnlockLevel)
			{
				if(curLevel < unlockingLevel && unlockingLevel < nearestKbUnlockLevel) {
					return GiftBoxState.NotReached;
				}
				return GiftBoxState.Hidden;
			}
		}

		public IEnumerator<GiftBox> GetEnumerator()
		{
			foreach (var givtBox in giftBoxes)
				yield return givtBox;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		/// <summary>
		/// Yields nothing when no locked key building remains. Otherwise it yields the chests that
		/// are not Taken and whose level is at most the key building's, using the same index into
		/// the saved data, the config and the built list.
		/// </summary>
		public IEnumerable<GiftBox> GetAvailable()
		{
			var cityData = city.Data(The.Progress);
			var cityConfig = CityTools.GetConfig(city);
			var nearestKb = cityConfig.KeyBuildings.FirstOrDefault(kb => kb.UnlockingLevel > cityData.Levels.Count);
			if (nearestKb != null) {
				for (var i = 0; i < giftBoxes.Count; i++) {
					if (cityData.GiftBoxes[i].State != GiftBoxState.Taken && cityConfig.GiftBoxes[i].UnlockingLevel <= nearestKb.UnlockingLevel) {
						yield return giftBoxes[i];
					}
				}
			}
		}
		/// <summary>
		/// Each entry whose Playset field is "Playset" is replaced by a fresh roll; other entries
		/// pass through as they are.
		/// </summary>
		public static List<GiftBoxReward> CalcRandomRewards(City city, List<GiftBoxReward> rewards)
		{
			var result = new List<GiftBoxReward>();
			foreach (var reward in rewards)
			{
				if(reward.Playset == "Playset")
				{
					result.Add(CalcRandomReward(city));
				} else
				{
					result.Add(reward);
				}
			}

			return result;
		}
		public static GiftBoxReward CalcRandomReward(City city)
		{
			var claimedRewards = The.Progress.ClaimedRewards;
			var isPlaysetCollected = claimedRewards.Values.Any(v => v.Any(rs => rs.Any(r => r.Type == GiftBoxRewardType.Playset)));
			var lastPlaysetCollected = isPlaysetCollected ? claimedRewards.Values.Last(v => v.Any(rs => rs.Any(r => r.Type == GiftBoxRewardType.Playset))).Last(rs => rs.Any(r => r.Type == GiftBoxRewardType.Playset)) : null;

			int allCityLivesFromRewards = 0;
			int cityLivesFromRewards = 0;
			bool isLastPlaysetFromCurrentCity = false;
			// cityLivesFromRewards counts reward sets, across cities in dictionary order, up to
			// and including the one holding the last playset. With 7 sets in total and the last
			// playset in the 3rd, luck is 7 - 3 = 4. With no playset ever claimed, luck is the
			// total clamped to 4.
			foreach(var cityRewards in claimedRewards.Values.ToList()) {
				allCityLivesFromRewards += cityRewards.Count;
				if (isPlaysetCollected) {
					foreach (var reward in cityRewards) {
						if (!isLastPlaysetFromCurrentCity) {
							cityLivesFromRewards++;
						}
						if (reward == lastPlaysetCollected) {
							isLastPlaysetFromCurrentCity = true;
						}
					}
				}
			}
			// True when a reward claimed in this city names a playset that is now complete.
			var hasMinigamePlayset = claimedRewards.ContainsKey(city) ? claimedRewards[city].Any(rs => rs.Any(r => PlaysetModel.PlaysetConfigs.Any(p => r.Playset != null && r.Playset.Contains(p.Name) && p.IsComplete()))) : false;

			var playsetConfigs = PlaysetModel.PlaysetConfigs.FindAll(pc => pc.IsAvailableForPlayer);
			var cityLivesLuck = Mathf.Clamp(allCityLivesFromRewards - cityLivesFromRewards, 0, 4);
			var playsetsNotOwned = playsetConfigs.FindAll(pc => !pc.IsUnlocked());
			// Pools: locked playsets, Grand Canyon bonus playsets other than Woody with one locked
			// item left, unlocked incomplete playsets outside that group, and unlocked playsets
			// with more than one locked item left.
			var uncompleteblePlaysets = playsetConfigs.FindAll(ps => ps.Name != "Woody" && ps.BonusChapter == City.GrandCanyon && ps.Items.Count(i => !i.IsUnlocked(ps)) == 1);
			var uncopmletePlaysets = playsetConfigs.FindAll(pc => !pc.IsComplete() && pc.IsUnlocked() && !uncompleteblePlaysets.Contains(pc));
			var unObtainedPlaysets = playsetConfigs.FindAll(pc => pc.IsUnlocked() && pc.Items.Count(i => !i.IsUnlocked(pc)) > 1);
			var rewardConfig = CityTools.GetConfig(city).GiftBoxBoosterPacksOptions;
			int newCharacterChance = 0;
			int newPlaysetChance = 0;
			// With no incomplete playsets, a new character is certain if any is still locked.
			// Otherwise the chances come from the 1-or-2 or the 3 tables, indexed by luck, so each
			// table needs indices 0 to 4.
			if (uncopmletePlaysets.Count == 0) {
				if (playsetsNotOwned.Any()) {
					newCharacterChance = 100;
				}
			} else {
				if(uncopmletePlaysets.Count < 3 && playsetsNotOwned.Any()) {
					newCharacterChance = The.Config.Owned1or2CharactersChanceOfCharacter[cityLivesLuck];
					newPlaysetChance = The.Config.Owned1or2CharactersChanceOfPiece[cityLivesLuck];
				}
				else {
					newCharacterChance = The.Config.Owned3CharactersChanceOfCharacter[cityLivesLuck];
					newPlaysetChance = The.Config.Owned3CharactersChanceOfPiece[cityLivesLuck];
				}
			}

			// The roll is compared against cumulative chances. With 20 for a character and 30 for
			// a piece, a roll of 15 gives a character, 40 gives a piece and 60 gives a booster
			// pack.
			var rand = Mathf.RandomInt(100);
			var newCharacter = rand < newCharacterChance && playsetsNotOwned.Any();
			var newPlayset = rand < newPlaysetChance + newCharacterChance && (((!hasMinigamePlayset && uncopmletePlaysets.Any()) || unObtainedPlaysets.Any()));
			GiftBoxReward result;
			if (newCharacter) {
				var playsetConfig = playsetsNotOwned[Mathf.RandomInt(playsetsNotOwned.Count)];
				result = new GiftBoxReward { Type = GiftBoxRewardType.Playset, Playset = playsetConfig.Name };
			}
			else if (newPlayset) {
				// The piece reward names the playset's first locked item as "Playset.Item".
				var playsetConfig = hasMinigamePlayset ? unObtainedPlaysets[Mathf.RandomInt(unObtainedPlaysets.Count)] : uncopmletePlaysets[Mathf.RandomInt(uncopmletePlaysets.Count)];
				var item = playsetConfig.Items.First(i => !i.IsUnlocked(playsetConfig));
				result = new GiftBoxReward { Type = GiftBoxRewardType.Playset, Playset = playsetConfig.Name + "." + item.Name };
				hasMinigamePlayset = playsetConfig.Items.Count(i => !i.IsUnlocked(playsetConfig)) == 1;
			}
			else {
				// Falls back to a booster pack picked uniformly from the city's options.
				result = rewardConfig[Mathf.RandomInt(rewardConfig.Count)];
			}
			return result;
		}
	}

	/// <summary>
	/// Holds a gold amount; the second constructor also registers it with
	/// FlyingStuff.PrepareFlight.
	/// </summary>
	public class DefferedGoldIncome
	{
		public int Gold { get; set; }
		public bool WasTakeIntoAccount { get; set; }

		public DefferedGoldIncome(int gold)
		{
			Gold = gold;
		}

		public DefferedGoldIncome(int gold, FlyingStuff flyingStuff) : this(gold)
		{
			flyingStuff.PrepareFlight(this);
		}
	}

	/// <summary>
	/// Groups the widgets that the flying effects use as containers and targets.
	/// </summary>
	public class FlyngStuffOptions
	{
		public Widget FlyingResourcesContainer;
		public Widget FlyingResourceOnMapContainer;
		public Widget FlyingStars;
		public Widget StopFx;
		public Widget Res01FlyingTarget;
		public Widget Res02FlyingTarget;
		public Widget Res03FlyingTarget;
		public Widget PlaysetsButton;
		public Widget LivesIndicator;
	}
}
