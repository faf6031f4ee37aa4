// Stand-in for the Lime engine: presenters (turn a node into render objects and answer hit tests).
using System;
using System.Collections.Generic;

namespace Lime
{
	public interface IPresenter
	{
		RenderObject GetRenderObject(Node node);
		bool PartialHitTest(Node node, ref HitTestArgs args);
		IPresenter Clone();
	}

	public class DefaultPresenter : IPresenter
	{
		public static readonly DefaultPresenter Instance = new DefaultPresenter();

		public RenderObject GetRenderObject(Node node)
		{
			return node?.GetRenderObject();
		}

		public bool PartialHitTest(Node node, ref HitTestArgs args)
		{
			return node != null && node.PartialHitTest(ref args);
		}

		public IPresenter Clone()
		{
			return this;
		}
	}

	public class CompoundPresenter : List<IPresenter>, IPresenter
	{
		public CompoundPresenter()
		{
		}

		public CompoundPresenter(IPresenter presenter)
		{
			if (presenter != null) {
				Add(presenter);
			}
		}

		public void Push(IPresenter presenter)
		{
			Add(presenter);
		}

		public RenderObject GetRenderObject(Node node)
		{
			if (Count == 1) {
				return this[0].GetRenderObject(node);
			}
			var ro = RenderObjectPool<CompoundRenderObject>.Acquire();
			for (var i = Count - 1; i >= 0; i--) {
				var child = this[i].GetRenderObject(node);
				if (child != null) {
					ro.Objects.Add(child);
				}
			}
			return ro;
		}

		public bool PartialHitTest(Node node, ref HitTestArgs args)
		{
			for (var i = 0; i < Count; i++) {
				if (this[i].PartialHitTest(node, ref args)) {
					return true;
				}
			}
			return false;
		}

		public IPresenter Clone()
		{
			var clone = new CompoundPresenter();
			foreach (var p in this) {
				clone.Add(p.Clone());
			}
			return clone;
		}

		private class CompoundRenderObject : RenderObject
		{
			public readonly RenderObjectList Objects = new RenderObjectList();

			public override void Render()
			{
				Objects.Render();
			}

			protected override void OnRelease()
			{
				Objects.Clear();
			}
		}
	}

	public class CustomPresenter : IPresenter
	{
		public RenderObject GetRenderObject(Node node)
		{
			var ro = RenderObjectPool<CustomPresenterRenderObject>.Acquire();
			ro.Presenter = this;
			ro.Node = node;
			return ro;
		}

		public virtual void Render(Node node)
		{
			var ro = DefaultPresenter.Instance.GetRenderObject(node);
			if (ro != null) {
				ro.Render();
				ro.Release();
			}
		}

		public virtual bool PartialHitTest(Node node, ref HitTestArgs args)
		{
			return DefaultPresenter.Instance.PartialHitTest(node, ref args);
		}

		public virtual IPresenter Clone()
		{
			return (IPresenter)MemberwiseClone();
		}

		private class CustomPresenterRenderObject : RenderObject
		{
			public CustomPresenter Presenter;
			public Node Node;

			public override void Render()
			{
				Presenter.Render(Node);
			}

			protected override void OnRelease()
			{
				Presenter = null;
				Node = null;
			}
		}
	}

	public class CustomPresenter<T> : CustomPresenter where T : Node
	{
		public override void Render(Node node)
		{
			if (node is T typed) {
				InternalRender(typed);
			}
		}

		protected virtual void InternalRender(T node)
		{
		}
	}

	public class DelegatePresenter<T> : CustomPresenter<T> where T : Node
	{
		private readonly Action<T> render;

		public DelegatePresenter(Action<T> render)
		{
			this.render = render;
		}

		protected override void InternalRender(T node)
		{
			render?.Invoke(node);
		}
	}

	public class WidgetFlatFillPresenter : CustomPresenter
	{
		public Color4 Color { get; set; }

		public WidgetFlatFillPresenter(Color4 color)
		{
			Color = color;
		}

		public override void Render(Node node)
		{
			if (node is Widget widget) {
				Renderer.Transform1 = widget.LocalToWorldTransform;
				Renderer.Blending = widget.GlobalBlending;
				Renderer.Shader = widget.GlobalShader;
				Renderer.DrawRect(Vector2.Zero, widget.Size, Color * widget.GlobalColor);
			}
		}

		public override bool PartialHitTest(Node node, ref HitTestArgs args)
		{
			return false;
		}
	}
}
