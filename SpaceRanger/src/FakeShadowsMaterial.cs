/*
 * Material that draws in one pass with a fake-shadows shader program chosen by FakeShadowsShaderId
 * and RequireCutBlack, passing a scaled step vector as the "step" uniform together with the global
 * renderer parameters.
 */
using Lime;

namespace SpaceRanger
{
	public class FakeShadowsMaterial : IMaterial
	{
		public FakeShadowsShaderId FakeShadowsShaderId { get; set; }
		public bool RequireCutBlack { get; set; }
		public string Id { get; set; }
		public int PassCount => 1;

		public float Radius { get; set; } = 1f;

		public Vector2 Step { get; set; } = Vector2.One / 128f;

		private readonly Blending blending;
		private readonly ShaderParams[] shaderParamsArray;
		private readonly ShaderParams shaderParams;
		private readonly ShaderParamKey<Vector2> stepKey;


		public FakeShadowsMaterial() : this(Blending.Alpha)
		{
		}

		public FakeShadowsMaterial(Blending blending)
		{
			this.blending = blending;
			shaderParams = new ShaderParams();
			shaderParamsArray = new[] { Renderer.GlobalShaderParams, shaderParams };
			stepKey = shaderParams.GetParamKey<Vector2>("step");
		}

		public void Apply(int pass)
		{
			// The uniform is Radius times Step; with Radius 2 and the default Step of 1/128 per
			// axis it becomes (1/64, 1/64).
			shaderParams.Set(stepKey, Radius * Step);
			PlatformRenderer.SetBlendState(blending.GetBlendState());
			PlatformRenderer.SetShaderProgram(FakeShadowsShaderProgram.GetInstance(FakeShadowsShaderId, RequireCutBlack));
			PlatformRenderer.SetShaderParams(shaderParamsArray);
		}

		public void Invalidate() {
		}

		public IMaterial Clone()
		{
			// Copies the settings into a new instance so the clone gets its own shader parameters.
			return new FakeShadowsMaterial(blending)
			{
				Radius = Radius,
				FakeShadowsShaderId = FakeShadowsShaderId,
				RequireCutBlack = RequireCutBlack,
				Step = Step
			};
		}
	}
}
