/*
 * Keeps a snapshot of a widget's size and position, plus copies of its Size and Position
 * animators, alongside two serialized enum settings, Behavior and Direction.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	public class AdjustedUiComponent : NodeComponent
	{
		public enum AvoidingBehavior
		{
			ChangePosition,
			ChangeSize,
			ChangeBothPositionAndSize,
			None
		}
		
		public enum OffsetDirection
		{
			Down,
			Up
		}
		
		[YuzuMember]
		public AvoidingBehavior Behavior { get; set; }
		
		[YuzuMember]
		public OffsetDirection Direction { get; set; }
		
		public Vector2 Size;
		public Vector2 Position;
		
		public Vector2Animator SizeAnimator;
		public Vector2Animator PositionAnimator;

		public void SaveTransform(Widget widget)
		{
			Size = widget.Size;
			Position = widget.Position;
            
			widget.Animators.TryFind("Size", out var animatorSize);
			widget.Animators.TryFind("Position", out var animatorPosition);
			// Clones are stored so later edits to the widget's own animators do not change the
			// snapshot. A missing animator leaves its field null.
			SizeAnimator = animatorSize?.Clone() as Vector2Animator;
			PositionAnimator = animatorPosition?.Clone() as Vector2Animator;
		}
		
		/// <summary>
		/// Reuses a component already on the widget, overwriting its previous snapshot.
		/// </summary>
		public static AdjustedUiComponent SaveWidgetTransform(Widget widget)
		{
			var savedTransform = widget.Components.GetOrAdd<AdjustedUiComponent>();
			savedTransform.SaveTransform(widget);
			return savedTransform;
		}
	}
}
