// Stand-in for the Lime engine: widgets (state, transforms, hit tests, taps and clicks).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lime
{
	[Flags]
	public enum Anchors
	{
		None = 0,
		Left = 1,
		Right = 2,
		Top = 4,
		Bottom = 8,
		CenterH = 16,
		CenterV = 32,
		LeftRight = Left | Right,
		TopBottom = Top | Bottom,
		LeftRightTopBottom = Left | Right | Top | Bottom,
		Center = CenterH | CenterV,
	}

	public enum HitTestMethod
	{
		BoundingRect,
		Contents,
		Skip,
		Transparent = Skip,
		Disabled = Skip,
		Visible = BoundingRect,
	}

	public enum ClipMethod
	{
		None,
		ScissorTest,
		StencilTest,
		NoRender,
	}

	public enum ScrollDirection
	{
		Horizontal,
		Vertical,
		Up,
		Down,
	}

	public enum DragDirection
	{
		Any,
		Horizontal,
		Vertical,
	}

	public enum LayoutDirection
	{
		LeftToRight,
		TopToBottom,
	}

	public class Widget : Node
	{
		private Vector2 position;
		private Vector2 size = new Vector2(100, 100);
		private Vector2 pivot;
		private Vector2 scale = Vector2.One;
		private float rotation;
		private Color4 color = Color4.White;
		private bool visible = true;
		private WidgetInput input;
		private GestureList gestures;
		internal bool tapPending;
		internal long clickedFrame = -1;

		public static bool EnableViewCulling = true;
		public static Widget Focused { get; set; }

		public Action Clicked;
		public event Action<Vector2> SizeChanged;

		public Widget()
		{
			Presenter = DefaultPresenter.Instance;
		}

		public Vector2 Position
		{
			get => position;
			set => position = value;
		}

		public float X { get => position.X; set => position.X = value; }
		public float Y { get => position.Y; set => position.Y = value; }

		public Vector2 Size
		{
			get => size;
			set {
				if (size == value) {
					return;
				}
				var old = size;
				size = value;
				OnSizeChanged(old);
			}
		}

		public float Width { get => size.X; set => Size = new Vector2(value, size.Y); }
		public float Height { get => size.Y; set => Size = new Vector2(size.X, value); }

		public Vector2 Pivot { get => pivot; set => pivot = value; }
		public Vector2 Scale { get => scale; set => scale = value; }
		public float Rotation { get => rotation; set => rotation = value; }
		public Color4 Color { get => color; set => color = value; }

		public float Opacity
		{
			get => color.A / 255f;
			set => color.A = (byte)Math.Round(Mathf.Clamp(value, 0, 1) * 255);
		}

		public bool Visible { get => visible; set => visible = value; }
		public bool Enabled { get; set; } = true;
		public Anchors Anchors { get; set; }
		public Blending Blending { get; set; }
		public ShaderId Shader { get; set; }
		public HitTestMethod HitTestMethod { get; set; }
		public Rectangle BoundingRect { get; set; }
		public Vector2 MinSize { get; set; }
		public Vector2 MaxSize { get; set; } = Vector2.PositiveInfinity;
		public Vector2 MinMaxSize { set { MinSize = value; MaxSize = value; } }
		public float MinWidth { get => MinSize.X; set => MinSize = new Vector2(value, MinSize.Y); }
		public float MinHeight { get => MinSize.Y; set => MinSize = new Vector2(MinSize.X, value); }
		public float MaxWidth { get => MaxSize.X; set => MaxSize = new Vector2(value, MaxSize.Y); }
		public float MaxHeight { get => MaxSize.Y; set => MaxSize = new Vector2(MaxSize.X, value); }
		public float MinMaxWidth { set { MinWidth = value; MaxWidth = value; } }
		public float MinMaxHeight { set { MinHeight = value; MaxHeight = value; } }
		public Thickness Padding { get; set; }
		private ILayout layout;
		public ILayout Layout
		{
			get => layout ??= new Layout { Owner = this };
			set {
				layout = value;
				if (value != null) {
					value.Owner = this;
				}
			}
		}
		public LayoutCell LayoutCell { get; set; }
		public LayoutManager LayoutManager => new LayoutManager(this);
		public virtual ITexture Texture { get; set; }
		public virtual string Text { get; set; }

		public new Widget RunAnimation(string markerId, string animationId = null) => (Widget)base.RunAnimation(markerId, animationId);
		public new Widget RunAnimationAndDie(string markerId, string animationId = null) => (Widget)base.RunAnimationAndDie(markerId, animationId);
		public new Widget Clone() => (Widget)base.Clone();
		public new Widget CloneInplace() => (Widget)base.CloneInplace();

		public Vector2 Center => Size / 2;
		public Vector2 LocalPosition => Position;
		public Vector2 GlobalPosition => CalcPositionInSpaceOf(null);
		public Vector2 GlobalCenter => CalcCenterInSpaceOf(null);
		public Vector2 ContentSize => Size - Padding;

		/// <summary>
		/// Takes the children of <paramref name="other"/> in place of its own.
		/// </summary>
		public void ReplaceContent(Widget other)
		{
			foreach (var n in Nodes.ToArray()) {
				n.UnlinkAndDispose();
			}
			foreach (var n in other.Nodes.ToArray()) {
				n.Unlink();
				Nodes.Add(n);
			}
		}

		/// <summary>
		/// Shows the child widget with the id and hides the other child widgets.
		/// </summary>
		public void ShowOnly(string id)
		{
			foreach (var w in Nodes.OfType<Widget>()) {
				w.Visible = w.Id == id;
			}
		}

		public void FitToContainer()
		{
			if (ParentWidget == null) {
				return;
			}
			Position = ParentWidget.Size * Pivot;
			Size = ParentWidget.Size;
		}

		public void SafeEnabled(string id, bool enabled)
		{
			var w = TryFind<Widget>(id);
			if (w != null) {
				w.Enabled = enabled;
			}
		}

		public void SafeClicked(string id, Action clicked)
		{
			var w = TryFind<Widget>(id);
			if (w != null) {
				w.Clicked = clicked;
			}
		}

		public bool GloballyVisible
		{
			get {
				if (!visible || color.A == 0) {
					return false;
				}
				var p = Parent;
				while (p != null && !(p is Widget)) {
					p = p.Parent;
				}
				return p == null || ((Widget)p).GloballyVisible;
			}
		}

		public bool GloballyEnabled => Enabled && (ParentWidget == null || ParentWidget.GloballyEnabled);

		public Color4 GlobalColor => ParentWidget == null ? color : color * ParentWidget.GlobalColor;

		public Blending GlobalBlending
		{
			get {
				if (Blending != Blending.Inherited) {
					return Blending;
				}
				return ParentWidget?.GlobalBlending ?? Blending.Alpha;
			}
		}

		public ShaderId GlobalShader
		{
			get {
				if (Shader != ShaderId.Inherited) {
					return Shader;
				}
				return ParentWidget?.GlobalShader ?? ShaderId.Diffuse;
			}
		}

		public WidgetInput Input => input ?? (input = new WidgetInput(this));
		public GestureList Gestures => gestures ?? (gestures = new GestureList(this));

		protected virtual void OnSizeChanged(Vector2 oldSize)
		{
			var d = size - oldSize;
			foreach (var n in Nodes) {
				if (n is Widget w) {
					w.ApplyAnchors(d);
				}
			}
			Layout?.OnSizeChanged(this, d);
			SizeChanged?.Invoke(d);
		}

		private void ApplyAnchors(Vector2 parentDelta)
		{
			if (Anchors == Anchors.None) {
				return;
			}
			var p = position;
			var s = size;
			if ((Anchors & Anchors.LeftRight) == Anchors.LeftRight) {
				s.X += parentDelta.X;
				p.X += parentDelta.X * pivot.X;
			} else if ((Anchors & Anchors.Right) != 0) {
				p.X += parentDelta.X;
			} else if ((Anchors & Anchors.CenterH) != 0) {
				p.X += parentDelta.X / 2;
			}
			if ((Anchors & Anchors.TopBottom) == Anchors.TopBottom) {
				s.Y += parentDelta.Y;
				p.Y += parentDelta.Y * pivot.Y;
			} else if ((Anchors & Anchors.Bottom) != 0) {
				p.Y += parentDelta.Y;
			} else if ((Anchors & Anchors.CenterV) != 0) {
				p.Y += parentDelta.Y / 2;
			}
			position = p;
			Size = s;
		}

		public void ExpandToContainerWithAnchors()
		{
			if (ParentWidget == null) {
				return;
			}
			Anchors = Anchors.LeftRightTopBottom;
			Position = Vector2.Zero;
			Pivot = Vector2.Zero;
			Size = ParentWidget.Size;
		}

		public void CenterOnParent()
		{
			if (ParentWidget != null) {
				Position = ParentWidget.Size * 0.5f - (Vector2.Half - Pivot) * Size;
			}
		}

		#region Transforms

		public Matrix32 CalcLocalToParentTransform()
		{
			return Matrix32.Transformation(pivot * size, scale, rotation * Mathf.DegToRad, position);
		}

		public Matrix32 LocalToWorldTransform
		{
			get {
				var m = CalcLocalToParentTransform();
				var p = ParentWidget;
				return p == null ? m : m * p.LocalToWorldTransform;
			}
		}

		public Matrix32 CalcTransitionToSpaceOf(Widget container)
		{
			var m = LocalToWorldTransform;
			return container == null ? m : m * container.LocalToWorldTransform.CalcInversed();
		}

		public Vector2 CalcPositionInSpaceOf(Widget container)
		{
			return CalcTransitionToSpaceOf(container).TransformVector(pivot * size);
		}

		public Vector2 CalcCenterInSpaceOf(Widget container)
		{
			return CalcTransitionToSpaceOf(container).TransformVector(size / 2);
		}

		public Rectangle CalcAABBInSpaceOf(Widget container)
		{
			return new Rectangle(Vector2.Zero, size).Transform(CalcTransitionToSpaceOf(container));
		}

		public Rectangle CalcAABBInWindowSpace() => CalcAABBInSpaceOf(null);

		public Rectangle CalcAABBInViewportSpace() => CalcAABBInSpaceOf(null);

		public Rectangle CalcGlobalBoundingRect(Rectangle rect)
		{
			return rect.Transform(LocalToWorldTransform);
		}

		public Rectangle CalcGlobalBoundingRect() => CalcGlobalBoundingRect(new Rectangle(Vector2.Zero, size));

		public void ExpandParentBoundingRect()
		{
			if (ParentWidget == null) {
				return;
			}
			var r = BoundingRect.Transform(CalcLocalToParentTransform());
			ParentWidget.BoundingRect = ParentWidget.BoundingRect == Rectangle.Empty ? r : Rectangle.Bounds(ParentWidget.BoundingRect, r);
		}

		public bool ClipRegionTest(Rectangle clipRegion)
		{
			var r = CalcAABBInWindowSpace();
			return r.BX >= clipRegion.AX && r.BY >= clipRegion.AY && r.AX <= clipRegion.BX && r.AY <= clipRegion.BY;
		}

		#endregion

		#region Hit tests

		public bool LocalHitTest(Vector2 localPoint)
		{
			return localPoint.X >= 0 && localPoint.Y >= 0 && localPoint.X < size.X && localPoint.Y < size.Y;
		}

		/// <summary>
		/// Hit test of this widget's tree at args.Point (window space): the topmost hit-test target
		/// there goes to args.Node.
		/// </summary>
		public bool LocalHitTest(ref HitTestArgs args)
		{
			var chain = new RenderChain();
			AddToRenderChain(chain);
			return chain.HitTest(ref args);
		}

		public bool BoundingRectHitTest(Vector2 point)
		{
			return LocalHitTest(LocalToWorldTransform.CalcInversed().TransformVector(point));
		}

		protected internal override bool PartialHitTest(ref HitTestArgs args)
		{
			if (!HitTestTarget || !GloballyVisible || HitTestMethod == HitTestMethod.Skip) {
				return false;
			}
			if (BoundingRectHitTest(args.Point)) {
				args.Node = this;
				return true;
			}
			return false;
		}

		public bool IsMouseOver() => GloballyVisible && BoundingRectHitTest(Window.Current?.Input.MousePosition ?? Vector2.Zero);
		public bool IsMouseOverThisOrDescendant() => IsMouseOver() || Descendants.OfType<Widget>().Any(w => w.IsMouseOver());
		public bool IsMouseInWidgetSpace() => IsMouseOver();

		#endregion

		#region Taps

		/// <summary>
		/// A finger taps this widget's centre (see <see cref="WindowInput.Tap"/>): as it lifts, the click
		/// gestures are recognized, Clicked runs and WasClicked() holds for that frame (only if the widget
		/// is visible and enabled then).
		/// </summary>
		public void Tap()
		{
			tapPending = true;
			Window.Current?.Input.Tap(LocalToWorldTransform.TransformVector(size / 2), this);
		}

		internal void ProcessTap(long frame)
		{
			if (!tapPending) {
				return;
			}
			tapPending = false;
			if (!GloballyVisible || !GloballyEnabled || IsDisposed || !WidgetInput.IsInScope(this) || this is Button b && !b.EnableMask.All) {
				return;
			}
			clickedFrame = frame;
			gestures?.Recognize(frame);
			Clicked?.Invoke();
		}

		public bool WasClicked() => clickedFrame >= 0 && clickedFrame == Application.FrameIndex;

		/// <summary>
		/// A finger drags this widget by the delta from its centre (see <see cref="WindowInput.Drag"/>):
		/// the drag gesture of the widget or of the nearest widget above it follows, if the widget can
		/// take input now.
		/// </summary>
		public void Drag(Vector2 delta)
		{
			if (!GloballyVisible || !GloballyEnabled || !WidgetInput.IsInScope(this)) {
				return;
			}
			var gesture = Ancestors.Prepend(this).OfType<Widget>().SelectMany(w => w.gestures ?? Enumerable.Empty<Gesture>()).OfType<DragGesture>().FirstOrDefault();
			var from = LocalToWorldTransform.TransformVector(size / 2);
			Window.Current?.Input.Drag(from, from + delta, gesture);
		}

		public void SetFocus() => Focused = this;
		public void RevokeFocus()
		{
			if (Focused == this) {
				Focused = null;
			}
		}

		public bool IsFocused() => Focused == this;

		#endregion

		public override void AddToRenderChain(RenderChain chain)
		{
			if (!GloballyVisible) {
				return;
			}
			AddSelfAndChildrenToRenderChain(chain, Layer);
		}

		protected override Node CloneInternal()
		{
			var clone = (Widget)base.CloneInternal();
			clone.input = null;
			clone.gestures = null;
			clone.tapPending = false;
			clone.clickedFrame = -1;
			clone.layout = layout is Layout l ? l.CloneFor(clone) : null;
			if (gestures != null) {
				foreach (var g in gestures) {
					if (g is ClickGesture) {
						clone.Gestures.Add(g.CloneFor());
					}
				}
			}
			return clone;
		}
	}

	public interface ILayout
	{
		Widget Owner { get; set; }
		bool ArrangementValid { get; }
		bool ConstraintsValid { get; }
		List<Rectangle> DebugRectangles { get; }
		void ArrangeChildren();
		void MeasureSizeConstraints();
		void InvalidateArrangement();
		void InvalidateConstraintsAndArrangement();
		void OnSizeChanged(Widget widget, Vector2 sizeDelta);
	}

	public class LayoutCell
	{
		public static readonly LayoutCell Default = new LayoutCell();
		public Vector2 Alignment;
		public int ColumnSpan = 1;
		public int RowSpan = 1;
		public Vector2 Stretch = Vector2.One;
		public bool Ignore;

		public LayoutCell()
		{
		}

		public LayoutCell(Vector2 alignment)
		{
			Alignment = alignment;
		}
	}

	public class Layout : ILayout
	{
		public Widget Owner { get; set; }
		public bool ArrangementValid { get; protected set; }
		public bool ConstraintsValid { get; protected set; }
		public List<Rectangle> DebugRectangles { get; } = new List<Rectangle>();

		public virtual void ArrangeChildren()
		{
			ArrangementValid = true;
		}

		public virtual void MeasureSizeConstraints()
		{
			ConstraintsValid = true;
		}

		public void InvalidateArrangement() => ArrangementValid = false;

		public void InvalidateConstraintsAndArrangement()
		{
			ConstraintsValid = false;
			ArrangementValid = false;
		}

		public virtual void OnSizeChanged(Widget widget, Vector2 sizeDelta)
		{
			InvalidateArrangement();
		}

		internal Layout CloneFor(Widget owner)
		{
			var clone = (Layout)MemberwiseClone();
			clone.Owner = owner;
			return clone;
		}

		protected List<Widget> GetChildren() => Owner?.Nodes.OfType<Widget>().Where(w => w.Visible && !(w.LayoutCell?.Ignore ?? false)).ToList() ?? new List<Widget>();

		public static void LayoutWidgetWithinCell(Widget widget, Vector2 position, Vector2 size, Vector2 alignment, List<Rectangle> debugRectangles = null)
		{
			var s = Vector2.Min(Vector2.Max(size, widget.MinSize), widget.MaxSize);
			widget.Position = position + (size - s) * alignment + widget.Pivot * s;
			widget.Size = s;
			debugRectangles?.Add(new Rectangle(position, position + size));
		}
	}

	public class LinearLayout : Layout
	{
		public float Spacing;
		public LayoutDirection Direction;

		public LinearLayout()
		{
		}

		public LinearLayout(LayoutDirection direction)
		{
			Direction = direction;
		}

		/// <summary>
		/// Lime's linear layout measures its children and shares the owner's free length among them
		/// by their size constraints and Stretch. This stub does neither: each child keeps its own
		/// length along the direction, children are stacked from the owner's left-top padding with
		/// Spacing between them, and only the cross axis is filled between the paddings.
		/// </summary>
		public override void ArrangeChildren()
		{
			var children = GetChildren();
			var p = Owner.Padding.LeftTop;
			foreach (var w in children) {
				var cell = w.LayoutCell ?? LayoutCell.Default;
				if (Direction == LayoutDirection.TopToBottom) {
					var s = new Vector2(Owner.Width - Owner.Padding.Left - Owner.Padding.Right, w.Height);
					LayoutWidgetWithinCell(w, p, s, cell.Alignment, DebugRectangles);
					p.Y += w.Height + Spacing;
				} else {
					var s = new Vector2(w.Width, Owner.Height - Owner.Padding.Top - Owner.Padding.Bottom);
					LayoutWidgetWithinCell(w, p, s, cell.Alignment, DebugRectangles);
					p.X += w.Width + Spacing;
				}
			}
			ArrangementValid = true;
		}
	}

	public class HBoxLayout : LinearLayout
	{
		public HBoxLayout() : base(LayoutDirection.LeftToRight) { }
	}

	public class VBoxLayout : LinearLayout
	{
		public VBoxLayout() : base(LayoutDirection.TopToBottom) { }
	}

	/// <summary>
	/// Brings the layouts of a widget and its descendants up to date: constraints first, then
	/// arrangement, parents before children.
	/// </summary>
	public class LayoutManager
	{
		private readonly Widget root;

		public LayoutManager(Widget root)
		{
			this.root = root;
		}

		public void Layout()
		{
			var widgets = new List<Widget> { root };
			widgets.AddRange(root.Descendants.OfType<Widget>());
			foreach (var w in widgets) {
				if (!w.Layout.ConstraintsValid) {
					w.Layout.MeasureSizeConstraints();
				}
			}
			foreach (var w in widgets) {
				if (!w.Layout.ArrangementValid) {
					w.Layout.ArrangeChildren();
				}
			}
		}
	}

	public class Frame : Widget
	{
		public ClipMethod ClipChildren { get; set; }
		public Widget ClipByWidget { get; set; }
		public RenderTarget RenderTarget { get; set; }

		public Button Button(string id) => Find<Lime.Button>(id);

		/// <summary>
		/// Nothing is drawn here: the snapshot is a blank bitmap of the asked size.
		/// </summary>
		public IEnumerator<object> GetSnapshot(int width, int height, Widget world, Action<Image> onSnapshot)
		{
			yield return null;
			onSnapshot?.Invoke(new Image { Size = new Vector2(width, height) });
		}

		public Frame()
		{
		}

		/// <summary>
		/// Lime's Frame(path) loads the scene file at that path; this stub calls LoadBlankScene
		/// instead.
		/// </summary>
		public Frame(string path)
		{
			LoadBlankScene(path);
		}

		public static Frame CreateSubframe(string path)
		{
			var f = new Frame(path);
			var sub = f.Nodes.Count > 0 ? f.Nodes[0] as Frame : null;
			if (sub == null) {
				return f;
			}
			sub.Unlink();
			return sub;
		}
	}

	public enum RenderTarget
	{
		None,
		A,
		B,
		C,
		D,
	}

	// Scenes are blank here, so a widget that a lookup adds (a blank Button, see Node.CreateBlank)
	// must answer to every cast the game makes of it: Frame, Image, the texts and Button are one line.
	public class Image : Frame, IImageCombinerArg
	{
		private bool skipRender;

		public override ITexture Texture { get; set; }
		public Vector2 UV0 { get; set; }
		public Vector2 UV1 { get; set; } = Vector2.One;
		public IMaterial CustomMaterial { get; set; }

		public Image()
		{
			HitTestMethod = HitTestMethod.Contents;
		}

		public Image(ITexture texture) : this()
		{
			Texture = texture;
			if (texture != null) {
				Size = (Vector2)texture.ImageSize;
			}
		}

		public Image(string texturePath) : this(new SerializableTexture(texturePath))
		{
		}

		public Matrix32 UVTransform => new Matrix32(new Vector2(UV1.X - UV0.X, 0), new Vector2(0, UV1.Y - UV0.Y), UV0);

		public ITexture GetTexture() => Texture;

		public void SkipRender() => skipRender = true;

		public override void AddToRenderChain(RenderChain chain)
		{
			if (skipRender) {
				skipRender = false;
				return;
			}
			base.AddToRenderChain(chain);
		}

		/// <summary>
		/// Nothing is drawn here: the bitmap is blank, of the image's size.
		/// </summary>
		public void GetBitmap(Widget world, Action<Bitmap> callback)
		{
			var w = Math.Max(1, (int)Width);
			var h = Math.Max(1, (int)Height);
			callback?.Invoke(new Bitmap(new Color4[w * h], w, h));
		}
	}

	public class Button : RichText
	{
		private string text = string.Empty;

		public BitSet32 EnableMask = BitSet32.Full;

		public Button()
		{
			HitTestTarget = true;
		}

		public override string Text
		{
			get => text;
			set {
				text = value;
				foreach (var t in Descendants.OfType<IText>()) {
					if (t is SimpleText st && st.Id == "TextPresenter") {
						st.Text = value;
					}
				}
			}
		}
	}

	/// <summary>
	/// A slider: a drag along it moves the value by the dragged share of its width.
	/// </summary>
	public class Slider : Widget
	{
		private float value;

		public Slider()
		{
			AddDragGesture();
		}

		private void AddDragGesture()
		{
			var drag = new DragGesture(0, DragDirection.Horizontal);
			var last = Vector2.Zero;
			drag.Began += () => last = drag.MousePosition;
			drag.Changed += () => {
				Value += (drag.MousePosition.X - last.X) / Width * (RangeMax - RangeMin);
				last = drag.MousePosition;
			};
			Gestures.Add(drag);
		}

		protected override Node CloneInternal()
		{
			var clone = (Slider)base.CloneInternal();
			clone.AddDragGesture();
			return clone;
		}

		public float RangeMin { get; set; }
		public float RangeMax { get; set; } = 100;
		public float Step { get; set; }
		public event Action Changed;

		public float Value
		{
			get => value;
			set {
				var v = Mathf.Clamp(value, RangeMin, RangeMax);
				if (this.value != v) {
					this.value = v;
					Changed?.Invoke();
				}
			}
		}
	}

	public class Spline : Widget
	{
		public bool Closed { get; set; }

		private List<SplinePoint> Points => Nodes.OfType<SplinePoint>().ToList();

		private static Vector2 CalcSegmentPoint(SplinePoint p1, SplinePoint p2, Vector2 size, float t)
		{
			var a = p1.Position * size;
			var b = p2.Position * size;
			var d = (b - a).Length;
			var m1 = Vector2.CosSin(p1.TangentAngle * Mathf.DegToRad) * p1.TangentWeight * d;
			var m2 = Vector2.CosSin(p2.TangentAngle * Mathf.DegToRad) * p2.TangentWeight * d;
			if (p1.Straight) {
				m1 = b - a;
			}
			if (p2.Straight) {
				m2 = b - a;
			}
			return Mathf.HermiteSpline(t, a, m1, b, m2);
		}

		private IEnumerable<(SplinePoint, SplinePoint)> Segments()
		{
			var points = Points;
			for (var i = 0; i < points.Count - 1; i++) {
				yield return (points[i], points[i + 1]);
			}
			if (Closed && points.Count > 1) {
				yield return (points[points.Count - 1], points[0]);
			}
		}

		private const int Subdivision = 16;

		public float CalcPolylineLength()
		{
			float length = 0;
			foreach (var (p1, p2) in Segments()) {
				var prev = CalcSegmentPoint(p1, p2, Size, 0);
				for (var i = 1; i <= Subdivision; i++) {
					var cur = CalcSegmentPoint(p1, p2, Size, i / (float)Subdivision);
					length += (cur - prev).Length;
					prev = cur;
				}
			}
			return length;
		}

		public float CalcLength() => CalcPolylineLength();

		public Vector2 CalcPoint(float polylineLength)
		{
			var points = Points;
			if (points.Count == 0) {
				return Vector2.Zero;
			}
			if (points.Count == 1) {
				return points[0].Position * Size;
			}
			float length = 0;
			Vector2 last = Vector2.Zero;
			foreach (var (p1, p2) in Segments()) {
				var prev = CalcSegmentPoint(p1, p2, Size, 0);
				for (var i = 1; i <= Subdivision; i++) {
					var cur = CalcSegmentPoint(p1, p2, Size, i / (float)Subdivision);
					var l = (cur - prev).Length;
					if (length + l >= polylineLength && l > 0) {
						return Vector2.Lerp((polylineLength - length) / l, prev, cur);
					}
					length += l;
					prev = cur;
					last = cur;
				}
			}
			return polylineLength <= 0 ? points[0].Position * Size : last;
		}

		public Vector2 CalcDerivative(float polylineLength)
		{
			const float eps = 0.5f;
			return CalcPoint(polylineLength + eps) - CalcPoint(polylineLength - eps);
		}

		public List<Vector2> CalcPoints(float step)
		{
			var result = new List<Vector2>();
			var length = CalcPolylineLength();
			if (step <= 0) {
				step = 1;
			}
			for (float l = 0; l < length; l += step) {
				result.Add(CalcPoint(l));
			}
			result.Add(CalcPoint(length));
			return result;
		}

		public float CalcSplineLengthToNearestPoint(Vector2 point)
		{
			var length = CalcPolylineLength();
			float best = 0;
			var bestDist = float.MaxValue;
			for (float l = 0; l <= length; l += 1) {
				var d = (CalcPoint(l) - point).SqrLength;
				if (d < bestDist) {
					bestDist = d;
					best = l;
				}
			}
			return best;
		}
	}

	public class SplinePoint : Widget
	{
		public float TangentAngle { get; set; }
		public float TangentWeight { get; set; } = 1;
		public bool Straight { get; set; }

		public SplinePoint()
		{
			Size = Vector2.Zero;
		}

		public Vector2 TransformedPosition => Position * (ParentWidget?.Size ?? Vector2.One);

		public new Vector2 CalcPositionInSpaceOf(Widget container)
		{
			var p = ParentWidget;
			if (p == null) {
				return Position;
			}
			return p.CalcTransitionToSpaceOf(container).TransformVector(Position * p.Size);
		}
	}

	public class PointObject : Widget
	{
	}

	public class Particle
	{
		public Vector2 Position;
		public float Age;
		public float Lifetime;
	}

	/// <summary>
	/// Emits no particles here (drawing is not done), so the list stays empty.
	/// </summary>
	public class ParticleEmitter : Widget
	{
		public static bool GloballyEnabled = true;

		public readonly List<Particle> particles = new List<Particle>();

		public void DeleteAllParticles()
		{
			particles.Clear();
		}
	}

	public class ParticleModifier : Node
	{
	}

	public class Movie : Widget
	{
	}

	public class DistortionMesh : Widget
	{
	}

	public class NineGrid : Widget
	{
		public override ITexture Texture { get; set; }
		public float LeftOffset { get; set; }
		public float RightOffset { get; set; }
		public float TopOffset { get; set; }
		public float BottomOffset { get; set; }
	}

	public class Bone : Node
	{
	}

	public class LinearGradientAnimator : Node
	{
	}

	public class SplineGear : Node
	{
		public string WidgetId { get; set; }
		public string SplineId { get; set; }
		public float SplineOffset { get; set; }
	}

	public class WindowWidget : Frame
	{
		public IWindow Window { get; private set; }

		public WindowWidget(IWindow window)
		{
			Window = window;
			Size = window.ClientSize;
			WidgetContext.Current = new WidgetContext(this);
		}

		/// <summary>
		/// PrepareToRender and RenderAll have empty bodies in this stub, so nothing is prepared or
		/// drawn. In Lime these update the window's widget tree for rendering and render it.
		/// </summary>
		public virtual void PrepareToRender()
		{
		}

		public virtual void RenderAll()
		{
		}

		protected virtual void Render(RenderObjectList renderObjects)
		{
			renderObjects.Render();
		}

		public WindowRect GetViewport()
		{
			var scale = Window.PixelScale;
			return new WindowRect { X = 0, Y = 0, Width = (int)(Window.ClientSize.X * scale), Height = (int)(Window.ClientSize.Y * scale) };
		}
	}

	public class WidgetContext
	{
		public static WidgetContext Current { get; set; }
		public static readonly HashSet<Key> NodeCaptureKeys = new HashSet<Key> { Key.Mouse0, Key.Mouse1, Key.Mouse2, Key.Touch0, Key.Touch1, Key.Touch2, Key.Touch3 };

		public Widget Root { get; private set; }
		public Node NodeUnderMouse { get; set; }
		public Node NodeCapturedByMouse { get; set; }

		public WidgetContext(Widget root)
		{
			Root = root;
		}
	}
}
