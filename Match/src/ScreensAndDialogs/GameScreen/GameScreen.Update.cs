/*
 * Runs the game screen's per-frame loop and the coroutines it starts. Update turns goal progress
 * and the move, time, time-bomb and stuck limits into win and lose flags. It then drives a state
 * machine (Tutorial, Idle, TurnProcessing, WonCascade and others) that starts the won cascade, the
 * end-of-limits dialog, longboard area scrolls, level transitions or booster placement. The tasks
 * it adds to Root.Tasks or pausable.Tasks run over later frames and set state back to Idle or
 * TurnProcessing when they finish. Update also handles screen shake, pausing animations, hiding
 * the board on timed levels, taking a life, the resource counter and, when cheats are enabled,
 * debug keys.
 */
using System;
using System.Collections.Generic;
using Lime;
using System.Linq;
using Yuzu;
using Match.Testing;

namespace Match.ScreensAndDialogs.GameScreen
{
	partial class GameScreen
	{
		/// <summary>
		/// Runs once per frame with the time elapsed since the last call. levelComplete starts true
		/// and any unfinished goal clears it. movesLeft starts at 666 and is lowered with Math.Min
		/// by each active limit, so 666 reaches board.MaxSwappingPairs only when no turn limit
		/// applies.
		/// </summary>
		void Update(float delta)
		{
			bool levelComplete = true;
			isLosing = false;
			int goalIndex = 0;
			bool criticalState = false;
			var movesLeft = 666;
			gameClockElapsedTime += delta;
			// Counts down and stops at 0. A longboard area switch is allowed only once this timer
			// is exactly 0.
			dontChangeLongboardAreaTimer = NumericExtensions.Max(dontChangeLongboardAreaTimer - delta, 0);

			// Tutorials are not checked while the current longboard area's local goals are done,
			// because the area is about to switch.
			if(!board.IsLongboard || !GetAreAllLongboardLocalGoalsComplete()) {
				if(state == State.Idle && !Bot.IsBotTestActive && !board.IsSqueezed && !IsInBoosterActivatedState && !board.processingTurn && Top is GameScreen && IsStatic() && board.IsFieldStatic() && !isTutorialChecked)
				{
					isTutorialChecked = true;
					bool tutorialCaptured = false;

					if (!Info.IsKbLevel)
					{
						if (!IsAllGoalsReached())
						{
							tutorialCaptured = inGameTutorial.ShowMidGameTutorialsIfRequired();
						}
					}
					else if (idleUpdatesBeforeTutorialCheck == 0)
					{
						tutorialCaptured = inGameTutorial.ShowKbTutorialsIfRequired();
					}
					else
					{
						isTutorialChecked = false;
					}
					
					if (tutorialCaptured && !inGameTutorial.IsComplete)
					{
						state = State.Tutorial;
						suppressMatchTips = true;
					}
				}
			}

			// check state of goals
			foreach (var goal in Goals) 
			{
				++goalIndex;
				goal.Update();
				if (!goal.IsCompleted) 
				{
					levelComplete = false;
				}
			}

			// Once the score goal is met, every unfinished goal is reminded on each frame.
			if(scoreGoal != null && scoreGoal.IsCompleted)
			{
				foreach (var g in Goals.Where(goal => !goal.IsCompleted))
					g.Remind();
			}

			bool turnsIsLose = false;
			bool timeIsLose = false;
			bool bombIsLose = false;

			// A negative value means the level has no time-bomb limit. A value of 0 means a bomb
			// has run out, which counts as a loss at once, without waiting for a static field.
			var marbleTurnLimit = board.GetTurnsLeft(false);
			
			if (marbleTurnLimit >= 0) 
			{
				movesLeft = Math.Min(movesLeft, marbleTurnLimit);
				
				if (marbleTurnLimit == 0) 
				{
					isLosing = true;
					criticalState = true;
					bombIsLose = true;
				}
			}

			if (turnLimit > 0) 
			{
				string flt;
				if (displayFinishTurns)
				{
					flt = finishTurns.ToString();
				}
				else
				{
					// Example: turnLimit 20 and TurnsMade 20 give 0. The board is critical, and so
					// locked, at once, but it counts as a loss only after the field settles.
					int refFinishTurns = Math.Max(turnLimit - board.TurnsMade, 0);
					if (refFinishTurns == 0 && board.IsFieldStatic())
					{
						isLosing = true;
						turnsIsLose = true;
					}
					if (refFinishTurns == 0)
					{
						criticalState = true;
					}
					movesLeft = Math.Min(movesLeft, refFinishTurns);
					flt = refFinishTurns.ToString();
				}
				limitsText.Text = flt;
			}

			// Time runs only while the player can play and sees the board, and not while it is
			// frozen. Added time counts up on the counter; time that passes shows at once.
			if (hasTimeLimit)
			{
				if ((state == State.Idle || state == State.TurnProcessing) && timeFrozen == TimeFrozenType.None && !isBoardHidden)
				{
					timeLimit = Math.Max(timeLimit - delta, 0);
				}
				// The shown time rises toward timeLimit at BonusTime units per unit of delta but
				// never goes above it, so drops appear immediately.
				visibleTimeLimit = Math.Min(timeLimit, visibleTimeLimit + delta * BonusTime);
				if (timeLimit == 0)
				{
					criticalState = true;
					if (board.IsFieldStatic())
					{
						isLosing = true;
						timeIsLose = true;
					}
				}
				// Example: 75.2 rounds up to 76 and is shown as "1:16".
				var secondsLeft = (int)Math.Ceiling(visibleTimeLimit);
				limitsText.Text = string.Format("{0}:{1:00}", secondsLeft / 60, secondsLeft % 60);
			}

			// A stuck board always loses. loseType stays Unknown for it, so no end-of-limits
			// dialog is offered.
			if(isStuck)
			{
				isLosing = true;
				criticalState = true;
			}

			// && binds tighter than ||, so the board locks when it is critical or complete, in
			// each case only if losing is not suppressed.
			board.LockedByGameScreen = criticalState && !isLosingSuppressed || levelComplete && !isLosingSuppressed;
			board.MaxSwappingPairs = movesLeft;

			// The shown score steps toward board.DisplayScore once every 0.06 of accumulated
			// delta, not on every frame.
			displayScoreUpdateTimer -= delta;
			if (displayScoreUpdateTimer < 0) 
			{
				displayScoreUpdateTimer = 0.06f;
				AnimateScore(ref displayScore, board.DisplayScore);
			}

			if (!The.Application.IsTurboUpdate)
				scoremeter.UpdateScore(board.DisplayScore, displayScore, delta, board.comboCounter > 0);

			if(specialEventHud != null)
				specialEventHud.Update(delta);

			// Walkers still moving postpone both the win and the loss for this frame.
			if (levelComplete || isLosing)
			{
				if (HaveMovingWalkers())
				{
					levelComplete = false;
					isLosing = false;
				}
			}
					
			if (state == State.Tutorial)
			{
				if (inGameTutorial.IsComplete)
				{
					suppressMatchTips = false;
					state = State.Idle;
					idleUpdatesBeforeTutorialCheck = -1;
				}
			}
			else if (state == State.Idle) 
			{
				if (board.IsProcessingTurn())
				{
					state = State.TurnProcessing;
				}
				else
				{
					// Switching needs a longboard that is not on its last active area and whose
					// current area goals are complete.
					bool canSwitchLongboardArea = board.IsLongboard && board.CurrentLongboardAreaIndex < board.LongboardActiveAreas.Count - 1
						&& GetAreAllLongboardLocalGoalsComplete();
					// Besides that, there must be no bot test turn, the cooldown must have expired
					// and no board animation may hold the lock.
					if(canSwitchLongboardArea && !Bot.MadeTestTurn && dontChangeLongboardAreaTimer == 0 && !board.IsLockedByGameScreenAnimation)
					{
						// transition to another longboard area
						state = State.MovingToNextLongboardArea;
						board.LockCellsForLongboardTransition();
						Root.Tasks.Add(NextLongboardAreaTask());
					}
					else
					{
						bool levelFinished = false;
						// The win is handled here only on the last board. Boards with a next level
						// finish through TryLevelTransition. Goal views must also be static.
						if (!HaveNextLevel() && IsStatic())
						{
							// game has won
							if (forceCheatWin || (levelComplete && !isLosingSuppressed))
							{
								// On timed levels the remaining time is turned into finish turns.
								// Example: timeLimit 25 and BonusTime 5 give 5. Less than one
								// BonusTime left falls back to the move count.
								if (hasTimeLimit && timeLimit >= BonusTime)
								{
									finishTurnsInitial = (int)(timeLimit / BonusTime);
								}
								else
								{
									finishTurnsInitial = Math.Max(turnLimit - board.TurnsMade, 0);
								}
								finishTurns = finishTurnsInitial;
								displayFinishTurns = true;
								state = State.WonCascade;
								// The time spent is the full allowance minus what remains.
								elapsedTime = Info.timeLimit + extraTime - timeLimit;
								tileLeftForStatistics = timeLimit;
								board.PowerUpMode = null;
								board.Locked = true;
								suppressMatchTips = true;
								The.SoundManager.StopMusic(1f);
								// Only purely move-limited levels pass the real count. Others pass
								// 666, so CheerForVictory picks its top voice range and the
								// cascade never takes the perfect-win branch.
								int refFinishTurns = (!hasTimeLimit && Info.turnLimit > 0) ? finishTurns : 666;
								if (specialEventHud != null)
								{
									specialEventHud.LevelComplete(true);
								}
								pausable.Tasks.Add(WonCascadeTask(refFinishTurns));
								levelFinished = true;
							}
						}

						// the game is lost
						if (!levelFinished && IsStatic())
						{
							if (forceCheatLose || (isLosing && !isLosingSuppressed))
							{
								EndOfLimits.Type loseType = EndOfLimits.Type.Unknown;
								board.PowerUpMode = null;
								board.Locked = true;

								// loseType is set only when exactly one of the three limit flags
								// is true. Any mix stays Unknown and goes straight to loseHandler.
								if (!isStuck)
								{
									if (turnsIsLose && !timeIsLose && !bombIsLose) loseType = EndOfLimits.Type.Moves;
									if (!turnsIsLose && timeIsLose && !bombIsLose)
									{
										loseType = EndOfLimits.Type.Time;
										elapsedTime = Info.timeLimit + extraTime;
										tileLeftForStatistics = 0f;
									}

									if (!turnsIsLose && !timeIsLose && bombIsLose)
									{
										loseType = EndOfLimits.Type.Bomb;
										losingBecauseOfTimeBombs = true;
									}
								}

								// isWoF true moves to WonCascade rather than Lose.
								Action<bool> loseHandler = (isWoF) =>
								{
									isBeingClosed = false;
									state = isWoF ? State.WonCascade : State.Lose;
									board.LosingPowerUpIndex = null;
									Root.Tasks.Add(ShowLoseBar(loseType == EndOfLimits.Type.Bomb, takeLifeOnExit));
									LevelPlaySummary.FinishReasonsDescription = Match.Analytics.Types.FinishReasonFlags.None;
								};
								// The music that was playing is handed to the dialog so it can be
								// resumed.
								var oldMusic = The.SoundManager.StopMusic(0.5f);
								if (loseType != EndOfLimits.Type.Unknown && !Bot.IsBotTestActive)
								{
									// AboutToLose keeps the Idle branch from evaluating win or
									// loss again while the dialog is pending.
									state = State.AboutToLose;
									HideSelectedBoosterInfo();
									Root.Tasks.Add(Task.Delay(1, () =>
									{
										// The first callback accepts an offer of gain extra moves
										// or time. The second declines and ends the level.
										ShowEndOfLimitsDialog(loseType, (gain, isWoF) =>
										{
									
											var handler = false;
									
											// Both branches add the gain the same way and differ
											// only in the sound.
											if (loseType == EndOfLimits.Type.Moves)
											{
												if (state == State.WonCascade)
												{
													turnLimit += gain;
													TotalGainedMoves += gain;
													goalsAndLimits["AddFX"].RunAnimation("Start");
													The.SoundManager.PlaySound(isWoF ? "MovesATemplesFlower" : "+5Moves");
													handler = true;
												}
												else
												{
													turnLimit += gain;
													TotalGainedMoves += gain;
													goalsAndLimits["AddFX"].RunAnimation("Start");
													The.SoundManager.PlaySound("+5Moves");
													handler = true;
												}
											}
											else if (loseType == EndOfLimits.Type.Time)
											{
												if(state == State.WonCascade)
												{
													AddExtraTime(gain);
													handler = true;
												}
												else
												{
													AddExtraTime(gain);
													handler = true;
												}
											}


											// After an accepted offer the board is unlocked and
											// play resumes in Idle. The next tutorial check waits
											// four idle updates.
											if (handler)
											{
												SessionData.RegisterExtraTime(gain);

												board.Locked = false;
												state = State.Idle;
												idleUpdatesBeforeTutorialCheck = 4;
											}
											else
											{
												// Moves from a video can't undo a time bomb, so
												// the loss goes on.
												loseHandler(false);
												return;
											}
											// After a paid continue, though not a WoF one, bonus
											// pieces are spawned on the board.
											if(endOfLimitsState.BoughtTimes > 0 && !isWoF)
												SpawnBonusAterMovesPurchase(endOfLimitsState.BoughtTimes);
											forceCheatLose = false;
											StartMusic();
										},
										() => loseHandler(false),
										oldMusic);
									}));
								}
								else
								{
									loseHandler(false);
								}
								levelFinished = true;
							}
						}

						// After each turn, four idle updates pass before the checks below run.
						// Example: set to 4, it counts down over four frames, and the fifth frame
						// reaches the else branch.
						if (!levelFinished && idleUpdatesBeforeTutorialCheck > 0)
						{
							--idleUpdatesBeforeTutorialCheck;
						}
						else if (!levelFinished)
						{
							// TryLevelTransition may move the screen to LevelTransition. If it
							// does not, and nothing else is pending, boosters are placed or a hint
							// is tried.
							if (!TryLevelTransition() && !HaveMovingWalkers() && !canSwitchLongboardArea)
							{
								BoosterType[] boosters;
								Tuple<IntVector2, ItemKind>[] boosts;
								if (SetupBoosters(out boosts, out boosters))
								{
									state = State.BoosterPlacement;
									board.ShowingInitialization = true;
									board.Locked = true;
									board.StartTransition();

									Root.Tasks.Add(SpawnBoostsTask(boosts, boosters.Select(b => b.ToString()).ToList()));

								}
								else
								{
									TryActivateFinalPowerUpHint();
								}
							}
						}
					}
				}
			} 
			else if (state == State.TurnProcessing) 
			{
				// While a turn is still running, a level transition may still start, because
				// TryLevelTransition squeezes cells as soon as every goal is reached.
				if (!board.IsProcessingTurn())
				{
					state = State.Idle;
					idleUpdatesBeforeTutorialCheck = 4;
				}
				else
				{
					TryLevelTransition();
				}
			} 
			else if (state == State.WonCascade) 
			{
				HideSelectedBoosterInfo();

				UpdateLevelPlaySummary();
			}

			if (state != State.Idle)
			{
				DisableFinalPowerUpHint();
			}
			
			// Helper intensity is recomputed only when the board has marked it invalid, and the
			// director chart is updated only when the value changes.
			if((state == State.Idle || state == State.TurnProcessing) && board.IsHelperIntensityInvalidated)
			{
				var hi = Director.CalcHelperIntensity();
				if(hi != board.HelperIntensity)
				{
					directorChartImage.RegisterHelper(hi);
					Console.WriteLine($"Director: limits {Director.GetLimitsFactor()}; completion {Director.GetBoardCompletionFactor()}; helper {hi}");
				}
				
				// Forced bonus spawning needs a move-limited level with no turns left that is not
				// one turn or hammer away from a win.
				board.IsForcedBonusSpawningEnabled = isFinalBonusSpawningEnabled && Info.turnLimit > 0 && TurnsLeft == 0 && !IsOneTurnOrHammerLeftToWin(false);
				board.IsFunMegaDropAllowed = Director.GetBoardCompletionFactor() < The.Config.DirectorFunMegaDropThreshold;
				board.HelperIntensity = hi;
			}

			// A life is taken once per screen, after the first turn or the second KB round, and
			// only while The.Progress is still the same object that was used at game start.
			if ((state == State.Idle || state == State.TurnProcessing) && takeLifeOnExit && !lifeTaken && (board.AtLeastOneTurnMade || kbRound > 1) && !lifeLoosingLockedByProgress && progressUsedOnGameStart == The.Progress)
			{
				The.Progress.AddLives(-1);
				The.ApplicationData.Save(null);
				lifeTaken = true;
			}

			board.SpawnTimeBonuses = (state == State.Idle || state == State.TurnProcessing) && hasTimeLimit;

			// Both keys are consumed together so that neither one reaches another handler.
			if (Root.Input.WasKeyPressed(Key.Escape) || Root.Input.WasKeyPressed(Key.Space)) 
			{
				Root.Input.ConsumeKey(Key.Escape);
				Root.Input.ConsumeKey(Key.Space);
				BtnExitClick();
			}

			if (Root.Input.WasKeyPressed(Key.E)) 
			{
				Root.Input.ConsumeKey(Key.E);
				Close();
			}

			if (Globals.CheatsEnabled) {
				ProcessCheats();
			}

			if(board.PowerUpMode == null)
				powerUpsController.Deactivate();

			// SCREEN SHAKE
			// Calc amplitude
			if (shakeAmplitude <= targetShakeAmplitude) 
			{
				shakeAmplitude += delta * 35;
				if (shakeAmplitude >= targetShakeAmplitude) 
				{
					shakeAmplitude = targetShakeAmplitude;
					targetShakeAmplitude = 0;
				}
			} 
			else if (shakeAmplitude > targetShakeAmplitude) 
			{
				shakeAmplitude -= delta * 7;
				if (shakeAmplitude < targetShakeAmplitude) 
				{
					shakeAmplitude = targetShakeAmplitude;
				}
			}
			// Calc vibration
			shakeTimer += delta * 8;
			if (shakeTimer > 1) 
			{
				shakeTimer -= 1;
			}
			// This folds the timer into a triangle wave. t=0 gives -1, t=0.5 gives 1, t=0.75 gives
			// 0 and t=1 gives -1.
			float curVibration = shakeTimer * 4 - 1;
			if (curVibration > 1) 
			{
				curVibration = 2 - curVibration;
			}
			var oldPosition = Root.Position;
			// The vertical offset is interpolated between the left and right random offsets by the
			// horizontal phase mapped to 0..1.
			Root.Position = new Vector2(curVibration, Mathf.Lerp(curVibration * 0.5f + 0.5f, shakeOfstLeft, shakeOfsRight)) * shakeAmplitude;
			// Each time the horizontal motion reverses, the offset for that side is rerandomized.
			// Toggling the flag makes this happen once per swing.
			if (shakeOfsResetLeft && oldPosition.X > Root.Position.X) 
			{
				shakeOfsResetLeft = false;
				shakeOfstLeft = Mathf.RandomFloat(-0.5f, 0.5f);
			} 
			else if (!shakeOfsResetLeft && oldPosition.X < Root.Position.X) 
			{
				shakeOfsResetLeft = true;
				shakeOfsRight = Mathf.RandomFloat(-0.5f, 0.5f);
			}

			// Board and animations freeze during a turn or the cascade whenever the menu is open,
			// the window is unfocused, the board is hidden or another dialog is on top.
			if ((state == State.TurnProcessing || state == State.WonCascade) && (inGameMenuControl.Opened || !Application.IsWindowFocused || isBoardHidden || !IsTopDialog()))
			{
				SetAnimationSpeed(0);
				board.Speed = 0;
			}
			else
			{
				SetAnimationSpeed(1);
				board.Speed = 1;
			}

			// Abort level if it is needed
			if (mustAbort && !IsLevelAbortingLockedByProgress && IsTopDialog()) 
			{
				if (state == State.Idle || state == State.TurnProcessing || state == State.WonCascade) 
				{
					mustAbort = false;
					state = State.Aborted;
					LevelCompleted?.Invoke(this, new LevelCompleteArgs());
					LevelPlaySummary.FinishReasonsDescription = Match.Analytics.Types.FinishReasonFlags.Abort;
				}
			}

			bool hideBoard = inExitConfirmation || (hasTimeLimit && (state == State.Idle || state == State.TurnProcessing) && (inGameMenuControl.Opened || !Application.IsWindowFocused || Dialog.VisibleDialogs.Any(d => d is Options || d is Credits)));
			if (hideBoard != this.isBoardHidden) 
			{
				ChangeBoardOpacity(hideBoard ? 0f : 1f);
				this.isBoardHidden = hideBoard;
			}

			blockVoiceTimer -= delta;
			if (blockVoiceTimer < 0) 
			{
				blockVoiceTimer = 0;
			}

			UpdateWoodyTimers(delta);

			// Res1 icons still flying to the counter are subtracted, so the count rises as each
			// icon lands.
			var marbleScore = board.MatchedMarbles[0];
			var marbleBonusesCount = 0;
			for (var i = 0; i < flyingAnimsContainer.Nodes.Count; ++i)
			{
				if (flyingAnimsContainer.Nodes[i].Id == GoalType.Res1.ToString())
				{
					marbleBonusesCount++;
				}
			}
			marbleScore -= marbleBonusesCount;

			if (marbleScore != currentResourceAmount)
			{
				currentResourceAmount = marbleScore;
				if (currentResourceAmount > 0)
				{
					resourceAmountAni.RunAnimation("Count");
					// occasional start animation if it hadn't ever been started
					if (resourceIcon.IsStopped)
						resourceIcon.RunAnimation("Collected");
				}
				resourceAmountText.Text = currentResourceAmount.Localize("N0");
			}
		}

