using Lime;

namespace Match.ScreensAndDialogs.Map
{

    /// <summary>
    /// A presenter for a widget with Transparent hit testing that reaches 512 units past each edge,
    /// so a drag that starts outside the visible map is still caught.
    /// </summary>
    public class CustomMapPresenter : IPresenter
    {
        /// <summary>
        /// Additional space in taskbar dimensions. In context of taskbar of scene widget,
        /// it makes scene widget hit testable even where outside of left, right, top and
        /// bottom borders the business (visible part) part of the scene resides, which
        /// could make the scene stuck while dragging on larger screens.
        /// <see cref="DefaultPresenter.PartialHitTest(Node, ref HitTestArgs)"/>
        /// </summary>
        private static Vector2 borderDragOffset = Vector2.One * 512.0f;

        public RenderObject GetRenderObject(Node node)
        {
            return DefaultPresenter.Instance.GetRenderObject(node);
        }

        public bool PartialHitTest(Node node, ref HitTestArgs args)
        {
            var w = node as Widget;
            // Only a Widget with HitTestMethod.Transparent may use this presenter; anything else
            // throws.
            if (w == null) throw new System.InvalidOperationException();
            if (w.HitTestMethod != HitTestMethod.Transparent)
            {
                throw new System.InvalidOperationException();
            }
            Node n = node;
            while (n != null)
            {
                var behavior = n.AsWidget?.HitTestMethod ?? HitTestMethod.Visible;
                // An ancestor with BoundingRect or Transparent hit testing cancels the hit, so
                // only this widget extends the area.
                if (behavior == HitTestMethod.BoundingRect || (n != node && behavior == HitTestMethod.Transparent)) return false;
                if (n.HitTestTarget) break;
                n = n.Parent;
            }
            if (n == null) return false;
            var tbInvWorldTransform = w.LocalToWorldTransform;
            tbInvWorldTransform = tbInvWorldTransform.CalcInversed();
            var pt = tbInvWorldTransform.TransformVector(args.Point);
            // Adding the offset here, with the lower bound at -offset, widens both sides. For
            // example, a 1000-wide widget accepts X from -512 up to 1512.
            var taskbarSize = w.Size + borderDragOffset;
            // Negative sizes mirror the point, so flipped widgets are tested in the same way.
            if (taskbarSize.X < 0)
            {
                pt.X = -pt.X;
                taskbarSize.X = -taskbarSize.X;
            }
            if (taskbarSize.Y < 0)
            {
                pt.Y = -pt.Y;
                taskbarSize.Y = -taskbarSize.Y;
            }
            if (pt.X >= -borderDragOffset.X && pt.Y >= -borderDragOffset.Y &&
                pt.X < taskbarSize.X && pt.Y < taskbarSize.Y)
            {
                args.Node = n;
                return true;
            }
            return false;
        }

        public IPresenter Clone()
        {
            throw new System.NotSupportedException();
        }
    }
}
