/*
 * Base for components that wrap the materials of every Mesh3D submesh under the owner, the owner
 * included. It records each wrapper so it can be undone before reapplying or when the owner
 * changes. It applies when the owner is set under the current root, and otherwise in Update.
 */
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace SpaceRanger
{
	[AllowedComponentOwnerTypes(typeof(Viewport3D), typeof(Node3D))]
	[MutuallyExclusiveDerivedComponents]
	public abstract class SubmeshMaterialComponent : NodeBehavior
	{
		List<ReplaceableOnCloneMaterial> appliedMaterials = new List<ReplaceableOnCloneMaterial>();
		bool wasApplied;

		protected SubmeshMaterialComponent()
		{
		}

		public override NodeComponent Clone()
		{
			// The copy starts detached with an empty record, so it never restores the source's
			// submeshes.
			var target = (SubmeshMaterialComponent)base.Clone();
			target.Owner = null;
			target.wasApplied = false;
			target.appliedMaterials = new List<ReplaceableOnCloneMaterial>();
			return target;
		}

		protected override void OnOwnerChanged(Node oldOwner)
		{
			base.OnOwnerChanged(oldOwner);
			if (oldOwner != null)
			{
				RemoveMaterial();
			}

			if (Owner != null && Owner.DescendantOf(WidgetContext.Current.Root))
			{
				SetMaterial();
				wasApplied = true;
			}
		}

		public override void Update(float delta)
		{
			base.Update(delta);
			// Once applied, Update does nothing; otherwise it applies on the first update.
			if (wasApplied)
			{
				return;
			}

			SetMaterial();
		}

		protected virtual void SetMaterial()
		{
			// Undoes previous wrappers first so that wrappers never nest.
			RemoveMaterial();

			Mesh3D mesh;
			if ((mesh = Owner as Mesh3D) != null)
			{
				SetMaterialForSubmeshes(mesh);
			}

			foreach (var descendantMesh in Owner.Descendants.OfType<Mesh3D>())
			{
				SetMaterialForSubmeshes(descendantMesh);
			}

			wasApplied = true;
		}

		void SetMaterialForSubmeshes(Mesh3D mesh)
		{
			foreach (var submesh in mesh.Submeshes)
			{
				var newMaterial = new ReplaceableOnCloneMaterial
				{
					OriginalMaterial = submesh.Material,
					Submesh = submesh,
					TargetMaterial = GetMaterial(submesh.Material),
				};

				appliedMaterials.Add(newMaterial);
				submesh.Material = newMaterial;
			}
		}

		void RemoveMaterial()
		{
			// Restores each submesh, then forgets the wrappers.
			appliedMaterials.ForEach(m => m.ReplaceBack());
			appliedMaterials.Clear();
			wasApplied = false;
		}

		protected abstract IMaterial GetMaterial(IMaterial oldMaterial);
	}
}
