/*
 * Plays a city intro as a series of text cues, each revealed by a print task and dismissed by a
 * tap. After the Show animation, the first cue's text prints. Then markers Cue2 to Cue9 run in
 * order, skipping any that are missing, and each one prints and waits for a tap. The dialog closes
 * after the last cue.
 */
using Lime;
using System.Collections.Generic;

namespace Match
{
	public class IntroDialog : Dialog
	{
		public IntroDialog(City city)
			: base(city.GetIntroPath(), "Show", Layer.Alert) {
			Root.Tasks.Add(Task);
			ScreensAndDialogs.Map.Map.PlayCityMusic(city);
			var bubbleText = (RichText)Root["Text"];
			// Zero shown characters hides the text until the print task reveals it.
			bubbleText.MaxDisplayCharacters = 0;
		}

		private IEnumerator<object> Task() {
			var printTextTaskTag = new object();
			var showTapToSkip = false;
			yield return Root;
			var bubbleText = (RichText)Root["Text"];
			bubbleText.MaxDisplayCharacters = 0;
			var dots = Root["CircleGroup"];
			dots.RunAnimation("Def");
			Root.Tasks.Add(PrintTextTask(), printTextTaskTag);
			IEnumerator<object> WaitTapTask()
			{
				var tapGroup = Root.TryFind<Widget>("TapGroup");
				while (!Input.WasMousePressed()) {
					if (showTapToSkip) {
						showTapToSkip = false;
						tapGroup?.TryRunAnimation("Show");
					}
					yield return null;
				}
				tapGroup?.TryRunAnimation("Def");
				// A tap stops an unfinished print, and the next cue starts at once.
				Root.Tasks.StopByTag(printTextTaskTag);
				yield return null;
			}
			yield return WaitTapTask();
			IEnumerator<object> PrintTextTask()
			{
				yield return Toolbox.PrintTextTask(bubbleText);
				yield return 0.5f;
				dots.RunAnimation("Show");
				// The tap-to-skip hint appears 4.7 seconds after the dots show, through the shared
				// flag that WaitTapTask polls.
				yield return 4.7f;
				showTapToSkip = true;
			}
			for (int i = 2; i < 10; i++) {
				var localI = i;
				// Cleared before the cue animation runs, so the new text does not flash in full.
				bubbleText.MaxDisplayCharacters = 0;
				if (!Root.Markers.Exists(m => m.Id == $"Cue{localI}")) {
					continue;
				}
				dots.RunAnimation("Def");
				Root.RunAnimation($"Cue{localI}");
				yield return 0.2f;
				Root.Tasks.Add(PrintTextTask(), printTextTaskTag);
				yield return WaitTapTask();
			}
			Close();
		}
	}
}
