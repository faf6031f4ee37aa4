/*
 * Resolves swaps that involve bonuses and runs the effects that follow. CheckSwap looks at the two
 * swapped cells and picks one branch: a flash bomb with a marble or bonus, flash plus flash, line
 * plus line, area plus area, line plus area, kite combos, or activating a single bonus. A flash
 * bomb with a partner goes through FireFlashBonus, which picks a target kind, records it in
 * runningFlashBonuses and queues FlashTask on tasks. FlashTask sends bolts, can turn the hit items
 * into bonuses, then breaks them and commits the accumulated score. Bot.FrameSkipMode removes the
 * animation waits on these paths.
 */
#undef SUCCESS_RUSH
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;
using Match.Testing;

namespace Match
{
    public partial class PlayBoard : Board
    {
        /// <summary>
        /// Coroutine queued by FireFlashBonus. boltStart is the flash cell and destroyKind is the
        /// kind it removes. A spawnBonusKind other than None turns plain hit items into that bonus.
        /// fireThisBonus is the swapped partner bonus, which is hit once; it is InvalidCell when
        /// there is none. Yielding null waits a step and yielding a number waits for that delay.
        /// </summary>
        private IEnumerator<object> FlashTask(IntVector2 boltStart, ItemKind destroyKind, ItemKind spawnBonusKind, bool butter, IntVector2 fireThisBonus, SwapData swapData, int combo)
        {
            // Each bonus created by this flash is tagged with this instance, so it can be told
            // apart from bonuses made by other flashes.
            object flashIdentifier = new object();

            var trashLevel = Item.GetTrashLevel(destroyKind);
            // For example, trash level 2 gives the name "FlashTaskTrashLv2", and level 0 or below
            // gives "FlashTask".
            var reasonName = (trashLevel > 0) ? "FlashTaskTrashLv" + trashLevel.ToString() : "FlashTask";
            DamageReason reason = new DamageReason(reasonName, null);
            // Score builds up on this reason from the flash cell's own removal score onward and is
            // committed only at the end, through CommitAccumulatedScore.
            reason.AccumulatedScore = RemoveCellScore(boltStart);
            reason.AccumulatedScoreCombo = combo;

            yield return null;

            // The matched cells of the swap are kept from falling during the bolts; their locks
            // are cut to fLockTimer after the explosion.
            if (swapData?.hitCellsByMatch != null)
            {
                foreach (var matchCell in swapData.hitCellsByMatch)
                    GetCell(matchCell).LockFromFalling(10f);
            }
            Widget shade = CreateEffect("FlashShade", BoardLayer.FlashShade);
            shade.Position = boardCenter;
            shade.RunAnimation("Show");

            var first = GetCell(boltStart);
            // The flash cell breaks almost at once but stays locked, so nothing falls into it
            // while bolts are in flight.
            first.SetAutoBreakTimer(0.01f, reason, BreakType.Default);
            first.LockFromFalling(10f);
            // The widget is read before the break runs, because the item can be gone afterwards.
            Widget bonusWidget = first.Item?.bonusWidget;
            yield return 0.1f;
            // wait until RemoveBonusWidget finishes on the linked cell
            if (bonusWidget != null && !Bot.FrameSkipMode)
                while (bonusWidget.Layer != (int)BoardLayer.DyingBonusWidgets)
                    yield return null;

            var targets = new List<Tuple<IntVector2, Widget>>();
            // The count includes the partner bonus cell, so the delay covers every bolt.
            int destroyCount = SpecificCells(c => CellCanBeHitByFlash(c, destroyKind) || c.Coordinate == fireThisBonus).Count();
            // The launch delay spreads 2.1 seconds over the bolts and is clamped to 0.03–0.1. For
            // example, 42 cells give 0.05, 10 cells give 0.21 which becomes 0.1, and 100 cells
            // give 0.021 which becomes 0.03. A count of zero gives an infinite quotient, which the
            // clamp cuts to 0.1.
            float delay = Mathf.Clamp(2.1f / (float)Mathf.Max(destroyCount, 0), 0.03f, 0.1f);
            Widget magicTemplate = BoardAnimsFrame["MarbleLightningEffect"];
            // Goes up when a bolt is launched and down in that bolt's arrival callback. The wait
            // after the launch loop depends on it reaching zero.
            int numActiveBolts = 0;
            // Once set, the partner cell drops out of the predicate, so it is picked at most once.
            bool swapTargetHit = false;
            var bolts = new Dictionary<IntVector2, Widget>();
            // Each pass picks one random matching position and runs the body. The loop goes on as
            // long as ForRandomIn reports a pick, with a launch delay between picks.
            while (SpecificCellPositions(p => CellCanBeHitByFlash(GetCell(p), destroyKind) || !swapTargetHit && (p == fireThisBonus)).ForRandomIn(pos =>
            {
                if (pos == fireThisBonus)
                    swapTargetHit = true;
                GetCell(pos).state = CellState.LockedByFlash;
                GetCell(pos).LockFromFalling(10f);
                ++numActiveBolts;
                // The delegate runs when the bolt reaches pos. Only there is the target recorded
                // and any bonus spawned.
                var b = Bolt(boltStart, pos, destroyKind, true, delegate
                {
                    var cell = GetCell(pos);
                    var anim = magicTemplate.Clone();
                    // Only marble kinds tint the light effect.
                    if (Item.GetIsMarble(destroyKind))
                        Colorize(anim, destroyKind);
                    anim.Position = CellCenter(pos);
                    if (!Bot.FrameSkipMode)
                        anim.RunAnimation("Light_On");
                    overlays.AddNode(anim);
                    targets.Add(Tuple.Create(pos, anim));
                    // Only unmodified, non-bonus items are converted. An empty cell fails the
                    // lifted comparison and is skipped.
                    if (cell.Item?.modifier == ModType.None && !cell.Item.IsBonus)
                    {
                        if (spawnBonusKind == ItemKind.HorizontalBomb || spawnBonusKind == ItemKind.VerticalBomb)
                        {
                            // A line spawn kind becomes a horizontal or vertical line with equal
                            // odds, drawn from Toolbox.LogicRng.
                            ReplaceItemKind(cell, Mathf.RandomFloat(Toolbox.LogicRng) < 0.5f ? ItemKind.LineHorizontalBonusKind : ItemKind.LineVerticalBonusKind);
                            cell.Item.bonusSpawnedByFlash = flashIdentifier;
                        }
                        if (spawnBonusKind == ItemKind.AreaBomb)
                        {
                            ReplaceItemKind(cell, ItemKind.AreaBomb);
                            cell.Item.bonusSpawnedByFlash = flashIdentifier;
                        }
                        if (spawnBonusKind == ItemKind.Kite)
                        {
                            ReplaceItemKind(cell, ItemKind.Kite);
                            cell.Item.bonusSpawnedByFlash = flashIdentifier;
                        }
                    }
                    --numActiveBolts;
                });
                // Only non-null bolt widgets are tracked, so they can be ended when their target
                // breaks.
                if (b != null)
                    bolts.Add(pos, b);
            }))
            {
                yield return Bot.FrameSkipMode ? 0f : delay;
            }

            // Waits until every arrival callback has run, so targets is complete before any
            // breaking starts.
            while (numActiveBolts > 0)
                yield return null;

            if (bonusWidget != null)
            {
                if (Bot.FrameSkipMode)
                    bonusWidget.Unlink();
                else
                    bonusWidget.RunAnimationAndDie("Die");
            }

            The.SoundManager.PlaySound("DiscoBallExposion");
            yield return DefaultShakeEffectTime;
            shade.RunAnimationAndDie("Hide");

            // Replaces the earlier 10-second locks, so cells refill shortly after the break.
            float fLockTimer = 0.45f;
            first.lockedFromFallingTimer = fLockTimer;

            if (swapData?.hitCellsByMatch != null)
            {
                foreach (var matchCell in swapData.hitCellsByMatch)
                    GetCell(matchCell).lockedFromFallingTimer = fLockTimer;
            }

            if (!Bot.FrameSkipMode)
                FireBoardAnimation("Lightning");
            // For AreaBomb or Kite spawns, targets break one row per pass with 0.1 between passes.
            // Kite starts at the smallest Y and AreaBomb at the largest. For example, targets in
            // rows 2, 5 and 5 break row 2 then row 5 for Kite, and the reverse for AreaBomb. In
            // other cases killRow stays -1 and everything breaks in one pass.
            bool wave = spawnBonusKind == ItemKind.AreaBomb || spawnBonusKind == ItemKind.Kite;
            while (targets.Count > 0)
            {
                var killRow = -1;
                if (wave)
                {
                    foreach (var target in targets)
                    {
                        var y = target.Item1.Y;
                        if (spawnBonusKind == ItemKind.Kite)
                            killRow = killRow == -1 ? y : Mathf.Min(killRow, y);
                        else killRow = Mathf.Max(killRow, y);
                    }
                }
                targets.RemoveAll(target =>
                {
                    var pos = target.Item1;
                    var node = target.Item2;
                    // Targets outside the current row stay in the list for a later pass.
                    if (killRow >= 0 && pos.Y != killRow)
                        return false;
                    if (Bot.FrameSkipMode)
                        node.Unlink();
                    else
                        node.RunAnimationAndDie("Light_Off");
                    var cell = GetCell(pos);
                    cell.AutoBreak(0.01f, reason, BreakType.Flash, butter);
                    cell.lockedFromFallingTimer = fLockTimer;
                    // Takes the cell back out of LockedByFlash, which it entered when picked.
                    cell.state = CellState.Idle;
                    // A bolt ends with its target. Any bolts left in the dictionary are ended
                    // after the loop.
                    if (bolts.ContainsKey(pos))
                    {
                        bolts[pos].RunAnimationAndDie("End");
                        bolts.Remove(pos);
                    }
                    return true;
                });

                yield return 0.1f;
            }

            foreach (var bolt in bolts)
                bolt.Value.RunAnimationAndDie("End");

            ExplodedLightningBombs++;
            // Pairs with the Add in FireFlashBonus, which used the same kind.
            runningFlashBonuses.Remove(destroyKind);
            // The score is committed when the dying widget passes its ShowScoresHere marker, or at
            // once without a widget or in frame-skip mode.
            if (bonusWidget != null && !Bot.FrameSkipMode)
                yield return Toolbox.WaitMarkerPass(bonusWidget, "ShowScoresHere");
            CommitAccumulatedScore(boltStart, reason);
        }

