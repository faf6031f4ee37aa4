/*
 * Chooses the kinds of newly spawned marbles, searches the board's available moves for swaps, taps
 * and matches of a requested shape, and handles cell selection, longboard drawing areas, soup
 * drops, bonus placement and several board effects. RandomMarbleKind draws from the cached list
 * allowedItemsReweightedByHelper and builds it through ReweightAllowedItems when it is null. That
 * rebuild blends each allowed kind's weight toward targets set by HelperIntensity and by how
 * common each kind is on the board. The Find* searches walk FindAllMoves in the order it returns
 * them and run CheckMatchForTip on each swap to see what it would clear and spawn. Selection
 * changes go through BeforeSelectedCellChange and AfterSelectedCellChange, which drive the bonus
 * "Selected" and "Unselected" animations.
 */
namespace Match
{
    using Lime;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Yuzu;

    public partial class PlayBoard : Match.Board
    {
        /// <summary>
        /// In test mode the kind is uniform over allowedItems, or ItemMarble1 when that list is
        /// empty. Otherwise it is drawn from the weighted list, where a kind's chance is
        /// proportional to how many copies it has. ignoreMarbleKind is avoided by redrawing up to 8
        /// times, and only when its numeric value is non-negative. After 8 hits on the ignored kind
        /// the last draw is returned anyway. An empty weighted list returns ItemMarble1.
        /// </summary>
        private ItemKind RandomMarbleKind(ItemKind ignoreMarbleKind = ItemKind.None)
        {
            if (this.isTestMode)
            {
                if (this.allowedItems.Count != 0)
                {
                    return Toolbox.Random<ItemKind>(this.allowedItems);
                }
                return ItemKind.ItemMarble1;
            }
            ItemKind kind = ItemKind.ItemMarble1;
            // The weighted list is built lazily on first use. A null list means it has not been
            // built yet.
            if (this.allowedItemsReweightedByHelper == null)
            {
                this.IsHelperIntensityInvalidated = true;
                this.ReweightAllowedItems();
            }
            if (this.allowedItemsReweightedByHelper.Count > 0)
            {
                int i = 8;
                while (i > 0)
                {
                    // The index comes from Toolbox.LogicRng, so the result follows that
                    // generator's sequence rather than an unrelated random source.
                    kind = this.allowedItemsReweightedByHelper[Mathf.RandomInt(Toolbox.LogicRng, 0, this.allowedItemsReweightedByHelper.Count - 1)];
                    if (((int) ignoreMarbleKind >= 0) && (ignoreMarbleKind == kind))
                    {
                        i--;
                        continue;
                    }
                    break;
                }
            }
            return kind;
        }

        /// <summary>
        /// Starts each allowed kind at its count in allowedItems, so a kind listed twice starts at
        /// 2. When any marble is on the board, each allowed kind's weight w is pulled toward a
        /// target by |HelperIntensity|: w + (target - w) * |H|. A negative H uses target 1. A
        /// positive H uses ItemScore for the kind most common on the board, 5 for the second, and 1
        /// for the rest. Example: w = 1, second-most-common kind, H = 0.5 gives 1 + (5 - 1) * 0.5 =
        /// 3. Goal kinds are then raised to at least half the largest weight. Each weight becomes
        /// round(w * 10) list entries.
        /// </summary>
        private void ReweightAllowedItems()
        {
            Dictionary<ItemKind, float> newWeights = new Dictionary<ItemKind, float>();
            Dictionary<ItemKind, float> weights = new Dictionary<ItemKind, float>();
            Dictionary<ItemKind, int> amount = new Dictionary<ItemKind, int>();
            // Every enum value gets an entry, so the later indexing by board item kinds and
            // allowed kinds never misses a key.
            foreach (ItemKind val in (ItemKind[]) Enum.GetValues(typeof(ItemKind)))
            {
                newWeights[val] = 0f;
                weights[val] = 0f;
                amount[val] = 0;
            }
            this.allowedItems.ForEach(delegate (ItemKind i) {
                weights[i] += 1f;
            });
            this.allowedItems.ForEach(delegate (ItemKind i) {
                newWeights[i] += 1f;
            });
            // Counts every item kind on the board, including non-marbles. The marble-only filter
            // is applied in the sum below.
            for (int x = 0; x < base.width; x++)
            {
                for (int y = 0; y < base.height; y++)
                {
                    Cell cell = base.cells[x, y];
                    if ((cell != null) && (cell.Item != null))
                    {
                        amount[cell.Item.kind]++;
                    }
                }
            }
            if (amount.Sum<KeyValuePair<ItemKind, int>>(delegate (KeyValuePair<ItemKind, int> kv) {
                if (!Match.Item.GetIsMarble(kv.Key))
                {
                    return 0;
                }
                return kv.Value;
            }) > 0)
            {
                // All enum kinds are ranked by board count, highest first, so the top two can be
                // kinds that are not allowed. In that case no allowed kind receives the ItemScore
                // or 5 target. Ties keep no guaranteed order because List.Sort is not stable.
                List<ItemKind> riggedBoostedKinds = weights.Keys.ToList<ItemKind>();
                riggedBoostedKinds.Sort(delegate (ItemKind x, ItemKind y) {
                    return amount[y] - amount[x];
                });
                // The loop enumerates weights.Keys but writes only into newWeights, so the
                // enumerated dictionary is never changed during the loop.
                foreach (ItemKind kind in weights.Keys)
                {
                    int riggedValueWeight = 1;
                    int boostedValueWeight = kind == riggedBoostedKinds[0] ? ItemScore : (kind == riggedBoostedKinds[1] ? 5 : 1);
                    float intensityActual = weights[kind];
                    // Blending is skipped for kinds that are not allowed (weight 0) and while
                    // comboCounter exceeds DirectorDisableIfCombosLongerThan. In both cases the
                    // plain allowed count is kept.
                    if ((intensityActual > 0f) && (this.comboCounter <= The.Config.DirectorDisableIfCombosLongerThan))
                    {
                        if (this.HelperIntensity < 0f)
                        {
                            // Example for a kind listed twice: w = 2, H = -0.5 gives 2 + (1 - 2) *
                            // 0.5 = 1.5, which pulls it toward an even weight of 1.
                            intensityActual += (riggedValueWeight - intensityActual) * Math.Abs(this.HelperIntensity);
                        }
                        else if (this.HelperIntensity > 0f)
                        {
                            intensityActual += (boostedValueWeight - intensityActual) * this.HelperIntensity;
                        }
                    }
                    newWeights[kind] = intensityActual;
                }
            }
            // The enum contributes every key, so Max always has values to work on. Kinds that are
            // not allowed stay at 0.
            float maxWeight = newWeights.Values.Max();
            foreach (ItemKind kind in this.goalItemKinds)
            {
                if (weights[kind] > 0f)
                {
                    // Example: a largest weight of 3 lifts an allowed goal kind with weight 1 to
                    // 1.5, which later becomes 15 list entries. Goal kinds that are not allowed
                    // are left at 0.
                    newWeights[kind] = Mathf.Max(newWeights[kind], maxWeight * 0.5f);
                }
            }
            this.allowedItemsReweightedByHelper = new List<ItemKind>();
            foreach (ItemKind itemKind in newWeights.Keys)
            {
                // Weights are scaled by 10 and rounded, so a weight below 0.05 produces no entries
                // and that kind can never be drawn.
                for (int j = 0; j < (newWeights[itemKind] * 10f).Round(); j++)
                {
                    this.allowedItemsReweightedByHelper.Add(itemKind);
                }
            }
        }

