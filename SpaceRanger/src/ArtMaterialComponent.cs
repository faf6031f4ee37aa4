/*
 * Holds serialized settings for an ArtMaterial and builds one such material for every submesh the
 * base component reaches. Each property setter rebuilds the materials at once when its value
 * changes and the component has an owner. The base class calls GetMaterial once per submesh during
 * that rebuild.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	public class ArtMaterialComponent : SubmeshMaterialComponent
	{
		string glossinessTexture;
		[YuzuMember]
		public string GlossinessTexture
		{
			get
			{
				return glossinessTexture;
			}
			set
			{
				// Rebuilds only on a real change, and only when attached, because the base
				// SetMaterial walks Owner's descendants. Before attachment the value is just
				// stored and is read when the owner is set. The other setters follow the same
				// pattern.
				if (glossinessTexture != value)
				{
					glossinessTexture = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		Lime.ColorGradient gradient;
		[YuzuMember]
		public Lime.ColorGradient Gradient
		{
			get
			{
				return gradient;
			}
			set
			{
				if (gradient != value)
				{
					gradient = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		bool matcapEnabled;
		[YuzuMember]
		public bool MatcapEnabled
		{
			get
			{
				return matcapEnabled;
			}
			set
			{
				if (matcapEnabled != value)
				{
					matcapEnabled = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		bool fresnelEnabled;
		[YuzuMember]
		public bool FresnelEnabled
		{
			get
			{
				return fresnelEnabled;
			}
			set
			{
				if (fresnelEnabled != value)
				{
					fresnelEnabled = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		bool fresnelBasedAlpha;
		[YuzuMember]
		public bool FresnelBasedAlpha
		{
			get
			{
				return fresnelBasedAlpha;
			}
			set
			{
				if (fresnelBasedAlpha != value)
				{
					fresnelBasedAlpha = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		Color4 diffuseColor;
		[YuzuMember]
		public Color4 DiffuseColor
		{
			get
			{
				return diffuseColor;
			}
			set
			{
				if (diffuseColor != value)
				{
					diffuseColor = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		bool albedoEnabled;
		[YuzuMember]
		public bool AlbedoEnabled
		{
			get
			{
				return albedoEnabled;
			}
			set
			{
				if (albedoEnabled != value)
				{
					albedoEnabled = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		Lime.Blending blenidng;
		[YuzuMember]
		public Lime.Blending Blending
		{
			get
			{
				return blenidng;
			}
			set
			{
				if (blenidng != value)
				{
					blenidng = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		MatcapBlendingMode matcapBlendingMode;
		[YuzuMember]
		public MatcapBlendingMode MatcapBlendingMode
		{
			get
			{
				return matcapBlendingMode;
			}
			set
			{
				if (matcapBlendingMode != value)
				{
					matcapBlendingMode = value;
					if (Owner != null)
						SetMaterial();
				}
			}
		}

		/// <summary>
		/// Fields are written directly so that construction never triggers a rebuild. The defaults
		/// are a white-to-black gradient, white diffuse and albedo on; the remaining flags start
		/// false and blending starts at its default.
		/// </summary>
		public ArtMaterialComponent()
		{
			gradient = new ColorGradient(Color4.White, Color4.Black);
			diffuseColor = Color4.White;
			albedoEnabled = true;
		}

		/// <summary>
		/// Receives the submesh's current material. If that material is a CommonMaterial, its
		/// diffuse texture becomes the albedo; otherwise the albedo stays null.
		/// </summary>
		protected override IMaterial GetMaterial(IMaterial oldMaterial)
		{
			ITexture diffuseTexture = null;
			CommonMaterial commonMaterial;
			if ((commonMaterial = oldMaterial as CommonMaterial) != null)
			{
				diffuseTexture = commonMaterial.DiffuseTexture;
			}

			// A new texture wrapper is created from the stored path on every call.
			var glossinessTexture = new SerializableTexture(GlossinessTexture);
			// Each call builds a new instance, so every submesh gets its own material object
			// carrying the component's current settings.
			var newMaterial = new ArtMaterial
			{
				Albedo = diffuseTexture,
				Glossiness = glossinessTexture,
				Gradient = gradient,
				MatcapEnabled = matcapEnabled,
				FresnelEnabled = fresnelEnabled,
				FresnelBasedAlpha = fresnelBasedAlpha,
				Blending = blenidng,
				DiffuseColor = diffuseColor,
				AlbedoEnabled = albedoEnabled,
				MatcapBlendingMode = this.MatcapBlendingMode
			};

			return newMaterial;
		}
	}
}
