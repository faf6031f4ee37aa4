using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public abstract class SceneElement
	{
		public Widget Root;

		protected SceneElement(Widget root, string animation = null) {
			Root = root;

			// The optional animation starts as soon as the element is created.
			if (animation != null) { 
				root.RunAnimation(animation);
			}
		}

		/// <summary>
		/// The screen holding the element pauses or resumes; the element's own tasks follow.
		/// </summary>
		public virtual void OnPause(bool paused)
		{
			if (paused) {
				Root.Tasks.Stop();
			} else {
				Root.Tasks.Resume();
			}
		}
	}
}
