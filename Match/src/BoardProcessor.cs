using System;
using Lime;
using System.Collections.Generic;
using System.Linq;

namespace Match
{
	/// <summary>
	/// Works on the board's own cell array, which is held by reference rather than copied. Width
	/// and height are taken once, at construction.
	/// </summary>
	public class BoardProcessor
	{
		readonly Cell[,] cells;
		readonly int width;
		readonly int height;

		public BoardProcessor(Board board)
		{
			this.width = board.Width;
			this.height = board.Height;
			this.cells = board.Cells;
		}

		/// <summary>
		/// Two-pass connected-component labelling over 4-neighbours. The first pass gives each
		/// selected cell a provisional label and merges touching labels through a union-find. The
		/// result maps each root label to its cells and is empty if nothing matches. Only left and
		/// up neighbours already hold labels during the scan, since right and down are still 0.
		/// </summary>
		public Dictionary<int, List<Cell>> FindConnectedItems(Func<Cell, bool> itemSelector) {
			var labels = new int[width, height];
			var labelId = 0;
			var allLabels = new Dictionary<int, Label>();
			for (var y = 0; y < labels.GetLength(1); y++)
				for (var x = 0; x < labels.GetLength(0); x++) {
					var cell = cells[x, y];
					if (cell != null && itemSelector(cell)) {
						int label;
						var adjacent = GetAdjacentLabels(labels, x, y);
						if (!adjacent.Any()) {
							label = ++labelId;
							allLabels.Add(label, new Label(label));
						} else {
							// The smallest root name is used so that all adjacent sets end up
							// merged under one of them.
							label = adjacent.Min(a => allLabels[a].GetRoot().Name);
							foreach (var ad in adjacent) {
								// Join is called on the current roots of both sets. The rank
								// check therefore compares root nodes.
								var adRoot = allLabels[ad].GetRoot();
								var labelRoot = allLabels[label].GetRoot();
								if (labelRoot != adRoot)
									adRoot.Join(labelRoot);
							}
						}
						labels[x, y] = label;
					}
				}
			var result = AggregateLabels(labels, allLabels);
			return result;
		}

		IntVector2[] adjacentOffsets = {
			new IntVector2(-1, 0), new IntVector2(1, 0),
			new IntVector2(0, -1), new IntVector2(0, 1)
		};

		/// <summary>
		/// Second pass: every label is replaced by its set's root name, so merged provisional
		/// labels collapse into a single group.
		/// </summary>
		Dictionary<int, List<Cell>> AggregateLabels(int[,] labels, Dictionary<int, Label> allLabels)
		{
			var distinct = new Dictionary<int, List<Cell>>();
			for (var iy = 0; iy < labels.GetLength(1); iy++)
				for (var ix = 0; ix < labels.GetLength(0); ix++) {
					var label = labels[ix, iy];
					// Label 0 marks cells that are null or not selected. Real labels start at 1.
					if (label != 0) {
						label = allLabels[label].GetRoot().Name;
						if (!distinct.ContainsKey(label))
							distinct[label] = new List<Cell>();
						distinct[label].Add(cells[ix, iy]);
					}
				}
			return distinct;
		}

		List<int> GetAdjacentLabels(int[,] labels, int x, int y)
		{
			var result = new List<int>();
			foreach (var offset in adjacentOffsets) {
				var v = new IntVector2(x + offset.X, y + offset.Y);
				if (v.X >= 0 && v.X < width && v.Y >= 0 && v.Y < height) {
					var label = labels[v.X, v.Y];
					if (label != 0)
						result.Add(label);
				}
			}
			return result;
		}

		class Label
		{
			public Label(int Name)
			{
				this.Name = Name;
				Root = this;
				Rank = 0;
			}
			public int Name { get; set; }
			public Label Root { get; set; }
			public int Rank { get; set; }

			/// <summary>
			/// Finds the root of the tree representing a disjoint set that contains this node.
			/// Allso implements "path compression" to make the tree more 'flat'.
			/// </summary>
			public Label GetRoot()
			{
				// Walks up to the root, then points only this node straight at it. Intermediate
				// nodes are not relinked.
				var n = this;
				var root = this.Root;
				while (n != root) {
					var tmp = root;
					root = root.Root;
					n = tmp;
				}
				this.Root = root;
				return Root;
			}

			/// <summary>
			/// Joins root2 to this disjoint set. 
			/// Root1 and root2 should be obtained by calling GetRoot() on some nodes
			/// from the corresponding sets.
			/// </summary>
			public void Join(Label root2)
			{
				// Union by rank: the shallower tree hangs under the deeper one. When the ranks are
				// equal, root2 becomes the parent and its rank increases.
				if (root2.Rank < this.Rank) {
					root2.Root = this;
				} else {
					this.Root = root2;
					if (this.Rank == root2.Rank)
						root2.Rank++;
				}
			}
		}
	}
}
