/*
 * Customizes one city map. On its first display the first key building is held in a forced visual
 * state while a scripted arrival sequence plays, and then that building, any hidden bullets and
 * the rewards are revealed. On arrival the map can hide itself and start a tutorial level with
 * fixed random seeds. It also wires an egg trough whose buttons step a chain of open and close
 * animations forward or back. SetupControls sets the visual lock that the marker action in
 * FirstTimeShowingMapTask later clears, so SetupControls has to run first.
 */
#pragma warning disable 219
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;
using Orange;

namespace Match.ScreensAndDialogs.Map
{
    public class AndysRoom : Map
    {
        /// <summary>
        /// While true, SetupControls forces the first key building's visual state and locks it
        /// until the arrival animation reaches its marker.
        /// </summary>
        public static bool IsShowingMapFirstTime = false;

        /// <summary>
        /// Toggled by BtnInteractiveEggs to choose between its two animations; it is kept apart
        /// from eggsIndex.
        /// </summary>
        bool isInteractiveEggsOpened;

        protected override IEnumerator<object> SetupControls(AsyncAsset mapSceneAsyncAsset = null)
        {
            // This runs before the base setup, so the base builds its controls with the forced
            // state already in place.
            if (IsShowingMapFirstTime)
            {
                cityData.KeyBuildings[0].VisualState = KbState.NextToUnlock;
                KeyBuildings.LockVisualState = true;
            }

            yield return base.SetupControls(mapSceneAsyncAsset);
        }

        protected override bool SetupArrival()
        {
            var needsPlayTutorialLevelsFlag = base.SetupArrival();
            // && binds tighter than ||, so having fewer than two recorded levels starts the
            // tutorial even when the base returned false.
            if (needsPlayTutorialLevelsFlag && cityData.TopLevelAttempts == 0 || cityData.Levels.Count < 2)
            {
                // Hides every direct child widget, so the map is not seen while the tutorial level
                // opens.
                foreach (var w in Root.Nodes.OfType<Widget>())
                    w.Visible = false;

                ShouldPlayTutorialLevels = true;
                // Deferred to a task, so the level starts from the task loop after arrival setup
                // returns rather than from inside it.
                Root.Tasks.Add(
                    Task.Delay(0, () =>
                    {
                        keyBuildings.UpdateStates(false);
                        // Both generators get the same fixed seed, so the tutorial level's random
                        // choices repeat on every run.
                        Toolbox.LogicRng = new System.Random(31337);
                        Lime.Mathf.RandomGenerator = new System.Random(31337);
                        // Passes the count of recorded levels as the index, which is the next
                        // unplayed level.
                        PlayLevel(cityData.Levels.Count, null);
                    }));
            }

            var common = map["Common"];
            var mapStuff = map["MapStuffAni"];
            var eggsTroika = mapStuff["EggsTroika"];
            var eggsTroikaOpenAnimations = new[] { "TapAni01", "TapAni02", "TapAni03", "TapAni04" };
            var eggsTroikaCloseAnimations = new[] { "TapAni08", "TapAni07", "TapAni06", "TapAni05" };
            // Number of open steps already played, from 0 to 4; each BtnEggN handler compares
            // against it.
            int eggsIndex = 0;

            IEnumerator<object> openAnimTask(IEnumerable<string> animations)
            {
                foreach (var i in animations)
                {
                    yield return eggsTroika.RunAnimation(i);
                }
            }
            void openTrough()
            {
                // Tasks are tagged with eggsTroika, so a click while any step is running is
                // ignored, and nothing opens past the last step.
                if (eggsTroika.Tasks.AnyTagged(eggsTroika) || eggsIndex >= eggsTroikaOpenAnimations.Length) { return; }
                eggsTroika.Tasks.Add(openAnimTask(new[] { eggsTroikaOpenAnimations[eggsIndex++] }), eggsTroika);
            }
            // Plays close steps in reverse, from eggsIndex-1 down to closeToIndex, and leaves
            // eggsIndex at closeToIndex. For example, eggsIndex 3 with closeTrough(1) plays
            // TapAni06 then TapAni07 and sets eggsIndex to 1.
            void closeTrough(int closeToIndex)
            {
                if (eggsTroika.Tasks.AnyTagged(eggsTroika) || eggsIndex == 0) { return; }
                var cancelAnimes = new List<string>(eggsTroikaCloseAnimations.Length);
                for (int i = eggsIndex - 1; i >= closeToIndex; i--)
                {
                    cancelAnimes.Add(eggsTroikaCloseAnimations[i]);
                    eggsIndex = i;
                }
                eggsTroika.Tasks.Add(openAnimTask(cancelAnimes), eggsTroika);
            }
            // Egg N opens the next step when exactly N steps are open, and closes back to N steps
            // when more are open; egg 0 closes fully whenever anything is open.
            eggsTroika["BtnEgg0"].Clicked = () =>
            {
                if (eggsIndex == 0) { openTrough(); return; }
                closeTrough(0);
            };
            eggsTroika["BtnEgg1"].Clicked = () =>
            {
                if (eggsIndex == 1) { openTrough(); return; }
                if (eggsIndex > 1) { closeTrough(1); }
            };
            eggsTroika["BtnEgg2"].Clicked = () =>
            {
                if (eggsIndex == 2) { openTrough(); return; }
                if (eggsIndex > 2) { closeTrough(2); }
            };
            eggsTroika["BtnEgg3"].Clicked = () =>
            {
                if (eggsIndex == 3) { openTrough(); return; }
                if (eggsIndex > 3) { closeTrough(3); }
            };
            eggsTroika["BtnEgg4"].Clicked = () =>
            {
                // Egg 4 acts only when all four steps are open, and then closes the last one.
                if (eggsIndex >= eggsTroikaOpenAnimations.Length)
                {
                    closeTrough(3);
                }
            };
            mapStuff["BtnInteractiveEggs"].Clicked = () =>
            {
                // Skipped while the trough widget is still animating, so the flag and the
                // animation on screen stay in step.
                if (!mapStuff["EggsTroika"].IsRunning)
                {
                    mapStuff["EggsTroika"].RunAnimation(this.isInteractiveEggsOpened ? "TapAni02" : "TapAni01");
                    this.isInteractiveEggsOpened = !this.isInteractiveEggsOpened;
                }
            };

            mapStuff["Snake_Socks/sock"].RunAnimation("LoopAni");
            eggsTroika.RunAnimation("Show");

            // Polls on the mapStuff task list; once no key building is next to build, the action
            // runs.
            var conditionMonitoring = new ConditionMonitoring()
            {
                TaskList = mapStuff.Tasks,
                Condition = () => keyBuildings.NextToBuild == null,
                Action = () =>
                {
                    Widget head = common["Building_5Ani"];
                    // Hides all shadow nodes of the building first and then shows again only those
                    // under the bed; the order matters.
                    head.ForEachShadowNodeSetVisible(false);
                    head["Buzz_Woody_Bed"].ForEachShadowNodeSetVisible(true);
                }
            };
            conditionMonitoring.Start();

            // Returns the base result, not ShouldPlayTutorialLevels, so the caller does not learn
            // of the forced tutorial case above.
            return needsPlayTutorialLevelsFlag;
        }


