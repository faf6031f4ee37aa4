/*
 * Tags nodes with a bucket index and re-sorts a frame's render chain by it. The builder lets the
 * frame build its normal chain into a private chain, then walks that chain layer by layer. Items
 * whose node has no component go straight to the outer chain, while tagged items are held in one
 * buffer per index. After each layer the buffers are flushed from the highest index down, and each
 * buffer is first offered to the CustomLayerBuilding event. The buffers are kept between calls.
 */
using System;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class CustomRenderOrderComponent : NodeComponent
	{
		public int Layer;

		public CustomRenderOrderComponent() { }

		public CustomRenderOrderComponent(int layer)
		{
			Layer = layer;
		}
	}

	public class CustomRenderOrderChainBuilder : IRenderChainBuilder
	{
		/// <summary>
		/// A handler that returns true has dealt with the bucket itself, so the default adding of
		/// its items is skipped, but the bucket's count is still reset.
		/// </summary>
		public delegate bool CustomLayerBuildingDelegate(RenderChain chain, int layer, RenderChain.Item[] items, int itemsCount);
		public event CustomLayerBuildingDelegate CustomLayerBuilding;

		private readonly Frame owner;
		private readonly RenderChain internalChain = new RenderChain();
		private readonly RenderChain.Item[][] backgroundLayers;
		private readonly int[] backgroundLayersCounts;

		public CustomRenderOrderChainBuilder(Frame owner, int layersCount)
		{
			this.owner = owner;
			backgroundLayers = new RenderChain.Item[layersCount][];
			for (var i = 0; i < layersCount; i++)
			{
				backgroundLayers[i] = new RenderChain.Item[2];
			}
			backgroundLayersCounts = new int[layersCount];
		}

		public void AddToRenderChain(RenderChain chain)
		{
			if (owner == null || owner.Width <= 0 || owner.Height <= 0 || !owner.GloballyVisible || !owner.ClipRegionTest(chain.ClipRegion))
			{
				return;
			}

			internalChain.ClipRegion = chain.ClipRegion;
			internalChain.CurrentLayer = chain.CurrentLayer;

			// Pointing the builder at the frame itself runs the frame's own building into the
			// private chain; leaving it as this would re-enter this method, and the next line puts
			// this builder back.
			owner.RenderChainBuilder = owner;
			owner.RenderChainBuilder?.AddToRenderChain(internalChain);
			owner.RenderChainBuilder = this;

			var prevLayer = chain.CurrentLayer;

			for (var layerIndex = 0; layerIndex < internalChain.Layers.Length; layerIndex++)
			{
				var layer = internalChain.Layers[layerIndex];
				if (layer == null)
				{
					continue;
				}

				chain.CurrentLayer = layerIndex;

				foreach (var item in layer)
				{
					CustomRenderOrderComponent component = null;

					if (item.Node.Components.Count > 0)
					{
						component = item.Node.Components.Get<CustomRenderOrderComponent>();
					}

					if (component == null)
					{
						chain.Add(item.Node, item.Presenter);
					}
					else
					{
						// Layer is used as an index without a check, so it must lie from 0 to
						// layersCount - 1.
						var itemLayer = backgroundLayers[component.Layer];
						var itemLayerCount = backgroundLayersCounts[component.Layer];
						// A full buffer doubles in size, from 2 to 4 to 8, and the larger array is
						// kept for later calls.
						if (itemLayerCount >= itemLayer.Length)
						{
							Array.Resize(ref backgroundLayers[component.Layer], itemLayer.Length * 2);
							itemLayer = backgroundLayers[component.Layer];
						}
						itemLayer[itemLayerCount] = item;
						backgroundLayersCounts[component.Layer] = itemLayerCount + 1;
					}
				}

				for (var i = backgroundLayers.Length - 1; i >= 0; i--)
				{
					var itemsCount = backgroundLayersCounts[i];
					var items = backgroundLayers[i];

					if (CustomLayerBuilding == null || !CustomLayerBuilding(chain, i, items, itemsCount))
					{
						// Items leave each bucket last-in first, and each slot is cleared so the
						// buffer holds no node after the flush.
						for (var itemIndex = itemsCount - 1; itemIndex >= 0; itemIndex--)
						{
							var item = items[itemIndex];
							chain.Add(item.Node, item.Presenter);
							items[itemIndex] = default(RenderChain.Item);
						}
					}
					backgroundLayersCounts[i] = 0;
				}
			}

			chain.CurrentLayer = prevLayer;
			internalChain.Clear();
		}

		/// <summary>
		/// The copy gets empty buffers of the same count and no event handlers.
		/// </summary>
		public IRenderChainBuilder Clone(Node newOwner) => new CustomRenderOrderChainBuilder((Frame)newOwner, backgroundLayers.Length);
	}
}
