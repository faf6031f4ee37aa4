/*
 * Lets a node set the visibility of descendants picked by id. Each Element resolves its id against
 * the animation host of its owner and writes its flag onto a Widget or Node3D, first restoring the
 * previous target to visible whenever the id or owner changes. The component gives every element
 * its element list as owner when it gets an owner node and clears it when it loses one. It
 * reapplies all flags on the first Update after that.
 */
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	public class DescendantsVisibilityComponent : NodeBehavior
	{
		public class Element : IAnimable
		{
			private bool visible = true;
			private NodeReference<Node> nodeRef = new NodeReference<Node>(string.Empty);
			private IAnimable owner;
			private string id;

			public IAnimable Owner {
				get => owner;
				set {
					owner?.UnbindAnimators();
					// Before switching owner, the current target is set back to visible so it is
					// not left hidden once the element stops pointing at it.
					RevertChanges();
					owner = value;
					owner?.UnbindAnimators();
					SetVisibility(visible);
				}
			}

			public Node Node {
				get {
					if (string.IsNullOrEmpty(id) || Owner == null) {
						return null;
					}
					var animationHost = (Node)Owner.GetAnimationHost();
					if (animationHost == null) {
						return null;
					}
					return nodeRef.GetNode(animationHost);
				}
			}
			
			[YuzuMember]
			public string Id {
				get => id;
				set {
					RevertChanges();
					id = value;
					nodeRef.Id = id;
					SetVisibility(visible);
				}
			}

			[YuzuMember]
			public bool Visible {
				get => visible;
				set {
					visible = value;
					SetVisibility(visible);
				}
			}

			private void SetVisibility(bool value) {
				var node = Node;
				if (node == null) {
					return;
				}

				// Only Widget and Node3D get their flag set here; any other node type is left
				// untouched.
				switch (node)
				{
					case Widget widget:
						widget.Visible = value;
						break;
					case Node3D node3D:
						node3D.Visible = value;
						break;
				}
			}

			private void RevertChanges() {
				SetVisibility(true);
			}

			public IAnimable Clone() {
				var clone = (Element)MemberwiseClone();
				// The clone needs its own reference with the same id, and no owner, so it does not
				// touch the original's target until the component assigns one.
				clone.nodeRef = new NodeReference<Node>(clone.id);
				clone.owner = null;
				return clone;
			}
		}

		public override int Order => -1000100;

		[YuzuMember]
		public AnimableList<Element> Elements { get; }

		public bool IsAwoken { get; private set; }

		public DescendantsVisibilityComponent() {
			Elements = new AnimableList<Element> { Owner = this };
		}

		public override void Update(float delta) {
			if (IsAwoken) {
				return;
			}
			foreach (var element in Elements) {
				element.Visible = element.Visible;
			}
			IsAwoken = true;
		}

		protected override void OnOwnerChanged(Node oldOwner) {
			base.OnOwnerChanged(oldOwner);

			if (oldOwner != null) {
				foreach (var element in Elements) {
					element.Owner = null;
				}
			}

			if (Owner != null) {
				foreach (var element in Elements) {
					element.Owner = Elements;
				}
			}

			IsAwoken = false;
		}

		public override NodeComponent Clone() {
			var clone = new DescendantsVisibilityComponent();
			foreach (var element in Elements) {
				clone.Elements.Add((Element)element.Clone());
			}
			clone.IsAwoken = false;
			return clone;
		}
	}
}
