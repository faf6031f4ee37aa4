/*
 * Models a rectangular board object that covers Size cells from Position, turned by one of four
 * rotations. Cells caches the covered coordinates until Rotation is set again. IsComplete checks
 * those cells on a board, Update latches collection once and adds score, and Render draws one
 * textured quad over them. The id built from size and kind picks which child of a lazily loaded,
 * shared asset frame supplies the visual and the icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public class HiddenObject
	{
		/// <summary>
		/// Loaded on the first GetFrame call and then shared by every instance.
		/// </summary>
		static Frame frame;

		public static Frame GetFrame()
		{
			if (frame == null) {
				frame = (Frame)Node.CreateFromAssetBundle("Game/Data/HiddenObject");
			}
			return frame;
		}

		public IntVector2 Position;
		readonly string cachedId;

		// NOTE: always set Rotation before static data
		public HiddenObject(IntVector2 position, IntVector2 size, HORotation rotation, string kind)
		{
			Position = position;
			Size = size;
			Rotation = rotation;
			Kind = kind;
			// Computed once from the constructor's size and kind; both setters are private, so
			// neither can change afterwards.
			cachedId = GetId(Size, Kind);
		}

		/// <summary>
		/// Visits x in the outer loop and y in the inner one, offsets each rotated local coordinate
		/// by Position, and clears the dirty flag so Cells reuses the result.
		/// </summary>
		List<IntVector2> CalcCells()
		{
			rotationDirty = false;
			var result = new List<IntVector2>();
			for (int x = 0; x < Size.X; ++x) {
				for (int y = 0; y < Size.Y; ++y) {
					result.Add(Position + Rotation.Rotate(x, y));
				}
			}
			return result;
		}

        /// <summary>
        /// Size (2,3) with kind "red" gives "2x3_red"; a null, empty or whitespace kind gives just
        /// "2x3".
        /// </summary>
        public static string GetId(IntVector2 size, string kind)
        {
            string id = $"{size.X}x{size.Y}";
			if (!string.IsNullOrWhiteSpace(kind)) {
				id += "_" + kind;
			}
			return id;
		}

		public static IntVector2 GetSizeFromId(string id)
		{
			if (string.IsNullOrWhiteSpace(id)) {
				return IntVector2.Zero;
			}
			if (id.Contains('_')) {
				id = id.Substring(0, id.IndexOf('_'));
			}
			// Reads only the first character of each side, so "2x3_red" yields (2,3) and each side
			// is a single digit.
			var segments = id.Split('x');
			return new IntVector2(int.Parse(segments[0].Substring(0, 1)), int.Parse(segments[1].Substring(0, 1)));
		}

		public static string GetKindFromId(string id)
		{
			// Returns everything after the first underscore, so "2x3_red" yields "red"; an id
			// without an underscore gives null.
			if (!string.IsNullOrWhiteSpace(id) && id.Contains('_')) {
				return id.Substring(id.IndexOf('_') + 1);
			}
			return null;
		}

		public IntVector2 Size { get; private set; }

		public string Kind { get; private set; }

		public enum HORotation
		{
			CW0,
			CW90,
			CW180,
			CW270,
		}

		HORotation rotation = HORotation.CW0;

		public HORotation Rotation
		{
			get
			{
				return rotation;
			}
			set
			{
				rotation = value;
				rotationDirty = true;
			}
		}

		bool rotationDirty = true;

		List<IntVector2> cells;
		/// <summary>
		/// Rebuilt when it has never been built or after Rotation was set; otherwise the same list
		/// instance is returned.
		/// </summary>
		public List<IntVector2> Cells => cells != null && !rotationDirty ? cells : cells = CalcCells();

		/// <summary>
		/// UV corners for even rotations; the horizontal set swaps the UVs of the second and fourth
		/// corners, so the texture lies transposed on a quad with an odd rotation.
		/// </summary>
		readonly Vertex[] verticesVertical = {
			new Vertex() { UV1 = new Vector2(0, 0) },
			new Vertex() { UV1 = new Vector2(1, 0) },
			new Vertex() { UV1 = new Vector2(1, 1) },
			new Vertex() { UV1 = new Vector2(0, 1) } };

		readonly Vertex[] verticesHorizontal = {
			new Vertex() { UV1 = new Vector2(0, 0) },
			new Vertex() { UV1 = new Vector2(0, 1) },
			new Vertex() { UV1 = new Vector2(1, 1) },
			new Vertex() { UV1 = new Vector2(1, 0) } };

		public bool Visible = true;

		public Widget GetVisual(Board board)
		{		
			return GetFrame()[cachedId].Nodes[0] as Widget;	
		}

		public bool IsCollected => isCollected;

		bool isCollected = false;

		/// <summary>
		/// Every covered cell must have no armour, sand or blocker and be Idle or Dying; with
		/// localOnLongboard, cells outside the current area are not checked.
		/// </summary>
		public bool IsComplete(LogicBoard board, bool localOnLongboard = false)
		{
			foreach (var coords in Cells) {
				var c = board.GetCell(coords);
				if (!localOnLongboard || board.IsCellBelongsToCurrentAreaOnly(c.Position)) {
					if (c.armour != 0 || c.sand || c.blocked != CellBlocker.None || (c.state != CellState.Idle && c.state != CellState.Dying)) {
						return false;
					}
				}
			}
			return true;
		}

		public void Update(PlayBoard board, float dt)
		{
			// Once collected the object is never checked again, so the callback, the sound and the
			// score of cell count times the per-cell value each happen one time.
			if (!isCollected) {
				isCollected = IsComplete(board);
				if (isCollected) {
					board?.CollectedHiddenObject?.Invoke(this);
					The.SoundManager.PlaySound("TableclothCollect");
					board.AddScoreGeneric(The.Config.CollectTeblclothScorePreCell * Cells.Count, CalcCenter(board.CellSize));
				}
			}
		}

		public void Render(Board board, Color4 globalColor, Vector2 cellSize)
		{
			if (!Visible) {
				return;
			}
			var texture = GetVisual(board)?.Texture;
			var bottomRight = (Rotation.Rotate(Size - IntVector2.One));
			var area = board.GetDrawingArea();
			// Skipped only when neither the top-left cell nor the rotated far corner lies in the
			// drawing area.
			if (!area.Contains(Position) && !area.Contains(Position + bottomRight)) {
				return;
			}

			var realSize = Rotation.Rotate(Size);
			var startPoint = (Vector2)(Position + Rotation.Offset()) * cellSize;
			var size = (Vector2)realSize * cellSize;

			// The vertex arrays belong to the instance and are rewritten on every call; CW0 and
			// CW180 use the vertical UV set.
			Vertex[] vertices = (int)Rotation % 2 == 0 ? verticesVertical : verticesHorizontal;
			vertices[0].Pos = startPoint;
			vertices[1].Pos = new Vector2(startPoint.X + size.X, startPoint.Y);
			vertices[2].Pos = startPoint + size;
			vertices[3].Pos = new Vector2(startPoint.X, startPoint.Y + size.Y);

			vertices[0].Color = globalColor;
			vertices[1].Color = globalColor;
			vertices[2].Color = globalColor;
			vertices[3].Color = globalColor;

			RendererWrapper.Current.DrawTriangleFan(texture, vertices, 4); 
		}

		public HiddenObject Clone()
		{
			return (HiddenObject)MemberwiseClone();
		}
		
		public void RefreshIcon(Board board)
		{		
			var image = GetFrame()[cachedId];
			if (image.TryFindNode("Icon") != null) {
				board.HiddenObjectIconTexture = image["Icon"].Texture;
			}
		}
		
		/// <summary>
		/// Centre of the cells' bounding box in pixels: cells with x from 3 to 5 give (3+5)/2+0.5 =
		/// 4.5 cells before scaling.
		/// </summary>
		Vector2 CalcCenter(Vector2 cellSize)
		{
			List<int> xs = new List<int>(), ys = new List<int>();
			foreach (var cell in Cells) {
				xs.Add(cell.X);
				ys.Add(cell.Y);
			}
			float x = (xs.Min() + xs.Max()) / 2f + 0.5f;
			float y = (ys.Min() + ys.Max()) / 2f + 0.5f;
			return new Vector2(x, y) * cellSize;
		}

		public bool Contains(IntVector2 pos) {
			for (int i = 0; i < Cells.Count; ++i) {
				if (Cells[i] == pos) {
					return true;
				}
			}
			return false;
		}
	}
}
