using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public partial class PlayBoard : Board
	{
		private IntVector2 lineBonusComboCenter = LogicBoard.InvalidCell;
		private DamageReason lineBonusComboReason;
		private bool lineBonusComboButter;

		/// <summary>
		/// True when both cells hold marbles of one kind, i.e. the two would take part in the
		/// same match.
		/// </summary>
		private bool CheckMatch(IntVector2 a, IntVector2 b)
		{
			var first = GetCellSafe(a);
			var second = GetCellSafe(b);
			return first?.Item != null && second?.Item != null && first.Item.IsMarble && first.Item.kind == second.Item.kind;
		}

		/// <summary>
		/// Fills the new board: every empty cell that can take an item gets a marble, random
		/// placeholders (also the random basis of a blocker bomb) get a colour that makes no
		/// match, and matches left among the generated marbles are rerolled.
		/// </summary>
		private void Fill()
		{
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					var cell = cells[x, y];
					if (cell != null && CanFallPotentiallyTo(cell)) {
						cell.Item = new Item { kind = ItemKind.ItemRandom, position = CellCenter(x, y) };
					}
				}
			}
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					var item = cells[x, y]?.Item;
					if (item == null) {
						continue;
					}
					if (item.kind == ItemKind.ItemRandom) {
						item.kind = CreateItemKindFromRandom(x, y);
						item.defaultGeneratedKind = item.kind;
					} else if (item.kind == ItemKind.ItemBlockerBombKind) {
						if (item.blockerBombBasisItemKind == ItemKind.ItemRandom) {
							item.blockerBombBasisItemKind = CreateItemKindFromRandom(x, y);
						}
						if (!blockerBombs.Contains(item)) {
							InitBlockerBomb(cells[x, y]);
						}
					}
				}
			}
			ReplaceMatchedItems(new List<ItemKind>[width, height]);
		}

		/// <summary>
		/// A bonus moved by a swipe fires on the next update with the swipe as its reason. The
		/// swap is not undone: both cells of the swap go idle and the turn begins.
		/// </summary>
		private void ActivateBonus(Cell cell, DamageReason reason)
		{
			var pair = GetCellSafe(cell.Coordinate + cell.direction);
			if (pair != null && pair.state == CellState.TestingForMatch) {
				pair.state = CellState.Idle;
			}
			cell.state = CellState.Idle;
			cell.SetAutoBreakTimer(0.01f, reason, BreakType.Default, cell.hasButter);
			BeginTurn(false);
		}

		/// <summary>
		/// Holds a cell of a line and area bomb combo until the combo fires at it.
		/// </summary>
		private void ComboSetup(IntVector2 pos, float fireTime)
		{
			GetCellSafe(pos)?.LockFromFalling(fireTime);
		}

		/// <summary>
		/// Whether the combo's first fire reaches the cell at pos coming in direction dir, that is
		/// the cell exists and no wall stands between it and the combo center.
		/// </summary>
		private bool WillBombRunFirst(IntVector2 pos, Direction dir)
		{
			return IsValidCell(pos) && !IsWallOnDirection(pos - dir.ToIntVector(), dir);
		}

		/// <summary>
		/// Clears a cell of a line and area bomb combo at once. The call with the default break
		/// type names the combo center, from which ExplodeLineBonusComboSide fires later.
		/// </summary>
		private void ExplodeLineBonusCombo(IntVector2 pos, BreakType breakType)
		{
			if (breakType == BreakType.Default) {
				lineBonusComboCenter = pos;
				lineBonusComboReason = new DamageReason("Line+Bomb");
				lineBonusComboButter = IsValidCell(pos) && GetCell(pos).hasButter;
			}
			if (IsValidCell(pos)) {
				GetCell(pos).AutoBreak(0.05f, lineBonusComboReason ?? new DamageReason("Line+Bomb"), breakType, lineBonusComboButter);
			}
		}

		/// <summary>
		/// Fires the three parallel lines of a line and area bomb combo along direction: through
		/// the combo center and the two cells beside it.
		/// </summary>
		private void ExplodeLineBonusComboSide(Direction direction)
		{
			if (!IsCellWithinBoard(lineBonusComboCenter)) {
				return;
			}
			var dir = direction.ToIntVector();
			var side = direction.RotateCW().ToIntVector();
			for (int i = -1; i <= 1; i++) {
				var start = lineBonusComboCenter + side * i;
				if (!IsValidCell(start)) {
					continue;
				}
				var forward = AutoBreakInDirection(start, dir, 0f, lineBonusComboReason, true, lineBonusComboButter);
				var backward = AutoBreakInDirection(start, dir * -1, 0f, lineBonusComboReason, true, lineBonusComboButter);
				LockFromFallInDirection(start, dir, forward, lineBonusComboReason);
				LockFromFallInDirection(start, dir * -1, backward, lineBonusComboReason);
			}
			FireBoardAnimation(dir.X == 0 ? "LineBonusVertical" : "LineBonusHorizontal", 0.1f);
		}

		/// <summary>
		/// The stick a line and area bomb combo leaves when its effect starts falling.
		/// </summary>
		private IEnumerator<object> CreateFiddleStick(Vector2 position)
		{
			var stick = CreateEffect("FiddleStick", BoardLayer.DyingBonusWidgets);
			stick.Position = position;
			FixLineBonusFrontPlane(stick);
			stick.RunAnimationAndDie("Start");
			yield break;
		}

		/// <summary>
		/// The flash of a line and line combo where the two bonuses merge.
		/// </summary>
		private IEnumerator<object> CreateEffectForLineBonusTransformation(IntVector2 pos)
		{
			var effect = CreateEffect("LineBonusTransformation", BoardLayer.LineBonusFront);
			effect.Position = CellCenter(pos);
			FixLineBonusFrontPlane(effect);
			effect.RunAnimationAndDie("Start");
			yield break;
		}

		/// <summary>
		/// Runs when a combo effect has turned: its front planes are raised again, for every
		/// dying bonus widget on the board.
		/// </summary>
		private void LateFixLineBonusFrontPlane()
		{
			foreach (var widget in widgets.Nodes.OfType<Widget>().Where(w => w.Layer == (int)BoardLayer.DyingBonusWidgets).ToList()) {
				FixLineBonusFrontPlane(widget);
			}
		}

		/// <summary>
		/// Where a match puts its bonus: the swapped cell when it can hold one, otherwise the
		/// cell nearest the middle of the match that can, otherwise the middle.
		/// </summary>
		private IntVector2 GetMatchedBonusPosition(MatchRec m)
		{
			if (IsValidCell(m.swapPoint) && CanBonusBeSpawnedInCell(m.swapPoint)) {
				return m.swapPoint;
			}
			var middle = (m.lt + m.rb) / 2;
			var best = m.Cells
				.Where(CanBonusBeSpawnedInCell)
				.OrderBy(p => (p - middle).X * (p - middle).X + (p - middle).Y * (p - middle).Y)
				.ToList();
			return best.Count > 0 ? best[0] : middle;
		}

		/// <summary>
		/// Marks the marbles of a match to merge into the bonus at pos. A marble already
		/// merging into another bonus keeps it.
		/// </summary>
		private void PrepareMarblesForMatchBonus(IntVector2 pos, MatchRec m, ref MatchedCell[,] map)
		{
			foreach (var p in m.Cells) {
				if (map[p.X, p.Y] == null) {
					map[p.X, p.Y] = new MatchedCell();
				}
				if (map[p.X, p.Y].spawnsBonus == null) {
					map[p.X, p.Y].spawnsBonus = pos;
				}
			}
			m.usedInBonusSpawn = true;
		}

		private bool CanBonusBeSpawnedInCell(IntVector2 pos)
		{
			var cell = GetCellSafe(pos);
			return cell?.Item != null && cell.Item.IsMarble && !cell.IsItemFrozen && !cell.isLockedByLongboard;
		}

		/// <summary>
		/// Fires a bonus that a kite carried to the cell. A kite itself breaks the cell; a plain
		/// kite (None) fires nothing here. The wave index delays a kite break by that many
		/// steps of 0.05 s.
		/// </summary>
		private void DestroyCellWithBonus(Cell cell, ItemKind bonus, int waveIndex, DamageReason reason = null, int combo = 0)
		{
			var pos = cell.Coordinate;
			var damageReason = new DamageReason(nameof(DestroyCellWithKite), reason);
			switch (bonus) {
			case ItemKind.HorizontalBomb:
				FireLineBonus(pos, IntVector2.Right, cell.hasButter, damageReason, combo: combo);
				break;
			case ItemKind.VerticalBomb:
				FireLineBonus(pos, IntVector2.Down, cell.hasButter, damageReason, combo: combo);
				break;
			case ItemKind.AreaBomb:
				ExplodeAreaBomb(pos, null, cell.hasButter, damageReason, ItemKind.Kite, combo);
				break;
			case ItemKind.Kite:
				cell.AutoBreak(0.05f * (waveIndex + 1), damageReason, BreakType.Kite, cell.hasButter);
				break;
			}
		}

		/// <summary>
		/// Hits every match-around whose center lies within radius of the cell's center.
		/// </summary>
		private void HarmMatchAround(IntVector2 pos, DamageReason reason, float radius)
		{
			var center = CellCenter(pos);
			foreach (var matchAround in MatchArounds.ToList()) {
				if (!matchAround.IsCompleted && (matchAround.CalcCenter(this) - center).Length <= radius) {
					matchAround.Hit(this, reason);
				}
			}
		}
	}
}
