/*
 * A serialized shadow quality that a node requires, where zero means no requirement.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	public class QualityRequirementsComponent : NodeComponent
	{
		public enum ShadowQuality
		{
			NoRequirements = 0,
			Low = 1,
			Medium = 2
		}
		
		[YuzuMember]
		public ShadowQuality Shadows { get; set; }
	}
}
