/*
 * Provides one shared material that draws textured sprites with alpha blending through its own
 * shader program. Apply sets the blend state and then binds the shared TransparencyShaderProgram.
 * That program's fragment stage tints the texture colour by the vertex colour but takes alpha from
 * the vertex colour alone.
 */
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class TransparencyMaterial : IMaterial
	{
		public static readonly TransparencyMaterial Instance = new TransparencyMaterial();
		
		private TransparencyMaterial() { }

		public string Id { get; set; }
		public int PassCount => 1;
		
		public void Apply(int pass) {
			// Standard alpha blending is used, with the shader working out the output alpha.
			PlatformRenderer.SetBlendState(GraphicsExtensions.GetBlendState(Blending.Alpha, false));
			PlatformRenderer.SetShaderProgram(TransparencyShaderProgram.GetInstance());
		}
		
		public void Invalidate() { }
		/// <summary>
		/// Id is settable on the one shared instance, so a clone shares the same Id, and any change
		/// to it shows through every reference.
		/// </summary>
		public IMaterial Clone() => Instance;
	}

	public class TransparencyShaderProgram : ShaderProgram
	{
		private static TransparencyShaderProgram instance = new TransparencyShaderProgram();

		public static TransparencyShaderProgram GetInstance()
		{
			// Recreated if the static instance is null.
			return instance ?? (instance = new TransparencyShaderProgram());
		}

		private TransparencyShaderProgram() : base(CreateShaders(), ShaderPrograms.Attributes.GetLocations(), ShaderPrograms.GetSamplers()) { }

		private const string VertexShader = @"
			attribute vec4 inPos;
			attribute vec4 inColor;
			attribute vec2 inTexCoords1;

			uniform mat4 matProjection;

			varying lowp vec4 color;
			varying lowp vec2 texCoords1;

			void main()
			{
				gl_Position = matProjection * inPos;
				color = inColor;
				texCoords1 = inTexCoords1;
			}";

		/// <summary>
		/// Texture alpha is dropped: a texel with alpha 0 under a vertex colour with alpha 0.5
		/// still draws at 0.5.
		/// </summary>
		private const string FragmentShader = @"
			uniform lowp sampler2D tex1;

			varying lowp vec4 color;
			varying lowp vec2 texCoords1;

			void main()
			{
				lowp vec4 texColor = texture2D(tex1, texCoords1);
				gl_FragColor = vec4(texColor.rgb * color.rgb, color.a);
			}";

		private static Shader[] CreateShaders() => new Shader[] {
			new VertexShader(VertexShader),
			new FragmentShader(FragmentShader),
		};
	}
}
