/*
 * Converts between single map characters and board cells, and between fall-direction characters
 * and a cell's fall direction. Each cell character is looked up in a 3×2 palette grid: the row
 * gives the armour level (0–2), the column says whether the cell is chained, and the character's
 * position in the string picks the item or obstacle. CellFromCharacter and CharacterFromCell use
 * the same index layout, so a cell written out and read back keeps its armour, chain and content,
 * except for the cases noted below.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace Match
{
	public static class BoardLoader
	{
		/// <summary>
		/// Every string holds 22 characters at positions 0–21: 0 is an empty cell, 1–11 are
		/// marbles, 12 is a cornerstone, 13–15 are trash, 16–18 are obstacles, 19 is a flash bomb,
		/// 20 is a random item and 21 is the fourth trash kind. In the chained column, positions 12
		/// and 16–18 are spaces.
		/// </summary>
		static readonly string[,] palettes =
		{
			// First armour letters and second unarmoured letters
			{
				"Ozxcvbnmlàáâ+{åæ" + "127p" + "¼©",
				"?ZXCVBNMLÀÁÂ #ÅÆ" + "   P" + "½¢"
			},
			{
				"@asdfghjkèéê=}ìí" + "348[" + "¾§",
				"!ASDFGHJKÈÉÊ ^ÌÍ" + "   ]" + "¿¤"
			},
			{
				"%qwertyuiùúû-)îï" + "569&" + "»¥",
				"$QWERTYUIÙÚÛ (ÎÏ" + "   *" + "º£"
			}
		};

		public static Cell CellFromCharacter(char c, int x, int y)
		{
			// '.' means no cell at this position, and CharacterFromCell writes null back as '.'.
			if (c == '.') return null;
			var result = new Cell(x, y);
			// The search runs through armour 0 open, then armour 0 chained, then armour 1 and so
			// on, and the first match wins. A character found in no string gives a plain cell with
			// the Cell constructor's default armour.
			for (var armour = 0; armour < 3; armour++) {
				for (var blocker = 0; blocker < 2; blocker++) {
					var idx = palettes[armour, blocker].IndexOf(c);
					if (idx >= 0) {
						result.armour = armour;
						if (blocker != 0) {
							result.blocked = CellBlocker.Chain;
						}
						// Marbles keep their palette order, so 'x' at index 2 gives
						// ItemRedMarbleKind + 1.
						if (idx > 0 && idx < 12) {
							result.Item = new Item {
								kind = (ItemKind)(ItemKind.ItemRedMarbleKind + (idx - 1)),
								predefined = true
							};
						} else if (idx == 12) {
							result.Item = new Item {
								kind = ItemKind.ItemCornerstoneKind,
								predefined = true
							};
						} else if (idx > 12 && idx < 16) {
							result.Item = new Item {
								kind = (ItemKind)(ItemKind.ItemTrash1Kind + (idx - 13)),
								predefined = true
							};
						} else if (idx > 15 && idx < 19) {
							var dic = new Dictionary<int, CellBlocker> {
								{ 16, CellBlocker.Obstacle1 },
								{ 17, CellBlocker.Obstacle2 },
								{ 18, CellBlocker.Obstacle3 }
							};
							result.blocked = dic[idx];
							// Obstacles record their starting blocker, but a chain does not.
							result.originallyBlocked = result.blocked;
						} else if (idx == 19) {
							result.Item = new Item {
								kind = ItemKind.ItemFlashBombKind,
								predefined = true
							};
						} else if (idx == 20) {
							result.Item = new Item {
								kind = ItemKind.ItemRandom,
								predefined = true
							};
						} else if (idx == 21) {
							result.Item = new Item {
								kind = ItemKind.ItemTrash4Kind,
								predefined = true
							};
						}
						return result;
					}
				}
			}
			return result;
		}

		public static char CharacterFromCell(Cell cell)
		{
			if (cell == null) return '.';
			// Out-of-range armour values are clamped so that the palette lookup stays inside the
			// grid.
			var armour = cell.armour.Clamp(0, 2);
			var isOpen = cell.blocked != CellBlocker.Chain;
			int idx = 0;
			// Obstacles are checked before items, so an obstacle cell is written as its obstacle
			// even if it also holds an item.
			if (cell.IsObstacle) {
				var blockerToIdx = new Dictionary<CellBlocker, int> {
					{ CellBlocker.Obstacle1, 16 },
					{ CellBlocker.Obstacle2, 17 },
					{ CellBlocker.Obstacle3, 18 }
				};
				idx = blockerToIdx[cell.blocked];
			} else if (cell.Item != null) {
				if (cell.Item.kind == ItemKind.ItemCornerstoneKind) {
					idx = 12;
				} else if (cell.Item.IsTrash) {
					var kindToIdx = new Dictionary<ItemKind, int> {
						{ ItemKind.ItemTrash1Kind, 13 },
						{ ItemKind.ItemTrash2Kind, 14 },
						{ ItemKind.ItemTrash3Kind, 15 },
						{ ItemKind.ItemTrash4Kind, 21 }
					};
					idx = kindToIdx[cell.Item.kind];
				} else if (cell.Item.kind == ItemKind.ItemFlashBombKind) {
					idx = 19;
				} else if (cell.Item.kind == ItemKind.ItemRandom) {
					idx = 20;
				} else {
					switch (cell.Item.kind) {
					case ItemKind.ItemBlockerBombKind:
						if (cell.Item.blockerBombBasisItemKind == ItemKind.ItemRandom) {
							idx = 20;
						} else {
							// A blocker bomb is written as its basis marble, or as the random
							// item. When it is read back, it loads as that plain item, not as a
							// bomb.
							idx = (int)cell.Item.blockerBombBasisItemKind - (int)ItemKind.ItemRedMarbleKind + 1;
						}
						break;
					default:
						if (Item.GetIsMarble(cell.Item.kind)) {
							idx = (int)cell.Item.kind - (int)ItemKind.ItemRedMarbleKind + 1;
						}
						break;
					}
				}
			}
			// Any index outside the chosen string falls back to 0, the plain cell of that armour
			// and chain state.
			if (idx < 0 || idx >= palettes[armour, isOpen ? 0 : 1].Length) {
				idx = 0;
			}
			return palettes[armour, isOpen ? 0 : 1][idx];
		}

		public static char FallDirectionFromCell(Cell cell)
		{
			if (cell == null) {
				return ' ';
			} else if (cell.FallDirection == Direction.Left) {
				return '<';
			} else if (cell.FallDirection == Direction.Right) {
				return '>';
			} else if (cell.FallDirection == Direction.Up) {
				return '^';
			}
			// Down, and any direction other than Left, Right or Up, is written as 'V'.
			return 'V';
		}

		public static void ApplyExtraLayerToCell(Cell cell, char c)
		{
			// Any other character leaves the cell's fall direction unchanged. This is the reverse
			// of FallDirectionFromCell.
			if (c == '<') {
				cell.FallDirection = Direction.Left;
			} else if (c == '>') {
				cell.FallDirection = Direction.Right;
			} else if (c == '^') {
				cell.FallDirection = Direction.Up;
			} else if (c == 'V') {
				cell.FallDirection = Direction.Down;
			}
		}
	}
}