        /// <summary>
        /// True only for a valid cell that holds a galantine or a galantine egg. The next method
        /// checks the four orthogonal neighbours.
        /// </summary>
        private bool IsGalantineSafe(IntVector2 pos) => IsValidCell(pos) && (GetCell(pos).IsGalantine || GetCell(pos).IsGalantineEgg);
        private bool HaveGalantineNearby(IntVector2 xy) => IsGalantineSafe(xy + IntVector2.Right) || IsGalantineSafe(xy + IntVector2.Left) || IsGalantineSafe(xy + IntVector2.Up) || IsGalantineSafe(xy + IntVector2.Down);

        /// <summary>
        /// kind is the partner's item kind. A marble partner sets the kind to remove. A bonus
        /// partner triggers a random target kind, and that bonus kind becomes the spawn kind. For
        /// example, a flash swapped with an AreaBomb on a board with red and blue marbles targets
        /// red or blue and turns those cells into AreaBombs.
        /// </summary>
        private void FireFlashBonus(Cell cell, ItemKind kind, bool butter, IntVector2 center, IntVector2 swapPair, SwapData swapData, int combo = 0)
        {
            cell.ClearPendingDamage();
            cell.Item.dyingFlashBonus = true;
            cell.state = CellState.Idle;
            // AnimateButterShowing returns early if hasButter is already set, so it has to run
            // before the flag is set.
            if (butter)
            {
                AnimateButterShowing(cell);
                cell.hasButter = true;
            }
            var randomKind = kind;
            var mergeBonusKind = ItemKind.None;
            if (kind.IsBonus())
            {
                var marblesInBoard = new HashSet<ItemKind>();
                foreach (var normalMarblePos in NormalMarbles())
                    marblesInBoard.Add(GetCell(normalMarblePos).Item.kind);
                // Targets a marble kind already on the board when there is one; otherwise it falls
                // back to RandomMarbleKind.
                if (marblesInBoard.Count > 0)
                    randomKind = marblesInBoard.ToList().Random();
                else
                    randomKind = RandomMarbleKind();
                mergeBonusKind = kind;
            }

            runningFlashBonuses.Add(randomKind);
            cell.Item.dyingFlashBonusKind = randomKind;
            var swapTarget = LogicBoard.InvalidCell;
            // The partner is fired by the flash only if it still holds the merging bonus.
            // Otherwise swapTarget stays InvalidCell.
            if (IsValidCell(swapPair) && mergeBonusKind != ItemKind.None)
            {
                var swapCell = GetCell(swapPair);
                if (swapCell != null && swapCell.Item != null && swapCell.Item.kind == mergeBonusKind)
                    swapTarget = swapPair;
            }
            tasks.Add(FlashTask(cell.Coordinate, randomKind, mergeBonusKind, butter, swapTarget, swapData, combo));
            // This fixed swap score is added now. The bolt damage score is committed later by
            // FlashTask.
            AddScore(center, The.Config.FireFlashBombScore, 0, kind, CellScoreType.Cell);
            The.SoundManager.PlaySound("Lightning");
            TutorialConditionDone.SafeInvoke();
        }

