/*
 * Builds the options dialog over the "Shell/Options" scene. The constructor logs the visit, stores
 * its settings and wires each scene button to a handler. It then sets the starting state by
 * calling the same handlers a tap would, and subscribes to social log-out, sync and per-frame
 * updates.
 */
using System;
using Com.Dalrivel.Bfglib;
using Lime;

namespace Match.ScreensAndDialogs
{
	public partial class Options : Dialog
	{
		/// <summary>
		/// Opens the options over whatever is shown. onBack runs once when the dialog is left with
		/// its back button; closeOnLoggedOut closes it when the player logs out meanwhile.
		/// </summary>
		public Options(bool allowLanguageSelection = true, Action onBack = null, bool closeOnLoggedOut = false)
			: base("Shell/Options")
		{
			FtueTracker.Instance.Log(FtueTracker.Screen.Options);
			this.allowLanguageSelection = allowLanguageSelection;
			this.onBack = onBack;
			this.closeOnLoggedOut = closeOnLoggedOut;
			// The scene must exist before the subscriptions below, since each one reads its
			// buttons.
			Scene = new OptionsDialog.OptionsScene(Root);

			Scene.BackButton.Clicked += () => HandleAndroidBackButton();
			Scene.NotificationsButton.Clicked += NotificationsButton_Clicked;
			Scene.LanguagesButton.Clicked += LanguagesButton_Clicked;
			Scene.CreditsButton.Clicked += CreditsButton_Clicked;
			Scene.SupportButton.Clicked += () => { FtueTracker.Instance.Log(FtueTracker.Action.Tap_Support); LorvozaManager.SharedInstance().ShowSupport(); };
			Scene.TermsButton.Clicked += () => { FtueTracker.Instance.Log(FtueTracker.Action.Tap_Terms); LorvozaManager.SharedInstance().ShowTerms(); };
			Scene.PrivacyButton.Clicked += () => { FtueTracker.Instance.Log(FtueTracker.Action.Tap_Privacy); LorvozaManager.SharedInstance().ShowPrivacy(); };
			Scene.BookmarkOptions.Clicked += BookmarkOptions_Clicked;
			Scene.BookmarkCustomize.Clicked += BookmarkCustomize_Clicked;
			Scene.WoodyVoiceButton.Clicked += () => VoicePackOnChange(false);
			Scene.AliensVoiceButton.Clicked += () => VoicePackOnChange(true);
			Scene.FacebookLoggedInButton.Clicked += FacebookButton_Clicked;
			Scene.FacebookLoggedOutButton.Clicked += FacebookButton_Clicked;

			// A direct call selects the same state a tap on the options bookmark would.
			BookmarkOptions_Clicked();
			VoicePackOnChange(The.Progress.AlienRewardsActivated);
			UpdateNotificationsButtonState();

			The.SocialManager.LoggedOut += OnLoggedOut;
			// Sync handling and per-frame social updates are set up only when the scene has a
			// Facebook group.
			if (Scene.FacebookGroup != null) {
				The.SocialManager.Synced += SyncFinished;
				FillFacebookInfo();
				Root.Updating += UpdatingSocial;
			}
		}
	}
}
