/*
 * Tracks goal progress for the game screen, as one part of the partial GameScreen class.
 * Predicates match board goals to items and walkers, and the Count and Remaining getters read
 * counters from board and targets from Info. Remaining is computed as target minus count and is
 * not clamped. Event handlers move marble counts into matchedMarbles, swap characters when walkers
 * die, gate power-up clicks and show or hide the bonus combo tip through the shared
 * activeExtraComboHighlight field.
 */
using Lime;
using Action = System.Action;
using System;
using System.Linq;
using Match;
using Match.Testing;

namespace Match.ScreensAndDialogs.GameScreen
{
    public partial class GameScreen : Dialog
    {
        private bool IsMarbleGoal(BoardGoal g, Item item)
        {
            // A goal matches when its type equals the goal type derived from the item's kind. The
            // goal's id is not compared.
            return g.Type == BoardGoal.GetGoalType(item.kind);
        }

        private void StartMarbleFlight(Item item, Widget anim)
        {
            anim.Visible = true;
            // The handler is attached after the animation starts. The marble is counted only when
            // the "Start" animation stops, not when the flight begins.
            anim.RunAnimation("Start");
            anim.AnimationStopped += () => OnMarbleMatched(item, anim);
        }

        private void OnMarbleMatched(Item item, Widget anim)
        {
            // The item kind's numeric value is used as the index into matchedMarbles. Kinds
            // outside the array are not counted, but their animation is still disposed.
            int idx = (int)item.kind;
            if (idx >= 0 && idx < matchedMarbles.Length)
            {
                ++matchedMarbles[idx];
            }
            if (anim != null)
            {
                anim.UnlinkAndDispose();
            }
        }

        private bool IsDropGoal(BoardGoal g, Item item)
        {
            // Drop goals also need matching ids, so one board can hold several separate drop
            // goals.
            return (g.Type == GoalType.Drop) && (g.GoalId == item.GoalId);
        }

        private bool IsWalkerGoal(BoardGoal g, Walker walker)
        {
            // The walker is matched through its parent's GoalId, not through an id on the walker
            // itself.
            return g.Type == GoalType.Walker && g.GoalId == walker.Parent.GoalId;
        }

        private void OnWalkerKilled(Walker walker, Widget anim)
        {
            if (Info.IsKbLevel && walkersInKBChars)
            {
                string id = walker.Graphic.Id;
                // Only walkers whose graphic id has an entry in walkerToKBChar change the right
                // character slot. Any other walker just has its animation disposed.
                if (walkerToKBChar.ContainsKey(id))
                {
                    var slot = kbChars.Right;
                    // If the slot already shows a character, it is hidden first and the new
                    // character is set once the hide animation stops. An empty slot is filled at
                    // once.
                    if (slot.CurrentCharacter != Character.None)
                    {
                        slot.Hide().AnimationStopped += () =>
                        {
                            slot.CurrentCharacter = walkerToKBChar[id];
                            slot.Show();
                            // The princess walker plays its own curtsy animation, and every other
                            // character plays "Init".
                            if (id == "ChibiLGMPrincess")
                            {
                                slot.RunAnimation("AlienCurtsy_Both");
                            }
                            else
                            {
                                slot.RunAnimation("Init");
                            }

                        };
                    }
                    else
                    {
                        slot.CurrentCharacter = walkerToKBChar[id];
                        slot.Show();
                        if (id == "ChibiLGMPrincess")
                        {
                            slot.RunAnimation("AlienCurtsy_Both");
                        }
                        else
                        {
                            slot.RunAnimation("Init");
                        }
                    }
                }
            }

            // The kill animation is disposed straight away. It does not wait for the slot's hide
            // or show sequence.
            anim.UnlinkAndDispose();
        }

        private void OnBallAnimationStarted(Widget ani)
        {
            ani.AnimationStopped += () => Root["BallBack"].RunAnimation("Jump");
            Widget container = Root["BoardContainerGroup"];
            // The board container's layer is saved, raised to 4, then restored when the one-second
            // timer added to Root.Tasks fires. The restore uses the value saved at this call.
            int savedLayer = container.Layer;
            container.Layer = 4;
            Root.Tasks.Add(Toolbox.Timer(1f, () => container.Layer = savedLayer));
        }

        private bool HasActiveGoal(ItemKind kind)
        {
            // Returns true only when at least one goal of the kind's goal type is still
            // incomplete.
            return Goals.Exists(g => g.Type == BoardGoal.GetGoalType(kind) && !g.IsCompleted);
        }

        private int GetScoreCount()
        {
            return board.DisplayScore;
        }

        private int GetScoreRemaining()
        {
            // The score gap is divided by 10 with integer division. For example, scoreGoal 5000
            // and DisplayScore 3250 give 1750 / 10 = 175.
            return (Info.scoreGoal - board.DisplayScore) / 10;
        }

        private int GetButterRemaining()
        {
            // Once more tiles are filled than fillWithButterGoal, the result is negative.
            return fillWithButterGoal - GetTilesFilledWithButter();
        }

        private int GetStonesPathLength()
        {
            return GetStonesTotalPathLength(-1);
        }

        private int GetWalkersHp()
        {
            return GetWalkersHitPoints(-1);
        }

        private int GetResource1Count()
        {
            return GetResourceScore(ResourceType.Resource1, false);
        }

        private int GetResource1Remaining()
        {
            return Info.resource1Goal - GetResourceScore(ResourceType.Resource1, false);
        }

