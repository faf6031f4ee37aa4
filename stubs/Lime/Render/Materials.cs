// Stand-in for the Lime engine: materials, colour gradients, vertices and meshes (kept, never drawn).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Yuzu;

namespace Lime
{
	public interface IMaterial
	{
		string Id { get; set; }
		int PassCount { get; }
		void Apply(int pass);
		void Invalidate();
		IMaterial Clone();
	}

	public enum SkinningMode
	{
		Default,
		Linear,
		DualQuaternion,
	}

	public interface IMaterialSkin
	{
		bool SkinEnabled { get; set; }
		SkinningMode SkinningMode { get; set; }
		void SetBones(Matrix44[] boneTransforms, int boneCount);
		void SetBones(Vector4[] dualQuaternionPartA, Vector4[] dualQuaternionPartB, int boneCount);
	}

	public class CommonMaterial : IMaterial, IMaterialSkin
	{
		private readonly ShaderParams shaderParams = new ShaderParams();
		private readonly ShaderParams[] shaderParamsArray;

		[YuzuMember]
		public string Id { get; set; }

		[YuzuMember]
		public Color4 DiffuseColor { get; set; } = Color4.White;

		[YuzuMember]
		public ITexture DiffuseTexture { get; set; }

		[YuzuMember]
		public Blending Blending { get; set; } = Blending.Alpha;

		public bool SkinEnabled { get; set; }
		public SkinningMode SkinningMode { get; set; }
		public int PassCount => 1;

		public CommonMaterial()
		{
			shaderParamsArray = new[] { Renderer.GlobalShaderParams, shaderParams };
		}

		public void SetBones(Matrix44[] boneTransforms, int boneCount)
		{
			shaderParams.Set(shaderParams.GetParamKey<Matrix44>("u_Bones"), boneTransforms, boneCount);
		}

		public void SetBones(Vector4[] dualQuaternionPartA, Vector4[] dualQuaternionPartB, int boneCount)
		{
			shaderParams.Set(shaderParams.GetParamKey<Vector4>("u_DualQuaternionPartA"), dualQuaternionPartA, boneCount);
			shaderParams.Set(shaderParams.GetParamKey<Vector4>("u_DualQuaternionPartB"), dualQuaternionPartB, boneCount);
		}

		public void Apply(int pass)
		{
			shaderParams.Set(shaderParams.GetParamKey<Vector4>("u_DiffuseColor"), DiffuseColor.ToVector4());
			PlatformRenderer.SetBlendState(Blending.GetBlendState());
			PlatformRenderer.SetShaderParams(shaderParamsArray);
			PlatformRenderer.SetTexture(0, DiffuseTexture);
		}

		public void Invalidate()
		{
		}

		public IMaterial Clone()
		{
			return new CommonMaterial {
				Id = Id,
				DiffuseColor = DiffuseColor,
				DiffuseTexture = DiffuseTexture,
				Blending = Blending,
				SkinEnabled = SkinEnabled,
				SkinningMode = SkinningMode,
			};
		}
	}

	public class GradientControlPoint
	{
		[YuzuMember]
		public Color4 Color { get; set; }

		[YuzuMember]
		public float Position { get; set; }

		public GradientControlPoint()
		{
		}

		public GradientControlPoint(Color4 color, float position)
		{
			Color = color;
			Position = position;
		}

		public override int GetHashCode() => HashCode.Combine(Color, Position);
	}

	public class ColorGradient : List<GradientControlPoint>, IComparer<GradientControlPoint>
	{
		public ColorGradient()
		{
		}

		public ColorGradient(Color4 start, Color4 end)
		{
			Add(new GradientControlPoint(start, 0));
			Add(new GradientControlPoint(end, 1));
		}

		public int Compare(GradientControlPoint a, GradientControlPoint b)
		{
			return a.Position.CompareTo(b.Position);
		}

		public ColorGradient Clone()
		{
			var clone = new ColorGradient();
			foreach (var p in this) {
				clone.Add(new GradientControlPoint(p.Color, p.Position));
			}
			return clone;
		}

		public override int GetHashCode()
		{
			var hash = Count;
			foreach (var p in this) {
				hash = hash * 397 ^ p.GetHashCode();
			}
			return hash;
		}
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Vertex
	{
		public Vector2 Pos;
		public Color4 Color;
		public Vector2 UV1;
		public Vector2 UV2;
	}

	[Flags]
	public enum MeshDirtyFlags
	{
		None = 0,
		Vertices = 1,
		Indices = 2,
		AttributeLocations = 4,
		All = Vertices | Indices | AttributeLocations,
	}

	public class Mesh<T> where T : struct
	{
		public T[] Vertices;
		public ushort[] Indices;
		public int[] AttributeLocations;
		public MeshDirtyFlags DirtyFlags = MeshDirtyFlags.All;

		/// <summary>
		/// Only clears the dirty flags in this stub; Lime first uploads the dirty vertex and index
		/// buffers, then issues the indexed draw call.
		/// </summary>
		public void DrawIndexed(int startIndex, int indexCount, int baseVertex = 0)
		{
			DirtyFlags = MeshDirtyFlags.None;
		}
	}
}
