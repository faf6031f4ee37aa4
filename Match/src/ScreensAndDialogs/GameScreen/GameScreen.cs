/*
 * Holds the GameScreen coroutines for level-specific character scenes, Woody's pose animations,
 * the two-claw item swap and the choice of match-around handlers. The character tasks either run
 * once when a goal first reaches 1 or poll a goal every frame and play one scene per unit of
 * progress. While a scene plays they set the shared lockWinningAnimations flag and clear it once
 * the HUD character is back. UpdateWoodyTimers fills the idle timers that GetNewWoodyState reads,
 * and WoodyAnimationsTask turns those states into animations. ClawVisualUpdateTask creates the
 * claws array that SwapItemsByClawTask uses, so it has to run before any claw swap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		/// <summary>
		/// Board idle time, counted by UpdateWoodyTimers in the same units as its delta, after
		/// which an idle board turns Woody to Thinking.
		/// </summary>
		const float BOARD_IDLE_TRESHHOLD = 12.0f;

		#region BR Kind Boot Mission B

		/// <summary>
		/// Polls the hidden-object goal and plays one Dolly scene for each unit of progress not yet
		/// handled. Each scene is the first of wood, rock and sword whose object is collected and
		/// not yet played. If the goal jumps from 0 to 2 in one frame, two scenes play back to
		/// back. The HUD character is hidden once before them and shown again only when current
		/// catches up. If no object matches, the step still counts, with ani shown and hidden at
		/// once.
		/// </summary>
		IEnumerator<object> BR_KB2_Dolly_Task()
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Dolly");
			KBCharSlot hudCharacter = kbChars.Find(Character.Dolly);
			BoardGoal goal = Goals.Find(g => g.Type == GoalType.HiddenObject);
			int current = 0;
			bool playedWood = false, playedRock = false, playedSword = false;
			bool hudCharacterVisible = true;
			// The loop has no exit, so the task ends only when it is stopped from outside.
			while (true) {
				if (current < goal.GetCurrent(true, true)) {
					lockWinningAnimations = true;
					if (hudCharacterVisible) {
						yield return hudCharacter.Hide();
						hudCharacterVisible = false;
					}
					ani.Visible = true;
					if (!playedWood && board.HiddenObjects.Any(ho => ho.Kind == "dolly_wood" && ho.IsCollected)) {
						yield return ani.RunAnimation("StartWood");
						playedWood = true;
					} else if (!playedRock && board.HiddenObjects.Any(ho => ho.Kind == "dolly_rock" && ho.IsCollected)) {
						yield return ani.RunAnimation("StartRock");
						playedRock = true;
					} else if (!playedSword && board.HiddenObjects.Any(ho => ho.Kind == "dolly_sword" && ho.IsCollected)) {
						yield return ani.RunAnimation("StartSword");
						playedSword = true;
					}
					ani.Visible = false;
					current++;
					// Skips the frame wait so a second pending step starts right after the first.
					continue;
				}
				if (!hudCharacterVisible) {
					yield return hudCharacter.Show();
					hudCharacterVisible = true;
					lockWinningAnimations = false;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Plays Buzz's money-bag scene whenever the match-around goal rises. After each scene
		/// current jumps to the goal's latest value, so progress made during a scene adds no extra
		/// scenes. For example, if the goal goes 0→1 and reaches 3 during the scene, nothing more
		/// plays until it reaches 4.
		/// </summary>
		IEnumerator<object> GC_KB6_Buzz_Task()
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Buzz");
			(ani["ItemCatchGroup"]).ShowOnly("GrandCanyon_KB6_MoneyBag");
			KBCharSlot hudCharacter = kbChars.Find(Character.Buzz);
			BoardGoal goal = Goals.Find(g => g.Type == GoalType.MatchAround);
			// A missing Buzz slot or goal is logged and ends the task.
			if (hudCharacter == null || goal == null) {
				Logger.Write("ERROR: GC_KB6_Buzz_Task failed");
				yield break;
			}
			int current = 0;
			while (true) {
				if (current < goal.GetCurrent(true, true)) {
					lockWinningAnimations = true;
					yield return hudCharacter.Hide();
					ani.Visible = true;
					yield return ani.RunAnimation("Start");
					ani.Visible = false;
					yield return hudCharacter.Show();
					lockWinningAnimations = false;
					current = goal.GetCurrent(true, true);
				}
				yield return null;
			}
		}

		#endregion

		#region AB Kind Boot B
		/// <summary>
		/// Runs once: it waits until the match-around goal reaches 1 or a cheat win is forced, then
		/// puts Slinky in the right HUD slot and shows it.
		/// </summary>
		IEnumerator<object> AB_KB2_Slinky_Task()
		{
			BoardGoal goal = Goals.Find(g => g.Type == GoalType.MatchAround);
			KBCharSlot topChar = kbChars.Right;
			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 1 && !forceCheatWin);
			// wait for goal to complete
			lockWinningAnimations = true;
			topChar.CurrentCharacter = Character.Slinky;
			yield return topChar.Show();
			lockWinningAnimations = false;
		}

		IEnumerator<object> AB_KB3_Jessie_Task()
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Jessie");
			// The shovel animation on the flying prop starts before the wait, so it is already set
			// when the scene later plays.
			ani["FlyingStuff01"].RunAnimation("Shovel");
			KBCharSlot hudCharacter = kbChars.Find(Character.Jessie);
			BoardGoal goal = Goals.Find(g => g.Type == GoalType.HiddenObject);
			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 1 && !forceCheatWin);
			// wait for goal to complete
			lockWinningAnimations = true;
			yield return hudCharacter.Hide();
			ani.Visible = true;
			yield return ani.RunAnimation("Start");
			ani.Visible = false;
			yield return hudCharacter.Show();
			lockWinningAnimations = false;
		}

		/// <summary>
		/// Queues a Jessie scene for each Stick or Stone drop and plays them one after another.
		/// playingAnimsCount counts drops whose scene is still flying, queued or playing. The HUD
		/// character comes back only when the queue is empty and that count is zero. For example,
		/// with two sticks in flight, the first scene plays with the count at 2→1, and the HUD
		/// stays hidden until the second has played.
		/// </summary>
		IEnumerator<object> AB_KB4_Jessie_Task() // play jessie with every catapult
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Jessie");
			KBCharSlot hudCharacter = kbChars.Find(Character.Jessie);
			bool hudCharacterVisible = true;
			var pendingAnimations = new Queue<string>();
			int playingAnimsCount = 0;

			int itemsCollected = 0;
			OnCornerstoneDropped += (dropCapsule, flyAnim) => {
				if (dropCapsule.Id == "Stick" || dropCapsule.Id == "Stone") {
					string pendingAni = dropCapsule.Id;
					playingAnimsCount++;
					// The lock is set as soon as the drop happens, before its fly animation ends
					// and the scene is queued.
					lockWinningAnimations = true;
					flyAnim.AnimationStopped += () => {
						// The drop id, Stick or Stone, is later used as the animation name on
						// FlyingStuff01.
						pendingAnimations.Enqueue(pendingAni);
					};
				}
			};
			while (true) {
				// step 1: get character first and shows animations
				// Step 1': if multiple animations are pending, first check if character is hidden, if not hide the ani, if yes, start by next animation
				if (pendingAnimations.Count > 0) {
					ani["FlyingStuff01"].RunAnimation(pendingAnimations.Dequeue());
					if (hudCharacterVisible) {
						yield return hudCharacter.Hide();
						hudCharacterVisible = false;
					}
					ani.Visible = true;
					yield return ani.RunAnimation("Start");
					ani.Visible = false;
					playingAnimsCount--;
					itemsCollected++;
					continue;
				}
				// Step 2: if no animations are pending, check, if they are all done, and character needs to be restored
				if (!hudCharacterVisible && playingAnimsCount == 0) {
					yield return hudCharacter.Show();
					hudCharacterVisible = true;
					lockWinningAnimations = false;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Runs once when the drop goal reaches 1 or a cheat win is forced: it plays Wheezy's
		/// scene, then puts Wheezy in the right HUD slot.
		/// </summary>
		IEnumerator<object> AB_KB5_Wheezy_Task()
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Wheezy");
			BoardGoal goal = Goals.Find(g => g.Type == GoalType.Drop);
			KBCharSlot topChar = kbChars.Right;
			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 1 && !forceCheatWin);
			// wait for goal to complete
			lockWinningAnimations = true;
			ani.Visible = true;
			yield return ani.RunAnimation("GSAnim01");
			ani.Visible = false;
			topChar.CurrentCharacter = Character.Wheezy;
			yield return topChar.Show();
			lockWinningAnimations = false;
		}
		#endregion

		#region SS Kind Boot B

		IEnumerator<object> SS_KB2_Buzz_Task()
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Buzz");
			(ani["ItemCatchGroup"]).ShowOnly("SpaceStation_KB2_Code");
			KBCharSlot hudCharacter = kbChars.Find(Character.Buzz);
			// Only a drop goal with target 1 is used.
			BoardGoal goal = Goals.Find(g => g.Type == GoalType.Drop && g.Target == 1);
			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 1 && !forceCheatWin);
			lockWinningAnimations = true;
			yield return hudCharacter.Hide();
			ani.Visible = true;
			yield return ani.RunAnimation("Start");
			ani.Visible = false;
			yield return hudCharacter.Show();
			lockWinningAnimations = false;
		}

		/// <summary>
		/// Same catch-up loop as the Dolly task, but on the first goal of any type, with the
		/// animation named by its 1-based step.
		/// </summary>
		IEnumerator<object> SS_KB1_Rocky_Task()
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Rocky_Gibraltar");
			KBCharSlot hudCharacter = kbChars.Find(Character.Rocky_Gibraltar);
			BoardGoal goal = Goals[0];
			int current = 0;
			bool hudCharacterVisible = true;
			while (true) {
				if (current < goal.GetCurrent(true, true)) {
					lockWinningAnimations = true;
					if (hudCharacterVisible) {
						yield return hudCharacter.Hide();
						hudCharacterVisible = false;
					}
					ani.Visible = true;
					// When current is 0 this plays Stone_1, and the next step plays Stone_2.
					yield return ani.RunAnimation("Stone_" + (current + 1));
					ani.Visible = false;
					current++;
					continue;
				}
				if (!hudCharacterVisible) {
					yield return hudCharacter.Show();
					hudCharacterVisible = true;
					lockWinningAnimations = false;
				}
				yield return null;
			}
		}
		#endregion

		#region WOODY LOGIC

		#region WOODY POSE LOGIC
		/// <summary>
		/// In Idle, the idle timer grows. During TurnProcessing, the first 0.5 of a turn still
		/// counts as idle, and a longer turn zeroes the idle timer. Tutorial leaves both timers
		/// alone, and any other state zeroes both. For example, idle at 11.8 plus a 0.3 turn gives
		/// 12.1.
		/// </summary>
		private void UpdateWoodyTimers(float delta)
		{
			if (state == State.Idle) {
				boardIdleTimer += delta;
				boardInterruptedTimer = 0;
			} else if (state == State.TurnProcessing) {
				boardInterruptedTimer += delta;
				if (boardInterruptedTimer > 0.5f) {
					boardIdleTimer = 0;
				} else {
					boardIdleTimer += delta;
				}
			} else if (state != State.Tutorial) {
				boardIdleTimer = 0;
				boardInterruptedTimer = 0;
			}
		}

		/// <summary>
		/// Picks a state by priority: Victory on a win, then Fear when few turns are left on levels
		/// with more than 12 turns, then, in Idle, Thinking above the threshold or Normal above
		/// 0.5. Otherwise the current state is kept, and Unknown becomes Normal. After a long turn
		/// zeroes the timer, Thinking lasts until 0.5 of idle time has passed again.
		/// </summary>
		private WoodyState GetNewWoodyState()
		{
			if (state == State.Won || state == State.WonCascade) {
				return WoodyState.Victory;
			}
			if (TurnsLeft <= The.Config.WoodyReactsToLowMoves && turnLimit > 12) {
				return WoodyState.Fear;
			}
			if (state == State.Idle) {
				if (boardIdleTimer > BOARD_IDLE_TRESHHOLD) {
					return WoodyState.Thinking;
				}
				if (boardIdleTimer > 0.5f) {
					return WoodyState.Normal;
				}
			}
			if (currentWoodyState != WoodyState.Unknown) {
				return currentWoodyState;
			}
			return WoodyState.Normal;
		}

		/// <summary>
		/// Builds a new description table on each call, with start, end, idle-loop and idle-action
		/// animations and delay ranges. Victory has no idle actions or delays, so it only loops.
		/// </summary>
		private Dictionary<WoodyState, WoodyStateDesc> InitWoodyStates()
		{
			var woodyStates = new Dictionary<WoodyState, WoodyStateDesc> {
				{
					WoodyState.Normal,
					new WoodyStateDesc {
						IdleLoop = "Idle01",
						IdleActions = new [] { "IdleAni01", "IdleAni02", "IdleAni03" },
						IdleActionsDelayMin = 4.0f,
						IdleActionsDelayMax = 7.0f,
					}
				},
				{
					WoodyState.Thinking,
					new WoodyStateDesc {
						StartActions = new [] { "NoMovesStart" },
						EndActions = new [] { "NoMovesEnd" },
						IdleLoop = "NoMovesIdle",
						IdleActions = new [] { "NoMoves01" },
						IdleActionsDelayMin = 6.0f,
						IdleActionsDelayMax = 10.0f,
					}
				},
				{
					WoodyState.Fear,
					new WoodyStateDesc {
						StartActions = new [] { "AlarmedStart" },
						EndActions = new [] { "AlarmedStop" },
						IdleLoop = "AlarmedIdle",
						IdleActions = new [] { "Alarmed01", "Alarmed02" },
						IdleActionsDelayMin = 2.0f,
						IdleActionsDelayMax = 5.0f,
					}
				},
				{
					WoodyState.Victory,
					new WoodyStateDesc {
						StartActions = new [] { "Happy01" },
						IdleLoop = "Idle01",
					}
				},
			};
			// IdleAni01 needs the Hat unlocked and IdleAni02 needs the Star. With neither, Normal
			// has only IdleAni03. The description is a reference type, so changing d changes the
			// table.
			if (!PlaysetModel.IsUnlockedOnModel(PlaysetModel.FindItem("Hat"))) {
				var d = woodyStates[WoodyState.Normal];
				d.IdleActions = d.IdleActions.Where(a => a != "IdleAni01").ToArray();
			}
			if (!PlaysetModel.IsUnlockedOnModel(PlaysetModel.FindItem("Star"))) {
				var d = woodyStates[WoodyState.Normal];
				d.IdleActions = d.IdleActions.Where(a => a != "IdleAni02").ToArray();
			}
			return woodyStates;
		}

		/// <summary>
		/// After a 0.7 wait, plays the opening sequence: a Run transition plays only StartLevel08.
		/// Otherwise it plays StartLevel01, then a random pick from 02–04 (plus 05 with the Star),
		/// then 07 with the Hat or 06 without it. The task then loops forever. On a state change it
		/// plays the old state's end action and the new state's start action. Between changes it
		/// keeps the idle loop running and fires a random idle action after a random delay.
		/// </summary>
		IEnumerator<object> WoodyAnimationsTask()
		{
			yield return 0.7f;
			WoodyRoot.Visible = true;

			if (WoodyTransition == WoodyTransitionType.Run) {
				yield return PlayWoodyAction("StartLevel08");
			} else {
				yield return PlayWoodyAction("StartLevel01");
				var actions = new List<string> { "StartLevel02", "StartLevel03", "StartLevel04" };
				if (PlaysetModel.IsUnlockedOnModel(PlaysetModel.FindItem("Star"))) {
					actions.Add("StartLevel05");
				}
				// Keeps the same random start from playing twice in a row. If the name is not in
				// the list, Remove changes nothing.
				actions.Remove(lastWoodyStartAnimation);
				yield return PlayWoodyRandomAction(actions);
				// Reads back the name of the animation the random pick ran.
				lastWoodyStartAnimation = WoodyRoot.CurrentAnimation;
				if (PlaysetModel.IsUnlockedOnModel(PlaysetModel.FindItem("Hat"))) {
					yield return PlayWoodyAction("StartLevel07");
				} else {
					yield return PlayWoodyAction("StartLevel06");
				}
			}

			var woodyStates = InitWoodyStates();
			WoodyStateDesc stateDesc = null;
			// Unknown makes the first iteration see a change. Unknown has no entry in the table,
			// so no end action plays for it.
			currentWoodyState = WoodyState.Unknown;

			bool loopingIdle = false;
			float countdownBeforeIdleAction = 0;
			while (true) {
				WoodyState newState = GetNewWoodyState();
				if (newState != currentWoodyState) {
					if (woodyStates.ContainsKey(currentWoodyState)) {
						stateDesc = woodyStates[currentWoodyState];
						yield return PlayWoodyRandomAction(stateDesc.EndActions);
					}
					currentWoodyState = newState;
					stateDesc = woodyStates[currentWoodyState];
					yield return PlayWoodyRandomAction(stateDesc.StartActions);
					// Makes the following frames start the new state's idle loop after its start
					// action.
					loopingIdle = false;
				} else {
					if (!loopingIdle && !string.IsNullOrWhiteSpace(stateDesc.IdleLoop)) {
						WoodyRoot.RunAnimation(stateDesc.IdleLoop);
						loopingIdle = true;
						// A countdown is set only with idle actions and a valid range (min above
						// 0, max not below min). Otherwise it is 0 and no idle action ever fires,
						// as in Victory.
						if (stateDesc.IdleActions != null && stateDesc.IdleActions.Length > 0
							&& stateDesc.IdleActionsDelayMin > 0
							 && stateDesc.IdleActionsDelayMax >= stateDesc.IdleActionsDelayMin) {
							countdownBeforeIdleAction = Mathf.RandomFloat(
								stateDesc.IdleActionsDelayMin, stateDesc.IdleActionsDelayMax
							);
						} else {
							countdownBeforeIdleAction = 0;
						}
					}
					if (loopingIdle && countdownBeforeIdleAction > 0) {
						countdownBeforeIdleAction -= Task.Current.Delta;
						if (countdownBeforeIdleAction <= 0) {
							yield return PlayWoodyRandomAction(stateDesc.IdleActions);
							// Clearing this restarts the idle loop and draws a new delay on the
							// next frame.
							loopingIdle = false;
						}
					}
					yield return null;
				}
			}
		}

		/// <summary>
		/// Does nothing for null or empty lists. Otherwise it runs one animation, picked at random
		/// when there are several, waits one frame, then yields WoodyModel to the task system.
		/// </summary>
		IEnumerator<object> PlayWoodyRandomAction(IList<string> actions)
		{
			if (actions != null && actions.Count > 0) {
				if (actions.Count > 1) {
					WoodyRoot.RunAnimation(Toolbox.Random(actions));
				} else {
					WoodyRoot.RunAnimation(actions[0]);
				}
				yield return null;
				yield return WoodyModel;
			}
		}

		IEnumerator<object> PlayWoodyAction(string action)
		{
			WoodyRoot.RunAnimation(action);
			yield return null;
			yield return WoodyModel;
		}
		#endregion

		public void StopWoodyAnimations()
		{
			// Stops every Root task carrying the Woody tag.
			Root.Tasks.StopByTag(woodyAnimationsTaskTag);
		}

		#endregion

		#region CLAW LOGIC

		#region ItemSwapByClawControl

		/// <summary>
		/// Locks the board and marks both cells as held by the claw before the pausable task
		/// starts. The task unlocks the board, and its cell releases set the cells back to Idle.
		/// </summary>
		void SwapItemsByClaw(IntVector2 pos1, IntVector2 pos2)
		{
			board.Locked = true;
			board.GetCell(pos1).state = CellState.OccupiedByClaw;
			board.GetCell(pos2).state = CellState.OccupiedByClaw;
			pausable.Tasks.Add(SwapItemsByClawTask(pos1, pos2));
		}

		/// <summary>
		/// Swaps two cells' items with the two claws. The grab and carry times come from the Take
		/// and Release markers of the claw viewport. When both cells hold items and are close, the
		/// moves overlap: the second claw starts 0.3 later, one claw dips by 3 and the other rises
		/// by 7. Otherwise each claw moves flat and both start together.
		/// </summary>
		IEnumerator<object> SwapItemsByClawTask(IntVector2 pos1, IntVector2 pos2)
		{
			var animationId = claws[0].Root.FirstAnimation.Id;
			var cell1 = board.GetCell(pos1);
			var cell2 = board.GetCell(pos2);
			var bothItems = cell1.Item != null && cell2.Item != null;
			var playedVoice = false;
			yield return 0.15f;
			var vp = Root.Find<Viewport3D>("ClawAni");
			var takeTime = (float)vp.Markers["Take"].Time;
			var releaseTime = (float)vp.Markers["Release"].Time;
			// The distance is Euclidean, in cells. A neighbour (1), a diagonal (1.41) or a cell
			// two away (2) counts as close, while (2,2) at 2.83 or (3,0) counts as far.
			var farApart = ((Vector2)pos1 - (Vector2)pos2).Length > 2.5f;
			var separately = !bothItems || farApart;
			var numTasks = new Dictionary<IntVector2, int> { [pos1] = 0, [pos2] = 0 };
			Task t1 = null;
			Task t2 = null;
			// When the first claw moves one at a time, the second is silent. In the joint swap, or
			// when the first cell is empty, the second claw plays sounds.
			var playSecondSounds = true;
			if (cell1.Item != null) {
				t1 = pausable.Tasks.Add(ClawMoveTask(claws[0], cell1.Item, pos1, pos2, separately ? 0 : -3, true));
				playSecondSounds = false;
			}
			// The joint swap starts the second claw 0.3 s later; when moving one at a
			// time, the second is started right away.
			if (!separately) {
				yield return 0.3f;
				playSecondSounds = true;
			}
			if (cell2.Item != null) {
				t2 = pausable.Tasks.Add(ClawMoveTask(claws[1], cell2.Item, pos2, pos1, separately ? 0 : 7, playSecondSounds));
			}
			// The board unlocks only after both moves have finished, including their wait on the
			// claw animation.
			yield return Task.WaitWhile(() => (t1 != null && !t1.Completed) || (t2 != null && !t2.Completed));
			board.Locked = false;

			// Each cell counts the claw moves that use it; it leaves the claw's hold when the
			// last of them has dropped its item.
			void TakeCell(IntVector2 pos) => numTasks[pos]++;

			void ReleaseCell(IntVector2 pos)
			{
				// In a joint swap each cell is taken twice, once as source and once as target, so
				// it goes 2→1→0 and becomes Idle only after both drops.
				if (--numTasks[pos] == 0) {
					board.GetCell(pos).state = CellState.Idle;
				}
			}

			// The claw sways toward the side it moves to, most at mid-carry.
			float ClawRotation(float t, Vector2 moveOffset) => Mathf.Sin(t * Mathf.Pi) * 0.5f * Math.Sign(moveOffset.X);

			// Runs in phases: grab, wait takeTime, attach the item, carry over
			// releaseTime−takeTime, drop, wait 0.4, release cells, play the final sounds, then
			// wait for the animation and hide. The item's offset in the grabber bone is found by
			// turning its screen point into a ray. That ray meets the y=0 plane, and the hit point
			// is mapped by the bone's inverse transform.
			IEnumerator<object> ClawMoveTask(Claw claw, Item item, IntVector2 from, IntVector2 to, float addMoveHeight, bool playSounds)
			{
				var moveOffset = board.CellCenter(to) - board.CellCenter(from);
				var fromCell = board.GetCell(from);
				var toCell = board.GetCell(to);
				// Both cells are taken here and released when the drop completes, so every
				// cell handled at the start of a move is also handled when it finishes.
				TakeCell(from);
				TakeCell(to);
				claw.PosOnBoard = board.CellCenter(from);
				claw.Rotation = ClawRotation(0.0f, moveOffset);
				claw.Height = 0.0f;
				claw.Visible = true;
				claw.Root.RunAnimation("GrabFull", animationId);
				claw.ShadowInnerRoot.RunAnimation("GrabFull", null);
				if (playSounds) {
					The.SoundManager.PlaySound("ToyCraneChainRatchet1", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
				}
				yield return takeTime;
				if (playSounds) {
					The.SoundManager.PlaySound("ToyCraneClawLong", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
				}
				var itemToCraneSpaceOffsetTransform = boardContainer.LocalToWorldTransform;
				var itemRay = vp.ScreenPointToRay(
					itemToCraneSpaceOffsetTransform.TransformVector(item.position)
				);
				var clawPlane = new Plane(Vector3.UnitY, 0);
				var intersection = itemRay.Intersects(clawPlane);
				// When the ray misses the plane, a fixed fallback point is used.
				var itemPositionInCraneSpace =
					intersection.HasValue
						? itemRay.Position + itemRay.Direction * intersection.Value
						: new Vector3 { X = -6666, Y = -6666, Z = -6666 };
				claw.ItemPositionInClaw = claw.GrabberBone.GlobalTransform.CalcInverted().TransformVector(
					itemPositionInCraneSpace
				);
				claw.ClawItem = item;
				yield return null;
				item.bobEffectAngle = 90;
				item.bobEffectTimer = board.BobEffectTime;
				var stashed = false;
				// The source cell is cleared only if it still holds this item.
				if (fromCell.Item == item) {
					fromCell.Item = null;
					item.cell = null;
					if (item.kind == ItemKind.ItemCornerstoneKind) {
						// Counts cornerstones in transit per goal. The count rises on lift and
						// falls at drop only if this move raised it, so 0→1→0.
						board.StashedCornerstones[item.GoalId] = Toolbox.GetValueOrDefault(board.StashedCornerstones, item.GoalId) + 1;
						stashed = true;
					}
				}
				foreach (var t in Task.LinearMotion(releaseTime - takeTime, 0.0f, 1.0f)) {
					claw.PosOnBoard = board.CellCenter(from) + moveOffset * t;
					claw.Rotation = ClawRotation(t, moveOffset);
					// The cosine over −π..π maps t to a bump: 0 at t=0, the full addMoveHeight at
					// t=0.5 (−3 or 7), and 0 at t=1.
					claw.Height = (Mathf.Cos(t.Lerp(-(float)Math.PI, (float)Math.PI)) * 0.5f + 0.5f) * addMoveHeight;
					yield return null;
				}
				if (playSounds) {
					The.SoundManager.PlaySound("ToyCraneClaw", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
				}
				if (item.kind == ItemKind.ItemCornerstoneKind && stashed) {
					board.StashedCornerstones[item.GoalId] = Toolbox.GetValueOrDefault(board.StashedCornerstones, item.GoalId) - 1;
				}
				toCell.Item = item;
				item.position = board.CellCenter(to);
				claw.ClawItem = null;
				claw.Height = 0.0f;
				item.bobEffectAngle = 90;
				item.bobEffectTimer = board.BobEffectTime;
				yield return 0.4f;
				ReleaseCell(from);
				ReleaseCell(to);
				if (playSounds) {
					yield return 0.1f;
					The.SoundManager.PlaySound("ToyCraneChainRatchet2", default(string), 0.0f, 50, 1.0f, 0.5f, 1.0f, false);
					// playedVoice is shared by both claws, so the cheer plays at most once per
					// swap.
					if (!playedVoice) {
						playedVoice = true;
						The.SoundManager.PlayVoice("Cheering/3Aliens_theClaw", false, 2.0f, 0.0f, false, 1.0f, 0.0f, 1.0f);
					}
				}
				// Yielding the widget waits for the claw animation to finish before the claw
				// is hidden.
				yield return claw.Root;
				claw.Visible = false;
			}
		}

		#endregion

		/// <summary>
		/// Builds two claws from the scene model and its clone, with cloned shadows and item nodes.
		/// The Item placeholder is replaced by a Frame whose render event draws the carried item.
		/// Each frame it hides the whole root when no claw is visible. Otherwise it casts each
		/// visible claw's board point onto the y=0 plane, raises it by Height, puts the shadow on
		/// the ground and moves the item with the grabber bone.
		/// </summary>
		IEnumerator<object> ClawVisualUpdateTask()
		{
			var clawRoot = Root.Find<Frame>("ClawRoot");
			var vp = clawRoot.Find<Viewport3D>("ClawAni");
			var model = clawRoot.Find<Model3D>("Model3D");
			clawRoot.ClipByWidget = Info.IsKbLevel
				? Root["ClipMaskBottom_KB"]
				: Root["ClipMaskBottom"];

			claws = new Claw[2];
			claws[0] = new Claw { Root = model };
			claws[1] = new Claw { Root = WidgetExtensions.CloneInplace(model) as Model3D };

			claws[0].GrabberBone = claws[0].Root.Find<Node3D>("ROTATOR");
			claws[1].GrabberBone = claws[1].Root.Find<Node3D>("ROTATOR");

			claws[0].Shadow = clawRoot.Find<Node3D>("Shadow");
			claws[0].ShadowInnerRoot = claws[0].Shadow.Find<Widget>("Root");
			claws[1].Shadow = WidgetExtensions.CloneInplace(claws[0].Shadow) as Node3D;
			claws[1].ShadowInnerRoot = claws[1].Shadow.Find<Widget>("Root");

			var itemNode = clawRoot.Find<Node3D>("ItemNode");
			var itemPlaceholder = itemNode.FindNode("Item");
			var itemFrame = new Frame { Id = "Item", Pivot = Vector2.Zero };
			WidgetExtensions.InsertAfter(itemFrame, itemPlaceholder);
			itemPlaceholder.Unlink();
			// With a zero pivot, this puts the frame's origin at the parent's centre, where
			// RenderItemInClaw draws the item.
			itemFrame.Position = itemFrame.ParentWidget.Size * 0.5f;

			claws[0].Item = itemNode;
			claws[1].Item = WidgetExtensions.CloneInplace(itemNode) as Node3D;

			foreach (var claw in claws) {
				// Shadows sit on a lower layer than claws and items.
				claw.Shadow.Layer = 1;
				claw.Root.Layer = 2;
				claw.Item.Layer = 2;
				// Each loop pass has its own claw variable, so each frame draws its own claw's
				// item.
				claw.Item.Find<Frame>("Item").AddEventOnRendered(() => RenderItemInClaw(claw));
				claw.Item.Visible = false;
			}

			// update claws positions and their shadows

			while (true) {
				bool anyVisible = false;
				foreach (var claw in claws) {
					if (claw.Visible) {
						anyVisible = true;
						break;
					}
				}
				clawRoot.Visible = anyVisible;

				if (anyVisible) {
					Plane xzPlane = new Plane(Vector3.UnitY, 0);

					foreach (var claw in claws) {
						claw.Root.Visible = claw.Visible;
						if (claw.Visible) {
							var ray = vp.ScreenPointToRay(boardContainer.LocalToWorldTransform.TransformVector(claw.PosOnBoard));

							float? intersectDistance = ray.Intersects(xzPlane);
							// If the ray misses the plane, the claw keeps its last position.
							if (intersectDistance != null) {
								claw.Root.Position = ray.Position + ray.Direction * (float) intersectDistance
								 + Vector3.UnitY * claw.Height;
							}
							Vector3 shadowPos = claw.Root.Position;
							shadowPos.Y = 0;
							claw.Shadow.Position = shadowPos;

							if (claw.ClawItem != null) {
								claw.Item.Position = claw.GrabberBone.GlobalTransform.TransformVector(claw.ItemPositionInClaw);
								claw.Item.Visible = true;
							} else {
								claw.Item.Visible = false;
							}
						}
					}
				}
				yield return null;
			}
		}

		/// <summary>
		/// Draws the carried item at the frame origin by zeroing its position and its bonus
		/// widget's position for one draw, with the board colour dimmed (more for a flash bomb). It
		/// then restores all three values, so the board's own drawing and state are left unchanged.
		/// </summary>
		void RenderItemInClaw(Claw claw)
		{
			if (claw.ClawItem != null) {
				var item = claw.ClawItem;
				Vector2 oldItemPosition = item.position;
				item.position = Vector2.Zero;
				Vector2 oldItemBonusPosition = Vector2.Zero;
				if (item.bonusWidget != null) {
					oldItemBonusPosition = item.bonusWidget.Position;
					item.bonusWidget.Position = Vector2.Zero;
				}

				Color4 oldBoardColor = board.globalColor;
				if (item.kind == ItemKind.ItemFlashBombKind) {
					board.globalColor = new Color4(185, 185, 185, 255);
				} else {
					board.globalColor = new Color4(205, 205, 205, 255);
				}
				board.DrawItem(item);

				board.globalColor = oldBoardColor;
				item.position = oldItemPosition;
				if (item.bonusWidget != null) {
					item.bonusWidget.Position = oldItemBonusPosition;
				}
			}
		}
		#endregion

		#region MATCH_AROUND_LOGIC_NEW
		/// <summary>
		/// On certain KB levels, chosen by city, KB index and match-around ids, a scripted task
		/// replaces the default handling. Otherwise the default completion handler is subscribed
		/// and every match-around is initialised. The Drawings check stands on its own, so its task
		/// can run alongside the default handlers.
		/// </summary>
		void InitMatchArounds()
		{
			// True only on KB levels whose identity has a KbIndex equal to id.
			bool IsKB(int id) => Info.IsKbLevel && levelIdentity != null && levelIdentity.KbIndex.HasValue && levelIdentity.KbIndex.Value == id;
			if (city == City.AndysRoom && IsKB(2) && board.MatchArounds.Any(ma => ma.Id.StartsWith("Socks"))) {
				Root.Tasks.Add(AndysRoom_RexKB3Task()).Advance(0);
			} else if (city == City.AndysRoom && IsKB(1) && board.MatchArounds.Any(ma => ma.Id == "Caps")) {
				Root.Tasks.Add(AndysRoom_SlinkyKB2Task(3, "Caps0")).Advance(0);
			} else if (city == City.BonniesRoom && IsKB(2) && board.MatchArounds.Any(ma => ma.Id.StartsWith("Lamp"))) {
				Root.Tasks.Add(BonniesRoom_RexKB3Task()).Advance(0);
			} else if (city == City.BonniesRoom && IsKB(3) && board.MatchArounds.Any(ma => ma.Id == "Puzzle")) {
				Root.Tasks.Add(AndysRoom_SlinkyKB2Task(4, "Puzzle_Piece_")).Advance(0);
			} else {
				board.MatchAroundCompleted += DefaultMatchAroundCompleted;
				foreach (var ma in board.MatchArounds) {
					DefaultMatchAroundInit(ma);
				}
			}
			if (city == City.AndysRoom && IsKB(3) && board.MatchArounds.Any(ma => ma.Id == "Drawings")) {
				Root.Tasks.Add(AndysRoom_DrawingsKB4Task()).Advance(0);
			}
		}
		#endregion
	}
}
