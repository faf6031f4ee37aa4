/*
 * Signs in and syncs the game progress with the game server that runs inside the test process.
 * SignedIn waits for any sync already running, signs in through the same dialog the Options button
 * opens, and waits until the progress belongs to the new account before the test steps run. Each
 * RemoteStorage coroutine runs as a task in the world through Run, which runs the game until the
 * task completes. OnServer reads the account's copy back from the server. ChangeOnServer plays
 * another device that uploads a changed copy. Sync downloads the server's copy and passes it to
 * the same sync helper the game uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Match.Social;
using Match.SocialManager;
using Xunit;

namespace Match.Tests
{
	/// <summary>Signing in and keeping the progress on the game's server (the stand-in in stubs/GameServer).</summary>
	[Collection(Game.Collection)]
	public class SignInTests
	{
		static CommonSocialManager Social => CommonSocialManager.Instance;
		static GameProgress Progress => ApplicationData.Instance.Progress;

		/// <summary>Signs in to a new account as the Options button does and runs the steps with the account's id.</summary>
		static void SignedIn(Action<string> steps)
		{
			// A sync left over from startup or an earlier test could otherwise overlap the sign-in
			// and change the progress the test reads.
			Assert.True(Game.RunUntil(() => !Social.IsSyncing, 10), "a sync did not end");
			// Deleting the accounts file named by MATCH_SIGN_IN_ACCOUNTS makes the sign-in create
			// a new account instead of reusing an earlier test's.
			File.Delete(Environment.GetEnvironmentVariable("MATCH_SIGN_IN_ACCOUNTS"));
			RemoteStorage.CanShowPopups = true;
			Social.ShowLoginOrStatusDialog("options");
			// Waits until the progress owner is the signed-in id and the sync that follows sign-in
			// has ended.
			Assert.True(Game.RunUntil(() => ApplicationData.Instance.ProgressOwner == RaveUsersProxy.Current.RaveId && !Social.IsSyncing, 10), "the sign-in did not end");
			steps(RaveUsersProxy.Current.RaveId);
		}

		static void Run(IEnumerator<object> steps)
		{
			// The coroutine runs only while the game runs, so the loop waits up to 10 for it to
			// complete.
			var task = Application.Instance.World.Tasks.Add(steps);
			Assert.True(Game.RunUntil(() => task.Completed, 10), "the steps did not end");
		}

		static GameProgress OnServer(string user)
		{
			var result = new RemoteStorage.GameProgressDownloadResult();
			Run(RemoteStorage.DownloadGameProgressByUserId(user, result));
			Assert.Equal(RemoteStorage.GameProgressDownloadResult.StatusCode.Ok, result.Status);
			// The server's copy has to decompress, or the test fails at this point.
			Assert.True(RemoteStorage.TryDecompressGameProgress(result.CompressedData, out var progress));
			return progress;
		}

		/// <summary>Another device of the same account changes the progress, saves it and uploads it.</summary>
		static void ChangeOnServer(string user, int gold)
		{
			var progress = OnServer(user);
			progress.GoldShift(gold);
			progress.Version = GameProgress.LocalVersion;
			// The upload callback is left empty because Run already waits for the upload to
			// finish.
			Run(RemoteStorage.UploadGameProgress(user, new RemoteStorage.UserInfo(), progress, done => { }));
		}

		static void Sync(string user)
		{
			var result = new RemoteStorage.GameProgressDownloadResult();
			Run(RemoteStorage.DownloadGameProgressByUserId(user, result));
			Run(RemoteStorage.SyncGameProgressHelper(user, new RemoteStorage.UserInfo(), result.CompressedData));
		}

		[Fact]
		public void SigningInUploadsTheProgressAndARequestToAFriendAsksForFacebookFirst() => Game.Play(() => SignedIn(user => {
			Assert.Equal(user, ApplicationData.Instance.ProgressOwner);
			// Signing in uploaded the local copy, so the server reports the same gold.
			Assert.Equal(Progress.Gold, OnServer(user).Gold);

			var shared = ApplicationData.Instance.SharedLivesCounter;
			// Asking a friend for a life opens an alert instead of sending a request, and the
			// shared lives counter stays the same.
			Run(Social.SendRequest(SocialRequestType.SendLife, 1, "friend"));
			Assert.NotEmpty(Dialog.VisibleDialogs.OfType<AlertDialog>());
			Assert.Equal(shared, ApplicationData.Instance.SharedLivesCounter);
		}));

		[Fact]
		public void SyncUploadsTheLocalCopyWhenOnlyItChangedAndTakesTheServersWhenTheLocalOneIsEmpty() => Game.Play(() => SignedIn(user => {
			// Only the local copy changes here, so the sync uploads it and the server's gold
			// matches.
			Progress.GoldShift(7);
			var gold = Progress.Gold;
			Sync(user);
			Assert.Equal(gold, OnServer(user).Gold);

			// The server gains 500 and the local gold is set to 0, so the sync takes the server's
			// copy: the gold becomes the value uploaded above plus 500.
			ChangeOnServer(user, 500);
			Progress.GoldSet(0);
			Sync(user);
			Assert.Equal(gold + 500, Progress.Gold);
		}));

		[Fact]
		public void SyncWhoseUploadFailsLeavesTheLocalChangeToBeUploaded() => Game.Play(() => SignedIn(user => {
			// Compresses the server's copy before the local change, so the sync below compares
			// against a copy where only the local side changed.
			var onServer = RemoteStorage.CompressGameProgress(OnServer(user));
			var synced = ApplicationData.Instance.GetProgressExtraData();
			var serverChecksum = synced.ServerProgressCheckSum;
			Progress.GoldShift(7);
			// The server refuses connections only inside this block. Disposing the returned object
			// starts it again.
			using (Server.Down()) {
				Run(RemoteStorage.SyncGameProgressHelper(user, new RemoteStorage.UserInfo(), onServer));
			}
			// Because the upload failed, the checksum of the last server copy is unchanged, and
			// the stored local checksum still differs from the changed progress, so the change is
			// still marked for upload.
			Assert.Equal(serverChecksum, synced.ServerProgressCheckSum);
			Assert.NotEqual(Progress.CalcCheckSum(), synced.LocalProgressCheckSum);
		}));

		/// <summary>Another device, which has played as a guest only, signs in to the account and keeps its own progress.</summary>
		[Fact]
		public void DeviceCopyKeptAtASignInIsTheAccountsSyncedCopy() => Game.Play(() => SignedIn(user => {
			// Switching to a guest copy and removing the account's profile makes the device look
			// as if it has never signed in, and the one gold added makes its copy differ from the
			// server's.
			ApplicationData.Instance.SwitchProgress(ApplicationData.GuestId, NewProgressAction.CopyCurrent);
			ApplicationData.Instance.ProfilesDB.Remove(user);
			Progress.GoldShift(1);
			var sync = Application.Instance.World.Tasks.Add(RemoteStorage.SyncGameProgressForNewUser(user, new RemoteStorage.UserInfo(), false));
			SaveConflictDialog dialog = null;
			Assert.True(Game.RunUntil(() => (dialog = Dialog.VisibleDialogs.OfType<SaveConflictDialog>().FirstOrDefault()) != null, 5), "the player was not asked");
			// Tapping the device button keeps this device's copy.
			dialog.Root["@BtnDevice"].Tap();
			Assert.True(Game.RunUntil(() => sync.Completed, 5), "the choice was not taken");
			Assert.Equal(user, ApplicationData.Instance.ProgressOwner);
			// After the choice, the recorded server checksum matches the copy now on the server,
			// so the two sides count as synced.
			Assert.Equal(OnServer(user).CalcCheckSum(), ApplicationData.Instance.GetProgressExtraData().ServerProgressCheckSum);
		}));

		[Fact]
		public void ProgressChangedOnBothSidesAsksThePlayerAndTheServersCopyCanBeChosen() => Game.Play(() => SignedIn(user => {
			// Both sides change from the same gold value, the server by 10 and the device by 1, so
			// the sync has to ask the player which copy to keep.
			var gold = Progress.Gold;
			ChangeOnServer(user, 10);
			Progress.GoldShift(1);
			var sync = Application.Instance.World.Tasks.Add(RemoteStorage.SyncGameProgressHelper(user, new RemoteStorage.UserInfo(), RemoteStorage.CompressGameProgress(OnServer(user))));
			SaveConflictDialog dialog = null;
			Assert.True(Game.RunUntil(() => (dialog = Dialog.VisibleDialogs.OfType<SaveConflictDialog>().FirstOrDefault()) != null, 5), "the player was not asked");
			// The dialog shows the local gold and the server's gold, so the two copies can be told
			// apart.
			Assert.Equal((gold + 1).ToString(), dialog.Root["@CoinsLocal"].Text);
			Assert.Equal((gold + 10).ToString(), dialog.Root["@CoinsServer"].Text);

			dialog.Root["@BtnServer"].Tap();
			Assert.True(Game.RunUntil(() => sync.Completed, 5), "the choice was not taken");
			Assert.Equal(gold + 10, Progress.Gold);
		}));
	}
}
