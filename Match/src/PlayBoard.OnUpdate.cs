/*
 * Runs the per-frame update of the play board. It first maps the mouse into a board cell. A press
 * or release then goes either to the active power-up mode (shovel, waterfall, stripes, wind,
 * earthquake, shuffle) or to ordinary selection, tap and swap handling, and all of that is skipped
 * while control is locked. After input it advances tasks, item lifetimes, the drag-to-swap
 * gesture, timers, falling items, tornado motion and board state, in that order. Queued cell
 * scores are merged, shown as floating widgets and cleared, and sound flags raised during the
 * frame are turned into one play each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match;
using Match.Testing;
using Yuzu;

namespace Match
{
	public partial class PlayBoard : Board
	{
		/// <summary>
		/// Called every frame with the elapsed time in delta. Timers below count up or down by
		/// delta, so their thresholds are in the same unit.
		/// </summary>
		protected override void OnUpdate(float delta)
		{
			// In test mode both the logic and math generators are reseeded every frame from one
			// generator with a fixed seed, so a run with the same sequence of frames repeats its
			// random choices.
			if (this.isTestMode)
			{
				if (this.testModeFrameRandom == null)
				{
					// Created lazily once, so the per-frame seed sequence continues across frames
					// instead of restarting.
					this.testModeFrameRandom = new Random(12358);
				}
				Toolbox.LogicRng = new Random(this.testModeFrameRandom.Next());
				Mathf.RandomGenerator = new Random(this.testModeFrameRandom.Next());
			}
			this.tick++;
			// The inverse of the frame's local-to-world transform maps the world mouse position
			// into frame-local coordinates, where cell (0,0) starts at the origin.
			Matrix32 matrix = ((Widget)this.frame).LocalToWorldTransform;
			matrix = matrix.CalcInversed();
			Vector2 vector = matrix.TransformVector(((Widget)this.frame).Input.MousePosition);
			// Math.Floor rather than a plain cast keeps positions left of or above the board
			// negative. For example, X = -10 with cell width 64 gives -0.156, which floors to -1,
			// while a cast would give 0 and land on a real cell.
			int num = (int)Math.Floor((double)(vector.X / base.CellSize.X));
			int num2 = (int)Math.Floor((double)(vector.Y / base.CellSize.Y));
			this.mouseCell = new IntVector2(num, num2);
			// MatchAround states are refreshed before input, so the IsCompleted check in the
			// shovel branch sees this frame's state.
			foreach (MatchAround current in this.MatchArounds)
			{
				current.RefreshState();
			}
			bool flag = Bot.Running;
			if (flag)
			{
				Bot.OnBoardUpdate(delta, this.Cells);
			}
			// Every input branch below is skipped while control is locked or cheat-locked. The
			// bookkeeping after this block still runs every frame.
			if (!this.LockControl() && !this.CheatLocked)
			{
				bool flag2 = this.IsInPowerUpMode(PowerUpType.Shovel);
				if (flag2)
				{
					this.ResetSelectedCell();
					// Each power-up branch acts on a fresh press of the left button over a valid
					// cell. Squeezed cells are ignored and the mode stays active.
					bool flag3 = ((Widget)this.frame).Input.WasMousePressed(0) && this.IsValidCell(this.mouseCell);
					if (flag3)
					{
						Cell cell = this.GetCell(this.mouseCell);
						bool flag4 = !cell.isSqueezed;
						if (flag4)
						{
							DamageReason reason = new DamageReason("Shovel", null);
							// The duration returned by the shovel effect becomes the auto-break
							// delay, so the cell breaks when the effect ends. The item is passed
							// to the effect only when the cell has no blocker.
							bool flag5 = this.IsBreakableByShovel(cell);
							if (flag5)
							{
								this.PowerUpMode = null;
								DelegateExtensions.SafeInvoke<IntVector2>(this.PowerUpActivated, this.mouseCell);
								float num3 = this.FireShovelEffect(this.CellCenter(this.mouseCell), (cell.blocked == CellBlocker.None) ? cell.Item : null);
								cell.SetAutoBreakTimer(num3, reason, BreakType.Shovel, false);
								cell.lockedFromFallingTimer = 1.2f;
								this.BeginTurn(true);
							}
							else
							{
								// A cell the shovel cannot break may still belong to an unfinished
								// MatchAround, which is then broken as a whole, with the effect
								// fired at its center. In any other case the press does nothing
								// and the mode stays on.
								bool isMatchAround = cell.IsMatchAround;
								if (isMatchAround)
								{
									MatchAround matchAround = this.GetMatchAround(this.mouseCell.X, this.mouseCell.Y);
									bool flag6 = matchAround != null && !matchAround.IsCompleted;
									if (flag6)
									{
										matchAround.AutoBreak(cell, this.FireShovelEffect(matchAround.CalcCenter(this), null), reason);
										this.PowerUpMode = null;
										DelegateExtensions.SafeInvoke<IntVector2>(this.PowerUpActivated, this.mouseCell);
										this.BeginTurn(true);
									}
								}
							}
						}
					}
				}
				else
				{
					bool flag7 = this.IsInPowerUpMode(PowerUpType.Waterfall);
					if (flag7)
					{
						this.ResetSelectedCell();
						bool flag8 = ((Widget)this.frame).Input.WasMousePressed(0) && this.IsValidCell(this.mouseCell);
						if (flag8)
						{
							// Waterfall breaks every cell of the pressed column. num4 is the first
							// row, height is the end row (exclusive) and height2 feeds the delays;
							// all three default to the full board height.
							int x = this.mouseCell.X;
							DamageReason reason2 = new DamageReason("Waterfall", null);
							int num4 = 0;
							int height = this.height;
							int height2 = this.height;
							bool isLongboard = this.IsLongboard;
							// On a longboard whose current active area is horizontal, only rows
							// First through Last are hit.
							if (isLongboard)
							{
								LongboardActiveArea longboardActiveArea = this.LongboardActiveAreas[this.CurrentLongboardAreaIndex];
								bool flag9 = longboardActiveArea.Direction == LongboardDirection.Horizontal;
								if (flag9)
								{
									num4 = longboardActiveArea.First;
									height = longboardActiveArea.Last + 1;
									height2 = longboardActiveArea.Last + 1;
								}
							}
							for (int i = num4; i < height; i++)
							{
								Cell cell2 = this.cells[x, i];
								bool flag10 = cell2 != null;
								if (flag10)
								{
									// Rows with a larger index get a shorter delay, so they break
									// first. For example, with height2 = 9, row 8 waits 0.32 and
									// row 0 waits 0.72.
									float delay = 0.27f + (float)(height2 - i) * 0.05f;
									bool flag11 = !cell2.IsMatchAround;
									if (flag11)
									{
										cell2.SetAutoBreakTimer(delay, reason2, BreakType.Waterfall, false);
									}
									else
									{
										this.GetMatchAround(x, i).AutoBreak(cell2, delay, reason2);
									}
									// The fall lock is the same for the whole column. It is always
									// longer than the largest break delay: 0.3 + height2*0.05 is
									// more than 0.27 + (height2-num4)*0.05, so nothing refills the
									// column before its last cell breaks.
									cell2.lockedFromFallingTimer = 0.3f + (float)height2 * 0.05f;
								}
							}
							this.PowerUpMode = null;
							DelegateExtensions.SafeInvoke<IntVector2>(this.PowerUpActivated, this.mouseCell);
							Vector2 vector2 = this.CellCenter(this.mouseCell);
							// The effect keeps the pressed column's X. Its Y is the average of the
							// centers of rows num4 and height.
							vector2.Y = (this.CellCenter(new IntVector2(0, num4)) + this.CellCenter(new IntVector2(0, height))).Y / 2f;
							this.FireEffect("WaterfallFX", vector2, "Start", true);
							this.BeginTurn(true);
						}
					}
					else
					{
						bool flag12 = this.IsInPowerUpMode(PowerUpType.Stripes);
						if (flag12)
						{
							this.ResetSelectedCell();
							// Stripes works as press, then drag: a press selects an eligible cell,
							// and moving onto another cell picks the direction. A release before
							// that hides the marker and drops the selection.
							bool flag13 = ((Widget)this.frame).Input.WasMouseReleased(0);
							if (flag13)
							{
								bool flag14 = this.IsValidCell(this.stripesSelectedCell);
								if (flag14)
								{
									((Node)this.anims["PaintStripes"]).RunAnimation("Hide", null);
								}
								this.stripesSelectedCell = LogicBoard.InvalidCell;
							}
							else
							{
								// Runs only while a cell is selected and the mouse has moved onto
								// a different cell.
								bool flag15 = this.IsValidCell(this.stripesSelectedCell) && this.mouseCell != this.stripesSelectedCell;
								if (flag15)
								{
									// Staying in the same column makes a vertical bomb, and any
									// other move makes a horizontal one. From (3,4), moving to
									// (3,5) gives VerticalBomb, while (4,4) or the diagonal (4,5)
									// give HorizontalBomb.
									ItemKind itemKind = (this.mouseCell.X == this.stripesSelectedCell.X) ? ItemKind.VerticalBomb : ItemKind.HorizontalBomb;
									Cell cell3 = this.GetCell(this.stripesSelectedCell);
									// Eligibility is checked again because the cell may have
									// changed since it was selected. If it fails, the marker just
									// hides and the mode stays on.
									bool flag16 = !cell3.isSqueezed && (cell3.blocked == CellBlocker.None || cell3.IsChained) && cell3.Item != null && (int)cell3.Item.kind >= 0 && (int)cell3.Item.modifier == 0;
									if (flag16)
									{
										cell3.Item.kind = itemKind;
										this.PowerUpMode = null;
										// Unlike the other power-ups, stripes reports InvalidCell
										// and does not call BeginTurn.
										DelegateExtensions.SafeInvoke<IntVector2>(this.PowerUpActivated, LogicBoard.InvalidCell);
										((Node)this.anims["PaintStripes"]).RunAnimation((itemKind == ItemKind.VerticalBomb) ? "HideVert" : "HideHoriz", null);
									}
									else
									{
										((Node)this.anims["PaintStripes"]).RunAnimation("Hide", null);
									}
									this.stripesSelectedCell = LogicBoard.InvalidCell;
								}
								else
								{
									bool flag17 = ((Widget)this.frame).Input.WasMousePressed(0) && this.IsValidCell(this.mouseCell);
									if (flag17)
									{
										Cell cell4 = this.GetCell(this.mouseCell);
										bool flag18 = !cell4.isSqueezed && (cell4.blocked == CellBlocker.None || cell4.IsChained);
										if (flag18)
										{
											Item item = cell4.Item;
											bool flag19 = item != null && (int)item.kind >= 0 && (int)item.modifier == 0;
											if (flag19)
											{
												this.stripesSelectedCell = this.mouseCell;
												this.anims["PaintStripes"].Position = this.CellCenter(this.stripesSelectedCell);
												((Node)this.anims["PaintStripes"]).RunAnimation("Show", null);
											}
										}
									}
								}
							}
						}
						else
						{
							bool flag20 = this.IsInPowerUpMode(PowerUpType.Wind);
							if (flag20)
							{
								this.ResetSelectedCell();
								// Wind takes two presses on cells accepted by CanSwapWithCrane.
								// Pressing the selected cell again deselects it, and pressing a
								// different cell swaps the two through HandleWindPowerup.
								bool flag21 = ((Widget)this.frame).Input.WasMousePressed(0) && this.CanSwapWithCrane(this.mouseCell);
								if (flag21)
								{
									DelegateExtensions.SafeInvoke(this.TutorialConditionDone);
									bool flag22 = this.IsValidCell(this.windSelectedCell);
									if (flag22)
									{
										bool flag23 = this.windSelectedCell != this.mouseCell;
										if (flag23)
										{
											Cell cell5 = this.GetCell(this.windSelectedCell);
											Cell cell6 = this.GetCell(this.mouseCell);
											// A swap needs an item in at least one of the two
											// cells. Two empty cells just move the selection.
											bool flag24 = cell5.Item != null || cell6.Item != null;
											if (flag24)
											{
												// Invoked directly rather than through SafeInvoke,
												// so HandleWindPowerup must be set whenever wind
												// mode can be active.
												this.HandleWindPowerup.Invoke(this.windSelectedCell, this.mouseCell);
												this.PowerUpMode = null;
												this.ResetWindSelectedCell();
												DelegateExtensions.SafeInvoke<IntVector2>(this.PowerUpActivated, LogicBoard.InvalidCell);
												this.BeginTurn(true);
											}
											else
											{
												this.SetWindSelectedCell();
											}
										}
										else
										{
											this.ResetWindSelectedCell();
										}
									}
									else
									{
										this.SetWindSelectedCell();
									}
								}
							}
							else
							{
								bool flag25 = this.IsInPowerUpMode(PowerUpType.Earthquake);
								if (flag25)
								{
									this.ResetSelectedCell();
									// Earthquake also accepts a press inside the board placeholder
									// that misses every valid cell. In that case only random
									// targets are hit.
									bool flag26 = ((Widget)this.frame).Input.WasMousePressed(0) && (this.IsValidCell(this.mouseCell) || this.IsMouseWithinBoardPlaceholder());
									if (flag26)
									{
										DamageReason earthquakeReason = new DamageReason("Earthquake", null);
										int num5 = 1;
										bool flag27 = false;
										// Shared filter for every earthquake target. It excludes
										// tornado-held, deep-desert and locked cells, cells with
										// damage pending, cells locked by the longboard, and full
										// waffles.
										Func<Cell, bool> canHit = (Cell c) => c.blockedByTornado == 0 && c.blocked != CellBlocker.DeepDesert && c.blocked != CellBlocker.Lock && !c.DamagePending && !c.isLockedByLongboard && (!c.IsWaffle || !c.IsWaffleFull);
										// Five hits are scheduled, hit j breaking at j*0.25 (0.25
										// to 1.25). The first hit goes to the pressed cell if it
										// passes canHit.
										for (int j = 1; j <= 5; j++)
										{
											bool flag28 = j == num5 && this.IsValidCell(this.mouseCell);
											if (flag28)
											{
												Cell cell7 = this.GetCell(this.mouseCell);
												bool flag29 = canHit(cell7);
												if (flag29)
												{
													cell7.SetAutoBreakTimer((float)j * 0.25f, earthquakeReason, BreakType.Earthquake, false);
													cell7.lockedFromFallingTimer = 1f;
													flag27 = true;
													continue;
												}
											}
											// When a hit has no pressed-cell target, it picks one
											// random cell by priority: armoured cells first, then
											// blocked cells, then cells whose item has a
											// non-negative kind or is trash. ForRandomIn's result
											// reports whether a cell was found.
											bool flag30 = Toolbox.ForRandomIn<Cell>(this.SpecificCells((Cell cell) => cell.armour != 0 && canHit(cell)), delegate(Cell cell)
											{
												cell.SetAutoBreakTimer((float)j * 0.25f, earthquakeReason, BreakType.Earthquake, false);
												cell.lockedFromFallingTimer = 1f;
											}, null);
											flag27 |= flag30;
											bool flag31 = !flag30;
											if (flag31)
											{
												bool flag32 = Toolbox.ForRandomIn<Cell>(this.SpecificCells((Cell cell) => (int)cell.blocked != 0 && canHit(cell)), delegate(Cell cell)
												{
													cell.SetAutoBreakTimer((float)j * 0.25f, earthquakeReason, BreakType.Earthquake, false);
													cell.lockedFromFallingTimer = 1f;
												}, null);
												flag27 |= flag32;
												bool flag33 = !flag32;
												if (flag33)
												{
													flag27 |= Toolbox.ForRandomIn<Cell>(this.SpecificCells(delegate(Cell cell)
													{
														bool flag34 = cell.Item != null;
														if (flag34)
														{
															bool flag35 = (int)cell.Item.kind >= 0 || cell.Item.IsTrash;
															if (flag35)
															{
																return canHit(cell);
															}
														}
														return false;
													}), delegate(Cell cell)
													{
														cell.SetAutoBreakTimer((float)j * 0.25f, earthquakeReason, BreakType.Earthquake, false);
														cell.lockedFromFallingTimer = 1f;
													}, null);
												}
											}
										}
										// The mode ends only if at least one hit was scheduled. A
										// press that finds no target leaves earthquake mode
										// active.
										bool flag36 = flag27;
										if (flag36)
										{
											this.PowerUpMode = null;
											DelegateExtensions.SafeInvoke<IntVector2>(this.PowerUpActivated, this.mouseCell);
											this.BeginTurn(true);
										}
									}
								}
								else
								{
									bool flag37 = this.IsInPowerUpMode(PowerUpType.Shuffle);
									if (flag37)
									{
										this.ResetSelectedCell();
										bool flag38 = ((Widget)this.frame).Input.WasMousePressed(0) && (this.IsValidCell(this.mouseCell) || this.IsMouseWithinBoardPlaceholder());
										if (flag38)
										{
											// Shuffle only clears the mode and raises
											// PowerUpActivated with the pressed cell. No cell is
											// changed here.
											this.PowerUpMode = null;
											DelegateExtensions.SafeInvoke<IntVector2>(this.PowerUpActivated, this.mouseCell);
										}
									}
									else
									{
										Cell cellSafe = this.GetCellSafe(this.mouseCell);
										// A cell is swappable when it exists, has no blocker and
										// is not a big drop. An off-board mouse cell gives null
										// and is never swappable.
										bool isMouseCellSwappable = cellSafe != null && (int)cellSafe.blocked == 0 && !this.IsBigDrop(cellSafe);
										// Returns the unit step from the selected cell to the
										// mouse cell when they are neighbours in a prime
										// direction, both are idle, and the selected cell holds an
										// unblocked item. Otherwise it returns InvalidCell. It is
										// a delegate so it reads selectedCell when called, which
										// is after a press may have changed it.
										Func<IntVector2> isMouseCellNextToSelected = delegate
										{
											bool flag39 = !this.IsValidCell(this.selectedCell) || !isMouseCellSwappable;
											IntVector2 result;
											if (flag39)
											{
												result = LogicBoard.InvalidCell;
											}
											else
											{
												Cell cell8 = this.cells[this.selectedCell.X, this.selectedCell.Y];
												Cell cell9 = this.cells[this.mouseCell.X, this.mouseCell.Y];
												bool flag40 = cell8.Item != null && cell8.state == CellState.Idle && cell9.state == CellState.Idle && cell8.blocked == CellBlocker.None;
												if (flag40)
												{
													IntVector2 vector3 = this.mouseCell - this.selectedCell;
													foreach (IntVector2 current in Toolbox.PrimeDirections)
													{
														bool flag41 = vector3 == current;
														if (flag41)
														{
															return current;
														}
													}
												}
												result = LogicBoard.InvalidCell;
											}
											return result;
										};
										// A press records the frame-local click point and starts
										// the hold. The drag gesture further down uses both.
										bool flag42 = ((Widget)this.frame).Input.WasMousePressed(0) && isMouseCellSwappable && !this.GetCell(this.mouseCell).isSqueezed;
										if (flag42)
										{
											this.mouseClickPosition = vector;
											this.mouseHold = true;
											this.mouseHoldTime = 0f;
											bool flag43 = this.selectedCell != this.mouseCell;
											if (flag43)
											{
												// A press next to a valid selection keeps that
												// selection, so the release or drag can swap. Any
												// other swappable cell becomes the new selection,
												// wrapped in the before/after change hooks.
												bool flag44 = isMouseCellSwappable && isMouseCellNextToSelected() == LogicBoard.InvalidCell;
												if (flag44)
												{
													this.BeforeSelectedCellChange();
													this.selectedCell = this.mouseCell;
													Action onCellSelected = this.OnCellSelected;
													if (onCellSelected != null)
													{
														onCellSelected();
													}
													this.AfterSelectedCellChange();
												}
											}
											else
											{
												// Pressing the already-selected cell arms a possible
												// double tap, which is resolved on release.
												this.pressedOnSelectedCell = true;
											}
										}
										bool flag45 = ((Widget)this.frame).Input.WasMouseReleased(0);
										if (flag45)
										{
											bool flag46 = false;
											// A double tap needs the press and the release both on
											// the selected cell, plus CanDoubleTapCell. When one
											// is performed, the swap check is skipped.
											bool flag47 = this.pressedOnSelectedCell && this.IsValidCell(this.selectedCell) && this.selectedCell == this.mouseCell;
											if (flag47)
											{
												Cell cell10 = this.GetCell(this.selectedCell);
												bool flag48 = this.CanDoubleTapCell(cell10);
												if (flag48)
												{
													this.PerformDoubleTap(cell10);
													flag46 = true;
												}
											}
											bool flag49 = !flag46;
											if (flag49)
											{
												// Releasing on a neighbour of the selection swaps
												// toward it. The release always ends the hold.
												IntVector2 intVector = isMouseCellNextToSelected();
												bool flag50 = intVector != LogicBoard.InvalidCell;
												if (flag50)
												{
													this.TrySwapOrSwing(this.selectedCell, intVector.X, intVector.Y);
												}
											}
											this.mouseHold = false;
										}
									}
								}
							}
						}
					}
				}
			}
			// Runs even while control is locked, so the double-tap arm is dropped once the
			// selection is gone or the button is up.
			bool flag51 = this.pressedOnSelectedCell;
			if (flag51)
			{
				bool flag52 = !this.IsValidCell(this.selectedCell) || !((Widget)this.frame).Input.IsMousePressed(0);
				if (flag52)
				{
					this.pressedOnSelectedCell = false;
				}
			}
			// Leaving wind or stripes mode discards any half-made selection from that mode.
			bool flag53 = !this.IsInPowerUpMode(PowerUpType.Wind);
			if (flag53)
			{
				this.ResetWindSelectedCell();
			}
			bool flag54 = !this.IsInPowerUpMode(PowerUpType.Stripes) && this.IsValidCell(this.stripesSelectedCell);
			if (flag54)
			{
				this.stripesSelectedCell = LogicBoard.InvalidCell;
			}
			this.tasks.Update(delta);
			this.softTasks.Update(delta);
			// Every item on the board ages by delta, including items in cells that are busy.
			for (int k = 0; k < this.width; k++)
			{
				for (int l = 0; l < this.height; l++)
				{
					bool flag56 = this.cells[k, l] != null;
					if (flag56)
					{
						Item item2 = this.cells[k, l].Item;
						bool flag57 = item2 != null;
						if (flag57)
						{
							item2.LifeTimer += delta;
						}
					}
				}
			}
			// mouseClickPosition is already frame-local, so it is divided by the cell size with no
			// transform. This runs every frame, but it is used only while the button is held.
			IntVector2 clickCell = new IntVector2((int)Math.Floor((double)(this.mouseClickPosition.X / base.CellSize.X)), (int)Math.Floor((double)(this.mouseClickPosition.Y / base.CellSize.Y)));
			float num6 = 30f;
			float num7 = 90f - num6;
			Vector2 vector4 = vector - this.mouseClickPosition;
			// Direction of the drag since the press, in degrees, wrapped to 0–360.
			float num8 = Mathf.Wrap360(57.295776f * Mathf.Atan2(vector4));
			bool flag58 = this.mouseHold;
			if (flag58)
			{
				bool flag59 = false;
				for (int m = 0; m < 4; m++)
				{
					// The drag is diagonal when its angle lies strictly inside one of four bands,
					// each 30 wide and centred between two axes: (30,60), (120,150), (210,240) and
					// (300,330).
					bool flag60 = num8 > num6 + (float)(90 * m) && num8 < num7 + (float)(90 * m);
					if (flag60)
					{
						flag59 = true;
						break;
					}
				}
				bool flag61 = flag59;
				if (flag61)
				{
					// A diagonal drag cannot swap. Once it is longer than 1.3 cells it cancels the
					// selection, but the hold continues.
					bool flag62 = vector4.Length > base.CellSize.X * 1.3f;
					if (flag62)
					{
						this.ResetSelectedCell();
					}
				}
				else
				{
					// Directions are tested right, left, down, up, in that order. Each fires when
					// the mouse has entered the next column or row, or has moved more than half a
					// cell. With a cell width of 64, a drag of +33 in X swaps right. A hold that
					// reaches no threshold carries on to later frames.
					bool flag63 = num > clickCell.X || vector4.X > base.CellSize.X * 0.5f;
					if (flag63)
					{
						this.TrySwapOrSwing(clickCell, 1, 0);
						this.mouseHold = false;
					}
					else
					{
						bool flag64 = num < clickCell.X || vector4.X < -base.CellSize.X * 0.5f;
						if (flag64)
						{
							this.TrySwapOrSwing(clickCell, -1, 0);
							this.mouseHold = false;
						}
						else
						{
							bool flag65 = num2 > clickCell.Y || vector4.Y > base.CellSize.Y * 0.5f;
							if (flag65)
							{
								this.TrySwapOrSwing(clickCell, 0, 1);
								this.mouseHold = false;
							}
							else
							{
								bool flag66 = num2 < clickCell.Y || vector4.Y < -base.CellSize.Y * 0.5f;
								if (flag66)
								{
									this.TrySwapOrSwing(clickCell, 0, -1);
									this.mouseHold = false;
								}
							}
						}
					}
				}
				this.mouseHoldTime += delta;
			}
			// When blockSpawnTimer runs out, every cell in the DyingSpecial state loses its item,
			// which is unanimated first, and becomes Idle again. Resetting the timer to 0 makes
			// this happen once per start of the timer.
			bool flag67 = this.blockSpawnTimer > 0f;
			if (flag67)
			{
				this.blockSpawnTimer -= delta;
				bool flag68 = this.blockSpawnTimer <= 0f;
				if (flag68)
				{
					this.blockSpawnTimer = 0f;
					for (int n = 0; n < this.width; n++)
					{
						for (int num9 = 0; num9 < this.height; num9++)
						{
							Cell cell11 = this.cells[n, num9];
							bool flag69 = cell11 != null && cell11.state == CellState.DyingSpecial;
							if (flag69)
							{
								bool flag70 = cell11.Item != null;
								if (flag70)
								{
									this.UnAnimateItem(cell11.Item);
								}
								cell11.Item = null;
								cell11.state = CellState.Idle;
							}
						}
					}
				}
			}
			this.UpdateWalkers(delta);
			// bonusPitch returns to 1 once its timer runs out. The timer is then held at 0 instead
			// of going more negative.
			this.bonusPitchTimer -= delta;
			bool flag71 = this.bonusPitchTimer <= 0f;
			if (flag71)
			{
				this.bonusPitch = 1f;
				this.bonusPitchTimer = 0f;
			}
			// Cleared before the drop, so only a landing during this frame's drop triggers the
			// single GemFall sound, with a random variant and a pitch between 0.9 and 1.1.
			this.somethingLanded = null;
			this.DropItemsContinuous();
			this.ReplaceRandomKindItemsWithColoredItems();
			bool flag73 = this.somethingLanded != null;
			if (flag73)
			{
				string landingSound = string.Format("GemFall{0}", Mathf.RandomInt(1, 5));
				float landingPitch = Mathf.RandomFloat(0.9f, 1.1f);
				The.SoundManager.PlaySound(landingSound, null, this.somethingLanded.Value, 50, landingPitch, 0.5f, 1f, false);
			}
			foreach (PlayBoard.Tornado tornado in this.tornados)
			{
				bool flag74 = tornado.moving;
				if (flag74)
				{
					// Travel time is the distance divided by 1000, but never less than 0.245. A
					// 100-long move lasts 0.245, and a 500-long move lasts 0.5.
					float num10 = (tornado.moveTarget - tornado.moveSource).Length / 1000f;
					num10 = Mathf.Max(num10, 0.245f);
					tornado.moveTime += delta;
					bool flag75 = tornado.moveTime >= num10;
					if (flag75)
					{
						DamageReason reason3 = new DamageReason("Update tornado movement", null);
						tornado.widget.Position = tornado.moveTarget;
						tornado.moving = false;
						// Both destruction flags are saved and restored around BreakCell, so a
						// tornado's breaks leave them as they were before.
						bool flag76 = this.desertPieceDestroyed;
						bool flag77 = this.sandPieceDestroyed;
						this.BreakCell(tornado.currentCell.X, tornado.currentCell.Y, true, reason3, BreakType.Tornado);
						this.desertPieceDestroyed = flag76;
						this.sandPieceDestroyed = flag77;
						Cell cell12 = this.GetCell(tornado.currentCell);
						// After the break, the cell under the tornado is marked with
						// blockedByTornado = 2, and any item still in it dies.
						cell12.blockedByTornado = 2;
						bool flag78 = cell12.Item != null;
						if (flag78)
						{
							this.Die(cell12, reason3, BreakType.Tornado, null, null);
						}
					}
					else
					{
						// Between the endpoints, the position is eased by SineSoftMotion applied
						// to the elapsed fraction.
						float t = Toolbox.SineSoftMotion(tornado.moveTime / num10);
						tornado.widget.Position = Vector2.Lerp(t, tornado.moveSource, tornado.moveTarget);
					}
				}
			}
			this.UpdateState(delta);
			// After the state update, a selected cell that is no longer idle loses its selection.
			bool flag79 = this.IsValidCell(this.selectedCell) && this.cells[this.selectedCell.X, this.selectedCell.Y].state != CellState.Idle;
			if (flag79)
			{
				this.ResetSelectedCell();
			}
			// Walks backward because entries are removed inside the loop. Each wall score is
			// folded into a Cell score at the same coord. Failing that, a vertical wall uses the
			// cell at coord+Right and a horizontal wall uses the cell at coord+Down. Unmatched
			// wall scores stay and are drawn offset below.
			for (int num11 = Enumerable.Count<PlayBoard.CellScore>(this.cellScores) - 1; num11 >= 0; num11--)
			{
				PlayBoard.CellScore cellScore = this.cellScores[num11];
				bool flag80 = cellScore.type != PlayBoard.CellScoreType.Cell;
				if (flag80)
				{
					PlayBoard.CellScore target = Enumerable.FirstOrDefault<PlayBoard.CellScore>(this.cellScores, (PlayBoard.CellScore cs) => cs.coord == cellScore.coord && cs.type == PlayBoard.CellScoreType.Cell) ?? ((cellScore.type == PlayBoard.CellScoreType.VerticalWall) ? Enumerable.FirstOrDefault<PlayBoard.CellScore>(this.cellScores, (PlayBoard.CellScore cs) => cs.coord == cellScore.coord + IntVector2.Right && cs.type == PlayBoard.CellScoreType.Cell) : null) ?? ((cellScore.type == PlayBoard.CellScoreType.HorizontalWall) ? Enumerable.FirstOrDefault<PlayBoard.CellScore>(this.cellScores, (PlayBoard.CellScore cs) => cs.coord == cellScore.coord + IntVector2.Down && cs.type == PlayBoard.CellScoreType.Cell) : null);
					bool flag81 = target != null;
					if (flag81)
					{
						target.score += cellScore.score;
						this.cellScores.RemoveAt(num11);
					}
				}
			}
			// In frame-skip mode no widgets are made, but the list is still cleared afterward, so
			// scores never pile up.
			bool flag82 = Bot.FrameSkipMode;
			if (!flag82)
			{
				foreach (PlayBoard.CellScore current3 in this.cellScores)
				{
					// Marble colors that have a prototype at their index use it. Every other score
					// uses the generic prototype.
					Widget widget = (Widget)((Match.Item.GetIsMarble(current3.color) && (int)current3.color - 0 < this.addScoreProtosNew.Length) ? this.addScoreProtosNew[(int)current3.color - 0].Clone() : this.addScoreProto.Clone());
					bool abovePowerUpEffect = current3.AbovePowerUpEffect;
					if (abovePowerUpEffect)
					{
						widget.Layer = 12;
					}
					// Combo 1 shows Super, 2 Mega, 3 Epic, and any higher value Legendary.
					bool flag83 = current3.combo > 0;
					if (flag83)
					{
						Widget scoreTextGroup = widget["ScoreTextGroup"];
						bool flag84 = current3.combo == 1;
						if (flag84)
						{
							((Node)scoreTextGroup).RunAnimation("Super", null);
						}
						else
						{
							bool flag85 = current3.combo == 2;
							if (flag85)
							{
								((Node)scoreTextGroup).RunAnimation("Mega", null);
							}
							else
							{
								bool flag86 = current3.combo == 3;
								if (flag86)
								{
									((Node)scoreTextGroup).RunAnimation("Epic", null);
								}
								else
								{
									((Node)scoreTextGroup).RunAnimation("Legendary", null);
								}
							}
						}
					}
					widget["ScoreText"].Text = current3.score.Localize("N0");
					// An explicit floatCoord overrides the cell center. Wall scores then shift
					// half a cell onto the wall between two cells.
					Vector2 vector5 = (current3.floatCoord != null) ? current3.floatCoord.Value : this.CellCenter(current3.coord);
					bool flag87 = current3.type == PlayBoard.CellScoreType.HorizontalWall;
					if (flag87)
					{
						vector5.Y += base.CellSize.Y * 0.5f;
					}
					else
					{
						bool flag88 = current3.type == PlayBoard.CellScoreType.VerticalWall;
						if (flag88)
						{
							vector5.X += base.CellSize.X * 0.5f;
						}
					}
					widget.Position = vector5;
					((Node)this.scoreContainer).PushNode(widget);
					// A score flies to its target only if a target getter exists, the widget has a
					// StartToCup animation, and the score is visible. Otherwise it plays Start and
					// destroys itself.
					bool flag89 = this.GetScoreFlyingTarget != null && ((Node)widget).TryRunAnimation("StartToCup", null, 0.0) && this.IsScoreVisible;
					if (flag89)
					{
						int score = current3.score;
						// flyingScore holds the total still in flight. It is added here and
						// subtracted when the flight ends, when the widget is disposed and
						// OnScoreAdded is raised.
						this.flyingScore += score;
						PlayBoard.FlyingCellScoreEffect flyingCellScoreEffect = new PlayBoard.FlyingCellScoreEffect(widget["ScoreTextGroup"], this.GetScoreFlyingTarget());
						flyingCellScoreEffect.OnFinish += delegate
						{
							this.flyingScore -= score;
							((Node)widget).UnlinkAndDispose();
							Action onScoreAdded = this.OnScoreAdded;
							if (onScoreAdded != null)
							{
								onScoreAdded();
							}
						};
						((Node)widget).RunAnimation("StartToCup", null);
						((Node)widget).Markers["ToCup"].CustomAction = new Action(flyingCellScoreEffect.Start);
					}
					else
					{
						widget.RunAnimationAndDie("Start", null);
					}
				}
			}
			this.cellScores.Clear();
			// A negative matchTipTimer turns tips off. The timer pauses while tips are suppressed
			// or a combo highlight is shown.
			bool flag90 = this.matchTipTimer >= 0f;
			if (flag90)
			{
				bool flag91 = this.SuppressMatchTipsFunc == null || !this.SuppressMatchTipsFunc();
				if (flag91)
				{
					bool flag92 = !this.isComboHighlightShown;
					if (flag92)
					{
						this.matchTipTimer += delta;
						// After a tip has been chosen, the shorter repeat interval from config
						// applies. A tip is shown only once the move finder has found all moves,
						// and the timer then restarts from 0.
						bool flag93 = (this.matchTipTimer > (this.choosedMatchTip.HasValue ? The.Config.MatchTipAgainTimer : this.MatchTipTimer)) && this.movesFinder.AreAllMovesFound();
						if (flag93)
						{
							this.ShowSwapTip();
							this.matchTipTimer = 0f;
						}
					}
				}
			}
			// With a modified fall direction, the wave timer pauses during screen animations,
			// transitions and initialization. Its interval is then GravityWaveInterval, and 20
			// otherwise. A negative waveTimer turns waves off.
			bool flag94 = this.haveModifiedFallDirection && (this.IsLockedByGameScreenAnimation || this.isTransitionLocked || this.ShowingInitialization);
			bool flag95 = this.waveTimer >= 0f && !flag94;
			if (flag95)
			{
				this.waveTimer += delta;
				bool flag96 = this.waveTimer > (float)(this.haveModifiedFallDirection ? this.GravityWaveInterval : 20f);
				if (flag96)
				{
					this.Wave();
					this.waveTimer = 0f;
				}
			}
			this.wallsWaveTimer += delta;
			bool flag97 = this.wallsWaveTimer > 10f;
			if (flag97)
			{
				// While board waves are off, walls do not wave either. Setting the timer to 9.5
				// makes the check run again after about 0.5 more.
				bool flag98 = this.waveTimer < 0f;
				if (flag98)
				{
					this.wallsWaveTimer = 9.5f;
				}
				else
				{
					this.WallsWave();
					this.wallsWaveTimer = 0f;
				}
			}
			bool flag99 = this.playMatchSound;
			if (flag99)
			{
				this.playMatchSound = false;
				// matchSoundIndex picks Match1 to Match5, staying on Match5 from index 4 on. From
				// index 5 the pitch rises 0.04 per step, up to index 20: index 5 gives 1.04, and
				// index 20 or more gives 1.64.
				float pitch = (this.matchSoundIndex > 4) ? (1f + (float)(Math.Min(this.matchSoundIndex, 20) - 4) * 0.04f) : 1f;
				The.SoundManager.PlaySound("Match" + (Math.Min(this.matchSoundIndex, 4) + 1).ToString(), null, 0f, 50, pitch, 0.5f, 1f, false);
				this.matchSoundIndex++;
			}
			bool flag100 = this.playBubbleSounds;
			if (flag100)
			{
				Random random = new Random();
				this.playBubbleSounds = false;
				List<int> list = new List<int>();
				// Plays one to three bubble sounds, each using a different index from 0 to
				// count-1. The first plays at once and the rest wait up to 0.3. Pitch ranges from
				// 0.75 to 1.25 and volume from 1 to 1.6.
				int num13 = random.Next(1, 4);
				list.AddRange(Enumerable.Range(0, num13));
				for (int num14 = 0; num14 < num13; num14++)
				{
					float pitch2 = (float)random.NextDouble() * 0.5f + 0.75f;
					float volume = (float)random.NextDouble() * 0.6f + 1f;
					int soundIndex = list[random.Next(0, list.Count)];
					this.bubbleSoundsToPlay.Add(new ValueTuple<Action, float>(delegate
					{
						The.SoundManager.PlaySound(string.Format("BubbleWarp{0}", soundIndex), null, 0f, 50, pitch2, 0.5f, volume, false);
					}, (num14 == 0) ? 0f : ((float)random.NextDouble() * 0.3f)));
					list.Remove(soundIndex);
				}
			}
			for (int num15 = 0; num15 < this.bubbleSoundsToPlay.Count; num15++)
			{
				ValueTuple<Action, float> item = this.bubbleSoundsToPlay[num15];
				// ValueTuple is a struct, so the reduced delay must be written back into the list.
				// After a removal the index steps back so the next entry is not skipped.
				item.Item2 -= delta;
				this.bubbleSoundsToPlay[num15] = item;
				bool flag101 = item.Item2 <= 0f;
				if (flag101)
				{
					item.Item1();
					this.bubbleSoundsToPlay.RemoveAt(num15);
					num15--;
				}
			}
			// Each flag below is raised elsewhere during the frame and cleared here before
			// playing. However many events raised it, its sound plays once per frame.
			bool flag102 = this.playStickerFallSound;
			if (flag102)
			{
				this.playStickerFallSound = false;
				The.SoundManager.PlaySound("BlockerPartlyRemoved", "Sticker", 0f, 50, 1f, 0.2f, 1f, false);
			}
			bool flag103 = this.playGalantineSound;
			if (flag103)
			{
				this.playGalantineSound = false;
				The.SoundManager.PlaySound("JellyRemove", null, 0f, 50, 1f, 0.5f, 1f, false);
			}
			bool flag104 = this.playStickerRegenerateSound;
			if (flag104)
			{
				this.playStickerRegenerateSound = false;
				The.SoundManager.PlaySound("PaperStickerBack", "Sticker", 0f, 50, 1f, 0.2f, 0.8f, false);
			}
			bool flag105 = this.playIceCubeBreakSound;
			if (flag105)
			{
				this.playIceCubeBreakSound = false;
				The.SoundManager.PlaySound("IceCracking", null, 0f, 50, 1f, 0.5f, 0.5f, false);
				The.SoundManager.PlaySound("GlassBreaking", null, 0f, 50, 1f, 0.5f, 0.5f, false);
			}
			bool flag106 = this.playChainBreakSound;
			if (flag106)
			{
				this.playChainBreakSound = false;
				The.SoundManager.PlaySound("ChainBreak", null, 0f, 50, 1f, 0.5f, 1f, false);
			}
			bool flag107 = this.playSandSound;
			if (flag107)
			{
				this.playSandSound = false;
				The.SoundManager.PlaySound("SandRemove", null, 0f, 50, 1f, 0.5f, 1f, false);
			}
			bool flag108 = this.playSandAppearSound;
			if (flag108)
			{
				this.playSandAppearSound = false;
				The.SoundManager.PlaySound("SandAppear", null, 0f, 50, 1f, 0.5f, 1f, false);
			}
			bool flag109 = this.playWallBreakSound;
			if (flag109)
			{
				this.playWallBreakSound = false;
				The.SoundManager.PlaySound("BlockerCrack", null, 0f, 20, 1f, 0.25f, 1f, false);
			}
			bool flag110 = this.playBombOffSound;
			if (flag110)
			{
				this.playBombOffSound = false;
				The.SoundManager.PlaySound("BombOff", null, 0f, 50, 1f, 0.5f, 1f, false);
			}
			bool flag111 = this.playPaperTrashRemoveSound;
			if (flag111)
			{
				this.playPaperTrashRemoveSound = false;
				The.SoundManager.PlaySound("PaperTrashRemove", null, 0f, 50, 1f, 0.5f, 0.7f, false);
			}
			bool flag112 = this.playWallDestroySound;
			if (flag112)
			{
				this.playWallDestroySound = false;
				The.SoundManager.PlaySound("WallDestroy", null, 0f, 20, 1f, 0.5f, 1f, false);
			}
			bool flag113 = this.shouldPlaySliceSound;
			if (flag113)
			{
				this.shouldPlaySliceSound = false;
				The.SoundManager.PlaySound(string.Format("MarbleSlice{0}", Mathf.RandomInt(1, 5)), null, 0f, 50, Mathf.RandomFloat(0.9f, 1.1f), 0.5f, 1f, false);
			}
			bool flag114 = this.playRaspberrySound;
			if (flag114)
			{
				this.playRaspberrySound = false;
				The.SoundManager.PlaySound("RasperryCollect", null, 0f, 50, 1f, 0.5f, 1f, false);
			}
			List<IntVector2> list2 = null;
			// Highlights follow their cell's center every frame. Those that finished their Hide
			// animation are unlinked and collected, then removed from the dictionary after the
			// loop, which cannot be changed while it is being enumerated.
			foreach (KeyValuePair<IntVector2, Widget> current4 in this.energeticHighlights)
			{
				current4.Value.Position = this.CellCenter(current4.Key);
				bool flag115 = current4.Value.IsStopped && ((Node)current4.Value).CurrentAnimation == "Hide";
				if (flag115)
				{
					Toolbox.CreateListAndAdd<IntVector2>(ref list2, current4.Key);
					((Node)current4.Value).Unlink();
				}
			}
			bool flag116 = list2 != null;
			if (flag116)
			{
				list2.ForEach(delegate(IntVector2 v)
				{
					this.energeticHighlights.Remove(v);
				});
			}
			this.UpdateComboHighlight(delta);
			bool flag117 = this.walkersContainer.Nodes.Count > 1;
			if (flag117)
			{
				// Walkers are ordered by Y, largest first. The int cast makes sub-unit differences
				// compare as equal.
				this.walkersContainer.Nodes.Sort((Node n1, Node n2) => (int)n2.AsWidget.Y - (int)n1.AsWidget.Y);
			}
			this.UpdateFinalPowerUpHighlight();
		}

		/// <summary>
		/// Returns whether the mouse lies inside the frame's parent widget, measured in that
		/// parent's own space from its origin to its size. Returns false when the frame has no
		/// parent. Earthquake and shuffle use it to accept presses that miss every cell.
		/// </summary>
		private bool IsMouseWithinBoardPlaceholder()
		{
			bool flag = ((Widget)this.frame).ParentWidget == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				Rectangle rect = new Rectangle(Vector2.Zero, ((Widget)this.frame).ParentWidget.Size);
				result = rect.Contains(((Widget)this.frame).ParentWidget.CalcMousePositionInWidgetSpace());
			}
			return result;
		}
	}
}
