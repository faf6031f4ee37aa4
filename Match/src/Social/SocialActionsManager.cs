/*
 * Refreshes the locally stored social data: the friend list, each friend's downloaded game
 * progress, friend avatars, and then pending requests. UpdateSocialDatabase is a coroutine that
 * drives the work in a fixed order. It loads friends, then refreshes progress, which the avatar
 * pass depends on, and then hands the list to The.SocialDatabase. Progress and avatars are copied
 * first from the matching stored user, matched by Id. Only stale or missing entries are
 * downloaded, within a per-run budget.
 */
namespace Match.Social
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Http;
	using Lime;
	using Match;
	using Match.SocialManager;
	using Yuzu;
	using System.Threading.Tasks;
	using Task = System.Threading.Tasks.Task;

	/// <summary>
	/// Обновление баз данных соц.сети и КП
	/// </summary>
	public class SocialActionsManager
	{
		public static SocialActionsManager Instance = new SocialActionsManager();
		
		public IEnumerator<object> UpdateSocialDatabase()
		{
			// With no network the coroutine ends at once and the stored database is left
			// untouched.
			if (!Toolbox.IsNetworkAvailable()) {
				yield break;
			}

			var friendLoadingResult = new TaskResult<List<SocialUser>>();
			yield return RaveManager.LoadFriendsTask(friendLoadingResult);

			// Value stays null if loading failed; NewUsersListReceived ignores null, so the
			// previous friend list survives.
			var friends = friendLoadingResult.Value;
			if (friends != null) {
				// Progress must be refreshed before avatars, because the avatar pass only fetches
				// pictures for users whose GameProgress is set.
				yield return RefreshFriendProgresses(friends);
				yield return Toolbox.YieldUntilCanceledOrCompleted(RefreshUserAvatarsAsync(friends));
			}

			lock (The.SocialDatabase) {
				The.SocialDatabase.NewUsersListReceived(friends);
			}

			Logger.Write("Friends progess loaded.");

			yield return CommonSocialManager.Instance.LoadRequests();

			Logger.Write("Requests loaded.");
		}

		/// <summary>
		/// At most 25 successful downloads happen per run, because the budget drops only in the
		/// success callback. Failed downloads do not use it up. Progress counts as stale after 15
		/// minutes: a timestamp 20 minutes old is refetched, one 10 minutes old is kept.
		/// </summary>
		private IEnumerator<object > RefreshFriendProgresses(List<SocialUser> friends)
		{
			var gameProgressExpire = new TimeSpan(0, 15, 0);
			int limit = 25;
			var users = friends.ToArray();
			// Shuffling means that when more than 25 friends are stale, the refreshed subset can
			// differ between runs.
			Toolbox.Randomize(users);
			foreach (var friend in users) {
				if (string.IsNullOrEmpty(friend.Id)) {
					continue;
				}

				// The fresh friend objects come without cached data, so progress and its timestamp
				// are carried over from the stored user with the same Id before the staleness
				// check.
				var existFriend = The.SocialDatabase.Users.Find(u => u.Id == friend.Id);
				if (existFriend != null) {
					friend.GameProgress = existFriend.GameProgress;
					friend.GameProgressTimestamp = existFriend.GameProgressTimestamp;
				}

				if (limit > 0) {
					if (friend.GameProgress == null ||
						DateTime.Now - friend.GameProgressTimestamp > gameProgressExpire) {
						yield return RefreshFriendProgress(friend, () => limit--);
					}
				}
			}
		}

		private IEnumerator<object> RefreshFriendProgress(SocialUser friend, Action onRefreshed)
		{
			// The timestamp and the callback are set only when the download succeeds and
			// decompresses. On failure the friend keeps its copied progress and is retried on the
			// next run.
			var result = new RemoteStorage.GameProgressDownloadResult();
			yield return RemoteStorage.DownloadGameProgressByFacebookId(friend.Id, result, false);

			GameProgress gameProgress;
			if (result.Status == RemoteStorage.GameProgressDownloadResult.StatusCode.Ok &&
				RemoteStorage.TryDecompressGameProgress(result.CompressedData, out gameProgress, false)) {
				gameProgress.Upgrade(string.Format("fb{0} - {1}", friend.Id, friend.Name));
				friend.GameProgress = gameProgress;
				friend.GameProgressTimestamp = DateTime.Now;
				onRefreshed.SafeInvoke();
			}
		}

		/// <summary>
		/// Up to 50 avatar downloads are attempted per run. The limit drops after every attempt,
		/// whether it succeeded or failed. A cached avatar is reused for one day. Users without
		/// game progress are skipped entirely.
		/// </summary>
		private static async Task RefreshUserAvatarsAsync(List<SocialUser> users)
		{
			var avatarExpire = new TimeSpan(1, 0, 0, 0);
			int limit = 50;
			foreach (var user in users) {
				var existUser = The.SocialDatabase.Users.Find(u => u.Id == user.Id);
				if (existUser != null) {
					user.AvatarBitmap = existUser.AvatarBitmap;
					user.AvatarTimestamp = existUser.AvatarTimestamp;
				}

				if (limit > 0 && user.GameProgress != null) {
					if (user.AvatarBitmap == null || DateTime.Now - user.AvatarTimestamp > avatarExpire) {
						await RefreshUserAvatarAsync(user);
						--limit;
					}
				}
			}
		}

		private static async Task RefreshUserAvatarAsync(SocialUser user)
		{
			// On success the bitmap and its timestamp are stored, and the texture is rebuilt so
			// the new picture shows. On failure the old bitmap is kept and only a log line is
			// written.
			var result = await The.HttpClient.GetBytesAsync(user.PictureURL);
			if (result.Status == GameHttpClient.StatusCode.Ok && result.Value != null) {
				user.AvatarTimestamp = DateTime.Now;
				user.AvatarBitmap = result.Value;
				user.InvalidateAvatarTexture();
			}
			else {
				Logger.Write("Social manager. Failed to download avatar. Url: {0}", user.PictureURL);
			}
		}
	}
}
