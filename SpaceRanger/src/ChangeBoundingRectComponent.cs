/*
 * Gives its owner widget a custom bounding rectangle that extends the widget's own bounds by four
 * margins. Each margin setter, an owner change and cloning raise a flag. LateUpdate then rebuilds
 * BoundingRect once and widens the parent's bounds.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
    [AllowedComponentOwnerTypes(typeof(Widget))]
    public class ChangeBoundingRectComponent : NodeBehavior
    {
        [YuzuMember]
        public float Left
        {
            get { return left; }
            set
            {
                left = value;
                requiredCalculateBoundingRect = true;
            }
        }

        [YuzuMember]
        public float Top
        {
            get { return top; }
            set
            {
                top = value;
                requiredCalculateBoundingRect = true;
            }
        }

        [YuzuMember]
        public float Right
        {
            get { return right; }
            set
            {
                right = value;
                requiredCalculateBoundingRect = true;
            }
        }

        [YuzuMember]
        public float Bottom
        {
            get { return bottom; }
            set
            {
                bottom = value;
                requiredCalculateBoundingRect = true;
            }
        }
        
        /// <summary>
        /// Stays raised while view culling is off, so the rect is built as soon as culling is
        /// enabled. A later change to the widget's size alone does not raise it.
        /// </summary>
        private bool requiredCalculateBoundingRect;
        private float left;
        private float top;
        private float right;
        private float bottom;

        protected override void OnOwnerChanged(Node oldOwner)
        {
            base.OnOwnerChanged(oldOwner);
            requiredCalculateBoundingRect = true;
        }

        public override void LateUpdate(float delta)
        {
            if (!Widget.EnableViewCulling || !requiredCalculateBoundingRect) return;
            var widget = (Widget)Owner;
            // Left and Top offset the origin, while Right and Bottom extend the far edge. A widget
            // 100 by 50 with margins -10, -5, 10, 5 gets (-10, -5) to (110, 55).
            widget.BoundingRect = new Rectangle(Left, Top, widget.Width + Right, widget.Height + Bottom);
            widget.ExpandParentBoundingRect();
            requiredCalculateBoundingRect = false;
        }

        public override NodeComponent Clone()
        {
			var component = (ChangeBoundingRectComponent)base.Clone();
		    // The copy rebuilds the rect for its own owner on its first LateUpdate.
		    component.requiredCalculateBoundingRect = true;
			return component;
        }
    }
}
