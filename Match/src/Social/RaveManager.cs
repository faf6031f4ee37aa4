namespace Match.Social
{
	using System.Collections.Generic;
	using System.Linq;
	using CO.Ravesocial.Sdk;
	using Lime;

	/// <summary>
	/// Friends of the signed-in player as Rave knows them.
	/// </summary>
	public static class RaveManager
	{
		/// <summary>
		/// Sets result.Value to the friends list, or to null when Rave is not ready.
		/// </summary>
		public static IEnumerator<object> LoadFriendsTask(TaskResult<List<SocialUser>> result)
		{
			result.Value = null;
			if (!RaveSocial.IsInitialized) {
				yield break;
			}
			result.Value = RaveSocial.Friends.ToList().Select(f => new SocialUser {
				Id = string.IsNullOrEmpty(f.FacebookId) ? f.RaveId : f.FacebookId,
				RaveId = f.RaveId,
				Name = f.DisplayName,
				Email = f.Email,
				PictureURL = f.PictureURL
			}).ToList();
		}
	}
}
