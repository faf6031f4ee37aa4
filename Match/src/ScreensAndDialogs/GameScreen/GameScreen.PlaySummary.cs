/*
 * Adds the game screen's debug cheat menu, the win and lose endings, the end-of-level play
 * summary, and a set of goal-progress getters and UI helpers. Win and ShowLoseBar run as tasks on
 * Root. They wait until this screen is the top dialog, settle lives, and then raise
 * LevelCompleted. Close calls UpdateLevelPlaySummary, which reads the getters and the current
 * state to fill the static LevelPlaySummary record exactly once, and sends it unless the level was
 * aborted. The cheat flags set from the menu feed both the win path and the summary's cheat count.
 */
namespace Match.ScreensAndDialogs.GameScreen {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Lime;
    using Match.Analytics.Types;
    using City = Match.City;

    public partial class GameScreen : Dialog {
        /// <summary>
        /// Builds the debug menu only while play is idle or a turn is running, so no cheats are
        /// offered once the level has ended. Item labels such as Bot or summary on/off reflect the
        /// state at the moment the menu is built, so they only change the next time it opens.
        /// </summary>
        public override void FillDebugMenuItems(RainbowDash.Menu menu) {
            base.FillDebugMenuItems(menu);
            if ((
                  (state == State.Idle)
                  || (state == State.TurnProcessing)
                  || (state == State.SpecialTurn))
            ) {
                RainbowDash.Section section = menu.Section("Main");
                // The cheat flags only request an outcome here. UpdateLevelPlaySummary later
                // counts any of them as a cheat use.
                section.Item("Win", () => { forceCheatWin = true; });
                section.Item("Win (fast)", () => { forceCheatWin = true; forceCheatWinFast = true; });
                section.Item("Win (fast + resources)", () => { forceCheatWin = true; forceCheatWinFast = true; forceCheatWinFastWithResources = true; });
                section.Item("Lose", () => { forceCheatLose = true; });
                if (hasTimeLimit)
                {
                    section.Item("Lose all time", () => { timeLimit = 0; });
                }
                if (turnLimit > 0)
                {
                    section.Item("Lose all moves", () => { board.TurnsMade = turnLimit; }); 
                    // Setting TurnsMade to turnLimit minus N leaves exactly N moves. For example,
                    // with turnLimit 30 the "except 3" item sets TurnsMade to 27.
                    section.Item("Lose all moves except 3", () => { board.TurnsMade = turnLimit - 3; });
                    section.Item("Lose all moves except 4", () => { board.TurnsMade = turnLimit - 4; });
                    section.Item("Lose all moves except 5", () => { board.TurnsMade = turnLimit - 5; });
                    section.Item("Lose all moves except 6", () => { board.TurnsMade = turnLimit - 6; });
                    section.Item("Lose all moves except 7", () => { board.TurnsMade = turnLimit - 7; });
                    section.Item("Lose all moves except 8", () => { board.TurnsMade = turnLimit - 8; });
                    section.Item("Reverse last move", () => { 
                        // Restores the board cells from the bot's saved checkpoint. Nothing
                        // happens if the bot has not stored one.
                        if (Match.Testing.Bot.SavedCheckpoint != null) {
                            Match.Testing.Bot.LoadCheckpoint(Match.Testing.Bot.SavedCheckpoint, board.Cells);
                        }
                     });
                }
                section.Item("Unlock all Power-ups", UnlockAllPowerUps);
                section.Item("Get many Power-ups", GetManyPowerUpsCheat);
                section.Item("Lose all Power-ups", LoseAllPowerUpsCheat);
                if (cheatsPanel != null)
                {
                    if(!cheatsPanel.Visible) {
                        section.Item("Show bonus panel", () => { cheatsPanel.Visible = true; cheatsPanel.Opened = true; });
                    } else {
                        section.Item("Hide bonus panel", () => { cheatsPanel.Visible = false; });
                    }
                }
                section.Item("Switch Debug Cells", board.SwitchDebugCells);
                section.Item("Drop cornerstone or dec wall stage", board.DropCornerstoneOrDecWallStage);

                //Soup of the day drop
                section.Item("Add 25 Soup of the Day drops", () => {
                    The.Progress.CollectedSoupDrops += 25;
                });

                RainbowDash.Section testFX = menu.Section("Test FX");
                int i;
                // Each lambda captures its own copy of the loop value. Capturing i directly would
                // make every item see the value left after the loop ends, which is 15. Combo items
                // cover x4 to x14.
                for (i = 4; i < 15; i++) {
                    int iCopy = i;
                    testFX.Item("Combo x" + i, () => { OnBoardMulticombo(iCopy, true); });
                }
                int j;
                // Moves items cover 0 to 8, and each passes its own copied count to
                // CheerForVictory.
                for (j = 0; j < 9; j++) {
                    int iCopy = j;
                    testFX.Item("Moves x" + j, () => { CheerForVictory(iCopy); });
                }
                // Refreshes the level info text after the menu closes, since cheats may have
                // changed what it shows.
                menu.Hidden += () => UpdateLevelInfoIcon();

                RainbowDash.Section scores = menu.Section("Score");
                foreach (int scoreValue in new int[] { 50, 100, 500, 1000, 5000, 10000, 50000, 100000, 250000, 500000, 1000000 }) {
                    var value = scoreValue;
                    scores.Item(string.Format("Add {0}", value), () => { board.AddScoreGeneric(value); });
                }

                section.Item(Match.Testing.Bot.Running ? "Stop Bot" : "Run Bot", () => { 
                    if(Match.Testing.Bot.Running) {
                        Match.Testing.Bot.Stop();
                    } else {
                        Match.Testing.Bot.Start();
                    }
                });

                section.Item(
                    Match.Analytics.Types.LevelPlaySummary.Enabled ? "Play summary ON" : "Play summary OFF",
                    SwitchLevelPlaySummaryEnabled
                );
                section.Item(
                    Match.Analytics.Types.LevelPlaySummary.IsEnabledForBot ? "Play summary for bot ON" : "Play summary for bot OFF",
                    () => { Match.Analytics.Types.LevelPlaySummary.IsEnabledForBot = !Match.Analytics.Types.LevelPlaySummary.IsEnabledForBot; }
                );

                // Whether the spawn-weight overlay node exists decides whether this item shows it
                // or unlinks it.
                var spawnsNode = Root.TryFindNode("_Spawns_Display_Cheat_");
                if(spawnsNode == null) {
                    section.Item("Show spawn weights", ShowSpawnsCheat);
                } else {
                    section.Item("Hide spawn weights", () => spawnsNode.Unlink());
                }
            }
        }

