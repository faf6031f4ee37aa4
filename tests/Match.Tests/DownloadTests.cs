/*
 * Checks what the game fetches from the stub server. Each test puts files on the server for the
 * span of a using block, sets off the game's fetch, and runs frames with Game.RunUntil until the
 * result shows: in the config store, the update lock, the gold balance, or a dialog. The server
 * files are removed as each block ends, so a later check in the same test sees only what remains.
 * The Level text is shared by the sandbox test and the batch-play test, and both check that it
 * loaded through the marble in its fourth column.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.App;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
using Match.ScreensAndDialogs.Map;
using Xunit;

namespace Match.Tests
{
	/// <summary>What the game fetches from its servers (the stand-in in stubs/GameServer): configs, the update lock, promo codes, sandbox levels.</summary>
	[Collection(Game.Collection)]
	public class DownloadTests
	{
		// Marbles 1-4 (z, x, c, v): the first row starts z x c v.
		const string Level = "turnLimit: 5\nMarbleKindGoal: 1\nMarbleCountGoal: 6\nitems: 1234\n --------- \n" +
			"|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n" +
			"|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n|cvzxcvzxc|\n|zxcvzxcvz|\n --------- \n";

		[Fact]
		public void NewerConfigsAreDownloadedAndStoredSignedAndATamperedOneIsRefused() => Game.Play(() => {
			var version = Application.Instance.GetVersion();
			// The signed copy of Version.txt is kept per app version under the library folder's
			// Levels directory, and the test reads it directly to check the signing.
			var stored = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "Levels", version, "Version.txt");
			using (Server.Put($"assets/daily/Android/{version}/Version.txt", "2"))
			using (Server.Put($"assets/daily/Android/{version}/Levels.zip", Server.Zip(("Version.txt", "2\n")))) {
				// Updates are looked for at most every five minutes.
				TimeServer.AdvanceTimeCheat(TimeSpan.FromMinutes(5));
				CfgManager.CheckUpdatesAndReload();
				// Winds the game clock back after the check, so the five-minute advance lasts only
				// for CheckUpdatesAndReload.
				TimeServer.AdvanceTimeCheat(TimeSpan.FromMinutes(-5));
				// The download runs off the device thread, so RunUntil's wall-clock wait is what
				// lets it land.
				Assert.True(Game.RunUntil(() => CfgManager.GetCurrentVersion() == 2, 10), "the configs were not updated");
			}
			var content = Encoding.ASCII.GetBytes("2\n");
			var signature = new HMACMD5(Encoding.ASCII.GetBytes("Version.txt")).ComputeHash(content);
			// The stored file is an HMAC-MD5 of the content, keyed with the file name's ASCII
			// bytes, then CR LF, then the content itself.
			Assert.Equal(signature.Concat(new byte[] { 13, 10 }).Concat(content), File.ReadAllBytes(stored));

			// Keeps the signature for "2\n" but changes the body to "3\n", so the signature no
			// longer matches the body.
			File.WriteAllBytes(stored, signature.Concat(new byte[] { 13, 10 }).Concat(Encoding.ASCII.GetBytes("3\n")).ToArray());
			// The mismatched file is not taken, so the version reads 1 rather than 3.
			Assert.Equal(1, CfgManager.GetCurrentVersion());
			// Deletes the whole version folder, so no stored config is left for later tests.
			Directory.Delete(Path.GetDirectoryName(stored), true);
		});

		[Fact]
		public void AVersionAboveTheAppsLocksTheGameWithAnAlertOpeningTheStoreUntilALowerOneIsOut() => Game.Play(() => {
			const string folder = "assets/daily/force_updating/Android/";
			// The title line holds a literal backslash-n, which the alert shows as a line break;
			// the second line is the URL that OK opens.
			using (Server.Put(folder + "message.txt", "Please update.\\nThank you!\nmarket://details?id=match\n")) {
				using (Server.Put(folder + "version.txt", "1.1")) {
					// Version 1.1 on the server locks the game, and the lock stays after the inner
					// block has removed the file.
					UpdateForcer.Check();
					Assert.True(Game.RunUntil(() => !UpdateForcer.IsCheckInProgress(), 10), "the version was not checked");
				}
				Assert.True(UpdateForcer.IsGameLocked());
				var alert = new UpdateForcer();
				Assert.Equal("Please update.\nThank you!", alert.Root["Title"].Text);
				alert.Root["BtnOk"].Tap();
				Assert.True(Game.RunUntil(() => Lime.Environment.OpenedUrls.Contains("market://details?id=match"), 1), "the store was not opened");

				// A server version of 0.9 is below the app's version, so checking again lifts the
				// lock.
				using (Server.Put(folder + "version.txt", "0.9")) {
					UpdateForcer.Check();
					Assert.True(Game.RunUntil(() => !UpdateForcer.IsCheckInProgress(), 10), "the version was not checked");
				}
				Assert.False(UpdateForcer.IsGameLocked());
			}
		});

		[Fact]
		public void APromoCodesLinkTakenByTheMapGivesTheServersRewardsAndShowsThem() => Game.Play(() => {
			using (Server.Put("promotions/TOYS.json", "{\"rewards\": [{\"type\": \"coins\", \"amount\": 100}, {\"type\": \"Hat\", \"amount\": 1}]}")) {
				var gold = ApplicationData.Instance.Progress.Gold;
				AndroidHost.OpenUrl("spacegame://gift/TOYS");
				// The map takes the link as it comes up (HandleDeeplinks), after the read of its blank scene that
				// stops it (DESIGN.md "Blank scenes"); with only a gift link queued, that method reads nothing of
				// the map's own, so it is called on a map that was not loaded.
				var map = RuntimeHelpers.GetUninitializedObject(typeof(Map));
				typeof(Map).GetMethod("HandleDeeplinks", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(map, null);
				// An empty result for the Gift event shows that the gift link no longer waits in
				// the queue.
				Assert.Equal("", DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Gift));

				// Runs only the host's frames, with zero time passing, for up to ten seconds of
				// wall-clock time while the rewards arrive.
				Assert.True(SpinWait.SpinUntil(() => { AndroidHost.Frame(0); return Dialog.Top is GiftBoxDialog; }, 10000), "the rewards were not shown");
				// Only the coin reward is checked: 100 coins are added to the gold recorded before
				// the link opened.
				Assert.Equal(gold + 100, ApplicationData.Instance.Progress.Gold);
				var box = Dialog.Top;
				MapRewardsTests.GiftBoxDialogStops();
				box.Root["BtnClaim"].Tap();
				Assert.True(Game.RunUntil(() => box.IsClosed, 5), "the rewards were not closed");
			}
		});

		[Fact]
		public void SandboxLevelsFromTheServersZipAreListedByFolderAndPlayed() => Game.Play(() => {
			using (Server.Put("assets/sandbox/sandbox.zip", Server.Zip(("Andy/First.txt", Level)))) {
				var sandbox = LevelsSandbox.Open();
				RainbowDash.Item item = null;
				Assert.True(Game.RunUntil(() => (item = sandbox.Root.DescendantsOf<RainbowDash.Item>("First.txt").FirstOrDefault()) != null, 10), "the levels were not listed");
				// The zip folder "Andy" becomes the caption of the list group that holds
				// First.txt.
				Assert.Equal("Andy", item.Parent.Nodes.OfType<SimpleText>().First().Text);
				// Takes a snapshot of the open dialogs, so the new GameScreen can be found as the
				// one that was not open before.
				var dialogs = Dialog.VisibleDialogs.ToList();
				item.Tap();
				GameScreen screen = null;
				Assert.True(Game.RunUntil(() => (screen = Dialog.VisibleDialogs.Except(dialogs).OfType<GameScreen>().SingleOrDefault())?.IsInitialized == true, 10), "the level did not open");
				// Cell (3, 0) is the fourth letter of the first row, "v", which is marble 4, so
				// this shows the server's level was loaded.
				Assert.Equal(ItemKind.ItemMarble4, screen.board.GetCell(3, 0).Item.kind);
				// Swaps the z at (0, 0) with the x on its right, then waits until the board is
				// idle again.
				screen.board.TrySwapOrSwing(new IntVector2(0, 0), 1, 0);
				Assert.True(Game.RunUntil(() => screen.board.GetCell(0, 0).state == CellState.Idle && !screen.board.IsProcessingTurn(), 5), "the level is not played");
			}
		});

		/// <summary>Batch Play (its range fields, shown beside it, left at the first level, one try): the bot plays
		/// it over the hidden dialog and writes the batch statistics in the working folder.</summary>
		[Fact]
		public void LevelsBotListsTheServersLevelsByHundredsOfIdsAndBatchPlaysTheFirst() => Game.Play(() => {
			// JsonConvert.ToString quotes and escapes the level text; the item is named from id,
			// level, tier and guid as "[250-3-1-g1]".
			var record = $"{{\"id\": 250, \"level\": 3, \"tier\": 1, \"guid\": \"g1\", \"data\": {Newtonsoft.Json.JsonConvert.ToString(Level)}}}";
			using (Server.Put("sandbox.json", "{\"levels\": [" + record + "]}")) {
				Toolbox.InitializeTesting();
				var bot = LevelsBotDialog.Open();
				RainbowDash.Item item = null;
				Assert.True(Game.RunUntil(() => (item = bot.Root.DescendantsOf<RainbowDash.Item>("[250-3-1-g1]").FirstOrDefault()) != null, 10), "the levels were not listed");
				// Levels are grouped by hundreds of ids, so id 250 falls under "200 - 300".
				Assert.Equal("200 - 300", item.Parent.Nodes.OfType<SimpleText>().First().Text);
				// Item captions are filtered out, leaving the labels and the values of the three
				// range fields.
				Assert.Equal(new[] { "from: ", "0", "to: ", "0", "PerLevel: ", "1" }, bot.Root.DescendantsOf<RainbowDash.Item>("Batch Play").First().Parent.Descendants.OfType<SimpleText>().Where(t => !(t is RainbowDash.Item)).Select(t => t.Text));
				// Set a second early, so a stats file written in the same second is not missed by
				// the time filter below.
				var before = DateTime.Now.AddSeconds(-1);
				var dialogs = Dialog.VisibleDialogs.ToList();
				bot.Root.DescendantsOf<RainbowDash.Item>("Batch Play").First().Tap();
				GameScreen screen = null;
				Assert.True(Game.RunUntil(() => (screen = Dialog.VisibleDialogs.Except(dialogs).OfType<GameScreen>().SingleOrDefault())?.IsInitialized == true, 10), "the level did not open");
				Assert.Equal(ItemKind.ItemMarble4, screen.board.GetCell(3, 0).Item.kind);
				// As a tester does, the first level's tutorials (the level stands as the last city's first) are tapped away.
				Assert.True(Game.RunUntil(() => {
					if (Dialog.Top is TutorialDialog t && !t.IsClosed) {
						t.Root["BtnX"].Tap();
					}
					// Tutorials are tapped away as they appear, until the batch stops running.
					return !Match.Testing.Bot.BatchRunning;
				}, 30), "the batch did not end");
				// Exactly one stats file must have been written since the batch began; it is
				// deleted after the check.
				var stats = new DirectoryInfo(".").GetFiles("*batch_stats.txt").Where(f => f.LastWriteTime >= before).Single();
				// With one try, win and fail are each 0 or 1 and the total is 1.
				Assert.Matches(@"^\[250-3-1-g1\], win: [01], fail: [01], total: 1, winrate: ", File.ReadAllText(stats.FullName));
				stats.Delete();
			}
		});
	}
}
