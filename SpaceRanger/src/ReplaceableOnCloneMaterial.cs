/*
 * Sits on a submesh in place of its material, forwarding drawing and skinning to TargetMaterial
 * while keeping OriginalMaterial. The submesh component uses the kept original to restore the
 * submesh later.
 */
using Lime;

namespace SpaceRanger
{
	public class ReplaceableOnCloneMaterial : IMaterial, IMaterialSkin
	{
		public string Id
		{
			get;
			set;
		}

		public IMaterial OriginalMaterial;
		public IMaterial TargetMaterial;

		public Submesh3D Submesh;

		#region IMaterial implementation

		/// <summary>
		/// Pass count and Apply need a non-null TargetMaterial.
		/// </summary>
		public int PassCount {
			get {
				return TargetMaterial.PassCount;
			}
		}

		public void Apply(int pass)
		{
			TargetMaterial.Apply(pass);
		}

		#endregion

		#region IMaterialSkin implementation

		/// <inheritdoc/>
		public bool SkinEnabled
		{
			// If the target does not support skinning, reads return false or the default value and
			// writes are ignored.
			get => TargetMaterial is IMaterialSkin skinedTarget ? skinedTarget.SkinEnabled : false;
			set {
				if (TargetMaterial is IMaterialSkin skinedTarget)
				{
					skinedTarget.SkinEnabled = value;
				}
			}
		}

		/// <inheritdoc/>
		public SkinningMode SkinningMode
		{
			get => TargetMaterial is IMaterialSkin skinedTarget ? skinedTarget.SkinningMode : default(SkinningMode);
			set {
				if (TargetMaterial is IMaterialSkin skinedTarget)
				{
					skinedTarget.SkinningMode = value;
				}
			}
		}

		#endregion

		/// <inheritdoc />
		public IMaterial Clone()
		{
			// Cloning returns a copy of the original material, so a cloned submesh carries no
			// wrapper.
			return OriginalMaterial.Clone();
		}

		public void ReplaceBack()
		{
			// Puts the original material back on the submesh, which removes this wrapper from it.
			Submesh.Material = OriginalMaterial;
		}

		/// <inheritdoc/>
		public void Invalidate()
		{
			TargetMaterial.Invalidate();
		}

		/// <inheritdoc/>
		public void SetBones(Matrix44[] boneTransforms, int boneCount)
		{
			if (TargetMaterial is IMaterialSkin target)
				target.SetBones(boneTransforms, boneCount);
		}

		/// <inheritdoc/>
		public void SetBones(Vector4[] dualQuaternionPartA, Vector4[] dualQuaternionPartB, int boneCount)
		{
			if (TargetMaterial is IMaterialSkin target)
				target.SetBones(dualQuaternionPartA, dualQuaternionPartB, boneCount);
		}
	}
}
