/*
 * Each late update converts RibbonRoll's position into each target's parent space and resizes or
 * moves the optional masks and the locking frame from it. Null targets are skipped, and nothing
 * happens without a RibbonRoll.
 */
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.Map
{
	/// <summary>
	/// Updates ribbon elements positions according to the RibbonRoll widget's position.
	/// Requires a RibbonRoll widget to be set in editor.
	/// </summary>
	[AllowedComponentOwnerTypes(typeof(Widget))]
	public class RibbonPathComponent : NodeBehavior
	{
		public Widget RibbonRoll { get; set; }
		public Widget RibbonPathMask { get; set; }
		public float RibbonPathMaskYOffset { get; set; }
		public Widget LockedMask { get; set; }
		public Image[] LockedMasks { get; set; }
		public float LockedMaskYOffset { get; set; }
		public Frame InputLockingFrame { get; set; }
		public float InputLockingFrameYOffset { get; set; }

		public override void LateUpdate(float delta)
		{
			if (RibbonRoll == null)
				return;
			if (RibbonPathMask != null) {
				var localPos = RibbonRoll.CalcPositionInSpaceOf(RibbonPathMask.ParentWidget);
				// Worked example: mask Y 100, roll at Y 30, offset 10 gives min(100, 80) = 80. The
				// height never exceeds the mask's own Y.
				RibbonPathMask.Height = Mathf.Min(RibbonPathMask.Y, RibbonPathMask.Y - localPos.Y + RibbonPathMaskYOffset);
			}
			if (LockedMask != null) {
				var localPos = RibbonRoll.CalcPositionInSpaceOf(LockedMask.ParentWidget);
				// The height is clamped at zero: a roll at Y 30 with the mask at Y 50 and offset 0
				// gives 0.
				LockedMask.Height = Mathf.Max(0, localPos.Y - LockedMask.Y + LockedMaskYOffset);
			}
			if (InputLockingFrame != null) {
				var localPos = RibbonRoll.CalcPositionInSpaceOf(InputLockingFrame.ParentWidget);
				InputLockingFrame.Height = Mathf.Max(0, localPos.Y - InputLockingFrame.Y + InputLockingFrameYOffset);
				// The frame stays visible only while LockedMask is globally visible. With no
				// LockedMask, it is always visible.
				InputLockingFrame.Visible = LockedMask?.GloballyVisible ?? true;
			}
			if (LockedMasks != null && LockedMasks.Length > 0) {
				// Only the first mask's parent space is used, so every mask is placed at the same
				// Y.
				var localPos = RibbonRoll.CalcPositionInSpaceOf(LockedMasks.First().ParentWidget);
				foreach (var mask in LockedMasks)
					mask.Y = localPos.Y + LockedMaskYOffset;
			}
		}
	}
}
