/*
 * Shows a scrollable language picker and applies the chosen language. The constructor clones a
 * template slot for each language into a ListView and marks the current one. It also starts a
 * download-bar task for each language shipped as a DLC bundle and hooks those bundles' completion
 * callbacks to this dialog. SetLanguage asks CheckBundle whether the bundle is installed; if not,
 * a download starts and selectLanguageBundleAfterDownload remembers the bundle, so the matching
 * DownloadFinished handler can select the language once it is installed. Close unhooks the
 * callbacks and sets closing, so delayed selections still pending do nothing.
 */
using System;
using System.Collections.Generic;
using Lime;
using Exception = System.Exception;

namespace Match
{
	public class SelectLang : Dialog
	{
		public class LanguageData
		{
			public string Code;
			public string Name;
		}

		public static Action OnLanguageChanged;

		/// <summary>
		/// When false, only English is offered.
		/// </summary>
		public static bool IsLocalizationEnabled { get; set; } = true;

		Widget current;
		Action onClose;
		bool closing;
		/// <summary>
		/// Bundle whose download was started from this dialog; its completion handler selects the
		/// language and clears this field.
		/// </summary>
		DLCBundle selectLanguageBundleAfterDownload;
		ListView listView;

		protected override bool DisableBackgroundRendering => false;

		/// <summary>
		/// skipShow starts the dialog in its shown state without the show animation; scrollPosition
		/// restores the list's scroll offset.
		/// </summary>
		public SelectLang(Action onClose, float scrollPosition = 0, bool skipShow = false) 
			: base("Shell/SelectLang", skipShow ? "Shown" : "Show", Layer.Dialog)
		{
			FtueTracker.Instance.Log(FtueTracker.Screen.Language);

			List<LanguageData> languages;
			if (IsLocalizationEnabled)
			{
				languages = new List<LanguageData>
				{
					new LanguageData { Code = "EN", Name = "[547]English" },
					new LanguageData { Code = "FR", Name = "[548]French" },
					new LanguageData { Code = "DE", Name = "[549]German" },
					new LanguageData { Code = "BR", Name = "[550]Brazilian" },
					new LanguageData { Code = "ES", Name = "[551]Spanish" },
					new LanguageData { Code = "RU", Name = "[552]Russian" },
					new LanguageData { Code = "JP", Name = "[553]Japanese" },
					new LanguageData { Code = "IT", Name = "[703]Italian" },
					new LanguageData { Code = "NL", Name = "[895]Netherlands" },
					new LanguageData { Code = "KR", Name = "[1464]Korean" },
					new LanguageData { Code = "CN", Name = "[1465]Chinese" },
					new LanguageData { Code = "TW", Name = "[]ChineseTW" },
				};
			}
			else
			{
				languages = new List<LanguageData>
				{
					new LanguageData { Code = "EN", Name = "[547]English" },
				};
			}

			this.onClose = onClose;
			Root["Header"].AsText().OverflowMode = TextOverflowMode.Shrink;
			var lt = Root["LanguageTemplate"];
			// Slots stack downward from the template's Y by each clone's height, e.g. a template
			// at 100 with 80-high slots gives 100, 180, 260.
			float y = lt.Y;
			Widget last = null;
			listView = new ListView((Frame)Root["Languages"], Root["SliderGroup"], ScrollDirection.Vertical, false) {
				ScrollPosition = scrollPosition
			};
			listView.AddHeaderByTemplate(Root, "ShiftTemplate");
			foreach (var lang in languages)
			{
				var clone = lt.Clone();
				clone.Id = "LanguageSlot_" + lang.Code;
				clone["CaptionImg"].RunAnimation(lang.Code);
				clone.Y = y;
				// Copied per iteration so each button's lambda selects its own language.
				var localLang = lang;
				clone["BtnCheck"].Clicked = () => {
					SetLanguage(localLang.Code, clone);
				};
				y += clone.Height;

				var isCurrent = The.Application.CurrentLanguage == lang.Code;
				// With no language set yet, English counts as current.
				isCurrent = isCurrent || The.Application.CurrentLanguage == null && lang.Code == "EN";
				clone["Check"].RunAnimation(isCurrent ? "Checked" : "Unchecked");

				if (localLang.Code == "JP")
				{
					Root.Tasks.Add(UpdateDownloadBarTask(clone["DownloadProgress"], DLCBundles.Japanese));
				}
				if (localLang.Code == "KR")
				{
					Root.Tasks.Add(UpdateDownloadBarTask(clone["DownloadProgress"], DLCBundles.Korean));
				}
				if (localLang.Code == "CN")
				{
					Root.Tasks.Add(UpdateDownloadBarTask(clone["DownloadProgress"], DLCBundles.Chinese));
				}
				if (localLang.Code == "TW")
				{
					Root.Tasks.Add(UpdateDownloadBarTask(clone["DownloadProgress"], DLCBundles.ChineseTW));
				}

				if (isCurrent)
				{
					current = clone;
				}
				// Detached so the clone has no parent when it is handed to the list view.
				clone.Unlink();
				listView.Add(clone);
				last = clone;
			}
			lt.Visible = false;
			// Only the final slot runs the "last" animation; with an empty list nothing runs.
			last?.RunAnimation("last");

			Root["BtnCancel"].Clicked = CloseButton_Clicked;

			// Assigned rather than added, so this dialog replaces any earlier handler and must
			// clear them in Close.
			DLCBundles.Japanese.DownloadCompletionCallback = DownloadFinishedJapanese;
			DLCBundles.Korean.DownloadCompletionCallback = DownloadFinishedKorean;
			DLCBundles.Chinese.DownloadCompletionCallback = DownloadFinishedChinese;
			DLCBundles.ChineseTW.DownloadCompletionCallback = DownloadFinishedChineseTW;
		}

