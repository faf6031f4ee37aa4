// Stand-in for the Lime engine: renderer wrappers (immediate: forwards to Renderer; deferred: records and replays).
using System;
using System.Collections.Generic;

namespace Lime
{
	public abstract class RendererWrapper
	{
		private static RendererWrapper current;
		private static readonly RendererWrapper immediate = new ImmediateRendererWrapper();

		public static RendererWrapper Current
		{
			get => current ?? immediate;
			set => current = value;
		}

		public abstract Matrix32 Transform1 { get; set; }
		public abstract Matrix32 Transform2 { get; set; }
		public abstract Blending Blending { get; set; }
		public abstract ShaderId Shader { get; set; }
		public abstract StencilState StencilState { get; set; }
		public abstract Viewport Viewport { get; set; }
		public abstract ColorWriteMask ColorWriteEnabled { get; set; }

		public abstract void BeginFrame();
		public abstract void EndFrame();
		public abstract void PushState(RenderState mask);
		public abstract void PopState();
		public abstract void MultiplyTransform1(Matrix32 transform);
		public abstract void SetOrthogonalProjection(float left, float top, float right, float bottom);
		public abstract void Clear(ClearOptions options, Color4 color);
		public abstract void DrawSprite(ITexture texture1, ITexture texture2, IMaterial material, Color4 color, Vector2 position, Vector2 size, Vector2 uv0t1, Vector2 uv1t1, Vector2 uv0t2, Vector2 uv1t2);
		public abstract void DrawTriangleFan(ITexture texture1, ITexture texture2, IMaterial material, Vertex[] vertices, int numVertices);
		public abstract void DrawRect(Vector2 a, Vector2 b, Color4 color);
		public abstract void DrawRectOutline(Vector2 a, Vector2 b, Color4 color, float thickness = 1);
		public abstract void DrawLine(Vector2 a, Vector2 b, Color4 color, float thickness = 1, LineCap cap = LineCap.Butt);
		public abstract void DrawTextLine(IFont font, Vector2 position, string text, float fontHeight, Color4 color, float letterSpacing);
		public abstract void DrawRenderChain(RenderChain renderChain);
		public abstract void RenderToTexture(Widget widget, ITexture texture, RenderChain renderChain, bool clearRenderTarget = true);
		public abstract void GetBitmap(Widget widget, Action<Bitmap> callback);

		public void SetOrthogonalProjection(Vector2 leftTop, Vector2 rightBottom)
		{
			SetOrthogonalProjection(leftTop.X, leftTop.Y, rightBottom.X, rightBottom.Y);
		}

		public void Clear(Color4 color)
		{
			Clear(ClearOptions.All, color);
		}

		public void Clear(ClearOptions options)
		{
			Clear(options, Color4.Zero);
		}

		public void DrawSprite(ITexture texture, Color4 color, Vector2 position, Vector2 size, Vector2 uv0, Vector2 uv1)
		{
			DrawSprite(texture, null, null, color, position, size, uv0, uv1, Vector2.Zero, Vector2.Zero);
		}

		public void DrawSprite(ITexture texture1, ITexture texture2, Color4 color, Vector2 position, Vector2 size, Vector2 uv0t1, Vector2 uv1t1, Vector2 uv0t2, Vector2 uv1t2)
		{
			DrawSprite(texture1, texture2, null, color, position, size, uv0t1, uv1t1, uv0t2, uv1t2);
		}

		public void DrawTriangleFan(ITexture texture, Vertex[] vertices, int numVertices)
		{
			DrawTriangleFan(texture, null, null, vertices, numVertices);
		}

		public void DrawTriangleFan(ITexture texture1, ITexture texture2, Vertex[] vertices, int numVertices)
		{
			DrawTriangleFan(texture1, texture2, null, vertices, numVertices);
		}

		public void DrawTextLine(IFont font, Vector2 position, string text, Color4 color, float fontHeight, int start, int length)
		{
			var part = text == null ? null : text.Substring(start, Math.Min(length, text.Length - start));
			DrawTextLine(font, position, part, fontHeight, color, 0);
		}
	}

