/*
 * Runs a bonus chapter in which each level is a key building. Playing a building opens an intro
 * dialog and then a start dialog, and LevelComplete records the result before the next map is
 * created. On arrival, SetupArrival poses every building; after a progress advance it also holds
 * the Common unlock animation still. When progress advanced, ConstructKeyBuilding plays the outro
 * dialog, the building's Act animation, the unlock and the avatar's jump to the next building. The
 * last building grants a one-time gift, and a fully finished chapter offers a restart that resets
 * its progress. The static completeDialogEnabled flag ties LevelComplete, SetupControls and Close
 * together.
 */
using System.Collections.Generic;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
using System;
using Match.Statistics;
using System.Linq;

namespace Match.ScreensAndDialogs.Map
{
	public class BonusChapterMap : Map
	{
		/// <summary>
		/// Static, so it outlives any one map instance. A completed level clears it so the rebuilt
		/// map skips the restart prompt, and Close sets it back to true.
		/// </summary>
		protected static bool completeDialogEnabled = true;

		protected override IEnumerator<object> SetupControls(AsyncAsset mapSceneAsyncAsset = null)
		{
			// Both flags are set before the base setup is called, so that setup already runs with
			// them in place.
			areCoinsAndResourcesDisabledOnTheMap = true;
			areTiersDisabledOnTheMap = true;
			yield return base.SetupControls(mapSceneAsyncAsset);

			if (completeDialogEnabled) {
				var percentage = CityTools.GetProgressPercent(City);

				// Only a chapter at 100% whose final reward was already claimed offers the
				// restart. The fresh CityData keeps ClaimedFinalReward true, so finishing the
				// chapter again does not repeat the gift.
				if (percentage == 100 && CityExtensions.Data (City, The.Progress).ClaimedFinalReward) {
					new Confirmation("[]This Bonus Chapter was completed.\nWould you like to play it again?", () => {
						The.Progress.CityDataMap[(int) City] = new CityData { ClaimedFinalReward = true };
						The.ApplicationData.Save();
						Reopen ();
					}, true, null, true, "[]Restart");
				}
			}
		}

		protected override void ArrivalAnimationBegun()
		{
			base.ArrivalAnimationBegun();
			keyBuildings.UpdateStates(false);
		}

		protected override void BulletClicked(int level, int? sublevel, bool requiredSnapshot = true, bool skipSound = false)
		{
			// Forwards the click only while GetTier(level) is below 1; LevelComplete creates each
			// newly finished level's stats with tier 1.
			if (GetTier(level) < 1) {
				base.BulletClicked(level, sublevel, requiredSnapshot, skipSound);
			}
		}

