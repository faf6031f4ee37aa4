/*
 * Shader program for glass refraction. The vertex shader applies the projection to positions and
 * forwards two colours and two sets of texture coordinates. The fragment shader samples tex2 to
 * get an offset that displaces the tex1 lookup.
 */
using Lime;

namespace SpaceRanger
{
	public class GlassRefractionShaderProgram : ShaderProgram
	{
		private const string VertexShader = @"
			attribute vec4 inPos;
			attribute vec4 inPos2;
			attribute vec4 inColor;
			attribute vec4 inColor2;
			attribute vec2 inTexCoords1;
			attribute vec2 inTexCoords2;

			uniform mat4 matProjection;

			varying lowp vec4 color;
			varying lowp vec4 color2;
			varying lowp vec2 texCoords1;
			varying lowp vec2 texCoords2;

			void main()
			{
				gl_Position = matProjection * inPos;
				color = inColor;
				color2 = inColor2;
				texCoords1 = inTexCoords1;
				texCoords2 = inTexCoords2;
			}";

		/// <summary>
		/// The offset is the red and green of tex2 minus 0.5, scaled by tex2 alpha, color2 alpha
		/// and strength. With rg = (0.75, 0.5) it points along +x only, and it is zero wherever
		/// tex2 alpha is zero.
		/// </summary>
		private const string FragmentShader = @"
			varying lowp vec4 color;
			varying lowp vec4 color2;
			varying lowp vec2 texCoords1;
			varying lowp vec2 texCoords2;

			uniform lowp sampler2D tex1;
			uniform lowp sampler2D tex2;
			uniform lowp float strength;

			void main() {
				lowp vec4 reflect = texture2D(tex2, texCoords2);
				lowp vec2 reflectOffset = (reflect.rg - vec2(0.5)) * reflect.a * color2.a * 0.06274509 * strength;
				gl_FragColor = texture2D(tex1, texCoords1 + reflectOffset) * color;
			}";

		private static GlassRefractionShaderProgram instance;

		public static GlassRefractionShaderProgram GetInstance()
		{
			// Created on the first call and reused afterwards.
			return instance ?? (instance = new GlassRefractionShaderProgram());
		}

		private GlassRefractionShaderProgram() : base(CreateShaders(), ShaderPrograms.Attributes.GetLocations(), ShaderPrograms.GetSamplers())
		{
		}

		private static Shader[] CreateShaders()
		{
			return new Shader[] {
				new VertexShader(VertexShader),
				new FragmentShader(FragmentShader)
			};
		}
	}
}
