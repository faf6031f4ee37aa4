/*
 * Shows a diagram dialog from the Shell/Diagram scene. The first diagram plays the full Show
 * animations, and later ones use shorter variants. When the window animation finishes, ShowTask
 * makes the root clickable so that any click closes the dialog.
 */
using System.Linq;

namespace Match
{
	public class ResourcesDiagramDialog : Dialog
	{
		private readonly UnlockKbDiagramType type;
		private readonly bool isFirstDiagram;

		protected override bool DisableBackgroundRendering { get { return false; } }
		protected override bool DisableBackgroundUpdating { get { return false; } }

		public ResourcesDiagramDialog(UnlockKbDiagramType type, bool isFirstDiagram = false) :
				base("Shell/Diagram", isFirstDiagram ? "Show" : "ShowFast", Layer.Dialog) {
			this.type = type;
			this.isFirstDiagram = isFirstDiagram;
			Root.Tasks.Add(ShowTask);
		}

		System.Collections.Generic.IEnumerator<object> ShowTask()
		{
			yield return Root["Win"].RunAnimation(isFirstDiagram ? "Show" : "ShowAfterFirstTime");
			// Enabled only after the window animation ends, so clicks during the animation cannot
			// close the dialog.
			Root.HitTestTarget = true;
			Root.Clicked = Close;
		}

		private void FixTriggers(Lime.Widget widget, string animation)
		{
			(widget.Animators.FirstOrDefault(a => a.TargetPropertyPath == "Trigger")).Keys.First().Value = animation;
		}
	}
}
