/*
 * Runs one play of a single level or branch sublevel of a city, from the start dialog through the
 * board to the return to the map. ShowStartLevelDialog and Play build a GameScreen via PlayHelper,
 * and PlayHelperTask finishes its setup once the screen has initialised and subscribes to its
 * LevelCompleted event. GameScreen_LevelCompleted then updates the city's stored level stats and
 * gold, records attempt info and analytics, and picks the next screen: replay dialog, recap
 * dialog, tutorial flow or map. The static map-transition widget is shared between trackers:
 * ApplyMapSnapshotWidgetToTheWorld sets it and UnlinkMapSnapshotWidget later hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.GameScreen;
using Match.ScreensAndDialogs.Map;
using Match.Social;
using Match.Statistics;
using static Match.TimeServer;

namespace Match
{
	public class NormalLevelTracker
	{
		/// <summary>
		/// Static, so UnlinkMapSnapshotWidget always acts on the widget most recently created by
		/// any tracker.
		/// </summary>
		private static Widget mapTransitionWidget;

		private City city;
		private readonly CityConfig cityConfig;
		private LevelsGroup levels;
		private int level;
		private int? sublevel;
		private bool processDailyEvents;
		private Func<int, ITexture> storyIconSelectFunc;
		/// <summary>
		/// Looked up on every access, so it reflects the progress object as it is at that moment
		/// rather than when the tracker was built.
		/// </summary>
		private CityData cityData => The.Progress.GetCityData (city);

		private bool rewardedVideoBonus;

		private bool noAdFromProvider;
		private bool rewardedVideoReady;
		private bool soupDropsEnabled;

		public int Tier { get; private set; }

		GameScreen gameScreen;
		public GameScreen GameScreen { get { return gameScreen; } }

		string lvlTitle;

		public NormalLevelTracker (City city, LevelsGroup levels, int level, int? sublevel, bool processDailyEvents, Func<int, ITexture> storyIconSelectFunc)
		{
			this.city = city;
			cityConfig = CityTools.GetConfig (city);
			this.levels = levels;
			this.level = level;
			this.sublevel = sublevel;
			this.processDailyEvents = processDailyEvents;
			this.storyIconSelectFunc = storyIconSelectFunc;
			// Computed once at construction from the stored stats; the clamp keeps it within the
			// three difficulty entries that GetInfo indexes.
			Tier = Math.Min (GetTier (), 2);

			// Titles are 1-based: level 4 with sublevel 1 becomes "5-2", and level 4 alone becomes
			// "5".
			lvlTitle = $"{level + 1}";

			if(sublevel.HasValue){
				lvlTitle = $"{level + 1}-{sublevel.Value + 1}";
			}
		}

		public StartLevelDialog ShowStartLevelDialog (Func<GameScreen> onPlay, Action onCancel)
		{
			var id = new TierIdentity (city, level, null, sublevel, GetTier (level, sublevel, false));

			return new StartLevelDialog (onPlay, onCancel, id, GetInfo ());
		}

		public void Play ()
		{
			PlayHelper(false);
		}

		/// <summary>
		/// Returns the stored tier of a completed level, or 0 for an uncompleted level or while
		/// tiers are locked; the first three AndysRoom levels bypass the lock.
		/// </summary>
		private int GetTier (int level, int? sublevel, bool ignoreTierLock)
		{
			if (city == City.AndysRoom && level < 3) {
				ignoreTierLock = true;
			}

			var zeroTier = 0;
			if (cityData.IsLevelCompleted (level, sublevel)) {
				if (ignoreTierLock || !LevelsGroup.IsTierLocked (The.Progress)) {
					return cityData.GetLevel (level, sublevel).tier;
				}
			}

			return zeroTier;
		}

		private int GetTier ()
		{
			return GetTier (level, sublevel, false);
		}

		private LevelInfo GetInfo ()
		{
			// Stored tiers can reach 3, but the level entry is indexed only up to 2, so tier 3
			// reuses the tier 2 info.
			return levels.GetLevel (level, sublevel) [Math.Min (GetTier (), 2)];
		}

		/// <summary>
		/// The replay flag only clears the rewarded-video bonus; the rest of the setup is the same
		/// for a first play and a replay.
		/// </summary>
		private void PlayHelper (bool replay)
		{			
			if (replay) {
				rewardedVideoBonus = false;
			}

			// Callers must only start unlocked levels; a locked one throws before any screen is
			// built.
			if (!cityData.IsLevelUnlocked (level, sublevel)) {
				throw new Lime.Exception ("Can't play locked level");
			}

			var lastTry = cityData.IsLevelCurrent (level, sublevel);
			var attempt = cityData.GetLevelAttempts (level, sublevel);
			// Soup drops are disabled once the level is at tier 3, whatever the progress setting.
			soupDropsEnabled = GetTier () < 3 && The.Progress.AreSoupDropsEnabled ();
			var levelIdentity = new LevelIdentity (city, level, sublevel);
			var tier = Math.Min (GetTier (), 2);

			var info = GetInfo();

			gameScreen = new GameScreen (
				city,
				new [] { info },
				attempt,
				lastTry,
				lvlTitle,
				!The.Progress.InfiniteLives (),
				levelIdentity,
				false,
				rewardedVideoBonus,
				false,
				tier,
				kbCharsConfig: null);

			// The remaining setup needs the initialised screen, so it runs as a world task rather
			// than inline.
			The.World.Tasks.Add (PlayHelperTask (replay, info));
		}

		private IEnumerator<object> PlayHelperTask (bool replay, LevelInfo info)
		{
			// Waits until the game screen has finished initialising before touching its scoremeter
			// or events.
			yield return gameScreen.InitTask;

			AddFriendScoresToGameScreen ();
			gameScreen.GetScoremeter ().Initialize (info.scoreGoal);
			gameScreen.SpawnSoupDrops = soupDropsEnabled;
			gameScreen.LevelCompleted += GameScreen_LevelCompleted_Wrapper;
			// Each selected booster counts once in the spend group of the level-start analytics
			// event.
			var powerUpsGroup = new Dictionary<string, int> ();
			if(The.Progress.BoosterEnergySelected)
				powerUpsGroup.Add (BoosterType.Energy.ToString (), 1);
			if(The.Progress.BoosterLightningSelected)
				powerUpsGroup.Add (BoosterType.Lightning.ToString (), 1);
			if(The.Progress.BoosterKitesSelected)
				powerUpsGroup.Add (BoosterType.Kites.ToString (), 1);
						
			var levelStash = new LevelStash {
				LocationStats = new GroupLocation (gameScreen),
				UserStats = new GroupUserStats (The.Progress)};
			// The stash is saved with the application data here and cleared in
			// GameScreen_LevelCompleted, so it exists only while a level is in progress.
			The.Progress.LevelStash = levelStash;
			The.ApplicationData.Save(null);

			// Starting new KB scene
			var kb = CityTools.GetConfig (city).KeyBuildings.FirstOrDefault (k => k.UnlockingLevel > level);
			if (kb != null) {
				var kbData = city.Data (The.Progress).KeyBuildings [CityTools.GetConfig (city).KeyBuildings.ToList ().IndexOf (kb)];
				if (!kbData.IsLevelForThisKBEverStarted) {
					kbData.IsLevelForThisKBEverStarted = true;
					Kontagent.FireEvent (Kontagent.Category.Saga, "scene", "", Kontagent.StatsAction.Start,
						0, new GroupStandard (), new GroupLocation (city), new GroupUserStats (The.Progress), new GroupBalances ((Rewards)null), new GroupFlags (), new GroupAbTest ());
				}
			}

			Kontagent.FireEvent (Kontagent.Category.Saga, "level", "", Kontagent.StatsAction.Start,
				0, new GroupStandard (), levelStash.LocationStats, levelStash.UserStats, new GroupBalances ((Rewards)null), new GroupSpend (0, 0, powerUpsGroup), new GroupFlags (), new GroupAbTest ());

		}

		/// <summary>
		/// A NullReferenceException during completion handling is logged and the player is sent
		/// straight back to the map, so the game screen does not stay open.
		/// </summary>
		void GameScreen_LevelCompleted_Wrapper (object sender, LevelCompleteArgs e)
		{
			try {
				GameScreen_LevelCompleted (sender, e);
			} catch (NullReferenceException) {
				Logger.Write ("Crashed in GameScreen_LevelCompleted");
				CloseGameScreenSafe ();
				new MapLoader (new MapLoaderOptions {
					City = city,
					IgnoreChecksAndLoadFast = true
				});
			}
		}

		private void GameScreen_LevelCompleted (object sender, LevelCompleteArgs e)
		{
			var won = e.IsWon;
			var lose = e.IsLose;
			var replay = e.IsReplay;

			if (won) {
				The.ApplicationData.GiveFreeMovesTimeStamp = GetTime (false);
			}
			var topLevel = cityData.IsLevelCurrent (level, sublevel);
			// A branch play is a reach loop when its sublevel index equals the count of stored
			// branch stats, i.e. the next branch sublevel with no stats yet; with 2 stored
			// entries, sublevel 2 qualifies.
			var isReachLoop = sublevel != null && sublevel.Value == cityData.BranchLevels [level].Count;
			var rewards = new Rewards { level = level, sublevel = sublevel };


			// Completion of a level that is not unlocked records no stats or rewards, and the flow
			// falls through to the map.
			if (!cityData.IsLevelUnlocked (level, sublevel)) {
				// we do not need to recalculate the level results since cityData is not changed
				won = false;
				lose = false;
				replay = false;
			}

			var info = GetInfo ();

			int goldReward = 0;
			int attempt = 0;
			int prevScore = 0;

			if (won) {
				if (sublevel == null) {
					// A main-level win marks as reached every gift box that spawns up to two
					// levels ahead.
					var list = cityData.GiftBoxes.Where (gb => gb.SpawnLevel <= level + 2 && gb.State == GiftBoxState.NotReached) ;
					foreach (var gift in list) {
						gift.State = GiftBoxState.Reached;
					}
				}
					

				LevelStats ls;
				int tier;
				// Winning the current top level appends new stats at tier 1, moves the pending
				// top-level attempt count into them and resets it, and grants one gold bunch.
				if (topLevel) {
					ls = new LevelStats();
					ls.FirstAttemptDate = cityData.TopLevelFirstAttemptDate;
					ls.tier = 1;
					ls.topScore = gameScreen.GetScore ();
					ls.alreadyCompleteReplays++;

					tier = 1;
					attempt = cityData.TopLevelAttempts + 1;
					cityData.Levels.Add (ls);
					cityData.TopLevelAttempts = 0;
					rewards.isHardLevelReward = info.IsHard;
					rewards.goldBunch = 1;

					goldReward = The.Config.GetCoins (rewards.goldBunch, rewards.isHardLevelReward);
					The.Progress.LastProgressAdvanceTimestamp = GetTime (false);

					ls.TotalAttempts = attempt;

				} else if (isReachLoop) {
					ls = new LevelStats();
					ls.FirstAttemptDate = DateTime.Now;
					ls.tier = 1;
					ls.topScore = gameScreen.GetScore ();
					ls.alreadyCompleteReplays++;

					tier = 1; 
					attempt = 1; 
					ls.TotalAttempts = attempt;
					cityData.BranchLevels[level].Add(ls);						
					rewards.isHardLevelReward = info.IsHard;
					rewards.goldBunch = 1;
					goldReward = The.Config.GetCoins(1, info.IsHard);
					The.Progress.LastProgressAdvanceTimestamp = GetTime(false);
				} else {

					ls = cityData.GetLevel (level, sublevel);


					// Replaying a completed main level with tiers unlocked raises its tier and
					// pays more gold per tier: stored tier 0 pays one bunch, 1 pays two, 2 pays
					// three. From tier 2 the stored tier becomes 3; from tier 3 the local tier
					// reaches 4 while the stored tier stays at 3.
					if (!LevelsGroup.IsTierLocked (The.Progress) && sublevel == null) {
						switch (ls.tier) {
						case 0:
							rewards.goldBunch = 1;
							break;
						case 1:
							rewards.goldBunch = 2;
							break;
						case 2:
							rewards.goldBunch = 3;
							break;
						}
						rewards.isHardLevelReward = info.IsHard && ls.tier < 3;
						goldReward = The.Config.GetCoins (rewards.goldBunch, rewards.isHardLevelReward);

						tier = ls.tier + 1;
						ls.tier = Math.Min (ls.tier + 1, 3);
						attempt = ls.attempts + 1;

						// At stored tier 3 the replay only counts as a complete replay, as the
						// stored tier cannot rise further.
						if (tier == 4) {
							ls.alreadyCompleteReplays++;
						}
					} else {
						//For tierlock we do not need to increase tier                        
						tier = 1;
						attempt = ls.attempts + 1;
						ls.alreadyCompleteReplays++;
					}

					prevScore = ls.topScore;
					ls.attempts = 0;
					ls.topScore = Math.Max (ls.topScore, gameScreen.GetScore ());
					ls.TotalAttempts++;
				}

				while (ls.TierCompletionCount.Count < tier) ls.TierCompletionCount.Add (0);
				ls.TierCompletionCount [Math.Min(2, tier - 1)]++;
				ls.TotalCompletes++;

				// Make coins by win
				gameScreen.LevelPlaySummary.Coins = goldReward;
				var rewardedReward = (int)(goldReward * (rewards.RewardedVideoPercentageBonus / 100f));
				goldReward += rewardedReward;
				The.Progress.GoldShift (goldReward);
				Kontagent.FireGoldChangedEvent (Kontagent.Location.EndLevelRecap, goldReward);
				rewards.resources [ResourceType.Resource1] += gameScreen.GetResourceScore (ResourceType.Resource1);

				// DAILY EVENT LOGIC
				if (processDailyEvents)
					HandleDailyEvent (rewards);

			} else if (lose) {
				// A loss on the top level counts toward the pending top-level attempts; on a
				// replayed level it counts in that level's stats; a loss on a reach loop records
				// no attempt.
				if (topLevel)
				{
					cityData.TopLevelAttempts++;
					attempt = cityData.TopLevelAttempts;
				} else if (!isReachLoop) {
					LevelStats ls = cityData.GetLevel (level, sublevel);

					ls.attempts++;
					attempt = ls.attempts;
					ls.TotalAttempts++;
				}
			}

			var lvlAttempt = new LevelAttempt {
				IsPunishedForGreediness = gameScreen.Director.LiverScenario == LiverScenario.ML,
				IsPlayerGreedy = e.IsOneTurnOrHammerLeftToWin && !e.IsInvested,
				Attempt = attempt
			};
			// These use the event's own flags, so win or lose info is stored even when the
			// locked-level check above cleared the local flags.
			if (e.IsWon) {
				The.Progress.LastLevelWinInfo = lvlAttempt;
				The.Progress.LastLevelLoseInfo = null;
			}
			if (e.IsLose) {
				The.Progress.LastLevelWinInfo = null;
				The.Progress.LastLevelLoseInfo = lvlAttempt;
			}
			The.Progress.LevelStash = null;
			if (won || lose) {
				// Only real wins and losses are appended; abandoned plays leave the results list
				// unchanged.
				Toolbox.CreateListAndAdd (ref The.Progress.LevelAttemptsResults, won);
			}

			var session = gameScreen.SessionData;

			// The end event is labelled complete, fail or abandon from the possibly cleared win
			// and lose flags.
			Kontagent.FireEvent (Kontagent.Category.Saga, "level", won ? "complete" : (lose ? "fail" : "abandon"), Kontagent.StatsAction.End,
				0, new GroupStandard (), new GroupLocation (gameScreen), new GroupUserStats (The.Progress), new GroupBalances (rewards),
				new GroupSpend (session.GoldSpent, 0, session.PowerUpsUsed),
				new GroupCollect (session.GoldBought + goldReward, rewards.resources [ResourceType.Resource1], 0, session.PowerUpsBought),
				new GroupFlags (), new GroupAbTest (),
				new GroupReward (goldReward, rewards.resources [ResourceType.Resource1]),
				new GroupBoard (gameScreen),
				GroupNetCoins.FromGameScreen (gameScreen, goldReward)
				);

			if (ScreensAndDialogs.Map.Map.CheckInboxLimit == null) {
				ScreensAndDialogs.Map.Map.CheckInboxLimit = true;
			}

			if (replay) {
				if (cityData.IsLevelUnlocked (level, sublevel))
					Replay ();
			} else if (won) {
				// A normal win plays the end-level animation and opens the recap dialog only when
				// the animation reaches its layer-change marker.
				if (e is NormalLevelCompleteArgs) {
					gameScreen.StopWoodyAnimations();
					gameScreen.WoodyRoot.RunAnimation ("EndLevel01");
					gameScreen.WoodyRoot.Markers ["LayerChange"].CustomAction = () => {
						gameScreen.CharRoot.Layer = 25;
						gameScreen.CharRoot.ClipChildren = ClipMethod.None;

						var attachment = gameScreen.WoodyModel.Find<Node3D> ("HandPoint01_L");
						// Recomputed on each call, so the recap dialog can follow the hand point
						// on screen as the model moves.
						Func<Vector2> posSelector = delegate {
							var attachmentPos = attachment.GlobalTransform.TransformVector (Vector3.Zero);
							var screenPos = gameScreen.WoodyViewport.WorldToScreenPoint (attachmentPos);
							return new Vector2 (screenPos.X, screenPos.Y);
						};

						gameScreen.HideInGameMenu ();

						var dialog = new LevelRecapDialog (new LevelIdentity (city, level, sublevel), info, rewards, goldReward,
							gameScreen.GetScore (), prevScore, posSelector, info.IsHard);
						// The first top-level wins of AndysRoom levels 0 and 1 go to the tutorial
						// flow when the recap closes; any other win loads the map behind the
						// dialog once it is shown.
						if (city == City.AndysRoom && (level == 0 || level == 1) && topLevel && won) {
							dialog.Closed += () => CrossfadeToMap (won, lose, topLevel, rewards);
							dialog.Root ["InitialTutorialBack"].Visible = true;
						} else {
							dialog.Closed += CloseGameScreenSafe;
							dialog.OnAfterShow = () => {
								ApplyMapSnapshotWidgetToTheWorld ();
								CreateMapHelper (won, topLevel, rewards, UnlinkMapSnapshotWidget);
							};
							var lid = new LevelIdentity (city, level, sublevel);
							if (topLevel && BoostUnlockDialog.NeedShow(lid))
								dialog.Closed += () => {
									new BoostUnlockDialog(lid);
								};
						}
					};
				} else {
					ApplyMapSnapshotWidgetToTheWorld ();
					CrossfadeToMap (won, lose, topLevel, rewards, UnlinkMapSnapshotWidget);
				}
			} else {
				ApplyMapSnapshotWidgetToTheWorld ();
				CrossfadeToMap (won, lose, topLevel, rewards, UnlinkMapSnapshotWidget);
			}
		}

		private static void ApplyMapSnapshotWidgetToTheWorld ()
		{
			// A fresh widget each time shows the stored map snapshot, covering the world until the
			// real map has loaded.
			mapTransitionWidget = Node.CreateFromAssetBundle ("Shell/MapTransition").AsWidget;
			// A fresh widget each time shows the stored map snapshot so the switch from
			// the board to the map has no empty frame.
			ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage (mapTransitionWidget.Find<Image> ("MapPieceRenderToTextureHere"));

			The.World.AddNode (mapTransitionWidget);
			mapTransitionWidget.Size = The.World.Size;
			mapTransitionWidget.RunAnimation ("ShowMap");
			mapTransitionWidget.ApplyAnimationImmediately ();
		}

		static void UnlinkMapSnapshotWidget ()
		{
			mapTransitionWidget.RunAnimationAndDie ("Hide");
		}

		private void CrossfadeToMap (bool won, bool lose, bool topLevel, Rewards rewards, Action onAfterMapLoad = null)
		{
			// Winning AndysRoom level 0 for the first time skips the map and opens the next
			// level's start dialog with its back button hidden; the tracker for it has daily
			// events off and no story icons.
			if (city == City.AndysRoom && level == 0 && topLevel && won) {
				CloseGameScreenSafe ();

				var tracker = new NormalLevelTracker (city, levels, level + 1, sublevel, false, levelIndex => null);
				var dialog = tracker.ShowStartLevelDialog (() => { tracker.Play (); return tracker.GameScreen; }, () => {
				});
				dialog.Root ["BtnBack"].Opacity = 0;
				dialog.Root ["InitialTutorialBack"].Visible = true;
			} else if (city == City.AndysRoom && level == 1 && topLevel && won) {
				CloseGameScreenSafe ();
				new IntroDialog (city);
				MapShowingFirstTime (rewards);
			} else if (!won && !lose) {
				CloseGameScreenSafe ();
				CreateMapHelper (won, topLevel, rewards, () => {
					onAfterMapLoad?.Invoke();
				});
			} else {
				CloseGameScreenSafe ();
				CreateMapHelper (won, topLevel, rewards, onAfterMapLoad);
			}
		}

		private void CreateMapHelper (bool won, bool topLevel, Rewards rewards, Action onAfterMapLoad = null)
		{
			// The map is told the player advanced only when a top level was won.
			bool progressAdvance = won && topLevel;
			new MapLoader (new MapLoaderOptions {
				City = city,
				IsAdvanced = progressAdvance,
				IgnoreChecksAndLoadFast = true,
				BeforeFadeOut = (map) => {
					map.ShowRewards (rewards, true);					
					Toolbox.LogCustomPlacement ((won ? "map_after_level_win" : "map_after_level_fail"), Toolbox.CustomPlacementType.Default);
					// Stats are appended for each newly completed main level, so equal counts mean
					// the city's last level was just completed.
					if (progressAdvance && cityData.Levels.Count == levels.Count) {
						Toolbox.LogCustomPlacement ("Last_level_completed", Toolbox.CustomPlacementType.Default);
					}
					onAfterMapLoad?.Invoke();
				}
			});
		}

		private void MapShowingFirstTime (Rewards rewards)
		{
			// The static flag is set only while the map loads and is cleared in its
			// before-fade-out callback.
			AndysRoom.IsShowingMapFirstTime = true;
			new MapLoader (new MapLoaderOptions {
				City = city,
				IgnoreChecksAndLoadFast = true,
				DeltaThreshold = 0,
				BeforeFadeOut = (_map) => {
					var map = (AndysRoom)_map;
					The.World.Tasks.Add (MapShowingFirstTimeTask (map, rewards));
					AndysRoom.IsShowingMapFirstTime = false;
				}
			});
		}

		private IEnumerator<object> MapShowingFirstTimeTask (AndysRoom map, Rewards rewards)
		{
			// Polls each frame until the map reports itself loaded, then hands the rewards to the
			// map's own first-time task.
			while (!map.IsLoaded) {
				yield return null;
			}
			map.Root.Tasks.Add (map.FirstTimeShowingMapTask (rewards));
		}

		/// <summary>
		/// Safe to call more than once, since the field is cleared after the first close.
		/// </summary>
		private void CloseGameScreenSafe ()
		{
			if (gameScreen != null) {
				gameScreen.Close ();
				gameScreen = null;
			}
		}

		private void Replay ()
		{
			// Playing again closes the finished screen and rebuilds it with the replay flag;
			// cancelling closes it and returns to the map.
			ShowStartLevelDialog (() => {
				gameScreen.Close ();
				PlayHelper (true);
				return gameScreen;
				}, () => {
					gameScreen.Close ();
					CreateMapHelperFromReplay ();
				})
				.AssignMapSnapshot ();
		}

		private void CreateMapHelperFromReplay ()
		{
			new MapLoader (new MapLoaderOptions {
				City = city,
				IgnoreChecksAndLoadFast = true,
				AfterFadeOut = (map) => {
					map.DoCheckInboxLimit ();
				}
			});
		}

		private void HandleDailyEvent (Rewards rewards)
		{
			if (cityData.DailyEvent != null && !cityData.DailyEvent.IsCompleted ()) {
				var symbols = cityData.DailyEvent.Symbols;
				for (int i = 0; i < symbols.Count; ++i) {
					// Only main levels collect symbols, and a single win collects at most the
					// first uncollected symbol for this level.
					if (symbols [i].LevelIndex == level && !symbols [i].Collected && sublevel == null) {
						symbols [i].Collected = true;
						rewards.dailyEvent = cityData.DailyEvent;
						rewards.dailyEvent.LastCollectedSymbolIndex = i;
						break;
					}
				}
				// The reward is granted only on the win that completes the event: coins for a
				// gold-fever event, otherwise a random unlocked power-up other than Stripes.
				if (rewards.dailyEvent != null && rewards.dailyEvent.IsCompleted ()) {
					Console.WriteLine ("Congrats on completing daily event: {0}", rewards.dailyEvent.Word);
					rewards.dailyEvent.Rewards = new List<ChestBonus> ();
					if (rewards.dailyEvent.IsGoldFever) {
						rewards.dailyEvent.Rewards.Add (
							new ChestBonus { Type = ChestBonusType.Coins, Amount = rewards.dailyEvent.GoldFeverReward });
					} else {
						var usefulPowerUps = PowerUps.GetUnlocked (city, null);
						usefulPowerUps.Remove (PowerUpType.Stripes);
						if (usefulPowerUps.Count > 0) {
							var gained = usefulPowerUps [Mathf.RandomInt (usefulPowerUps.Count)];
							rewards.dailyEvent.Rewards.Add (new ChestBonus {
								Type = PowerUps.ConvertToChestBonus (gained),
								Amount = The.Config.DailyEventPowerUpReward
							});
						} else {
							Console.WriteLine ("Opps, can't give any reward");
						}
					}
					Toolbox.Apply (rewards.dailyEvent.Rewards, Kontagent.Location.DailyEvent);
					city.Data (The.Progress).AtLeastOneDailyEventHasBeenComplete = true;
				}
			}
		}

		private struct FriendRec
		{
			public ITexture image;
			public int score;
			public GameProgress progress;
		}

		/// <summary>
		/// Feeds the scoremeter with the player's own top score, if stored with a tier above 0 and
		/// a positive score, and each friend's top score above the level's goal.
		/// </summary>
		private void AddFriendScoresToGameScreen ()
		{
			var scoreList = new List<FriendRec> ();

			// Me first
			if (cityData.IsLevelCompleted (level, null)) {
				var lvlData = cityData.GetLevel (level, null);
				if (lvlData.tier > 0 && lvlData.topScore > 0) {
					scoreList.Add (new FriendRec {
						image = The.SocialManager.IsConnected ? The.SocialDatabase.Me.AvatarTexture : SocialUser.DefaultAvatarTexture,					
						score = lvlData.topScore,
						progress = The.Progress
					});
				}
			}

			// Friends next
			foreach (var user in The.SocialDatabase.Users) {
				if (user.GameProgress == null)
					continue;
				if (false == user.GameProgress.GetCityData (city).IsLevelCompleted (level, null))
					continue;
				int score = user.GameProgress.GetCityData (city).GetLevel (level, null).topScore;
				if (score > GetInfo ().scoreGoal) {
					scoreList.Add (new FriendRec { 
						image = user.AvatarTexture,
						score = score,
						progress = user.GameProgress
					});
				}
			}

			// Sort us properly
			scoreList.Sort ((x, y) => x.score - y.score);

			for (int i = 0; i < scoreList.Count; ++i) {				
				gameScreen.GetScoremeter ().AddFriend (scoreList [i].score, scoreList [i].image);
			}
		}
	}
}
