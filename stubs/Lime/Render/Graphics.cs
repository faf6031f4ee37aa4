// Stand-in for the Lime engine: graphics state types (blending, shader ids, depth/stencil/scissor states, formats).
using System;

namespace Lime
{
	public enum Blending
	{
		Inherited,
		Alpha,
		Add,
		Additive = Add,
		Multiply,
	}

	public enum ShaderId
	{
		Inherited,
		Diffuse,
		Silhouette,
		Silhuette = Silhouette,
	}

	public enum Format
	{
		R8G8B8A8_UNorm,
		RGBA8888 = R8G8B8A8_UNorm,
		R8G8B8A8 = R8G8B8A8_UNorm,
		A8R8G8B8,
		R8G8B8,
	}

	public enum TextureFilter
	{
		Nearest,
		Linear,
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
	}

	public class TextureParams
	{
		public TextureWrapMode WrapMode { get; set; }
		public TextureFilter MinMagFilter { get; set; }

		public static readonly TextureParams Default = new TextureParams();
	}

	public struct BlendState
	{
		public Blending Blending;
		public bool PremulAlpha;
	}

	public static class GraphicsExtensions
	{
		/// <summary>
		/// This stub's BlendState carries only the enum and the premultiplied-alpha flag, while
		/// Lime's carries the actual blend factors and operations derived from the mode.
		/// </summary>
		public static BlendState GetBlendState(this Blending blending, bool premulAlpha = false)
		{
			return new BlendState { Blending = blending, PremulAlpha = premulAlpha };
		}
	}

	public enum CullMode
	{
		None,
		Front,
		Back,
	}

	public enum CompareFunc
	{
		Always,
		Equal,
		NotEqual,
	}

	public enum StencilOp
	{
		Keep,
		Replace,
	}

	[Flags]
	public enum ColorWriteMask
	{
		None = 0,
		Red = 1,
		Green = 2,
		Blue = 4,
		Alpha = 8,
		All = Red | Green | Blue | Alpha,
	}

	[Flags]
	public enum ClearOptions
	{
		None = 0,
		ColorBuffer = 1,
		DepthBuffer = 2,
		Stencil = 4,
		All = ColorBuffer | DepthBuffer | Stencil,
	}

	public struct DepthState
	{
		public bool Enable;
		public bool WriteEnable;

		public static readonly DepthState DepthDisabled = new DepthState();
	}

	public struct ScissorState
	{
		public bool Enable;
		public WindowRect Bounds;

		public static readonly ScissorState ScissorDisabled = new ScissorState();
	}

	public struct StencilState
	{
		public bool Enable;
		public byte ReferenceValue;
		public CompareFunc Comparison;
		public StencilOp Pass;

		public static readonly StencilState Default = new StencilState {
			Comparison = CompareFunc.Always,
			Pass = StencilOp.Keep,
		};
	}

	public struct Viewport
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Viewport(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public Viewport(WindowRect rect) : this(rect.X, rect.Y, rect.Width, rect.Height)
		{
		}

		public Viewport(IntRectangle rect) : this(rect.A.X, rect.A.Y, rect.B.X - rect.A.X, rect.B.Y - rect.A.Y)
		{
		}
	}

	[Flags]
	public enum RenderState
	{
		None = 0,
		Viewport = 1 << 0,
		World = 1 << 1,
		View = 1 << 2,
		Projection = 1 << 3,
		DepthState = 1 << 4,
		ScissorState = 1 << 5,
		StencilState = 1 << 6,
		CullMode = 1 << 7,
		Transform1 = 1 << 8,
		Transform2 = 1 << 9,
		Blending = 1 << 10,
		Shader = 1 << 11,
		ColorWriteEnabled = 1 << 12,
		ColorFactor = 1 << 13,
		AlphaBlend = Blending,
		ScissorTest = ScissorState,
		Stencil = StencilState,
		ColorWrite = ColorWriteEnabled,
		All = (1 << 14) - 1,
	}
}
