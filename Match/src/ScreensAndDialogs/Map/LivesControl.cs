/*
 * Binds a lives panel widget to The.Progress. The constructor wires the button click, starts a
 * per-frame task that keeps the countdown text current, and runs Update once. Update is public and
 * must be called again when lives change. It plays a gain effect and picks the infinite or normal
 * animation and the full or timer animation.
 */
using Lime;
using System;
using System.Collections.Generic;

namespace Match.ScreensAndDialogs.Map
{
	public class LivesControl
	{
		readonly Widget root;
		readonly Widget livesCountText;
		readonly Widget lifePlusSign;
		/// <summary>
		/// Reset to false at every Update and set true only when infinite lives are on.
		/// </summary>
		bool isInfiniteLivesIconShown;

		public LivesControl(Widget root, Action clickHandler)
		{
			this.root = root;
			livesCountText = root["LivesCount"];
			lifePlusSign = root["LifePlusGroup"];
			root["BtnLives"].Clicked = clickHandler;
			root.Tasks.Add(DisplayTimeLeftToRespawnTask());
			Update();
		}

		IEnumerator<object> DisplayTimeLeftToRespawnTask()
		{
			var timeLeftToGetWidget = root["TimeLeftToGet"];
			while (true) {
				var isInfinite = The.Progress.InfiniteLives();
				int secondsUntilNextLife = The.Progress.GetSecondsUntilNextLife();
				// A negative value means no life is pending, so the text is left as it was. With
				// infinite lives on, the infinite-lives time left is shown instead, whatever the
				// seconds value is.
				if (secondsUntilNextLife >= 0 || isInfinite) {
					timeLeftToGetWidget.Text = Toolbox.GetFormattedTime(
						isInfinite ? The.Progress.GetInfiniteLivesTimeLeft() : secondsUntilNextLife,
						true);
				}
				yield return null;
			}
		}

		public void Update()
		{
			var isInfinite = The.Progress.InfiniteLives();
			var livesPlusCount = The.ApplicationData.GetLivesByTime(false);
			var hasMaxLives = The.Progress.Lives == The.Progress.GetMaxLives();
			// In effect, the gain effect runs only when GetLivesByTime(false) is above zero and
			// infinite lives are off.
			if ((isInfiniteLivesIconShown != isInfinite) || (livesPlusCount > 0 && !isInfinite)) {
				if (livesPlusCount > 0 && !isInfinite) {
					root["LifeAddFX"].RunAnimation("Start");
				}
			}

			isInfiniteLivesIconShown = false;
			livesCountText.Text = The.Progress.Lives.ToString();
			if (isInfinite) {
				root["LivesCountGroup"].RunAnimation("Infinite");
				isInfiniteLivesIconShown = true;
			} else {
				root["LivesCountGroup"].RunAnimation("Normal");
				// This is only a first choice; the timer block below can replace it with "Time" or
				// "Full".
				root.RunAnimation(hasMaxLives ? "Full" : "Time");
			}
			lifePlusSign.Visible = The.Progress.CanRestoreLives() && !The.Progress.InfiniteLives();
			// Show either full lives or a timer
			int secondsUntilNextLife = The.Progress.GetSecondsUntilNextLife();
			// Example: 3 of 5 lives with 120 s left gives "Time" and the formatted 120 s. Full
			// lives with a negative value gives "Full".
			if (secondsUntilNextLife >= 0 || isInfinite) {
				root.RunAnimation("Time");
				root["TimeLeftToGet"].Text = Toolbox.GetFormattedTime(
					isInfinite ? The.Progress.GetInfiniteLivesTimeLeft() : secondsUntilNextLife,
					true);
			} else if (hasMaxLives) {
				root.RunAnimation("Full");
			}
		}
	}
}
