/*
 * For key building index 3, sets the second intro cue's show handler. The handler queues a late
 * task that strips animation blenders and plays Angry.
 */
using Lime;
using System.Collections.Generic;

namespace Match.ScreensAndDialogs.Map
{
	public class SpaceStation : BonusChapterMap
	{
		public override KBDialogScenario GetIntroKBScenario(int kbId)
		{
			if(kbId == 3) kbIntroDialogs[kbId].Cues[1].ShowHandler = ch => {
				ch.LateTasks.Add(SetAngry);
				IEnumerator<object> SetAngry() {
					foreach (var i in ch.Descendants) {
						i.Components.Remove<AnimationBlender>();
					}
					ch.TryRunAnimation("Angry");
					yield break;
				}};
			return base.GetIntroKBScenario(kbId);
		}
	}
}
