/*
 * Raises the world's resource bar to layer 30 while the dialog is open. On close, it waits for the
 * disappear animation and then puts the bar back on layer 0.
 */
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class DialogResBar : Dialog
	{
		protected readonly Widget ResBar;

		public DialogResBar(string path) : base (path)
		{
			ResBar = The.World["ResBar"];
			ResBar.Layer = 30;
		}

		public override void Close()
		{
			base.Close();
			The.World.Tasks.Add(ResetResBarLayerAfterAnimationTask());
		}

		IEnumerator<object> ResetResBarLayerAfterAnimationTask()
		{
			yield return WaitForDisappear();
			ResBar.Layer = 0;
		}
	}
}
