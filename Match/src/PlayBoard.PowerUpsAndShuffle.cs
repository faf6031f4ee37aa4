/*
 * Holds board-wide actions for the play board: kite targeting and takeoff blasts, per-cell score
 * bookkeeping, flash-bomb and power-up auto-firing, board counts, wave and squeeze effects, the
 * losing effect, move and match queries, shuffling and blocker-bomb widgets. A kite scans every
 * valid cell, drops cells that are busy or have nothing to hit, keeps those with the top value in
 * the priority map and picks one at random. Scores collect in cellScores, keyed by coordinate and
 * score type. The kite takeoff pulls a cell's entry back out with RemoveCellScore, carries it on
 * its DamageReason and commits it after a 0.3 second timer. A flash bomb picks its targets at
 * once, then a coroutine in tasks bolts them one by one.
 */
using System;
using System.Collections.Generic;
using Yuzu;
using System.Linq;
using Lime;
using Match.Testing;
using System.Collections;

namespace Match
{
	public partial class PlayBoard : Board
	{
		/// <summary>
		/// Picks one damageable cell and sends the kite from center to it. If no cell qualifies,
		/// nothing is fired, but ExplodedKites has already been incremented.
		/// </summary>
		void FireKite(IntVector2 center, ItemKind bonus = ItemKind.None, bool forceButter = false, KiteMoveParams param = null, int combo = 0)
		{
			// Locks the launch cell for half a second so nothing falls into it while the kite
			// takes off.
			GetCell (center).LockFromFalling (0.5f);
			++ExplodedKites; // We're counting this before we're able to count the score of the kite missile
			// find potential targets
			int[,] prioritiesMap = GetKitePrioritiesMap ();
			var potentialTargets = new Dictionary<IntVector2, int>();
			for (int x = 0; x < width; x++) for (int y = 0; y < height; y++) {
					Cell cell = cells[x, y];
					if (!IsValidCell (x, y))
						continue;
					
					// A cell whose item is dying, moving or otherwise not Normal is skipped. An
					// empty cell passes this test and is judged by the checks below.
					if (cell.Item != null && cell.state != CellState.Normal)
						continue;
					
					if (cell.blockedByTornado > 0)
						continue;
					
					if (cell.DamagePending)
						continue;
					
					if (cell.blocked == CellBlocker.DeepDesert || cell.blocked == CellBlocker.Lock)
						continue;
					
					if (cell.IsWaffle && cell.IsWaffleFull)
						continue;
					
					if (cell.lockedFromFallingTimer > 0)
						continue;
					
					if (cell.Item != null && cell.Item.kind == ItemKind.ItemCornerstoneKind && cell.blocked == CellBlocker.None)
						continue;
					
					// A cell with no item, blocker, armour or sand has nothing for the kite to
					// damage.
					if (cell.Item == null && cell.blocked == CellBlocker.None && cell.armour == 0 && !cell.sand)
						continue;
					
					potentialTargets [new IntVector2(x, y)] = prioritiesMap[x, y];
				}

			if (potentialTargets.Any ()) {
				int topPriority = potentialTargets.Values.Max();
				var potentialTargetsWithTopPriority = potentialTargets.Where (kv => kv.Value == topPriority).Select(kv => kv.Key).ToList();
				// Remove the empty cells if the priority is 0.
				if (topPriority == 0) {
					potentialTargetsWithTopPriority.RemoveAll( xy => GetCell( xy ).Item == null );
				}
				// The list can be empty here when every top-priority cell was empty, and then no
				// kite fires.
				if (potentialTargetsWithTopPriority.Any ()) {
					IntVector2 target = potentialTargetsWithTopPriority.GetRandom ();
					// A forced target replaces the random pick once and is cleared, so later kites
					// choose at random again.
					if (ForceKiteTargetForTurial != null) {
						target = ForceKiteTargetForTurial.Value;
						ForceKiteTargetForTurial = null;
					}
					DestroyCellWithKite (center, target, bonus, forceButter, param, combo);
				}
			}
		}

