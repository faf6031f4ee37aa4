/*
 * Handles the player-facing half of the board loop: the delayed combo hint, swap tips, swap and
 * swing input, and the gravity pass that moves items into empty cells. Input goes through TrySwap,
 * which validates both cells, marks them SwappingForward and plays effects. DropItemsContinuous
 * moves items one step per call with MoveItem and settles Landed cells. DropItemsSimulate and
 * SimulateDrop run the same fall rules to completion with MoveItemSimulate, which plays no
 * animation. ReplaceRandomKindItemsWithColoredItems uses SimulateDrop to learn where placeholder
 * items will rest, colours them there, then calls RestoreAfterSimulatingDrop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Testing;

namespace Match {
	public partial class PlayBoard : Board {
		/// <summary>
		/// A combo is shown only after it has stayed the best candidate for a timeout measured in
		/// delta units. Example with delta 0.016 and a 2-unit timeout: 125 calls with the same
		/// candidate (2 / 0.016 = 125) before the highlight appears. Any change of candidate
		/// restarts the count.
		/// </summary>
		private void UpdateComboHighlight(float delta) {
		    if (Bot.FrameSkipMode) return;
			if (LockControl() || IsLockedByGameScreenAnimation) {
				ClearComboHighlight();
				return;
			}
			if (SuppressMatchTipsFunc != null && SuppressMatchTipsFunc()) {
				ClearComboHighlight();
				return;
			}
			PossibleMove nextCombo = FindHighestPriorityCombo();
			// Already showing this combo, so nothing changes.
			if (nextCombo == comboHighlightPosition) {
				return;
			}
			if (nextCombo.LeftTop == LogicBoard.InvalidCell) {
				ClearComboHighlight();
				return;
			}
			// The first call with a new candidate only records it; the timer starts on the
			// following calls.
			if (nextCombo != comboHighlightCandidate) {
				comboHighlightCandidate = nextCombo;
				comboHighlightCandidateTimer = 0;
				return;
			}
			// The timeout is 1 instead of 2 only when comboOpportunities equals the configured
			// TimesToShowExtraComboHighlight.
			float timeout = (comboOpportunities == The.Config.TimesToShowExtraComboHighlight ? 1 : 2);
			comboHighlightCandidateTimer += delta;
			if (comboHighlightCandidateTimer < timeout) {
				return;
			}
			comboHighlight.Position = CellCenter(nextCombo.LeftTop);
			// Horizontal pairs rotate to 90, vertical pairs to 180.
			comboHighlight.Rotation = nextCombo.Horizontal ? 90 : 180;
			comboHighlight.RunAnimation("Show");
			isComboHighlightShown = true;
			comboHighlightPosition = nextCombo;
			var c1 = GetCell(nextCombo.LeftTop);
			// The second cell of the pair is right of LeftTop for a horizontal move and below it
			// for a vertical one.
			var c2 = GetCell(nextCombo.LeftTop + (nextCombo.Horizontal ? IntVector2.Right : IntVector2.Down));
			c1.Item.comboHighlightTimer = ComboHighlightTime;
			c2.Item.comboHighlightTimer = ComboHighlightTime;
			// Each item's direction points at its partner, so the two items lean toward each
			// other.
			c1.Item.comboHighlightDirection = nextCombo.Horizontal ? IntVector2.Right : IntVector2.Down;
			c2.Item.comboHighlightDirection = nextCombo.Horizontal ? IntVector2.Left : IntVector2.Up;
			// An energetic effect is created only once per cell coordinate; if the dictionary
			// already has one for this cell it is reused, not duplicated.
			var key = new IntVector2(c1.X, c1.Y);
			if (!energeticHighlights.ContainsKey(key)) {
				var energeticHighlight = CreateEffect("EnergeticComboHighlight", BoardLayer.ComboHighlight);
				energeticHighlight.Position = CellCenter(key);
				energeticHighlight.RunAnimation("Show");
				energeticHighlights[key] = energeticHighlight;
			}
			key = new IntVector2(c2.X, c2.Y);
			if (!energeticHighlights.ContainsKey(key)) {
				var energeticHighlight = CreateEffect("EnergeticComboHighlight", BoardLayer.ComboHighlight);
				energeticHighlight.Position = CellCenter(key);
				energeticHighlight.RunAnimation("Show");
				energeticHighlights[key] = energeticHighlight;
			}
		}

		/// <summary>
		/// Resets both the shown position and the pending candidate, so the next
		/// UpdateComboHighlight must wait the full timeout again. The hide animation and the
		/// per-item timer reset run only when a highlight is actually shown. The erase event fires
		/// on every call.
		/// </summary>
		private void ClearComboHighlight() {
			comboHighlightPosition = new PossibleMove(LogicBoard.InvalidCell, false);
			comboHighlightCandidate = comboHighlightPosition;
			comboHighlightCandidateTimer = 0;
			if (isComboHighlightShown) {
				comboHighlight.RunAnimation("Hide");
				isComboHighlightShown = false;
				foreach (var c in EnumerateCells()) {
					if (c != null && c.Item != null) {
						c.Item.comboHighlightTimer = 0;
					}
				}
				// Only entries whose widget Id is EnergeticComboHighlight get the Hide animation.
				var energeticHighlightsToShow = energeticHighlights.Where(h => h.Value.Id == "EnergeticComboHighlight");
				foreach (var item in energeticHighlightsToShow) {
					item.Value.RunAnimation("Hide");
				}
			}
			OnEraseComboHighlight.SafeInvoke();
		}

		/// <summary>
		/// Only the shown position is cleared, so the candidate and its timer stay as they are.
		/// With the same combo still best, the next UpdateComboHighlight skips the early return,
		/// finds the timer already past the timeout and shows the highlight again at once.
		/// </summary>
		public void InvalidateComboHighlightPos() {
			comboHighlightPosition = new PossibleMove(LogicBoard.InvalidCell, false);
		}

		/// <summary>
		/// For a double tap, only the tapped item is highlighted, and only if that cell can be
		/// double-tapped. For a swap, CheckMatchForTip fills the set, but when it reports matched
		/// items those replace the set. Each chosen item is un-animated and gets a match highlight
		/// timer of 2.
		/// </summary>
		private void ShowSwapTipHelper(FoundMove fm) {
			var itemsToHighlight = new HashSet<Item>();
			if (fm.type == MoveType.DoubleTap) {
				if (CanDoubleTapCell(GetCell(fm.leftTop))) {
					itemsToHighlight.Add(GetCell(fm.leftTop).Item);
				}
			} else {
				var rec = CheckMatchForTip(fm.leftTop, fm.type == MoveType.HorizontalSwap, itemsToHighlight);
				if (rec.MatchedItems != null && rec.MatchedItems.Count > 0) {
					itemsToHighlight.Clear();
					rec.MatchedItems.ForEach(i => itemsToHighlight.Add(i));
				}
			}
			foreach (var item in itemsToHighlight) {
				UnAnimateItem(item);
				item.matchHighlightTimer = 2;
			}
		}

		/// <summary>
		/// Once a tip is chosen it is kept and reshown until choosedMatchTip is cleared elsewhere.
		/// Otherwise, when MaximumPriority is set and has moves, a random one of those is used. If
		/// not, priorities 0 to 8 are tried in order, and ForRandomIn with trashingRng picks a
		/// random move from the first level that has any.
		/// </summary>
		private void ShowSwapTip() {
			if (choosedMatchTip != null) {
				ShowSwapTipHelper(choosedMatchTip.Value);
				return;
			}
			var foundMoves = movesFinder.FoundMoves;
			if (foundMoves.Count <= 0) {
				return;
			}
			if (MaximumPriority != null && MovesByPriority(foundMoves, (int)MaximumPriority).Any()) {
				choosedMatchTip = MovesByPriority(foundMoves, (int)MaximumPriority).ToList().GetRandom();
				ShowSwapTipHelper(choosedMatchTip.Value);
			}
			if (choosedMatchTip == null) {
				for (int i = 0; i <= 8; ++i) {
					if (MovesByPriority(foundMoves, i).ForRandomIn(move => {
						ShowSwapTipHelper(move);
						choosedMatchTip = move;
					}, trashingRng)) {
						break;
					}
				}
			}
		}

		/// <summary>
		/// When the swap is refused but the cell holds a free, idle, unsqueezed item, that item
		/// plays a short swing in the swipe direction. It is un-animated when the swing stops.
		/// </summary>
		public void TrySwapOrSwing(IntVector2 cellToSwap, int dirX, int dirY) {
			ResetSelectedCell();
			if (!TrySwap(cellToSwap, dirX, dirY) && IsValidCell(cellToSwap)) {
				Cell c = cells[cellToSwap.X, cellToSwap.Y];
				if (c.Item != null && c.blocked == CellBlocker.None && c.state == CellState.Idle && !c.isSqueezed) {
					var item = c.Item;
					var animation = GetSwingAnimation(dirX, dirY);
					AnimateItem(item, GetMarbleAnimationWidget(item.kind), animation);
					if (item.widget != null) {
						item.widget.AnimationStopped += () => { UnAnimateItem(item); };
					}
				}
			}
		}

		/// <summary>
		/// dirX is checked before dirY, so (1, 1) gives Right; (0, 0) throws ArgumentException.
		/// </summary>
		private static string GetSwingAnimation(int dirX, int dirY) {
			if (dirX == 1)
				return "Right";
			if (dirX == -1)
				return "Left";
			if (dirY == 1)
				return "Down";
			if (dirY == -1)
				return "Up";
			throw new ArgumentException();
		}

		/// <summary>
		/// Checks whether a swap is possible without changing anything. Both cells need an item and
		/// must be idle, unblocked, unsqueezed and free of incoming kites, with no wall between
		/// them. TrySwap applies stricter rules of its own.
		/// </summary>
		public bool CanSwap(IntVector2 from, IntVector2 dir) {
			// Rejects steps longer than one cell and diagonal steps such as (1, 1), whose summed
			// magnitude is 2.
			if (Math.Abs(dir.X) > 1 || Math.Abs(dir.Y) > 1 || Math.Abs(dir.X) + Math.Abs(dir.Y) > 1) return false;
			if (!IsValidCell(from.X, from.Y) || !IsValidCell(from.X + dir.X, from.Y + dir.Y)) return false;
			if (dir.X == 1 && IsWallOnRight(from)) return false;
			if (dir.X == -1 && IsWallOnLeft(from)) return false;
			if (dir.Y == 1 && IsWallBelow(from)) return false;
			if (dir.Y == -1 && IsWallAbove(from)) return false;
			var from1 = cells[from.X, from.Y];
			var from2 = cells[from.X + dir.X, from.Y + dir.Y];
			return !(from1.isSqueezed || from2.isSqueezed ||
			         from1.Item == null || from1.state != CellState.Idle || from1.blocked != CellBlocker.None ||
			         from2.Item == null || from2.state != CellState.Idle || from2.blocked != CellBlocker.None ||
			         from1.kitesFlyingHere > 0 || from2.kitesFlyingHere > 0);
		}
		
		/// <summary>
		/// Starts a swap. Returns false if too many pairs are already swapping, if either cell is
		/// invalid or walled off, or if the cells are not free to move. On success both cells
		/// become SwappingForward with opposite directions, the items are exchanged and the swap
		/// sound and light effect play.
		/// </summary>
		public bool TrySwap(IntVector2 cellToSwap, int dirX, int dirY) {
			var alreadySwappingCount = 0;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					var c = cells[x, y];
					if (c != null) {
						if (c.state == CellState.SwappingForward) {
							alreadySwappingCount++;
						}
					}
				}
			}
			// Each swap marks two cells, so the cell count is halved to get pairs. Example: 4
			// swapping cells give 2 pairs; with MaxSwappingPairs 2 the result 2 - 2 = 0 refuses a
			// new swap.
			alreadySwappingCount = alreadySwappingCount / 2;
			if (MaxSwappingPairs - alreadySwappingCount <= 0) {
				return false;
			}
			if (!IsValidCell(cellToSwap.X, cellToSwap.Y) || !IsValidCell(cellToSwap.X + dirX, cellToSwap.Y + dirY)) {
				return false;
			}
			if (dirX == 1 && IsWallOnRight(cellToSwap)) return false;
			if (dirX == -1 && IsWallOnLeft(cellToSwap)) return false;
			if (dirY == 1 && IsWallBelow(cellToSwap)) return false;
			if (dirY == -1 && IsWallAbove(cellToSwap)) return false;
			Cell c1 = cells[cellToSwap.X, cellToSwap.Y];
			Cell c2 = cells[cellToSwap.X + dirX, cellToSwap.Y + dirY];
			// Unlike CanSwap, the target cell may be empty here. Auto-destroy bonuses, unmatchable
			// items, tornado-blocked targets and big drops also stop the swap.
			if (c1.isSqueezed || c2.isSqueezed || 
			    c1.Item == null || c1.state != CellState.Idle || c1.blocked != CellBlocker.None || 
				c2.state != CellState.Idle || c2.blocked != CellBlocker.None || 
				c1.Item.autoDestroyBonus || (c2.Item != null && c2.Item.autoDestroyBonus) || 
				c1.Item.unmatchableItem || (c2.Item != null && c2.Item.unmatchableItem) ||
				c2.blockedByTornado != 0 || c1.kitesFlyingHere > 0 || c2.kitesFlyingHere > 0 || IsBigDrop(c1) || IsBigDrop(c2)) {
				return false;
			}
			c1.state = CellState.SwappingForward;
			c1.timer = 0;
			c1.direction = new IntVector2(dirX, dirY);
			// swapTarget is false for the cell the player moved from and true for its partner.
			c1.swapTarget = false;
			c2.state = CellState.SwappingForward;
			c2.timer = 0;
			c2.direction = new IntVector2(-dirX, -dirY);
			c2.swapTarget = true;
			// Blocker bombs keep their running animation; other items are un-animated before they
			// move.
			if (c1.Item.kind != ItemKind.ItemBlockerBombKind) {
				UnAnimateItem(c1.Item);
			}
			if (c2.Item != null && c2.Item.kind != ItemKind.ItemBlockerBombKind) {
				UnAnimateItem(c2.Item);
			}
			if (c1.Item != null && c2.Item != null) {
				var a1 = c1.Item.IsBonus && c2.Item.IsBonus;
				var a2 = c1.Item.kind == ItemKind.ItemFlashBombKind && c2.Item.kind == ItemKind.ItemFlashBombKind;
				// When two bonuses or two flash bombs are swapped together, the partner item is
				// marked lockedSwappingBonus.
				if (a1 || a2) {
					c2.Item.lockedSwappingBonus = true;
				}
			}
			if (!Bot.FrameSkipMode) {
				// An area bomb swapped with an item that is not a bonus or flash plays a shift
				// animation toward its partner, plus a board animation and an explosion sound.
				// Partners to the right or left get matching animations; up, down and any other
				// direction use Shift_Center.
				if ((c1.Item != null && c1.Item.kind == ItemKind.AreaBomb && 
				         (c2.Item == null || !c2.Item.IsBonusOrFlash)) ||
				    (c2.Item != null && c2.Item.kind == ItemKind.AreaBomb &&
				         (c1.Item == null || !c1.Item.IsBonusOrFlash))) {
					var bombCell = c1.Item != null && c1.Item.kind == ItemKind.AreaBomb ? c1 : c2;
					var passiveCell = bombCell == c1 ? c2 : c1;
					if (bombCell.Item.bonusWidget != null) {
						const float bombExplVolume = 0.6f;
						switch (DirectionHelpers.ToDirection(passiveCell.Coordinate - bombCell.Coordinate)) {
							case Direction.Right:
								bombCell.Item.bonusWidget.TryRunAnimation("Shift_Right");
								break;
							case Direction.Left:
								bombCell.Item.bonusWidget.TryRunAnimation("Shift_Left");
								break;
							default:
								bombCell.Item.bonusWidget.TryRunAnimation("Shift_Center");
								break;
						}
						FireBoardAnimation("BombShift", 0, false);
						The.SoundManager.PlaySound("BombExp", "BombExplosion", 0, 50, 1f, bombExplVolume);
					}
				}
			}
			SwapItems(c1, c2);
			ResetSelectedCell();
			The.SoundManager.PlaySound("Swap");
			if (!Bot.FrameSkipMode) {
				var animationName = dirX > 0
					? "Left_Right"
					: dirX < 0 ? "Right_Left" : dirY > 0 ? "Up_Down" : "Down_Up";
				// The light effect is centred on the edge between the two cells, half a cell from
				// the source cell's centre.
				var widget = FireEffect("MarbleLightEffect", CellCenter(cellToSwap) + new Vector2(dirX, dirY) * CellSize * 0.5f, animationName, true);
				var d = (widget["1"].Position - widget["2"].Position).Length;
				// The effect is scaled so its markers 1 and 2 span one cell along the swap axis.
				// Example: markers 50 apart and CellSize.X of 80 for a horizontal swap scale it by
				// 1.6.
				widget.Scale *= (dirX == 0 ? CellSize.Y : CellSize.X) / d;
			}
			return true;
		}

		/// <summary>
		/// Moves the item into target, marks target as falling and remembers the side-fall sign and
		/// the direction it came from. A combo counter of -1 is reset to 0 when items start moving.
		/// An item leaving a Landed cell keeps its timer; otherwise its fall speed is reset to
		/// ItemFallSpeed. The vacated cell is locked for FallInterval, or 0.02 when it is a
		/// spawner.
		/// </summary>
		private void MoveItem(Cell from, Cell target, int sideFall, Direction fromDir) {
			var item = from.Item;
			target.Item = item;
			SetFallingState(target, SetFallingStateAniMode.Default);
			target.sideFall = sideFall;
			if (comboCounter == -1) {
				comboCounter = 0;
			}
			if (from.state == CellState.Landed) {
				target.timer = from.timer;
			} else {
				item.fallingSpeed = ItemFallSpeed;
			}
			target.currentFallSource = fromDir;
			from.Item = null;
			from.lockedFromIdleFallingTimer = FallInterval;
			if (from.spawner) {
				from.spawnerOutputSpeed = target.Item.fallingSpeed;
				from.lockedFromIdleFallingTimer = 0.02f;
			}
			// A cornerstone with an extra drop size also locks that many cells behind it, against
			// its fall direction, so nothing falls into the space it still covers. Example: size 2
			// falling down locks the two cells above the source.
			if ((item.kind == ItemKind.ItemCornerstoneKind) && (item.ExtraDropSize > 0)) {
				for (int i = 1; i <= item.ExtraDropSize; ++i) {
					IntVector2 cell = from.Coordinate + DirectionHelpers.ToIntVector(DirectionHelpers.Inverse(from.FallDirection)) * i;
					if (IsValidCell(cell)) {
						GetCell(cell).lockedFromIdleFallingTimer = FallInterval;
					}
				}
			}
		}

		/// <summary>
		/// Same move as MoveItem, with no animation, timers, speeds or spawner effects, for use
		/// during simulated drops.
		/// </summary>
		private void MoveItemSimulate(Cell from, Cell target, int sideFall, Direction fromDir) {
			target.Item = from.Item;
			SetFallingState(target, SetFallingStateAniMode.None);
			target.sideFall = sideFall;
			target.currentFallSource = fromDir;
			from.Item = null;
		}

		/// <summary>
		/// Runs one step of falling, then settles every Landed cell to Idle. Items that landed play
		/// Drop if they were in the Fall animation, otherwise SoftDrop, unless the board is filling
		/// or the animation can't be overridden. Idle-step counting runs last.
		/// </summary>
		private void DropItemsContinuous() {
			DropItemsVariableFallDirectionContinuous();
			for (int x = 0; x < width; ++x) {
				for (int y = 0; y < height; ++y) {
					var c = cells[x, y];
					if (c != null) {
						var item = c.Item;
						if (c.state == CellState.Landed) {
							if (item != null) {
								if (!filling && CanOverrideAnimation(item)) {
									var ll = item.widget != null && item.widget.CurrentAnimation == "Fall";
									AnimateItem(item, GetMarbleAnimationWidget(item.kind), ll ? "Drop" : "SoftDrop");
									if (item.widget != null) {
										// Each landing animation gets a random speed from
										// Mathf.RandomFloat with BombImplosionEffectTime and 1 as
										// bounds.
										item.widget.AnimationSpeed = Mathf.RandomFloat(BombImplosionEffectTime, 1);
										var captured_item = item;
										item.widget.AnimationStopped += () => { UnAnimateItem(captured_item); };
									}
									item.justLanded = ll;
								}
								Vector2 cellCenter = CellCenter(x, y);
								// somethingLanded is the landing column's horizontal offset from
								// the board centre, scaled by 20 cells and clamped to [-1, 1].
								// Example: a cell 3 cells right of centre gives 3 / 20 = 0.15.
								// Later landings in the same call overwrite it.
								this.somethingLanded = ((cellCenter.X - boardCenter.X) / (CellSize.X * 20f)).Clamp(-1f, 1f);
							}
							c.state = CellState.Idle;
						} else {
							if (item != null) {
								item.justLanded = false;
							}
						}
					}
				}
			}
			AdvanceIdleSteps();
		}

		/// <summary>
		/// Falling cells are first made Landed so the simulation can treat them as sources. The
		/// drop runs to completion with spawning, and Landed cells are then made Idle.
		/// </summary>
		private void DropItemsSimulate() {
			for (int y = 0; y < height; ++y) {
				for (int x = 0; x < width; ++x) {
					if (cells[x, y] != null && cells[x, y].state == CellState.Falling) {
						cells[x, y].state = CellState.Landed;
					}
				}
			}
			DropItemsVariableFallDirectionSimulate(true);
			for (int y = 0; y < height; ++y) {
				for (int x = 0; x < width; ++x) {
					if (cells[x, y] != null && cells[x, y].state == CellState.Landed) {
						cells[x, y].state = CellState.Idle;
					}
				}
			}
			AdvanceIdleSteps();
		}

		/// <summary>
		/// Builds a linked list, via AddToList and ListNext, of cells that can take an item, in
		/// top-to-bottom order. Straight and teleport falls repeat until one pass moves nothing,
		/// with each vacated cell rejoining the list if it can take an item. Spawning follows when
		/// allowed, then at most one diagonal slide. needCheckAgain is set false whenever something
		/// moved, so the outer loop repeats until an iteration has no fall and no slide.
		/// </summary>
		private void DropItemsVariableFallDirectionSimulate(bool spawnItems) {
			Cell emptyCells = null;
			foreach (var cell in this.cellsFromTopToBottom) {
				if (CanFallTo(cell)) {
					cell.AddToList(ref emptyCells);
				}
			}
			bool needCheckAgain;
			do {
				needCheckAgain = true;
				for (;;) {
					var found = true;
					// next is saved first because RemoveFromList unlinks item.
					for (var item = emptyCells; item != null; ) {
						var next = item.ListNext;
						var moveDirection = GetValidFall(item);
						if (moveDirection != Direction.Undefined) {
							Cell fromCell = GetCell(item.Position + DirectionHelpers.ToIntVector(moveDirection));
							MoveItemSimulate(fromCell, item, 0, moveDirection);
							found = false;
							item.RemoveFromList(ref emptyCells);
							if (CanFallTo(fromCell)) {
								fromCell.AddToList(ref emptyCells);
							}
						} else if (item.teleportSource != LogicBoard.InvalidCell) {
							var fromCell = GetCell(item.teleportSource);
							if (CanFallFrom(fromCell, false)) {
								MoveItemSimulate(fromCell, item, 0, DirectionHelpers.Inverse(item.FallDirection));
								found = false;
								ItemRegisterTeleport(item.Item, item.Position);
								item.RemoveFromList(ref emptyCells);
								if (CanFallTo(fromCell)) {
									fromCell.AddToList(ref emptyCells);
								}
							}
						}
						item = next;
					}
					if (found) {
						break;
					}
					needCheckAgain = false;
				}
				if (spawnItems) {
					SpawnItemsAndRemoveThemFromTheList(ref emptyCells, true);
				}
				for (var item = emptyCells; item != null; item = item.ListNext) {
					int slideDirection;
					var slideDiagonal = GetValidSlide(item, out slideDirection);
					if (slideDiagonal != Diagonal.Undefined) {
						var cell = GetCell(item.Position + DirectionHelpers.ToIntVector(slideDiagonal));
						MoveItemSimulate(cell, item, slideDirection,
							DirectionHelpers.Inverse(cell.FallDirection));
						item.RemoveFromList(ref emptyCells);
						if (CanFallTo(cell)) {
							cell.AddToList(ref emptyCells);
						}
						needCheckAgain = false;
						// Only one slide is made per outer iteration, because it changes which
						// cells can fall. When spawning is on, new items are spawned straight
						// after the slide.
						if (!spawnItems) {
							break;
						}
						SpawnItemsAndRemoveThemFromTheList(ref emptyCells, true);
						break;
					}
				}
			} while (!needCheckAgain);
		}

		/// <summary>
		/// Single pass that moves each empty cell's item by at most one step per call. Vacated
		/// cells are not added back to the list, so chains advance one cell per call. After
		/// spawning, at most one diagonal slide is made, followed by another spawn.
		/// </summary>
		private void DropItemsVariableFallDirectionContinuous() {
			Cell emptyCells = null;
			foreach (var cell in cellsFromTopToBottom) {
				if (CanFallTo(cell)) {
					cell.AddToList(ref emptyCells);
				}
			}
			for (var item = emptyCells; item != null; ) {
				var next = item.ListNext;
				var moveDirection = GetValidFall(item);
				if (moveDirection != Direction.Undefined) {
					Cell fromCell = GetCell(item.Position + DirectionHelpers.ToIntVector(moveDirection));
					MoveItem(fromCell, item, 0, moveDirection);
					item.RemoveFromList(ref emptyCells);
				} else if (item.teleportSource != LogicBoard.InvalidCell) {
					var fromCell = GetCell(item.teleportSource);
					// Here the teleport source is checked as blocked when the target is still
					// locked from idle falling.
					if (CanFallFrom(fromCell, item.lockedFromIdleFallingTimer > 0)) {
						MoveItem(fromCell, item, 0,
							DirectionHelpers.Inverse(item.FallDirection));
						ItemRegisterTeleport(item.Item, item.Position);
						item.RemoveFromList(ref emptyCells);
					}
				}
				item = next;
			}
			SpawnItemsAndRemoveThemFromTheList(ref emptyCells, false);
			for (var item = emptyCells; item != null; item = item.ListNext) {
				int slideDirection;
				var slideDiagonal = GetValidSlide(item, out slideDirection);
				if (slideDiagonal != Diagonal.Undefined) {
					var cell = GetCell(item.Position + DirectionHelpers.ToIntVector(slideDiagonal));
					MoveItem(cell, item, slideDirection, DirectionHelpers.Inverse(cell.FallDirection));
					item.RemoveFromList(ref emptyCells);
					SpawnItemsAndRemoveThemFromTheList(ref emptyCells, false);
					return;
				}
			}
		}

		/// <summary>
		/// Counts idle steps down only while the field is static. At zero, any post-explode auto
		/// bombs buy 2 more steps; otherwise the turn ends.
		/// </summary>
		private void AdvanceIdleSteps() {
			if (idleSteps > 0 && IsFieldStatic2()) {
				idleSteps--;
				if (idleSteps == 0) {
					if (PostExplodeAutoBombs()) {
						idleSteps = 2;
					} else {
						EndTurn();
					}
				}
			}
		}

		/// <summary>
		/// Finds how close a fall chain is to a cornerstone. A cornerstone scores 1, each
		/// fall-source hop adds 1, teleport hops add nothing, and the result never exceeds
		/// GenericPriority. Example: a cornerstone two straight hops up scores 3. skipTeleports
		/// collects the TeleportFlag bits already followed, so a chain never passes the same
		/// teleport twice.
		/// </summary>
		private int CalcFallPriority(IntVector2 pos, int skipTeleports = 0) {
			var item = GetCell(pos);
			if (item.Item != null && item.Item.kind == ItemKind.ItemCornerstoneKind) {
				return 1;
			}
			var prio = GenericPriority;
			foreach (var direction in DirectionHelpers.AllDirections) {
				if (DirectionHelpers.Contains(item.FallSources, direction)) {
					var p = pos + DirectionHelpers.ToIntVector(direction);
					if (CheckFallSource(p)) {
						prio = Mathf.Min(prio, CalcFallPriority(p, skipTeleports) + 1);
					}
				}
			}
			if (item.teleportSource != LogicBoard.InvalidCell && (skipTeleports & item.TeleportFlag) == 0) {
				prio = Mathf.Min(prio, CalcFallPriority(item.teleportSource, skipTeleports | item.TeleportFlag));
			}
			return prio;
		}

		private bool CheckFallSource(IntVector2 pos, bool blockIdle = false) {
			var source = GetCell(pos);
			return CanFallFrom(source, blockIdle) &&
				   !IsWallOnDirection(pos, source.FallDirection);
		}

		/// <summary>
		/// A single fall source is taken when it can supply an item. With several sources, the one
		/// with the lowest CalcFallPriority wins, and the earlier direction in AllDirections wins
		/// ties because the comparison is strict. A generic-priority source opposite the fall
		/// direction, such as the cell above for downward gravity, gets 1 off and so beats other
		/// generic sources.
		/// </summary>
		private Direction GetValidFall(Cell target) {
			var blockIdle = target.lockedFromIdleFallingTimer > 0;
			Direction kind;
			if (target.FallSources == Directions.Down) {
				kind = Direction.Down;
			} else if (target.FallSources == Directions.Up) {
				kind = Direction.Up;
			} else if (target.FallSources == Directions.Left) {
				kind = Direction.Left;
			} else if (target.FallSources == Directions.Right) {
				kind = Direction.Right;
			} else {
				if (target.FallSources == Directions.Empty) {
					return Direction.Undefined;
				}
				var bestDirection = Direction.Undefined;
				var bestPriority = int.MaxValue;
				foreach (var direction in DirectionHelpers.AllDirections) {
					if (DirectionHelpers.Contains(target.FallSources, direction)) {
						var p = target.Position + DirectionHelpers.ToIntVector(direction);
						if (CheckFallSource(p, blockIdle)) {
							var priority = CalcFallPriority(p);
							if (priority == GenericPriority && DirectionHelpers.Inverse(direction) == target.FallDirection) {
								priority -= 1;
							}
							if (priority < bestPriority) {
								bestDirection = direction;
								bestPriority = priority;
							}
						}
					}
				}
				return bestDirection;
			}
			if (CheckFallSource(target.Position + DirectionHelpers.ToIntVector(kind), blockIdle)) {
				return kind;
			}
			return Direction.Undefined;
		}

		/// <summary>
		/// Only while filling, each item records the cells it slid from, with separate lists for
		/// left (0) and right (1) slides. A repeat slide from the same cell on the same side is
		/// refused. Outside filling nothing is recorded and slides are never refused here.
		/// </summary>
		private bool PreventSlide(Cell source, int id) {
			if (filling) {
				if (source.Item.slideHistory != null && source.Item.slideHistory[id].Contains(source)) {
					return true;
				}
				if (source.Item.slideHistory == null) {
					source.Item.slideHistory = new List<Cell>[2] {new List<Cell>(), new List<Cell>()};
				}
				source.Item.slideHistory[id].Add(source);
			}
			return false;
		}

		/// <summary>
		/// Left slide sources are tried before right ones, giving sideFall 1 and -1 respectively. A
		/// source must be able to fall, must not hold a cornerstone, and must not itself be about
		/// to fall into the cell below the target. If a valid source is found but the target does
		/// not accept slides, the search stops with Undefined and the other side is not tried.
		/// </summary>
		private Diagonal GetValidSlide(Cell target, out int sideFall) {
			var blockIdle = target.lockedFromIdleFallingTimer > 0;
			sideFall = 0;
			foreach (var diagonal in DirectionHelpers.AllDiagonals) {
				if (DirectionHelpers.Contains(target.LeftSlideSources, diagonal)) {
					var p = target.Position + DirectionHelpers.ToIntVector(diagonal);
					var diagonalTarget = GetCell(p);
					var deflectedDiagonalTarget = p + DirectionHelpers.ToIntVector(diagonalTarget.FallDirection);
					var slideTarget = target.Position + DirectionHelpers.ToIntVector(target.FallDirection);
					if (CanFallFrom(diagonalTarget, blockIdle) &&
					    diagonalTarget.Item.kind != ItemKind.ItemCornerstoneKind &&
					    deflectedDiagonalTarget != slideTarget &&
					    CanSlideLeft(p)) {
						if (!CanSlideTo(target.Position)) {
							return Diagonal.Undefined;
						}
						if (!PreventSlide(diagonalTarget, 0)) {
							sideFall = 1;
							return diagonal;
						}
					}
				}
			}
			foreach (var diagonal in DirectionHelpers.AllDiagonals) {
				if (DirectionHelpers.Contains(target.RightSlideSources, diagonal)) {
					var p = target.Position + DirectionHelpers.ToIntVector(diagonal);
					var diagonalTarget = GetCell(p);
					var deflectedDiagonalTarget = p + DirectionHelpers.ToIntVector(diagonalTarget.FallDirection);
					var slideTarget = target.Position + DirectionHelpers.ToIntVector(target.FallDirection);
					if (CanFallFrom(diagonalTarget, blockIdle) &&
					    diagonalTarget.Item.kind != ItemKind.ItemCornerstoneKind &&
					    deflectedDiagonalTarget != slideTarget &&
					    CanSlideRight(p)) {
						if (!CanSlideTo(target.Position)) {
							return Diagonal.Undefined;
						}
						if (!PreventSlide(diagonalTarget, 1)) {
							sideFall = -1;
							return diagonal;
						}
					}
				}
			}
			return Diagonal.Undefined;
		}

		/// <summary>
		/// When SpawnItems reports that it spawned, cells that can no longer take an item are
		/// removed from the list. next is read before each removal.
		/// </summary>
		private void SpawnItemsAndRemoveThemFromTheList(ref Cell emptyCells, bool noSpecials) {
			if (SpawnItems(noSpecials)) {
				for (var item = emptyCells; item != null; ) {
					var next = item.ListNext;
					if (!CanFallTo(item)) {
						item.RemoveFromList(ref emptyCells);
					}
					item = next;
				}
			}
		}
		
		/// <summary>
		/// Turns ItemRandom placeholders into real kinds. In test mode each one gets
		/// RandomMarbleKind. Otherwise the drop is simulated so each placeholder sits where it will
		/// land, and its kind is chosen from board-aware colour rules before the board is restored.
		/// </summary>
		private void ReplaceRandomKindItemsWithColoredItems() {
			var onBoardRandomItemsCount = 0;
			for (int y = height - 1; y >= 0; --y) {
				for (var x = 0; x < width; ++x) {
					var cell = cells[x, y];
					if (cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemRandom) {
						onBoardRandomItemsCount += 1;
					}
				}
			}
			if (onBoardRandomItemsCount == 0) {
				return;
			}
			if (isTestMode) {
				for (int y = height - 1; y >= 0; --y) {
					for (var x = 0; x < width; ++x) {
						var cell = cells[x, y];
						if (cell?.Item != null && cell.Item.kind == ItemKind.ItemRandom) {
							cell.Item.kind = RandomMarbleKind(ItemKind.None);
						}
					}
				}
				return;
			}
			IsHelperIntensityInvalidated = true;
			SimulateDrop();
			// Cells are collected from the bottom row up. Kinds are written on the Item objects
			// that SimulateDrop saved, not on the cells.
			var tuples = new List<Tuple<Cell, Item, int, int>>();
			for (int y = height - 1; y >= 0; --y) {
				for (var x = 0; x < width; ++x) {
					var cell = cells[x, y];
					if (cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemRandom) {
						tuples.Add(new Tuple<Cell, Item, int, int>(cell, cell.Item, x, y));
					}
				}
			}
			var onBoardSpecialsCount = EnumerateCells().Count(c => {
				return c.Item != null && c.Item.kind != ItemKind.ItemRandom
				                      && c.Item.LifeTimer > 0.5f; // Exclude newly spawned
			});
			// A big drop means more than 6 items were lost this turn, counting only items older
			// than 0.5. Example: 40 items before the turn and 32 settled now gives 8 > 6.
			var isBigDrop = itemsOnBoardBeforeCurrentTurnCount - onBoardSpecialsCount > 6;
			var isFunMegaDropAllowed = IsFunMegaDropAllowed;
			var isForcedBonusSpawningEnabled = IsForcedBonusSpawningEnabled;
			foreach (var tuple in tuples) {
				var cell = tuple.Item1;
				var item = tuple.Item2;
				int x = tuple.Item3;
				int y = tuple.Item4;
				// The colour rules are skipped only when the combo chain is longer than the
				// configured limit and the cell's recent spawns are all one kind. Forced bonus
				// spawning takes precedence, then the big-drop rules, then helper intensity near
				// zero (Bad) or negative (Worst). Positive intensity leaves the kind unset here.
				if (comboCounter <= The.Config.DirectorDisableIfCombosLongerThan ||
				    cell.spawnedKinds.Count == 0 || cell.spawnedKinds.Any(k => k != cell.spawnedKinds.Peek())) {
					if (isForcedBonusSpawningEnabled) {
						item.kind = GetPossibleItemColorForCell(x, y, ItemColorSelectionWay.Best);
					} else if (isBigDrop && isFunMegaDropAllowed) { 
						item.kind = GetPossibleItemColorForCell(x, y, ItemColorSelectionWay.BadExcludingWorst);
					} else if (isBigDrop) { 
						item.kind = item.defaultGeneratedKind;
					} else if (Mathf.Abs(HelperIntensity) <= 0.01f) {
						item.kind = GetPossibleItemColorForCell(x, y, ItemColorSelectionWay.Bad);
					} else if (HelperIntensity < 0) {
						item.kind = GetPossibleItemColorForCell(x, y, ItemColorSelectionWay.Worst);
					}
				}
				// Placeholders no rule coloured fall back to their default generated kind.
				if (item.kind == ItemKind.ItemRandom) {
					item.kind = item.defaultGeneratedKind;
				}
				// Trimming to 3 before the enqueue keeps at most 4 recent kinds per cell.
				while (cell.spawnedKinds.Count > 3) {
					cell.spawnedKinds.Dequeue();
				}
				cell.spawnedKinds.Enqueue(item.kind);
			}
			RestoreAfterSimulatingDrop();
		}

		/// <summary>
		/// Saves each cell's item, state, timer, side fall, fall source and the item's teleport
		/// record so RestoreAfterSimulatingDrop can undo the simulation. The buffer is reallocated
		/// only when missing or its size differs from cells.
		/// </summary>
		private void SimulateDrop() {
			if (savedCellStates == null || 
			    savedCellStates.GetLength(0) != cells.GetLength(0) ||
			    savedCellStates.GetLength(1) != cells.GetLength(1)
			) {
				savedCellStates = new SavedCellState[width, height];
			}
			for (int x = 0; x < width; ++x) {
				for (int y = 0; y < height; ++y) {
					var cell = cells[x, y];
					if (cell != null) {
						SavedCellState state = default(SavedCellState);
						state.item = cell.Item;
						state.state = cell.state;
						state.timer = cell.timer;
						state.sideFall = cell.sideFall;
						state.currentFallSource = cell.currentFallSource;
						if (state.item != null) {
							state.teleports = state.item.teleports;
							// The item's teleport record is cleared so the simulation starts with
							// none, while the saved state keeps the original.
							state.item.teleports = null;
						} else {
							state.teleports = null;
						}
						savedCellStates[x, y] = state;
						if (cell.state == CellState.Falling) {
							cell.state = CellState.Idle;
						}
					}
				}
			}
			// Falling cells were made idle above, and spawning is off, so only items already on
			// the board move.
			DropItemsVariableFallDirectionSimulate(false);
		}
	}
}
