/*
 * A serialized building index counted from 1; the editor warns on values below 1.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	public class UnlockByKeyBuildingComponent : NodeComponent
	{
		[YuzuMember]
		[TangerineValidRange(1, int.MaxValue, WarningLevel = ValidationResult.Warning)]
		public int Index { get; set; } = 1;
	}
}
