/*
 * Plays a list of markers in turn, advancing to the next name each time one is requested.
 */
using System.Collections.Generic;
using Lime;
using Yuzu;
using Button = Lime.Button;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	[AllowedComponentOwnerTypes(typeof(Button))]
	public class TapSeveralAnimationsComponent : TapAnimationComponent
	{
		private int currentAnimationIndex = 0;

		public override string GetNextNodeAnimation()
		{
			// An empty list yields an empty name, so the marker lookup fails and logs. With three
			// names the index runs 0, 1, 2, 0.
			if (NodeAnimations.Count == 0) return string.Empty;
			string result = NodeAnimations[currentAnimationIndex];
			currentAnimationIndex = (currentAnimationIndex + 1) % NodeAnimations.Count;
			return result;
		}

		[YuzuMember]
		public List<string> NodeAnimations { get; set; } = new List<string>();
	}
}