		/// <summary>
		/// Sums the bonuses that apply and subtracts one for low-value cells. For example, armour
		/// plus a sticker item gives 2+2=4. Sand on an empty cell gives 2-1=1. A plain marble gives
		/// 0, and an empty unblocked cell gives -1.
		/// </summary>
		int GetCellPriorityForKite(int x, int y)
		{
			int priority = 0;
			Cell cell = cells [x, y];

			// high priority cases
			if (cell.armour > 0 || cell.sand) {
				priority += 2;
			}
			// A Lock blocker earns no bonus. Neither does a blocker on a match-around that is
			// already about to die, since the pending hit will clear it anyway.
			if (cell.blocked != CellBlocker.None && cell.blocked != CellBlocker.Lock && !HasDyingMatchAround (x, y)) {
				priority += 2;
			}
			if (cell.Item != null && cell.Item.IsSticker) {
				priority += 2;
			}
			if (cell.Item != null && cell.Item.IsTrash) {
				priority += 2;
			}
			if (cell.Item != null && cell.Item.HaveKey) {
				priority += 2;
			}
			if (CalcGoalBasedCellPriorityForKite != null) {
				priority += CalcGoalBasedCellPriorityForKite (x, y);
			}

			// lower priority cases
			if (cell.Item == null || cell.Item.modifier != ModType.None || cell.Item.IsBonus) {
				priority--;
			}

			return priority;
		}

		/// <summary>
		/// True only when one hit remains and at least one of the match-around's cells already has
		/// pending damage. A null argument returns false.
		/// </summary>
		public bool MatchAroundIsAboutToDie(MatchAround ma)
		{
			if (ma != null && ma.HitRemains == 1) {
				for (int i = 0; i < ma.Cells.Count; ++i) {
					if (GetCell (ma.Cells [i]).DamagePending) {
						return true;
					}
				}
			}
			return false;
		}

		/**
		 * Returns whether it's a normal (non-bonus) match around and it's about to die.
		 */
		bool HasDyingMatchAround(int x, int y)
		{
			return cells [x, y].IsMatchAround && MatchAroundIsAboutToDie (GetMatchAround (x, y));
		}

		/// <summary>
		/// Breaks the launch cell and its four orthogonal neighbours, or the full 3x3 block when
		/// diagonalsToo is set.
		/// </summary>
		void FireKiteTakeoffExplosion(IntVector2 pos, bool diagonalsToo = false, DamageReason reason = null, int combo = 0)
		{
			if (!Bot.FrameSkipMode) {
				Widget effect = CreateEffect( diagonalsToo ? "KiteBombExp" : "KiteExp", BoardLayer.KiteTakeoffExplosion );
				effect.Position = CellCenter( pos );
				effect.RunAnimationAndDie( "KiteStart" );
			}

			// Chains onto the caller's reason so the damage can be traced back to whatever
			// launched the kite.
			DamageReason dmgReason = new DamageReason ("KiteTakeoff", reason);
			// Takes the score already pending on the launch cell and carries it on the reason, so
			// the takeoff damage adds onto it and is committed once.
			dmgReason.AccumulatedScore = RemoveCellScore (pos);
			dmgReason.AccumulatedScoreCombo = combo;

			for (int dx = -1; dx <= 1; dx++)
				for (int dy = -1; dy <= 1; dy++) {
					// Excludes only the four corners, where both offsets are ±1. The center at
					// (0,0) is always included.
					if ( diagonalsToo || Math.Abs(dx) != 1 || Math.Abs(dy) != 1 ) {
						var xy = new IntVector2 (pos.X + dx, pos.Y + dy);
						if (IsValidCell(xy))
						{
							Cell cell = GetCell( xy );
							// The falling lock (0.3) outlasts the break delay (0.05), so the cell
							// stays put until it is hit.
							cell.LockFromFalling( 0.3f );
							cell.AutoBreak( 0.05f, dmgReason );
						}
					}
				}
			// Score is counted, 0.3f should be enough for the flashing animation to check the scoring :/
			softTasks.Add (Toolbox.Timer (0.3f, () => CommitAccumulatedScore (pos, dmgReason)));
		}

		void AddScore(IntVector2 xy, int count, int combo = 0, ItemKind color = ItemKind.None, CellScoreType type = CellScoreType.Cell)
		{
		}

		/// <summary>
		/// Scales count by ScoreMultiplier and always adds it to Score. Only a positive result
		/// creates or merges an entry in cellScores. For example, multiplier 2 and count 50 add
		/// 100. An existing entry with the same coordinate and type grows by 100 and keeps the
		/// higher combo. A result of zero or less returns null.
		/// </summary>
		CellScore AddScoreNew(IntVector2 xy, int count, int combo = 0, ItemKind color = ItemKind.None, CellScoreType type = CellScoreType.Cell)
		{
			count *= ScoreMultiplier;
			Score += count;
			if (count > 0) {
				for (int i = 0; i < cellScores.Count; ++i) {
					var cs = cellScores [i];
					if (cs.coord == xy && cs.type == type) {
						cs.score += count;
						cs.combo = Math.Max (cs.combo, combo);
						// Only a kind with a non-negative value overwrites the stored colour.
						if (color >= 0)
							cs.color = color;
						return cs;
					}
				}

				var csc = new CellScore ();
				csc.coord = xy;
				csc.score = count;
				csc.combo = combo;
				csc.color = color;
				csc.type = type;
				cellScores.Add (csc);
				return csc;
			}
			return null;
		}