        /// <summary>
        /// Calls Die, and if the cell entered Dying, removes the bonus widget and item at once so
        /// the cell is empty. The state is forced to Idle in every case.
        /// </summary>
        private void ComboDieImmediately(Cell cell)
        {
            Die(cell, comboRemoval, BreakType.Default);
            if (cell.state == CellState.Dying)
            {
                if (cell.Item != null)
                {
                    RemoveBonusWidget(cell.Item);
                    UnAnimateItem(cell.Item);
                }
                cell.Item = null;
            }
            cell.state = CellState.Idle;
        }

        /// <summary>
        /// Plays the given removal animation on the bonus widget and then kills the cell.
        /// onStartFalling runs when the widget starts falling. Swap states are cleared to Idle.
        /// Returns the widget, or null when anim is null.
        /// </summary>
        private Widget ComboDieWithAnimation(Cell cell, string anim, DamageReason reason, Action onStartFalling = null)
        {
            Widget retVal = null;
            if (anim != null)
                retVal = RemoveBonusWidget(cell.Item, anim, onStartFalling);
            Die(cell, reason, BreakType.Default);
            if (cell.state == CellState.SwappingBackward || cell.state == CellState.SwappingForward)
                cell.state = CellState.Idle;
            return retVal;
        }

        /// <summary>
        /// Returns true on every path. Branch order decides which combo a pair of items takes.
        /// </summary>
        private bool CheckSwap(IntVector2 p1, IntVector2 p2, SwapData swapData)
        {
            var c1 = cells[p1.X, p1.Y];
            var c2 = cells[p2.X, p2.Y];
            var butter = c1.hasButter || c2.hasButter;
            // With one side empty, only a bonus on the other side reacts. It is activated with a
            // reason named after the direction from the empty cell to it.
            if (c1.Item == null || c2.Item == null)
            {
                var c = c1.Item != null ? c1 : c2;
                if (c.Item != null && c.Item.IsBonus)
                {
                    var other = c == c1 ? c2 : c1;
                    swapData.swipeBonusActivation = new DamageReason("BonusSwipe" + (c.Coordinate - other.Coordinate).ToDirection().ToString(), null);
                    ActivateBonus(c, swapData.swipeBonusActivation);
                }
                return true;
            }
            // center is the cell flagged swapTarget and swapPair is the other one. Combo effects
            // are placed at center.
            var center = c1.swapTarget ? p1 : p2;
            var swapPair = c1.swapTarget ? p2 : p1;
            var placeCell = GetCell(center);
            var cell = GetCell(swapPair);
            // A flash bomb paired with a marble (kind >= 0) or with any bonus.
            if (c1.Item.kind == ItemKind.ItemFlashBombKind && ((c2.Item.kind >= 0) || c2.Item.IsBonus) || c2.Item.kind == ItemKind.ItemFlashBombKind && ((c1.Item.kind >= 0) || c1.Item.IsBonus))
            {
                if (c1.Item.kind == ItemKind.ItemFlashBombKind)
                {
                    c2.state = CellState.Idle;
                    OnFireBonus?.Invoke(c1.Item);
                    if (c2.Item.kind.IsBonus())
                        OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                    // The partner's position is passed so FireFlashBonus can check whether it
                    // still holds the merging bonus.
                    FireFlashBonus(c1, c2.Item.kind, butter, center, p2, swapData);
                }
                else
                {
                    c1.state = CellState.Idle;
                    OnFireBonus?.Invoke(c2.Item);
                    if (c1.Item.kind.IsBonus())
                        OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                    FireFlashBonus(c2, c1.Item.kind, butter, center, p1, swapData);
                }
                BeginTurn();
                return true;
            }
            if (c1.Item.kind == ItemKind.ItemFlashBombKind && c2.Item.kind == ItemKind.ItemFlashBombKind)
            {
                OnFireBonus?.Invoke(c1.Item);
                OnFireBonus?.Invoke(c2.Item);
                OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                var effectFrame = frame?.GetRoot()?.TryFind<Widget>("FlashHoleEffectGroup");
                // The effect centre is the effect group's position in board space, or the board
                // centre when the group is missing.
                var effectCenter = effectFrame?.CalcPositionInSpaceOf(frame) ?? boardCenter;
                ComboDieImmediately(c1);
                ComboDieImmediately(c2);
                DamageReason reason = new DamageReason("Flash+Flash", null);
                reason.AccumulatedScore = 0;
                var affectedCells = new List<Cell>();
                
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        var affectedCell = cells[i, j];
                        // Destroyable means marbles, trash or cornerstone items, or cells that are
                        // blocked, armoured, chained or sanded.
                        bool canBeDestroyed = affectedCell?.Item != null && (affectedCell.Item.kind >= 0 || affectedCell.Item.IsTrash) ||
                            affectedCell?.Item != null && affectedCell.Item.kind == ItemKind.ItemCornerstoneKind ||
                            affectedCell != null && affectedCell.blocked > 0 ||
                            affectedCell != null && affectedCell.armour > 0 ||
                            affectedCell != null && affectedCell.blocked == CellBlocker.Chain ||
                            affectedCell != null && affectedCell.sand;
                        bool allowedState = affectedCell != null && affectedCell.state == CellState.None ||
                                            affectedCell != null && affectedCell.state == CellState.Falling ||
                                            affectedCell != null && affectedCell.state == CellState.Landed ||
                                            affectedCell != null && affectedCell.state == CellState.Dying;
                        // if we can destroy such cell by flashbomb
                        // and such cell can be affected by current flashbomb butter settings 
                        if (affectedCell != null && allowedState && canBeDestroyed
                            || affectedCell != null && affectedCell.Item == null && !affectedCell.hasButter && butter)
                        {
                            if (!affectedCell.isLockedByLongboard)
                            {
                                Vector2 distance = effectCenter - CellCenter(i, j);
                                // The delay grows with distance: 0.5 plus distance over 4.5 cells.
                                // A cell 9·fCellSize away breaks after 0.5 + 2 = 2.5.
                                affectedCell.SetAutoBreakTimer(0.5f + distance.Length / (fCellSize * 4.5f), reason, BreakType.FlashAndFlash, butter);
                                affectedCell.lockedFromFallingTimer = FlashAndFlashEffectTime;
                                affectedCells.Add(affectedCell);
                            }
                        }
                    }
                }
                
