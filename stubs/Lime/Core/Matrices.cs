// Stand-in for the Lime engine: 2D and 3D transforms and quaternions.
using System;
using SN = System.Numerics;

namespace Lime
{
	/// <summary>
	/// 2D affine transform for row vectors: v' = v.X * U + v.Y * V + T.
	/// </summary>
	public struct Matrix32 : IEquatable<Matrix32>
	{
		public Vector2 U;
		public Vector2 V;
		public Vector2 T;

		public static readonly Matrix32 Identity = new Matrix32(new Vector2(1, 0), new Vector2(0, 1), new Vector2(0, 0));

		public Matrix32(Vector2 u, Vector2 v, Vector2 t)
		{
			U = u;
			V = v;
			T = t;
		}

		public float UX { get => U.X; set => U.X = value; }
		public float UY { get => U.Y; set => U.Y = value; }
		public float VX { get => V.X; set => V.X = value; }
		public float VY { get => V.Y; set => V.Y = value; }
		public float TX { get => T.X; set => T.X = value; }
		public float TY { get => T.Y; set => T.Y = value; }

		public static Matrix32 Scaling(Vector2 scaling) => new Matrix32(new Vector2(scaling.X, 0), new Vector2(0, scaling.Y), Vector2.Zero);
		public static Matrix32 Scaling(float x, float y) => Scaling(new Vector2(x, y));
		public static Matrix32 Scaling(float s) => Scaling(new Vector2(s, s));
		public static Matrix32 Translation(Vector2 t) => new Matrix32(new Vector2(1, 0), new Vector2(0, 1), t);
		public static Matrix32 Translation(float x, float y) => Translation(new Vector2(x, y));

		public static Matrix32 Rotation(float radians)
		{
			var cs = Vector2.CosSin(radians);
			return new Matrix32(new Vector2(cs.X, cs.Y), new Vector2(-cs.Y, cs.X), Vector2.Zero);
		}

		/// <summary>
		/// Maps <paramref name="center"/> to <paramref name="translation"/>, scaling and rotating about it.
		/// </summary>
		public static Matrix32 Transformation(Vector2 center, Vector2 scaling, float rotation, Vector2 translation)
		{
			var cs = Vector2.CosSin(rotation);
			Matrix32 m;
			m.U = new Vector2(scaling.X * cs.X, scaling.X * cs.Y);
			m.V = new Vector2(-scaling.Y * cs.Y, scaling.Y * cs.X);
			m.T = translation - (center.X * m.U + center.Y * m.V);
			return m;
		}

		/// <summary>
		/// In this stub TransformationRough gives exactly what Transformation gives, while Lime's
		/// own builds the matrix from a fast, approximate sine and cosine, so its results there can
		/// differ slightly.
		/// </summary>
		public static Matrix32 TransformationRough(Vector2 center, Vector2 scaling, float rotation, Vector2 translation)
		{
			return Transformation(center, scaling, rotation, translation);
		}

		public float CalcDeterminant() => U.X * V.Y - U.Y * V.X;

		/// <summary>
		/// Splits the transform into translation, rotation (degrees) and scale.
		/// </summary>
		public Transform2 ToTransform2()
		{
			var sx = U.Length;
			var sy = V.Length;
			if (CalcDeterminant() < 0) {
				sy = -sy;
			}
			return new Transform2 {
				Translation = T,
				Rotation = Mathf.Atan2(U) * Mathf.RadToDeg,
				Scale = new Vector2(sx, sy),
			};
		}

		public Matrix32 CalcInversed()
		{
			var det = CalcDeterminant();
			if (det == 0) {
				return Identity;
			}
			var inv = 1 / det;
			Matrix32 r;
			r.U = new Vector2(V.Y * inv, -U.Y * inv);
			r.V = new Vector2(-V.X * inv, U.X * inv);
			r.T = new Vector2(-(T.X * r.U.X + T.Y * r.V.X), -(T.X * r.U.Y + T.Y * r.V.Y));
			return r;
		}

		public Vector2 TransformVector(Vector2 v) => new Vector2(v.X * U.X + v.Y * V.X + T.X, v.X * U.Y + v.Y * V.Y + T.Y);
		public Vector2 TransformVector(float x, float y) => TransformVector(new Vector2(x, y));
		public Vector2 TransformNormal(Vector2 v) => new Vector2(v.X * U.X + v.Y * V.X, v.X * U.Y + v.Y * V.Y);

