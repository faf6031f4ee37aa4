/*
 * Shows one tutorial step over the game, driven by a TutorialData: a text bubble, an optional
 * pointer or finger widget, and accent layers with highlight masks around board cells or custom
 * positions. The constructor builds everything once and registers per-frame Root.Updated handlers
 * that re-read the data's callbacks, so the highlights follow moving targets. Only one dialog is
 * tracked through the static Instance, and a dialog constructed while another is set closes itself
 * at once. Callers either wait on WaitForClickTask or listen to Closed. RectangularHighlightHelper
 * turns any widget's rectangle into a grid of cells that can feed the board-cell callbacks.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Yuzu;
using Lime;
using Match.Tutorial;

namespace Match
{
	public class TutorialDialog : Dialog
	{
		static string ScenePath = "Shell/TutorialDialog";
		/// <summary>
		/// The dialog currently shown. It is set at the end of a successful constructor and cleared
		/// by Close.
		/// </summary>
		public static TutorialDialog Instance;
		/// <summary>
		/// Sentinel passed as size or scale to the mask helpers, meaning the property is left as
		/// cloned from the template.
		/// </summary>
		static Vector2 DontChange = new Vector2(-666);
		Tutorial.TutorialData tutorialData;
		/// <summary>
		/// Holds the cached corner textures, the last cell mask and the tiles built from it, all
		/// reused by ApplyCellHighlight on every frame.
		/// </summary>
		CellHighlightData cellHighlightData = new CellHighlightData();
		public bool IsClosed { get; private set; }
		public Action Closed;
		bool isCharApproval;
		/// <summary>
		/// Set by BtnClose when AutoClose is off, and reset by WaitForClickTask after it resumes.
		/// </summary>
		private bool wasBtnCloseClicked;
        private bool modal = true;

        /// <summary>
        /// Maps each highlight kind that has its own widget to that widget's scene name. Kinds
        /// absent here, such as GentleFade, have no highlight widget, so GetHighlightWidget returns
        /// null for them.
        /// </summary>
        private Dictionary<Tutorial.Highlight, string> highlightWidgetNames = new Dictionary<Tutorial.Highlight, string>() {
			{ Highlight.Arrow, "Arrow" },
			{ Highlight.ArrowToBottom, "ArrowToBottom" },
			{ Highlight.ArrowToLeftTop, "ArrowToLeftTop" },
			{ Highlight.DoubleArrow, "DoubleArrow" },
			{ Highlight.RotationArrow, "RotationArrows" },
			{ Highlight.PinchOutArrow, "PinchOutArrow" },
			{ Highlight.PinchInArrow, "PinchInArrow" },
			{ Highlight.DoubleArrowHorizontal, "DoubleArrowHorizontal" },
			{ Highlight.FingerToBottom, "FingerToBottom" },
			{ Highlight.FingerToRight, "FingerToRight" },
			{ Highlight.FingerToTop, "FingerToTop" },
			{ Highlight.FingerToLeft, "FingerToLeft" },
			{ Highlight.FingerDoubleTap, "FingerDoubleTap" },
			{ Highlight.FingerSingleTap, "FingerSingleTap" },
		};
		/// <summary>
		/// Maps a board cell to a position in dialog space. CalcCellSize and all cell highlight
		/// geometry are derived from it.
		/// </summary>
		private Func<IntVector2, Vector2> boardCellPosFunc;

		/// <summary>
		/// Returning false here and below leaves background rendering and updating enabled while
		/// the tutorial shows.
		/// </summary>
		protected override bool DisableBackgroundRendering
		{
			get { return false; }
		} 

		protected override bool DisableBackgroundUpdating
		{
			get { return false; }
		}

        public static IEnumerable<(string, Node)> GetScenesForCaching()
        {
            return new[] {
                (ScenePath, (Node)new Dialog.DialogFrame())
            };
        }

		/// <summary>
		/// Widgets are configured before the Instance check, so a suppressed duplicate still sets
		/// up its bubble and visibility before EmergentlyClose. Updated handlers, buttons, popups
		/// and the orientation handler are wired only for the dialog that becomes Instance.
		/// </summary>
		public TutorialDialog(Tutorial.TutorialData td, Layer layer, Func<IntVector2, Vector2> boardCellPosFunc)
			: base(ScenePath, "Show", layer)
		{
			this.boardCellPosFunc = boardCellPosFunc;
			tutorialData = td;
			// Hiding the close button, or waiting on an unlock handler, makes the dialog non-modal
			// and releases the input scope restriction.
			if (td.HideCloseButton || td.UnlockHandler != null)
				DisableDialogMode();
			isCharApproval = Mathf.RandomBool();

			PrepareBubble();

			Widget highlightWidget = GetHighlightWidget(td.Highlight);

			// This is true when AccentCenter should show. That happens when Accent is Enabled, or
			// when Accent is Default with a mapped highlight widget and no board mask or custom
			// positions. For example, Default with Arrow and no masks gives true, while Default
			// with a board mask gives false.
			bool drawNoAccent =
				td.Accent == Accent.Enabled ||
				(td.Accent == Accent.Default && highlightWidget != null && td.BoardCellsMaskFunc == null && td.CustomHighlightPositionsFunc == null);

			// Only the widget for the requested highlight stays visible; every other mapped widget
			// is hidden.
			foreach (KeyValuePair<Highlight, string> hw in highlightWidgetNames)
				Root[hw.Value].Visible = td.Highlight == hw.Key;

			Root["GentleFade"].Visible = td.Highlight == Highlight.GentleFade;
			// Accent shows for either masking mode, for HeavyFade, or whenever AccentCenter shows.
			Root["Accent"].Visible = drawNoAccent || td.BoardCellsMaskFunc != null ||  td.CustomHighlightPositionsFunc != null || td.Accent == Accent.HeavyFade;
			Root["AccentCenter"].Visible = drawNoAccent;

			// CellOrigin serves only as a template. It stays hidden, and ApplyCellHighlight clones
			// it for each grid corner.
			cellHighlightData.Template = Root["CellOrigin"] as Image;
			cellHighlightData.Template.Visible = false;
			// A tutorial created while another is open is suppressed: it logs its text and closes
			// immediately without becoming Instance.
			if (Instance != null) {
				System.Console.WriteLine("Warning: Suppressed tutorial with text \"{0}\"", td.Text);
				EmergentlyClose();
				return;
			}
			Instance = this;

			// Moves the highlight widget and AccentCenter to the data's position every frame until
			// the dialog is closed.
			if (td.HighlightPositionFunc != null)
				Root.Updated += (delta) => {
					if (!IsClosed)
						UpdateHighlightPosition(highlightWidget, td.HighlightPositionFunc());
				};

			// The cell highlight is built once now, so it is visible on the first frame, and then
			// rebuilt or repositioned every frame.
			if (td.BoardCellsMaskFunc != null) {
				ApplyCellHighlight();
				Root.Updated += delta => ApplyCellHighlight();
			}

			if (td.CustomHighlightPositionsFunc != null) {
				// One clone of the named shape is made per position, scaled by
				// CalcCustomHighlightScale, with its size kept from the template.
				Widget customHighlightMask = Root[td.CustomHighlightShapeWidgetName];
				var cellMasks = PrepareHighlightMasks(customHighlightMask, td.CustomHighlightPositionsFunc(), DontChange, CalcCustomHighlightScale());
				var additiveMasks = new List<Widget>(cellMasks.Count);
				// Each mask gets an additive-blended twin pushed into the mask's grandparent. Both
				// lists are handed to the data for extra setup, then kept in step every frame.
				foreach (Widget w in cellMasks) {
					Node origin = w;
					Widget additive = origin.Clone() as Widget;
					additiveMasks.Add(additive);
					origin.Parent.Parent.Nodes.Push(additive);
					additive.Blending = Blending.Additive;
				}
				td.CustomHighlightSetupWidgets(cellMasks, additiveMasks);
				// ReHighlightMasks updates only as many pairs as the shorter list holds. Positions
				// beyond the masks created at startup are ignored, and surplus masks keep their
				// last position.
				Root.Updated += (delta) => {
					var highlights = td.CustomHighlightPositionsFunc();
					ReHighlightMasks(cellMasks, highlights, DontChange, CalcCustomHighlightScale());
					ReHighlightMasks(additiveMasks, highlights, DontChange, CalcCustomHighlightScale());
				};
			}

			// BtnClose either closes or only flags a click, depending on AutoClose; BtnX always
			// closes.
			Root["BtnClose"].Clicked = OnBtnClosedClick;
			Root["BtnX"].Clicked = Close;
			// The Button mode, which hides BtnClose, runs when there is no board mask and the Got
			// It button is not hidden, or when ShowGotItButton forces it. Otherwise the Text mode
			// runs and BtnClose keeps its current visibility.
			if ((td.BoardCellsMaskFunc == null && !td.HideGotItButton) || td.ShowGotItButton) {
				Root["BubbleMode"].RunAnimation("Button");
				Root["BtnClose"].Visible = false;
			} else {
				Root["BubbleMode"].RunAnimation("Text");
			}

			// Every descendant button with the id BtnSkip is wired to Skip and shown.
			if (td.Skippable) {
                (from b in Root.Descendants.OfType<Button>()
                 where b.Id == "BtnSkip"
                 select b).ToList().ForEach((b) => {
                     b.Clicked = Skip;
                     b.Visible = true;
                 });
			}
			var hosts = (from w in Root.Descendants.OfType<Widget>()
						  where w.Id == "Host"
						  select w).ToList();
			// Host widgets turn transparent when HideHost is set; otherwise each one tries to
			// start its Idle animation.
			if (tutorialData.HideHost) {
				hosts.ForEach(w => w.Color = Color4.Transparent);
			} else {
				hosts.ForEach(w => w.TryRunAnimation("Idle"));
			}

			// Moves the bubble and the active highlight widget onto the given layer together.
			if (td.BubbleLayer != null) {
				int bubbleLayer = (int) td.BubbleLayer;
				((Widget) Root["Bubble"]).Layer = bubbleLayer;
				foreach (KeyValuePair<Highlight, string> hw in highlightWidgetNames) {
					if (td.Highlight == hw.Key)
						Root[hw.Value].Layer = bubbleLayer;
				}
			}

			// Show the popups above the front-most parent of the highlight widget
			List<Widget> popupWidgets = new List<Widget>();
			if (td.PopupWidget != null)
				popupWidgets.Add(td.PopupWidget);
			if (td.PopupWidgets != null)
				popupWidgets.AddRange(td.PopupWidgets);
			// Each popup is set to layer 21, or to 32 when the dialog is not on ScreenTutorial,
			// and the highlight widget goes one above (22 or 33). The popup's original layer is
			// restored on Hidden.
			if (popupWidgets.Count > 0) {
				foreach (var popupWidget in popupWidgets) {
					Widget w = popupWidget;
					int savedLayer = w.Layer;
					w.Layer = layer == Layer.ScreenTutorial ? 21 : 32;
					if (highlightWidget != null) {
						highlightWidget.Layer = layer == Layer.ScreenTutorial ? 22 : 33;
					};
					Hidden += () => w.Layer = savedLayer;
				}
			}

            // Bubble placement depends on the screen size, so it is computed now and again on
            // every orientation change; Close unsubscribes.
            The.Application.OrientationChanged += OnDeviceRotated;
            OnDeviceRotated();
        }

		/// <summary>
		/// Outlines an arbitrary set of board cells by placing one corner tile at each grid vertex
		/// that touches the set. Each tile's texture is chosen from a 4-bit mask of which of the
		/// four cells around that vertex are in the set. Tiles are rebuilt only when the cell list
		/// changes, but their positions and sizes are refreshed on every call.
		/// </summary>
		void ApplyCellHighlight()
		{
			var d = cellHighlightData;
			// Load highlight corner textures.
			if (d.Textures == null)
			{
				// Index 0 is never loaded. Each other index maps to a path whose four digits are
				// its bits 1, 2, 4 and 8 in that order, so m = 5 loads ".../1010".
				d.Textures = new SerializableTexture[16];
				for (int m = 1; m < 16; m++)
				{
					int ml = m & 1;
					int mr = (m >> 1) & 1;
					int mb = (m >> 2) & 1;
					int mt = (m >> 3) & 1;
					string path = "Shell/Board/TutorialHighlight/" + ml.ToString() + mr.ToString() + mb.ToString() + mt.ToString();
					d.Textures[m] = new SerializableTexture(path);
				}
			}

			// SequenceEqual is order-sensitive, so the same cells returned in a different order
			// also trigger a rebuild.
			if (d.Cells == null || !d.Cells.SequenceEqual(tutorialData.BoardCellsMaskFunc()))
			{
				d.Cells = tutorialData.BoardCellsMaskFunc().ToList();

				// Old tiles are unlinked from the scene before the list is cleared, so no stale
				// corners remain.
				foreach (var t in d.Widgets)
					t.Item1.Unlink();
				d.Widgets.Clear();

				if (d.Cells.Count > 0)
				{
					// Vertex (i, j) lies between cells (i-1, j-1) and (i, j), so vertices are
					// visited from min to max+1 on both axes.
					IntVector2 min = new IntVector2(int.MaxValue);
					IntVector2 max = new IntVector2(int.MinValue);
					foreach (IntVector2 p in d.Cells)
					{
						min.X = Math.Min(min.X, p.X);
						min.Y = Math.Min(min.Y, p.Y);
						max.X = Math.Max(max.X, p.X);
						max.Y = Math.Max(max.Y, p.Y);
					}

					for (int i = min.X; i <= max.X + 1; i++)
					{
						for (int j = min.Y; j <= max.Y + 1; j++)
						{
							int tr = d.Cells.Contains(new IntVector2(i, j)) ? 1 : 0;
							int bl = d.Cells.Contains(new IntVector2(i - 1, j)) ? 1 : 0;
							int br = d.Cells.Contains(new IntVector2(i - 1, j - 1)) ? 1 : 0;
							int tl = d.Cells.Contains(new IntVector2(i, j - 1)) ? 1 : 0;
							// For a single cell (3, 4), four tiles are made. Vertex (3,4) gets idx
							// 1 (tr), vertex (4,4) gets idx 2 (bl), vertex (4,5) gets idx 4 (br)
							// and vertex (3,5) gets idx 8 (tl). Vertices with no neighbouring
							// cells get idx 0 and no tile.
							int idx = tr | (bl << 1) | (br << 2) | (tl << 3);
							if (idx != 0)
							{
								var newItem = d.Template.Clone<Image>();
								newItem.Texture = d.Textures[idx];
								newItem.PushToNode(d.Template.Parent);
								newItem.Visible = true;
								d.Widgets.Add(Tuple.Create<Widget, IntVector2>(newItem, new IntVector2(i, j)));
							}
						}
					}
				}
			}

			Vector2 sz = CalcCellSize();
			foreach (var t in d.Widgets)
			{
				// Each tile sits midway between the positions of cells (i, j) and (i-1, j-1) and
				// takes the size of one cell before any teleport adjustment.
				Vector2 pos = (boardCellPosFunc(t.Item2) + boardCellPosFunc(t.Item2 - IntVector2.One)) / 2f;
				Vector2 size = sz;
				AdjustCellForTeleport(t.Item2, ref pos, ref size);
				t.Item1.Position = pos;
				t.Item1.Size = size;
			}
		}

		/// <summary>
		/// Resumes after BtnClose is clicked with AutoClose off, then clears the flag so the next
		/// call waits for a fresh click. With AutoClose on the flag is never set, and the task
		/// keeps waiting.
		/// </summary>
		public IEnumerator<object> WaitForClickTask()
		{
			yield return Task.WaitWhile(() => !wasBtnCloseClicked);
			wasBtnCloseClicked = false;
		}

		Widget GetHighlightWidget(Tutorial.Highlight highlightType)
		{
			string widgetName;
			if (!highlightWidgetNames.TryGetValue(highlightType, out widgetName))
				return null;
			return Root[widgetName];
		}

		/// <summary>
		/// Without a position function the size is 85 by 85. Otherwise it is the offset from cell
		/// (0,0) to cell (1,1), so 90-unit spacing gives (90, 90).
		/// </summary>
		Vector2 CalcCellSize()
		{
			Vector2 sz = Vector2.One * 85f;
			if (boardCellPosFunc != null)
				sz = boardCellPosFunc(IntVector2.One) - boardCellPosFunc(IntVector2.Zero);
			return sz;
		}

		/// <summary>
		/// Returns a uniform scale from the data's callback, or 1 when there is no callback.
		/// </summary>
		Vector2 CalcCustomHighlightScale()
		{
			if (tutorialData.CustomHighlightPositionsScaleFunc != null) {
				return new Vector2(tutorialData.CustomHighlightPositionsScaleFunc());
			}
			return Vector2.One;
		}

		void PrepareBubble()
		{
			var bubble = Root["Bubble"];
			bubble.Visible = tutorialData.Text != null;
			IText text = (IText)bubble["Text"];
			text.Text = tutorialData.Text;
			text.OverflowMode = TextOverflowMode.Minify;
		}

		/// <summary>
		/// Places the bubble beside the area the tutorial points at and keeps it on screen. The
		/// target box comes from the board mask cells, or from a square a quarter of AccentCenter's
		/// size around the highlight position. With neither, the bubble stays at the screen centre.
		/// A bubble pushed past the top edge is shrunk rather than moved off screen.
		/// </summary>
		void BubblePositioning()
		{
			Widget bubble = (Widget) Root["Bubble"];

			Vector2 CalcPositionAroundBox(Rectangle aabb)
			{
				// The default mode is Automatic:
				bool isAbove = aabb.Top > Root.Height - aabb.Bottom;
				if (tutorialData.Position == TutorialData.PositionMode.Bottom)
					isAbove = false;
				else if (tutorialData.Position == TutorialData.PositionMode.Top)
					isAbove = true;
				// The bubble centre sits half its height beyond the box edge, so its edge touches
				// the box.
				float tipY = isAbove ? aabb.Top - bubble.Height * 0.5f : aabb.Bottom + bubble.Height * 0.5f;
				// Resulting positions
				bool useCentralHorizontalPosition =
					tutorialData.Position == TutorialData.PositionMode.TopCenter ||
					tutorialData.Position == TutorialData.PositionMode.BottomCenter;
				Vector2 position = new Vector2(useCentralHorizontalPosition ? Root.Width / 2 : aabb.Center.X, tipY);
				// The bubble goes beside the box on the wider side, but only if it fits there;
				// otherwise the vertical placement above is kept.
				if (tutorialData.Position == TutorialData.PositionMode.AutomaticPreferHorizontal) {
					bool isLeft = aabb.Left > Root.Width - aabb.Right;
					if (isLeft && aabb.Left > bubble.Width) {
						position = new Vector2(aabb.Left - bubble.Width / 2, aabb.Center.Y);
					} else if (!isLeft && Root.Width - aabb.Right > bubble.Width) {
						position = new Vector2(aabb.Right + bubble.Width / 2, aabb.Center.Y);
					}
				}
				return position;
			}

			Vector2 tooltipTip = Root.Size * (Vector2.Half);
			float bubbleScale = 1;
			if (tutorialData.BoardCellsMaskFunc != null && !tutorialData.DontUseBoardCellsMaskFuncForBubblePositioning) {
				var aabb = new Rectangle(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
				var cellHalfSize = CalcCellSize() * Vector2.Half * 1.2f;
				foreach (var cell in tutorialData.BoardCellsMaskFunc()) {
					var p = boardCellPosFunc(cell);
					// Each cell adds four points, each 1.2 half-cells left, up, right or down from
					// its position, which leaves a margin around the cells.
					var rect = aabb.IncludingPoint(p + Vector2.Left * cellHalfSize);
					rect = rect.IncludingPoint(p + Vector2.Up * cellHalfSize);
					rect = rect.IncludingPoint(p + Vector2.Right * cellHalfSize);
					aabb = rect.IncludingPoint(p + Vector2.Down * cellHalfSize);
				}
				tooltipTip = CalcPositionAroundBox(aabb);
			} else if (tutorialData.HighlightPositionFunc != null && !tutorialData.DontUseHighlightPositionFuncForBubblePositioning) {
				var p = tutorialData.HighlightPositionFunc();
				var accentCenter = Root["AccentCenter"].CalcAABBInSpaceOf(Root);
				var squareSize = accentCenter.Size * 0.25f;
				var aabb = new Rectangle(p - squareSize / 2, p + squareSize / 2);
				tooltipTip = CalcPositionAroundBox(aabb);
			}
			if (tutorialData.BubbleWidgetOffsetFunc != null) {
				tooltipTip += tutorialData.BubbleWidgetOffsetFunc(bubble);
			}

			// Clamping on screen
			var hooligan1 = tooltipTip.X - bubble.Width * 0.5f;
			var hooligan2 = tooltipTip.X + bubble.Width * 0.5f;
			// The bubble shifts by its overhang. With a Root width of 1000 and a bubble width of
			// 300, a tip at x=900 ends at 1050, so it moves left by 50 to 850.
			if (hooligan1 < 0)
				tooltipTip.X -= hooligan1;
			else if (hooligan2 > Root.Width)
				tooltipTip.X -= hooligan2 - Root.Width;

			// Near the top, the bubble keeps its bottom edge and scales down to fit under a
			// 10-unit margin, never below 40% of its height. With height 200 at y=50, the bottom
			// edge is at 150, the scale is (150-10)/200 = 0.7, and the centre moves to (150+10)/2
			// = 80.
			if (tooltipTip.Y < bubble.Height * 0.5f + 10) {
				float hooligan = tooltipTip.Y + bubble.Height * 0.5f;
				hooligan = Mathf.Max(hooligan, 10 + bubble.Height * 0.4f);
				bubbleScale = (hooligan - 10) / (float)bubble.Height;
				tooltipTip.Y = (hooligan + 10) / 2;
			}

			bubble.Position = tooltipTip;
			bubble.Scale = Vector2.One * bubbleScale;
		}

		/// <summary>
		/// Runs at construction and on every orientation change, and shows the bubble only when
		/// there is text.
		/// </summary>
		void OnDeviceRotated()
		{
			if (tutorialData.Text != null) {
				Root["Bubble"].Visible = true;
				BubblePositioning();
			} else Root["Bubble"].Visible = false;

		}

		bool IsTextVerticallyFitsGroup(Widget groupRoot)
		{
			return (groupRoot["Text"] as IText).MeasureText().Height <= groupRoot["Text"].Height;
		}

		/// <summary>
		/// The highlight widget takes the offset from HighlightWidgetOffsetFunc, while AccentCenter
		/// stays at the raw position.
		/// </summary>
		void UpdateHighlightPosition(Widget highlightWidget, Vector2 position)
		{
			if (highlightWidget != null) {
				Vector2 p = position;
				if (tutorialData.HighlightWidgetOffsetFunc != null) {
					p += tutorialData.HighlightWidgetOffsetFunc(highlightWidget);
				}
				highlightWidget.Position = p;

				// A portrait-specific angle wins in portrait, then the general preferred angle.
				// Failing both, the arrow turns to -90 within 200 units of the top or right edge,
				// or to 90 if it is also within 200 of the left edge; elsewhere it stays at 0.
				if (tutorialData.Highlight == Highlight.Arrow) {
					float angle = 0f;
					if (The.Application.IsPortraitOrientation && tutorialData.PreferedHightlightAnglePortrait != null) {
						angle = tutorialData.PreferedHightlightAnglePortrait.Value;
					} else if (tutorialData.PreferedHightlightAngle != null) {
						angle = tutorialData.PreferedHightlightAngle.Value;
					} else if (position.Y - 200 < 0f || position.X + 200f >= The.World.Width) { // Point arrow towards screen center
						angle = -90f;
						if (position.X - 200f < 0f) {
							angle = 90f;
						}
					}
					highlightWidget.Rotation = angle;
				}
				if (tutorialData.Highlight == Highlight.FingerSingleTap) {
					// Within 80 units of the right edge, the finger is mirrored by making its X
					// scale negative while keeping its magnitude.
					bool flipX = (p.X > Root.Width - 80);
					highlightWidget.Scale = highlightWidget.Scale.Abs() * new Vector2(flipX ? -1 : 1, 1);
				}
			}
			Widget accentCenter = Root["AccentCenter"];
			accentCenter.Position = position;
			// With no AccentScaleFunc, AccentCenter is reset to unit scale on every frame.
			accentCenter.Scale = tutorialData.AccentScaleFunc?.Invoke() ?? Vector2.One;
		}

		/// <summary>
		/// Hides BtnClose and releases the root's input scope restriction.
		/// </summary>
		void DisableDialogMode()
		{
			modal = false;
			Root["BtnClose"].Visible = false;
			Root.Input.DerestrictScope();
		}

		/// <summary>
		/// Closes a suppressed duplicate without calling Close. It hides every widget named after a
		/// Highlight value, runs the unlock handler and hides at once. Instance stays pointing at
		/// the dialog already open.
		/// </summary>
		void EmergentlyClose()
		{
            foreach (Highlight i in Enum.GetValues(typeof(Highlight))) {
				var w = (Root as Node).TryFind<Widget>(i.ToString());
				if (w != null) w.Visible = false;
			}
			tutorialData.UnlockHandler?.SafeInvoke();
			IsClosed = true;
			Hide(null, null);
		}

		void Skip()
		{
            foreach (Highlight i in Enum.GetValues(typeof(Highlight))) {
				var w = (Root as Node).TryFind<Widget>(i.ToString());
				if (w != null) w.Visible = false;
			}
			tutorialData.UnlockHandler?.SafeInvoke();
            Close();
        }

		/// <summary>
		/// Clones the template once per position into the template's parent, applying size and
		/// scale unless they equal DontChange. The template itself is left unchanged.
		/// </summary>
		static List<Widget> PrepareHighlightMasks(Widget origin, List<Vector2> positions, Vector2 size, Vector2 scale)
		{
			var result = new List<Widget>();
			foreach (var pos in positions) {
				Widget w = origin.Clone<Widget>();
				if (size != DontChange)
					w.Size = size;
				if (scale != DontChange)
					w.Scale = scale;
				w.Position = pos;
				w.Visible = true;
				w.PushToNode(origin.Parent);
				result.Add(w);
			}
			return result;
		}

		public static void ReHighlightMasks(List<Widget> masks, List<Vector2> highlights, Vector2 size, Vector2 scale)
		{
			for (int j = Math.Min(masks.Count, highlights.Count), i = 0; i < j; i++) {
				masks[i].Position = highlights[i];
				if (size != DontChange)
					masks[i].Size = size;
				if (scale != DontChange)
					masks[i].Scale = scale;
			}
		}

		/// <summary>
		/// Stretches a corner tile next to teleports. If cell (x, y-1) or (x-1, y-1) is a teleport
		/// target, the tile grows to 1.5 times its height and shifts by a quarter of the original
		/// height. Otherwise, if cell (x, y) or (x-1, y) is a teleport source, it grows to 1.4
		/// times and shifts the other way by a fifth. Invalid cells are ignored.
		/// </summary>
		void AdjustCellForTeleport(IntVector2 coord, ref Vector2 pos, ref Vector2 sz)
		{
			var board = tutorialData.Board;
			if (board != null)
			{
				if (
					(board.IsValidCell(coord + new IntVector2(0, -1)) && board.GetCell(coord + new IntVector2(0, -1)).teleportTarget != LogicBoard.InvalidCell) ||
					(board.IsValidCell(coord + new IntVector2(-1, -1)) && board.GetCell(coord + new IntVector2(-1, -1)).teleportTarget != LogicBoard.InvalidCell)
				)
				{
					pos.Y += sz.Y * 0.25f;
					sz.Y *= 1.5f;
				}
				else if (
					(board.IsValidCell(coord + new IntVector2(0, 0)) && board.GetCell(coord + new IntVector2(0, 0)).teleportSource != LogicBoard.InvalidCell) ||
					(board.IsValidCell(coord + new IntVector2(-1, 0)) && board.GetCell(coord + new IntVector2(-1, 0)).teleportSource != LogicBoard.InvalidCell)
				)
				{
					pos.Y -= sz.Y * 0.2f;
					sz.Y *= 1.4f;
				}
			}
		}

		/// <summary>
		/// Unsubscribes from orientation changes, runs the unlock handler and clears Instance so
		/// the next tutorial can show. It then marks the dialog closed and raises Closed before the
		/// base close runs.
		/// </summary>
		public override void Close()
		{
			The.Application.OrientationChanged -= OnDeviceRotated;
			tutorialData.UnlockHandler?.SafeInvoke();

			Instance = null;
			IsClosed = true;
			Closed.SafeInvoke();
			base.Close();
		}

		void OnBtnClosedClick()
		{
			if (tutorialData.AutoClose) {
				Close();
			} else wasBtnCloseClicked = true;
		}

		/// <summary>
		/// Each Widgets entry pairs a corner tile with its grid vertex, which is used to reposition
		/// the tile.
		/// </summary>
		class CellHighlightData
		{
			public Image Template;
			public SerializableTexture[] Textures;
			public List<IntVector2> Cells;
			public List<Tuple<Widget, IntVector2>> Widgets = new List<Tuple<Widget, IntVector2>>();
		}
    }

	/// <summary>
	/// Splits a widget's rectangle, in dialog space, into a grid of roughly 100-unit cells with at
	/// least 2 per axis, so the board-cell callbacks can highlight a plain rectangle. For example,
	/// a 330 by 120 area gives 3 by 2 cells of 110 by 60.
	/// </summary>
	public class RectangularHighlightHelper
	{
		Vector2 leftTop;
		Vector2 cellSize;
		List<IntVector2> cells;
		const float CellSize = 100;

		public RectangularHighlightHelper(Frame dialogRoot, Widget highlightArea)
		{
			Rectangle rect = highlightArea.CalcAABBInSpaceOf(dialogRoot);
			IntVector2 rectCells;
			rectCells.X = (rect.Width / CellSize).Round().Max(2);
			rectCells.Y = (rect.Height / CellSize).Round().Max(2);
			leftTop = rect.A;
			cellSize = rect.Size / (Vector2)rectCells;
			cells = new List<IntVector2>(rectCells.X * rectCells.Y);
			for (int j = 0; j < rectCells.Y; j++) {
				for (int i = 0; i < rectCells.X; i++) {
					cells.Add(new IntVector2(i, j));
				}
			}
		}

		/// <summary>
		/// Returns the centre of a grid cell; in the example above, cell (1, 0) lies at leftTop +
		/// (165, 30).
		/// </summary>
		public Vector2 BoardCellPosFunc(IntVector2 pos)
		{
			return leftTop + ((Vector2)pos + Vector2.Half) * cellSize;
		}

		/// <summary>
		/// Returns the same list instance on every call, holding every cell of the grid.
		/// </summary>
		public ICollection<IntVector2> BoardCellsMaskFunc()
		{
			return cells;
		}
	}
}