                FireBoardAnimation("MixerFX", force: true);
                if (effectFrame != null)
                {
                    effectFrame.DeleteAllParticles();
                    var windToy = effectFrame["WindToy"];
                    var windToyPosAnim = windToy.Animators["Position"] as Animator<Vector2>;
                    var windKeyframes = windToyPosAnim.Keys;
                    
                    // The first wind-toy keyframe is moved to the swap centre in the toy's parent
                    // space. ResetCache makes the animator use the new value.
                    if (windKeyframes.Count > 0 && windKeyframes[0].Frame == 0)
                    {
                        var transitionMatrix = frame.CalcTransitionToSpaceOf(windToy.ParentWidget);
                        windKeyframes[0].Value = transitionMatrix.TransformVector(CellCenter(center));
                        windToy.Position = windKeyframes[0].Value;
                        windToyPosAnim.ResetCache();

                        foreach (var item in overlays.DescendantsOf<Frame>("MarbleLightEffect"))
                            item.Layer = (int)BoardLayer.MarbleLightEffect + 2;
                    }
                }

                // The returned latest wall timer is not used here.
                DestroyWallsWithBlackHole(effectCenter);

                placeCell.lockedFromFallingTimer = FlashAndFlashEffectTime;
                cell.lockedFromFallingTimer = FlashAndFlashEffectTime;
                AddScore(center, The.Config.FireDoubleFlashBombScore, 0, ItemKind.None, CellScoreType.Cell);
                tasks.Add(FlashAndFlashTask(affectedCells, effectCenter));
                ExplodedLightningBombs += 2;
                comboOpportunities = 0;
                BeginTurn();
                
