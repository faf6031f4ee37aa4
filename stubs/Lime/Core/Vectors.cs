// Stand-in for the Lime engine: vector and integer vector value types.
using System;
using System.Globalization;

namespace Lime
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0, 0);
		public static readonly Vector2 One = new Vector2(1, 1);
		public static readonly Vector2 Half = new Vector2(0.5f, 0.5f);
		public static readonly Vector2 Up = new Vector2(0, -1);
		public static readonly Vector2 Down = new Vector2(0, 1);
		public static readonly Vector2 Left = new Vector2(-1, 0);
		public static readonly Vector2 Right = new Vector2(1, 0);
		public static readonly Vector2 North = Up;
		public static readonly Vector2 South = Down;
		public static readonly Vector2 West = Left;
		public static readonly Vector2 East = Right;
		public static readonly Vector2 PositiveInfinity = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
		public static readonly Vector2 NegativeInfinity = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public Vector2(float value)
		{
			X = Y = value;
		}

		public float Length => (float)Math.Sqrt(X * X + Y * Y);
		public float SqrLength => X * X + Y * Y;

		public Vector2 Normalized
		{
			get {
				var l = Length;
				return l > 0 ? new Vector2(X / l, Y / l) : Zero;
			}
		}

		public float Atan2Rad => (float)Math.Atan2(Y, X);
		public float Atan2Deg => Atan2Rad * Mathf.RadToDeg;

		public void Normalize()
		{
			this = Normalized;
		}

		public static Vector2 Lerp(float amount, Vector2 value1, Vector2 value2)
		{
			return new Vector2(value1.X + (value2.X - value1.X) * amount, value1.Y + (value2.Y - value1.Y) * amount);
		}

		public static float Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;
		public static float CrossProduct(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;
		public static float Distance(Vector2 a, Vector2 b) => (a - b).Length;
		public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
		public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));

		public static Vector2 CosSin(float radians) => new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
		/// <summary>
		/// CosSinRough and RotateDegRough give exact Math.Cos and Math.Sin results in this stub.
		/// Lime's rough variants trade accuracy for speed with a table-based approximation, so
		/// angles computed here can differ slightly from the engine's.
		/// </summary>
		public static Vector2 CosSinRough(float radians) => CosSin(radians);

		public static Vector2 RotateRad(Vector2 v, float radians)
		{
			var cs = CosSin(radians);
			return new Vector2(v.X * cs.X - v.Y * cs.Y, v.X * cs.Y + v.Y * cs.X);
		}

		public static Vector2 RotateDeg(Vector2 v, float degrees) => RotateRad(v, degrees * Mathf.DegToRad);
		public static Vector2 RotateDegRough(Vector2 v, float degrees) => RotateDeg(v, degrees);

		public static float AngleRad(Vector2 a, Vector2 b)
		{
			return (float)Math.Atan2(CrossProduct(a, b), Dot(a, b));
		}

		public static float AngleDeg(Vector2 a, Vector2 b) => AngleRad(a, b) * Mathf.RadToDeg;

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
		public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
		public static Vector2 operator *(float s, Vector2 a) => new Vector2(a.X * s, a.Y * s);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
		public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
		public static Vector2 operator /(float s, Vector2 a) => new Vector2(s / a.X, s / a.Y);
		public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

		public static implicit operator Vector2(IntVector2 v) => new Vector2(v.X, v.Y);
		public static explicit operator IntVector2(Vector2 v) => new IntVector2((int)v.X, (int)v.Y);
		public static implicit operator Vector2(Size s) => new Vector2(s.Width, s.Height);
		public static explicit operator Size(Vector2 v) => new Size((int)v.X, (int)v.Y);

		public Vector2 Floor() => new Vector2((float)Math.Floor(X), (float)Math.Floor(Y));
		public Vector2 Ceiling() => new Vector2((float)Math.Ceiling(X), (float)Math.Ceiling(Y));
		public Vector2 Round() => new Vector2((float)Math.Round(X), (float)Math.Round(Y));
		public Vector2 Abs() => new Vector2(Math.Abs(X), Math.Abs(Y));

		public bool Equals(Vector2 other) => this == other;
		public override bool Equals(object obj) => obj is Vector2 v && this == v;
		public override int GetHashCode() => HashCode.Combine(X, Y);

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", X, Y);
		}

		public static Vector2 Parse(string s)
		{
			var parts = s.Split(',');
			return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
		}
	}

	public struct IntVector2 : IEquatable<IntVector2>
	{
		public int X;
		public int Y;

		public static readonly IntVector2 Zero = new IntVector2(0, 0);
		public static readonly IntVector2 One = new IntVector2(1, 1);
		public static readonly IntVector2 Up = new IntVector2(0, -1);
		public static readonly IntVector2 Down = new IntVector2(0, 1);
		public static readonly IntVector2 Left = new IntVector2(-1, 0);
		public static readonly IntVector2 Right = new IntVector2(1, 0);

		public IntVector2(int x, int y)
		{
			X = x;
			Y = y;
		}

		public IntVector2(int value)
		{
			X = Y = value;
		}

		public static IntVector2 Max(IntVector2 a, IntVector2 b) => new IntVector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		public static IntVector2 Min(IntVector2 a, IntVector2 b) => new IntVector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));

		public static IntVector2 operator +(IntVector2 a, IntVector2 b) => new IntVector2(a.X + b.X, a.Y + b.Y);
		public static IntVector2 operator -(IntVector2 a, IntVector2 b) => new IntVector2(a.X - b.X, a.Y - b.Y);
		public static IntVector2 operator -(IntVector2 a) => new IntVector2(-a.X, -a.Y);
		public static IntVector2 operator *(IntVector2 a, int s) => new IntVector2(a.X * s, a.Y * s);
		public static IntVector2 operator *(int s, IntVector2 a) => new IntVector2(a.X * s, a.Y * s);
		public static IntVector2 operator *(IntVector2 a, IntVector2 b) => new IntVector2(a.X * b.X, a.Y * b.Y);
		public static IntVector2 operator /(IntVector2 a, int s) => new IntVector2(a.X / s, a.Y / s);
		public static IntVector2 operator /(IntVector2 a, IntVector2 b) => new IntVector2(a.X / b.X, a.Y / b.Y);
		public static bool operator ==(IntVector2 a, IntVector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(IntVector2 a, IntVector2 b) => !(a == b);

		public bool Equals(IntVector2 other) => this == other;
		public override bool Equals(object obj) => obj is IntVector2 v && this == v;
		public override int GetHashCode() => unchecked(X * 397 ^ Y);

		public override string ToString() => $"{X}, {Y}";
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vector3 Zero = new Vector3(0, 0, 0);
		public static readonly Vector3 One = new Vector3(1, 1, 1);
		public static readonly Vector3 Half = new Vector3(0.5f, 0.5f, 0.5f);
		public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
		public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
		public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);
		public static readonly Vector3 Up = UnitY;
		public static readonly Vector3 Down = -UnitY;
		public static readonly Vector3 Right = UnitX;
		public static readonly Vector3 Left = -UnitX;
		public static readonly Vector3 Forward = -UnitZ;
		public static readonly Vector3 Backward = UnitZ;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 xy, float z)
		{
			X = xy.X;
			Y = xy.Y;
			Z = z;
		}

		public Vector3(float value)
		{
			X = Y = Z = value;
		}

		public float Length => (float)Math.Sqrt(SqrLength);
		public float SqrLength => X * X + Y * Y + Z * Z;

		public Vector3 Normalized
		{
			get {
				var l = Length;
				return l > 0 ? this / l : Zero;
			}
		}

		public static Vector3 Lerp(float amount, Vector3 a, Vector3 b) => a + (b - a) * amount;
		public static float DotProduct(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		public static float Dot(Vector3 a, Vector3 b) => DotProduct(a, b);
		public static Vector3 CrossProduct(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		public static Vector3 Cross(Vector3 a, Vector3 b) => CrossProduct(a, b);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).Length;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
		public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
		public static Vector3 operator *(float s, Vector3 a) => new Vector3(a.X * s, a.Y * s, a.Z * s);
		public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
		public static Vector3 operator /(Vector3 a, Vector3 b) => new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
		public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public static implicit operator Vector3(Vector2 v) => new Vector3(v.X, v.Y, 0);
		public static explicit operator Vector2(Vector3 v) => new Vector2(v.X, v.Y);

		internal System.Numerics.Vector3 ToNumerics() => new System.Numerics.Vector3(X, Y, Z);
		internal static Vector3 FromNumerics(System.Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

		public bool Equals(Vector3 other) => this == other;
		public override bool Equals(object obj) => obj is Vector3 v && this == v;
		public override int GetHashCode() => HashCode.Combine(X, Y, Z);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z);
	}

	public struct Vector4 : IEquatable<Vector4>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Vector4 Zero = new Vector4(0, 0, 0, 0);
		public static readonly Vector4 One = new Vector4(1, 1, 1, 1);

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Vector4(Vector3 xyz, float w) : this(xyz.X, xyz.Y, xyz.Z, w) { }

		public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		public static Vector4 operator *(Vector4 a, float s) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
		public static Vector4 operator *(Vector4 a, Vector4 b) => new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
		public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

		public static Vector4 Lerp(float amount, Vector4 a, Vector4 b) => a + (b - a) * amount;

		public static explicit operator Vector3(Vector4 v) => new Vector3(v.X, v.Y, v.Z);

		public bool Equals(Vector4 other) => this == other;
		public override bool Equals(object obj) => obj is Vector4 v && this == v;
		public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", X, Y, Z, W);
	}
}
