using Lime;

namespace Match
{
	/// <summary>
	/// Keeps one patch widget, cloned from the board's desert template, on every desert cell of
	/// the board, inside the desert effect area.
	/// </summary>
	public class DesertRenderer
	{
		private readonly Board board;
		private readonly Widget effectArea;
		private readonly Widget patchTemplate;
		private Widget[,] patches = new Widget[0, 0];

		public DesertRenderer(Board board, Widget effectArea, Widget patchTemplate, Widget container)
		{
			this.board = board;
			this.effectArea = effectArea;
			this.patchTemplate = patchTemplate;
			container.AddNode(effectArea);
		}

		public void SetSize(int width, int height)
		{
			foreach (var patch in patches) {
				patch?.UnlinkAndDispose();
			}
			patches = new Widget[width, height];
		}

		/// <summary>
		/// Adds patches to cells that became desert and removes them from cells that are no
		/// longer desert. A refresh also puts every patch back on its cell.
		/// </summary>
		public void EnsureDesertWidgets(float delta, bool refresh)
		{
			for (int x = 0; x < patches.GetLength(0); x++) {
				for (int y = 0; y < patches.GetLength(1); y++) {
					var cell = board.IsCellWithinBoard(x, y) ? board.Cells[x, y] : null;
					var isDesert = cell != null && (cell.blocked == CellBlocker.Desert || cell.blocked == CellBlocker.DeepDesert);
					var patch = patches[x, y];
					if (isDesert && patch == null) {
						patch = patchTemplate.Clone<Widget>();
						patch.Position = board.CellCenter(x, y);
						effectArea.AddNode(patch);
						patch.TryRunAnimation(cell.blocked == CellBlocker.DeepDesert ? "Deep" : "Show");
						patches[x, y] = patch;
					} else if (!isDesert && patch != null) {
						patch.UnlinkAndDispose();
						patches[x, y] = null;
					} else if (patch != null && refresh) {
						patch.Position = board.CellCenter(x, y);
					}
				}
			}
		}

		public void UpdateCellPositions()
		{
			for (int x = 0; x < patches.GetLength(0); x++) {
				for (int y = 0; y < patches.GetLength(1); y++) {
					if (patches[x, y] != null) {
						patches[x, y].Position = board.CellCenter(x, y);
					}
				}
			}
		}

		public void UpdateSize()
		{
			effectArea.Size = new Vector2(board.Width, board.Height) * board.CellSize;
		}
	}
}
