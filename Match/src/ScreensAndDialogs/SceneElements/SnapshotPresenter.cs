/*
 * Renders a widget's children, and optionally the widget itself, into a texture. The presenter is
 * attached to a holder, collects render objects the first time GetRenderObject runs, then removes
 * itself. The nested RenderObject later draws them into the texture in widget-local space.
 */
using System.Collections.Generic;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	/// <summary>
	/// Renders a widget into a supplied render texture on the next frame.
	/// </summary>
	public class SnapshotPresenter : IPresenter
	{
		/// <summary>
		/// Pooled. OnRelease drops the collected objects and texture so a reused instance keeps
		/// nothing from the last capture.
		/// </summary>
		private class RenderObject : WidgetRenderObject
		{
			public readonly RenderObjectList Objects = new RenderObjectList();
			public ITexture RenderTexture;
			public Vector2 FrameSize;
			public IntRectangle Viewport;
			public bool Clear;

			protected override void OnRelease()
			{
				Objects.Clear();
				RenderTexture = null;
			}

			public override void Render()
			{
				// A zero or negative widget size renders nothing and leaves the render target
				// untouched.
				if (FrameSize.X <= 0 || FrameSize.Y <= 0) {
					return;
				}

				RenderTexture.SetAsRenderTarget();

				// Every state changed below is pushed first. The finally block then restores it,
				// and the render target, even if rendering throws.
				Renderer.PushState(
					RenderState.Viewport |
					RenderState.ScissorState |
					RenderState.View |
					RenderState.Projection |
					RenderState.World |
					RenderState.DepthState |
					RenderState.CullMode |
					RenderState.Transform2
				);
				try {
					Renderer.ScissorState = ScissorState.ScissorDisabled;
					Renderer.Viewport = new Viewport(Viewport);

					if (Clear) {
						Renderer.Clear(new Color4(0, 0, 0, 0));
					}

					Matrix44 m = Matrix44.Identity;
					Renderer.View = m;
					Renderer.World = m;
					Renderer.SetOrthogonalProjection(0, 0, FrameSize.X, FrameSize.Y);

					Renderer.DepthState = DepthState.DepthDisabled;
					Renderer.CullMode = CullMode.None;

					// The inverse of the widget's captured world transform maps its children into
					// widget-local coordinates. These match the orthographic projection from 0,0
					// to the widget size.
					Renderer.Transform2 = LocalToWorldTransform.CalcInversed();

					Objects.Render();
				} finally {
					RenderTexture.RestoreRenderTarget();
					Renderer.PopState();
				}
			}
		}

		private readonly Widget widget;
		private readonly Widget presenterHolder;
		private readonly RenderTexture texture;
		private readonly bool includeContainer;
		private IntRectangle viewport;
		private bool clear;
		public System.Action Start;
		public System.Action Complete;

		private bool IsZombie => widget == null;

		public bool IsComplete { get; private set; }

		/// <summary>
		/// The default viewport covers the whole texture, and the texture is cleared to transparent
		/// first.
		/// </summary>
		public SnapshotPresenter(Widget widget, RenderTexture texture, bool includeContainer = false)
			: this(widget, widget, texture, new IntRectangle(IntVector2.Zero, texture.ImageSize), true, includeContainer) {
		}

		public SnapshotPresenter(Widget widget, Widget presenterHolder, RenderTexture texture, IntRectangle viewport, bool clear, bool includeContainer) {
			this.widget = widget;
			this.texture = texture;
			this.includeContainer = includeContainer;
			this.viewport = viewport;
			this.presenterHolder = presenterHolder;
			this.clear = clear;
		}

		public Lime.RenderObject GetRenderObject(Node node) {
			RenderObject renderObject = null;

			if (!IsZombie) {
				// Start and Complete both fire while objects are being collected. This is before
				// RenderObject.Render draws anything into the texture.
				Start?.Invoke();

				RenderChain renderChain = new RenderChain();
				if (includeContainer) {
					widget.RenderChainBuilder?.AddToRenderChain(renderChain);
				}

				for (Node child = widget.FirstChild; child != null; child = child.NextSibling) {
					child.RenderChainBuilder?.AddToRenderChain(renderChain);
				}

				renderObject = RenderObjectPool<RenderObject>.Acquire();
				renderObject.CaptureRenderState(widget);
				renderObject.RenderTexture = texture;
				renderObject.FrameSize = widget.Size;
				renderObject.Viewport = viewport;
				renderObject.Clear = clear;
				renderChain.GetRenderObjects(renderObject.Objects);
				renderChain.Clear();

				IsComplete = true;
				Complete?.Invoke();
			}

			// Removing itself means the capture happens on a single frame. Later frames render the
			// holder normally.
			presenterHolder.CompoundPresenter.Remove(this);
			return renderObject;
		}

		public bool PartialHitTest(Node node, ref HitTestArgs args) {
			// Returns false, so the presenter never takes part in hit testing.
			return false;
		}

		public IPresenter Clone() {
			return new SnapshotPresenter(null, null);
		}
	}
}