		protected override bool SetupArrival()
		{
			bool fPlayArrival = base.SetupArrival();
			// Poses each finished building as Complete. After a progress advance the newest one
			// stays at Shown, so ConstructKeyBuildingTask can play Act from there: with 3 done and
			// advanced, indices 0 and 1 are Complete and 2 is Shown.
			for (int i = 0; i < cityData.Levels.Count; i++) {
				var kb = GetKBAni(i);
				var animationName = isProgressAdvanced && (i == cityData.Levels.Count - 1) ? "Shown" : "Complete";
				kb.TryRunAnimation(animationName);
			}

			if (fPlayArrival) {
				Root.Tasks.Add(ShowVirtualKB);
			}
			// Index Levels.Count is the next unfinished building: with 4 of 6 done, that is index
			// 4, Building_5Ani. The camera centers on it unless progress just advanced.
			if (cityData.Levels.Count < cityConfig.Levels.Count) {
				var kb = GetKBAni(cityData.Levels.Count);
				if (!isProgressAdvanced) {
					SetCameraOnCurrentKB(kb);
				}
				if (!fPlayArrival && !isProgressAdvanced) {
					kb.TryRunAnimation("Shown");
				}
			} else {
				// With every building finished, the last one is forced to Complete, overriding the
				// Shown it got in the loop after an advance.
				GetKBAni(cityData.Levels.Count - 1).TryRunAnimation("Complete");
			}

			// currKbId clamps the next index to the last building: with 6 buildings, 3 done gives
			// KB03 and 6 done gives KB05. After an advance with buildings left, KB03 is started,
			// applied and stopped at once. Its unlock then plays later from
			// ConstructKeyBuildingTask, which runs KB{buildingId + 1}, KB03 for buildingId 2.
			// Otherwise the Unlocked variant runs.
			var lastKbId = cityConfig.Levels.Count - 1;
			var currKbId = Mathf.Clamp(cityData.Levels.Count, 0, lastKbId);
			if (isProgressAdvanced && cityData.Levels.Count <= lastKbId) {
				var requiredUnlockAnimation = map["Common"];
				requiredUnlockAnimation.TryRunAnimation($"KB{currKbId:00}");
				requiredUnlockAnimation.ApplyAnimationImmediately();
				requiredUnlockAnimation.IsRunning = false;
			} else {
				map["Common"].TryRunAnimation($"KB{currKbId:00}Unlocked");
			}
			return fPlayArrival;
		}
		protected override void ShowPrelevelDialog(int level, int? sublevel, bool requiredSnapshot)
		{
			Root.Tasks.Add(ExecuteTaskWithLockingFrame(SetupPrelevelDialog()));

			IEnumerator<object> SetupPrelevelDialog() {
				// Passed to the level tracker as beforeMapCreationHandler. The result is therefore
				// recorded, and the restart prompt suppressed, before the next map is created.
				Action<GameScreen.GameScreen> onLevelCompleted = gs => {
					LevelComplete(level, gs);
					completeDialogEnabled = false;
				};
				yield return HideUi(true);
				var dialog = new KBDialog(City, level, GetIntroKBScenario(level));
				// The dialog is hidden and not updated while the snapshot is taken, which keeps it
				// out of the captured image. It is then shown with that snapshot assigned.
				dialog.Root.Visible = false;
				dialog.Root.IsSkipUpdate = true;
				TakeMapSnapshot();
				dialog.Root.Visible = true;
				dialog.AssignMapSnapshot();
				dialog.Root.IsSkipUpdate = false;
				childDialog = dialog;
				// The live map is hidden while the dialog is up and restored when it closes. If
				// Play was not pressed, the UI and building states are restored there too.
				dialog.OnAfterShow += () => {
					map.Visible = false;
				};
				dialog.Closed += () => {
					map.Visible = true;
					if (!dialog.IsPlayClicked) {
						ShowUi(true);
						keyBuildings.ShowCurrentVisualStates();
					}
				};
				yield return dialog.WaitForDisappear();
				// Shared by the closures below and set only when the play callback builds the game
				// screen. It decides whether music and UI are restored afterwards.
				bool isPlayClicked = false;
				if (dialog.IsPlayClicked) {
					var startLevelDialog = new StartLevelDialog(
						() => {
							isPlayClicked = true;
							var tierLevel = levels.GetLevel(level, null);
							tierLevel.IsKBLevel = true;

							// The boolean argument is true when this level was never finished,
							// e.g. level 3 with 3 levels recorded.
							return new KeyBuildingLevelTracker(City, levels, tierLevel, level, Close, GetOutroKBScenario(level), 
							                                   CityExtensions.GetKBCharsConfig(City, level),
							                                   level >= cityData.Levels.Count,
							                                   beforeMapCreationHandler: onLevelCompleted
							                                  ).GameScreen;
						},
						() => { RefreshMoneyAndResources(true); },
						new TierIdentity(City, level, sublevel, null, 0),
						levels.GetLevel(level, null)[0],
						null
					);
					startLevelDialog.AssignMapSnapshot();
					startLevelDialog.Closed += () => {
						if (!isPlayClicked) {
							PlayCityMusic(City);
						}
					};
					yield return startLevelDialog.WaitForDisappear();
					if (!isPlayClicked) {
						ShowUi(true);
					}
				}
			}
		}

		protected void LevelComplete (int levelIndex, GameScreen.GameScreen gameScreen) {
			The.ApplicationData.GiveFreeMovesTimeStamp = TimeServer.GetTime();
			LevelStats userLevel;
			// A current level is new: it gets fresh stats with tier 1 and one replay, is appended,
			// and the chapter's attempt counter resets. A replay keeps the higher score instead,
			// so a topScore of 1200 stays 1200 after a 900.
			if (cityData.IsLevelCurrent(levelIndex, null)) {
				userLevel = new LevelStats {
					FirstAttemptDate = DateTime.Now,
					tier = 1,
					topScore = gameScreen.GetScore()
				};
				userLevel.alreadyCompleteReplays++;

				cityData.Levels.Add(userLevel);
				cityData.TopLevelAttempts = 0;

				The.Progress.LastProgressAdvanceTimestamp = TimeServer.GetTime();
			} else {
				userLevel = cityData.GetLevel(levelIndex, null);
				userLevel.alreadyCompleteReplays++;
				userLevel.attempts = 0;
				userLevel.topScore = Math.Max(userLevel.topScore, gameScreen.GetScore());
			}
			// Creates slot 0 when missing, then counts this completion in it.
			if (userLevel.TierCompletionCount.Count < 1)
				userLevel.TierCompletionCount.Add(0);
			userLevel.TierCompletionCount[0] += 1;
			// The level stash is cleared and progress saved before the analytics event fires.
			The.Progress.LevelStash = null;
			The.ApplicationData.Save();

			var session = gameScreen.SessionData;
			Kontagent.FireEvent(Kontagent.Category.Saga, "level", "complete",
			                     Kontagent.StatsAction.End, 0,
			                     new StatGroup[] {
					new GroupStandard(),
					new GroupLocation(gameScreen),
					new GroupUserStats(The.Progress),
					new GroupBalances(),
					new GroupSpend(session.GoldSpent, 0, session.PowerUpsUsed),
					new GroupCollect(session.GoldBought, 0, 0, session.PowerUpsBought),
					new GroupFlags(),
					new GroupAbTest(),
					new GroupBoard(gameScreen),
					GroupNetCoins.FromGameScreen(gameScreen, 0)
					});
			
			// Set to true only when no value exists yet; an existing true or false is kept.
			if (CheckInboxLimit == null)
				CheckInboxLimit = true;
		}

