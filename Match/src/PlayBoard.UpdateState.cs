/*
 * Advances the whole board by one frame of dt seconds. A first pass over every cell moves items
 * through their swap, fall, flight, squat, shake, spin and dying animations, counts down per-item
 * and per-cell timers, and turns any damage that happened into breaks, deaths, butter and a
 * deferred list of bonuses. Those bonuses then fire, the finished swap is checked, and new matches
 * are found. Matches that touch falling cells are put off, and the rest are scored, killed and
 * turned into flash, area, line or kite bonuses by shape. Swaps that matched nothing are sent
 * back, delivered cornerstones are removed, idleSteps is held at 2 while anything is still busy,
 * and the move finder and hidden objects are advanced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;
using Match.Testing;
using Toolbox = Match.Toolbox;
using Text = Lime.Text;
using Layout = Lime.Layout;

namespace Match
{
	public partial class PlayBoard : Board
	{
		void UpdateState(float dt)
		{
			SwapData swapData = null;
			bool swapTestNeeded = false;
			IntVector2? firstSwapPoint = null;
			IntVector2? secondSwapPoint = null;
			List<Tuple<IntVector2, BreakType, DamageReason>> bonusList = null;
			// Physics-style steps (the ballistic fall of dying items and the rotation spring) use
			// dt capped at FallInterval, so one long frame cannot make them overshoot.
			float dtFall = Mathf.Min(dt, FallInterval);
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					Cell cell = cells[x, y];
					if (cell == null)
						continue;
					DamageReason damageReason = null;
					BreakType damageAttribute = BreakType.Default;
					var withButter = false;
					var pos = new IntVector2(x, y);
					var item = cell.Item;
					if (item != null)
					{
						// This timer runs down for every item whatever the cell state; the offset
						// it drives is applied only in the resting-state branch further down.
						item.bombImplosionEffectTimer = Mathf.Max(0, item.bombImplosionEffectTimer - dt);
						// Zoom rises at 3 per second up to 1.8 while the mouse has been held on
						// this cell longer than DefaultShakeEffectTime, and falls back at 4 per
						// second down to 1. Going from 1 to 1.8 takes about 0.27 s, and returning
						// takes 0.2 s.
						if (mouseHold && mouseHoldTime > DefaultShakeEffectTime && x == mouseCell.X && y == mouseCell.Y)
						{
							item.zoomInFactor = Math.Min(item.zoomInFactor + dt * 3, 1.8f);
						}
						else
						{
							item.zoomInFactor = Math.Max(item.zoomInFactor - dt * 4, 1);
						}
					}
					if (cell.state == CellState.SwappingForward || cell.state == CellState.SwappingBackward)
					{
						cell.timer += dt;
						if (cell.Item != null && !cell.Item.lockedSwappingBonus)
						{
							// m = 1 − sin²(t·π/2), with t = timer/SwapTime clamped to [0,1]. At
							// t=0, m=1 and the item sits a full cell away along direction; at
							// t=0.5, m=0.5; at t=1 it reaches this cell's centre. Items with
							// lockedSwappingBonus are left where they are.
							float m = 1.0f - Mathf.Sqr(Mathf.Sin(Mathf.Clamp(cell.timer / SwapTime, 0, 1) * 0.5f * Mathf.Pi));
							cell.Item.position = CellCenter(x, y) + (Vector2)cell.direction * m * CellSize;
							var iw = cell.Item.widget;
							// Of the two branches, this one copies the position to the widget only
							// for blocker bombs; the general widget sync further down lies in the
							// item branch, which swapping cells do not enter.
							if (iw != null && cell.Item.kind == ItemKind.ItemBlockerBombKind)
							{
								iw.Position = cell.Item.position;
							}
						}
						if (cell.timer >= SwapTime)
						{
							// A finished forward swap waits in TestingForMatch for the match pass.
							// The first two such cells in x-then-y scan order become the swap
							// points, and any further ones are not recorded.
							if (cell.state == CellState.SwappingForward)
							{
								cell.state = CellState.TestingForMatch;
								swapTestNeeded = true;
								if (firstSwapPoint == null)
								{
									firstSwapPoint = new IntVector2(x, y);
								}
								else if (secondSwapPoint == null)
								{
									secondSwapPoint = new IntVector2(x, y);
								}
							}
							else
							{
								// A finished backward swap (the revert of a swap that made no
								// match) simply rests.
								cell.state = CellState.Idle;
							}
						}
					}
					else if (cell.state == CellState.SwappingWithWalker)
					{
						cell.timer += dt;
						// This uses the same easing as a normal swap, with a fixed 0.3 s duration
						// instead of SwapTime.
						float m = 1.0f - Mathf.Sqr(Mathf.Sin(Mathf.Clamp(cell.timer / 0.3f, 0, 1) * 0.5f * Mathf.Pi));
						cell.Item.position = CellCenter(x, y) + (Vector2)cell.direction * m * CellSize;
						var iw = cell.Item.widget;
						if (iw != null && cell.Item.kind == ItemKind.ItemBlockerBombKind)
						{
							iw.Position = cell.Item.position;
						}
						if (cell.timer >= 0.3f)
						{
							cell.state = CellState.Idle;
						}
					}
					else if (cell.Item != null)
					{
						var item1 = cell.Item;
						float clipping = 0;
						Direction clipDirection = Direction.Up;
						if (cell.state == CellState.Falling)
						{
							// timer runs from 0 to 1 over the fall of one cell, and lt is the part
							// still to go. With timer 0.25 the item is drawn 0.75 of a cell back
							// toward currentFallSource. A nonzero sideFall adds the same amount
							// along the clockwise-rotated source direction, which gives a diagonal
							// slide.
							float lt = 1.0f - cell.timer;
							Vector2 offset = lt * CellSize;
							Vector2 position = CellCenter(x, y) + DirectionHelpers.ToVector(cell.currentFallSource) * offset;
							if (cell.sideFall != 0)
							{
								position += DirectionHelpers.ToVector(DirectionHelpers.RotateCW(cell.currentFallSource)) * cell.sideFall * offset;
							}
							item1.position = position;
							// Only straight falls out of a spawner or a teleport exit are clipped,
							// by the remaining fraction lt along the source direction.
							if ((cell.spawner && cell.sideFall == 0) ||
								(cell.teleportSource != LogicBoard.InvalidCell && cell.sideFall == 0))
							{
								clipping = lt;
								clipDirection = cell.currentFallSource;
								bool teleportSpawner = item1.teleports == null && cell.teleportSpawner;
								if (cell.teleportSource != LogicBoard.InvalidCell && cell.sideFall == 0 && !teleportSpawner &&
									!GetCell(cell.teleportSource).isLockedByLongboard)
								{
									// While it leaves a teleport, the item gets a second clipped
									// copy. Its offset is the teleport source centre, moved timer
									// cells along that cell's fall direction, minus the current
									// position, so one part exits the source while the other part
									// appears here. This is skipped for teleport spawners and for
									// sources locked by a longboard.
									item1.clippingPairOffset = CellCenter(cell.teleportSource) + DirectionHelpers.ToVector(GetCell(cell.teleportSource).FallDirection) * cell.timer * CellSize - position;
									item1.clippingPairDirection = GetCell(cell.teleportSource).FallDirection;
								}
								else
								{
									item1.clippingPairOffset = Vector2.Zero;
									item1.clippingPairDirection = Direction.Undefined;
								}
							}
							// Speed grows by ItemFallAcceleration per second up to
							// ItemFallMaxSpeed, and timer advances by speed·dt, in cells. Clipping
							// above used the timer from before this step.
							item1.fallingSpeed = Mathf.Min(ItemFallMaxSpeed, item1.fallingSpeed + dt * ItemFallAcceleration);
							cell.timer += item1.fallingSpeed * dt;
							if (cell.timer >= 1)
							{
								// The overshoot is carried forward, so a timer of 1.15 becomes
								// 0.15 and the next fall does not lose distance.
								cell.state = CellState.Landed;
								cell.timer -= 1;
							}
							if (item1.fallAnimationSkipFrames > 0)
							{
								// Counts frames, not seconds; normal animation speed returns on
								// the frame the count reaches zero.
								item1.fallAnimationSkipFrames--;
								if (item1.fallAnimationSkipFrames == 0 && item1.widget != null)
								{
									item1.widget.AnimationSpeed = 1;
								}
							}
						}
						else if (cell.state == CellState.FlyingTo)
						{
							// With startTime at 0, the else branch holds the item at the start
							// offset only while timer is below zero.
							float startTime = 0;
							cell.timer += dt;
							if (cell.timer >= startTime)
							{
								var st = cell.timer - startTime;
								// Flight time is the distance divided by 600, clamped between
								// DefaultShakeEffectTime and BombImplosionEffectTime; an offset
								// 300 long gives 0.5 s before the clamp. The eased pow carries the
								// item from centre+offset to centre. A perpendicular arc of
								// 0.2·offset, weighted by sin(pow·π), is zero at both ends and
								// largest mid-flight. On arrival a rotationSpeed of 110 gives the
								// spring below a wobble to settle.
								float flyTime = Mathf.Clamp(cell.flyingOffset.Length / 600, DefaultShakeEffectTime, BombImplosionEffectTime);
								float pow = Toolbox.SineSoftMotion(Mathf.Min(1, st / flyTime));
								Vector2 perp = new Vector2(-cell.flyingOffset.Y, cell.flyingOffset.X) * 0.2f;
								item1.position = CellCenter(x, y) + (1 - pow) * cell.flyingOffset + perp * Mathf.Sin(pow * Mathf.Pi);
								if (st >= flyTime)
								{
									cell.state = CellState.Idle;
									item1.rotationSpeed = 110;
								}
							}
							else
							{
								item1.position = CellCenter(x, y) + cell.flyingOffset;
							}
						}
						else if (cell.state == CellState.DyingSpecial)
						{
							// This is ballistic motion: velocity gains 1500 units/s² along +Y,
							// then position and rotation integrate with dtFall. The rotation
							// spring below is skipped for this state, so the spin is not damped.
							item1.velocity = item1.velocity + new Vector2(0, 1500 * dtFall);
							item1.position = item1.position + item1.velocity * dtFall;
							item1.rotation = item1.rotation + item1.rotationSpeed * dtFall;
						}
						else if (cell.state == CellState.DyingSpiral)
						{
							// Only the widget layer changes here, and position is left untouched.
							if (item1.widget != null)
							{
								item1.widget.Layer = 59;
							}
						}
						else if (cell.state != CellState.OccupiedByClaw)
						{
							// Every other state except OccupiedByClaw snaps to the cell centre and
							// then adds the squat and implosion offsets. Claw-held items keep the
							// position they already have.
							item1.position = CellCenter(x, y);
							if (item1.autoDestroyTimer > 0f)
							{
								// When the countdown crosses zero on this frame, its stored reason
								// becomes the damage reason handled at the end of this cell's
								// pass.
								item1.SetAutoDestroyTimer(item1.autoDestroyTimer - dt, item1.autoDestroyReason);
								if (item1.autoDestroyTimer <= 0f)
								{
									damageReason = item1.autoDestroyReason;
								}
							}

							if (item1.squatTime > 0)
							{
								// squatTime starts at 2. st = (1 − squatTime/2)·4 reaches 1 after
								// the first 0.5 s: squatTime 1.925 gives st 0.15. The offset rises
								// over st 0–0.3 and falls over 0.3–1, up to 8 units along the fall
								// direction.
								float st = (1.0f - item1.squatTime / 2.0f) * 4.0f;
								float val = st < 0.3f ?
									Toolbox.SineSoftMotion(st / 0.3f) :
									Toolbox.SineSoftMotion(1 - (st - 0.3f) / 0.7f);
								item1.position += DirectionHelpers.ToVector(cell.FallDirection) * (val * 8);
							}

							if (item1.bombImplosionEffectTimer > 0f && item1.bombImplosionEffectTimer < BombImplosionEffectTime)
							{
								// Progress p runs from 0 to 3 over the effect. The offset is
								// |sin(3p)·DefaultShakeEffectTime^p| times the average cell size
								// times the force vector. It applies only while the timer is
								// strictly between 0 and BombImplosionEffectTime.
								float val = (1.0f - item1.bombImplosionEffectTimer / BombImplosionEffectTime) * 3f;
								val = Mathf.Abs(Mathf.Sin(val * 3f) * Mathf.Pow(DefaultShakeEffectTime, val));
								float scale = (CellSize.X + CellSize.Y) / 2;
								item1.position += item1.bombImplosionEffectForce * val * scale;
							}
						}
						// These are written every frame, so clipping goes back to 0 as soon as the
						// item is no longer in a clipped fall.
						item1.clipping = clipping;
						item1.clipDirection = clipDirection;

						// Items whose animation cannot be overridden are unanimated, except
						// blocker bombs and an item that is still running TurnCountArrow.
						if (item1.widget != null && !CanOverrideAnimation(item1) && item1.kind != ItemKind.ItemBlockerBombKind)
						{
							if (!(item1.widget.CurrentAnimation == "TurnCountArrow" && item1.widget.IsRunning))
							{
								UnAnimateItem(item1);
							}
						}
						if (item1.widget != null)
						{
							item1.widget.Position = item1.position;
						}
						if (item1.DropCapsule != null)
						{
							var isCellLocked = cell.IsGalantine || cell.IsIce;
							// Spins happen only while the capsule is stopped and the cell is idle
							// and not under Galantine or Ice. f is read before the decrement, so a
							// timer that starts at zero or below reloads without spinning.
							if (item1.DropCapsule.IsStopped && cell.state == CellState.Idle && !isCellLocked)
							{
								var f = item1.cornerstoneVisualTimer > 0;
								item1.cornerstoneVisualTimer -= dt;
								if (item1.cornerstoneVisualTimer <= 0)
								{
									if (f && !Bot.FrameSkipMode)
									{
										item1.DropCapsule.RunAnimation("Spin");
									}
									// o = 0.5·max(cornerstones on board − 1, 0). With 3
									// cornerstones o = 1, and the next spin comes after a random
									// 2.33–4.5 s. More cornerstones stretch the gap.
									var o = Mathf.Max(CalcCountOfCornerstonesOnBoard(true) - 1, 0) * 0.5f;
									item1.cornerstoneVisualTimer = Mathf.RandomFloat(2 + o / 3f, 3.5f + o);
								}
							}
							// The capsule is updated every frame, whether or not a spin was
							// started.
							item1.DropCapsule.Update(dt);
						}
						item1.bobEffectTimer = Mathf.Max(0, item1.bobEffectTimer - dt);
						item1.bobEffectTimer2 = Mathf.Max(0, item1.bobEffectTimer2 - dt);
						item1.matchHighlightTimer = Mathf.Max(0, item1.matchHighlightTimer - dt);
						item1.montpensierFadeOutTimer = Mathf.Max(0, item1.montpensierFadeOutTimer - dt);
						item1.DontMatchTimer = Mathf.Max(0, item1.DontMatchTimer - dt);
						item1.dontShowBonusWidgetTimeout = Math.Max(item1.dontShowBonusWidgetTimeout - dt, 0);

						if (item1.comboHighlightTimer > 0)
						{
							item1.comboHighlightTimer -= dt;
							if (item1.comboHighlightTimer <= 0)
							{
								// Once positive, this timer never stops by itself: on expiry it
								// reloads to ComboHighlightTime + MatchTipAgainTimer − 2, so the
								// highlight repeats until something else resets it.
								item1.comboHighlightTimer = ComboHighlightTime + The.Config.MatchTipAgainTimer - 2f;
							}
						}
						// ShakeEffectTimer is a delay. When it expires, ShakeEffectTime is
						// reloaded and decays at the end of the cell pass, and an idle,
						// overridable item outside desert, deep desert, chain, Galantine and lock
						// plays a directional shake.
						if (cell.ShakeEffectTimer > 0)
						{
							cell.ShakeEffectTimer -= dt;
							if (cell.ShakeEffectTimer <= 0)
							{
								cell.ShakeEffectTime = ShakeEffectTime;
								if (cell.state == CellState.Idle && CanOverrideAnimation(item1))
								{
									if (cell.blocked != CellBlocker.Desert && cell.blocked != CellBlocker.DeepDesert &&
										!cell.IsChained && !cell.IsGalantine && cell.blocked != CellBlocker.Lock)
									{
										string animationName;
										bool mainDirection = false;
										// The force angle gets +90 so that a force of (0,−1) gives
										// 0, "Up". The added 22.5 centres each 45° sector on a
										// compass direction: (1,0) gives 112.5, "Right", and (1,1)
										// gives 157.5, "DownRight".
										float angle = cell.ShakeEffectForce.Atan2Deg + 90.0f;
										if (angle < 0)
										{
											angle += 360f;
										}
										angle += 22.5f;
										if (angle < 45)
										{
											animationName = "Up";
											mainDirection = true;
										}
										else if (angle < 90)
										{
											animationName = "UpRight";
										}
										else if (angle < 135)
										{
											animationName = "Right";
											mainDirection = true;
										}
										else if (angle < 180)
										{
											animationName = "DownRight";
										}
										else if (angle < 225)
										{
											animationName = "Down";
											mainDirection = true;
										}
										else if (angle < 270)
										{
											animationName = "DownLeft";
										}
										else if (angle < 315)
										{
											animationName = "Left";
											mainDirection = true;
										}
										else
										{
											animationName = "UpLeft";
										}
										// Only cardinal directions get the "More" variant, and
										// only for forces shorter than 5; comparing squared
										// lengths avoids a square root.
										if (mainDirection && cell.ShakeEffectForce.SqrLength < Mathf.Sqr(5f))
										{
											animationName += "More";
										}
										AnimateItem(item1, GetMarbleAnimationWidget(item1.kind), animationName, BoardLayer.AnimatedItems);
										if (item1.widget != null)
										{
											var capturedItem = item1;
											// The handler resets the shake timers only if the cell
											// is still idle and still holds the same item, so a
											// later item in this cell is not affected when an old
											// animation stops.
											item1.widget.AnimationStopped += () =>
											{
												if (cell.state == CellState.Idle && cell.Item != null && cell.Item == capturedItem)
												{
													cell.ShakeEffectTimer = 0;
													cell.ShakeEffectTime = 0;
												}
											};
										}
									}
								}
							}
						}
						if (cell.state != CellState.FlyingTo &&
							cell.state != CellState.DyingSpecial &&
							cell.state != CellState.DyingSpiral)
						{
							// This is a damped spring, with acceleration −100·rotation −
							// 5·rotationSpeed, stepped with dtFall. When rotation crosses zero
							// while the speed is under 10, both are zeroed so the item rests
							// exactly upright instead of creeping.
							float friction = item1.rotationSpeed * -5;
							float spring = item1.rotation * -100;
							item1.rotationSpeed += spring * dtFall + friction * dtFall;
							bool old = item1.rotation > 0;
							item1.rotation += item1.rotationSpeed * dtFall;
							bool current = item1.rotation > 0;
							if (old != current && Math.Abs(item1.rotationSpeed) < 10)
							{
								item1.rotationSpeed = 0;
								item1.rotation = 0;
							}
						}
						item1.squatTime = Math.Max(item1.squatTime - dt, 0);
						if (item1.waveTimer > 0)
						{
							item1.waveTimer -= dt;
							if (item1.waveTimer <= 0)
							{
								// When the wave reaches the item, the spring gets a kick. The sign
								// flips for cells whose modified fall direction is Left or Up, and
								// a modified fall direction also starts the 2 s squat.
								if (haveModifiedFallDirection && (cell.FallDirection == Direction.Left || cell.FallDirection == Direction.Up))
								{
									item1.rotationSpeed -= ItemRotationSpringAcceleration;
								}
								else
								{
									item1.rotationSpeed += ItemRotationSpringAcceleration;
								}
								if (haveModifiedFallDirection)
								{
									item1.squatTime = 2.0f;
								}
							}
						}
						if (cell.state == CellState.Dying)
						{
							cell.timer += dt;
							// Dying ends after TurnLimitDieTime for items with a turn limit, after
							// DieTime otherwise, or as soon as the widget animation stops.
							if (cell.timer >= (item1.turnLimit > 0 ? TurnLimitDieTime : DieTime) ||
								(item1.widget != null && item1.widget.IsStopped))
							{
								if (item1.kind == ItemKind.ItemBlockerBombKind)
								{
									// A blasting blocker bomb damages its own cell on this frame
									// through damageReason. The bomb is removed only once its
									// widget has stopped, so it can stay Dying beyond the die
									// time.
									if (item1.blockerBombBlast)
									{
										damageReason = new DamageReason("ItemBlockerBombKind");
									}
									if (item1.widget != null && item1.widget.IsStopped)
									{
										item1.widget.UnlinkAndDispose();
										cell.Item = null;
										cell.state = CellState.Idle;
									}
								}
								else
								{
									UnAnimateItemSoft(item1);
									cell.Item = null;
									cell.state = CellState.Idle;
								}
							}
						}
					}
					else if (cell.Item == null && cell.ShakeEffectTimer > 0)
					{
						// Empty cells still run the shake delay and reload ShakeEffectTime, but
						// nothing is animated.
						cell.ShakeEffectTimer -= dt;
						if (cell.ShakeEffectTimer <= 0)
						{
							cell.ShakeEffectTime = ShakeEffectTime;
						}
					}
					if (cell.teleportOpenedTimer > 0)
					{
						cell.teleportOpenedTimer -= dt;
						if (cell.teleportOpenedTimer <= 0 && cell.teleportVisual != null)
						{
							// The close animation starts once, on the frame the timer crosses
							// zero.
							cell.teleportVisual.RunAnimation("Close");
						}
					}
					cell.lockedFromFallingTimer = Mathf.Max(0, cell.lockedFromFallingTimer - dt);
					cell.lockedFromIdleFallingTimer = Mathf.Max(0, cell.lockedFromIdleFallingTimer - dt);
					if (cell.lockedFromFallingTimer <= 0)
					{
						// The match-around flag lasts exactly as long as the falling lock.
						cell.DyingMatchAround = false;
					}
					cell.ShakeEffectTime = Mathf.Max(0, cell.ShakeEffectTime - dt);

					cell.UpdateDamage(dt);
					Cell.Damage dmg;
					// Damage that occurred replaces any reason set above by auto-destroy or a
					// blocker bomb blast. Butter is offered only when the cell is not
					// IsMatchAround.
					if (cell.GetOccurredDamage(out dmg))
					{
						damageReason = dmg.Reason;
						damageAttribute = dmg.Attribute;
						if (dmg.WithButter && !cell.IsMatchAround)
						{
							withButter = true;
						}
					}
					if (cell.gravityWaveTimer > 0)
					{
						cell.gravityWaveTimer -= dt;
						if (cell.gravityWaveTimer <= 0 && !Bot.FrameSkipMode)
						{
							StartGravityFX(x, y);
						}
					}

					// Frozen items only break. Otherwise the blocker state is read before
					// BreakCell, so a blocker hit this frame still keeps the item alive and also
					// cancels butter.
					if (damageReason != null)
					{
						if (cell.IsItemFrozen)
						{
							BreakCell(x, y, true, damageReason, damageAttribute);
						}
						else
						{
							var bb = cell.blocked != CellBlocker.None;
							var ic = cell.IsChained;
							if (bb)
							{
								withButter = false;
							}
							BreakCell(x, y, true, damageReason, damageAttribute);
							// An item dies only if it is idle after the break and is either an
							// ordinary kind (kind ≥ 0) or one of the listed special cases, the
							// cell was not blocked, and the reason does not exclude this item.
							var die = cell.Item != null &&
								cell.state == CellState.Idle &&
								(
									cell.Item.kind >= 0 ||
									(
										(cell.Item.IsBonusOrFlash && damageAttribute != BreakType.FlashAndFlash) ||
										cell.Item.IsTrash ||
										(cell.Item.kind == ItemKind.ItemBlockerBombKind && damageAttribute == BreakType.Shovel) ||
										(cell.Item.kind == ItemKind.ItemFlashBombKind && cell.Item.dyingFlashBonus)
									)
								) &&
								!bb && !damageReason.DontHit(cell.Item);
							if (cell.Item != null && cell.state == CellState.Idle &&
								cell.Item.kind == ItemKind.ItemFlashBombKind && damageAttribute == BreakType.Tap)
							{
								//if only tapped, dyingFlashBonus does not activated, but die should be false for this case too
								die = false;
								// The tapped flash bomb fires at once with a random colour taken
								// from the board.
								FireFlashBonus(cell, RandomMarbleKindFromBoard(true), cell.hasButter, cell.Coordinate, LogicBoard.InvalidCell, null);
							}
							if (die)
							{
								// If the damage reason does not take the score itself, a per-cell
								// score is shown, and a Shovel break raises it above the power-up
								// effect.
								if (damageReason == null || !damageReason.AddScore(ItemScore))
								{
									var cellScore = AddScoreNew(x, y, ItemScore, 0, cell.Item.kind, CellScoreType.Cell);
									if (damageAttribute == BreakType.Shovel && damageReason.ToString() == "Shovel")
									{
										cellScore.AbovePowerUpEffect = true;
									}
								}
								Die(cell, damageReason, damageAttribute);
								// The neighbour bob is skipped for flash+flash, shovel and line
								// breaks, for area bombs, and for the "Explode" reason.
								if (damageAttribute != BreakType.FlashAndFlash &&
									damageAttribute != BreakType.Shovel &&
									!damageAttribute.IsLine() &&
									cell.Item.kind != ItemKind.AreaBomb &&
									damageReason.ToString() != "Explode"
								)
								{
									AreaBob(x, y);
								}
								if (cell.Item.IsTrash && cell.state != CellState.Dying && cell.state != CellState.DyingSpiral)
								{
									// Trash that did not reach Dying or DyingSpiral gets no
									// butter.
									withButter = false;
								}
								if (withButter)
								{
									AnimateButterShowing(cell);
									cell.hasButter = true;
								}
								if (cell.Item.IsBonusOrFlash && !cell.IsIce && !cell.Item.dyingFlashBonus)
								{
									// Bonus items are fired only after the whole grid scan. Until
									// then their positions also veto any match that contains them.
									Toolbox.CreateListAndAdd(ref bonusList, Tuple.Create(pos, damageAttribute, damageReason));
								}
							}
							else if (withButter)
							{
								AnimateButterShowing(cell);
								cell.hasButter = true;
							}
						}
					}
				}
			}
			// Bonuses fire in collection order. chainReactionCounter grows by one per bonus only
			// when it is not negative, so a negative value keeps counting off.
			if (bonusList != null)
			{
				foreach (var kv in bonusList)
				{
					FireBonus(kv.Item1, true, kv.Item2, kv.Item3, chainReactionCounter);
					if (chainReactionCounter >= 0)
					{
						chainReactionCounter++;
					}
				}
			}
			InitializeBaffleWalls();
			baffleWallsBoard.ExecuteBreakLists(dt);
			// If CheckSwap fails, the rest of this frame is skipped: match finding, swap revert,
			// cornerstone delivery, idleSteps, the move finder and hidden objects.
			if (firstSwapPoint != null && secondSwapPoint != null)
			{
				swapData = new SwapData();
				//For more information see description to the method CheckSwap
				if (!CheckSwap(firstSwapPoint.Value, secondSwapPoint.Value, swapData))
					return;
			}
			List<IntVector2> modifiedItemPositions = null;
			List<MatchRec> matches = null;
			// Each match is reported by its top-left and bottom-right corners and coloured from
			// the top-left cell. It is dropped if it covers a cell whose bonus fires this frame.
			matchProcessor.FindMatches((lt, rb) =>
			{
				var match = new MatchRec(lt, rb, GetColorSafe(lt));
				if (bonusList == null || !bonusList.Any(b => match.Cells.Contains(b.Item1)))
					(matches = matches ?? new List<MatchRec>()).Add(match);
			}, false);
			if (matches != null)
			{
				bool dying = false;
				for (int i = 0; i < matches.Count; i++)
				{
					bool setDying = false;
					bool setNotDying = false;
					var m = matches[i];
					// A match is put off if it touches a Falling or Landed cell and holds no
					// freshly swapped cell. Matches that contain a swap cell are always resolved
					// now.
					for (int x = m.lt.X; x <= m.rb.X; x++)
					{
						for (int y = m.lt.Y; y <= m.rb.Y; y++)
						{
							var cell = cells[x, y];
							if (cell.state == CellState.TestingForMatch)
							{
								setNotDying = true;
							}
							else if (cell.state == CellState.Falling || cell.state == CellState.Landed)
							{
								setDying = true;
							}
						}
					}
					if (setDying && !setNotDying)
					{
						m.suspended = true;
						dying = true;
					}
				}
				if (dying)
				{
					bool changed = true;
					// Suspension spreads through overlapping matches until nothing changes. If A
					// touches a falling cell, B overlaps A and C overlaps B, all three wait for a
					// later frame.
					while (changed)
					{
						changed = false;
						foreach (var mi in matches)
						{
							if (mi.suspended)
							{
								foreach (var mj in matches)
								{
									if (!mj.suspended && mi.CheckIntersection(mj))
									{
										mj.suspended = true;
										changed = true;
									}
								}
							}
						}
					}
				}
				matches.RemoveAll(m => m.suspended);
				// An empty list becomes null so that every later "matches != null" check skips.
				if (matches.Count == 0)
				{
					matches = null;
				}
			}
			MatchInfo matchInfo = null;
			List<IntVector2> flashBonusMap = null;
			List<IntVector2> areaBombMap = null;
			List<IntVector2> verticalMap = null;
			List<IntVector2> horizontalMap = null;
			List<IntVector2> kiteWidgetMap = null;
			List<Widget> collapseCenterMap = null;
			List<Widget> collapseMap = null;
			if (matches != null)
			{
				bool butter = false;
				var dyingCells = new HashSet<IntVector2>();
				matchInfo = new MatchInfo();
				bool onlySwapedCellsHit = false;
				Dictionary<ItemKind, DamageReason> damageReasons = new Dictionary<ItemKind, DamageReason>();
				foreach (var m in matches)
				{
					for (int x = m.lt.X; x <= m.rb.X; x++)
					{
						for (int y = m.lt.Y; y <= m.rb.Y; y++)
						{
							// Every matched cell is flagged for the wall pass and the reset
							// further down. swapPoint ends at the last TestingForMatch cell of the
							// match in scan order, and any match that holds a swap cell starts the
							// turn.
							cells[x, y].matchProcessing = true;
							if (cells[x, y].state == CellState.TestingForMatch)
							{
								onlySwapedCellsHit = true;
								m.swapPoint = new IntVector2(x, y);
							}
						}
					}
				}
				if (onlySwapedCellsHit)
				{
					BeginTurn(false);
				}
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						if (!IsMatchProcessing(x, y))
							continue;
						// Each wall between two matched neighbours breaks once, checked from the
						// left or upper cell: false for the right neighbour and true for the one
						// below.
						if (IsMatchProcessing(x + 1, y))
						{
							BreakWall(x, y, false);
						}
						if (IsMatchProcessing(x, y + 1))
						{
							BreakWall(x, y, true);
						}
					}
				}
				// The map lists, for each cell, every match that covers it; it is the input for
				// cross detection and bonus preparation.
				var map = new MatchedCell[width, height];
				foreach (var m in matches)
				{
					for (int x = m.lt.X; x <= m.rb.X; x++)
					{
						for (int y = m.lt.Y; y <= m.rb.Y; y++)
						{
							if (map[x, y] == null)
							{
								map[x, y] = new MatchedCell();
							}
							map[x, y].matches.Add(m);
						}
					}
				}
				// Five-star bonus
				foreach (var m in matches.Where(m => m.Length >= 5))
				{
					// Matches of five or more always make a flash bomb at their bonus position.
					// Later passes skip matches whose usedInBonusSpawn is set.
					var p = GetMatchedBonusPosition(m);
					var bonus = cells[p.X, p.Y];
					Toolbox.CreateListAndAdd(ref flashBonusMap, p);
					AddScore(p, m.breakScore);
					PrepareMarblesForMatchBonus(p, m, ref map);
				}
				// Cross bonus
				for (int x = 0; x < width; x++)
				{
					for (int y = 0; y < height; y++)
					{
						// A cross is a cell under at least two line matches shorter than five that
						// is not frozen. Its score is the sum of the first two listed matches,
						// added even if one was already used for a bonus.
						var l = map[x, y]?.matches;
						if (l == null)
							continue;
						// Cross is at least two line matches shorter than five
						if (l.Count(m => m.Type != MatchType.Square && m.Length < 5) < 2 || cells[x, y].IsItemFrozen)
							continue;
						MatchRec m1 = l[0];
						MatchRec m2 = l[1];
						m1.crossSpawn = true;
						m2.crossSpawn = true;
						AddScore(x, y, m1.breakScore + m2.breakScore);
						if (!m1.usedInBonusSpawn && !m2.usedInBonusSpawn)
						{
							IntVector2 p = new IntVector2(x, y);
							// The area bomb goes at the crossing cell if a bonus can spawn there,
							// else at m2's bonus position, else at m1's, which is not checked
							// again.
							if (!CanBonusBeSpawnedInCell(p))
							{
								p = GetMatchedBonusPosition(m2);
								if (!CanBonusBeSpawnedInCell(p))
									p = GetMatchedBonusPosition(m1);
							}
							Toolbox.CreateListAndAdd(ref areaBombMap, p);
							PrepareMarblesForMatchBonus(p, m1, ref map);
							PrepareMarblesForMatchBonus(p, m2, ref map);
						}
					}
				}
				// Four marbles in a line
				foreach (var m in matches.Where(m => m.Length == 4 && m.Type != MatchType.Square))
				{
					IntVector2 p = GetMatchedBonusPosition(m);
					var bonus = cells[p.X, p.Y];
					if (!m.usedInBonusSpawn)
					{
						// The bomb runs across the match: four in a row spawn a vertical bomb, and
						// four in a column spawn a horizontal one. Score is added even when no
						// bonus spawns.
						if (m.Type == MatchType.Horizontal)
						{
							Toolbox.CreateListAndAdd(ref verticalMap, p);
						}
						else
						{
							Toolbox.CreateListAndAdd(ref horizontalMap, p);
						}
						PrepareMarblesForMatchBonus(p, m, ref map);
					}
					AddScore(p, m.breakScore);
				}
				// Four marbles in a square
				foreach (var m in matches.Where(m => m.Length == 4 && m.Type == MatchType.Square))
				{
					IntVector2 p = GetMatchedBonusPosition(m);
					var bonus = cells[p.X, p.Y];
					if (!m.usedInBonusSpawn)
					{
						// A 2×2 square of four spawns a kite.
						Toolbox.CreateListAndAdd(ref kiteWidgetMap, p);
						PrepareMarblesForMatchBonus(p, m, ref map);
					}
					AddScore(p, m.breakScore);
				}
				// Three marbles in a line
				foreach (var m in matches.Where(m => m.Length == 3 && !m.usedInBonusSpawn))
				{
					// Plain threes score at their middle cell: a match from (2,5) to (4,5) scores
					// at (3,5).
					IntVector2 pos = (m.lt + m.rb) / 2;
					AddScoreByMarbleCount(pos.X, pos.Y, m.Length, m.color);
					AddScore(pos, m.breakScore);
				}
				foreach (var m in matches)
				{
					// One DamageReason per colour is shared by every match of that colour in this
					// frame.
					if (!damageReasons.ContainsKey(m.color))
						damageReasons[m.color] = new DamageReason($"Match: {m.color}");
					var damageReason = damageReasons[m.color];
					DelegateExtensions.SafeInvoke(OnMarblesMatched);
					for (int x = m.lt.X; x <= m.rb.X; x++)
					{
						for (int y = m.lt.Y; y <= m.rb.Y; y++)
						{
							var cell = cells[x, y];
							// Cells that are already Dying are skipped, so a cell covered by two
							// matches is killed and scored only once. hasModifier is read before
							// Die can change the item.
							if (cell.state != CellState.Dying)
							{
								var item = cell.Item;
								var hasModifier = item != null && item.kind >= 0 && item.modifier != ModType.None;
								// Auto-destroy bonus items are not killed, but their cell is still
								// broken and bobbed.
								if (item == null || !item.autoDestroyBonus)
								{
									Die(cell, damageReason, BreakType.Default, matchInfo, map[x, y].spawnsBonus);
									if (cell.Item != null && cell.Item.widget != null)
									{
										// Widgets left in collapse animations are collected so
										// that the bonus spawns below can use them.
										if (cell.Item.widget.CurrentAnimation == "CollapseCenter")
										{
											Toolbox.CreateListAndAdd(ref collapseCenterMap, cell.Item.widget);
										}
										else if (cell.Item.widget.CurrentAnimation.StartsWith("Collapse"))
										{
											Toolbox.CreateListAndAdd(ref collapseMap, cell.Item.widget);
										}
									}
								}
								if (cell.state == CellState.Dying || cell.state == CellState.DyingSpiral)
								{
									if (hasModifier)
									{
										if (modifiedItemPositions == null)
										{
											modifiedItemPositions = new List<IntVector2>();
										}
										modifiedItemPositions.Add(new IntVector2(x, y));
									}
									dyingCells.Add(new IntVector2(x, y));
								}
								m.breakScore += BreakCellHelper(x, y, false, damageReason, BreakType.Default);
								AreaBob(x, y);
							}
							if (cell.hasButter)
							{
								butter = true;
							}
						}
					}
				}
				if (collapseCenterMap != null)
				{
					foreach (var w in collapseCenterMap)
					{
						var parent = w.Parent;
						// Each centre collapse widget is moved to index 0 of its parent's Nodes,
						// unless it is already there.
						if (parent.Nodes[0] != w)
						{
							w.Unlink();
							parent.PushNode(w);
						}
					}
				}
				if (butter)
				{
					// Butter spreads to every dying, unbuttered cell of any match that already has
					// a buttered cell, and this repeats until stable. It ends because each round
					// butters the cells that made the match qualify.
					bool changed;
					do
					{
						changed = false;
						foreach (var m in matches)
						{
							bool hasButter = false, hasDyingCell = false;
							for (int x = m.lt.X; x <= m.rb.X; x++)
							{
								for (int y = m.lt.Y; y <= m.rb.Y; y++)
								{
									if (cells[x, y].hasButter)
									{
										hasButter = true;
									}
									else if (dyingCells.Contains(new IntVector2(x, y)))
									{
										hasDyingCell = true;
									}
								}
							}
							if (hasButter && hasDyingCell)
							{
								for (int x = m.lt.X; x <= m.rb.X; x++)
								{
									for (int y = m.lt.Y; y <= m.rb.Y; y++)
									{
										var cell = cells[x, y];
										if (dyingCells.Contains(new IntVector2(x, y)))
										{
											AnimateButterShowing(cell);
											cell.hasButter = true;
										}
									}
								}
								changed = true;
							}
						}
					} while (changed);
				}
				if (swapData != null)
				{
					swapData.hitCellsByMatch = dyingCells;
				}
			}
			// Runs after match processing. A cell still in TestingForMatch whose partner, one step
			// along direction, is also still TestingForMatch made no match: both items swap back.
			// The partner then no longer qualifies, so each pair is handled once; a cell with no
			// waiting partner just rests.
			if (swapTestNeeded)
			{
				for (int x = 0; x < width; x++)
				{
					for (int y = 0; y < height; y++)
					{
						Cell cell = cells[x, y];
						if (cell != null && cell.state == CellState.TestingForMatch)
						{
							Cell pair = cells[x + cell.direction.X, y + cell.direction.Y];
							if (pair != null && pair.state == CellState.TestingForMatch)
							{
								SwapItems(cell, pair);
								cell.state = CellState.SwappingBackward;
								cell.timer = 0;
								pair.state = CellState.SwappingBackward;
								pair.timer = 0;
								The.SoundManager.PlaySound("Swap", null, 0f, 50);
							}
							else
							{
								cell.state = CellState.Idle;
							}
						}
					}
				}
			}

			if (modifiedItemPositions != null)
			{
				foreach (var p in modifiedItemPositions)
				{
					// Mystery bags on a cell where a bonus is about to spawn are skipped. Other
					// bags are recorded as opened, and every remaining modified item fires with
					// chain counter 0.
					if (GetCell(p).Item.modifier == ModType.MysteryBag)
					{
						if (Toolbox.SafeContains(flashBonusMap, p) ||
							Toolbox.SafeContains(areaBombMap, p) ||
							Toolbox.SafeContains(verticalMap, p) ||
							Toolbox.SafeContains(horizontalMap, p) ||
							Toolbox.SafeContains(kiteWidgetMap, p))
						{
							continue;
						}
						if (matchInfo != null)
						{
							Toolbox.CreateListAndAdd(ref matchInfo.OpenedMysteryBoxes, p);
						}
					}
					FireBonus(p, true, BreakType.Default, null, 0);
				}
			}

			if (flashBonusMap != null)
			{
				// Bonuses spawn in the order flash, area, vertical, horizontal, kite. Each type
				// plays its own sound and stops the plain match sound. New bonuses are added to
				// DontHitItems so that the active swipe bonus does not set them off.
				The.SoundManager.PlaySound("LightningAppear", null, 0f, 50);
				playMatchSound = false;
				foreach (var p in flashBonusMap)
				{
					var cell = SpawnBonus(p, ItemKind.ItemFlashBombKind, collapseMap);
					if (swapData?.swipeBonusActivation != null)
					{
						Toolbox.CreateListAndAdd(ref swapData.swipeBonusActivation.DontHitItems, cell.Item);
					}
				}

			}

			if (areaBombMap != null)
			{
				The.SoundManager.PlaySound("BombAppear", null, 0f, 50);
				playMatchSound = false;
				foreach (var p in areaBombMap)
				{
					var cell = SpawnBonus(p, ItemKind.AreaBomb, collapseMap);
					if (swapData?.swipeBonusActivation != null)
					{
						Toolbox.CreateListAndAdd(ref swapData.swipeBonusActivation.DontHitItems, cell.Item);
					}
				}

			}
			if (verticalMap != null)
			{
				The.SoundManager.PlaySound("LineAppear", null, 0f, 50);
				playMatchSound = false;
				foreach (var p in verticalMap)
				{
					var cell = SpawnBonus(p, ItemKind.VerticalBomb, collapseMap);
					if (swapData?.swipeBonusActivation != null)
					{
						Toolbox.CreateListAndAdd(ref swapData.swipeBonusActivation.DontHitItems, cell.Item);
					}
				}
			}
			if (horizontalMap != null)
			{
				The.SoundManager.PlaySound("LineAppear", null, 0f, 50);
				playMatchSound = false;
				foreach (var p in horizontalMap)
				{
					var cell = SpawnBonus(p, ItemKind.HorizontalBomb, collapseMap);
					if (swapData?.swipeBonusActivation != null)
					{
						Toolbox.CreateListAndAdd(ref swapData.swipeBonusActivation.DontHitItems, cell.Item);
					}
				}
			}
			if (kiteWidgetMap != null)
			{
				The.SoundManager.PlaySound("KiteAppear", null, 0f, 50);
				playMatchSound = false;
				foreach (var p in kiteWidgetMap)
				{
					var cell = SpawnBonus(p, ItemKind.Kite, collapseMap);
					if (swapData?.swipeBonusActivation != null)
					{
						Toolbox.CreateListAndAdd(ref swapData.swipeBonusActivation.DontHitItems, cell.Item);
					}
				}
			}
			if (matches != null)
			{
				// Clears the flags set at the start of match processing, but only when matches
				// were processed.
				ResetMatchProcessingFlags();
			}

			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					Cell cell = cells[x, y];
					// An idle, unblocked, unchained, ice-free cornerstone on a target cell is
					// delivered: it dies, scores, raises CornerstoneDropped and locks the cell
					// from falling for 0.2 s.
					if (cell != null && cell.Item != null && cell.state == CellState.Idle &&
						cell.cornerstoneTarget && cell.Item.kind == ItemKind.ItemCornerstoneKind &&
						cell.blocked == CellBlocker.None && !cell.IsChained && !cell.IsIce
					)
					{
						Die(cell, new DamageReason("Cornerstone fall"));
						AddScore(new IntVector2(x, y), The.Config.DeliverCornerstoneScore);
						The.SoundManager.PlaySound("CornerStoneDown", "CornerStoneDown", 0f, 200);
						CornerstoneDropped?.Invoke(cell.Item);
						cell.LockFromFalling(0.2f);
					}
					if (cell != null)
					{
						// Any moving item, falling lock or pending damage holds idleSteps at 2;
						// this method only sets it and never lowers it.
						if ((cell.Item != null && cell.state != CellState.Idle) ||
							cell.lockedFromFallingTimer > 0 ||
							cell.DamagePending)
						{
							idleSteps = 2;
						}
					}
				}
			}
			if (!baffleWallsBoard.AreBreakListsEmpty())
			{
				idleSteps = 2;
			}
			if (!IsProcessingTurn())
			{
				// While no turn is being processed, the move finder gets up to five steps per
				// frame. Each step that finishes reports whether a reshuffle is needed, which is
				// when no move was found.
				for (var i = 0; i < 5; i++)
				{
					if (movesFinder.Advance())
					{
						bool reshuffleNeeded = movesFinder.FoundMoves.Count == 0;
						OnAllMovesFound(reshuffleNeeded);
					}
				}
			}

			// Hidden objects update last, after all cell changes of this frame.
			foreach (var ho in HiddenObjects)
			{
				ho.Update(this, dt);
			}
		}
	}
}
