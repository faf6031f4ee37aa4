/*
 * Shows a diagram dialog that closes on a click anywhere, but only once its show animation has
 * finished.
 */
using System.Collections.Generic;
using Lime;
using RainbowDash;

namespace Match
{
	public class PlaysetsDiagramDialog : Dialog
	{
		public PlaysetsDiagramDialog() : base("Shell/DiagramPlaysets", "Show")
		{
			Root.HitTestTarget = true;
			Root.Tasks.Add(ShowTask);
		}

		IEnumerator<object> ShowTask()
		{
			yield return Root.RunAnimation("Show");
			Root.Clicked = Close;
		}
	}
}
