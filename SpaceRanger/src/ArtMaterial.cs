/*
 * Renders meshes with a shader assembled from feature flags: optional skinning, an albedo texture,
 * a matcap lookup blended in one of three modes, and a fresnel tint read from a gradient baked
 * into a texture. Changing any flag property drops the instance's cached program, and the next
 * Apply builds a Specialization key and fetches or compiles the matching program from a static
 * cache shared by all instances. Apply also refreshes the gradient texture when fresnel is on,
 * pushes the per-draw matrices and colors, and binds textures to the stages the sampler table
 * fixes. Bone data given through SetBones reaches the GPU on the next Apply.
 */
using System;
using System.Collections.Generic;
using Lime;
using Yuzu;
using ShaderProgram = Lime.ShaderProgram;

namespace SpaceRanger
{
	public class ArtMaterial : IMaterial, IMaterialSkin
	{
		#region STATIC PART
		
		/// <summary>
		/// Moves each vertex by optional skinning before projecting it. Linear mode blends four of
		/// up to 50 bone matrices by weight. Dual-quaternion mode first flips the sign of bones y,
		/// z and w when their rotation part points away from bone x, so the blend does not cancel
		/// out. It then normalizes by the length of the rotation part. Output color is vertex color
		/// times color factor times diffuse color. The view-space normal feeds the matcap lookup,
		/// and the normalized view-space position feeds fresnel.
		/// </summary>
		private const string VertexShaderSource = @"
			#ifdef GL_ES
			precision highp float;
			#endif

			attribute vec4 a_Position;
			attribute vec3 a_Normal;
			attribute vec2 a_TexCoords;
			attribute vec4 a_Color;
			attribute vec4 a_BlendIndices;
			attribute vec4 a_BlendWeights;

			varying vec3 v_Normal;
			varying vec2 v_TexCoords;
			varying vec4 v_Color;
			#ifdef FRESNEL_ENABLED
			varying vec3 v_Position;
			#endif

			uniform vec4 u_ColorFactor;
			uniform mat4 u_WorldView;
			uniform mat4 u_WorldViewProjection;
			#ifdef LINEAR_SKINNING
				uniform mat4 u_Bones[50];
			#endif
			#ifdef DUAL_QUATERNION_SKINNING
				uniform vec4 u_DualQuaternionPartA[50];
				uniform vec4 u_DualQuaternionPartB[50];
			#endif
			uniform vec4 u_DiffuseColor;

			void main()
			{
				vec4 position = a_Position;
				vec3 normal = a_Normal;

				#ifdef SKIN_ENABLED
					#ifdef DUAL_QUATERNION_SKINNING
						// Take in account antipodality
						float xySign = sign(dot(u_DualQuaternionPartA[int(a_BlendIndices.y)], u_DualQuaternionPartA[int(a_BlendIndices.x)]));
						float xzSign = sign(dot(u_DualQuaternionPartA[int(a_BlendIndices.z)], u_DualQuaternionPartA[int(a_BlendIndices.x)]));
						float xwSign = sign(dot(u_DualQuaternionPartA[int(a_BlendIndices.w)], u_DualQuaternionPartA[int(a_BlendIndices.x)]));
						vec4 b_0 =
							u_DualQuaternionPartA[int(a_BlendIndices.x)] * a_BlendWeights.x +
							u_DualQuaternionPartA[int(a_BlendIndices.y)] * xySign * a_BlendWeights.y +
							u_DualQuaternionPartA[int(a_BlendIndices.z)] * xzSign * a_BlendWeights.z +
							u_DualQuaternionPartA[int(a_BlendIndices.w)] * xwSign * a_BlendWeights.w;
						vec4 b_e =
							u_DualQuaternionPartB[int(a_BlendIndices.x)] * a_BlendWeights.x +
							u_DualQuaternionPartB[int(a_BlendIndices.y)] * xySign * a_BlendWeights.y +
							u_DualQuaternionPartB[int(a_BlendIndices.z)] * xzSign * a_BlendWeights.z +
							u_DualQuaternionPartB[int(a_BlendIndices.w)] * xwSign * a_BlendWeights.w;
						vec4 c_0 = b_0 / length(b_0);
						vec4 c_e = b_e / length(b_0);
						vec3 pos = position.xyz +
							cross(2.0 * c_0.xyz, cross(c_0.xyz, position.xyz) + c_0.w * position.xyz) +
							2.0 * (c_0.w * c_e.xyz - c_e.w * c_0.xyz + cross(c_0.xyz, c_e.xyz));
						position = vec4(pos, 1.0);
						normal = normal +
							cross(2.0 * c_0.xyz, cross(c_0.xyz, normal) + c_0.w * normal);
					#endif
					#ifdef LINEAR_SKINNING
						mat4 skinTransform =
							u_Bones[int(a_BlendIndices.x)] * a_BlendWeights.x +
							u_Bones[int(a_BlendIndices.y)] * a_BlendWeights.y +
							u_Bones[int(a_BlendIndices.z)] * a_BlendWeights.z +
							u_Bones[int(a_BlendIndices.w)] * a_BlendWeights.w;
						position = skinTransform * position;
						normal = (skinTransform * vec4(normal, 0.0)).xyz;
					#endif
				#endif

				v_Color = a_Color * u_ColorFactor * u_DiffuseColor;
				v_TexCoords = a_TexCoords;
				v_Normal = normalize((u_WorldView * vec4(normal, 0.0)).xyz);
				#ifdef FRESNEL_ENABLED
				v_Position = normalize((u_WorldView * position).xyz);
				#endif
				gl_Position = u_WorldViewProjection * position;
			}
		";

