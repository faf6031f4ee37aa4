using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.App;
using Lime;
using Match.ScreensAndDialogs.GameScreen;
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
			var stored = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "Levels", version, "Version.txt");
			using (Server.Put($"assets/daily/Android/{version}/Version.txt", "2"))
			using (Server.Put($"assets/daily/Android/{version}/Levels.zip", Server.Zip(("Version.txt", "2\n")))) {
				// Updates are looked for at most every five minutes.
				TimeServer.AdvanceTimeCheat(TimeSpan.FromMinutes(5));
				CfgManager.CheckUpdatesAndReload();
				TimeServer.AdvanceTimeCheat(TimeSpan.FromMinutes(-5));
				Assert.True(Game.RunUntil(() => CfgManager.GetCurrentVersion() == 2, 10), "the configs were not updated");
			}
			var content = Encoding.ASCII.GetBytes("2\n");
			var signature = new HMACMD5(Encoding.ASCII.GetBytes("Version.txt")).ComputeHash(content);
			Assert.Equal(signature.Concat(new byte[] { 13, 10 }).Concat(content), File.ReadAllBytes(stored));

			File.WriteAllBytes(stored, signature.Concat(new byte[] { 13, 10 }).Concat(Encoding.ASCII.GetBytes("3\n")).ToArray());
			Assert.Equal(1, CfgManager.GetCurrentVersion());
			Directory.Delete(Path.GetDirectoryName(stored), true);
		});

		[Fact]
		public void AVersionAboveTheAppsLocksTheGameWithAnAlertOpeningTheStoreUntilALowerOneIsOut() => Game.Play(() => {
			const string folder = "assets/daily/force_updating/Android/";
			using (Server.Put(folder + "message.txt", "Please update.\\nThank you!\nmarket://details?id=match\n")) {
				using (Server.Put(folder + "version.txt", "1.1")) {
					UpdateForcer.Check();
					Assert.True(Game.RunUntil(() => !UpdateForcer.IsCheckInProgress(), 10), "the version was not checked");
				}
				Assert.True(UpdateForcer.IsGameLocked());
				var alert = new UpdateForcer();
				Assert.Equal("Please update.\nThank you!", alert.Root["Title"].Text);
				alert.Root["BtnOk"].Tap();
				Assert.True(Game.RunUntil(() => Lime.Environment.OpenedUrls.Contains("market://details?id=match"), 1), "the store was not opened");

				using (Server.Put(folder + "version.txt", "0.9")) {
					UpdateForcer.Check();
					Assert.True(Game.RunUntil(() => !UpdateForcer.IsCheckInProgress(), 10), "the version was not checked");
				}
				Assert.False(UpdateForcer.IsGameLocked());
			}
		});

		[Fact]
		public void APromoCodesRewardsFromTheServerAreGivenAndShown() => Game.Play(() => {
			using (Server.Put("promotions/TOYS.json", "{\"rewards\": [{\"type\": \"coins\", \"amount\": 100}, {\"type\": \"Hat\", \"amount\": 1}]}")) {
				var gold = ApplicationData.Instance.Progress.Gold;
				var check = PromoManager.CheckPromoCodes("TOYS");
				// Only the work posted to the main thread runs, not the world's frames: the dialog
				// showing the rewards waits on a marker of its scene (DESIGN.md, "Blank scenes").
				Assert.True(SpinWait.SpinUntil(() => { AndroidHost.Frame(0); return check.IsCompleted; }, 10000), "the code was not checked");
				Assert.Null(check.Exception);
				Assert.Equal(gold + 100, ApplicationData.Instance.Progress.Gold);
				Assert.Single(Dialog.VisibleDialogs.OfType<GiftBoxDialog>());
			}
		});

		[Fact]
		public void SandboxLevelsFromTheServersZipAreListedByFolderAndPlayed() => Game.Play(() => {
			using (Server.Put("assets/sandbox/sandbox.zip", Server.Zip(("Andy/First.txt", Level)))) {
				var sandbox = LevelsSandbox.Open();
				RainbowDash.Item item = null;
				Assert.True(Game.RunUntil(() => (item = sandbox.Root.DescendantsOf<RainbowDash.Item>("First.txt").FirstOrDefault()) != null, 10), "the levels were not listed");
				Assert.Equal("Andy", item.Parent.Nodes.OfType<SimpleText>().First().Text);
				var dialogs = Dialog.VisibleDialogs.ToList();
				item.Tap();
				GameScreen screen = null;
				Assert.True(Game.RunUntil(() => (screen = Dialog.VisibleDialogs.Except(dialogs).OfType<GameScreen>().SingleOrDefault())?.IsInitialized == true, 10), "the level did not open");
				Assert.Equal(ItemKind.ItemMarble4, screen.board.GetCell(3, 0).Item.kind);
			}
		});

		[Fact]
		public void LevelsBotListsTheServersLevelsByHundredsOfIdsAndPlaysOne() => Game.Play(() => {
			var record = $"{{\"id\": 250, \"level\": 3, \"tier\": 1, \"guid\": \"g1\", \"data\": {Newtonsoft.Json.JsonConvert.ToString(Level)}}}";
			using (Server.Put("sandbox.json", "{\"levels\": [" + record + "]}")) {
				var bot = LevelsBotDialog.Open();
				RainbowDash.Item item = null;
				Assert.True(Game.RunUntil(() => (item = bot.Root.DescendantsOf<RainbowDash.Item>("[250-3-1-g1]").FirstOrDefault()) != null, 10), "the levels were not listed");
				Assert.Equal("200 - 300", item.Parent.Nodes.OfType<SimpleText>().First().Text);
				item.Tap();
				Assert.True(Game.RunUntil(() => bot.GameScreen?.IsInitialized == true, 10), "the level did not open");
				Assert.Equal(ItemKind.ItemMarble4, bot.GameScreen.board.GetCell(3, 0).Item.kind);
			}
		});
	}
}