        /// <summary>
        /// Sets the global unlock flag, then replaces the power-up controller with a fresh one. The
        /// old ButtonClicked handler is copied over so clicks still reach the same callback.
        /// </summary>
        private void UnlockAllPowerUps() {
            PowerUps.UnlockAllCheat = true;
            var newController = new PowerUpsController(this, hideControls: false);
            newController.ButtonClicked = powerUpsController.ButtonClicked;
            powerUpsController = newController;
            OrientationChanged(false);
        }

        /// <summary>
        /// Gives 100 of each power-up the current controller lists, then refreshes the counters it
        /// displays.
        /// </summary>
        void GetManyPowerUpsCheat() {
            foreach (var type in powerUpsController.AvailablePowerUps) {
                PowerUps.SetCount(type, 100);
            }
            powerUpsController.UpdateAllPowerUpCount();
        }

        void LoseAllPowerUpsCheat() {
            foreach(var type in powerUpsController.AvailablePowerUps) {
                PowerUps.SetCount(type, 0);
            }
            powerUpsController.UpdateAllPowerUpCount();
        }

        /// <summary>
        /// Flips the summary setting, updates the icon's visibility, and persists the new value.
        /// </summary>
        public void SwitchLevelPlaySummaryEnabled() {
            Match.Analytics.Types.LevelPlaySummary.Enabled = !Match.Analytics.Types.LevelPlaySummary.Enabled;
            UpdateLevelPlaySummaryIcon();
            Match.Analytics.Types.LevelPlaySummary.SaveSettings();
        }
        /// <summary>
        /// Layer 99 keeps the icon above the rest of the world. The counter text is parsed back to
        /// an int, and the text and its shadow are rewritten only when they differ from
        /// SummaryCounter, so the blink plays once per new summary.
        /// </summary>
        private void UpdateLevelPlaySummaryIcon() {
            var icon = The.World.TryFindNode("LevelPlaySummaryIcon") as Lime.Widget;
            if(icon != null) {
                icon.Layer = 99;
                icon.Visible = Match.Analytics.Types.LevelPlaySummary.Enabled;
                if (int.Parse(icon["Counter"].Text) != Match.Analytics.Types.LevelPlaySummary.SummaryCounter) {
                    icon["Counter"].Text = icon["CounterShadow"].Text = Match.Analytics.Types.LevelPlaySummary.SummaryCounter.ToString();
                    icon.TryRunAnimation("blink");
                }
            }
        }
        private void UpdateLevelInfoIcon() {
            // Shows "Disabled" when the director strategy is off, and otherwise shows the current
            // scenario.
            var sampleMagnitude = Director.Strategy == Match.Scenario.Types.StrategyResult.Off
                ? "Disabled"
                : Director.LiverScenario.ToString();
            // Tier is stored zero-based and shown one-based, so Tier 0 displays as "Tier: 1". KB
            // levels get no tier label.
            var tierLabel = Info.IsKbLevel ? "" : $" | Tier: {Tier + 1}";

            var icon = The.World.TryFindNode("LevelPlaySummaryIcon") as Lime.Widget;
            if (icon != null)
                icon["Info"].Text = icon["InfoShadow"].Text = $"Level: {levelTitle} {tierLabel} | Strategy: {sampleMagnitude} | Attempt: {LevelPlaySummary.Attempt}";
        }

