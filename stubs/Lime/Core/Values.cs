// Stand-in for the Lime engine: colours, rectangles, sizes and maths helpers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lime
{
	/// <summary>
	/// Defines value types for colours, rectangles, sizes, thicknesses and bit sets, along with
	/// float maths, spline and random helpers and a string-to-code table in Lime.Toolbox.
	/// </summary>
	public struct Color4 : IEquatable<Color4>
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public static readonly Color4 Red = new Color4(255, 0, 0, 255);
		public static readonly Color4 Green = new Color4(0, 255, 0, 255);
		public static readonly Color4 Blue = new Color4(0, 0, 255, 255);
		public static readonly Color4 White = new Color4(255, 255, 255, 255);
		public static readonly Color4 Black = new Color4(0, 0, 0, 255);
		public static readonly Color4 Gray = new Color4(128, 128, 128, 255);
		public static readonly Color4 DarkGray = new Color4(64, 64, 64, 255);
		public static readonly Color4 Yellow = new Color4(255, 255, 0, 255);
		public static readonly Color4 Orange = new Color4(255, 128, 0, 255);
		public static readonly Color4 Transparent = new Color4(255, 255, 255, 0);
		public static readonly Color4 Zero = new Color4(0, 0, 0, 0);

		public Color4(byte r, byte g, byte b, byte a = 255)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public Color4(uint abgr)
		{
			R = (byte)(abgr & 0xff);
			G = (byte)((abgr >> 8) & 0xff);
			B = (byte)((abgr >> 16) & 0xff);
			A = (byte)((abgr >> 24) & 0xff);
		}

		public uint ABGR => (uint)(R | G << 8 | B << 16 | A << 24);

		private static byte ToByte(float v) => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);

		public static Color4 FromFloats(float r, float g, float b, float a = 1)
		{
			return new Color4(ToByte(r), ToByte(g), ToByte(b), ToByte(a));
		}

		public static Color4 Lerp(float amount, Color4 value1, Color4 value2)
		{
			amount = Math.Clamp(amount, 0, 1);
			byte L(byte a, byte b) => (byte)Math.Round(a + (b - a) * amount);
			return new Color4(L(value1.R, value2.R), L(value1.G, value2.G), L(value1.B, value2.B), L(value1.A, value2.A));
		}

		public static Color4 operator *(Color4 a, Color4 b)
		{
			byte M(byte x, byte y) => (byte)((x * y + 127) / 255);
			return new Color4(M(a.R, b.R), M(a.G, b.G), M(a.B, b.B), M(a.A, b.A));
		}

		public static Color4 operator *(Color4 a, float s)
		{
			return FromFloats(a.R / 255f * s, a.G / 255f * s, a.B / 255f * s, a.A / 255f * s);
		}

		public static bool operator ==(Color4 a, Color4 b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		public static bool operator !=(Color4 a, Color4 b) => !(a == b);

		public Color4 Transparentify(float amount)
		{
			return new Color4(R, G, B, ToByte(A / 255f * (1 - amount)));
		}

		public Color4 Darken(float amount)
		{
			return Lerp(amount, this, new Color4(0, 0, 0, A));
		}

		public Color4 Lighten(float amount)
		{
			return Lerp(amount, this, new Color4(255, 255, 255, A));
		}

		public static Color4 PremulAlpha(Color4 c)
		{
			return new Color4((byte)(c.R * c.A / 255), (byte)(c.G * c.A / 255), (byte)(c.B * c.A / 255), c.A);
		}

		public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

		public string ToString(string format)
		{
			return $"#{R:X2}{G:X2}{B:X2}{A:X2}";
		}

		public bool Equals(Color4 other) => this == other;
		public override bool Equals(object obj) => obj is Color4 c && this == c;
		public override int GetHashCode() => (int)ABGR;
		public override string ToString() => $"{R}, {G}, {B}, {A}";
	}

	public struct Rectangle : IEquatable<Rectangle>
	{
		public Vector2 A;
		public Vector2 B;

		public static readonly Rectangle Empty = new Rectangle();

		public Rectangle(float left, float top, float right, float bottom)
		{
			A = new Vector2(left, top);
			B = new Vector2(right, bottom);
		}

		public Rectangle(Vector2 a, Vector2 b)
		{
			A = a;
			B = b;
		}

		public float AX { get => A.X; set => A.X = value; }
		public float AY { get => A.Y; set => A.Y = value; }
		public float BX { get => B.X; set => B.X = value; }
		public float BY { get => B.Y; set => B.Y = value; }
		public float Left { get => A.X; set => A.X = value; }
		public float Top { get => A.Y; set => A.Y = value; }
		public float Right { get => B.X; set => B.X = value; }
		public float Bottom { get => B.Y; set => B.Y = value; }
		public float Width { get => B.X - A.X; set => B.X = A.X + value; }
		public float Height { get => B.Y - A.Y; set => B.Y = A.Y + value; }
		public Vector2 Size => B - A;
		public Vector2 Center => (A + B) / 2;

		public Rectangle Normalized => new Rectangle(Vector2.Min(A, B), Vector2.Max(A, B));

		public bool Contains(Vector2 v) => v.X >= A.X && v.Y >= A.Y && v.X < B.X && v.Y < B.Y;

		public Rectangle IncludingPoint(Vector2 v) => new Rectangle(Vector2.Min(A, v), Vector2.Max(B, v));

		public Rectangle OffsetBy(Vector2 v) => new Rectangle(A + v, B + v);

		public Rectangle ExpandedBy(Thickness t) => new Rectangle(A.X - t.Left, A.Y - t.Top, B.X + t.Right, B.Y + t.Bottom);

		public static Rectangle Intersect(Rectangle a, Rectangle b)
		{
			var x0 = Math.Max(a.A.X, b.A.X);
			var x1 = Math.Min(a.B.X, b.B.X);
			var y0 = Math.Max(a.A.Y, b.A.Y);
			var y1 = Math.Min(a.B.Y, b.B.Y);
			if (x1 >= x0 && y1 >= y0) {
				return new Rectangle(x0, y0, x1, y1);
			}
			return Empty;
		}

		public static Rectangle Bounds(Rectangle a, Rectangle b)
		{
			return new Rectangle(Vector2.Min(a.A, b.A), Vector2.Max(a.B, b.B));
		}

		public Rectangle Transform(Matrix32 m)
		{
			var r = new Rectangle(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
			return r.IncludingPoint(m.TransformVector(A)).IncludingPoint(m.TransformVector(B))
				.IncludingPoint(m.TransformVector(new Vector2(A.X, B.Y))).IncludingPoint(m.TransformVector(new Vector2(B.X, A.Y)));
		}

		public static explicit operator IntRectangle(Rectangle r) => new IntRectangle((int)r.Left, (int)r.Top, (int)r.Right, (int)r.Bottom);

		public static bool operator ==(Rectangle a, Rectangle b) => a.A == b.A && a.B == b.B;
		public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
		public bool Equals(Rectangle other) => this == other;
		public override bool Equals(object obj) => obj is Rectangle r && this == r;
		public override int GetHashCode() => HashCode.Combine(A, B);
		public override string ToString() => $"{A}, {B}";
	}

	public struct IntRectangle : IEquatable<IntRectangle>
	{
		public IntVector2 A;
		public IntVector2 B;

		public static readonly IntRectangle Empty = new IntRectangle();

		public IntRectangle(int left, int top, int right, int bottom)
		{
			A = new IntVector2(left, top);
			B = new IntVector2(right, bottom);
		}

		public IntRectangle(IntVector2 a, IntVector2 b)
		{
			A = a;
			B = b;
		}

		public int Left { get => A.X; set => A.X = value; }
		public int Top { get => A.Y; set => A.Y = value; }
		public int Right { get => B.X; set => B.X = value; }
		public int Bottom { get => B.Y; set => B.Y = value; }
		public int Width { get => B.X - A.X; set => B.X = A.X + value; }
		public int Height { get => B.Y - A.Y; set => B.Y = A.Y + value; }
		public IntVector2 Size => B - A;
		public IntVector2 Center => new IntVector2((A.X + B.X) / 2, (A.Y + B.Y) / 2);

		public bool Contains(IntVector2 v) => v.X >= A.X && v.Y >= A.Y && v.X < B.X && v.Y < B.Y;

		public IntRectangle OffsetBy(IntVector2 v) => new IntRectangle(A + v, B + v);

		public static IntRectangle Intersect(IntRectangle a, IntRectangle b)
		{
			var r = new IntRectangle(Math.Max(a.Left, b.Left), Math.Max(a.Top, b.Top), Math.Min(a.Right, b.Right), Math.Min(a.Bottom, b.Bottom));
			return r.Right >= r.Left && r.Bottom >= r.Top ? r : Empty;
		}

		public static explicit operator Rectangle(IntRectangle r) => new Rectangle(r.Left, r.Top, r.Right, r.Bottom);

		public static bool operator ==(IntRectangle a, IntRectangle b) => a.A == b.A && a.B == b.B;
		public static bool operator !=(IntRectangle a, IntRectangle b) => !(a == b);
		public bool Equals(IntRectangle other) => this == other;
		public override bool Equals(object obj) => obj is IntRectangle r && this == r;
		public override int GetHashCode() => HashCode.Combine(A, B);
		public override string ToString() => $"{A}, {B}";
	}

	public struct Size : IEquatable<Size>
	{
		public int Width;
		public int Height;

		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public static implicit operator IntVector2(Size s) => new IntVector2(s.Width, s.Height);
		public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Size a, Size b) => !(a == b);
		public bool Equals(Size other) => this == other;
		public override bool Equals(object obj) => obj is Size s && this == s;
		public override int GetHashCode() => HashCode.Combine(Width, Height);
		public override string ToString() => $"{Width}, {Height}";
	}

	public struct Thickness
	{
		public float Left;
		public float Right;
		public float Top;
		public float Bottom;

		public static readonly Thickness Zero = new Thickness(0);

		public Thickness(float overall)
		{
			Left = Right = Top = Bottom = overall;
		}

		public Thickness(float horizontal, float vertical)
		{
			Left = Right = horizontal;
			Top = Bottom = vertical;
		}

		public Thickness(float left, float right, float top, float bottom)
		{
			Left = left;
			Right = right;
			Top = top;
			Bottom = bottom;
		}

		public Vector2 LeftTop => new Vector2(Left, Top);
		public Vector2 RightBottom => new Vector2(Right, Bottom);

		public static Vector2 operator +(Vector2 v, Thickness t) => new Vector2(v.X + t.Left + t.Right, v.Y + t.Top + t.Bottom);
		public static Vector2 operator -(Vector2 v, Thickness t) => new Vector2(v.X - t.Left - t.Right, v.Y - t.Top - t.Bottom);
	}

	public struct WindowRect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}

	public struct BitSet32
	{
		public uint Value;

		public static BitSet32 Full => new BitSet32 { Value = uint.MaxValue };

		public bool All => Value == uint.MaxValue;

		public bool this[int bit]
		{
			get => (Value & (1u << bit)) != 0;
			set => Value = value ? Value | (1u << bit) : Value & ~(1u << bit);
		}
	}

	public struct Quadrangle
	{
		public Vector2 V1;
		public Vector2 V2;
		public Vector2 V3;
		public Vector2 V4;

		public Vector2 this[int index]
		{
			get {
				switch (index) {
					case 0: return V1;
					case 1: return V2;
					case 2: return V3;
					case 3: return V4;
					default: throw new IndexOutOfRangeException();
				}
			}
		}
	}

	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;
		public const float TwoPi = Pi * 2;
		public const float PiOver2 = Pi / 2;
		public const float PiOver4 = Pi / 4;
	}

	public static class Mathf
	{
		public const float Pi = (float)Math.PI;
		public const float TwoPi = Pi * 2;
		public const float HalfPi = Pi / 2;
		public const float PiOver2 = Pi / 2;
		public const float DegToRad = Pi / 180;
		public const float RadToDeg = 180 / Pi;
		public const float ZeroTolerance = 1e-6f;

		public static System.Random RandomGenerator = new System.Random();

		public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
		public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
		public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);
		public static Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max) => new Vector2(Clamp(value.X, min.X, max.X), Clamp(value.Y, min.Y, max.Y));

		public static float Lerp(float amount, float a, float b) => a + (b - a) * amount;
		public static double Lerp(double amount, double a, double b) => a + (b - a) * amount;
		public static Vector2 Lerp(float amount, Vector2 a, Vector2 b) => Vector2.Lerp(amount, a, b);
		public static Color4 Lerp(float amount, Color4 a, Color4 b) => Color4.Lerp(amount, a, b);

		public static float Abs(float v) => Math.Abs(v);
		public static int Abs(int v) => Math.Abs(v);
		public static double Abs(double v) => Math.Abs(v);
		public static Vector2 Abs(Vector2 v) => new Vector2(Math.Abs(v.X), Math.Abs(v.Y));
		public static float Sin(float v) => (float)Math.Sin(v);
		public static float Cos(float v) => (float)Math.Cos(v);
		public static float Tan(float v) => (float)Math.Tan(v);
		public static float Asin(float v) => (float)Math.Asin(v);
		public static float Acos(float v) => (float)Math.Acos(v);
		public static float Atan2(Vector2 v) => (float)Math.Atan2(v.Y, v.X);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Pow(float x, float y) => (float)Math.Pow(x, y);
		public static float Log(float v) => (float)Math.Log(v);
		public static float Log(float v, float b) => (float)Math.Log(v, b);
		public static float Exp(float v) => (float)Math.Exp(v);
		public static float Sqrt(float v) => (float)Math.Sqrt(v);
		public static float Sqr(float v) => v * v;
		public static float Floor(float v) => (float)Math.Floor(v);
		public static float Ceiling(float v) => (float)Math.Ceiling(v);
		public static float Round(float v) => (float)Math.Round(v);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static double Max(double a, double b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static double Min(double a, double b) => Math.Min(a, b);
		public static float Sign(float v) => Math.Sign(v);
		public static int Sign(int v) => Math.Sign(v);
		public static float Frac(float v) => v - (float)Math.Floor(v);

		public static float Wrap360(float angle)
		{
			angle %= 360;
			return angle < 0 ? angle + 360 : angle;
		}

		public static float Wrap180(float angle)
		{
			angle = Wrap360(angle);
			return angle > 180 ? angle - 360 : angle;
		}

		public static bool InRange(float x, float upper, float lower) => lower <= x && x <= upper;

		public static float RandomFloat(this System.Random rng) => (float)rng.NextDouble();
		public static float RandomFloat(this System.Random rng, float min, float max) => min + (max - min) * (float)rng.NextDouble();
		public static int RandomInt(this System.Random rng, int min, int max) => rng.Next(min, max + 1);
		public static int RandomInt(this System.Random rng, int maxExclusive) => rng.Next(maxExclusive);
		public static bool RandomBool(this System.Random rng) => rng.Next(2) == 1;
		public static float RandomFloat() => RandomGenerator.RandomFloat();
		public static float RandomFloat(float min, float max) => RandomGenerator.RandomFloat(min, max);
		public static int RandomInt(int min, int max) => RandomGenerator.RandomInt(min, max);
		public static int RandomInt(int maxExclusive) => RandomGenerator.Next(maxExclusive);
		public static bool RandomBool() => RandomGenerator.RandomBool();
		public static T RandomOf<T>(this System.Random rng, params T[] objects) => objects[rng.Next(objects.Length)];
		public static T RandomItem<T>(this IList<T> list) => list[RandomGenerator.Next(list.Count)];

		public static float CatmullRomSpline(float t, float p0, float p1, float p2, float p3)
		{
			var t2 = t * t;
			var t3 = t2 * t;
			return 0.5f * (2 * p1 + (-p0 + p2) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (-p0 + 3 * p1 - 3 * p2 + p3) * t3);
		}

		public static Vector2 CatmullRomSpline(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
		{
			return new Vector2(CatmullRomSpline(t, p0.X, p1.X, p2.X, p3.X), CatmullRomSpline(t, p0.Y, p1.Y, p2.Y, p3.Y));
		}

		public static Vector3 CatmullRomSpline(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			return new Vector3(
				CatmullRomSpline(t, p0.X, p1.X, p2.X, p3.X),
				CatmullRomSpline(t, p0.Y, p1.Y, p2.Y, p3.Y),
				CatmullRomSpline(t, p0.Z, p1.Z, p2.Z, p3.Z));
		}

		public static Vector2 HermiteSpline(float t, Vector2 p0, Vector2 m0, Vector2 p1, Vector2 m1)
		{
			var t2 = t * t;
			var t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * p0 + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * p1 + (t3 - t2) * m1;
		}
	}

	public static class NumericExtensions
	{
		public static float Clamp(this float value, float min, float max) => Mathf.Clamp(value, min, max);
		public static int Clamp(this int value, int min, int max) => Mathf.Clamp(value, min, max);
		public static double Clamp(this double value, double min, double max) => Mathf.Clamp(value, min, max);
		public static float Abs(this float value) => Math.Abs(value);
		public static int Abs(this int value) => Math.Abs(value);
		public static float Max(this float a, float b) => Math.Max(a, b);
		public static int Max(this int a, int b) => Math.Max(a, b);
		public static float Min(this float a, float b) => Math.Min(a, b);
		public static int Min(this int a, int b) => Math.Min(a, b);
		public static float Lerp(this float amount, float a, float b) => Mathf.Lerp(amount, a, b);
		public static int Round(this float value) => (int)Math.Round(value);
		public static int Floor(this float value) => (int)Math.Floor(value);
		public static int Ceiling(this float value) => (int)Math.Ceiling(value);
		public static IntVector2 Round(this Vector2 value) => new IntVector2((int)Math.Round(value.X), (int)Math.Round(value.Y));
		public static float Sqr(this float value) => value * value;
		public static bool InRange(this float value, float min, float max) => min <= value && value <= max;
		public static string Localize(this int value, string format = null) => value.ToString(format, CultureInfo.CurrentCulture);
		public static string Localize(this float value, string format = null) => value.ToString(format, CultureInfo.CurrentCulture);
		public static string Localize(this double value, string format = null) => value.ToString(format, CultureInfo.CurrentCulture);
		public static string Localize(this long value, string format = null) => value.ToString(format, CultureInfo.CurrentCulture);
	}
}

namespace Lime.Toolbox
{
	public static class StringUniqueCodeGenerator
	{
		private static readonly Dictionary<string, int> codes = new Dictionary<string, int>();

		public static int Generate(string s)
		{
			lock (codes) {
				if (!codes.TryGetValue(s, out var code)) {
					code = codes.Count + 1;
					codes.Add(s, code);
				}
				return code;
			}
		}
	}
}