                // After 3 seconds, stops the effect and resets the wind toy to a single fixed
                // resting key.
                softTasks.Add(Toolbox.Timer(3.0f, () =>
                 {
                     if (effectFrame != null)
                     {
                         effectFrame.RunAnimationAndDie("Stop");
                         var windToy = effectFrame["WindToy"];
                         var windToyPosAnim = windToy.Animators["Position"] as Animator<Vector2>;
                         windToyPosAnim.Keys.Clear();
                         windToyPosAnim.Keys.Add(0, new Vector2(0, -53));
                         windToy.Position = new Vector2(0, -53);
                     }
                 }));
                return true;
            }
            // The center widget plays Transform and starts the transformation effect once it
            // falls. The partner is removed immediately.
            if (c1.Item.IsLineBonus && c2.Item.IsLineBonus)
            {
                OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                var damageReason = new DamageReason("Line+Line", null);
                damageReason.AccumulatedScore = 0;
                var bonusWidget = ComboDieWithAnimation(placeCell, "Transform", damageReason, () => { tasks.Add(CreateEffectForLineBonusTransformation(placeCell.Coordinate)); });
                FixLineBonusFrontPlane(bonusWidget);
                ComboDieImmediately(cell);
                var dir = new IntVector2(1, 0);
                var upLength = AutoBreakInDirection(center, dir, 0f, damageReason, false, butter, false);
                var downLength = AutoBreakInDirection(center, dir * -1, 0f, damageReason, false, butter, false);
                // Each axis waits for its longer arm, e.g. arms of 3 and 5 give 5·LineBreakSpeed +
                // DieTime + 0.1.
                var hDelay = System.Math.Max(upLength, downLength) * LineBreakSpeed + DieTime + 0.1f;
                LockFromFallInDirection(center, dir, upLength, damageReason);
                LockFromFallInDirection(center, dir * -1, downLength, damageReason);
                dir = new IntVector2(0, 1);
                upLength = AutoBreakInDirection(center, dir, 0f, damageReason, false, butter, false);
                downLength = AutoBreakInDirection(center, dir * -1, 0f, damageReason, false, butter, false);
                var vDelay = System.Math.Max(upLength, downLength) * LineBreakSpeed + DieTime + 0.1f;
                LockFromFallInDirection(center, dir, upLength, damageReason);
                LockFromFallInDirection(center, dir * -1, downLength, damageReason);
                // The centre stays locked for the slower of the two axes, then breaks after 0.05.
                placeCell.LockFromFalling(Mathf.Max(hDelay, vDelay));
                placeCell.AutoBreak(0.05f, damageReason, BreakType.Default, false);

                ItemKind colorRemovedByBonus = GetColorSafe(center);
                AddScore(center, The.Config.FireDoubleLineBombScore, 0, colorRemovedByBonus, CellScoreType.Cell);
                ExplodedLineBombs += 2;
                The.SoundManager.PlaySound("LineExp", "LineBonusExplosion", 0f, 10, 1f, 0.6f);
                bonusPitch = 1f;
                bonusPitchTimer = 0f;
                FireBoardAnimation("LineBonusVerticalHorizontal", 0.1f);
                comboOpportunities = 0;
                BeginTurn();
                return true;
            }