        private void Win() {
            // Gives back the life taken at level start, unless lives are already at the maximum.
            if (lifeTaken && The.Progress.Lives < The.Progress.GetMaxLives()) {
                The.Progress.AddLives(1);
            }

            LevelPlaySummary.FinishReasonsDescription = FinishReasonFlags.Win;
            if (!levelIdentity.IsKbLevel) {
                The.SoundManager.PlayJingle("Win");
            }

            // Locks the board and marks the state Won before the win bar task runs, so no further
            // moves are accepted.
            board.Locked = true;
            state = State.Won;
            inGameMenuControl.Hide();
            Root.Tasks.Add(ShowWinBar());
        }

        IEnumerator<object> ShowWinBar() {
            // Waits frame by frame until no other dialog sits above this screen.
            while (!IsTopDialog()) {
                yield return null;
            }

            if (Info.IsKbLevel) {
                LevelCompleted?.Invoke(this, new LevelCompleteArgs {
                    IsWon = true
                });
                yield break;
            }
            // Only level index 4 of the BoEverest event, with the event HUD present, shows the
            // extra reward dialog before completion is reported.
            if (specialEventHud != null && city == City.BoEverest && levelIdentity.Index == 4) {
                specialEventHud.EventComplete();
                yield return Task.WaitWhile(() => specialEventHud.IsAnimating);
                var dialog = Lime.Node.CreateFromAssetBundle("Game/Locations/Event01_BoEverest/EverestRewardDialog").AsWidget;
                dialog.Layer = 24;
                dialog.PushToNode(The.World);
                dialog.Size = The.World.Size;
                ((Node)dialog).RunAnimation("Show");
                bool clicked = false;
                // Input is restricted to the dialog until its button is clicked. The click handler
                // is attached only after the Show animation stops, so the button cannot be used
                // mid-animation.
                dialog.Input.RestrictScope();
                ((Lime.Node)dialog).AnimationStopped += delegate {
                    dialog["BtnOpenBox"].Clicked += () => {
                        clicked = true;
                        dialog.Input.DerestrictScope();
                    };
                };
                yield return Task.WaitWhile(() => !clicked);
                ((Lime.Widget)dialog).RunAnimationAndDie("Hide");
                LevelCompleted?.Invoke(this, new LevelCompleteArgs {
                    IsWon = true
                });
            } else {
                // Normal levels fade the UI and the board to transparent, then report with
                // NormalLevelCompleteArgs. This signal fires right away and does not wait for the
                // fades.
                ChangeUIOpacity(0);
                ChangeBoardOpacity(0);
                var newArgs = new NormalLevelCompleteArgs {
                    IsWon = true
                };
                LevelCompleted?.Invoke(this, newArgs);
                yield break;
            }
        }

