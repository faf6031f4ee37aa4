/*
 * Handles what happens to cells and items around blockers and player tools. Die is the hub: it
 * picks how a cell's item dies, collects marbles and soup drops, downgrades or converts trash, and
 * feeds matching blocker bombs and locks. It does this by adding coroutines to tasks, such as
 * CollectBlockerBombItemTask and KeyFlyingIntoLockTask. Those coroutines advance frame by frame
 * and later change shared state like blockerBombs, numFlyingKeys and cell blockers. The remaining
 * methods rebuild teleport visuals, spawn tornados, draw the cell selection, play the shovel
 * effect, and answer or perform crane, shovel and double-tap actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lime;
using Yuzu;
using Match.Testing;

namespace Match
{
	public partial class PlayBoard : Board
	{
		/// <summary>
		/// Rebuilds all teleport visuals from scratch: the container is emptied, then each source
		/// cell gets a "TeleportOut" clone and each target cell a "TeleportIn" clone, stored in the
		/// cell's teleportVisual. Because of the else-if, a cell that is both source and target
		/// gets only the out visual.
		/// </summary>
		private void UpdateTeleports()
		{
			teleportsContainer.Nodes.Clear();
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					Cell cell = cells[x, y];
					if (cell != null)
					{
						if (cell.teleportSource != LogicBoard.InvalidCell)
						{
							Widget teleportVisual = ((Widget)BoardAnimsFrame)["TeleportOut"].Clone() as Widget;
							// The out visual sits half a cell against the fall direction; the in
							// visual below sits half a cell along it.
							teleportVisual.Position = CellCenter(x, y) + DirectionHelpers.ToVector(cell.FallDirection) * -0.5f * CellSize;
							teleportVisual.Rotation = DirectionHelpers.ToAngleDeg(cell.FallDirection) - 90; 
							teleportVisual.RunAnimation("Start");
							teleportVisual["TeleportBack"].Layer = 22;
							teleportVisual["TeleportAdd"].Layer = 22;
							teleportsContainer.AddNode(teleportVisual);
							cell.teleportVisual = teleportVisual;
						}
						else if (cell.teleportTarget != LogicBoard.InvalidCell)
						{
							Widget teleportVisual = ((Widget)BoardAnimsFrame)["TeleportIn"].Clone() as Widget;
							teleportVisual.Position = CellCenter(x, y) + DirectionHelpers.ToVector(cell.FallDirection) * 0.5f * CellSize;
							teleportVisual.Rotation = DirectionHelpers.ToAngleDeg(cell.FallDirection) - 90; 
							teleportVisual.RunAnimation("Start");
							teleportVisual["TeleportBack"].Layer = 22;
							teleportVisual["TeleportAdd"].Layer = 22;
							teleportsContainer.AddNode(teleportVisual);
							cell.teleportVisual = teleportVisual;
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts the break animation only when the chain widget is idle, so repeated calls during
		/// a break do not restart it; secondLevel selects "Level2Break".
		/// </summary>
		private void DestroyBlockerBombChain(Item blocker, bool secondLevel)
		{
			Widget chainWidget = blocker.widget["Chain"];
			if (chainWidget.CurrentAnimation == null)
			{
				chainWidget.RunAnimation(secondLevel ? "Level2Break" : "Break");
			}
		}

		/// <summary>
		/// The item is captured before the state change so its coordinates can be used for the
		/// blasts. It is removed from blockerBombs in both cases, so Die stops feeding it. Only an
		/// explosion fires the horizontal and vertical line bonuses and raises
		/// AfterBlockerBombBlast.
		/// </summary>
		private void DieBlockerBomb(Cell cell, bool explode)
		{
			Item item = cell.Item;
			cell.state = CellState.Dying;
			cell.Item.widget.RunAnimation("Blast");
			if (explode)
			{
				FireLineBonus(GetCellCoords(item), new IntVector2(1, 0));
				FireLineBonus(GetCellCoords(item), new IntVector2(0, 1));
			}
			blockerBombs.Remove(cell.Item);
			if (explode)
			{
				AfterBlockerBombBlast.SafeInvoke();
			}
		}

		/// <summary>
		/// Returns at once for an empty cell. A blocker bomb is passed to DieBlockerBomb, and a
		/// shovel removes it without exploding. Every other item takes either the spiral path or
		/// the normal path. Only the normal path does collection, death animation, blocker-bomb
		/// feeding and key handling.
		/// </summary>
		private void Die(Cell cell, DamageReason damageReason, BreakType attribute = BreakType.Default, MatchInfo info = null, IntVector2? spawnBonus = null)
		{
			bool damageBreak = attribute == BreakType.FlashAndFlash;
			bool tornado = attribute == BreakType.Tornado;
			bool dieImmediately = attribute == BreakType.FlashAndFlashFinish;
			bool shovel = attribute == BreakType.Shovel;
			if (cell.Item == null)
			{
				return;
			}
			if (cell.Item.kind == ItemKind.ItemBlockerBombKind)
			{
				DieBlockerBomb(cell, !shovel);
				return;
			}
			// FlashAndFlash sends non-trash items and Trash1 items into a spiral death, with a
			// random speed between ComboHighlightTime and 2.5. Frozen items are left untouched.
			if (damageBreak && (!cell.Item.IsTrash || cell.Item.kind == ItemKind.ItemTrash1Kind))
			{
				if (cell.IsItemFrozen)
				{
					return;
				}
				cell.state = CellState.DyingSpiral;
				cell.timer = 0f;
				cell.spiralDyingSpeed = Mathf.RandomFloat(ComboHighlightTime, 2.5f);
			}
			else
			{
				// Tornado breaks skip resource collection and the time bonus entirely.
				if (!tornado)
				{
					Item item = cell.Item;
					// Only items without a turn limit are collected. A montpensier item always
					// counts toward CollectedSoupDrops, but it animates away only when a
					// CollectedSoupDrop handler exists and CanCollectSoupDrop is absent or returns
					// true.
					if (item.turnLimit == 0)
					{
						if (item.montpensier)
						{
							The.Progress.CollectedSoupDrops++;
							if (CollectedSoupDrop != null && (CanCollectSoupDrop == null || (CanCollectSoupDrop != null && CanCollectSoupDrop.Invoke())))
							{
								AnimateItem(item, GetMarbleAnimationWidget(item.kind), "Dropped", BoardLayer.AnimatedItems);
								Widget cloneDropForAnimation = item.widget;
								UnAnimateItem(item);
								item.IsCollected = true;
								CollectedSoupDrop(item.position, cloneDropForAnimation);
							}
						}
						else if (item.IsMarble && (int)item.kind < MatchedMarbles.Length && !cell.IsItemFrozen)
						{
							MatchedMarbles[(int)cell.Item.kind]++;
							if (CollectedResource != null && CollectedResource(item, spawnBonus, false))
							{
								item.IsCollected = true;
								UnAnimateItem(item);
								ITexture marbleTexture;
								Vector2 itemSize;
								GetItemTextureAndSize(item, out marbleTexture, out itemSize, MarbleTextureType.OnlyShadow);
								if (marbleTexture != null)
								{
									Widget marbleAnim = CreateEffect("DisappearingMarbleShadow", BoardLayer.Items);
									Widget marbleWidget = marbleAnim["Marble"];
									marbleWidget.Texture = marbleTexture;
									marbleWidget.Size = itemSize;
									marbleAnim.Position = item.position;
									marbleAnim.RunAnimationAndDie("Start");
								}
							}
						}
					}
					if (item.timeBonus)
					{
						// The flag is cleared before the event so the bonus is granted once per
						// item.
						item.timeBonus = false;
						if (OnTimeBonus != null)
						{
							OnTimeBonus(item.position);
						}
					}
				}
				TutorialConditionDone.SafeInvoke();
				// FlashAndFlashFinish and frozen items get no death visuals, although the
				// collection above has already happened.
				if (!dieImmediately && !cell.IsItemFrozen)
				{
					bool deathAnimation = true;
					if (cell.Item.IsTrash)
					{
						deathAnimation = false;
						// Damage is 1 unless the reason text is "FlashTaskTrashLv" followed by a
						// number, which int.Parse reads; a non-numeric suffix throws.
						int damageLevel = 1;
						if (damageReason != null && damageReason.ToString().StartsWith("FlashTaskTrashLv"))
						{
							damageLevel = int.Parse(damageReason.ToString().Substring("FlashTaskTrashLv".Length));
						}
						// Downgrade path for trash with no modifier that is not hit by a shovel.
						// For example, with damage 1 and the new TrashLevel at 2, the animation is
						// "Plasticine_3To2". The item stays on the board, so deathAnimation
						// remains false.
						if (Item.GetTrashLevel(cell.Item.kind) > damageLevel && (int)cell.Item.modifier == 0 && !shovel)
						{
							cell.Item.kind -= damageLevel;
							int newLevel = cell.Item.TrashLevel;
							string animation = string.Format("Plasticine_{0}To{1}", newLevel + 1, newLevel);
							AnimateItem(cell.Item, GetMarbleAnimationWidget(cell.Item.kind), animation, BoardLayer.AnimatedItems);
							Item item = cell.Item;
							if (!Bot.FrameSkipMode)
							{
								cell.Item.widget.AnimationStopped += delegate()
								{
									UnAnimateItem(item);
								};
							}
							// Sets lockedFromFallingTimer to DefaultShakeEffectTime while the
							// downgrade plays.
							cell.lockedFromFallingTimer = DefaultShakeEffectTime;
						}
						else
						{
							// A "Breakable Trash" reason whose parent text starts with "Match: "
							// turns the trash into the matched kind, read from the text after that
							// 7-character prefix. Enum.Parse throws if the name is not an
							// ItemKind. The item then has a 0.5 s DontMatchTimer and a 0.55 s fall
							// lock.
							if (damageReason != null && damageReason.ToString() == "Breakable Trash" && damageReason.Parent != null && damageReason.Parent.ToString().StartsWith("Match: "))
							{
								ItemKind newKind = (ItemKind)Enum.Parse(typeof(ItemKind), damageReason.Parent.ToString().Substring(7));
								cell.Item.kind = newKind;
								cell.Item.DontMatchTimer = 0.5f;
								cell.lockedFromFallingTimer = 0.55f;
								if (cell.Item.widget != null)
								{
									TexturizeMarble(cell.Item.widget, GetMarbleTexture(cell.Item.kind, MarbleTextureType.ItemWithShadow), "Marble");
									Colorize(cell.Item.widget, cell.Item.kind, 1f);
								}
								AnimateItem(cell.Item, GetMarbleAnimationWidget(cell.Item.kind), "Plasticine", BoardLayer.AnimatedItems);
								Item item = cell.Item;
								if (item.widget != null)
								{
									item.widget.AnimationStopped += delegate()
									{
										UnAnimateItem(item);
									};
									TexturizeMarble(item.widget, GetMarbleTexture(item.kind, MarbleTextureType.OnlyItem), "Marble_noshadow");
									TexturizeMarble(item.widget, GetMarbleTexture(item.kind, MarbleTextureType.Plasticine), "Marble_Plasticine_noshadow");
								}
							}
							else 
							{
								// Trash that is neither downgraded nor converted dies normally;
								// RemovedTrashCount grows in both removal cases.
								deathAnimation = true;
							}
							RemovedTrashCount++;
						}
						playPaperTrashRemoveSound = true;
					}
					if (deathAnimation)
					{
						cell.state = CellState.Dying;
						cell.timer = 0f;
						if (cell.Item.turnLimit > 0)
						{
							// Items with a turn limit use the timed or ice-bomb marble widget and
							// set playBombOffSound.
							AnimateItem(cell.Item, cell.Item.iceBomb ? "IceBombMarble" : "TimedMarble", "Matched", BoardLayer.AnimatedItems);
							playBombOffSound = true;
						}
						else if (spawnBonus != null)
						{
							// The collapse animation points toward the cell where the bonus
							// spawns. For example, an offset whose sign equals IntVector2.Right
							// plays "CollapseRight". AdjustCollapseAnimation then stretches the
							// motion to cover the whole offset. A zero offset collapses in place
							// with no adjustment.
							IntVector2 offset = spawnBonus.Value - new IntVector2(cell.X, cell.Y);
							IntVector2 dir = Toolbox.Sign(offset);
							string animation = null;
							bool adjustAnimation = true;
							if (dir == IntVector2.Right)
							{
								animation = "CollapseRight";
							}
							else if (dir == IntVector2.Left)
							{
								animation = "CollapseLeft";
							}
							else if (dir == IntVector2.Up)
							{
								animation = "CollapseUp";
							}
							else if (dir == IntVector2.Down)
							{
								animation = "CollapseDown";
							}
							else if (dir == IntVector2.Right + IntVector2.Down)
							{
								animation = "CollapseRightDown";
							}
							else if (dir == IntVector2.Left + IntVector2.Up)
							{
								animation = "CollapseLeftUp";
							}
							else if (dir == IntVector2.Left + IntVector2.Down)
							{
								animation = "CollapseLeftDown";
							}
							else if (dir == IntVector2.Right + IntVector2.Up)
							{
								animation = "CollapseRightUp";
							}
							else if (dir == IntVector2.Zero)
							{
								animation = "CollapseCenter";
								adjustAnimation = false;
							}
							else
							{
								animation = "Match";
								adjustAnimation = false;
							}
							AnimateItem(cell.Item, GetMarbleAnimationWidget(cell.Item.kind), animation, BoardLayer.DyingItems);
							// Adjustment runs only when the widget really plays the requested
							// animation, because AdjustCollapseAnimation reads markers from
							// CurrentAnimation and throws on missing ones.
							if ((adjustAnimation && cell.Item.widget != null) && cell.Item.widget.CurrentAnimation == animation)
							{
								AdjustCollapseAnimation(cell.Item.widget, offset);
							}
							Widget animationWidget = CreateEffect("SpawnBonusDamage", BoardLayer.CellDeathHighlights);
							animationWidget.Position = CellCenter(cell.Coordinate);
							// Scaling by CellSize / Size makes the effect cover exactly one cell.
							animationWidget.Scale *= CellSize / animationWidget.Size;
							animationWidget.RunAnimationAndDie("Start");
						}
						else
						{
							// Line clears alternate their Up/Down or Left/Right variants in a
							// checkerboard by (X + Y) % 2. For example, cell (1,2) gives 3, which
							// is odd and picks the second variant. Horizontal box clears use a
							// fixed variant.
							if (((int)cell.Item.kind >= 0 || cell.Item.IsTrash) && !cell.Item.IsCollected)
							{
								string animationName = null;
								switch (attribute)
								{
									case BreakType.LineHorizontalLeft:
										animationName = (cell.X + cell.Y) % 2 == 0 ? "MatchLineHorizontalLeftUp" : "MatchLineHorizontalLeftDown";
										break;
									case BreakType.LineBoxClearLeft:
										animationName = "MatchLineHorizontalLeftDown";
										break;
									case BreakType.LineHorizontalRight:
										animationName = (cell.X + cell.Y) % 2 == 0 ? "MatchLineHorizontalRightUp" : "MatchLineHorizontalRightDown";
										break;
									case BreakType.LineBoxClearRight:
										animationName = "MatchLineHorizontalRightDown";
										break;
									case BreakType.LineVerticalUp:
									case BreakType.LineBoxClearUp:
										animationName = (cell.X + cell.Y) % 2 == 0 ? "MatchLineVerticalUpLeft" : "MatchLineVerticalUpRight";
										break;
									case BreakType.LineVerticalDown:
									case BreakType.LineBoxClearDown:
										animationName = (cell.X + cell.Y) % 2 == 0 ? "MatchLineVerticalDownLeft" : "MatchLineVerticalDownRight";
										break;
									case BreakType.Shovel:
										animationName = "FastMatch";
										break;
									case BreakType.Flash:
										animationName = "Explosion";
										break;
									default:
										animationName = cell.Item.justLanded ? "MatchFalling" : "Match";
										break;
								}
								AnimateItem(cell.Item, GetMarbleAnimationWidget(cell.Item.kind), animationName, BoardLayer.DyingItems);
							}
							else if (cell.Item.kind == ItemKind.ItemFlashBombKind && damageReason.ToString().StartsWith("FlashTask"))
							{
								RemoveBonusWidget(cell.Item, "Flash");
							}
						}
						if (cell.Item.IsMarble || cell.Item.IsLineBonus)
						{
							// Marbles and line bonuses dying next to galantine queue a delayed
							// galantine break on softTasks.
							if (HaveGalantineNearby(cell.Coordinate))
							{
								softTasks.Add(DelayedBreakGalantineTask(cell.Coordinate, damageReason, info));
							}
						}
					}
				}
				// The prioritized bomb wins if it is still active, wants this kind, is not full
				// and is not on ice; otherwise the first such bomb is used. Progress rises
				// immediately, while collected items rise only when the flight ends. This way
				// bombs already full with items in flight stop accepting more.
				Item item2 = null;
				if (prioritizedBlockerBomb != null && blockerBombs.Contains(prioritizedBlockerBomb) && prioritizedBlockerBomb.blockerBombBasisItemKind == cell.Item.kind && prioritizedBlockerBomb.blockerBombProgress != BlockerBombCapacity && !prioritizedBlockerBomb.cell.IsIce)
				{
					item2 = prioritizedBlockerBomb;
				}
				if (item2 == null)
				{
					item2 = blockerBombs.FirstOrDefault((Item i) => i.blockerBombBasisItemKind == cell.Item.kind && i.blockerBombProgress != BlockerBombCapacity && !i.cell.IsIce);
				}
				if (item2 != null)
				{
					item2.blockerBombProgress++;
					tasks.Add(CollectBlockerBombItemTask(item2, cell.Item));
				}
				// A key is sent only from a dying cell. KeyIncoming reserves the lock so other
				// keys skip it, and HaveKey is cleared so this key is not sent twice.
				if (cell.Item.HaveKey && (cell.state == CellState.Dying || cell.state == CellState.DyingSpiral))
				{
					IntVector2? lockTarget = FindLockForKey(cell.Item);
					if (lockTarget != null)
					{
						GetCell(lockTarget.Value).KeyIncoming = true;
						numFlyingKeys++;
						cell.Item.HaveKey = false;
						tasks.Add(KeyFlyingIntoLockTask(cell.Item, lockTarget.Value));
					}
				}
			}
		}

		/// <summary>
		/// Retargets the collapse motion so the marble lands on the bonus cell. The animation runs
		/// from its marker to the next non-Play marker. The last MarbleGroup key in that range
		/// moves to start + offset * CellSize, and earlier keys within 1 unit of the old end move
		/// by the same diff so pauses there follow. For example, start (0,0), old end (80,0),
		/// offset (2,0) and CellSize (80,80) give a new end of (160,0) and a diff of (80,0). The
		/// last Whoosh key in the range is shifted by the same diff.
		/// </summary>
		private void AdjustCollapseAnimation(Widget widget, IntVector2 offset)
		{
			MarkerList markers = widget.Markers;
			Marker markerStart = markers.Find(widget.CurrentAnimation);
			Marker markerEnd = null;
			for (int i = markers.IndexOf(markerStart) + 1; i < markers.Count; i++)
			{
				if (markers[i].Action != MarkerAction.Play)
				{
					markerEnd = markers[i];
					break;
				}
			}
			if (markerEnd == null)
			{
				throw new Lime.Exception("No stop marker for {0}", new object[]
				{
					widget.CurrentAnimation
				});
			}
			TypedKeyframeList<Vector2> keyframes = (widget["MarbleGroup"].Animators["Position", null] as Animator<Vector2>).Keys;
			int indexStart = keyframes.FindLastIndex((Keyframe<Vector2> kf) => kf.Frame == markerStart.Frame);
			int indexEnd = keyframes.FindLastIndex((Keyframe<Vector2> kf) => kf.Frame <= markerEnd.Frame && kf.Frame > markerStart.Frame);
			if (indexStart == -1 || indexEnd == -1)
			{
				throw new Lime.Exception("Incorrect \"MarbleGroup\" position animation for {0}", new object[]
				{
					widget.CurrentAnimation
				});
			}
			Vector2 positionStart = keyframes[indexStart].Value;
			Vector2 positionEnd = keyframes[indexEnd].Value;
			Vector2 newPositionEnd = positionStart + (Vector2)offset * CellSize;
			Vector2 diff = newPositionEnd - positionEnd;
			keyframes[indexEnd].Value = newPositionEnd;
			for (int i = indexEnd - 1; i > indexStart; i--)
			{
				Vector2 value = keyframes[i].Value;
				if (NumericExtensions.Abs(value.X - positionEnd.X) < 1f && NumericExtensions.Abs(value.Y - positionEnd.Y) < 1f)
				{
					keyframes[i].Value += diff;
				}
			}
			keyframes = (widget["Whoosh"].Animators["Position", null] as Animator<Vector2>).Keys;
			indexEnd = keyframes.FindLastIndex((Keyframe<Vector2> kf) => kf.Frame <= markerEnd.Frame && kf.Frame > markerStart.Frame);
			if (indexEnd == -1)
			{
				throw new Lime.Exception("Incorrect \"Whoosh\" position animation for {0}", new object[]
				{
					widget.CurrentAnimation
				});
			}
			keyframes[indexEnd].Value += diff;
		}

		/// <summary>
		/// The spline end is refreshed every frame while flying because the blocker may move. After
		/// landing, the fill bar shows collected items / BlockerBombCapacity; for example, 3 of 5
		/// gives 0.6.
		/// </summary>
		private IEnumerator<object> CollectBlockerBombItemTask(Item blocker, Item item)
		{
			Widget flying = ((Widget)BoardAnimsFrame)["BlockerBombMarbleFly"].Clone<Widget>();
			Widget spline = flying["Spline"];
			SplinePoint splineStart = spline.Find<SplinePoint>("Start");
			SplinePoint splineEnd = spline.Find<SplinePoint>("End");
			// Spline points use coordinates relative to the spline's size, hence the division.
			splineStart.Position = item.position / spline.Size;
			TexturizeMarble(flying, GetMarbleTexture(item.kind, MarbleTextureType.OnlyItem), "Marble");
			flying.PushToNode(overlays);
			flying.RunAnimation("Fly");
			while (flying.IsRunning)
			{
				splineEnd.Position = blocker.position / spline.Size;
				yield return null;
			}
			blocker.blockerBombCollectedItems++;
			Widget fillGroup = (blocker.widget.TryFindNode("FillGroup") as Widget);
			if (fillGroup != null)
			{
				Toolbox.SetProgressBar(fillGroup, "Start", "End", blocker.blockerBombCollectedItems / (double)BlockerBombCapacity);
			}
			flying.UnlinkAndDispose();
			// When full, the bomb leaves blockerBombs. It waits until its cell stops falling, then
			// locks falling for the time between the "Active" and "Blast" markers.
			if (blocker.blockerBombCollectedItems == BlockerBombCapacity)
			{
				blockerBombs.Remove(blocker);
				while (blocker.cell.state == CellState.Falling)
				{
					yield return null;
				}
				double lockCellTime = blocker.widget.Markers["Active"].Time;
				double blastCellTime = blocker.widget.Markers["Blast"].Time;
				blocker.cell.lockedFromFallingTimer = (float)(blastCellTime - lockCellTime);
				blocker.cell.state = CellState.Dying;
				blocker.widget.RunAnimation("Active");
				DestroyBlockerBombChain(blocker, false);
				Marker blast = blocker.widget.Markers["Blast"];
				Marker marker = blast;
				// Appended with Delegate.Combine so any existing marker action is kept. The line
				// blasts are skipped if the cell is DyingSpecial by then, but
				// AfterBlockerBombBlast is still raised.
				marker.CustomAction = (Action)Delegate.Combine(marker.CustomAction, new Action(delegate()
				{
					if (blocker.cell.state != CellState.DyingSpecial)
					{
						blocker.blockerBombBlast = true;
						FireLineBonus(GetCellCoords(blocker), new IntVector2(0, 1), false, null, false, 0);
						FireLineBonus(GetCellCoords(blocker), new IntVector2(1, 0), false, null, false, 0);
					}
					AfterBlockerBombBlast.SafeInvoke();
				}));
			}
			yield break;
		}

		/// <summary>
		/// Marble keys carry their kind as a color and other keys carry -1. Candidate locks are
		/// unreserved and either uncolored or of that color. Once a colored lock is found,
		/// uncolored ones are ignored, and otherwise the nearest by squared distance wins. For
		/// example, an uncolored lock at distance 100 loses to a colored one at 900. Returns null
		/// when there is no candidate.
		/// </summary>
		private IntVector2? FindLockForKey(Item key)
		{
			int keyColor = key.IsMarble ? (int)key.kind : -1;
			IntVector2? lockClosest = null;
			float distClosest = 0f;
			bool lockHasColor = false;
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					if (IsValidCell(x, y))
					{
						Cell iceCell = GetCell(x, y);
						if (iceCell.blocked == CellBlocker.Lock && !iceCell.KeyIncoming && (iceCell.LockColor < 0 || iceCell.LockColor == keyColor))
						{
							float dist = (CellCenter(x, y) - key.position).SqrLength;
							bool haveColor = iceCell.LockColor >= 0;
							if (!lockHasColor || haveColor)
							{
								if (lockClosest == null || dist < distClosest || (!lockHasColor && haveColor))
								{
									lockClosest = new IntVector2?(new IntVector2(x, y));
									distClosest = dist;
									lockHasColor = haveColor;
								}
							}
						}
					}
				}
			}
			return lockClosest;
		}

		private IEnumerator<object> KeyFlyingIntoLockTask(Item key, IntVector2 target)
		{
			// The left or right flight is chosen by the relative x of the target cell center.
			string animation = (CellCenter(target).X < key.position.X) ? "FlyLeft" : "FlyRight";
			Widget flying = ((Widget)BoardAnimsFrame)["FlyingKey"].Clone<Widget>();
			flying.Position = Vector2.Zero;
			Widget spline = flying["Spline"];
			SplinePoint splineStart = spline.Find<SplinePoint>("Start");
			SplinePoint splineEnd = spline.Find<SplinePoint>("End");
			splineStart.Position = key.position / spline.Size;
			splineEnd.Position = CellCenter(target) / spline.Size;
			flying.PushToNode(overlays);
			flying.RunAnimation(animation);
			yield return Toolbox.WaitMarkerPass(flying, animation + "Stop");
			// The lock opens only once the "<animation>Stop" marker has passed, and numFlyingKeys
			// drops at the same moment.
			GetCell(target).blocked = CellBlocker.None;
			numFlyingKeys--;
			yield return flying;
			flying.UnlinkAndDispose();
			yield break;
		}

		public void SpawnTornado()
		{
			// The preferred position is tried first, then the fallback; with neither valid, no
			// tornado is spawned.
			IntVector2 cell = GetPosForTornado(true);
			if (!IsValidCell(cell))
			{
				cell = GetPosForTornado(false);
				if (!IsValidCell(cell))
				{
					return;
				}
			}
			Tornado tornado = new Tornado();
			tornado.currentCell = cell;
			tornado.previousCell = LogicBoard.InvalidCell;
			tornado.widget = (BoardAnimsFrame.FindNode("Tornado").Clone() as Widget);
			tornado.widget.Position = CellCenter(cell);
			tornado.widget.RunAnimation("Run");
			overlays.AddNode(tornado.widget);
			tornados.Add(tornado);
			Cell c = cells[cell.X, cell.Y];
			// The spawn cell is marked with blockedByTornado = 2, broken, and its item killed; the
			// Tornado break type makes Die skip collection.
			c.blockedByTornado = 2;
			DamageReason damageReason = new DamageReason("SpawnTornado", null);
			BreakCellHelper(tornado.currentCell.X, tornado.currentCell.Y, true, damageReason, BreakType.Tornado);
			if (c.Item != null)
			{
				Die(c, damageReason, BreakType.Tornado, null);
			}
		}

		protected override void Render()
		{
			base.Render();
			if (IsValidCell(selectedCell) && GetCell(selectedCell).Item != null)
			{
				SetRenderingLayer(BoardLayer.CellSelection);
				Color4 transparentWhite = Color4.White;
				// The selection alpha follows the frame's opacity, clamped to 0..255; for example,
				// opacity 0.5 gives 127.
				transparentWhite.A = (byte)(frame.Opacity * 255f).Clamp(0f, 255f);
				RendererWrapper.Current.DrawSprite(selectionTexture, transparentWhite, CellSize * (Vector2)selectedCell, CellSize, Vector2.Zero, Vector2.One);
			}
		}

		/// <summary>
		/// Rejects invalid cells, the upper part of a big drop, path targets, blocked cells and
		/// squeezed cells.
		/// </summary>
		private bool CanSwapWithCrane(IntVector2 pos)
		{
			if (!IsValidCell(pos))
			{
				return false;
			}
			if (IsUpperPartOfBigDrop(GetCell(pos)) || IsPathTarget(pos))
			{
				return false;
			}
			Cell cell = GetCell(pos);
			return cell.blocked == CellBlocker.None && !cell.isSqueezed;
		}

		/// <summary>
		/// Shows the marble inside the shovel effect only for items that are not empty, not
		/// cornerstones and not reported as goals by HaveItemGoalCallback. Otherwise the damage
		/// variant is used and its MarbleContainer is removed. Returns the time of the "Hit" marker
		/// and adds an empty timer of that length to tasks.
		/// </summary>
		private float FireShovelEffect(Vector2 position, Item item)
		{
			ITexture texture = null;
			if (item != null)
			{
				bool needMarbleNotify = item.kind != ItemKind.ItemEmpty && item.kind != ItemKind.ItemCornerstoneKind;
				if (HaveItemGoalCallback != null && HaveItemGoalCallback(item.kind))
				{
					needMarbleNotify = false;
				}
				if (needMarbleNotify)
				{
					Vector2 v;
					GetItemTextureAndSize(item, out texture, out v, MarbleTextureType.OnlyItem);
				}
			}
			Widget widget = (BoardAnimsFrame.FindNode((texture != null) ? "ShovelAct" : "ShovelAct_Damage").Clone() as Widget);
			widget.Position = position;
			overlays.AddNode(widget);
			widget.Layer = 11;
			if (texture != null)
			{
				TexturizeMarble(widget, texture, "Marble");
			}
			else
			{
				widget["MarbleContainer"].Unlink();
			}
			Node node = widget["Shovel"];
			node.RunAnimation("Start");
			// The whole effect is disposed when the shovel animation stops.
			node.AnimationStopped += widget.UnlinkAndDispose;
			float result = (float)node.Markers.Find("Hit").Time;
			tasks.Add(Toolbox.Timer(result, delegate
			{
			}), null);
			return result;
		}

		public bool IsBreakableByShovel(Cell cell)
		{
			// Only an uncovered cornerstone, with no ice, chain, armour, sand or galantine, blocks
			// the shovel; a covered one can be hit.
			bool cornerstone = cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind && !cell.IsIce && !cell.IsChained && cell.armour == 0 && !cell.sand && !cell.IsGalantine;
			bool waffle = cell.IsWaffle && cell.IsWaffleFull;
			bool desert = cell.blocked == CellBlocker.DeepDesert;
			// The cell must hold something: a squeeze, blocker, item, armour or sand. Deep desert,
			// a full waffle, IsMatchAround, an uncovered cornerstone and locks all return false.
			if (cell.isSqueezed || cell.blocked != CellBlocker.None || cell.Item != null || cell.armour != 0 || cell.sand)
			{
				if (!desert && !waffle && !cell.IsMatchAround && !cornerstone)
				{
					return cell.blocked != CellBlocker.Lock;
				}
			}
			return false;
		}

		public bool CanDoubleTapCell(Cell c)
		{
			bool result;
			// Only bonuses and flash bombs qualify, and only in idle, unblocked cells not locked
			// by a longboard.
			if (!c.isLockedByLongboard && c.Item != null && (c.Item.IsBonus || c.Item.kind == ItemKind.ItemFlashBombKind))
			{
				CellState state = c.state;
				result = (state == CellState.Idle && c.blocked == CellBlocker.None);
			}
			else
			{
				result = false;
			}
			return result;
		}

		public void PerformDoubleTap(Cell c)
		{
			if (IsSqueezed && !AllowDoubleTapInSqueeze)
			{
				return;
			}
			// The tap is turned into an almost immediate auto-break, then a turn starts and the
			// selection is cleared.
			c.SetAutoBreakTimer(0.01f, new DamageReason("Tap", null), BreakType.Tap, false);
			BeginTurn(false);
			ResetSelectedCell();
		}

		private void SetWindSelectedCell()
		{
			// Stores the hovered cell as the crane target, places the "CraneSelection" animation
			// at its center and plays a click sound.
			windSelectedCell = mouseCell;
			Widget anim = anims["CraneSelection"];
			anim.Position = CellCenter(mouseCell);
			anim.RunAnimation("Start");
			The.SoundManager.PlaySound("ButtonClick");
		}

		private void ResetWindSelectedCell()
		{
			// Does nothing when no cell is selected, so the "Stop" animation is not replayed.
			if (!IsValidCell(windSelectedCell))
			{
				return;
			}
			windSelectedCell = LogicBoard.InvalidCell;
			anims["CraneSelection"].RunAnimation("Stop");
		}
	}
}