		/// <summary>
		/// Maps the view-space normal's x and y from [-1,1] into matcap texture coordinates, with V
		/// flipped. For example, a normal of (1, 0) samples (1, 0.5). Fresnel uses the dot of the
		/// reversed view direction with the normal as U into the one-pixel-tall gradient. With
		/// FRESNEL_BASED_ALPHA the output alpha comes from the gradient; otherwise the gradient's
		/// own alpha only scales its screen-blended color.
		/// </summary>
		private const string FragmentShaderSource = @"
			#ifdef GL_ES
			precision highp float;
			#endif

			varying vec3 v_Normal;
			varying vec2 v_TexCoords;
			varying vec4 v_Color;

			uniform sampler2D u_Albedo;

			#ifdef MATCAP_ENABLED
			uniform sampler2D u_Glossiness;
			#endif
			
			#ifdef FRESNEL_ENABLED
			varying vec3 v_Position;
			uniform sampler2D u_Fresnel;
			#endif

			void main()
			{
				float glossU = 0.5 + v_Normal.x * 0.5;
				float glossV = 0.5 - v_Normal.y * 0.5;
				vec4 color = v_Color;

				#ifdef ALBEDO_ENABLED
				color *= texture2D(u_Albedo, v_TexCoords);
				#endif

				#ifdef MATCAP_ENABLED
				vec4 glossinessColor = texture2D(u_Glossiness, vec2(glossU, glossV));

				#ifdef MATCAP_SCREEN_BLENDING
				color = vec4(color.rgb + (vec3(1.0) - color.rgb) * glossinessColor.rgb, color.a);
				#endif

				#ifdef MATCAP_MULTIPLY_BLENDING
				color = color * glossinessColor;
				#endif

				#ifdef MATCAP_ADD_BLENDING
				color = vec4((color + glossinessColor).rgb, color.a);
				#endif

				#endif // MATCAP_ENABLED

				#ifdef FRESNEL_ENABLED
				float fresnel = dot(-v_Position, v_Normal);
				vec4 fresnelColor = texture2D(u_Fresnel, vec2(fresnel, 0));
				#ifdef FRESNEL_BASED_ALPHA
				color.rgb *= color.a;
				color = vec4(color.rgb + (vec3(1.0) - color.rgb) * fresnelColor.rgb, fresnelColor.a);
				#else
				fresnelColor.rgb *= fresnelColor.a;
				color = vec4(color.rgb + (vec3(1.0) - color.rgb) * fresnelColor.rgb, color.a);
				#endif //FRESNEL_BASED_ALPHA
				#endif //FRESNEL_ENABLED

				gl_FragColor = color;
			}
		";

		/// <summary>
		/// Cache key holding every flag that changes the preprocessor defines. Two materials with
		/// equal fields share one compiled program.
		/// </summary>
		private struct Specialization : IEquatable<Specialization>
		{
			public bool SkinEnabled;
			public bool MatcapEnabled;
			public bool AlbedoEnabled;
			public bool FresnelEnabled;
			public bool FresnelBasedAlpha;
			public MatcapBlendingMode MatcapBlendingMode;
			public SkinningMode SkinningMode;