        IEnumerator<object> ShowLoseBar(bool bombExploded, bool loseLife) {
            // When a bomb exploded, the task yields 1.5f first and waits before showing anything.
            if (bombExploded) {
                yield return 1.5f;
            }
            while (!IsTopDialog()) {
                yield return null;
            }
            // Waits for any special-event HUD animation to finish before lives are adjusted.
            yield return Task.WaitWhile(() => specialEventHud != null && specialEventHud.IsAnimating);
            The.ApplicationData.GetLivesByTime(false);
            // A losing result takes a life only if one was not already taken at level start. When
            // no life is lost but one was taken up front, it is refunded, capped at the maximum.
            if (loseLife) {
                if (!lifeTaken) {
                    The.Progress.AddLives(-1);
                    ApplicationData.Instance.Save();
                }
                if (The.Progress.Lives == 0) {
                    Toolbox.LogCustomPlacement("lives_zero", Toolbox.CustomPlacementType.Default);
                }
            } else if (lifeTaken && The.Progress.Lives < The.Progress.GetMaxLives()) {
                The.Progress.AddLives(1);
            }
            // The completion signal is built once and used either directly for bot tests or as the
            // lose dialog's Closed callback. The replay flag comes from the dialog.
            var action = new Action<bool>(replay => {
                LevelCompleted?.Invoke(this, new LevelCompleteArgs {
                    IsLose = true,
                    IsReplay = replay,
                    IsOneTurnOrHammerLeftToWin = IsOneTurnOrHammerLeftToWin(outputToConsole: true),
                    IsInvested = Director.Investments > 0
                });
            });
            // Bot tests skip the lose dialog and report completion right away with replay set to
            // false.
            if (Testing.Bot.IsBotTestActive) {
                action(false);
            } else {
                HideInGameMenu();
                var dlg = new LoseLevel(city, Info, levelIdentity, bombExploded, loseLife, CanUseBoosters);
                dlg.Closed = action;
            }

            // Send level statistics
            if (Tier == 0)
                Toolbox.LogCustomPlacement("level_fail_1stTier", Toolbox.CustomPlacementType.Default);
            else if (Tier == 1)
                Toolbox.LogCustomPlacement("level_fail_2ndTier", Toolbox.CustomPlacementType.Default);
            else if (Tier == 2)
                Toolbox.LogCustomPlacement("level_fail_3rdTier", Toolbox.CustomPlacementType.Default);

        }

        /// <summary>
        /// Builds a BoardAnalyzer over the current board, power-ups and goals. It returns true when
        /// either one more move or one hammer would finish the level.
        /// </summary>
        bool IsOneTurnOrHammerLeftToWin(bool outputToConsole) {
            var analyzer = new Match.Source.Game.BoardAnalyzer(board, powerUpsController, Goals);
            var oneTurnToWin = analyzer.CheckMonetizationPoint();
            var needsHammer = analyzer.CalculateHammer();

            if (outputToConsole)
                Console.WriteLine($"BoardAnalyzer: 1M={oneTurnToWin}, 1H={needsHammer}");

            return oneTurnToWin || needsHammer;
        }

        /// <summary>
        /// The summary is collected before anything is torn down, because it reads board and state.
        /// Event handlers are removed so this closed screen no longer receives progress or purchase
        /// callbacks. Instance is cleared only if it still points to this screen.
        /// </summary>
        public override void Close() {
            Match.Testing.Bot.UpdateGameScreenInstance(null);
            UpdateLevelPlaySummary();
            if (IsAllowSaveLevelPlaySummary()) {
                LevelPlaySummary.SendToServer();
            }

            // Play the city music when the game is closed
            Match.ScreensAndDialogs.Map.Map.PlayCityMusic(city);

            inGameMenuControl.DisableClicks = true;
            The.Application.ShouldDisplayAdsHandler = null;
            The.SocialManager.ProgressLoaded -= ProgressUpdated;
            Purchases.OnBonusAdded -= BonusPurchasedHandler;
            The.SoundManager.PlayAmbient(null);
            Toolbox.StashPayload(this);
            base.Close();
            if (Instance == this) {
                Instance = null;
            }
        }

        private bool IsAllowSaveLevelPlaySummary()
        {
            // Only the exact Abort result is excluded. Losses, wins, and the None result all get
            // sent.
            return (LevelPlaySummary.FinishReasonsDescription != FinishReasonFlags.Abort);
        }