        protected override void InitBgBehavior()
        {
            base.InitBgBehavior();
            // problem with parent visibility
            map.TryFind<Widget>("Common")?["RexInBox"].ForEachShadowNodeSetVisible(false);
        }

        protected override IEnumerator<object> AfterKeyBuildingConstructedTask(int buildingId, bool allKeyBuildingsBuilt)
        {
            yield return base.AfterKeyBuildingConstructedTask(buildingId, allKeyBuildingsBuilt);

            // After the base construction sequence finishes, building 3 replays the trough's Show
            // animation.
            if (buildingId == 3)
                map["EggsTroika"].RunAnimation("Show");
        }

        protected override void ArrivalAnimationFinished()
        {
            // Does not call the base implementation; it only refreshes the key building states.
            keyBuildings.UpdateStates(false);
        }

        public IEnumerator<object> FirstTimeShowingMapTask(Rewards rewards)
        {
            // The whole first-visit sequence runs while this LockingFrame on The.World is held.
            using (new LockingFrame(The.World))
            {
                var empiresBullet = bullets.GetBullet(1, null);
                empiresBullet.RefreshVisualsForCurrentTier();

                RefreshMoneyWithDefferedGoldBunchIncome(rewards.goldBunch, rewards.isHardLevelReward, true);

                // waiting while backgound is changed
                yield return Task.WaitWhile(() => (Dialog.Top != this ) || Root.IsRunning || camera.IsFollowingWidget || camera.IsInFlight);

                // starting "Arrival" after resources were updated
                var mapCommon = (Widget)Root["Common"];
                // Arrival is started and applied at once, so its starting state is on screen
                // before the steps below.
                mapCommon.TryRunAnimation("Arrival");
                mapCommon.ApplyAnimationImmediately();

                Bullets.Bullet lastBullet = bullets.LastEnabled;
                The.Progress.LocalNotificationsConfirmationCounter = 2;
                // The reward avatar flight is created now but paused until the rewards have been
                // shown further down.
                Widget rewardWidget = lastBullet.FlyAvatarFrom(bullets.GetPreviousBullet(lastBullet), showMarkAtEnd: false);
                rewardWidget.IsRunning = false;

                // the behavior of visibility
                bullets.EnsureHiddenBulletsAreHidden();

                // Waits one frame before touching the key building widget.
                yield return null;

                var kbWidget = keyBuildings[0].Widget;
                kbWidget.RunAnimation("Def");
                var kbBullet = kbWidget["KBTV/KBTV/KBTV"];
                // The key building's bullet stays hidden until the ShowKB01Here marker fires
                // during Arrival.
                kbBullet.Visible = false;

                Marker marker;
                if (mapCommon.Markers.TryFind("ShowKB01Here", out marker))
                {
                    // The marker action clears the lock set in SetupControls, then plays Show and
                    // UnlockStage on that bullet.
                    marker.CustomAction += () =>
                    {
                        // show first kb
                        KeyBuildings.LockVisualState = false;
                        mapCommon.Tasks.Add(new Func<IEnumerator<object>>(JustShowStrangeKeyBuilding));
                    };

                    IEnumerator<object> JustShowStrangeKeyBuilding()
                    {
                        kbBullet.Visible = true;
                        kbBullet["Battery"].RunAnimation("Hidden");
                        yield return kbBullet.RunAnimation("Show");

                        yield return kbBullet.RunAnimation("UnlockStage");
                    }
                }

                List<Bullets.Bullet> revealedHiddenBullets = null;
                Dictionary<int, List<Bullets.Bullet>> revealedWithChildren = null;
                var cameraFocus = mapCommon.TryFind<Widget>("Camera");
                // With no Camera widget, the camera steps and the hidden bullet reveal are
                // skipped, and Arrival simply runs to its end.
                if (cameraFocus != null)
                {
                    (revealedHiddenBullets, revealedWithChildren) = bullets.GiveAPromiseThatYouWillShowHiddenBulletsByYourself();

                    if (revealedHiddenBullets?.Count > 0)
                    {
                        Root.LateTasks.Add(ShowHiddenBulletsMonitoring(revealedHiddenBullets, revealedWithChildren, Root.Tasks));
                    }

                    camera.ZoomAndFlyTo(cameraFocus);

                    // waiting until camera position on kb will ok
                    yield return Task.WaitWhile(() => camera.IsInFlight);

                    // Arrival runs again once the camera has arrived, and the camera follows the
                    // focus widget until it ends.
                    mapCommon.TryRunAnimation("Arrival");

                    camera.SetCameraWidget(cameraFocus);
                }

                yield return Task.WaitWhile(() => mapCommon.IsRunning);

                camera.SetCameraWidget(null);

                if (revealedHiddenBullets != null)
                {
                    // Stops the tasks tagged with the list, then shows any bullets still hidden,
                    // so none stay invisible if Arrival ended first.
                    Root.Tasks.StopByTag(revealedHiddenBullets);
                    // if still running revealed monitoring we have to complete rewealing by self
                    EnsureHiddenBulletsAreShown(bullets, revealedHiddenBullets, revealedWithChildren, Root.Tasks);
                }

                camera.ZoomAndFlyTo(lastBullet.CameraCenter);
                yield return Task.WaitWhile(() => camera.IsInFlight);

                ShowRewards(rewards, false);

                // Resumes the paused avatar flight and waits for it to finish.
                rewardWidget.IsRunning = true;
                yield return rewardWidget;

                // Snapshot of the counter: if no start level dialog opened while items were
                // flying, the last bullet is clicked to open one.
                var shows = StartLevelDialog.ShowPerSessionCounter;
                yield return Task.WaitWhile(() => flyingStuff.IsSomethingFlying);
                if (StartLevelDialog.ShowPerSessionCounter == shows)
                {
                    lastBullet.OnClick();
                }
            }
        }
    }
}