		public override void ConstructKeyBuilding(int buildingId, KBDialogScenario kbDialogScenario)
		{
			// Reward handling runs with an empty Resources value on every call; the building
			// sequence runs only when progress advanced.
			HandleGoldAndResourcesReward(buildingId, null, 0, new Resources(), false, true, false);

			if (isProgressAdvanced) {
				Root.Tasks.Add(ExecuteTaskWithLockingFrame(ConstructKeyBuildingTask(buildingId)));
			}
		}

		IEnumerator<object> ConstructKeyBuildingTask(int buildingId)
		{
			var kbAni = GetKBAni(buildingId);

			kbAni.TryRunAnimation("Shown");
			SetCameraOnCurrentKB(kbAni);
			var bullet = bullets.LastEnabled;
			bullet.PrepareAvatarForFlight(bullets.GetPreviousBullet(bullet).Root["AvatarGroup"]);
			// Waits until the map is the top dialog again before any outro dialog opens.
			yield return Task.WaitWhile(() => !(Dialog.Top is Map));

			var outroKbScenario = GetOutroKBScenario(buildingId);
			// When an outro scenario exists, its dialog plays first, followed by the city music
			// and a quarter-second pause.
			if (outroKbScenario != null) {
				TakeMapSnapshot();
				var dialog = new KBDialog(City, buildingId, outroKbScenario);
				dialog.AssignMapSnapshot();
				ShowKBDialogHandler(dialog, buildingId);
				yield return Task.WaitWhile(() => !dialog.IsClosed);
				PlayCityMusic(City);
				yield return 0.25f;
			}
			kbAni.TryRunAnimation("Act");
			// While Act runs, the camera follows the building's own Camera widget if it has one,
			// and it is released afterwards.
			if (kbAni.TryFind<Widget>("Camera", out var cameraWidget)) {
				camera.SetCameraWidget(cameraWidget);
			}
			yield return Task.WaitWhile(() => kbAni.IsRunning);
			camera.SetCameraWidget(null);
			var common = map["Common"];
			// Starts the Common unlock held still by SetupArrival: buildingId 2 runs KB03.
			common.TryRunAnimation($"KB{buildingId + 1:00}");
			var kbNext = GetKBAni(buildingId + 1);
			if (kbNext != null) {
				var avatar = FlyAvatarToBuilding(buildingId);
				var avatarCamera = avatar["AvatarContainer"];
			
				yield return 0.5f;
			
				kbNext.RunAnimation("Show");
			
				// Follows the avatar's center in Map space every frame. Y takes the smaller of the
				// camera and avatar values, so the camera only moves toward smaller Y: camera 500
				// and avatar 420 give 420, while avatar 600 keeps 500.
				while (avatar.IsRunning) {
					var pos = avatarCamera.CalcTransitionToSpaceOf(map["Map"]) * (avatarCamera.Size * 0.5f);
					pos = new Vector2(pos.X, camera.Position.Y > pos.Y ? pos.Y : camera.Position.Y);
					camera.SetView(pos, The.Config.MapScaleMin, The.Config.MapScaleMin, true);
					yield return null;
				}
			
				// After yielding the Common widget, tap animations replay on buildings from
				// Building_2Ani onward until the first missing one.
				yield return common;
				for (int i = 1; ; i++) {
					var currKeyBuilding = GetKBAni(i);
					if (currKeyBuilding == null) {
						break;
					}
					KeyBuilding.PlayAllTapAnimations(currKeyBuilding);
				}
			}
			// The gift comes only after the last building, and only while it is unclaimed.
			if (buildingId == cityConfig.Levels.Count - 1 && !cityData.ClaimedFinalReward) {
				yield return GetGift();
			}
		}

		/// <summary>
		/// Empty virtual hook that receives the outro dialog and its building id.
		/// </summary>
		protected virtual void ShowKBDialogHandler(KBDialog dialog, int kbId)
		{
		}