		/// <summary>
		/// Maps moves left to a voice range: 0 to 0, 1–2 to 1, 3–5 to 2 and 6 or more to 3. It
		/// plays a random voice from the alien or Woody set, then shows a centred panel that
		/// removes itself after its Show animation. Zero moves gets the perfect-match panel.
		/// </summary>
		Widget CheerForVictory(int movesLeft)
		{
			int voiceIndex;
			if (movesLeft == 0)
				voiceIndex = 0;
			else if (movesLeft < 3)
				voiceIndex = 1;
			else if (movesLeft < 6)
				voiceIndex = 2;
			else
				voiceIndex = 3;

			var vocalSetForVoices = The.Progress.AlienRewardsActivated ? AliensVictoryVoices : WoodyVictoryVoices;

			var vocalSetPerRange = vocalSetForVoices[voiceIndex];
			The.SoundManager.PlayVoice(vocalSetPerRange.GetRandom(), false);

			var panel = (Frame)Node.CreateFromAssetBundle(movesLeft == 0 ? "Shell/UI/GameScreenMsgPerfectMatch" : "Shell/LevelComplete");
			panel.Layer = 10;
			The.World.PushNode(panel);
			panel.CenterOnParent();

			panel.RunAnimationAndDie("Show");
			return panel;
		}