        /// <summary>
        /// The resource type is turned into an array index relative to Resource1, so Resource1 maps
        /// to index 0. The visual flag reads this screen's own matchedMarbles copy instead of the
        /// board's counts.
        /// </summary>
        public int GetResourceScore(ResourceType type, bool visual = false) {
            int value = visual
                ? matchedMarbles[(int)type - (int)ResourceType.Resource1]
                : board.MatchedMarbles[(int)type - (int)ResourceType.Resource1];
            // With the fast-with-resources cheat, the bonus is clamped between Resource1's goal
            // and either that same goal or int.MaxValue when the goal is 0. Any nonzero goal
            // therefore adds exactly that goal, for every resource type. For example, goal 40
            // gives value + 40. With goal 0, the integer-division estimate itself is added.
            if (forceCheatWinFastWithResources) {
                var lvl = levelInfos[currentLevelInfoIndex];
                var extraFluff = lvl.turnLimit * board.NumCells() / (lvl.NumNonResourceMarbles * 12) + lvl.scoreGoal / 100;
                var maxFluff = lvl.resource1Goal == 0 ? int.MaxValue : lvl.resource1Goal;
                return value + Mathf.Clamp(extraFluff, lvl.resource1Goal, maxFluff);
            }
            return value;
        }

        /// <summary>
        /// Progress getters like this one report the goal minus what is still on the board. For
        /// example, a goal of 5 cornerstones with 2 left gives 3 delivered.
        /// </summary>
        public int GetDeliveredStones() {
            return deliverStoneGoal - board.NumCornerstones();
        }

        public int GetDeliverStoneGoal() {
            return deliverStoneGoal;
        }

        public int GetMatchAroundTotalDamage() {
            return clearWallsGoal - board.NumSpecialWalls();
        }

        public int GetRemovedGalantine() {
            // Subtracts the galantine hit points still present on all cells from the starting
            // total.
            return galantineHits - board.EnumerateCells().Sum(c => c.GetGalantineHitPoints());
        }

        public int GetScore() {
            return board.Score;
        }

        public int GetTurnLimit() {
            return turnLimit;
        }

        public int GetClearTilesGoal() {
            return clearTilesGoal;
        }

        public int GetCleanedTiles() {
            return clearTilesGoal - board.NumArmoredTiles();
        }

        public int GetTilesHits() {
            // Counts armour hits dealt as the starting armour total minus the armour left on every
            // cell.
            return armourHits - board.EnumerateCells().Sum(c => c.armour);
        }

        public int GetButterGoal() {
            return fillWithButterGoal;
        }

        public int GetTilesFilledWithButter() {
            return fillWithButterGoal - board.NumCellsToFillWithButter();
        }

        public int GetFoundHiddenObjects() {
            return findHiddenObjectsGoal - board.NumHiddenObjects();
        }

        public int GetWalkersGoal() {
            return walkersGoal;
        }

        public int GetDeliveredWalkers() {
            return walkersGoal - board.NumWalkers();
        }

        /// <summary>
        /// Returns -1 when the level has no move limit. Otherwise it returns the moves left,
        /// clamped at 0 so extra turns past the limit never go negative.
        /// </summary>
        public int GetTurnsLeft() {
            if (turnLimit > 0) {
                return Math.Max(turnLimit - board.TurnsMade, 0);
            }
            return -1;
        }

        public int GetNumShuffles() {
            return numShuffles;
        }

        public Scoremeter GetScoremeter() {
            return scoremeter;
        }

        /// <summary>
        /// Ads are allowed only once the level has reached an ending state.
        /// </summary>
        public bool ShouldDisplayAds() {
            return
                state == State.Aborted ||
                state == State.AboutToLose ||
                state == State.Lose ||
                state == State.Won;
        }

        /// <summary>
        /// Progress reloads that keep local data are ignored. A manual reload, or one that leaves
        /// this city locked, sets mustAbort.
        /// </summary>
        void ProgressUpdated(bool manual, bool localPreserved) {
            if (localPreserved) {
                return;
            }
            if (manual || !city.IsUnlocked()) {
                mustAbort = true;
            }
        }

        /// <summary>
        /// Raises both the active limit and the running total of added time, so extraTime records
        /// everything granted.
        /// </summary>
        void AddExtraTime(int value) {
            timeLimit += value;
            extraTime += value;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls are removed from builds without the DEBUG
        /// symbol, including evaluation of their arguments.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        void DebugWrite(string format, params object[] args) {
            Console.WriteLine(format, args);
        }