        private int GetResource2Count()
        {
            return GetResourceScore(ResourceType.Resource2, false);
        }

        private int GetResource2Remaining()
        {
            return Info.resource2Goal - GetResourceScore(ResourceType.Resource2, false);
        }

        private int GetResource3Count()
        {
            return GetResourceScore(ResourceType.Resource3, false);
        }

        private int GetResource3Remaining()
        {
            return Info.resource3Goal - GetResourceScore(ResourceType.Resource3, false);
        }

        private int GetLineBombsCount()
        {
            return board.ExplodedLineBombs;
        }

        private int GetLineBombsRemaining()
        {
            return Info.LineBonusGoal - board.ExplodedLineBombs;
        }

        private int GetAreaBombsCount()
        {
            return board.ExplodedAreaBombs;
        }

        private int GetAreaBombsRemaining()
        {
            return Info.BombBonusGoal - board.ExplodedAreaBombs;
        }

        private int GetKitesCount()
        {
            return board.ExplodedKites;
        }

        private int GetKitesRemaining()
        {
            return Info.KiteBonusGoal - board.ExplodedKites;
        }

        private int GetLightningBoltsCount()
        {
            return board.ExplodedLightningBombs;
        }

        private int GetLightningBoltsRemaining()
        {
            return Info.LightningBonusGoal - board.ExplodedLightningBombs;
        }

        private int GetTrashCount()
        {
            return board.RemovedTrashCount;
        }

        private int GetTrashRemaining()
        {
            return Info.TrashGoal - board.RemovedTrashCount;
        }

        private int GetObstacleCount()
        {
            return board.RemovedObstacleCount;
        }

        private int GetWafflesCount()
        {
            return board.RemovedWafflesCount;
        }

        private int GetIceCount()
        {
            return board.RemovedIceCount;
        }

        private int GetWallCount()
        {
            return board.RemovedWallCount;
        }

        private int GetEggsCount()
        {
            return board.RemovedEggs;
        }

        private int GetNonDesertCellsCount()
        {
            // Total cells minus desert cells. For example, 64 cells with 10 desert cells give 54.
            return board.NumCells(false) - board.NumDesertCells(false);
        }

        private int GetDesertCellsCount()
        {
            return board.NumDesertCells(false);
        }

        private int GetNonSandCellsCount()
        {
            // Works like the desert count, but uses sand tiles.
            return board.NumCells(false) - board.NumSandTiles(false);
        }

        private int GetSandTilesCount()
        {
            return board.NumSandTiles(false);
        }

        private Widget GetScoreFlightTarget()
        {
            return scoremeter.FlyingScoreTarget;
        }

        private bool ShouldSuppressMatchTips()
        {
            // Tips are hidden if any one condition holds: an explicit flag, a pending final
            // power-up, or a valid final power-up highlight cell.
            return suppressMatchTips
                || powerUpsController.FinalPowerUp.HasValue
                || board.FinalPowerUpHighlightPos != LogicBoard.InvalidCell;
        }

        private void OnPowerUpButtonClicked(object sender, PowerUpButton button)
        {
            // The click goes through when there is no board, when the board is not squeezed, or
            // when this power-up is in the squeeze allow-list. It is still ignored while winning
            // animations are locked.
            if (board == null || !board.IsSqueezed || board.AllowedBonusesInSqueeze.Contains(button.PowerUp))
            {
                if (!lockWinningAnimations)
                {
                    // The tutorial callback runs before activation. The null-conditional operators
                    // allow for a null board, which the check above lets through.
                    board?.TutorialConditionDone?.Invoke();
                    ActivatePowerUp(button);
                }
            }
        }

        private void OnBoardMulticomboReached(int comboCounter)
        {
            OnBoardMulticombo(comboCounter, false);
        }

        private void OnBoardCombo(int combo)
        {
            // Combos from the bot's test turns are kept out of the summary.
            if (!Bot.MadeTestTurn)
            {
                ComboSummary.AddCombo(combo);
            }
        }

        private int GetCornerstonesRemaining(int target, int id)
        {
            // Counts only the cornerstones with the given id against the caller's target.
            return target - board.NumCornerstones(false, id);
        }

        private int GetWalkersRemaining(int target, int id)
        {
            return target - board.NumWalkers(false, id);
        }

        private int GetMarbleRemaining(ItemKind kind)
        {
            return Info.MarbleCountGoal - GetMarbleCount(kind);
        }

        private int GetMarbleRemaining2(ItemKind kind)
        {
            // Uses the same marble count as GetMarbleRemaining, measured against the second marble
            // target.
            return Info.MarbleCountGoal2 - GetMarbleCount(kind);
        }

        private void OnBonusHighlighted(ItemKind kind1, ItemKind kind2)
        {
            // The shown tip is stored so that UnhighlightBonus can hide the same widget later.
            activeExtraComboHighlight = Root["BonusComboTip"];
            activeExtraComboHighlight.RunAnimation("Show");
            ShowBonusKindIcon(kind1, activeExtraComboHighlight["LeftBonuses"]);
            ShowBonusKindIcon(kind2, activeExtraComboHighlight["RightBonuses"]);
        }

        private void UnhighlightBonus()
        {
            if (activeExtraComboHighlight != null)
            {
                activeExtraComboHighlight.RunAnimation("Hide");
                // The field is cleared, so repeated calls do nothing until another bonus is
                // highlighted.
                activeExtraComboHighlight = null;
            }
        }
    }
}
