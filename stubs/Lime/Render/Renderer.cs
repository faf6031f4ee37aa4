// Stand-in for the Lime engine: the renderer. Draw calls draw nothing; the state the code sets is kept and read back.
using System;
using System.Collections.Generic;

namespace Lime
{
	public enum LineCap
	{
		Butt,
		Round,
		Square,
	}

	public class RenderList
	{
		public int DrawCount { get; private set; }

		internal void Note()
		{
			DrawCount++;
		}

		/// <summary>
		/// Flush here only resets the draw counter, unlike Lime, where flushing the render list
		/// sends its batched geometry to the platform renderer and then empties the batches.
		/// </summary>
		public void Flush()
		{
			DrawCount = 0;
		}
	}

	public static class Renderer
	{
		private struct SavedState
		{
			public RenderState Mask;
			public Viewport Viewport;
			public Matrix44 World;
			public Matrix44 View;
			public Matrix44 Projection;
			public DepthState DepthState;
			public ScissorState ScissorState;
			public StencilState StencilState;
			public CullMode CullMode;
			public Matrix32 Transform1;
			public Matrix32 Transform2;
			public Blending Blending;
			public ShaderId Shader;
			public ColorWriteMask ColorWriteEnabled;
			public Color4 ColorFactor;
		}

		private static readonly Stack<SavedState> states = new Stack<SavedState>();

		public static readonly ShaderParams GlobalShaderParams = new ShaderParams();
		public static readonly RenderList CurrentRenderList = new RenderList();

		public static Viewport Viewport;
		public static Matrix44 World = Matrix44.Identity;
		public static Matrix44 View = Matrix44.Identity;
		public static Matrix44 Projection = Matrix44.Identity;
		public static DepthState DepthState = DepthState.DepthDisabled;
		public static ScissorState ScissorState = ScissorState.ScissorDisabled;
		public static StencilState StencilState = StencilState.Default;
		public static CullMode CullMode = CullMode.None;
		public static Matrix32 Transform1 = Matrix32.Identity;
		public static Matrix32 Transform2 = Matrix32.Identity;
		public static Blending Blending = Blending.Alpha;
		public static ShaderId Shader = ShaderId.Diffuse;
		public static ColorWriteMask ColorWriteEnabled = ColorWriteMask.All;
		public static Color4 ColorFactor = Color4.White;
		public static int DrawCalls { get; private set; }

		public static Matrix44 WorldView => World * View;
		public static Matrix44 WorldViewProjection => World * View * Projection;

		/// <summary>
		/// This stub returns the projection unchanged, unlike Lime, which passes it through the
		/// platform renderer so it matches that backend's clip-space conventions.
		/// </summary>
		public static Matrix44 FixupWVP(Matrix44 projection)
		{
			return projection;
		}

		public static void BeginFrame()
		{
			DrawCalls = 0;
		}

		public static void EndFrame()
		{
			Flush();
		}

		public static void Flush()
		{
			CurrentRenderList.Flush();
		}

		public static void PushState(RenderState mask)
		{
			states.Push(new SavedState {
				Mask = mask,
				Viewport = Viewport,
				World = World,
				View = View,
				Projection = Projection,
				DepthState = DepthState,
				ScissorState = ScissorState,
				StencilState = StencilState,
				CullMode = CullMode,
				Transform1 = Transform1,
				Transform2 = Transform2,
				Blending = Blending,
				Shader = Shader,
				ColorWriteEnabled = ColorWriteEnabled,
				ColorFactor = ColorFactor,
			});
		}

