/*
 * Loads level records from a server and shows them in a debug menu, where one level can be played
 * or a range of them can be run through Testing.Bot. RefreshButtonClick starts DownloadLevelsTask
 * as a task on Root, guarded by the downloading flag. The task parses the JSON reply into the
 * static levels list and then calls RecreateRainbowDash. That method rebuilds the menu: a bot
 * section with the batch range fields, and one subsection per block of 100 Ids. Opening a level
 * hides the dialog's Root until the game screen reports LevelCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using Lime;
using RainbowDash;
using Exception = System.Exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Match
{
	public partial class LevelsBotDialog : Dialog
	{
		/// <summary>
		/// One entry of the "levels" array in the server's JSON reply; every field is copied from
		/// the matching key in DownloadLevelsTask.
		/// </summary>
		public class KB00LevelRecord
		{
			public int Id;
			public int Level;
			public int Tier;
			public string GUID;
			public string LevelData;
		}

		/// <summary>
		/// Returns null, and shows an alert, when the last available city's assets cannot be
		/// attached.
		/// </summary>
		public static LevelsBotDialog Open()
		{
			if (!CheckLastCity()) return null;
			return new LevelsBotDialog();
		}

		Menu rainbowDash;
		Section rootSection;
		RainbowDash.Item refreshButton;
		ZipStorer zip;
		bool downloading;
		RainbowDash.Item highlightedItem;

		/// <summary>
		/// Static, so a list that was downloaded once stays available to later dialogs and lets
		/// them build the full menu right away.
		/// </summary>
		static List<KB00LevelRecord> levels;

		/// <summary>
		/// Set by the constructor and cleared by Close, so it points at the dialog that is open, if
		/// any.
		/// </summary>
		public static LevelsBotDialog Instance;
		public Match.ScreensAndDialogs.GameScreen.GameScreen GameScreen;

		public LevelsBotDialog() : base(CreateProto(), layer: Layer.Dialog)
		{
			Instance = this;
			The.SoundManager.PlayMusic(null, true);
			RecreateRainbowDash();
			// RecreateRainbowDash always leaves zip null, so constructing the dialog always starts
			// a download as well.
			if (zip == null)
				RefreshButtonClick();
		}

		int levelCount = 0;
		SimpleText textBatchTestTo;
		SimpleText textBatchTestFrom;
		SimpleText textTriesPerLevel;

		/// <summary>
		/// Shows the caret with a vertical line display and attaches an editor that only accepts
		/// numbers; callers keep neither object.
		/// </summary>
		static Editor MakeNumberEditor(SimpleText text)
		{
			text.Caret.IsVisible = true;

			CaretParams caretParams = new CaretParams {
				CaretPresenter = new VerticalLineCaret(),
				FollowTextColor = true
			};

			var result = new CaretDisplay(text, text.Caret, caretParams);
			var editorParams = new EditorParams { AcceptText = EditorParams.AcceptNumber };
			return new Editor(text, editorParams);
		}

		/// <summary>
		/// Builds labels such as "[12-3-1-guid]"; they become the menu item text and the names
		/// passed to Bot.RunBatch.
		/// </summary>
		static string NameFromLevelRecord(KB00LevelRecord l)
		{
			return $"[{l.Id}-{l.Level}-{l.Tier}-{l.GUID}]";
		}

		void RecreateRainbowDash()
		{
			// The old menu's Hidden handler is removed before hiding it; otherwise hiding the old
			// menu would close the whole dialog.
			if (rainbowDash != null) {
				rainbowDash.Hidden -= Close;
				rainbowDash.Hide();
			}
			rainbowDash = new Menu(Root);
			rainbowDash.Hidden += Close;
			zip = null;
			Section botSection = rainbowDash.Section();
			rootSection = rainbowDash.Section("./");
			refreshButton = botSection.Item("Reload", RefreshButtonClick);
			// Before any download has finished, only the Reload item is shown.
			if (levels == null) {
				rainbowDash.Show();
				return;
			}
			// The range works on positions in the levels list, not on level Id. Both ends are
			// included: with from 2 and to 4, the entries at positions 2, 3 and 4 are queued. If a
			// field does not hold a number, int.Parse throws.
			botSection.Item("Batch Play", delegate {
				var nameValuePair = new List<NameValuePair<LevelInfo>>();
				int i = 0;
				foreach (KB00LevelRecord record in levels) {
					if (i < int.Parse(textBatchTestFrom.Text)) { i++; continue; }
					var n = NameFromLevelRecord(record);
					var l = LevelInfo.LoadLevel(record.LevelData);
					nameValuePair.Add(new NameValuePair<LevelInfo>(n, l));
					i++;
					if (i > int.Parse(textBatchTestTo.Text)) break;
				}
				Match.Testing.Bot.RunBatch(nameValuePair, OpenLevel, int.Parse(textTriesPerLevel.Text));
			});
			textBatchTestFrom = new SimpleText {
				Text = "0",
				VAlignment = VAlignment.Center,
				HAlignment = HAlignment.Left,
				FontHeight = 72,
				ForceUncutText = true,
				WordSplitAllowed = false
			};
			// Each clone copies the style of the "from" field; the "to" field also keeps its
			// starting text "0".
			textBatchTestTo = textBatchTestFrom.Clone() as SimpleText;
			var textFrom = textBatchTestFrom.Clone() as SimpleText;
			textFrom.Text = "from: ";
			var textTo = textBatchTestFrom.Clone() as SimpleText;
			textTo.Text = "to: ";
			var textPer = textBatchTestFrom.Clone() as SimpleText;
			textPer.Text = "PerLevel: ";
			textTriesPerLevel = textBatchTestFrom.Clone() as SimpleText;
			textTriesPerLevel.Text = "1";
			MakeNumberEditor(textBatchTestFrom);
			MakeNumberEditor(textBatchTestTo);
			MakeNumberEditor(textTriesPerLevel);

			// Each holder stacks a Container widget over a blue silhouette image; the clones get
			// an HBoxLayout in Container so each label sits left of its number field.
			var holder = new Widget {
				Layout = new StackLayout(),
				MinSize = new Vector2(0, 0),
				MaxSize = new Vector2(200, 72)
			};
			holder.Nodes.Add(new Widget { Id = "Container" });
			holder.Nodes.Add(new Image {
				Color = new Lime.Color4(101, 153, 255, 255),
				Shader = ShaderId.Silhouette,
			});
			var holdrF = holder.Clone() as Widget;
			holdrF.Layout =new StackLayout();
			var holdrF2 = holdrF["Container"];
			holdrF2.Layout = new HBoxLayout();
			var holdrT = holder.Clone() as Widget;
			holdrT.Layout =new StackLayout();
			var holdrT2 = holdrT["Container"];
			holdrT2.Layout = new HBoxLayout();
			var holdrS = holder.Clone() as Widget;
			holdrS.Layout =new StackLayout();
			var holdrS2 = holdrS["Container"];
			holdrS2.Layout = new HBoxLayout();
			
			
			holdrF2.AddNode(textFrom);
			holdrF2.AddNode(textBatchTestFrom);
			holdrT2.AddNode(textTo);
			holdrT2.AddNode(textBatchTestTo);
			holdrS2.AddNode(textPer);
			holdrS2.AddNode(textTriesPerLevel);
			botSection.Frame.AddNode(holdrF);
			botSection.Frame.AddNode(holdrT);
			botSection.Frame.AddNode(holdrS);
			Dictionary<string, Section> sections = new Dictionary<string, Section>();

			foreach (KB00LevelRecord record in levels)
			{
				string name = NameFromLevelRecord(record);
				// Groups Ids into blocks of 100: Id 250 gives (250/100)*100 = 200 and
				// (350/100)*100 = 300, so it goes under "200 - 300"; Id 300 goes under "300 -
				// 400".
				string path = ((record.Id / 100) * 100).ToString() + " - " + (((record.Id + 100) / 100) * 100).ToString();
				Section section = GetSection(path, sections);
				if (!string.IsNullOrEmpty(name)) {
					RainbowDash.Item item = null;
					// The item variable is declared before the assignment, so the delegate reads
					// the created item when it is clicked.
					item = section.Item(name, delegate { OpenLevel(record, item); });
				}
			}
			levelCount = levels.Count;
			rainbowDash.Show();
		}

		/// <summary>
		/// parentPath is always empty, so each block section is a direct subsection of rootSection;
		/// the dictionary keeps one section per key.
		/// </summary>
		Section GetSection(string sectionKey, Dictionary<string, Section> sections)
		{
			if (string.IsNullOrEmpty(sectionKey))
				// Root section is associated with empty string
				return rootSection;
			Section section;
			if (sections.TryGetValue(sectionKey, out section))
				return section;
			string key = sectionKey;
			string parentPath = "";
			section = GetSection(parentPath, sections).SubSection(key);
			sections[sectionKey] = section;
			return section;
		}

		void OpenLevel(KB00LevelRecord l, RainbowDash.Item item)
		{
			if (!CheckLastCity()) return;
			LevelInfo levelInfo = LevelInfo.LoadLevel(l.LevelData);
			GameScreen = OpenLevel(levelInfo);
			if (highlightedItem != item) {
				highlightedItem = item;
			}
		}

		/// <summary>
		/// Plays a single level at index 0 in the last available city. It is also passed to
		/// Bot.RunBatch to open each batch level. The dialog's Root stays hidden until
		/// LevelCompleted fires.
		/// </summary>
		public Match.ScreensAndDialogs.GameScreen.GameScreen OpenLevel(LevelInfo level, string title="")
		{
			var city = Toolbox.EnumerateAvailableCities().Last();
			var gameScreen = new Match.ScreensAndDialogs.GameScreen.GameScreen(
				city, new [] { level }, 0, true, title, false, new LevelIdentity(city, 0), true
			);
			gameScreen.Initialize();
			Root.Hidden = true;
			gameScreen.LevelCompleted += (s, e) => {
				gameScreen.Close();
				Root.Hidden = false;
			};
			return gameScreen;
		}

		IEnumerator<object> DownloadLevelsTask()
		{
			try {
				refreshButton.Text = "Downloading...";
				TaskResult<MemoryStream> f = new TaskResult<MemoryStream>();
				HTTP.IRequest req;
				try {
					req = HTTP.Send(GetSandboxURL(), "POST", "{ \"action\": \"get_levels\" }");
				} catch (Exception) {
					refreshButton.Text = "Download error, tap here to try again.";
					downloading = false;
					yield break;
				}
				while (!req.IsDone) yield return null;

				if (!HTTP.IsSuccess(req)) {
					refreshButton.Text = "Download error, tap here to try again.";
					downloading = false;
					yield break;
				}
				var res = System.Text.Encoding.UTF8.GetString(req.Response.Data);

				var objectRoot = JsonConvert.DeserializeObject<Dictionary<string, object>>(res);
				List<KB00LevelRecord> r = new List<KB00LevelRecord>();
				// Expects a "levels" array; the numeric fields are read with int.Parse on each
				// token's text, so a key that is missing or not a number throws out of the task.
				foreach (var o in objectRoot["levels"] as JArray) {
					var d = o as JObject;
					KB00LevelRecord l = new KB00LevelRecord {
						Level = int.Parse(d["level"].ToString()),
						Tier = int.Parse(d["tier"].ToString()),
						Id = int.Parse(d["id"].ToString()),
						GUID = d["guid"].ToString(),
						LevelData = d["data"].ToString()
					};
					r.Add(l);
				}

				// The list is replaced only after every entry has parsed.
				levels = r;
				refreshButton.Text = "Reload";
				RecreateRainbowDash();
			} finally {
				// Runs on every exit, including the early yield break paths and exceptions, so
				// Reload works again.
				downloading = false;
			}
		}

		void RefreshButtonClick()
		{
			if (downloading) return;
			downloading = true;
			Root.Tasks.Add(DownloadLevelsTask());
		}

		/// <summary>
		/// Passes when the last city has no bundle or its bundle attaches; otherwise shows an alert
		/// naming the city.
		/// </summary>
		public static bool CheckLastCity()
		{
			var lastCity = Toolbox.EnumerateAvailableCities().Last();
			if (lastCity.GetMeta().Bundle != null && !lastCity.GetMeta().Bundle.Attach()) {
				new AlertDialog($"Please download {lastCity.Id()} assets first");
				return false;
			}
			return true;
		}

		static DialogFrame CreateProto()
		{
			return new DialogFrame {
				Size = new Vector2(1024, 768),
				Anchors = Anchors.LeftRightTopBottom
			};
		}

		public override void Close()
		{
			base.Close();
			Instance = null;
			Closed.SafeInvoke();
		}

		public event Action Closed;

		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}
	}
}
