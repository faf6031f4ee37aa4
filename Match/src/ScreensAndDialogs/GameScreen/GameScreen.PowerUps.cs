/*
 * Drives the in-level presentation and booster flow of the game screen. It covers the opening
 * camera pan over a longboard, a delayed tutorial, cascade cheers with soup-drop spawns, exit and
 * abort handling, orientation layout, power-up activation with a modal hint panel, the freeze
 * effect, score counting and the walker check. These share the screen's `state`, `uiState`,
 * `numSpawningSoupDrops`, `blockVoiceTimer` and several board flags. `ShowSelectedBoosterInfo`
 * must store `uiState` before `HideSelectedBoosterInfo` can restore the buttons it disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;
using Match.Analytics;
using Match.ScreensAndDialogs.GameScreen;
using Match.Tutorial;
using City = Match.City;
using Match.Testing;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		/// <summary>
		/// Holds the board locked while the camera either snaps to area 0 or waits, then pans from
		/// the last active area back to area 0 along the chain of area positions; the lock flags
		/// are cleared only after the camera has settled.
		/// </summary>
		IEnumerator<object> ShowFullLongboardTask()
		{
			board.IsLockedByGameScreenAnimation = true;
			board.IsStartTransitionAnimation = true;
			// Cornerstone targets are shown here and again after the move, so they are refreshed
			// once the camera has reached its final position.
			if (deliverStoneGoal > 0) {
				board.ShowCornerstoneTargets();
			}
			board.StartTransition();
			yield return null;
			yield return null;
			if (Info.isLongboardPreviewSkipped) {
				// camera snap
				board.LongboardPositionFactor = 0;
				// Snap path: the position factor goes straight to 0 and the container takes area
				// 0's centred position plus the board's longboard offset.
				boardContainer.Position = CenterPosOn(0) - board.GetLongboardAreaOffset(0) + board.LongboardOffset;
			} else {
				// Keeps the last area on screen for 1.6 seconds before the pan begins.
				yield return 1.6f;
				board.LongboardPositionFactor = board.LongboardActiveAreas.Count - 1;
				var checkpoints = new KeyValuePair<float, Vector2>[board.LongboardActiveAreas.Count];
				float total = 0;
				// First pass stores each area's camera position and sums the straight-line
				// distances between neighbouring areas into `total`.
				for (int i = 0; i < checkpoints.Length; i++) {
					var p = CenterPosOn(i) - board.GetLongboardAreaOffset(i);
					checkpoints[i] = new KeyValuePair<float, Vector2>(0, p);
					if (i > 0) {
						total += (checkpoints[i - 1].Value - p).Length;
					}
				}
				if (total > 0) {
					for (int i = 1; i < checkpoints.Length; i++) {
						var p = checkpoints[i].Value;
						var prev = checkpoints[i - 1];
						// Second pass turns each key into the cumulative fraction of the path
						// length. Example: segment lengths 100 and 300 give total 400 and keys 0,
						// 0.25 and 1.0, so the pan spends time on each segment in proportion to
						// its length.
						checkpoints[i] = new KeyValuePair<float, Vector2>((p - prev.Value).Length / total + prev.Key, p);
					}
				}
				float mod = board.LongboardPositionFactor;
				foreach (var t in Task.SinMotion(1, board.LongboardPositionFactor, 0)) {
					board.LongboardPositionFactor = t;
					// `t` runs from the last area index down to 0, so `v` runs from 1 to 0 as a
					// fraction of the whole path.
					float v = t / mod;
					for (int i = 0; i < checkpoints.Length; i++) {
						var next = checkpoints[i + 1];
						// Takes the first segment whose end key reaches `v`, falling back to the
						// last segment. With keys 0, 0.25 and 1.0 and v = 0.1, segment 0 is chosen
						// and the local fraction is 0.4.
						if (i == checkpoints.Length - 2 || next.Key >= v) {
							var prev = checkpoints[i];
							float sine = SineEaseInOut((v - prev.Key) / (next.Key - prev.Key));
							// A zero-length segment makes the local fraction divide by zero;
							// resetting to 0 keeps the container at the segment start.
							if (float.IsNaN(sine) || float.IsInfinity(sine)) {
								sine = 0;
							}
							boardContainer.Position = Vector2.Lerp(sine, prev.Value, next.Value) + board.LongboardOffset;
							break;
						}
					}
					yield return null;
				}
			}
			board.IsLockedByGameScreenAnimation = false;
			board.IsStartTransitionAnimation = false;
			if (deliverStoneGoal > 0) {
				board.ShowCornerstoneTargets();
			}
		}

		/// <summary>
		/// Waits until no booster is armed, no turn is processing and this screen is on top, then
		/// shows any required tutorials.
		/// </summary>
		IEnumerator<object> DelayedTutorialShow()
		{
			var t1 = DateTime.Now;
			yield return Task.WaitWhile(() =>
				IsInBoosterActivatedState || board.processingTurn || !(Top is GameScreen)
			);
			var n = (float)(DateTime.Now - t1).TotalSeconds;
			if (!Info.IsKbLevel && !Bot.Running) {
				// The elapsed wait counts against a one-second delay. After waiting 0.4 s the
				// tutorial gets a 0.6 s delay; after 2 s it gets 0.
				yield return inGameTutorial.ShowIfRequired(Info.tutorials1, Info.tutorials2, (1 - n).Max(0f));
			}
		}

		/// <summary>
		/// Gives no feedback while losing, after all goals are met, or before the in-game tutorial
		/// is complete. A counter of 4 picks Cascade3x, 5 picks Cascade4x, and 6 or more picks
		/// Cascade5x; 3 or fewer shows nothing.
		/// </summary>
		void OnBoardMulticombo(int comboCounter, bool ignoreBlockVoiceTimer)
		{
			if (isLosing || IsAllGoalsReached() || !inGameTutorial.IsComplete) {
				return;
			}
			string message = null;
			if (comboCounter > 5) {
				message = "Cascade5x";
			} else if (comboCounter > 4) {
				message = "Cascade4x";
			} else if (comboCounter > 3) {
				message = "Cascade3x";
			}
			if (message != null) {
				Cheer(message, ignoreBlockVoiceTimer);
				// Any counter that chose a message is above 3, so `n` is 1 here and each cheer
				// queues one soup drop, unless the camera is moving to the next area.
				int n = comboCounter - 3 > 0 ? 1 : 0;
				if (SpawnSoupDrops && n > 0 && state != State.MovingToNextLongboardArea) {
					Root.Tasks.Add(SpawnSoupDropsTask(n));
				}
			}
		}

		/// <summary>
		/// Returns null without showing anything in bot frame-skip mode. The voice block timer
		/// restarts at 3 seconds only once it has expired, or when the caller forces it.
		/// </summary>
		Widget Cheer(string message, bool ignoreBlockVoiceTimer)
		{
			if (Bot.FrameSkipMode) {
				return null;
			}
			if (blockVoiceTimer <= 0 || ignoreBlockVoiceTimer) {
				blockVoiceTimer = 3.0f;
			}
			Widget widget;
			if (The.Progress.AlienRewardsActivated) {
				// Each variant's template is loaded once from the asset bundle and then cloned for
				// every cheer.
				if (cheerMessageTemplateAliens == null) {
					cheerMessageTemplateAliens = Node.CreateFromAssetBundle("Shell/UI/GameScreenMsgAliens").AsWidget;
				}
				widget = cheerMessageTemplateAliens.Clone<Widget>();
			} else {
				if (cheerMessageTemplateWoody == null) {
					cheerMessageTemplateWoody = Node.CreateFromAssetBundle("Shell/UI/GameScreenMsgWoody").AsWidget;
				}
				widget = cheerMessageTemplateWoody.Clone<Widget>();
			}
			var container = widget["Txt"];
			// Walks the children backwards so disposing the non-matching ones does not shift the
			// indices still to be visited.
			for (int i = container.Nodes.Count - 1; i >= 0; i--) {
				var node = container.Nodes[i].AsWidget;
				if (node.Id == message) {
					node.Visible = true;
					if (node.Markers.Count > 0) {
						int n;
						if (node.Markers.Count == 1) {
							n = 0;
						} else {
							int j;
							// With two markers the choice alternates with the last one played.
							// With more, drawing from one fewer value and shifting any draw at or
							// above the last index up by one skips that index. Example: 4 markers,
							// last 2, so draws 0, 1, 2 become 0, 1, 3. History is keyed by child
							// index, not by message id.
							if (lastCheerPlayed.TryGetValue(i, out j)) {
								if (node.Markers.Count == 2) {
									n = 1 - j;
								} else {
									n = Mathf.RandomInt(node.Markers.Count - 1);
									if (n >= j) {
										n++;
									}
								}
							} else {
								n = Mathf.RandomInt(node.Markers.Count);
							}
						}
						// The chosen marker is renamed to "Start" so the shared
						// `RunAnimation("Start")` call plays that variant.
						node.Markers[n].Id = "Start";
						node.RunAnimation("Start");
						lastCheerPlayed[i] = n;
					}
				} else {
					node.UnlinkAndDispose();
				}
			}

			if (message == "Victory6PlusMoves") {
				// ToList takes a snapshot so the nodes can be disposed while iterating.
				foreach (var helper in widget.DescendantsOf<Node>("HideForSingleAlien").ToList()) {
					helper.UnlinkAndDispose();
				}
			}

			// Covers the whole root on layer 10 and disposes itself when the Show animation ends.
			widget.PushToNode(Root);
			widget.Size = Root.Size;
			widget.Position = Vector2.Zero;
			widget.Pivot = Vector2.Zero;
			widget.Layer = 10;
			widget.RunAnimationAndDie("Show");
			return widget;
		}

		/// <summary>
		/// Counts all requested drops as pending up front, then spreads them across about one
		/// second (interval 1/amount) after a 0.3 s lead-in.
		/// </summary>
		IEnumerator<object> SpawnSoupDropsTask(int amount)
		{
			numSpawningSoupDrops += amount;
			yield return 0.3f;
			float interval = 1f / amount;
			while (amount > 0 && state != State.MovingToNextLongboardArea) {
				Cell cell = board.FindCellToSpawnSoupDrop();
				// Stops early when the board has no cell to receive a drop.
				if (cell == null) {
					break;
				}
				// Keeps the target cell from falling for at least 0.6 s while the drop flies in.
				cell.lockedFromFallingTimer = cell.lockedFromFallingTimer.Max(0.6f);
				Root.Tasks.Add(SpawnSoupDropTask(cell));
				yield return interval;
				amount--;
			}
			// Each started drop decrements the counter itself, so only the drops never started are
			// subtracted here, and the counter returns to its earlier value.
			numSpawningSoupDrops -= amount;
		}

		IEnumerator<object> SpawnSoupDropTask(Cell cell)
		{
			// Clones the flight animation and moves its end point onto the cell centre. The
			// position is divided by the container size, so the spline point is stored as a
			// fraction of its parent.
			Widget ani = Root["Messages"]["MarbleToSoup"].CloneInplace().AsWidget;
			SplinePoint spoint = ani.Find<SplinePoint>("EndPoint");
			Widget container = spoint.Parent.AsWidget;
			spoint.Position = boardContainer.CalcTransitionToSpaceOf(container) * board.CellCenter(cell.X, cell.Y) / container.Size;
			Marker markerGet = ani.Markers["Get"];
			// When the animation reaches "Get", the cell's item starts a bob at a random angle and
			// the board spawns the actual drop.
			markerGet.CustomAction += () => {
				if (cell.Item != null) {
					cell.Item.bobEffectAngle = Mathf.RandomFloat(0, 360);
					cell.Item.bobEffectTimer = board.BobEffectTime;
				}
				board.SpawnSoupDrop(cell);
			};
			ani.RunAnimation("Start");
			while (!ani.IsStopped) {
				// Moving to the next area cancels the flight: the pending count is released and
				// the clone is removed at once.
				if (state == State.MovingToNextLongboardArea) {
					numSpawningSoupDrops--;
					ani.Unlink();
					yield break;
				}
				yield return null;
			}
			numSpawningSoupDrops--;
			// After a normal finish the clone stays attached for 2 more seconds before it is
			// unlinked.
			yield return 2f;
			ani.Unlink();
		}

		/// <summary>
		/// The editor always allows exit. Otherwise exit is ignored outside Idle and
		/// TurnProcessing, and once all goals are reached.
		/// </summary>
		void BtnExitClick()
		{
			if (Toolbox.IsInEditor()) {
				WantExit();
				return;
			}
			if (state != State.Idle && state != State.TurnProcessing) {
				return;
			}
			if (IsAllGoalsReached()) {
				return;
			}
			var cityData = CityExtensions.Data(city, The.Progress);
			// Prohibit the exit from the first AndysRoom levels at first play.
			bool cityAllow = cityData.Levels.Count >= 2 || levelIdentity.City != City.AndysRoom || levelIdentity.Index > 2;
			if (!cityAllow) {
				return;
			}
			WantExit();
		}

		void WantExit()
		{
			// A level that has already ended ignores further exit requests.
			if (state == State.Aborted || state == State.Won || state == State.WonCascade || state == State.Lose) {
				return;
			}

			bool attempted = board.AtLeastOneTurnMade || kbRound > 1;
			// With `takeLifeOnExit` the prompt appears for timed levels or once a life is taken;
			// without it, the prompt appears once a turn was made or a later KB round started. Bot
			// tests never see the prompt, and any case that skips it aborts at once without a
			// loss.
			if ((takeLifeOnExit && (hasTimeLimit || lifeTaken) || !takeLifeOnExit && attempted) && !Bot.IsBotTestActive) {
				// show «done exit?» prompt
				inExitConfirmation = true;
				new Match.ExitConfirmation(lifeTaken, true, () => {
					// On confirm the abort counts as a loss exactly when a life was already taken,
					// and reaching zero lives logs an extra placement.
					AbortLevel(lifeTaken);
					if (lifeTaken) {
						if (The.Progress.Lives == 0) {
							Toolbox.LogCustomPlacement("lives_zero", Toolbox.CustomPlacementType.Default);
						}
					}
					inGameMenuControl.Hide();
					inExitConfirmation = false;
				}, () => {
					inGameMenuControl.Hide();
					inExitConfirmation = false;
				});
			} else {
				AbortLevel(false);
			}
		}

		void AbortLevel(bool lose = false)
		{
			// `state` is set before the event fires, so handlers already see Aborted and WantExit
			// ignores repeat requests.
			state = State.Aborted;
			LevelCompleted?.Invoke(this, new LevelCompleteArgs { IsLose = lose });
			Toolbox.LogCustomPlacement("level_quit", Toolbox.CustomPlacementType.Default);
		}


		void BonusPurchasedHandler(ChestBonus bonus)
		{
			PowerUpType type;
			// Only bonuses that map to a power-up type refresh a button count.
			if (ChestBonus.TryGetPowerUpType(bonus.Type, out type)) {
				var button = powerUpsController.FindButtonForPowerUp(type);
				if (button != null) {
					PowerUpsController.UpdatePowerUpCount(button, type);
				}
			}
		}

		protected override void OnOrientationChanged()
		{
			base.OnOrientationChanged();
			// Events are ignored until `OrientationChanged(true)` has run once.
			if (receiveOrientationEvents) {
				OrientationChanged(false);
			}
		}

		void OrientationChanged(bool onStart)
		{
			if (onStart) {
				receiveOrientationEvents = true;
			}
			// A zero-time update refreshes layout so the border markers are measured at their
			// current positions.
			Root.Update(0);
			boardPlaceholder.CenterOnParent();
			boardPlaceholder.Scale = Vector2.One;
			float top = topPanelNormal["TopBoardBorder"].CalcPositionInSpaceOf(boardPlaceholder.ParentWidget).Y;
			float topKB = topPanelKB["TopBoardBorder"].CalcPositionInSpaceOf(boardPlaceholder.ParentWidget).Y;
			float bottom = Root["BottomBoardBorder"].CalcPositionInSpaceOf(boardPlaceholder.ParentWidget).Y;
			float panelsMargin = 23.8f;
			float scale = 1.0f;
			float vertSpace = bottom - top;
			float vertNeed = boardPlaceholder.Height + panelsMargin * 2;
			// Scale is the smallest of 1 and the fit under each top panel. The KB panel gets 170
			// less height. Example: board 800 high gives a need of 847.6; 700 of space gives a
			// scale of about 0.826.
			scale = scale.Min(vertSpace / vertNeed);
			vertSpace = bottom - topKB;
			vertNeed -= 170; // kb panel height
			scale = scale.Min(vertSpace / vertNeed);
			boardPlaceholder.Scale = new Vector2(scale);
			float center = Info.IsKbLevel ? topKB : top;
			// Vertically the board is centred between the active top border and the bottom border.
			boardPlaceholder.Y = (center + bottom) / 2;

			float right = Root["RightBoardBorder"].CalcPositionInSpaceOf(boardPlaceholder.ParentWidget).X;
			float left = Root["LeftBoardBorder"].CalcPositionInSpaceOf(boardPlaceholder.ParentWidget).X;
			float halfNeed = (boardPlaceholder.Width / 2 + panelsMargin) * scale;
			// The board first slides left if it crosses the right border. If it then crosses the
			// left border, it is centred horizontally and shrunk to the width between the borders.
			var delta = (boardPlaceholder.Position.X + halfNeed) - right;
			if (delta > 0) {
				boardPlaceholder.Position -= new Vector2(delta, 0);
			}
			var overflow = left - (boardPlaceholder.Position.X - halfNeed);
			if (overflow > 0) {
				boardPlaceholder.X = (right + left) / 2;
				float rspace = right - left;
				var need = (boardPlaceholder.Width + panelsMargin * 2) * scale;
				if (need > rspace) {
					scale *= rspace / need;
					boardPlaceholder.Scale = new Vector2(scale);
				}
			}

			boardContainer.CenterOnParent();
			if (!dontCenterField) {
				// At start a longboard is centred on its last area, where the opening pan begins;
				// later it uses the current area. Regular boards use area 0.
				var index = board.IsLongboard ? onStart ? board.LongboardActiveAreas.Count - 1 : board.CurrentLongboardAreaIndex : 0;
				boardContainer.Position += board.CalcOffset(index) + board.GetLongboardAreaOffset(index);
			}
			if (deliverStoneGoal > 0 && !Bot.FrameSkipMode) {
				board.ShowCornerstoneTargets();
			}
			if (!Bot.FrameSkipMode) {
				board.UpdateCellGraphicsPositions();
			}
			board.InvalidateComboHighlightPos();
			cheatsPanel?.OrientationChanged();
			soup?.OrientationChanged();
			scoremeter.OnOrientationChanged();

			{
				// calc actual vertical margin for bottom panel
				var ball = Root["BallBack"];
				// Places the ball backdrop at the top edge of whichever bottom panel the level
				// type uses.
				var panel = (Info.IsKbLevel ? Root["ClipMaskBottom_KB"] : Root["ClipMaskBottom"]);
				var panelBoundaries = panel.CalcAABBInSpaceOf(ball.ParentWidget);
				ball.Y = panelBoundaries.Top;
			}
		}

		public Widget FindButtonForPowerUp(PowerUpType type) => powerUpsController.FindButtonForPowerUp(type);

		public Widget FindButtonForPowerUp(string id) => powerUpsController.FindButtonForPowerUp(id);

		/// <summary>
		/// Free power-ups skip spending, the count refresh, investment and session usage. The
		/// investment is the first pack's unit price, so a pack of 3 costing 30 registers 10.
		/// </summary>
		void TakeOnePowerUp(Widget button, PowerUpType type)
		{
			if (!powerUpsController.IsFree(type)) {
				PowerUps.Spend(type, Match.Statistics.Kontagent.Location.Match3);
				PowerUpsController.UpdatePowerUpCount(button, type);
				Director.RegisterInvestment(PowerUps.GetPackPrices(type)[0] / PowerUps.GetPackQuantities(type)[0]);
				SessionData.RegisterPowerUpUsage(type);
			}
			// The timestamp, the save and the per-level usage tally happen for free power-ups too.
			The.Progress.LastPowerUpUsingTimeStamp[type] = DateTime.Now;
			The.ApplicationData.Save();
			if (!LevelPlaySummary.BoosterTracker.ContainsKey(type)) {
				LevelPlaySummary.BoosterTracker[type] = 0;
			}
			LevelPlaySummary.BoosterTracker[type]++;
		}

		void ActivatePowerUp(PowerUpButton powerUpButton)
		{
			var type = powerUpButton.PowerUp;
			var button = powerUpButton.View;
			// With none left, and outside the free type, the button only offers a purchase, and
			// only in Idle, TurnProcessing or Tutorial.
			if (PowerUps.GetCount(type) == 0 && type != FreePowerUp) {
				if (state != State.Idle && state != State.TurnProcessing && state != State.Tutorial) {
					return;
				}
				button["PlusGroup"].RunAnimation("Start");
				PowerUps.ShowPacksPurchaseDialog(city, type, (quantity, price) => { });
				return;
			}
			// Each of the six blocks below handles one type. The clicked type toggles its board
			// mode while no booster is armed. Every other type, and the clicked one while a
			// booster is armed, has its mode disabled and its hint hidden.
			if (type == PowerUpType.Shovel && !IsInBoosterActivatedState) {
				if (board.TogglePowerUpMode(PowerUpType.Shovel)) {
					powerUpsController.SetActivated(powerUpButton);
					// The board calls this when the power-up is used. It is consumed only in Idle,
					// TurnProcessing or Tutorial, switching to TurnProcessing; the button and hint
					// reset in every state.
					board.PowerUpActivated = pos => {
						if (state == State.Idle || state == State.TurnProcessing || state == State.Tutorial) {
							state = State.TurnProcessing;
							TakeOnePowerUp(button, type);
						}
						powerUpsController.SetDefault(powerUpButton);
						HideSelectedBoosterInfo(PowerUpType.Shovel);
					};
					ShowSelectedBoosterInfo(powerUpButton);
				} else {
					HideSelectedBoosterInfo(PowerUpType.Shovel);
				}
			} else {
				board.DisablePowerUpMode(PowerUpType.Shovel);
				HideSelectedBoosterInfo(PowerUpType.Shovel);
			}
			if (type == PowerUpType.Waterfall && !IsInBoosterActivatedState) {
				if (board.TogglePowerUpMode(PowerUpType.Waterfall)) {
					powerUpsController.SetActivated(powerUpButton);
					board.PowerUpActivated = pos => {
						if (state == State.Idle || state == State.TurnProcessing || state == State.Tutorial) {
							state = State.TurnProcessing;
							TakeOnePowerUp(button, type);
							LifecycleTracker.Get(this).WaterfallActivated();
						}
						powerUpsController.SetDefault(powerUpButton);
						HideSelectedBoosterInfo(PowerUpType.Waterfall);
					};
					ShowSelectedBoosterInfo(powerUpButton);
				} else {
					HideSelectedBoosterInfo(PowerUpType.Waterfall);
				}
			} else {
				board.DisablePowerUpMode(PowerUpType.Waterfall);
				HideSelectedBoosterInfo(PowerUpType.Waterfall);
			}
			if (type == PowerUpType.Stripes && !IsInBoosterActivatedState) {
				if (board.TogglePowerUpMode(PowerUpType.Stripes)) {
					powerUpsController.SetActivated(powerUpButton);
					board.PowerUpActivated = pos => {
						if (state == State.Idle || state == State.TurnProcessing || state == State.Tutorial) {
							state = State.TurnProcessing;
							TakeOnePowerUp(button, type);
						}
						powerUpsController.SetDefault(powerUpButton);
						HideSelectedBoosterInfo(PowerUpType.Stripes);
					};
					ShowSelectedBoosterInfo(powerUpButton);
				} else {
					HideSelectedBoosterInfo(PowerUpType.Stripes);
				}
			} else {
				board.DisablePowerUpMode(PowerUpType.Stripes);
				HideSelectedBoosterInfo(PowerUpType.Stripes);
			}
			if (type == PowerUpType.Earthquake && !IsInBoosterActivatedState) {
				if (board.TogglePowerUpMode(PowerUpType.Earthquake)) {
					powerUpsController.SetActivated(powerUpButton);
					board.PowerUpActivated = pos => {
						if (state == State.Idle || state == State.TurnProcessing || state == State.Tutorial) {
							state = State.TurnProcessing;
							TakeOnePowerUp(button, type);
							boardPlaceholder.RunAnimation("Earthquake");
						}
						powerUpsController.SetDefault(powerUpButton);
						HideSelectedBoosterInfo(PowerUpType.Earthquake);
					};
					ShowSelectedBoosterInfo(powerUpButton);
				} else {
					HideSelectedBoosterInfo(PowerUpType.Earthquake);
				}
			} else {
				board.DisablePowerUpMode(PowerUpType.Earthquake);
				HideSelectedBoosterInfo(PowerUpType.Earthquake);
			}
			if (type == PowerUpType.Wind && !IsInBoosterActivatedState) {
				if (board.TogglePowerUpMode(PowerUpType.Wind)) {
					powerUpsController.SetActivated(powerUpButton);
					board.PowerUpActivated = pos => {
						if (state == State.Idle || state == State.TurnProcessing || state == State.Tutorial) {
							state = State.TurnProcessing;
							TakeOnePowerUp(button, type);
						}
						powerUpsController.SetDefault(powerUpButton);
						HideSelectedBoosterInfo(PowerUpType.Wind);
					};
					ShowSelectedBoosterInfo(powerUpButton);
				} else {
					HideSelectedBoosterInfo(PowerUpType.Wind);
				}
			} else {
				board.DisablePowerUpMode(PowerUpType.Wind);
				HideSelectedBoosterInfo(PowerUpType.Wind);
			}
			if (type == PowerUpType.Shuffle && !IsInBoosterActivatedState) {
				if (board.TogglePowerUpMode(PowerUpType.Shuffle)) {
					powerUpsController.SetActivated(powerUpButton);
					board.PowerUpActivated = pos => {
						if (state == State.Idle || state == State.TurnProcessing || state == State.Tutorial) {
							state = State.TurnProcessing;
							TakeOnePowerUp(button, type);
							// Shuffle applies its effect here, as soon as it is used.
							board.ShuffleTheBestWay();
						}
						powerUpsController.SetDefault(powerUpButton);
						HideSelectedBoosterInfo(PowerUpType.Shuffle);
					};
					ShowSelectedBoosterInfo(powerUpButton);
				} else {
					HideSelectedBoosterInfo(PowerUpType.Shuffle);
				}
			} else {
				board.DisablePowerUpMode(PowerUpType.Shuffle);
				HideSelectedBoosterInfo(PowerUpType.Shuffle);
			}
		}

		/// <summary>
		/// Stops any tagged hide task still running, then records each button's Enabled value in
		/// `uiState` so the hide can restore it.
		/// </summary>
		void ShowSelectedBoosterInfo(PowerUpButton powerUpButton)
		{
			Root.Tasks.StopByTag(handleBoosterInfoTaskTag);
			boosterSelectInfo.RunAnimation("Show");
			var hints = boosterSelectInfo["BoostersHints"];

			var availableButtons = Root.Descendants.OfType<Button>();
			var wasEnabled = availableButtons.ToDictionary(b => b, b => b.Enabled);
			uiState = new BeforePowerUpInfoOpeningUiState {Button = powerUpButton, WasEnabled = wasEnabled};

			// Layers are raised to 4 only from 0, so widgets that already sit on another layer
			// keep it.
			if (hints.Layer == 0) {
				hints.Layer = 4;
			}
			if (boardPlaceholder.Layer == 0) {
				boardPlaceholder.Layer = 4;
			}
			if (powerUpButton.View.Layer == 0) {
				powerUpButton.View.Layer = 4;
			}
			foreach (var b in availableButtons) {
				if (b != powerUpButton.Btn) {
					b.Enabled = false;
				}
			}

			// Name, description and hint animations are named after the power-up type.
			var s = powerUpButton.PowerUp.ToString();
			boosterSelectInfo["Name"].RunAnimation(s);
			boosterSelectInfo["Description"].RunAnimation(s);
			hints.RunAnimation(s);
			hints.ApplyAnimationImmediately();

			// A pending final power-up hint is used once: the hinted cell is highlighted if its
			// type matches, the highlight is cleared for a different button, and the pending value
			// is reset.
			if (powerUpsController.FinalPowerUp is PowerUpType finalPowerUp) {
				if (activeFinalPowerUpHint != null && activeFinalPowerUpHint.Type == powerUpButton.PowerUp) {
					board.FinalPowerUpHighlightPos = activeFinalPowerUpHint.CellPos;
				}
				if (powerUpButton.PowerUp != powerUpsController.FinalPowerUp) {
					board.FinalPowerUpHighlightPos = LogicBoard.InvalidCell;
				}
				powerUpsController.FinalPowerUp = null;
			}
		}

		void HideSelectedBoosterInfo(PowerUpType powerUp)
		{
			// Does nothing unless the shown panel belongs to this power-up. Clearing `uiState`
			// before starting the hide makes repeat calls no-ops.
			if (uiState == null || uiState.Value.Button.PowerUp != powerUp) {
				return;
			}
			var powerUpButton = uiState.Value.Button.View;
			foreach (var b in uiState.Value.WasEnabled) {
				if (b.Key != powerUpButton) {
					b.Key.Enabled = b.Value;
				}
			}
			uiState = null;
			Root.Tasks.Add(HideBoosterInfoTask(powerUpButton), handleBoosterInfoTaskTag);
			board.FinalPowerUpHighlightPos = LogicBoard.InvalidCell;
		}

		/// <summary>
		/// Hides the panel for whichever power-up is currently shown.
		/// </summary>
		void HideSelectedBoosterInfo()
		{
			if (uiState != null) {
				HideSelectedBoosterInfo(uiState.Value.Button.PowerUp);
			}
		}

		IEnumerator<object> HideBoosterInfoTask(Widget powerUpButton)
		{
			try {
				yield return boosterSelectInfo.RunAnimation("Hide");
			} finally {
				if (boardPlaceholder.Layer == 4) {
					boardPlaceholder.Layer = 0;
				}
				if (powerUpButton.Layer == 4) {
					powerUpButton.Layer = 0;
				}

				var hints = boosterSelectInfo["BoostersHints"];
				if (hints.Layer == 4) {
					hints.Layer = 0;
				}
			}
		}

		/// <summary>
		/// Sends one freeze effect to each cell whose item has a turn limit above 0, with starts
		/// staggered 0.5 s apart from 0.1 s (0.1, 0.6, 1.1, …). Each clone is disposed 3.5 s after
		/// it starts.
		/// </summary>
		bool RunBombFreezeEffect(Widget flySource)
		{
			int count = 0;
			var fxAnimation = board.BoardAnimsFrame["FreezeFXGroup"];
			float delayTime = 0.1f;
			foreach (var cellIndex in board.ValidCellPositions()) {
				var cell = board.GetCell(cellIndex);
				if (cell.Item?.turnLimit > 0) {
					var ani = fxAnimation.Clone() as Widget;
					Root["FlyingAnimations"].AddNode(ani);
					var spline = ani["Spline"];
					var pos = flySource.Parent as Widget;
					var start = pos.CalcTransitionToSpaceOf(ani) * flySource.Position;
					spline.Find<SplinePoint>("Start").Position = start / spline.Size;
					var end = boardContainer.CalcTransitionToSpaceOf(ani) * board.CellCenter(cellIndex);
					spline.Find<SplinePoint>("End").Position = end / spline.Size;
					Root.Tasks.Add(Toolbox.Timer(delayTime, () => {
						ani.RunAnimation(MarkerIds.Start);
						ani.Tasks.Add(Toolbox.Timer(3.5f, () => ani.UnlinkAndDispose()));
					}));

					count++;
					delayTime += 0.5f;
				}
			}
			// When any effect was launched the board is locked and the screen waits in
			// WaitingFreezerPowerUp; the result tells the caller whether that happened.
			if (count > 0) {
				board.Locked = true;
				state = State.WaitingFreezerPowerUp;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves the displayed value one step by the largest power of ten not above the gap. A gap
		/// of 1234 takes 1+2+3+4 = 10 calls, and a value at or past the target snaps to it.
		/// </summary>
		void AnimateScore(ref int displayValue, int targetValue)
		{
			if (displayValue >= targetValue) {
				displayValue = targetValue;
				return;
			}
			int difference = targetValue - displayValue;
			int[] pot = {1000000, 100000, 10000, 1000, 100, 10, 1 };
			for (int i = 0; i < pot.Length; i++) {
				if (difference >= pot[i]) {
					displayValue += pot[i];
					break;
				}
			}
		}

		/// <summary>
		/// True if any walker on any path still has pending steps, a free step, or is moving.
		/// </summary>
		bool HaveMovingWalkers()
		{
			foreach (var path in board.Paths) {
				foreach (var w in path.Walkers) {
					if (w.PendingSteps > 0 || w.HaveFreeStep || w.IsMoving) {
						return true;
					}
				}
			}
			return false;
		}
	}
}
