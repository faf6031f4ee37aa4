// Stand-in for the Lime engine: render chain, chain builders and hit-test arguments.
using System.Collections.Generic;

namespace Lime
{
	public interface IRenderChainBuilder
	{
		void AddToRenderChain(RenderChain chain);
		IRenderChainBuilder Clone(Node newOwner);
	}

	public struct HitTestArgs
	{
		public Vector2 Point;
		public Node Node;

		public HitTestArgs(Vector2 point)
		{
			Point = point;
			Node = null;
		}
	}

	public class RenderChain
	{
		public const int LayerCount = 100;
		public const int MaxLayer = LayerCount - 1;

		public struct Item
		{
			public Node Node;
			public IPresenter Presenter;
		}

		public readonly List<Item>[] Layers = new List<Item>[LayerCount];

		public int CurrentLayer;
		public Rectangle ClipRegion;

		public RenderChain()
		{
			ClipRegion = new Rectangle(float.MinValue, float.MinValue, float.MaxValue, float.MaxValue);
		}

		public void Add(Node node, IPresenter presenter)
		{
			var layer = Layers[CurrentLayer];
			if (layer == null) {
				layer = Layers[CurrentLayer] = new List<Item>();
			}
			layer.Add(new Item { Node = node, Presenter = presenter });
		}

		public void Add(Node node)
		{
			Add(node, node.Presenter);
		}

		public void Clear()
		{
			foreach (var layer in Layers) {
				layer?.Clear();
			}
		}

		public void GetRenderObjects(RenderObjectList list)
		{
			foreach (var layer in Layers) {
				if (layer == null) {
					continue;
				}
				for (var i = layer.Count - 1; i >= 0; i--) {
					var item = layer[i];
					var ro = item.Presenter?.GetRenderObject(item.Node);
					if (ro != null) {
						list.Add(ro);
					}
				}
			}
		}

		public bool HitTest(ref HitTestArgs args)
		{
			for (var l = Layers.Length - 1; l >= 0; l--) {
				var layer = Layers[l];
				if (layer == null) {
					continue;
				}
				for (var i = 0; i < layer.Count; i++) {
					var item = layer[i];
					if (item.Presenter != null && item.Presenter.PartialHitTest(item.Node, ref args)) {
						if (args.Node == null) {
							args.Node = item.Node;
						}
						return true;
					}
				}
			}
			return false;
		}
	}
}