		protected override bool HandleAndroidBackButton()
		{
			// Routes the back button through the same close path, so onClose runs, and returns
			// true to report it handled.
			CloseButton_Clicked();
			return true;
		}

		void CloseButton_Clicked()
		{
			FtueTracker.Instance.Log(FtueTracker.Action.Tap_Close);

			onClose?.Invoke();
			Close();
		}

		public override void Close()
		{
			// Unhooked first so a download finishing after close does not call into this dialog.
			DLCBundles.Japanese.DownloadCompletionCallback = null;
			DLCBundles.Korean.DownloadCompletionCallback = null;
			DLCBundles.Chinese.DownloadCompletionCallback = null;
			DLCBundles.ChineseTW.DownloadCompletionCallback = null;
			closing = true;
			base.Close();
		}

		void SetLanguage(string lang, Widget sender)
		{
			// Picking the current language does nothing.
			if (lang != The.Application.CurrentLanguage)
			{
				if (lang == "JP" && !CheckBundle(DLCBundles.Japanese, "[553]Japanese"))
				{
					return;
				}
				if (lang == "KR" && !CheckBundle(DLCBundles.Korean, "[1464]Korean"))
				{
					return;
				}
				if (lang == "CN" && !CheckBundle(DLCBundles.Chinese, "[1465]Chinese"))
				{
					return;
				}
				if (lang == "TW" && !CheckBundle(DLCBundles.ChineseTW, "[]Traditional Chinese"))
				{
					return;
				}
				// The check marks swap to the new slot before the language is applied. Closing
				// here calls Close directly, so onClose runs only from the cancel and back paths.
				current["Check"].RunAnimation("Uncheck");
				sender["Check"].RunAnimation("Check");
				current = sender;
				The.Application.SetLanguage(lang);
				OnLanguageChanged.SafeInvoke();
				Close();
			}
		}

		/// <summary>
		/// Shared pattern for all four bundles: an error shows an alert. Otherwise, if this bundle
		/// is the one requested here, the language is selected after half a second, provided the
		/// dialog has not closed and the bundle reports installed.
		/// </summary>
		void DownloadFinishedJapanese(bool cancelled, Exception error)
		{
			if (error != null)
			{
				AlertDialog.ShowDownloadError(error);
				return;
			}

			if (selectLanguageBundleAfterDownload == DLCBundles.Japanese)
			{
				// Cleared before the timer so a second completion does not queue another
				// selection.
				selectLanguageBundleAfterDownload = null;
				Root.Tasks.Add(Toolbox.Timer(0.5f, () =>
				{
					if (!closing && DLCBundles.Japanese.Installed)
					{
						SetLanguage("JP", Root["LanguageSlot_JP"]);
					}
				}));
			}
		}