        public void UpdateLevelPlaySummary() {
            // The flag makes collection happen only once per screen, even if this is called again
            // from Close.
            if (levelPlaySummaryCollected) {
                return;
            }
            levelPlaySummaryCollected = true;

            // Any cheat flag set during the level adds one to the shared cheat count.
            if (forceCheatLose || forceCheatWin || forceCheatWinFast || forceCheatWinFastWithResources) {
                LevelPlaySummary.CheatsUsed++;
            }

            LevelPlaySummary.Timestamp = DateTimeOffset.Now;
            LevelPlaySummary.Score = GetScore();
            LevelPlaySummary.MovesScore = GetScore();
            LevelPlaySummary.Resource1Score = GetResourceScore(ResourceType.Resource1);
            LevelPlaySummary.Resource2Score = GetResourceScore(ResourceType.Resource2);
            LevelPlaySummary.Resource3Score = GetResourceScore(ResourceType.Resource3);
            LevelPlaySummary.TurnsLeft = GetTurnsLeft();
            LevelPlaySummary.ElapsedTime = elapsedTime.Round();

            LevelPlaySummary.TimeLeft = tileLeftForStatistics.Max(0f).Round();
            LevelPlaySummary.GameClockElapsedTimeSeconds = (int)gameClockElapsedTime;
            LevelPlaySummary.RealWorldElapsedTimeSeconds = (int)(DateTime.Now - StartTime).TotalSeconds;
            LevelPlaySummary.CornerstoneScore = Info.IsKbLevel ? 0 : GetDeliveredStones();
            LevelPlaySummary.TileScore = GetTilesHits();
            LevelPlaySummary.BoardState = board.SaveToString();
            LevelPlaySummary.LackOfMovesCount = board.LackOfMovesCount;
            LevelPlaySummary.DirectorStrategy = (Director.Strategy == Match.Scenario.Types.StrategyResult.Off) ? "Off" : "On";
            LevelPlaySummary.DirectorScenario = Director.LiverScenario.ToString();
            LevelPlaySummary.HasSalt = HasSaltOnStart;
            LevelPlaySummary.IsHard = Info.IsHard;
            LevelPlaySummary.TotalMatchAroundDamage = GetMatchAroundTotalDamage();
            LevelPlaySummary.RemovedGalantine = GetRemovedGalantine();
            LevelPlaySummary.RemovedGalantineEggs = board.RemovedEggs;

            // The finish reason is reset and then rebuilt from the current state. A Won state
            // marks a win even if Win set something earlier. A state not listed here leaves None.
            LevelPlaySummary.FinishReasonsDescription = FinishReasonFlags.None;
            switch (state) {
            case State.Aborted:
                LevelPlaySummary.FinishReasonsDescription = FinishReasonFlags.Abort;
                break;
            // A loss combines every failed condition into the flags with OR. For example, running
            // out of moves while short on score sets both Lose_OutOfMoves and Lose_ScoreGoalFail.
            // If no check matches, the reason stays None.
            case State.Lose:
                var isOneMoveWin = IsOneTurnOrHammerLeftToWin(outputToConsole: true);
                LevelPlaySummary.OneTurnOrHammerToWin = isOneMoveWin ? 1 : 0;

                if (Info.turnLimit > 0 && GetTurnsLeft() == 0) {
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_OutOfMoves;
                }
                if (Info.timeLimit > 0 && elapsedTime.Round() >= Info.timeLimit)
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_OutOfTime;
                if (losingBecauseOfTimeBombs)
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_TimeBomb;
                if (clearTilesGoal > 0 && (board.NumArmoredTiles() > 0))
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_TilesFail;
                if (Info.SandGoal && (board.NumSandTiles() > 0))
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_SandFail;
                if (fillWithButterGoal > 0 && (board.NumCellsToFillWithButter() > 0))
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_ButterFail;
                if (deliverStoneGoal > 0 && (board.NumCornerstones() > 0))
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_SouvenirGoalFail;
                if (Info.scoreGoal > 0 && board.Score < Info.scoreGoal)
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_ScoreGoalFail;
                if (Info.resource1Goal > 0 && GetResourceScore(ResourceType.Resource1) < Info.resource1Goal)
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_ResourceGoalFail;
                if (Info.resource2Goal > 0 && GetResourceScore(ResourceType.Resource2) < Info.resource2Goal)
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_ResourceGoalFail;
                if (Info.resource3Goal > 0 && GetResourceScore(ResourceType.Resource3) < Info.resource3Goal)
                    LevelPlaySummary.FinishReasonsDescription |= FinishReasonFlags.Lose_ResourceGoalFail;
                break;
            case State.WonCascade:
            case State.Won:
                LevelPlaySummary.FinishReasonsDescription = FinishReasonFlags.Win;
                break;
            }
            // Only an exact Win counts as a win. Abort, None, and any mix of lose flags are
            // recorded as a loss, with the cheat variant when cheats were used.
            if (LevelPlaySummary.FinishReasonsDescription == FinishReasonFlags.Win) {
                LevelPlaySummary.LevelResult =
                    (LevelPlaySummary.CheatsUsed > 0)
                    ? Match.Analytics.Types.LevelPlaySummary.Result.WinCheat
                    : Match.Analytics.Types.LevelPlaySummary.Result.Win;
            } else {
                LevelPlaySummary.LevelResult =
                    (LevelPlaySummary.CheatsUsed > 0)
                    ? Match.Analytics.Types.LevelPlaySummary.Result.LoseCheat
                    : Match.Analytics.Types.LevelPlaySummary.Result.Lose;
            }

            // Log remaining goals
            var remainingGoals = new StringBuilder();
            // Each unfinished goal is written as its type and the amount still missing, joined
            // with trailing ", " separators.
            foreach (var g in Goals) {
                if (!g.IsCompleted) {
                    remainingGoals.Append($"{g.Type}: {(g.Target - g.Current())}, ");
                }
            }
            LevelPlaySummary.RemainingGoals = remainingGoals.ToString();

            // Bumping the shared counter makes the debug icon blink with the new count.
            Match.Analytics.Types.LevelPlaySummary.SummaryCounter++;
            UpdateLevelPlaySummaryIcon();

            LevelPlaySummary.Score = GetScore();
            LevelPlaySummary.TotalResource1 = GetResourceScore(ResourceType.Resource1);
            LevelPlaySummary.TotalResource2 = GetResourceScore(ResourceType.Resource2);
            LevelPlaySummary.TotalResource3 = GetResourceScore(ResourceType.Resource3);
            LevelPlaySummary.TotalTime = Info.timeLimit;

            LevelPlaySummary.LackOfMovesCount = board.LackOfMovesCount;
            // The completion factor is scaled to a percentage and floored. For example, 0.876 is
            // recorded as 87.
            LevelPlaySummary.GoalCompletionPercent = (Director.GetBoardCompletionFactor(considerSpecialCellValues: true) * 100).Floor();
        }

