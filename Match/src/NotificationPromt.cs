/*
 * Decides when to ask the player to enable notifications and shows the prompt. A counter is
 * incremented on each call that passes the age gate. The first showing waits until the counter
 * reaches a configured level. Later showings repeat every configured period of calls, unless the
 * app has already asked or the period is 0. OK turns notifications on and registers for them;
 * Cancel and back just close.
 */
using Lime;
using System.Collections.Generic;

namespace Match
{
	public class NotificationPromt : Dialog
	{
		protected override bool DisableBackgroundRendering => false;

		protected override bool DisableBackgroundUpdating => false;

		public static IEnumerator<object> ShowNotificationPromtIfRequired()
		{
			if (The.Progress.IsUnderage() && !The.Config.UnderAgeGateNotifications)
			{
				yield break;
			}

			// Counts calls, not levels. The counter is reset whenever the prompt is due.
			The.Progress.LocalNotificationsConfirmationCounter++;

			bool isTimeToShowOld = false;

			if (!The.Progress.LocalNotificationsConfirmationShownFirstTime)
			{
				// With ShowOnLevel at 3, calls 1 and 2 leave. Call 3 sets the flag, resets the
				// counter and marks the prompt as due.
				if (The.Progress.LocalNotificationsConfirmationCounter < The.Config.LocalNotificationsConfirmationShowOnLevel)
				{
					yield break;
				}
				The.Progress.LocalNotificationsConfirmationShownFirstTime = true;
				The.Progress.LocalNotificationsConfirmationCounter = 0;
				isTimeToShowOld = true;
			}

			// The first-time flag stays set even when this check skips the prompt.
			if (The.ApplicationData.AskedForPushNotifications || The.Config.LocalNotificationsConfirmationPeriod == 0)
			{
				yield break;
			}

			// With a period of 5, the prompt returns on the fifth call after the last reset.
			if (isTimeToShowOld || The.Progress.LocalNotificationsConfirmationCounter >= The.Config.LocalNotificationsConfirmationPeriod)
			{
				The.Progress.LocalNotificationsConfirmationCounter = 0;
				yield return new NotificationPromt().WaitForDisappear();
			}
		}

		public static IEnumerator<object> ShowNotificationPromptFromOptions()
		{
			if (The.Progress.IsUnderage() && !The.Config.UnderAgeGateNotifications)
			{
				yield break;
			}
			yield return new NotificationPromt().WaitForDisappear();
		}

		NotificationPromt() : base("Shell/NotificationPromt", "Show", Layer.Alert)
		{
			Root["BtnOk"].Clicked = OkButtonClicked;
			Root["BtnCancel"].Clicked = Close;
		}

		void OkButtonClicked()
		{
			The.ApplicationData.ShowNotifications = true;
			LocalNotifications.RegisterForNotifications();
			Close();
		}

		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}
	}
}
