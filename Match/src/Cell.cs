/*
 * Cell holds the flags, timers and blockers of one board square, together with the item on it.
 * Scheduled damage is kept as a list of timers. AutoBreak or SetAutoBreakTimer add entries,
 * UpdateDamage counts them down, and GetOccurredDamage hands out expired ones one at a time. Cells
 * can also be threaded into an intrusive doubly linked list through ListPrev and ListNext, with
 * the caller owning the head reference. Clone produces a copy whose damage list, spawn queue and
 * item are its own, while every other reference stays shared.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class Cell
	{
		/// <summary>
		/// One scheduled hit; GetOccurredDamage releases it once Timer has counted down to zero or
		/// below.
		/// </summary>
		public struct Damage
		{
			public float Timer;
			public DamageReason Reason;
			public BreakType Attribute;
			public bool WithButter;
		}

		Item item;

		/// <summary>
		/// Setting a non-null item also points the item back at this cell, so the two stay linked;
		/// setting null leaves the old item's back-reference as it was.
		/// </summary>
		public Item Item
		{
			get { return item; }
			set { item = value; if (item != null) item.cell = this; }
		}

		public CellState state;
		public int sideFall;
		public Direction currentFallSource = Direction.Up;
		public bool spawner;

		public ItemKind previousSpawn1;
		public ItemKind previousSpawn2;
		public Queue<ItemKind> spawnedKinds = new Queue<ItemKind>();
		public float spawnerOutputSpeed;

		/// <summary>
		/// MemberwiseClone copies every field shallowly, so widgets, the waffle and the list links
		/// stay shared with the original. Only the spawn queue and the pending damage list get
		/// fresh copies, so they can change independently. The item is cloned and linked to the new
		/// cell.
		/// </summary>
		public Cell Clone()
		{
			Cell newCell = (Cell)MemberwiseClone();
			if (spawnedKinds != null)
				newCell.spawnedKinds = new Queue<ItemKind>(spawnedKinds);
			if (pendingDamage != null)
				newCell.pendingDamage = new List<Damage>(pendingDamage);
			if (Item != null)
			{
				newCell.Item = Item.Clone(null);
				newCell.Item.cell = newCell;
			}
			return newCell;
		}

		public bool swapTarget;
		public IntVector2 direction;
		public float timer;

		public CellBlocker blocked;
		public CellBlocker originallyBlocked;
		public int armour;

		public bool sand;
		public bool skipSandRendering;

		public bool cornerstoneTarget;
		public bool cornerstoneSpawner;

		public float lockedFromFallingTimer;
		public float lockedFromIdleFallingTimer;

		public int kitesFlyingHere;
		public float kiteLifeTime;
		public int blockedByTornado;

		public Widget teleportVisual;
		public float teleportOpenedTimer;
		public IntVector2 teleportTarget = LogicBoard.InvalidCell;
		public IntVector2 teleportSource = LogicBoard.InvalidCell;
		public bool teleportSpawner;
		public bool flag;

		public Widget iceVisual;
		public int iceVisualState;

		public bool matchProcessing;
		public Vector2 flyingOffset;
		public bool isSqueezed;
		public bool reservedForShuffle;
		public float spiralDyingSpeed;
		public bool stickerRegenerating;

		public int regenerateCount = 2;
		public float iceCubeAppearDelay;

		public bool isLockedByLongboard;

		public bool hasButter;

		public Waffle waffle;
		public float ShakeEffectTimer;
		public Vector2 ShakeEffectForce;
		public float ShakeEffectTime;
		/// <summary>
		/// X and Y are fixed at construction; Coordinate builds a new IntVector2 from them on every
		/// read, while Position is a separate writable field.
		/// </summary>
		public readonly int X;
		public readonly int Y;
		public Widget waffleVisual;
		public int DesertClearedTick;
		public Cell ListPrev;
		public Cell ListNext;
		public IntVector2 Position;
		public int TeleportFlag;
		public int FallRow;
		public Direction FallDirection = Direction.Down;
		public Directions FallSources = Directions.Up;
		public Diagonals LeftSlideSources = Diagonals.RightTop;
		public Diagonals RightSlideSources = Diagonals.LeftTop;
		public int LockColor = -1;
		public bool KeyIncoming;
		public bool SkipObstacleRendering;
		public bool DyingWaffle;
		public bool DyingMatchAround;
		public Widget ObstacleVisual;
		public float gravityWaveTimer;

		public Widget chainBreakAni;

		public Cell(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Created lazily on the first AutoBreak, so a null list and an empty list both mean
		/// nothing is pending; every reader checks for null first.
		/// </summary>
		List<Damage> pendingDamage;

		/// <summary>
		/// Replaces whatever was scheduled: the list is emptied first, so after
		/// SetAutoBreakTimer(0.5f, r) exactly one entry with Timer 0.5 remains.
		/// </summary>
		public void SetAutoBreakTimer(
						float value,
						DamageReason damageReason,
						BreakType type = BreakType.Default,
						bool butter = false
				)
		{
			ClearPendingDamage();
			AutoBreak(value, damageReason, type, butter);
		}

		/// <summary>
		/// Appends without merging, so two calls with the same reason leave two entries that fire
		/// separately.
		/// </summary>
		public void AutoBreak(
						float time,
						DamageReason damageReason,
						BreakType type = BreakType.Default,
						bool butter = false)
		{
			if (pendingDamage == null)
				pendingDamage = new List<Damage>();
			pendingDamage.Add(new Damage {
				Timer = time,
				Reason = damageReason,
				Attribute = type,
				WithButter = butter,
			});
		}

		public bool HasFlyingKite() => kitesFlyingHere > 0;

		public void ClearPendingDamage()
		{
			if (pendingDamage != null)
				pendingDamage.Clear();
		}

		public bool DamagePending
		{
			get
			{
				return pendingDamage != null && pendingDamage.Count > 0;
			}
		}

		/// <summary>
		/// Returns the timer of the first entry with this reason in insertion order, or 0 when none
		/// matches, so a result of 0 covers both an absent entry and one that is due.
		/// </summary>
		public float GetDamageTime(DamageReason reason)
		{
			if (pendingDamage != null)
				foreach (var dmg in pendingDamage)
					if (dmg.Reason == reason)
						return dmg.Timer;
			return 0.0f;
		}

		/// <summary>
		/// Damage is a struct, so the list indexer returns a copy; each entry is read, decremented
		/// and written back, otherwise the stored timer would not change. Timers may go below zero.
		/// </summary>
		public void UpdateDamage(float dt)
		{
			if (pendingDamage != null)
				for (int i = 0; i < pendingDamage.Count; i++) {
					var d = pendingDamage[i];
					d.Timer -= dt;
					pendingDamage[i] = d;
				}
		}

		/// <summary>
		/// Releases at most one due entry per call, the first in list order with Timer &lt;= 0, and
		/// removes it. For example, timers {0.2, -0.1, 0} yield the -0.1 entry, then the 0 entry,
		/// then false. When none is due, dmg is a default Damage.
		/// </summary>
		public bool GetOccurredDamage(out Damage dmg)
		{
			if (pendingDamage != null)
				for (int i = 0; i < pendingDamage.Count; i++)
					if (pendingDamage[i].Timer <= 0) {
						dmg = pendingDamage[i];
						pendingDamage.RemoveAt(i);
						return true;
					}
			dmg = new Damage();
			return false;
		}
		public IntVector2 Coordinate
		{
			get
			{
				return new IntVector2(X, Y);
			}
		}

		/// <summary>
		/// Keeps the larger of the current and the new lock, so LockFromFalling(0.2f) during a 0.5
		/// lock leaves 0.5.
		/// </summary>
		public void LockFromFalling(float time)
		{
			lockedFromFallingTimer = Mathf.Max(lockedFromFallingTimer, time);
		}

		public bool IsIce
		{
			get
			{
				return
					blocked == CellBlocker.IceCube1 ||
					blocked == CellBlocker.IceCube2 ||
					blocked == CellBlocker.IceCube3;
			}
		}

		public bool IsObstacle
		{
			get
			{
				return
					blocked == CellBlocker.Obstacle1 ||
					blocked == CellBlocker.Obstacle2 ||
					blocked == CellBlocker.Obstacle3;
			}
		}

		public bool IsGalantine
		{
			get
			{
				return
					blocked == CellBlocker.Galantine1 ||
					blocked == CellBlocker.Galantine2 ||
					blocked == CellBlocker.Galantine3;
			}
		}

		public bool IsGalantineEgg
		{
			get
			{
				return
					blocked == CellBlocker.Galantine1Egg ||
					blocked == CellBlocker.Galantine2Egg ||
					blocked == CellBlocker.Galantine3Egg;
			}
		}

		public bool IsSticker
		{
			get
			{
				return
					blocked == CellBlocker.Sticker1 ||
					blocked == CellBlocker.Sticker2 ||
					blocked == CellBlocker.Sticker3;
			}
		}

		public bool IsChained
		{
			get
			{
				return blocked == CellBlocker.Chain || blocked == CellBlocker.DoubleChain;
			}
		}

		/// <summary>
		/// True for ice, galantine, double chain or lock; a single Chain counts as chained but not
		/// as frozen.
		/// </summary>
		public bool IsItemFrozen
		{
			get
			{
				return IsIce || IsGalantine || blocked == CellBlocker.DoubleChain || blocked == CellBlocker.Lock;
			}
		}

		public bool IsWaffle
		{
			get
			{
				return
					blocked == CellBlocker.WaffleEmpty ||
					blocked == CellBlocker.Waffle1 ||
					blocked == CellBlocker.Waffle2 ||
					blocked == CellBlocker.Waffle3 ||
					blocked == CellBlocker.Waffle4;
			}
		}

		public bool IsWaffleFull
		{
			get
			{
				// Compares the current blocker with the one the cell started with; it does not
				// check IsWaffle, so any unchanged blocker also reads as full.
				return blocked == originallyBlocked;
			}
		}

		/// <summary>
		/// shows how many hit points the waffle has left
		/// </summary>
		public int GetWaffleHitPointsLeft
		{
			get
			{
				if (!IsWaffle)
					return 0;
				// The result is the difference between the original and the current waffle blocker
				// in the enum's underlying values; cells that are not waffles report 0.
				return (int)originallyBlocked - (int)blocked;
			}
		}

		public bool IsMatchAround
		{
			get
			{
				return blocked == CellBlocker.MatchAround;
			}
		}

		public bool IsSpawnInversed { get; internal set; } = false;

		public bool IsCornerstoneTargetInversed { get; internal set; } = false;

		public int GetIceHitPoints()
		{
			switch (blocked)
			{
				case CellBlocker.IceCube1:
					return 1;
				case CellBlocker.IceCube2:
					return 2;
				case CellBlocker.IceCube3:
					return 3;
				default:
					return 0;
			}
		}

		public int GetObstacleHitPoints()
		{
			switch (blocked)
			{
				case CellBlocker.Obstacle1:
					return 1;
				case CellBlocker.Obstacle2:
					return 2;
				case CellBlocker.Obstacle3:
					return 3;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Each egg reports the same hit points as the galantine of the same level.
		/// </summary>
		public int GetGalantineHitPoints()
		{
			switch (blocked)
			{
				case CellBlocker.Galantine1:
				case CellBlocker.Galantine1Egg:
					return 1;
				case CellBlocker.Galantine2:
				case CellBlocker.Galantine2Egg:
					return 2;
				case CellBlocker.Galantine3:
				case CellBlocker.Galantine3Egg:
					return 3;

				default:
					return 0;
			}
		}

		public bool IsDying
		{
			get
			{
				return state == CellState.Dying ||
					state == CellState.DyingSpecial ||
					state == CellState.DyingSpiral;
			}
		}

		/// <summary>
		/// Pushes this cell at the front. The head's ListPrev points to itself rather than null, so
		/// IsInList, which tests ListPrev, is true for every member including the head.
		/// </summary>
		public void AddToList(ref Cell head)
		{
			if (head != null) {
				head.ListPrev = this;
			}
			ListNext = head;
			ListPrev = this;
			head = this;
		}

		/// <summary>
		/// Unlinks in constant time. Removing the head advances head and makes the new head point
		/// to itself; for any other cell the neighbours are spliced together. Both links are then
		/// cleared, so IsInList becomes false.
		/// </summary>
		public void RemoveFromList(ref Cell head)
		{
			if (head == this) {
				head = ListNext;
				if (head != null) {
					head.ListPrev = head;
				}
			} else {
				ListPrev.ListNext = ListNext;
				if (ListNext != null) {
					ListNext.ListPrev = ListPrev;
				}
			}
			ListPrev = null;
			ListNext = null;
		}

		public bool IsInList
		{
			get
			{
				return ListPrev != null;
			}
		}

		public override string ToString()
		{
			return $"Cell ({X}, {Y})";
		}
	}
}
