/*
 * Gives a widget or image combiner a sort weight: its Y position in the container's space plus
 * WeightOffset, so Y 120 with offset -20 gives 100. A combiner uses its first arg widget and
 * returns null when it is disabled or has no such arg; other owner types throw.
 */
using System;
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	[MutuallyExclusiveDerivedComponents]
	[AllowedComponentOwnerTypes(typeof(Widget), typeof(ImageCombiner))]
	public class RenderSortElementComponent : NodeComponent
	{
		[YuzuMember]
		public float WeightOffset { get; set; }

		public float? GetWeight(Widget sortContainer) {
			float weight;
			switch (Owner)
			{
				case ImageCombiner imageCombiner:
					if (!imageCombiner.Enabled || !imageCombiner.GetArgs(out var arg1, out var _) || !(arg1 is Widget argWidget))
					{
						return null;
					}
					weight = argWidget.CalcPositionInSpaceOf(sortContainer).Y;
					break;
				case Widget widget:
					weight = widget.CalcPositionInSpaceOf(sortContainer).Y;
					break;
				default:
					throw new NotSupportedException();
			}
			return weight + WeightOffset;
		}
	}
}
