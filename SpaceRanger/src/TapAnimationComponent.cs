/*
 * Base for button components that play a marker animation on a target node when their button is
 * clicked. Update subscribes OnClick to the owner button once. A click goes through
 * TryRunAnimation, which checks that no earlier run is still active, optionally that the button is
 * on screen, and that the pointer hits an optional clip widget. It then starts the marker chosen
 * by GetNextNodeAnimation. The isAnimationEnded flag blocks new runs until a marker callback or a
 * polling task reports the end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Linq;
using Lime;
using Yuzu;
using Button = Lime.Button;

namespace SpaceRanger
{
	[MutuallyExclusiveDerivedComponents]
	public abstract class TapAnimationComponent : NodeBehavior
	{
		/// <summary>
		/// Every concrete subclass found by reflection in this assembly.
		/// </summary>
		public static readonly IReadOnlyList<Type> Subclasses =
			typeof(TapAnimationComponent).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(TapAnimationComponent))).ToList();

		private bool isAnimationEnded = true;
		private RenderChain renderChain;

		[YuzuMember] public string NodeId { get; set; }
		[YuzuMember] public string HitTestWidgetId { get; set; }
		[YuzuMember] public string Id { get; set; }

		public bool IsUnlockable => !string.IsNullOrEmpty(Id);
		public override int Order => -1000050;
		public bool IsAwoken { get; private set; }
		public event Action Clicked;

		public abstract string GetNextNodeAnimation();

		/// <summary>
		/// The cast needs a Button owner; each shown subclass restricts its owner type to Button.
		/// </summary>
		protected Button Button => (Button)Owner;
		protected Node AnimationNode
		{
			get
			{
				// With no NodeId, the button's parent itself is animated.
				if (!string.IsNullOrEmpty(NodeId))
				{
					return Button.Parent.TryFindNode(NodeId);
				}
				else
				{
					return Button.Parent;
				}
			}
		}

		private void OnClick()
		{
			// Clicks skip the on-screen check, and Clicked fires only when an animation actually
			// started.
			if (TryRunAnimation(false)) Clicked?.Invoke();
		}

		public virtual bool TryRunAnimation(bool requiredOnScreenCheck = true)
		{
			if (!isAnimationEnded || Button.Parent == null) return false;

			if (requiredOnScreenCheck)
			{
				// The button's bounds in root space must overlap the rectangle from (0, 0) with
				// the root's size.
				Rectangle button_rect = Button.CalcAABBInSpaceOf(WidgetContext.Current.Root);
				if (Rectangle.Intersect(button_rect, new Rectangle(Vector2.Zero, WidgetContext.Current.Root.Size)) == Rectangle.Empty) return false;
			}

			var node = AnimationNode;
			if (node == null)
			{
				Logger.Write($"{nameof(TapAnimationComponent)}: unknown node \"{this.NodeId}\".");
				return false;
			}

			return HitTest() && TryRunAnimation(node, GetNextNodeAnimation());
		}

		protected bool TryRunAnimation(Node node, string markerId)
		{
			// Set before the marker lookup, and reset when the marker is missing.
			isAnimationEnded = false;
			var markerIndex = node.Markers.FindIndex(marker => marker.Id == markerId);
			if (markerIndex < 0)
			{
				Logger.Write($"{nameof(TapAnimationComponent)}: unknown animation \"{markerId}\" for node \"{node.Id}\".");
				isAnimationEnded = true;
				return false;
			}

			var currentMarker = node.Markers[markerIndex];
			// Only a Play marker keeps the flag cleared; any other action counts as finished at
			// once.
			switch (currentMarker.Action)
			{
				case MarkerAction.Play:
					break;
				default:
					isAnimationEnded = true;
					break;
			}

			if (!isAnimationEnded)
			{
				// The first later marker whose action is not Play marks where the run stops. The
				// handler reacts to that marker's custom action and is also called by a polling
				// task. When run, it detaches itself and stops the task by its tag.
				for (int i = markerIndex + 1; i < node.Markers.Count; ++i)
				{
					var marker = node.Markers[i];
					if (marker.Action != MarkerAction.Play)
					{
						Action onAnimationEnded = null;
						onAnimationEnded = () =>
						{
							isAnimationEnded = true;
							marker.CustomAction -= onAnimationEnded;
							node.Tasks.StopByTag(this);
						};
						marker.CustomAction += onAnimationEnded;
						node.Tasks.Add(() =>
						{
							return IsAnimationExecutes(node, markerId, onAnimationEnded);
						}, this);
						break;
					}
				}
			}

			node.RunAnimation(markerId);
			return true;
		}

		private IEnumerator<object> IsAnimationExecutes(Node node, string markerId, Action onAnimationEnded)
		{
			// Ends as soon as the default animation stops or moves on to another marker.
			while (node.DefaultAnimation.IsRunning && node.DefaultAnimation.RunningMarkerId == markerId)
			{
				yield return null;
			}
			onAnimationEnded();
		}

		private bool HitTest()
		{
			// No clip widget id means every click counts as a hit; an id that cannot be found
			// means no click does.
			if (string.IsNullOrEmpty(HitTestWidgetId)) return true;

			Node clipWidget;
			if (!Button.Parent.TryFind<Node>(HitTestWidgetId, out clipWidget)) return false;
			// The chain is reused across calls and emptied in finally, so each test sees only the
			// clip widget's subtree.
			if (renderChain == null) renderChain = new RenderChain();
			try
			{
				AddToRenderChain(clipWidget, renderChain, clipWidget.Layer);
				var args = new HitTestArgs(Window.Current.Input.MousePosition);
				return renderChain.HitTest(ref args);
			}
			finally
			{
				renderChain.Clear();
			}
		}

		private static void AddToRenderChain(Node node, RenderChain chain, int layer)
		{
			// A node on a non-zero layer is added with the chain switched to that layer, and the
			// previous layer is restored afterward.
			if (layer != 0)
			{
				var oldLayer = chain.CurrentLayer;
				chain.CurrentLayer = layer;
				AddToRenderChain(node, chain, 0);
				chain.CurrentLayer = oldLayer;
			}
			else
			{
				// Every node in the subtree is marked as a hit-test target. Its post-presenter is
				// added first, then its children, then its own presenter.
				node.HitTestTarget = true;
				if (node.PostPresenter != null)
				{
					chain.Add(node, node.PostPresenter);
				}
				for (var child = node.FirstChild; child != null; child = child.NextSibling)
				{
					AddToRenderChain(child, chain, child.Layer);
				}
				if (node.Presenter != null)
				{
					chain.Add(node, node.Presenter);
				}
			}
		}

		public override void Update(float delta)
		{
			// IsAwoken limits the subscription to one per owner.
			if (IsAwoken) return;
			Button.Clicked += OnClick;
			IsAwoken = true;
		}

		protected override void OnOwnerChanged(Node oldOwner)
		{
			base.OnOwnerChanged(oldOwner);
			// Unsubscribes only if it had subscribed. Clearing IsAwoken lets Update subscribe to
			// the new owner.
			if (IsAwoken && oldOwner is Button oldButton)
			{
				oldButton.Clicked -= OnClick;
			}
			IsAwoken = false;
		}

		protected override void OnBeforeClone()
		{
			// The handler is detached while the owner is cloned and reattached afterward in
			// OnAfterClone.
			if (IsAwoken)
			{
				Button.Clicked -= OnClick;
			}
		}

		protected override void OnAfterClone()
		{
			if (IsAwoken)
			{
				Button.Clicked += OnClick;
			}
		}

		public override NodeComponent Clone()
		{
			var component = (TapAnimationComponent)base.Clone();
			// The copy starts unsubscribed and attaches its own handler on its first Update.
			component.IsAwoken = false;
			return component;
		}

	}
}