		/// <summary>
		/// Removes the first Cell-type entry at xy and returns its score, or 0 when there is none.
		/// Entries of other types stay.
		/// </summary>
		int RemoveCellScore(IntVector2 xy)
		{
			for (int i = 0; i < cellScores.Count; ++i) {
				var cs = cellScores [i];
				if (cs.coord == xy && cs.type == CellScoreType.Cell) {
					cellScores.RemoveAt (i);
					return cs.score;
				}
			}
			return 0;
		}

		void AddScore(int x, int y, int count, int combo = 0, ItemKind color = ItemKind.None, CellScoreType type = CellScoreType.Cell)
		{
			AddScore(new IntVector2 (x, y), count, combo, color, type);
		}

		CellScore AddScoreNew(int x, int y, int count, int combo = 0, ItemKind color = ItemKind.None, CellScoreType type = CellScoreType.Cell)
		{
			return AddScoreNew(new IntVector2 (x, y), count, combo, color, type);
		}

		/// <summary>
		/// Runs of fewer than three score nothing but still add to comboMarbleCounter. For example,
		/// count 4 with ItemScore 10 scores 40.
		/// </summary>
		void AddScoreByMarbleCount(int x, int y, int count, ItemKind color)
		{
			int newComboPart = 0;
			if (count >= 3) {
				newComboPart = ItemScore * count;
			}
			if (newComboPart > 0) {
				playMatchSound = true;
				// A negative comboCounter is left untouched and the score is recorded with combo
				// 0. Otherwise the counter is incremented first, so the first scoring match gets
				// combo counter+1.
				if (comboCounter >= 0) {
					comboCounter++;
					AddScoreNew (x, y, newComboPart, comboCounter, color, CellScoreType.Cell);
				} else {
					AddScoreNew (x, y, newComboPart, 0, color, CellScoreType.Cell);
				}
			}
			comboMarbleCounter += count;
		}

		public void AddScoreGeneric(int count)
		{
			Score += count;
		}

		public void AddScoreGeneric(int count, Vector2 pos)
		{
		}

		/// <summary>
		/// Turns plain time-bonus marbles (not already a bonus, no modifier) into area bombs.
		/// Separately, it clears every montpensier flag and starts a 0.2 second fade-out.
		/// </summary>
		public void TurnAllTimeBonusesToAreaBombs()
		{
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++) {
					Cell cell = cells [x, y];
					if (cell != null && cell.Item != null && cell.Item.timeBonus && !cell.Item.IsBonus && cell.Item.modifier == ModType.None) {
						cell.Item.kind = ItemKind.AreaBomb;
						cell.Item.timeBonus = false;
					}
					if (cell != null && cell.Item != null && cell.Item.montpensier) {
						cell.Item.montpensier = false;
						cell.Item.montpensierFadeOutTimer = 0.2f;
					}
				}
		}

		/// <summary>
		/// Destroys the flash bomb at p and bolts a random set of marble or trash cells that are
		/// not tornado-held, already dying or longboard-locked.
		/// </summary>
		void FireFlashBombOnItsOwn(IntVector2 p)
		{
			var reason = new DamageReason ("FireFlashBombOnItsOwn");
			
			Cell cell = GetCell( p );
			cell.ClearPendingDamage();
			cell.Item.dyingFlashBonus = true;
			cell.lockedFromFallingTimer = ComboHighlightTime;
			// The butter flag is read before Die and BreakCell, then passed on to every target's
			// break.
			bool butter = cell.hasButter;
			Die( cell, reason );
			BreakCell( p.X, p.Y, true, reason );

			AreaBob( p.X, p.Y );

			List<IntVector2> targets = new List<IntVector2>();

			// Runs five rounds of random selection. Each chosen cell is locked for
			// ComboHighlightTime so it stays in place until its bolt lands.
			for (int i = 0; i < 5; i++) {
				SpecificCellPositions ( ( pos ) => {
					Cell c = GetCell( pos );
					return c.Item != null && // Has an item?
						( c.Item.kind >= 0 || c.Item.IsTrash ) && // It's a marble?
						c.blockedByTornado == 0 && // It doesn't have a tornado?
						c.DamagePending == false && // It's not already set to die?
						c.isLockedByLongboard == false; // It's not locked by longboard
				}).ForRandomIn( pos => {
					targets.Add( pos );
					GetCell( pos ).lockedFromFallingTimer = ComboHighlightTime;
				});
			}

			AddScore( p, The.Config.FireFlashBombScore );

			if (targets.Count > 0) {
				// Keeps the bomb cell locked through all the bolts. For example, 5 targets lock it
				// for 1.0 s plus ComboHighlightTime.
				cell.LockFromFalling( targets.Count * 0.2f + ComboHighlightTime );
				Widget dyingBonusWidget = cell.Item != null ? RemoveBonusWidget (cell.Item, "Flash") : null;
				tasks.Add( FireFlashBombOnItsOwnTask( p, dyingBonusWidget, targets, butter, reason ));
			}
		}

