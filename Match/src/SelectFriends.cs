/*
 * Shows a dialog where the player picks friends for a social life request. The constructor fills
 * up to the configured number of slots with shuffled friends that have game progress, builds one
 * FriendData record per slot, and pre-checks as many friends as GetMaxRequestCount allows.
 * ToggleFriend keeps the OK button enabled only while the checked count is between one and that
 * maximum. For ask-for-life requests it also shows a one-time tutorial when the limit is exceeded.
 * BtnOkClick closes the dialog once at least one friend is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Tutorial;
using Match.Social;
using Match.ScreensAndDialogs.SceneElements;

namespace Match
{
	public class SelectFriends : Dialog
	{
		private readonly SocialRequestType request;
		/// <summary>
		/// Per-slot state: the friend shown, whether its check is on, and the cloned slot widget
		/// whose Check animation and buttons mirror IsChecked.
		/// </summary>
		private class FriendData
		{
			public SocialUser SocialUser;
			public bool IsChecked;
			public Widget Slot;
		}
		private readonly List<FriendData> friendDatas = new List<FriendData>();
		private readonly string bfgAlertMsg;

		public SelectFriends(SocialRequestType request, string title, string btnCaption, string bfgAlertMsg)
			: base("Shell/FBSelectFriends", "Show", Layer.Dialog)
		{
			this.bfgAlertMsg = bfgAlertMsg;
			this.request = request;
			Root["Title"].Text = title;
			Root["Title"].AsText().OverflowMode = TextOverflowMode.Shrink;
			Root["Caption"].Text = btnCaption;
			Root["Caption"].AsText().OverflowMode = TextOverflowMode.Shrink;
			Root["BtnOk"].Clicked = BtnOkClick;
			ShowIconOnButton();
			Root["BtnCancel"].Clicked = BtnCancelClick;

			List<SocialUser> friends = GetRandomFriends(The.Config.FriendsInRequestList);
			if (friends.Count > 0)
			{
				// The window layout animation is chosen by friend count, e.g. three friends run
				// "Stuck3".
				Root["Win"].RunAnimation("Stuck" + friends.Count);

				Widget template = Root["SlotPrototype"];
				for (int i = 0; i < friends.Count; i++)
				{
					Widget slot = template.Clone();
					slot.Position = Vector2.Zero;
					var friend = friends[i];
					AvatarElement avatarElement = new AvatarElement(slot["Avatar"]);
					avatarElement.Texture = friend.AvatarTexture;
					slot["Name"].Text = friend.Name;
					TruncateBigWords(slot["Name"] as SimpleText);
					// Slots are addressed by a two-digit index, so the first clone goes under
					// "Slot01" and the tenth under "Slot10".
					Root["Slot{0:00}", i + 1].AddNode(slot);
					var data = new FriendData { SocialUser = friend, IsChecked = false, Slot = slot };
					friendDatas.Add(data);
					slot["Check"].RunAnimation("Uncheck");
					// The lambda captures this iteration's data, so each check button toggles its
					// own friend.
					slot["BtnCheck"].Clicked = () => ToggleFriend(data);
				}

				// Pre-checks the first friends up to the limit. Because at most maxCount get
				// checked here, ToggleFriend never reaches the limit tutorial during construction.
				// Example: ask-for-life with 2 requests left and 5 friends checks the first two.
				var count = GetMaxRequestCount();
				for (int i = 0; i < count; i++)
				{
					ToggleFriend(friendDatas[i]);
				}
			}
			else
			{
				// With no friend to choose, OK stays off, because ToggleFriend, the only other
				// place that sets it, is never reached.
				Root.Button("BtnOk").Enabled = false;
			}
		}

		public static SelectFriends ShowSendLives()
		{
			return new SelectFriends(SocialRequestType.SendLife, "[]Send lives?", "[]Send", "[]You've send lives!");
		}

		public static SelectFriends ShowAskLives()
		{
			return new SelectFriends(SocialRequestType.AskForLife, "[130]Ask friends for lives?", "[6865]Ask", "[6869]You've asked for lives!");
		}

		void InviteFriend()
		{
			Root.Tasks.Add(InviteFriendTask());
		}

		/// <summary>
		/// Waits on the invite request before logging the placement, so the log follows the
		/// request's completion.
		/// </summary>
		static IEnumerator<object> InviteFriendTask()
		{
			yield return The.SocialManager.InviteFriendsViaRequest(null);
			Toolbox.LogCustomPlacement("invite_friends", Toolbox.CustomPlacementType.Default);
		}

		/// <summary>
		/// Each pass shortens a word longer than five characters that is wider than the text box.
		/// It cuts the last four characters and adds "...", a net loss of one character per pass,
		/// until the word fits or is five long. Example: "Alexander" becomes "Alexa...", then
		/// "Alex...", and so on. Empty entries are dropped, so runs of spaces collapse to one.
		/// </summary>
		private static void TruncateBigWords(SimpleText text)
		{
			var words = text.Text.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < words.Length; i++)
			{
				string word = words[i];
				while (word.Length > 5)
				{
					if (text.Font.MeasureTextLine(word, text.FontHeight, text.LetterSpacing).X <= text.Width)
						break;
					word = word.Substring(0, word.Length - 4) + "...";
				}
				words[i] = word;
			}
			text.Text = string.Join(" ", words);
		}

        /// <summary>
        /// Only users with game progress qualify. The list is shuffled before taking the first
        /// maxFriends, so the pick varies between openings and holds fewer entries when fewer
        /// friends qualify.
        /// </summary>
        private static List<SocialUser> GetRandomFriends(int maxFriends)
        {
            var projectedFriends = new List<SocialUser>();
            foreach (SocialUser user in The.SocialDatabase.Users) {
                if (user.GameProgress == null)
                    continue;

                projectedFriends.Add(user);
            }
            Toolbox.Randomize(projectedFriends);

            return projectedFriends.Take(maxFriends).ToList();
        }

		private void ShowIconOnButton()
		{
			Root["BtnOk/RewardTemplate"].RunAnimation("SingleLife");
		}

		void BtnOkClick()
		{
			var friends = new List<SocialUser>();
			foreach (var data in friendDatas)
			{
				// Check buttons are locked while the choice is read and unlocked again below if
				// nothing was selected.
				data.Slot.SafeEnabled("BtnCheck", false);
				if (data.IsChecked)
				{
					friends.Add(data.SocialUser);
				}
			}
			if (friends.Count > 0)
			{
				Root.SafeEnabled("BtnCancel", false);
				Root.SafeEnabled("BtnOk", false);
				Close();
			}
			else
			{
				foreach (var data in friendDatas)
				{
					data.Slot.SafeEnabled("BtnCheck", true);
				}
			}
		}

		private void ToggleFriend(FriendData data)
		{
			data.IsChecked = !data.IsChecked;
			if (data.IsChecked)
			{
				data.Slot["Check"].RunAnimation("Check");
			}
			else
			{
				data.Slot["Check"].RunAnimation("Uncheck");
			}

			// For send-life requests the maximum equals the slot count, so the over-limit branch
			// can only fire for ask-for-life.
			var maxCount = GetMaxRequestCount();
			var friends = friendDatas.Where(fd => fd.IsChecked).ToList();
			if (friends.Count > maxCount)
			{
				ShowAskForLifeLimitTutorial(data);
			}
			Root.SafeEnabled("BtnOk", friends.Count > 0 && friends.Count <= maxCount);
		}

		private void ShowAskForLifeLimitTutorial(FriendData highlightTarget)
		{
			if (request != SocialRequestType.AskForLife)
				return;
			if (TutorialType.AskForLifeLimit.IsShown())
				return;

			// Marked before the dialog is built, so the tutorial appears at most once even across
			// later openings.
			TutorialType.AskForLifeLimit.SetAsShown();
			// Time from the last life request until the following midnight, at least 60 seconds.
			// Example: a request at 18:00 gives 21600 seconds; one at 23:59:30 gives 30 seconds,
			// raised to 60.
			string timeInFuture = Toolbox.GetFormattedTime((long)Math.Max((The.ApplicationData.LastRequestedLifeDate.Date.AddDays(1d) - The.ApplicationData.LastRequestedLifeDate).TotalSeconds, 60d), false);
			NewTutorialDialog(new TutorialData
			{
				Text = ("[6527]When the buttons grey out, you've hit the send limit for the day. " +
					"If you want to send a gift to a different friend, uncheck one of the names you've selected and choose a different friend. " +
					"Remember, you can send more lives ever {0}!").Localize(timeInFuture),
				HighlightPositionFunc = () => highlightTarget.Slot.CalcPositionInSpaceOf(Root),
			});
		}

		private int GetMaxRequestCount()
		{
			if (request == SocialRequestType.AskForLife)
			{
				// Capped by both the remaining request count and the number of slots, e.g. 3 left
				// and 2 slots gives 2.
				return Math.Min(The.ApplicationData.GetRemainedLifeRequestCount(), friendDatas.Count);
			}
			return friendDatas.Count;
		}

		private void BtnCancelClick()
		{
			Close();
		}
	}
}