			public bool Equals(Specialization other)
			{
				return
					SkinEnabled == other.SkinEnabled &&
					MatcapEnabled == other.MatcapEnabled &&
					AlbedoEnabled == other.AlbedoEnabled &&
					FresnelEnabled == other.FresnelEnabled &&
					FresnelBasedAlpha == other.FresnelBasedAlpha &&
					MatcapBlendingMode == other.MatcapBlendingMode &&
					SkinningMode == other.SkinningMode;
			}

			/// <summary>
			/// Folds each field in with the usual multiply-by-397-then-XOR pattern, so swapping two
			/// flags' values usually changes the hash.
			/// </summary>
			public override int GetHashCode()
			{
				var hashCode = SkinEnabled.GetHashCode();
				hashCode = (hashCode * 397) ^ MatcapEnabled.GetHashCode();
				hashCode = (hashCode * 397) ^ AlbedoEnabled.GetHashCode();
				hashCode = (hashCode * 397) ^ FresnelEnabled.GetHashCode();
				hashCode = (hashCode * 397) ^ FresnelBasedAlpha.GetHashCode();
				hashCode = (hashCode * 397) ^ (int)MatcapBlendingMode;
				hashCode = (hashCode * 397) ^ (int)SkinningMode;
				return hashCode;
			}
		}

		/// <summary>
		/// Static and only added to, so a compiled program lives for the whole process and serves
		/// every ArtMaterial with the same flags.
		/// </summary>
		private static readonly Dictionary<Specialization, ShaderProgram> shaderPrograms = new Dictionary<Specialization, ShaderProgram>();
		
		/// <summary>
		/// Compiles at most once per distinct Specialization; later calls with an equal key return
		/// the stored program.
		/// </summary>
		private static ShaderProgram GetShaderProgram(Specialization specialization)
		{
			if (!shaderPrograms.TryGetValue(specialization, out var program)) {
				program = new ShaderProgram(GetShaders(specialization), GetAttribLocations(), GetSamplers());
				shaderPrograms.Add(specialization, program);
			}
			return program;
		}

		private static IEnumerable<Shader> GetShaders(Specialization specialization)
		{
			yield return new VertexShader(Specialize(VertexShaderSource, specialization));
			yield return new FragmentShader(Specialize(FragmentShaderSource, specialization));
		}

		/// <summary>
		/// Binds each vertex attribute name to a fixed location index, so every specialization
		/// expects the same vertex layout.
		/// </summary>
		private static IEnumerable<ShaderProgram.AttribLocation> GetAttribLocations()
		{
			yield return new ShaderProgram.AttribLocation { Name = "a_Position", Index = 0 };
			yield return new ShaderProgram.AttribLocation { Name = "a_Normal", Index = 10 };
			yield return new ShaderProgram.AttribLocation { Name = "a_TexCoords", Index = 2 };
			yield return new ShaderProgram.AttribLocation { Name = "a_Color", Index = 1 };
			yield return new ShaderProgram.AttribLocation { Name = "a_BlendIndices", Index = 6 };
			yield return new ShaderProgram.AttribLocation { Name = "a_BlendWeights", Index = 7 };
		}

		/// <summary>
		/// Fixes texture stages 0, 1 and 2 for albedo, matcap and fresnel gradient; Apply binds
		/// textures to exactly these stages.
		/// </summary>
		private static IEnumerable<ShaderProgram.Sampler> GetSamplers()
		{
			yield return new ShaderProgram.Sampler { Name = "u_Albedo", Stage = 0 };
			yield return new ShaderProgram.Sampler { Name = "u_Glossiness", Stage = 1 };
			yield return new ShaderProgram.Sampler { Name = "u_Fresnel", Stage = 2 };
		}

