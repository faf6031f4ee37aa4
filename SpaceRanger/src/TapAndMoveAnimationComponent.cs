/*
 * A tap animation with one fixed marker that also moves the animated widget to the pointer
 * position.
 */
using Lime;
using Yuzu;
using Button = Lime.Button;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	[AllowedComponentOwnerTypes(typeof(Button))]
	public class TapAndMoveAnimationComponent : TapAnimationComponent
	{
		[YuzuMember]
		public string NodeAnimation { get; set; }
		public override string GetNextNodeAnimation()
		{
			return NodeAnimation;
		}

		public override bool TryRunAnimation(bool requiredOnScreenCheck = true)
		{
			// Runs only when called without the on-screen check, as OnClick does. The pointer is
			// mapped through the parent widget's inverted local-to-world transform.
			if (requiredOnScreenCheck || !base.TryRunAnimation(false)) return false;
			if (AnimationNode is Widget animatedWidget)
			{
				var mousePosition = animatedWidget.ParentWidget.LocalToWorldTransform.CalcInversed().TransformVector(Window.Current.Input.MousePosition);
				animatedWidget.Position = mousePosition;
			}
			return true;
		}
	}
}
