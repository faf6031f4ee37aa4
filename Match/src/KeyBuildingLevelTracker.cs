/*
 * Runs one key building level session, starting play from the constructor after making sure the
 * city's progress has a stats entry for the building. PlayHelper builds a GameScreen from the tier
 * pack and schedules PlayHelperTask, which waits for the screen to initialise, stores a level
 * stash, saves, and sends the start analytics event. When the screen reports completion,
 * GameScreenOnLevelCompleted updates the building's counters and sends the end event. It then
 * either shows a retry dialog or returns to the map behind a snapshot transition widget. That
 * widget is a static shared by all instances, so ApplyMapSnapshotWidgetToTheWorld must run before
 * UnlinkMapSnapshotWidget.
 */
using System;
using System.Collections.Generic;
using Match.Statistics;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.GameScreen;
using Match.ScreensAndDialogs.Map;
using Lime;

namespace Match
{
    public class KeyBuildingLevelTracker
    {
        /// <summary>
        /// The screen of the current attempt; PlayHelper replaces it on each retry, so the
        /// completion handler and dialog callbacks act on the newest one.
        /// </summary>
        public GameScreen GameScreen { get; private set; }

        private readonly City city;
        private readonly LevelsGroup levels;
        private readonly int buildingId;
        private readonly Action onClosePreviousScreen;
        private readonly KBDialogScenario outroScenario;
        private readonly KBCharsConfig kbCharsConfig;
        private readonly LevelInfoTierPack tierPack;

        private readonly bool advanceProgressAfter;
        private readonly Action<GameScreen> beforeMapCreationHandler;

        /// <summary>
        /// Same reference as tierPack; the level list fed to every attempt.
        /// </summary>
        private LevelInfoTierPack kbLevels;
        private CityData cityData;
        /// <summary>
        /// Turn limit taken from the first level of the pack and passed as the override for every
        /// attempt, retries included.
        /// </summary>
        private int totalTurnsLimit;

        /// <summary>
        /// Round number used for the level identity and the game screen, and as the floor for
        /// topScore and tier.
        /// </summary>
        private const int Round = 1;

        public KeyBuildingLevelTracker(City city, LevelsGroup levels, LevelInfoTierPack tierPack, int buildingId,
            Action onClosePreviousScreen, KBDialogScenario outroScenario, KBCharsConfig kbCharsConfig,
            bool advanceProgressAfter, Action<GameScreen> beforeMapCreationHandler)
        {
            this.city = city;
            this.levels = levels;
            this.tierPack = tierPack;
            this.buildingId = buildingId;
            this.onClosePreviousScreen = onClosePreviousScreen;
            this.outroScenario = outroScenario;
            this.kbCharsConfig = kbCharsConfig;

            this.advanceProgressAfter = advanceProgressAfter;
            this.beforeMapCreationHandler = beforeMapCreationHandler;

            this.kbLevels = tierPack;
            cityData = city.Data(The.Progress);

            totalTurnsLimit = kbLevels[0].turnLimit;

            // The entry is created only on the first visit to this building, so FirstAttemptDate
            // keeps the earliest attempt.
            if (!cityData.KbLevels.ContainsKey(buildingId))
            {
                cityData.KbLevels[buildingId] = new LevelStats();
                cityData.KbLevels[buildingId].FirstAttemptDate = DateTime.Now;
            }

            // Play starts from the constructor, so the caller gets a tracker whose GameScreen
            // already exists.
            PlayHelper(replay: false);
        }

