/*
 * Customizes one map. When the second cue of outro dialog 0 shows, the character's animation
 * blenders are stripped and a curtsy idle plays. After the arrival animation, the camera flies to
 * the first bullet and a task holds input briefly, snapshots the map and opens that bullet.
 * Background setup hides one character's shadow nodes and adds drag-away presenters for one
 * building's paper and stroke widgets.
 */
using System.Collections.Generic;
using Match.ScreensAndDialogs.SceneElements;
using Lime;

namespace Match.ScreensAndDialogs.Map
{
	public class BonniesRoom : Map
	{
		public override KBDialogScenario GetOutroKBScenario(int kbId)
		{
			if (kbId == 0) {
				// Only cue index 1 of outro dialog 0 gets this handler; every other id goes
				// straight to the base scenario.
				kbOutroDialogs[kbId].Cues[1].ShowHandler = w => {
					w.LateTasks.Add(RunCurtsyIdle(w));
				};
			}
			return base.GetOutroKBScenario(kbId);
		}

		static IEnumerator<object> RunCurtsyIdle(Widget w)
		{
			foreach (var node in w.Descendants)
			{
				// With the blenders gone, the switch to CurtsyIdle is not blended from the current
				// pose.
				node.Components.Remove<AnimationBlender>();
			}
			w.TryRunAnimation("CurtsyIdle");
			yield break;
		}

		protected override void ArrivalAnimationFinished()
		{
			camera.ZoomAndFlyTo(bullets[0].CameraCenter);
			Root.Tasks.Add(OpenFirstLevelTask);
		}
		
		IEnumerator<object> OpenFirstLevelTask()
		{
            using (new LockingFrame(Root))
            {
                camera.SetDragLock(true);
                // The drag lock is held for one frame only, but the 0.5 s wait stays inside the
                // LockingFrame, so input remains blocked while the camera flies.
                yield return null;
                camera.SetDragLock(false);
                yield return 0.5f;
            }
			// The snapshot is taken after the lock is released and before the first bullet is
			// opened.
			TakeMapSnapshot();
			bullets[0].OnClick();
		}

        protected override void InitBgBehavior()
        {
            base.InitBgBehavior();
            var common = map.TryFind<Widget>("Common");
            var bg = common.TryFind<Widget>("BG");
            Toolbox.ForEachShadowNodeSetVisible(common["Building_7Ani/Char_Rex"], false);
            var b5 = common["Building_5Ani"];
            // Each presenter works on the BG widget as a post-presenter, with one of
            // Building_5Ani's children as its source.
            bg.CompoundPostPresenter.Add(new DragAwayPresenter() {
                SourceWidget = b5["Paper_1_After"]
            });
            bg.CompoundPostPresenter.Add(new DragAwayPresenter() {
                SourceWidget = b5["Paper_1_Before_1"]
            });
            bg.CompoundPostPresenter.Add(new DragAwayPresenter() {
                SourceWidget = b5["Paper_1_Before_2"]
            });
            bg.CompoundPostPresenter.Add(new DragAwayPresenter() {
                SourceWidget = b5["Strokes"]
            });
        }
	}
}
