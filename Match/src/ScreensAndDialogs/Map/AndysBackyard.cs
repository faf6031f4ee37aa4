/*
 * For key building index 3, sets the first outro cue's show handler. The handler queues a late
 * task that strips animation blenders and plays Stone_Idle.
 */
using Lime;
using System.Collections.Generic;

namespace Match.ScreensAndDialogs.Map
{
	internal class AndysBackyard : Map
	{
		public override KBDialogScenario GetOutroKBScenario(int kbId)
		{
			if(kbId == 3) kbOutroDialogs[kbId].Cues[0].ShowHandler = ch => {
				ch.LateTasks.Add(SetStoneIdle);
				IEnumerator<object> SetStoneIdle() {
					foreach (var i in ch.Descendants) {
						i.Components.Remove<AnimationBlender>();
					}
					ch.TryRunAnimation("Stone_Idle");
					yield break;
				}};
			return base.GetOutroKBScenario(kbId);
		}
	}
}
