/*
 * Re-orders a frame's render chain so that text comes first within each layer. The frame builds
 * its normal chain into a private chain. Per layer, SimpleText and RichText items go to the outer
 * chain at once, and the rest are held and added after them in their first order. The holding
 * buffer is kept between calls.
 */
using System;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	/// <summary>
	/// Пример использования
	/// SceneWidget.Layer = 1;
	/// ((Frame)SceneWidget.Tag).RenderChainBuilder = new TextLateRenderOrderChainBuilder((Frame)SceneWidget.Tag);
	/// </summary>
	public class TextLateRenderOrderChainBuilder : IRenderChainBuilder
	{
		private readonly Frame owner;
		private RenderChain.Item[] otherItems;
		private int otherItemsCount;
		private readonly RenderChain internalChain = new RenderChain();

		public TextLateRenderOrderChainBuilder(Frame owner)
		{
			this.owner = owner;
			otherItems = new RenderChain.Item[2];
		}

		public void AddToRenderChain(RenderChain chain)
		{
			if (owner == null || owner.Width <= 0 || owner.Height <= 0 || !owner.GloballyVisible || !owner.ClipRegionTest(chain.ClipRegion))
			{
				return;
			}

			internalChain.ClipRegion = chain.ClipRegion;
			internalChain.CurrentLayer = chain.CurrentLayer;

			// Running the frame's own building needs its builder set to itself, and this builder
			// is put back afterwards.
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
					if (item.Node is SimpleText || item.Node is RichText)
					{
						chain.Add(item.Node, item.Presenter);
					}
					else
					{
						if (otherItemsCount >= otherItems.Length)
						{
							// The buffer doubles in size when full, from 2 to 4 to 8.
							Array.Resize(ref otherItems, otherItems.Length * 2);
						}
						otherItems[otherItemsCount++] = item;
					}
				}

				for (var i = 0; i < otherItemsCount; i++)
				{
					var item = otherItems[i];
					chain.Add(item.Node, item.Presenter);
					// Clearing each slot leaves no node in the buffer.
					otherItems[i] = default(RenderChain.Item);
				}
				otherItemsCount = 0;
			}

			chain.CurrentLayer = prevLayer;
			internalChain.Clear();
		}
		public IRenderChainBuilder Clone(Node newOwner) => new TextLateRenderOrderChainBuilder((Frame)newOwner);
	}
}
