/*
 * Single-pass material for glass refraction: Apply writes Strength into the "strength" uniform,
 * sets the blend state given at construction and binds the shared GlassRefractionShaderProgram
 * with the global and its own parameters.
 */
using Lime;

namespace SpaceRanger
{
	public class GlassRefractionMaterial : IMaterial
	{
		public string Id { get; set; }
		public int PassCount => 1;

		public float Strength { get; set; } = 1f;

		private readonly Blending blending;
		private readonly ShaderParams[] shaderParamsArray;
		private readonly ShaderParams shaderParams;
		private readonly ShaderParamKey<float> strengthKey;


		public GlassRefractionMaterial() : this(Blending.Alpha)
		{
		}

		public GlassRefractionMaterial(Blending blending)
		{
			this.blending = blending;
			shaderParams = new ShaderParams();
			shaderParamsArray = new[] { Renderer.GlobalShaderParams, shaderParams };
			strengthKey = shaderParams.GetParamKey<float>("strength");
		}

		public void Apply(int pass)
		{
			// Strength is read at each Apply, so a caller can change it between draws of the same
			// material, as the combiner's render object does.
			shaderParams.Set(strengthKey, Strength);
			PlatformRenderer.SetBlendState(blending.GetBlendState());
			PlatformRenderer.SetShaderProgram(GlassRefractionShaderProgram.GetInstance());
			PlatformRenderer.SetShaderParams(shaderParamsArray);
		}

		public void Invalidate() {
		}

		public IMaterial Clone()
		{
			return new GlassRefractionMaterial(blending)
			{
				Strength = Strength
			};
		}
	}
}
