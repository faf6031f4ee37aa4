/*
 * Captures a widget into a new RGBA texture of its size truncated to integers, using a one-shot
 * SnapshotPresenter. An Image can then show that texture with a transparency material.
 */
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class Snapshot
	{
		private RenderTexture texture;

		public void Take(Widget widget, System.Action startHandler, System.Action completionHandler) {
			texture = new RenderTexture((int)widget.Width, (int)widget.Height, Format.RGBA8888);
			var presenter = new SnapshotPresenter(widget, texture) { Start = startHandler, Complete = completionHandler };
			widget.CompoundPresenter.Add(presenter);
		}

		public void ApplyOnImage(Image image) {
			image.Texture = texture;
			image.CustomMaterial = TransparencyMaterial.Instance;
		}
	}
}
