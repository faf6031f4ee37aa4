/*
 * Resolves bonus activations on the board: diamond-shaped explosions, line bonuses firing both
 * ways along an axis, kites that fly a simulated path to a target cell, and mystery bags that
 * spawn a weighted random item. FireBonus picks the handler by item kind: ExplodeAreaBomb (which
 * calls Explode), FireLineBonus, the kite routines, the flash bonus or OpenMysteryBag. Damage is
 * scheduled through cell AutoBreak calls with per-cell delays. Cells get lockedFromFallingTimer
 * values so they stay put until their breaks finish. Score is stored on a DamageReason and paid
 * out later by CommitAccumulatedScore, from a timer or a widget-hide callback. In
 * Bot.FrameSkipMode, animations are skipped and kite hits resolve at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Action = System.Action;
using Lime;
using Match.Testing;

namespace Match
{
	public partial class PlayBoard : Board
	{
		/// <summary>
		/// Damages every valid cell within Manhattan distance n of center that TraceExplosion
		/// allows. Each cell breaks after the effect's fire delay plus its distance times
		/// waveSpeed, so damage spreads outward as a wave. It then locks the damaged cells from
		/// falling, schedules the score payout, shakes or pulls the other cells, and plays the
		/// effect and sound.
		/// </summary>
		private void Explode(
			IntVector2 center, ItemKind bonusThatCausedIt, float waveSpeed, bool butter = false,
			DamageReason reason = null, bool fastAnimation = false, int combo = 0)
		{
			// A buttered center turns butter on for every cell in the blast; otherwise the
			// caller's flag stands.
			if (IsValidCell(center)) {
				if (GetCell(center).hasButter) {
					butter = true;
				}
			}
			bool isArea = bonusThatCausedIt == ItemKind.AreaBomb;
			// The radius is 3 for AreaBomb and 2 otherwise; the diamond test below gives 25 and 13
			// cells for these radii.
			int n = isArea ? 3 : 2;
			Widget node = CreateEffect(isArea ? "BonusBombExpCombo" : "BonusBombExp", BoardLayer.BonusProjectiles);
			string boomAnimation = "Boom";
			string fireMarkerName = "Fire";
			// Fast variants exist only for the non-area effect; a swipe reason below overrides
			// both names.
			if (fastAnimation && !isArea) {
				boomAnimation += "Fast";
				fireMarkerName += "Fast";
			}
			var damageReason = new DamageReason("Explode", reason);
			bool explodeReasonIsSwipeBonus = false;
			// Swipe-caused blasts use their own effect animation and skip both the board animation
			// and the explosion sound further down.
			if (damageReason.ThisOrParentStartsWith("BonusSwipe"))
            {
                boomAnimation = "BoomSwipe";
	            fireMarkerName = "Fire";
	            explodeReasonIsSwipeBonus = true;
            }
			else if (FinalCascadeActive)
			{
				FireBoardAnimation("BombFinalCascade");
			}
			else if (reason.ToString() == nameof(DestroyCellWithKite))
			{
				// Inside of Kite Combo chain
				FireBoardAnimation("BombKiteCombo");
			}
			else
			{
				FireBoardAnimation(n < 3 ? "Bomb" : "BombCombo");
			}
			// The gap between the Boom and Fire markers delays all damage, so the first break
			// lines up with the visible fire.
			float animationDelay = (float)(node.Markers[fireMarkerName].Time - node.Markers[boomAnimation].Time);

			IntVector2 topLeft = center - new IntVector2(n);
			IntVector2 bottomRight = center + new IntVector2(n);

			var verticalBreakList = new HashSet<IntVector2>();
			var horizontalBreakList = new HashSet<IntVector2>();
			var damagedCells = new List<Cell>();
			float timeForFallLock = 0;
			// The loops cover the bounding square, and the distance test inside trims it to a
			// diamond.
			for (int i = topLeft.X; i <= bottomRight.X; i++) {
				for (int j = topLeft.Y; j <= bottomRight.Y; j++) {
					var c = new IntVector2(i, j) - center;
					if (c.X.Abs() + c.Y.Abs() <= n) {
						if (IsValidCell(new IntVector2(i, j))) {
							if (TraceExplosion(center, new IntVector2(i, j))) {
								// Example: animationDelay 0.3, waveSpeed 0.1, offset (1,1) gives
								// 0.3 + 1.414 * 0.1 ≈ 0.44. The 0.05 floor keeps the center from
								// breaking at time zero when the delay is zero.
								float timeToBreak = Mathf.Max(0.05f, animationDelay + ((Vector2)new IntVector2(i, j) - center).Length * waveSpeed);
								var cell = cells[i, j];
								// A cell that belongs to a match-around group is damaged through
								// its group rather than on its own.
								if (cell.IsMatchAround == false) {
									// Items flagged autoDestroyBonus are not broken here.
									if (!(cell.Item != null && cell.Item.autoDestroyBonus)) {
										cell.AutoBreak(timeToBreak, damageReason, BreakType.Default, butter);
									}
								} else {
									GetMatchAround(i, j).AutoBreak(cell, timeToBreak, damageReason);
								}
								// The damage highlight appears only on cells holding an item or
								// blocker. It is scaled to one cell and starts at that cell's
								// break time.
								if (n != 1 && (cell.Item != null || cell.blocked != CellBlocker.None)) {
									Widget damageCircle = CreateEffect("BombDamage", BoardLayer.CellDeathHighlights);
									damageCircle.Position = CellCenter(cell.Coordinate);
									damageCircle.Scale *= CellSize / damageCircle.Size;
									damageCircle.RunAnimationWithDelayAndDie(timeToBreak, "Start");
								}
								// Tracks the latest break plus the death animation and a 0.2
								// margin; every damaged cell is later locked for this long.
								timeForFallLock = Mathf.Max(timeForFallLock, timeToBreak + DieTime + 0.2f);
								damagedCells.Add(cell);
								var v = new IntVector2(i, j);
								// A wall between two cells can be reached from both sides, and the
								// two sides map to the same key. The local sets register each
								// breakable wall segment only once per explosion, at its cell's
								// break time.
								if (IsWallAbove(v, WallDetectionMode.OnlyBreakable) && horizontalBreakList.Add(v + IntVector2.Up))
									baffleWallsBoard.horizontalBreakList.Add(v + IntVector2.Up, timeToBreak);
								if (IsWallBelow(v, WallDetectionMode.OnlyBreakable) && horizontalBreakList.Add(v))
									baffleWallsBoard.horizontalBreakList.Add(v, timeToBreak);
								if (IsWallOnLeft(v, WallDetectionMode.OnlyBreakable) && verticalBreakList.Add(v + IntVector2.Left))
									baffleWallsBoard.verticalBreakList.Add(v + IntVector2.Left, timeToBreak);
								if (IsWallOnRight(v, WallDetectionMode.OnlyBreakable) && verticalBreakList.Add(v))
									baffleWallsBoard.verticalBreakList.Add(v, timeToBreak);
							}
						}
					}
				}
			}
			// All damaged cells share one lock, so none falls before the slowest break in this
			// blast has played.
			foreach (var cell in damagedCells) {
				cell.lockedFromFallingTimer = Mathf.Max(cell.lockedFromFallingTimer, timeForFallLock);
			}
			// If any damage occured then timeForFallLock is greater than zero, and we should add score
			// as soon as explosion animation end.
			if (timeForFallLock > 0.3f) {
                DamageReason scoreDmgReason;
                // When a kite hit caused this blast, the incoming reason is reused and no center
                // score is moved onto it.
                if (reason.ToString() == nameof(DestroyCellWithKite) && bonusThatCausedIt == ItemKind.Kite) {
                    // We shouldn't add score when we hit a cell with kite
                    scoreDmgReason = reason;
                }
                else {
                    scoreDmgReason = damageReason;
                    // The score gathered at the center moves onto the reason, together with the
                    // combo, and CommitAccumulatedScore multiplies them.
                    scoreDmgReason.AccumulatedScore = RemoveCellScore(center);
                    scoreDmgReason.AccumulatedScoreCombo = combo;
                }
				softTasks.Add(Toolbox.Timer(timeForFallLock - 0.3f, () => CommitAccumulatedScore(center, scoreDmgReason)));
			}
			// Every other valid cell reacts. Cells this reason will not damage (damage time zero)
			// shake away from the center on the wave's timing. Damaged non-bonus items get the
			// implosion effect.
			if (!Bot.FrameSkipMode) {
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
						// Skip center cell
						if (i == center.X && j == center.Y)
							continue;
						if (IsValidCell(i, j)) {
							var cell = cells[i, j];
							var anim = cell.GetDamageTime(damageReason);
							if (anim == 0) {
								var c = (Vector2)new IntVector2(i, j) - center;
								float timeToBreak = Mathf.Max(0.05f, animationDelay + c.Length * waveSpeed);
								cell.ShakeEffectForce = c;
								cell.ShakeEffectTimer = timeToBreak;
							} else if (cell.Item != null && !cell.Item.IsBonusOrFlash) {
								Vector2 device = center - new IntVector2(i, j);
								// Cells within distance 2 start at once; a cell at distance 4
								// starts 0.4 later.
								float timeCircle = (Mathf.Max(device.Length, 2) - 2) * 0.2f;
								float forceLength = device.Length / n;
								// The effect always points up; only its strength depends on
								// distance: 0.3^(dist/n), for example dist 2 and n 2 give 0.3,
								// scaled to 0.9.
								device = Vector2.Up * Mathf.Pow(0.3f, forceLength);
								cell.Item.bombImplosionEffectForce = device * 3;
								cell.Item.bombImplosionEffectTimer = BombImplosionEffectTime + timeCircle + animationDelay;
							}
						}
					}
				}
			}
			node.Position = CellCenter(center);
			// In frame-skip mode the effect widget is discarded without playing.
			if(!Bot.FrameSkipMode)
				node.RunAnimationAndDie(boomAnimation);
			else
				node.Unlink();

            if (!explodeReasonIsSwipeBonus)
            {
                string bombSoundName;
                // Picks the explosion sound from the kind that caused the blast.
                switch (bonusThatCausedIt)
                {
                    case ItemKind.Kite:
                    case ItemKind.ItemFlashBombKind:    // because blocker bombs destroyed by flash task become kites
                        bombSoundName = "BombKite";
                        break;
                    case ItemKind.AreaBomb:
                        bombSoundName = "BombExpDoubleBomb";
                        break;
                    default:
                        bombSoundName = "BombExp";
                        break;
                }
                
                The.SoundManager.PlaySound(bombSoundName, "BombExplosion", 0, 50, 1, 0.6f);
            }
		}

		/// <summary>
		/// Walks cnt cells from c in steps of dir, not counting c itself. Any cell with a positive
		/// damage time for forReason is locked until that damage plus 0.2. There is no bounds
		/// check, so c + dir * cnt must stay inside the cells array.
		/// </summary>
		void LockFromFallInDirection(IntVector2 c, IntVector2 dir, int cnt, DamageReason forReason) {
			while (cnt > 0) {
				c += dir;
				cnt--;
				var cell = cells[c.X, c.Y];
				var timeForDmg = cell != null ? cell.GetDamageTime(forReason) : 0;
				if (timeForDmg > 0) {
					cell.lockedFromFallingTimer = Mathf.Max(cell.lockedFromFallingTimer, timeForDmg + 0.2f);
				}
			}
		}

		/// <summary>
		/// Sends a kite from src to dst. kitesFlyingHere on the target rises now and falls on
		/// impact. onHit either applies the carried bonus, or, while the target still has
		/// kiteLifeTime, absorbs the hit with a shake. The target marker shows for the whole
		/// flight.
		/// </summary>
		void DestroyCellWithKite(IntVector2 src, IntVector2 dst, ItemKind bonus, bool forceButter, KiteMoveParams param, int combo)
		{
			Cell cell = GetCell(dst);
			cell.kitesFlyingHere++;

			Widget kiteTarget = CreateEffect("KiteTarget", BoardLayer.KiteTarget);
			kiteTarget["Back"].Layer = 12;
			kiteTarget.Position = CellCenter(dst);
			MatchAround match = GetMatchAround(dst.X, dst.Y);
			// For an unfinished match-around group, the marker sits at the group's center instead
			// of the cell's.
			bool isTargetMatchAround = match != null && !match.IsCompleted;
			if (isTargetMatchAround) {
				kiteTarget.Position = match.CalcCenter(this);
			}
			kiteTarget.RunAnimation("Show");

			bool addButter = forceButter || IsValidCell(src) && GetCell(src).hasButter;
			void onHit() {
				// dst is checked again at impact and throws if it is no longer valid.
				if (!(IsValidCell(dst))) {
					throw new Lime.Exception("Source or dest position is invalid");
				}
				var b = GetCell(dst);
				b.kitesFlyingHere--;
				void done() {
					b.kiteLifeTime = 0;
					// Carrying a bonus onto a target that reports a flying kite destroys it as a
					// kite bonus instead of the carried one.
					if (bonus != ItemKind.None && b.HasFlyingKite()) {
						DestroyCellWithBonus(b, ItemKind.Kite, 0);
					} else {
						DestroyCellWithBonus(b, bonus, 0, null, combo);
						// A plain kite also breaks the target itself under a reason named after
						// this method; Explode looks for that name to choose its animation and to
						// skip the center score.
						if (bonus == ItemKind.None) {
							b.AutoBreak(0.05f, new DamageReason(nameof(DestroyCellWithKite)), BreakType.Default, forceButter);
						}
					}
					kiteTarget.RunAnimationAndDie("Die");
					// Hits that carry neither an area bomb nor a kite also harm match-around
					// groups within about one cell diagonal.
					if (!(bonus == ItemKind.AreaBomb || bonus == ItemKind.Kite)) {
						HarmMatchAround(dst, DamageReason.BonusKiteHit(), CellSize.Length * 1.05f * Board.CirclePropagationFactor);
					}
				}
				// While kiteLifeTime is nonzero the hit is absorbed. The lifetime grows by 0.05,
				// the cell shakes along the vector from target to source, and the marker keeps
				// showing.
				if (b.kiteLifeTime == 0) {
					done();
				} else {
					b.kiteLifeTime += 0.05f;
					b.ShakeEffectForce = (Vector2)src - new Vector2(dst.X, dst.Y);
					b.ShakeEffectTimer = 0.2f;
					kiteTarget["Back"].Find<Widget>("Shine").RunAnimation("Hit");
				}
			}
			if (!Bot.FrameSkipMode) {
				var animTime = BuildKiteFlightAnimationUniversal(src, dst, bonus, onHit, param);
				// The flight time locks the target cell from falling until the kite arrives.
				cell.lockedFromFallingTimer = Mathf.Max(cell.lockedFromFallingTimer, animTime);
			} else {
				onHit();
			}
			The.SoundManager.PlaySound("KiteActivate", "Kite", 0, 200, bonusPitch, 0.5f);
			// Each kite raises the shared pitch by 0.04, up to 4.3, and restarts its 0.5 timer;
			// FireLineBonus uses the same pitch.
			bonusPitch = Mathf.Min(4.3f, bonusPitch + 0.04f);
			bonusPitchTimer = 0.5f;
		}

		/// <summary>
		/// Builds the flight widget. Its authored position and rotation keys are replaced with the
		/// path from SimulateKiteMovement, and the shadow and trail follow the group. It returns
		/// the flight length, taken from the Play and Stop markers plus 0.1, which callers use as a
		/// fall lock.
		/// </summary>
		float BuildKiteFlightAnimationUniversal(IntVector2 src, IntVector2 dst, ItemKind bonus, Action onHit, KiteMoveParams param)
		{
			if (param == null) {
				param = defaultKiteMoveParams;
			}
			Widget kiteProjectile = null;
			if (IsValidCell(src) && GetCell(src).Item != null && GetCell(src).Item.kind == ItemKind.Kite)
			{
				// The kite widget on the source cell is taken off the cell and reused as the
				// projectile.
				kiteProjectile = RemoveBonusWidget(GetCell(src).Item);
			}
			// With no kite on the source cell, a fresh clone stands in as the projectile.
			if (kiteProjectile == null) {
				// When KiteCombo, simulate source kite destruction by making a disposable projectile
				kiteProjectile = BoardAnimsFrame["BonusKiteNew"].Clone<Widget>();
			}
			string takeOffAni = "Takeoff";
			string stopAni = "Hide";
			if (bonus == ItemKind.AreaBomb) {
				takeOffAni = "TakeOff_Bomb";
				stopAni = "Hide_Bomb";
			} else if (bonus.IsLineBonus()) {
				takeOffAni = "TakeOff_Line";
				stopAni = "Hide_Line";
			}
			kiteProjectile.RunAnimation(takeOffAni);
			
			var anim = ((Widget)BoardAnimsFrame.FindNode("KiteFlight").Clone());
			overlays.AddNode(anim);
			anim.Layer = 5;
			anim.Position = CellCenter(src);
			anim.AnimationSpeed = param.Speed;

			var kiteContainer = (Node)anim["KiteContainer"];
			// The template's placeholder content is cleared so only the projectile flies.
			kiteContainer.Nodes.Clear();
			kiteContainer.AddNode(kiteProjectile);
			kiteProjectile.CenterOnParent();

			var endPos = CellCenter(dst);
			var match = GetMatchAround(dst.X, dst.Y);
			if (match != null && !match.IsCompleted) {
				endPos = match.CalcCenter(this);
			}
			Widget shadowContainer = anim["ShadowContainer"];
			Widget shadow = shadowContainer["Shadow"];
			Widget kiteContainerGroup = anim["KiteContainerGroup"];
			if (bonus == ItemKind.AreaBomb) {
				shadow.RunAnimation("Bomb");
			} else if (bonus.IsLineBonus()) {
				shadow.RunAnimation("Line");
			} else {
				shadow.RunAnimation("Normal");
			}
			
			var kvs = SimulateKiteMovement(CellCenter(src), endPos, param);
			// The simulation stops short of the goal. The remaining offset is spread linearly over
			// the samples: sample i gets i/(count-1) of it, so the last key lands exactly on
			// endPos.
			var alterEnd = endPos - kvs.Last().Item1;
			// Simulated positions are in board-frame space and are turned into the group's parent
			// space before keying.
			var localNodeSpaceMatrix = frame.CalcTransitionToSpaceOf(kiteContainerGroup.ParentWidget);
			var posAnimator = kiteContainerGroup.Animators[nameof(Widget.Position)] as Animator<Vector2>;
			var rotationAnimator = kiteContainerGroup.Animators[nameof(Widget.Rotation)] as Animator<float>;
			// The new keys start after the template's last key and are two frames apart. Example:
			// last frame 10 with 30 samples gives keys at 12 through 70.
			int time = posAnimator.Keys.Last().Frame;
			posAnimator.Keys.Clear();
			rotationAnimator.Keys.Clear();
			for (int i = 0; i < kvs.Count; i++) {
				var v = kvs[i];
				var pos = v.Item1 + alterEnd * (i / (float)(kvs.Count - 1));
				time += 2;
				posAnimator.Keys.Add(time, localNodeSpaceMatrix.TransformVector(pos), KeyFunction.Spline);
				rotationAnimator.Keys.Add(time, v.Item2, KeyFunction.Spline);
			}
			// The cached curves are dropped so the replaced keys take effect.
			posAnimator.ResetCache();
			rotationAnimator.ResetCache();
			// Shadow correction
			var shadowEndMarker = anim.Markers["End"];
			// Stretches the shadow to the new length. Example: End at frame 40 with the path
			// ending at 80 plays the shadow at half speed and moves End to 80.
			shadowContainer.AnimationSpeed = (float)shadowEndMarker.Frame / time;
			shadowEndMarker.Frame = time;
			
			// The shadow copies the group's position and rotation every frame, so it follows the
			// simulated path instead of its authored one.
			shadowContainer.Updated += delta =>
			{
				shadowContainer.Position = kiteContainerGroup.Position;
				shadow.Rotation = kiteContainerGroup.Rotation;
			};
			Widget traceGfx = BoardAnimsFrame["Kite_Track"].Clone<Widget>();
			traceGfx.InsertAfter(kiteContainerGroup);
			var spline = traceGfx["Kite_Track_Spline"];
			// The trail has six points, SplinePoint2 through SplinePoint7.
			var points = new SplinePoint[6];
			for (int i = 0; i < points.Length; i++) {
				points[i] = spline.Find<SplinePoint>("SplinePoint" + (i + 2));
			}
			traceGfx.Updated += delta =>
			{
				traceGfx.Position = kiteContainerGroup.Position;
				var m = kiteContainerGroup.ParentWidget.CalcTransitionToSpaceOf(spline);
				for (int i = 0; i < points.Length; i++) {
					// Each point samples the kite's position 0.04 seconds further in the past. The
					// result is divided by the spline size, so point positions are relative to the
					// spline's size.
					var v = posAnimator.CalcValue(kiteContainerGroup.Parent.AnimationTime - 0.04f * (i + 1));
					points[i].Position = m.TransformVector(v) / spline.Size;
				}
			};
			traceGfx.RunAnimation("Start");
			// A delayed launch runs at layer 48 under widgets until its Start0 marker, then
			// returns to overlays at its original layer.
			if (param.DelaySteps != 0) {
				anim.Unlink();
				int savedLayer = anim.Layer;
				anim.Layer = 48;
				widgets.AddNode(anim);
				var marker = anim.Markers["Start0"];
				marker.CustomAction += () => {
					anim.Unlink();
					anim.Layer = savedLayer;
					overlays.AddNode(anim);
				};
			}
			// Picks the start marker by delay count, for example Start0 or Start2.
			anim.RunAnimation("Start" + param.DelaySteps);
			// On arrival the projectile plays its hide animation and removes the flight once that
			// ends. onHit runs at once, and the trail plays its end animation and goes away.
			anim.AnimationStopped += () => {
				kiteProjectile.RunAnimation(stopAni);
				kiteProjectile.AnimationStopped += () => anim.Unlink();
				onHit();
				if(traceGfx != null) { traceGfx.RunAnimationAndDie("End"); }
			};
			return (float)(anim.Markers.First(m => m.Action == MarkerAction.Stop).Time -
				   anim.Markers.First(m => m.Action == MarkerAction.Play).Time) + 0.1f;
		}

		/// <summary>
		/// Steps a steered flight at 60 steps per second and keeps every fourth step's position and
		/// heading. The heading is unwrapped so rotation keys never jump by 360. It stops once the
		/// kite is within 0.7 of the mean cell size of endPos and its homing strength has passed
		/// DefaultShakeEffectTime, or after 45 samples.
		/// </summary>
		List<Tuple<Vector2, float>> SimulateKiteMovement(Vector2 startPos, Vector2 endPos, KiteMoveParams param)
		{
			var kiteVectors = new List<Tuple<Vector2, float>>();
			const float dt = (1f / 60);
			var kitePos = startPos;
			// Launch speed is 700, turned 90 degrees from the Right axis.
			var direction = Vector2.RotateDeg(Vector2.Right * 700, -90);
			float direction_angle = direction.Atan2Deg;
			kiteVectors.Add(Tuple.Create(kitePos, direction_angle));
			int skipFrames = 0;
			float kiteCircleSpeed = 0;
			float middleTakeoffForce = 1f;
			// rightLeaning pushes sideways while positive and drops by 0.03 each step. Homing
			// starts growing only once it is below 1. Example: param 0.5 gives 1.0, so homing
			// starts on the second step.
			float rightLeaning = 2 * param.RightLeaning;
			for (;;) {
				if (rightLeaning < 1f) {
					kiteCircleSpeed += dt * 0.7f;
				}
				// The launch push fades from full to zero over 60 steps, about one second.
				middleTakeoffForce = Mathf.Max(middleTakeoffForce - dt * 1f, 0);
				// Throw method
				var force = direction.Normalized * (20 * middleTakeoffForce);
				direction += force;
				rightLeaning -= 0.03f;
				if (rightLeaning > 0) {
					var right = Vector2.RotateDeg(direction.Normalized, 90);
					force = right * rightLeaning * 40;
					direction += force;
				}

				// Slowly turn into endpos
				var dv = endPos - kitePos;
				// The pull toward the target may point at most between 80 and 160 degrees away
				// from the current heading, depending on a distance of up to 150 units. Wider
				// angles are clamped to that limit.
				var maxAngle = NumericExtensions.Lerp((dv.Length / 150).Clamp(0, 1), 160, 80);
				float dir_angle = Vector2.AngleDeg(direction, dv);
				if (dir_angle < -maxAngle) {
					dv = Vector2.RotateDeg(dv, -maxAngle - dir_angle);
				} else if (dir_angle > maxAngle) {
					dv = Vector2.RotateDeg(dv, maxAngle - dir_angle);
				}
				// Pull strength is (300 + dist/2) times the square of homing strength, capped at
				// 1. Homing gains 0.7 per second, so full pull arrives after about 1.4 seconds.
				dv = dv.Normalized * (300 + dv.Length * 0.5f) * ((kiteCircleSpeed).Min(1)).Sqr();
				direction += dv;
				// When nearly aimed at the target (under 20 degrees), a sideways push of up to 50
				// makes the kite curve in instead of flying straight.
				if (dir_angle.Abs() < 20) {
					var tangentVector = Vector2.RotateDeg(direction.Normalized, 90);
					dv = Mathf.Sign(dir_angle) * (1 - dir_angle.Abs() / 20) * 50 * tangentVector;
					direction += dv;
				}

				// Stay in board with wiggle effect
				var boardBounds = Vector2.Zero;
				// Outside the board's bounds, the kite is pushed back by 10 plus its overshoot
				// times DefaultShakeEffectTime. A steady 10% pull toward boardCenter follows.
				var boardBoundsEnd = CellSize * new Vector2(width, height);
				if (kitePos.X < boardBounds.X)
					direction.X += 10 + (boardBounds.X - kitePos.X) * DefaultShakeEffectTime;
				if (kitePos.X > boardBoundsEnd.X)
					direction.X += -10 + (boardBoundsEnd.X - kitePos.X) * DefaultShakeEffectTime;
				if (kitePos.Y < boardBounds.Y)
					direction.Y += 10 + (boardBounds.Y - kitePos.Y) * DefaultShakeEffectTime;
				if (kitePos.Y > boardBoundsEnd.Y)
					direction.Y += -10 + (boardBoundsEnd.Y - kitePos.Y) * DefaultShakeEffectTime;
				dv = (boardCenter - kitePos) * 0.1f;
				direction += dv;
				// Speed clamps
				if (direction.SqrLength < Mathf.Sqr(500)) {
					direction = direction.Normalized * 500;
				} else if (direction.SqrLength > Mathf.Sqr(1000)) {
					direction = direction.Normalized * 1000;
				}
				kitePos += direction * dt;

				skipFrames += 1;
				if (skipFrames == 4) {
					// Fight theta discontinuity
					float fix_angle = direction.Atan2Deg;
					// Example: previous heading 170 and new heading -175 become 185, keeping the
					// rotation continuous.
					while ((fix_angle - direction_angle).Abs() > 180) {
						if (fix_angle > direction_angle) {
							fix_angle -= 360;
						} else {
							fix_angle += 360;
						}
					}
					kiteVectors.Add(Tuple.Create(kitePos, fix_angle));
					direction_angle = fix_angle;
					skipFrames = 0;

					// Emergency exit that prevents infinite loops, in this case we have
					// 180 frames = 3 seconds simulation with 60 FPS
					if (kiteVectors.Count * 4 > 180) {
						Logger.Write("kite emergency quit");
						break;
					}
				}

				// Check reach of destination
				float target_radius = (CellSize.X + CellSize.Y) / 2;
				if ((kitePos - endPos).Length < target_radius * 0.7f) {
					// A kite that arrives before homing is strong enough has its homing reset to
					// zero and loops around again.
					if (kiteCircleSpeed < DefaultShakeEffectTime) {
						kiteCircleSpeed = 0;
					} else {
						break;
					}
				}
			}
			return kiteVectors;
		}

		/// <summary>
		/// Breaks the line through center in both directions along dir and breaks the center with a
		/// striped effect. It scores the bonus, hides its widget, and plays the line sound and
		/// board animation.
		/// </summary>
		void FireLineBonus(IntVector2 center, IntVector2 dir, bool butter = false, DamageReason reason = null, bool rotatedFX = false, int combo = 0)
		{
			const float generalTime = 0;
			DamageReason damageReason = new DamageReason("FireBombBonus", reason);
			var c = cells[center.X, center.Y];
			var item = c.Item;
			bool isFromBonus = reason != null && reason.IsFromBonus();
			AutoBreakInDirection(center, dir, 0, damageReason, false, butter, isFromBonus);
			// Both halves start at delay zero, since generalTime is zero.
			AutoBreakInDirection(center, dir * -1, generalTime, damageReason, false, butter, isFromBonus);
			// A bonus-triggered line locks the center for the short bonus time; otherwise for 1.
			c.LockFromFalling(isFromBonus ? BombBonusDestroyFastTime : 1);
			// The vertical stripe is used when dir has no X part, that is when firing along Y.
			c.AutoBreak(0.05f, damageReason, dir.X == 0 ? BreakType.StripedVertical : BreakType.StripedHorizontal, false);
			if (item != null) {
				ItemKind basisKind = item.kind;
				// A blocker bomb scores under the color of its basis item.
				if (basisKind == ItemKind.ItemBlockerBombKind) {
					basisKind = item.blockerBombBasisItemKind;
				}
				AddScore(center, The.Config.FireLineBombScore, color: basisKind);
				string rotateFXSuffix = rotatedFX ? "Rotate" : string.Empty;
				// The hide callback pays out the accumulated score. The score and combo are
				// attached to the reason only when a widget came back.
				Widget widget = RemoveBonusWidget(item, (isFromBonus ? "HideFast" : "HideSlow") + rotateFXSuffix, () => CommitAccumulatedScore(center, damageReason));
				if (widget != null) {
					damageReason.AccumulatedScore = RemoveCellScore(center);
					damageReason.AccumulatedScoreCombo = combo;
				}
				FixLineBonusFrontPlane(widget);
			}
			++ExplodedLineBombs;
			The.SoundManager.PlaySound("LineExp", "LineBonusExplosion", 0, ItemScore, bonusPitch, 0.6f);
			bonusPitch = Mathf.Min(4.3f, bonusPitch + 0.04f);
			bonusPitchTimer = 0.5f;
			FireBoardAnimation(dir.X == 0 ? "LineBonusVertical" : "LineBonusHorizontal", generalTime + 0.1f);
		}

		/// <summary>
		/// Puts any descendant whose id ends in _Front_Plane on layer 51. If none exists, the whole
		/// widget moves to layer 51.
		/// </summary>
		void FixLineBonusFrontPlane(Widget widget)
		{
			if (widget != null) {
				bool byPlanes = false;
				foreach (var nd in widget.DescendantsOf<Widget>()) {
					if (nd.Id.EndsWith("_Front_Plane")) {
						nd.Layer = 51;
						byPlanes = true;
					}
				}
				if (!byPlanes) {
					widget.Layer = 51;
				}
			}
		}

		/// <summary>
		/// Pays the reason's accumulated score once and clears it, so a second call returns null.
		/// Example: 30 with combo 2 pays 90; a negative combo counts as 0. A zero or missing score
		/// pays nothing.
		/// </summary>
		CellScore CommitAccumulatedScore(IntVector2 center, DamageReason damageReason) {
			if (damageReason != null && damageReason.AccumulatedScore.HasValue) {
				int value = damageReason.AccumulatedScore.Value;
				damageReason.AccumulatedScore = null;
				if (value > 0) {
					int combo = damageReason.AccumulatedScoreCombo;
					return AddScoreNew(center, value * ( combo.Max(0) + 1), combo, color: ItemKind.None, type: CellScoreType.Cell);
				}
			}
			return null;
		}

		/// <summary>
		/// Starts the bonus in the center cell by its kind, or by its mystery-bag modifier. Empty
		/// or invalid cells and ordinary items return without reporting. Others are reported
		/// through OnFireBonus unless a flash spawned them.
		/// </summary>
		void FireBonus(IntVector2 center, bool reportToGameScreen = true, BreakType breakType = BreakType.Default, DamageReason reason = null, int combo = 0)
		{
			if (!IsValidCell(center))
				return;
			var cell = GetCell(center);
			if (cell.Item == null)
				return;
			var item = cell.Item;
			var modifier = item.modifier;
			var bonusType = item.kind;
			if (bonusType == ItemKind.AreaBomb) {
				// The cause passed to Explode depends on whether a FlashTask triggered the bomb.
				ItemKind btcii = reason.ToString() == nameof(FlashTask) ? ItemKind.ItemScaleMarbleKind : ItemKind.AreaBomb_Blocker;
				ExplodeAreaBomb(center, item, reason: reason, bonusThatCausedIt: btcii, combo: combo);
			} else if (bonusType.IsLineBonus()) {
				// A line direction in breakType wins over the bomb's own orientation. The rotated
				// effect is used when that forced direction differs from the bomb's kind.
				if (breakType.IsLineVertical()) {
					FireLineBonus(center, IntVector2.Right, reason: reason, rotatedFX: bonusType == ItemKind.VerticalBomb, combo: combo);
				} else if (breakType.IsLineHorizontal()) {
					FireLineBonus(center, IntVector2.Down, reason: reason, rotatedFX: bonusType == ItemKind.HorizontalBomb, combo: combo);
				} else if (bonusType == ItemKind.HorizontalBomb) {
					FireLineBonus(center, IntVector2.Right, reason: reason, combo: combo);
				} else if (bonusType == ItemKind.VerticalBomb) {
					FireLineBonus(center, IntVector2.Down, reason: reason, combo: combo);
				}
			} else if (bonusType == ItemKind.Kite) {
				FireKiteTakeoffExplosion(center, reason: reason, combo: combo);
				FireKites(center, combo: combo);
			} else if (bonusType == ItemKind.ItemFlashBombKind) {
				var cc = GetCell(center);
				// The flash bonus targets a random marble kind taken from the board.
				var kind = RandomMarbleKindFromBoard(true);
				FireFlashBonus(cc, kind, cc.hasButter, center, LogicBoard.InvalidCell, null, combo);
			} else if (modifier == ModType.MysteryBag) {
				OpenMysteryBag(center);
			} else {
				return;
			}
			if (reportToGameScreen) {
				if (item.bonusSpawnedByFlash == null) {
					OnFireBonus.SafeInvoke(item);
				}
			}
		}

		/// <summary>
		/// Explodes with waveSpeed 0.1, using the fast animation when a bonus triggered it, then
		/// hides the bomb widget and scores it. The exploded-bomb count rises once per item through
		/// IsAreaBombScoreCounted; a null item counts every call.
		/// </summary>
		void ExplodeAreaBomb(IntVector2 center, Item item, bool butter = false, DamageReason reason = null, ItemKind bonusThatCausedIt = ItemKind.None, int combo = 0)
		{
			var isFromBonus = reason != null && reason.IsFromBonus();
			Explode(center, bonusThatCausedIt, 0.1f, butter, reason, isFromBonus, combo);
			if (item == null) {
				++ExplodedAreaBombs;
			} else {
				string animationToFire;
				if (isFromBonus) {
					animationToFire = "HideFast";
				} else if (reason.ToString().StartsWith("BonusSwipe")) {
					switch (reason.ToString()) {
						case "BonusSwipeRight":
							animationToFire = "Shift_Right";
							break;
						case "BonusSwipeLeft":
							animationToFire = "Shift_Left";
							break;
						default:
							animationToFire = "Shift_Center";
							break;
					}
				} else {
					// Ordinary explosions play one of three hide animations chosen at random.
					switch (Mathf.RandomInt(3)) {
						case 0:
							animationToFire = "Explode";
							break;
						case 1:
							animationToFire = "Explode_1";
							break;
						default:
							animationToFire = "Explode_2";
							break;
					}
				}
				RemoveBonusWidget(item, animationToFire);
				AddScore(center, The.Config.Fire3x3BombScore, color: item.kind);
				if (item.IsAreaBombScoreCounted == false) {
					++ExplodedAreaBombs;
					item.IsAreaBombScoreCounted = true;
				}
			}
		}

		/// <summary>
		/// Loads the spawn set from progress on first use. It chooses blocker or bonus by category
		/// weight, then picks one spawn from that category by its own weight. It throws when
		/// neither category can spawn.
		/// </summary>
		void OpenMysteryBag(IntVector2 pos)
		{
			if (MysteryBagSpawns == null) {
				MysteryBagSpawns = MysteryBagSpawnSet.FromProgress(The.Progress);
			}
			var mbgs = MysteryBagSpawns;

			bool hasBlockers = mbgs.Spawns.Any(s => !s.Item1.IsBonus()) && mbgs.BlockerSpawnWeight > 0;
			bool hasBonuses = mbgs.Spawns.Any(s => s.Item1.IsBonus()) && mbgs.BonusSpawnWeight > 0;

			if (!hasBlockers && !hasBonuses) {
				throw new Lime.Exception("No blockers or bonuses in spawns for Mystery Box");
			}
			bool spawnBonus;
			if (hasBlockers && hasBonuses) {
				// Example: blocker weight 3 and bonus weight 1 give rnd in [0, 4), and a bonus
				// spawns when rnd ≥ 3, about 25% of the time.
				var rnd = Mathf.RandomFloat(0, mbgs.BlockerSpawnWeight + mbgs.BonusSpawnWeight);
				spawnBonus = rnd >= mbgs.BlockerSpawnWeight;
			} else {
				spawnBonus = hasBonuses;
			}

			var spawn = mbgs.Spawns.Where(s => s.Item1.IsBonus() == spawnBonus).RandomWeightedOrDefault(s => s.Item2); 
			if (spawn != null) {
				ActivateMysteryBagSpawn(spawn.Item1, pos);
			}
		}

		/// <summary>
		/// Gives every board cell a kite priority; invalid cells get 0.
		/// </summary>
		int[,] GetKitePrioritiesMap()
		{
			var priorities = new int[width, height];
			for (int i = 0; i < width; i++) {
				for (int j = 0; j < height; j++) {
					if (IsValidCell(i, j)) {
						priorities[i, j] = GetCellPriorityForKite(i, j);
					} else {
						priorities[i, j] = 0;
					}
				}
			}
			return priorities;
		}

		/// <summary>
		/// An active double-kite booster fires a second kite with no carried bonus and default
		/// flight parameters.
		/// </summary>
		void FireKites(IntVector2 center, ItemKind bonus = ItemKind.None, bool forceButter = false, KiteMoveParams param = null, int combo = 0)
		{
			FireKite(center, bonus, forceButter, param, combo);
			if (DoubleKiteBoosterActive) {
				FireKite(center, forceButter: forceButter, combo: combo);
			}
		}
	}
}
