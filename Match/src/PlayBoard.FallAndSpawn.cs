/*
 * Works out how items fall into, spawn into and slide between board cells, and runs the
 * bookkeeping at the start and end of each turn. The fall checks (CanFallFrom, CanFallTo,
 * CanSlideTo and their helpers) only read cell fields. SpawnItems and SetFallingState change cells
 * by putting new items in and moving them into the Falling state. BeginTurn and EndTurn share the
 * turn flags and counters: BeginTurn resets them and counts down item turn limits. EndTurn then
 * moves tornados, spreads desert and sand, regrows stickers and removes the temporary teleport
 * spawners that ItemRegisterTeleport added to spawns during the turn.
 */
namespace Match
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public partial class PlayBoard : Board
    {
        #region Private
        /// <summary>
        /// Copies every non-null cell's saved item, state, timer, side-fall and fall source back
        /// from savedCellStates, so the grid returns to the state it had before a simulated drop.
        /// The item is assigned first because the saved teleport list is written onto that restored
        /// item. The list is restored only when the saved item is non-null.
        /// </summary>
        private void RestoreAfterSimulatingDrop()
        {
            for (int x = 0; x < this.width; x++)
            {
                for (int y = 0; y < this.height; y++)
                {
                    Cell cell = this.cells[x, y];
                    if (cell != null)
                    {
                        PlayBoard.SavedCellState state = this.savedCellStates[x, y];
                        cell.Item = state.item;
                        cell.state = state.state;
                        cell.timer = state.timer;
                        cell.sideFall = state.sideFall;
                        cell.currentFallSource = state.currentFallSource;
                        if (state.item != null)
                        {
                            cell.Item.teleports = state.teleports;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a color for cell (x,y) by trying each distinct allowed kind in the cell and
        /// measuring the match it would make. The cell must exist in the grid, because its Item is
        /// read without a null check.
        /// </summary>
        private ItemKind GetPossibleItemColorForCell(int x, int y, PlayBoard.ItemColorSelectionWay selectionWay)
        {
            Item item = null;
            Lime.IntVector2 xy = new Lime.IntVector2(x, y);
            Cell cell = this.cells[x, y];
            // An empty cell gets a temporary ItemRandom item so its kind can be set during the
            // trials. The item is removed again after the loop.
            if (cell.Item == null)
            {
                item = new Item();
                item.kind = ItemKind.ItemRandom;
                cell.Item = item;
            }
            List<ItemKind> list = new List<ItemKind>();
            List<ItemKind> list2 = new List<ItemKind>();
            List<ItemKind> list3 = new List<ItemKind>();
            // Wrapping allowedItems in a HashSet drops duplicates, so each kind is measured once
            // even when the list repeats it.
            foreach (ItemKind kind in new HashSet<ItemKind>(this.allowedItems))
            {
                cell.Item.kind = kind;
                list.Add(kind);
                // The match length decides the lists: 0 puts the kind into the no-match list, and
                // more than 3 puts it into the long-match list. For example, a length of 3 puts
                // the kind in neither list.
                int matchLengthForCell = this.matchProcessor.GetMatchLengthForCell(xy, true);
                if (matchLengthForCell == 0)
                {
                    list3.Add(kind);
                }
                if (matchLengthForCell > 3)
                {
                    list2.Add(kind);
                }
            }
            // worstKinds are no-match kinds that do not even line up with nearby items. Of the
            // kinds that make no match, they leave the player the least to build on.
            List<ItemKind> worstKinds = new List<ItemKind>();
            foreach (ItemKind kind2 in list3)
            {
                cell.Item.kind = kind2;
                // First test: whether this color pairs with any of the four direct neighbours.
                bool flag = CheckMatch(xy, xy + Lime.IntVector2.Left) || CheckMatch(xy, xy + Lime.IntVector2.Right) || CheckMatch(xy, xy + Lime.IntVector2.Up) || CheckMatch(xy, xy + Lime.IntVector2.Down);
                if (!flag)
                {
                    // Second test: every cell in the 4x4 window from offset -2 to +1 is checked
                    // against its right and down neighbours, to find pairs that this color might
                    // complete.
                    for (int i = -2; i < 2; i++)
                    {
                        for (int j = -2; j < 2; j++)
                        {
                            Lime.IntVector2 vec = xy + new Lime.IntVector2(i, j);
                            flag = (flag || CheckMatch(vec, vec + Lime.IntVector2.Right));
                            flag = (flag || CheckMatch(vec, vec + Lime.IntVector2.Down));
                        }
                    }
                }
                if (!flag)
                {
                    // Third test: pairs two and three cells away in a straight line, which this
                    // color could join into a line later.
                    flag = (flag || CheckMatch(xy + Lime.IntVector2.Left * 2, xy + Lime.IntVector2.Left * 3));
                    flag = (flag || CheckMatch(xy + Lime.IntVector2.Right * 2, xy + Lime.IntVector2.Right * 3));
                    flag = (flag || CheckMatch(xy + Lime.IntVector2.Up * 2, xy + Lime.IntVector2.Up * 3));
                    flag = (flag || CheckMatch(xy + Lime.IntVector2.Down * 2, xy + Lime.IntVector2.Down * 3));
                }
                if (!flag)
                {
                    worstKinds.Add(kind2);
                }
            }
            // Only the temporary placeholder is removed. A cell that already held an item keeps
            // that item, with its kind left at the last kind tried.
            if (item != null)
            {
                cell.Item = null;
            }
            // list4 holds the no-match kinds that do line up with something nearby, so they are no
            // match now but not the worst choice.
            List<ItemKind> list4 = (from x2 in list3
                                    where !worstKinds.Contains(x2)
                                    select x2).ToList<ItemKind>();
            ItemKind result = ItemKind.ItemRandom;
            // Best takes a long-match kind if there is one, otherwise a kind from list4. Worst and
            // BadExcludingWorst each pick from their own list. Any mode whose list is empty leaves
            // ItemRandom here.
            if (selectionWay == PlayBoard.ItemColorSelectionWay.Best && (list2.Any<ItemKind>() || list4.Any<ItemKind>()))
            {
                result = (list2.Any<ItemKind>() ? list2.GetRandom<ItemKind>(null) : list4.GetRandom<ItemKind>(null));
            }
            else if (selectionWay == PlayBoard.ItemColorSelectionWay.Worst && worstKinds.Any<ItemKind>())
            {
                result = worstKinds.GetRandom<ItemKind>(null);
            }
            else if (selectionWay == PlayBoard.ItemColorSelectionWay.BadExcludingWorst && list4.Any<ItemKind>())
            {
                result = list4.GetRandom<ItemKind>(null);
            }
            // Fallback: if no kind was chosen, a random no-match kind is used. If the no-match
            // list is also empty, the method returns ItemRandom.
            if (result == ItemKind.ItemRandom && list3.Any<ItemKind>())
            {
                result = list3.GetRandom<ItemKind>(null);
            }
            return result;
        }

        /// <summary>
        /// Records that the item has passed through the teleport target. If the target is already
        /// in the item's list, this is a repeat pass, and the target cell is made a temporary
        /// spawner at the normal fall speed. EndTurn removes these through CleanUpSpawns and clears
        /// the item's teleport list.
        /// </summary>
        private void ItemRegisterTeleport(Item item, Lime.IntVector2 target)
        {
            if (item.teleports == null)
            {
                item.teleports = new List<Lime.IntVector2>();
            }
            using (List<Lime.IntVector2>.Enumerator enumerator = item.teleports.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current == target)
                    {
                        var cell = GetCell(target);
                        if (!cell.teleportSpawner || !spawns.Contains(target))
                        {
                            cell.teleportSpawner = true;
                            cell.spawnerOutputSpeed = this.ItemFallSpeed;
                            spawns.Add(target);
                        }
                        // A repeat pass returns here without adding the target again, so each
                        // target appears at most once in the item's list.
                        return;
                    }
                }
            }
            item.teleports.Add(target);
        }

        /// <summary>
        /// Detonates, per call, at most one bonus marked for automatic destruction. It clears that
        /// bonus's flag first so the bonus is not fired again, then returns true so the caller can
        /// call again for the next one.
        /// </summary>
        private bool PostExplodeAutoBombs()
        {
            for (int i = 0; i < this.width; i++)
            {
                for (int j = 0; j < this.height; j++)
                {
                    if (this.cells[i, j] != null)
                    {
                        Item item = this.cells[i, j].Item;
                        if (item != null && item.IsBonus && item.autoDestroyBonus)
                        {
                            item.autoDestroyBonus = false;
                            // A big-area bomb runs its own explosion and loses the flag. Any other
                            // auto bonus goes through FireBonus with default break settings.
                            if (item.bigAreaBomb)
                            {
                                RunBigAreaBombExplosion(new Lime.IntVector2(i, j), null);
                                item.bigAreaBomb = false;
                            }
                            else
                            {
                                FireBonus(new Lime.IntVector2(i, j), false, BreakType.Default, null, 0);
                            }
                            item.modifier = ModType.None;
                            return true;
                        }
                    }
                }
            }
            // Reached only when no auto bonus is pending. Every ice bomb whose turn limit has run
            // out (turnsLeft counted down to 0 in BeginTurn) fires in this pass, not one at a
            // time.
            bool result = false;
            for (int k = 0; k < this.width; k++)
            {
                for (int l = 0; l < this.height; l++)
                {
                    if (this.cells[k, l] != null)
                    {
                        Item item2 = this.cells[k, l].Item;
                        if (item2 != null && item2.turnLimit > 0 && item2.iceBomb && item2.turnsLeft == 0)
                        {
                            FireIceBomb(k, l);
                            result = true;
                        }
                    }
                }
            }
            if (result)
            {
                // The freezing sound plays once, however many ice bombs fired. The method still
                // returns false on this path.
                The.SoundManager.PlaySound("IceFreezingBomb", null, 0f, 50, 1f, 1f, 1f, false);
            }
            return false;
        }

        /// <summary>
        /// Decides recursively whether an explosion at center reaches pos. It steps from pos one
        /// cell toward center on each axis until it arrives, which returns true. A wall across a
        /// straight step stops the wave.
        /// </summary>
        private bool CheckExplosionWave(Lime.IntVector2 pos, Lime.IntVector2 center)
        {
            // The step is the sign of the offset on each axis. For example, pos (3,3) and center
            // (2,2) give the step (-1,-1), and pos (2,3) with center (2,2) gives (0,-1).
            Lime.IntVector2 intVector = new Lime.IntVector2((int)Math.Sign((float)(center.X - pos.X)), (int)Math.Sign((float)(center.Y - pos.Y)));
            if (intVector.X == 0)
            {
                if (intVector.Y == 0)
                {
                    return true;
                }
                if (IsWallOnDirection(pos, intVector, LogicBoard.WallDetectionMode.Default))
                {
                    return false;
                }
            }
            else
            {
                // For a diagonal step the wave is blocked only if both L-shaped routes have a
                // wall. Those routes are horizontal then vertical, and vertical then horizontal.
                Lime.IntVector2 vec = new Lime.IntVector2(intVector.X, 0);
                Lime.IntVector2 vec2 = new Lime.IntVector2(0, intVector.Y);
                if (IsWallOnDirection(pos, vec, LogicBoard.WallDetectionMode.Default) || IsWallOnDirection(pos + vec, vec2, LogicBoard.WallDetectionMode.Default))
                {
                    if (IsWallOnDirection(pos, vec2, LogicBoard.WallDetectionMode.Default) || IsWallOnDirection(pos + vec2, vec, LogicBoard.WallDetectionMode.Default))
                    {
                        return false;
                    }
                }
            }
            return CheckExplosionWave(pos + intVector, center);
        }

        /// <summary>
        /// Explodes an ice bomb at (cx,cy). It clears the bomb's turn fields so it cannot fire
        /// again, plays the explosion, and freezes the reachable cells in the 3x3 square around it,
        /// the bomb's own cell included.
        /// </summary>
        private void FireIceBomb(int cx, int cy)
        {
            Cell cell = this.cells[cx, cy];
            cell.Item.turnLimit = 0;
            cell.Item.turnsLeft = 0;
            cell.Item.iceBomb = false;
            AnimateItem(cell.Item, "IceBombMarble", "Explosion", BoardLayer.AnimatedItems);
            if (cell.Item.widget != null)
            {
                // When the explosion animation finishes, the item's animation is removed again.
                cell.Item.widget.AnimationStopped += delegate ()
                {
                    UnAnimateItem(cell.Item);
                };
            }
            for (int i = cx - 1; i <= cx + 1; i++)
            {
                for (int j = cy - 1; j <= cy + 1; j++)
                {
                    if (IsValidCell(i, j))
                    {
                        Cell cell2 = this.cells[i, j];
                        // Only unblocked cells and cells that are already ice can freeze. A
                        // reachable cell becomes a full IceCube3 and is set back to Idle.
                        if (cell2.blocked == CellBlocker.Empty || cell2.IsIce)
                        {
                            if (this.CheckExplosionWave(new Lime.IntVector2(i, j), new Lime.IntVector2(cx, cy)))
                            {
                                cell2.blocked = CellBlocker.IceCube3;
                                cell2.state = CellState.Idle;
                                this.playIceCubeAppearAnimations = true;
                                // The appear delay grows with distance from the bomb. The first 50
                                // units are free, then each 500 units add one second, with 0.01 as
                                // the minimum. For example, a cell whose center is 80 units away
                                // gets (80-50)/500+0.01 = 0.07, and the bomb's own cell gets 0.01.
                                float num = Lime.NumericExtensions.Max((CellCenter(cx, cy) - CellCenter(i, j)).Length - 50f, 0f) / 500f + 0.01f;
                                // When two ice bombs reach the same cell, the smaller delay is
                                // kept, so the cube appears with the earliest wave.
                                if (cell2.iceCubeAppearDelay > 0f)
                                {
                                    cell2.iceCubeAppearDelay = Lime.NumericExtensions.Min(cell2.iceCubeAppearDelay, num);
                                }
                                else
                                {
                                    cell2.iceCubeAppearDelay = num;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cornerstone that takes up extra cells may fall only if it is not already on a
        /// cornerstone target and if none of the cells it covers behind it are squeezed, blocked or
        /// locked. Any other item always passes this check.
        /// </summary>
        private bool CanBigDropFall(Cell cell)
        {
            if (cell.Item.kind == ItemKind.ItemCornerstoneKind && cell.Item.ExtraDropSize > 0)
            {
                if (this.IsCornerstoneTarget(cell.X, cell.Y))
                {
                    return false;
                }
                // The covered cells lie against the fall direction. With ExtraDropSize 2, the
                // check looks at 1 and 2 cells opposite the fall direction. Cells outside the
                // board (null) do not block.
                Lime.IntVector2 vec = cell.FallDirection.Inverse().ToIntVector();
                for (int i = 1; i <= cell.Item.ExtraDropSize; i++)
                {
                    Cell cellSafe = this.GetCellSafe(cell.Coordinate + vec * i);
                    if (cellSafe != null && (cellSafe.isSqueezed || cellSafe.blocked != CellBlocker.Empty || cellSafe.lockedFromFallingTimer > 0f))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when the cell holds an item that can start falling out of it. The cell must be
        /// unsquashed, unblocked and unlocked, and must be Landed, or Idle when blockIdle is false.
        /// A blocker bomb may not fall once it holds exactly BlockerBombCapacity items, and a large
        /// cornerstone must pass CanBigDropFall.
        /// </summary>
        private bool CanFallFrom(Cell cell, bool blockIdle)
        {
            return cell != null && !cell.isSqueezed && cell.blocked == CellBlocker.Empty && (((cell.state == CellState.Idle && !blockIdle) || cell.state == CellState.Landed) && cell.Item != null && (cell.Item.kind != ItemKind.ItemBlockerBombKind || cell.Item.blockerBombCollectedItems != this.BlockerBombCapacity) && cell.lockedFromFallingTimer == 0f && this.CanBigDropFall(cell));
        }

        /// <summary>
        /// Adds to CanFallPotentiallyTo the rule that the cell's falling lock timer has run down to
        /// exactly zero.
        /// </summary>
        private bool CanFallTo(Cell cell)
        {
            return this.CanFallPotentiallyTo(cell) && cell.lockedFromFallingTimer == 0f;
        }

        /// <summary>
        /// True when a fall cannot pass straight through this cell. That is the case for a squeezed
        /// or blocked cell, a cell a tornado holds (either value EndTurn sets, 1 or -1), a cell
        /// locked by a longboard, or a path target.
        /// </summary>
        private bool StraightFallBlocked(Cell cell)
        {
            if (cell.isSqueezed)
            {
                return true;
            }
            if (cell.blocked != CellBlocker.Empty || cell.blockedByTornado != 0 || cell.isLockedByLongboard)
            {
                return true;
            }
            if (this.IsPathTarget(cell.Coordinate))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when something will come down out of this cell: an item, a running fall lock, or a
        /// spawner while items may still be spawned.
        /// </summary>
        private bool StraightFallDetected(Cell cell)
        {
            return cell.Item != null || cell.lockedFromFallingTimer > 0f || (cell.spawner && this.allowedItems.Count > 0);
        }

        /// <summary>
        /// Follows every fall source of pos upward, and its teleport source, and returns false if
        /// anything open above could still drop into pos. A sideways slide into pos is allowed only
        /// when nothing from above will fill it.
        /// </summary>
        private bool CanSlideToRecursive(Lime.IntVector2 pos, int skipTeleports = 0)
        {
            Cell cell = this.GetCell(pos);
            foreach (Direction direction in DirectionHelpers.AllDirections)
            {
                if (cell.FallSources.Contains(direction))
                {
                    Lime.IntVector2 pos2 = pos + direction.ToIntVector();
                    Cell cell2 = this.GetCell(pos2);
                    // A source that is blocked, or that has a wall between it and pos, cannot feed
                    // pos, so the walk ignores it.
                    if (!this.StraightFallBlocked(cell2) && !this.IsWallOnDirection(pos, direction, LogicBoard.WallDetectionMode.Default))
                    {
                        if (this.StraightFallDetected(cell2))
                        {
                            return false;
                        }
                        if (!this.CanSlideToRecursive(pos2, skipTeleports))
                        {
                            return false;
                        }
                    }
                }
            }
            // skipTeleports is a bit mask of TeleportFlag values already crossed. A teleport is
            // followed only when its bit is clear, and its bit is set before recursing, so a chain
            // of teleports is crossed at most once.
            if (cell.teleportSource != LogicBoard.InvalidCell && (skipTeleports & cell.TeleportFlag) == 0)
            {
                Cell cell3 = this.GetCell(cell.teleportSource);
                if (!this.StraightFallBlocked(cell3))
                {
                    if (this.StraightFallDetected(cell3))
                    {
                        return false;
                    }
                    if (!this.CanSlideToRecursive(cell.teleportSource, skipTeleports | cell.TeleportFlag))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A slide into pos is allowed when nothing will fall into pos from above. It is also
        /// checked below pos, along the fall direction, until the walk reaches a wall, the board
        /// edge, a blocked cell or the first cell that holds an item.
        /// </summary>
        private bool CanSlideTo(Lime.IntVector2 pos)
        {
            if (!this.CanSlideToRecursive(pos, 0))
            {
                return false;
            }
            Direction fallDirection;
            Cell cell2;
            do
            {
                Cell cell = this.GetCell(pos);
                fallDirection = cell.FallDirection;
                if (this.IsWallOnDirection(pos, fallDirection, LogicBoard.WallDetectionMode.Default))
                {
                    break;
                }
                pos += fallDirection.ToIntVector();
                if (!IsValidCell(pos))
                {
                    break;
                }
                cell2 = this.GetCell(pos);
                if (this.StraightFallBlocked(cell2))
                {
                    break;
                }
                // The slide is refused when the first occupied cell below holds an item that is
                // itself still falling sideways.
                if (cell2.state == CellState.Falling && cell2.Item != null && cell2.sideFall != 0)
                {
                    return false;
                }
            }
            while (cell2.Item == null);
            return true;
        }

        /// <summary>
        /// Puts a new item into every spawn cell that can take one. It returns true if any cell got
        /// an item. Nothing spawns when the spawns list is null, when no item kinds are allowed, or
        /// while blockSpawnTimer is still running.
        /// </summary>
        private bool SpawnItems(bool noSpecials)
        {
            bool result = false;
            if (spawns != null && this.allowedItems.Count > 0 && this.blockSpawnTimer == 0f)
            {
                foreach (Lime.IntVector2 c in this.spawns)
                {
                    Cell cell = this.GetCell(c);
                    bool flag = this.CanFallTo(cell);
                    if (flag)
                    {
                        // A teleport spawner ignores the idle-fall lock, so items keep coming out
                        // of a teleport that ItemRegisterTeleport turned into a spawner.
                        if (cell.lockedFromIdleFallingTimer == 0f || cell.teleportSpawner)
                        {
                            Item item;
                            // The item comes from a longboard above if there is one. Otherwise it
                            // is generated at random, because TrySpawnDirectedItem here always
                            // reports no item, and test mode skips it anyway.
                            if (!TrySpawnItemFromLongboard(c, out item))
                            {
                                if (this.isTestMode || !TrySpawnDirectedItem(c, out item))
                                {
                                    ItemKind itemKind = ItemKind.None;
                                    // If the last two spawns at this cell had the same kind, that
                                    // kind is passed to GenerateRandomItem.
                                    if (cell.previousSpawn1 == cell.previousSpawn2)
                                    {
                                        itemKind = cell.previousSpawn1;
                                    }
                                    item = this.GenerateRandomItem(noSpecials, itemKind, (this.allowStonesSpawnEverywhere || cell.cornerstoneSpawner));
                                    // Generated marbles remember the kind they were made with,
                                    // except mystery bags. That kind goes into the spawn history
                                    // below.
                                    if ((item.IsMarble) && (item.modifier != ModType.MysteryBag))
                                    {
                                        item.defaultGeneratedKind = item.kind;
                                    }
                                    if (this.OnMarbleSpawned != null)
                                    {
                                        this.OnMarbleSpawned();
                                    }
                                }
                            }
                            item.fallingSpeed = cell.spawnerOutputSpeed;
                            cell.Item = item;
                            // The history shifts by one: previousSpawn2 takes the old
                            // previousSpawn1, and previousSpawn1 takes the new item's default
                            // generated kind.
                            cell.previousSpawn2 = cell.previousSpawn1;
                            cell.previousSpawn1 = cell.Item.defaultGeneratedKind;
                            // Force restarts the fall animation even for a cell that is still
                            // marked Falling. The item then enters straight along the fall
                            // direction, coming from the opposite side.
                            this.SetFallingState(cell, PlayBoard.SetFallingStateAniMode.Force);
                            cell.sideFall = 0;
                            cell.currentFallSource = cell.FallDirection.Inverse();
                            // BeginTurn sets the combo counter to -1. The first spawn of a turn
                            // moves it to 0 so the counting can start, and the -2 set by EndTurn
                            // stays as it is.
                            if (comboCounter == -1)
                            {
                                comboCounter = 0;
                            }
                            result = true;
                        }
                    }
                    // A spawn cell that could not take an item and is not falling gets its output
                    // speed set back to ItemFallSpeed. This undoes any speed that a teleport
                    // spawner's setup carried over.
                    if (!flag && cell.state != CellState.Falling)
                    {
                        cell.spawnerOutputSpeed = this.ItemFallSpeed;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Always reports that no directed item is available, with item set to null.
        /// </summary>
        private bool TrySpawnDirectedItem(Lime.IntVector2 c, out Item item)
        {
            item = null;
            return false;
        }

        /// <summary>
        /// On a longboard, scans the column upward from just above c. The scan passes only through
        /// cells that exist, are longboard-locked and are unblocked. The first item found is taken
        /// out of its cell and handed to the spawner.
        /// </summary>
        private bool TrySpawnItemFromLongboard(Lime.IntVector2 c, out Item item)
        {
            item = null;
            if (this.IsLongboard)
            {
                for (int i = c.Y - 1; i >= 0; i--)
                {
                    Cell cell = this.cells[c.X, i];
                    if (cell == null || !cell.isLockedByLongboard || cell.blocked != CellBlocker.Empty)
                    {
                        break;
                    }
                    if (cell.Item != null)
                    {
                        item = cell.Item;
                        cell.Item = null;
                        break;
                    }
                }
            }
            return item != null;
        }

        /// <summary>
        /// Moves the cell into Falling with its timer at zero. This happens in every mode, even
        /// when the animation step is skipped.
        /// </summary>
        private void SetFallingState(Cell cell, PlayBoard.SetFallingStateAniMode mode = PlayBoard.SetFallingStateAniMode.Default)
        {
            // The animation step runs only for a cell that has an item and a mode other than None.
            // Default also needs the cell not to be falling yet; Force ignores that.
            if (mode != PlayBoard.SetFallingStateAniMode.None && (cell.state != CellState.Falling || mode == PlayBoard.SetFallingStateAniMode.Force) && cell.Item != null)
            {
                // At spawners and teleport exits, a running fall animation is stopped. Both ends
                // of the teleport open unless the board is filling.
                if (cell.spawner || IsValidCell(cell.teleportSource))
                {
                    if (cell.Item.widget != null && PlayBoard.fallAnimations.Contains(cell.Item.widget.CurrentAnimation))
                    {
                        UnAnimateItem(cell.Item);
                    }
                    if (IsValidCell(cell.teleportSource) && !filling)
                    {
                        this.OpenTeleport(cell);
                        this.OpenTeleport(GetCell(cell.teleportSource));
                    }
                }
                else if (IsValidCell(cell.teleportTarget))
                {
                    // At a teleport entrance, an item in its Fall animation switches to FlyCancel.
                    if (cell.Item.widget != null && cell.Item.widget.CurrentAnimation == "Fall")
                    {
                        AnimateItem(cell.Item, Board.GetMarbleAnimationWidget(cell.Item.kind), "FlyCancel", BoardLayer.AnimatedItems);
                    }
                }
                else if (cell.Item.widget == null || cell.Item.widget.CurrentAnimation != "Fall")
                {
                    if (this.CanOverrideAnimation(cell.Item))
                    {
                        // Other cells start the Fall animation frozen at speed 0, with two frames
                        // to skip, if the item's current animation may be overridden.
                        AnimateItem(cell.Item, Board.GetMarbleAnimationWidget(cell.Item.kind), "Fall", BoardLayer.AnimatedItems);
                        if (cell.Item.widget != null)
                        {
                            cell.Item.widget.AnimationSpeed = 0f;
                            cell.Item.fallAnimationSkipFrames = 2;
                        }
                    }
                }
            }
            cell.state = CellState.Falling;
            cell.timer = 0f;
        }

        /// <summary>
        /// Plays the Open animation only once the teleport's open timer has run out. Each call
        /// still resets the timer to 0.2, so repeated calls keep it open without replaying the
        /// animation.
        /// </summary>
        private void OpenTeleport(Cell cell)
        {
            if (cell.teleportOpenedTimer <= 0f && cell.teleportVisual != null)
            {
                cell.teleportVisual.RunAnimation("Open", null);
            }
            cell.teleportOpenedTimer = 0.2f;
        }

        /// <summary>
        /// Starts a turn. With dontTakeTurn, it is a dummy turn: the turn count, item turn limits
        /// and OnBeginTurn stay untouched. The desert and sand flags are also set so that EndTurn
        /// spreads neither.
        /// </summary>
        public void BeginTurn(bool dontTakeTurn = false)
        {
            if (!dontTakeTurn)
            {
                this.TurnsMade++;
                this.allowedItemsReweightedByHelper = null;
            }
            // LackOfMovesCount counts the turns that begin with exactly one move available.
            if (this.AvailableMovesCount() == 1)
            {
                this.LackOfMovesCount++;
            }
            this.itemsOnBoardBeforeCurrentTurnCount = EnumerateCells().Count((Cell c) => c.Item != null);
            this.dummyTurn = dontTakeTurn;
            this.chainReactionCounter = 0;
            this.AtLeastOneTurnMade = true;
            this.processingTurn = true;
            this.specialTurnForWalkers = false;
            this.desertPieceDestroyed = dontTakeTurn;
            this.sandPieceDestroyed = dontTakeTurn;
            // -1 marks that the combo has not started. SpawnItems moves it to 0 on the first
            // spawn, and EndTurn reports it and sets it to -2.
            this.comboCounter = -1;
            this.comboMarbleCounter = 0;
            this.movesFinder.Reset();
            this.spawnedTimeBonus = false;
            this.matchTipTimer = -1f;
            this.choosedMatchTip = null;
            this.waveTimer = -1f;
            // The cells tornados left on the previous turn are released here. Their current cells
            // stay blocked.
            foreach (PlayBoard.Tornado tornado in this.tornados)
            {
                if (IsValidCell(tornado.previousCell))
                {
                    this.cells[tornado.previousCell.X, tornado.previousCell.Y].blockedByTornado = 0;
                }
            }
            if (!dontTakeTurn)
            {
                for (int i = 0; i < this.width; i++)
                {
                    for (int j = 0; j < this.height; j++)
                    {
                        Cell cell = this.cells[i, j];
                        // Counts down item turn limits, stopping at 0. An ice bomb whose count
                        // reaches 0 here is fired by PostExplodeAutoBombs. For example, turnsLeft
                        // 1 becomes 0.
                        if (cell != null && cell.Item != null && cell.Item.turnLimit > 0 && cell.Item.turnsLeft > 0)
                        {
                            cell.Item.turnsLeft--;
                        }
                    }
                }
                if (this.OnBeginTurn != null)
                {
                    this.OnBeginTurn();
                }
            }
        }

        /// <summary>
        /// Ends a turn. The turn effects run only once, while processingTurn is still set, and
        /// clearing it first prevents a second run. Spawn cleanup, the clearing of teleport lists
        /// and OnEndTurn run on every call.
        /// </summary>
        private void EndTurn()
        {
            if (this.processingTurn)
            {
                this.processingTurn = false;
                this.specialTurnForWalkers = false;
                this.OnMulticombo.SafeInvoke(this.comboCounter);
                this.chainReactionCounter = 0;
                this.comboCounter = -2;
                this.movesFinder.Start();
                this.matchTipTimer = 0f;
                this.waveTimer = 0f;
                this.matchSoundIndex = 0;
                this.prioritizedBlockerBomb = null;
                this.DisableParallelMovesForThisTurn = false;
                foreach (PlayBoard.Tornado tornado in this.tornados)
                {
                    // Each tornado moves to a cell from GetPosForTornado. Its old cell is marked 1
                    // until BeginTurn releases it, and its new cell is marked -1. Both values
                    // block falls in StraightFallBlocked.
                    Lime.IntVector2 posForTornado = GetPosForTornado(false);
                    if (IsValidCell(posForTornado))
                    {
                        this.GetCell(tornado.currentCell).blockedByTornado = 1;
                        tornado.previousCell = tornado.currentCell;
                        tornado.currentCell = posForTornado;
                        this.GetCell(tornado.currentCell).blockedByTornado = -1;
                        tornado.moving = true;
                        tornado.moveSource = tornado.widget.Position;
                        tornado.moveTarget = CellCenter(posForTornado);
                        tornado.moveTime = 0f;
                    }
                }
                // Deep desert spreads after two turns in a row in which no desert piece was
                // destroyed. For example, counts 1 then 2 spread it and reset to 0, and any turn
                // that destroys desert also resets to 0.
                if (!this.desertPieceDestroyed)
                {
                    this.deepDesertTurns++;
                }
                else
                {
                    this.deepDesertTurns = 0;
                }
                // Ordinary desert spreads into a random candidate cell on any turn without desert
                // destruction. The sand sound plays when ForRandomIn reports a change.
                if (!this.desertPieceDestroyed && this.DesertCandidates().ForRandomIn(delegate (Cell c)
                {
                    c.blocked = CellBlocker.Desert;
                }, null))
                {
                    this.playSandSound = true;
                }
                if (this.deepDesertTurns == 2)
                {
                    this.deepDesertTurns = 0;
                    foreach (Lime.IntVector2 c2 in this.deepDeserts)
                    {
                        this.MarkDesert(c2);
                        if (this.FlaggedDesertCandidates().ForRandomIn(delegate (Cell c)
                        {
                            c.blocked = CellBlocker.Desert;
                        }, null))
                        {
                            this.playSandSound = true;
                        }
                    }
                }
                // Sand spreads like desert, with an effect that grows from the spread direction.
                // Until that effect finishes, the cell's own sand is not drawn, so it is not shown
                // twice.
                if (!this.sandPieceDestroyed && this.SandCandidates().ForRandomIn(delegate (Cell c)
                {
                    c.sand = true;
                    c.skipSandRendering = true;
                    Direction sandSpreadDirection = this.GetSandSpreadDirection(c.X, c.Y);
                    Lime.Widget node = this.CreateSandEffect(c.X, c.Y);
                    // Sand spreading downward puts its effect on layer 9.
                    if (sandSpreadDirection == Direction.Down)
                    {
                        node.Layer = 9;
                    }
                    node.RunAnimationAndDie("Show_" + sandSpreadDirection, null);
                    node.AnimationStopped += delegate ()
                    {
                        c.skipSandRendering = false;
                    };
                    this.playSandAppearSound = true;
                }, null))
                {
                    this.playSandSound = true;
                }
                if (!this.dummyTurn)
                {
                    this.StickersRegenerate();
                }
            }
            // Removes the temporary teleport spawners and clears every item's teleport history, so
            // the next turn detects repeat passes from scratch.
            this.CleanUpSpawns();
            for (int i = 0; i < this.width; i++)
            {
                for (int j = 0; j < this.height; j++)
                {
                    Cell cell = this.cells[i, j];
                    if (cell != null && cell.Item != null && cell.Item.teleports != null)
                    {
                        cell.Item.teleports.Clear();
                    }
                }
            }
            this.OnEndTurn.SafeInvoke();
        }

        private void CleanUpSpawns()
        {
            // The loop runs backwards so that RemoveAt does not skip the entry after each removed
            // one. Real spawner cells stay in the list.
            for (int i = spawns.Count - 1; i >= 0; i--)
            {
                Cell cell = this.GetCell(spawns[i]);
                if (!cell.spawner && cell.teleportSpawner)
                {
                    cell.teleportSpawner = false;
                    spawns.RemoveAt(i);
                }
            }
        }

        private void ResetMatchProcessingFlags()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Cell cell = this.cells[x, y];
                    if (cell != null)
                    {
                        cell.matchProcessing = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each turn, a sticker that has been damaged counts down regenerateCount. When the count
        /// reaches 0 and the sticker is below its original level, it grows back one level. At
        /// Sticker3, regenerateCount is set to -1, so neither branch runs again for that cell.
        /// </summary>
        private void StickersRegenerate()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Cell cell = this.cells[x, y];
                    if (cell != null)
                    {
                        if (cell.IsSticker)
                        {
                            if (cell.regenerateCount > 0)
                            {
                                cell.regenerateCount--;
                            }
                            else if (cell.regenerateCount == 0 && cell.originallyBlocked != cell.blocked)
                            {
                                Lime.Widget node = (BoardAnimsFrame.FindNode("Sticker").Clone() as Lime.Widget);
                                if (node != null)
                                {
                                    node.Position = CellCenter(x, y);
                                    overlays.AddNode(node);
                                    node.RunAnimation("Regenerate", null);
                                    playStickerRegenerateSound = true;
                                    // The animation shows the level the sticker is about to reach:
                                    // Sticker1 shows Two and Sticker2 shows Three. This works
                                    // because it runs before the blocker is raised below.
                                    if (cell.blocked == CellBlocker.Sticker1)
                                    {
                                        node["Level"].RunAnimation("Two", null);
                                    }
                                    else if (cell.blocked == CellBlocker.Sticker2)
                                    {
                                        node["Level"].RunAnimation("Three", null);
                                    }
                                    cell.stickerRegenerating = true;
                                    node.AnimationStopped += delegate ()
                                    {
                                        node.Unlink();
                                        cell.stickerRegenerating = false;
                                    };
                                }
                                // Raises the blocker by one enum step with Sticker3 as the limit,
                                // so Sticker1, Sticker2 and Sticker3 must be consecutive values.
                                cell.blocked = (cell.blocked >= CellBlocker.Sticker3) ? CellBlocker.Sticker3 : (++cell.blocked);
                                if (cell.blocked == CellBlocker.Sticker3)
                                {
                                    cell.regenerateCount = -1;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns ItemKind.None for positions off the board or cells without an item.
        /// </summary>
        private ItemKind GetColorSafe(Lime.IntVector2 center)
        {
            if (IsValidCell(center) && GetCell(center).Item != null)
            {
                return GetCell(center).Item.kind;
            }
            return ItemKind.None;
        }

        /// <summary>
        /// Decides whether a flash for destroyKind hits this cell. The cell must be idle and hold
        /// an item that no lock, longboard or galantine protects. A trash kind, with trash level
        /// above 0, hits any trash item, and any other kind hits only items of exactly that kind.
        /// </summary>
        private bool CellCanBeHitByFlash(Cell cell, ItemKind destroyKind)
        {
            if (cell != null)
            {
                bool trash = Match.Item.GetTrashLevel(destroyKind) > 0;
                if (cell.state == CellState.Idle && cell.Item != null && cell.blocked != CellBlocker.Lock && !cell.isLockedByLongboard && !cell.IsGalantine)
                {
                    if (!trash && cell.Item.kind == destroyKind)
                    {
                        return true;
                    }
                    if (trash && cell.Item.IsTrash)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
