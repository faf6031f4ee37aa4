/*
 * Drives the options dialog. It switches between the customization and options pages, toggles the
 * voice pack and notifications, and runs the Facebook group animation only when the social
 * manager's state changes. Language selection and credits close this dialog and pass a callback
 * that opens a fresh Options on return. StartAliensTutorial blocks world input, shows the
 * customization page with the Woody voice selected, and after the animations plus a 0.4 delay
 * shows a tutorial. That tutorial limits input to the voice buttons until either one is clicked.
 * Close unsubscribes from the social events and saves application data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Newtonsoft.Json;
using Yuzu;
using Match.Tutorial;

namespace Match.ScreensAndDialogs
{
	public partial class Options : Dialog
	{
		private readonly bool allowLanguageSelection;
		private readonly bool closeOnLoggedOut;

		/// <summary>
		/// Remembers the last animated state, so UpdatingSocial plays an animation only on a
		/// transition.
		/// </summary>
		private FacebookGroupStatus facebookStatus = FacebookGroupStatus.Disconnected;
		private Action onBack;

		public enum FacebookGroupStatus
		{
			Disconnected,
			Connecting,
			Connected
		}

		/// <summary>
		/// Returning false means background rendering is not disabled while this dialog is open.
		/// </summary>
		protected override bool DisableBackgroundRendering
		{
			get { return false; }
		}

		public OptionsDialog.OptionsScene Scene { get; }

		// Not really an "Options" dialog, but this is the simplest way to do it.
		public void StartAliensTutorial()
		{
			// Held until the inner task disposes it once the animations and delay are over.
			LockingFrame lockingFrame = new LockingFrame(The.World);
			Root.Layer = 24;
			Scene.BookmarkCustomize.Visible = true;
			Scene.BookmarkOptions.Visible = true;
			BookmarkCustomize_Clicked();
			// Puts Woody On and Aliens Off, enables the Aliens button, and clears
			// AlienRewardsActivated before the tutorial asks for Aliens.
			VoicePackOnChange(false);
			IEnumerator<object> Task()
			{
				while (Root.IsRunning)
					yield return null;
				yield return 0.4f;
				lockingFrame.Dispose();
				lockingFrame = null;

				// Supplies the mask and position functions that frame the TutorialHighlightArea
				// widget for the tutorial.
				RectangularHighlightHelper helper = new RectangularHighlightHelper(Root, Root["TutorialHighlightArea"]);
				TutorialData tutorial = new TutorialData()
				{
					IsCentered = false,
					Position = TutorialData.PositionMode.Bottom,
					Accent = Accent.HeavyFade,
					Highlight = Highlight.FingerSingleTap,
					Text = "[]Mark this check-box to activate Aliens Voice Overs",
					HideCloseButton = true,
					HideGotItButton = true,
					HighlightPositionFunc = () => Scene.AliensVoiceButton.CalcCenterInSpaceOf(Root),
					BubbleWidgetOffsetFunc = w => Vector2.Down * 100,
					BoardCellsMaskFunc = helper.BoardCellsMaskFunc,
				};
				var dlg = NewTutorialDialog(tutorial, helper.BoardCellPosFunc);
				var btnGroup = Root["VO_Selection"];
				btnGroup.Input.RestrictScope();

				// VoicePackOnChange(false) disabled Woody, and re-enabling it lets either button
				// end the tutorial.
				Scene.WoodyVoiceButton.Enabled = true;
				// Removes itself from both buttons so it runs only once, lifts the input limit and
				// closes the tutorial bubble.
				void cancelTutorial()
				{
					Scene.AliensVoiceButton.Clicked -= cancelTutorial;
					Scene.WoodyVoiceButton.Clicked -= cancelTutorial;

					btnGroup.Input.DerestrictScope();
					dlg.Close();
				}
				Scene.AliensVoiceButton.Clicked += cancelTutorial;
				Scene.WoodyVoiceButton.Clicked += cancelTutorial;
			}
			Root.Tasks.Add(Task());
		}

		/// <summary>
		/// Ignores the delta and runs the same state check as the parameterless overload.
		/// </summary>
		private void UpdatingSocial(float delta)
		{
			UpdatingSocial();
		}

		private static void FacebookButton_Clicked()
		{
			var ft = FtueTracker.Instance;
			ft.Log(FtueTracker.Action.Tap_Connect);
			The.SocialManager.ShowLoginOrStatusDialog("options");
		}

		/// <summary>
		/// The two pages are shown one at a time, and the bookmark of the visible page is disabled
		/// so it cannot be clicked again.
		/// </summary>
		private void BookmarkCustomize_Clicked()
		{
			Scene.PageCustomization.Visible = true;
			Scene.PageOptions.Visible = false;
			Scene.BookmarkCustomize.Enabled = false;
			Scene.BookmarkOptions.Enabled = true;
		}

		private void BookmarkOptions_Clicked()
		{
			Scene.PageCustomization.Visible = false;
			Scene.PageOptions.Visible = true;
			Scene.BookmarkCustomize.Enabled = true;
			Scene.BookmarkOptions.Enabled = false;
		}

		/// <summary>
		/// When true, the Aliens button shows On and is disabled, and Woody shows Off and is
		/// enabled; false does the reverse. The choice is stored in The.Progress.
		/// </summary>
		private void VoicePackOnChange(bool aliensVoice)
		{
			Scene.AliensVoiceButton.Enabled = !aliensVoice;
			Scene.WoodyVoiceButton.Enabled = aliensVoice;
			Scene.AliensVoiceButton["State"].RunAnimation(aliensVoice ? "On" : "Off");
			Scene.WoodyVoiceButton["State"].RunAnimation(aliensVoice ? "Off" : "On");
			The.Progress.AlienRewardsActivated = aliensVoice;
		}

		private void NotificationsButton_Clicked()
		{
			var ft = FtueTracker.Instance;
			ft.Log(FtueTracker.Action.Tap_Notifications);

			// Flips the stored setting, then redraws the button from the stored value.
			bool newValue = !The.ApplicationData.ShowNotifications;
			The.ApplicationData.ShowNotifications = newValue;
			UpdateNotificationsButtonState();
		}

		/// <summary>
		/// Redraws after the prompt finishes, because the setting may have changed during it.
		/// </summary>
		IEnumerator<object> ShowNotificationPrompt()
		{
			yield return NotificationPromt.ShowNotificationPromptFromOptions();
			UpdateNotificationsButtonState();
		}

		void UpdateNotificationsButtonState()
		{
			bool newValue = The.ApplicationData.ShowNotifications;
			Scene.NotificationsButton["State"].RunAnimation(newValue ? "On" : "Off");
		}

		private void LanguagesButton_Clicked()
		{
			var ft = FtueTracker.Instance;
			ft.Log(FtueTracker.Action.Tap_Language);
			// When not allowed, only an alert is shown. When allowed, the reopening callback
			// passes true so language selection stays available.
			if (allowLanguageSelection)
			{
				Close();
				new SelectLang(() => { new Options(true); }, scrollPosition: 0);
			}
			else
			{
				new AlertDialog(@"[]Language selection available only from title screen.");
			}
		}

		private void CreditsButton_Clicked()
		{
			var ft = FtueTracker.Instance;
			ft.Log(FtueTracker.Action.Tap_Credits);

			Close();
			// Reopens Options with the same language flag once credits are left.
			new Credits(() => { new Options(allowLanguageSelection); });
		}

		private void BackButton_Clicked()
		{
			var ft = FtueTracker.Instance;
			ft.Log(FtueTracker.Action.Tap_Close);

			// Saves here as well, before Close saves again.
			The.ApplicationData.Save();
			Close();
		}

		void FillFacebookInfo()
		{
			Scene.FacebookUserName.Text = The.SocialDatabase.Me.Name;
			Scene.AvatarElement.SetCurrentUserAvatar();
		}

		/// <summary>
		/// Connected and idle leads to Connected, syncing leads to Connecting, and anything else
		/// leads to Disconnected. Disconnected plays "Disconnect" when leaving Connected and
		/// "Disconnected" when leaving Connecting.
		/// </summary>
		private void UpdatingSocial()
		{
			if (The.SocialManager.IsConnected && !The.SocialManager.IsSyncing)
			{
				if (facebookStatus != FacebookGroupStatus.Connected)
				{
					Scene.FacebookGroup.RunAnimation("Connect");
					facebookStatus = FacebookGroupStatus.Connected;
				}
			}
			else if (The.SocialManager.IsSyncing)
			{
				if (facebookStatus != FacebookGroupStatus.Connecting)
				{
					Scene.FacebookGroup.RunAnimation("Connecting");
					facebookStatus = FacebookGroupStatus.Connecting;
				}
			}
			else if (facebookStatus != FacebookGroupStatus.Disconnected)
			{
				Scene.FacebookGroup.RunAnimation(facebookStatus == FacebookGroupStatus.Connected ? "Disconnect" : "Disconnected");
				facebookStatus = FacebookGroupStatus.Disconnected;
			}
			// The user name is refreshed on every call, whatever the state.
			Scene.FacebookUserName.Text = The.SocialDatabase.Me.Name;
		}

		private void OnLoggedOut()
		{
			if (closeOnLoggedOut)
			{
				Close();
			}
		}

		private void SyncFinished()
		{
			FillFacebookInfo();
			OnOrientationChanged();
		}

		/// <summary>
		/// Runs the back-button path, then onBack at most once, since it is cleared after use.
		/// Returning true marks the press as handled.
		/// </summary>
		protected override bool HandleAndroidBackButton()
		{
			BackButton_Clicked();
			if (onBack != null)
			{
				onBack();
				onBack = null;
			}
			return true;
		}

		public override void Close()
		{
			// Unsubscribing keeps a closed dialog from reacting to later logout or sync events.
			The.SocialManager.LoggedOut -= OnLoggedOut;
			The.SocialManager.Synced -= SyncFinished;
			ApplicationData.Instance.Save();
			base.Close();
		}
	}
}
