/*
 * Adds per-dialog behavior for a bonus-chapter map. Intro and outro key-building dialog cues make
 * ropes visible, strip blenders, or start idle and happy animations. Outro dialog 5 swaps the
 * Idle01 and Idle03 marker ids. When dialog 5 is shown, a task polls each frame until it finds an
 * "Evil_Hat" visibility element in the dialog's 3D viewports and renames it, or until the dialog
 * closes. Snapshots hide the alien fabric and the rope widgets of two buildings.
 */
using Lime;
using System.Collections.Generic;
using System.Linq;
using SpaceRanger;

namespace Match.ScreensAndDialogs.Map
{
	public class GrandCanyon : BonusChapterMap
	{
		public override KBDialogScenario GetIntroKBScenario(int kbId)
		{
			switch(kbId) {
				case 0:
					kbIntroDialogs[kbId].Cues[0].ShowHandler = ch => {
						// The Visible animators in the "Cameras" animation are removed first so
						// that animation cannot switch the ropes back off after they are forced
						// visible below.
						ch["Rope01"].Animators.Remove("Visible", "Cameras");
						ch["Rope02"].Animators.Remove("Visible", "Cameras");
						ch["Rope03"].Animators.Remove("Visible", "Cameras");
						ch["Rope01"].Visible = true;
						ch["Rope02"].Visible = true;
						ch["Rope03"].Visible = true;
						ch.LateTasks.Add(RunIdle02(ch));
					};
					break;
				case 1:
					kbIntroDialogs[kbId].Cues[1].ShowHandler = ch => {
						ch.LateTasks.Add(RunHappy01(ch));
					};
					break;
			}
			return base.GetIntroKBScenario(kbId);
		}

		public override KBDialogScenario GetOutroKBScenario(int kbId)
		{
			switch(kbId) {
				case 1:
					kbOutroDialogs[kbId].Cues[1].ShowHandler = ch => {
						ch.LateTasks.Add(RunHappy02(ch));
					};
					break;
				case 5:
					kbOutroDialogs[kbId].Cues[1].ShowHandler = w => {
						// This is a three-step swap through a temporary id. Renaming Idle03 to
						// "Idle01" first would leave two markers named Idle01, and the next lookup
						// could then pick the wrong one.
						w.Markers["Idle01"].Id = "TMP";
						w.Markers["Idle03"].Id = "Idle01";
						w.Markers["TMP"].Id = "Idle03";
					};
					break;
			}
			return base.GetOutroKBScenario(kbId);
		}

		static IEnumerator<object> RunIdle02(Widget ch)
		{
			foreach (var node in ch.Descendants) {
				node.Components.Remove<AnimationBlender>();
			}
			ch.TryRunAnimation("Idle02");
			yield break;
		}

		static IEnumerator<object> RunHappy01(Widget ch)
		{
			ch.TryRunAnimation("Happy01");
			yield break;
		}

		static IEnumerator<object> RunHappy02(Widget ch)
		{
			ch.TryRunAnimation("Happy02");
			yield break;
		}

		protected override void ShowKBDialogHandler(KBDialog dialog, int kbId)
		{
			// Only dialog 5 starts the hat task. It runs on the map's Root tasks, not on the
			// dialog's own tasks.
			if (kbId == 5)
				Root.Tasks.Add(ShowEvilHatTask(dialog));
		}

		static IEnumerator<object> ShowEvilHatTask(KBDialog kbDialog)
		{
			// The loop ends when the dialog closes, or right after the first match is renamed.
			while (!kbDialog.IsClosed) {
				// Looks at every Viewport3D under the dialog root and skips those without a
				// DescendantsVisibilityComponent. It then flattens their elements and keeps only
				// those whose id is "Evil_Hat".
				var evilHatComponent =
					from c in kbDialog.Root.Descendants.OfType<Viewport3D>().Select(v => v.Components.Get<DescendantsVisibilityComponent>())
					where c != null
					from e in c.Elements
					where e.Id == "Evil_Hat"
					select e;
				var item = evilHatComponent.FirstOrDefault();
				// If there is no match yet, the task waits one frame and searches again.
				if (item == null) {
					yield return null;
				} else {
					item.Id = "SOMETHING_THAT_IS'NT_EXIST";
					yield break;
				}
			}
		}

		protected override void HideObjectsOnSnapshot(System.Action<Lime.Widget> hideWidgetAction)
		{
			// Every widget is passed to the caller's action; this method does not change them
			// itself.
			var common = map["Common"];
			hideWidgetAction(common["AlienFabric"]);

			var building1 = common["Building_1Ani"];
			hideWidgetAction(building1["Rope01"]);
			hideWidgetAction(building1["Rope02"]);
			hideWidgetAction(building1["Rope03"]);
			hideWidgetAction(building1["Rope04"]);

			var building5 = common["Building_5Ani"];
			hideWidgetAction(building5["Rope01"]);
			hideWidgetAction(building5["Rope02"]);
			hideWidgetAction(building5["Rope03"]);
			hideWidgetAction(building5["Rope04"]);
			hideWidgetAction(building5["Rope05"]);
		}
	}
}