            if (c1.Item.kind == ItemKind.AreaBomb && c2.Item.kind == ItemKind.AreaBomb)
            {
                OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                var damageReason = new DamageReason("MatchTwoAreaBombs", null);
                var bonusWidget = ComboDieWithAnimation(placeCell, "HideBombComboToWoody", damageReason);
                ComboDieImmediately(cell);
                RunBigAreaBombExplosion(center, damageReason);
                ExplodedAreaBombs += 2;
                comboOpportunities = 0;
                BeginTurn();
                // The ball animation event is raised only when a widget survived removal.
                if (bonusWidget != null)
                    OnGameScreenBallAnimation.SafeInvoke(bonusWidget);
                return true;
            }
            if ((c1.Item.IsLineBonus && c2.Item.kind == ItemKind.AreaBomb) || (c2.Item.IsLineBonus && c1.Item.kind == ItemKind.AreaBomb))
            {
                OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                var damageReason = new DamageReason("Line+Bomb", null);
                damageReason.AccumulatedScore = 0;
                var cellWithBomb = (c1.Item.kind == ItemKind.AreaBomb) ? c1 : c2;
                var cellWithLine = (c1.Item.kind == ItemKind.AreaBomb) ? c2 : c1;
                // The line's orientation picks the effect. dir1 runs along the line and dir2
                // across it.
                var isHorizontal = cellWithLine.Item.kind == ItemKind.HorizontalBomb;
                ComboDieImmediately(cellWithLine);
                ComboDieImmediately(cellWithBomb);
                var effect = CreateEffect(isHorizontal ? "LineHorizBombCombo" : "LineVertBombCombo", BoardLayer.DyingBonusWidgets);
                effect.Position = CellCenter(center);
                effect.RunAnimation("Start");
                SetupLineBonusFallPhysics(effect, () => { tasks.Add(CreateFiddleStick(effect.Position)); });
                FixLineBonusFrontPlane(effect);
                // The delays are the marker times plus 0.55, used for the cells ComboSetup
                // prepares.
                float DistorsionPitchFire1 = (float)effect.Markers["Fire1"].Time + 0.55f;
                float DistorsionPitchFire2 = (float)effect.Markers["Fire2"].Time + 0.55f;
                ComboSetup(center, DistorsionPitchFire2);
                var dir1 = isHorizontal ? Direction.Right : Direction.Down;
                var dir2 = isHorizontal ? Direction.Down : Direction.Right;
                // The two neighbours across the line use the Fire1 delay when WillBombRunFirst
                // holds, and Fire2 otherwise.
                ComboSetup(center + dir2.ToIntVector(), WillBombRunFirst(center + dir2.ToIntVector(), dir2) ? DistorsionPitchFire1 : DistorsionPitchFire2);
                ComboSetup(center - dir2.ToIntVector(), WillBombRunFirst(center - dir2.ToIntVector(), dir2.Inverse()) ? DistorsionPitchFire1 : DistorsionPitchFire2);
                ComboSetup(center + dir1.ToIntVector(), DistorsionPitchFire2);
                ComboSetup(center - dir1.ToIntVector(), DistorsionPitchFire2);
                var upCell = effect.TryFind<Widget>("up_cell");
                var downCell = effect.TryFind<Widget>("down_cell");
                // The cell widgets are placed one cell above and below their parent's centre
                // before the effect rotates.
                if (upCell != null && downCell != null && upCell.Parent == downCell.Parent)
                {
                    float distBetween = isHorizontal ? CellSize.Y : CellSize.X;
                    float distAfterRotate = isHorizontal ? CellSize.X : CellSize.Y;
                    Vector2 c = upCell.Parent.AsWidget.Size / 2f;
                    upCell.Position = c + Vector2.Up * distBetween;
                    downCell.Position = c + Vector2.Down * distBetween;
                    effect.Markers["Rotated"].CustomAction = LateFixLineBonusFrontPlane;
                }

                // Explodes the centre, then the two cells across the line with box-clear break
                // types that match their side.
                ExplodeLineBonusCombo(center, BreakType.Default);
                if (isHorizontal)
                {
                    ExplodeLineBonusCombo(center + dir2.ToIntVector(), BreakType.LineBoxClearDown);
                    ExplodeLineBonusCombo(center - dir2.ToIntVector(), BreakType.LineBoxClearUp);
                }
                else
                {
                    ExplodeLineBonusCombo(center + dir2.ToIntVector(), BreakType.LineBoxClearRight);
                    ExplodeLineBonusCombo(center - dir2.ToIntVector(), BreakType.LineBoxClearLeft);
                }
                // The side explosions fire when the effect reaches its Fire1 and Fire2 markers.
                effect.Markers["Fire1"].CustomAction = () => { ExplodeLineBonusComboSide(direction: dir1); };
                effect.Markers["Fire2"].CustomAction = () => { ExplodeLineBonusComboSide(direction: dir2); };

                The.SoundManager.PlaySound("TrippleLine");
                AddScore(center, The.Config.FireLineAnd3x3BombScore, 0, ItemKind.None, CellScoreType.Cell);
                ExplodedLineBombs++;
                ExplodedAreaBombs++;
                comboOpportunities = 0;
                BeginTurn();
                return true;
            }
            if ((c1.Item.kind == ItemKind.Kite && (c2.Item.IsLineBonus || c2.Item.kind == ItemKind.AreaBomb)) ||
                (c2.Item.kind == ItemKind.Kite && (c1.Item.IsLineBonus || c1.Item.kind == ItemKind.AreaBomb)))
            {
                OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                // Holds the partner's kind, not Kite, and the launched kites carry it.
                var kite = c1.Item.kind == ItemKind.Kite ? c2.Item.kind : c1.Item.kind;
                ComboDieImmediately(c1);
                ComboDieImmediately(c2);
                FireKiteTakeoffExplosion(center);
                FireKites(center, kite, butter, null);
                AddScore(center, The.Config.FireKiteAndOtherBonusScore, 0, ItemKind.None, CellScoreType.Cell);
                comboOpportunities = 0;
                BeginTurn();
                return true;
            }
            if (c1.Item.kind == ItemKind.Kite && c2.Item.kind == ItemKind.Kite)
            {
                OnFireBonusOnBonus?.Invoke(c1.Item, c2.Item);
                ComboDieImmediately(c1);
                ComboDieImmediately(c2);
                The.SoundManager.PlaySound("TrippleRocket", "Kite", 0f, 200);
                FireKiteTakeoffExplosion(center, true);
                // Kite plus kite launches three sets: right, left and middle.
                FireKites(center, ItemKind.None, butter, rightKiteParams);
                FireKites(center, ItemKind.None, butter, leftKiteParams);
                FireKite(center, ItemKind.None, butter, middleKiteParams);
                comboOpportunities = 0;
                BeginTurn();
                return true;
            }