	public class ImmediateRendererWrapper : RendererWrapper
	{
		public override Matrix32 Transform1 { get => Renderer.Transform1; set => Renderer.Transform1 = value; }
		public override Matrix32 Transform2 { get => Renderer.Transform2; set => Renderer.Transform2 = value; }
		public override Blending Blending { get => Renderer.Blending; set => Renderer.Blending = value; }
		public override ShaderId Shader { get => Renderer.Shader; set => Renderer.Shader = value; }
		public override StencilState StencilState { get => Renderer.StencilState; set => Renderer.StencilState = value; }
		public override Viewport Viewport { get => Renderer.Viewport; set => Renderer.Viewport = value; }
		public override ColorWriteMask ColorWriteEnabled { get => Renderer.ColorWriteEnabled; set => Renderer.ColorWriteEnabled = value; }

		public override void BeginFrame() => Renderer.BeginFrame();
		public override void EndFrame() => Renderer.EndFrame();
		public override void PushState(RenderState mask) => Renderer.PushState(mask);
		public override void PopState() => Renderer.PopState();
		public override void MultiplyTransform1(Matrix32 transform) => Renderer.MultiplyTransform1(transform);
		public override void SetOrthogonalProjection(float left, float top, float right, float bottom) => Renderer.SetOrthogonalProjection(left, top, right, bottom);
		public override void Clear(ClearOptions options, Color4 color) => Renderer.Clear(options, color);

		public override void DrawSprite(ITexture texture1, ITexture texture2, IMaterial material, Color4 color, Vector2 position, Vector2 size, Vector2 uv0t1, Vector2 uv1t1, Vector2 uv0t2, Vector2 uv1t2)
		{
			Renderer.DrawSprite(texture1, texture2, material, color, position, size, uv0t1, uv1t1, uv0t2, uv1t2);
		}

		public override void DrawTriangleFan(ITexture texture1, ITexture texture2, IMaterial material, Vertex[] vertices, int numVertices)
		{
			Renderer.DrawTriangleFan(texture1, texture2, material, vertices, numVertices);
		}

		public override void DrawRect(Vector2 a, Vector2 b, Color4 color) => Renderer.DrawRect(a, b, color);
		public override void DrawRectOutline(Vector2 a, Vector2 b, Color4 color, float thickness = 1) => Renderer.DrawRectOutline(a, b, color, thickness);
		public override void DrawLine(Vector2 a, Vector2 b, Color4 color, float thickness = 1, LineCap cap = LineCap.Butt) => Renderer.DrawLine(a, b, color, thickness, cap);

		public override void DrawTextLine(IFont font, Vector2 position, string text, float fontHeight, Color4 color, float letterSpacing)
		{
			Renderer.DrawTextLine(font, position, text, fontHeight, color, letterSpacing);
		}

		public override void DrawRenderChain(RenderChain renderChain) => Renderer.DrawRenderChain(renderChain);

		public override void RenderToTexture(Widget widget, ITexture texture, RenderChain renderChain, bool clearRenderTarget = true)
		{
			if (texture == null) {
				return;
			}
			widget.RenderChainBuilder?.AddToRenderChain(renderChain);
			texture.SetAsRenderTarget();
			Renderer.PushState(RenderState.All);
			try {
				Renderer.Viewport = new Viewport(0, 0, texture.ImageSize.Width, texture.ImageSize.Height);
				if (clearRenderTarget) {
					Renderer.Clear(Color4.Zero);
				}
				Renderer.DrawRenderChain(renderChain);
			} finally {
				Renderer.PopState();
				texture.RestoreRenderTarget();
			}
		}

		public override void GetBitmap(Widget widget, Action<Bitmap> callback)
		{
			// The callback receives a bitmap of the widget's size whose pixels are all Color4
			// default values, so nothing is rendered or read back, unlike Lime, which renders the
			// widget and captures its pixels.
			callback?.Invoke(new Bitmap(new Color4[Math.Max(0, (int)widget.Width * (int)widget.Height)], (int)widget.Width, (int)widget.Height));
		}
	}

