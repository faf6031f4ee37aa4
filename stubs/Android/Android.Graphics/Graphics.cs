// Stand-in for Mono.Android's Android.Graphics: blank bitmaps, rectangles and colours.
using System;
using System.Globalization;

namespace Android.Graphics
{
	[Android.Runtime.Register ("android/graphics/Rect", DoNotGenerateAcw = true)]
	public sealed class Rect : Java.Lang.Object
	{
		public Rect ()
		{
		}

		public Rect (int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
	}

	/// <summary>A bitmap with no pixels: art is a blank placeholder here.</summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap (int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }
		public bool IsRecycled => false;
	}

	public static class BitmapFactory
	{
		/// <summary>
		/// Always a blank 1×1 bitmap, whatever the resource; Android decodes the image at its real
		/// size.
		/// </summary>
		public static Bitmap DecodeResource (Android.Content.Res.Resources res, int id) => new Bitmap (1, 1);
	}

	public struct Color
	{
		public Color (byte r, byte g, byte b, byte a = 255)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }

		public static Color ParseColor (string text)
		{
			var hex = text.TrimStart ('#');
			uint v = uint.Parse (hex, NumberStyles.HexNumber);
			if (hex.Length == 6)
				v |= 0xFF000000;
			return new Color ((byte) (v >> 16), (byte) (v >> 8), (byte) v, (byte) (v >> 24));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}
}
