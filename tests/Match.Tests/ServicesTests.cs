/*
 * Exercises the game's links to outside services: analytics reporting, the inbox fed from
 * GameBox.json, policy consent for ads and Facebook, exception handling in frames, and crash
 * reports. Results are read back from the log files at CrashlyticsKit.LogPath and
 * LorvozaGameReportingJava.LogPath, from Request's inbox list, or from files in the Library data
 * directory. Tests that change static state, such as the player's id, event handlers, policy
 * consent or the config, put it back in finally blocks or at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Com.Ironsource.Mediationsdk;
using CrashlyticsKit = Com.Crashlytics.Android.Crashlytics;
using Com.Dalrivel.Bfglib.Replacements;
using Match.ScreensAndDialogs;
using Match.Statistics;
using Xamarin.Facebook;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class ServicesTests
	{
		/// <summary>
		/// Returns empty when the log file does not exist yet, so a Contains check fails instead of
		/// throwing.
		/// </summary>
		static string CrashlyticsLog() => File.Exists(CrashlyticsKit.LogPath) ? File.ReadAllText(CrashlyticsKit.LogPath) : "";

		static string Reported() => File.Exists(LorvozaGameReportingJava.LogPath) ? File.ReadAllText(LorvozaGameReportingJava.LogPath) : "";

		/// <summary>
		/// Yields once before throwing, so the fault surfaces while a later frame runs the task,
		/// not when the task is added.
		/// </summary>
		static IEnumerator<object> Fail(string message)
		{
			yield return null;
			throw new InvalidOperationException(message);
		}

		[Fact]
		public void AnalyticsEventReachesVendorReportingWithItsGroupsOnlyForAUserWithAnId() => Game.Play(() => {
			var me = Social.SocialDatabase.Instance.Me;
			var id = me.RaveId;
			try {
				me.RaveId = null;
				// Only the third event, fired once the id is 0a1b2c, may be reported; the names of
				// the first two must be absent from the log.
				Kontagent.FireEvent(Kontagent.Category.Economy, "coins", "Without_Id", Kontagent.StatsAction.Collect, 5, new GroupCollect(5, 0, 0, null));
				me.RaveId = "0000";
				Kontagent.FireEvent(Kontagent.Category.Economy, "coins", "Zero_Id", Kontagent.StatsAction.Collect, 5, new GroupCollect(5, 0, 0, null));
				me.RaveId = "0a1b2c";
				Kontagent.FireEvent(Kontagent.Category.Economy, "Coins", "Chest Reward", Kontagent.StatsAction.Collect, 7, new GroupCollect(7, 2, 0, null), null);

				Assert.True(Game.RunUntil(() => Reported().Contains("chest reward"), 5), "the event did not reach the vendor");
				// Names and categories come out lowercased, and the group's arguments 7, 2 and 0
				// show up in the data map under collect.
				Assert.Contains("event collect value=7 level=0 details1=economy details2=coins details3=chest reward " +
					"data={collect={coins=7, reward_gold=7, reward_res1=2, timedlives=0}}", Reported());
				Assert.DoesNotContain("without_id", Reported());
				Assert.DoesNotContain("zero_id", Reported());
			} finally {
				me.RaveId = id;
			}
		});

		[Fact]
		public void InboxMessageFromTheServiceIsShownAndItsPayloadGrantedWhenClaimed() => Game.Play(() => {
			var config = Game.Config;
			var inboxFile = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "GameBox.json");
			// One fleeting gift carrying 150 coins plus a reward of an unknown type; only the
			// coins are expected to be granted.
			File.WriteAllText(inboxFile, "[{\"id\": \"m1\", \"title\": \"Sorry\", \"body\": \"For the trouble\", \"action\": \"PROCESS_PAYLOAD\", \"fleeting\": true, " +
				"\"payload\": {\"type\": \"cs_gift\", \"payload\": {\"rewards\": [{\"type\": \"coins\", \"amount\": 150}, {\"type\": \"NoSuchThing\", \"amount\": 1}]}}}]");
			using (Game.Bundle(new Dictionary<string, string> { ["Levels/Config.txt"] = "GameBoxEnabled: 1\n" })) {
				config.Reload();
			}
			Request.LoadRequests();
			Assert.True(Game.RunUntil(() => Request.GetRequests().Any(r => r.Id == "m1"), 5), "the message did not reach the inbox");
			var gold = ApplicationData.Instance.Progress.Gold;
			var inbox = Inbox.Show(City.AndysRoom, null, null);
			// Single picks the one visible claim button, so the message must have produced exactly
			// one.
			var claim = inbox.Root.Descendants.OfType<Lime.Widget>().Single(w => w.Id == "BtnClaim" && w.GloballyVisible);
			claim.Tap();
			// The gift box then reads its scene's ShakeScreenHere marker, which a blank scene lacks: that frame stops there.
			Assert.Equal("InvalidOperationException in Match.GiftBoxDialog.WaitShakeEffect", Game.StopInFrames(1));

			Assert.IsType<GiftBoxDialog>(Dialog.Top);
			Assert.Equal(gold + 150, ApplicationData.Instance.Progress.Gold);
			// The claimed message is removed from the file and from the request list.
			Assert.Equal("[]", File.ReadAllText(inboxFile));
			Assert.Empty(Request.GetRequests());
		});

		[Fact]
		public void InboxLeavesOutMessagesThatHaveEndedFailToParseOrWereDeletedUntilTheServiceDropsThem() => Game.Play(() => {
			var config = Game.Config;
			var inboxFile = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "GameBox.json");
			// An hour and the current time, both in Unix milliseconds, used to build end_time
			// values.
			var hour = 3600 * 1000L;
			var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			string Message(string id, string action, long endTime, string payload) =>
				$"{{\"id\": \"{id}\", \"title\": \"t\", \"body\": \"b\", \"action\": \"{action}\", \"end_time\": {endTime}" + (payload == null ? "}" : $", \"payload\": {payload}}}");
			// Of five messages, ended is past its end, withdrawn has end_time -1 and broken has a
			// payload that fails to parse; only gift and note, with a future or 0 end_time, must
			// survive the sync.
			File.WriteAllText(inboxFile, "[" + string.Join(", ",
				Message("ended", "OPEN", now - hour, null),
				Message("withdrawn", "OPEN", -1, null),
				Message("broken", "PROCESS_PAYLOAD", 0, "{\"type\": \"cs_progress\", \"payload\": {}}"),
				Message("gift", "PROCESS_PAYLOAD", now + hour, "{\"rewards\": [{\"type\": \"Coins\", \"amount\": 5}]}"),
				Message("note", "OPEN", 0, null)) + "]");
			using (Game.Bundle(new Dictionary<string, string> { ["Levels/Config.txt"] = "GameBoxEnabled: 1\n" })) {
				config.Reload();
			}
			var syncs = 0;
			// Counting Synced events lets Sync wait for a finished sync rather than a guessed
			// delay.
			Action synced = () => syncs++;
			Request.Synced += synced;
			void Sync()
			{
				var before = syncs;
				Request.LoadRequests();
				Assert.True(Game.RunUntil(() => syncs > before, 5), "the inbox did not sync");
			}
			try {
				Sync();
				var requests = Request.GetRequests().OrderBy(r => r.Id).ToList();
				Assert.Equal(new[] { "gift", "note" }, requests.Select(r => r.Id));
				Assert.Equal(new[] { RequestType.Gift, RequestType.Message }, requests.Select(r => r.Type));
				Assert.Equal(5, requests[0].Reward.Single().MaxAmount);

				// A removed message stays out after the next sync even though the file still holds
				// it.
				Request.RemoveRequest(requests[1]);
				Sync();
				Assert.Equal(new[] { "gift" }, Request.GetRequests().Select(r => r.Id));
				// With the file gone, both the request list and the saved inbox data must end up
				// empty.
				File.Delete(inboxFile);
				Sync();
				Assert.Empty(Request.GetRequests());
				Assert.Empty(ApplicationData.Instance.Progress.InboxData.InboxMessagesData);
			} finally {
				// Unsubscribing in finally stops the static event from counting into later tests.
				Request.Synced -= synced;
			}
		});

		[Fact]
		public void PoliciesCompletedPassTheAdvertisingConsentToTheAdsAndFacebookAndStartTheVideoAds() => Game.Play(() => {
			var context = Lime.ActivityDelegate.Instance.Activity.ApplicationContext;
			var log = new List<string>();
			Action<string> write = log.Add;
			Lime.Logger.OnWrite += write;
			// Disposing the video ad manager lets the policy listener start it anew, which the log
			// line below confirms.
			VideoAdManager.Dispose();
			LorvozaManagerJava.AcceptPolicyControl("THIRDPARTYTARGETEDADVERTISING", true);
			try {
				// Adding a listener applies the accepted targeted advertising policy: IronSource
				// gets consent and Facebook stops limiting data use.
				Com.Dalrivel.Bfglib.LorvozaManager.AddPolicyListener(new Application.GDPRPolicyListener());
				Assert.True(IronSource.Consent);
				Assert.False(FacebookSdk.GetLimitEventAndDataUsage(context));
				// Keeps marking a rewarded video as available until the manager logs the change,
				// for up to 5000 ms.
				Assert.True(System.Threading.SpinWait.SpinUntil(() => {
					IronSource.SetRewardedVideoAvailable(true);
					return log.Contains("IronSource - Video Availability changed to True");
				}, 5000), "the video ads did not start");
			} finally {
				Lime.Logger.OnWrite -= write;
				IronSource.SetRewardedVideoAvailable(false);
				// Withdrawing the policy and adding a listener again puts consent back, which the
				// asserts after the block check.
				LorvozaManagerJava.AcceptPolicyControl("THIRDPARTYTARGETEDADVERTISING", false);
				Com.Dalrivel.Bfglib.LorvozaManager.AddPolicyListener(new Application.GDPRPolicyListener());
			}
			Assert.False(IronSource.Consent);
			Assert.True(FacebookSdk.GetLimitEventAndDataUsage(context));
		});

		[Fact]
		public void ExceptionInAFrameWhenTheConfigAllowsItIsLoggedAndTheWorldStartsOverAtTheMainMenu() => Game.Play(() => {
			var config = Game.Config;
			using (Game.Bundle(new Dictionary<string, string> { ["Levels/Config.txt"] = "AllowExceptionsSuppression: 1\n" })) {
				config.Reload();
			}
			var options = new Options();
			// The failing task runs under the options dialog's root, so a suppressed fault must
			// detach that dialog.
			options.Root.Tasks.Add(Fail("a fault in the options"));

			Assert.True(Game.RunUntil(() => Dialog.Top is AlertDialog, 5), "the world did not start over");
			// Starting over leaves the main menu with an alert above it.
			Assert.Equal(new[] { typeof(MainMenu), typeof(AlertDialog) }, Dialog.VisibleDialogs.Select(d => d.GetType()));
			Assert.True(options.Root.Parent == null);
			Assert.Contains("a fault in the options", CrashlyticsLog());

			// With suppression off, the next fault propagates out of RunUntil.
			config.AllowExceptionsSuppression = 0;
			config.Reload();
			Dialog.Top.Close();
			new Options().Root.Tasks.Add(Fail("no longer suppressed"));
			Assert.Throws<InvalidOperationException>(() => Game.RunUntil(() => false, 0.1f));
		});

		[Fact]
		public void UnhandledExceptionIsWrittenToACrashFileThatSendingMovesAway() => Game.Play(() => {
			// Finds AppContext's static fields that hold UnhandledExceptionEventHandler delegates
			// and keeps the handlers declared in CrashReporter's assembly, so they can be called
			// directly without ending the process.
			var handlers = typeof(AppContext).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
				.Where(f => f.FieldType == typeof(UnhandledExceptionEventHandler))
				.SelectMany(f => ((Delegate)f.GetValue(null))?.GetInvocationList() ?? new Delegate[0])
				.Where(h => h.Method.DeclaringType.Assembly == typeof(CrashReporter).Assembly);
			var folder = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "Crash");
			// Files already in the folder are set aside, so the report can be found as the single
			// new one.
			var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
			System.Exception crash;
			// Throwing and catching gives the exception a stack trace that names this test, which
			// a report line must contain.
			try {
				throw new ArgumentException("a crash");
			} catch (ArgumentException e) {
				crash = e;
			}

			foreach (var handler in handlers) {
				// The true flag marks the exception as terminating.
				handler.DynamicInvoke(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(crash, true));
			}

			var report = Directory.GetFiles(folder).Except(before).Single();
			// The name carries the date and minute, with an optional bracketed number.
			Assert.Matches(@"crash_\d{4}-\d\d-\d\d_\d\d-\d\d( \(\d+\))?\.txt$", report);
			var lines = File.ReadAllLines(report);
			Assert.Equal(new[] { "Type: ArgumentException", "Message: a crash", "Source: Match.Tests" }, lines.Take(3));
			Assert.Contains(lines, l => l.StartsWith("Stack line: ") && l.Contains(nameof(UnhandledExceptionIsWrittenToACrashFileThatSendingMovesAway)));
			Assert.Contains("a crash", CrashlyticsLog());

			// Sending moves the report into the Sent subfolder under the same name.
			CrashReporter.SendCrashReports();
			Assert.False(File.Exists(report));
			Assert.True(File.Exists(Path.Combine(folder, "Sent", Path.GetFileName(report))));
		});

		[Fact]
		public void InboxFriendGiftMessageBecomesAGiftFromItsSender() => Game.Play(() => {
			var inboxFile = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "GameBox.json");
			// An fbrequest payload whose details name the sending friend; it must become a
			// Facebook gift with Ann as the sender.
			File.WriteAllText(inboxFile, "[{\"id\": \"fb1\", \"title\": \"t\", \"body\": \"b\", \"action\": \"PROCESS_PAYLOAD\", " +
				"\"payload\": {\"type\": \"fbrequest\", \"details\": {\"Type\": \"SendLife\", \"FriendId\": \"f1\", \"FriendName\": \"Ann\"}}}]");
			using (Game.Bundle(new Dictionary<string, string> { ["Levels/Config.txt"] = "GameBoxEnabled: 1\n" })) {
				Game.Config.Reload();
			}
			Request.LoadRequests();
			Assert.True(Game.RunUntil(() => Request.GetRequests().Any(r => r.Id == "fb1"), 5), "the friend's gift did not reach the inbox");
			var gift = Request.GetRequests().Single(r => r.Id == "fb1");
			Assert.Equal((RequestType.FacebookGift, "Ann"), (gift.Type, gift.Sender.Name));
		});
	}
}
