// Stand-in for the Lime engine: the image combiner node (combines the next two sibling images; drawing is a no-op).
using Yuzu;

namespace Lime
{
	public interface IImageCombinerArg
	{
		Vector2 Size { get; }
		Color4 Color { get; }
		bool GloballyVisible { get; }
		Matrix32 UVTransform { get; }
		ITexture GetTexture();
		void SkipRender();
		Matrix32 CalcLocalToParentTransform();
	}

	public class ImageCombiner : Node
	{
		[YuzuMember]
		public bool Enabled { get; set; } = true;

		[YuzuMember]
		public Blending Blending { get; set; } = Blending.Inherited;

		[YuzuMember]
		public ShaderId Shader { get; set; } = ShaderId.Inherited;

		public IMaterial CustomMaterial { get; set; }

		public ImageCombiner()
		{
			Presenter = DefaultPresenter.Instance;
		}

		public bool GetArgs(out IImageCombinerArg arg1, out IImageCombinerArg arg2)
		{
			if (Parent != null) {
				var index = Parent.Nodes.IndexOf(this);
				if (index >= 0 && index < Parent.Nodes.Count - 2) {
					arg1 = Parent.Nodes[index + 1] as IImageCombinerArg;
					arg2 = Parent.Nodes[index + 2] as IImageCombinerArg;
					if (arg1 != null && arg2 != null) {
						return true;
					}
				}
			}
			arg1 = arg2 = null;
			return false;
		}

		public override void AddToRenderChain(RenderChain chain)
		{
			if (!Enabled) {
				return;
			}
			if (GetArgs(out var arg1, out var arg2)) {
				arg1.SkipRender();
				arg2.SkipRender();
			}
			AddSelfToRenderChain(chain, Layer);
		}
	}
}
