/*
 * Renders a scene widget into a render texture each time its node renders, and uses that texture
 * as a material's diffuse texture.
 */
using Lime;
using RenderTexture = Lime.RenderTexture;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class SceneMaterialPresenter : CustomPresenter
	{
		private readonly Widget scene;
		private readonly ITexture snapshot;
		private readonly RenderChain renderChain = new RenderChain();

		public SceneMaterialPresenter(CommonMaterial material, Widget scene, IntVector2? size = null, Format format = Format.A8R8G8B8)
		{
			this.scene = scene;
			// Without a size, the scene's width and height are truncated, so 100.7 becomes 100.
			snapshot = new RenderTexture(
				size.HasValue ? size.Value.X : (int)scene.Width,
				size.HasValue ? size.Value.Y : (int)scene.Height, 
				format);
			material.DiffuseTexture = snapshot;
		}

		public override void Render(Node node)
		{
			try
			{
				RendererWrapper.Current.RenderToTexture(scene, snapshot, renderChain, true);
			}
			finally
			{
				renderChain.Clear();
			}
		}
	}
}
