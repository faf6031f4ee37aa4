/*
 * Fades the screen to black, runs an action, then fades back, keeping input restricted to an
 * overlay frame and handling the Android back button until the end. Each fade lasts FadeTime
 * seconds with opacity ramped per frame by real delta, and either fade can be skipped. The overlay
 * is unlinked and the back handler removed once the fade-out ends.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace Match
{
	internal class ScreenCrossfade
	{
		private const float FadeTime = 0.3f;
		private Image image;
		private Frame frame;
		private Action action;

		public ScreenCrossfade(Action action, bool doFadeIn = true, bool doFadeOut = true)
		{
			The.Application.AndroidBackButtonPressed += HandleAndroidBackButton;
			this.action = action;
			image = new Image {
				Size = The.World.Size,
				Layer = 37,
				Shader = ShaderId.Silhouette,
				Color = Color4.Black,
			};
			if (doFadeIn)
				image.Opacity = 0f;

			frame = new Frame {
				Layer = 37
			};
			image.PushToNode(frame);
			frame.PushToNode(The.World);
			frame.Input.RestrictScope();
			image.Tasks.Add(MainTask(doFadeIn, doFadeOut));
		}

		/// <summary>
		/// Always returns true; it is subscribed from construction until MainTask finishes.
		/// </summary>
		private bool HandleAndroidBackButton() => true;

		private IEnumerator<object> MainTask(bool doFadeIn, bool doFadeOut)
		{
			if (doFadeIn) {
				// Example: at t = 0.15 the opacity is 0.5. The loop stops before t reaches 0.3, so
				// the last value set stays below 1 before the action runs.
				for (var t = 0f; t < FadeTime; t += Task.Current.Delta) {
					image.Opacity = t / FadeTime;
					yield return null;
				}
			}

			if (TutorialDialog.Instance != null)
				TutorialDialog.Instance.Close();

			action.SafeInvoke();

			if (doFadeOut) {
				for (var t = 0f; t < FadeTime; t += Task.Current.Delta) {
					image.Opacity = 1 - t / FadeTime;
					yield return null;
				}
			}

			frame.Input.DerestrictScope();
			frame.Unlink();
			GC.Collect();
			The.Application.AndroidBackButtonPressed -= HandleAndroidBackButton;
		}
	}
}
