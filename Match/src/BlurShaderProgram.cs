/*
 * Builds one shared GPU shader program that blurs a texture along a single direction. The vertex
 * stage passes position, color and texture coordinates through unchanged. The fragment stage takes
 * nine samples along dir, weights them symmetrically and multiplies the sum by the vertex color.
 * Callers reach the program only through GetInstance.
 */
using Lime;

namespace Match
{
    public class BlurShaderProgram : ShaderProgram
    {
        /// <summary>
        /// Projects each vertex with matProjection and passes the vertex color and first texture
        /// coordinate to the fragment stage.
        /// </summary>
        private static readonly string vertexShaderText = @"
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
				}
				";

        /// <summary>
        /// Sample spacing is radius/resolution in texture coordinates: radius 2 and resolution 512
        /// give 0.00390625, so the outer taps sit ±0.015625 from the centre. dir (1,0) blurs
        /// horizontally and (0,1) vertically. The nine weights add up to 1, so a flat region keeps
        /// its brightness.
        /// </summary>
        private static readonly string fragmentShaderText = @"
				varying lowp vec4 color;
				varying lowp vec2 texCoords1;

				uniform lowp sampler2D tex1;
				uniform mediump float resolution;
				uniform mediump float radius;
				uniform lowp vec2 dir;

				void main() {
					lowp vec4 sum = vec4(0.0);
					lowp vec2 tc = texCoords1;
					mediump float  blur = radius / resolution;
					lowp float  hstep = dir.x;
					lowp float  vstep = dir.y;

					sum += texture2D(tex1, vec2(tc.x - 4.0*blur*hstep, tc.y - 4.0*blur*vstep)) * 0.0162162162;
					sum += texture2D(tex1, vec2(tc.x - 3.0*blur*hstep, tc.y - 3.0*blur*vstep)) * 0.0540540541;
					sum += texture2D(tex1, vec2(tc.x - 2.0*blur*hstep, tc.y - 2.0*blur*vstep)) * 0.1216216216;
					sum += texture2D(tex1, vec2(tc.x - 1.0*blur*hstep, tc.y - 1.0*blur*vstep)) * 0.1945945946;
	
					sum += texture2D(tex1, vec2(tc.x, tc.y)) * 0.2270270270;
	
					sum += texture2D(tex1, vec2(tc.x + 1.0*blur*hstep, tc.y + 1.0*blur*vstep)) * 0.1945945946;
					sum += texture2D(tex1, vec2(tc.x + 2.0*blur*hstep, tc.y + 2.0*blur*vstep)) * 0.1216216216;
					sum += texture2D(tex1, vec2(tc.x + 3.0*blur*hstep, tc.y + 3.0*blur*vstep)) * 0.0540540541;
					sum += texture2D(tex1, vec2(tc.x + 4.0*blur*hstep, tc.y + 4.0*blur*vstep)) * 0.0162162162;

					gl_FragColor = color * sum;
				}
				";

        /// <summary>
        /// The private constructor means the only way to get an instance is GetInstance.
        /// </summary>
        private BlurShaderProgram() : base(CreateShaders(), ShaderPrograms.Attributes.GetLocations(), ShaderPrograms.GetSamplers()) { }

        private static Shader[] CreateShaders()
        {
            return new Shader[] {
                new VertexShader(vertexShaderText.Replace('$', '#')),
                new FragmentShader(fragmentShaderText.Replace('$', '#')),
            };
        }

        /// <summary>
        /// Created on the first GetInstance call and returned by every later call.
        /// </summary>
        private static BlurShaderProgram instance;

        public static BlurShaderProgram GetInstance()
        {
            if (instance == null)
            {
                instance = new BlurShaderProgram();
            }
            return instance;
        }
    }
}
