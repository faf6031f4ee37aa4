/*
 * Keeps a 2D widget placed over a 3D node on every update. Both nodes are looked up by id from the
 * parent and cached. The 3D node's world position is projected to the screen and mapped into the
 * widget's parent space. Changing either id, or cloning, clears the cache so the next update looks
 * the nodes up again.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterNode]
	public class AttachWidgetToNode3D : Node
	{
		private string widgetId;
		private string node3DId;

		[YuzuMember]
		public bool Enabled { get; set; } = true;

		[YuzuMember]
		public string WidgetId
		{
			get => widgetId;
			set
			{
				// Only a real change drops the cache, so assigning the same id keeps the resolved
				// nodes.
				if (widgetId != value) {
					widgetId = value;
					DropCache();
				}
			}
		}
		
		[YuzuMember]
		public string Node3DId
		{
			get => node3DId;
			set
			{
				if (node3DId != value) {
					node3DId = value;
					DropCache();
				}
			}
		}

		public Widget Widget { get; private set; }

		public Node3D Node3D { get; private set; }

		public override void Update(float delta)
		{
			base.Update(delta);

			if (!Enabled) {
				return;
			}

			// A lookup runs only while the cached reference is null, so a failed lookup is retried
			// and logged on every update.
			if (Widget == null && !string.IsNullOrEmpty(WidgetId) && Parent != null) {
				Widget = Parent.TryFind<Widget>(WidgetId);
			}

			if (Node3D == null && !string.IsNullOrEmpty(Node3DId) && Parent != null) {
				Node3D = Parent.TryFind<Node3D>(Node3DId);
			}

			if (Widget == null) {
				Logger.Write($"{nameof(AttachWidgetToNode3D)}: unknown Widget \"{WidgetId}\".");
				return;
			}
			if (Node3D == null) {
				Logger.Write($"{nameof(AttachWidgetToNode3D)}: unknown Node3D \"{Node3DId}\".");
				return;
			}

			// While either node is hidden, the widget keeps its last position.
			if (Widget.GloballyVisible && Node3D.GloballyVisible) {
				var screenCoordinates = Node3D.Viewport.WorldToScreenPoint(Node3D.GlobalTransform.Translation);
				// Translating to the screen point and then applying the inverse of the parent's
				// local-to-world transform gives that point in the parent's local space; the image
				// of the origin becomes the widget position.
				var transform = Matrix32.Translation(screenCoordinates) * Widget.ParentWidget.LocalToWorldTransform.CalcInversed();
				Widget.Position = transform.TransformVector(Vector2.Zero);
			}
		}

		private void DropCache()
		{
			Widget = null;
			Node3D = null;
		}

		/// <summary>
		/// Draws nothing; the node works only through Update.
		/// </summary>
		public override void AddToRenderChain(RenderChain chain)
		{
		}

		protected override Node CloneInternal()
		{
			AttachWidgetToNode3D clone = (AttachWidgetToNode3D)base.CloneInternal();
			// The clone resolves its own targets instead of sharing the source's nodes.
			clone.DropCache();
			return clone;
		}
	}
}
