/*
 * Shows the lose-level dialog with a map snapshot, the lives count and the level number. It
 * reports through Closed whether the player chose to replay. Play closes with true when lives
 * remain or lives are infinite; otherwise the NeedLives flow runs. Back closes with false, and the
 * closed flag makes further Play or Back clicks do nothing.
 */
using System;
using System.Collections.Generic;
using Lime;
using Match.ScreensAndDialogs.Map;

namespace Match
{
	public class LoseLevel : Dialog
	{
		public Action<bool> Closed;
		LevelInfo levelInfo;
		City city;
		bool closed;

		public LoseLevel(City city, LevelInfo levelInfo, LevelIdentity levelIdentity, bool bombExploded, bool loseLife, bool canUseBoosters) : base("Shell/LoseLevel", layer: Layer.Dialog)
		{
			this.city = city;
			this.levelInfo = levelInfo;
			Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));

			if (levelInfo.IsHard) {
				Root.RunAnimation("HardLevel", "Difficulty");
			}

			if (The.Progress.InfiniteLives()) {
				Root["IcoHeartEndlessLives"].Visible = true;
				Root["LivesCount"].Visible = false;
			} else {
				Root["IcoHeartEndlessLives"].Visible = false;
				// Shows one life more than is left, for example 4 when Lives is 3, and drops to 3
				// when the heart group's animation reaches the "ChangeLivesCountHere" marker.
				Root["LivesCount"].Text = $"{The.Progress.Lives + 1}";
				Root["IcoHeartGroup"].Markers["ChangeLivesCountHere"].CustomAction = delegate {
					Root["LivesCount"].Text = $"{The.Progress.Lives}";
				};
				Root.Tasks.Add(RunLoseAnimationTask);
			}
			// KB levels show no level number; branch levels show one-based index and sublevel, for
			// example Index 4 and Sublevel 1 give "Level 5-2".
			if (levelIdentity.IsKbLevel) {
				Root["LevelNumGroupGroup"].Unlink();
			} else if (levelIdentity.IsBranchLevel) {
				Root["LevelNum"].Text = "[]Level {0}-{1}".Localize(levelIdentity.Index + 1, levelIdentity.Sublevel.Value + 1);
			}
			else {
				Root["LevelNum"].Text = "[]Level {0}".Localize(levelIdentity.Index + 1);
			}

			Root["BtnPlay"].Clicked = BtnPlayClick;
			Root["BtnBack"].Clicked = BtnBackClick;

			Root.Updating += Update;
		}

		IEnumerator<object> RunLoseAnimationTask()
		{
			yield return Root;
			Root["IcoHeartGroup"].RunAnimation("Lose");
		}

		void Update(float delta)
		{
			// Called every frame; with cheats enabled, Escape acts like the Back button.
			The.ApplicationData.GetLivesByTime(false);
			if (Globals.CheatsEnabled && Root.Input.WasKeyPressed(Key.Escape)) {
				BtnBackClick();
			}
		}

		void BtnPlayClick()
		{
			if (closed) return;
			if (The.Progress.Lives > 0 || The.Progress.InfiniteLives()) {
				Close(true);
				closed = true;
			} else {
				BtnLivesClick();
			}
		}

		/// <summary>
		/// Notifies Closed before closing; this path does not set the closed flag.
		/// </summary>
		void Close(bool replayConfirmed)
		{
			Closed?.Invoke(replayConfirmed);
			Close();
		}

		protected override bool HandleAndroidBackButton()
		{
			Close(false);
			return true;
		}

		/// <summary>
		/// Does nothing when lives cannot be restored; after NeedLives, the dialog closes for a
		/// replay only if a life is now available.
		/// </summary>
		void BtnLivesClick()
		{
			if (The.Progress.CanRestoreLives()) {
				NeedLives.Show(city, () => {
					if (The.Progress.Lives > 0) {
						Close(true);
						closed = true;
					}
				}, KontagentEventHandler);
			}
		}



		void BtnBackClick()
		{
			if (closed) return;
			Closed.SafeInvoke(false);
			Close();
			closed = true;
		}

		void BtnAskFriendsClick()
		{
			if (!The.ApplicationData.CanRequestLifeToday()) {
				// Rounds the wait up to whole hours, so 2.1 hours is shown as 3.
				int hours = (int)Math.Ceiling(The.ApplicationData.TimeUntilNextLifeShareOrRequest().TotalHours);
				new AlertDialog("[6494]You've requested all the lives you can! Come back in {0} to ask your friends again!".Localize(Toolbox.FormatHours(hours)));
				return;
			}
			if (The.SocialDatabase.AccessToken == null) {
				The.SocialManager.RequestFacebookConnection();
				return;
			}
			if (Toolbox.IsBFGGiftingEnabled()) {
				SelectFriends.ShowAskLives();
				return;
			}
			Root.Tasks.Add(AskFriendsForLivesTask());
		}

		IEnumerator<object> AskFriendsForLivesTask()
		{
			// Asks for the lives still allowed today: with 5 per day and 2 already requested, it
			// asks for 3.
			yield return The.SocialManager.SendRequest(Social.SocialRequestType.AskForLife, The.Config.LivesRequestedFromFriendsPerDay - The.ApplicationData.RequestedLivesCounter, null, null);
		}

		/// <summary>
		/// Passed to NeedLives.Show as its event handler; it ignores every argument.
		/// </summary>
		void KontagentEventHandler(string n, int v, int l, string st1, string st2, string st3)
		{
		}

		public override void FillDebugMenuItems(RainbowDash.Menu menu)
		{
			base.FillDebugMenuItems(menu);
		}
	}
}