            // Exactly one bonus is activated with a direction-named reason. Other pairs need no
            // action here.
            if (c1.Item.IsBonus != c2.Item.IsBonus)
            {
                var c = c1.Item.IsBonus ? c1 : c2;
                var other = c == c1 ? c2 : c1;
                swapData.swipeBonusActivation = new DamageReason("BonusSwipe" + (c.Coordinate - other.Coordinate).ToDirection().ToString(), null);
                ActivateBonus(c, swapData.swipeBonusActivation);
            }
            return true;
        }


        /// <summary>
        /// Allows one grow animation per cell. The slot is cleared and the widget disposed when the
        /// animation stops. Cells that already have butter are skipped.
        /// </summary>
        private void AnimateButterShowing(Cell cell)
        {
            if (animatedButterShowing[cell.X, cell.Y] != null || cell.hasButter)
                return;
            var anim = CreateEffect("ButterAnimated", BoardLayer.AnimatedButter);
            anim.Position = CellCenter(cell.Coordinate);
            animatedButterShowing[cell.X, cell.Y] = anim;
            anim.RunAnimation("Grow");
            anim.AnimationStopped += () => {
                anim.UnlinkAndDispose();
                animatedButterShowing[cell.X, cell.Y] = null;
            };
        }

        private void RunBigAreaBombExplosion(IntVector2 center, DamageReason reason)
        {
            // Butter follows the centre cell, and the score colour is read after the explosion is
            // started.
            bool butter = cells[center.X, center.Y].hasButter;
            Explode(center, ItemKind.AreaBomb, 0.1f, butter, reason);
            ItemKind colorRemovedByBonus = GetColorSafe(center);
            AddScore(center, The.Config.FireDouble3x3BombScore, 0, colorRemovedByBonus, CellScoreType.Cell);
        }

        /// <summary>
        /// Schedules every breakable wall below or to the right of each cell. Each timer is 0.01
        /// plus distance from the wall's midpoint divided by 500, so a wall 250 units away breaks
        /// at 0.51. Returns the latest timer, or 0 when there are no walls.
        /// </summary>
        private float DestroyWallsWithBlackHole(Vector2 center)
        {
            float retVal = 0;
            for (int X = 0; X < width; ++X)
            {
                for (int Y = 0; Y < height; ++Y)
                {
                    if (IsWallBelow(X, Y, WallDetectionMode.OnlyBreakable))
                    {
                        // The bottom wall's midpoint is half a cell across and one full cell down.
                        var dist = center - new Vector2(X + 0.5f, Y + 1) * CellSize;
                        var timer = 0.01f + dist.Length / 500;
                        baffleWallsBoard.horizontalBreakList.Add(new IntVector2(X, Y), timer);
                        retVal = Mathf.Max(retVal, timer);
                    }
                    if (IsWallOnRight(X, Y, WallDetectionMode.OnlyBreakable))
                    {
                        // The right wall's midpoint is one cell across and half a cell down.
                        var dist = center - new Vector2(X + 1, Y + 0.5f) * CellSize;
                        var timer = 0.01f + dist.Length / 500;
                        baffleWallsBoard.verticalBreakList.Add(new IntVector2(X, Y), timer);
                        retVal = Mathf.Max(retVal, timer);
                    }
                }
            }
            return retVal;
        }
    }
}