        /// <summary>
        /// Scans with x outer and y inner and acts on the first cornerstone it finds. That
        /// cornerstone is killed, stoneSpawnCounter is reset to StoneSpawnInterval, and the method
        /// returns. If the board has no cornerstone, the first MatchAround is hit instead and a
        /// positive SpawnMoreStones is decreased by one.
        /// </summary>
        public void DropCornerstoneOrDecWallStage()
        {
            DamageReason reason = new DamageReason("DropCornerstoneOrDecWallStage", null);
            for (int x = 0; x < base.width; x++)
            {
                for (int y = 0; y < base.height; y++)
                {
                    Cell cell = base.cells[x, y];
                    if ((cell != null) && ((cell.Item != null) && (cell.Item.kind == ItemKind.ItemCornerstoneKind)))
                    {
                        // On an ice cell the blocker is cleared first, so the cell reaches Die
                        // with no blocker set.
                        if (cell.IsIce)
                        {
                            cell.blocked = CellBlocker.None;
                        }
                        this.Die(cell, reason, BreakType.Default, null, null);
                        this.stoneSpawnCounter = this.StoneSpawnInterval;
                        return;
                    }
                }
            }
            base.MatchArounds.First<MatchAround>()?.Hit(this, reason, false);
            if (base.SpawnMoreStones > 0)
            {
                base.SpawnMoreStones--;
            }
        }

        /// <summary>
        /// Sets the selection directly, without the before/after hooks, so no sound plays and no
        /// bonus animation changes.
        /// </summary>
        public void SelectCell(IntVector2 cell)
        {
            this.selectedCell = cell;
        }

        /// <summary>
        /// mouseHold is cleared along with the selection. The after-hook runs once selectedCell is
        /// already InvalidCell, so here it does nothing and only the "Unselected" animation from
        /// the before-hook takes effect.
        /// </summary>
        public void ResetSelectedCell()
        {
            this.mouseHold = false;
            this.BeforeSelectedCellChange();
            this.selectedCell = LogicBoard.InvalidCell;
            this.AfterSelectedCellChange();
        }