		/// <summary>
		/// When any combo or bonus cascade happened, input is suppressed and each summary is queued
		/// with the director. Its preset, weight and score (times scoreMultiplierForEffects) are
		/// adjusted by the goals' visitation factors. Normal wins first run the director, then
		/// cheer unless the director was consumed. Perfect wins wait 30 frames, cheer and then run
		/// the director. Either path ends in FinalCascadeTask.
		/// </summary>
		IEnumerator<object> WonCascadeTask(int movesLeft)
		{
			LevelCompleteSummary.GoalInfo[] goals = null;

			if(comboCompleteSummary.VortexMoveInvoked || combo6CompleteSummary.CombosSummary.Total > 0 || combo7CompleteSummary.CombosSummary.Total > 0 || combo8CompleteSummary.CombosSummary.Total > 0 || comboBonusCascadesCount > 0)
			{
				inputSuppressor.Suppress = true;
				LevelCompleteSummary.Target target;

				goals = board.CompleteGoalsSummary();
				var visitationFactors = GetGoalVisitationFactors(goals);
				
				if(comboCompleteSummary.VortexMoveInvoked)
				{
					target = new LevelCompleteSummary.Target {
						Preset = PresetAnimations.Hoist,
						Weight = 0.0f,
						Score = comboCompleteSummary.Score * scoreMultiplierForEffects
					};
					LevelCompleteSummary.ApplyTargetVisitationParameters(target, visitationFactors, Goals);
					The.LevelCompleteSummaryDirector.Direct(comboCompleteSummary.Summary(), target);
				}

				if (comboBonusCascadesCount > 0)
				{
					string presetAnimation;
					// The preset depends on the HOTM cell count: over 20 gives Xplode, 11–20
					// Dopamine, 1–10 Hoist and 0 Brightening.
					if (comboCascadeBonusHOTMCells > 20)
						presetAnimation = PresetAnimations.Xplode;
					else if (comboCascadeBonusHOTMCells > 10)
						presetAnimation = PresetAnimations.Dopamine;
					else if (comboCascadeBonusHOTMCells > 0)
						presetAnimation = PresetAnimations.Hoist;
					else
						presetAnimation = PresetAnimations.Brightening;
					target = new LevelCompleteSummary.Target
					{
						Preset = presetAnimation,
						Score = comboBonusCascadesScore * scoreMultiplierForEffects,
						Weight = 1.0f
					};
					LevelCompleteSummary.ApplyTargetVisitationParameters(target, visitationFactors, Goals);
					The.LevelCompleteSummaryDirector.Direct(comboBonusCascadesSummary.Summary(), target);
				}

				if(combo6CompleteSummary.CombosSummary.Total > 0)
				{
					target = new LevelCompleteSummary.Target {
						Preset = PresetAnimations.Xplode,
						Weight = 0.0f,
						Score = combo6CompleteSummary.Score * scoreMultiplierForEffects
					};
					LevelCompleteSummary.ApplyTargetVisitationParameters(target, visitationFactors, Goals);
					The.LevelCompleteSummaryDirector.Direct(combo6CompleteSummary.Summary(), target);
				}

				if(combo7CompleteSummary.CombosSummary.Total > 0)
				{
					target = new LevelCompleteSummary.Target {
						Preset = PresetAnimations.Hoist,
						Weight = 0.0f,
						Score = combo7CompleteSummary.Score * scoreMultiplierForEffects
					};
					LevelCompleteSummary.ApplyTargetVisitationParameters(target, visitationFactors, Goals);
					The.LevelCompleteSummaryDirector.Direct(combo7CompleteSummary.Summary(), target);
				}

				if(combo8CompleteSummary.CombosSummary.Total > 0)
				{
					target = new LevelCompleteSummary.Target {
						Preset = PresetAnimations.Dopamine,
						Weight = 1.0f,
						Score = combo8CompleteSummary.Score * scoreMultiplierForEffects
					};
					LevelCompleteSummary.ApplyTargetVisitationParameters(target, visitationFactors, Goals);
					The.LevelCompleteSummaryDirector.Direct(combo8CompleteSummary.Summary(), target);
				}				
			}
							
			if(movesLeft != 0)
			{
				foreach(var p in The.LevelCompleteSummaryDirector.Update(0.15f))
					yield return null;

				if(!The.LevelCompleteSummaryDirector.IsConsumed)
					yield return CheerForVictory(movesLeft);
				else
					for(var i=0; i<10; ++i)
						yield return null;

			}
			else
			{
				// perfect win celebration
				
				for(var i=0; i<30; ++i)
					yield return null;

				yield return CheerForVictory(0);
				yield return The.LevelCompleteSummaryDirector.Update(0.15f);
			}

			yield return FinalCascadeTask(movesLeft);
		}

