/*
 * Prepares the game screen for a level once its dialog is shown, as a coroutine that yields
 * between stages so the setup work spreads over several steps. It first reads the level info and
 * board counts into goal targets and the play summary, and detaches the flying-animation
 * prototypes that later flights clone. It then wires the board callbacks, most of which start a
 * fly-to-target animation or a visual effect. Next it rebuilds the goal list, prunes completed
 * goals, caps the list at three, binds the survivors to the panel widgets, and creates the
 * director, power-up controller and cheats panel. Update is attached to Root.Updating only in the
 * last stage, after all of this state exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Analytics.Types;
using Match.Tutorial;
using ApplicationInternal = Lime.Application;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		/// <summary>
		/// True only when kbChars is set, the level identity is a KB level and
		/// WalkersAppearInKBChars agrees; it is computed after the first yield, and when true
		/// collected walkers fly to friends-bar slots instead of the goal panel.
		/// </summary>
		bool walkersInKBChars;
		/// <summary>
		/// Maps walker graphic ids to characters. In WalkerCollected, the start-position check
		/// tests ContainsKey first, but the target choice indexes the map directly, so with
		/// walkersInKBChars set every collected walker id must be a key.
		/// </summary>
		Dictionary<string, Character> walkerToKBChar;

		/// <summary>
		/// Each yield return null ends one stage, and whatever drives this enumerator resumes it
		/// from there. Callbacks installed in an early stage are already on the board while later
		/// stages are still pending.
		/// </summary>
		IEnumerator<object> PostShowDialog()
		{
			// goalsAndLimits is read later by the walker fallback target, the score flying target
			// and the goals animation group, so it must be set here first.
			goalsAndLimits = topPanel["GoalsAndLimits"];
			limitsText = goalsAndLimits["LimitsText"];
			// Minify makes shuffle labels shrink to fit rather than overflow.
			foreach (var shuffleText in Root.DescendantsOf<SimpleText>("ShuffleText")) {
				shuffleText.OverflowMode = TextOverflowMode.Minify;
			}
			// A time limit of zero or less leaves hasTimeLimit false and the time fields as they
			// were.
			if (Info.timeLimit > 0) {
				timeLimit = Info.timeLimit;
				visibleTimeLimit = timeLimit;
				hasTimeLimit = true;
			}
			Console.WriteLine("Previous attempts: {0}", previousAttempts);
			inGameTutorial = new InGameTutorial(Root, board, this);
			losingBecauseOfTimeBombs = false;
			LevelPlaySummary = new LevelPlaySummary(Info);
			ComboSummary = new ComboSummary();
			// These targets are taken from the freshly loaded board before any turn is played, so
			// they hold the totals that must be cleared.
			findHiddenObjectsGoal = board.NumHiddenObjects(false);
			clearTilesGoal = board.NumArmoredTiles(false);
			// Both hit totals sum per-cell values; for example, cells with armour 2, 0 and 1 give
			// armourHits 3.
			armourHits = board.EnumerateCells().Sum(c => c.armour);
			deliverStoneGoal = board.NumCornerstones(false, -1);
			fillWithButterGoal = board.NumCellsToFillWithButter(false);
			galantineHits = board.EnumerateCells().Sum(c => c.GetGalantineHitPoints());
			eggsGoal = board.NumEggs();
			walkersGoal = board.NumWalkers(false, -1);
			// -1 means no override. For example, an override of 30 after 8 turns on the previous
			// board leaves turnLimit at 22.
			if (turnLimitOverride != -1) {
				turnLimit = turnLimitOverride - turnsMadeOnPrevBoard;
			} else {
				turnLimit = Info.turnLimit;
			}
			LevelPlaySummary.TilesGoal = clearTilesGoal;
			LevelPlaySummary.LevelTitle = levelTitle;
			// The summary tier is Tier plus one, so Tier 0 is logged as 1; a KB round number
			// replaces it.
			LevelPlaySummary.LevelTier = Tier + 1;
			if (kbRound.HasValue) {
				LevelPlaySummary.LevelTier = kbRound.Value;
			}
			// previousAttempts of 2 logs this play as attempt 3.
			LevelPlaySummary.Attempt = previousAttempts + 1;
			LevelPlaySummary.Difficulty = Info.difficulty;
			LevelPlaySummary.TotalMoves = turnLimit;
			clearWallsGoal = board.NumSpecialWalls();
			flyingAnimsContainer = Root["FlyingAnimations"];
			// Each null check makes the grab happen only once. The unlinked prototypes survive the
			// Nodes.Clear below and are cloned for each flight through PullFromCache.
			if (flyingMarbleProto == null) {
				flyingMarbleProto = flyingAnimsContainer["FlyingMarble"];
				flyingMarbleProto.Unlink();
			}
			if (flyingTimeProto == null) {
				flyingTimeProto = flyingAnimsContainer["FlyingTime"];
				flyingTimeProto.Unlink();
			}
			if (flyingHiddenObjectProto == null) {
				flyingHiddenObjectProto = flyingAnimsContainer["FlyingTablecloth"];
				flyingHiddenObjectProto.Unlink();
			}
			if (flyingMatchAroundProto == null) {
				flyingMatchAroundProto = flyingAnimsContainer["FlyingGrow"];
				flyingMatchAroundProto.Unlink();
			}
			if (flyingCornerstoneProto == null) {
				flyingCornerstoneProto = flyingAnimsContainer["FlyingCornerStone"];
				flyingCornerstoneProto.Unlink();
			}
			if (flyingEggProto == null) {
				flyingEggProto = flyingAnimsContainer["FlyingEgg"];
				flyingEggProto.Unlink();
			}
			if (flyingWalkerProto == null) {
				flyingWalkerProto = flyingAnimsContainer["FlyingWalker"];
				flyingWalkerProto.Unlink();
			}
			if (flyingCapsProto == null) {
				flyingCapsProto = flyingAnimsContainer["FlyingFishki"];
				flyingCapsProto.Unlink();
			}
			if (flyingScoreGoal == null) {
				flyingScoreGoal = flyingAnimsContainer["FlyingScoreGoal"];
				flyingScoreGoal.Unlink();
			}
			// Empties the container, so only flyers added at runtime live in it afterwards.
			flyingAnimsContainer.Nodes.Clear();
			board.CollectedHiddenObject = CollectedHiddenObject;
			// Marble1 and Marble2 keep their kind, and every other collected kind is treated as
			// Marble3. The handler sends the widgets in FlyingAnimations back to their saved
			// positions, plays BonusChosen on each board item of that kind, and gives the last one
			// a listener that explodes its cell.
			board.CollectedResource = (collectedResource, spawnsBonusAt, silent) => {
				var kind = (collectedResource.kind == ItemKind.ItemMarble1)
					? ItemKind.ItemMarble1
					: (collectedResource.kind == ItemKind.ItemMarble2) ? ItemKind.ItemMarble2 : ItemKind.ItemMarble3;
				var flyingObjectProto = (collectedResource.kind == ItemKind.ItemMarble1)
					? flyingMarbleProto
					: (collectedResource.kind == ItemKind.ItemMarble2) ? flyingMarbleProto : flyingMarbleProto;
				var toCollectCount = board.EnumerateItems().Count(i => i.kind == kind);
				var collectedCount = 0;
				var flyingContainer = Root["FlyingAnimations"];

				var counter = flyingContainer.Nodes.Count;
				for (var j = 0; j < counter; j++) {
					var currentNode = flyingContainer.Nodes.First();
					var flyingObject = currentNode as Widget;

					if (flyingObject == null) {
						continue;
					}

					var targetPosition = flyingObject.Position;
					// index is the widget's one-based position divided by the child count, so it
					// falls in (0, 1]. The second of four children gives 0.5, and the value passed
					// to RunAnimation is then 1 - 0.25 = 0.75.
					var index = (flyingObject.Parent.Nodes.IndexOf(flyingObject) + 1) / (float)flyingObject.Parent.Nodes.Count;
					// The widget is moved to its parent's floored centre and then tweens back to
					// the position saved in targetPosition.
					flyingObject.Position = flyingObject.ParentWidget.Size.Floor() * 0.5f;
					flyingObject.Scale = Vector2.One;
					flyingObject.Layer = 10;
					// The animation starts on the next update; its Completed handler disposes the
					// widget after the one-second ease.
					ApplicationInternal.InvokeOnNextUpdate(() => {
						flyingObject.RunAnimation("_ResourceCollected_", t => {
							t.Curve = AnimationCurve.EaseInOut;
							t.Duration = 1f;
							t.Completed += () => flyingObject.UnlinkAndDispose();
							SetProperty(flyingObject, "Position", t.NewKeyFrame(targetPosition));
						}, (float)(1 - 0.5 * index));
					});
				}

				board.EnumerateItems().Where(item => item.kind == kind);
				foreach (var item in board.EnumerateItems().Where(item => item.kind == kind)) {
					item.NormalizeAnimationAndScale();

					if (kind == ItemKind.ItemMarble3 && item.kind == ItemKind.ItemMarble2) {
						item.RunAnimation("_FlyAway_");
					}

					item.RunAnimation("_BonusChosen_");
					// toCollectCount was counted before the loop, so only the last matching item
					// gets the listener; with three marbles it is the third, and the return ends
					// the handler there.
					if (++collectedCount == toCollectCount) {
						item.FlyInside = true;
						item.FlyListener = () => {
							if (item.ReadyForCollecting()) {
								item.cell.Explode(c => true, false);
								item.FlyListener = null;
							}
						};
						return true;
					}
				}

				return true;
			};
			// Soup drops cannot be collected while lockWinningAnimations is set.
			board.CanCollectSoupDrop = () => !lockWinningAnimations;
			// Flies a cached clone from pos and sets BoundFlyingMarbles on the Marble1 target
			// before the flight. When the animation stops it queues SoupMarblesFlewIn, plays the
			// sound and switches the target to Collected.
			board.CollectedSoupDrop = (pos, item) => {
				var soupMarble = flyingObjectsWidget
					.PullFromCache(soupMarbleProto.GetType(), () => soupMarbleProto.Clone() as Widget);
				soupMarble.Position = pos;
				soupMarble.Layer = 30;
				soupMarble.Scale = Vector2.One;
				soupMarble.RunAnimation("Fly");
				var winSoupTarget = GetMarbleTarget(ItemKind.ItemMarble1);
				winSoupTarget.BoundFlyingMarbles = true;
				soupMarble.AnimationStopped += () => {
					Root.Tasks.Add(new SoupMarblesFlewIn(winSoupTarget, item, soupMarble, flyingObjectsWidget));
					The.SoundManager.PlaySound("ResourceCollected");
					winSoupTarget.AnimateToState("Collected");
				};
			};
			board.CornerstoneDropped = item => {
				// While winning animations are locked, no cornerstone visual is shown at all.
				if (lockWinningAnimations) {
					return;
				}

				var obsStone = flyingObjectsWidget
					.PullFromCache(flyingCornerstoneProto.GetType(), () => flyingCornerstoneProto.Clone() as Widget);
				// The += adds 11 to whatever layer the pooled clone already has.
				obsStone.Layer += 11;
				obsStone.Scale = ConfigureInstanceScale(1);
				// Depends on Goals holding at least two entries, and on the second one being
				// shown, whenever a cornerstone drops.
				var sitWidget = Goals[1].View.ParentWidget;
				obsStone.Position = sitWidget.GlobalPosition;
				obsStone.RunAnimation("Fly");
				// Cornerstones land on the Marble2 target.
				var t = GetMarbleTarget(ItemKind.ItemMarble2);
				t.BoundFlyingMarbles = true;
				obsStone.AnimationStopped += () => {
					Root.Tasks.Add(new CornerStonesFlewIn(t, item, obsStone, flyingObjectsWidget));
					t.AnimateToState("Collected");
				};
			};
			// This handler only starts the egg flight and hands the widget back to the board.
			board.EggCollected = (pos) => {
				var eggProto = flyingObjectsWidget
					.PullFromCache(flyingEggProto.GetType(), () => flyingEggProto.Clone() as Widget);
				eggProto.Position = pos;
				eggProto.RunAnimation("Fly");
				return eggProto;
			};
			yield return null;

			walkersInKBChars = kbChars != null && levelIdentity.IsKbLevel && WalkersAppearInKBChars();
			walkerToKBChar = new Dictionary<string, Character>();
			// Most characters have two ids, so either graphic variant of a walker resolves to the
			// same friends-bar slot.
			walkerToKBChar["tmp2"] = Character.BoPeep;
			walkerToKBChar["ChibiBo"] = Character.BoPeep;
			walkerToKBChar["tmp3"] = Character.Hamm;
			walkerToKBChar["ChibiHamm"] = Character.Hamm;
			walkerToKBChar["tmp4"] = Character.Rex;
			walkerToKBChar["ChibiRex"] = Character.Rex;
			walkerToKBChar["tmp5"] = Character.Lenny;
			walkerToKBChar["ChibiLenny"] = Character.Lenny;
			walkerToKBChar["tmp7"] = Character.Bullseye;
			walkerToKBChar["tmp9"] = Character.Slinky;
			walkerToKBChar["ChibiSlinky"] = Character.Slinky;
			walkerToKBChar["tmp10"] = Character.Woody;
			walkerToKBChar["ChibiWoody"] = Character.Woody;
			walkerToKBChar["tmp11"] = Character.ToySoldier_Cap;
			walkerToKBChar["ChibiSarge"] = Character.ToySoldier_Cap;
			walkerToKBChar["ChibiTrixie"] = Character.Trixie;
			walkerToKBChar["ChibiLGM"] = Character.Alien;
			walkerToKBChar["ChibiLGMPrincess"] = Character.Alien;
			walkerToKBChar["ChibiMrPricklepants"] = Character.Pricklepants;
			walkerToKBChar["ChibiWheezy"] = Character.Wheezy;
			walkerToKBChar["ChibiRockyGibraltar"] = Character.Rocky_Gibraltar;

			// Uses += so it adds to existing handlers rather than replacing them. The flight
			// starts at the walker's global position only when its id maps to a character whose
			// chibi state is AVAILABLE; otherwise the clone keeps the position it already has.
			board.WalkerCollected += (walker) => {
				var flyingWalker = flyingObjectsWidget
					.PullFromCache(flyingWalkerProto.GetType(), () => flyingWalkerProto.Clone() as Widget);
				flyingWalker.Position = (
					walkerToKBChar.ContainsKey(walker.Graphic.Id)
					&& The.State.Data.FriendsChibi.ContainsKey(walkerToKBChar[walker.Graphic.Id])
					&& The.State.Data.FriendsChibi[walkerToKBChar[walker.Graphic.Id]] == ChibiState.AVAILABLE
				) ? walker.Graphic.GlobalPosition : flyingWalker.Position;
				flyingWalker.Layer = 30;
				flyingWalker.Scale = ConfigureInstanceScale(1);
				flyingWalker.RunAnimation("Fly");
				// The friends-bar child is looked up by the character's ToString; without KB
				// characters the target is Goal2's TargetContainer.
				var target = walkersInKBChars ? friendsBar[walkerToKBChar[walker.Graphic.Id].ToString()] :goalsAndLimits["Goal2"]["TargetContainer"];
				target.BoundFlyingMarbles = true;
				flyingWalker.AnimationStopped += () => {
					Root.Tasks.Add(new WalkersFlewIn(target, null, flyingWalker, flyingObjectsWidget));
					target.AnimateToState("Collected");
				};
			};
			// Spawns Info.tornados tornadoes once, during setup; a value of zero or less spawns
			// none.
			for (var tornadoIdx = 0; tornadoIdx < Info.tornados; tornadoIdx++) {
				board.SpawnTornado();
			}
			if (hasTimeLimit) {
				// On timed levels any time bonus throws; untimed levels leave OnTimeBonus as it
				// was.
				board.OnTimeBonus = pos => {
					throw new Lime.Exception("time bonuses are not implemented in this game");
				};
			}
			// Does nothing once the player holds silver in classic marbles mode.
			board.OnBonusSpawned = (item, wasFree) => {
				if (The.PlayerProfile.HasAchievedSilver(ExtendedContext.MARBLES_CLASSIC_MODE_ID)) {
					return;
				}

				var bonusDropPos = item.position;
				// The offset is the container's world X, with Y zero, minus both components of the
				// placeholder's local position. The item's logical position is restored to the
				// drop point, and only its world transform carries the shift.
				var nextBoardOffset =
					new Vector2(flyingAnimsContainer.LocalToWorldTransform.T.X, 0) - boardPlaceholder.LocalPosition;
				item.position += nextBoardOffset;
				var finalPosition = item.position;
				item.position = bonusDropPos;
				item.TransformLocalToWorld.T += nextBoardOffset;
				item.SwitchToState("Collectable");
				item.zoomInFactor = 0.1f;
				var bonusTarget = GetBonusLevelTarget();
				bonusTarget.BeginWiggle();
				item.RunAnimation("Fly", t => {
					t.Duration = 1f;
					item.FlyInside = true;
					// On landing the item explodes. If it is ready for collecting, the device
					// vibrates, the sound plays and the target records 0.1 as collected this turn;
					// either way the target stops wiggling.
					item.FlyListener = () => {
						item.Explode(c => true, false);
						item.FlyListener = null;
						if (item.ReadyForCollecting()) {
							INativePlatform.Instance.Vibrate();
							The.SoundManager.PlaySound("RayCollect");
							bonusTarget.EndWiggle();
							bonusTarget.CollectedThisTurn = 0.1;
						} else {
							item.FlyListener = null;
							bonusTarget.EndWiggle();
						}
					};
					item.RunAnimation("FlyToBonusLevelTarget", t);
				});

			};
			board.OnMarbleSpawned = () => { };
			board.OnMarblesMatched = () => {
				// GetOrAdd attaches the component if it is missing. An item with no widget yields
				// a null bool, which does not equal false, so that item is skipped.
				var marbleItem = (
					from marble in board.EnumerateItems().Where(item => item.kind == ItemKind.ItemMarble1)
					where marble.widget?.Components.GetOrAdd<MarbleAnimationComponent>().HasShownSpirit == false
					select marble
				).FirstOrDefault();
				if (marbleItem == null) {
					return;
				}

				Root.Tasks.Add(DoMarblesMatchedEffect(marbleItem));
			};

			// Ignore = true keeps layout from repositioning the effect, and the effect is disposed
			// when its animation stops.
			board.OnFireBonus = item => {
				var position = item.position;
				var effect = boardPlaceholder["ChargeBonusEffect"];
				effect.LayoutCell = new LayoutCell { Ignore = true };
				effect.Position = position;
				effect.RunAnimation("Start");
				effect.AnimationStopped += () => effect.UnlinkAndDispose();
			};

			// The end effect starts only when the start effect's animation stops, and both are
			// disposed when the end effect finishes.
			board.OnFireBonusOnBonus = (item, affectedBonus) => {
				var startPosition = item.position;
				var endPosition = affectedBonus.position;
				var start = boardPlaceholder["ChargeBonusEffectStart"];
				var end = boardPlaceholder["ChargeBonusEffectEnd"];
				start.RunAnimation("Init");
				start.RunAnimation("Animation");
				start.Position = startPosition;
				start.Visible = true;
				start.Enabled = true;
				start.AnimationStopped += () => {
					end.RunAnimation("Init");
					end.RunAnimation("Animation");
					end.Position = endPosition;
					end.Visible = true;
					end.Enabled = true;
					end.AnimationStopped += () => {
						start.UnlinkAndDispose();
						end.UnlinkAndDispose();
					};
				};
			};
			board.OnFireBoardAnimation = (animation, duration, reverse) => {
				var charge = board.Content["Charge"];
				// Each call adds its own counter node under Charge, which removes itself when its
				// animation stops.
				var animationCounter = charge.Add();
				animationCounter.LoadAnimation("Default");
				animationCounter.PlayAnimation(animation, t => {
					t.Duration = duration;
				});
				animationCounter.AnimationStopped = () => animationCounter.Remove();
				var allItems = board.EnumerateItems();
				foreach (var item in allItems) {
					// Distances are measured in cells from the centre cell. An item one cell left
					// on the same row has distanceX -1 and distanceY 0, which gives the name
					// "NormalLeft".
					var distanceX = (board.CellCenter(item.cell.Position).X - CenterCell.CenterPosition.X) /
						board.CellSize.X;
					var distanceY = (board.CellCenter(item.cell.Position).Y - CenterCell.CenterPosition.Y) /
						board.CellSize.Y;
					var eyes = "Normal";
					// Items with distanceY of -1 or less keep plain "Normal" whatever their X.
					if (distanceX < 0 && distanceY > -1) {
						eyes += "Left";
					} else if (distanceX > 0 && distanceY > -1) {
						eyes += "Right";
					}

					// Only items closer than two cells on both axes react; for whole-cell offsets
					// this is the 3x3 block around the centre.
					if (Math.Abs(distanceX) < 2 && Math.Abs(distanceY) < 2) {
						item.RunAnimation("Shocked" + eyes);
					}
				}
			};


			// The board's turn events are forwarded to the screen's events only when a handler is
			// subscribed.
			board.OnBeginTurn = () => {
				if (OnTurnStarted != null) {
					OnTurnStarted();
				}
			};
			board.OnEndTurn = () => {
				if (OnTurnEnded != null) {
					OnTurnEnded();
				}
			};
			board.OnAllMovesFound = (bool onlyNormalTiles) => {
			};
			board.OnGameScreenBallAnimation += OnBallAnimationStarted;
			// Returns true only when a Res1 to Res3 goal matches the kind's goal type, its target
			// still exceeds current progress, and the level is not finished.
			board.HaveItemGoalCallback = (kind) => {
				var itemGoals = Goals.Where(
					g => g.Type >= GoalType.Res1 && g.Type <= GoalType.Res3 && g.Type == kind.ToGoalType());

				return itemGoals.Count() > 0
					&& itemGoals.First().Target > itemGoals.First().GetCurrent(false, false)
					&& !levelScenario.LevelFinished;
			}; 
			
			board.OnStartExtraComboHighlight = (kind1, kind2) => Root.DescendantsOf<HighlightEffect>("ExtraComboHighlight")
				.ForEach(e => e.KindToPulse = kind1, e => e.KindToPulse = kind2);
			board.OnEraseComboHighlight = () => Root.DescendantsOf<HighlightEffect>("ExtraComboHighlight").ForEach(e => e.KindToPulse = ItemKind.None);

			// Old goals are reset before the list is cleared, so a replayed level starts from
			// fresh goal state.
			foreach (var goal in Goals) {
				goal.Reset();
			}
			Goals.Clear();
			// When present, the score goal is added first, so it takes the first slot before the
			// cap of three is applied.
			if (Info.scoreGoal > 0) {
				scoreGoal = new BoardGoal(GoalType.Score, Info.scoreGoal, GetScoreCount, GetScoreRemaining) {
					GoalTextProvider = () => "1"
				};
				Goals.Add(scoreGoal);
			}

			// A level with hidden objects gets that goal instead of the tile goal. Entries that
			// Update leaves completed are pruned further down, before the cap.
			if (findHiddenObjectsGoal > 0) {
				Goals.Add(new BoardGoal(GoalType.HiddenObject, findHiddenObjectsGoal, GetFoundHiddenObjects,
					GetHiddenObjectHitPoints));
			} else {
				Goals.Add(new BoardGoal(GoalType.Tile, clearTilesGoal, GetCleanedTiles, GetTilesHitPoints));
			}

			Goals.Add(new BoardGoal(GoalType.Butter, fillWithButterGoal, GetTilesFilledWithButter,
				GetButterRemaining));
			yield return null;

			if (deliverStoneGoal > 0) {
				// SetupDropGoalIds returns the number of groups. With fewer than two groups one
				// goal covers every stone; otherwise each group gets its own goal whose progress
				// is target minus remaining, so a group of 4 stones with 1 left shows 3.
				var groupCount = board.SetupDropGoalIds();
				if (groupCount < 2) {
					Goals.Add(new BoardGoal(GoalType.Drop, deliverStoneGoal, GetDeliveredStones,
						() => board.NumCornerstones()));
				} else {
					for (int iGroup = 0; iGroup < groupCount; ++iGroup) {
						// The for-loop variable is shared across iterations, so the closures
						// capture the copy id; without it every goal would query the final value,
						// groupCount.
						int id = iGroup;
						int target = board.NumCornerstones(false, id);
						var goal = new BoardGoal(GoalType.Drop, target,
							() => target - board.NumCornerstones(false, id),
							() => board.NumCornerstones(false, id));
						goal.GoalId = id;
						Goals.Add(goal);
					}
				}
			}
			if (walkersGoal > 0) {
				var groupCount = board.SetupWalkerGoalIds();
				if (groupCount < 2) {
					Goals.Add(new BoardGoal(GoalType.Walker, walkersGoal, GetDeliveredWalkers,
						() => board.NumWalkers()));
				} else {
					for (int iGroup = 0; iGroup < groupCount; ++iGroup) {
						// Same per-group split as for drops: the copy id keeps each walker goal on
						// its own group.
						int id = iGroup;
						int target = board.NumWalkers(false, id);
						var bGoal = new BoardGoal(GoalType.Walker, target,
							() => target - board.NumWalkers(false, id),
							() => board.NumWalkers(false, id));
						bGoal.GoalId = id;
						Goals.Add(bGoal);
					}
				}
			}

			Goals.Add(new BoardGoal(GoalType.MatchAround, clearWallsGoal, GetMatchAroundTotalDamage,
				board.NumSpecialWalls));
			Goals.Add(new BoardGoal(GoalType.Res1, Info.resource1Goal,
				GetResource1Count,
				GetResource1Remaining));
			Goals.Add(new BoardGoal(GoalType.Res2, Info.resource2Goal,
				GetResource2Count,
				GetResource2Remaining));
			Goals.Add(new BoardGoal(GoalType.Res3, Info.resource3Goal,
				GetResource3Count,
				GetResource3Remaining));
			Goals.Add(new BoardGoal(GoalType.BonusLine, Info.LineBonusGoal,
				GetLineBombsCount,
				GetLineBombsRemaining));
			Goals.Add(new BoardGoal(GoalType.BonusBomb, Info.BombBonusGoal,
				GetAreaBombsCount,
				GetAreaBombsRemaining));
			Goals.Add(new BoardGoal(GoalType.BonusKite, Info.KiteBonusGoal,
				GetKitesCount,
				GetKitesRemaining));
			Goals.Add(new BoardGoal(GoalType.BonusLightning, Info.LightningBonusGoal,
				GetLightningBoltsCount,
				GetLightningBoltsRemaining));
			Goals.Add(new BoardGoal(GoalType.Trash, Info.TrashGoal,
				GetTrashCount,
				GetTrashRemaining));
			Goals.Add(new BoardGoal(GoalType.Obstacle, Info.ObstacleGoal,
				GetObstacleCount,
				GetObstacleHitPoints));
			Goals.Add(new BoardGoal(GoalType.Waffle, Info.WaffleGoal,
				GetWafflesCount,
				GetWafflesHitPoints));
			Goals.Add(new BoardGoal(GoalType.Ice, Info.IceGoal,
				GetIceCount,
				GetIceHitPoints));
			Goals.Add(new BoardGoal(GoalType.Wall, Info.WallGoal,
				GetWallCount,
				GetWallHitPoints));
			Goals.Add(new BoardGoal(GoalType.Eggs, eggsGoal,
				GetEggsCount,
				GetEggsHitPoints));
			if (Info.MarbleKindGoal > 0) {
				// Saved kind values are converted to internal kinds, and each goal kind is
				// registered with the board. The second marble goal uses GetMarbleRemaining2 for
				// its remaining count.
				var internalKind = LevelInfo.TransformSavedItemKind(Info.MarbleKindGoal);
				var goal = new BoardGoal(internalKind, Info.MarbleCountGoal,
					() => GetMarbleCount(internalKind),
					() => GetMarbleRemaining(internalKind));
				board.RegisterGoalItemKind(internalKind);
				Goals.Add(goal);
			}
			if (Info.MarbleKindGoal2 > 0) {
				var internalKind = LevelInfo.TransformSavedItemKind(Info.MarbleKindGoal2);
				var goal = new BoardGoal(internalKind, Info.MarbleCountGoal2,
					() => GetMarbleCount(internalKind),
					() => GetMarbleRemaining2(internalKind));
				board.RegisterGoalItemKind(internalKind);
				Goals.Add(goal);
			}
			if (Info.DesertGoal) {
				// Both goals target the total cell count and measure progress as the count of
				// non-desert or non-sand cells.
				Goals.Add(new BoardGoal(GoalType.Desert, board.NumCells(false), GetNonDesertCellsCount, GetDesertCellsCount));
			}
			if (Info.SandGoal) {
				Goals.Add(new BoardGoal(GoalType.Sand, board.NumCells(false), GetNonSandCellsCount, GetSandTilesCount));
			}

			// Each goal is updated first, so completed goals can be dropped. Because the list is
			// then cut to three, the order of the Add calls decides which goals survive.
			foreach (var goal in Goals) {
				goal.Update();
			}
			Goals.RemoveAll(goal => goal.IsCompleted);
			if (Goals.Count > 3) {
				Goals.RemoveRange(3, Goals.Count - 3);
				Console.WriteLine($"WARNING: more than 3 goals at {Info.StatisticsKey}!");
			}
			// These kinds are registered from Info regardless of whether their goals survived
			// pruning.
			if (Info.resource1Goal > 0) {
				board.RegisterGoalItemKind(ItemKind.ItemMarble1);
			}
			if (Info.resource2Goal > 0) {
				board.RegisterGoalItemKind(ItemKind.ItemMarble2);
			}
			if (Info.resource3Goal > 0) {
				board.RegisterGoalItemKind(ItemKind.ItemMarble3);
			}
			if (Info.TrashGoal > 0) {
				board.RegisterGoalItemKind(ItemKind.ItemTrash1Kind);
			}

			// The key is city times 1000 plus index, so city 3, level 42 gives 3042.
			scoremeter = new Scoremeter(Root["Scoremeter"], (int)levelIdentity.City * 1000 + levelIdentity.Index, Info.turnLimit, levelIdentity);
			if (Info.scoreGoal > 0 && !Info.IsKbLevel && Scoremeter.IsEnabled(levelIdentity)) {
				board.GetScoreFlyingTarget = () => goalsAndLimits["Scoremeter"];
				board.OnScoreAdded = scoremeter.ScoreAdded;
			}

			// The event city accepts only normal levels and throws for KB ones; its HUD takes the
			// goals, and the scoremeter is disabled.
			if (city == City.BoEverest) {
				if (Info.IsKbLevel || levelIdentity.IsKbLevel) {
					throw new Lime.Exception("Assuming normal levels in event city!");
				}
				specialEventHud = new BoEverestHud(Root["EventContainer"], Goals, levelIdentity.Index);
				scoremeter.Enabled = false;
			}

			var goalSummary = new System.Text.StringBuilder();
			foreach (var goal in Goals) {
				// Inside the lambda, goal is the foreach variable, which in C# 5 and later is a
				// fresh variable on each pass, so each goal counts its own flyers.
				goal.SuspendedCount = () => GetSuspendedCount(goal);
				goal.Completed += Goal_Completed;
				goalSummary.Append($"{goal.Type}: {goal.Target}, ");
			}
			LevelPlaySummary.InitialGoals = goalSummary.ToString();

			// Two goals with a turn limit of zero or less give "Goals2NoMoves"; an empty goal list
			// overrides this with "Nothing".
			var goalsCount = Math.Min(Goals.Count, 3);
			var animationName = "Goals" + goalsCount;
			if (turnLimit <= 0) {
				animationName += "NoMoves";
			}
			if (Goals.Count == 0)
				animationName = "Nothing";
			goalsAndLimits["Group"].RunAnimation(animationName);
			for (int iGoal = 0; iGoal < goalsCount; iGoal++) {
				var goal = Goals[iGoal];
				// Slots are named Goal01 to Goal03, so iGoal 0 binds Goal01.
				var goalWidget = topPanel[string.Format("Goal{0:00}", iGoal + 1)]["GoalTemplate"];
				BoardGoal.SetupGoalIcon(goalWidget, goal, board);
				goal.BindTo(goalWidget);
			}
			yield return null;

			// Original hit points are recorded only after the goals are pruned and bound.
			Goals.ForEach(g => g.RegisterOriginalHitPoints());

			// Tier is clamped at zero, and KB rounds pass zero previous attempts to the director.
			Director = new Director(this, (DirectorStrategy)Info.directorStrategy, Math.Max(Tier, 0),
				kbRound.HasValue ? 0 : previousAttempts, Info.difficulty);
			// During bot tests the goals are unbound from their widgets.
			if (Testing.Bot.IsBotTestActive) {
				foreach (var goal in Goals) {
					goal.BindTo(null);
				}
			}

			powerUpsController = new PowerUpsController(this, Info.levelBoostersDisabled && !FreePowerUp.HasValue);
			board.SuppressMatchTipsFunc = () => false;
			powerUpsController.ButtonClicked += (sender, e) => {
				// With no inventory and a full price of zero, a purchase dialog opens. The unit
				// price is the first pack's price over its quantity, for example 300 for 3 gives
				// 100, or 0 when the power-up is free; the click handling then continues
				// regardless.
				if (!e.AvailableInventory && e.FullPrice == 0) {
					var isFreePower = powerUpsController.IsFree(e.PowerUp);
					var defaultPrice = e.PowerUp.GetPackPrices()[0] / e.PowerUp.GetPackQuantities()[0];
					UIDialogManager.ShowDialog(City.GetSpecificDialog<PowerUpDialog>(), (args) => {
						args[PowerUpDialog.TYPE_ARG] = e.PowerUp;
						args[PowerUpDialog.QUANTITIY_ARG] = 1;
						args[PowerUpDialog.PRICE_ARG] = isFreePower ? 0 : (float)defaultPrice;
						args[PowerUpDialog.CALLBACK_ARG] = (Action<int, int>)((quantity, price) => {
							PowerUps.Add(e.PowerUp, quantity, Match.Statistics.Kontagent.Location.Match3, false, false,
								null);
							The.ApplicationData.Save(null);
							PowerUpsController.UpdatePowerUpCount(e.View, e.PowerUp);
						});
					});
				}
				// A power-up can be used only when the screen is Idle, or in Tutorial while
				// IsFieldStatic2 holds.
				if (state != State.Idle && !(state == State.Tutorial && board.IsFieldStatic2())) {
					return;
				}

				Widget button = e.View;
				PowerUpType type = e.PowerUp;
				switch (type) {
					case PowerUpType.Shovel:
						// For the mode-based power-ups, one is taken only when the mode's callback
						// fires on a chosen cell.
						StartPaintTileMode(cellPos => {
							TakeOnePowerUp(button, PowerUpType.Shovel);
							HideSelectedBoosterInfo(PowerUpType.Shovel);
						});
						break;
					case PowerUpType.Waterfall:
						StartPaintTileMode(cellPos => {
							TakeOnePowerUp(button, PowerUpType.Waterfall);
							HideSelectedBoosterInfo(PowerUpType.Waterfall);
						});
						break;
					case PowerUpType.Stripes:
						StartExplodeMode(cellPos => {
							TakeOnePowerUp(button, PowerUpType.Stripes);
							HideSelectedBoosterInfo(PowerUpType.Stripes);
						});
						break;
					case PowerUpType.Prizes:
						TakeOnePowerUp(button, type);
						break;
					case PowerUpType.Earthquake:
						StartExplodeMode(cellPos => {
							TakeOnePowerUp(button, PowerUpType.Earthquake);
							boardPlaceholder.RunAnimation("Earthquake");
							HideSelectedBoosterInfo(PowerUpType.Earthquake);
						});
						break;
					case PowerUpType.Wind:
						StartWindMode(cellPos => {
							TakeOnePowerUp(button, PowerUpType.Wind);
							HideSelectedBoosterInfo(PowerUpType.Wind);
						});
						break;
					// The board stays Locked in state Reshuffling until the DoShuffleHere marker
					// fires; a power-up is charged only if ShuffleTheBestWay succeeds, and the
					// state then returns to Idle.
					case PowerUpType.Shuffle: {
						var effect = boardPlaceholder["ShuffleBonusEffect"];
						effect.Markers["DoShuffleHere"].CustomAction = () => {
							if (board.ShuffleTheBestWay()) {
								TakeOnePowerUp(button, PowerUpType.Shuffle);
							}
							board.Locked = false;
							state = State.Idle;
							boardPlaceholder.RunAnimation("Shuffle");
						};
						effect.Visible = true;
						effect.Layer = 11;
						effect.RunAnimation("Start");
						effect.AnimationStopped += () => effect.Visible = false;
						board.Locked = true;
						state = State.Reshuffling;
						HideSelectedBoosterInfo(PowerUpType.Shuffle);
						break;
					}
				}
			};
			if (FreePowerUp.HasValue) {
				MakePowerUpFree(FreePowerUp.Value);
			}

			// The cheats panel is created once and kept for later runs.
			if (cheatsPanel == null) {
				cheatsPanel = new CheatsPanel(topPanel["CheatsGroup"], board, LevelPlaySummary);
			}

			InitMatchArounds();
			yield return null;

			// The forced orientation pass lays out the widgets bound in the earlier stages.
			OrientationChanged(true);
			yield return null;

			board.OnMulticombo += n => {
				// Combos of seven or more play Slam and smaller ones play Wow; the second handler
				// counts every multicombo.
				Root.RunAnimation(n >= 7 ? "Slam" : "Wow");
			};
			board.OnMulticombo += n => LevelPlaySummary.LevelPlayScenario.MulticombosCount++;
			// The resource root is shown when Marble1 is allowed or present on the board, unless a
			// Res1 goal survived pruning.
			resourceRoot.Visible = (board.IsItemKindAllowed(ItemKind.ItemMarble1) 
				|| board.EnumerateItems().Where(i => i.kind == ItemKind.ItemMarble1).Any())
				&& !Goals.Any(g => g.Type == GoalType.Res1);

			// Advance(0) runs the greeting task's first step right away, before Update is
			// attached.
			Root.Tasks.Add(GreetingsTask()).Advance(0);
			Root.Updating += Update;
			yield return null;
		}
	}
}