        /// <summary>
        /// Must run while selectedCell still holds the old cell. A bonus widget is switched to
        /// "Unselected" only if its current animation is "Selected", so repeated calls do not
        /// restart the animation.
        /// </summary>
        private void BeforeSelectedCellChange()
        {
            if (this.selectedCell != LogicBoard.InvalidCell)
            {
                Cell cell = base.GetCell(this.selectedCell);
                if (cell != null)
                {
                    Item item = cell.Item;
                    if ((item != null) && ((item.bonusWidget != null) && (item.bonusWidget.CurrentAnimation == "Selected")))
                    {
                        item.bonusWidget.RunAnimation("Unselected", null);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the select sound for any item in the newly selected cell. The "Selected" animation
        /// runs only for an AreaBomb that has a bonus widget.
        /// </summary>
        private void AfterSelectedCellChange()
        {
            if (this.selectedCell != LogicBoard.InvalidCell)
            {
                Cell cell = base.GetCell(this.selectedCell);
                if (cell.Item != null)
                {
                    The.SoundManager.PlaySound("MarbleSelect", null, 0f, 50, 1f, 0.5f, 1f, false);
                    if ((cell.Item.bonusWidget != null) && (cell.Item.kind == ItemKind.AreaBomb))
                    {
                        cell.Item.bonusWidget.RunAnimation("Selected", null);
                    }
                }
            }
        }

        /// <summary>
        /// Sets fall, die, line-break, swap and bob timings to small fixed values. Nothing in this
        /// code restores the previous values.
        /// </summary>
        public void ConfigFast()
        {
            this.ItemFallSpeed = 20f;
            this.ItemFallAcceleration = 15f;
            this.ItemFallMaxSpeed = 50f;
            this.DieTime = 0.05f;
            this.TurnLimitDieTime = 0.1f;
            this.LineBreakSpeed = 0.08f;
            base.SwapTime = 0.01f;
            base.BobEffectTime = 0.01f;
        }

        public bool IsScoreVisible
        {
            get
            {
                return base.scoreContainer.Visible;
            }
            set
            {
                base.scoreContainer.Visible = value;
            }
        }

        /// <summary>
        /// c1 and c2 must both hold items. ItemsAre accepts the pair in either order, so Kite with
        /// FlashBomb returns LightningKitePriority. Checks run in order: lightning pairs first,
        /// then kite, area bomb and line pairs, and the first match wins. Any pair not listed, such
        /// as two plain marbles, returns -1.
        /// </summary>
        private int GetComboPriority(Cell c1, Cell c2)
        {
            bool ItemsAre(ItemKind kind1, ItemKind kind2)
            {
                return (c1.Item.kind == kind1 && c2.Item.kind == kind2) || (c1.Item.kind == kind2 && c2.Item.kind == kind1);
            }
            if (ItemsAre(ItemKind.ItemFlashBombKind, ItemKind.ItemFlashBombKind))
            {
                return The.Config.LightningLightningPriority;
            }
            if (ItemsAre(ItemKind.ItemFlashBombKind, ItemKind.AreaBomb))
            {
                return The.Config.LightningBombPriority;
            }
            if (ItemsAre(ItemKind.ItemFlashBombKind, ItemKind.HorizontalBomb) || ItemsAre(ItemKind.ItemFlashBombKind, ItemKind.VerticalBomb))
            {
                return The.Config.LightningLinePriority;
            }
            if (ItemsAre(ItemKind.ItemFlashBombKind, ItemKind.Kite))
            {
                return The.Config.LightningKitePriority;
            }
            if (ItemsAre(ItemKind.Kite, ItemKind.Kite))
            {
                return The.Config.KiteKitePriority;
            }
            if (ItemsAre(ItemKind.Kite, ItemKind.AreaBomb))
            {
                return The.Config.KiteBombPriority;
            }
            if (ItemsAre(ItemKind.Kite, ItemKind.HorizontalBomb) || ItemsAre(ItemKind.Kite, ItemKind.VerticalBomb))
            {
                return The.Config.KiteLinePriority;
            }
            if (ItemsAre(ItemKind.AreaBomb, ItemKind.AreaBomb))
            {
                return The.Config.BombBombPriority;
            }
            if (ItemsAre(ItemKind.AreaBomb, ItemKind.HorizontalBomb) || ItemsAre(ItemKind.AreaBomb, ItemKind.VerticalBomb))
            {
                return The.Config.BombLinePriority;
            }
            // Horizontal and vertical line bombs count as one group, so any two-line combination
            // shares LineLinePriority.
            if (ItemsAre(ItemKind.HorizontalBomb, ItemKind.HorizontalBomb) || ItemsAre(ItemKind.VerticalBomb, ItemKind.VerticalBomb) || ItemsAre(ItemKind.HorizontalBomb, ItemKind.VerticalBomb))
            {
                return The.Config.LineLinePriority;
            }
            return -1;
        }

        public bool FindSwipeToActivateBonus(params ItemKind[] bonusTypes)
        {
            IntVector2[] swapCells;
            PlayBoard.FoundMove foundMove;
            return this.FindSwipeToActivateBonus(out swapCells, out foundMove, 0, bonusTypes);
        }

        /// <summary>
        /// The second cell is right of leftTop for a HorizontalSwap and below it for any other
        /// type, DoubleTap included. A move qualifies when either cell's item kind is in
        /// bonusTypes. skipBonuses passes over that many qualifying moves first, so 1 returns the
        /// second one. An empty bonusTypes never matches. On failure swapCells is null and
        /// foundMove is default.
        /// </summary>
        public bool FindSwipeToActivateBonus(out IntVector2[] swapCells, out PlayBoard.FoundMove foundMove, int skipBonuses, params ItemKind[] bonusTypes)
        {
            swapCells = null;
            foundMove = new PlayBoard.FoundMove();
            foreach (PlayBoard.FoundMove move in this.FindAllMoves())
            {
                IntVector2 pos1 = move.leftTop;
                IntVector2 pos2 = (move.type == MoveType.HorizontalSwap) ? (move.leftTop + IntVector2.Right) : (move.leftTop + IntVector2.Down);
                Item item1 = base.GetCellSafe(pos1)?.Item;
                Item item2 = base.GetCellSafe(pos2)?.Item;
                if ((item1 != null) && (item2 != null) && (bonusTypes.Contains<ItemKind>(item1.kind) || bonusTypes.Contains<ItemKind>(item2.kind)))
                {
                    if (skipBonuses > 0)
                    {
                        skipBonuses--;
                        continue;
                    }
                    swapCells = new IntVector2[] { pos1, pos2 };
                    foundMove = move;
                    return true;
                }
            }
            return false;
        }

        public bool FindDoubleTapToActivateBonus(params ItemKind[] bonusTypes)
        {
            IntVector2 cell = IntVector2.Zero;
            return this.FindDoubleTapToActivateBonus(out cell, 0, bonusTypes);
        }

        /// <summary>
        /// Looks at every item on the board, not at found moves. tapCell is written for each
        /// matching item, skipped ones included, so on a false return it holds the last matching
        /// coordinate seen, or the default if none matched.
        /// </summary>
        public bool FindDoubleTapToActivateBonus(out IntVector2 tapCell, int skip, params ItemKind[] bonusTypes)
        {
            tapCell = new IntVector2();
            foreach (Item item in base.EnumerateItems())
            {
                if (bonusTypes.Contains<ItemKind>(item.kind))
                {
                    tapCell = item.cell.Coordinate;
                    if (skip > 0)
                    {
                        skip--;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool FindMatch3(ScrollDirection direction, ItemKind? kind = null)
        {
            List<IntVector2> matchCells = new List<IntVector2>();
            List<IntVector2> swapCells = new List<IntVector2>();
            PlayBoard.FoundMove foundMove = new PlayBoard.FoundMove();
            return this.FindMatch3(direction, out matchCells, out swapCells, out foundMove, kind);
        }

        /// <summary>
        /// Accepts the first swap whose CheckMatchForTip result clears exactly three items and
        /// spawns no bonus. When kind is given, it must equal the kind of the item HashSet.First
        /// returns. matchCells holds the matched coordinates plus both swap cells, each added once.
        /// The lists are cleared for every tried move, so a false return leaves them empty.
        /// </summary>
        public bool FindMatch3(ScrollDirection direction, out List<IntVector2> matchCells, out List<IntVector2> swapCells, out PlayBoard.FoundMove foundMove, ItemKind? kind = null)
        {
            matchCells = new List<IntVector2>();
            swapCells = new List<IntVector2>();
            foundMove = new PlayBoard.FoundMove();
            foreach (PlayBoard.FoundMove move in this.FindAllMoves())
            {
                if (move.type != MoveType.DoubleTap)
                {
                    bool horizontal = move.type == MoveType.HorizontalSwap;
                    // Traced through: Vertical accepts only horizontal swaps, Horizontal accepts
                    // only vertical swaps, and any other direction accepts both.
                    if (((direction != ScrollDirection.Vertical) || horizontal) && !((direction == ScrollDirection.Horizontal) && horizontal))
                    {
                        HashSet<Item> result = new HashSet<Item>();
                        matchCells.Clear();
                        swapCells.Clear();
                        PlayBoard.BonusSpawnResult bonusSpawnResult = new PlayBoard.BonusSpawnResult();
                        Dictionary<MatchRec, List<Item>> itemsThatLinkedTile = new Dictionary<MatchRec, List<Item>>();
                        this.CheckMatchForTip(move.leftTop, horizontal, result, bonusSpawnResult, itemsThatLinkedTile, null);
                        if ((((!bonusSpawnResult.IsKiteSpawned && !bonusSpawnResult.IsLightningSpawned) && (!bonusSpawnResult.IsAreaBombSpawned && !bonusSpawnResult.IsLineSpawned)) && (result.Count == 3)) && ((kind == null) || (kind.Value == result.First<Item>().kind)))
                        {
                            foundMove = move;
                            matchCells.AddRange(result.Select<Item, IntVector2>(item => item.cell.Coordinate));
                            swapCells.Add(move.leftTop);
                            if (!matchCells.Contains(move.leftTop))
                            {
                                matchCells.Add(move.leftTop);
                            }
                            IntVector2 second = horizontal ? (move.leftTop + IntVector2.Right) : (move.leftTop + IntVector2.Down);
                            swapCells.Add(second);
                            if (!matchCells.Contains(second))
                            {
                                matchCells.Add(second);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool FindMatchToMakeBonus(ItemKind kind)
        {
            List<IntVector2> matchCells = new List<IntVector2>();
            List<IntVector2> swapCells = new List<IntVector2>();
            PlayBoard.FoundMove foundMove = new PlayBoard.FoundMove();
            return this.FindMatchToMakeBonus(kind, out matchCells, out swapCells, out foundMove, 0);
        }

        /// <summary>
        /// Returns a swap whose CheckMatchForTip result spawns the requested bonus and links
        /// exactly one MatchRec. skipMatches passes over that many of these first. The output lists
        /// are filled before the skip check, and each later swap clears them again.
        /// </summary>
        public bool FindMatchToMakeBonus(ItemKind kind, out List<IntVector2> matchCells, out List<IntVector2> swapCells, out PlayBoard.FoundMove foundMove, int skipMatches = 0)
        {
            matchCells = new List<IntVector2>();
            swapCells = new List<IntVector2>();
            foundMove = new PlayBoard.FoundMove();
            foreach (PlayBoard.FoundMove move in this.FindAllMoves())
            {
                if (move.type != MoveType.DoubleTap)
                {
                    bool horizontal = move.type == MoveType.HorizontalSwap;
                    HashSet<Item> result = new HashSet<Item>();
                    matchCells.Clear();
                    swapCells.Clear();
                    PlayBoard.BonusSpawnResult bonusSpawnResult = new PlayBoard.BonusSpawnResult();
                    Dictionary<MatchRec, List<Item>> itemsThatLinkedTile = new Dictionary<MatchRec, List<Item>>();
                    this.CheckMatchForTip(move.leftTop, horizontal, result, bonusSpawnResult, itemsThatLinkedTile, null);
                    // Continues unless the move spawns the requested kind. HorizontalBomb needs a
                    // line spawn from a horizontal swap, and VerticalBomb needs one from a
                    // vertical swap. For any kind other than these five, every clause holds, so
                    // every move is skipped and the method returns false.
                    if (((kind != ItemKind.Kite) || !bonusSpawnResult.IsKiteSpawned) && (((kind != ItemKind.ItemFlashBombKind) || !bonusSpawnResult.IsLightningSpawned) && (((kind != ItemKind.AreaBomb) || !bonusSpawnResult.IsAreaBombSpawned) && (((kind != ItemKind.HorizontalBomb) || !bonusSpawnResult.IsLineSpawned) || !horizontal)) && ((kind != ItemKind.VerticalBomb) || !bonusSpawnResult.IsLineSpawned || horizontal)))
                    {
                        continue;
                    }
                    if (itemsThatLinkedTile.Keys.Count == 1)
                    {
                        foundMove = move;
                        matchCells.AddRange(result.Select<Item, IntVector2>(item => item.cell.Coordinate));
                        swapCells.Add(move.leftTop);
                        if (!matchCells.Contains(move.leftTop))
                        {
                            matchCells.Add(move.leftTop);
                        }
                        IntVector2 second = horizontal ? (move.leftTop + IntVector2.Right) : (move.leftTop + IntVector2.Down);
                        swapCells.Add(second);
                        if (!matchCells.Contains(second))
                        {
                            matchCells.Add(second);
                        }
                        if (skipMatches > 0)
                        {
                            skipMatches--;
                            continue;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries every ordered pair of lightning cells and returns the first pair for which CanSwap
        /// accepts the coordinate difference as a direction. CanSwap therefore decides which pairs
        /// count. The result is null, not an empty list, when no pair passes.
        /// </summary>
        public List<IntVector2> FindTwoAdjacentLightnings()
        {
            Cell[] lightnings = (from c in this.EnumerateCells()
                where (c.Item != null) && (c.Item.kind == ItemKind.ItemFlashBombKind)
                select c).ToArray<Cell>();
            foreach (Cell lightning1 in lightnings)
            {
                foreach (Cell lightning2 in lightnings)
                {
                    if (!ReferenceEquals(lightning2, lightning1) && this.CanSwap(lightning1.Coordinate, lightning2.Coordinate - lightning1.Coordinate))
                    {
                        return new List<IntVector2> { lightning1.Coordinate, lightning2.Coordinate };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves are searched again, and spawns and the board centre are refreshed, only after the
        /// base has switched to the next area, so all three see the new area.
        /// </summary>
        public override void StartNextLongboardArea()
        {
            base.StartNextLongboardArea();
            this.movesFinder.FindAllMoves();
            this.InitSpawns();
            this.UpdateBoardCenter();
        }

        /// <summary>
        /// min == max serves as the "not computed" marker for the cached longboard bounds. A
        /// mismatch keeps the cache, and equality triggers CalcBoardMaxMins. The rectangle's far
        /// corner is max + One, so the max cell is included.
        /// </summary>
        public override IntRectangle GetDrawingArea()
        {
            if (base.IsLongboard && !base.IsStartTransitionAnimation)
            {
                if (base.CurrentLongboardAreaIndex < 0)
                {
                    return base.GetDrawingArea();
                }
                if (base.minValidActiveAreaCellForLongBoard == base.maxValidActiveAreaCellForLongBoard)
                {
                    base.CalcBoardMaxMins(out base.minValidActiveAreaCellForLongBoard, out base.maxValidActiveAreaCellForLongBoard);
                }
                return new IntRectangle(base.minValidActiveAreaCellForLongBoard, base.maxValidActiveAreaCellForLongBoard + IntVector2.One);
            }
            // Making min equal to max outside the longboard path clears the cache, so the next
            // longboard call recomputes the bounds.
            base.minValidActiveAreaCellForLongBoard = base.maxValidActiveAreaCellForLongBoard;
            return base.GetDrawingArea();
        }

        /// <summary>
        /// A cell is eligible only if it holds a normal, non-resource, not-yet-flagged item, is
        /// idle, has no pending damage, no falling lock and no longboard lock. The result is a
        /// random cell among those with the lowest value in the kite priority map, or null when no
        /// cell is eligible.
        /// </summary>
        public Cell FindCellToSpawnSoupDrop()
        {
            int[,] kitePriorities = this.GetKitePrioritiesMap();
            Dictionary<Cell, int> priorities = new Dictionary<Cell, int>();
            for (int x = 0; x < base.width; x++)
            {
                for (int y = 0; y < base.height; y++)
                {
                    Cell cell = base.cells[x, y];
                    if ((((cell != null) && (cell.Item != null)) && ((cell.Item.IsNotResourceMarble && !cell.Item.montpensier) && (!cell.DamagePending && (cell.lockedFromFallingTimer <= 0f)))) && (!cell.isLockedByLongboard && (cell.state == CellState.Idle)) && (cell.Item.modifier == ModType.Normal))
                    {
                        priorities[cell] = kitePriorities[x, y];
                    }
                }
            }
            if (priorities.Count > 0)
            {
                int lowestPriority = priorities.Values.Min();
                List<Cell> cellsWithLowestPriority = (from kv in priorities
                    where kv.Value == lowestPriority
                    select kv.Key).ToList<Cell>();
                if (cellsWithLowestPriority.Count > 0)
                {
                    return Toolbox.GetRandom<Cell>(cellsWithLowestPriority, null);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the montpensier flag and returns true, or returns false for a null cell, an empty
        /// cell, a resource marble, a MysteryBag item or an item already flagged. Unlike
        /// FindCellToSpawnSoupDrop, it accepts other non-normal modifiers.
        /// </summary>
        public bool SpawnSoupDrop(Cell cell)
        {
            if (((cell != null) && (cell.Item != null)) && ((cell.Item.IsNotResourceMarble && !cell.Item.montpensier) && (cell.Item.modifier != ModType.MysteryBag)))
            {
                cell.Item.montpensier = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Goal kinds raise their weight floor only when ReweightAllowedItems next runs.
        /// </summary>
        public void RegisterGoalItemKind(ItemKind itemKind)
        {
            this.goalItemKinds.Add(itemKind);
        }

        /// <summary>
        /// Skipped entirely in bot frame-skip mode or when nothing is subscribed.
        /// </summary>
        private void FireBoardAnimation(string ani, float delay = 0f, bool force = false)
        {
            if (!Match.Testing.Bot.FrameSkipMode && (this.OnFireBoardAnimation != null))
            {
                this.OnFireBoardAnimation(ani, delay, force);
            }
        }

        /// <summary>
        /// Places a new item of kind bonus, unless the cell already holds that kind. In that case
        /// the bonus is replaced by a randomly generated item, so calling twice with the same kind
        /// toggles it off.
        /// </summary>
        public void SetBonus(Cell cell, ItemKind bonus)
        {
            if ((cell.Item == null) || (cell.Item.kind != bonus))
            {
                base.UnAnimateItem(cell.Item);
                cell.Item = new Item { kind = bonus };
            }
            else
            {
                cell.Item = this.GenerateRandomItem(true, ItemKind.None, true);
            }
        }

        /// <summary>
        /// Does nothing when the cell already holds kind. An existing item keeps its object and
        /// only its kind changes. A marble is first counted in MatchedMarbles, indexed by its enum
        /// value when that fits the array, and reported through CollectedResource. An empty cell
        /// gets a fresh item.
        /// </summary>
        public void ReplaceItemKind(Cell cell, ItemKind kind)
        {
            if ((cell.Item == null) || (cell.Item.kind != kind))
            {
                if (cell.Item != null)
                {
                    base.UnAnimateItem(cell.Item);
                    if (cell.Item.IsMarble && (((int) (cell.Item.kind - 0)) < this.MatchedMarbles.Length))
                    {
                        this.MatchedMarbles[(int) (cell.Item.kind - 0)]++;
                        if (this.CollectedResource != null)
                        {
                            this.CollectedResource(cell.Item, null, true);
                        }
                    }
                    cell.Item.kind = kind;
                }
                else
                {
                    cell.Item = new Item { kind = kind };
                }
            }
        }

        /// <summary>
        /// A base frame without an "Idle" animation is wrapped in a clone of the CommonWalkerAni
        /// template. The clone's Container children are replaced by the frame, and the wrapper
        /// takes the id so lookups by id find it. A frame that can run "Idle" is returned
        /// unchanged.
        /// </summary>
        protected override Widget CreateWalkerGfx(string id)
        {
            Widget frame = base.CreateWalkerGfx(id);
            if (!frame.TryRunAnimation("Idle", null, 0.0))
            {
                Widget walkerFrame = this.BoardAnimsFrame["CommonWalkerAni"].Clone<Widget>();
                walkerFrame.Id = id;
                Node frameContainer = walkerFrame["Container"];
                frameContainer.Nodes.Clear();
                frameContainer.AddNode(frame);
                frame.CenterOnParent();
                walkerFrame.RunAnimation("Idle", null);
                return walkerFrame;
            }
            return frame;
        }

        /// <summary>
        /// The cell must hold an item. The returned widget is read from the item after AnimateItem
        /// has run.
        /// </summary>
        public Widget HideMarbleWithAnimation(IntVector2 cellPosition)
        {
            Cell cell = base.GetCell(cellPosition);
            base.AnimateItem(cell.Item, Board.GetMarbleAnimationWidget(cell.Item.kind), "Match", BoardLayer.AnimatedItems);
            return cell.Item.widget;
        }

        /// <summary>
        /// The CallbacksInitialized flag makes the callbacks assigned only once. Horizontal-list
        /// entries break walls with true and vertical-list entries with false.
        /// </summary>
        private void InitializeBaffleWalls()
        {
            if (!base.baffleWallsBoard.CallbacksInitialized)
            {
                base.baffleWallsBoard.horizontalBreakList.ExecuteCallback = delegate (IntVector2 pos) {
                    this.BreakWall(pos.X, pos.Y, true);
                };
                base.baffleWallsBoard.verticalBreakList.ExecuteCallback = delegate (IntVector2 pos) {
                    this.BreakWall(pos.X, pos.Y, false);
                };
                base.baffleWallsBoard.CallbacksInitialized = true;
            }
        }

        /// <summary>
        /// Locks every existing cell and then clears the selection, which also releases mouseHold.
        /// </summary>
        public void LockCellsForLongboardTransition()
        {
            for (int x = 0; x < base.width; x++)
            {
                for (int y = 0; y < base.height; y++)
                {
                    if (base.cells[x, y] != null)
                    {
                        base.cells[x, y].isLockedByLongboard = true;
                    }
                }
            }
            this.ResetSelectedCell();
        }

        /// <summary>
        /// The widget is created once, hidden, and gets "Start" only when it goes from hidden to
        /// visible, so calling every update does not restart it. A cell inside a MatchAround is
        /// highlighted over that structure's whole size, and other cells over one cell. An invalid
        /// position is reset to InvalidCell and hides the widget.
        /// </summary>
        private void UpdateFinalPowerUpHighlight()
        {
            if (base.IsValidCell(this.FinalPowerUpHighlightPos))
            {
                if (this.finalPowerUpHighlightWidget == null)
                {
                    this.finalPowerUpHighlightWidget = base.CreateEffect("CellHighlight", BoardLayer.FinalPowerUpHighlight);
                    this.finalPowerUpHighlightWidget.Visible = false;
                }
                if (!this.finalPowerUpHighlightWidget.Visible)
                {
                    this.finalPowerUpHighlightWidget.Visible = true;
                    this.finalPowerUpHighlightWidget.RunAnimation("Start", null);
                }
                Cell cell = base.GetCell(this.FinalPowerUpHighlightPos);
                MatchAround matchAround = cell.IsMatchAround ? base.GetMatchAround(cell.X, cell.Y) : null;
                if (matchAround != null)
                {
                    this.finalPowerUpHighlightWidget.Position = matchAround.CalcCenter(this);
                    this.finalPowerUpHighlightWidget.Size = base.CellSize * (Vector2)matchAround.CalcSize();
                }
                else
                {
                    this.finalPowerUpHighlightWidget.Position = base.CellCenter(this.FinalPowerUpHighlightPos);
                    this.finalPowerUpHighlightWidget.Size = base.CellSize;
                }
            }
            else
            {
                this.FinalPowerUpHighlightPos = LogicBoard.InvalidCell;
                if (this.finalPowerUpHighlightWidget != null)
                {
                    this.finalPowerUpHighlightWidget.Visible = false;
                }
            }
        }

        /// <summary>
        /// The container is created on first use. Widgets are reused from the end of
        /// gravityFXWidgetsCache, and a new one is cloned from the Gravity_FX template only when
        /// the cache is empty. Each widget is rotated to its cell's fall direction minus 90
        /// degrees, and the Wind node plays a random marker when it has more than one.
        /// </summary>
        private void StartGravityFX(int x, int y)
        {
            Widget fx;
            bool isNewFx = false;
            if (this.gravityFXWidgetsContainer == null)
            {
                this.gravityFXWidgetsContainer = new Lime.Frame
                {
                    Layer = 56,
                    Pivot = Vector2.Zero
                };
                widgets.AddNode(this.gravityFXWidgetsContainer);
            }
            if (this.gravityFXWidgetsCache.Count > 0)
            {
                fx = this.gravityFXWidgetsCache[this.gravityFXWidgetsCache.Count - 1];
                this.gravityFXWidgetsCache.RemoveAt(this.gravityFXWidgetsCache.Count - 1);
            }
            else
            {
                if (this.gravityFXWidgetTemplate == null)
                {
                    this.gravityFXWidgetTemplate = BoardAnimsFrame["Gravity_FX"];
                }
                fx = this.gravityFXWidgetTemplate.Clone<Widget>();
                isNewFx = true;
            }
            this.gravityFXWidgetsContainer.PushNode(fx);
            fx.Position = CellCenter(x, y);
            fx.Rotation = GetCell(x, y).FallDirection.ToAngleDeg() - 90;
            Node windWidgets = fx.TryFindNode("Wind");
            if (windWidgets.Markers.Count > 1)
            {
                windWidgets.RunAnimation(Toolbox.Random<Marker>(windWidgets.Markers).Id);
            }
            fx.RunAnimation("Start");
            // Only fresh clones get the stop handler. A reused widget is the same object and
            // already carries it, so attaching it again would return that widget to the cache
            // twice.
            if (isNewFx)
            {
                fx.AnimationStopped += () =>
                {
                    Toolbox.DeleteAllParticles(fx);
                    fx.Unlink();
                    this.gravityFXWidgetsCache.Add(fx);
                };
            }
        }

        private static string[] fallAnimations = { "Fall", "FlyCancel", "Drop", "SoftDrop" };
        
        private static DamageReason comboRemoval = new DamageReason("ComboRemoval", null);

        /// <summary>
        /// leftTop is the first swap cell. Callers take the second cell to its right for
        /// HorizontalSwap and below it otherwise.
        /// </summary>
        public struct FoundMove
        {
            public IntVector2 leftTop;
            public PlayBoard.MoveType type;
            public int priority;
            public FoundMove(IntVector2 leftTop, PlayBoard.MoveType type, int priority)
            {
                this.leftTop = leftTop;
                this.type = type;
                this.priority = priority;
            }

            public bool Horizontal
            {
                get
                {
                    return (this.type == PlayBoard.MoveType.HorizontalSwap);
                }
            }

            public bool Vertical
            {
                get
                {
                    return (this.type == PlayBoard.MoveType.VerticalSwap);
                }
            }
        }

        public partial class MovesFinder
        {
            private PlayBoard board;
            private int tipCheckCounter;

            /// <summary>
            /// tipCheckCounter is -1 after construction and Reset, and 0 after Start. Both Start
            /// and Reset empty FoundMoves.
            /// </summary>
            public MovesFinder(PlayBoard board)
            {
                this.tipCheckCounter = -1;
                this.FoundMoves = new List<PlayBoard.FoundMove>();
                this.board = board;
            }

            public List<PlayBoard.FoundMove> FoundMoves { get; private set; }

            public void Start()
            {
                this.tipCheckCounter = 0;
                this.FoundMoves.Clear();
            }

            public void Reset()
            {
                this.tipCheckCounter = -1;
                this.FoundMoves.Clear();
            }
        }

        /// <summary>
        /// Temporarily turns every randomKind item into replacementKind and asks the match
        /// processor for matches. It reports true when any reported rectangle, corners included,
        /// covers a replaced cell. Only the recorded cells are turned back, so the board ends as it
        /// started. Example: an A between two Bs in a row makes a match when A is replaced with B.
        /// </summary>
        private bool ReplacingKindMakesMatch(ItemKind randomKind, ItemKind replacementKind)
        {
            HashSet<IntVector2> replacedCells = new HashSet<IntVector2>();
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    Cell cl = cells[x, y];
                    if (cl != null && cl.Item != null && cl.Item.kind == randomKind)
                    {
                        replacedCells.Add(new IntVector2(x, y));
                        cl.Item.kind = replacementKind;
                    }
                }

            bool haveMatch = false;
            matchProcessor.FindMatches(delegate (IntVector2 lt, IntVector2 rb)
            {
                for (int x = lt.X; x <= rb.X; x++)
                    for (int y = lt.Y; y <= rb.Y; y++)
                    {
                        IntVector2 p = new IntVector2(x, y);
                        if (replacedCells.Contains(p))
                        {
                            haveMatch = true;
                        }
                    }
            }, true);

            foreach (IntVector2 p in replacedCells)
                GetCell(p).Item.kind = randomKind;

            return haveMatch;
        }

        /// <summary>
        /// Waits DieTime, then tries the four neighbours. Each one breaks only if IsGalantineSafe
        /// allows it and, when info is given, it is not among the mystery boxes that info reports
        /// as opened.
        /// </summary>
        private IEnumerator<object> DelayedBreakGalantineTask(IntVector2 position, DamageReason damageReason, MatchInfo info)
        {
            yield return DieTime;
            BreakNearbyIfSafe(position + IntVector2.Right);
            BreakNearbyIfSafe(position + IntVector2.Left);
            BreakNearbyIfSafe(position + IntVector2.Up);
            BreakNearbyIfSafe(position + IntVector2.Down);

            void BreakNearbyIfSafe(IntVector2 pos)
            {
                if (IsGalantineSafe(pos) && !(info != null && Toolbox.SafeContains(info.OpenedMysteryBoxes, pos)))
                    BreakNearby(pos.X, pos.Y, damageReason, false, true, false);
            }
        }

        /// <summary>
        /// Runs for at least FlashAndFlashEffectTime and continues while any affected cell still
        /// spirals with an item. Each timer grows by dt * spiralDyingSpeed, capped at 1.
        /// </summary>
        private IEnumerator<object> FlashAndFlashTask(List<Cell> affectedCells, Vector2 effectCenter)
        {
            var spiralFinishDamageReason = new DamageReason("Flash+Flash", null);
            float elapsed = 0;
            while (elapsed < FlashAndFlashEffectTime || affectedCells.Any(c => c.state == CellState.DyingSpiral && c.Item != null))
            {
                float dt = Task.Current.Delta;
                elapsed += dt;
                foreach (var c in affectedCells)
                {
                    if (c.state != CellState.DyingSpiral || c.Item == null)
                        continue;
                    // The item turns once around the effect center while its distance shrinks to zero.
                    c.timer = Mathf.Min(1, c.timer + dt * c.spiralDyingSpeed);
                    var offset = CellCenter(c.Coordinate) - effectCenter;
                    float angle = c.timer * 2 * Mathf.Pi;
                    float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
                    // The offset is rotated by angle and scaled by 1 - timer. Example: offset (2,
                    // 0) at timer 0.5 gives angle pi and the position centre + (-1, 0), halfway in
                    // on the opposite side.
                    c.Item.position = effectCenter + new Vector2(offset.X * cos - offset.Y * sin, offset.X * sin + offset.Y * cos) * (1 - c.timer);
                    c.Item.rotation = c.timer * 360;
                    // A cell whose item survives the finishing Die is moved to Dying with its
                    // timer reset, so it drops out of the spiral loop.
                    if (c.timer >= 1)
                    {
                        DieOnSpiralFinish(c);
                        if (c.Item != null)
                        {
                            c.state = CellState.Dying;
                            c.timer = 0;
                        }
                    }
                }
                yield return null;
            }

            // After Die, trash adds to RemovedTrashCount, and a collected item is removed at once
            // with the cell set back to Idle.
            void DieOnSpiralFinish(Cell c)
            {
                Die(c, spiralFinishDamageReason, BreakType.FlashAndFlashFinish, null, null);
                if (c.Item.IsTrash)
                    RemovedTrashCount++;
                if (c.Item.IsCollected)
                {
                    c.state = CellState.Idle;
                    c.Item = null;
                }
            }
        }

        /// <summary>
        /// The kind is checked only after CanAutoFirePowerUp passes, because of short-circuit
        /// evaluation.
        /// </summary>
        private bool CanAutoFireFlashBomb(IntVector2 pos)
        {
            Cell cell = GetCell(pos);
            return CanAutoFirePowerUp(cell) && cell.Item.kind == ItemKind.ItemFlashBombKind;
        }
        private void FireFlashBomb(IntVector2 pos)
        {
            FireFlashBombOnItsOwn(pos);
        }
    }
}