	public class DeferredRendererWrapper : RendererWrapper
	{
		private readonly List<Action<RendererWrapper>> commands = new List<Action<RendererWrapper>>();
		private Matrix32 transform1 = Matrix32.Identity;
		private Matrix32 transform2 = Matrix32.Identity;
		private Blending blending = Blending.Alpha;
		private ShaderId shader = ShaderId.Diffuse;
		private StencilState stencilState = StencilState.Default;
		private Viewport viewport;
		private ColorWriteMask colorWriteEnabled = ColorWriteMask.All;

		private void Record(Action<RendererWrapper> command)
		{
			commands.Add(command);
		}

		public void ExecuteCommands(RendererWrapper target)
		{
			foreach (var command in commands) {
				command(target);
			}
		}

		public void ClearCommands()
		{
			commands.Clear();
		}

		public override Matrix32 Transform1 { get => transform1; set { transform1 = value; Record(r => r.Transform1 = value); } }
		public override Matrix32 Transform2 { get => transform2; set { transform2 = value; Record(r => r.Transform2 = value); } }
		public override Blending Blending { get => blending; set { blending = value; Record(r => r.Blending = value); } }
		public override ShaderId Shader { get => shader; set { shader = value; Record(r => r.Shader = value); } }
		public override StencilState StencilState { get => stencilState; set { stencilState = value; Record(r => r.StencilState = value); } }
		public override Viewport Viewport { get => viewport; set { viewport = value; Record(r => r.Viewport = value); } }
		public override ColorWriteMask ColorWriteEnabled { get => colorWriteEnabled; set { colorWriteEnabled = value; Record(r => r.ColorWriteEnabled = value); } }

		public override void BeginFrame() => Record(r => r.BeginFrame());
		public override void EndFrame() => Record(r => r.EndFrame());
		public override void PushState(RenderState mask) => Record(r => r.PushState(mask));
		public override void PopState() => Record(r => r.PopState());

		public override void MultiplyTransform1(Matrix32 transform)
		{
			transform1 = transform * transform1;
			Record(r => r.MultiplyTransform1(transform));
		}

		public override void SetOrthogonalProjection(float left, float top, float right, float bottom) => Record(r => r.SetOrthogonalProjection(left, top, right, bottom));
		public override void Clear(ClearOptions options, Color4 color) => Record(r => r.Clear(options, color));

		public override void DrawSprite(ITexture texture1, ITexture texture2, IMaterial material, Color4 color, Vector2 position, Vector2 size, Vector2 uv0t1, Vector2 uv1t1, Vector2 uv0t2, Vector2 uv1t2)
		{
			Record(r => r.DrawSprite(texture1, texture2, material, color, position, size, uv0t1, uv1t1, uv0t2, uv1t2));
		}

		public override void DrawTriangleFan(ITexture texture1, ITexture texture2, IMaterial material, Vertex[] vertices, int numVertices)
		{
			var copy = new Vertex[numVertices];
			Array.Copy(vertices, copy, numVertices);
			Record(r => r.DrawTriangleFan(texture1, texture2, material, copy, numVertices));
		}

		public override void DrawRect(Vector2 a, Vector2 b, Color4 color) => Record(r => r.DrawRect(a, b, color));
		public override void DrawRectOutline(Vector2 a, Vector2 b, Color4 color, float thickness = 1) => Record(r => r.DrawRectOutline(a, b, color, thickness));
		public override void DrawLine(Vector2 a, Vector2 b, Color4 color, float thickness = 1, LineCap cap = LineCap.Butt) => Record(r => r.DrawLine(a, b, color, thickness, cap));

		public override void DrawTextLine(IFont font, Vector2 position, string text, float fontHeight, Color4 color, float letterSpacing)
		{
			Record(r => r.DrawTextLine(font, position, text, fontHeight, color, letterSpacing));
		}

		public override void DrawRenderChain(RenderChain renderChain)
		{
			var list = new RenderObjectList();
			renderChain.GetRenderObjects(list);
			Record(r => {
				list.Render();
				list.Clear();
			});
		}

		public override void RenderToTexture(Widget widget, ITexture texture, RenderChain renderChain, bool clearRenderTarget = true)
		{
			Record(r => r.RenderToTexture(widget, texture, renderChain, clearRenderTarget));
		}

		public override void GetBitmap(Widget widget, Action<Bitmap> callback)
		{
			Record(r => r.GetBitmap(widget, callback));
		}
	}
}
