/*
 * Shows a full-screen notice when the network connection drops or comes back, and polls for such
 * changes. MonitoringTask checks network availability between yields and calls Show whenever the
 * result flips. Show replaces any running notice task through a shared tag, so only one notice
 * coroutine runs at a time. ShowTask builds the scene widget, plays the lost or returned
 * animation, waits for a click or a short timeout, hides the notice and disposes the widget in a
 * finally block.
 */
using System.Collections.Generic;
using Lime;
using SpaceRanger;
using SpaceRanger.Scenes;

namespace Match
{
	public static class InternetConnectionNotification
	{
		/// <summary>
		/// Tag shared by every notice task, so StopByTag in Show can find and stop the previous
		/// one.
		/// </summary>
		private static readonly object tag = new object();
		private static Widget root;
		
		public static void Show(InternetConnectionState state)
		{
			// Stopping the old task before adding the new one keeps a single notice on screen. If
			// the runner disposes the stopped enumerator, its finally block unlinks the old
			// widget.
			The.World.Tasks.StopByTag(tag);
			The.World.Tasks.Add(ShowTask(state), tag);
		}

		private static IEnumerator<object> ShowTask(InternetConnectionState state)
		{
			var internetConnectionNotification = new SpaceRanger.Scenes.InternetConnectionNotification();
			root = internetConnectionNotification.It;
			try {
				root.Layer = 36;
				root.Size = The.World.Size;
				root.PushToNode(The.World);
				// Offsets the widget by its pivot share of its size, so the pivot point lands on
				// the world origin and the widget covers the world.
				root.Position = root.Pivot * root.Size;
				
				var dialogGroup = root["DialogGroup"];
				if (dialogGroup.Components.Count > 0 && dialogGroup.Components.Get<AdjustedUiComponent>() != null) {
					dialogGroup.Components.Get<AdjustedUiComponent>().SaveTransform(dialogGroup);
				}
				Dialog.AdjustInterfaceSize(Dialog.Top.Root, dialogGroup);

				if (state == InternetConnectionState.Lost) {
					internetConnectionNotification._Dialog.RunAnimationConnectionLost();
				} else if (state == InternetConnectionState.Returned) {
					internetConnectionNotification._Dialog.RunAnimationConnectionReturns();
				}
				root["DialogGroup"].RunAnimation("Show");
				yield return root["DialogGroup"];
				// Counts elapsed Task.Current.Delta until about 3 units pass. For example, with a
				// delta of 0.02 per frame this takes 150 frames, unless a mouse press ends the
				// wait sooner.
				float counter = 0;
				while (!The.Window.Input.WasMousePressed() && counter < 3) {
					counter += Task.Current.Delta;
					yield return null;
				}
				root["DialogGroup"].RunAnimation("Hide");
				yield return root["DialogGroup"];
			} finally {
				root.UnlinkAndDispose();
				root = null;
			}
		}

		public static IEnumerator<object> MonitoringTask()
		{
			// Starts as online, so a device that is offline at the first poll shows the Lost
			// notice right away.
			var isOnlineThen = true;
			while (true) {
				if (!Testing.Bot.FrameSkipMode) {
					var isOnlineNow = Toolbox.IsNetworkAvailable();
					if (isOnlineNow != isOnlineThen) {
						Show(isOnlineNow ? InternetConnectionState.Returned : InternetConnectionState.Lost);
						isOnlineThen = isOnlineNow;
					}
				}
				yield return 1.0f;
			}
		}

	}
}
