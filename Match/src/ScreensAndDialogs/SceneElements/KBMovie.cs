/*
 * Loads a movie scene whose path is the city prefix plus id+1 as two digits, so id 0 gives "01".
 * The scene takes the place and layout of a placeholder, starts its optional "Ani" and "Subs"
 * animations, and counts as running while any of those or "Model3D" runs.
 */
using System;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class KBMovie
	{
		private readonly Widget animation;
		private readonly Widget subtitles;
		private readonly Model3D model;

		public Widget Scene { get; }
		public bool IsRunning => (animation?.IsRunning ?? false) || (subtitles?.IsRunning ?? false) || (model?.IsRunning ?? false);

		public KBMovie(City city, int id, Widget placeholder, Action startAnimations = null) {
			var path = $"{city.GetKBMovieScenePathPrefix()}{id + 1:D2}";
			Scene = (Widget)Node.CreateFromAssetBundle(path);
			Scene.InsertBefore(placeholder);
			Scene.Position = placeholder.Position;
			Scene.Pivot = placeholder.Pivot;
			Scene.Scale = placeholder.Scale;
			Scene.Anchors = placeholder.Anchors;
			placeholder.UnlinkAndDispose();

			startAnimations?.Invoke();

			if (Scene.TryFind("Ani", out animation)) {
				animation.TryRunAnimation("Start");
			}

			if (Scene.TryFind("Subs", out subtitles)) {
				subtitles.TryRunAnimation("Start");
			}

			Scene.TryFind("Model3D", out model);

			// Apply all animations to the scene immediately
			var visible = Scene.Visible;
			var parent = Scene.Parent;
			var insertPos = parent.Nodes.IndexOf(Scene);
			// The scene is unlinked and made visible so its first frame is applied even when
			// hidden. It is then put back at the same sibling index with its visibility restored.
			Scene.Unlink();
			Scene.Visible = true;
			Scene.ApplyAnimationImmediately();
			Scene.Update(0);
			parent.Nodes.Insert(insertPos, Scene);
			Scene.Visible = visible;
		}
	}
}
