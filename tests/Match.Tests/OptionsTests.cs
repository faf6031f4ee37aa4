/*
 * Drives the options dialog, the credits it opens and the local notification rules through the
 * running game. Each test runs inside Game.Play, acts by tapping widgets found by id, and uses
 * Game.RunUntil to advance frames until a condition holds or a time limit passes. The notification
 * tests set config fields and ApplicationData state directly. They then read what was scheduled
 * from NotificationStats.SentNotifications and what was shown from AndroidHost.Notifications, with
 * AndroidHost.Frame moving the host's clock forward.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Lime;
using Match.ScreensAndDialogs;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class OptionsTests
	{
		[Fact]
		public void OptionsSaveTheVolumesAndTheNotificationsSwitchWhenLeft() => Game.Play(() => {
			var options = new Options();
			options.Root.Find<Slider>("@Sound_Slider").Value = 0.25f;
			options.Root.Find<Slider>("@Music_Slider").Value = 0.5f;
			options.Root.Find<Slider>("@Voice_Slider").Value = 0;
			// One tap flips the switch; the profile loaded back below must then hold
			// ShowNotifications as false.
			options.Root["BtnNotifications"].Tap();
			options.Root["BtnBack"].Tap();
			Assert.True(Game.RunUntil(() => options.IsClosed, 5), "the options stayed");
			// The music volume is already applied to its audio group by the time the dialog has
			// closed.
			Assert.Equal(0.5f, AudioSystem.GetGroupVolume(AudioChannelGroup.Music));

			ApplicationData saved = null;
			// A second ApplicationData reads the profile back through its callback, so the asserts
			// check what was written rather than the live instance.
			new ApplicationData(false, false, d => saved = d);
			Assert.True(Game.RunUntil(() => saved != null, 10), "the profile did not load");
			Assert.Equal(new[] { 0.25f, 0.5f, 0 }, new[] { saved.EffectsVolume, saved.MusicVolume, saved.VoiceVolume });
			Assert.False(saved.ShowNotifications);
		});

		[Fact]
		public void CreditsFromTheOptionsScrollUntilOkOpensTheOptionsAgain() => Game.Play(() => {
			var options = new Options();
			options.Root["BtnCredits"].Tap();
			Assert.True(Game.RunUntil(() => Dialog.Top is Credits, 5), "the credits did not open");
			var credits = Dialog.Top;
			// The options are already closed once the credits are the top dialog.
			Assert.True(options.IsClosed);
			var text = credits.Root["CreditsScrollGroup"];
			var y = text.Y;
			// A condition that never holds makes RunUntil simply run the game for the whole 0.5
			// span, long enough for the scroll group to move up, so its Y falls.
			Game.RunUntil(() => false, 0.5f);
			Assert.True(text.Y < y, "the credits did not scroll");

			credits.Root["BtnOk"].Tap();
			Assert.True(Game.RunUntil(() => Dialog.Top is Options, 5), "the options did not open again");
			Assert.True(credits.IsClosed);
			// Closes the reopened options so no dialog is left open.
			Dialog.Top.Close();
		});

		[Fact]
		public void GoingToTheBackgroundSchedulesTheConfigsReturnNotificationsThatShowWhenDue() => Game.Play(() => {
			var config = Game.Config;
			// The bundled config text applies only while the using block lasts, so Reload must run
			// inside it; the first notice is due at 20s and the second at 1m.
			using (Game.Bundle(new Dictionary<string, string> { ["Levels/Config.txt"] = "FirstReturnNotificationTime: 20s\nSecondReturnNotificationTime: 1m\n" })) {
				config.Reload();
			}
			// With the third notice zeroed and personalized ones off, only 404 and 405 are
			// expected and 406 must never show.
			config.ThirdReturnNotificationTime = 0;
			config.PersonalizedNotificationsEnabled = false;
			var sent = ApplicationData.Instance.NotificationStats.SentNotifications;
			sent.Clear();
			try {
				AndroidHost.Pause();
				// Scheduling on pause is awaited by spinning for up to 5000 ms; ToList copies the
				// list before each scan because it is being filled meanwhile.
				Assert.True(SpinWait.SpinUntil(() => sent.ToList().Any(n => n.Id == 405), 5000), "nothing was scheduled");
				Thread.Sleep(100);

				// Trace: at 19 the 20s notice is not shown yet, at 19+2=21 it is, and at 21+40=61
				// the 1m notice follows.
				AndroidHost.Frame(19);
				Assert.False(AndroidHost.Notifications.ContainsKey(404));
				AndroidHost.Frame(2);
				Assert.Equal("Come back and continue your fantastic travel!", AndroidHost.Notifications[404].ContentTitle);
				Assert.False(AndroidHost.Notifications.ContainsKey(405));
				AndroidHost.Frame(40);
				Assert.Equal("The city needs you! Come back and continue your journey!", AndroidHost.Notifications[405].ContentTitle);
				Assert.False(AndroidHost.Notifications.ContainsKey(406));
			} finally {
				AndroidHost.Resume();
			}
		});


		[Fact]
		public void ReturnNotificationsAreLeftOutWhenSwitchedOffForAnUnderAgePlayerOrOnceDismissedOrRefused() => Game.Play(() => {
			var config = Game.Config;
			var data = ApplicationData.Instance;
			var stats = data.NotificationStats;
			// Clears the sent list, schedules once and returns the ids, dropping 351 so that only
			// the ids this test sets up are compared.
			int[] Scheduled() {
				stats.SentNotifications.Clear();
				LocalNotifications.Schedule(false, true);
				return stats.SentNotifications.Select(n => n.Id).Where(id => id != 351).ToArray();
			}
			// 30 days in seconds (2,592,000), so every notice is due far off and can be scheduled
			// without being shown.
			config.FirstReturnNotificationTime = config.SecondReturnNotificationTime = config.ThirdReturnNotificationTime = 30 * 24 * 3600;
			// 404 has reached the dismiss limit and 405 is refused by the user, so of the three
			// only 406 remains.
			stats.NotificationDismissCount[404] = config.DismissCountToDisableNotification;
			stats.EnabledByUser[405] = false;
			Assert.Equal(new[] { 406 }, Scheduled());

			data.ShowNotifications = false;
			Assert.Empty(Scheduled());
			data.ShowNotifications = true;
			// Age 10 removes every notice until UnderAgeGateNotifications lets them through again.
			data.Progress.PlayerAge = 10;
			Assert.Empty(Scheduled());
			config.UnderAgeGateNotifications = true;
			Assert.Equal(new[] { 406 }, Scheduled());
			AndroidHost.Frame(1);
			Assert.False(AndroidHost.Notifications.ContainsKey(406), "a notification a month away was shown at once");
		});

		/// <summary>
		/// The notification prompt, asked for after each level and building on the map, comes at the config's
		/// count; its OK switches the notifications on and asks for them, so it is not asked for again.
		/// </summary>
		[Fact]
		public void NotificationPromptComesAtTheConfigsCountAndItsOkSwitchesTheNotificationsOnForGood() => Game.Play(() => {
			var (config, data, progress) = (Game.Config, ApplicationData.Instance, ApplicationData.Instance.Progress);
			// With the show level at 2 and the counter at 0, the first request brings no prompt
			// and the second one does.
			config.LocalNotificationsConfirmationShowOnLevel = 2;
			(progress.LocalNotificationsConfirmationShownFirstTime, progress.LocalNotificationsConfirmationCounter) = (false, 0);
			(data.ShowNotifications, data.AskedForPushNotifications) = (false, false);
			bool Prompted() {
				// Queues the prompt check as a world task and waits up to 0.5 for the prompt to
				// become the top dialog.
				Match.Application.Instance.World.Tasks.Add(NotificationPromt.ShowNotificationPromtIfRequired());
				return Game.RunUntil(() => Dialog.Top is NotificationPromt, 0.5f);
			}
			Assert.False(Prompted());
			Assert.True(Prompted(), "no prompt came at the config's count");
			Dialog.Top.Root["BtnOk"].Tap();
			Assert.True(Game.RunUntil(() => !(Dialog.Top is NotificationPromt), 5), "the prompt stayed");
			Assert.True(data.ShowNotifications && data.AskedForPushNotifications);
			// Even with the period lowered to 1, the request made after OK must bring no prompt.
			config.LocalNotificationsConfirmationPeriod = 1;
			Assert.False(Prompted());
		});
	}
}
