/*
 * Lets a level editor change a match board with the mouse and keyboard, on top of the shared Board
 * data and rendering. Each OnUpdate maps the mouse to a board cell. A left press starts a drawing
 * stroke and a right press starts an erasing stroke, and the current tool is applied to every cell
 * the cursor passes until release. Release calls ButtonRelease and then CommitChange, which
 * appends a serialized snapshot to the undo history only when the board string changed.
 * ButtonPress and RightButtonPress handle single clicks that cycle levels, while Render adds grid,
 * cursor, portal, fall-direction and longboard overlays. Shift, resize and LoadDiff reshape or
 * compare whole boards, ending in CommitChange or a refreshed error list.
 */
using Lime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Match {
	public class EditorBoard : Board
	{
		/// <summary>
		/// Raised through SafeInvoke after CommitChange, Undo or Redo actually changes the board; a
		/// commit that produces an identical board string does not raise it.
		/// </summary>
		public Action OnBoardChanged;

		/// <summary>
		/// True from a left mouse press until its release in OnUpdate. Some wall-level clicks clear
		/// it at once, and then no release handling runs for that press.
		/// </summary>
		bool drawingMode;
		/// <summary>
		/// True while the right mouse button (Key.Mouse1) is held after a press on the active
		/// window; its release commits the erase stroke.
		/// </summary>
		bool erasingMode;

		/// <summary>
		/// Cell under the cursor at left press, or InvalidCell if outside the board. On release,
		/// CellClick runs only if the cursor is still over this same valid cell; waffle painting
		/// resets it to suppress that click.
		/// </summary>
		IntVector2 clickingCell;

		// undo - redo
		List<string> undoRedoBuffer;
		/// <summary>
		/// Index of the snapshot that matches the current board; Undo and Redo move it and
		/// CommitChange advances it.
		/// </summary>
		int undoRedoIndex;
		/// <summary>
		/// undoRedoIndex at the last Saved call. It is set to -1 when the saved snapshot is cut off
		/// the redo tail, so NeedSave stays true until the next save.
		/// </summary>
		int lastSavedIndex;

		/// <summary>
		/// Widgets added by ShowCornerstoneTargets; null while hidden. Commit, Undo and Redo
		/// rebuild them only when this is non-null.
		/// </summary>
		List<Widget> cornerstoneTargets;

		/// <summary>
		/// Editor settings kept by value in the public toolsState field: the selected tool, the
		/// per-tool lock flags read through the *ToolLocked properties, and options applied when
		/// placing cornerstones, walkers and other objects.
		/// </summary>
		public struct ToolsState
		{
			public EditorTool currentTool;

			/// <summary>
			/// When the effective lock (see BlockToolLocked) is on, block tools paint by dragging
			/// in OnUpdate; when it is off, single clicks in ButtonPress cycle levels.
			/// </summary>
			public bool blockToolLocked;
			public bool stickerToolLocked;
			public bool galantineToolLocked;
			public bool galantineEggToolLocked;
			public bool trashToolLocked;

			public string matchAroundId;

			public string HiddenObjectId;
			public HiddenObject.HORotation HiddenObjectRotation;

			/// <summary>
			/// Copied into every cornerstone item placed by the Cornerstone tool, together with
			/// CustomDropId.
			/// </summary>
			public int ExtraDropSize;

			/// <summary>
			/// Graphic id given to walkers created in ButtonRelease.
			/// </summary>
			public string WalkerId;

			public string CustomDropId;
		}

		/// <summary>
		/// Cell chosen for turn-limit editing by the TimedMarble and IceBomb tools; (-1, -1) means
		/// none. Render indexes cells with it directly.
		/// </summary>
		protected internal IntVector2 SelectedCellPos { get; set; }

		/// <summary>
		/// Cursor cell, recomputed at the start of each OnUpdate by flooring board-local mouse
		/// coordinates by CellSize. It can lie outside the board, so callers check
		/// IsCellWithinBoard or IsValidCell first.
		/// </summary>
		protected internal IntVector2 BoardCellPos { get; set; }

		WidgetInput Input { get { return frame.Input; } }

		bool disableInput;

		/// <summary>
		/// Setting it to true ends any open stroke as if the button had been released: a drawing
		/// stroke runs ButtonRelease, and either stroke is committed. Detach does the same before
		/// detaching.
		/// </summary>
		public bool DisableInput {
			get { return disableInput; }
			set {
				disableInput = value;
				if (disableInput) {
					if (drawingMode || erasingMode) {
						if (drawingMode) {
							drawingMode = false;
							ButtonRelease ();
						}
						erasingMode = false;
						CommitChange ();
					}
				}
			}
		}

		/// <summary>
		/// Loads editor-only textures. drawWallVertex starts as InvalidCell, meaning no wall stroke
		/// is in progress, and isFirstClick is true so the first turn-limit click only selects an
		/// item.
		/// </summary>
		public EditorBoard(int version) : base(version)
		{
			portalInTexture = new SerializableTexture("Shell/Board/Editor/portal-in");
			portalOutTexture = new SerializableTexture("Shell/Board/Editor/portal-out");
			dotTexture = new SerializableTexture("Shell/Board/Editor/dot");
			blockerBombTexture = new SerializableTexture("Shell/Board/Editor/BlockerBombIco");
			discrepantCellTexture = new SerializableTexture("Shell/Board/Editor/X");
			fallDirectionTexture = new SerializableTexture("Shell/Editor/FallDirection");
			boxBlurredTexture = new SerializableTexture("Shell/Common/BoxBlurred");

			drawWallVertex = InvalidCell;

			SelectedCellPos = new IntVector2(-1, -1);
			isFirstClick = true;
		}

		/// <summary>
		/// Starts the history with one snapshot of the current board. Until this runs, CommitChange
		/// returns without recording anything.
		/// </summary>
		public void InitUndoRedo()
		{
			undoRedoBuffer = new List<string>();
			undoRedoBuffer.Add(SaveToString());
			undoRedoIndex = 0;
			lastSavedIndex = 0;
		}

		/// <summary>
		/// Records the current board as a new undo step if it differs from the current snapshot,
		/// then rebuilds derived data and overlays.
		/// </summary>
		public void CommitChange()
		{
			if (undoRedoBuffer == null) {
				return;
			}

			// Number of redo entries after the current one. Example: 5 entries at index 2 gives 2,
			// entries 3 and 4.
			int removeCount = undoRedoBuffer.Count - (undoRedoIndex + 1);
			string newBoardString = SaveToString();
			// The redo tail is dropped only when the board really changed, so an empty click keeps
			// redo available.
			if (removeCount > 0 && newBoardString != undoRedoBuffer[undoRedoIndex]) {
				undoRedoBuffer.RemoveRange(undoRedoIndex + 1, removeCount);
				if (lastSavedIndex > undoRedoIndex) {
					// The saved snapshot was just discarded, so no index can match it any more;
					// NeedSave stays true until Saved is called again.
					lastSavedIndex = -1;
				}
			}
			if (newBoardString != undoRedoBuffer[undoRedoIndex]) {
				undoRedoBuffer.Add(newBoardString);
				++undoRedoIndex;
				// The derived state is recalculated in this order from the new cell data: waffle
				// groups, cell positions, fall sources and cornerstone targets, then the overlays.
				SplitWaffles();
				UpdateCellPositions();
				UpdateFallSources();
				MarkCornerstoneTargets();
				UpdateSpawnersOverlay();
				ToggleCornerstoneTargetsOverlay(CurrentTool == EditorTool.CornerstoneTarget);
				if (cornerstoneTargets != null)
				{
					ShowCornerstoneTargets();
				}
				OnBoardChanged.SafeInvoke();
			}
		}

		/// <summary>
		/// Steps back one snapshot by clearing every cell and reloading the previous board string.
		/// Nothing happens at index 0.
		/// </summary>
		public void Undo()
		{
			if (undoRedoIndex > 0) {

				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						// Ice visuals are unlinked before their cells are dropped so that the old
						// widgets do not stay on screen after the reload.
						if (cells[x, y] != null && cells[x, y].iceVisual != null) {
							cells[x, y].iceVisual.Unlink();
						}
						cells[x, y] = null;
					}
				}
				--undoRedoIndex;
				LoadFromString(undoRedoBuffer[undoRedoIndex], true);
				// Same refresh as CommitChange, except that the spawner and cornerstone-target
				// overlays are not rebuilt here.
				SplitWaffles();
				UpdateCellPositions();
				UpdateFallSources();
				MarkCornerstoneTargets();
				if (cornerstoneTargets != null)
				{
					ShowCornerstoneTargets();
				}
				OnBoardChanged.SafeInvoke();
			}
		}

		/// <summary>
		/// Mirror of Undo: reloads the next snapshot when the redo tail is not empty.
		/// </summary>
		public void Redo()
		{
			if (undoRedoIndex < undoRedoBuffer.Count - 1) {
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						if (cells[x, y] != null && cells[x, y].iceVisual != null) {
							cells[x, y].iceVisual.Unlink();
						}
						cells[x, y] = null;
					}
				}
				++undoRedoIndex;
				LoadFromString(undoRedoBuffer[undoRedoIndex], true);
				SplitWaffles();
				UpdateCellPositions();
				UpdateFallSources();
				MarkCornerstoneTargets();
				if (cornerstoneTargets != null)
				{
					ShowCornerstoneTargets();
				}
				OnBoardChanged.SafeInvoke();
			}
		}

		/// <summary>
		/// Marks the current snapshot as the one on disk; NeedSave then compares later indices
		/// against it.
		/// </summary>
		public void Saved()
		{
			lastSavedIndex = undoRedoIndex;
		}

		/// <summary>
		/// True whenever the history position differs from the saved one, including after undoing
		/// back past the save point.
		/// </summary>
		public bool NeedSave()
		{
			return lastSavedIndex != undoRedoIndex;
		}

		public override void Attach(Frame frame)
		{
			base.Attach(frame);

		}

		/// <summary>
		/// An open stroke is finished and committed before base detach, so a drag cut short by
		/// detaching still lands in the history.
		/// </summary>
		public override void Detach()
		{
			if (drawingMode || erasingMode) {
				if (drawingMode) {
					drawingMode = false;
					ButtonRelease();
				}
				erasingMode = false;
				CommitChange();
			}

			base.Detach();
		}

		/// <summary>
		/// Derived waffle, position, fall-source and cornerstone data are built once the base board
		/// exists, the same set CommitChange refreshes.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();
			SplitWaffles();
			UpdateCellPositions();
			UpdateFallSources();
			MarkCornerstoneTargets();
		}

		#region Render
		/// <summary>
		/// Marks every cell listed by the last LoadDiff with a red cross on its own rendering
		/// layer.
		/// </summary>
		private void DrawCellsWithErrors()
		{
			SetRenderingLayer(BoardLayer.EditorCellsWithErrors);
			foreach (IntVector2 cellCoords in cellsWithErrors)
			{
				DrawSpriteOverCell(discrepantCellTexture, cellCoords.X, cellCoords.Y, Color4.Red);
			}
		}

		/// <summary>
		/// Draws a dotted line of 10x10 dots whose colour fades from colorStart to colorEnd.
		/// </summary>
		private void DrawPointLine(Vector2 first, Vector2 last, Color4 colorStart, Color4 colorEnd)
		{
			Vector2 direction = last - first;
			float wholeLength = direction.Length;
			direction = direction.Normalized;
			const float pointTextureSize = 15;
			// The number of segments is the length divided by 15 plus one, and both ends get a
			// dot. For a length of 45 this gives 4 segments, so 5 dots at t = 0, 0.25, 0.5, 0.75
			// and 1, spaced 11.25 apart.
			int count = (int)(wholeLength / pointTextureSize) + 1;
			for (int i = 0; i <= count; i++) {
				float t = (float)i / count;
				Vector2 point = first + wholeLength * t * direction;
				RendererWrapper.Current.DrawSprite(
					dotTexture,
					Color4.Lerp(t, colorStart, colorEnd),
					new Vector2 (point.X - 5, point.Y - 5),
					new Vector2 (10, 10),
					Vector2.Zero,
					Vector2.One
				);
			}
		}

		/// <summary>
		/// The line starts 0.6 cell ahead of the entrance along its fall direction and ends 0.6
		/// cell behind the exit against its fall direction, so it runs from where items leave to
		/// where they arrive.
		/// </summary>
		private void DrawPortalConnection(int x1, int y1, int x2, int y2)
		{
			Vector2 center1 = CellCenter(x1, y1) + DirectionHelpers.ToVector(GetDir(x1, y1)) * 0.6f * CellSize;
			Vector2 center2 = CellCenter(x2, y2) + DirectionHelpers.ToVector(GetDir(x2, y2)) * -0.6f * CellSize;
			DrawPointLine(center1, center2, new Color4(255, 187, 115), new Color4(127, 192, 255));
		}
		/// <summary>
		/// Draws a texture filling cell (x, y), rotated in quarter turns so that its Down side
		/// faces dir.
		/// </summary>
		private void DrawSpriteOverCell(ITexture tex, int x, int y, Color4 color, Direction dir = Direction.Down)
		{
			Vector2 lt = Vector2.Zero;
			Vector2 rt = Vector2.Right;
			Vector2 rb = Vector2.One;
			Vector2 lb = Vector2.Down;
			// Each clockwise step from Down to dir rotates the four texture corners one place.
			// Down gives no rotation, and Left, Up and Right need one, two and three steps if
			// RotateCW follows that order.
			for (Direction i = Direction.Down; i != dir; i = DirectionHelpers.RotateCW(i)) {
				Vector2 temp = lb;
				lb = rb;
				rb = rt;
				rt = lt;
				lt = temp;
			}
			Vector2 leftTop = CellSize * new Vector2(x, y);
			Toolbox.DrawQuad(
				tex,
				leftTop, leftTop + Vector2.Right * CellSize, leftTop + CellSize, leftTop + Vector2.Down * CellSize,
				lt, rt, rb, lb,
				color
			);
		}

		private static void DrawCenteredSprite(ITexture tex, Vector2 center, Vector2 scale, float rotationDeg, Color4 color)
		{
			// utility function: draws texture with its center in given point, applying transformations relative to that center of texture
			Vector2 size = (Vector2)tex.ImageSize;
			// The transform state is pushed and popped around the draw so that the scale and
			// rotation do not leak into later sprites.
			RendererWrapper.Current.PushState(RenderState.Transform1);
			RendererWrapper.Current.MultiplyTransform1(Matrix32.Transformation(Vector2.Zero, scale, Mathf.DegToRad * rotationDeg, center));
			RendererWrapper.Current.DrawSprite(tex, color, -size / 2, size, Vector2.Zero, Vector2.One);
			RendererWrapper.Current.PopState();
		}

		/// <summary>
		/// Returns the highlight area for a wall next to boardCellPos. In the isDraw branch the
		/// second vector is a size, because Render passes A and B as sprite position and size; the
		/// other branch builds it from two corner points.
		/// </summary>
		private Rectangle GetWallHighlightRect(IntVector2 boardCellPos, bool isVerticalWall, bool isDraw)
		{
			Vector2 leftTop = CellSize * new Vector2(boardCellPos.X, boardCellPos.Y);
			Vector2 rightTopDelta = leftTop + new Vector2(76, 8);
			Vector2 leftBottomDelta = leftTop + new Vector2(8, 76);

			if (isDraw) {
				if (!isVerticalWall) {
					return new Rectangle(leftTop + new Vector2(0, 76), new Vector2(84, 17));
				} else {
					return new Rectangle(leftTop + new Vector2(76, 0), new Vector2(17, 84));
				}
			} else {
				if (!isVerticalWall) {
					return new Rectangle(leftBottomDelta, leftBottomDelta + new Vector2(76, 17));
				} else {
					return new Rectangle(rightTopDelta, rightTopDelta + new Vector2(17, 76));
				}
			}
		}

		/// <summary>
		/// Finds the wall segment nearest to a board-local point. Returns false if it lies outside
		/// the board, farther than 0.36 cell from the segment's midpoint, or IsValidWallPosition
		/// rejects it.
		/// </summary>
		private bool GetClosestWall(Vector2 mouse, out IntVector2 wall, out bool vertical)
		{
			bool result;
			// Rounding mouse.X to the nearest vertical grid line and subtracting one gives the
			// cell to the left of that line; cellTop does the same with horizontal lines.
			int cellLeft = (int)Math.Floor((mouse.X + CellSize.X * 0.5) / CellSize.X) - 1;
			int cellTop = (int)Math.Floor((mouse.Y + CellSize.Y * 0.5) / CellSize.Y) - 1;
			float d = Mathf.Abs(mouse.X - (cellLeft + 1) * CellSize.X);
			// The nearer grid line decides the wall direction. Example with 100-unit cells and
			// mouse (130, 195): cellLeft 0 at distance 30, cellTop 1 at distance 5, so it is
			// horizontal wall (1, 1) with midpoint (150, 200) about 20.6 away, which is under 36
			// and accepted.
			if (Mathf.Abs(mouse.Y - (cellTop + 1) * CellSize.Y) < d) {
				int cellX = (int)Math.Floor(mouse.X / CellSize.X);
				wall = new IntVector2(cellX, cellTop);
				vertical = false;
				Vector2 correctHorizontalPoint = new Vector2((wall.X + 0.5f) * CellSize.X, (wall.Y + 1) * CellSize.Y);
				// A horizontal wall lies between rows cellTop and cellTop + 1, so cellTop must be
				// below Height - 1.
				result = cellTop >= 0 && cellTop < Height - 1 && cellX >= 0 && cellX < Width && (correctHorizontalPoint - mouse).Length < CellSize.X * 0.36f;
			} else {
				int cellY = (int)Math.Floor(mouse.Y / CellSize.Y);
				wall = new IntVector2(cellLeft, cellY);
				vertical = true;
				Vector2 correctVerticalPoint = new Vector2((wall.X + 1) * CellSize.X, (wall.Y + 0.5f) * CellSize.Y);
				result = cellLeft >= 0 && cellLeft < Width - 1 && cellY >= 0 && cellY < Height && (correctVerticalPoint - mouse).Length < CellSize.Y * 0.36f;
			}
			return result && IsValidWallPosition(wall, vertical);
		}

		/// <summary>
		/// Cells that are not valid report Down, so portal and overlay drawing can call this for
		/// any coordinate.
		/// </summary>
		private Direction GetDir(int x, int y)
		{
			if (IsValidCell(x, y)) {
				return cells[x, y].FallDirection;
			}
			return Direction.Down;
		}

		private Direction GetDir(IntVector2 pos)
		{
			return GetDir(pos.X, pos.Y);
		}

		/// <summary>
		/// The cursor highlight is drawn only when input is not disabled and the frame's input
		/// accepts the Control key.
		/// </summary>
		bool HaveInput { get { return !disableInput && Input.IsAcceptingKey(Key.Control); } }

		protected override void Render()
		{
			base.Render();

			SetRenderingLayer(BoardLayer.EditorGrid);
			Color4 color = new Color4(0, 0, 0, 30);
			// The loop runs to width and height inclusive so that the right and bottom border
			// edges are drawn. IsValidCell is therefore called one step past each edge.
			for (int i = 0; i <= width; i++) {
				for (int j = 0; j <= height; j++) {
					bool isValidCur = IsValidCell(i, j);
					bool isValidLeft = IsValidCell(i - 1, j);
					bool isValidUp = IsValidCell(i, j - 1);
					// The left edge of (i, j) is drawn when either cell beside it exists, so holes
					// in the board get an outline but no inner grid.
					if (isValidCur || isValidLeft) {
						RendererWrapper.Current.DrawLine(CellLeftTop(i, j + 1), CellLeftTop(i, j), color, 2.5f);
					}
					if (isValidCur || isValidUp) {
						RendererWrapper.Current.DrawLine(CellLeftTop(i + 1, j), CellLeftTop(i, j), color, 2.5f);
					}
				}
			}

			#region Cursor highlight
			{
				SetRenderingLayer(BoardLayer.CellMouseHighlight);
				Color4 waffleColor = Color4.Orange;
				// The loop starts at -1 so that waffle borders on the outer edge are compared too;
				// GetCellSafe covers coordinates outside the array.
				for (int i = -1; i < width; i++) {
					for (int j = -1; j < height; j++) {
						if (IsWaffleBorder(GetCellSafe(i, j), GetCellSafe(i + 1, j))) {
							Toolbox.DrawQuad(CellLeftTop(i+1, j) - Vector2.One * 2.5f, new Vector2(5, CellSize.Y + 5), waffleColor);
						}

						if (IsWaffleBorder(GetCellSafe(i, j), GetCellSafe(i, j+1))) {
							Toolbox.DrawQuad(CellLeftTop(i, j+1) - Vector2.One * 2.5f, new Vector2(CellSize.X + 5, 5), waffleColor);
						}
					} }
				if (IsCellWithinBoard(BoardCellPos) && HaveInput) {
					if (CurrentTool == EditorTool.Walls || CurrentTool == EditorTool.WallLv1 || CurrentTool == EditorTool.WallLv2 || CurrentTool == EditorTool.WallLv3) {
						// The nearest-wall preview is shown only between strokes, not while a wall
						// is being drawn or erased.
						if (!drawingMode && !erasingMode) {
							Vector2 pos;
							IntVector2 wall;
							bool vertical;
							// Inverting the frame's local-to-world transform maps the mouse into
							// board-local units, the same mapping OnUpdate uses for BoardCellPos.
							Matrix32 lt = frame.LocalToWorldTransform;
							lt = lt.CalcInversed();
							pos = lt.TransformVector(Input.MousePosition);
							if (GetClosestWall(pos, out wall, out vertical)) {
								Rectangle v = GetWallHighlightRect(wall, vertical, true);
								// highlightTextures[1] marks vertical walls and [2] horizontal
								// ones; [0] is the cell highlight.
								RendererWrapper.Current.DrawSprite(highlightTextures[vertical ? 1 : 2], Color4.White, v.A, v.B, Vector2.Zero, Vector2.One);
							}
						}
					} else {
						// The cursor is full white over an existing cell and half transparent over
						// an empty spot inside the board.
						Color4 color2 = IsValidCell(BoardCellPos) ? Color4.White : new Color4(255, 255, 255, 128);
						DrawSpriteOverCell(highlightTextures[0], BoardCellPos.X, BoardCellPos.Y, color2);
					}
				}
			}
			#endregion

			#region Editor gizmos
			SetRenderingLayer(BoardLayer.EditorOverlay);
			Vector2 offset = Vector2.Half * CellSize;
			for (int i = 0; i < LongboardActiveAreas.Count; ++i) {
				LongboardActiveArea area = LongboardActiveAreas[i];
				IntVector2 first;
				IntVector2 last;
				IntVector2 delta;
				// A vertical area spans rows First..Last over the full width; a horizontal one
				// spans columns over the full height.
				if (area.Direction == LongboardDirection.Vertical) {
					first = new IntVector2(0, area.First);
					last = new IntVector2(Width - 1, area.Last);
					delta = IntVector2.Left;
				} else {
					first = new IntVector2(area.First, 0);
					last = new IntVector2(area.Last, Height - 1);
					delta = IntVector2.Up;
				}
				// Offsetting the start by delta moves the outline one cell outside the board on
				// the left (vertical) or top (horizontal). The "Area n" label is drawn at that
				// corner with a 1-based number.
				Vector2 firstLineCenter = CellCenter(first + delta) - offset;
				Vector2 lastLineCenter = CellCenter(last) + offset;
				RendererWrapper.Current.DrawRectOutline(firstLineCenter, lastLineCenter, RainbowDash.NiceColors.DarkTextColor(i), 3.0f);
				RendererWrapper.Current.DrawTextLine(FontPool.Instance["EditorTTF"], firstLineCenter, $" Area {i + 1}", 32f, RainbowDash.NiceColors.AccentColor(i), 0);
			}
			for(int x = 0; x < width; x++) {
				for(int y = 0; y < height; y++) {
					Cell cell = cells[x, y];
					if(cell != null) {
						// A cell with teleportTarget is a portal entrance and gets the in marker
						// plus a line to its exit; the exit cell is marked via its teleportSource.
						if(cell.teleportTarget != InvalidCell) {
							DrawSpriteOverCell(portalInTexture, x, y, Color4.White, GetDir(x, y));
							DrawPortalConnection(x, y, cell.teleportTarget.X, cell.teleportTarget.Y);
						}
						if(cell.teleportSource != InvalidCell) {
							DrawSpriteOverCell(portalOutTexture, x, y, Color4.White, GetDir(x, y));
						}
					}
				}
			}
			// Preview of a link being drawn from drawPortalCell to the cursor, before
			// ButtonRelease stores it.
			if(IsCellWithinBoard(drawPortalCell)) {
				DrawSpriteOverCell(portalInTexture, drawPortalCell.X, drawPortalCell.Y, Color4.White, GetDir(drawPortalCell));
				if(IsCellWithinBoard(BoardCellPos) && drawPortalCell != BoardCellPos) {
					DrawPortalConnection(drawPortalCell.X, drawPortalCell.Y, BoardCellPos.X, BoardCellPos.Y);
					DrawSpriteOverCell(portalOutTexture, BoardCellPos.X, BoardCellPos.Y, Color4.White, GetDir(BoardCellPos));
				}
			}

			if (CurrentTool == EditorTool.TimedMarble || CurrentTool == EditorTool.IceBomb) {
				if(SelectedCellPos.X != -1 && SelectedCellPos.Y != -1) {
					// An orange highlight means the selected cell still exists; grey means it was
					// removed after selection.
					bool valid = cells[SelectedCellPos.X, SelectedCellPos.Y] != null;
					DrawSpriteOverCell(highlightTextures[0], SelectedCellPos.X, SelectedCellPos.Y,
						valid ? Color4.Orange : new Color4(120, 120, 120, 128));
				}
			}
			if(CurrentTool == EditorTool.FallDirection) {
				Color4 boxColor = Color4.Black;
				boxColor.A = 120;

				// The blurred backing box is scaled to 1.1 cells so that neighbouring boxes
				// overlap slightly.
				Vector2 boxScale = CellSize / (Vector2)boxBlurredTexture.ImageSize * 1.1f;

				// The shader is switched to Diffuse for the arrow overlay and restored by the
				// matching PopState.
				RendererWrapper.Current.PushState(RenderState.Shader);
				RendererWrapper.Current.Shader = ShaderId.Diffuse;
				for(int x = 0; x < width; x++) {
					for(int y = 0; y < height; y++) {
						Cell cell = cells[x, y];
						if(cell != null) {
							DrawCenteredSprite(boxBlurredTexture, CellCenter(x, y), boxScale, 0, boxColor);
							DrawCenteredSprite(
								fallDirectionTexture,
								CellCenter(x, y),
								Vector2.Half,
								DirectionHelpers.ToAngleDeg(cell.FallDirection),
								ColorForDirection(cell.FallDirection)
							);
						}
					}
				}
				RendererWrapper.Current.PopState();
			}
			if(HiddenObjects.Any()) {
				SetRenderingLayer(BoardLayer.HiddenObjectsInEditor);
				foreach(HiddenObject hiddenObject in HiddenObjects) {
					// Hidden objects are drawn at alpha 100 in the board's global tint so that the
					// cells under them stay visible.
					Color4 color2 = new Color4(globalColor.R, globalColor.G, globalColor.B, 100);
					hiddenObject.Render(this, color2, CellSize);
				}
			}
			// Path still being dragged with the Path tool, drawn in white before ButtonRelease
			// turns it into a WalkerPath.
			if(drawPath != null) {
				PathRenderOptions options = new PathRenderOptions { Color = Color4.White };
				RenderPath(drawPath, 0, options);
			}

			#endregion

			DrawCellsWithErrors();
		}

		static Color4 LightBlue = new Color4(128, 255, 255, 255);

		/// <summary>
		/// Fall-arrow colour: Left yellow, Up orange, Right light blue, and Down or any other value
		/// green.
		/// </summary>
		private static Color4 ColorForDirection(Direction dir)
		{
			switch(dir) {
			case Direction.Left:
				return Color4.Yellow;
			case Direction.Up:
				return Color4.Orange;
			case Direction.Right:
				return LightBlue;
			default:
				return Color4.Green;
			}
		}
		#endregion

		#region Put in cell or erase
		/// <summary>
		/// Applies single-click edits for the current tool at BoardCellPos. Each tool check is a
		/// separate if, and most of them change only cell data and leave committing to the caller.
		/// </summary>
		protected internal void ButtonPress()
		{
			bool control = Input.IsKeyPressed(Key.Control);

			if(CurrentTool == EditorTool.Portal && IsCellWithinBoard(BoardCellPos)) {
				// Pressing on a cell that already belongs to a link starts dragging that portal,
				// which OnUpdate moves as the cursor goes. Pressing anywhere else starts a new
				// link, which ButtonRelease completes.
				if(IsValidCell(BoardCellPos) && (GetCell(BoardCellPos).teleportSource != InvalidCell ||
				    GetCell(BoardCellPos).teleportTarget != InvalidCell)) {
					dragPortalCell = BoardCellPos;
				} else {
					drawPortalCell = BoardCellPos;
				}
			}

			if (CurrentTool == EditorTool.TimedMarble || CurrentTool == EditorTool.IceBomb) {
				if (IsValidCell(BoardCellPos)) {
					Cell cell = GetCell(BoardCellPos);
					// Desert cells and empty cells cannot carry a turn limit; clicking one clears
					// the selection.
					if (cell.Item != null && cell.blocked != CellBlocker.Desert) {
						// The first click on an item that already has a turn limit only selects
						// it. Example: limit 5, unselected, becomes selected with 5; a click on
						// the selected item makes it 6; an item with limit 0 jumps straight to 3.
						if (cell.Item.turnLimit != 0 && (isFirstClick || SelectedCellPos != BoardCellPos)) {
							isFirstClick = false;
						} else {
							if (cell.Item.turnLimit == 0) {
								cell.Item.turnLimit = 3;
							} else {
								cell.Item.turnLimit++;
							}
							// turnsLeft is reset to the new limit, and the ice-bomb flag follows
							// the tool used for the last change.
							cell.Item.turnsLeft = cell.Item.turnLimit;
							cell.Item.iceBomb = CurrentTool == EditorTool.IceBomb;
						}
						SelectedCellPos = BoardCellPos;
					} else {
						SelectedCellPos = new IntVector2(-1, -1);
						isFirstClick = true;
					}
				}
			}

			if(CurrentTool == EditorTool.PowerUp && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if(cell.Item != null) {
					// Each click advances FlashBomb, Horizontal, Vertical, Area, Kite. Kite or any
					// other kind, such as a marble, becomes FlashBomb.
					if(cell.Item.kind == ItemKind.ItemFlashBombKind) {
						cell.Item.kind = ItemKind.HorizontalBomb;
					} else if(cell.Item.kind == ItemKind.HorizontalBomb) {
						cell.Item.kind = ItemKind.VerticalBomb;
					} else if(cell.Item.kind == ItemKind.VerticalBomb) {
						cell.Item.kind = ItemKind.AreaBomb;
					} else if(cell.Item.kind == ItemKind.AreaBomb) {
						cell.Item.kind = ItemKind.Kite;
					} else {
						cell.Item.kind = ItemKind.ItemFlashBombKind;
					}
				}
			}

			if (CurrentTool >= EditorTool.BlockLv1 && CurrentTool <= EditorTool.BlockLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					// Ctrl applies the next level to every obstacle of the clicked level (1 to 2,
					// 2 to 3, 3 to 1). ToList fixes the matching set before any cell changes,
					// since the clicked cell's own blocked value is the one being compared.
					if (control) {
						if (cell.blocked != CellBlocker.None) {
							if (cell.blocked == CellBlocker.Obstacle1) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = c.originallyBlocked = CellBlocker.Obstacle2);
							} else if (cell.blocked == CellBlocker.Obstacle2) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = c.originallyBlocked = CellBlocker.Obstacle3);
							} else if (cell.blocked == CellBlocker.Obstacle3) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = c.originallyBlocked = CellBlocker.Obstacle1);
							}
						}

					} else if (!BlockToolLocked) {
						if (cell.blocked == CellBlocker.None) {
							// An empty cell gets the level from the tool's offset from BlockLv1
							// plus a base of 1; each later click cycles 1, 2, 3 and back to 1.
							// Obstacles replace any item.
							cell.blocked = (CellBlocker)(1 + CurrentTool - EditorTool.BlockLv1);
							cell.originallyBlocked = cell.blocked;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Obstacle1) {
							cell.blocked = CellBlocker.Obstacle2;
							cell.originallyBlocked = CellBlocker.Obstacle2;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Obstacle2) {
							cell.blocked = CellBlocker.Obstacle3;
							cell.originallyBlocked = CellBlocker.Obstacle3;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Obstacle3) {
							cell.blocked = CellBlocker.Obstacle1;
							cell.originallyBlocked = CellBlocker.Obstacle1;
							cell.Item = null;
						}
					}
				}
			}

			if (CurrentTool >= EditorTool.StickerLv1 && CurrentTool <= EditorTool.StickerLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					if (control) {
						if (cell.blocked != CellBlocker.None) {
							if (cell.blocked == CellBlocker.Sticker1) {
								// Unlike the block variant, the Ctrl bulk cycle for stickers
								// leaves originallyBlocked unchanged.
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Sticker2);
							} else if (cell.blocked == CellBlocker.Sticker2) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Sticker3);
							} else if (cell.blocked == CellBlocker.Sticker3) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Sticker1);
							}
						}

					} else if (!StickerToolLocked) {
						if (cell.blocked == CellBlocker.None) {
							// Same cycle as blocks with a base of 4 for the tool offset.
							cell.blocked = (CellBlocker)(4 + CurrentTool - EditorTool.StickerLv1);
							cell.originallyBlocked = cell.blocked;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Sticker1) {
							cell.blocked = CellBlocker.Sticker2;
							cell.originallyBlocked = CellBlocker.Sticker2;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Sticker2) {
							cell.blocked = CellBlocker.Sticker3;
							cell.originallyBlocked = CellBlocker.Sticker3;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Sticker3) {
							cell.blocked = CellBlocker.Sticker1;
							cell.originallyBlocked = CellBlocker.Sticker1;
							cell.Item = null;
						}
					}
				}
			}

			if (CurrentTool >= EditorTool.GalantineLv1 && CurrentTool <= EditorTool.GalantineLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					if (control) {
						if (cell.blocked != CellBlocker.None) {
							if (cell.blocked == CellBlocker.Galantine1) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Galantine2);
							} else if (cell.blocked == CellBlocker.Galantine2) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Galantine3);
							} else if (cell.blocked == CellBlocker.Galantine3) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Galantine1);
							}
						}

					} else if (!GalantineToolLocked) {
						if (cell.blocked == CellBlocker.None) {
							// Galantine uses a base of 10 and, unlike the other blockers here,
							// keeps the cell's item.
							cell.blocked = (CellBlocker)(10 + CurrentTool - EditorTool.GalantineLv1);
							cell.originallyBlocked = cell.blocked;
						} else if (cell.blocked == CellBlocker.Galantine1) {
							cell.blocked = CellBlocker.Galantine2;
							cell.originallyBlocked = CellBlocker.Galantine2;
						} else if (cell.blocked == CellBlocker.Galantine2) {
							cell.blocked = CellBlocker.Galantine3;
							cell.originallyBlocked = CellBlocker.Galantine3;
						} else if (cell.blocked == CellBlocker.Galantine3) {
							cell.blocked = CellBlocker.Galantine1;
							cell.originallyBlocked = CellBlocker.Galantine1;
						}
					}
				}
			}
			if (CurrentTool >= EditorTool.GalantineEggLv1 && CurrentTool <= EditorTool.GalantineEggLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					if (control) {
						if (cell.blocked != CellBlocker.None) {
							if (cell.blocked == CellBlocker.Galantine1Egg) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Galantine2Egg);
							} else if (cell.blocked == CellBlocker.Galantine2Egg) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Galantine3Egg);
							} else if (cell.blocked == CellBlocker.Galantine3Egg) {
								EnumerateCells().Where(c => c.blocked == cell.blocked).ToList().ForEach(c => c.blocked = CellBlocker.Galantine1Egg);
							}
						}

					} else if (!GalantineEggToolLocked) {
						if (cell.blocked == CellBlocker.None) {
							// Galantine eggs use a base of 13 and clear the item.
							cell.blocked = (CellBlocker)(13 + CurrentTool - EditorTool.GalantineEggLv1);
							cell.originallyBlocked = cell.blocked;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Galantine1Egg) {
							cell.blocked = CellBlocker.Galantine2Egg;
							cell.originallyBlocked = CellBlocker.Galantine2Egg;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Galantine2Egg) {
							cell.blocked = CellBlocker.Galantine3Egg;
							cell.originallyBlocked = CellBlocker.Galantine3Egg;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Galantine3Egg) {
							cell.blocked = CellBlocker.Galantine1Egg;
							cell.originallyBlocked = CellBlocker.Galantine1Egg;
							cell.Item = null;
						}
					}
				}
			}

			if (CurrentTool >= EditorTool.TrashLv1 && CurrentTool <= EditorTool.TrashLv4 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					// A trash item cycles levels 1 to 4 and back to 1, on this cell or, with Ctrl,
					// on every trash item of the same level.
					if (cell.Item != null) {
						if (control) {
							if (cell.Item.kind == ItemKind.ItemTrash1Kind) {
								EnumerateCells().Where(c => c.Item != null && c.Item.kind == cell.Item.kind).ToList().ForEach(c => c.Item.kind = ItemKind.ItemTrash2Kind);
							} else if (cell.Item.kind == ItemKind.ItemTrash2Kind) {
								EnumerateCells().Where(c => c.Item != null && c.Item.kind == cell.Item.kind).ToList().ForEach(c => c.Item.kind = ItemKind.ItemTrash3Kind);
							} else if (cell.Item.kind == ItemKind.ItemTrash3Kind) {
								EnumerateCells().Where(c => c.Item != null && c.Item.kind == cell.Item.kind).ToList().ForEach(c => c.Item.kind = ItemKind.ItemTrash4Kind);
							} else if (cell.Item.kind == ItemKind.ItemTrash4Kind) {
								EnumerateCells().Where(c => c.Item != null && c.Item.kind == cell.Item.kind).ToList().ForEach(c => c.Item.kind = ItemKind.ItemTrash1Kind);
							}
						} else if (!TrashToolLocked) {
							if (cell.Item.kind == ItemKind.ItemTrash1Kind) {
								cell.Item.kind = ItemKind.ItemTrash2Kind;
							} else if (cell.Item.kind == ItemKind.ItemTrash2Kind) {
								cell.Item.kind = ItemKind.ItemTrash3Kind;
							} else if (cell.Item.kind == ItemKind.ItemTrash3Kind) {
								cell.Item.kind = ItemKind.ItemTrash4Kind;
							} else if (cell.Item.kind == ItemKind.ItemTrash4Kind) {
								cell.Item.kind = ItemKind.ItemTrash1Kind;
							}
						}
					} else if (cell.blocked == CellBlocker.None || cell.IsChained || cell.IsIce) {
						if (!TrashToolLocked) {
							ItemKind kind = ItemKind.ItemMarble1;
							if (CurrentTool == EditorTool.TrashLv1) {
								kind = ItemKind.ItemTrash1Kind;
							} else if (CurrentTool == EditorTool.TrashLv2) {
								kind = ItemKind.ItemTrash2Kind;
							} else if (CurrentTool == EditorTool.TrashLv3) {
								kind = ItemKind.ItemTrash3Kind;
							} else if (CurrentTool == EditorTool.TrashLv4) {
								kind = ItemKind.ItemTrash4Kind;
							}
							cell.Item = new Item { kind = kind };
						}
					}
				}
			}

			if (CurrentTool == EditorTool.Spawner && IsValidCell(BoardCellPos))
			{
				Cell cell = GetCell(BoardCellPos);
				if (cell != null)
				{
					// Toggles the cell's inverted spawn flag and redraws the spawner markers at
					// once.
					cell.IsSpawnInversed = !cell.IsSpawnInversed;
					UpdateSpawnersOverlay();
				}
			}

			if (CurrentTool == EditorTool.CornerstoneTarget && IsValidCell(BoardCellPos))
			{
				Cell cell = GetCell(BoardCellPos);
				if (cell != null)
				{
					// Toggles the inverted target flag and rebuilds the target overlay even if the
					// current tool would not normally show it.
					cell.IsCornerstoneTargetInversed = !cell.IsCornerstoneTargetInversed;
					ToggleCornerstoneTargetsOverlay(true);
				}
			}
			// Also runs for the Key tool; it acts only on cells that hold a lock.
			if (CurrentTool == EditorTool.Lock || CurrentTool == EditorTool.Key) {
				if (IsValidCell(BoardCellPos)) {
					Cell cell = GetCell(BoardCellPos);
					if (cell != null) {
						if (cell.blocked == CellBlocker.Lock) {
							// Lock colours cycle through the sorted colours of keyed marbles on
							// the board, with -1 (none) after the last. A colour that no key
							// matches any more also falls back to -1. Duplicates are removed, so
							// equal colours do not stall the cycle.
							List<int> colors = EnumerateCells().Where(c => c.Item != null && c.Item.HaveKey && c.Item.IsMarble).Select(c => c.Item.kind - ItemKind.ItemMarble1).Distinct().ToList();
							colors.Sort();
							if (colors.Count == 0) {
								cell.LockColor = -1;
							} else if (cell.LockColor == -1) {
								cell.LockColor = colors[0];
							} else {
								int index = colors.IndexOf(cell.LockColor);
								if (index == -1 || index == colors.Count - 1) {
									cell.LockColor = -1;
								} else {
									cell.LockColor = colors[index + 1];
								}

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Undoes one click step of the current tool at BoardCellPos: levels go down one, and level
		/// 1 is removed.
		/// </summary>
		protected internal void RightButtonPress()
		{
			bool control = Input.IsKeyPressed(Key.Control);

			if (CurrentTool == EditorTool.TimedMarble || CurrentTool == EditorTool.IceBomb) {
				if (IsValidCell(BoardCellPos)) {
					Cell cell = GetCell(BoardCellPos);
					if (cell.Item != null && cell.blocked != CellBlocker.Desert) {
						// Only an item already selected by an earlier click is changed. 3 goes to
						// 0 and loses the ice-bomb flag, higher limits lose one, and the change is
						// committed here at once.
						if(isFirstClick == false && SelectedCellPos == BoardCellPos) {
							if (cell.Item.turnLimit == 3) {
								cell.Item.turnLimit = 0;
								cell.Item.iceBomb = false;
							} else if(cell.Item.turnLimit > 3) {
								cell.Item.turnLimit--;
								cell.Item.iceBomb = CurrentTool == EditorTool.IceBomb;
							}

							cell.Item.turnsLeft = cell.Item.turnLimit;
							CommitChange();
						} else {
							isFirstClick = false;
						}
						// Dropping to zero turns leaves nothing to edit, so the selection is
						// cleared.
						if (cell.Item.turnsLeft == 0) {
							SelectedCellPos = new IntVector2(-1, -1);
						} else {
							SelectedCellPos = BoardCellPos;
						}
					} else {
						SelectedCellPos = new IntVector2(-1, -1);
						isFirstClick = true;
					}
				}
			}
			if (CurrentTool >= EditorTool.BlockLv1 && CurrentTool <= EditorTool.BlockLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					// Ctrl lowers every obstacle of the clicked level by one, and level-1
					// obstacles become empty cells. Items on those cells are removed too.
					if (control) {
						if (cell.blocked == CellBlocker.Obstacle1) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Obstacle1).ToList().ForEach(c => {
								c.blocked = CellBlocker.None;
								c.originallyBlocked = CellBlocker.None;
								c.Item = null;
							});
						} else if (cell.blocked == CellBlocker.Obstacle2) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Obstacle2).ToList().ForEach(c => {
								c.blocked = CellBlocker.Obstacle1;
								c.originallyBlocked = CellBlocker.Obstacle1;
								c.Item = null;
							});
						} else if (cell.blocked == CellBlocker.Obstacle3) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Obstacle3).ToList().ForEach(c => {
								c.blocked = CellBlocker.Obstacle2;
								c.originallyBlocked = CellBlocker.Obstacle2;
								c.Item = null;
							});
						}

					} else if (!BlockToolLocked) {
						if (cell.blocked == CellBlocker.Obstacle1) {
							cell.blocked = CellBlocker.None;
							cell.originallyBlocked = CellBlocker.None;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Obstacle2) {
							cell.blocked = CellBlocker.Obstacle1;
							cell.originallyBlocked = CellBlocker.Obstacle1;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Obstacle3) {
							cell.blocked = CellBlocker.Obstacle2;
							cell.originallyBlocked = CellBlocker.Obstacle2;
							cell.Item = null;
						}
					}
				}
			}
			if (CurrentTool >= EditorTool.StickerLv1 && CurrentTool <= EditorTool.StickerLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					if (control) {
						if (cell.blocked == CellBlocker.Sticker1) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Sticker1).ToList().ForEach(c => {
								c.blocked = CellBlocker.None;
								c.originallyBlocked = CellBlocker.None;
								c.Item = null;
							});
						} else if (cell.blocked == CellBlocker.Sticker2) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Sticker2).ToList().ForEach(c => {
								c.blocked = CellBlocker.Sticker1;
								c.originallyBlocked = CellBlocker.Sticker1;
								c.Item = null;
							});
						} else if (cell.blocked == CellBlocker.Sticker3) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Sticker3).ToList().ForEach(c => {
								c.blocked = CellBlocker.Sticker2;
								c.originallyBlocked = CellBlocker.Sticker2;
								c.Item = null;
							});
						}

					} else if (!StickerToolLocked) {
						if (cell.blocked == CellBlocker.Sticker1) {
							cell.blocked = CellBlocker.None;
							cell.originallyBlocked = CellBlocker.None;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Sticker2) {
							cell.blocked = CellBlocker.Sticker1;
							cell.originallyBlocked = CellBlocker.Sticker1;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Sticker3) {
							cell.blocked = CellBlocker.Sticker2;
							cell.originallyBlocked = CellBlocker.Sticker2;
							cell.Item = null;
						}
					}
				}
			}

			if (CurrentTool >= EditorTool.GalantineLv1 && CurrentTool <= EditorTool.GalantineLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					if (control) {
						if (cell.blocked == CellBlocker.Galantine1) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Galantine1).ToList().ForEach(c => {
								c.blocked = CellBlocker.None;
								c.originallyBlocked = CellBlocker.None;
							});
						} else if (cell.blocked == CellBlocker.Galantine2) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Galantine2).ToList().ForEach(c => {
								c.blocked = CellBlocker.Galantine1;
								c.originallyBlocked = CellBlocker.Galantine1;
							});
						} else if (cell.blocked == CellBlocker.Galantine3) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Galantine3).ToList().ForEach(c => {
								c.blocked = CellBlocker.Galantine2;
								c.originallyBlocked = CellBlocker.Galantine2;
							});
						}

					} else if (!GalantineToolLocked) {
						if (cell.blocked == CellBlocker.Galantine1) {
							cell.blocked = CellBlocker.None;
							cell.originallyBlocked = CellBlocker.None;
						} else if (cell.blocked == CellBlocker.Galantine2) {
							cell.blocked = CellBlocker.Galantine1;
							cell.originallyBlocked = CellBlocker.Galantine1;
						} else if (cell.blocked == CellBlocker.Galantine3) {
							cell.blocked = CellBlocker.Galantine2;
							cell.originallyBlocked = CellBlocker.Galantine2;
						}
					}
				}
			}

			if (CurrentTool >= EditorTool.GalantineEggLv1 && CurrentTool <= EditorTool.GalantineEggLv3 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null) {
					if (control) {
						if (cell.blocked == CellBlocker.Galantine1Egg) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Galantine1Egg).ToList().ForEach(c => {
								c.blocked = CellBlocker.None;
								c.originallyBlocked = CellBlocker.None;
								c.Item = null;
							});
						} else if (cell.blocked == CellBlocker.Galantine2Egg) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Galantine2Egg).ToList().ForEach(c => {
								c.blocked = CellBlocker.Galantine1Egg;
								c.originallyBlocked = CellBlocker.Galantine1Egg;
								c.Item = null;
							});
						} else if (cell.blocked == CellBlocker.Galantine3Egg) {
							EnumerateCells().Where(c => c.blocked == CellBlocker.Galantine3Egg).ToList().ForEach(c => {
								c.blocked = CellBlocker.Galantine2Egg;
								c.originallyBlocked = CellBlocker.Galantine2Egg;
								c.Item = null;
							});
						}

					} else if (!GalantineEggToolLocked) {
						if (cell.blocked == CellBlocker.Galantine1Egg) {
							cell.blocked = CellBlocker.None;
							cell.originallyBlocked = CellBlocker.None;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Galantine2Egg) {
							cell.blocked = CellBlocker.Galantine1Egg;
							cell.originallyBlocked = CellBlocker.Galantine1Egg;
							cell.Item = null;
						} else if (cell.blocked == CellBlocker.Galantine3Egg) {
							cell.blocked = CellBlocker.Galantine2Egg;
							cell.originallyBlocked = CellBlocker.Galantine2Egg;
							cell.Item = null;
						}
					}
				}
			}

			if (CurrentTool >= EditorTool.TrashLv1 && CurrentTool <= EditorTool.TrashLv4 && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(BoardCellPos);
				if (cell != null && cell.Item != null) {
					if (control) {
						if (cell.Item.kind == ItemKind.ItemTrash1Kind) {
							// Right click lowers trash by one level; level 1 removes the item, on
							// all matching cells with Ctrl.
							EnumerateCells().Where(c => c.Item != null && c.Item.kind == ItemKind.ItemTrash1Kind).ToList().ForEach(c => c.Item = null);
						} else if (cell.Item.kind == ItemKind.ItemTrash2Kind) {
							EnumerateCells().Where(c => c.Item != null && c.Item.kind == ItemKind.ItemTrash2Kind).ToList().ForEach(c => {
								c.Item.kind = ItemKind.ItemTrash1Kind;
							});
						} else if (cell.Item.kind == ItemKind.ItemTrash3Kind) {
							EnumerateCells().Where(c => c.Item != null && c.Item.kind == ItemKind.ItemTrash3Kind).ToList().ForEach(c => {
								c.Item.kind = ItemKind.ItemTrash2Kind;
							});
						} else if (cell.Item.kind == ItemKind.ItemTrash4Kind) {
							EnumerateCells().Where(c => c.Item != null && c.Item.kind == ItemKind.ItemTrash4Kind).ToList().ForEach(c => {
								c.Item.kind = ItemKind.ItemTrash3Kind;
							});
						}
					} else if (!TrashToolLocked) {
						if (cell.Item.kind == ItemKind.ItemTrash1Kind) {
							cell.Item = null;
						} else if (cell.Item.kind == ItemKind.ItemTrash2Kind) {
							cell.Item.kind = ItemKind.ItemTrash1Kind;
						} else if (cell.Item.kind == ItemKind.ItemTrash3Kind) {
							cell.Item.kind = ItemKind.ItemTrash2Kind;
						} else if (cell.Item.kind == ItemKind.ItemTrash4Kind) {
							cell.Item.kind = ItemKind.ItemTrash3Kind;
						}
					}
				}
			}

			if (CurrentTool == EditorTool.MatchAround && IsValidCell(BoardCellPos) && GetCell(BoardCellPos) != null) {
				// Every area that covers the clicked cell is gathered first, so that MatchArounds
				// is not changed while it is being enumerated. Duplicates collapse in the set.
				HashSet<MatchAround> matchArounds = new HashSet<MatchAround>();
				foreach (MatchAround matchAround in MatchArounds) {
					IEnumerable<IntVector2> cells = MatchAround.CalcCells(matchAround, this);
					foreach (IntVector2 cell in cells) {
						if (cell == BoardCellPos) {
							matchArounds.Add(matchAround);
						}
					}
				}
				foreach (MatchAround matchAround in matchArounds) {
					matchAround.Remove(this, true);
					MatchArounds.Remove(matchAround);
				}
			}
			if (CurrentTool == EditorTool.HiddenObject && IsValidCell(BoardCellPos)) {
				HashSet<HiddenObject> removeItems = new HashSet<HiddenObject>();
				// Any hidden object whose cells include the clicked cell is removed; the set is
				// built first for the same reason.
				foreach (HiddenObject hoi in HiddenObjects.Where(hoi => hoi.Cells.Any(c => c == BoardCellPos))) {
					removeItems.Add(hoi);
				}
				foreach (HiddenObject hoi in removeItems) {
					HiddenObjects.Remove(hoi);
				}
			}
			if (CurrentTool == EditorTool.Path) {
				// A walker under the cursor is removed on its own. Otherwise only the most
				// recently added path through the cell is removed, together with its walkers.
				Walker walker = FindWalker(BoardCellPos);
				if (walker != null) {
					ClearCellFromWalker(walker);
					walker.Parent.Walkers.Remove(walker);
				} else {
					for(int i = Paths.Count - 1; i >= 0; i--) {
						if(Paths[i].Cells.Contains(BoardCellPos)) {
							RemoveWalkers(Paths[i]);
							Paths.RemoveAt(i);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Null matches only null. Otherwise only the listed fields are compared, so items that
		/// differ in other fields count as equal.
		/// </summary>
		bool AreItemsEqual(Item a, Item b) {
			if (a == null) {
				return b == null;
			}
			if (b == null) {
				return false;
			}
			return a.blockerBombBasisItemKind == b.blockerBombBasisItemKind && a.kind == b.kind && a.turnLimit == b.turnLimit && a.turnsLeft == b.turnsLeft && a.iceBomb == b.iceBomb && a.modifier == b.modifier;
		}

		/// <summary>
		/// Compares the fields that LoadDiff treats as level content. Fields not listed, such as
		/// FallDirection, hasButter or the teleport links, do not count as differences.
		/// </summary>
		bool AreCellsEqual(Cell a, Cell b) {
			if (a == null) {
				return b == null;
			}
			if (b == null) {
				return false;
			}
			return
				a.armour == b.armour &&
				a.sand == b.sand &&
				a.blocked == b.blocked &&
				a.blockedByTornado == b.blockedByTornado &&
				a.cornerstoneSpawner == b.cornerstoneSpawner &&
				a.cornerstoneTarget == b.cornerstoneTarget &&
				a.flag == b.flag &&
				a.iceVisualState == b.iceVisualState &&
				a.isSqueezed == b.isSqueezed &&
				a.state == b.state &&
				a.stickerRegenerating == b.stickerRegenerating &&
				a.teleportSpawner == b.teleportSpawner &&
				AreItemsEqual(a.Item, b.Item) &&
				a.isLockedByLongboard == b.isLockedByLongboard;
		}

		/// <summary>
		/// Replaces the board with otherBoard and lists in cellsWithErrors every cell whose content
		/// or match-around stage differs from the board shown before. Nothing is committed to the
		/// history.
		/// </summary>
		public void LoadDiff(string otherBoard) {
			// Array Clone copies only the references, so the old Cell objects stay reachable for
			// comparison after the reload.
			Cell[,] cells = (Cell[,])this.cells.Clone();
			int[,] matchAroundsStages = new int[Width, Height];
			for (int i = 0; i < Width; ++ i) {
				for (int j = 0; j < Height; ++j) {
					matchAroundsStages[i, j] = -1;
				}
			}

			foreach (MatchAround matchAround in MatchArounds) {
				foreach (IntVector2 cell in MatchAround.CalcCells(matchAround, this)) {
					// A stage of -1 means no area covers the cell; where areas overlap, the last
					// one in MatchArounds order wins.
					matchAroundsStages[cell.X, cell.Y] = matchAround.Stage;
				}
			}

			LoadFromString(otherBoard, true);
			cellsWithErrors.Clear();

			int[,] otherMatchAroundsStages = new int[Width, Height];
			for (int i = 0; i < Width; ++i) {
				for (int j = 0; j < Height; ++j) {
					otherMatchAroundsStages[i, j] = -1;
				}
			}

			foreach (MatchAround matchAround in MatchArounds) {
				foreach (IntVector2 cell in MatchAround.CalcCells(matchAround, this)) {
					otherMatchAroundsStages[cell.X, cell.Y] = matchAround.Stage;
				}
			}

			for (int i = 0; i < Width; ++i) {
				for (int j = 0; j < Height; ++j) {
					// A cell that differs both in content and in stage is added to the list twice.
					if (!AreCellsEqual(cells[i, j], this.cells[i, j])) {
						cellsWithErrors.Add(new IntVector2(i, j));
					}
					if (matchAroundsStages[i, j] != otherMatchAroundsStages[i, j]) {
						cellsWithErrors.Add(new IntVector2(i, j));
					}
				}
			}
		}

		/// <summary>
		/// Finishes the press gestures for portals and paths. It is called on left release, when
		/// input is disabled and on detach.
		/// </summary>
		void ButtonRelease()
		{
			if (IsValidCell(drawPortalCell) && IsValidCell(BoardCellPos) && (drawPortalCell != BoardCellPos)) {
				Cell a = GetCell(drawPortalCell);
				Cell b = GetCell(BoardCellPos);
				// A link is stored only between two distinct existing cells that are both free of
				// any link. It is kept in both directions: target on the entrance, source on the
				// exit.
				if(a.teleportSource == InvalidCell && a.teleportTarget == InvalidCell &&
					b.teleportSource == InvalidCell && b.teleportTarget == InvalidCell) {

					a.teleportTarget = BoardCellPos;
					b.teleportSource = drawPortalCell;
				}
			}
			// Portal gesture state is always reset, even when no link was made.
			drawPortalCell = InvalidCell;
			dragPortalCell = InvalidCell;

			if(drawPath != null) {
				// A dragged path of two or more cells becomes a WalkerPath that keeps the same
				// cell list.
				if(drawPath.Count > 1) {
					WalkerPath path = new WalkerPath();
					path.Walkers = new List<Walker>();
					path.Cells = drawPath;
					if(savedWalkers != null) {
						foreach(Walker walker in savedWalkers) {
							// Walkers saved from an extended path keep their CurrentOffset. One
							// whose offset no longer fits, or whose cell is now blocked, is not
							// re-added.
							if(walker.CurrentOffset >= 0 && walker.CurrentOffset < path.Cells.Count) {
								IntVector2 cellCoords = path.Cells[walker.CurrentOffset];
								if(IsValidCell(cellCoords) && GetCell(cellCoords).blocked == CellBlocker.None) {
									GetCell(cellCoords).blocked = CellBlocker.Walker;
									GetCell(cellCoords).Item = null;
									walker.Parent = path;
									walkersContainer.AddNode(walker.Graphic);
									path.Walkers.Add(walker);
									UpdateWalkerGraphicPosition(walker);
								}

							}
						}
					} else {
						// A brand-new path gets one walker on its first cell if that cell is free.
						Cell cell = GetCell(drawPath[0]);
						if(cell.blocked == CellBlocker.None) {
							cell.blocked = CellBlocker.Walker;
							cell.Item = null;
							Walker walker = new Walker(path);
							path.Walkers.Add(walker);
							SetWalkerGraphic(walker, toolsState.WalkerId);
						}
					}
					// The last cell is the path's end, so any item there is cleared.
					GetCell(path.Cells.Last()).Item = null;
					Paths.Add(path);
				} else {
					if(drawPath.Count == 1) {
						// A click without a drag on a free cell of an existing path, other than
						// its last cell, adds a walker there at that offset. Only the first
						// matching path is used.
						if(FindWalker(drawPath[0]) == null && IsValidCell(drawPath[0]) && GetCell(drawPath[0]).blocked == CellBlocker.None) {
							foreach(WalkerPath path in Paths) {
								int ind = path.Cells.IndexOf(drawPath[0]);
								if(ind >= 0 && ind < path.Cells.Count - 1) {
									Cell cell = GetCell(drawPath[0]);
									cell.blocked = CellBlocker.Walker;
									cell.Item = null;
									Walker w = new Walker(path);
									w.CurrentOffset = ind;
									path.Walkers.Add(w);
									SetWalkerGraphic(w, toolsState.WalkerId);
									break;
								}
							}
						}
					}
				}
				drawPath = null;
				savedWalkers = null;
			}
		}

		public override void DrawItem(Item item)
		{
			base.DrawItem(item);
			if(item.turnLimit > 0) {
				// The turn limit is shown with at least two digits: 5 becomes "05", 12 stays "12".
				// The text size is divided by the world scale so that it looks the same at any
				// zoom.
				string text = string.Format(item.turnLimit > 9 ? "{0}" : "0{0}", item.turnLimit);
				RenderInfoString(item.position, 30 / Source.ResolutionWorldCoordinator.Instance.WorldScale, text);
			}

			if(item.kind == ItemKind.ItemBlockerBombKind) {
				IntVector2 coords = GetCellCoords(item.position);
				ITexture tex = null;
				// Blocker bombs built on a random item show the last palette colour with the
				// random texture at half alpha. Others take the palette entry at the basis kind's
				// offset from ItemMarble1, so ItemMarble1 + 2 uses palette[2].
				if(item.blockerBombBasisItemKind == ItemKind.ItemRandom) {
					tex = randomItemTexture;
				} else if(item.blockerBombBasisItemKind == ItemKind.ItemRandom1) {
					tex = randomItemTexture1;
				} else if(item.blockerBombBasisItemKind == ItemKind.ItemRandom2) {
					tex = randomItemTexture2;
				}
				if(tex != null) {
					DrawSpriteOverCell(blockerBombTexture, coords.X, coords.Y, palette.Last());
					DrawSpriteOverCell(tex, coords.X, coords.Y, new Color4(255, 255, 255, 128));
				} else {
					DrawSpriteOverCell(blockerBombTexture, coords.X, coords.Y, palette[(int)item.blockerBombBasisItemKind - (int)ItemKind.ItemMarble1]);
				}
			}
		}
		#endregion

		#region Baffle walls

		/// <summary>
		/// Sets the single wall nearest the press, so a click without any drag still places or
		/// erases one wall.
		/// </summary>
		private void SetFirstBaffleWall(Vector2 mouse, Wall value)
		{
			if(GetClosestWall(mouse, out IntVector2 wall, out bool vertical)) {
				if(vertical) {
					baffleWallsBoard.verticalWalls[wall.X, wall.Y] = value;
				} else {
					baffleWallsBoard.horizontalWalls[wall.X, wall.Y] = value;
				}
			}
		}

		/// <summary>
		/// Called every frame of a wall stroke. It snaps the mouse to the nearest grid vertex and
		/// sets the wall between the previous vertex and this one when they are direct neighbours.
		/// </summary>
		private void ContinueDrawingBaffleWalls(Vector2 mouse, Wall value)
		{
			// Vertex indices run from 0 to Width and 0 to Height inclusive. Leaving that range
			// ends the current run until the cursor comes back.
			int ix = (int)Math.Floor((mouse.X + CellSize.X * 0.5f) / CellSize.X);
			int iy = (int)Math.Floor((mouse.Y + CellSize.Y * 0.5f) / CellSize.Y);

			if(ix < 0 || ix > Width || iy < 0 || iy > Height) {
				drawWallVertex = InvalidCell;
				return;
			}

			if(drawWallVertex != InvalidCell) {
				// Rows 0 and Height are the outer border, so horizontal moves there never set a
				// wall.
				if(drawWallVertex.Y == iy && iy > 0 && iy < Height) {
						// Range: (0, width - 1) * (0, height)
					if(drawWallVertex.X - 1 == ix) {
						if(IsValidWallPosition(ix, iy - 1, false)) {
							// The wall index is the smaller of the two vertex x values. Example
							// with 100-unit cells: moving from vertex (2,3) to near (300,300)
							// gives ix 3 and sets horizontalWalls[2, 2].
							baffleWallsBoard.horizontalWalls[ix, iy - 1] = value;
						}
					} else if(drawWallVertex.X + 1 == ix) {

						if(IsValidWallPosition(drawWallVertex.X, iy - 1, false)) {
							baffleWallsBoard.horizontalWalls[drawWallVertex.X, iy - 1] = value;
						}
					}
				} else if(drawWallVertex.X == ix && ix > 0 && ix < Width) {
						// Range: (0, width) * (0, height - 1)
					if(drawWallVertex.Y - 1 == iy) {
						if(IsValidWallPosition(ix - 1, iy, true)) {
							baffleWallsBoard.verticalWalls[ix - 1, iy] = value;
						}
					} else if(drawWallVertex.Y + 1 == iy) {
						if(IsValidWallPosition(ix - 1, drawWallVertex.Y, true)) {
							baffleWallsBoard.verticalWalls[ix - 1, drawWallVertex.Y] = value;
						}
					}
				}
			}

			// The vertex is stored on every frame, including diagonal or multi-vertex jumps, which
			// set no wall and just restart from the new vertex.
			drawWallVertex.X = ix;
			drawWallVertex.Y = iy;
		}
		#endregion

		/// <summary>
		/// Marbles may go on plain, chained, ice, galantine or lock cells. They may not go on the
		/// upper part of a big drop or on a path's target cell.
		/// </summary>
		private bool CanPutMarbleInCell(Cell cell)
		{
			return (cell.blocked == CellBlocker.None || cell.IsChained || cell.IsIce || cell.IsGalantine || cell.blocked == CellBlocker.Lock)
				&& !IsUpperPartOfBigDrop(cell)
				&& !IsPathTarget(cell.Coordinate);
		}

		/// <summary>
		/// Per-frame editor input. In order, it handles press and release of both buttons, applies
		/// the tool to the cursor cell during a stroke, updates fall-direction and portal drags,
		/// then places item widgets and tidies waffles.
		/// </summary>
		protected override void OnUpdate(float delta)
		{
			Matrix32 lt = frame.LocalToWorldTransform;
			lt = lt.CalcInversed();
			Vector2 pos = lt.TransformVector(Input.MousePosition);
			int x = (int)Math.Floor(pos.X / CellSize.X);
			int y = (int)Math.Floor(pos.Y / CellSize.Y);
			BoardCellPos = new IntVector2(x, y);

			bool control = Input.IsKeyPressed(Key.Control);

			// active is updated further down, so this check sees the previous frame's value and
			// ignores a press on the frame the window becomes active.
			if(!disableInput && active && Input.WasMousePressed(0)) {
				drawingMode = true;
				if(IsCellWithinBoard(BoardCellPos)) {
					clickingCell = BoardCellPos;
				} else {
					clickingCell = InvalidCell;
				}
				if(CurrentTool == EditorTool.Walls) {
					SetFirstBaffleWall(pos, Wall.Unbreakable);
				} else if(CurrentTool == EditorTool.WallLv1 || CurrentTool == EditorTool.WallLv2 || CurrentTool == EditorTool.WallLv3) {
					if(GetClosestWall(pos, out IntVector2 wall, out bool vertical)) {
						Wall old = vertical ? baffleWallsBoard.verticalWalls[wall.X, wall.Y] : baffleWallsBoard.horizontalWalls[wall.X, wall.Y];
						Wall value;
						// Clicking a wall that already has a level cycles it 1, 2, 3, 1 and clears
						// drawingMode, so that press cannot drag and skips the release handling.
						// Empty wall slots get the tool's level and stay in drawing mode.
						if(old == Wall.Level1) {
							value = Wall.Level2;
							drawingMode = false;
						} else if(old == Wall.Level2) {
							value = Wall.Level3;
							drawingMode = false;
						} else if(old == Wall.Level3) {
							value = Wall.Level1;
							drawingMode = false;
						} else {
							if(CurrentTool == EditorTool.WallLv1) {
								value = Wall.Level1;
							} else if(CurrentTool == EditorTool.WallLv2) {
								value = Wall.Level2;
							} else {
								value = Wall.Level3;
							}
						}
						if(vertical) {
							baffleWallsBoard.verticalWalls[wall.X, wall.Y] = value;
						} else {
							baffleWallsBoard.horizontalWalls[wall.X, wall.Y] = value;
						}
					}
				} else if(CurrentTool == EditorTool.FallDirection) {
					// Start point for the fall-direction walk further down.
					lastDrawFallDirectionCell = BoardCellPos;
				}
			}
			if(drawingMode && Input.WasMouseReleased(0)) {
				drawingMode = false;
				ButtonRelease();
				// A click counts only if the cursor is released over the same valid cell it was
				// pressed on.
				if (IsValidCell(clickingCell) && BoardCellPos == clickingCell)
				{
					CellClick();
				}
				// ButtonRelease runs before the commit so that the portal links and paths it
				// creates are part of the snapshot.
				CommitChange();
			}

			if(!disableInput && active && Input.WasKeyPressed(Key.Mouse1)) {
				erasingMode = true;
				if(CurrentTool == EditorTool.Walls || CurrentTool == EditorTool.WallLv1 || CurrentTool == EditorTool.WallLv2 || CurrentTool == EditorTool.WallLv3) {
					SetFirstBaffleWall(pos, Wall.None);
				}
			}

			if(erasingMode && Input.WasKeyReleased(Key.Mouse1)) {
				erasingMode = false;
				CommitChange();
			}

			// The wall-drawing vertex is forgotten between strokes and whenever the cursor leaves
			// the board, so the next stroke does not join onto an old vertex.
			if(!drawingMode && !erasingMode || !IsCellWithinBoard(BoardCellPos)) {
				drawWallVertex = InvalidCell;
			}

			if (!drawingMode) {
				// Cleared between strokes so that each waffle stroke starts its own group.
				drawWaffle = null;
			}
			active = The.Application.Window.Active;

			// Drawing applies the tool to the cell under the cursor on every frame of the stroke.
			// Many cases therefore check the current state so that repeated frames change nothing.
			if(drawingMode && !erasingMode && IsCellWithinBoard(BoardCellPos)) {
				frame.SetFocus();
				Cell cell = cells[BoardCellPos.X, BoardCellPos.Y];
				switch(CurrentTool) {
				case EditorTool.Item1:
				case EditorTool.Item2:
				case EditorTool.Item3:
				case EditorTool.Item4:
				case EditorTool.Item5:
				case EditorTool.Item6:
				case EditorTool.Item7:
				case EditorTool.Item8:
				case EditorTool.Item9:
				case EditorTool.Item10:
				case EditorTool.Item11:
					if(cell != null && CanPutMarbleInCell(cell)) {
						// Item tools map in order onto consecutive kinds starting at ItemMarble1.
						cell.Item = new Item { kind = ItemKind.ItemMarble1 + (CurrentTool - EditorTool.Item1) };
					}
					break;
				case EditorTool.NormalCell:
					if(cell == null) {
						cell = new Cell(BoardCellPos.X, BoardCellPos.Y);
						cells[BoardCellPos.X, BoardCellPos.Y] = cell;
						// The new cell copies the fall direction of an existing neighbour; with
						// several, the last one in AllDirections order wins.
						foreach(Direction d in DirectionHelpers.AllDirections) {
							IntVector2 iv = BoardCellPos + DirectionHelpers.ToIntVector(d);
							if(IsValidCell(iv)) {
								cell.FallDirection = GetCell(iv).FallDirection;
							}
						}
					}
					break;
				case EditorTool.Walls:
					ContinueDrawingBaffleWalls(pos, Wall.Unbreakable);
					break;
				case EditorTool.WallLv1:
					ContinueDrawingBaffleWalls(pos, Wall.Level1);
					break;
				case EditorTool.WallLv2:
					ContinueDrawingBaffleWalls(pos, Wall.Level2);
					break;
				case EditorTool.WallLv3:
					ContinueDrawingBaffleWalls(pos, Wall.Level3);
					break;
				case EditorTool.ArmourLv1:
					// Armour and sand exclude each other, and deep-desert cells take neither.
					if(cell != null && cell.blocked != CellBlocker.DeepDesert) {
						cell.armour = 1;
						cell.sand = false;
					}
					break;
				case EditorTool.ArmourLv2:
					if(cell != null && cell.blocked != CellBlocker.DeepDesert) {
						cell.armour = 2;
						cell.sand = false;
					}
					break;
				case EditorTool.Sand:
					if(cell != null && cell.blocked != CellBlocker.DeepDesert) {
						cell.sand = true;
						cell.armour = 0;
					}
					break;
				case EditorTool.Chain:
					if(cell != null && (cell.blocked == CellBlocker.None || cell.IsChained)) {
						cell.blocked = CellBlocker.Chain;
					}
					break;
				case EditorTool.DoubleChain:
					if(cell != null && (cell.blocked == CellBlocker.None || cell.IsChained)) {
						cell.blocked = CellBlocker.DoubleChain;
					}
					break;
				case EditorTool.IceCube:
					if(cell != null && cell.blocked == CellBlocker.None) {
						cell.blocked = CellBlocker.IceCube3;
					}
					break;
				case EditorTool.BlockLv1:
					// Drag-painting of blockers works only while the lock is in effect and only on
					// empty cells, so it never changes existing levels.
					if (cell != null && cell.blocked == CellBlocker.None && BlockToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Obstacle1;
						cell.Item = null;
					}
					break;
				case EditorTool.BlockLv2:
					if (cell != null && cell.blocked == CellBlocker.None && BlockToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Obstacle2;
						cell.Item = null;
					}
					break;
				case EditorTool.BlockLv3:
					if (cell != null && cell.blocked == CellBlocker.None && BlockToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Obstacle3;
						cell.Item = null;
					}
					break;
				case EditorTool.StickerLv1:
					if (cell != null && cell.blocked == CellBlocker.None && StickerToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Sticker1;
						cell.Item = null;
					}
					break;
				case EditorTool.StickerLv2:
					if (cell != null && cell.blocked == CellBlocker.None && StickerToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Sticker2;
						cell.Item = null;
					}
					break;
				case EditorTool.StickerLv3:
					if (cell != null && cell.blocked == CellBlocker.None && StickerToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Sticker3;
						cell.Item = null;
					}
					break;
				case EditorTool.GalantineLv1:
					if (cell != null && cell.blocked == CellBlocker.None && GalantineToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Galantine1;
					}
					break;
				case EditorTool.GalantineLv2:
					if (cell != null && cell.blocked == CellBlocker.None && GalantineToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Galantine2;
					}
					break;
				case EditorTool.GalantineLv3:
					if (cell != null && cell.blocked == CellBlocker.None && GalantineToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Galantine3;
					}
					break;
				case EditorTool.GalantineEggLv1:
					if (cell != null && cell.blocked == CellBlocker.None && GalantineEggToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Galantine1Egg;
						cell.Item = null;
					}
					break;
				case EditorTool.GalantineEggLv2:
					if (cell != null && cell.blocked == CellBlocker.None && GalantineEggToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Galantine2Egg;
						cell.Item = null;
					}
					break;
				case EditorTool.GalantineEggLv3:
					if (cell != null && cell.blocked == CellBlocker.None && GalantineEggToolLocked) {
						cell.blocked = cell.originallyBlocked = CellBlocker.Galantine3Egg;
						cell.Item = null;
					}
					break;
				case EditorTool.TrashLv1:
					if (cell != null && TrashToolLocked && (cell.blocked == CellBlocker.None || cell.IsChained || cell.blocked == CellBlocker.Lock)) {
						cell.Item = new Item { kind = ItemKind.ItemTrash1Kind };
					}
					break;
				case EditorTool.TrashLv2:
					if (cell != null && TrashToolLocked && (cell.blocked == CellBlocker.None || cell.IsChained || cell.blocked == CellBlocker.Lock)) {
						cell.Item = new Item { kind = ItemKind.ItemTrash2Kind };
					}
					break;
				case EditorTool.TrashLv3:
					if (cell != null && TrashToolLocked && (cell.blocked == CellBlocker.None || cell.IsChained || cell.blocked == CellBlocker.Lock)) {
						cell.Item = new Item { kind = ItemKind.ItemTrash3Kind };
					}
					break;
				case EditorTool.TrashLv4:
					if (cell != null && TrashToolLocked && (cell.blocked == CellBlocker.None || cell.IsChained || cell.blocked == CellBlocker.Lock)) {
						cell.Item = new Item { kind = ItemKind.ItemTrash4Kind };
					}
					break;
				case EditorTool.Cornerstone:
					if(cell != null && CanPutMarbleInCell(cell)) {
						cell.Item = new Item { kind = ItemKind.ItemCornerstoneKind, ExtraDropSize = toolsState.ExtraDropSize, CustomDropId = toolsState.CustomDropId };
						// CleanupBigDropCells runs after placement with the cornerstone's drop
						// size taken from toolsState.
						CleanupBigDropCells(cell);
					}
					break;
				case EditorTool.BlockerBomb:
					if(cell != null && cell.Item != null && cell.Item.IsNotResourceMarble) {
						Item item = new Item();
						item.kind = ItemKind.ItemBlockerBombKind;
						// The blocker bomb remembers the kind it replaced, and DrawItem uses that
						// kind to choose the tint.
						item.blockerBombBasisItemKind = cell.Item.kind;
						cell.Item = item;
					}
					break;
				case EditorTool.Desert:
					if(cell != null && cell.blocked == CellBlocker.None) {
						cell.blocked = CellBlocker.Desert;
					}
					break;
				case EditorTool.DeepDesert:
					// Deep desert needs a bare cell without armour or sand, and it removes butter.
					if(cell != null && cell.blocked == CellBlocker.None && cell.armour == 0 && !cell.sand) {
						cell.blocked = CellBlocker.DeepDesert;
						cell.hasButter = false;
					}
					break;
				case EditorTool.PowerUp:
					if(cell != null && cell.Item == null && CanPutMarbleInCell(cell)) {
						cell.Item = new Item{kind = ItemKind.ItemFlashBombKind};
					}
					break;
				case EditorTool.MysteryBox:
					if(cell != null && cell.Item != null && (CanMakeMysteryBoxFrom(cell.Item.kind) || cell.Item.kind == ItemKind.ItemRandom)) {
						cell.Item.modifier = ModType.MysteryBag;
					}
					break;
				case EditorTool.Random:
					if(cell != null && CanPutMarbleInCell(cell)) {
						cell.Item = new Item{kind = ItemKind.ItemRandom};
					}
					break;
				case EditorTool.Random1:
					if(cell != null && CanPutMarbleInCell(cell)) {
						cell.Item = new Item{kind = ItemKind.ItemRandom1};
					}
					break;
				case EditorTool.Random2:
					if(cell != null && CanPutMarbleInCell(cell)) {
						cell.Item = new Item{kind = ItemKind.ItemRandom2};
					}
					break;
				case EditorTool.Butter:
					if(cell != null && cell.blocked != CellBlocker.DeepDesert) {
						cell.hasButter = true;
					}
					break;
				case EditorTool.WaffleLv1:
				case EditorTool.WaffleLv2:
				case EditorTool.WaffleLv3:
				case EditorTool.WaffleLv4:
				case EditorTool.WaffleLv0:
					// Waffle painting works on empty cells or cells that already hold waffle.
					// WaffleLv0 keeps the default WaffleEmpty level.
					if(cell != null && (cell.blocked == CellBlocker.None || cell.IsWaffle)) {
						CellBlocker newBlocked = CellBlocker.WaffleEmpty;
						switch(CurrentTool) {
						case EditorTool.WaffleLv1:
							newBlocked = CellBlocker.Waffle1;
							break;
						case EditorTool.WaffleLv2:
							newBlocked = CellBlocker.Waffle2;
							break;
						case EditorTool.WaffleLv3:
							newBlocked = CellBlocker.Waffle3;
							break;
						case EditorTool.WaffleLv4:
							newBlocked = CellBlocker.Waffle4;
							break;
						}
						// Repainting with a different level resets the cell to empty waffle with
						// the new original level. clickingCell is cleared so that releasing here
						// does not also step the level in CellClick.
						if(cell.originallyBlocked != newBlocked) {
							cell.originallyBlocked = newBlocked;
							cell.blocked = CellBlocker.WaffleEmpty;
							clickingCell = InvalidCell;
						}
						if(drawWaffle == null) {
							// Every cell painted in one stroke shares one Waffle: the first cell's
							// existing group if it has one, otherwise a new one. SplitWaffles
							// later separates any parts that are not connected.
							drawWaffle = cell.waffle != null ? cell.waffle : new Waffle();
						}
						cell.waffle = drawWaffle;
						cell.Item = null;
					}
					break;
				case EditorTool.Lock:
					if (cell != null && cell.blocked == CellBlocker.None) {
						cell.blocked = CellBlocker.Lock;
						cell.LockColor = -1;
					}
					break;
				case EditorTool.Key:
					if (cell != null && cell.Item != null) {
						cell.Item.HaveKey = true;
					}
					break;
				case EditorTool.Path:
					if(cell != null) {
						if(drawPath == null) {
							foreach(WalkerPath path in Paths) {
								// Starting on the last cell of an existing path takes that path
								// off the board to extend it. Its walkers are unlinked and their
								// cells freed, and ButtonRelease puts them back.
								if(path.Cells != null && path.Cells.Count > 0 && path.Cells.Last() == BoardCellPos) {
									foreach(Walker walker in path.Walkers) {
										walker.Graphic.Unlink();
										ClearCellFromWalker(walker);
									}
									savedWalkers = path.Walkers;
									Paths.Remove(path);
									drawPath = path.Cells;
									break;
								}
							}
							if(drawPath == null) {
								drawPath = new List<IntVector2>();
								drawPath.Add(BoardCellPos);
								savedWalkers = null;
							}
						} else {
							IntVector2 last = drawPath.Last();
							IntVector2 dif = BoardCellPos - last;
							// Only moves to an orthogonal neighbour extend the path; bigger jumps
							// wait until the cursor is adjacent again. Stepping back onto the
							// second-to-last cell removes the last one, and that break leaves the
							// switch.
							if(Mathf.Abs(dif.X) + Mathf.Abs(dif.Y) == 1) {
								if(drawPath.Count > 1) {
									IntVector2 penult = drawPath[drawPath.Count - 2];
									if(BoardCellPos == penult) {
										drawPath.RemoveAt(drawPath.Count - 1);
										break;
									}
								}
								drawPath.Add(BoardCellPos);
							}
						}
					} break;
				case EditorTool.Portal:
					break;
				}
			}

			// Erasing works on the cursor cell each frame of a right-button stroke; with Ctrl most
			// cases clear the same feature from every cell.
			if(erasingMode && !drawingMode && IsCellWithinBoard(BoardCellPos)) {
				Cell cell = cells[BoardCellPos.X, BoardCellPos.Y];
				switch(CurrentTool) {
				case EditorTool.NormalCell:
					if(cell != null) {
						// Links are cut on both ends before the cell disappears so that no other
						// cell points at a missing one.
						if(IsValidCell(cell.teleportSource)) {
							GetCell(cell.teleportSource).teleportTarget = InvalidCell;
						}
						if(IsValidCell(cell.teleportTarget)) {
							GetCell(cell.teleportTarget).teleportSource = InvalidCell;
						}
						if(cell.iceVisual != null) {
							cell.iceVisual.Unlink();
						}
					}
					// Every path through the erased cell is removed, not only the newest one.
					for(int i = Paths.Count - 1; i >= 0; i--) {
						if(Paths[i].Cells.Contains(BoardCellPos)) {
							RemoveWalkers(Paths[i]);
							Paths.RemoveAt(i);
						}
					}
					cells[BoardCellPos.X, BoardCellPos.Y] = null;
					// A wall is cleared when no cell is left on either side of it.
					if(IsWallOnLeft(BoardCellPos) && !IsValidCell(BoardCellPos.X - 1, BoardCellPos.Y)) {
						baffleWallsBoard.verticalWalls[BoardCellPos.X - 1, BoardCellPos.Y] = Wall.None;
					}
					if(IsWallOnRight(BoardCellPos) && !IsValidCell(BoardCellPos.X + 1, BoardCellPos.Y)) {
						baffleWallsBoard.verticalWalls[BoardCellPos.X, BoardCellPos.Y] = Wall.None;
					}
					if(IsWallAbove(BoardCellPos) && !IsValidCell(BoardCellPos.X, BoardCellPos.Y - 1)) {
						baffleWallsBoard.horizontalWalls[BoardCellPos.X, BoardCellPos.Y - 1] = Wall.None;
					}
					if(IsWallBelow(BoardCellPos) && !IsValidCell(BoardCellPos.X, BoardCellPos.Y + 1)) {
						baffleWallsBoard.horizontalWalls[BoardCellPos.X, BoardCellPos.Y] = Wall.None;
					}
					break;
				case EditorTool.Walls:
				case EditorTool.WallLv1:
				case EditorTool.WallLv2:
				case EditorTool.WallLv3:
					ContinueDrawingBaffleWalls(pos, Wall.None);
					break;
				case EditorTool.ArmourLv1:
					if (control) {
						EnumerateCells().Where(c => c.armour == 1).ToList().ForEach(c => c.armour = 0);
						ButtonRelease();
						break;
					}
					if (cell != null && cell.armour == 1) {
						cell.armour = 0;
					}
					break;
				case EditorTool.ArmourLv2:
					if (control) {
						// Ctrl lowers every level-2 armour to level 1 instead of removing it.
						EnumerateCells().Where(c => c.armour == 2).ToList().ForEach(c => c.armour = 1);
						ButtonRelease();
						break;
					}
					if (cell != null && cell.armour == 2) {
						cell.armour = 1;
					}
					break;
				case EditorTool.Sand:
					if (control) {
						EnumerateCells().Where(c => c.sand).ToList().ForEach(c => c.sand = false);
						ButtonRelease();
						break;
					}
					if (cell != null && cell.sand) {
						cell.sand = false;
					}
					break;
				case EditorTool.Chain:
					if (control) {
						EnumerateCells().Where(c => c.blocked == CellBlocker.Chain).ToList().ForEach(c => c.blocked = CellBlocker.None);
						break;
					}
					if (cell != null && cell.blocked == CellBlocker.Chain) {
						cell.blocked = CellBlocker.None;
					}
					break;
				case EditorTool.DoubleChain:
					if (control) {
						EnumerateCells().Where(c => c.blocked == CellBlocker.DoubleChain).ToList().ForEach(c => c.blocked = CellBlocker.None);
						break;
					}
					if (cell != null && cell.blocked == CellBlocker.DoubleChain) {
						cell.blocked = CellBlocker.None;
					}
					break;
				case EditorTool.IceCube:
					if (control) {
						EnumerateCells().Where(c => c.IsIce).ToList().ForEach(c => c.blocked = c.originallyBlocked = CellBlocker.None);
						break;
					}
					if (cell != null && cell.IsIce) {
						cell.blocked = CellBlocker.None;
						cell.originallyBlocked = CellBlocker.None;
					}
					break;
				case EditorTool.BlockLv1:
				case EditorTool.BlockLv2:
				case EditorTool.BlockLv3:
					if (cell != null && cell.IsObstacle && BlockToolLocked && !control) {
						cell.blocked = CellBlocker.None;
						cell.originallyBlocked = CellBlocker.None;
					}
					break;
				case EditorTool.StickerLv1:
				case EditorTool.StickerLv2:
				case EditorTool.StickerLv3:
					if (cell != null && cell.IsSticker && StickerToolLocked && !control) {
						cell.blocked = CellBlocker.None;
						cell.originallyBlocked = CellBlocker.None;
					}
					break;
				case EditorTool.GalantineLv1:
				case EditorTool.GalantineLv2:
				case EditorTool.GalantineLv3:
					if (cell != null && cell.IsGalantine && GalantineToolLocked && !control) {
						cell.blocked = CellBlocker.None;
						cell.originallyBlocked = CellBlocker.None;
					}
					break;
				case EditorTool.GalantineEggLv1:
				case EditorTool.GalantineEggLv2:
				case EditorTool.GalantineEggLv3:
					if (cell != null && cell.IsGalantineEgg && GalantineEggToolLocked && !control) {
						cell.blocked = CellBlocker.None;
						cell.originallyBlocked = CellBlocker.None;
					}
					break;
				case EditorTool.TrashLv1:
					if (cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemTrash1Kind && TrashToolLocked && !control) {
						cell.Item = null;
					} break;
				case EditorTool.TrashLv2:
					if (cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemTrash2Kind && TrashToolLocked && !control) {
						cell.Item = null;
					} break;
				case EditorTool.TrashLv3:
					if (cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemTrash3Kind && TrashToolLocked && !control) {
						cell.Item = null;
					} break;
				case EditorTool.TrashLv4:
					if (cell != null && cell.Item != null && cell.Item.kind == ItemKind.ItemTrash4Kind && TrashToolLocked && !control) {
						cell.Item = null;
					} break;
				case EditorTool.Item1:
				case EditorTool.Item2:
				case EditorTool.Item3:
				case EditorTool.Item4:
				case EditorTool.Item5:
				case EditorTool.Item6:
				case EditorTool.Item7:
				case EditorTool.Item8:
				case EditorTool.Item9:
				case EditorTool.Item10:
				case EditorTool.Item11:
				case EditorTool.Cornerstone:
				case EditorTool.BlockerBomb:
				case EditorTool.Random:
				case EditorTool.Random1:
				case EditorTool.Random2:
					if(control) {
						if(cell != null && cell.Item != null) {
							// Ctrl removes every item of the clicked kind, except on desert cells,
							// which are also protected from single erases.
							EnumerateCells().Where(c => c.blocked != CellBlocker.Desert).Where(c => c.Item != null).Where(c => c.Item.kind == cell.Item.kind).ToList().ForEach(c => c.Item = null);
						}
					} else {
						if(cell != null && cell.blocked != CellBlocker.Desert) {
							cell.Item = null;
						}
					}
					break;
				case EditorTool.Desert:
					if (control) {
						EnumerateCells().Where(c => c.blocked == CellBlocker.Desert).ToList().ForEach(c => c.blocked = CellBlocker.None);
						break;
					}
					if (cell != null && cell.blocked == CellBlocker.Desert) {
						cell.blocked = CellBlocker.None;
					}
					break;
				case EditorTool.DeepDesert:
					if (control) {
						EnumerateCells().Where(c => c.blocked == CellBlocker.DeepDesert).ToList().ForEach(c => c.blocked = CellBlocker.None);
						break;
					}
					if (cell != null && cell.blocked == CellBlocker.DeepDesert) {
						cell.blocked = CellBlocker.None;
					}
					break;
				case EditorTool.Portal:
					if (cell != null) {
						if (IsValidCell(cell.teleportSource)) {
							GetCell(cell.teleportSource).teleportTarget = InvalidCell;
						}
						if (IsValidCell(cell.teleportTarget)) {
							GetCell(cell.teleportTarget).teleportSource = InvalidCell;
						}
						cell.teleportSource = InvalidCell;
						cell.teleportTarget = InvalidCell;
					}
					break;
				case EditorTool.PowerUp:
					if(cell != null && cell.Item != null) {
						if(control) {
							EnumerateCells().Where(c => c.blocked != CellBlocker.Desert).Where(c => c.Item != null).Where(c => c.Item.kind == cell.Item.kind).ToList().ForEach(c => c.Item = null);
						} else {
							// A single erase removes only bonus or flash items, while Ctrl removes
							// every item of that kind.
							if(cell.Item.IsBonusOrFlash) {
								cell.Item = null;
							}
						}
					}
					break;
				case EditorTool.MysteryBox:
					if(cell != null && cell.Item != null && cell.Item.modifier == ModType.MysteryBag) {
						cell.Item.modifier = ModType.None;
					}
					break;
				case EditorTool.Butter:
					if(control) {
						EnumerateCells().ToList().ForEach(c => c.hasButter = false);
						ButtonRelease();
					} else {
						if(cell != null) {
							cell.hasButter = false;
						}
					}
					break;
				case EditorTool.WaffleLv1:
				case EditorTool.WaffleLv2:
				case EditorTool.WaffleLv3:
				case EditorTool.WaffleLv4:
				case EditorTool.WaffleLv0:
					if(cell != null && cell.IsWaffle) {
						cell.blocked = CellBlocker.None;
						cell.originallyBlocked = CellBlocker.None;
						cell.waffle = null;
					}
					break;
				case EditorTool.Lock:
					if (control) {
						foreach (Cell c in EnumerateCells().Where(c => c.blocked == CellBlocker.Lock)) {
							c.blocked = CellBlocker.None;
							c.LockColor = -1;
						}
					}
					else if (cell != null && cell.blocked == CellBlocker.Lock) {
						cell.blocked = CellBlocker.None;
						cell.LockColor = -1;
					}
					break;
				case EditorTool.Key:
					if (cell != null && cell.Item != null) {
						cell.Item.HaveKey = false;
					}
					break;
				}
			}

			if(drawingMode && CurrentTool == EditorTool.FallDirection) {
				// Walks from the last cell toward the cursor one step at a time, diagonal steps
				// included, giving each visited cell the direction of the step. Example: from
				// (2,2) to (4,2), cells (2,2) and (3,2) get Right. A step whose direction comes
				// out as Down is not written.
				while(lastDrawFallDirectionCell != BoardCellPos) {
					IntVector2 nextCell = Toolbox.Sign(BoardCellPos - lastDrawFallDirectionCell);
					Direction dir = DirectionHelpers.ToDirection(nextCell);
					if(dir != Direction.Down && IsValidCell(lastDrawFallDirectionCell)) {
						GetCell(lastDrawFallDirectionCell).FallDirection = dir;
					}
					lastDrawFallDirectionCell += nextCell;
				}
			}
			// Moves a dragged portal to the cursor cell if that cell has no link. The partner
			// cell's back reference is then pointed at the new position.
			if(dragPortalCell != InvalidCell && dragPortalCell != BoardCellPos && IsValidCell(BoardCellPos)) {
				Cell cell = GetCell(dragPortalCell);
				Cell otherCell = GetCell(BoardCellPos);
				if(otherCell.teleportSource == InvalidCell && otherCell.teleportTarget == InvalidCell) {
					otherCell.teleportSource = cell.teleportSource;
					otherCell.teleportTarget = cell.teleportTarget;
					cell.teleportSource = InvalidCell;
					cell.teleportTarget = InvalidCell;
					dragPortalCell = BoardCellPos;

					if(IsValidCell(otherCell.teleportTarget)) {
						GetCell(otherCell.teleportTarget).teleportSource = BoardCellPos;
					}
					if(IsValidCell(otherCell.teleportSource)) {
						GetCell(otherCell.teleportSource).teleportTarget = BoardCellPos;
					}
				}
			}

			for(int i = 0; i < width; i++) {
				for(int j = 0; j < height; j++) {
					Cell cell = cells[i, j];
					if(cell != null && cell.Item != null) {
						// Item positions and their widgets follow the cells every frame, so that
						// shifts and reloads take effect at once.
						cell.Item.position = CellCenter(i, j);
						if(cell.Item.widget != null) {
							cell.Item.widget.Position = cell.Item.position;
						}
					}
				}
			}
			FixWaffleIncostistency();
			ForceUpdateWaffleVisuals();
		}

		/// <summary>
		/// Drops the waffle reference from cells that are no longer waffle cells. SaveToString and
		/// SplitWaffles run this first.
		/// </summary>
		private void FixWaffleIncostistency()
		{
			for(int i = 0; i < width; ++i) {
				for(int j = 0; j < height; ++j) {
					Cell cell = cells[i, j];
					if(cell != null && cell.waffle != null && cell.IsWaffle == false) {
						cell.waffle = null;
					}
				}
			}
		}

		private void CellClick()
		{
			Cell cell = GetCell(BoardCellPos);
			// Clicking a waffle cell with a level tool steps its fill one CellBlocker value up,
			// and a full waffle wraps back to WaffleEmpty.
			if(CurrentTool == EditorTool.WaffleLv1 || CurrentTool == EditorTool.WaffleLv2 || CurrentTool == EditorTool.WaffleLv3 || CurrentTool == EditorTool.WaffleLv4)
			{
				if (cell.IsWaffle)
				{
					if (cell.IsWaffleFull)
					{
						cell.blocked = CellBlocker.WaffleEmpty;
					}
					else
					{
						++cell.blocked;
					}
				}
			}
		}

		/// <summary>
		/// Moves every path by dir. A path with any cell leaving the board is removed with its
		/// walkers, because paths do not wrap like the cells.
		/// </summary>
		private void OffsetPaths(IntVector2 dir)
		{
			for(int k = Paths.Count - 1; k >= 0; k--) {
				bool inside = true;
				WalkerPath path = Paths[k];
				for(int i = 0; i < path.Cells.Count; i++) {
					path.Cells[i] += dir;
					if(!IsCellWithinBoard(path.Cells[i])) {
						inside = false;
					}
				}
				if(!inside) {
					RemoveWalkers(path);
					Paths.RemoveAt(k);
				} else {
					foreach(Walker walker in path.Walkers) {
						UpdateWalkerGraphicPosition(walker);
					}
				}
			}
		}

		/// <summary>
		/// Moves a cell's portal link coordinates by direction and wraps them into the board,
		/// matching the wrap-around shift. Example with width 9: x 0 shifted left becomes -1, then
		/// 8.
		/// </summary>
		private void OffsetCell(Cell c, IntVector2 direction)
		{
			if(c != null) {
				if(c.teleportSource != InvalidCell) {
					c.teleportSource += direction;
					while(c.teleportSource.X < 0) {
						c.teleportSource.X += width;
					}
					while(c.teleportSource.X >= width) {
						c.teleportSource.X -= width;
					}
					while(c.teleportSource.Y < 0) {
						c.teleportSource.Y += height;
					}
					while(c.teleportSource.Y >= height) {
						c.teleportSource.Y -= height;
					}
				}
				if(c.teleportTarget != InvalidCell) {
					c.teleportTarget += direction;
					while(c.teleportTarget.X < 0) {
						c.teleportTarget.X += width;
					}
					while(c.teleportTarget.X >= width) {
						c.teleportTarget.X -= width;
					}
					while(c.teleportTarget.Y < 0) {
						c.teleportTarget.Y += height;
					}
					while(c.teleportTarget.Y >= height) {
						c.teleportTarget.Y -= height;
					}
				}
			}
		}

		/// <summary>
		/// Rotates every row one cell left with wrap-around: column 0 moves to the last column, and
		/// both wall arrays move with their cells.
		/// </summary>
		public void ShiftLeft()
		{
			for(int y = 0; y < height; y++) {
				Cell cell = cells[0, y];
				Wall hwall = baffleWallsBoard.horizontalWalls[0, y];
				Wall vwall = baffleWallsBoard.verticalWalls[0, y];
				for(int x = 1; x < width; x++) {
					cells[x - 1, y] = cells[x, y];
					OffsetCell(cells[x - 1, y], IntVector2.Left);
					baffleWallsBoard.horizontalWalls[x - 1, y] = baffleWallsBoard.horizontalWalls[x, y];
					baffleWallsBoard.verticalWalls[x - 1, y] = baffleWallsBoard.verticalWalls[x, y];
				}
				cells[width - 1, y] = cell;
				OffsetCell(cell, new IntVector2(-1, 0));
				baffleWallsBoard.horizontalWalls[width - 1, y] = hwall;
				baffleWallsBoard.verticalWalls[width - 1, y] = vwall;
			}
			OffsetPaths(IntVector2.Left);

			UpdateCellGraphicsPositions();
			CommitChange();
		}

		/// <summary>
		/// Rotates every row one cell right with wrap-around; the last column moves to column 0.
		/// </summary>
		public void ShiftRight()
		{
			for(int y = 0; y < height; y++) {
				Cell cell = cells[width - 1, y];
				Wall hwall = baffleWallsBoard.horizontalWalls[width - 1, y];
				Wall vwall = baffleWallsBoard.verticalWalls[width - 1, y];
				for(int x = width - 1; x > 0; x--) {
					cells[x, y] = cells[x - 1, y];
					OffsetCell(cells[x, y], IntVector2.Right);
					baffleWallsBoard.horizontalWalls[x, y] = baffleWallsBoard.horizontalWalls[x - 1, y];
					baffleWallsBoard.verticalWalls[x, y] = baffleWallsBoard.verticalWalls[x - 1, y];
				}
				cells[0, y] = cell;
				OffsetCell(cell, new IntVector2(1, 0));
				baffleWallsBoard.horizontalWalls[0, y] = hwall;
				baffleWallsBoard.verticalWalls[0, y] = vwall;
			}
			OffsetPaths(IntVector2.Right);

			UpdateCellGraphicsPositions();
			CommitChange();
		}

		/// <summary>
		/// Rotates every column one cell up with wrap-around; row 0 moves to the bottom row.
		/// </summary>
		public void ShiftUp()
		{
			for(int x = 0; x < width; x++) {
				Cell cell = cells[x, 0];
				Wall hwall = baffleWallsBoard.horizontalWalls[x, 0];
				Wall vwall = baffleWallsBoard.verticalWalls[x, 0];
				for(int y = 1; y < height; y++) {
					cells[x, y - 1] = cells[x, y];
					OffsetCell(cells[x, y - 1], IntVector2.Up);
					baffleWallsBoard.horizontalWalls[x, y - 1] = baffleWallsBoard.horizontalWalls[x, y];
					baffleWallsBoard.verticalWalls[x, y - 1] = baffleWallsBoard.verticalWalls[x, y];
				}
				cells[x, height - 1] = cell;
				OffsetCell(cell, new IntVector2(0, -1));
				baffleWallsBoard.horizontalWalls[x, height - 1] = hwall;
				baffleWallsBoard.verticalWalls[x, height - 1] = vwall;
			}
			OffsetPaths(IntVector2.Up);

			UpdateCellGraphicsPositions();
			CommitChange();
		}

		/// <summary>
		/// Rotates every column one cell down with wrap-around; the bottom row moves to row 0.
		/// </summary>
		public void ShiftDown()
		{
			for(int x = 0; x < width; x++) {
				Cell cell = cells[x, height - 1];
				Wall hwall = baffleWallsBoard.horizontalWalls[x, height - 1];
				Wall vwall = baffleWallsBoard.verticalWalls[x, height - 1];
				for(int y = height - 1; y > 0; y--) {
					cells[x, y] = cells[x, y - 1];
					OffsetCell(cells[x, y], IntVector2.Down);
					baffleWallsBoard.horizontalWalls[x, y] = baffleWallsBoard.horizontalWalls[x, y - 1];
					baffleWallsBoard.verticalWalls[x, y] = baffleWallsBoard.verticalWalls[x, y - 1];
				}
				cells[x, 0] = cell;
				OffsetCell(cell, new IntVector2(0, 1));
				baffleWallsBoard.horizontalWalls[x, 0] = hwall;
				baffleWallsBoard.verticalWalls[x, 0] = vwall;
			} OffsetPaths(IntVector2.Down);

			UpdateCellGraphicsPositions();
			CommitChange();
		}

		/// <summary>
		/// Changing the tool rebuilds the overlays it controls: cornerstone markers, spawner
		/// markers and the cornerstone-target overlay.
		/// </summary>
		public EditorTool CurrentTool
		{
			get => toolsState.currentTool;
			set {
				toolsState.currentTool = value;
				if(value == EditorTool.Cornerstone) {
					ShowCornerstoneTargets();
				} else {
					HideCornerstoneTargets();
				}
				UpdateSpawnersOverlay();
				ToggleCornerstoneTargetsOverlay(value == EditorTool.CornerstoneTarget);
			}
		}

		/// <summary>
		/// Rebuilds the "Spawners" overlay from scratch. The Spawner tool shows every spawner.
		/// Other tools, except FallDirection and Cornerstone, show only inverted cells, using a
		/// separate marker for non-spawners.
		/// </summary>
		private void UpdateSpawnersOverlay()
		{
			var showSpawners = CurrentTool == EditorTool.Spawner;
			var showTargetsButtons = !showSpawners && CurrentTool != EditorTool.FallDirection && CurrentTool != EditorTool.Cornerstone;

			var overlay = widgets.TryFindNode("Spawners");
			overlay?.UnlinkAndDispose();

			Frame container = null;
			for (int x = 0; x < width; ++x) {
				for (int y = 0; y < height; ++y) {
					var cell = cells[x, y];
					if (IsValidCell(x, y)) {
						Widget widget = null;
						if (IsSpawner(x, y))
						{
							if (showSpawners || (showTargetsButtons && cell.IsSpawnInversed))
							{
								widget = BoardAnimsFrame["CornerstoneSpawner"].Clone().AsWidget;
							}
						}
						else if (showTargetsButtons && cell.IsSpawnInversed)
						{
							widget = BoardAnimsFrame["CornerstoneSpawnerInv"].Clone().AsWidget;
						}

						if (widget != null)
						{
							widget.Position = CellCenter(x, y);
							// Markers are rotated 90 degrees less than the fall direction's angle,
							// as the target and cornerstone markers are.
							widget.Rotation = DirectionHelpers.ToAngleDeg(cell.FallDirection) - 90;
							widget.RunAnimation("Start");

							// The container is created only when at least one marker exists.
							if (container == null)
							{
								container = new Frame { Id = "Spawners", Width = widgets.Width, Height = widgets.Height, Layer = 61 };
								widgets.AddNode(container);
							}
							container.Nodes.Add(widget);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes any old "CsTarget" overlay and, when show is true, builds a new one with a
		/// marker on each cornerstone target.
		/// </summary>
		private void ToggleCornerstoneTargetsOverlay(bool show)
		{
			var overlay = widgets.TryFindNode("CsTarget");
			overlay?.UnlinkAndDispose();

			if (!show)
			{
				return;
			}

			var container = new Frame { Id = "CsTarget", Width = widgets.Width, Height = widgets.Height, Layer = 61 };
			widgets.AddNode(container);
			for (int x = 0; x < width; ++x) {
				for (int y = 0; y < height; ++y) {
					var cell = cells[x, y];
					if (IsValidCell(x, y) && IsCornerstoneTarget(x, y))
					{
						Widget widget = BoardAnimsFrame["CornerstoneTarget"].Clone().AsWidget;
						widget.Position = CellCenter(x, y);
						widget.Rotation = DirectionHelpers.ToAngleDeg(cell.FallDirection) - 90;
						widget.RunAnimation("Start");
						container.Nodes.Add(widget);
					}
				}
			}
		}

		/// <summary>
		/// Shows a marker on each cornerstone target or cornerstone spawner, and on every spawner
		/// when allowStonesSpawnEverywhere is set; old markers are removed first.
		/// </summary>
		private void ShowCornerstoneTargets() {
			HideCornerstoneTargets();
			cornerstoneTargets = new List<Widget>();
			for (int i = 0; i < width; i++) {
				for (int j = 0; j < height; j++) {
					if (IsValidCell(i, j) && (cells[i, j].cornerstoneTarget || cells[i, j].cornerstoneSpawner || (IsSpawner(i, j) && allowStonesSpawnEverywhere))) {
						Widget f = BoardAnimsFrame[cells[i, j].cornerstoneTarget ? "CornerstoneTarget" : "CornerstoneSpawner"].Clone() as Widget;
						f.Position = CellCenter(i, j);
						f.Rotation = DirectionHelpers.ToAngleDeg(cells[i, j].FallDirection) - 90;
						f.RunAnimation("Start");
						cornerstoneTargets.Add(f);
						widgets.AddNode(f);
						f.Layer = 61;
					}
				}
			}
		}

		private void HideCornerstoneTargets() {
			if (cornerstoneTargets != null) {
				foreach (Widget w in cornerstoneTargets) {
					w.Unlink();
				}
			}
			cornerstoneTargets = null;
		}

		/// <summary>
		/// Gives each connected group of cells sharing a waffle its own Waffle object.
		/// </summary>
		private void SplitWaffles()
		{
			FixWaffleIncostistency();
			foreach (Waffle waffle in GetAllWaffles()) {
				HashSet<IntVector2> remaining = new HashSet<IntVector2>(SpecificCellPositions(p => GetCell(p).waffle == waffle));
				do {
					// Takes one connected group from the cells still holding this waffle. When it
					// covers all of them the loop stops, and that last group keeps the original
					// object. Example: three separate groups get two new waffles plus the
					// original.
					List<IntVector2> connected = ConnectedCellsPositions(remaining.First(), p => GetCell(p).waffle == waffle).ToList();
					if (remaining.Count == connected.Count) {
						break;
					}
					Waffle newWaffle = new Waffle();
					foreach (IntVector2 cellPos in connected) {
						remaining.Remove(cellPos);
						GetCell(cellPos).waffle = newWaffle;
					}
				} while (remaining.Count > 0);
			}
		}

		/// <summary>
		/// Stale waffle references are removed before serializing, so that they cannot make two
		/// snapshots of the same board differ.
		/// </summary>
		public override string SaveToString()
		{
			FixWaffleIncostistency();
			return base.SaveToString();
		}

		private ITexture portalInTexture;

		private ITexture portalOutTexture;

		private ITexture dotTexture;

		private ITexture blockerBombTexture;

		private ITexture discrepantCellTexture;

		private ITexture fallDirectionTexture;

		private ITexture boxBlurredTexture;
		
		/// <summary>
		/// Start cell of a portal link being drawn; InvalidCell when none.
		/// </summary>
		private IntVector2 drawPortalCell = InvalidCell;

		/// <summary>
		/// Cell of a portal currently being dragged; it follows the cursor as the portal moves.
		/// </summary>
		private IntVector2 dragPortalCell = InvalidCell;

		/// <summary>
		/// Last grid vertex of the wall stroke, or InvalidCell at the start of a run.
		/// </summary>
		private IntVector2 drawWallVertex;

		/// <summary>
		/// Cell the fall-direction walk continues from; it is moved until it reaches the cursor.
		/// </summary>
		private IntVector2 lastDrawFallDirectionCell;

		/// <summary>
		/// Cells that LoadDiff found different; drawn with a red cross.
		/// </summary>
		List<IntVector2> cellsWithErrors = new List<IntVector2>();

		// One window alt-tab fix
		bool active;
		/// <summary>
		/// True until an item is selected for turn-limit editing. Clicks on an empty cell set it
		/// back to true.
		/// </summary>
		bool isFirstClick;

		/// <summary>
		/// Waffle group shared by every cell painted in the current stroke.
		/// </summary>
		Waffle drawWaffle;

		/// <summary>
		/// Cells of the path being dragged, and the walkers taken from the path being extended.
		/// ButtonRelease consumes both and clears them.
		/// </summary>
		List<IntVector2> drawPath;
		List<Walker> savedWalkers;

		/// <summary>
		/// Held by value; the lock properties and CurrentTool write into this field directly.
		/// </summary>
		public ToolsState toolsState;

		public bool BlockToolLocked {
			// Holding Alt inverts the stored lock while it is held: a stored true reads as false,
			// and a stored false as true.
			get => toolsState.blockToolLocked ^ Input.IsKeyPressed(Key.Alt);
			set => toolsState.blockToolLocked = value;
		}

		public bool StickerToolLocked {
			get => toolsState.stickerToolLocked ^ Input.IsKeyPressed(Key.Alt);
			set => toolsState.stickerToolLocked = value;
		}

		public bool GalantineToolLocked {
			get => toolsState.galantineToolLocked ^ Input.IsKeyPressed(Key.Alt);
			set => toolsState.galantineToolLocked = value;
		}

		public bool GalantineEggToolLocked {
			get => toolsState.galantineEggToolLocked ^ Input.IsKeyPressed(Key.Alt);
			set => toolsState.galantineEggToolLocked = value;
		}

		public bool TrashToolLocked {
			get => toolsState.trashToolLocked ^ Input.IsKeyPressed(Key.Alt);
			set => toolsState.trashToolLocked = value;
		}

		/// <summary>
		/// Frees the cell under a walker, but only if it is still marked as a walker cell.
		/// </summary>
		private void ClearCellFromWalker(Walker walker) {
			WalkerPath path = walker.Parent;
			if(path.Cells != null && walker.CurrentOffset >= 0 && walker.CurrentOffset < path.Cells.Count) {
				Cell cell = GetCellSafe(path.Cells[walker.CurrentOffset]);
				if(cell != null && cell.blocked == CellBlocker.Walker) {
					cell.blocked = CellBlocker.None;
				}
			}
		}

		/// <summary>
		/// Frees every walker's cell and empties the path's walker list.
		/// </summary>
		private void RemoveWalkers(WalkerPath path) {
			if(path.Walkers != null) {
				foreach(Walker walker in path.Walkers) {
					ClearCellFromWalker(walker);
				}
				path.Walkers.Clear();
			}
		}

		/// <summary>
		/// Resizes the board while keeping cells and walls in the overlap of the old and new sizes;
		/// new cells start empty.
		/// </summary>
		public void ChangeBoardSize(int newWidth, int newHeight, bool overwriteLongboardAreas = false) {
			int xmax = width;
			int ymax = height;
			Cell[,] tempCells = new Cell[width, height];
			for(int i = 0; i < width; i++) {
				for(int j = 0; j < height; j++) {
					tempCells[i, j] = cells[i, j];
				}
			}
			BaffleWallsBoard tempWalls = baffleWallsBoard;
			// The resize state has to be computed before UpdateBoardSize, since it compares the
			// new size with the current Width and Height.
			LongboardResizeState resizeState = GetLonboardResizeState(newWidth, newHeight);
			UpdateBoardSize(newWidth, newHeight);
			UpdateLongboardAreas(resizeState, overwriteLongboardAreas);
			for(int i = 0; i < width; i++) {
				for(int j = 0; j < height; j++) {
					if(i < xmax && j < ymax) {
						cells[i, j] = tempCells[i, j];
						baffleWallsBoard.horizontalWalls[i, j] = tempWalls.horizontalWalls[i, j];
						baffleWallsBoard.verticalWalls[i, j] = tempWalls.verticalWalls[i, j];
					}
				}
			}
			CommitChange();
		}

		/// <summary>
		/// Decides how longboard areas react to a resize. Sizes are first raised to at least 9 by
		/// 11, and anything larger counts as a longboard.
		/// </summary>
		public LongboardResizeState GetLonboardResizeState(int newWidth, int newHeight) {
			newWidth = Math.Max(newWidth, 9);
			newHeight = Math.Max(newHeight, 11);

			bool newIsLongboard = (newWidth > 9 || newHeight > 11);

			if(newWidth == Width && newHeight == Height) {
				return LongboardResizeState.AreasKept;
			} else if(IsLongboard != newIsLongboard) {
				return newIsLongboard ? LongboardResizeState.AreasCreated : LongboardResizeState.AreasDeleted;
			} else {
				// A ratio that changes which axis is longer recreates the areas, and equal sides
				// count as vertical.
				LongboardDirection newDirection = (newWidth > newHeight) ? LongboardDirection.Horizontal : LongboardDirection.Vertical;
				if(BoardDirection != newDirection) {
					return LongboardResizeState.AreasCreated;
				} else {
					int oldLength = Math.Max(Width, Height);
					int newLength = Math.Max(newWidth, newHeight);
					int singleBoardLength = newDirection == LongboardDirection.Horizontal ? 9 : 11;
					int oldCount = LongboardActiveAreas.Count;
					int rem;
					// Area count is the length divided by one board's length, rounded up. Example:
					// length 25 with 11 per area gives 2 remainder 3, so 3 areas.
					int newCount = Math.DivRem(newLength, singleBoardLength, out rem) + Math.Sign(rem);
					if(newCount == oldCount) {
						if(newLength > oldLength) {
							return LongboardResizeState.AreasGrowUndefined;
						} else if(Toolbox.Last(LongboardActiveAreas).Last >= newLength) {
							return LongboardResizeState.AreasShrinkUndefined;
						} else {
							return LongboardResizeState.AreasShrank;
						}
					} else if(newCount < oldCount) {
						return LongboardResizeState.AreasShrinkUndefined;
					} else {
						return LongboardResizeState.AreasGrowUndefined;
					}
				}
			}
		}

		/// <summary>
		/// AreasKept and AreasShrank leave the list as it is. Undefined cases either recreate all
		/// areas when overwriteAreas is set, or otherwise shrink or keep them.
		/// </summary>
		private void UpdateLongboardAreas(LongboardResizeState resizeState, bool overwriteAreas) {
			switch(resizeState) {
				case LongboardResizeState.AreasCreated:
					CreateLongboardAreas();
					break;
				case LongboardResizeState.AreasDeleted:
					LongboardActiveAreas.Clear();
					break;
				case LongboardResizeState.AreasShrinkUndefined:
					if(overwriteAreas) {
						CreateLongboardAreas();
					} else {
						ShrinkLongboardAreas();
					}
					break;
				case LongboardResizeState.AreasGrowUndefined:
					if(overwriteAreas) {
						CreateLongboardAreas();
					}
					break;
			}
		}

		/// <summary>
		/// Tiles the long axis with areas one board long, overlapping them evenly so that the last
		/// area ends on the board's last row or column.
		/// </summary>
		private void CreateLongboardAreas() {
			int maxAxisLength = Math.Max(width, height);
			int perArea = width > height ? 9 : 11;
			LongboardDirection direction = width > height ? LongboardDirection.Horizontal : LongboardDirection.Vertical;
			int baseGap = 0;
			int remGap = 0;
			int rem;
			int numAreas = Math.DivRem(maxAxisLength, perArea, out rem);
			if(rem > 0) {
				// The missing length is spread as overlap between areas. Example: length 25 with
				// 11 per area gives remainder 3 and overlap (11 - 3) / 2 = 4, so areas [0,10],
				// [7,17] and [14,24].
				baseGap = Math.DivRem(perArea - rem, numAreas, out remGap);
				++numAreas;
			}
			LongboardActiveAreas.Clear();
			int i = 0;
			int cur = 0;
			for(; i < numAreas; ++i) {
				int next = cur + perArea - 1;
				LongboardActiveAreas.Add(new LongboardActiveArea(direction, cur, next));
				cur = next + 1 - baseGap;
				// Leftover overlap from the division adds one extra cell of overlap to each of the
				// first areas until it is used up.
				if(remGap > 0) {
					cur--;
					remGap--;
				}
			}
		}

		/// <summary>
		/// Pulls back the last area when it reaches past the board. Example: [0,10], [7,17],
		/// [14,24] on length 20 moves the last one back by 5 to [9,19].
		/// </summary>
		private void ShrinkLongboardAreas() {
			int boardMaxLength = Math.Max(Width, Height) - 1;
			while(LongboardActiveAreas.Count >= 2) {
				int lastIndex = LongboardActiveAreas.Count - 1;
				LongboardActiveArea last = LongboardActiveAreas[lastIndex];
				if(last.Last <= boardMaxLength) {
					break;
				}
				int diff = last.Last - boardMaxLength;
				// The last area slides back only while it still starts after the previous area's
				// start; otherwise it is removed and the next one is checked. A single remaining
				// area is never removed.
				if(last.First - diff > LongboardActiveAreas[lastIndex - 1].First) {
					last.First -= diff;
					last.Last -= diff;
					return;
				} else {
					LongboardActiveAreas.RemoveAt(lastIndex);
				}
			}
		}

		/// <summary>
		/// Editor paths are drawn without clipping.
		/// </summary>
		protected override float CalcPathClipping(WalkerPath path) {
			return 0;
		}

		protected override Color4 GetTilesColor() {
			if(CurrentTool == EditorTool.HiddenObject) {
				return base.GetTilesColor().Transparentify(0.6f); // transparentify a little bit to edit objects behind walls
			}
			return base.GetTilesColor();
		}
	}
}