        bool IsProgressAtFirstLevelsOfAndysRoom {
            // True only in AndysRoom at level index 2 or below, while the city's progress data
            // holds fewer than 2 level records.
            get { return (levelIdentity.City == City.AndysRoom) && (levelIdentity.Index <= 2 && city.Data(The.Progress).Levels.Count < 2); }
        }

        bool IsLevelAbortingLockedByProgress {
            get { return IsProgressAtFirstLevelsOfAndysRoom; }
        }

        void ChangeBoardOpacity(float value) {
            // Stops any running board fade with the same tag, so two fades never fight over the
            // opacity.
            Root.Tasks.StopByTag(changeBoardOpacityTagObject);
            Root.Tasks.Add(ChangeBoardOpacityTask(value), changeBoardOpacityTagObject);
        }

        void ChangeUIOpacity(float value) {
            Root.Tasks.StopByTag(changeUIOpacityTagObject);
            Root.Tasks.Add(ChangeUIOpacityTask(value), changeUIOpacityTagObject);
        }

        IEnumerator<object> ChangeBoardOpacityTask(float value) {
            // Eases the board from its current opacity to the target over 0.5, with one step per
            // frame.
            foreach (float t in Task.SinMotion(0.5f, boardContainer.Opacity, value)) {
                boardContainer.Opacity = t;
                yield return null;
            }
        }

        IEnumerator<object> ChangeUIOpacityTask(float value) {
            var widgets = new List<Lime.Widget>();
            widgets.Add(Root["LevelGroupOnScreen"]);
            widgets.Add(Root["Scoremeter"]);
            widgets.Add(Root["IngameMenu"]);
            widgets.Add(Root["BtnOptionsGroup"]);
            widgets.Add(Root["BonusGroup"]);
            widgets.Add(Root["Resources"]);
            if (widgets.Count > 0) {
                // Each widget's starting opacity is captured once. A single 0-to-1 curve then
                // interpolates every widget from its own start to the same target.
                var startOpacity = widgets.Select(w => w.Opacity).ToList();
                foreach (float t in Task.SinMotion(0.5f, 0, 1)) {
                    for (int i = 0; i < widgets.Count; i++) {
                        widgets[i].Opacity = t.Lerp(startOpacity[i], value);
                    }
                    yield return null;
                }
            }
        }

        public void MakePowerUpFree(PowerUpType type) {
            powerUpsController.MakeFree(type);
        }

