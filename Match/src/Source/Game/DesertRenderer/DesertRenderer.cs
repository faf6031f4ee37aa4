/*
 * Renders the desert effect: Block wraps a widget made from a scene. Widgets are added to Block's
 * DesertMask, Glow, Highlights and Bubbles children. The Block stays hidden until its mask has
 * content. DesertMaterial pushes its properties as uniforms into DesertShaderProgram each time it
 * is applied. That shader shifts a highlight colour over the texture, driven by two offset lookups
 * of the mask's alpha. InvertedSilhuetteMaterial, one cached instance per blending, blanks the
 * texture wherever the mask is opaque. Block puts it on its highlight-mask combiner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.Source.Game.DesertRenderer
{
	internal class Block
	{
		public readonly Widget Widget;
		private readonly Widget desertMask;
		private readonly Widget bubbles;
		private readonly Image[] desertRender;
		private readonly Vector2[] desertRenderOffsets;

		/// <summary>
		/// The widget must contain DesertMask, Bubbles/Container, Glow, Highlights/Container and
		/// HighlightMask. The HighlightMask must hold an ImageCombiner named "ME".
		/// </summary>
		public Block(Widget effect)
		{
			Widget = effect;
			desertMask = Widget["DesertMask"];
			bubbles = Widget["Bubbles/Container"];
			desertRender = Widget.DescendantsOf<Image>("Render").ToArray();
			desertRenderOffsets = new Vector2[desertRender.Length];

			for (var i = 0; i < desertRender.Length; i++) {
				// Stores each Render image's starting position, index-aligned with desertRender.
				desertRenderOffsets[i] = desertRender[i].Position;
			}

			// Starts hidden, and UpdateSize shows it once nodes are added.
			Widget.Visible = false;

			var highlightMask = Widget["HighlightMask"].Find<ImageCombiner>("ME");
			highlightMask.CustomMaterial = InvertedSilhuetteMaterial.GetInstance(highlightMask.Blending);
		}

		public void UnlinkAndDispose() => Widget.UnlinkAndDispose();

		public void AddNode(Widget widget) => desertMask.AddNode(widget);

		public void AddHighlightMask(Widget widget) => Widget["Glow"].AddNode(widget);

		public void AddHighlight(Widget widget) => Widget["Highlights/Container"].AddNode(widget);

		public void AddBubble(Widget bubble) => bubbles.AddNode(bubble);

		/// <summary>
		/// Must be called after adding to or removing from the mask. The block is visible exactly
		/// when DesertMask has at least one child.
		/// </summary>
		public void UpdateSize() => Widget.Visible = desertMask.Nodes.Count > 0;
	}

	/// <summary>
	/// The properties are plain values. They reach the GPU only when Apply copies them into
	/// shaderParams.
	/// </summary>
	internal class DesertMaterial : IMaterial
	{
		public float Radius { get; set; }
		public float R1 { get; set; }
		public float R2 { get; set; }
		public float Intensity { get; set; }
		public Vector2 Dir { get; set; }
		public Vector3 HighlightColor { get; set; }
		public string Id { get; set; }
		public int PassCount => 1;

		private Blending blending;
		private ShaderParams shaderParams;
		private ShaderParams[] shaderParamsArray;
		private ShaderParamKey<float> radiusKey;
		private ShaderParamKey<float> r1Key;
		private ShaderParamKey<float> r2Key;
		private ShaderParamKey<float> intensityKey;
		private ShaderParamKey<Vector2> dirKey;
		private ShaderParamKey<Vector3> highlightColorKey;

		public DesertMaterial(Blending blending)
		{
			this.blending = blending;
			shaderParams = new ShaderParams();
			// Order matters: global parameters such as the projection come first, and this
			// material's own uniforms come after them.
			shaderParamsArray = new[] {
				Renderer.GlobalShaderParams,
				shaderParams,
			};
			// Each key's name has to match a uniform declared in the fragment shader.
			radiusKey = shaderParams.GetParamKey<float>("radius");
			r1Key = shaderParams.GetParamKey<float>("r1");
			r2Key = shaderParams.GetParamKey<float>("r2");
			intensityKey = shaderParams.GetParamKey<float>("intensity");
			dirKey = shaderParams.GetParamKey<Vector2>("dir");
			highlightColorKey = shaderParams.GetParamKey<Vector3>("highlightColor");
		}

		public void Invalidate()
		{
		}

		public void Apply(int pass)
		{
			shaderParams.Set(radiusKey, Radius);
			shaderParams.Set(r1Key, R1);
			shaderParams.Set(r2Key, R2);
			shaderParams.Set(intensityKey, Intensity);
			shaderParams.Set(dirKey, Dir);
			shaderParams.Set(highlightColorKey, HighlightColor);
			PlatformRenderer.SetBlendState(blending.GetBlendState());
			PlatformRenderer.SetShaderParams(shaderParamsArray);
			PlatformRenderer.SetShaderProgram(DesertShaderProgram.Instance);
		}

		/// <summary>
		/// Builds a fresh instance with its own ShaderParams, so clones do not share uniform
		/// storage.
		/// </summary>
		public IMaterial Clone() =>
			new DesertMaterial(blending) { Radius = Radius, R1 = R1, R2 = R2, Intensity = Intensity, Dir = Dir, HighlightColor = HighlightColor };
	}

	internal class DesertShaderProgram : ShaderProgram
	{
		public static float DefaultRadius = 3.56f;
		public static float DefaultR1 = 0.11f;
		public static float DefaultR2 = -0.08f;
		public static float DefaultGradientDistance = 64.62f;
		public static float DefaultDirection = 252;
		public static float DefaultIntensity = 1.17f;
		public static Color4 DefaultHighlightColor = new Color4(251, 212, 160, 255);

		private static readonly string vertexShaderText =
			@"
				attribute vec4 inPos;
				attribute vec4 inColor;
				attribute vec2 inTexCoords1;
				attribute vec2 inTexCoords2;

				uniform mat4 matProjection;

				varying lowp vec4 color;
				varying lowp vec2 texCoords1;
				varying lowp vec2 texCoords2;

				void main()
				{
					gl_Position = matProjection * inPos;
					color = inColor;
					texCoords1 = inTexCoords1;
					texCoords2 = inTexCoords2;
				}
				";

		/// <summary>
		/// The fragment shader samples the mask's alpha twice, shifted along -dir. The first sample
		/// is scaled by r1, and the second by r2 with its x shift scaled by intensity. Their
		/// difference hm blends the texture toward highlightColor. For example, radius 3.56 and r1
		/// 0.11 give a shift of about 0.0039·dir in texture coordinates. The result is multiplied
		/// by the mask, so areas with zero mask come out fully transparent.
		/// </summary>
		private static readonly string fragmentShaderText =
			@"
				varying lowp vec4 color;
				varying lowp vec2 texCoords1;
				varying lowp vec2 texCoords2;

				uniform lowp sampler2D tex1;
				uniform lowp sampler2D tex2;
				uniform mediump float radius;
				uniform lowp vec2 dir;
				uniform lowp float intensity;
				uniform lowp vec3 highlightColor;
				uniform lowp float r1;
				uniform lowp float r2;

				lowp float LookUpTex(lowp float radiusScale, lowp float xShift)
				{
					lowp vec2 shift = -dir * radius * 0.01 * vec2(xShift, 1.);
					return texture2D(tex2, texCoords2 + shift * radiusScale).a;
				}

				void main() {
					lowp vec4 c = texture2D(tex1, texCoords1);
					lowp vec4 mask = texture2D(tex2, texCoords2);

					lowp float hm;
					hm = LookUpTex(r1, 1.) - LookUpTex(r2, intensity);

					gl_FragColor = mix(c, vec4(highlightColor, c.a), hm) * mask;
				}
				";

		private static DesertShaderProgram instance;

		/// <summary>
		/// Created on first use and then reused by every DesertMaterial.
		/// </summary>
		public static DesertShaderProgram Instance => instance ?? (instance = new DesertShaderProgram());

		public DesertShaderProgram() : base(CreateShaders(), ShaderPrograms.Attributes.GetLocations(), ShaderPrograms.GetSamplers())
		{
		}

		private static Shader[] CreateShaders() => new Shader[] {
			new VertexShader(vertexShaderText.Replace('$', '#')),
			new FragmentShader(fragmentShaderText.Replace('$', '#')),
		};
	}

	/// <summary>
	/// Holds no state beyond its blending, so GetInstance shares one instance for each blending
	/// value.
	/// </summary>
	public class InvertedSilhuetteMaterial : IMaterial
	{
		private Blending blending;
		private ShaderParams[] shaderParamsArray = new[] {
			Renderer.GlobalShaderParams,
		};

		public string Id { get; set; }
		public int PassCount => 1;

		private InvertedSilhuetteMaterial(Blending blending)
		{
			this.blending = blending;
		}

		private static Dictionary<Blending, InvertedSilhuetteMaterial> instanceCache = new Dictionary<Blending, InvertedSilhuetteMaterial>();

		public static InvertedSilhuetteMaterial GetInstance(Blending blending)
		{
			// The lock keeps concurrent callers from adding the same blending key twice.
			lock (instanceCache)
			{
				InvertedSilhuetteMaterial material;
				if (!instanceCache.TryGetValue(blending, out material)) {
					material = new InvertedSilhuetteMaterial(blending);
					instanceCache.Add(blending, material);
				}
				return material;
			}
		}

		public void Apply(int pass)
		{
			PlatformRenderer.SetBlendState(blending.GetBlendState());
			PlatformRenderer.SetShaderParams(shaderParamsArray);
			PlatformRenderer.SetShaderProgram(InvertedSilhuetteShaderProgram.Instance);
		}

		public void Invalidate()
		{
		}

		/// <summary>
		/// Returns itself, since the instance is shared and has nothing per-use to copy.
		/// </summary>
		public IMaterial Clone() => this;
	}

	public class InvertedSilhuetteShaderProgram : ShaderProgram
	{
		private static readonly string vertexShaderText =
			@"
				attribute vec4 inPos;
				attribute vec4 inColor;
				attribute vec2 inTexCoords1;
				attribute vec2 inTexCoords2;

				uniform mat4 matProjection;

				varying lowp vec4 color;
				varying lowp vec2 texCoords1;
				varying lowp vec2 texCoords2;

				void main()
				{
					gl_Position = matProjection * inPos;
					color = inColor;
					texCoords1 = inTexCoords1;
					texCoords2 = inTexCoords2;
				}
				";

		/// <summary>
		/// Keeps the texture's colour and multiplies its alpha by (1 − mask alpha). For example, a
		/// mask alpha of 0.25 leaves 75% of the texture's alpha, and a fully opaque mask hides it
		/// entirely.
		/// </summary>
		private static readonly string fragmentShaderText =
			@"
				varying lowp vec4 color;
				varying lowp vec2 texCoords1;
				varying lowp vec2 texCoords2;

				uniform lowp sampler2D tex1;
				uniform lowp sampler2D tex2;

				void main() {
					lowp vec4 c = texture2D(tex1, texCoords1);
					lowp vec4 mask = texture2D(tex2, texCoords2);

					gl_FragColor = c * vec4(vec3(1.), 1. - mask.a);
				}
				";

		private static InvertedSilhuetteShaderProgram instance;

		/// <summary>
		/// Created once and shared by all cached materials. The private constructor allows no other
		/// way to create one.
		/// </summary>
		public static InvertedSilhuetteShaderProgram Instance => instance ?? (instance = new InvertedSilhuetteShaderProgram());

		private InvertedSilhuetteShaderProgram() : base(CreateShaders(), ShaderPrograms.Attributes.GetLocations(), ShaderPrograms.GetSamplers())
		{
		}

		private static Shader[] CreateShaders() => new Shader[] {
			new VertexShader(vertexShaderText.Replace('$', '#')),
			new FragmentShader(fragmentShaderText.Replace('$', '#')),
		};
	}
}
