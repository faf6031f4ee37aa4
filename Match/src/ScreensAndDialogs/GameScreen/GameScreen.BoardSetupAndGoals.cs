/*
 * Builds the play board for a level and gives it callbacks that answer goal questions during play.
 * SetupBoard gets the board from Info.GetBoardTask, copies spawn and score settings onto it, and
 * hooks up the goal predicates and kite scoring. It then builds a distance map from cornerstone
 * targets, which the stone path-length estimate reads later. The hit-point getters add up the work
 * each kind of goal still needs from the board state. SetupBoosters chooses and spends selected
 * boosters and finds cells for their bonuses; SpawnBoostsTask animates those bonuses and places
 * them once the board transition ends, then unlocks the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Match.Tutorial;
using Lime;
using Match.ScreensAndDialogs;
using Match.Testing;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		/// <summary>
		/// Only generic marble and resource goals count here, through their mapped item kind. Other
		/// goal kinds never make an item a goal item, so initial bonuses stay off items that these
		/// goals collect.
		/// </summary>
		private bool IsGoalItem(ItemKind kind)
		{
			foreach (var goal in Goals)
			{
				if ((goal.IsGenericMarbleGoal || goal.IsResourceGoal) && BoardGoal.GetGoalItemKind(goal.Type) == kind)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A cell qualifies only if it holds a real item (kind &gt;= 0) with no key, no modifier
		/// and no level-predefined flag, is unblocked, has no tornado or longboard lock, holds no
		/// goal item, and has no bonus near it.
		/// </summary>
		private bool CanPlaceInitialBonusHere(IntVector2 pos)
		{
			var cell = board.GetCell(pos);
			var item = cell.Item;
			return item != null && item.kind >= 0 && !item.HaveKey && item.modifier == ModType.None && !item.predefined && cell.blocked == CellBlocker.None && cell.blockedByTornado == 0 && !cell.isLockedByLongboard && !IsGoalItem(item.kind) && !HasBonusNear(pos);
		}

		/// <summary>
		/// Same test as CanPlaceInitialBonusHere except that level-predefined items are allowed.
		/// </summary>
		private bool CanPlaceBonusHereStrict(IntVector2 pos)
		{
			var cell = board.GetCell(pos);
			var item = cell.Item;
			return item != null && item.kind >= 0 && !item.HaveKey && item.modifier == ModType.None && cell.blocked == CellBlocker.None && cell.blockedByTornado == 0 && !cell.isLockedByLongboard && !HasBonusNear(pos) && !IsGoalItem(item.kind);
		}

		/// <summary>
		/// Empty cells pass here. Goal items and nearby bonuses are not checked. The &amp;&amp;
		/// inside the parentheses binds tighter than ||, so the item conditions apply only when an
		/// item is present.
		/// </summary>
		private bool CanPlaceBonusHereLoose(IntVector2 pos)
		{
			var cell = board.GetCell(pos);
			var item = cell.Item;
			return ((item == null || item != null && item.kind >= 0 && !item.HaveKey && item.modifier == ModType.None) && cell.blocked == CellBlocker.None && cell.blockedByTornado == 0 && !cell.isLockedByLongboard);
		}

		/// <summary>
		/// Coroutine: board is assigned only after GetBoardTask finishes, so nothing after the
		/// first yield may assume an earlier board.
		/// </summary>
		private IEnumerator<object> SetupBoard()
		{
			TaskResult<PlayBoard> result = new TaskResult<PlayBoard>();
			yield return Info.GetBoardTask(result, Board.VersionFromCity(city), delegate (PlayBoard _board)
			{
				_board.levelIdentity = levelIdentity;
				if (isTestMode)
				{
					_board.EnableTestMode();
				}
				// Each blocker bomb blast raises targetShakeAmplitude to 10.
				_board.AfterBlockerBombBlast += delegate
				{
					targetShakeAmplitude = 10f;
				};
				// With blocker bombs present or queued, the authored item set and trash period are
				// used unchanged. Otherwise both go through the difficulty adjusters. Test mode
				// skips the item adjustment only, not the trash period adjustment.
				bool useSpecificItems = _board.SpawnMoreBlockerBomb > 0 || _board.HaveBlockerBombs();
				_board.SetAllowedItems((useSpecificItems || isTestMode) ? Info.items : AdjustDifficulty(Info.items));
				_board.TrashPeriod = (useSpecificItems ? Info.trashPeriod : AdjustTrashPeriod(Info.trashPeriod));
				_board.SpawnControl = Info.spawnControl;
			}, true);
			board = result.Value;
			city.SetupLegacyMatchAroundWidget(board, Info, levelIdentity);
			board.MysteryBagPeriod = Info.mysteryBagPeriod;
			board.MysteryBagSpawns = Info.mysteryBagSpawns;
			board.SpawnMoreStones = Info.stones;
			board.StoneSpawnInterval = Info.stoneInterval;
			// This overwrites SpawnMoreBlockerBomb after the callback has already read it at the
			// useSpecificItems check.
			board.SpawnMoreBlockerBomb = Info.blockerBombs;
			board.BlockerBombSpawnInterval = Info.blockerBombInterval;
			board.BlockerBombCapacity = Info.blockerBombCapacity;
			board.ScoreMultiplier = Info.scoreMultiplier;
			yield return null;
			if (!Scoremeter.IsEnabled(levelIdentity))
			{
				board.IsScoreVisible = false;
			}
			if (!string.IsNullOrEmpty(Info.Cornerstone) && board.NumCornerstones() > 0)
			{
				board.ReplaceCornerstoneTexture(city, Info.Cornerstone);
			}
			foreach (var pair in board.HiddenObjects)
			{
				pair.RefreshIcon(board);
			}
			// Method groups let board logic query this screen's goal state and kite scoring
			// without owning the goals list.
			board.IsGoalNotAchieved = IsGoalNotAchieved;
			board.IsSingleGoalLeft = IsSingleGoalLeft;
			board.Goals = Goals;
			board.CalcGoalBasedCellPriorityForKite = CalcGoalBasedCellPriorityForKite;
			board.GetGoalTypeForKite = GetGoalTypeForKite;
			board.HandleWindPowerup = SwapItemsByClaw;
			// Must run after board is assigned; GetStonesTotalPathLength reads stonesWayToDropMap
			// and worstStoneSpawnPointPathLength.
			CalculateStonesWayToDropMap();
		}

		/// <summary>
		/// Multi-source breadth-first search from every cornerstone target. Each reachable cell
		/// gets its step count to the nearest target through existing cells in four directions;
		/// null or unreached cells keep 10000. For example, with a target at (2,5), (2,4) gets 1
		/// and (2,3) gets 2.
		/// </summary>
		private void CalculateStonesWayToDropMap()
		{
			var map = new int[board.Width, board.Height];
			var queue = new Queue<IntVector2>();
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					if (board[x, y] != null && board[x, y].cornerstoneTarget)
					{
						map[x, y] = 0;
						queue.Enqueue(new IntVector2(x, y));
					}
					else
					{
						map[x, y] = 10000;
					}
				}
			}
			Action<IntVector2, int> checkAndEnqueue = delegate(IntVector2 p, int w)
			{
				if (board.IsCellWithinBoard(p) && board[p.X, p.Y] != null && map[p.X, p.Y] > w)
				{
					var cell = board[p.X, p.Y];
					map[p.X, p.Y] = w;
					queue.Enqueue(p);
					// A cell reached with weight w sets its teleport source to w + 1 and queues
					// it, whatever value the source held before.
					if (cell.teleportSource != LogicBoard.InvalidCell)
					{
						map[cell.teleportSource.X, cell.teleportSource.Y] = w + 1;
						queue.Enqueue(cell.teleportSource);
					}
				}
			};
			while (queue.Any())
			{
				var cell = queue.Dequeue();
				int newWeight = map[cell.X, cell.Y] + 1;
				checkAndEnqueue(cell + IntVector2.Left, newWeight);
				checkAndEnqueue(cell + IntVector2.Right, newWeight);
				checkAndEnqueue(cell + IntVector2.Up, newWeight);
				checkAndEnqueue(cell + IntVector2.Down, newWeight);
			}
			// The farthest cornerstone spawner's distance; an unreachable spawner makes this
			// 10000.
			worstStoneSpawnPointPathLength = 0;
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					if (board[x, y] != null && board[x, y].cornerstoneSpawner && map[x, y] > worstStoneSpawnPointPathLength)
					{
						worstStoneSpawnPointPathLength = map[x, y];
					}
				}
			}
			stonesWayToDropMap = map;
		}

		/// <summary>
		/// True if any goal of this type is still incomplete.
		/// </summary>
		private bool IsGoalNotAchieved(GoalType goalType)
		{
			for (int i = 0; i < Goals.Count;  i++)
			{
				var goal = Goals[i];
				if (!goal.IsCompleted && goal.Type == goalType)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True only when at least one goal is incomplete and every incomplete goal has this type.
		/// The first incomplete goal of another type returns false at once. Example: Ice
		/// incomplete, Sand completed, asked for Ice gives true.
		/// </summary>
		private bool IsSingleGoalLeft(GoalType goalType)
		{
			bool result = false;
			for (int i = 0; i < Goals.Count; i++)
			{
				var goal = Goals[i];
				if (!goal.IsCompleted)
				{
					if (goal.Type == goalType)
					{
						result = true;
					}
					else
					{
						return false;
					}
				}
			}
			return result;
		}

		private GoalType GetGoalTypeForKite(int x, int y)
		{
			GoalType goalType;
			CalcGoalBasedCellPriorityForKite(x, y, out goalType);
			return goalType;
		}

		private int CalcGoalBasedCellPriorityForKite(int x, int y)
		{
			GoalType goalType;
			return CalcGoalBasedCellPriorityForKite(x, y, out goalType);
		}

		/// <summary>
		/// Adds points for each incomplete goal the cell helps. type ends as the last goal that
		/// added points, or (GoalType)(-1) if none did. Null and locked cells score 0.
		/// </summary>
		private int CalcGoalBasedCellPriorityForKite(int x, int y, out GoalType type)
		{
			type = (GoalType)(-1);
			var cell = board[x, y];
			IntVector2 pos = new IntVector2(x, y);
			int res = 0;
			if (cell == null || cell.blocked == CellBlocker.Lock)
			{
				return res;
			}
			foreach (var goal in Goals)
			{
				if (!goal.IsCompleted)
				{
					switch (goal.Type)
					{
						case GoalType.HiddenObject:
							if (cell.armour > 0 || cell.sand)
							{
								for (int i = 0; i < board.HiddenObjects.Count; i++)
								{
									var hiddenObject = board.HiddenObjects[i];
									if (!hiddenObject.IsCollected && hiddenObject.Contains(pos))
									{
										res += 20;
										type = goal.Type;
										break;
									}
								}
							}
							break;
						case GoalType.Drop:
							// A cornerstone under a blocker adds 100. The distance bonus below
							// does not set type.
							if (cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind && cell.blocked != CellBlocker.None)
							{
								res += 100;
								type = goal.Type;
							}
							int cornerstoneDist = CalcDistanceToCornerstone(new IntVector2(x, y), 10);
							if (cornerstoneDist > 0)
							{
								// Distance d within 10 adds (11 - d) * 2, so d = 1 gives 20 and d
								// = 10 gives 2. A cell holding the cornerstone returns 0 and gets
								// no distance bonus.
								res += (11 - cornerstoneDist) * 2;
								// One specific level adds one extra point to target cells one step
								// from a cornerstone.
								if (levelIdentity != null && levelIdentity.City == Match.City.AndysRoom && !levelIdentity.IsKbLevel && levelIdentity.Index == 11 && cornerstoneDist == 1 && cell.cornerstoneTarget)
								{
									res++;
								}
							}
							break;
						case GoalType.MatchAround:
							for (int i = 0; i < board.MatchArounds.Count; i++)
							{
								var matchAround = board.MatchArounds[i];
								if (matchAround.Contains(pos) && !board.MatchAroundIsAboutToDie(matchAround))
								{
									res += 10;
									type = goal.Type;
									break;
								}
							}
							break;
						case GoalType.Res1:
						case GoalType.Res2:
						case GoalType.Res3:
						case GoalType.Marble1:
						case GoalType.Marble2:
						case GoalType.Marble3:
						case GoalType.Marble4:
						case GoalType.Marble5:
						case GoalType.Marble6:
						case GoalType.Marble7:
						case GoalType.Marble8:
							if (cell.Item != null && cell.Item.IsMarble && BoardGoal.GetGoalItemKind(goal.Type) == cell.Item.kind)
							{
								res += 5;
								type = goal.Type;
							}
							break;
						case GoalType.BonusLine:
							if (cell.Item != null && cell.Item.IsLineBonus)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.BonusBomb:
							if (cell.Item != null && cell.Item.kind == ItemKind.AreaBomb)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.BonusKite:
							if (cell.Item != null && cell.Item.kind == ItemKind.Kite)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.BonusLightning:
							if (cell.Item != null && cell.Item.kind == ItemKind.ItemFlashBombKind)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Trash:
							if (cell.Item != null && cell.Item.IsTrash)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Obstacle:
							if (cell.IsObstacle)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Tile:
							if (cell.armour > 0)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Sand:
							if (cell.sand)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Score:
							// Score only adds points when it is the sole incomplete goal. Line and
							// area bombs score 20, marbles 10.
							if (IsOnlyGoalLeft(goal))
							{
								if (cell.Item != null && cell.Item.IsMarble)
								{
									res += 10;
									type = goal.Type;
								}
								else if (cell.Item != null && (cell.Item.IsLineBonus || cell.Item.kind == ItemKind.AreaBomb))
								{
									res += 20;
									type = goal.Type;
								}
							}
							break;
						case GoalType.Eggs:
							if (cell.IsGalantineEgg)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Butter:
							// Cells without butter are the ones that score for the Butter goal.
							if (!cell.hasButter)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Waffle:
							if (cell.IsWaffle && !cell.IsWaffleFull)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Ice:
							if (cell.IsIce)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Wall:
							if (board.IsAnyWallAround(cell.X, cell.Y, LogicBoard.WallDetectionMode.OnlyBreakable))
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Desert:
							if (cell.blocked == CellBlocker.Desert)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						case GoalType.Walker:
							if (cell.blocked == CellBlocker.Walker)
							{
								res += 10;
								type = goal.Type;
							}
							break;
						default:
							// Every GoalType must appear in this switch; a new value throws at the
							// first incomplete goal of that type.
							throw new Lime.Exception(string.Format("Forgotten goal type: {0}", goal.Type));
					}
				}
			}
			// A montpensier item adds one point whatever the goals are.
			if (cell.Item != null && cell.Item.montpensier)
			{
				res++;
			}
			return res;
		}

		/// <summary>
		/// True when every other goal is completed; the given goal's own state is ignored.
		/// </summary>
		private bool IsOnlyGoalLeft(BoardGoal goal)
		{
			foreach (var g in Goals)
			{
				if (!g.IsCompleted && g != goal)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Counts steps up the fall sources to a cornerstone. It returns 0 on a cornerstone and -1
		/// on a locked cell or when steps run out. Otherwise it returns 1 plus the smallest result
		/// among unblocked fall-source neighbours not cut off by an unbreakable wall, and the
		/// teleport source. There is no memoisation, so each level re-explores every branch.
		/// Example: cornerstone two open cells up gives 2.
		/// </summary>
		private int CalcDistanceToCornerstone(IntVector2 pos, int maxSteps)
		{
			var cell = board.GetCell(pos);
			if (cell != null && cell.blocked == CellBlocker.Lock)
			{
				return -1;
			}
			if (cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind)
			{
				return 0;
			}
			if (maxSteps == 0)
			{
				return -1;
			}
			var res = -1;
			Action<IntVector2> CheckSource = delegate(IntVector2 p)
			{
				if (board.IsValidCell(p) && board.GetCell(p).blocked == CellBlocker.None)
				{
					int delta = CalcDistanceToCornerstone(p, maxSteps - 1);
					if (delta >= 0)
					{
						if (res == -1 || delta + 1 < res)
						{
							res = delta + 1;
						}
					}
				}
			};
			foreach (Direction dir in DirectionHelpers.AllDirections)
			{
				if (DirectionHelpers.Contains(cell.FallSources, dir) && !board.IsWallOnDirection(pos, dir, LogicBoard.WallDetectionMode.OnlyUnbreakable))
				{
					CheckSource(pos + DirectionHelpers.ToIntVector(dir));
				}
			}
			if (cell.teleportSource != LogicBoard.InvalidCell)
			{
				CheckSource(cell.teleportSource);
			}
			return res;
		}

		/// <summary>
		/// The configured factor applies only to non-Kb AndysRoom levels with index below the
		/// configured count, and only when it is positive; otherwise 1.
		/// </summary>
		private float FlyingAnimationSpeedFactor
		{
			get
			{
				if (levelIdentity != null
				    && levelIdentity.City == Match.City.AndysRoom
				    && !levelIdentity.IsKbLevel
				    && levelIdentity.Index < The.Config.NumLevelsToApplyFlyingAnimationSpeedFactor
				    && The.Config.FlyingAnimationSpeedFactor > 0)
				{
					return The.Config.FlyingAnimationSpeedFactor;
				}
				return 1.0f;
			}
		}

		private int GetIceHitPoints() { return board.EnumerateCells().Sum(c => c.GetIceHitPoints()); }
		/// <summary>
		/// Level1 to Level3 walls count 1 to 3 hits; None and any other value count 0.
		/// </summary>
		private int GetWallHitPoints() { return board.BaffleWalls.Enumerate().Sum(w => w == Wall.None ? 0 : w == Wall.Level1 ? 1 : w == Wall.Level2 ? 2 : w == Wall.Level3 ? 3 : 0); }
		private int GetObstacleHitPoints() { return board.EnumerateCells().Sum(c => c.GetObstacleHitPoints()); }
		public int GetEggsHitPoints() { return board.EnumerateCells().Where(c => c.IsGalantineEgg).Sum(cc => cc.GetGalantineHitPoints()); }
		public int GetTilesHitPoints() { return board.EnumerateCells().Sum(c => c.armour); }

		/// <summary>
		/// Sums, per unfinished waffle, originallyBlocked minus blocked over its cells, then keeps
		/// the largest wafflesLeft totals. Example: totals 5, 3 and 1 with 2 left give 8. A
		/// wafflesLeft of zero or less gives 0.
		/// </summary>
		public int GetWafflesHitPoints()
		{
			int wafflesLeft = Info.WaffleGoal - board.RemovedWafflesCount;
			Dictionary<Waffle, int> wafflesToHitPoints = new Dictionary<Waffle, int>();
			foreach (var c in board.EnumerateCells())
			{
				if (c.waffle != null && !c.IsWaffleFull)
				{
					if (!wafflesToHitPoints.ContainsKey(c.waffle))
					{
						wafflesToHitPoints[c.waffle] = 0;
					}
					wafflesToHitPoints[c.waffle] += c.originallyBlocked - c.blocked;
				}
			}
			var hitPoints = wafflesToHitPoints.Values.ToList();
			hitPoints.Sort((a, b) => (b - a));
			return hitPoints.Take(wafflesLeft).Sum();
		}

		/// <summary>
		/// Every hidden object counts, collected or not: armour plus one for sand in each of its
		/// cells.
		/// </summary>
		public int GetHiddenObjectHitPoints()
		{
			int hpSum = 0;
			for (int i = 0; i < board.HiddenObjects.Count; i++)
			{
				var hiddenObject = board.HiddenObjects[i];
				for (int j = 0; j < hiddenObject.Cells.Count; j++)
				{
					var cell = board.GetCell(hiddenObject.Cells[j]);
					hpSum += cell.armour + (cell.sand ? 1 : 0);
				}
			}
			return hpSum;
		}

		/// <summary>
		/// A negative goalId counts every path. Each walker contributes the cells left ahead of it:
		/// its path length minus its current offset.
		/// </summary>
		private int GetWalkersHitPoints(int goalId = -1)
		{
			int sum = 0;
			foreach (var path in board.Paths)
			{
				if (goalId < 0 || path.GoalId == goalId)
				{
					foreach (var w in path.Walkers)
					{
						sum += w.Parent.Cells.Count - w.CurrentOffset;
					}
				}
			}
			return sum;
		}

		/// <summary>
		/// Stones still to spawn each cost the worst spawner distance, and each cornerstone on the
		/// board adds its own map distance. Example: worst 6, 2 to spawn, cornerstones at 3 and 4
		/// give 12 + 7 = 19.
		/// </summary>
		private int GetStonesTotalPathLength(int goalId = -1)
		{
			int res = worstStoneSpawnPointPathLength * board.SpawnMoreStones;
			var cornerstones = board.EnumerateCells().Where(c => c.Item != null && c.Item.kind == ItemKind.ItemCornerstoneKind && (goalId < 0 || c.Item.GoalId == goalId));
			foreach (var c in cornerstones)
			{
				res += stonesWayToDropMap[c.X, c.Y];
			}
			return res;
		}

		/// <summary>
		/// Runs 100 random trials. Each trial picks count distinct candidates and rejects the set
		/// if two picks differ by a PrimeDirections offset. Surviving sets score by their smallest
		/// squared pairwise distance, and the highest score wins. Returns null when there are too
		/// few candidates or no trial survives. With count 1 the score stays float.MaxValue, so any
		/// trial is kept.
		/// </summary>
		private IntVector2[] FindPositionsToSpawnBonuses(int count, bool firstIsFlash)
		{
			if (count <= 0) throw new ArgumentOutOfRangeException();
			var allPositions = board.SpecificCellPositions(CanPlaceInitialBonusHere).ToList();
			if (allPositions.Count < count) return null;
			var chosen = new IntVector2[count];
			var res = new IntVector2[count];
			var bestChosenDist2 = -1.0f;
			ItemKind mustConnectWith = ItemKind.None;
			if (firstIsFlash && Boosters.IsFree(BoosterType.Lightning, levelIdentity))
			{
				var goal = Goals.Find(g => (g.IsGenericMarbleGoal || g.IsResourceGoal));
				if (goal != null)
				{
					mustConnectWith = BoardGoal.GetGoalItemKind(goal.Type);
				}
			}
			for (int trail = 0; trail < 100; trail++)
			{
				for (int i = 0; i < count; i++)
				{
					// Partial Fisher-Yates: the pick is swapped to the end of the unused range so
					// later picks in this trial cannot repeat it. The list stays in its shuffled
					// order for the next trial.
					int idx = Mathf.RandomInt(Toolbox.LogicRng, allPositions.Count - i);
					chosen[i] = allPositions[idx];
					int last = allPositions.Count - i - 1;
					allPositions[idx] = allPositions[last];
					allPositions[last] = chosen[i];
				}
				bool fine = true;
				for (int i = 0; i < count && fine; i++)
				{
					for (int j = 0; j < count && fine; j++)
					{
						if (i == j) {
							continue;
						}
						foreach (IntVector2 dir in Toolbox.PrimeDirections)
						{
							if (chosen[i] == chosen[j] + dir)
							{
								fine = false;
							}
						}
					}
				}
				if (fine)
				{
					float dist2 = float.MaxValue;
					for (int i = 1; i < count; i++)
					{
						for (int j = 0; j < i; j++)
						{
							float curr = ((Vector2)(chosen[i] - chosen[j])).SqrLength;
							dist2 = dist2.Min(curr);
						}
					}
					// When the first bonus is a free lightning, a pick that touches no unblocked
					// goal item has its score cut to a tenth.
					if (mustConnectWith != ItemKind.None)
					{
						IntVector2 pos = chosen[0];
						bool goodEnough = false;
						foreach (IntVector2 offset in Toolbox.PrimeDirections)
						{
							var c = board.GetCellSafe(pos + offset);
							if (c != null && c.Item != null && c.Item.kind == mustConnectWith && c.blocked == CellBlocker.None)
							{
								goodEnough = true;
								break;
							}
						}
						if (!goodEnough) {
							dist2 *= 0.1f;
						}
					}
					if (dist2 > bestChosenDist2)
					{
						bestChosenDist2 = dist2;
						Array.Copy(chosen, res, count);
					}
				}
			}
			if (bestChosenDist2 >= 0)
			{
				return res;
			}
			return null;
		}

		/// <summary>
		/// Runs once per TurnsMade value. The first variant whose boosters are all selected and
		/// whose bonuses find room is spent. Returns whether a booster was spent, which is also
		/// when progress is saved.
		/// </summary>
		private bool SetupBoosters(out Tuple<IntVector2, ItemKind>[] spawnBonuses, out BoosterType[] activatedBoosters)
		{
			var saveProgress = false;
			activatedBoosters = null;
			spawnBonuses = null;
			if (savedBoardTurnsMade == board.TurnsMade)
			{
				// boosters should be consumed only once
				return false;
			}
			// Variants are tried in this order, so larger combinations come first and a smaller
			// subset is used when the board lacks room.
			var variants = new[] {
				new[]{ BoosterType.Lightning, BoosterType.Energy, BoosterType.Kites },
				new[]{ BoosterType.Lightning, BoosterType.Energy },
				new[]{ BoosterType.Lightning, BoosterType.Kites },
				new[]{ BoosterType.Energy, BoosterType.Kites },
				new[]{ BoosterType.Lightning },
				new BoosterType[1],
				new[]{ BoosterType.Kites }
			};
			foreach (var variant in variants)
			{
				if (variant.All(b => Boosters.IsSelected(b)))
				{
					// Bonuses keep variant order, so bonuses[0] decides whether the first
					// placement gets the lightning adjacency scoring.
					var bonuses = variant.SelectMany(b => bonusesForBoosters[b]).ToArray();
					var bonusesPos = FindPositionsToSpawnBonuses(bonuses.Length, bonuses[0] == ItemKind.ItemFlashBombKind);
					if (bonusesPos != null)
					{
						activatedBoosters = variant;
						spawnBonuses = new Tuple<IntVector2, ItemKind>[bonusesPos.Length];
						for (int i = 0; i < spawnBonuses.Length; i++)
						{
							spawnBonuses[i] = Tuple.Create(bonusesPos[i], bonuses[i]);
						}
						foreach (var booster in variant)
						{
							SpendBooster(booster, ref saveProgress);
						}
						break;
					}
				}
			}
			// Progress is saved only when at least one booster was spent.
			if (saveProgress)
			{
				The.ApplicationData.Save();
			}
			// Recorded even when nothing was spent, so a later call on the same turn does not
			// retry.
			savedBoardTurnsMade = board.TurnsMade;
			return saveProgress;
		}

		/// <summary>
		/// Waits for the board transition and then yields 0.3f. Each of the seven spawn slots is
		/// shown only if a bonus exists for it, with its spline end moved to the target cell's
		/// centre in spline-relative coordinates.
		/// </summary>
		private IEnumerator<object> SpawnBoostsTask(IList<Tuple<IntVector2, ItemKind>> spawnBonuses, IList<string> activatedBoosters)
		{
			while (!board.TransitionFinished)
			{
				yield return null;
			}
			yield return (object)(float)0.3f;
			var prelevelBooster = ((Widget)Root)["PrelevelBooster"];
			var boostsArea = prelevelBooster["Boosters"];
			var spawnsArea = prelevelBooster["Spawns"];
			string boostsCount;
			for (int i = 0; i < 7; i++)
			{
				var spawn = spawnsArea["Spawn" + (i + 1)];
				if (spawnBonuses != null && i < spawnBonuses.Count)
				{
					spawn.Visible = true;
					var spline = spawnsArea.Find<Spline>("SpawnSpline" + (i + 1));
					Matrix32 tr = boardContainer.CalcTransitionToSpaceOf(spline);
					spline.Find<SplinePoint>("End").Position = tr * board.CellCenter(spawnBonuses[i].Item1) / spline.Size;
				}
				else
				{
					spawn.Visible = false;
				}
			}
			boostsArea.RunAnimation(boostsCount = "Boosts" + activatedBoosters.Count);
			for (int i = 0; i < activatedBoosters.Count; i++)
			{
				boostsArea["Bonus" + (i + 1)]["Texture"].RunAnimation(activatedBoosters[i].ToString());
			}
			prelevelBooster.RunAnimation("Start");
			// Items change only when the animation reaches the SpawnNow marker, so the swap lines
			// up with the flying bonuses.
			boostsArea.Markers[boostsCount + "SpawnNow"].CustomAction = delegate
			{
				if (!Toolbox.IsNullOrEmpty(spawnBonuses))
				{
					foreach (var t in spawnBonuses)
					{
						board.ReplaceItemKind(board.GetCell(t.Item1), t.Item2);
					}
				}
			};
			// After the prelevel animation finishes, input is unlocked and the state returns to
			// Idle.
			yield return (object)prelevelBooster;
			board.Locked = false;
			board.ShowingInitialization = false;
			state = State.Idle;
		}

		private int GetMarbleCount(ItemKind gameKind)
		{
			// MatchedMarbles is indexed directly by the item kind's numeric value.
			return board.MatchedMarbles[(int)gameKind - 0];
		}

		private void Goal_Completed(object sender, EventArgs e)
		{
			var goal = sender as BoardGoal;
			int turn = board.TurnsMade;
			// Turns made by the test bot are left out of the completion summary.
			if (!Testing.Bot.MadeTestTurn)
			{
				LevelPlaySummary.GoalCompletion += string.Format("{0} at turn {1}, ", goal.Type, turn);
			}
		}

		/// <summary>
		/// Counts in-flight animation nodes tagged with the goal's suspended id. Score goals also
		/// add the board's flying score.
		/// </summary>
		private int GetSuspendedCount(BoardGoal goal)
		{
			int count = 0;
			for (int i = 0; i < flyingAnimsContainer.Nodes.Count; i++)
			{
				if (flyingAnimsContainer.Nodes[i].Id == goal.SuspendedAnimationId)
				{
					count++;
				}
			}
			if (goal.Type == GoalType.Score)
			{
				count += board.FlyingScore;
			}
			return count;
		}

		/// <summary>
		/// The start is the source-space position and the end is the target's centre, both taken
		/// into flyingAnimsContainer space and divided by spline size. The returned curvature is
		/// the transform's axis lengths, or Vector2.One without a spline.
		/// </summary>
		private Vector2 PrepareFlyingSpline(Widget anim, Vector2 pos, Widget target, Widget sourceContainer = null)
		{
			if (sourceContainer == null)
			{
				sourceContainer = boardContainer;
			}
			var curvature = Vector2.One;
			if (anim != null && target != null)
			{
				var spline = anim.TryFind<Spline>("Spline");
				if (spline != null)
				{
					Matrix32 tr = sourceContainer.CalcTransitionToSpaceOf(flyingAnimsContainer);
					spline.Find<SplinePoint>("Start").Position = tr * pos / spline.Size;
					spline.Find<SplinePoint>("End").Position = (target.CalcTransitionToSpaceOf(flyingAnimsContainer) * (target.Size / 2)) / spline.Size;
					curvature = new Vector2(tr.U.Length, tr.V.Length);
				}
				anim.Update(0);
			}
			return curvature;
		}

		/// <summary>
		/// Keeps the board locked during the intro. A longboard starts from its last area with
		/// factor 0 and shows in full before the transition. Afterwards Kb levels may switch to the
		/// Kb tutorial, and other levels wait on DelayedTutorialShow.
		/// </summary>
		private IEnumerator<object> GreetingsTask()
		{
			board.Locked = true;
			suppressMatchTips = true;
			board.ShowingInitialization = true;
			state = State.Greetings;
			if (board.IsLongboard)
			{
				board.CurrentLongboardAreaIndex = board.LongboardActiveAreas.Count - 1;
				board.LongboardTransitionFactor = 0f;
				board.IsStartTransitionAnimation = true;
				yield return ShowFullLongboardTask();
			}
			board.StartTransition();
			board.Locked = false;
			board.ShowingInitialization = false;
			state = ((!Testing.Bot.Running) ? State.Idle : State.Testing);
			if (Info.IsKbLevel)
			{
				if (inGameTutorial.ShowKbTutorialsIfRequired())
				{
					state = State.Tutorial;
				}
			}
			else
			{
				yield return DelayedTutorialShow();
			}
		}

		/// <summary>
		/// The sine runs from -1 to 1 as progress goes from 0 to 1, so the result maps 0 to 0, 0.5
		/// to 0.5 and 1 to 1.
		/// </summary>
		private static float SineEaseInOut(float progress)
		{
			return (Mathf.Sin(progress * ((float)Math.PI) - ((float)Math.PI / 2)) + 1f) / 2f;
		}
	}
}
