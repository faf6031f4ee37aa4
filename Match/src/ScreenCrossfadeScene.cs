/*
 * Shows a scene frame from an asset bundle over the world, plays its show animation, optionally
 * waits for a click, runs the action, then plays the hide animation and removes the frame.
 * postProcessSceneAction can change the scene before its first Update(0) and before it is attached
 * to the world.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class ScreenCrossfadeScene
	{
		private readonly bool waitClick;
		private readonly Action action;
		private readonly string showAni;
		private readonly string hideAni;
		private readonly Frame frame = null;

		public ScreenCrossfadeScene(string path, Action action, Action<Frame> postProcessSceneAction = null, string showAni = "Show", string hideAni = "Hide", bool waitClick = false)
		{
			frame = (Frame)Node.CreateFromAssetBundle(path);
			this.action = action;
			this.showAni = showAni;
			this.hideAni = hideAni;
			this.waitClick = waitClick;

			postProcessSceneAction?.Invoke(frame);

			frame.Update(0);

			frame.Layer = 37;
			frame.PushToNode(The.World);
			frame.Size = The.World.Size;
			frame.Input.RestrictScope();

			frame.Tasks.Add(CrossfadeTask);
		}

		private IEnumerator<object> CrossfadeTask()
		{
			frame.RunAnimation(showAni);
			yield return frame;

			if (waitClick)
				yield return Dialog.WaitClickTask(frame);

			// Any open tutorial dialog is closed before the action runs, while the scene still
			// covers the screen.
			TutorialDialog.Instance?.Close();
			action?.Invoke();

			frame.RunAnimation(hideAni);
			yield return frame;

			frame.Input.DerestrictScope();
			frame.Unlink();
			GC.Collect();
		}

		/// <summary>
		/// Exposes the frame so callers can reach its nodes while the crossfade runs.
		/// </summary>
		public Frame Root => frame;
	}
}