		/// <summary>
		/// UIBottomGroup and PauseScreen are skipped, so they keep animating while the board is
		/// frozen.
		/// </summary>
		void SetAnimationSpeed(float speed) 
		{
			foreach (var node in Root.Nodes) 
			{
				if(node.Id != "UIBottomGroup" && node.Id != "PauseScreen") 
				{
					node.AnimationSpeed = speed;
				}
			}
		}

		/// <summary>
		/// Returns false if any goal view is animating or any goal has suspended counts. An empty
		/// goal list gives true.
		/// </summary>
		public bool IsStatic() 
		{
			foreach (var goal in Goals) 
			{
				if (goal.View != null && goal.View.IsRunning)
				{
					return false;
				}

				if (goal.GetSuspendedCount() != 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns false off a longboard or when the area index is past the active areas. Otherwise
		/// every counted obstacle must be zero. Levels with a hidden-object goal check hidden
		/// objects instead of armored and sand tiles. Every unfinished goal must be complete in the
		/// current area, and TurnsMade must reach hold1stLongboardAreaForMoves. Example: a hold of
		/// 3 with 2 turns made gives false.
		/// </summary>
		public bool GetAreAllLongboardLocalGoalsComplete()
		{
			if(!board.IsLongboard || board.CurrentLongboardAreaIndex >= board.LongboardActiveAreas.Count)
				return false;
			bool res = 0 == board.NumMatchArounds(true) && 0 == board.NumCornerstones(true, -1);

			if(Goals.Exists(g => g.Type == GoalType.HiddenObject))
			{
				res = res && 0 == board.NumHiddenObjects(true);
			}
			else
			{
				res = res && 0 == board.NumArmoredTiles(true);
				res = res && 0 == board.NumSandTiles(true);
			}
			
			res = res && board.NumCellsToFillWithButter(true) == 0;
			res = res && 0 == board.NumGalantineEggs(true);
			for(int i=0; i<Goals.Count; i++)
			{
				BoardGoal goal = Goals[i];
				if(!goal.IsCompleted)
				{
					res = res && goal.IsGoalCompleteInCurrentLongboardArea(board);					
				}
			}

			res = res && !(board.TurnsMade < Info.hold1stLongboardAreaForMoves);
			return res;
		}
		
		IEnumerator<object> NextLongboardAreaTask()
		{
			board.IsLockedByGameScreenAnimation = true;
			board.IsStartTransitionAnimation = true;

			if(deliverStoneGoal > 0)
				board.ShowCornerstoneTargets();

			// Both centres are taken before StartNextLongboardArea, so they use the index from
			// before the switch.
			var posFrom = CenterPosOn(board.CurrentLongboardAreaIndex);
			var posTo = CenterPosOn(board.CurrentLongboardAreaIndex + 1);

			// The phase from SinMotion drives both the board's transition factor and the
			// container's slide between the two area centres.
			foreach(var phase in Lime.Task.SinMotion(1f))
			{
				board.LongboardTransitionFactor = phase;
				boardContainer.Position = Vector2.Lerp(phase, posFrom, posTo);
				yield return null;
			}
			board.StartNextLongboardArea();

			board.IsLockedByGameScreenAnimation = false;
			board.IsStartTransitionAnimation = false;
			board.DisableParallelMovesInThisAreaOnly = false;			
			Root.Tasks.Add(DelayedTutorialShow());

			if(deliverStoneGoal > 0)
				board.ShowCornerstoneTargets();
			state = State.Idle;
			savedBoardTurnsMade = -1;
		}

		/// <summary>
		/// Returns the centre of the container's parent plus the area offset. The field-centring
		/// offset is left out when dontCenterField is set.
		/// </summary>
		Vector2 CenterPosOn(int currentIndex)
		{
			Vector2 pos = ((Widget)boardContainer.Parent).Size / 2;
			if(!dontCenterField)
				pos += board.CalcOffset(currentIndex);
			pos += board.GetLongboardAreaOffset(currentIndex);
			return pos;
		}

		void UpdatePowerUp(PowerUpType powerUp) 
		{
			var widget = powerUpsController.FindButtonForPowerUp(powerUp);
			if (widget != null) {
				PowerUpsController.UpdatePowerUpCount(widget, powerUp);
			}
		}

		/// <summary>
		/// Removes the end-of-limits shade, adds the gain to ExtraTurns, then adds moves or time
		/// and resumes play in Idle. Other types change neither the limits nor the state. The saved
		/// music is resumed if given. Otherwise music starts unless the level has none.
		/// </summary>
		void EndOfLimits_onOk(EndOfLimits.Type losingType, int gain, bool isWoF, Tuple<string, Sound> resumeMusic) 
		{
			var label = topPanel.TryFindNode("HUDBarBlue");
			if (label != null) label.TryRunAnimation("Back");

			var shade = topPanel.TryFindNode("EndOfLimitsShade");
			if (shade != null) shade.RunAnimation("Hide");

			LevelPlaySummary.ExtraTurns += gain;

			ChangeUIOpacity(1f);
			if (losingType == EndOfLimits.Type.Moves) 
			{
				turnLimit += gain;
				TotalGainedMoves += gain;
				goalsAndLimits["AddFX"].RunAnimation("Start");
				The.SoundManager.PlaySound("+5Moves");
				board.Locked = false;
				state = State.Idle;
				idleUpdatesBeforeTutorialCheck = 4;
				SessionData.RegisterExtraMoves(gain);
			} 
			else if (losingType == EndOfLimits.Type.Time) 
			{
				AddExtraTime(gain);
				board.Locked = false;
				state = State.Idle;
				idleUpdatesBeforeTutorialCheck = 4;
				SessionData.RegisterExtraTime(gain);
			} 

			if(endOfLimitsState.BoughtTimes > 0 && !isWoF)
				SpawnBonusAterMovesPurchase(endOfLimitsState.BoughtTimes);
			forceCheatLose = false;
			if(resumeMusic!=null)
				The.SoundManager.ResumeMusic(resumeMusic);
			else
				if(!Info.noMusic)StartMusic();
		}

		/// <summary>
		/// Always adds a kite, plus an area bomb when more than one purchase was made.
		/// Toolbox.ForRandomIn takes positions from the strict and loose candidate sets. If no
		/// position is found, the state and lock stay unchanged.
		/// </summary>
		void SpawnBonusAterMovesPurchase(int boughtTimesBefore)
		{
			var bonuses = new List<ItemKind>(2);
			var boards = new List<string>(2);
			bonuses.Add(ItemKind.Kite);
			boards.Add("Kites");
			if(boughtTimesBefore > 1)							
			{						
				bonuses.Add(ItemKind.AreaBomb);
				boards.Add("Bomb");
			}			
			var spawnBonuses = new List<Tuple<IntVector2,ItemKind>>();
			
			foreach(var bonus in bonuses)
				Toolbox.ForRandomIn(
					board.SpecificCellPositions(CanPlaceBonusHereStrict),
					board.SpecificCellPositions(CanPlaceBonusHereLoose),
					pos => spawnBonuses.Add(System.Tuple.Create(pos, bonus)));

			if(spawnBonuses.Count > 0)
			{
				board.Locked = true;						
				state = State.BoosterPlacement;								
				Root.Tasks.Add(SpawnBoostsTask(spawnBonuses, boards));
			}
		}

		/// <summary>
		/// Force-completes every goal when the win cheat is set, then clears the flag. With a next
		/// level and all goals reached, cells are squeezed on every call. The transition starts,
		/// and true is returned, only when no goal view is running and no goal has suspended
		/// counts.
		/// </summary>
		bool TryLevelTransition()
		{
			bool anyGoalNodeIsRunning = false;
			foreach (var goal in Goals) 
			{
				if (goal.View != null && goal.View.IsRunning) 
				{
					anyGoalNodeIsRunning = true;
				}
			}

			if (forceCheatWin)
			{
				foreach (var goal in Goals)
				{
					goal.CheatForceComplete();
				}
				forceCheatWin = false;
			}

			if (HaveNextLevel() && IsAllGoalsReached()) 
			{
				board.SqueezeAllCells();
			}

			if (HaveNextLevel() && !anyGoalNodeIsRunning && IsAllGoalsReached()) 
			{
				bool allGoalsFinished = true;

				foreach (var goal in Goals)
				{
					if (goal.GetSuspendedCount() != 0)
					{
						allGoalsFinished = false;
						break;
					}
				}

				if (allGoalsFinished)
				{
					state = State.LevelTransition;
					Root.Tasks.Add(LevelTransitionTask());
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An empty goal list counts as all reached.
		/// </summary>
		public bool IsAllGoalsReached()
		{
			foreach (var goal in Goals) 
			{
				if (!goal.IsCompleted) 
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Adds up the moves gained through end-of-limits offers.
		/// </summary>
		public int TotalGainedMoves
		{
			get;
			private set;
		}

		/// <summary>
		/// Gives every cell a falling lock of 10 so nothing drops during the fade-out. It then
		/// disposes of the old board, advances the level index, keeps the old turn count, builds
		/// and attaches the new board and controls, and fades back in.
		/// </summary>
		IEnumerator<object> LevelTransitionTask()
		{
			board.Locked = true;
			for (int i = 0; i < board.Width; ++i) 
			{
				for (int j = 0; j < board.Height; ++j) 
				{
					Cell cell = board.GetCell(i, j);
					if (cell != null) 
					{
						cell.lockedFromFallingTimer = 10f;
					}
				}
			}
			yield return ChangeBoardOpacityTask(0f);

			board.Detach();
			board.Dispose();
			currentLevelInfoIndex++;
			turnsMadeOnPrevBoard = board.TurnsMade;
			yield return SetupBoard();
			boardContainer = Root["BoardContainer"] as Frame;
			boardContainer.Nodes.Clear();
			board.Attach(boardContainer);
			yield return SetupControls();
			yield return ChangeBoardOpacityTask(1f);
			// The state is changed only if nothing else changed it during the transition.
			if (state == State.LevelTransition)
			{
				// The new board may already be settling, so it goes to TurnProcessing and not Idle.
				state = board.IsProcessingTurn() ? State.TurnProcessing : State.Idle;
			}
			BoardSwitched?.Invoke();
		}

		/// <summary>
		/// Debug keys act on the cell under the mouse. Z cycles horizontal bomb, vertical bomb,
		/// area bomb, kite, random item, and turns any other item into a horizontal bomb. T cycles
		/// a timed item to cleared, a time bonus to a 4-turn timer, and anything else to a time
		/// bonus. CheatsUsed rises at most once per call, and only for branches that set
		/// processedCheats.
		/// </summary>
		void ProcessCheats() 
		{
			bool processedCheats = false;
			if (Root.Input.WasKeyPressed(Key.Z) && board.IsValidCell(board.GetMouseCell())) 
			{
				Cell cell = board.GetCell(board.GetMouseCell());
				if(cell != null) 
				{
					if (cell.Item != null && cell.Item.kind == ItemKind.HorizontalBomb)
					{
						cell.Item = new Item { kind = ItemKind.VerticalBomb };
					} 
					else if (cell.Item != null && cell.Item.kind == ItemKind.VerticalBomb) 
					{
						cell.Item = new Item { kind = ItemKind.AreaBomb };
					}
					else if (cell.Item != null && cell.Item.kind == ItemKind.AreaBomb) 
					{
						cell.Item = new Item { kind = ItemKind.Kite };
					}
					else if (cell.Item != null && cell.Item.kind == ItemKind.Kite)
					{
						cell.Item = board.GenerateRandomItem(true, ItemKind.None, true);
					}
					else
					{
						cell.Item = new Item { kind = ItemKind.HorizontalBomb };
					}
					processedCheats = true;
				}
			}

			if (Root.Input.WasKeyPressed(Key.K) && board.IsValidCell(board.GetMouseCell())) 
			{
				Cell cell = board.GetCell(board.GetMouseCell());
				if(cell != null) 
				{
					cell.Item = new Item { kind = ItemKind.ItemFlashBombKind };
					cell.SetAutoBreakTimer(0.01f, new DamageReason("Cheat"));
				}
			}

			if (Root.Input.WasKeyPressed(Key.S) && board.IsValidCell(board.GetMouseCell())) 
			{
				Cell cell = board.GetCell(board.GetMouseCell());
				if (cell != null)
				{
					if (cell.Item != null && cell.Item.IsMarble)
					{
						cell.Item.montpensier = !cell.Item.montpensier;
					}
				}
			}

			if (Root.Input.WasKeyPressed(Key.X) && board.IsValidCell(board.GetMouseCell())) 
			{
				Cell cell = board.GetCell(board.GetMouseCell());
				if(cell != null) 
				{
					cell.Item = new Item { kind = ItemKind.ItemFlashBombKind };
					processedCheats = true;
				}
			}

			if (Root.Input.WasKeyPressed(Key.V) && board.IsValidCell(board.GetMouseCell())) 
			{
				Cell cell = board.GetCell(board.GetMouseCell());
				if(cell != null) 
				{
					cell.Item = new Item { kind = ItemKind.Kite };
					processedCheats = true;
				}
			}

			if (Root.Input.WasKeyPressed(Key.Q) && board.IsValidCell(board.GetMouseCell())) 
			{
				Cell cell = board.GetCell(board.GetMouseCell());
				if(cell != null && cell.Item != null)
				{
					cell.Item.modifier = ModType.MysteryBag;
				}
				processedCheats = true;
			}

			if (Root.Input.WasKeyPressed(Key.T) && board.IsValidCell(board.GetMouseCell())) 
			{
				Cell cell = board.GetCell(board.GetMouseCell());
				if(cell != null && cell.Item != null)
				{
					if (cell.Item.turnLimit > 0)
					{
						cell.Item.turnLimit = 0;
						cell.Item.turnsLeft = 0;
					}
					else if (cell.Item.timeBonus)
					{
						cell.Item.timeBonus = false;
						cell.Item.turnLimit = 4;
						cell.Item.turnsLeft = 4;
					}
					else if (!cell.Item.timeBonus)
					{
						cell.Item.timeBonus = true;
					}
					processedCheats = true;
				}
			}

			if (Root.Input.WasKeyPressed (Key.W)) 
			{
				// Pressing W a second time while the win is still pending turns on the fast win.
				if (forceCheatWin)
					forceCheatWinFast = true;
				forceCheatWin = true;
				processedCheats = true;
			}
			
			if (Root.Input.WasKeyReleased(Key.R))
			{
				forceCheatWin = true;
				forceCheatWinFast = true;
				forceCheatWinFastWithResources = true;
				processedCheats = true;
			}
			
			if (Root.Input.WasKeyPressed(Key.L))
			{
				forceCheatLose = true;
				processedCheats = true;
			}

			if (Root.Input.WasKeyPressed(Key.P))
			{
				board.Wave();
			}
			
			if (Root.Input.WasKeyPressed(Key.O))
			{
				board.WallsWave();
			}

			if (Root.Input.WasKeyPressed(Key.H))
			{
				board.Shuffle(true);
				processedCheats = true;
			}

			if(Root.Input.WasKeyPressed(Key.N))
			{
				board.OnAllMovesFound?.SafeInvoke(true);
				processedCheats = true;
			}
			
			if(Root.Input.WasKeyPressed(Key.M))
			{
				var cell = board.FindCellToSpawnSoupDrop();
				if(cell != null)
				{
					processedCheats = true;
					cell.lockedFromFallingTimer = NumericExtensions.Max(cell.lockedFromFallingTimer, 0.6f);
					Root.Tasks.Add(SpawnSoupDropTask(cell));
				}
				else
				{
					Logger.Write("No cell available to spawn a soup drop");
				}
			}
			// Number1 to Number3 trigger multicombos 4 to 6. This relies on the key values being
			// consecutive.
			for (int i = 0; i < 3; ++i)
			{
				if (Root.Input.WasKeyPressed(Key.Number1 + i))
				{
					OnBoardMulticombo(4 + i, true);
					processedCheats = true;
				}
			}

			// These four values cover each voice range of CheerForVictory once.
			if (Root.Input.WasKeyPressed(Key.Number4))
			{
				CheerForVictory(1);
			}
			if (Root.Input.WasKeyPressed(Key.Number5))
			{
				CheerForVictory(3);
			}
			if (Root.Input.WasKeyPressed(Key.Number6))
			{
				CheerForVictory(6);
			}
			if (Root.Input.WasKeyPressed(Key.Number7))
			{
				CheerForVictory(0);
			}

			if(processedCheats)
				LevelPlaySummary.CheatsUsed++;
		}
	}
}