		public static void PopState()
		{
			var s = states.Pop();
			var m = s.Mask;
			if ((m & RenderState.Viewport) != 0) Viewport = s.Viewport;
			if ((m & RenderState.World) != 0) World = s.World;
			if ((m & RenderState.View) != 0) View = s.View;
			if ((m & RenderState.Projection) != 0) Projection = s.Projection;
			if ((m & RenderState.DepthState) != 0) DepthState = s.DepthState;
			if ((m & RenderState.ScissorState) != 0) ScissorState = s.ScissorState;
			if ((m & RenderState.StencilState) != 0) StencilState = s.StencilState;
			if ((m & RenderState.CullMode) != 0) CullMode = s.CullMode;
			if ((m & RenderState.Transform1) != 0) Transform1 = s.Transform1;
			if ((m & RenderState.Transform2) != 0) Transform2 = s.Transform2;
			if ((m & RenderState.Blending) != 0) Blending = s.Blending;
			if ((m & RenderState.Shader) != 0) Shader = s.Shader;
			if ((m & RenderState.ColorWriteEnabled) != 0) ColorWriteEnabled = s.ColorWriteEnabled;
			if ((m & RenderState.ColorFactor) != 0) ColorFactor = s.ColorFactor;
		}

		public static void MultiplyTransform1(Matrix32 transform)
		{
			Transform1 = transform * Transform1;
		}

		public static void SetOrthogonalProjection(Vector2 leftTop, Vector2 rightBottom)
		{
			SetOrthogonalProjection(leftTop.X, leftTop.Y, rightBottom.X, rightBottom.Y);
		}

		public static void SetOrthogonalProjection(float left, float top, float right, float bottom)
		{
			Projection = Matrix44.CreateOrthographicOffCenter(left, right, bottom, top, -50, 50);
		}

		public static void Clear(Color4 color)
		{
			Clear(ClearOptions.All, color);
		}

		public static void Clear(ClearOptions options)
		{
			Clear(options, Color4.Zero);
		}

		public static void Clear(ClearOptions options, Color4 color)
		{
			PlatformRenderer.Clear(options, color);
		}

		private static void Draw()
		{
			DrawCalls++;
			CurrentRenderList.Note();
		}

		public static void DrawSprite(ITexture texture, Color4 color, Vector2 position, Vector2 size, Vector2 uv0, Vector2 uv1)
		{
			Draw();
		}

		public static void DrawSprite(ITexture texture1, ITexture texture2, Color4 color, Vector2 position, Vector2 size, Vector2 uv0t1, Vector2 uv1t1, Vector2 uv0t2, Vector2 uv1t2)
		{
			Draw();
		}

		public static void DrawSprite(ITexture texture1, ITexture texture2, IMaterial material, Color4 color, Vector2 position, Vector2 size, Vector2 uv0t1, Vector2 uv1t1, Vector2 uv0t2, Vector2 uv1t2)
		{
			Draw();
		}

		public static void DrawTriangleFan(ITexture texture, Vertex[] vertices, int numVertices)
		{
			Draw();
		}

		public static void DrawTriangleFan(ITexture texture1, ITexture texture2, Vertex[] vertices, int numVertices)
		{
			Draw();
		}

		public static void DrawTriangleFan(ITexture texture1, ITexture texture2, IMaterial material, Vertex[] vertices, int numVertices)
		{
			Draw();
		}

		public static void DrawRect(Vector2 a, Vector2 b, Color4 color)
		{
			Draw();
		}

		public static void DrawRect(float x0, float y0, float x1, float y1, Color4 color)
		{
			DrawRect(new Vector2(x0, y0), new Vector2(x1, y1), color);
		}

		public static void DrawRectOutline(Vector2 a, Vector2 b, Color4 color, float thickness = 1)
		{
			Draw();
		}

		public static void DrawLine(Vector2 a, Vector2 b, Color4 color, float thickness = 1, LineCap cap = LineCap.Butt)
		{
			Draw();
		}

		public static void DrawTextLine(IFont font, Vector2 position, string text, float fontHeight, Color4 color, float letterSpacing)
		{
			if (!string.IsNullOrEmpty(text)) {
				Draw();
			}
		}

		public static void DrawTextLine(IFont font, Vector2 position, string text, Color4 color, float fontHeight, int start, int length)
		{
			if (length > 0) {
				Draw();
			}
		}

		public static void DrawRenderChain(RenderChain renderChain)
		{
			var list = new RenderObjectList();
			renderChain.GetRenderObjects(list);
			list.Render();
			list.Clear();
		}
	}
}
