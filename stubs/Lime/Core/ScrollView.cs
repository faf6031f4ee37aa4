// Stand-in for the Lime engine: scroll and list views (content laid out along the scroll axis).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lime
{
	/// <summary>
	/// Imitates Lime's scroll and list views: ScrollView pushes a content frame first under the
	/// given frame and scrolls by moving it along one axis. ListView stacks its items end to end
	/// inside it and stretches the content to at least the frame's length. There is no drag or
	/// inertia, processChildrenFirst is unused, and ScrollTo ignores instantly and jumps at once,
	/// where Lime scrolls there over time.
	/// </summary>
	public class ScrollView
	{
		public class ScrollViewContentWidget : Frame
		{
			public bool ReverseOrderRendering { get; set; }
		}

		public Frame Frame { get; }
		public ScrollViewContentWidget Content { get; }
		public ScrollDirection ScrollDirection { get; }
		public bool CanScroll { get; set; } = true;
		public bool RejectOrtogonalSwipes { get; set; }

		public ScrollView(Node frame, ScrollDirection scrollDirection = ScrollDirection.Vertical, bool processChildrenFirst = false)
		{
			Frame = (Frame)frame;
			ScrollDirection = scrollDirection == ScrollDirection.Horizontal ? ScrollDirection.Horizontal : ScrollDirection.Vertical;
			Content = new ScrollViewContentWidget { Id = "ScrollContent", Pivot = Vector2.Zero };
			Content.Size = Frame.Size;
			Frame.PushNode(Content);
		}

		private bool Horizontal => ScrollDirection == ScrollDirection.Horizontal;

		public float ProjectToScrollAxis(Vector2 v) => Horizontal ? v.X : v.Y;

		public void SetProjectedPosition(Widget w, float value)
		{
			w.Position = Horizontal ? new Vector2(value, w.Position.Y) : new Vector2(w.Position.X, value);
		}

		public void SetProjectedSize(Widget w, float value)
		{
			w.Size = Horizontal ? new Vector2(value, w.Size.Y) : new Vector2(w.Size.X, value);
		}

		public float MinScrollPosition => 0;
		public float MaxScrollPosition => Math.Max(0, ProjectToScrollAxis(Content.Size) - ProjectToScrollAxis(Frame.Size));

		public float ScrollPosition
		{
			get => -ProjectToScrollAxis(Content.Position);
			set => SetProjectedPosition(Content, -Mathf.Clamp(value, MinScrollPosition, Math.Max(MinScrollPosition, MaxScrollPosition)));
		}

		public void ScrollTo(float position, bool instantly = false)
		{
			ScrollPosition = position;
		}

		public bool IsItemOnscreen(Widget item)
		{
			var a = ProjectToScrollAxis(item.CalcPositionInSpaceOf(Frame) - item.Pivot * item.Size);
			var b = a + ProjectToScrollAxis(item.Size);
			return b > 0 && a < ProjectToScrollAxis(Frame.Size);
		}
	}

	public class ListView : ScrollView
	{
		private readonly List<Widget> items = new List<Widget>();

		public Widget Slider { get; }
		public IReadOnlyList<Widget> Items => items;

		public ListView(Frame frame, ScrollDirection scrollDirection = ScrollDirection.Vertical, bool processChildrenFirst = false, bool verticalCentering = true)
			: base(frame, scrollDirection, processChildrenFirst)
		{
		}

		public ListView(Frame frame, Widget slider, ScrollDirection scrollDirection = ScrollDirection.Vertical, bool processChildrenFirst = false)
			: base(frame, scrollDirection, processChildrenFirst)
		{
			Slider = slider;
		}

		public void Add(Widget item)
		{
			items.Add(item);
			item.Unlink();
			Content.AddNode(item);
			Arrange();
		}

		public void AddRange(IEnumerable<Widget> list)
		{
			foreach (var w in list.ToList()) {
				Add(w);
			}
		}

		public void Insert(int index, Widget item)
		{
			items.Insert(index, item);
			item.Unlink();
			Content.AddNode(item);
			Arrange();
		}

		public void Remove(Widget item)
		{
			items.Remove(item);
			item.Unlink();
			Arrange();
		}

		public void Clear()
		{
			foreach (var w in items) {
				w.Unlink();
			}
			items.Clear();
			Arrange();
			ScrollPosition = 0;
		}

		/// <summary>
		/// Puts a clone of the template (found in <paramref name="root"/>) first in the list.
		/// </summary>
		public void AddHeaderByTemplate(Widget root, string templateId)
		{
			var template = root.TryFind<Widget>(templateId);
			if (template == null) {
				return;
			}
			var header = template.Clone<Widget>();
			header.Visible = true;
			Insert(0, header);
		}

		private void Arrange()
		{
			float offset = 0;
			foreach (var w in items) {
				SetProjectedPosition(w, offset + ProjectToScrollAxis(w.Pivot * w.Size));
				offset += ProjectToScrollAxis(w.Size);
			}
			SetProjectedSize(Content, Math.Max(offset, ProjectToScrollAxis(Frame.Size)));
		}
	}

	public static class WidgetExtensions
	{
		public static Node CloneInplace(Node node) => node.CloneInplace();

		public static void InsertAfter(Node node, Node target) => node.InsertAfter(target);

		/// <summary>
		/// Moves the node in front of its siblings (first in its parent's list).
		/// </summary>
		public static void MoveToForeground(Node node)
		{
			var parent = node.Parent;
			if (parent == null) {
				return;
			}
			node.Unlink();
			parent.Nodes.Push(node);
		}
	}
}
