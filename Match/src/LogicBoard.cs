/*
 * Holds the logical state of a grid puzzle board: a width by height array of Cell objects, walls
 * on cell edges, match-arounds, hidden objects, walker paths and optional longboard areas that
 * scroll across a larger grid. Load reads a text format and Save writes the same one: an optional
 * size and area header, a separator, rows of cell characters with an optional second layer, and
 * keyword lines for walls, extras, paths, match-arounds, hidden objects and waffles. The Num*,
 * Have* and Max* queries scan the grid for goal setup, and a localOnLongboard flag limits them to
 * cells the longboard has not locked. The fall, slide and cornerstone-path helpers combine each
 * cell's fall direction with wall lookups to decide where items can move. Load, through
 * UpdateBoardSize, must run before any wall query, because the wall board is created only there.
 */
using Lime;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Match
{
    public class LogicBoard
    {
        /// <summary>
        /// Selects which walls DetectWall counts: Default defers to DefaultWallDetection,
        /// OnlyBreakable means the three levelled walls, OnlyUnbreakable the unbreakable one, and
        /// All any wall other than None.
        /// </summary>
        public enum WallDetectionMode
        {
            Default,
            OnlyBreakable,
            OnlyUnbreakable,
            All,
        };

        // This value should be increased whenever the representation of Cell or Item change (even slightly)
        public const int LatestVersion = 1;

        /// <summary>
        /// Nominal cell edge in board units; CellSize starts at this value on both axes and is used
        /// to convert between positions and cell coordinates.
        /// </summary>
        public const float DefaultCellSize = 85f;
        /// <summary>
        /// Default grid size; UpdateBoardSize never makes the board smaller than this, and Save
        /// leaves out the size header only when both dimensions match it.
        /// </summary>
        public const int DefaultWidth = 9;
        public const int DefaultHeight = 11;

        public const int MinLongboardAreasCount = 2;

        public const float DefaultSwapTime = 0.17f;
        public const float DefaultBobEffectTime = 0.16f; // Effect of moving items when swapping
        public const float DefaultShakeEffectTime = 0.4f; // Effect of red crossed move
        public const float ItemWalkerSwapTime = 0.3f; // faster than default
        public const float MatchHighlightTime = 2f; // This time of threat indication of a Big Match, Explosion, or new objective/goal.
        public const int MatchHighlightBlinks = 3; // How many time the items will blink (fade in and out) during tha animation.
        public const float MatchHightlightBrightness = 0.5f;
        public const float MatchHightlightSize = 0.2f;
        public const float MontpensierFadeTime = 0.2f;

        public const float ComboHighlightTime = 1.5f;
        public const int ComboHighlightBlinks = 2;
        public const float ComboHighlightBrightness = 0.3f;
        public const float ComboHighlightSize = 0.1f;
        public const float ComboHighlightOffset = 0.1f;

        // For easy fix, do not allow much chaotic board. 1 means that from each color with a bit of effort is visible where that color lead
        private const int MaxSwapForEasyCornerstoneDrop = 1;

        /// <summary>
        /// Backing field for TypesOfItems; it stores the lazy iterator returned by GetTypesOfItems,
        /// not a snapshot of its results.
        /// </summary>
        private IEnumerable<string> typesOfItems;

        /// <summary>
        /// Per-board animation timings, set to the same values as the Default* constants above so
        /// that a single board can change them.
        /// </summary>
        public float SwapTime = 0.17f;
        public float BobEffectTime = 0.16f;
        public float BobEffectTime2 = 0.15f;
        public float ShakeEffectTime = 0.4f;
        /// <summary>
        /// Size of one cell in board units; GetCellCoords divides positions by it, and longboard
        /// offsets multiply an area's start by it.
        /// </summary>
        public Vector2 CellSize = new Vector2(DefaultCellSize, DefaultCellSize);

        /// <summary>
        /// Mean of the two axes as a single scalar; with the default 85 by 85 it gives (85 + 85) *
        /// 0.5 = 85.
        /// </summary>
        public float fCellSize
        {
            get
            {
                return (CellSize.X + CellSize.Y) * 0.5f;
            }
        }

        /// <summary>
        /// Longboard areas in header order, rebuilt by Load from the Rows and Columns entries; a
        /// non-empty list makes IsLongboard true, and area 0 sets BoardDirection.
        /// </summary>
        public readonly List<LongboardActiveArea> LongboardActiveAreas = new List<LongboardActiveArea>();

        protected int version;
        /// <summary>
        /// Grid indexed [x, y], with x across the width and y down the height; a null entry is a
        /// hole in the board shape, and every scan skips it.
        /// </summary>
        protected Cell[,] cells;
        protected int width;
        protected int height;

        public List<MatchAround> MatchArounds = new List<MatchAround>();
        public List<HiddenObject> HiddenObjects = new List<HiddenObject>();
        /// <summary>
        /// Cornerstones still to spawn; NumCornerstones adds them only for goal ids below 1.
        /// </summary>
        public int SpawnMoreStones;
        /// <summary>
        /// Raw custom drop id of the first cornerstone given goal id 0 by SetupDropGoalIds, which
        /// resets this field to null before grouping.
        /// </summary>
        public string SpawningStoneCustomId = null;

        public List<WalkerPath> Paths = new List<WalkerPath>();
        /// <summary>
        /// Cornerstones held off the board, keyed by goal id; NumCornerstones adds them to the
        /// on-board count.
        /// </summary>
        public Dictionary<int, int> StashedCornerstones = new Dictionary<int, int>();

        /// <summary>
        /// Wall storage: horizontalWalls[x, y] is the edge below cell (x, y), and verticalWalls[x,
        /// y] is the edge to its right. Only UpdateBoardSize creates it, so wall queries need a
        /// prior Load.
        /// </summary>
        protected BaffleWallsBoard baffleWallsBoard;
        /// <summary>
        /// Mode used whenever a caller passes WallDetectionMode.Default.
        /// </summary>
        public WallDetectionMode DefaultWallDetection = WallDetectionMode.All;

        /// <summary>
        /// Sentinel for an unset teleportTarget or teleportSource.
        /// </summary>
        public static IntVector2 InvalidCell = new IntVector2(-1, -1);

        /// <summary>
        /// Created lazily on first read. Because the stored value is an iterator, each enumeration
        /// rescans the current cells and walls.
        /// </summary>
        private IEnumerable<string> TypesOfItems
        {
            get
            {
                return typesOfItems ?? (typesOfItems = GetTypesOfItems());
            }
        }

        /// <summary>
        /// Starts with a default-size grid of nulls and no wall board; Load fills both.
        /// </summary>
        public LogicBoard(int version)
        {
            this.version = version;
            width = DefaultWidth;
            height = DefaultHeight;
            cells = new Cell[width, height];
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public bool IsValidCell(IntVector2 c)
        {
            return IsValidCell(c.X, c.Y);
        }

        /// <summary>
        /// A playable cell lies inside the bounds, is not a hole and is not locked by the
        /// longboard. The &amp;&amp; chain runs in order, so the array is read only after the
        /// bounds test passes.
        /// </summary>
        public bool IsValidCell(int x, int y)
        {
            return x >= 0 && x < width && y >= 0 && y < height &&
                cells[x, y] != null &&
                !cells[x, y].isLockedByLongboard;
        }

        public bool IsCellWithinBoard(IntVector2 c)
        {
            return IsCellWithinBoard(c.X, c.Y);
        }

        /// <summary>
        /// Bounds test only; unlike IsValidCell, it accepts holes and longboard-locked cells.
        /// </summary>
        public bool IsCellWithinBoard(int x, int y)
        {
            return x >= 0 && x < width && y >= 0 && y < height;
        }

        public Cell[,] Cells
        {
            get { return cells; }
        }

        public bool haveModifiedFallDirection;

        /// <summary>
        /// Index into LongboardActiveAreas of the area being shown. Load sets it to -1, and the
        /// LongboardPositionFactor setter writes it together with LongboardTransitionFactor.
        /// </summary>
        public int CurrentLongboardAreaIndex;
        /// <summary>
        /// Direction of the first area. Reading it, or IsVerticalLongboard or
        /// IsHorizontalLongboard, needs at least one area in the list.
        /// </summary>
        protected LongboardDirection BoardDirection
        {
            get
            {
                return LongboardActiveAreas[0].Direction;
            }
        }

        public bool IsLongboard
        {
            get { return LongboardActiveAreas.Count > 0; }
        }

        public bool IsVerticalLongboard
        {
            get
            {
                return (BoardDirection == LongboardDirection.Vertical);
            }
        }

        public bool IsHorizontalLongboard
        {
            get
            {
                return (BoardDirection == LongboardDirection.Horizontal);
            }
        }

        /// <summary>
        /// Scroll offset blended by LongboardTransitionFactor between the current area's offset and
        /// the next area's. GetLongboardAreaOffset clamps both indices, so on the last area both
        /// ends are equal and the offset stays fixed.
        /// </summary>
        public Vector2 LongboardOffset
        {
            get
            {
                return Mathf.Lerp(
                    LongboardTransitionFactor,
                    GetLongboardAreaOffset(CurrentLongboardAreaIndex),
                    GetLongboardAreaOffset(CurrentLongboardAreaIndex + 1)
                );
            }
        }

        /// <summary>
        /// How far, from 0 towards 1, the view has moved from the current area to the next.
        /// </summary>
        public float LongboardTransitionFactor;

        /// <summary>
        /// Offset that brings an area's first column or row to the origin: columns shift left by
        /// CellSize.X each and rows shift up by CellSize.Y each. A horizontal area starting at
        /// column 9 with 85-unit cells gives Vector2.Left * 765. The index is clamped, and with no
        /// areas the offset is zero.
        /// </summary>
        public Vector2 GetLongboardAreaOffset(int areaIndex)
        {
            if (LongboardActiveAreas.Count == 0)
            {
                return Vector2.Zero;
            }

            var area = LongboardActiveAreas[Mathf.Clamp(areaIndex, 0, LongboardActiveAreas.Count - 1)];

            if (area.Direction == LongboardDirection.Horizontal)
            {
                return Vector2.Left * CellSize.X * area.First;
            }
            else
            {
                return Vector2.Up * CellSize.Y * area.First;
            }
        }

        /// <summary>
        /// Area index plus transition as one number. Setting 2.25 gives index 2 and factor 0.25;
        /// the setter floors, so -0.5 gives index -1 and factor 0.5.
        /// </summary>
        public float LongboardPositionFactor
        {
            get
            {
                return (float)CurrentLongboardAreaIndex + LongboardTransitionFactor;
            }
            set
            {
                CurrentLongboardAreaIndex = (int)value.Floor();
                LongboardTransitionFactor = value - CurrentLongboardAreaIndex;
            }
        }

        /// <summary>
        /// Level this board belongs to, if known; IsKB and GetPathRenderOptions read it, and a null
        /// value matches no level.
        /// </summary>
        public LevelIdentity levelIdentity;

        /// <summary>
        /// Cell under a board position, found by dividing each axis by CellSize. For example, (170,
        /// 90) over 85 gives 2 and about 1.06 before conversion to IntVector2. No bounds check is
        /// made.
        /// </summary>
        public IntVector2 GetCellCoords(Vector2 p)
        {
            return (IntVector2)(p / CellSize);
        }

        public IntVector2 GetCellCoords(Item item)
        {
            return GetCellCoords(item.position);
        }

        /// <summary>
        /// Searches the whole grid by reference; the indices where the cell is found are its x and
        /// y.
        /// </summary>
        [Obsolete("Use Cell.X and Cell.Y instead")]
        public IntVector2 GetCellCoords(Cell cell)
        {
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                for (int j = 0; j < cells.GetLength(1); j++)
                {
                    if (cell == cells[i, j])
                    {
                        return new IntVector2(i, j);
                    }
                }
            }

            return new IntVector2(-1);
        }

        /// <summary>
        /// Unchecked lookup: coordinates outside the array throw, and holes return null.
        /// </summary>
        public Cell GetCell(IntVector2 v)
        {
            return cells[v.X, v.Y];
        }

        /// <summary>
        /// Returns null outside the grid as well as for holes, but still returns cells locked by
        /// the longboard.
        /// </summary>
        public Cell GetCellSafe(IntVector2 v)
        {
            if (!IsCellWithinBoard(v))
            {
                return null;
            }

            return cells[v.X, v.Y];
        }

        public Cell GetCell(int x, int y)
        {
            return cells[x, y];
        }

        public Cell GetCellSafe(int x, int y)
        {
            if (!IsCellWithinBoard(x, y))
            {
                return null;
            }

            return cells[x, y];
        }

        public bool IsCellBelongsToCurrentAreaOnly(IntVector2 xy)
        {
            return IsCellBelongsToCurrentAreaOnly(xy.X, xy.Y);
        }

        /// <summary>
        /// Range test along the area's axis only: a vertical area spans rows First to Last
        /// inclusive, and a horizontal one spans columns First to Last.
        /// </summary>
        private bool IsInTheArea(int x, int y, int idx)
        {
            var area = LongboardActiveAreas[idx];
            if (area.Direction == LongboardDirection.Vertical)
            {
                return y >= area.First && y <= area.Last;
            }
            else
            {
                return x >= area.First && x <= area.Last;
            }
        }

        /// <summary>
        /// True when the cell lies in the current area and in no later area, so a cell where areas
        /// 1 and 2 overlap counts for area 2 only. Earlier areas are not checked. Without a
        /// longboard, every cell qualifies.
        /// </summary>
        public bool IsCellBelongsToCurrentAreaOnly(int x, int y)
        {
            if (!IsLongboard)
            {
                return true;
            }

            bool result = IsInTheArea(x, y, CurrentLongboardAreaIndex);
            for (int i = CurrentLongboardAreaIndex + 1; i < LongboardActiveAreas.Count; i++)
            {
                if (IsInTheArea(x, y, i))
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts cells that are not holes; with localOnLongboard, it also skips cells locked by
        /// the longboard. The Num* scans below apply the same two filters.
        /// </summary>
        public int NumCells(bool localOnLongboard = false)
        {
            int count = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts only cells whose blocker is exactly Desert; DeepDesert cells are not included.
        /// </summary>
        public int NumDesertCells(bool localOnLongboard = false)
        {
            int count = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (cell.blocked == CellBlocker.Desert)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts hidden objects not yet collected. With localOnLongboard, objects for which
        /// IsComplete(this, true) holds are also left out.
        /// </summary>
        public int NumHiddenObjects(bool localOnLongboard = false)
        {
            int numHiddenObjects = 0;
            foreach (var hiddenObject in HiddenObjects)
            {
                if (hiddenObject.IsCollected)
                {
                    continue;
                }
                if (localOnLongboard && hiddenObject.IsComplete(this, true))
                {
                    continue;
                }
                numHiddenObjects++;
            }
            return numHiddenObjects;
        }

        /// <summary>
        /// Counts match-arounds not yet completed. With localOnLongboard, it counts only those
        /// whose every cell passes IsValidCell.
        /// </summary>
        public int NumMatchArounds(bool localOnLongboard = false)
        {
            // True when all of the match-around's cells are valid; a single hole, out-of-range or
            // longboard-locked cell makes it false, and that match-around is skipped.
            bool IsIncompleteLocal(MatchAround ma)
            {
                for (int i = 0; i < ma.Cells.Count; ++i)
                {
                    var c = ma.Cells[i];
                    if (!IsValidCell(c))
                    {
                        return false;
                    }
                }
                return true;
            }

            int numMatchArounds = 0;
            for (int i = 0; i < MatchArounds.Count; i++)
            {
                var ma = MatchArounds[i];
                if (ma.IsCompleted)
                {
                    continue;
                }
                if (localOnLongboard && !IsIncompleteLocal(ma))
                {
                    continue;
                }
                numMatchArounds++;
            }
            return numMatchArounds;
        }

        /// <summary>
        /// Counts cells with any armour above zero, whatever its level.
        /// </summary>
        public int NumArmoredTiles(bool localOnLongboard = false)
        {
            int numArmoredTiles = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (cell.armour > 0)
                    {
                        numArmoredTiles++;
                    }
                }
            }
            return numArmoredTiles;
        }

        public int NumSandTiles(bool localOnLongboard = false)
        {
            int numSandTiles = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (cell.sand)
                    {
                        numSandTiles++;
                    }
                }
            }
            return numSandTiles;
        }

        /// <summary>
        /// Counts cells flagged IsGalantineEgg; NumEggs gives the same count without the longboard
        /// filter.
        /// </summary>
        public int NumGalantineEggs(bool localOnLongboard = false)
        {
            int numEggs = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Cell cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (cell.IsGalantineEgg)
                    {
                        numEggs++;
                    }
                }
            }
            return numEggs;
        }

        /// <summary>
        /// Counts cells still lacking butter, but only once butter exists somewhere: 3 butter cells
        /// and 10 others give 10, and no butter at all gives 0. DeepDesert cells never count as
        /// needing butter.
        /// </summary>
        public int NumCellsToFillWithButter(bool localOnLongboard = false)
        {
            int butterCount = 0, numCellsNoButter = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Cell cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (cell.hasButter)
                    {
                        butterCount++;
                    }
                    else if (cell.blocked != CellBlocker.DeepDesert)
                    {
                        numCellsNoButter++;
                    }
                }
            }
            return butterCount == 0 ? 0 : numCellsNoButter;
        }

        /// <summary>
        /// Counts the distinct Waffle objects that cells refer to.
        /// </summary>
        public int NumWaffles()
        {
            return GetAllWaffles().Length;
        }

        /// <summary>
        /// Counts cornerstone items on the board, skipping dying cells. With localOnLongboard, a
        /// cornerstone must be unlocked and belong only to the current area. With goalId 0 or
        /// above, it must carry that GoalId, which SetupDropGoalIds assigns.
        /// </summary>
        public int CalcCountOfCornerstonesOnBoard(bool localOnLongboard = false, int goalId = -1)
        {
            int numCornerstones = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Cell cell = cells[i, j];
                    if (cell == null || cell.Item == null || cell.Item.kind != ItemKind.ItemCornerstoneKind || cell.IsDying)
                    {
                        continue;
                    }

                    if (localOnLongboard && (cell.isLockedByLongboard || !IsCellBelongsToCurrentAreaOnly(i, j)))
                    {
                        continue;
                    }

                    if (goalId >= 0 && cell.Item.GoalId != goalId)
                    {
                        continue;
                    }

                    numCornerstones++;
                }
            }
            return numCornerstones;
        }
        
        /// <summary>
        /// Total cornerstones for a goal: the board count plus stashed ones plus pending spawns.
        /// For goalId 1, with 2 on the board, 1 stashed under key 1 and SpawnMoreStones 3, the
        /// result is 2 + 1 = 3, since spawns count only for goals 0 and -1. With -1, every stash
        /// entry is added.
        /// </summary>
        public int NumCornerstones(bool localOnLongboard = false, int goalId = -1)
        {
            int numCornerstones = CalcCountOfCornerstonesOnBoard(localOnLongboard, goalId);

            if (goalId >= 0)
            {
                numCornerstones += StashedCornerstones.GetValueOrDefault(goalId);
            }
            else
            {
                foreach (var stashed in StashedCornerstones)
                {
                    numCornerstones += stashed.Value;
                }
            }

            // Pending spawns belong to goal 0, the group that SetupDropGoalIds links to
            // SpawningStoneCustomId, and to the all-goals query -1.
            if (goalId < 1)
            {
                numCornerstones += SpawnMoreStones;
            }

            return numCornerstones;
        }

        /// <summary>
        /// Decides whether a wall value counts under a mode. Default is first replaced by
        /// DefaultWallDetection, and if that is also Default it behaves like All. Example:
        /// Wall.Level2 counts under All and OnlyBreakable but not under OnlyUnbreakable.
        /// </summary>
        protected bool DetectWall(Wall wall, WallDetectionMode mode)
        {
            if (mode == WallDetectionMode.Default)
            {
                mode = DefaultWallDetection;
            }
            return
                ((mode == WallDetectionMode.All || mode == WallDetectionMode.Default) && wall != Wall.None) ||
                (mode == WallDetectionMode.OnlyUnbreakable && wall == Wall.Unbreakable) ||
                (mode == WallDetectionMode.OnlyBreakable && (wall == Wall.Level1 || wall == Wall.Level2 || wall == Wall.Level3));
        }

        /// <summary>
        /// Row 0 has no wall above it, so y &lt;= 0 returns false. Otherwise the edge is stored as
        /// the lower wall of the cell one row up, since y grows downward.
        /// </summary>
        public bool IsWallAbove(int x, int y, WallDetectionMode mode = WallDetectionMode.Default)
        {
            if (x < 0 || x >= width || y <= 0 || y >= height)
            {
                return false;
            }
            return DetectWall(baffleWallsBoard.horizontalWalls[x, y - 1], mode);
        }

        /// <summary>
        /// Reads the wall stored for this cell itself; the bottom row's entry is returned as it is
        /// stored.
        /// </summary>
        public bool IsWallBelow(int x, int y, WallDetectionMode mode = WallDetectionMode.Default)
        {
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return false;
            }
            return DetectWall(baffleWallsBoard.horizontalWalls[x, y], mode);
        }

        /// <summary>
        /// Column 0 has no left wall; otherwise the right wall of cell x - 1 is read.
        /// </summary>
        public bool IsWallOnLeft(int x, int y, WallDetectionMode mode = WallDetectionMode.Default)
        {
            if (x <= 0 || x >= width || y < 0 || y >= height)
            {
                return false;
            }
            return DetectWall(baffleWallsBoard.verticalWalls[x - 1, y], mode);
        }

        public bool IsWallOnRight(int x, int y, WallDetectionMode mode = WallDetectionMode.Default)
        {
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return false;
            }
            return DetectWall(baffleWallsBoard.verticalWalls[x, y], mode);
        }

        /// <summary>
        /// Picks one wall by the sign of each component, X first: (1, 1) is treated as right, and
        /// (0, -1) as above, because negative Y points up. A zero vector finds no wall.
        /// </summary>
        public bool IsWallOnDirection(int x, int y, IntVector2 direction, WallDetectionMode mode = WallDetectionMode.Default)
        {
            if (direction.X > 0)
            {
                return IsWallOnRight(x, y, mode);
            }
            if (direction.X < 0)
            {
                return IsWallOnLeft(x, y, mode);
            }
            if (direction.Y < 0)
            {
                return IsWallAbove(x, y, mode);
            }
            if (direction.Y > 0)
            {
                return IsWallBelow(x, y, mode);
            }
            return false;
        }

        /// <summary>
        /// Same as the vector form for the four named directions; any other Direction value gives
        /// false.
        /// </summary>
        public bool IsWallOnDirection(int x, int y, Direction direction, WallDetectionMode mode = WallDetectionMode.Default)
        {
            if (direction == Direction.Right)
            {
                return IsWallOnRight(x, y, mode);
            }
            if (direction == Direction.Left)
            {
                return IsWallOnLeft(x, y, mode);
            }
            if (direction == Direction.Up)
            {
                return IsWallAbove(x, y, mode);
            }
            if (direction == Direction.Down)
            {
                return IsWallBelow(x, y, mode);
            }
            return false;
        }

        public bool IsWallAbove(IntVector2 pos, WallDetectionMode mode = WallDetectionMode.Default)
        {
            return IsWallAbove(pos.X, pos.Y, mode);
        }

        public bool IsWallBelow(IntVector2 pos, WallDetectionMode mode = WallDetectionMode.Default)
        {
            return IsWallBelow(pos.X, pos.Y, mode);
        }

        public bool IsWallOnLeft(IntVector2 pos, WallDetectionMode mode = WallDetectionMode.Default)
        {
            return IsWallOnLeft(pos.X, pos.Y, mode);
        }

        public bool IsWallOnRight(IntVector2 pos, WallDetectionMode mode = WallDetectionMode.Default)
        {
            return IsWallOnRight(pos.X, pos.Y, mode);
        }

        public bool IsWallOnDirection(IntVector2 pos, IntVector2 direction, WallDetectionMode mode = WallDetectionMode.Default)
        {
            return IsWallOnDirection(pos.X, pos.Y, direction, mode);
        }

        public bool IsWallOnDirection(IntVector2 pos, Direction direction, WallDetectionMode mode = WallDetectionMode.Default)
        {
            return IsWallOnDirection(pos.X, pos.Y, direction, mode);
        }

        /// <summary>
        /// True if any of the four edges has a wall under the mode; sides outside the board count
        /// as having no wall.
        /// </summary>
        public bool IsAnyWallAround(int x, int y, WallDetectionMode mode = WallDetectionMode.Default)
        {
            return
                IsWallAbove(x, y, mode) ||
                IsWallBelow(x, y, mode) ||
                IsWallOnLeft(x, y, mode) ||
                IsWallOnRight(x, y, mode);
        }

        /// <summary>
        /// Goal count for open match-arounds: each adds its remaining hits when DisplayHitsInGoal
        /// is set, and 1 otherwise. One open match-around showing 3 remaining hits plus one that
        /// does not show hits gives 3 + 1 = 4.
        /// </summary>
        public int NumSpecialWalls()
        {
            int result = 0;
            foreach (var ma in MatchArounds)
            {
                if (ma.IsCompleted)
                {
                    continue;
                }

                result += ma.DisplayHitsInGoal
                    ? ma.HitRemains
                    : 1;
            }
            return result;
        }

        public int NumEggs()
        {
            return EnumerateCells().Count(cell => cell.IsGalantineEgg);
        }

        /// <summary>
        /// Resets every slot in both wall arrays to None across the current width and height.
        /// </summary>
        public void ClearBaffleWalls()
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    baffleWallsBoard.horizontalWalls[i, j] = Wall.None;
                    baffleWallsBoard.verticalWalls[i, j] = Wall.None;
                }
            }
        }

        /// <summary>
        /// Drops walls that touch no playable cell. A horizontal wall at (i, j) survives if (i, j)
        /// or (i, j + 1) is valid, and a vertical one if (i, j) or (i + 1, j) is valid; neighbours
        /// outside the board simply fail IsValidCell.
        /// </summary>
        public void RemoveImpossibleWalls()
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (!IsValidWallPosition(i, j, false))
                    {
                        baffleWallsBoard.horizontalWalls[i, j] = Wall.None;
                    }
                    if (!IsValidWallPosition(i, j, true))
                    {
                        baffleWallsBoard.verticalWalls[i, j] = Wall.None;
                    }
                }
            }
        }

        /// <summary>
        /// Goes column by column, x outer and y inner, skipping holes but keeping cells locked by
        /// the longboard.
        /// </summary>
        public IEnumerable<Cell> EnumerateCells()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (cells[x, y] != null)
                    {
                        yield return cells[x, y];
                    }
                }
            }
        }

        public IEnumerable<Item> EnumerateItems()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var item = cells[x, y]?.Item;
                    if (item != null)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the string in a reader for Load; the reader is disposed when Load returns or
        /// throws.
        /// </summary>
        public void LoadFromString(string str, bool createAfterLoad = true)
        {
            using (StringReader reader = new StringReader(str))
            {
                Load(reader, createAfterLoad);
            }
        }

        /// <summary>
        /// Virtual so that derived boards can extend the text; the base version writes through Save
        /// into a StringBuilder.
        /// </summary>
        public virtual string SaveToString()
        {
            var sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                Save(writer);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the board from text. The first line is either an area header starting with '('
        /// or the grid's top separator starting with a space; anything else throws. After the grid,
        /// keyword lines are read until one is not recognised. Area connectivity is computed next,
        /// then OnCreate runs if createAfterLoad is set.
        /// </summary>
        public void Load(TextReader reader, bool createAfterLoad = true)
        {
            // Longboard state is reset before parsing so that areas from an earlier load do not
            // remain.
            CurrentLongboardAreaIndex = -1;
            LongboardActiveAreas.Clear();
            string line = reader.ReadLine();
            if (line == null || (line[0] != ' ' && line[0] != '('))
            {
                throw new Lime.Exception("Invalid board format, line: [{0}]", line);
            }

            // Header example: "(Size 12x11, Rows 0-10)". After the '(', each entry up to a ',' or
            // ')' is parsed and removed: "Size 12x11" resizes the board and "Rows 0-10" adds a
            // vertical area. Once no ')' is left, the loop stops and the next line, the top
            // separator, is read.
            if (line[0] == '(')
            {
                line = line.Substring(1);
                while (line.IndexOf(')') >= 0)
                {
                    int i = line.IndexOfAny(new char[] { ',', ')' });

                    var param = line.Substring(0, i);
                    LongboardParameter type;
                    int a, b;
                    ParseLongboardParameter(param, out type, out a, out b);
                    switch (type)
                    {
                        case LongboardParameter.Size:
                            UpdateBoardSize(a, b);
                            break;
                        case LongboardParameter.Rows:
                            LongboardActiveAreas.Add(new LongboardActiveArea(LongboardDirection.Vertical, a, b));
                            break;
                        case LongboardParameter.Columns:
                            LongboardActiveAreas.Add(new LongboardActiveArea(LongboardDirection.Horizontal, a, b));
                            break;
                    }
                    // Trim removes the space after the comma so that the next entry starts with
                    // its keyword.
                    line = line.Substring(i + 1).Trim();
                }
                line = reader.ReadLine();
            }
            else
            {
                // Without a header the board is set to the default size. Both branches that call
                // UpdateBoardSize allocate fresh cells and walls, so nothing from the grid of a
                // previous load remains.
                UpdateBoardSize(DefaultWidth, DefaultHeight);
            }

            // All layers are reset before the grid is read, so loading into a used board leaves
            // nothing behind. Match-arounds are removed from the board first, visuals included,
            // before the lists are cleared.
            int row = 0;
            ClearBaffleWalls();
            foreach (var ma in MatchArounds)
            {
                ma.Remove(this, shouldRemoveVisual: true);
            }
            MatchArounds.Clear();
            HiddenObjects.Clear();
            Paths.Clear();
            // Grid rows start with '|'. Other lines are skipped, and so are rows past height. A
            // line starting with a space is the bottom separator; the line after it is read as the
            // first keyword line.
            while ((line = reader.ReadLine()) != null)
            {
                if (line[0] == ' ')
                {
                    line = reader.ReadLine();
                    break;
                }

                if (line[0] != '|')
                {
                    continue;
                }
                if (row >= height)
                {
                    continue;
                }

                // First layer: one character per cell after the opening '|', up to width or up to
                // the closing '|'. A short row leaves the rest of that row's cells null.
                int col = 0;
                int i = 1;
                for (;
                    col < width && i < line.Length && line[i] != '|';
                    ++col, ++i)
                {
                    cells[col, row] = BoardLoader.CellFromCharacter(line[i], col, row);
                }
                // Optional second layer on the same line, which Save uses for fall directions.
                // Characters are skipped up to the next '|', then each character is applied to the
                // cell in the matching column; holes ignore their character.
                for (i++; i < line.Length; i++)
                {
                    if (char.IsWhiteSpace(line[i]))
                    {
                        continue;
                    }
                    if (line[i] != '|')
                    {
                        continue;
                    }
                    i++;
                    for (col = 0;
                        col < width && i < line.Length && line[i] != '|';
                        ++col, ++i)
                    {
                        if (cells[col, row] != null)
                        {
                            BoardLoader.ApplyExtraLayerToCell(cells[col, row], line[i]);
                        }
                    }
                }
                row++;
            }

            // Keyword section. Save writes Path lines before Extra lines, so a walker extra can
            // find its walker through FindWalker. Any unrecognised line ends the section, and the
            // rest of the text is ignored.
            while (line != null)
            {
                // "Extra: area bomb at 3x4" gives the type "area bomb" and coordinates 3 and 4.
                // Lines without " at " or with malformed coordinates are dropped silently.
                if (line.Length > 6 && line.Substring(0, 6) == "Extra:")
                {
                    string extra = line.Substring(6).Trim();
                    int separator = extra.IndexOf(" at ");
                    if (separator > 0)
                    {
                        string typeOfExtra = extra.Substring(0, separator);
                        string[] coordonates = extra.Substring(separator + 4).Split('x');
                        int x, y;
                        if (coordonates != null &&
                            coordonates.Length == 2 &&
                            int.TryParse(coordonates[0], out x) &&
                            int.TryParse(coordonates[1], out y))
                        {
                            SetExtraSpawn(x, y, typeOfExtra);
                        }
                    }
                }
                else if (line.StartsWith("MatchAround:"))
                {
                    // Format: "MatchAround: X Y" followed by up to two tokens, each one stage:N,
                    // id:TEXT or a bare hit count. Any other token count throws, and a bad number
                    // makes int.Parse throw.
                    var xs = line.Split(' ');
                    if (xs.Length != 3 && xs.Length != 4 && xs.Length != 5)
                    {
                        throw new InvalidDataException("Wrong MatchAround format");
                    }
                    var ma = new MatchAround(new IntVector2(int.Parse(xs[1]), int.Parse(xs[2])));
                    for (int i = 3; i < xs.Length; i++)
                    {
                        if (xs[i].StartsWith("stage:"))
                        {
                            ma.Stage = int.Parse(xs[i].Substring("stage:".Length));
                        }
                        else if (xs[i].StartsWith("id:"))
                        {
                            ma.Id = xs[i].Substring("id:".Length);
                        }
                        else
                        {
                            ma.LegacyHitCount = int.Parse(xs[i]);
                        }
                    }
                    MatchArounds.Add(ma);
                }
                else if (line.StartsWith("HiddenObject:"))
                {
                    // Format: "HiddenObject: X Y W H ROTATION" with an optional seventh token for
                    // the kind. The rotation is cast from its integer, and any other token count
                    // throws.
                    string kind = null;
                    var xs = line.Split(' ');
                    if (xs.Length == 7)
                    {
                        kind = xs[6];
                    }
                    else if (xs.Length != 6)
                    {
                        throw new InvalidDataException("Wrong HiddenObject format");
                    }
                    HiddenObjects.Add(new HiddenObject(
                        new IntVector2(int.Parse(xs[1]), int.Parse(xs[2])),
                        new IntVector2(int.Parse(xs[3]), int.Parse(xs[4])),
                        (HiddenObject.HORotation)int.Parse(xs[5]),
                        kind));
                }
                else if (line.StartsWith("Waffle: "))
                {
                    // WaffleHelper does the decoding and receives this board to apply the waffle
                    // to.
                    WaffleHelper.DecodeWaffle(line.Substring(8), this);
                }
                else if (line.StartsWith("Path: "))
                {
                    Paths.Add(WalkerHelper.Decode(line.Substring(6), this));
                }
                else
                {
                    break;
                }
                line = reader.ReadLine();
            }

            // Fill up IsT/R/L/BConnected properties. Those properties are designed to eliminate strange behaviour of
            // tiles at the longboard edges.
            if (IsLongboard)
            {
                for (int i = 0; i < LongboardActiveAreas.Count; ++i)
                {
                    var area = LongboardActiveAreas[i];
                    // For a column area, the left edge is connected if some row y has a cell in
                    // column First and any cell in column First - 1 at rows y - 1 to y + 1; the
                    // right edge works the same way with Last + 1. Example: cells at (5, 3) and
                    // (4, 4) in an area starting at column 5 set IsLeftConnected. Row areas use
                    // columns instead.
                    if (area.Direction == LongboardDirection.Horizontal)
                    {
                        var x1 = area.First;
                        var x2 = area.Last;
                        for (int y = 0; y < height; ++y)
                        {
                            for (int yo = -1; yo <= 1; ++yo)
                            {
                                area.IsLeftConnected = area.IsLeftConnected ||
                                    (cells[x1, y] != null && IsCellWithinBoard(x1 - 1, y + yo) && cells[x1 - 1, y + yo] != null);
                                area.IsRightConnected = area.IsRightConnected ||
                                    (cells[x2, y] != null && IsCellWithinBoard(x2 + 1, y + yo) && cells[x2 + 1, y + yo] != null);
                            }
                        }
                    }
                    else
                    {
                        var y1 = area.First;
                        var y2 = area.Last;
                        for (int x = 0; x < width; ++x)
                        {
                            for (int xo = -1; xo <= 1; ++xo)
                            {
                                area.IsTopConnected = area.IsTopConnected ||
                                    (cells[x, y1] != null && IsCellWithinBoard(x + xo, y1 - 1) && cells[x + xo, y1 - 1] != null);
                                area.IsBottomConnected = area.IsBottomConnected ||
                                    (cells[x, y2] != null && IsCellWithinBoard(x + xo, y2 + 1) && cells[x + xo, y2 + 1] != null);
                            }
                        }
                    }
                }
            }
            // OnCreate is a virtual hook; callers can load without it and call Create later.
            if (createAfterLoad)
            {
                OnCreate();
            }
        }

        /// <summary>
        /// Parses one header entry such as "Columns 2-8": the keyword picks the type, and the rest
        /// is split at the first 'x', '-' or ';' into a and b, here 2 and 8. An unknown keyword
        /// throws, and malformed numbers make int.Parse throw.
        /// </summary>
        private void ParseLongboardParameter(string param, out LongboardParameter paramType, out int a, out int b)
        {
            var longboardTokens = new Dictionary<LongboardParameter, string>
            {
                { LongboardParameter.Size, "Size" },
                { LongboardParameter.Rows, "Rows" },
                { LongboardParameter.Columns, "Columns" },
            };
            foreach (var type in longboardTokens.Keys)
            {
                if (param.StartsWith(longboardTokens[type]))
                {
                    paramType = type;
                    param = param.Substring(longboardTokens[type].Length).Trim();
                    int i = param.IndexOfAny(new char[] { 'x', '-', ';' });
                    a = int.Parse(param.Substring(0, i));
                    param = param.Substring(i + 1);
                    b = int.Parse(param);
                    return;
                }
            }
            throw new Lime.Exception(string.Format("Unknown longboard parameter: {0}", param));
        }

        /// <summary>
        /// Never shrinks the board below the default: Size 5x20 gives a 9 by 20 board. Both the
        /// cell grid and the wall board are replaced, so earlier contents are lost.
        /// </summary>
        protected virtual void UpdateBoardSize(int newWidth, int newHeight)
        {
            width = Mathf.Max(newWidth, DefaultWidth);
            height = Mathf.Max(newHeight, DefaultHeight);
            cells = new Cell[width, height];
            baffleWallsBoard = new BaffleWallsBoard(width, height);
        }

        /// <summary>
        /// Runs the OnCreate hook, for boards loaded with createAfterLoad set to false.
        /// </summary>
        public void Create()
        {
            OnCreate();
        }

        protected virtual void OnCreate()
        {
        }

        /// <summary>
        /// Writes the format Load reads: header, separator, rows, separator, then Path, Extra,
        /// MatchAround, HiddenObject and Waffle lines, in that order.
        /// </summary>
        private void Save(TextWriter writer)
        {
            // The header, and with it the longboard area list, is written only when the size
            // differs from 9 by 11. Rows marks vertical areas and Columns marks horizontal ones,
            // matching Load.
            if (width != DefaultWidth || height != DefaultHeight)
            {
                var line = new List<string>();
                line.Add(string.Format("Size {0}x{1}", width, height));
                LongboardActiveAreas.ForEach(a => line.Add(string.Format(
                    "{0} {1}-{2}",
                    a.Direction == LongboardDirection.Vertical ? "Rows" : "Columns",
                    a.First,
                    a.Last
                )));

                writer.WriteLine(string.Format("({0})", string.Join(", ", line)));
            }

            // A second block of columns holding each cell's fall direction is added only when some
            // cell does not fall down, and the separators are widened to cover it.
            bool fallDirection = HasModifiedFallDirection();
            var sep = " " + new string('-', width) + " ";
            if (fallDirection)
            {
                sep += "   " + new string('-', width) + " ";
            }
            writer.WriteLine(sep);

            for (int y = 0; y < height; y++)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append('|');
                for (int x = 0; x < width; x++)
                {
                    sb.Append(BoardLoader.CharacterFromCell(this.cells[x, y]));
                }
                sb.Append('|');
                if (fallDirection)
                {
                    sb.Append("  |");
                    for (int x = 0; x < width; x++)
                    {
                        sb.Append(BoardLoader.FallDirectionFromCell(this.cells[x, y]));
                    }
                    sb.Append('|');
                }
                writer.WriteLine(sb.ToString());
            }
            writer.WriteLine(sep);

            foreach (var path in Paths)
            {
                writer.WriteLine("Path: " + WalkerHelper.Encode(path, this));
            }

            // save extra spawn
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Writes one Extra line per token from GetExtraSpawn, as "Extra: TYPE at XxY",
                    // so that the " at " split and the 'x' split in Load recover the type and the
                    // coordinates.
                    foreach (string typeOfSpawn in GetExtraSpawn(x, y))
                    {
                        if (!string.IsNullOrEmpty(typeOfSpawn))
                        {
                            writer.WriteLine("Extra: {0} at {1}x{2}", typeOfSpawn, x, y);
                        }
                    }
                }
            }

            foreach (var ma in MatchArounds)
            {
                // An id is written as id:TEXT. Without an id, the legacy hit count is written,
                // except when it is 5, in which case nothing follows the coordinates. A nonzero
                // stage is appended as stage:N.
                var id = ma.Id != null ? $" id:{ma.Id}" : (ma.LegacyHitCount == 5 ? "" : $" {ma.LegacyHitCount}");
                var stage = ma.Stage != 0 ? $" stage:{ma.Stage}" : "";
                writer.WriteLine($"MatchAround: {ma.Position.X} {ma.Position.Y}{id}{stage}");
            }
            foreach (var ho in HiddenObjects)
            {
                var s = $"HiddenObject: {ho.Position.X} {ho.Position.Y} {ho.Size.X} {ho.Size.Y} {(int)ho.Rotation}";
                // A blank or whitespace kind is left out, which gives the six-token form Load
                // accepts.
                if (!string.IsNullOrWhiteSpace(ho.Kind))
                {
                    s += " " + ho.Kind;
                }
                writer.WriteLine(s);
            }

            foreach (var w in GetAllWaffles())
            {
                writer.WriteLine("Waffle: " + WaffleHelper.EncodeWaffle(w, this));
            }
        }

        /// <summary>
        /// Collects distinct waffles through a HashSet, since many cells can share one Waffle; the
        /// order of the resulting array is not tied to grid order.
        /// </summary>
        protected Waffle[] GetAllWaffles()
        {
            var result = new HashSet<Waffle>();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var cell = cells[x, y];
                    if (cell != null && cell.waffle != null)
                    {
                        result.Add(cell.waffle);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// True when exactly one side is a waffle cell, or when both are waffle cells of different
        /// Waffle objects. Two non-waffle sides, nulls included, are never a border.
        /// </summary>
        protected bool IsWaffleBorder(Cell a, Cell b)
        {
            bool ia = a != null && a.IsWaffle;
            bool ib = b != null && b.IsWaffle;

            if (!ia && !ib)
            {
                return false;
            }

            if (ia != ib)
            {
                return true;
            }

            return a.waffle != b.waffle;
        }

        protected bool IsValidWallPosition(int x, int y, bool isVertical)
        {
            return IsValidWallPosition(new IntVector2(x, y), isVertical);
        }

        /// <summary>
        /// A wall slot is valid when its own cell is valid or the neighbour across it is: the cell
        /// to the right for vertical walls, the cell below for horizontal ones.
        /// </summary>
        protected bool IsValidWallPosition(IntVector2 position, bool isVertical)
        {
            bool result = IsValidCell(position);
            if (!result)
            {
                result = IsValidCell(position + (isVertical ? IntVector2.Right : IntVector2.Down));
            }
            return result;
        }

        // Represents the format of Extra data 
        private IEnumerable<string> GetExtraSpawn(int x, int y)
        {
            // Wall tokens come first and are written even for holes, because walls are stored per
            // slot; cell tokens follow only for non-null cells. A token survives a save and reload
            // only if SetExtraSpawn or TrySetExtraSpawnAsWall has a matching branch for it.
            if (baffleWallsBoard.verticalWalls[x, y] == Wall.Unbreakable)
            {
                yield return "vWall";
            }
            if (baffleWallsBoard.verticalWalls[x, y] == Wall.Level1)
            {
                yield return "vWall lv1";
            }
            if (baffleWallsBoard.verticalWalls[x, y] == Wall.Level2)
            {
                yield return "vWall lv2";
            }
            if (baffleWallsBoard.verticalWalls[x, y] == Wall.Level3)
            {
                yield return "vWall lv3";
            }
            if (baffleWallsBoard.horizontalWalls[x, y] == Wall.Unbreakable)
            {
                yield return "hWall";
            }
            if (baffleWallsBoard.horizontalWalls[x, y] == Wall.Level1)
            {
                yield return "hWall lv1";
            }
            if (baffleWallsBoard.horizontalWalls[x, y] == Wall.Level2)
            {
                yield return "hWall lv2";
            }
            if (baffleWallsBoard.horizontalWalls[x, y] == Wall.Level3)
            {
                yield return "hWall lv3";
            }

            var cell = cells[x, y];

            if (cell == null)
            {
                yield break;
            }

            if (cell.blocked == CellBlocker.Desert)
            {
                yield return "desert";
            }
            if (cell.blocked == CellBlocker.DeepDesert)
            {
                yield return "deep desert";
            }
            // The turn limit token comes before any color blocker token, so on load "color
            // blocker" can copy the limit from the item it replaces.
            if (cell.Item != null && cell.Item.turnLimit > 0)
            {
                if (cell.Item.iceBomb)
                {
                    yield return string.Format("{0} turns ice bomb", cell.Item.turnLimit);
                }
                else
                {
                    yield return string.Format("{0} turns limit", cell.Item.turnLimit);
                }
            }
            // A teleport is written only from the source side, and only if the target points back
            // to this cell; SetExtraSpawn restores both ends from that one token.
            if (cell.teleportTarget != InvalidCell)
            {
                var target = cell.teleportTarget;
                if (IsValidCell(target) && GetCell(target).teleportSource == new IntVector2(x, y))
                {
                    yield return string.Format("teleport to {0}x{1}", target.X, target.Y);
                }
            }
            if (cell.Item != null && cell.Item.kind == ItemKind.HorizontalBomb)
            {
                yield return "horizontal bomb";
            }
            if (cell.Item != null && cell.Item.kind == ItemKind.VerticalBomb)
            {
                yield return "vertical bomb";
            }
            if (cell.Item != null && cell.Item.kind == ItemKind.AreaBomb)
            {
                yield return "area bomb";
            }
            if (cell.Item != null && cell.Item.kind == ItemKind.Kite)
            {
                yield return "kite";
            }
            if (cell.Item != null && cell.Item.modifier == ModType.MysteryBag)
            {
                yield return "mystery bag";
            }
            if (cell.Item != null && cell.Item.kind == ItemKind.ItemBlockerBombKind)
            {
                yield return "color blocker";
            }
            if (cell.blocked == CellBlocker.IceCube1)
            {
                yield return "ice lv1";
            }
            if (cell.blocked == CellBlocker.IceCube2)
            {
                yield return "ice lv2";
            }
            if (cell.blocked == CellBlocker.IceCube3)
            {
                yield return "ice lv3";
            }
            if (cell.blocked == CellBlocker.Galantine1)
            {
                yield return "galantine lv1";
            }
            if (cell.blocked == CellBlocker.Galantine2)
            {
                yield return "galantine lv2";
            }
            if (cell.blocked == CellBlocker.Galantine3)
            {
                yield return "galantine lv3";
            }
            if (cell.blocked == CellBlocker.Galantine1Egg)
            {
                yield return "galantine egg lv1";
            }
            if (cell.blocked == CellBlocker.Galantine2Egg)
            {
                yield return "galantine egg lv2";
            }
            if (cell.blocked == CellBlocker.Galantine3Egg)
            {
                yield return "galantine egg lv3";
            }
            if (cell.blocked == CellBlocker.Sticker1)
            {
                yield return "sticker lv1";
            }
            if (cell.blocked == CellBlocker.Sticker2)
            {
                yield return "sticker lv2";
            }
            if (cell.blocked == CellBlocker.Sticker3)
            {
                yield return "sticker lv3";
            }
            if (cell.blockedByTornado == 2)
            {
                yield return "Tornado";
            }
            if (cell.blockedByTornado == 1)
            {
                yield return "Tornado Crack";
            }
            if (cell.IsSpawnInversed)
            {
                yield return "Spawn Inversed";
            }
            if (cell.IsCornerstoneTargetInversed)
            {
                yield return "Cornerstone Target Inversed";
            }
            if (cell.hasButter)
            {
                yield return "Butter";
            }
            if (cell.blocked == CellBlocker.DoubleChain)
            {
                yield return "double chain";
            }
            if (cell.Item != null && cell.Item.kind == ItemKind.ItemRandom1)
            {
                yield return "random1";
            }
            if (cell.Item != null && cell.Item.kind == ItemKind.ItemRandom2)
            {
                yield return "random2";
            }
            // A negative LockColor marks an uncoloured lock and is written as plain "lock".
            if (cell.blocked == CellBlocker.Lock)
            {
                yield return cell.LockColor >= 0 ? "lock (color " + cell.LockColor + ")" : "lock";
            }
            if (cell.Item != null && cell.Item.HaveKey)
            {
                yield return "key";
            }
            if (cell.Item != null && cell.Item.ExtraDropSize > 0)
            {
                yield return "big drop " + cell.Item.ExtraDropSize;  
            }
            // The walker token needs FindWalker to locate a walker whose current path cell is this
            // one; otherwise nothing is written, even though the cell is blocked by a walker.
            if (cell.blocked == CellBlocker.Walker)
            {
                var walker = FindWalker(new IntVector2(x, y));
                if (walker != null)
                {
                    if (walker.Graphic != null && !string.IsNullOrWhiteSpace(walker.Graphic.Id))
                    {
                        yield return string.Format("walker {0}", walker.Graphic.Id);
                    }
                    else
                    {
                        yield return "walker";
                    }
                }
            }
            // Only cornerstones carry a custom drop id through a save.
            if (cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind && !string.IsNullOrWhiteSpace(cell.Item.CustomDropId))
            {
                yield return "custom drop " + cell.Item.CustomDropId;
            }
            if (cell.sand)
            {
                yield return "sand";
            }
        }

        // Represents the parsing of Extra data
        private void SetExtraSpawn(int x, int y, string type)
        {
            // Wall tokens are applied before the cell check, so walls at holes or at
            // longboard-locked slots still load; every other token needs IsValidCell.
            if (TrySetExtraSpawnAsWall(type, x, y))
            {
                return;
            }

            if (!IsValidCell(x, y))
            {
                return;
            }

            var cell = cells[x, y];

            // Stickers also set originallyBlocked; the other blockers set only blocked.
            if (type == "sticker lv1")
            {
                cell.blocked = CellBlocker.Sticker1;
                cell.originallyBlocked = CellBlocker.Sticker1;
            }
            else if (type == "sticker lv2")
            {
                cell.blocked = CellBlocker.Sticker2;
                cell.originallyBlocked = CellBlocker.Sticker2;
            }
            else if (type == "sticker lv3")
            {
                cell.blocked = CellBlocker.Sticker3;
                cell.originallyBlocked = CellBlocker.Sticker3;
            }
            else if (type == "galantine lv1")
            {
                cell.blocked = CellBlocker.Galantine1;
            }
            else if (type == "galantine lv2")
            {
                cell.blocked = CellBlocker.Galantine2;
            }
            else if (type == "galantine lv3")
            {
                cell.blocked = CellBlocker.Galantine3;
            }
            else if (type == "galantine egg lv1")
            {
                cell.blocked = CellBlocker.Galantine1Egg;
            }
            else if (type == "galantine egg lv2")
            {
                cell.blocked = CellBlocker.Galantine2Egg;
            }
            else if (type == "galantine egg lv3")
            {
                cell.blocked = CellBlocker.Galantine3Egg;
            }
            else if (type == "desert")
            {
                cell.blocked = CellBlocker.Desert;
            }
            else if (type == "deep desert")
            {
                // Deep desert clears the cell's item, armour and sand, and logs each layer it
                // removes.
                cell.blocked = CellBlocker.DeepDesert;
                cell.Item = null;
                if (cell.armour != 0)
                {
                    Logger.Write("Board: armour tile was removed from the Deep Desert cell");
                    cell.armour = 0;
                }
                if (cell.sand)
                {
                    Logger.Write("Board: sand tile was removed from the Deep Desert cell");
                    cell.sand = false;
                }
            }
            else if (type.Length > 12 && type.Substring(type.Length - 12, 12) == " turns limit")
            {
                // "5 turns limit" leaves "5" once the 12-character suffix is cut, and both the
                // limit and the remaining turns become 5. Nothing happens if the number fails to
                // parse or the cell has no item yet.
                int turnLimit;
                if (int.TryParse(type.Substring(0, type.Length - 12), out turnLimit)
                    && cell.Item != null)
                {
                    cell.Item.turnLimit = turnLimit;
                    cell.Item.turnsLeft = turnLimit;
                    cell.Item.iceBomb = false;
                }
            }
            else if (type.Length > 15 && type.Substring(type.Length - 15, 15) == " turns ice bomb")
            {
                // Same as the turns limit case, with a 15-character suffix, but marks the item as
                // an ice bomb.
                int turnLimit;
                if (int.TryParse(type.Substring(0, type.Length - 15), out turnLimit)
                    && cell.Item != null)
                {
                    cell.Item.turnLimit = turnLimit;
                    cell.Item.turnsLeft = turnLimit;
                    cell.Item.iceBomb = true;
                }
            }
            else if (type.Length > 12 && type.Substring(0, 12) == "teleport to ")
            {
                // "teleport to 6x2" targets (6, 2) and links both ends; an invalid target is
                // ignored.
                string[] target = type.Substring(12).Split('x');
                int x2, y2;
                if (target != null &&
                    target.Length == 2 &&
                    int.TryParse(target[0], out x2) &&
                    int.TryParse(target[1], out y2) &&
                    IsValidCell(x2, y2))
                {
                    cell.teleportTarget = new IntVector2(x2, y2);
                    cells[x2, y2].teleportSource = new IntVector2(x, y);
                }
            }
            else if (type == "horizontal bomb")
            {
                // Bomb, kite and random tokens replace whatever item the grid character created
                // with a new predefined item.
                cell.Item = new Item();
                cell.Item.kind = ItemKind.HorizontalBomb;
                cell.Item.predefined = true;
            }
            else if (type == "vertical bomb")
            {
                cell.Item = new Item();
                cell.Item.kind = ItemKind.VerticalBomb;
                cell.Item.predefined = true;
            }
            else if (type == "area bomb")
            {
                cell.Item = new Item();
                cell.Item.kind = ItemKind.AreaBomb;
                cell.Item.predefined = true;
            }
            else if (type == "color blocker")
            {
                // Wraps an existing coloured item, one of kind 0 or above: the new blocker bomb
                // keeps that item's turn counters and records its kind as the basis.
                if (cell.Item != null && cell.Item.kind >= 0)
                {
                    var item = new Item();
                    item.kind = ItemKind.ItemBlockerBombKind;
                    item.turnLimit = cell.Item.turnLimit;
                    item.turnsLeft = cell.Item.turnsLeft;
                    item.blockerBombBasisItemKind = cell.Item.kind;
                    cell.Item = item;
                    cell.Item.predefined = true;
                }
            }
            else if (type == "kite")
            {
                cell.Item = new Item();
                cell.Item.kind = ItemKind.Kite;
                cell.Item.predefined = true;
            }
            else if (type == "mystery bag")
            {
                // Only coloured items, those of kind 0 or above, take the mystery bag modifier.
                if (cell.Item != null && cell.Item.kind >= 0)
                {
                    cell.Item.modifier = ModType.MysteryBag;
                }
            }
            else if (type == "ice lv1")
            {
                cell.blocked = CellBlocker.IceCube1;
            }
            else if (type == "ice lv2")
            {
                cell.blocked = CellBlocker.IceCube2;
            }
            else if (type == "ice lv3")
            {
                cell.blocked = CellBlocker.IceCube3;
            }
            else if (type == "Tornado Crack")
            {
                cell.blockedByTornado = 1;
            }
            else if (type == "Tornado")
            {
                cell.blockedByTornado = 2;
            }
            else if (type == "Spawn Inversed")
            {
                cell.IsSpawnInversed = true;
            }
            else if (type == "Cornerstone Target Inversed")
            {
                cell.IsCornerstoneTargetInversed = true;
            }
            else if (type == "Butter")
            {
                cell.hasButter = true;
            }
            else if (type == "double chain")
            {
                cell.blocked = CellBlocker.DoubleChain;
            }
            else if (type == "lock")
            {
                // Plain "lock" stores -1, the uncoloured value that GetExtraSpawn checks for.
                cell.blocked = CellBlocker.Lock;
                cell.LockColor = -1;
            }
            else if (type.StartsWith("lock (color "))
            {
                // For "lock (color 3)" the number is read from index 12 up to the ')'. A missing
                // ')' or a non-number leaves the cell unchanged.
                int i = type.IndexOf(')', 12);
                int color;
                if (i >= 0 && int.TryParse(type.Substring(12, i - 12), out color))
                {
                    cell.blocked = CellBlocker.Lock;
                    cell.LockColor = color;
                }
            }
            else if (type == "random1")
            {
                cell.Item = new Item();
                cell.Item.kind = ItemKind.ItemRandom1;
                cell.Item.predefined = true;
            }
            else if (type == "random2")
            {
                cell.Item = new Item();
                cell.Item.kind = ItemKind.ItemRandom2;
                cell.Item.predefined = true;
            }
            else if (type == "key")
            {
                // Key, big drop and custom drop tokens change the existing item and are dropped
                // when the cell has none.
                if (cell.Item != null)
                {
                    cell.Item.HaveKey = true;
                }
            }
            else if (type.StartsWith("big drop "))
            {
                int dropSize;
                if (cell.Item != null && int.TryParse(type.Substring(9), out dropSize))
                {
                    cell.Item.ExtraDropSize = dropSize;
                }
            }
            else if (type == "walker")
            {
                cell.blocked = Match.CellBlocker.Walker;
            }
            else if (type.StartsWith("walker "))
            {
                // The Path lines must already be loaded for FindWalker to find the walker; the
                // text after "walker " becomes the graphic id.
                cell.blocked = Match.CellBlocker.Walker;
                Walker walker = FindWalker(new IntVector2(x, y));
                if (walker != null)
                {
                    SetWalkerGraphic(walker, type.Substring(7));
                }
            }
            else if (type.StartsWith("custom drop "))
            {
                if (cell.Item != null)
                {
                    cell.Item.CustomDropId = type.Substring(12);
                }
            }
            else if (type == "sand")
            {
                cell.sand = true;
            }
        }

        /// <summary>
        /// Handles the eight wall tokens, storing the level in the matching array at (x, y). It
        /// returns false for anything else so that SetExtraSpawn tries the cell tokens. Coordinates
        /// outside the wall arrays throw.
        /// </summary>
        private bool TrySetExtraSpawnAsWall(string typeOfExtra, int x, int y)
        {
            switch(typeOfExtra)
            {
                case "hWall":
                    baffleWallsBoard.horizontalWalls[x, y] = Wall.Unbreakable;
                    break;
                case "hWall lv1":
                    baffleWallsBoard.horizontalWalls[x, y] = Wall.Level1;
                    break;
                case "hWall lv2":
                    baffleWallsBoard.horizontalWalls[x, y] = Wall.Level2;
                    break;
                case "hWall lv3":
                    baffleWallsBoard.horizontalWalls[x, y] = Wall.Level3;
                    break;
                case "vWall":
                    baffleWallsBoard.verticalWalls[x, y] = Wall.Unbreakable;
                    break;
                case "vWall lv1":
                    baffleWallsBoard.verticalWalls[x, y] = Wall.Level1;
                    break;
                case "vWall lv2":
                    baffleWallsBoard.verticalWalls[x, y] = Wall.Level2;
                    break;
                case "vWall lv3":
                    baffleWallsBoard.verticalWalls[x, y] = Wall.Level3;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first armoured cell whose damage is not already pending, so tiles about to
        /// break do not count.
        /// </summary>
        public bool HaveArmouredTiles(bool localOnLongboard = false)
        {
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    if (cells[i, j] == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cells[i, j].isLockedByLongboard)
                    {
                        continue;
                    }
                    if (cells[i, j].armour > 0 && !cells[i, j].DamagePending)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only cornerstones on unblocked cells count, and no longboard filter is applied.
        /// </summary>
        public bool HaveCornerstonesOnBoard()
        {
            return EnumerateCells().Any(c =>
                c.Item != null &&
                c.Item.kind == ItemKind.ItemCornerstoneKind &&
                c.blocked == CellBlocker.None);
        }

        /// <summary>
        /// Lazy query over cells with unblocked bonus or flash items; with localOnLongboard, locked
        /// cells are left out.
        /// </summary>
        public IEnumerable<Cell> EnumerateBonusesOnBoard(bool localOnLongboard = false)
        {
            return EnumerateCells().Where(c =>
                c.Item != null &&
                c.Item.IsBonusOrFlash &&
                c.blocked == CellBlocker.None &&
                (!localOnLongboard || !c.isLockedByLongboard));
        }

        /// <summary>
        /// True when some unblocked cell holding a coloured item has its cornerstoneTarget flag
        /// set.
        /// </summary>
        public bool HaveCornerstoneTargets()
        {
            return EnumerateCells().Any(c =>
                c.Item != null &&
                c.Item.kind >= 0 &&
                c.blocked == CellBlocker.None &&
                c.cornerstoneTarget);
        }

        public bool HaveBlockerBombs()
        {
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    if (cells[i, j] != null && cells[i, j].Item != null && cells[i, j].Item.kind == ItemKind.ItemBlockerBombKind)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Flattens GetExtraSpawn over the whole grid, x outer and y inner, so that every Extra
        /// token on the board can be searched.
        /// </summary>
        private IEnumerable<string> GetTypesOfItems()
        {
            for (var x = 0; x < width; ++x)
            {
                for (var y = 0; y < height; ++y)
                {
                    foreach (var extra in GetExtraSpawn(x, y))
                    {
                        if (!string.IsNullOrEmpty(extra))
                        {
                            yield return extra;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exact or substring match against every Extra token on the board. With useContains, "lv3"
        /// matches both "ice lv3" and "hWall lv3". The scan stops at the first hit.
        /// </summary>
        public bool IsTypeOfItems(string type, bool useContains)
        {
            foreach (var typeOfItem in TypesOfItems)
            {
                if (useContains)
                {
                    if (typeOfItem.Contains(type))
                    {
                        return true;
                    }
                }
                else if (typeOfItem.Equals(type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether Save writes the fall direction layer: true as soon as one cell falls in
        /// any direction other than Down.
        /// </summary>
        public bool HasModifiedFallDirection()
        {
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    if (cells[j, i] != null && cells[j, i].FallDirection != Direction.Down)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether an item at p can move on when only unbreakable walls block: straight into the
        /// next cell along its fall direction, or diagonally to either side through the slide
        /// checks. p must be an existing cell, because GetCell is unchecked.
        /// </summary>
        protected bool CanFall(IntVector2 p)
        {
            Direction d = GetCell(p).FallDirection;
            IntVector2 next = p + d.ToIntVector();
            IntVector2 left = next + d.RotateCW().ToIntVector();
            IntVector2 right = next + d.RotateCCW().ToIntVector();
            return
                (IsValidCell(next) && !IsWallOnDirection(p, d, WallDetectionMode.OnlyUnbreakable)) ||
                (IsValidCell(left) && CanSlideLeft(p, false, WallDetectionMode.OnlyUnbreakable)) ||
                (IsValidCell(right) && CanSlideRight(p, false, WallDetectionMode.OnlyUnbreakable));
        }

        /// <summary>
        /// Stricter than CanFall: walls count under DefaultWallDetection, cells with flag set are
        /// treated as taken, and slides and teleport exits are considered only when requested. A
        /// teleport counts when its target cell is not flagged.
        /// </summary>
        protected bool CanFallEx(IntVector2 p, bool withSlides, bool withPortals)
        {
            Direction d = GetCell(p).FallDirection;
            IntVector2 next = p + d.ToIntVector();
            IntVector2 left = next + d.RotateCW().ToIntVector();
            IntVector2 right = next + d.RotateCCW().ToIntVector();
            return
                (withPortals && GetCell(p).teleportTarget != InvalidCell && !GetCell(GetCell(p).teleportTarget).flag) ||
                (IsValidCell(next) && !GetCell(next).flag && !IsWallOnDirection(p, d, WallDetectionMode.Default)) ||
                (withSlides && IsValidCell(left) && !GetCell(left).flag && CanSlideLeft(p, false, WallDetectionMode.Default)) ||
                (withSlides && IsValidCell(right) && !GetCell(right).flag && CanSlideRight(p, false, WallDetectionMode.Default));
        }

        /// <summary>
        /// Checks the diagonal move of one step along the fall and one step to its right, the CCW
        /// turn. The diagonal can be reached through next or through side; the move fails if both
        /// routes are walled, or if one route is walled and the other route's cell is not valid.
        /// Optionally it also fails when a straight fall into next is open.
        /// </summary>
        protected bool CanSlideRight(IntVector2 pos, bool noSlideWhenStraightFallAvailable = false, WallDetectionMode mode = WallDetectionMode.Default)
        {
            Direction fall = GetCell(pos).FallDirection;
            Direction right = fall.RotateCCW();
            IntVector2 next = pos + fall.ToIntVector();
            IntVector2 side = pos + right.ToIntVector();
            IntVector2 down = pos + fall.Rotate45CCW().ToIntVector();
            bool w1 = IsWallOnDirection(pos, fall, mode);
            bool wall = w1 || IsWallOnDirection(next, right, mode);
            bool w3 = IsWallOnDirection(pos, right, mode) || IsWallOnDirection(side, fall, mode);
            if (wall && w3)
            {
                return false;
            }
            if (wall && !IsValidCell(side))
            {
                return false;
            }
            if (w3 && !IsValidCell(next))
            {
                return false;
            }
            if (noSlideWhenStraightFallAvailable && !w1 && IsValidCell(next) && CanFallPotentiallyTo(GetCell(next)))
            {
                return false;
            }
            // A diagonal cell whose own fall direction points back against this one is rejected,
            // so the item is not sent against that cell's flow. GetCell is unchecked here, so the
            // diagonal cell must exist.
            if (GetCell(down).FallDirection.Inverse() == fall)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirror of CanSlideRight, using the CW turn for the side.
        /// </summary>
        protected bool CanSlideLeft(IntVector2 pos, bool noSlideWhenStraightFallAvailable = false, WallDetectionMode mode = WallDetectionMode.Default)
        {
            Direction fall = GetCell(pos).FallDirection;
            Direction left = fall.RotateCW();
            IntVector2 next = pos + fall.ToIntVector();
            IntVector2 side = pos + left.ToIntVector();
            IntVector2 down = pos + fall.Rotate45CW().ToIntVector();
            bool w1 = IsWallOnDirection(pos, fall, mode);
            bool wall = w1 || IsWallOnDirection(next, left, mode);
            bool w3 = IsWallOnDirection(pos, left, mode) || IsWallOnDirection(side, fall, mode);
            if (wall && w3)
            {
                return false;
            }
            if (wall && !IsValidCell(side))
            {
                return false;
            }
            if (w3 && !IsValidCell(next))
            {
                return false;
            }
            if (noSlideWhenStraightFallAvailable && !w1 && IsValidCell(next) && CanFallPotentiallyTo(GetCell(next)))
            {
                return false;
            }
            if (GetCell(down).FallDirection.Inverse() == fall)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A cell is a path target if it is the last cell of some walker path; each path needs at
        /// least one cell.
        /// </summary>
        protected bool IsPathTarget(IntVector2 pos)
        {
            foreach (var path in Paths)
            {
                if (path.Cells.Last() == pos)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for a cornerstone with an extra drop size, and for any cell that such a cornerstone
        /// covers.
        /// </summary>
        protected bool IsBigDrop(Cell cell)
        {
            return
                (cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind && cell.Item.ExtraDropSize > 0) ||
                IsUpperPartOfBigDrop(cell);
        }

        /// <summary>
        /// Walks along the fall direction, through cells sharing this cell's fall direction, up to
        /// the first item. A cornerstone of size 2 found two cells ahead gives distance 2 &lt;= 2,
        /// so true; found three cells ahead, it gives false. A change of direction, or leaving the
        /// valid cells, returns false.
        /// </summary>
        protected bool IsUpperPartOfBigDrop(Cell cell)
        {
            var offset = cell.FallDirection.ToIntVector();
            var p = cell.Coordinate + offset;
            int distance = 1;
            while (IsValidCell(p))
            {
                var c = GetCell(p);
                if (c.FallDirection != cell.FallDirection)
                {
                    return false;
                }
                if (c.Item != null)
                {
                    return
                        c.Item.kind == ItemKind.ItemCornerstoneKind &&
                        distance <= c.Item.ExtraDropSize;
                }
                p += offset;
                distance++;
            }
            return false;
        }

        /// <summary>
        /// Whether an item could fall into this cell: it must be empty, unblocked and not squeezed;
        /// not mid-swap, held by a claw or swapping with a walker; free of tornado and not
        /// longboard-locked; not covered by a big drop; and not the end of a walker path.
        /// </summary>
        protected bool CanFallPotentiallyTo(Cell cell)
        {
            return cell != null &&
                cell.isSqueezed == false &&
                cell.blocked == CellBlocker.None &&
                cell.Item == null &&
                cell.state != CellState.SwappingForward &&
                cell.state != CellState.SwappingBackward &&
                cell.state != CellState.OccupiedByClaw &&
                cell.state != CellState.SwappingWithWalker &&
                cell.blockedByTornado == 0 &&
                cell.isLockedByLongboard == false &&
                IsUpperPartOfBigDrop(cell) == false &&
                !IsPathTarget(cell.Coordinate);
        }

        // For easy fix, do not allow much chaotic board. 1 means that from each color with a bit of effort is visible where that color lead
        public bool? IsCornerstoneEasyToDrop(int cellX, int cellY)
        {
            // Null means the question does not apply: the cell is not playable, or it neither
            // spawns cornerstones nor holds one. Otherwise the path search may use one sideways or
            // backward step.
            if (!IsValidCell(cellX, cellY))
            {
                return null;
            }

            var cell = GetCell(cellX, cellY);
            if (!cell.cornerstoneSpawner && cell.Item?.kind != ItemKind.ItemCornerstoneKind)
            {
                return null;
            }

            return CheckCornerstoneWayFrom(cellX, cellY, MaxSwapForEasyCornerstoneDrop);
        }

        /// <summary>
        /// Checks a target row segment. Starting at (x, y) it scans right, then scans left from the
        /// cell on the left, along the line across the fall, and stops at unbreakable walls or
        /// invalid cells. Every cell in the segment must share the fall direction and be unable to
        /// fall further. Teleport entrances are never targets.
        /// </summary>
        private bool IsCornerstoneTargetInternal(int x, int y)
        {
            if (cells[x, y].teleportTarget != InvalidCell)
            {
                return false;
            }

            var fall = cells[x, y].FallDirection;
            var right = fall.RotateCCW().ToIntVector();
            var left = fall.RotateCW().ToIntVector();

            var cur = new IntVector2(x, y);
            while (IsValidCell(cur))
            {
                if (CanFall(cur) || GetCell(cur).FallDirection != fall)
                {
                    return false;
                }
                if (IsWallOnDirection(cur, right, WallDetectionMode.OnlyUnbreakable))
                {
                    break;
                }
                cur += right;
            }

            cur = new IntVector2(x, y) + left;
            while (IsValidCell(cur))
            {
                // Here the wall is checked before the cell, because the wall on cur's right side
                // separates it from the cell already accepted.
                if (IsWallOnDirection(cur, right, WallDetectionMode.OnlyUnbreakable))
                {
                    break;
                }
                if (CanFall(cur) || GetCell(cur).FallDirection != fall)
                {
                    return false;
                }
                cur += left;
            }
            return true;
        }

        protected bool IsCornerstoneTarget(int x, int y)
        {
            // IsCornerstoneTargetInversed flips the computed answer: a flagged cell that would be
            // a target is not one, and the other way round.
            return IsCornerstoneTargetInternal(x, y) ^ cells[x, y].IsCornerstoneTargetInversed;
        }

        /// <summary>
        /// Starts a fresh visited set for each query; HasPathDownToCornerstoneTarget allows zero
        /// swaps, and IsCornerstoneEasyToDrop allows one.
        /// </summary>
        protected bool CheckCornerstoneWayFrom(int x, int y, int maxSwapsCount)
        {
            var traversed = new HashSet<IntVector2>();
            return TraverseCornerstoneWayFrom(x, y, maxSwapsCount, traversed);
        }

        private bool TraverseCornerstoneWayFrom(IntVector2 cellPosition, int maxSwapsCount, ISet<IntVector2> traversed)
        {
            return TraverseCornerstoneWayFrom(cellPosition.X, cellPosition.Y, maxSwapsCount, traversed);
        }

        /// <summary>
        /// Follows the fall direction from (x, y) until it reaches a target, taking teleports along
        /// the way. When a hole, deep desert or unbreakable wall closes the way ahead, it spends
        /// one swap to branch right, backward or left, recursing with one swap fewer. All branches
        /// share the visited set, so a later branch that reaches a cell seen earlier returns false.
        /// </summary>
        private bool TraverseCornerstoneWayFrom(int x, int y, int maxSwapsCount, ISet<IntVector2> traversed)
        {
            // The direction is open if the neighbour exists within bounds, is not deep desert and
            // has no unbreakable wall in between. Holes and cells outside the board count as
            // closed.
            bool CanMoveInDirection(IntVector2 from, Direction direction)
            {
                var cell = GetCellSafe(from + direction.ToIntVector());

                return cell != null
                    && cell.blocked != CellBlocker.DeepDesert
                    && !IsWallOnDirection(from, direction, WallDetectionMode.OnlyUnbreakable);
            }

            var current = new IntVector2(x, y);
            while (IsValidCell(current))
            {
                // The target check comes before the visited check, so reaching a target always
                // wins.
                if (IsCornerstoneTarget(current.X, current.Y))
                {
                    return true;
                }
                // Revisiting a cell means a loop, such as teleports or fall directions that cycle,
                // and gives false.
                if (!traversed.Add(current))
                {
                    return false;
                }
                var cell = GetCell(current);
                var teleportTarget = cell.teleportTarget;
                if (teleportTarget != InvalidCell)
                {
                    // A teleport entrance moves the search to its exit without spending a swap;
                    // the exit must be a valid cell for the search to continue there.
                    return TraverseCornerstoneWayFrom(teleportTarget, maxSwapsCount, traversed);
                }

                if (!CanMoveInDirection(current, cell.FallDirection))
                {
                    // Example with maxSwapsCount 1: a blocked column spends the swap on a side
                    // branch, which after that can only follow falls and teleports.
                    if (maxSwapsCount == 0) { return false; }

                    // A single open direction is the one we came from, so there is nowhere to swap to
                    if (DirectionHelpers.AllDirections.Count(d => CanMoveInDirection(current, d)) == 1) { return false; }

                    // check for other paths. Directions should be considered in that order
                    foreach (var d in new[]
                    {
                        cell.FallDirection.RotateCCW(),
                        cell.FallDirection.Inverse(),
                        cell.FallDirection.RotateCW()
                    })
                    {
                        if (CanMoveInDirection(current, d)
                            && TraverseCornerstoneWayFrom(current + d.ToIntVector(), maxSwapsCount - 1, traversed))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                current += cell.FallDirection.ToIntVector();
            }

            return false;
        }

        protected bool HasPathDownToCornerstoneTarget(int x, int y)
        {
            return CheckCornerstoneWayFrom(x, y, 0);
        }

        /// <summary>
        /// Matches walkers by the path cell at their current offset. Offsets outside the path are
        /// ignored, and the first match in Paths order wins.
        /// </summary>
        public Walker FindWalker(IntVector2 pos)
        {
            foreach (var path in Paths)
            {
                if (path.Walkers != null && path.Cells != null)
                {
                    foreach (var walker in path.Walkers)
                    {
                        if (walker.CurrentOffset >= 0 &&
                            walker.CurrentOffset < path.Cells.Count &&
                            path.Cells[walker.CurrentOffset] == pos)
                        {
                            return walker;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Virtual so that derived boards can load real art; the base version keeps only the id in
        /// a new Frame and clears ChargeGfx.
        /// </summary>
        public virtual void SetWalkerGraphic(Walker walker, string id)
        {
            walker.Graphic = new Frame
            {
                Id = id
            };
            walker.ChargeGfx = null;
        }

        /// <summary>
        /// Counts walkers, optionally only on paths with the given GoalId. With localOnLongboard, a
        /// walker counts only if its cell at offset 0 is unlocked and belongs only to the current
        /// area.
        /// </summary>
        public int NumWalkers(bool localOnLongboard = false, int goalId = -1)
        {
            int numWalkers = 0;
            foreach (var path in Paths)
            {
                if (goalId >= 0 && path.GoalId != goalId)
                {
                    continue;
                }

                foreach (var w in path.Walkers)
                {
                    if (localOnLongboard)
                    {
                        var walkerPos = w.GetCell(0);
                        if (GetCell(walkerPos).isLockedByLongboard ||
                            !IsCellBelongsToCurrentAreaOnly(walkerPos))
                        {
                            continue;
                        }
                    }
                    numWalkers++;
                }
            }
            return numWalkers;
        }

        /// <summary>
        /// True if any cell that passes the filters is either end of a teleport.
        /// </summary>
        public bool HaveTeleport(bool localOnLongboard = false)
        {
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    var cell = cells[x, y];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (localOnLongboard && !IsCellBelongsToCurrentAreaOnly(x, y))
                    {
                        continue;
                    }
                    if (cells[x, y].teleportSource != InvalidCell || cells[x, y].teleportTarget != InvalidCell)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Highest blocker from Obstacle1 to Obstacle3, returned as its enum value minus 1. Finding
        /// Obstacle3 ends the scan of that column early.
        /// </summary>
        public int MaxObstacleLevel(bool localOnLongboard = false)
        {
            CellBlocker max = CellBlocker.None;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (localOnLongboard && !IsCellBelongsToCurrentAreaOnly(i, j))
                    {
                        continue;
                    }
                    if (cell.blocked >= CellBlocker.Obstacle1 && cell.blocked <= CellBlocker.Obstacle3 && cell.blocked > max)
                    {
                        max = cell.blocked;
                        if (max == CellBlocker.Obstacle3)
                        {
                            break;
                        }
                    }
                }
            }
            return (int)max - 1;
        }

        /// <summary>
        /// Returns 0 without chains, 1 when only single chains exist and 2 once a double chain is
        /// seen. The first chain found sets max; a later double chain raises it and ends the scan
        /// of that column.
        /// </summary>
        public int MaxChainLevel(bool localOnLongboard = false)
        {
            CellBlocker max = 0;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (localOnLongboard && !IsCellBelongsToCurrentAreaOnly(i, j))
                    {
                        continue;
                    }
                    if (cell.blocked == CellBlocker.Chain || cell.blocked == CellBlocker.DoubleChain)
                    {
                        if (max == 0)
                        {
                            max = cell.blocked;
                        }
                        else if (cell.blocked == CellBlocker.DoubleChain)
                        {
                            max = CellBlocker.DoubleChain;
                            break;
                        }
                    }
                }
            }
            if (max != 0)
            {
                return max != CellBlocker.Chain ? 2 : 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Highest armour value on the board; a value of 2 or more ends the scan of that column.
        /// </summary>
        public int MaxTilesLevel(bool localOnLongboard = false)
        {
            int max = 0;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (localOnLongboard && !IsCellBelongsToCurrentAreaOnly(i, j))
                    {
                        continue;
                    }
                    if (cell.armour > 0 && cell.armour > max)
                    {
                        max = cell.armour;
                        if (max >= 2)
                        {
                            break;
                        }
                    }
                }
            }
            return max;
        }

        /// <summary>
        /// Highest blocker from Galantine1 to Galantine3, returned as its enum value minus 9, or 0
        /// when there is none.
        /// </summary>
        public int MaxGalantineLevel(bool localOnLongboard = false)
        {
            CellBlocker max = 0;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    var cell = cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (localOnLongboard && !IsCellBelongsToCurrentAreaOnly(i, j))
                    {
                        continue;
                    }
                    if (cell.blocked >= CellBlocker.Galantine1 && cell.blocked <= CellBlocker.Galantine3 && cell.blocked > max)
                    {
                        max = cell.blocked;
                        if (max == CellBlocker.Galantine3)
                        {
                            break;
                        }
                    }
                }
            }
            if (max != 0)
            {
                return (int)max - 9;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same scheme for the egg blockers, minus 12. The longboard filters are applied only to
        /// cells that would raise the maximum.
        /// </summary>
        public int MaxRaspberryLevel(bool localOnLongboard = false)
        {
            CellBlocker max = 0;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    var cell = cells[i, j];
                    if (cell != null && cell.blocked >= CellBlocker.Galantine1Egg && cell.blocked <= CellBlocker.Galantine3Egg && cell.blocked > max)
                    {
                        if (localOnLongboard && cells[i, j].isLockedByLongboard)
                        {
                            continue;
                        }
                        if (localOnLongboard && !IsCellBelongsToCurrentAreaOnly(i, j))
                        {
                            continue;
                        }
                        max = cell.blocked;
                        if (max == CellBlocker.Galantine3Egg)
                        {
                            break;
                        }
                    }
                }
            }
            if (max != 0)
            {
                return (int)max - 12;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Highest TrashLevel among trash items, or 0 when there are none.
        /// </summary>
        public int MaxTrashLevel(bool localOnLongboard = false)
        {
            int max = 0;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    var cell = cells[i, j];
                    if (cell == null || cell.Item == null)
                    {
                        continue;
                    }
                    if (localOnLongboard && cell.isLockedByLongboard)
                    {
                        continue;
                    }
                    if (localOnLongboard && !IsCellBelongsToCurrentAreaOnly(i, j))
                    {
                        continue;
                    }
                    if (cell.Item.IsTrash && cell.Item.TrashLevel > max)
                    {
                        max = cell.Item.TrashLevel;
                    }
                }
            }
            return max;
        }

        /// <summary>
        /// Highest breakable wall level from Level1 to Level3, which relies on their enum order.
        /// When there is none, the value of Wall.None is returned as an int.
        /// </summary>
        public int MaxBreakableWallLevel()
        {
            Wall max = Wall.None;
            foreach (var wall in baffleWallsBoard.Enumerate())
            {
                if (wall < Wall.Level1 || wall > Wall.Level3)
                {
                    continue;
                }
                if (wall > max)
                {
                    max = wall;
                }
                if (max == Wall.Level3)
                {
                    break;
                }
            }
            return (int)max;
        }

        /// <summary>
        /// Stops at the first unbreakable wall found in the wall board.
        /// </summary>
        public bool HasUnbreakableWall()
        {
            foreach (var wall in baffleWallsBoard.Enumerate())
            {
                if (wall == Wall.Unbreakable)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Groups cornerstones into drop goals, stores each group's index in item.GoalId and
        /// returns the number of groups. Items are visited column by column, so the first
        /// cornerstone met defines goal 0, and its raw id becomes SpawningStoneCustomId.
        /// </summary>
        public int SetupDropGoalIds()
        {
            SpawningStoneCustomId = null;
            Dictionary<string, int> map = new Dictionary<string, int>();
            foreach (var item in EnumerateItems())
            {
                if (item.kind != ItemKind.ItemCornerstoneKind)
                {
                    continue;
                }

                // Skip variation of ID (legacy), keeping only client-side parts.
                var id = item.CustomDropId;
                // A decodable custom id is rebuilt from city and title only, so two ids that
                // differ only in the third part fall into one group. Ids that fail to decode are
                // used as they are, and a missing id becomes the empty key.
                if (id != null)
                {
                    City city;
                    string title, id2;
                    if (Item.DecodeCustomDropId(item.CustomDropId, out city, out title, out id2))
                    {
                        id = Item.EncodeCustomDropId(city, title);
                    }
                }
                else
                {
                    id = string.Empty;
                }

                // On a miss, TryGetValue sets GoalId to 0, and it is then replaced by the next
                // free index. Example: ids A, none, A give goals 0, 1, 0 and a return value of 2.
                if (!map.TryGetValue(id, out item.GoalId))
                {
                    item.GoalId = map.Count;
                    if (item.GoalId == 0)
                    {
                        SpawningStoneCustomId = item.CustomDropId;
                    }
                    map.Add(id, map.Count);
                }
            }
            return map.Count;
        }

        /// <summary>
        /// Matches the current level against a city and an index: a KB level matches on KbIndex,
        /// and in a bonus city a non-KB level matches on Index. Without levelIdentity, nothing
        /// matches.
        /// </summary>
        protected bool IsKB(City city, int kbIndex)
        {
            if (levelIdentity != null)
            {
                if (
                    levelIdentity.City == city &&
                    levelIdentity.IsKbLevel &&
                    levelIdentity.KbIndex == kbIndex)
                {
                    return true;
                }
                if (
                    levelIdentity.City == city &&
                    city.Meta().IsBonus &&
                    !levelIdentity.IsKbLevel &&
                    levelIdentity.Index == kbIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses how a walker path is drawn. Locked options win outright. Otherwise the colour is
        /// white, or the TrackColor of the last walker in the list, and the checks below set the
        /// exit image id, with a later match overriding an earlier one.
        /// </summary>
        protected PathRenderOptions GetPathRenderOptions(WalkerPath path)
        {
            if (path.LockedRenderOptions != null)
            {
                return path.LockedRenderOptions.Value;
            }

            PathRenderOptions options = default(PathRenderOptions);
            options.Color = Color4.White;
            if (path.Walkers != null)
            {
                foreach (var walker in path.Walkers)
                {
                    options.Color = walker.TrackColor;
                }
            }
            if (levelIdentity != null)
            {
                if (IsKB(City.GrandCanyon, 1))
                {
                    options.ExitImageId = 1;
                }
                if (IsKB(City.GrandCanyon, 5))
                {
                    options.ExitImageId = 2;
                }
                if (IsKB(City.PlanetPizza, 4))
                {
                    options.ExitImageId = 3;
                }
                if (IsKB(City.PlanetPizza, 1))
                {
                    options.ExitImageId = 4;
                }
                if (IsKB(City.AndysRoom, 4))
                {
                    options.ExitImageId = 5;
                }
                if (IsKB(City.BonniesRoom, 4))
                {
                    options.ExitImageId = 6;
                }
                if (IsKB(City.BonniesRoom, 6))
                {
                    options.ExitImageId = 7;
                }
                if (IsKB(City.AndysBackyard, 5))
                {
                    options.ExitImageId = 8;
                }
                // ExitImageId == 9 is not used.
                if (IsKB(City.SpaceStation, 4))
                {
                    options.ExitImageId = 10;
                }
                if (IsKB(City.SpaceStation, 5))
                {
                    // For this level the image depends on where the path ends: one id inside the
                    // first 9 columns and 11 rows, the same as DefaultWidth and DefaultHeight, and
                    // the other id outside them.
                    var last = path.Cells.Last();
                    // @see TrackGoalView`PositionTrailItem() for reference
                    if (last.X < 9 && last.Y < 11)
                    {
                        options.ExitImageId = 13;
                    }
                    else
                    {
                        options.ExitImageId = 12;
                    }
                }
            }
            
            return options;
        }

        /// <summary>
        /// Gives paths that share an exit image the same GoalId and returns the number of distinct
        /// images. Paths are ordered by the larger coordinate of their last cell, so goal ids
        /// follow that order while Paths keeps its own order. Example: ends at (2, 9), (8, 1) and
        /// (10, 3) with images 0, 0 and 4 give goals 0, 0 and 1.
        /// </summary>
        public int SetupWalkerGoalIds()
        {
            if (Paths.Count == 0)
            {
                return 0;
            }

            var sortedPaths = new List<WalkerPath>(Paths);
            sortedPaths.Sort((p1, p2) => p1.Cells.Last().MaxComponent() - p2.Cells.Last().MaxComponent());

            var map = new Dictionary<int, int>();
            foreach (var path in sortedPaths)
            {
                int key = GetPathRenderOptions(path).ExitImageId;
                if (!map.TryGetValue(key, out path.GoalId))
                {
                    path.GoalId = map.Count;
                    map.Add(key, map.Count);
                }
            }
            return map.Count;
        }
    }
}
