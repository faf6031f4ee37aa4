/*
 * Binds the options screen's scene nodes to typed properties and keeps the three volume sliders in
 * step with both the live volume control and the stored application data. The OptionsScene
 * constructor looks its widgets up by name, seeds the sliders from ApplicationData and attaches
 * Changed handlers that write each new value to InGameMenuControl.Volume and to ApplicationData. A
 * per-frame task on the root watches the three enable flags and replays the slider icon animations
 * when any of them flips. VersionDisplay turns a clickable text widget into a three-page info
 * readout that advances on each accepted click.
 */
using System;
using System.Collections.Generic;
using Match.Statistics;

using Lime;

namespace Match.ScreensAndDialogs.OptionsDialog
{
	public class OptionsScene
	{
		public VersionDisplay VersionDisplay { get; }
		public Widget Window { get; }
		
		private Slider SoundSlider { get; }
		private Slider MusicSlider { get; }
		private Slider VoiceSlider { get; }

		public Button BackButton { get; }
		public Button NotificationsButton { get; }
		public Button LanguagesButton { get; }
		public Button SupportButton { get; }

		public Button CreditsButton { get; }

		public Button TermsButton { get; }

		public Button PrivacyButton { get; }

		public Button BookmarkOptions;
		public Button BookmarkCustomize;
		public Widget PageOptions;
		public Widget PageCustomization;

		public Button WoodyVoiceButton { get; }

		public Button AliensVoiceButton { get; }

		public SceneElements.AvatarElement AvatarElement { get; }
		public Widget FacebookGroup { get; }
		public SimpleText FacebookUserName { get; }
		public Button FacebookLoggedInButton { get; }
		public Button FacebookLoggedOutButton { get; }

		public OptionsScene(Frame root) {
			VersionDisplay = new VersionDisplay(root["Version"]);
			// Every SimpleText named "MinifyText" anywhere under root gets the Minify overflow
			// mode, not only direct children.
			foreach (var miniText in root.DescendantsOf<SimpleText>("MinifyText")) {
				miniText.OverflowMode = TextOverflowMode.Minify;
			}
			
			Window = root["Window"];
			SoundSlider = root.Find<Slider>("@Sound_Slider");
			MusicSlider = root.Find<Slider>("@Music_Slider");
			VoiceSlider = root.Find<Slider>("@Voice_Slider");
			// Initial values are assigned before the Changed handlers below are attached, so these
			// assignments cannot run those handlers.
			SoundSlider.Value = ApplicationData.Instance.EffectsVolume;
			MusicSlider.Value = ApplicationData.Instance.MusicVolume;
			VoiceSlider.Value = ApplicationData.Instance.VoiceVolume;
			
			// Each handler pushes the slider value to the live volume control and stores the same
			// value in ApplicationData; both writes must stay paired or the audible and saved
			// levels drift apart.
			SoundSlider.Changed += () => {
				InGameMenuControl.Volume.Sound = SoundSlider.Value;
				ApplicationData.Instance.EffectsVolume = SoundSlider.Value;
			};
			MusicSlider.Changed += () => {
				InGameMenuControl.Volume.Music = MusicSlider.Value;
				ApplicationData.Instance.MusicVolume = MusicSlider.Value;
			};
			VoiceSlider.Changed += () => {
				InGameMenuControl.Volume.Voice = VoiceSlider.Value;
				ApplicationData.Instance.VoiceVolume = VoiceSlider.Value;
			};
			
			BackButton = root.Find<Button>("BtnBack");
			NotificationsButton = root.Find<Button>("BtnNotifications");
			LanguagesButton = root.Find<Button>("BtnLangs");
			SupportButton = root.Find<Button>("BtnSupport");
			CreditsButton = root.Find<Button>("BtnCredits");
			TermsButton = root.Find<Button>("BtnTerms");
			PrivacyButton = root.Find<Button>("BtnPrivacy");
			BookmarkOptions = root.Find<Button>("BookmarkOptions");
			BookmarkCustomize = root.Find<Button>("BookmarkCustomize");
			PageCustomization = root.Find<Widget>("Page2");
			PageOptions = root.Find<Widget>("Page1");
			WoodyVoiceButton = root.Find<Button>("BtnWoodyVO");
			AliensVoiceButton = root.Find<Button>("BtnAliensVO");
			AvatarElement = new SceneElements.AvatarElement(root["Avatar"]);
			AvatarElement.SetCurrentUserAvatar();
			
			// The Facebook group is optional: TryFind gives null when it is absent, and
			// FacebookUserName then stays null, so users of either property must check for null.
			FacebookGroup = root.TryFind<Widget>("BtnFBGroup");
			if (FacebookGroup != null) {
				FacebookUserName = FacebookGroup.Find<SimpleText>("UserName");
			}

			FacebookLoggedInButton = root.Find<Button>("BtnFacebookLoggedIn");
			FacebookLoggedOutButton = root.Find<Button>("BtnFacebookLoggedOut");

			// The synchronous call sets the icons for the first frame; the task added next only
			// reacts to later changes of the enable flags.
			UpdateVisuals();
			root.Tasks.Add(UpdateVisualsTask);
		}

