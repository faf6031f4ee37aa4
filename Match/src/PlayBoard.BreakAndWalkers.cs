/*
 * Applies damage to board cells and moves the walkers that travel along paths. BreakCellHelper
 * resolves one hit on a cell. It peels its layers in a fixed order, adds up the score and passes
 * the hit on to neighbours through BreakNearby. HitWalker adds pending steps to a walker, and
 * UpdateWalkers spends them each frame through TryMoveWalker. A blocked step breaks the cell ahead
 * through BreakCellInFrontOfWalker. AutoBreakInDirection schedules timed line-bonus hits and sizes
 * their projectile, and TraceExplosion tests whether walls cut the line between two cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;
using Match.Testing;

namespace Match
{
	public partial class PlayBoard : Board
	{
		/// <summary>
		/// Resolves one hit on (x, y) and returns the score it earned. The order is: desert; then
		/// armour or sand on a soft break; then chains and, for bonus hits, the remaining blocker;
		/// then the walker hit and ice; then Shovel wall breaks and spreading to neighbours on
		/// non-bonus hits; then the Waterfall wall below and the deep desert refresh.
		/// </summary>
		private int BreakCellHelper(int x, int y, bool bonus, DamageReason damageReason, BreakType attribute = BreakType.Default)
		{
			bool strong = attribute == BreakType.Waterfall;
			bool bigStrike = attribute == BreakType.Shovel;
			int score = 0;
			Cell cell = cells[x, y];
			bool blockedByDeepDesert = cell.blocked == CellBlocker.DeepDesert;
			bool blockedByDesert = cell.blocked == CellBlocker.Desert;
			// When true, the wall breaking and neighbour spreading further down are skipped for
			// this call.
			bool desertClearedByThisBreak = cell.DesertClearedTick == tick - 1;
			bool hasLock = cell.blocked == CellBlocker.Lock;
			if (blockedByDesert)
			{
				cell.blocked = CellBlocker.None;
				desertPieceDestroyed = true;
				playSandSound = true;
			}
			// The !blockedByDesert term is needed because clearing desert above has already set
			// blocked to None. A hit that removes desert therefore never also strips armour or
			// sand.
			bool isSoftBreak = !(cell.IsSticker || cell.IsItemFrozen || cell.IsMatchAround || cell.IsWaffle) && cell.blocked == CellBlocker.None && !blockedByDesert && !damageReason.IsBonusManualActivation();

			if (cell.armour > 0 && isSoftBreak)
			{
				// The break at the end means one armour layer is removed per call. With armour 2,
				// the first hit adds HitArmourScore and the second adds DestroyArmourScore.
				while (cell.armour > 0)
				{
					bool isUFOBreak = damageReason.ToString() == "Shovel" && (cell.Item == null || cell.Item.kind != ItemKind.ItemCornerstoneKind);
					// In FrameSkipMode only the effect is skipped; armour, score and sound flags
					// still change.
					if(!Bot.FrameSkipMode)
					{ 
						Widget bubblesBurst = CreateEffect(isUFOBreak ? "BubblesBurst_UFO" : cell.armour > 1 ? "BubblesBurst2" : "BubblesBurst", BoardLayer.BubbleBurst);
						bubblesBurst.Position = CellCenter(x, y);
						if (isUFOBreak)
							bubblesBurst.RunAnimationAndDie(cell.armour > 1 ? "Tile_Level_2" : "Tile_Level_1");
						else
							bubblesBurst.RunAnimationAndDie("Start");
					}
					playBubbleSounds = true;
					cell.armour--;
					if (cell.armour == 0)
						score += The.Config.DestroyArmourScore;
					else
						score += The.Config.HitArmourScore;
					break;
				}
			}
			else if (cell.sand && isSoftBreak)
			{
				cell.sand = false;
				CreateSandEffect(x, y).RunAnimationAndDie("Start");
				sandPieceDestroyed = true;
				playSandSound = true;
			}
			// A Lock blocker keeps chains and the bonus blocker damage below from running at all.
			if ((!blockedByDeepDesert || bigStrike) && !hasLock)	// БИГ СТРАЙК ИГНОРИРУЕТ ГЛУБОКИЕ БАРХАНЫ!!!
			{
				// Each pass strips one chain level: DoubleChain becomes Chain, and Chain becomes
				// None. A normal hit stops after one level, so a double chain needs two hits,
				// while a Shovel keeps looping until IsChained is false.
				while (cell.IsChained)
				{
					bool removeChain2 = false;
					if (cell.blocked == CellBlocker.DoubleChain) {
						removeChain2 = true;
						cell.blocked = CellBlocker.Chain;
					} else
						cell.blocked = CellBlocker.None;
					score += The.Config.DestroyIceScore;
					playChainBreakSound = true;
					if (cell.Item != null && cell.Item.kind == ItemKind.ItemBlockerBombKind)
						DestroyBlockerBombChain(cell.Item, removeChain2);
					else
					{
						bool applied = false;
						// If this cell already has a chain animation, it is advanced by 0.01 and
						// detached so it can be reused, and applied stops its Chain2Ani child from
						// being unlinked again. If that update ended the animation, its stop
						// handler cleared the field and the loop moves to the next level without
						// animating.
						if (cell.chainBreakAni == null)
						{
							cell.chainBreakAni = chainBreakAniTemplate.Clone<Widget>();
							cell.chainBreakAni.Position = CellCenter(x, y);
							cell.chainBreakAni.Scale = CellSize / ItemRotationSpringAcceleration;
						}
						else
						{
							cell.chainBreakAni.Update(0.01f);
							applied = true;
							if (cell.chainBreakAni == null)
								continue;
							foreach (var d in cell.chainBreakAni.Descendants)
							{
								// Descendant layers are reset before the widget is re-parented and
								// given a new layer below.
								d.Layer = 0;
							}

							cell.chainBreakAni.Unlink();
						}
						// A double chain plays Chain2 on widgets with Chain2Ani above the chain
						// layer. A single chain plays Chain1 on widgets when Locked, otherwise on
						// overlays.
						if (removeChain2) {
							widgets.PushNode (cell.chainBreakAni);
							cell.chainBreakAni.Layer = (int)BoardLayer.Chains;
							cell.chainBreakAni ["Chain2Ani"].Layer = (int)BoardLayer.Chains2;
							cell.chainBreakAni.RunAnimation ("Chain2");
						} else {
							if (!applied)
								cell.chainBreakAni["Chain2Ani"].Unlink();
							if (Locked)
							{
								widgets.PushNode(cell.chainBreakAni);
								cell.chainBreakAni.Layer = (int)BoardLayer.Chains2;
							}
							else
							{
								overlays.PushNode(cell.chainBreakAni);
								cell.chainBreakAni.Layer = (int)BoardLayer.BubbleBurst;
							}
							cell.chainBreakAni.RunAnimation("Chain1");
						}
						// The handler clears cell.chainBreakAni only if it still points to this
						// animation. A newer animation started for the same cell is therefore
						// kept, while this widget is unlinked in either case.
						var captured_cell = cell;
						var captured_ani = captured_cell.chainBreakAni;
						captured_cell.chainBreakAni.AnimationStopped += () =>
							{
								if (captured_cell.chainBreakAni == captured_ani)
									captured_cell.chainBreakAni = null;
								captured_ani.Unlink();
							};
						cell.chainBreakAni.AnimationSpeed = Mathf.RandomFloat(0.9f, 1.1f);
					}
					if(!bigStrike)
						break;
				}
				// Only bonus hits go on to damage whatever blocker is left after the chains.
				if (bonus && cell.blocked != CellBlocker.None)
				{
					if (cell.IsMatchAround)
					{
						if (cell.blocked > CellBlocker.None)
							GetMatchAround(x, y).Hit(this, damageReason, false);
					}
					else
					{
						bool strongStrike = false;
						if (attribute == BreakType.Shovel)
							strongStrike = true;
						AnimateBlockedDestroy(x, y, strongStrike);
						var previousBlockage = cell.blocked;
						if (cell.IsObstacle)
						{
							// Each hit lowers the wall one level, and a Shovel or a Wall1 clears
							// it. Score is given only on the clearing hit: if previousBlockage
							// casts to 4 and HitWallScore is 10, that hit scores 30.
							cell.blocked = !strongStrike && cell.blocked > CellBlocker.Wall1 ? cell.blocked - 1 : CellBlocker.None;
							score += cell.blocked == CellBlocker.None ? The.Config.HitWallScore * ((int)previousBlockage - 1) : 0;
							if (cell.blocked == CellBlocker.None && !cell.IsWaffle)
								RemovedObstacleCount++;
						}
						else if (cell.IsGalantine)
						{
							cell.blocked = !strongStrike && cell.blocked > CellBlocker.Galantine1 ? cell.blocked - 1 : CellBlocker.None;
							// Scoring counts levels above Galantine1, so clearing from Galantine1
							// scores 0. A Shovel clearing from two levels above it scores 2 ×
							// HitWallScore.
							score += cell.blocked == CellBlocker.None ? The.Config.HitWallScore * ((int)previousBlockage - (int)CellBlocker.Galantine1) : 0;
						}
						else if (cell.IsGalantineEgg)
						{
							cell.blocked = !strongStrike && cell.blocked > CellBlocker.Egg1 ? cell.blocked - 1 : CellBlocker.None;
							score += cell.blocked == CellBlocker.None ? The.Config.HitWallScore * ((int)previousBlockage - (int)CellBlocker.Egg1) : 0;
							if (cell.blocked == CellBlocker.None)
							{
								// The freed cell is held from falling for at least 0.5, keeping
								// any longer timer already set.
								cell.lockedFromFallingTimer = Math.Max(cell.lockedFromFallingTimer, 0.5f);
								// Berry score, RemovedEggs and the collect animation happen only
								// while an EggCollected handler is attached.
								if (EggCollected != null)
								{
									playRaspberrySound = true;
									AddScore(new IntVector2(x, y), The.Config.BerryScore, 0, ItemKind.None, CellScoreType.Cell);
									RemovedEggs++;
									AddEggCollectedAnimation(EggCollected(CellCenter(x, y)));
								}
							}
						}
						else if (cell.IsSticker)
						{
							cell.blocked = !strongStrike && cell.blocked > CellBlocker.Sticker1 ? cell.blocked - 1 : CellBlocker.None;
							// Every hit on a sticker resets regenerateCount to 2.
							cell.regenerateCount = 2;
						}
						else if (cell.IsWaffle)
						{
							if (!cell.IsWaffleFull && cell.waffle != null)
								score += HitWaffle(cell);
						}
					}
				}
			}
			// This runs whether or not the lock or deep desert check above let the hit through.
			if (cell.blocked == CellBlocker.Walker)
				HitWalker(new IntVector2(x, y), damageReason, true);
			// Ice always adds DestroyIceScore. A Shovel clears it, a bonus lowers it one level,
			// and a plain hit animates, lowers it and returns at once, which skips wall breaks and
			// neighbour spreading. The finally block still counts RemovedIceCount on that early
			// return.
			if (cell.IsIce)
			{
				score += The.Config.DestroyIceScore;
				try
				{
					if (bigStrike) {
						cell.blocked = CellBlocker.None;
					}
					else if (bonus) {
						cell.blocked = cell.blocked > CellBlocker.Sand1 ? cell.blocked - 1 : CellBlocker.None;
					}
					else {
						AnimateBlockedDestroy (x, y);
					cell.blocked = cell.blocked > CellBlocker.Sand1 ? cell.blocked - 1 : CellBlocker.None;
					return score;
					}
				}
				finally
				{
					if (cell.blocked == CellBlocker.None)
						RemovedIceCount++;
				}
			}
			// A Shovel breaks the walls on all four sides of the cell.
			if (bigStrike && !desertClearedByThisBreak)
			{
				BreakWallOnLeft(x, y, ref score);
				BreakWallOnRight(x, y, ref score);
				BreakWallAbove(x, y, ref score);
				BreakWallBelow(x, y, ref score);
			}
			// Because || short-circuits, a neighbour that is already in match processing is hit
			// without breaking the wall between. Otherwise the neighbour is hit only if breaking
			// that wall returns true. MatchTwoAreaBombs turns off seeing through walls.
			if (!bonus && !desertClearedByThisBreak)
			{
				bool allowSeeingThroughWalls = attribute != BreakType.MatchTwoAreaBombs;
				if (IsMatchProcessing(x - 1, y) || BreakWallOnLeft(x, y, ref score))
					BreakNearby(x - 1, y, damageReason, allowSeeingThroughWalls, false, true);
				if (IsMatchProcessing(x + 1, y) || BreakWallOnRight(x, y, ref score))
					BreakNearby(x + 1, y, damageReason, allowSeeingThroughWalls, false, true);
				if (IsMatchProcessing(x, y - 1) || BreakWallAbove(x, y, ref score))
					BreakNearby(x, y - 1, damageReason, allowSeeingThroughWalls, false, true);
				if (IsMatchProcessing(x, y + 1) || BreakWallBelow(x, y, ref score))
					BreakNearby(x, y + 1, damageReason, allowSeeingThroughWalls, false, true);
			}
			if (attribute == BreakType.Waterfall)
				BreakWallBelow(x, y, ref score);
			// Deep deserts are rebuilt only when this hit actually removed a DeepDesert blocker.
			if (blockedByDeepDesert && cell.blocked != CellBlocker.DeepDesert)
				InitDeepDeserts();
			return score;
		}

		/// <summary>
		/// Places the sand effect 0.05625 cell heights below the cell centre and scales it to 1.225
		/// cells. Its Hide_Sand child is moved onto the sand layer.
		/// </summary>
		private Widget CreateSandEffect(int x, int y)
		{
			Widget sand = CreateEffect("SandTileDisappearance", BoardLayer.SandDisappearFx1);
			sand.Position = CellCenter(x, y) + new Vector2(0.0f, 0.05625f) * CellSize;
			sand.Scale = (CellSize / sand.Size) * new Vector2(1.225f);
			(sand["Hide_Sand"]).Layer = (int)BoardLayer.Sand;
			return sand;
		}

		/// <summary>
		/// Gives a walker that has not arrived one more pending step and cancels its free step. Any
		/// reason whose text starts with "Match: " marks the walker as hit by a match.
		/// </summary>
		private void HitWalker(IntVector2 pos, DamageReason reason, bool fromBonus = false)
		{
			var walker = FindWalker(pos);
			if (walker != null && !walker.HasArrived)
			{
				walker.HaveFreeStep = false;
				walker.PendingSteps++;
				walker.Graphic.RunAnimation("Hit");
				if (reason.ToString().StartsWith("Match: "))
					walker.WasEverHitByMatch = true;
				// During a normal turn, if this is the last walker, walkers are the only goal left
				// and it surely has enough steps, parallel moves are switched off for the rest of
				// the turn.
				if (processingTurn && !specialTurnForWalkers && !DisableParallelMovesForThisTurn
					&& IsSingleWalkerLeft(walker)
					&& CanGuaranteeWalkerHasEnoughHitsToReachTarget(walker))
				{
					DisableParallelMovesForThisTurn = true;
				}
			}
		}

		/// <summary>
		/// Paths with a null Walkers list are skipped. Any other path must hold exactly this walker
		/// alone, so an empty list or another walker gives false. If the IsSingleGoalLeft delegate
		/// is set, it must also report walkers as the only goal left.
		/// </summary>
		private bool IsSingleWalkerLeft(Walker walker)
		{
			bool metWalker = false;
			foreach (var p in Paths)
			{
				if (p.Walkers != null)
				{
					if (p.Walkers.Count == 1 && p.Walkers[0] == walker)
						metWalker = true;
					else
						return false;
				}
			}
			if (IsSingleGoalLeft != null && !IsSingleGoalLeft(GoalType.Walker))
				return false;
			return metWalker;
		}

		private bool CanGuaranteeWalkerHasEnoughHitsToReachTarget(Walker walker)
		{
			// For example, StepsLeft 3 with PendingSteps 2 gives false without scanning the path.
			if (walker.PendingSteps < walker.StepsLeft)
				return false;	// Not enough PendingSteps for reaching target.
			return WalkerPathIsClear(walker);
		}

		/// <summary>
		/// Scans the path cells after CurrentOffset up to its end. Any blocker, longboard lock,
		/// cornerstone or blocker bomb means not clear, and a walker already at the last cell gets
		/// true.
		/// </summary>
		public bool WalkerPathIsClear(Walker walker)
		{
			for (int offset = walker.CurrentOffset + 1; offset < walker.Parent.Cells.Count; offset++) {
				var cell = GetCell(walker.Parent.Cells[offset]);
				if (cell.blocked != CellBlocker.None || cell.isLockedByLongboard)
					return false;
				if (cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind)
					return false;
				if (cell.Item != null && cell.Item.kind == ItemKind.ItemBlockerBombKind)
					return false;
			}
			return true;
		}

		/// <summary>
		/// GetCell(0) and GetCell(1) are the walker's current and next cells. The next cell is hit
		/// if it is in match processing or if the wall between them breaks.
		/// </summary>
		private void BreakCellInFrontOfWalker(Walker walker, DamageReason reason)
		{
			int score = 0;
			var start = walker.GetCell(0);
			var end = walker.GetCell(1);
			if (IsMatchProcessing(end.X, end.Y) || BreakWallOnDirection(start.X, start.Y, end - start, ref score))
				BreakNearby(end.X, end.Y, reason, true, true, false);
			var cell = GetCell(end);
			if (cell.Item == null)
				cell.LockFromFalling(0.7f); // Sync with WalkerPunchAnimation and hit speed value.
		}

		/// <summary>
		/// Pending leaves the walker's steps unspent for a later retry, while Blocked and Success
		/// both use up a step.
		/// </summary>
		private enum WalkerMoveAttemptResult
		{
			Success,
			Blocked,
			Pending
		}

		/// <summary>
		/// The checks run in this order: hard blocks (wall, longboard, big drop, tornado), then a
		/// walker ahead that still has steps (Pending), then a dying waffle (Pending), then any
		/// other blocker (Blocked), then moving or busy cells (Pending). On success the walker's
		/// blocker moves to toCell, and any item there swaps back into fromCell, animated as
		/// SwappingWithWalker.
		/// </summary>
		private WalkerMoveAttemptResult TryMoveWalker(Walker walker)
		{
			if (processingTurn && !specialTurnForWalkers && !Bot.MadeTestTurn)
				return WalkerMoveAttemptResult.Pending;	// During turn processing let's wait for next turn for time being.
			if (walker.HasArrived)
				throw new InvalidOperationException();
			var start = walker.GetCell(0);
			var end = walker.GetCell(1);
			var fromCell = GetCell(start);
			var toCell = GetCell(end);
			if ( IsWallOnDirection(start, end - start) || toCell.isLockedByLongboard || IsBigDrop(toCell) || toCell.blockedByTornado != 0)
				return WalkerMoveAttemptResult.Blocked;
			if (toCell.blocked == CellBlocker.Walker)
			{
				// Check if we're stepping into walker who didn't make step in the moment.
				var walkerWhoIsInTheWay = FindWalker(end);
				if (walkerWhoIsInTheWay != null)
				{
					if (walkerWhoIsInTheWay.PendingSteps > 0 || walkerWhoIsInTheWay.HaveFreeStep)
						return WalkerMoveAttemptResult.Pending;
				}
			}
			if (toCell.IsWaffle && toCell.DyingWaffle)
				return WalkerMoveAttemptResult.Pending;
			if (toCell.blocked != CellBlocker.None)
				return WalkerMoveAttemptResult.Blocked;
			// && binds tighter than ||, so the last test applies only when toCell has an item that
			// is not idle or still has a widget.
			if (toCell.state == CellState.SwappingForward || toCell.state == CellState.SwappingBackward || toCell.state == CellState.OccupiedByClaw || toCell.state == CellState.SwappingWithWalker || toCell.Item != null && (toCell.state != CellState.Idle || toCell.Item.widget != null))
				return WalkerMoveAttemptResult.Pending;
			if (toCell.lockedFromFallingTimer > 0.0f && toCell.DyingMatchAround)
				return WalkerMoveAttemptResult.Pending;
			// A move outside a turn opens a special walker turn with parallel moves switched off.
			if (!processingTurn)
			{
				BeginTurn(true);
				specialTurnForWalkers = true;
				DisableParallelMovesForThisTurn = true;
			}
			fromCell.lockedFromFallingTimer = 0.3f;
			fromCell.state = CellState.Idle;
			toCell.state = CellState.Idle;
			fromCell.blocked = CellBlocker.None;
			toCell.blocked = CellBlocker.Walker;
			if (toCell.Item != null)
			{
				fromCell.Item = toCell.Item;
				toCell.Item = null;
				fromCell.state = CellState.SwappingWithWalker;
				fromCell.timer = 0.0f;
				fromCell.direction = end - start;
			}
			// MoveFrac 1 starts the slide, and UpdateWalkers counts it down to 0.
			walker.CurrentOffset++;
			walker.MoveFrac = 1.0f;
			return WalkerMoveAttemptResult.Success;
		}

		/// <summary>
		/// Runs each frame. It slides moving walkers, spends steps, updates facing and charge
		/// effects, removes walkers that have arrived, and retires at most one empty path per call.
		/// </summary>
		private void UpdateWalkers(float delta)
		{
			List<Walker> enterWalkers = null;
			foreach (var path in Paths)
			{
				foreach (var walker in path.Walkers)
				{
					float MoveFracDelta = 0;
					bool needUpdateGraphicPosition = false;
					bool stopMoving = false;
					if (walker.IsMoving)
					{
						float MoveFrac = walker.MoveFrac;
						float movespeed = 3.5f;
						// The speed rises from 1.0 at MoveFrac 1 to 3.5 at 0.7, and falls from 3.5
						// at 0.2 to 0.7 at 0. For example, MoveFrac 0.85 gives t 0.5 and a speed
						// of 2.25.
						if (MoveFrac > 0.7f)
						{
							movespeed = Mathf.Lerp((MoveFrac - 0.7f) / 0.3f, movespeed, 1.0f);
						}
						else if (MoveFrac < 0.2f)
						{
							movespeed = Mathf.Lerp(MoveFrac / 0.2f, 0.7f, movespeed);
						}
						walker.MoveFrac -= delta * movespeed;
						if (walker.MoveFrac <= 0.0f)
						{
							// The negative overshoot is kept and added to the next move's MoveFrac
							// below. A chained step ending at -0.05 therefore starts its next
							// slide at 0.95.
							MoveFracDelta = walker.MoveFrac;
							walker.MoveFrac = 0.0f;
							stopMoving = true;
						}
						needUpdateGraphicPosition = true;
					}
					if (walker.PendingSteps > 0 || walker.HaveFreeStep)
					{
						if (!walker.HasArrived && !walker.IsMoving && !walker.InHitOrBlockedAnimation())
						{
							var tryMoveResult = TryMoveWalker(walker);
							if (tryMoveResult != WalkerMoveAttemptResult.Pending)
							{
								bool usedStep = false;
								// Any result other than Pending uses up the free step and, if
								// there is one, a pending step.
								walker.HaveFreeStep = false;
								if (walker.PendingSteps > 0)
								{
									walker.PendingSteps--;
									usedStep = true;
								}
								if (tryMoveResult == WalkerMoveAttemptResult.Success)
								{
									needUpdateGraphicPosition = true;
									stopMoving = false;
									walker.MoveFrac += MoveFracDelta;
									walker.Graphic.SwitchAnimation("Moving");
									The.SoundManager.PlaySound("ChibiMove", null, 0, 50, 1, 0.5f, 1.0f);
								}
								else if (tryMoveResult == WalkerMoveAttemptResult.Blocked)
								{
									// A blocked real step plays a bump animation and breaks the
									// cell ahead. If no steps remain, a free step is granted so
									// the move is retried after the break. A blocked free step
									// only stops the walker.
									if (usedStep)
									{
										var dir = (walker.GetCell(1) - walker.GetCell(0)).ToDirection();
										var animation = "CantMove";
										if (dir == Direction.Up)
											animation = "CantMoveUp";
										else if (dir == Direction.Down)
											animation = "CantMoveDown";
										walker.Graphic.RunAnimation(animation);
										BreakCellInFrontOfWalker(walker, new DamageReason("Walker"));
										if (walker.PendingSteps == 0)
											walker.HaveFreeStep = true;
									}
									else
										stopMoving = true;
								}
							}
						}
					}
					if (needUpdateGraphicPosition)
						UpdateWalkerGraphicPosition(walker);
					if (stopMoving)
					{
						if (walker.InAnimation("Moving"))
							walker.Graphic.Tasks.Add(walker.Graphic.BlendToAnimationTask(walker.Graphic.DefaultAnimation, "Idle", 0.1, true));
					}
					if (!walker.IsMoving && walker.IsFlipped != walker.Graphic.Scale.X < 0.0f)
						walker.Graphic.Scale *= new Vector2(-1, 1);
					// Arrived walkers are removed after the loops, because removing from
					// path.Walkers while iterating it with foreach would make the enumerator
					// throw.
					if (!walker.IsMoving && walker.HasArrived)
						Toolbox.CreateListAndAdd(ref enterWalkers, walker);
					// The charge effect advances only once its previous animation has stopped.
					// Stage 1 starts with one step, rises to Stage_1To2 with two or more steps,
					// and cancels when the steps run out.
					if (walker.ChargeGfx != null && walker.ChargeGfx.IsStopped)
					{
						if (walker.ChargeGfxCurrentAnimation == null || walker.ChargeGfxCurrentAnimation == "Def" || walker.ChargeGfxCurrentAnimation == "Cancel_1" || walker.ChargeGfxCurrentAnimation == "Cancel_2")
						{
							if (walker.PendingSteps > 0)
								walker.ChargeGfxRunAnimation("Charge_Stage_1");
						}
						else if (walker.ChargeGfxCurrentAnimation == "Charge_Stage_1")
						{
							if (walker.PendingSteps > 1)
								walker.ChargeGfxRunAnimation("Charge_Stage_1To2");
							else if (walker.PendingSteps < 1)
								walker.ChargeGfxRunAnimation("Cancel_1");
						}
						else if (walker.ChargeGfxCurrentAnimation == "Charge_Stage_1To2")
						{
							if (walker.PendingSteps < 1)
								walker.ChargeGfxRunAnimation("Cancel_2");
						}
					}
				}
			}
			if (enterWalkers != null)
			{
				foreach (var walker in enterWalkers)
				{
					WalkerCollected.SafeInvoke(walker);
					GetCell(walker.GetCell(0)).blocked = CellBlocker.None;
					walker.Parent.Walkers.Remove(walker);
				}
				The.SoundManager.PlaySound("ChibiCollect", null, 0, 50, 1, 0.5f, 1.0f);
			}
			// Only the first path with no walkers is removed, and break is needed because Paths
			// changes during the foreach. The target removal effect plays unless two or more other
			// paths that still hold walkers end in the same cell, and the cell stays locked from
			// falling until the effect's Stop marker.
			foreach (var path in Paths)
			{
				if (path.Walkers.Count == 0)
				{
					var pos = path.Cells.Last();
					if (NumPathTargetsInCell(pos) < 2)
					{
						int exitImageId = GetPathRenderOptions(path).ExitImageId;
						Widget animation = CreateEffect("PathTargetRemove", BoardLayer.Path);
						if (exitImageId > 0)
							animation["Target"].Texture = GetPathTargetTexture(exitImageId);
						animation.Position = CellCenter(pos);
						animation.Scale = CellSize / animation.Size;
						animation.RunAnimationAndDie("Start");
						float unlockTime = (float)animation.Markers["Stop"].Time;
						GetCell(pos).LockFromFalling(unlockTime);
					}
					Paths.Remove(path);
					break;
				}
			}
		}

		int NumPathTargetsInCell(IntVector2 pos)
		{
			// Counts the paths that end at pos and still hold at least one walker.
			return Paths.Sum(p => p.Cells.Last() == pos && p.Walkers.Count > 0 ? 1: 0);
		}

		private bool IsFPSMayBeLow()
		{
			// True when the overlays layer holds more than 10 nodes.
			return overlays.Nodes.Count > 10;
		}	

		/// <summary>
		/// Steps from pos along dir, skipping invalid cells. It returns true if a valid cell is
		/// reached before leaving the board, and pos itself is never checked.
		/// </summary>
		private bool HaveCellsInDirection(IntVector2 pos, IntVector2 dir)
		{
			do
			{
				pos += dir;
				if (!IsCellWithinBoard(pos))
					return false;
			}
			while (!IsValidCell(pos));
			return true;
		}

		/// <summary>
		/// Walks from c along dir and collects one delayed hit per cell until a wall or the last
		/// valid cell. It then works out the projectile length, sets stepTime, runs the hits and
		/// spawns the projectile. The lambdas capture stepTime itself, so they read the value set
		/// after the walk. The return value is the number of cells walked, gaps included.
		/// </summary>
		private int AutoBreakInDirection(IntVector2 c, IntVector2 dir, float startTime, DamageReason damageReason, bool isCombo, bool butter, bool fastPunch = false)
		{
			const int Max = 11;
			string parentDamageReasonName = "Tap";
			damageReason.ThisOrParent(parentDamageReasonName);
			float stepTime = LineBreakSpeed;
			// Once butter is found, at the start cell or any cell passed, every later hit carries
			// the butter flag; each hit keeps its own copy.
			if (IsValidCell(c) && GetCell(c).hasButter)
				butter = true;
			List<Action> actions = new List<Action>();
			bool hitWall = false;
			IntVector2 src = c;
			int cnt = 0;
			while (true)
			{
				// Every wall stops the walk, and only breakable ones are queued. The wall is
				// stored by cell: right and down walls use c, the left wall uses c + Left, and the
				// up wall uses c + Up.
				if (IsWallOnDirection(c, dir))
				{
					if (IsWallOnDirection(c, dir, WallDetectionMode.OnlyBreakable))
					{
						IntVector2 _c = c;
						int _cnt = cnt;
						actions.Add(
							() =>
							{
								float time = _cnt * stepTime + startTime;
								if (dir.X > 0)
									baffleWallsBoard.verticalBreakList.Add(_c, time);
								else if (dir.X < 0)
									baffleWallsBoard.verticalBreakList.Add(_c + IntVector2.Left, time);
								else if (dir.Y < 0)
									baffleWallsBoard.horizontalBreakList.Add(_c + IntVector2.Up, time);
								else if (dir.Y > 0)
									baffleWallsBoard.horizontalBreakList.Add(_c, time);
							}
						);
					}
					hitWall = true;
					break;	
				}
				c += dir;
				// Gaps in the middle of the board are counted as steps, and the walk stops only
				// when no valid cell lies further on.
				if (!IsValidCell(c))
				{
					if (!HaveCellsInDirection(c, dir))
						break;
					cnt++;
				}
				else
				{
					cnt++;
					var cell = GetCell(c);
					if (cell.IsMatchAround)
					{
						var matchAround = GetMatchAround(c.X, c.Y);
						int _cnt = cnt;
						actions.Add(() =>
							{
								matchAround.AutoBreak(cell, _cnt * stepTime + startTime, damageReason);
							}
						);
					}
					else
					{
						// Cells whose item has autoDestroyBonus get no hit, though they still
						// count as a step and can pass on butter.
						if (cell.Item == null || !cell.Item.autoDestroyBonus)
						{
							int _cnt = cnt;
							IntVector2 cellPos = c;
							var captured_butter = butter;
							actions.Add(
								() =>
								{
									float time = _cnt * stepTime + startTime;
									int type = dir.X == 0 ? (dir.Y > 0 ? (int)BreakType.AutoVertUp : (int)BreakType.AutoVertDown) : (dir.X > 0 ? (int)BreakType.AutoHorzRight : (int)BreakType.AutoHorzLeft);
									cell.AutoBreak(time, damageReason, (BreakType)type, captured_butter);
									if (dir.X == 0)
									{
										// Override rule for rocket hit speed.
										cell.LockFromFalling(cnt * stepTime + startTime + 0.7f);	
									}
									else
									{
										// The default lock shrinks with distance: with startTime
										// 0, stepTime 0.03 and _cnt 2, it is 1 - 0.06 - 0.3 =
										// 0.64.
										if (fastPunch)
											cell.LockFromFalling(time + 0.5f); //sync with hit speed
										else
											cell.LockFromFalling(1 - _cnt * stepTime - 0.3f + startTime); //0.3 sic !!! fastwalker
									}
									// Swapping dir's components gives the two side cells. For dir
									// (1,0) at (3,2), these are (3,3) and (3,1), and each is
									// shaken away from the hit cell at the hit time.
									IntVector2 pos1 = new IntVector2(cellPos.X + dir.Y, cellPos.Y + dir.X);
									IntVector2 pos2 = new IntVector2(cellPos.X - dir.Y, cellPos.Y - dir.X);
									if (IsValidCell(pos1))
									{
										var acell = GetCell(pos1);
										Vector2 v = (Vector2)pos1 - (Vector2)cellPos;
										acell.ShakeEffectForce = v;
										acell.ShakeEffectTimer = time;
									}
									if (IsValidCell(pos2))
									{
										var acell = GetCell(pos2);
										Vector2 v = (Vector2)pos2 - (Vector2)cellPos;
										acell.ShakeEffectForce = v;
										acell.ShakeEffectTimer = time;
									}

								}
							);
						}
					}
					if (cell.hasButter)
						butter = true;
				}
			}
			int realCnt = cnt;
			// With no wall, the length runs from src to the edge of the boardMins..boardMaxs
			// rectangle. Up to 2 is added for half the gap to the full width or height; width 9
			// against a 7-wide rectangle adds 1.
			if (!hitWall)
			{
				IntRectangle board = new IntRectangle(boardMins, boardMaxs + IntVector2.One);
				IntVector2 p = src + dir;
				cnt = 0;
				while (board.Contains(p))
				{
					cnt++;
					p += dir;
				}
				int boardSpan = dir.X == 0 ? height - board.Height : width - board.Width;
				var halfBoardSpan =  boardSpan / 2;
				cnt += Math.Min(halfBoardSpan, 2);
			}

			{
				// The length becomes cnt + 1, clamped to between 2 (wall) or 3 (open) and 11. A
				// wall right next to the start gives 2, and 15 open cells give 11.
				var compareTarget = hitWall ? 2 : 3;
				cnt = cnt + 1;
				cnt = cnt >= compareTarget ? cnt : compareTarget;
				cnt = cnt <= Max ? cnt : Max;
			}

			// The whole flight is spread over 0.12, and cnt is at least 2 here so there is no
			// division by zero. For example, cnt 5 gives 0.03 per step.
			stepTime = 0.12f / (cnt - 1);

			foreach (var action in actions)
				action();

			// In FrameSkipMode the hits are still scheduled, but no projectile is shown.
			if (Bot.FrameSkipMode)
				return realCnt;

			// The effect is picked by length and axis, for example LineProjectile5_Vert. Left uses
			// the -90 rotation, right mirrors Y, down uses 180 and up uses 0.
			string pref = "LineProjectile" + cnt;
			if (dir.X == 0)
				pref += "_Vert";
			Vector2 scale = Vector2.One;
			float rotation = -90;
			if (dir == IntVector2.Right)
				scale.Y = -1;
			else if (dir == IntVector2.Down)
				rotation = 180;
			else if (dir == IntVector2.Up)
				rotation = 0;
			Widget bulletObj = CreateEffect(pref, BoardLayer.LineBonusProjectiles);
			bulletObj.Position = CellCenter(src);
			bulletObj.Rotation = rotation;
			bulletObj.Scale = scale;
			bulletObj.RunAnimation(fastPunch ? "ActFast" : "Act1");
			bulletObj.AnimationStopped += bulletObj.UnlinkAndDispose;

			return realCnt;
		}

		/// <summary>
		/// Returns true when walls do not cut the walk from src to dst. On an exact diagonal, each
		/// step fails if src has a wall on either axis, or if both L-shaped detours are walled. On
		/// a straight line, every wall along it fails. Other angles step along the axis whose next
		/// point lies nearer the src0-dst line, judged by TriangleSpaceSquared.
		/// </summary>
		private bool TraceExplosion(IntVector2 src, IntVector2 dst)
		{
			IntVector2 v = dst - src;
			if (v == IntVector2.Zero)
				return true;	// Same cell.
			if (Math.Abs(v.X) == Math.Abs(v.Y))
			{
				IntVector2 dir = new IntVector2(Math.Sign(v.X), Math.Sign(v.Y));
				IntVector2 dirH = new IntVector2(dir.X, 0), dirV = new IntVector2(0, dir.Y);
				do
				{
					if (IsWallOnDirection(src, dirH) || IsWallOnDirection(src, dirV))
						return false;
					if (IsWallOnDirection(src + dirH, dirV) && IsWallOnDirection(src + dirV, dirH))
						return false;
					src += dir;
				}
				while (src != dst);
				return true;
			}
			if (v.X == 0 || v.Y == 0)
			{
				IntVector2 dir = new IntVector2(Math.Sign(v.X), Math.Sign(v.Y));
				do
				{
					if (IsWallOnDirection(src, dir))
						return false;
					src += dir;
				}
				while (src != dst);
				return true;
			}
			IntVector2 src0 = src;
			IntVector2 dir2 = new IntVector2(Math.Sign(v.X), Math.Sign(v.Y));
			IntVector2 dirH2 = new IntVector2(dir2.X, 0), dirV2 = new IntVector2(0, dir2.Y);
			do
			{
				var diffH = Toolbox.TriangleSpaceSquared(src0, dst, src + dirH2);
				var diffV = Toolbox.TriangleSpaceSquared(src0, dst, src + dirV2);
				var dir = diffH < diffV ? dirH2 : dirV2;
				if (IsWallOnDirection(src, dir))
					return false;
				src += dir;
			}
			while (src != dst);
			return true;
		}
	}
}