		/// <summary>
		/// Left empty; on this map the avatar moves through FlyAvatarToBuilding, called from
		/// ConstructKeyBuildingTask.
		/// </summary>
		protected override void FlyAvatarOnProgressAdvance(bool openNextLevel, object taskTagToWaitFor, bool finishMapViewFirstResourcesTutorial)
		{
		}

		protected Widget FlyAvatarToBuilding(int buildingId)
		{
			var path = ((Widget)Root)["Path"];
			// Point name for buildingId 2: (2 + 1) * 2 gives BulletPoint06.
			var bulletPoint = path.TryFindNode($"BulletPoint{(buildingId + 1) * 2:D2}") as SplinePoint;

			var bullet = bullets.LastEnabled;
			var spline = bullet.Root["AvatarSpline"] as Spline;
			
			// Positions are divided by spline.Size, putting them in the spline's relative units.
			var start = bulletPoint.CalcPositionInSpaceOf(bullet.Root["AvatarGroup"]) / spline.Size;
			// Cloning leaves the Path's own point unchanged; the copy moves to the start position
			// and its tangent turns 180 degrees.
			bulletPoint = (SplinePoint)bulletPoint.Clone();
			bulletPoint.Position = start;
			bulletPoint.TangentAngle += 180;
			var flyingAvatar = bullet.PrepareAvatarForFlight(bullet.Root["AvatarGroup"]);
			var previous = bullets.GetPreviousBullet(bullet);
			var node = spline.TryFind<SplinePoint>("SplinePointBulletTop");
			node.Position = previous.Root["AvatarGroup"].CalcPositionInSpaceOf(bullet.Root["AvatarGroup"]) / spline.Size;
			node.TangentWeight = 0;

			var jumpStart = spline.TryFind<SplinePoint>("SplinePointJumpStart");
			jumpStart.Position = bullet.Root["AvatarGroup"].CalcPositionInSpaceOf(bullet.Root["AvatarGroup"]) / spline.Size;
			jumpStart.TangentWeight = 0;

			// The avatar spline is rebuilt with three nodes: jump start, the reversed path point
			// and the top of the previous bullet.
			spline.Nodes.Clear();
			spline.AddNode(jumpStart);
			spline.AddNode(bulletPoint);
			spline.AddNode(node);

			flyingAvatar.RunAnimation("Jump");
			// The handler removes itself, so ShowMark plays once, after Jump first stops.
			flyingAvatar.AnimationStopped += ShowAvatarMarkOnBuilding;

			void ShowAvatarMarkOnBuilding()
			{
				flyingAvatar.RunAnimation("ShowMark");
				flyingAvatar.AnimationStopped -= ShowAvatarMarkOnBuilding;
			}

			return flyingAvatar;
		}

		protected void SetCameraOnCurrentKB(Widget kbWidget) {
			var pos = kbWidget.CalcPositionInSpaceOf(map["Map"]);
			// Zoom is pinned at MapScaleMin, and Update(0) is called straight after setting the
			// view.
			camera.SetView(pos, The.Config.MapScaleMin, The.Config.MapScaleMin, true);
			camera.Update(0);
		}

		protected Widget GetKBAni(int buildingId) {
			// Ids are zero-based but names one-based: 0 finds Building_1Ani. A missing widget
			// gives null, which ends the tap loop.
			return map.TryFind<Widget>($"Building_{buildingId + 1}Ani");
		}

		IEnumerator<object> ShowVirtualKB()
		{
			// Waits one frame, then plays Show after a visible intro dialog hides, or at once when
			// none is visible.
			yield return null;
			var kb = GetKBAni(0);
			if (Dialog.VisibleDialogs.OfType<IntroDialog>().FirstOrDefault() is IntroDialog introD) {
				introD.Hidden += () => kb.TryRunAnimation("Show");
			}
			else {
				kb.TryRunAnimation("Show");
			}
		}

		protected IEnumerator<object> GetGift() {
			// Rewards are rolled from the final reward list and applied only after the gift dialog
			// closes. They then fly from its widgets, and the claim is marked last.
			var rewards = GiftBoxes.CalcRandomRewards(City, cityConfig.FinalReward.ToList());
			var dialog = new GiftBoxDialog(rewards, true, City);

			yield return Task.WaitWhile(() => !dialog.IsClosed);

			foreach (var gift in rewards)
				gift.Apply();
			flyingStuff.FlyRewards(dialog.GetRewardWidgets());
			RefreshMoney(true);		
			cityData.ClaimedFinalReward = true;

		}

		public override void Close()
		{
			base.Close();
			// Re-enables the restart prompt for the next bonus map setup.
			completeDialogEnabled = true;
		}
	}
}