		/// <summary>
		/// Bolts the targets in list order, 0.2 s apart, and breaks each one when its bolt lands.
		/// The sounds and the die animation play only when a bonus widget was handed over.
		/// </summary>
		IEnumerator<object> FireFlashBombOnItsOwnTask(IntVector2 from, Widget dyingBonusWidget, List<IntVector2> targets, bool butter, DamageReason damageReason)
		{
			if (dyingBonusWidget != null) {
				The.SoundManager.PlaySound( "Lightning" );
			}
			foreach (var to in targets) {
				Cell cell = GetCell( to );
				Bolt( from, to, ItemKind.None, false, () => {
					cell.AutoBreak( 0.01f, damageReason, BreakType.Flash, butter );
				});
				yield return 0.2f;
			}
			if (dyingBonusWidget != null) {
				The.SoundManager.PlaySound( "DiscoBallExposion" );
				dyingBonusWidget.RunAnimationAndDie( "Die" );
			}
		}

		/// <summary>
		/// A power-up can auto-fire only from an item in a Normal cell that is neither
		/// longboard-locked nor behind a Lock blocker.
		/// </summary>
		public bool CanAutoFirePowerUp( Cell cell )
		{
			return cell != null && cell.Item != null && cell.state == CellState.Normal && !cell.isLockedByLongboard && cell.blocked != CellBlocker.Lock;
		}