		/// <summary>
		/// Prepends one #define line per enabled feature. Each line goes above the previous ones,
		/// but order does not matter because all defines precede the shader body.
		/// </summary>
		private static string Specialize(string source, Specialization specialization)
		{
			if (specialization.SkinEnabled)
			{
				source = "#define SKIN_ENABLED\n" + source;
			}

			// Any other skinning mode adds no skinning define, so SKIN_ENABLED alone leaves
			// vertices untransformed.
			switch (specialization.SkinningMode)
			{
				case SkinningMode.Linear:
					source = "#define LINEAR_SKINNING\n" + source;
					break;
				case SkinningMode.DualQuaternion:
					source = "#define DUAL_QUATERNION_SKINNING\n" + source;
					break;
			}

			if (specialization.MatcapEnabled)
			{
				source = "#define MATCAP_ENABLED\n" + source;
				switch (specialization.MatcapBlendingMode)
				{
					case MatcapBlendingMode.Screen:
						source = "#define MATCAP_SCREEN_BLENDING\n" + source;
						break;
					case MatcapBlendingMode.Add:
						source = "#define MATCAP_ADD_BLENDING\n" + source;
						break;
					case MatcapBlendingMode.Multiply:
						source = "#define MATCAP_MULTIPLY_BLENDING\n" + source;
						break;
					// Reached only when matcap is enabled, so an unlisted blending mode fails here
					// only for materials that actually use matcap.
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			if (specialization.AlbedoEnabled)
			{
				source = "#define ALBEDO_ENABLED\n" + source;
			}

			if (specialization.FresnelEnabled)
			{
				source = "#define FRESNEL_ENABLED\n" + source;
				// FRESNEL_BASED_ALPHA is added only alongside FRESNEL_ENABLED, because the
				// fragment shader tests it inside the fresnel block.
				if (specialization.FresnelBasedAlpha)
				{
					source = "#define FRESNEL_BASED_ALPHA\n" + source;
				}
			}

			return source;
		}
		#endregion
		
		/// <summary>
		/// Single-element wrapper around shaderParams, in the array form that
		/// PlatformRenderer.SetShaderParams takes.
		/// </summary>
		private readonly ShaderParams[] shaderParamsArray;
		private readonly ShaderParams shaderParams;
		private readonly ShaderParamKey<Matrix44> worldViewParamKey;
		private readonly ShaderParamKey<Matrix44> worldViewProjectionParamKey;
		private readonly ShaderParamKey<Vector4> colorFactorParamKey;
		private readonly ShaderParamKey<Vector4> diffuseColorParamKey;
		private readonly ShaderParamKey<Matrix44> bonesParamKey;
		private readonly ShaderParamKey<Vector4> dualQuaternionAKey;
		private readonly ShaderParamKey<Vector4> dualQuaternionBKey;
		/// <summary>
		/// Hash of the gradient when the texture was last baked. A different hash in a later Apply
		/// triggers a rebake.
		/// </summary>
		private int currentVersion;
		/// <summary>
		/// Number of control points copied into cachedPoints last time, so the next bake clears
		/// only that prefix.
		/// </summary>
		private int currentSize;
		private const int gradientTexturePixelCount = 2048;
		private readonly Color4[] pixels;
		private readonly GradientControlPoint[] cachedPoints;
		private bool skinEnabled;
		private bool matcapEnabled;
		private bool fresnelEnabled;
		private bool fresnelBasedAlpha;
		private Texture2D gradientTexture;
		private ColorGradient gradient;
		private MatcapBlendingMode matcapBlendingMode;
		private SkinningMode skinningMode;
		private ShaderProgram shaderProgram;
		private bool albedoEnabled;

		[YuzuMember]
		public ITexture Albedo { get; set; }

		[YuzuMember]
		public ITexture Glossiness { get; set; }

		[YuzuMember]
		public Blending Blending { get; set; }

		[YuzuMember]
		public Color4 DiffuseColor { get; set; }

		/// <summary>
		/// Apply ignores its pass argument, since one pass is all this material needs.
		/// </summary>
		public int PassCount => 1;
		public string Id { get; set; }

		/// <summary>
		/// This and the other flag setters clear shaderProgram only when the value really changes,
		/// so the next Apply picks up the matching program. Repeated equal assignments cost
		/// nothing.
		/// </summary>
		public bool SkinEnabled
		{
			get { return skinEnabled; }
			set
			{
				if (skinEnabled != value) {
					skinEnabled = value;
					shaderProgram = null;
				}
			}
		}

		[YuzuMember]
		public SkinningMode SkinningMode
		{
			get { return skinningMode; }
			set
			{
				if (skinningMode != value) {
					skinningMode = value;
					shaderProgram = null;
				}
			}
		}

		[YuzuMember]
		public bool MatcapEnabled
		{
			get { return matcapEnabled; }
			set
			{
				if (matcapEnabled != value) {
					matcapEnabled = value;
					shaderProgram = null;
				}
			}
		}

		[YuzuMember]
		public bool FresnelEnabled
		{
			get { return fresnelEnabled; }
			set
			{
				if (fresnelEnabled != value) {
					fresnelEnabled = value;
					shaderProgram = null;
				}
			}
		}

		[YuzuMember]
		public bool FresnelBasedAlpha
		{
			get { return fresnelBasedAlpha; }
			set
			{
				if (fresnelBasedAlpha != value) {
					fresnelBasedAlpha = value;
					shaderProgram = null;
				}
			}
		}

		[YuzuMember]
		public bool AlbedoEnabled
		{
			get { return albedoEnabled; }
			set
			{
				if (albedoEnabled != value) {
					albedoEnabled = value;
					shaderProgram = null;
				}
			}
		}
		
		/// <summary>
		/// A new gradient object forces a rebake right away, even if fresnel is currently off.
		/// Edits made in place to the same object are caught only by the hash check in Apply.
		/// </summary>
		[YuzuMember]
		public ColorGradient Gradient
		{
			get { return gradient; }
			set
			{
				if (gradient != value)
				{
					gradient = value;
					InvalidateTextureIfNecessary(true);
				}
			}
		}

		[YuzuMember]
		public MatcapBlendingMode MatcapBlendingMode
		{
			get { return matcapBlendingMode; }
			set
			{
				if (matcapBlendingMode != value) {
					matcapBlendingMode = value;
					shaderProgram = null;
				}
			}
		}
		
		/// <summary>
		/// Albedo is on by default and diffuse is white, so an untouched material shows vertex
		/// color times texture. The default gradient runs from white to black.
		/// </summary>
		public ArtMaterial()
		{
			albedoEnabled = true;
			DiffuseColor = Color4.White;
			shaderParams = new ShaderParams();
			shaderParamsArray = new[] { shaderParams };
			gradient = new ColorGradient(Color4.White, Color4.Black);

			// Keys are looked up once here by uniform name, and each draw only sets their values.
			worldViewParamKey = shaderParams.GetParamKey<Matrix44>("u_WorldView");
			worldViewProjectionParamKey = shaderParams.GetParamKey<Matrix44>("u_WorldViewProjection");
			colorFactorParamKey = shaderParams.GetParamKey<Vector4>("u_ColorFactor");
			diffuseColorParamKey = shaderParams.GetParamKey<Vector4>("u_DiffuseColor");
			bonesParamKey = shaderParams.GetParamKey<Matrix44>("u_Bones");
			dualQuaternionAKey = shaderParams.GetParamKey<Vector4>("u_DualQuaternionPartA");
			dualQuaternionBKey = shaderParams.GetParamKey<Vector4>("u_DualQuaternionPartB");

			cachedPoints = new GradientControlPoint[gradientTexturePixelCount];
			pixels = new Color4[gradientTexturePixelCount];
		}

		/// <summary>
		/// Only the first boneCount entries are uploaded; the shader's arrays hold 50 bones.
		/// </summary>
		public void SetBones(Matrix44[] boneTransforms, int boneCount)
		{
			shaderParams.Set(bonesParamKey, boneTransforms, boneCount);
		}

		public void SetBones(Vector4[] dualQuaternionPartA, Vector4[] dualQuaternionPartB, int boneCount)
		{
			shaderParams.Set(dualQuaternionAKey, dualQuaternionPartA, boneCount);
			shaderParams.Set(dualQuaternionBKey, dualQuaternionPartB, boneCount);
		}

		/// <summary>
		/// Bakes the gradient before any texture binding, because the stage-2 texture must hold
		/// current pixels when drawn. With fresnel off the texture is disposed, and the next
		/// fresnel-enabled Apply recreates it.
		/// </summary>
		public void Apply(int pass)
		{
			if (fresnelEnabled)
			{
				InvalidateTextureIfNecessary();
			}
			else
			{
				gradientTexture?.Dispose();
			}

			shaderParams.Set(worldViewParamKey, Renderer.WorldView);
			// The projection matrix goes through FixupWVP before upload; the view matrix alone
			// does not.
			shaderParams.Set(worldViewProjectionParamKey, Renderer.FixupWVP(Renderer.WorldViewProjection));
			shaderParams.Set(colorFactorParamKey, Renderer.ColorFactor.ToVector4());
			shaderParams.Set(diffuseColorParamKey, DiffuseColor.ToVector4());
			PlatformRenderer.SetBlendState(GetBlendState());
			PlatformRenderer.SetShaderParams(shaderParamsArray);
			PlatformRenderer.SetShaderProgram(GetShaderProgram());
			PlatformRenderer.SetTextureLegacy(0, Albedo);

			// Stage 1 is bound only when matcap is on and a texture is present; otherwise whatever
			// that stage last held stays bound.
			if (matcapEnabled && Glossiness != null) {
				PlatformRenderer.SetTextureLegacy(1, Glossiness);
			}

			if (fresnelEnabled) {
				PlatformRenderer.SetTextureLegacy(2, gradientTexture);
			}
		}
		
		/// <summary>
		/// Bakes the gradient into a 2048×1 texture. A missing or disposed texture is recreated and
		/// always rebaked. Otherwise the rebake happens only on force or a changed hash. Gradients
		/// may hold at most 2048 control points, the size of cachedPoints.
		/// </summary>
		private void InvalidateTextureIfNecessary(bool forceInvalidate = false)
		{
			if (gradientTexture == null || gradientTexture.IsDisposed) {
				gradientTexture = new Texture2D();
				forceInvalidate = true;
				gradientTexture.TextureParams = new TextureParams {
					WrapMode = TextureWrapMode.Clamp,
					MinMagFilter = TextureFilter.Linear
				};
			}
			var hash = Gradient.GetHashCode();
			if (forceInvalidate || currentVersion != hash) {
				currentVersion = hash;
				Array.Clear(cachedPoints, 0, currentSize);
				currentSize = Gradient.Count;
				for (int i = 0; i < currentSize; i++)
				{
					cachedPoints[i] = Gradient[i];
				}
				int currentPosition = 0;
				// The gradient itself is the comparer for sorting the copied points before
				// consecutive pairs are interpolated.
				Array.Sort(cachedPoints, 0, currentSize, Gradient);
				// For each neighbouring pair, writes every pixel up to the next point's pixel
				// position. For example, points at 0 and 0.5 fill pixels 0 to 1023 with t =
				// index/1024 going from the first color toward the second.
				for (int i = 0; i < currentSize - 1; i++) {
					float targetPosition = cachedPoints[i + 1].Position * gradientTexturePixelCount;
					while (currentPosition < targetPosition) {
						float sourcePosition = cachedPoints[i].Position * gradientTexturePixelCount;
						float t = (currentPosition - sourcePosition) / (targetPosition - sourcePosition);
						pixels[currentPosition++] = Color4.Lerp(t, cachedPoints[i].Color, cachedPoints[i + 1].Color);
					}
				}
				// Pixels past the last control point repeat its color, matching the clamp wrap
				// mode set on creation.
				while (currentPosition < gradientTexturePixelCount - 1) {
					pixels[currentPosition++] = cachedPoints[currentSize - 1].Color;
				}
				gradientTexture.LoadImage(pixels, gradientTexturePixelCount, 1);
			}
		}

		public IMaterial Clone()
		{
			// Blending, SkinningMode and MatcapBlendingMode are copied along with the other
			// settings.
			return new ArtMaterial {
				Blending = Blending,
				SkinningMode = SkinningMode,
				MatcapBlendingMode = MatcapBlendingMode,
				FresnelEnabled = FresnelEnabled,
				MatcapEnabled = MatcapEnabled,
				FresnelBasedAlpha = FresnelBasedAlpha,
				SkinEnabled = SkinEnabled,
				Gradient = Gradient.Clone(),
				Glossiness = Glossiness,
				Albedo = Albedo,
				DiffuseColor = DiffuseColor,
				AlbedoEnabled = AlbedoEnabled
			};
		}
		
		/// <summary>
		/// Only forgets this instance's reference. The static cache hands back the same program for
		/// unchanged flags.
		/// </summary>
		public void Invalidate()
		{
			shaderProgram = null;
		}

		private BlendState GetBlendState()
		{
			return Blending.GetBlendState(false);
		}

		/// <summary>
		/// Builds the key from the current property values only when a setter or Invalidate has
		/// cleared the field, so unchanged materials skip the dictionary lookup.
		/// </summary>
		private ShaderProgram GetShaderProgram()
		{
			if (shaderProgram == null) {
				shaderProgram = GetShaderProgram(new Specialization {
					SkinEnabled = SkinEnabled,
					MatcapEnabled = MatcapEnabled,
					FresnelEnabled = FresnelEnabled,
					FresnelBasedAlpha = FresnelBasedAlpha,
					AlbedoEnabled = AlbedoEnabled,
					MatcapBlendingMode = MatcapBlendingMode,
					SkinningMode = SkinningMode
				});
			}
			return shaderProgram;
		}
	}
}
