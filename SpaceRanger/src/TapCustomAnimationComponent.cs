/*
 * A button tap component whose overrides name no next animation and report every run attempt as a
 * success without running anything.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	[AllowedComponentOwnerTypes(typeof(Lime.Button))]
	public class TapCustomAnimationComponent : TapAnimationComponent
	{
		public override string GetNextNodeAnimation() { return null; }
		public override bool TryRunAnimation(bool requiredOnScreenCheck = true) { return true; }
	}
}