		void DownloadFinishedKorean(bool cancelled, Exception error)
		{
			if (error != null)
			{
				AlertDialog.ShowDownloadError(error);
				return;
			}

			if (selectLanguageBundleAfterDownload == DLCBundles.Korean)
			{
				selectLanguageBundleAfterDownload = null;
				Root.Tasks.Add(Toolbox.Timer(0.5f, () =>
				{
					if (!closing && DLCBundles.Korean.Installed)
					{
						SetLanguage("KR", Root["LanguageSlot_KR"]);
					}
				}));
			}
		}

		void DownloadFinishedChinese(bool cancelled, Exception error)
		{
			if (error != null)
			{
				AlertDialog.ShowDownloadError(error);
				return;
			}

			if (selectLanguageBundleAfterDownload == DLCBundles.Chinese)
			{
				selectLanguageBundleAfterDownload = null;
				Root.Tasks.Add(Toolbox.Timer(0.5f, () =>
				{
					if (!closing && DLCBundles.Chinese.Installed)
					{
						SetLanguage("CN", Root["LanguageSlot_CN"]);
					}
				}));
			}
		}

		void DownloadFinishedChineseTW(bool cancelled, Exception error)
		{
			if (error != null)
			{
				AlertDialog.ShowDownloadError(error);
				return;
			}

			if (selectLanguageBundleAfterDownload == DLCBundles.ChineseTW)
			{
				selectLanguageBundleAfterDownload = null;
				Root.Tasks.Add(Toolbox.Timer(0.5f, () =>
				{
					if (!closing && DLCBundles.ChineseTW.Installed)
					{
						SetLanguage("TW", Root["LanguageSlot_TW"]);
					}
				}));
			}
		}

		/// <summary>
		/// Loops for as long as the task runs. It waits while no download is running, shows the
		/// bar, updates it while downloading or while its animation still plays, then hides it.
		/// immediateShow stays true only if a download is already running on the first tick, so the
		/// bar appears at once as "Shown" instead of animating in.
		/// </summary>
		IEnumerator<object> UpdateDownloadBarTask(Widget bar, DLCBundle bundle)
		{
			var immediateShow = true;
			while (true)
			{
				while (!bundle.Downloading)
				{
					immediateShow = false;
					yield return null;
				}
				bar.RunAnimation(immediateShow ? "Shown" : "Show");
				while (bundle.Downloading || !bar.IsStopped)
				{
					Toolbox.SetProgressBar(bar["ProgressBar"], "Start", "End", bundle.Progress / 100);
					yield return null;
				}
				bar.RunAnimation("Hide");
			}
		}

		/// <summary>
		/// Returns true only when the bundle is not downloading and attaches. A tap during a
		/// download is ignored. Otherwise a failed attach either resumes a partial download at once
		/// or asks through NeedDownload first. Either way it returns false, so SetLanguage stops
		/// until the completion handler tries again.
		/// </summary>
		bool CheckBundle(DLCBundle bundle, string title)
		{
			if (bundle.Downloading)
			{
				return false;
			}
			if (!bundle.Attach())
			{
				// Without a network, a no-connection dialog is shown and nothing is remembered;
				// otherwise the download starts and the bundle is recorded for auto-selection.
				Action action = delegate {
					if (!Toolbox.IsNetworkAvailable())
					{
						new NoInternetConnectionDialog();
						return;
					}
					bundle.StartDownload();
					selectLanguageBundleAfterDownload = bundle;
				};
				if (bundle.PartiallyDownloaded)
				{
					action();
				}
				else
				{
					new NeedDownload(bundle, title, action, false);
				}
				return false;
			}
			return true;
		}
	}
}
