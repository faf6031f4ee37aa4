using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public class BoardGoal
	{
		public event EventHandler Completed;

		public GoalType Type { get; private set; }

		bool isCompleted;

		// Needed for managing animation started/completion events (i.e. ignore handling them while animation
		// is being processed, wait until completion in current state only.
		bool isViewCompleted;
		bool isAlreadyReminded;
		int currentForView;
		int originalHitPoints;

		// View visual elements:
		Widget view_GoalGroup;
		Widget view_GoalText;
		string suspendedAnimationId;

		// ID this goal stems from, for level goals, this is just the index starting from 0. Used for
		// goals which are present multiple times (currently this applies to walkers).
		public int GoalId;

		public string SuspendedAnimationId {
			get {
				// Cached on first use. GoalId 0 adds no suffix, so the first goal of a type keeps
				// the plain type name. For example, Walker, Walker1.
				if (suspendedAnimationId == null) {
					suspendedAnimationId = Type.ToString ();
					if (GoalId > 0) {
						suspendedAnimationId += GoalId.ToString ();
					}
				}
				return suspendedAnimationId;
			}
		}

		public BoardGoal (GoalType type, int target, Func<int> current, Func<int> hitPoints)
		{
			Type = type;
			Target = target;
			Current = current;
			HitPoints = hitPoints;
		}

		public BoardGoal (ItemKind itemKind, int target, Func<int> current, Func<int> hitPoints)
			: this (GetGoalType (itemKind), target, current, hitPoints)
		{
		}

		public BoardGoal (GoalType type, int target)
			: this (type, target, null, null)
		{
		}

		// `maxCount' parameter allows to return more than 3 board goals when the level is not started yet from the beginning.
		// `board' parameter - if not null, this board is used to access goal stats.
		public static List<BoardGoal> GetGoals (LevelInfo info, int maxCount = 3, LogicBoard board = null)
		{
			if (board == null) {
				board = info.GetBoard<LogicBoard> ();
			}
			// Applied to whichever board is used, including one passed in by the caller.
			board.SpawnMoreStones = info.stones;
			List<BoardGoal> goals = new List<BoardGoal> ();

			if (info.scoreGoal > 0) {
				goals.Add (new BoardGoal (GoalType.Score, info.scoreGoal, null, null));
			}

			var hiddenObjectsCount = board.NumHiddenObjects ();
			if (hiddenObjectsCount > 0) {
				goals.Add (new BoardGoal (GoalType.HiddenObject, hiddenObjectsCount, null, null));
			} else { // It's either hidden object or tiles goal.
				var tilesCount = board.NumArmoredTiles ();
				if (tilesCount > 0) {
					goals.Add (new BoardGoal (GoalType.Tile, tilesCount, null, null));
				}
			}

			int numWalkerGoalIds = board.SetupWalkerGoalIds ();
			// With fewer than 2 walker ids, one combined goal is made (index -1). Otherwise there
			// is one goal per id, and ids with no walkers are skipped.
			if (numWalkerGoalIds < 2) {
				int numWalkers = board.NumWalkers (false, -1);
				if (numWalkers > 0) {
					goals.Add (new BoardGoal (GoalType.Walker, numWalkers, null, null));
				}
			} else {
				for (int i = 0; i < numWalkerGoalIds; i++) {
					int numWalkers = board.NumWalkers (false, i);
					if (numWalkers > 0) {
						var goal = new BoardGoal (GoalType.Walker, numWalkers, null, null);
						goal.GoalId = i;
						goals.Add (goal);
					}
				}
			}

			var butterCells = board.NumCellsToFillWithButter ();
			if (butterCells > 0) {
				goals.Add (new BoardGoal (GoalType.Butter, butterCells, null, null));
			}

			// Cornerstone goals are more complicated because a board can have two cornerstones of different types.
			int numCornerstoneGoals = board.SetupDropGoalIds ();
			// Same scheme as walkers: GoalId distinguishes the cornerstone types and selects the
			// icon texture.
			if (numCornerstoneGoals < 2) {
				int numCornerstones = board.NumCornerstones (false, -1);
				if (numCornerstones > 0) {
					goals.Add (new BoardGoal (GoalType.Drop, numCornerstones, null, null));
				}
			} else {
				for (int i = 0; i < numCornerstoneGoals; i++) {
					int numCornerstones = board.NumCornerstones (false, i);
					if (numCornerstones > 0) {
						var goal = new BoardGoal (GoalType.Drop, numCornerstones, null, null);
						goal.GoalId = i;
						goals.Add (goal);
					}
				}
			}

			var wallsCount = board.NumSpecialWalls ();
			if (wallsCount > 0) {
				goals.Add (new BoardGoal (GoalType.MatchAround, wallsCount, null, null));
			}

			if (info.resource1Goal > 0) {
				goals.Add (new BoardGoal (GoalType.Res1, info.resource1Goal, null, null));
			}

			if (info.resource2Goal > 0) {
				goals.Add (new BoardGoal (GoalType.Res2, info.resource2Goal, null, null));
			}

			if (info.resource3Goal > 0) {
				goals.Add (new BoardGoal (GoalType.Res3, info.resource3Goal, null, null));
			}

			if (info.LineBonusGoal > 0) {
				goals.Add (new BoardGoal (GoalType.BonusLine, info.LineBonusGoal, null, null));
			}

			if (info.BombBonusGoal > 0) {
				goals.Add (new BoardGoal (GoalType.BonusBomb, info.BombBonusGoal, null, null));
			}

			if (info.KiteBonusGoal > 0) {
				goals.Add (new BoardGoal (GoalType.BonusKite, info.KiteBonusGoal, null, null));
			}

			if (info.LightningBonusGoal > 0) {
				goals.Add (new BoardGoal (GoalType.BonusLightning, info.LightningBonusGoal, null, null));
			}

			if (info.TrashGoal > 0) {
				goals.Add (new BoardGoal (GoalType.Trash, info.TrashGoal, null, null));
			}

			if (info.ObstacleGoal > 0) {
				goals.Add (new BoardGoal (GoalType.Obstacle, info.ObstacleGoal, null, null));
			}

			if (info.WaffleGoal > 0) {
				goals.Add (new BoardGoal (GoalType.Waffle, info.WaffleGoal, null, null));
			}

			if (info.IceGoal > 0) {
				goals.Add (new BoardGoal (GoalType.Ice, info.IceGoal, null, null));
			}

			if (info.WallGoal > 0) {
				goals.Add (new BoardGoal (GoalType.Wall, info.WallGoal, null, null));
			}
			var eggs = board.NumEggs ();
			if (eggs > 0) {
				goals.Add (new BoardGoal (GoalType.Eggs, eggs, null, null));
			}

			if (info.MarbleKindGoal > 0) {
				// Marble goals derive their type from the saved item kind through GetGoalType.
				goals.Add (new BoardGoal (LevelInfo.TransformSavedItemKind (info.MarbleKindGoal), info.MarbleCountGoal, null, null));
			}
			if (info.MarbleKindGoal2 > 0) {
				goals.Add (new BoardGoal (LevelInfo.TransformSavedItemKind (info.MarbleKindGoal2), info.MarbleCountGoal2, null, null));
			}
			// Desert and sand goals are added even when the board count is 0.
			if (info.DesertGoal)
				goals.Add (new BoardGoal (GoalType.Desert, board.NumDesertCells (), null, null));
			if (info.SandGoal)
				goals.Add (new BoardGoal (GoalType.Sand, board.NumSandTiles (), null, null));

			// Goals past maxCount are dropped in the order added above. That order is therefore
			// their priority.
			if (goals.Count > maxCount) {
				goals.RemoveRange (maxCount, goals.Count - maxCount);
				Console.WriteLine ($"WARNING: more than {maxCount} goals at {info.StatisticsKey}!");
			}
			return goals;
		}

		// Sets up animation based on goal type.
		public static void SetupGoalIcon (Widget goalView, BoardGoal goal, Board board)
		{
			var goalType = goal.Type;
			var icon = goalView ["GoalIco"];
			switch (goalType) {
			case GoalType.Drop:
				// When long drops are present, the shared animation replaces the per-id
				// cornerstone texture.
				if (board.HaveLongDrops ()) {
					icon.RunAnimation ("LongDrop");
				} else {
					icon.RunAnimation ("Custom");
					icon ["CustomIco"].Texture = board.GetCornerstoneTexture (goal.GoalId);
				}
				break;
			case GoalType.MatchAround:
				icon.RunAnimation ("Custom");
				icon ["CustomIco"].Texture = board.MatchAroundIconTexture;
				break;
			case GoalType.HiddenObject:
				icon.RunAnimation ("Custom");
				icon ["CustomIco"].Texture = board.HiddenObjectIconTexture;
				break;
			case GoalType.Walker:
				var walkerTex = board.GetWalkersGoalIconTexture (goal.GoalId);
				if (walkerTex != null) {
					icon.RunAnimation ("CustomWalker");
					icon ["CustomIco"].Texture = walkerTex;
				} else {
					icon.RunAnimation ("Walker");
				}
				break;
			case GoalType.Obstacle:
				var obstacleTex = board.ObstacleGoalIconTexture;
				if (obstacleTex != null) {
					icon.RunAnimation ("CustomObstacle");
					icon ["CustomIco"].Texture = obstacleTex;
				} else {
					icon.RunAnimation ("Obstacle");
				}
				break;
			default:
				// Some animations could be absent (normal bonuses, some obstacles), so we use try version.
				icon.TryRunAnimation (goalType.ToString ());
				break;
			}
		}

		public static GoalType GetGoalType (ItemKind itemKind)
		{
			// Relies on the resource and marble members of ItemKind and GoalType being laid out in
			// the same relative order starting at Res1. For example, ItemKind.Res1 + 2 maps to
			// GoalType.Res1 + 2. Reordering either enum breaks this mapping and GetGoalItemKind.
			return (GoalType)((int)itemKind - (int)ItemKind.Res1 + (int)GoalType.Res1);
		}

		public static ItemKind GetGoalItemKind (GoalType type)
		{
			return (ItemKind)((int)type - (int)GoalType.Res1 + (int)ItemKind.Res1);
		}

		public void Reset ()
		{
			View = null;
			Current = null;
		}

		public bool IsCompleted {
			get { return isCompleted; }
			set {
				// Completed fires only on a false-to-true transition. Setting true again does
				// nothing, and resetting to false raises no event.
				if (isCompleted != value) {
					isCompleted = value;
					if (value) {
						Completed?.Invoke (this, EventArgs.Empty);
					}
				}
			}
		}

		// Checks whether goal is discrete or continuous (such as resource goals)
		public bool IsDiscrete {
			get {
				switch (this.Type) {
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
				case GoalType.BonusLine:
				case GoalType.BonusBomb:
				case GoalType.BonusKite:
				case GoalType.BonusLightning:
				case GoalType.Tile:
				case GoalType.Score:
				case GoalType.Butter:
				case GoalType.Desert:
				case GoalType.Sand:
					return false;
				case GoalType.HiddenObject:
				case GoalType.Drop:
				case GoalType.MatchAround:
				case GoalType.Trash:
				case GoalType.Obstacle:
				case GoalType.Eggs:
				case GoalType.Waffle:
				case GoalType.Walker:
					return true;
				default:
					// Ice, Wall, BonusLightning's siblings aside, any type not listed here, such
					// as Ice or Wall, throws when queried.
					throw new NotImplementedException ();
				}
			}
		}

		// Initialized after board is created (i.e. to update goals after level switch)
		public Func<int> SuspendedCount { get; set; }

		// Returns current for this goal, optionally clamped to target and optionally subtracting suspended count! Only clamp to target when showing score to player.
		public int GetCurrent (bool clamped, bool withSuspended)
		{
			// Current must be non-null. Reset clears it, so calling this after Reset throws.
			// SuspendedCount must also be set when withSuspended is true, unlike
			// GetSuspendedCount, which treats null as 0.
			var current = clamped ? Current ().Clamp (0, Target) : Current ();
			if (!withSuspended) {
				return current;
			}
			return current - SuspendedCount ();
		}

		public void Update ()
		{
			var current = Current ();
			var suspended = GetSuspendedCount ();
			if (IsCompleted && isViewCompleted) {
				// Only goals other than Score with a bound view replay "CountCompleted", and only
				// when the shown count grew past what was last displayed. The current "Complete"
				// animation must have finished first, so it is never cut short.
				if (Type != GoalType.Score && View != null && current - suspended > currentForView && (view_GoalGroup.CurrentAnimation != "Complete" || view_GoalGroup.IsStopped)) {
					view_GoalGroup.RunAnimation ("CountCompleted");
				}
			} else {
				IsCompleted = current >= Target;
				// The view lags the logic: a goal can be logically complete while suspended items
				// keep the displayed count below target. In that case the completion animation
				// waits. For example, target 10, current 10, suspended 2 shows 2 remaining.
				isViewCompleted = current - suspended >= Target && (GoalAnimationCompletePredicate?.Invoke () ?? true);
				if (View != null) {
					if (!isViewCompleted) {
						// A custom text provider suppresses the "GetUpdate" bump, since the count
						// it shows may not follow current.
						if (current - suspended != currentForView && GoalTextProvider == null) {
							view_GoalGroup.RunAnimation ("GetUpdate");
						}
						// Remaining shown is Target - (current - suspended). With target 10,
						// current 7 and suspended 1, this gives 4. It is not clamped, so an
						// overshoot while still not view-complete can show a negative number.
						view_GoalText.Text = GoalTextProvider?.Invoke () ?? $"{(Target - current + suspended).Localize ("N0")}";
					} else if (GoalAnimationCompletePredicate?.Invoke () ?? true) {
						var savedLayer = view_GoalGroup.Layer;
						// Raised to layer 2 only while "Complete" plays. The handler restores the
						// saved layer afterwards.
						view_GoalGroup.Layer = 2;
						view_GoalGroup.RunAnimation ("Complete");
						// A new handler is attached each time this branch runs, and none is ever
						// removed.
						view_GoalGroup.AnimationStopped += () => {
							// Restore original layer, so "completed" goals which were reminded are drawn under bonuses
							view_GoalGroup.Layer = savedLayer;
						};
						view_GoalText.Text = string.Empty;
					}
				}
			}
			// Stored after every update so the next call can tell whether the shown count changed.
			currentForView = current - suspended;
		}

		public void Remind ()
		{
			if (View != null && !isAlreadyReminded) {
				isAlreadyReminded = true;
				// isAlreadyReminded is never cleared here, so the reminder plays once per goal
				// instance.
				View.RunAnimation ("Remind");                 // Play animation that shows once only per board                                                        
			}
		}

		public void BindTo (Widget view)
		{
			View = view;
			if (View != null) {
				view_GoalGroup = View ["GoalGroup"];
				view_GoalText = View ["GoalsText"];
				view_GoalGroup.RunAnimation ("Normal");
				// Unlike Update, the initial text ignores the suspended count.
				view_GoalText.Text = GoalTextProvider?.Invoke () ?? (Target - Current ()).ToString ();
			} else {
				view_GoalGroup = null;
				view_GoalText = null;
			}
		}

		public int GetSuspendedCount ()
		{
			return SuspendedCount?.Invoke () ?? 0;
		}

		public void CheatForceComplete ()
		{
			// Completion is then detected on the next Update.
			Current = () => Target;
		}

		public bool IsResourceGoal {
			get { return GoalTypeGroups.Resources.Contains (Type); }
		}

		public bool IsGenericMarbleGoal {
			get { return GoalTypeGroups.Marbles.Contains (Type); }
		}

		public bool IsAutoGoal {
			get { return GoalTypeGroups.AutoGoals.Contains (Type); }
		}

		public Func<int> HitPoints { get; private set; }

		public Func<string> GoalTextProvider { get; set; }

		public Func<bool> GoalAnimationCompletePredicate { get; set; } // Optional, use if you have a way to figure out whether goal animation is completed. It'll be stopped as soon as goal is complete, even if current animation is playing.

		public int Target { get; private set; }
		public Widget View { get; private set; }
		public Func<int> Current { get; private set; }

		// `CompletionInHitPoints' is 0.0 when goal is just barely active (i.e. a single item on board collected),
		// 0.5 when it's in half, and 1.0 when it's fully collected (i.e. all items are collected).
		public float CompletionInHitPoints {
			get {
				// Yields 0 until RegisterOriginalHitPoints has stored a nonzero value. With an
				// original of 8 and 2 remaining, the result is 0.75.
				return originalHitPoints != 0 ? 1f - (float)HitPoints () / originalHitPoints : 0;
			}
		}

		public void RegisterOriginalHitPoints ()
		{
			// Goals built by GetGoals pass null hit points, so this leaves originalHitPoints at 0
			// for them.
			if (HitPoints != null) {
				originalHitPoints = HitPoints ();
			}
		}

		public bool IsGoalCompleteInCurrentLongboardArea (PlayBoard board)
		{
			var curLongboardAreaIsLastLongboardArea = board.CurrentLongboardAreaIndex == board.LongboardActiveAreas.Count - 1;
			// Only meaningful for resource and marble types. For other types the converted kind is
			// computed but unused.
			var goalItemKind = GetGoalItemKind (this.Type);

			switch (this.Type) {
			case GoalType.Obstacle:
				return board.NumBlockedCells (CellBlocker.Obstacle1, true) + board.NumBlockedCells (CellBlocker.Obstacle2, true)
					+ board.NumBlockedCells (CellBlocker.Obstacle3, true) == 0;
			case GoalType.Desert:
				return board.NumBlockedCells (CellBlocker.Desert, true) == 0;
			case GoalType.Ice:
				return board.NumBlockedCells (CellBlocker.IceCube1, true) + board.NumBlockedCells (CellBlocker.IceCube2, true)
					+ board.NumBlockedCells (CellBlocker.IceCube3, true) == 0;
			case GoalType.Trash:
				// Cells locked by the longboard are excluded, so only the current area is checked.
				return board.EnumerateCells ().Where (c => !c.isLockedByLongboard && c.Item != null).Select (c => c.Item).Where (i => i.IsTrash).Count () == 0;
			case GoalType.Wall:
				return board.NumBreakableWalls (true) == 0;
			case GoalType.Waffle:
				return !board.AreWafflesOnBoard (true);
			case GoalType.Walker:
				return board.NumWalkers (true, -1) == 0;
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
				var isGoalTypeAllowed = board.IsItemKindAllowed (goalItemKind);
				// Outside the last area, an allowed kind can still appear, so the goal counts as
				// reachable. Otherwise any unlocked cell holding that kind means it is not yet
				// complete.
				if (isGoalTypeAllowed && !curLongboardAreaIsLastLongboardArea) {
					return true; // Resources can be farmed out of longboard area - they're absent only in certain areas
				}
				for (var x = 0; x < board.Width; x++) {
					for (var y = 0; y < board.Height; y++) {
						var cell = board.GetCell (x, y);
						if (cell != null && !cell.isLockedByLongboard && cell.Item != null && cell.Item.kind == goalItemKind) {
							return false;
						}
					}
				}
				return true;
			default:
				return true; // Don't track goal progress in current board area, i.e. Drop or HiddenObject.
			}
		}
	}
}