		/// <summary>
		/// Fires all auto-exploding power-up bonuses currently on the board.
		/// </summary>
		/// <returns><c>true</c>, if all bonuses were fired <c>false</c> otherwise.</returns>
		public bool FireAllPowerUps (List<ItemKind> kinds = null)
		{
			// Becomes true as soon as any matching item is fired. A null kinds list matches every
			// kind.
			bool bonusFound = false;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					if (cells [x, y] != null)
					{
						Cell cell = cells [x, y];
						if (CanAutoFirePowerUp (cell))
						{
							// Flash bombs explode directly. Other bonuses get a 0.01 s
							// auto-destroy timer and go off on the next update.
							if (cell.Item.kind == ItemKind.ItemFlashBombKind && (kinds == null || kinds.Contains (ItemKind.ItemFlashBombKind)))
							{
								FireFlashBombOnItsOwn( new IntVector2(x, y ));
								bonusFound = true;
							}
							if (cell.Item.IsBonus && ( kinds == null || kinds.Contains (cell.Item.kind)) )
							{
								cell.Item.SetAutoDestroyTimer (0.01f, new DamageReason ("FireAllPowerUps"));
								bonusFound = true;
							}
						}
					}
				}
			}
			return bonusFound;
		}


		/// <summary>
		/// Fires the one power up bonus. If a bonus is present on the board.
		/// </summary>
		/// <returns><c>true</c>, if one bonus is found on the board and fired <c>false</c> otherwise.</returns>
		/// <param name="Kind">Kind of the bonus to fire.</param>
		public bool FireRandomPowerUp (ItemKind? Kind = null)
		{
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					Cell cell = cells [x, y];
					if (CanAutoFirePowerUp (cell)) {
						if (!Kind.HasValue || cell.Item.kind == Kind.Value) {
							if (cell.Item.IsBonusOrFlash) {
								if (cell.Item.kind == ItemKind.ItemFlashBombKind) {
									FireFlashBombOnItsOwn (new IntVector2 (x, y));
								} else {
									cell.Item.SetAutoDestroyTimer (0.01f, new DamageReason ("FireRandomPowerUp"));
								}
								return true;
							}
						}
					}
				}
			}
			return false;
		}


		public void ConvertMarbleToLineBonus(IntVector2 xy) {
			// Picks a horizontal or vertical line bonus with equal chance.
			ReplaceItemKind (GetCell (xy), Mathf.RandomBool () ? ItemKind.ItemBonusH : ItemKind.ItemBonusV);
		}

		/// <summary>
		/// Counts only cells whose vertical wall is present and not Unbreakable. With
		/// localOnLongboard set, longboard-locked cells are left out.
		/// </summary>
		public int NumBreakableWalls(bool localOnLongboard = false)
		{
			int num = 0;
			for (int x = 0; x < width; ++x) {
				for (int y = 0; y < height; ++y) {
					Cell cell = cells [x, y];
					if (cell != null && BaffleWalls.verticalWalls [x, y] != Wall.None && BaffleWalls.verticalWalls [x, y] != Wall.Unbreakable && ( !localOnLongboard || !cell.isLockedByLongboard) )
						++num;
				}
			}
			return num;
		}

		public bool AreWafflesOnBoard(bool localOnLongboard = false)
		{
			for (int x = 0; x < width; ++x) {
				for (int y = 0; y < height; ++y) {
					Cell cell = cells [x, y];
					if ( cell?.waffle != null && ( !localOnLongboard || !cell.isLockedByLongboard) )
					return true;
				}
			}
			return false;
		}

		public int NumBlockedCells(CellBlocker blocker, bool localOnLongboard = false)
		{
			int num = 0;
			for (int x = 0; x < width; ++x) {
				for (int y = 0; y < height; ++y) {
					Cell cell = cells [x, y];
					if (cell != null && cell.blocked == blocker && (!localOnLongboard || !cell.isLockedByLongboard))
						++num;
				}
			}
			return num;
		}

		/// <summary>
		/// Starts a bob on a still, unblocked item that is not already bobbing. The angle points
		/// away from the source cell.
		/// </summary>
		void AreaBobHelper( int x, int y, float angle )
		{
			if (IsValidCell( x, y )) {
				Cell cell = cells[x, y];
				if (cell.Item != null && cell.state == CellState.Normal && cell.Item.bobEffectTimer == 0.0f && cell.blocked == CellBlocker.None) {
					cell.Item.bobEffectTimer = BobEffectTime;
					cell.Item.bobEffectAngle = angle;
				}
			}
		}

		/// <summary>
		/// Bobs the four orthogonal neighbours: left at 180, right at 0, y-1 at 270 and y+1 at 90.
		/// It is skipped entirely in frame-skip mode.
		/// </summary>
		void AreaBob( int x, int y )
		{
			if (Bot.FrameSkipMode) {
				return;
			}
			AreaBobHelper( x - 1, y, 180.0f );
			AreaBobHelper( x + 1, y, 0.0f );
			AreaBobHelper( x, y - 1, 270.0f );
			AreaBobHelper( x, y + 1, 90.0f );
		}

		/// <summary>
		/// Fires hit when the bolt animation reaches its "MarbleFx" marker. In frame-skip mode it
		/// fires hit immediately and returns null.
		/// </summary>
		Widget Bolt( IntVector2 fromPos, IntVector2 toPos, ItemKind color, bool leaveBolt, Action hit )
		{
			if ( Bot.FrameSkipMode )
			{
				hit();
				return null;
			}

			// Arrow head
			Vector2 from = CellCenter(fromPos);
			Vector2 to = CellCenter( toPos );
			Widget arrow = CreateEffect( "TurnCountArrowFX", BoardLayer.BonusProjectiles );
			arrow.Position = from;
			arrow.Rotation = (to - from).Atan2Deg;
			arrow.RunAnimation( "Start" );
			// The arrowhead always removes itself when its animation stops. The line stays only
			// when leaveBolt is set.
			arrow.AnimationStopped += arrow.Unlink;

			// Bolt line
			Widget bolt = CreateEffect(leaveBolt ? "TurnCountArrowLine" : "TurnCountArrow", BoardLayer.BonusProjectiles);
			if ( Item.GetIsMarble( color ) ) {
				Colorize( bolt, color );
				Colorize( arrow, color );
			}
			// Stretches the bolt sprite to span the two cell centers. For example, a distance of
			// 300 with a width of 100 gives an x scale of 3.
			float scale = (to - from).Length / bolt.Width;
			bolt.Position = from;
			bolt.Scale = new Vector2( scale, 1 );
			bolt.Rotation = (to - from).Atan2Deg;
			bolt.Markers["MarbleFx"].CustomAction = () => {
				hit();
			};

			bolt.RunAnimation( "Start" );
			if (!leaveBolt)
				bolt.AnimationStopped += bolt.Unlink;

			The.SoundManager.PlaySound ("LightningPart" + (Mathf.RandomInt (5) + 1).ToString ());

			return bolt;
		}

		/// <summary>
		/// Sets per-item delays so a wave sweeps the board.
		/// </summary>
		public void Wave()
		{
			if (haveModifiedFallDirection) {
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++) {
						var cell = cells [x, y];
						if (cell != null && !cell.isLockedByLongboard) {
							// With a modified fall direction, the delay follows the fall row, 0.07
							// s per row. An item already waving keeps its timer.
							cell.gravityWaveTimer = cell.FallRow * 0.07f;
							if (cell.Item != null && cell.Item.waveTimer <= 0f) {
								cell.Item.waveTimer = cell.gravityWaveTimer;
							}
						}
					}
			} else {
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++) {
						if (cells [x, y] != null && cells [x, y].Item != null) {
							// Otherwise the delay grows with distance from the corner. For
							// example, cell (2,3) gets sqrt(3²+4²)=5, so 0.55 s.
							cells[x, y].Item.waveTimer = Mathf.Sqrt (Mathf.Sqr ( x + 1 ) + Mathf.Sqr ( y + 1 )) * 0.11f;
						}
					}
			}
		}

		public void WallsWave()
		{
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++)
				{
					var journeyVector = IntVector2.Zero;
					// The delay is (x+y+1)*0.07. For example, cell (2,3) gets 0.42 s.
					baffleWallsBoard.waveTimers[x, y] = (x - journeyVector.X + y - journeyVector.Y + 1) * 0.07f;
				}
		}

		public void SqueezePlayToCells(params IntVector2[] cells)
		{
			SqueezePlayToCells (new List<IntVector2> (cells));
		}

		/// <summary>
		/// Marks every cell not in the list as squeezed and clears the selection if it sits on one
		/// of them. Listed cells keep their current flag.
		/// </summary>
		public void SqueezePlayToCells(List<IntVector2> cellsList)
		{
			IsSqueezed = true;
			AllowDoubleTapInSqueeze = true;
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++) {
					var xy = new IntVector2( x, y );
					Cell c = GetCell( xy );
					if (c != null && !cellsList.Contains(xy)) {
						if (selectedCell == xy) ResetSelectedCell();
						c.isSqueezed = true;
					}
				}
		}

		public void SqueezeAllCells()
		{
			IsSqueezed = true;
			AllowDoubleTapInSqueeze = true;
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++) {
					Cell c = cells [x, y];
					if (c != null) {
						if (selectedCell == new IntVector2 (x, y))
							ResetSelectedCell ();
						c.isSqueezed = true;
					}
				}
		}

		public void UnsqueezePlay()
		{		
			// Clears every cell's squeeze flag. AllowDoubleTapInSqueeze keeps its value.
			IsSqueezed = false;
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++) {
					Cell c = cells [x, y];
					if (c != null) {
						c.isSqueezed = false;
					}
				}
		}

		/// <summary>
		/// Plays the loss animation and returns how many items were flung off. Timed items explode
		/// in place and are not counted. With noTimeBombsAndBonuses set, timed items, flash bombs
		/// and bonuses stay.
		/// </summary>
		public int SpecialLosingEffect(bool noTimeBombsAndBonuses = false)
		{
			int n = 0;
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++) {
					Cell cell = cells [x, y];
					if (cell != null && !cell.isLockedByLongboard && cell.Item != null) {
						if (cell.Item.turnLimit > 0) {
							if( !noTimeBombsAndBonuses )
							{
								cell.state = CellState.Dying;
								cell.timer = 0.0f;
								AnimateItem (cell.Item, cell.Item.iceBomb ? "IceBombMarble" : "TimedMarble", "Explosion", BoardLayer.AnimatedItems);
							}
						} else if (cell.blocked == CellBlocker.None) {
							if( !noTimeBombsAndBonuses || ( cell.Item.kind != ItemKind.ItemFlashBombKind && !cell.Item.IsBonus ) )
							{
								cell.state = CellState.DyingSpecial;
								UnAnimateItem(cell.Item);

								// remove blocker bombs from the blocker bomb list
								if (cell.Item.kind == ItemKind.ItemBlockerBombKind) {
									blockerBombs.Remove (cell.Item);
								}
							
								// Each flung item gets a random horizontal speed of ±160 and a
								// vertical speed between -400 and -500. Its spin sign follows the
								// horizontal direction.
								cell.Item.velocity = new Vector2 (Mathf.RandomFloat (-160, 160), Mathf.RandomFloat (-400, -500));
							
								if (cell.Item.velocity.X < 0) {
									cell.Item.rotationSpeed = Mathf.RandomFloat (-200, -50);
								} else {
									cell.Item.rotationSpeed = Mathf.RandomFloat (50, 200);
								}
								++n;
								if (cell.Item.IsTrash)
									++RemovedTrashCount;
								// MatchedMarbles is bumped only for kinds that index inside the
								// array.
								if (cell.Item.kind >= 0 && (int)cell.Item.kind < MatchedMarbles.Length) {
									MatchedMarbles [(int)cell.Item.kind]++;
								}
							}
						}
					}
				}
			return n;
		}

		/// <summary>
		/// Either way, spawning pauses for ComboHighlightTime. With forever set, every cell also
		/// loses its spawner flag and the spawn list is cleared.
		/// </summary>
		public void BlockSpawn(bool forever = false)
		{
			if( forever )
			{
				EnumerateCells().ToList().ForEach( ( c ) => { c.spawner = false; } );
				spawns.Clear();
			}
			blockSpawnTimer = ComboHighlightTime;
		}

		/// <summary>
		/// Checks if the current board configuration has any possible valid move available for the player.
		/// </summary>
		/// <returns><c>true</c>The board has at least one valid move.<c>false</c> in case there are no available valid player moves in the board.</returns>
		public bool HasMoves()
		{
			return AvailableMovesCount () > 0;
		}

		/// <summary>
		/// Counts the available moves on the board.
		/// </summary>
		/// <returns>The moves count.</returns>
		int AvailableMovesCount()
		{
			return FindAllMoves().Count;
		}

		/// <summary>
		/// Builds a fresh MovesFinder on each call. HasMoves builds the whole list just to test its
		/// count.
		/// </summary>
		public List<FoundMove> FindAllMoves()
		{
			var mf = new MovesFinder (this);
			mf.FindAllMoves ();
			return mf.FoundMoves;
		}

		public bool HasMatches()
		{
			bool hasMatches = false;
			// Any reported match sets the flag.
			matchProcessor.FindMatches((lt, rb) => {
				hasMatches = true;
			}, false);
			return hasMatches;
		}

		public bool Shuffle( bool allowMatches = true )
		{
			// Both wrappers forward to Match.Shuffle.Do. This one passes the caller's allowMatches
			// and false. ShuffleTheBestWay passes false and true.
			return Match.Shuffle.Do( this, allowMatches, false );
		}

		public bool ShuffleTheBestWay()
		{
			return Match.Shuffle.Do( this, false, true );
		}

		/**
		 * Changes the visibility of the direction arrows rendered on the cornerstone targets.
         */
		public void ShowCornerstoneTargets()
		{
			// Existing arrows are removed first so repeated calls do not stack them. While the
			// game screen animation holds the board, they are only removed.
			widgets.Nodes.RemoveAll( ( Node w ) => { return w.Id == "CornerstoneTarget"; } );
			
			if ( !IsLockedByGameScreenAnimation ) {
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++) {
						if (IsValidCell (x, y) && cells [x, y].cornerstoneTarget) {
							Widget tWidget = CreateEffect( "CornerstoneTarget", BoardLayer.CornerstoneTargets);
							tWidget.Position = CellCenter (x, y);
							// The arrow turns to the cell's fall direction, offset by -90 degrees.
							tWidget.Rotation = cells[x, y].FallDirection.ToAngleDeg() - 90;
							tWidget.RunAnimation( "Start" );
						}
					}
			}
		}

		protected override void AnimateItem(Item item, string sourceWidgetName, string animation, BoardLayer layer = BoardLayer.AnimatedItems) {
			// Item animations are suppressed while the board is filling.
			if ( !filling )
				base.AnimateItem (item, sourceWidgetName, animation, layer);
		}

		Widget FireEffect(string name, Vector2 pos, string animation = "Start", bool useOverlays = true) {
			// Clones a template from BoardAnimsFrame into the overlays or widgets layer and
			// disposes it when its animation stops.
			Widget w = (BoardAnimsFrame.FindNode( name ).Clone() as Widget);
			w.Position = pos;
			if (useOverlays) overlays.AddNode (w); else widgets.AddNode (w);
			w.RunAnimation ( animation );
			w.AnimationStopped += w.UnlinkAndDispose;
			return w;
		}

		Widget StickerFallEffect(string name, Vector2 pos) {
			Widget effect = (BoardAnimsFrame.FindNode( name ).Clone() as Widget);
			// A template that does not clone to a Widget yields null. The effect is unlinked, not
			// disposed, when its fall finishes.
			if (effect != null) {
				effect.Position = pos;
				overlays.AddNode (effect);
				effect.RunAnimation ("Fall");
				effect.AnimationStopped += () => {
					effect.Unlink();
				};
			}
			return effect;
		}

		bool CanOverrideAnimation(Item item) {
			return (item.kind >= 0 || item.IsTrash) && item.modifier == ModType.None;
		}

		void InitBlockerBomb(Cell cell) {
			InitBlockerBomb (cell.Item);
			Widget chain = cell.Item.widget ["Chain"];
			// The chain shows Level2 for a double chain and Level1 for any other chain.
			if (cell.IsChained) {
				chain.Visible = true;
				chain.RunAnimation (cell.blocked == CellBlocker.DoubleChain ? "Level2" : "Level1");
			} else {
				chain.Visible = false;
			}
		}

		/// <summary>
		/// Creates the widget, tints it with the bomb's base kind and registers the bomb in
		/// blockerBombs. RemoveBlockerBomb undoes both the widget and the registration.
		/// </summary>
		void InitBlockerBomb(Item blocker)
		{
			blocker.widget = CreateEffect( "BlockerBomb", BoardLayer.AnimatedItems );
			blocker.widget.RunAnimation( "Def" );
			Colorize (blocker.widget, blocker.blockerBombBasisItemKind, 1f);
			blockerBombs.Add (blocker);
		}

		void RemoveBlockerBomb(Item blocker)
		{
			if (blocker.widget != null) {
				blocker.widget.UnlinkAndDispose ();
				blocker.widget = null;
			}
			blockerBombs.Remove (blocker);
		}

		/// <summary>
		/// Finds a swap of two adjacent idle bonuses or flash bombs and returns the one with the
		/// highest combo priority. With no candidate it returns a move at LogicBoard.InvalidCell.
		/// </summary>
		public PossibleMove FindHighestPriorityCombo()
		{
			bool IsBonus(Cell cell) {
				return cell?.Item != null && cell.Item.IsBonusOrFlash && !cell.Item.autoDestroyBonus && !cell.DamagePending && cell.state == CellState.Normal && !cell.isSqueezed;
			}
			Dictionary<int, PossibleMove> possibleMoves = new Dictionary<int, PossibleMove> ();
			void Check(IntVector2 xy, bool horizontal) {
				Cell cell = GetCell (xy);
				// Neighbours past the right or bottom edge become null, which IsBonus rejects.
				Cell cell2 = xy.X + 1 < width ? GetCell (xy + IntVector2.Right) : null;
				Cell cell3 = xy.Y + 1 < height ? GetCell (xy + IntVector2.Down) : null;

				Cell otherCell = horizontal ? cell2 : cell3;
				if (IsBonus (cell) && IsBonus (otherCell) && CanSwap (xy, horizontal ? IntVector2.Right : IntVector2.Down)) {
					int priority = GetComboPriority (cell, otherCell);
					// Only the first move found for each priority is kept. The scan runs x outer,
					// y inner, so ties go to the leftmost pair.
					if (!possibleMoves.ContainsKey (priority))
						possibleMoves [priority] = new PossibleMove (xy, horizontal);
				}
			}
			for (int x = 0; x < width; ++x) for (int y = 0; y < height; ++y) {
				Check (new IntVector2(x, y), true);
				Check (new IntVector2(x, y), false);
			}
			if (possibleMoves.Count == 0)
				return new PossibleMove (LogicBoard.InvalidCell, false);
			int maxPriority = possibleMoves.Keys.Max();
			return possibleMoves [maxPriority];
		}

		ItemKind RandomMarbleKindFromBoard(bool hitGoal)
		{
			// Lists the kind of every eligible marble, with repeats, so a kind is picked in
			// proportion to how often it appears.
			var cells = EnumerateCells().Where( (c) => { return !c.isLockedByLongboard && !c.IsGalantine && c.Item != null && c.Item.IsMarble; } ).Select( (c) => c.Item.kind ).ToList();
			if( cells.Any() )
			{
				var originalKindOfCells = new List<ItemKind>(cells);
				// Kinds with a running flash bonus are dropped. If that empties the list, the
				// unfiltered list is used.
				cells.RemoveAll( (ItemKind kind) => { return runningFlashBonuses.Contains ( kind ); } );
				if( !cells.Any() )
				{
					return Toolbox.Random( originalKindOfCells );
				}
				if( HaveItemGoalCallback != null )
				{
					originalKindOfCells = new List<ItemKind>(cells);
					// With a goal callback, hitGoal keeps only goal kinds and otherwise removes
					// them. If that empties the list, the list left after the flash filter is
					// used.
					if (hitGoal) {
						cells.RemoveAll ( ( ItemKind kind ) => { return !HaveItemGoalCallback (kind); } );
					} else {
						cells.RemoveAll ( ( ItemKind kind ) => { return HaveItemGoalCallback (kind); } );
					}
					if( !cells.Any() )
					{
						return Toolbox.Random( originalKindOfCells );
					}
				}
				return cells.GetRandom();
			}
			else
			{
				return RandomMarbleKind( ItemKind.None );
			}
		}
    }
}