		public static Matrix32 operator *(Matrix32 a, Matrix32 b)
		{
			Matrix32 r;
			r.U = new Vector2(a.U.X * b.U.X + a.U.Y * b.V.X, a.U.X * b.U.Y + a.U.Y * b.V.Y);
			r.V = new Vector2(a.V.X * b.U.X + a.V.Y * b.V.X, a.V.X * b.U.Y + a.V.Y * b.V.Y);
			r.T = b.TransformVector(a.T);
			return r;
		}

		public static Vector2 operator *(Vector2 v, Matrix32 m) => m.TransformVector(v);
		public static Vector2 operator *(Matrix32 m, Vector2 v) => m.TransformVector(v);
		public static bool operator ==(Matrix32 a, Matrix32 b) => a.U == b.U && a.V == b.V && a.T == b.T;
		public static bool operator !=(Matrix32 a, Matrix32 b) => !(a == b);

		public static implicit operator Matrix44(Matrix32 m)
		{
			return new Matrix44(
				m.U.X, m.U.Y, 0, 0,
				m.V.X, m.V.Y, 0, 0,
				0, 0, 1, 0,
				m.T.X, m.T.Y, 0, 1);
		}

		public bool Equals(Matrix32 other) => this == other;
		public override bool Equals(object obj) => obj is Matrix32 m && this == m;
		public override int GetHashCode() => HashCode.Combine(U, V, T);
		public override string ToString() => $"U: {U}, V: {V}, T: {T}";
	}

	public struct Transform2
	{
		public Vector2 Translation;
		public Vector2 Scale;
		public float Rotation;

		public Matrix32 ToMatrix32() => Matrix32.Transformation(Vector2.Zero, Scale, Rotation * Mathf.DegToRad, Translation);
	}