        private void PlayHelper(bool replay)
        {
            var tempLimit = totalTurnsLimit;
            var includedLevels = new List<LevelInfo> { kbLevels[0] };
            // Takes the first level plus up to extraBoards following ones, capped by the pack
            // size: extraBoards 2 with 5 levels gives indices 0, 1, 2; with only 2 levels, just 0
            // and 1.
            for (int i = 1; (includedLevels.Count < kbLevels[0].extraBoards + 1) && i < kbLevels.Count; i++)
            {
                var next = kbLevels[i];
                includedLevels.Add(next);
            }

            // Raises topScore to at least Round before the attempt; a higher stored value is kept.
            cityData.KbLevels[buildingId].topScore = Math.Max(cityData.KbLevels[buildingId].topScore, Round);

            // The attempts value passed is the count before this attempt, since attempts is only
            // incremented on completion.
            GameScreen = new GameScreen(
                city,
                includedLevels.ToArray(),
                cityData.KbLevels[buildingId].attempts,
                true,
                "KB " + (buildingId + 1),
                !The.Progress.InfiniteLives(),
                new LevelIdentity(city, Round, null, buildingId),
                kbRound: Round,
                turnLimitOverride: tempLimit,
                kbCharsConfig: this.kbCharsConfig);
            // The rest of setup must wait for the screen's init task, so it runs on the world task
            // list instead of here.
            The.World.Tasks.Add(PlayHelperTask(replay), null);
        }

        private IEnumerator<object> PlayHelperTask(bool replay)
        {
            // The previous screen is closed only after the new one has finished initialising.
            yield return GameScreen.InitTask;

            // May be null; invoked each time an attempt's screen becomes ready, retries included.
            if (onClosePreviousScreen != null)
                onClosePreviousScreen();

            // Subscribed per screen, because each attempt creates a new GameScreen.
            GameScreen.LevelCompleted += GameScreenOnLevelCompleted;

            var s = new LevelStash
            {
                LocationStats = new GroupLocation(GameScreen),
                UserStats = new GroupUserStats(The.Progress)
            };
            The.Progress.LevelStash = s;
            // потому что в случае вылета в сеттере The.Progress.LevelStash = s - сделается сохранение и тогда уже в стеше будет что-то
            The.ApplicationData.Save();

            Kontagent.FireEvent(Kontagent.Category.Saga, "level", "", Kontagent.StatsAction.Start, 0,
                new GroupStandard(),
                s.LocationStats, s.UserStats,
                new GroupBalances(null),
                new GroupFlags(),
                new GroupAbTest());
        }

        private void GameScreenOnLevelCompleted(object sender, LevelCompleteArgs e)
        {
            // Only a non-replay lose counts as a fail; on a replay the end event further down is
            // sent with lose false.
            var isRawLose = e.IsLose && !e.IsReplay;
            if (e.IsReplay)
            {
                // Replay: reports a fail, then offers a dialog whose first callback restarts via
                // PlayHelper and whose second returns to the map behind the snapshot widget.
                SendKontagentCall(GameScreen, won: false, lose: true, totalTurnsLimit: totalTurnsLimit);

                var dialog = new StartLevelDialog(() =>
                    {
                        GameScreen.Close();
                        PlayHelper(e.IsReplay);
                        return GameScreen;
                    },
                    () =>
                    {
                        ApplyMapSnapshotWidgetToTheWorld();
                        GameScreen.Close();
                        new MapLoader(new MapLoaderOptions
                        {
                            City = city,
                            IgnoreChecksAndLoadFast = true,
                            AfterFadeOut = map => UnlinkMapSnapshotWidget()
                        });
                    },
                    new TierIdentity(city, 0, buildingId, null, 0),
                     city.Meta().IsBonus ? 
                        levels.GetLevel(buildingId, null)[0]
                        : levels.KeyBuildings[buildingId][0], null, null);
                dialog.AssignMapSnapshot();
            }
            if (e.IsWon)
            {
                cityData.KbLevels[buildingId].TotalCompletes++;
                cityData.KbLevels[buildingId].tier = Math.Max(cityData.KbLevels[buildingId].tier, Round);
            }
            // These counters grow on every completion, whether won, lost or replayed.
            cityData.KbLevels[buildingId].alreadyCompleteReplays++;
            cityData.KbLevels[buildingId].attempts++;
            cityData.KbLevels[buildingId].TotalAttempts++;
            // Records true for a win or a replay, false otherwise.
            The.Progress.LevelAttemptsResults.Add(e.IsWon || e.IsReplay);
            SendKontagentCall(GameScreen, e.IsWon, isRawLose, totalTurnsLimit);
            GameScreen.Close();

            // Non-replay returns to the map; on a win the handler runs and progress is saved
            // before the map load.
            if (!e.IsReplay)
            {
                if (e.IsWon)
                {
                    beforeMapCreationHandler.SafeInvoke(this.GameScreen);
                    The.ApplicationData.Save();
                }

                ApplyMapSnapshotWidgetToTheWorld();
                // IsAdvanced is set only when the tracker was built to advance progress and the
                // level was won; after the fade the transition widget is hidden and, on a win, the
                // key building is constructed with the outro scenario.
                new MapLoader(new MapLoaderOptions
                {
                    City = city,
                    IgnoreChecksAndLoadFast = true,
                    IsAdvanced = advanceProgressAfter && e.IsWon,
                    AfterFadeOut = map =>
                    {
                        UnlinkMapSnapshotWidget();

                        if (e.IsWon)
                            map.ConstructKeyBuilding(buildingId, outroScenario);
                    }
                });
            }
            else
            {
                // The replay branch saves the updated counters here, since no map load follows in
                // this branch.
                The.ApplicationData.Save();
            }
        }

