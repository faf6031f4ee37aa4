/*
 * Event chapter map that also allows horizontal camera dragging once the base controls are set up.
 */
using System.Collections.Generic;
using Match.ScreensAndDialogs.GameScreen;
using Lime;

namespace Match.ScreensAndDialogs.Map
{
	public class BoEverest : EventChapterMap
	{
		protected override IEnumerator<object> SetupControls(AsyncAsset mapSceneAsyncAsset = null)
		{
			yield return base.SetupControls(mapSceneAsyncAsset);
			camera.IsHorizontalDragAllowed = true;
		}
	}
}