	/// <summary>
	/// 4x4 matrix for row vectors (v' = v * M), translation in the fourth row.
	/// </summary>
	public struct Matrix44 : IEquatable<Matrix44>
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static readonly Matrix44 Identity = new Matrix44(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

		public Matrix44(
			float m11, float m12, float m13, float m14,
			float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34,
			float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		internal SN.Matrix4x4 ToNumerics() => new SN.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);

		internal static Matrix44 FromNumerics(SN.Matrix4x4 m) => new Matrix44(
			m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
			m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);

		public Vector3 Translation
		{
			get => new Vector3(M41, M42, M43);
			set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
		}

		public Vector3 Right => new Vector3(M11, M12, M13);
		public Vector3 Left => -Right;
		public Vector3 Up => new Vector3(M21, M22, M23);
		public Vector3 Down => -Up;
		public Vector3 Backward => new Vector3(M31, M32, M33);
		public Vector3 Forward => -Backward;

		public static Matrix44 CreateScale(Vector3 scale) => FromNumerics(SN.Matrix4x4.CreateScale(scale.ToNumerics()));
		public static Matrix44 CreateScale(float x, float y, float z) => CreateScale(new Vector3(x, y, z));
		public static Matrix44 CreateScale(float s) => CreateScale(new Vector3(s));
		public static Matrix44 CreateTranslation(Vector3 t) => FromNumerics(SN.Matrix4x4.CreateTranslation(t.ToNumerics()));
		public static Matrix44 CreateTranslation(float x, float y, float z) => CreateTranslation(new Vector3(x, y, z));
		public static Matrix44 CreateRotation(Quaternion q) => FromNumerics(SN.Matrix4x4.CreateFromQuaternion(q.ToNumerics()));
		public static Matrix44 CreateRotationX(float radians) => FromNumerics(SN.Matrix4x4.CreateRotationX(radians));
		public static Matrix44 CreateRotationY(float radians) => FromNumerics(SN.Matrix4x4.CreateRotationY(radians));
		public static Matrix44 CreateRotationZ(float radians) => FromNumerics(SN.Matrix4x4.CreateRotationZ(radians));

		public static Matrix44 CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			return FromNumerics(SN.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
		}

		public static Matrix44 CreateOrthographic(float width, float height, float zNear, float zFar)
		{
			return FromNumerics(SN.Matrix4x4.CreateOrthographic(width, height, zNear, zFar));
		}

		public static Matrix44 CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			return FromNumerics(SN.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNear, zFar));
		}

		public static Matrix44 CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float zNear, float zFar)
		{
			return FromNumerics(SN.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, zNear, zFar));
		}

		public static Matrix44 CreateRotation(Vector3 axis, float angle)
		{
			return FromNumerics(SN.Matrix4x4.CreateFromAxisAngle(axis.Normalized.ToNumerics(), angle));
		}

		public Matrix44 CalcInverted()
		{
			return SN.Matrix4x4.Invert(ToNumerics(), out var r) ? FromNumerics(r) : Identity;
		}

		public Matrix44 Transpose() => FromNumerics(SN.Matrix4x4.Transpose(ToNumerics()));

		public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
		{
			var ok = SN.Matrix4x4.Decompose(ToNumerics(), out var s, out var r, out var t);
			scale = Vector3.FromNumerics(s);
			rotation = Quaternion.FromNumerics(r);
			translation = Vector3.FromNumerics(t);
			return ok;
		}

		public Vector3 TransformVector(Vector3 v)
		{
			var x = v.X * M11 + v.Y * M21 + v.Z * M31 + M41;
			var y = v.X * M12 + v.Y * M22 + v.Z * M32 + M42;
			var z = v.X * M13 + v.Y * M23 + v.Z * M33 + M43;
			var w = v.X * M14 + v.Y * M24 + v.Z * M34 + M44;
			if (w != 0 && w != 1) {
				return new Vector3(x / w, y / w, z / w);
			}
			return new Vector3(x, y, z);
		}

		public Vector3 TransformVector(Vector2 v) => TransformVector(new Vector3(v, 0));

		public Vector3 TransformNormal(Vector3 v)
		{
			return new Vector3(
				v.X * M11 + v.Y * M21 + v.Z * M31,
				v.X * M12 + v.Y * M22 + v.Z * M32,
				v.X * M13 + v.Y * M23 + v.Z * M33);
		}

		public Vector4 TransformVector(Vector4 v)
		{
			return new Vector4(
				v.X * M11 + v.Y * M21 + v.Z * M31 + v.W * M41,
				v.X * M12 + v.Y * M22 + v.Z * M32 + v.W * M42,
				v.X * M13 + v.Y * M23 + v.Z * M33 + v.W * M43,
				v.X * M14 + v.Y * M24 + v.Z * M34 + v.W * M44);
		}

		public static Matrix44 operator *(Matrix44 a, Matrix44 b) => FromNumerics(SN.Matrix4x4.Multiply(a.ToNumerics(), b.ToNumerics()));
		public static Vector3 operator *(Vector3 v, Matrix44 m) => m.TransformVector(v);
		public static Vector4 operator *(Vector4 v, Matrix44 m) => m.TransformVector(v);
		public static bool operator ==(Matrix44 a, Matrix44 b) => a.ToNumerics() == b.ToNumerics();
		public static bool operator !=(Matrix44 a, Matrix44 b) => !(a == b);

		public static explicit operator Matrix32(Matrix44 m)
		{
			return new Matrix32(new Vector2(m.M11, m.M12), new Vector2(m.M21, m.M22), new Vector2(m.M41, m.M42));
		}

		public bool Equals(Matrix44 other) => this == other;
		public override bool Equals(object obj) => obj is Matrix44 m && this == m;
		public override int GetHashCode() => ToNumerics().GetHashCode();
	}

	public struct Quaternion : IEquatable<Quaternion>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		internal SN.Quaternion ToNumerics() => new SN.Quaternion(X, Y, Z, W);
		internal static Quaternion FromNumerics(SN.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

		public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
		{
			return FromNumerics(SN.Quaternion.CreateFromAxisAngle(axis.Normalized.ToNumerics(), angle));
		}

		public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
		{
			return FromNumerics(SN.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
		}

		public static Quaternion CreateFromEulerAngles(Vector3 angles) => CreateFromYawPitchRoll(angles.Y, angles.X, angles.Z);

		public static Quaternion CreateFromRotationMatrix(Matrix44 m) => FromNumerics(SN.Quaternion.CreateFromRotationMatrix(m.ToNumerics()));

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => FromNumerics(SN.Quaternion.Slerp(a.ToNumerics(), b.ToNumerics(), t));
		public static Quaternion Slerp(float t, Quaternion a, Quaternion b) => Slerp(a, b, t);

		public Quaternion Normalized => FromNumerics(SN.Quaternion.Normalize(ToNumerics()));
		public Quaternion Inverse() => FromNumerics(SN.Quaternion.Inverse(ToNumerics()));
		public float Length => ToNumerics().Length();

		public static Quaternion operator *(Quaternion a, Quaternion b) => FromNumerics(SN.Quaternion.Concatenate(a.ToNumerics(), b.ToNumerics()));
		public static Vector3 operator *(Vector3 v, Quaternion q) => Vector3.FromNumerics(SN.Vector3.Transform(v.ToNumerics(), q.ToNumerics()));
		public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

		public bool Equals(Quaternion other) => this == other;
		public override bool Equals(object obj) => obj is Quaternion q && this == q;
		public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
	}
}
