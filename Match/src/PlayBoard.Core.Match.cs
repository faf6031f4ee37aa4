/*
 * Board logic for matches and for the damage that follows them. It flood-locks dying cells near a
 * new bonus, and it places a bonus item in a cell. It rates a candidate swap for a hint by
 * swapping the items, collecting matches, assigning bonus spawns by precedence and swapping back.
 * It animates and applies hits to cell blockers, trash, waffles and breakable walls between cells.
 * These methods share the cells grid, the sound flags (playWallBreakSound and others), the tasks
 * and softTasks lists, and the removal counters that are read elsewhere in the partial class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;

#pragma warning disable 0219

namespace Match {
	public partial class PlayBoard : Board {
		/// <summary>
		/// Recursive flood fill from xy through each offset in Toolbox.PrimeDirections. Every
		/// reachable Dying cell is locked from falling for 0.5. The except set acts as the visited
		/// set: it is seeded with xy so the start is never revisited or locked. Because except.Add
		/// returns false for cells already seen, the recursion ends on any shape of dying area.
		/// </summary>
		private void LockAreaAround(IntVector2 xy, HashSet<IntVector2> except = null) {
			if (except == null) {
				except = new HashSet<IntVector2>();
				except.Add(xy);
			}
			foreach (var offset in Toolbox.PrimeDirections) {
				var p = xy + offset;
				// IsValidCell runs first so GetCell is never reached off the board. Only Dying
				// cells are added to except, so cells in other states can still be passed through
				// later.
				if (IsValidCell(p) && GetCell(p).state == CellState.Dying && except.Add(p)) {
					GetCell(p).LockFromFalling(0.5f);
					LockAreaAround(p, except);
				}
			}
		}
		
		/// <summary>
		/// Replaces the item at xy with a new bonus of the given kind at the old item's position.
		/// The cell becomes Idle and is locked from falling for DefaultTurnLimitDieTime, and
		/// connected Dying neighbours get a shorter lock. When mergingWidgets is given, the item
		/// stays flagged as spawningBonus until one of those widgets stops or 3 seconds pass.
		/// </summary>
		private Cell SpawnBonus(IntVector2 xy, ItemKind kind, List<Widget> mergingWidgets) {
			var cell = cells[xy.X, xy.Y];
			var newItem = new Item() {
				kind = kind,
				position = cell.Item.position,
				dontShowBonusWidgetTimeout = 0.3f
			};
			if (mergingWidgets != null) {
				newItem.spawningBonus = true;
				// The flag is set before the task is queued because the task's only job is to
				// clear it later.
				softTasks.Add(ResetSpawningBonusTask(newItem, mergingWidgets));
			}
			UnAnimateItemSoft(cell.Item);
			cell.Item = newItem;
			cell.state = CellState.Idle;
			cell.LockFromFalling(DefaultTurnLimitDieTime);
			OnBonusSpawned.SafeInvoke(newItem, true);
			// The cell is already Idle here, so the fill starts at xy but spreads only into Dying
			// neighbours.
			LockAreaAround(xy);
			return cell;
		}

		/// <summary>
		/// Each tick adds the frame delta and checks every dependency widget. The loop exits on the
		/// next check after any widget reports IsStopped, or once 3.0 accumulates (about 180 ticks
		/// at 60 fps). With an empty list, only the timeout ends it.
		/// </summary>
		private IEnumerator<object> ResetSpawningBonusTask(Item item, List<Widget> dependency) {
			const float timeout = 3.0f;
			float timer = 0.0f;
			var stopped = false;
			while (timer < timeout && !stopped) {
				timer += Task.Current.Delta;
				foreach (var widget in dependency) {
					if (widget.IsStopped) {
						stopped = true;
					}
				}
				yield return null;
			}
			item.spawningBonus = false;
		}
		
		/// <summary>
		/// Rates swapping the cell at leftTop with its right neighbour (horizontal) or lower
		/// neighbour. It returns a SwapPriority and, when matchedItems is given, the items of the
		/// chosen match. The optional collections are outputs: matchedItems gets every involved
		/// item, madeMatches gets items per match, hitCells gets every matched cell, and
		/// bonusSpawnResult gets which bonus kinds the swap would create.
		/// </summary>
		public MatchTipRec CheckMatchForTip(IntVector2 leftTop, bool horizontal, HashSet<Item> matchedItems = null,
			BonusSpawnResult bonusSpawnResult = null, Dictionary<MatchRec, List<Item>> madeMatches = null, ICollection<IntVector2> hitCells = null)
		{
			var cell0 = GetCell(leftTop);
			Cell cell1;
			if (horizontal) {
				// The second cell is read straight from the array, so the neighbour must lie
				// inside the grid or the indexing throws.
				cell1 = cells[leftTop.X + 1, leftTop.Y];
			} else {
				cell1 = cells[leftTop.X, leftTop.Y + 1];
			}
			// A swap is impossible if either cell is missing, carries any blocker, is held by a
			// longboard or is blocked by a tornado.
			if (cell0 == null || cell1 == null || cell0.blocked != CellBlocker.None || cell1.blocked != CellBlocker.None ||
				cell0.isLockedByLongboard || cell1.isLockedByLongboard || cell0.blockedByTornado != 0 || cell1.blockedByTornado != 0) {
				return new MatchTipRec(SwapPriority.None);
			}
			if ((horizontal && IsWallOnRight(leftTop)) || (!horizontal && IsWallBelow(leftTop))) {
				return new MatchTipRec(SwapPriority.None);
			}
			if (cell0.Item != null && cell1.Item != null) {
				// These pairs fire as a combination without needing a match: a flash bomb with a
				// coloured item (kind >= 0), trash or another flash bomb, or any two bonuses. They
				// return before the temporary swap.
				if ((cell0.Item.kind == ItemKind.ItemFlashBombKind && (cell1.Item.kind >= 0 || cell1.Item.IsTrash || cell1.Item.kind == ItemKind.ItemFlashBombKind)) ||
				    (cell1.Item.kind == ItemKind.ItemFlashBombKind && (cell0.Item.kind >= 0 || cell0.Item.IsTrash)) ||
				    (cell0.Item.IsBonus && cell1.Item.IsBonus)) {
					if (matchedItems != null) {
						matchedItems.Add(cell0.Item);
						matchedItems.Add(cell1.Item);
					}
					return new MatchTipRec(SwapPriority.DoubleBonusOrLightningFire);
				}
			}
			List<MatchRec> matches = null;
			// Per-match item lists are built only when the caller asked for matched items.
			// Otherwise map stays null, and the returned lists and madeMatches depend on it.
			var map = matchedItems == null ? null : new Dictionary<MatchRec, List<Item>>();
			// The swap is temporary so the match finder sees the board after the move. It is
			// undone at the second SwapItems call, and no return lies between the two calls.
			SwapItems(cell0, cell1);
			// Each match is reported by its left-top and right-bottom cells, and its colour is
			// read from the left-top cell of the swapped board.
			matchProcessor.FindMatchesForTip(leftTop, horizontal, (lt, rb) => {
				if (matches == null) {
					matches = new List<MatchRec>();
				}
				matches.Add(new MatchRec(lt, rb, GetColorSafe(lt)));
			});
			MatchRec bonusArea = null, fourInLine = null, result = null, crossMatch = null, useful = null;
			Tuple<MatchRec, MatchRec> bombArea = null;
			if (matches != null) {
				// For each cell, the list of matches covering it. It is used to find intersecting
				// matches and to spread the "used for a bonus" mark.
				var mapForSpawnBonus = new List<MatchRec>[width, height];
				// Marks every match that shares any cell with m, m included, as used. Lower-ranked
				// bonuses then skip matches whose cells are already claimed.
				void registerBonusSpawn(MatchRec m) {
					for (var x = m.lt.X; x <= m.rb.X; x++) {
						for (var y = m.lt.Y; y <= m.rb.Y; y++) {
							mapForSpawnBonus[x, y].ForEach(om => om.usedInBonusSpawn = true);
						}
					}
				}
				foreach (var matchRec in matches) {
					for (var x = matchRec.lt.X; x <= matchRec.rb.X; x++) {
						for (var y = matchRec.lt.Y; y <= matchRec.rb.Y; y++) {
							if (mapForSpawnBonus[x, y] == null) {
								mapForSpawnBonus[x, y] = new List<MatchRec>();
							}
							mapForSpawnBonus[x, y].Add(matchRec);
							if (hitCells != null) {
								hitCells.Add(new IntVector2(x, y));
							}
						}
					}
				}
				// Any match of length five or more becomes the lightning candidate, and the last
				// such match wins. It claims its cells before intersections are looked at.
				foreach (var matchRec in matches) {
					if (matchRec.Length >= 5) {
						result = matchRec;
						registerBonusSpawn(matchRec);
					}
				}
				// A cell covered by at least two non-square matches shorter than five is an
				// intersection of lines, which spawns a bomb unless the item there is frozen. The
				// counter stops at 2 because only the existence of a pair matters.
				for (var i = 0; i < width; ++i) {
					for (var j = 0; j < height; ++j) {
						var crossMatchRecList = mapForSpawnBonus[i, j];
						if (crossMatchRecList == null) {
							continue;
						}
						var matchedCrossMatchRecCount = 0;
						for (var k = 0; k < crossMatchRecList.Count && matchedCrossMatchRecCount < 2; k++) {
							if (crossMatchRecList[k].Type != MatchType.Square && crossMatchRecList[k].Length < 5) {
								matchedCrossMatchRecCount++;
							}
						}
						if (matchedCrossMatchRecCount >= 2 && !cells[i, j].IsItemFrozen) {
							// The pair taken is the first two entries in the cell's list, in the
							// order matches were reported. crossSpawn is set even when the pair is
							// already claimed, but bombArea is only set when neither match is
							// claimed. A later intersection overwrites it.
							var match0 = crossMatchRecList[0];
							var match1 = crossMatchRecList[1];
							match0.crossSpawn = true;
							match1.crossSpawn = true;
							if (!match0.usedInBonusSpawn && !match1.usedInBonusSpawn) {
								bombArea = new Tuple<MatchRec, MatchRec>(match0, match1);
								registerBonusSpawn(match0);
								registerBonusSpawn(match1);
							}
						}
					}
				}
				// Unclaimed straight four-long matches give the line bonus, with the last one
				// winning. Registering it claims its cells against the square check below.
				for (var i = 0; i < matches.Count; i++) {
					var matchRec = matches[i];
					if (matchRec.Length == 4 && matchRec.Type != MatchType.Square && !matchRec.usedInBonusSpawn) {
						fourInLine = matchRec;
						registerBonusSpawn(matchRec);
					}
				}
				// Unclaimed squares give the kite, which claims nothing. The same pass records a
				// match containing an item with a bonus modifier, a match on a cell with positive
				// kite goal priority, and every matched item.
				for (var i = 0; i < matches.Count; i++) {
					var matchRec = matches[i];
					if (matchRec.Type == MatchType.Square && !matchRec.usedInBonusSpawn) {
						crossMatch = matchRec;
					}
					for (var x = matchRec.lt.X; x <= matchRec.rb.X; x++) {
						for (var y = matchRec.lt.Y; y <= matchRec.rb.Y; y++) {
							var c = cells[x, y];
							if (c.Item.modifier.IsBonus()) {
								bonusArea = matchRec;
							}
							// The goal-priority delegate is optional, so without it no match is
							// ever rated as useful.
							if (CalcGoalBasedCellPriorityForKite != null && CalcGoalBasedCellPriorityForKite(x, y) > 0) {
								useful = matchRec;
							}
							if (matchedItems != null) {
								if (!map.ContainsKey(matchRec)) {
									map[matchRec] = new List<Item>();
								}
								map[matchRec].Add(c.Item);
								matchedItems.Add(c.Item);
							}
						}
					}
				}
			}
			SwapItems(cell0, cell1);
			// Read after the swap back, so this is the pair's own bonus, with cell0 checked first.
			var bonusCell = cell0.Item != null && cell0.Item.IsBonus ? cell0 : (cell1.Item != null && cell1.Item.IsBonus ? cell1 : null);
			if (bonusCell != null && matchedItems != null) {
				matchedItems.Add(bonusCell.Item);
			}
			// With no match, a bonus in the pair still makes the swap worth firing alone;
			// otherwise it does nothing.
			if (matches == null) {
				return bonusCell != null ? new MatchTipRec(SwapPriority.SingleBonusFire) : new MatchTipRec(SwapPriority.None);
			}
			// madeMatches is cleared and refilled from map, which exists only when matchedItems
			// was also passed.
			if (madeMatches != null) {
				madeMatches.Clear();
				foreach (var @match in map) {
					madeMatches.Add(@match.Key, @match.Value);
				}
			}
			if (bonusSpawnResult != null) {
				bonusSpawnResult.IsAreaBombSpawned = bombArea != null;
				bonusSpawnResult.IsLightningSpawned = result != null;
				bonusSpawnResult.IsLineSpawned = fourInLine != null;
				bonusSpawnResult.IsKiteSpawned = crossMatch != null;
			}
			// Ranking: bonuses still needed by an unfinished goal come first (lightning, bomb,
			// line, kite), then the same bonuses without a goal, then goal-useful matches, matches
			// touching a bonus, a bonus in the pair, and finally Regular with the first match. For
			// example, with a four-line and a square where the BonusLine goal is done but
			// BonusKite is not, the result is GoalBonusSpawn with the square's items.
			if (IsGoalNotAchieved != null && IsGoalNotAchieved(GoalType.BonusLightning) && result != null) {
				return new MatchTipRec(SwapPriority.GoalBonusSpawn, map?[result]);
			}
			if (IsGoalNotAchieved != null && IsGoalNotAchieved(GoalType.BonusBomb) && bombArea != null) {
				return new MatchTipRec(SwapPriority.GoalBonusSpawn, map?[bombArea.Item1]
					.Concat(map[bombArea.Item2]).ToList());
			}
			if (IsGoalNotAchieved != null && IsGoalNotAchieved(GoalType.BonusLine) && fourInLine != null) {
				return new MatchTipRec(SwapPriority.GoalBonusSpawn, map?[fourInLine]);
			}
			if (IsGoalNotAchieved != null && IsGoalNotAchieved(GoalType.BonusKite) && crossMatch != null) {
				return new MatchTipRec(SwapPriority.GoalBonusSpawn, map?[crossMatch]);
			}
			if (result != null) {
				return new MatchTipRec(SwapPriority.LightningSpawn, map?[result]);
			}
			if (bombArea != null) {
				return new MatchTipRec(SwapPriority.BombSpawn, map?[bombArea.Item1]
					.Concat(map[bombArea.Item2]).ToList());
			}
			if (fourInLine != null) {
				return new MatchTipRec(SwapPriority.LineSpawn, map?[fourInLine]);
			}
			if (crossMatch != null) {
				return new MatchTipRec(SwapPriority.KiteSpawn, map?[crossMatch]);
			}
			if (useful != null) {
				return new MatchTipRec(SwapPriority.GoalAchieving, map?[useful]);
			}
			if (bonusArea != null) {
				return new MatchTipRec(SwapPriority.SingleBonusFire, map?[bonusArea]);
			}
			if (bonusCell != null) {
				return new MatchTipRec(SwapPriority.SingleBonusFire);
			}
			return new MatchTipRec(SwapPriority.Regular, map?[matches[0]]);
		}

		/// <summary>
		/// Plays the visuals and sets the sound flags for one hit on the cell's current blocker.
		/// allLevels selects the full death animation instead of a one-level step. It reads
		/// cell.blocked but never changes it, so callers must call it before lowering the level.
		/// </summary>
		private void AnimateBlockedDestroy(int x, int y, bool allLevels = false) {
			var cell = cells[x, y];
			if (cell.IsObstacle) {
				if (cell.ObstacleVisual != null) {
					if (cell.blocked == CellBlocker.Obstacle1) {
						cell.ObstacleVisual.RunAnimation("Death");
					} else if (cell.blocked == CellBlocker.Obstacle2) {
						cell.ObstacleVisual.RunAnimation(allLevels ? "2Death" : "2To1");
					} else if (cell.blocked == CellBlocker.Obstacle3) {
						cell.ObstacleVisual.RunAnimation(allLevels ? "3Death" : "3To2");
					}
					// On the final hit the visual unlinks itself when its animation stops, and the
					// cell drops it at once so later hits take the effect path.
					if (cell.blocked == CellBlocker.Obstacle1 || allLevels) {
						cell.ObstacleVisual.AnimationStopped += cell.ObstacleVisual.Unlink;
						cell.ObstacleVisual = null;
						The.SoundManager.PlaySound("GrassDeath", "Grass", 0.0f, 50, 1.0f, 0.5f, 1.0f);
					} else {
						The.SoundManager.PlaySound("GrassLvLCut", "Grass", 0.0f, 50, 1.0f, 0.5f, 1.0f);
					}
				} else if (!Testing.Bot.FrameSkipMode) {
					Widget eff = null;
					if (cell.blocked == CellBlocker.Obstacle1) {
						eff = FireEffect("Dice", CellCenter(x, y), "Death", false);
						playWallBreakSound = true;
					} else if (cell.blocked == CellBlocker.Obstacle2) {
						eff = FireEffect("Dice", CellCenter(x, y), allLevels ? "2Death" : "2To1", false);
						playStickerFallSound = true;
					} else if (cell.blocked == CellBlocker.Obstacle3) {
						eff = FireEffect("Dice", CellCenter(x, y), allLevels ? "3Death" : "3To2", false);
						playStickerFallSound = true;
					}
					eff.Layer = 16;
					eff.Scale = CellSize / eff.Size * ObstacleScale;
					cell.SkipObstacleRendering = true;
					eff.AnimationStopped += () => { cell.SkipObstacleRendering = false; };
				}
			}
			// Max keeps any longer existing lock and guarantees at least 0.25 after a hit.
			cell.lockedFromFallingTimer = Mathf.Max(cell.lockedFromFallingTimer, 0.25f);
			
			if (cell.IsGalantine || cell.IsGalantineEgg) {
				var effName = $"Galantine{Mathf.RandomInt(1, 3)}Fall";
				var vFx = FireEffect(effName, CellCenter(x, y), "Start", false);
				vFx.Layer = 45;
				// Dividing by the effect's scaled size makes its on-screen size equal to CellSize.
				var origSize = vFx.Size * vFx.Scale;
				vFx.Scale *= CellSize / origSize;
				if (IsFPSMayBeLow()) {
					vFx.TryFind<Node>("ParticleEmitter10")?.UnlinkAndDispose();
				}
				// The slime frame is shown when the last galantine layer goes, or when allLevels
				// clears every layer.
				var allInvisible = allLevels;
				if (cell.blocked == CellBlocker.Galantine1 || cell.blocked == CellBlocker.Galantine1Egg) {
					vFx["Level"].RunAnimation("One");
					playGalantineSound = true;
					allInvisible = true;
				} else if (cell.blocked == CellBlocker.Galantine2 || cell.blocked == CellBlocker.Galantine2Egg) {
					vFx["Level"].RunAnimation("Two");
					playGalantineSound = true;
				} else if (cell.blocked == CellBlocker.Galantine3 || cell.blocked == CellBlocker.Galantine3Egg) {
					vFx["Level"].RunAnimation("Three");
					playGalantineSound = true;
				}
				var frame = vFx["SlimeFrame"];
				frame.Visible = allInvisible;
				if (allInvisible) {
					// Marks which orthogonal neighbours are galantine, indexed by the direction's
					// integer value.
					var gal = new bool[5];
					foreach (var dir in DirectionHelpers.AllDirections) {
						var neighbor = GetCellSafe(cell.Coordinate + dir.ToIntVector());
						if (neighbor != null && (neighbor.IsGalantine || neighbor.IsGalantineEgg)) {
							gal[(int)dir] = true;
						}
					}
					// Each diagonal corner of the frame depends on its two adjacent orthogonal
					// neighbours, rotated 45 degrees each way. With both galantine the corner
					// turns off, with one it plays "No" plus that direction, and with neither it
					// plays Full.
					foreach (var dir in DirectionHelpers.AllDiagonals) {
						var dCorner = frame[dir.ToString()];
						var dDir0 = dir.Rotate45CCW();
						var dDir1 = dir.Rotate45CW();
						var g0 = gal[(int)dDir0];
						var g1 = gal[(int)dDir1];
						if (g0 && g1) {
							dCorner.RunAnimation("Off");
							continue;
						}
						if (g0 && !g1) {
							dCorner.RunAnimation("No" + dDir0);
							continue;
						}
						if (!g0 && g1) {
							dCorner.RunAnimation("No" + dDir1);
							continue;
						}
						dCorner.RunAnimation("Full");
					}
				}
				cell.lockedFromFallingTimer = Mathf.Max(cell.lockedFromFallingTimer, 0.25f);
				// A new shake starts only when none is running. Its force sums unit vectors toward
				// galantine neighbours, with diagonals weighted 0.7. For example, one neighbour to
				// the right and one on a diagonal gives right plus 0.7 of that diagonal; with no
				// neighbours there is no shake.
				if (cell.ShakeEffectTime <= 0.0f) {
					var force = Vector2.Zero;
					foreach (var dir in DirectionHelpers.AllDirections) {
						var neighbor = GetCellSafe(cell.Coordinate + dir.ToIntVector());
						if (neighbor != null && (neighbor.IsGalantine || neighbor.IsGalantineEgg)) {
							force += dir.ToVector();
						}
					}
					foreach (var dir in DirectionHelpers.AllDiagonals) {
						var neighbor = GetCellSafe(cell.Coordinate + dir.ToIntVector());
						if (neighbor != null && (neighbor.IsGalantine || neighbor.IsGalantineEgg)) {
							force += dir.ToVector() * 0.7f;
						}
					}
					if (force != Vector2.Zero) {
						cell.ShakeEffectTime = ShakeEffectTime;
						cell.ShakeEffectForce = force;
					}
				}
			}

			// Whatever the sticker level, the wall-break sound is requested after the
			// level-specific animation.
			if (cell.IsSticker) {
				var vFx = StickerFallEffect("Sticker", CellCenter(x, y));
				if (cell.blocked == CellBlocker.Sticker1) {
					vFx["Level"].RunAnimation("One");
					vFx["PaperClipGroup"].RunAnimation("Remove");
					playWallBreakSound = true;
				} else if (cell.blocked == CellBlocker.Sticker2) {
					vFx["Level"].RunAnimation("Two");
					playStickerFallSound = true;
				} else if (cell.blocked == CellBlocker.Sticker3) {
					vFx["Level"].RunAnimation("Three");
					playStickerFallSound = true;
				}
				playWallBreakSound = true;
				cell.lockedFromFallingTimer = Mathf.Max(cell.lockedFromFallingTimer, 0.25f);
			}

			if (cell.IsIce) {
				playWallBreakSound = true;
				cell.lockedFromFallingTimer = Mathf.Max(cell.lockedFromFallingTimer, 0.25f);
			}
		}

		/// <summary>
		/// Applies one hit from nearby destruction to the cell at (x, y), and does nothing off the
		/// board. Blocker checks run in sequence, and each one sees cell.blocked as changed by the
		/// earlier steps. Trash is handled last.
		/// </summary>
		private void BreakNearby(int x, int y, DamageReason damageReason, bool hitMatchAround, bool hitGalantine, bool hitTrash) {
			if (IsValidCell(x, y)) {
				var cell = cells[x, y];
				// Read before the hit, so a galantine cleared by this call still shields the trash
				// beneath it this time.
				var wasGalantine = cell.IsGalantine;
				// The else branch is reached only when blocked is not above None, so Desert is
				// handled only when it compares at or below None.
				if (cell.blocked > CellBlocker.None) {
					if (cell.IsObstacle || (hitGalantine && (cell.IsGalantine || cell.IsGalantineEgg))) {
						AnimateBlockedDestroy(x, y);
						// First-level blockers are removed outright. Higher levels drop by one
						// enum step, so each level must sit one value above the next lower level.
						if (cell.blocked == CellBlocker.Obstacle1 || cell.blocked == CellBlocker.Galantine1 || cell.blocked == CellBlocker.Galantine1Egg) {
							if (cell.blocked == CellBlocker.Galantine1Egg) {
								cell.lockedFromFallingTimer = cell.lockedFromFallingTimer.Max(0.50f);
								// The egg's berry score and counter are awarded only when an
								// EggCollected handler is set, since its result feeds the
								// collection animation.
								if (EggCollected != null) {
									playRaspberrySound = true;
									AddScore(new IntVector2(x, y), The.Config.BerryScore, 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
									RemovedEggs++;
									AddEggCollectedAnimation(EggCollected(CellCenter(x, y)));
								}
							} else if (cell.blocked == CellBlocker.Obstacle1) {
								RemovedObstacleCount++;
							}
							cell.blocked = CellBlocker.None;
							AddScore(x, y, The.Config.DestroyWallScore, 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
						} else {
							// For example, a level-three blocker becomes the level-two value and
							// earns HitWallScore.
							cell.blocked = (CellBlocker)((int)cell.blocked - 1);
							AddScore(x, y, The.Config.HitWallScore, 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
						}
					}
					if (hitMatchAround && cell.IsMatchAround) {
						GetMatchAround(x, y).Hit(this, damageReason);
					}
					// A hit fills a waffle cell only while it belongs to a waffle that is not yet
					// full, and HitWaffle returns the score for that fill.
					if (cell.IsWaffle && !cell.IsWaffleFull && cell.waffle != null) {
						AnimateBlockedDestroy(x, y);
						AddScore(x, y, HitWaffle(cell), 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
					}
					// Each hit lowers the sticker one level and resets regenerateCount to 2. Once
					// the value falls below DestroyableStickers, the sticker is cleared and
					// scored.
					if (cell.IsSticker) {
						AnimateBlockedDestroy(x, y);
						cell.blocked = (CellBlocker)((int)cell.blocked - 1);
						cell.regenerateCount = 2;
						if ((int)cell.blocked < (int)CellBlocker.DestroyableStickers) {
							cell.blocked = CellBlocker.None;
							AddScore(x, y, The.Config.RemoveStickerBlockerScore, 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
						}
					}
					// Ice is hit only on a settled cell that is not in match processing. Fully
					// melting it returns early, which skips the walker and trash handling for this
					// call.
					if (cell.IsIce) {
						if (cell.state == CellState.Idle || cell.state == CellState.TestingForMatch) {
							if (!cell.matchProcessing) {
								AnimateBlockedDestroy(x, y);
								cell.blocked = (CellBlocker)((int)cell.blocked - 1);
								if ((int)cell.blocked < (int)CellBlocker.DestroyableIce) {
									cell.blocked = CellBlocker.None;
									RemovedIceCount++;
									AddScore(x, y, The.Config.RemoveIceCubeBlockerScore, 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
									return;
								}
							}
						}
					}
					if (cell.blocked == CellBlocker.Walker) {
						HitWalker(new IntVector2(x, y), damageReason);
					}
				} else if (cell.blocked == CellBlocker.Desert) {
					cell.blocked = CellBlocker.None;
					desertPieceDestroyed = true;
					playSandSound = true;
					cell.DesertClearedTick = tick;
				}
				// Trash is destroyed only when allowed by hitTrash, on a settled cell that is not
				// chained or locked and was not under galantine before this hit.
				if (hitTrash && cell.Item != null && (cell.state == CellState.Idle || cell.state == CellState.TestingForMatch) &&
					cell.Item.IsTrash && !cell.IsChained && cell.blocked != CellBlocker.Lock && !wasGalantine) {
					var trashScore = 0;
					if (cell.Item.kind == ItemKind.ItemTrash1Kind) {
						trashScore = The.Config.RemoveTrashLv1ItemScore;
					} else if (cell.Item.kind == ItemKind.ItemTrash2Kind) {
						trashScore = The.Config.RemoveTrashLv2ItemScore;
					} else if (cell.Item.kind == ItemKind.ItemTrash3Kind) {
						trashScore = The.Config.RemoveTrashLv3ItemScore;
					} else if (cell.Item.kind == ItemKind.ItemTrash4Kind) {
						trashScore = The.Config.RemoveTrashLv3ItemScore;
					}
					Die(cell, new DamageReason("Breakable Trash", damageReason));
					AreaBob(x, y);
					AddScore(x, y, trashScore, 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
				}
			}
		}

		/// <summary>
		/// Adds one fill step to a waffle cell and returns the score for it. The visual is cloned
		/// on the first hit from the template picked by the original blocker level. The animation
		/// name counts steps above WaffleEmpty, so one step plays "Grow1". A newly full cell adds
		/// to the waffle's count, and the last one triggers removal.
		/// </summary>
		private int HitWaffle(Cell cell) {
			if (cell.waffleVisual == null) {
				cell.waffleVisual = waffleAnimTemplates[(int)cell.originallyBlocked - (int)CellBlocker.WaffleFirstLevel].Clone<Widget>();
				cell.waffleVisual.Position = CellCenter(cell.X, cell.Y);
				cell.waffleVisual.Scale = CellSize / cell.waffleVisual.Size;
			}
			cell.blocked = (CellBlocker)((int)cell.blocked + 1);
			cell.waffleVisual.RunAnimation("Grow" + (int)(cell.blocked - CellBlocker.WaffleEmpty));
			if (cell.IsWaffleFull) {
				cell.waffle.NumFilledCells++;
				if (cell.waffle.NumFilledCells >= cell.waffle.NumTotalCells) {
					RemoveWaffle(cell.waffle);
				}
				return The.Config.FillWaffleCellScore;
			}
			return 0;
		}

		/// <summary>
		/// Every cell of the waffle is marked dying at once, and the clean-up runs as a queued
		/// task.
		/// </summary>
		private void RemoveWaffle(Waffle waffle) {
			RemovedWafflesCount++;
			foreach (var cell in SpecificCells(c => c.waffle == waffle)) {
				cell.DyingWaffle = true;
			}
			tasks.Add(RemoveWaffleTask(waffle));
		}

		/// <summary>
		/// Waits for the grow animations, pauses, then flashes the cells in diagonal sweeps by X+Y
		/// with a 0.07 pause per step. A 2x2 waffle at (0,0) flashes in three steps, for offsets 0,
		/// 1 and 2. After the flashes and the removal effect finish, the cells are cleared.
		/// </summary>
		private IEnumerator<object> RemoveWaffleTask(Waffle waffle) {
			var waffleCells = SpecificCells(c => c.waffle == waffle).ToList();
			while (waffleCells.Any(c => c.waffleVisual != null && c.waffleVisual.IsRunning)) {
				yield return null;
			}
			yield return 0.3f;
			var minOfs = waffleCells.Min(c => c.X + c.Y);
			var maxOfs = waffleCells.Max(c => c.X + c.Y);
			for (var offset = minOfs; offset <= maxOfs; offset++) {
				foreach (var cell in waffleCells) {
					if (cell.X + cell.Y == offset && cell.waffleVisual != null) {
						cell.waffleVisual.RunAnimation("FinalFlash");
					}
				}
				yield return 0.07f;
			}
			while (waffleCells.Any(c => c.waffleVisual != null && c.waffleVisual.IsRunning)) {
				yield return null;
			}
			// The effect is stored on the waffle so it can be reached elsewhere while this loop
			// drives it until Update returns false.
			var effect = new WaffleRemovalEffect(waffleCells);
			waffle.RemovalEffect = effect;
			while (effect.Update(Task.Current.Delta)) {
				yield return null;
			}
			foreach (var cell in waffleCells) {
				cell.blocked = CellBlocker.None;
				cell.originallyBlocked = CellBlocker.None;
				cell.waffle = null;
				cell.waffleVisual = null;
				cell.DyingWaffle = false;
			}
			yield return 0.1f;
		}

		/// <summary>
		/// Horizontal walls sit on the bottom edge of cell (x, y) and vertical walls on its right
		/// edge. The fixed offsets nudge the effect onto the wall art, and the name suffix selects
		/// the matching orientation.
		/// </summary>
		private void RunWallAnimation(int x, int y, bool horizontal, string widget, string anim = "Start") {
			var offset = horizontal
				? new Vector2(x, y + 1) * CellSize + new Vector2(1.0f, -8.0f)
				: new Vector2(x + 1, y) * CellSize + new Vector2(-9.0f, 2.0f);
			FireEffect(widget + (horizontal ? "_Hor" : "_Ver"), offset, anim, true);
		}

		/// <summary>
		/// Returns whether a hit may pass through the wall at (x, y). Off the board, or with no
		/// wall, it passes. A breakable wall absorbs the hit, drops one level and adds the score
		/// for its level before the hit. For example, Level2 becomes Level1, plays "Hit2" and
		/// returns false. Any other wall blocks without changing.
		/// </summary>
		private bool BreakWallHelper(int x, int y, bool horizontal, ref int score) {
			if (x < 0 || x >= width || y < 0 || y >= height) {
				return true;
			}
			// Walls are stored on the cell whose lower or right edge they occupy, which is why the
			// Above and Left helpers step back one cell.
			var walls = horizontal ? baffleWallsBoard.horizontalWalls : baffleWallsBoard.verticalWalls;
			var w = walls[x, y];
			if (w == Wall.Level1 || w == Wall.Level2 || w == Wall.Level3) {
				walls[x, y] = w - 1;
				RunWallAnimation(x, y, horizontal, "BreakableWallFX", $"Hit{(int)w}");
				playWallDestroySound = true;
				switch (w) {
				case Wall.Level1:
					score += The.Config.HitBreakableWallLv1Score;
					break;
				case Wall.Level2:
					score += The.Config.HitBreakableWallLv2Score;
					break;
				case Wall.Level3:
					score += The.Config.HitBreakableWallLv3Score;
					break;
				}
				if (w == Wall.Level1) {
					RemovedWallCount++;
				}
				return false;
			}
			return walls[x, y] == Wall.None;
		}

		private bool BreakWallAbove(int x, int y, ref int score) {
			return BreakWallHelper(x, y - 1, true, ref score);
		}

		private bool BreakWallBelow(int x, int y, ref int score) {
			return BreakWallHelper(x, y, true, ref score);
		}

		private bool BreakWallOnLeft(int x, int y, ref int score) {
			return BreakWallHelper(x - 1, y, false, ref score);
		}

		private bool BreakWallOnRight(int x, int y, ref int score) {
			return BreakWallHelper(x, y, false, ref score);
		}

		/// <summary>
		/// Breaks one wall and records its score right away, and only when the hit earned points.
		/// </summary>
		private bool BreakWall(int x, int y, bool horizontal) {
			var score = 0;
			var result = BreakWallHelper(x, y, horizontal, ref score);
			if (score > 0) {
				AddScore(x, y, score, 0, ItemKind.None, horizontal ? PlayBoard.CellScoreType.HorizontalWall : PlayBoard.CellScoreType.VerticalWall);
			}
			return result;
		}

		/// <summary>
		/// X is tested before Y, so a diagonal direction reaches only the left or right wall. A
		/// zero vector returns false.
		/// </summary>
		private bool BreakWallOnDirection(int x, int y, IntVector2 direction, ref int score) {
			if (direction.X > 0) {
				return BreakWallOnRight(x, y, ref score);
			}
			if (direction.X < 0) {
				return BreakWallOnLeft(x, y, ref score);
			}
			if (direction.Y < 0) {
				return BreakWallAbove(x, y, ref score);
			}
			if (direction.Y > 0) {
				return BreakWallBelow(x, y, ref score);
			}
			return false;
		}

		/// <summary>
		/// BreakCellHelper does the work and returns the score, which is credited to the cell.
		/// </summary>
		private void BreakCell(int x, int y, bool bonus, DamageReason damageReason, BreakType attribute = BreakType.Default) {
			AddScore(x, y, BreakCellHelper(x, y, bonus, damageReason, attribute), 0, ItemKind.None, PlayBoard.CellScoreType.Cell);
		}
	}
}
