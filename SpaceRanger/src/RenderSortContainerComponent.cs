/*
 * Makes a Frame or Button draw its content with some items reordered by weight. While attached, it
 * replaces the owner's presenter and render chain builder, so the chain sees only the owner. When
 * the presenter asks for render objects, GetOwnerRenderObjects briefly restores the defaults and
 * lets the owner fill a render chain with itself and its descendants. It then walks each layer:
 * items whose node has a sort component with a weight are sorted by that weight and emitted after
 * the unweighted items of the same layer. The custom presenter and builder are put back at the
 * end.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace SpaceRanger
{
	[TangerineRegisterComponent]
	[AllowedComponentOwnerTypes(typeof(Frame), typeof(Button))]
	public class RenderSortContainerComponent : RenderSortElementComponent
	{
		private readonly RenderChainItemComparer renderChainComparer = new RenderChainItemComparer();
		private readonly List<RenderChainSortItem> sortLayer = new List<RenderChainSortItem>();
		private RenderSortContainerPresenter presenter = new RenderSortContainerPresenter();
		private RenderSortContainerRenderChainBuilder renderChainBuilder = new RenderSortContainerRenderChainBuilder();

		public void GetOwnerRenderObjects(RenderChain renderChain, RenderObjectList roObjects) {
			DettachFromNode(Owner);
			Owner.AddToRenderChain(renderChain);

			var container = (Widget)Owner;

			for (var layerIndex = 0; layerIndex < renderChain.Layers.Length; layerIndex++) {
				var layer = renderChain.Layers[layerIndex];
				if(layer == null) {
					continue;
				}
				for (var i = layer.Count - 1; i >= 0; i--)
				{
					var item = layer[i];
					RenderSortElementComponent renderSortComponent = null;
					// The second lookup lets a nested container supply a weight as well.
					if (item.Node.Components.Count > 0)
					{
						renderSortComponent = item.Node.Components.Get<RenderSortElementComponent>() ??
							item.Node.Components.Get<RenderSortContainerComponent>();
					}

					var weight = renderSortComponent?.GetWeight(container);
					if (weight.HasValue)
					{
						sortLayer.Add(new RenderChainSortItem {
							RenderChainItem = item,
							Weight = weight.Value
						});
						continue;
					}

					var renderObject = item.Presenter.GetRenderObject(item.Node);
					if (renderObject != null)
					{
						roObjects.Add(renderObject);
					}
				}
				if (sortLayer.Count > 0)
				{
					// Sorting is by ascending weight: items with weights 10, 40 and 25 render in
					// the order 10, 25, 40, so larger weights are drawn later. List.Sort does not
					// keep the order of equal weights.
					sortLayer.Sort(renderChainComparer);
					for (var i = 0; i < sortLayer.Count; i++)
					{
						var item = sortLayer[i].RenderChainItem;
						var renderObject = item.Presenter.GetRenderObject(item.Node);
						if (renderObject != null)
						{
							roObjects.Add(renderObject);
						}
					}
					// The list is a shared field reused for every layer, so it must be emptied
					// here.
					sortLayer.Clear();
				}
			}

			AttachToNode(Owner);
		}

		protected override void OnOwnerChanged(Node oldOwner) {
			base.OnOwnerChanged(oldOwner);

			if (oldOwner != null) {
				DettachFromNode(oldOwner);
			}

			if (Owner != null) {
				AttachToNode(Owner);
			}
		}

		private void AttachToNode(Node node) {
			node.Presenter = presenter;
			node.RenderChainBuilder = renderChainBuilder;
			renderChainBuilder.Owner = (Widget)node;
		}

		private void DettachFromNode(Node node) {
			node.RenderChainBuilder = node;
			node.Presenter = DefaultPresenter.Instance;
			renderChainBuilder.Owner = null;
		}

		public override NodeComponent Clone() {
			var clone = (RenderSortContainerComponent)base.Clone();
			clone.presenter = (RenderSortContainerPresenter)presenter.Clone();
			clone.renderChainBuilder = (RenderSortContainerRenderChainBuilder)renderChainBuilder.Clone(null);
			return clone;
		}

		private class RenderChainItemComparer : IComparer<RenderChainSortItem>
		{
			public int Compare(RenderChainSortItem lhs, RenderChainSortItem rhs) {
				return lhs.Weight.CompareTo(rhs.Weight);
			}
		}

		private struct RenderChainSortItem
		{
			public RenderChain.Item RenderChainItem;
			public float Weight;
		}
	}
}
