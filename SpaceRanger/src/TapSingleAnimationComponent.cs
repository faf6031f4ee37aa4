/*
 * Plays the same configured marker on every tap, relying on the base component's click handling
 * and checks.
 */
using Lime;
using Yuzu;
using Button = Lime.Button;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	[AllowedComponentOwnerTypes(typeof(Button))]
	public class TapSingleAnimationComponent : TapAnimationComponent
	{
		[YuzuMember]
		public string NodeAnimation { get; set; }
		public override string GetNextNodeAnimation()
		{
			return NodeAnimation;
		}
	}
}