        private static void ApplyMapSnapshotWidgetToTheWorld()
        {
            // Overwrites the shared static field, so a later UnlinkMapSnapshotWidget acts on this
            // newest widget.
            mapTransitionWidget = Node.CreateFromAssetBundle("Shell/MapTransition").AsWidget;
            // Map.Snapshot is drawn onto the named image inside the asset.
            Map.Snapshot.ApplyOnImage(mapTransitionWidget.Find<Image>("MapPieceRenderToTextureHere"));

            // Added to the world and sized to it so the snapshot covers the whole view while the
            // map loads.
            The.World.AddNode(mapTransitionWidget);
            mapTransitionWidget.Layer = 37;
            mapTransitionWidget.Size = The.World.Size;

            // ApplyAnimationImmediately makes the ShowMap state take effect without waiting for
            // the next update.
            mapTransitionWidget.RunAnimation("ShowMap");
            mapTransitionWidget.ApplyAnimationImmediately();
        }

        private static void UnlinkMapSnapshotWidget()
        {
            // Plays Hide and then removes the widget; the field must have been set by
            // ApplyMapSnapshotWidgetToTheWorld first.
            mapTransitionWidget.RunAnimationAndDie("Hide");
        }

        private static void SendKontagentCall(GameScreen gameScreen, bool won, bool lose, int totalTurnsLimit)
        {
            // Clears the stash before the end event, mirroring PlayHelperTask, which sets it
            // before the start event.
            The.Progress.LevelStash = null;
            // потому что в случае отсутствия интернета в сеттере The.Progress.LevelStash - сделается сохранение и тогда стеш так и останется навсегда
            The.ApplicationData.Save();
            var sessionData = gameScreen.SessionData;
            // Event name is complete when won, otherwise fail when lose, otherwise abandon; spend
            // and collect figures come from the screen's session data.
            Kontagent.FireEvent(Kontagent.Category.Saga, "level", won ? "complete" : (lose ? "fail" : "abandon"), Kontagent.StatsAction.End, 0,
                new GroupStandard(),
                new GroupLocation(gameScreen),
                new GroupUserStats(The.Progress),
                new GroupBalances(null),
                new GroupSpend(sessionData.GoldSpent, 0, sessionData.PowerUpsUsed),
                new GroupCollect(sessionData.GoldBought, 0, 0, sessionData.PowerUpsBought),
                new GroupFlags(),
                new GroupAbTest(),
                new GroupBoard(gameScreen),
                GroupNetCoins.FromGameScreen(gameScreen: gameScreen, goldReward: 0));
        }

        /// <summary>
        /// The transition widget for all trackers; a fresh one is created and added to the world on
        /// each map return.
        /// </summary>
        static Widget mapTransitionWidget;
    }
}
