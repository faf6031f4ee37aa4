/*
 * Builds and caches blur shader programs for the shadow texture. The fragment shader is generated
 * from a square Gaussian weight table, with one texture read per weight. It sums the alpha values
 * into the output alpha, while the RGB comes from the vertex colour. Programs are cached per
 * kernel and cut-black flag, so GetInstance builds each pair once. With cut-black on, the sum is
 * zeroed where all of the centre texel's RGB channels are at or below the threshold.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using Lime;

namespace SpaceRanger
{
	public class FakeShadowsShaderProgram : Lime.ShaderProgram
	{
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
			}
			";

		private const string FragmentShaderPart1 = @"
			varying lowp vec4 color;
			varying lowp vec2 texCoords1;

			uniform lowp sampler2D tex1;
			uniform lowp vec2 step;

			void main() {
				lowp float sum = 0.0;
";


		/// <summary>
		/// nonBlackCheck is the sign of a sum of non-negative terms: 1 if any channel exceeds the
		/// threshold, otherwise 0.
		/// </summary>
		private const string FragmentShaderAllocationsCutBlack = @"
				lowp vec4 selfColor = texture2D(tex1, texCoords1);
				lowp float nonBlackCheck = sign(max(0.0, selfColor.r - 0.01176471) + max(0.0, selfColor.g - 0.01176471) + max(0.0, selfColor.b - 0.01176471));
			";

		/// <summary>
		/// {0} is the weight and {1} an offset expression ending in an operator, giving e.g.
		/// texCoords1 - step or texCoords1 + vec2(-1.000000, +0.500000) * step.
		/// </summary>
		private const string FragmentShaderSummNeighborFormat = @"				sum += texture2D(tex1, texCoords1 {1} step).a * {0};
";

		private const string FragmentShaderSummSelfFormat = @"				sum += texture2D(tex1, texCoords1).a * {0};
";

		private const string FragmentShaderSummSelfCutBlackFormat = @"				sum += selfColor.a * {0};
";

		private const string FragmentShaderPart2 = @"
				gl_FragColor = color * vec4(1.0, 1.0, 1.0, sum);
			}
			";

		private const string FragmentShaderPart2CutBlack = @"
				gl_FragColor = color * vec4(1.0, 1.0, 1.0, sum * nonBlackCheck);
			}
			";

		/// <summary>
		/// Every table is odd-sized, so the centre is a single weight read from the unshifted
		/// coordinate.
		/// </summary>
		private static readonly Dictionary<FakeShadowsShaderId, float[,]> gaussKernelsWeights = new Dictionary<FakeShadowsShaderId, float[,]> {
			{ FakeShadowsShaderId.GaussTwoDimensionalWith3Samples, new float[,] {{ 0.077847f, 0.123317f, 0.077847f },
																				 { 0.123317f, 0.195346f, 0.123317f },
																				 { 0.077847f, 0.123317f, 0.077847f }} },

			{ FakeShadowsShaderId.GaussTwoDimensionalWith5Samples, new float[,] {{ 0.003765f, 0.015019f, 0.023792f, 0.015019f, 0.003765f },
																				 { 0.015019f, 0.059912f, 0.094907f, 0.059912f, 0.015019f },
																				 { 0.023792f, 0.094907f, 0.150342f, 0.094907f, 0.023792f },
																				 { 0.015019f, 0.059912f, 0.094907f, 0.059912f, 0.015019f },
																				 { 0.003765f, 0.015019f, 0.023792f, 0.015019f, 0.003765f }} }
		};

		private static readonly Dictionary<int, FakeShadowsShaderProgram> instances = new Dictionary<int, FakeShadowsShaderProgram>(gaussKernelsWeights.Count);

		private static int GetInstanceKey(FakeShadowsShaderId fakeShadowsShaderId, bool requireCutBlack)
		{
			// The shader id fills the low bits and the cut-black flag is bit 8; e.g. an id of
			// value 1 with cut-black gives 1 | 256 = 257.
			return (int)fakeShadowsShaderId | ((requireCutBlack ? 1 : 0) << 8);
		}

		public static FakeShadowsShaderProgram GetInstance(FakeShadowsShaderId fakeShadowsShaderId = FakeShadowsShaderId.GaussTwoDimensionalWith3Samples, bool requireCutBlack = false)
		{
			var key = GetInstanceKey(fakeShadowsShaderId, requireCutBlack);
			FakeShadowsShaderProgram instance;
			if (!instances.TryGetValue(key, out instance)) {
				instances[key] = instance = new FakeShadowsShaderProgram(fakeShadowsShaderId, requireCutBlack);
			}
			return instance;
		}

		private FakeShadowsShaderProgram(FakeShadowsShaderId fakeShadowsShaderId, bool requireCutBlack)
			: base(CreateShaders(fakeShadowsShaderId, requireCutBlack), ShaderPrograms.Attributes.GetLocations(), ShaderPrograms.GetSamplers())
		{
		}

		static Shader[] CreateShaders(FakeShadowsShaderId fakeShadowsShaderId, bool requireCutBlack)
		{
			// Capacity covers only the fixed parts; the per-sample lines grow the builder further.
			var fragmentShaderBuilder = new StringBuilder(FragmentShaderPart1.Length + (requireCutBlack ? FragmentShaderAllocationsCutBlack.Length : 0) + (requireCutBlack ? FragmentShaderPart2CutBlack.Length : FragmentShaderPart2.Length));

			fragmentShaderBuilder.Append(FragmentShaderPart1);
			if (requireCutBlack) {
				fragmentShaderBuilder.Append(FragmentShaderAllocationsCutBlack);
			}

			var weights = gaussKernelsWeights[fakeShadowsShaderId];
			var size = weights.GetLength(0);
			// 1 for the 3x3 kernel, 2 for the 5x5.
			var middle = size / 2;

			for (var row = 0; row < size; row++) {
				for (var col = 0; col < size; col++) {
					// Invariant culture keeps a dot as the decimal separator, which GLSL literals
					// need.
					var weightString = weights[row, col].ToString("F6", CultureInfo.InvariantCulture);

					if (row == middle && col == middle) {
						fragmentShaderBuilder.Append(string.Format(requireCutBlack ? FragmentShaderSummSelfCutBlackFormat : FragmentShaderSummSelfFormat, weightString));
					} else {
						// Offsets are divided by middle, so the outer ring sits one step away: in
						// 5x5, row 0, col 3 gives dx = -1 and dy = 0.5.
						var dx = (float)(row - middle) / middle;
						var dy = (float)(col - middle) / middle;

						var dxSign = dx < 0 ? '-' : '+';
						var dySign = dy < 0 ? '-' : '+';

						var dxAbs = Mathf.Abs(dx);
						var dyAbs = Mathf.Abs(dy);

						string lengthString;

						// Equal diagonal offsets collapse to a scalar multiple of step, and a
						// magnitude of 1 becomes a bare sign; e.g. row 0, col 0 gives texCoords1 -
						// step.
						if (dxSign == dySign && Math.Abs(dxAbs - dyAbs) < 1e-6f) {
							if (Math.Abs(dxAbs - 1) < 1e-6f) {
								lengthString = string.Format("{0}", dxSign);
							} else {
								lengthString = string.Format("{0}{1} * ", dxSign, dxAbs.ToString("F6", CultureInfo.InvariantCulture));
							}
						} else {
							// Mixed offsets, such as dx = -1 with dy = 0.5, need a vec2
							// multiplier.
							lengthString = string.Format("+ vec2({0}{1}, {2}{3}) *", dxSign, dxAbs.ToString("F6", CultureInfo.InvariantCulture), dySign, dyAbs.ToString("F6", CultureInfo.InvariantCulture));
						}

						fragmentShaderBuilder.Append(string.Format(FragmentShaderSummNeighborFormat, weightString, lengthString));
					}
				}
			}

			// The closing part writes the alpha sum, masked by nonBlackCheck when cut-black is on.
			fragmentShaderBuilder.Append(requireCutBlack ? FragmentShaderPart2CutBlack : FragmentShaderPart2);

			return new Shader[] { new VertexShader(VertexShader),
								  new FragmentShader(fragmentShaderBuilder.ToString())
			};
		}
	}
}