        public void NoFreeBoosters() {
            powerUpsController.NoFree();
        }

        public void RaiseLevelCompleted(LevelCompleteArgs args) {
            LevelCompleted?.Invoke(this, args);
        }

        public void SetSuppressLosing(bool value)
        {
            isLosingSuppressed = value;
        }

        public Widget GetLimitsWidget() {
            return topPanel["Limits"];
        }

        public Widget GetGoalsWidget() {
            return topPanel["Goals"];
        }

        public void HideInGameMenu() {
            ((Lime.Widget)Root["BtnOptionsGroup"]).RunAnimation("Hide");
        }

        public override TutorialDialog NewTutorialDialog(Match.Tutorial.TutorialData td, Func<Lime.IntVector2, Lime.Vector2> boardCellPosFunc = null) {
            return new TutorialDialog(td, Layer.DialogTutorial, boardCellPosFunc);
        }

        IEnumerator<object> LowMovesHighlightTask() {
            // Skips the highlight when the setting is off or the move limit is under 1.5 times the
            // threshold. For example, a threshold of 5 needs a limit of at least 8.
            if (The.Config.LowMovesHighlight <= 0 || turnLimit < The.Config.LowMovesHighlight * 1.5f) {
                yield break;
            }
            var fx = GetLimitsWidget()["LimitsMoves"];
            // Loops for the whole task, playing OutOfMoves each time bls turns true and returning
            // to Def each time it turns false.
            for (;;) {
                yield return Task.WaitWhile(() => !bls());
                fx.RunAnimation("OutOfMoves");
                yield return Task.WaitWhile(bls);
                fx.RunAnimation("Def");
            }
        }

        Widget LoadIndependentBoardAniCharacter(string id) {
            return LoadIndependentBoardAniCharacters(id)[0];
        }

        /// <summary>
        /// Reuses the characters already under IndependentBoardAni. Any missing ones come from one
        /// fresh load of the asset, which is pruned to just the missing ids and added with an
        /// "_Inner" suffix. Newly loaded characters start hidden, and the result keeps the order of
        /// ids.
        /// </summary>
        Widget[] LoadIndependentBoardAniCharacters(params string[] ids) {
            var res = new Widget[ids.Length];
            var indepBoardAni = Root["IndependentBoardAni"];
            var missingIds = new List<string>();
            for (int i = 0; i < res.Length; i++) {
                res[i] = indepBoardAni.TryFind<Lime.Widget>(ids[i]);
                if (res[i] == null) {
                    missingIds.Add(ids[i]);
                }
            }
            if (missingIds.Count > 0) {
                var infra = (Widget) Lime.Node.CreateFromAssetBundle("Shell/Chars/IndependentBoardAni", null, null, true);
                infra.Id = infra.Id + "_Inner";
                // Walks backward so that disposing a child does not shift the indices still to be
                // visited.
                for (int i = infra.Nodes.Count - 1; i >= 0; i--) {
                    if (!missingIds.Contains(infra.Nodes[i].Id)) {
                        infra.Nodes[i].UnlinkAndDispose();
                    }
                }
                infra.LoadExternalScenes();
                infra.Position = Vector2.Zero;
                infra.Pivot = Vector2.Zero;
                infra.Size = indepBoardAni.Size;
                indepBoardAni.AddNode(infra);
                for (int i = 0; i < ids.Length; i++) {
                    if (res[i] == null) {
                        res[i] = infra[ids[i]];
                        res[i].Visible = false;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns an existing placeholder character if there is one. Otherwise it loads the asset,
        /// detaches just the requested node into boardPlaceholder as a hidden node, and disposes
        /// the rest of the loaded tree.
        /// </summary>
        Widget LoadBoardPlaceholderCharacter(string id) {
            var res = boardPlaceholder.TryFind<Widget>(id);
            if (res != null) {
                return res;
            }
            var infra = (Widget) Lime.Node.CreateFromAssetBundle("Shell/Chars/BoardPlaceholder", null, null, true);
            res = infra[id];
            res.LoadExternalScenes();
            res.Visible = false;
            res.Unlink();
            boardPlaceholder.PushNode(res);
            infra.UnlinkAndDispose();
            return res;
        }

        /// <summary>
        /// Yields once per frame until initialization finishes, so callers can wait on it inside a
        /// task.
        /// </summary>
        public IEnumerator<object> WaitForInitialization() {
            while (!IsInitialized) {
                yield return null;
            }
        }
    }
}