		/// <summary>
		/// Polls the three enable flags once per frame (each yield resumes on the next update) and
		/// calls UpdateVisuals only on a frame where at least one flag differs from the previous
		/// snapshot. The loop has no exit, so it runs for as long as the root's task list keeps it.
		/// </summary>
		private IEnumerator<object> UpdateVisualsTask() {
			var prevMusicEnable = InGameMenuControl.Volume.MusicEnable;
			var prevSoundEnableValue = InGameMenuControl.Volume.SoundEnable;
			var prevVoiceEnableValue = InGameMenuControl.Volume.VoiceEnable;

			while (true) {
				if (prevMusicEnable != InGameMenuControl.Volume.MusicEnable ||
				    prevSoundEnableValue != InGameMenuControl.Volume.SoundEnable ||
					prevVoiceEnableValue != InGameMenuControl.Volume.VoiceEnable) {
					UpdateVisuals();
				}
				// The snapshot is refreshed after the comparison, so a single flag change, such as
				// MusicEnable going from true to false, causes exactly one UpdateVisuals call.
				prevMusicEnable = InGameMenuControl.Volume.MusicEnable;
				prevSoundEnableValue = InGameMenuControl.Volume.SoundEnable;
				prevVoiceEnableValue = InGameMenuControl.Volume.VoiceEnable;
				yield return null;
			}
		}

		/// <summary>
		/// Plays "On" or "Off" on each slider's IconGroup node according to that channel's enable
		/// flag.
		/// </summary>
		public void UpdateVisuals() {
			void Update(Slider slider, bool state) {
				slider.FindNode("IconGroup").RunAnimation(state ? "On" : "Off");
			}

			Update(MusicSlider, InGameMenuControl.Volume.MusicEnable);
			Update(SoundSlider, InGameMenuControl.Volume.SoundEnable);
			Update(VoiceSlider, InGameMenuControl.Volume.VoiceEnable);
		}
	}

	/// <summary>
	/// Shows version and identity details in a clickable text widget, cycling through pages 0, 1
	/// and 2.
	/// </summary>
	public class VersionDisplay
	{
		public readonly Widget Widget;
		private readonly string configVersionFormatString;
		private int pageToDisplay;
		/// <summary>
		/// Started in the constructor, so clicks within the first 300 ms after creation are ignored
		/// as well.
		/// </summary>
		private readonly System.Diagnostics.Stopwatch toogleStopwatch = new System.Diagnostics.Stopwatch();

		public VersionDisplay(Widget widget) {
			Widget = widget;
			// Makes the widget a hit-test target so it can raise the Clicked event that drives
			// Toggle.
			widget.HitTestTarget = true;
			widget.Clicked += Toggle;
			configVersionFormatString = widget.Text;
			toogleStopwatch.Start();
			Refresh();
		}

		private void Refresh() {
			// Joins the non-blank values with single spaces, skipping null, empty or
			// whitespace-only entries; for example {"a", null, "b"} gives "a b".
			string Concatenation(string[] values) {
				var firstString = true;
				var sb = new System.Text.StringBuilder(256);
				foreach (var value in values) {
					if (string.IsNullOrWhiteSpace(value)) {
						continue;
					}
					if (!firstString) {
						sb.Append(' ');
					} else {
						firstString = false;
					}
					sb.Append(value);
				}
				return sb.ToString();
			}

			// The commit hash comes from the Android application metadata under the key "<package
			// name>.CommitHash". All values are gathered on every Refresh, although each page uses
			// only some of them.
			var activity = Lime.ActivityDelegate.Instance.Activity;
			var packageName = activity.BaseContext.PackageName;
			var app = activity.PackageManager.GetApplicationInfo(packageName, Android.Content.PM.PackageInfoFlags.MetaData);
			var commitHash = app.MetaData.GetString($"{packageName}.CommitHash");
			var env = Toolbox.GetExecutionEnvironment().ToString();
			var appVersion = The.Application.GetVersion();		
			var buildNumber = The.Application.GetBuildNumber();
			var cfgVersion = CfgManager.GetCurrentVersion();	
			var gameProgressVersion = "2";
			
			// In production the environment name is set to null, so Concatenation leaves it out of
			// page 0.
			if (Toolbox.GetExecutionEnvironment() == ExecutionEnvironment.Production) {
				env = null;
			}
			
			string GetAppVersion() {
				return $"<Key>v</Key> {appVersion}";
			}
			
			string GetConfigVersion() {
				return $"- {cfgVersion}";
			}
			
			string GetBuild() {
				return $"- {buildNumber}";
			}

			string GetEnvironment() {
				return env;
			}

			// A missing or empty hash yields "", which Concatenation skips, so page 1 then shows
			// only the game progress part.
			string GetCommitHash() {
				if (String.IsNullOrEmpty(commitHash)) {
					return "";
				}
				return $"_{commitHash}";
			}
		
			string GetGameProgressVersion() {
				return $"GP.{gameProgressVersion}";
			}
			
			string GetId() {
				return $"<Key>Id:</Key> {Kontagent.GetRaveId()}";
			}
			
			// Toggle keeps pageToDisplay in 0..2: page 0 joins app version, config version, build
			// and environment; page 1 the commit hash and game progress version; page 2 the id.
			switch(pageToDisplay) {
				case 0:
					Widget.Text = Concatenation(new [] { GetAppVersion(), GetConfigVersion(), GetBuild(), GetEnvironment() });
					break;
				case 1:
					Widget.Text = Concatenation(new[] { GetCommitHash(), GetGameProgressVersion() });
					break;
				case 2:
					Widget.Text = GetId();
					break;
			}
		}

		/// <summary>
		/// A click within 300 ms of the last accepted one is dropped; otherwise the stopwatch
		/// restarts and the page advances 0→1→2→0 before the text is redrawn.
		/// </summary>
		public void Toggle() {
			if (toogleStopwatch.ElapsedMilliseconds < 300) {
				return;
			}
			toogleStopwatch.Restart();
			pageToDisplay = (pageToDisplay == 2) ? 0 : pageToDisplay + 1;
			Refresh();
		}
	}
}
