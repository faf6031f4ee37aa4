using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Com.Dalrivel.Bfglib.Bfgreporting;
using Com.Dalrivel.Bfgsdkmkii.Bfgbasic;
using Lime;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.GameScreen;
using Match.ScreensAndDialogs.SceneElements;
using Match.Statistics;
using Match.Testing;
using Match.Testing.Flow;
using Match.Tutorial;
using RainbowDash;
using SpaceRanger;
using Yuzu;
using Console = System.Console;
using Environment = Lime.Environment;
using Exception = Lime.Exception;
using Task = System.Threading.Tasks.Task;

namespace Match
{
	public static class Toolbox
	{
		public enum CustomPlacementType
		{
			Default,
			CrossSellInterstitial
		}

		public static bool DisableCustomPlacements;
		public static NameValuePair<TValue> MakeNameValuePair<TValue>(string name, TValue value)
		{
			return new NameValuePair<TValue>(name, value);
		}

		public static void SaveToFile(this string str, string fileName)
		{
			using (var writer = new StreamWriter(new FileStream(fileName, FileMode.Create), Encoding.UTF8))
			{
				writer.Write(str);
			}
		}

		public static Dictionary<Button, bool> DisableAllButtonsExcept(Widget root, Button btnExcept)
		{
			var result = new Dictionary<Button, bool>();
			foreach (var btn in root.DescendantsOf<Button>())
			{
				if (btn != btnExcept)
				{
					result[btn] = btn.Enabled;
					btn.Enabled = false;
				}
			}
			return result;
		}

		public static Dictionary<Button, bool> DisableAllButtonsExcept(Widget root, HashSet<Button> btnsExcept)
		{
			var result = new Dictionary<Button, bool>();
			foreach (var btn in root.DescendantsOf<Button>())
			{
				if (!btnsExcept.Contains(btn))
				{
					result[btn] = btn.Enabled;
					btn.Enabled = false;
				}
			}
			return result;
		}

		public static void SetEnabledStateBackForButtons(Dictionary<Button, bool> data)
		{
			foreach (Button btn in data.Keys)
				btn.Enabled = data[btn];
		}

		public static string GetFormattedTimeDigits(TimeSpan span)
		{
			var isJP = (The.Application.CurrentLanguage == "JP");
			if (span.TotalSeconds <= 0)
			{
				return isJP ? "00 : 00 : 00" : "00:00:00";
			}
			if (span.Days > 0)
				return Toolbox.FormatDays(span.Days);
			return isJP ? string.Format("{0:00} : {1:00} : {2:00}", span.Hours, span.Minutes, span.Seconds) :
							string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
		}

		public static string GetPrettyFormattedTime(TimeSpan span)
		{
			if (span.Days == 0 && span.Hours > 0)
			{
				if (span.Minutes > 0)
					return "[4237]{0}h {1}m".Localize(span.Hours, span.Minutes);
				return "[]{0}h".Localize(span.Hours);
			}
			else if (span.Days == 0 && span.Minutes > 0)
			{
				return "[]{0}m".Localize(span.Minutes);
			}
			else
			{
				return GetFormattedTime(span);
			}
		}

		public static int GetAndroidSdkVersion()
		{
			return (int)Android.OS.Build.VERSION.SdkInt;
		}

		public static bool HasNotch()
		{
			if (Toolbox.GetAndroidSdkVersion() >= 28)
			{
				return ActivityDelegate.Instance.Activity?.Window.DecorView.RootWindowInsets.DisplayCutout != null;
			}
			return false;
		}

		public static bool IsTablet()
		{
			return ActivityDelegate.Instance.Activity?.Resources.GetBoolean(Resource.Boolean.IsTablet) ?? false;
		}

		public static string GetFormattedTime(long seconds, bool useSecs = true)
		{
			return Toolbox.GetFormattedTime(new TimeSpan(0, 0, (int)seconds), useSecs);
		}

		public static string GetFormattedTime(TimeSpan span, bool useSecs = true)
		{
			if (span.Days > 0)
				return "[]{0}d {1}h".Localize(span.Days, span.Hours);
			if (span.Hours > 0)
				return "[]{0}h {1}m".Localize(span.Hours, span.Minutes);
			if (useSecs)
				return "[]{0}m {1}s".Localize(span.Minutes, span.Seconds);
			return "[]{0}m".Localize(span.Minutes);
		}

		public static string GetFormattedTimeShort(TimeSpan span)
		{
			List<object> args = new List<object>();
			string format = "[]";
			int index = 0;
			if (span.Days > 0)
			{
				format += string.Format("{{{0}}}d ", index++);
				args.Add(span.Days);
			}

			if (span.Hours > 0)
			{
				format += string.Format("{{{0}}}h ", index++);
				args.Add(span.Hours);
			}

			if (span.Minutes > 0)
			{
				format += string.Format("{{{0}}}m ", index++);
				args.Add(span.Minutes);
			}

			if (span.Seconds > 0)
			{
				format += string.Format("{{{0}}}s", index++);
				args.Add(span.Seconds);
			}

			return format.Trim(' ').Localize(args.Cast<object>().ToArray());
		}

		public static string FormatDays(int count)
		{
			if (The.Application.CurrentLanguage == "RU")
				return FormatDaysForRU(count);

			if (count == 1)
				return "[]1 day".Localize();
			else
				return "[]{0} days".Localize(count);
		}

		private static string FormatDaysForRU(int count)
		{
			string daysString = "";
			if (count > 10 && count < 20)
			{
				daysString = "дней";
			}
			else
			{
				switch (count % 10)
				{
					case 0:
					case 5:
					case 6:
					case 7:
					case 8:
					case 9:
						daysString = "дней";
						break;

					case 1:
						daysString = "день";
						break;

					case 2:
					case 3:
					case 4:
						daysString = "дня";
						break;
				}
			}

			return count + " " + daysString;
		}

		public static string FormatHoursForRU(int hours)
		{
			if (hours >= 11 && hours <= 19)
			{
				return string.Format("{0} часов", hours);
			}
			switch (hours % 10)
			{
				case 1:
					return string.Format("{0} час", hours);
				case 2:
				case 3:
				case 4:
					return string.Format("{0} часа", hours);
				default:
					return string.Format("{0} часов", hours);
			}
		}

		public static string FormatHours(int hours)
		{
			if (The.Application.CurrentLanguage == "RU")
				return FormatHoursForRU(hours);

			return hours == 1 ? "[642]hour".Localize() : "[643]{0} hours".Localize(hours);
		}

		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
		{
			T[] elements = source.ToArray();
			for (int i = elements.Length - 1; i >= 0; i--)
			{
				int swapIndex = Mathf.RandomInt(LogicRng, i + 1);
				yield return elements[swapIndex];
				elements[swapIndex] = elements[i];
			}
		}

		public static void Randomize<T>(this IList<T> list)
		{
			var n = list.Count;
			while (n > 1)
			{
				n--;
				var idx = LogicRng.Next(n + 1);
				var value = list[idx];
				list[idx] = list[n];
				list[n] = value;
			}
		}

		public static T RandomWeightedOrDefault<T>(this IEnumerable<T> list, Func<T, float> selector)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			if (!list.Any())
				throw new InvalidOperationException("Sequence contains no elements");
			var totalWeight = list.Sum(c => selector(c));
			var itemWeightIndex = Mathf.RandomFloat(0, totalWeight);
			foreach (var item in list)
			{
				var itemWeight = selector(item);
				if (itemWeightIndex < itemWeight)
					return item;

				itemWeightIndex -= itemWeight;
			}


			return default(T);
		}

		public static void Partition<T>(
			this ICollection<T> source,
			Func<T, bool> predicate,
			ICollection<T> success,
			ICollection<T> failure)
		{
			success.Clear();
			failure.Clear();
			foreach (var item in source)
				if (predicate(item))
					success.Add(item);
				else
					failure.Add(item);
		}

		/// <summary>
		/// Sets HitTestMethod of widget and all widgets in hierarchy to Contents.
		/// </summary>
		public static void ContentifyHitTestMethod(Widget widget)
		{
			widget.HitTestMethod = HitTestMethod.Contents;
			foreach (var subNode in widget.Nodes)
				if (subNode.AsWidget != null)
					ContentifyHitTestMethod(subNode.AsWidget);
		}

		public static void PlayLoopedAnimation(Node node, string animation)
		{
			if (node.CurrentAnimation != animation || node.IsStopped)
				node.TryRunAnimation(animation);
		}

		public static void SetAnimationSoundsPitch(Node node, float pitch)
		{
			if (node is Audio) {
				(node as Audio).Pitch = pitch;
			}
			foreach (var child in node.Nodes)
				SetAnimationSoundsPitch(child, pitch);
		}

		public static void SetProgressBar(Widget bar, string markerMin, string markerMax, double fraction)
		{
			var timeMin = (float)bar.Markers.Find(markerMin).Time;
			var timeMax = (float)bar.Markers.Find(markerMax).Time;
			bar.AnimationTime = Mathf.Clamp(timeMin + (float)(fraction * (timeMax - timeMin)), timeMin, timeMax);
			bar.IsStopped = true;
		}

		public static void SetProgressBarSafe(Widget bar, string markerMin, string markerMax, double fraction)
		{
			var markerMinInstance = bar.Markers.TryFind(markerMin);
			var markerMaxInstance = bar.Markers.TryFind(markerMax);
			if (markerMinInstance != null && markerMaxInstance != null)
			{
				var timeMin = (float)markerMinInstance.Time;
				var timeMax = (float)markerMaxInstance.Time;
				bar.AnimationTime = Mathf.Clamp(timeMin + (float)(fraction * (timeMax - timeMin)), timeMin, timeMax);
				bar.IsStopped = true;
			}
		}

		public static void ReskinModel(Node node, int phase)
		{
			var img = node as Image;
			if (img != null)
			{
				var texture = GetTextureForPhase(phase, (SerializableTexture)img.Texture);
				img.Texture = texture;
			}
			foreach (var child in node.Nodes)
			{
				ReskinModel(child, phase);
			}
		}

		private static ITexture GetTextureForPhase(int phase, SerializableTexture originalTexture)
		{
			string path = originalTexture.SerializationPath;
			if (!String.IsNullOrEmpty(path))
			{
				if (Char.IsDigit(path[path.Length - 1]))
				{
					path = path.Substring(0, path.Length - 1);
				}
				for (int i = phase; i >= 0; i--)
				{
					string textureName = path;
					if (i > 0)
					{
						textureName += i;
					}
					if (AssetBundle.Current.FileExists(textureName + ".atlasPart"))
					{
						if (textureName == originalTexture.SerializationPath)
						{
							break;
						}
						else
						{
							return new SerializableTexture(textureName);
						}
					}
				}
			}
			return originalTexture;
		}

		public static bool MoveTo(ref Vector2 val, Vector2 to, float speed, float acceleration, float dt)
		{
			var d = to - val;
			var distance = d.Length;
			var move = (speed + acceleration * distance) * dt;
			if (move >= distance)
			{
				val = to;
				return true;
			}
			val += d / distance * move;
			return false;
		}

		public static bool ForRandomIn<T>(this IEnumerable<T> source, Action<T> callback, Random rng = null)
		{
			if (!source.Any())
				return false;

			var randomItemIndex = Mathf.RandomInt(rng ?? LogicRng, source.Count());
			var randomItem = source.Skip(randomItemIndex).First();
			callback(randomItem);
			return true;
		}

		public static T GetRandom<T>(this IEnumerable<T> list, Random rng = null)
		{
			var sourceList = list as IList<T> ?? list.ToList();
			var count = sourceList.Count();
			if (count > 0)
			{
				var index = Mathf.RandomInt(rng ?? LogicRng, count);
				return sourceList[index];
			}
			return default(T);
		}

		public static T PopRandom<T>(this List<T> list, Random rng = null)
		{
			var count = list.Count();
			if (count > 0)
			{
				var index = Mathf.RandomInt(rng ?? LogicRng, count);
				var result = list[index];
				list.RemoveAt(index);
				return result;
			}
			return default(T);
		}

		public static bool ForRandomIn<T>(IEnumerable<T> source1, IEnumerable<T> source2, Action<T> callback)
		{
			return ForRandomIn(source1, callback) || ForRandomIn(source2, callback);
		}

		public static float SineSoftMotion(float t)
		{
			if (t < 0)
				return 0;
			if (t > 1)
				return 1;
			return Mathf.Sin((t - 0.5f) * Mathf.Pi) * 0.5f + 0.5f;
		}

		public static bool IsNetworkAvailable()
		{
			return NetworkMonitor.Instance.IsAvailable;
		}

		public static bool IsIPhoneX()
		{
			return false;
		}

		public static bool IsNotchOnTop()
		{
			return false;
		}

		#region Testing enviroment

		public static bool TestsInitialized { get; private set; }

		private static void EnableMissedAssetsWarnings()
		{
			TexturePool.TextureMissing += WarnBySound;
			AudioSystem.AudioMissing += WarnBySound;
		}

		private static void DisableMissedAssetsWarnings()
		{
			TexturePool.TextureMissing -= WarnBySound;
			AudioSystem.AudioMissing -= WarnBySound;
		}

		private static void WarnBySound(string p)
		{
			The.SoundManager.PlaySound("MissedAsset");
		}

		public static void AddDebugInfoMenu(Menu menu)
		{
			var testing = menu.Section("Testing");
			testing.Item("Initialize", () => InitializeTesting());
			testing.Item("Flow test menu", () =>
			{
				InitializeTesting();
				Driver.ShowTestsScene();
			});

			var time = menu.Section("Time");
			time.Item("Show current", () => {
				new AlertDialog(TimeServer.GetTime() + " (UTC)\n" + TimeServer.GetStatus());
			});
			time.Item("Use local time", () => {
				TimeServer.UseLocalTime();
			});
			time.Item("Add 1 minute", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 0, 1, 0)));
			time.Item("Add 5 minutes", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 0, 5, 0)));
			time.Item("Add 10 minutes", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 0, 10, 0)));
			time.Item("Add 30 minutes", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 0, 30, 0)));
			time.Item("Add 1 hour", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 1, 0, 0)));
			time.Item("Add 3 hours", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 3, 0, 0)));
			time.Item("Add 6 hours", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 6, 0, 0)));
			time.Item("Add 23 hours 59 minutes", () => TimeServer.AdvanceTimeCheat(new TimeSpan(0, 23, 59, 0)));
			time.Item("Add 1 day", () => TimeServer.AdvanceTimeCheat(new TimeSpan(1, 0, 0, 0)));
			time.Item("Add 3 days", () => TimeServer.AdvanceTimeCheat(new TimeSpan(3, 0, 0, 0)));
			time.Item("Add 6 days", () => TimeServer.AdvanceTimeCheat(new TimeSpan(6, 0, 0, 0)));

			var toolbox = menu.Section("Toolbox");
			var coppa = toolbox.SubSection($"COPPA age is {The.Config.CoppaAge}, user age is {The.Progress.PlayerAge}, age input time is {The.Progress.AgeInputTime}");
			coppa.Item("Set Underage", () => The.Progress.SetupPlayerAge(The.Config.CoppaAge - 1));
			coppa.Item("Set Adult", () => The.Progress.SetupPlayerAge(The.Config.CoppaAge));
			toolbox.Item("Enable Free Purchases", () => {
				BFGPurchaseManager.FreePurchases = true;
			});
			var starterPackEnabled = The.Config.StarterPackActive == 1;
			toolbox.Item(starterPackEnabled ? "Disable starter pack" : "Enable starter pack", () => {
				The.Config.StarterPackActive = starterPackEnabled ? 0 : 1;
			});
			toolbox.Item("Check Payers State", CheckPayersState);
			toolbox.Item("Dump Widget Tree", DumpWidgetTree);
			toolbox.Item("Display Server URL", () =>
			{
				new AlertDialog("Profile server: \n" + RemoteStorage.ServerUrl + "\n" +
					"\n" + "Asset & config server:\n" + RemoteStorage.AssetServerUrl);
			});
			toolbox.Item("Reset app data", () => ApplicationData.Delete());
			toolbox.Item(Driver.DrawAttensionOnMissingTexture ? "Disable audio warning" : "Enable audio warning", () => Driver.DrawAttensionOnMissingTexture = !Driver.DrawAttensionOnMissingTexture);
			toolbox.Item("Skip tutorials", () =>
			{
				foreach (var tutorial in Make.ListOfEnum<TutorialType>())
					The.Progress.ShownTutorials.Add((int)tutorial);
				The.Progress.ShuffleIntroduced = true;
				The.Progress.IsSevenDayPromoClaimed = true;
				City.AndysRoom.Data(The.Progress).ArrivalShown = true;
				The.ApplicationData.AskedForPushNotifications = true;
			});
			toolbox.Item("Load local Config.txt", () =>
			{
				The.Config.Reload(onlyLocal: true);
			});
			toolbox.Item("Reload Configs", () => 
			{
				The.Config.Reload(onlyLocal: false);
			});
			toolbox.Item(DisableCustomPlacements ? "Enable custom placements" : "Disable custom placements", () =>
			{
				DisableCustomPlacements = !DisableCustomPlacements;
			});
			toolbox.Item("Simulate crash", () => ((GameScreen)null).RaiseLevelCompleted(null));
			toolbox.Item("Make last city look like new one",
						 () => { The.Progress.KnownCommonCities = The.Config.CityOrder.GetRange(0, The.Config.CityOrder.Count - 1);} );
			var abTesting = toolbox.SubSection("Config AB Testing");
			foreach (var id in ABTesting.GetRegisteredTestIds())
			{
				var test = abTesting.SubSection($"{id}");
				var abTest = ABTesting.GetTest(id);
				if (abTest.ForcedGroup != null)
				{
					test.Item("Use default", () =>
					{
						abTest.ForcedGroup = null;
						The.Config.Reload();
					});
				}
				foreach (var cohort in ABTesting.Groups())
				{
					test.Item($"{cohort}", () =>
					{
						abTest.ForcedGroup = cohort;
						The.Config.Reload();
					});
				}
			}

			var notifications = menu.Section("Notifications");
			notifications.Item("Spam Notifications", () =>
			{
				for (int i = 0; i < 10; i++)
				{
					// Because it can freeze at the schedule moment long string 
					if (i % 2 == 0)
					{
						LocalNotifications.ScheduleNotification("Short notification text." + Mathf.RandomInt(1, 666), 5 + i * 5, 666 + i);
					}
					else
					{
						LocalNotifications.ScheduleNotification("Bacon ipsum dolor amet aute minim adipisicing est. Sirloin esse enim turkey irure incididunt." +
						                                         " Lorem leberkas flank burgdoggen, minim buffalo ham ut fatback. Cillum andouille excepteur et in dolor bresaola." +
						                                         " Nostrud in qui in bacon laboris. Proident magna pig aute turkey, incididunt rump short ribs consequat laborum ullamco ut eu. " + Mathf.RandomInt(1, 666), 5 + i * 5, 666 + i);
					}
				}
			});
			notifications.Item("Schedule all available notifications in 10 seconds", () => LocalNotifications.Schedule(speedup: true));
			notifications.Item("Clear Sessions History", () => The.ApplicationData.SessionHistory.Clear());
		    notifications.Item("Fill surrogate sessions history.", () => { The.ApplicationData.SessionHistory = LocalNotifications.SessionHistory.GenerateSessionHistoryFixture(14, 0); });
		    notifications.Item("Display Session History", () => new LocalNotifications.SessionHistoryDialog());
			var personalizedAction = The.Config.PersonalizedNotificationsEnabled ? "Disable" : "Enable";
			notifications.Item($"{personalizedAction} personalized notifications", () => The.Config.PersonalizedNotificationsEnabled = !The.Config.PersonalizedNotificationsEnabled);
			notifications.Item("Set SessionKeepAliveTimout to 2 min", () => The.Config.SessionKeepAliveTimout = 2);
			notifications.Item("Set NotificationExpireMinutes to 2 min", () => The.Config.NotificationExpireMinutes = 2);

			var localizationSection = menu.Section("Localization");

			localizationSection.Item(SelectLang.IsLocalizationEnabled ? "Disable select language" : "Enable select language", () =>
			{
				SelectLang.IsLocalizationEnabled = !SelectLang.IsLocalizationEnabled;
				The.Application.SetLanguage("EN");
			});

			VideoAdManager.AddVideoAdDebugMenu(menu);

			GameBoxManager.Instance.AddGameBoxDebugMenu(menu);
            DeeplinkManager.Instance.AddDeeplinkDebugMenu(menu);

		}

		private static void CheckPayersState()
		{
			bool payer = The.Progress.IsPayer();

			Console.WriteLine("====== Payer State ======");
			if (payer)
			{
				Console.WriteLine($"User is payer until: {The.Progress.GetPayerEndDate().ToLocalTime()}");
				Console.WriteLine($"Last purchase tier: {The.Progress.LastPurchaseTier + 1}");
			}
			else
			{
				Console.WriteLine("User is not a payer");
			}
			Console.WriteLine("=========================");
		}

		public static void InitializeTesting()
		{
			if (TestsInitialized)
				return;
			TestsInitialized = true;
			Driver.Init();
			Bot.Init();
			The.World.Updating += Bot.Update;
		}

		#endregion

		public static int RoundTo(this int x, int y)
		{
			return (x + y / 2) / y * y;
		}

		public static void DeleteAllParticles(this Node n)
		{
			if (n is ParticleEmitter)
				(n as ParticleEmitter).DeleteAllParticles();
			else
				foreach (Node subNode in n.Nodes)
					DeleteAllParticles(subNode);
		}

		public static string GetDataDirectory(DataDirectoryType type)
		{
			string directory = Environment.GetDataDirectory("RaltaVel", "SpaceRanger", "1.0.2");
			return directory;
		}

		public static void SetSkipBackupAttribute(string fileName, bool skipBackup)
		{
		}

		public static bool GetSkipBackupAttribute(string fileName)
		{
			return false;
		}


		public static void RunAsync(Action action)
		{
			Task.Run(action);
		}

		private static bool UnderAgeCheck(CustomPlacementType customPlacementType)
		{
			if (!The.Progress.IsUnderage())
			{
				return false;
			}
			switch (customPlacementType)
			{
				case CustomPlacementType.Default:
					return !The.Config.UnderAgeGateLogCustomPlacements;
				case CustomPlacementType.CrossSellInterstitial:
					return !The.Config.UnderAgeGateCrossSellInterstitials;
				default: throw new ArgumentOutOfRangeException(nameof(customPlacementType), customPlacementType, null);
			}
		}

		public static void LogCustomPlacement(string placementName, CustomPlacementType customPlacementType = CustomPlacementType.Default)
		{
			if (UnderAgeCheck(customPlacementType))
			{
				Console.WriteLine("Ignoring custom placement: {0} due to underage restrictions (COPPA).", placementName);
				return;
			}
			if (DisableCustomPlacements)
			{
				return;
			}
			
			Console.WriteLine("Custom placement: {0}", placementName);
			Toolbox.RunAsync(() => LorvozaGameReporting.SharedInstance().LogCustomPlacement(placementName));
		}

		private static ExecutionEnvironment? executionEnvironment;

		public static ExecutionEnvironment GetExecutionEnvironment()
		{
			if (executionEnvironment.HasValue)
			{
				return executionEnvironment.Value;
			}
			var activity = ActivityDelegate.Instance.Activity;
			if (activity == null)
			{
				return ExecutionEnvironment.Production;
			}
			using (var stream = activity.Assets.Open("E"))
			using (var reader = new StreamReader(stream))
			{
				var x = reader.ReadLine();
				if (x[0] == 'Q')
				{
					executionEnvironment = ExecutionEnvironment.QA;
				}
				else if (x[0] == 'S')
				{
					executionEnvironment = ExecutionEnvironment.Stage;
				}
				else
				{
					executionEnvironment = ExecutionEnvironment.Production;
				}
				return executionEnvironment.Value;
			}
		}

		public static bool CheatsEnabled()
		{
			return GetExecutionEnvironment() == ExecutionEnvironment.QA;
		}
		
		public static IEnumerator<object> ExecuteLocked(this object obj, Action actionToExecute)
		{
			while (!Monitor.TryEnter(obj))
				yield return null;
			try
			{
				actionToExecute();
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		public static int[] TryParseVersion(string version)
		{
			if (version == null)
			{
				return null;
			}
			version = version.Trim();
			if (string.IsNullOrEmpty(version))
			{
				return null;
			}
			var numbers = version.Split('.');
			var result = new int[numbers.Length];
			for (int i = 0; i < numbers.Length; i++)
			{
				if (!int.TryParse(numbers[i], out result[i]))
				{
					return null;
				}
			}
			return result;
		}
		
		public static bool IsSecondVersionGreaterThanFirst(int [] firstVersion, int[] secondVersion)
		{
			int size = Math.Max(firstVersion.Length, secondVersion.Length);
			for (int i = 0; i < size; i++)
			{
				int first = i < firstVersion.Length ? firstVersion[i] : 0;
				int second = i < secondVersion.Length ? secondVersion[i] : 0;
				if (second > first)
				{
					return true;
				}
				if (second < first)
				{
					return false;
				}
			}
			return false;
		}

		public static void DumpText(string fileName, string contents)
		{
		}

		public static string StringArrayToString(string[] arr)
		{
			string result = "";
			foreach (var item in arr)
			{
				if (string.IsNullOrEmpty(result))
					result = item;
				else
					result = result + ", " + item;
			}
			return result;
		}

		public static bool AreByteArraysEqual(this byte[] ar1, byte[] ar2)
		{
			if (ar1.Length != ar2.Length)
				return false;
			for (int i = 0; i < ar1.Length; i++)
			{
				if (ar1[i] != ar2[i])
					return false;
			}
			return true;
		}

		public static string DictionaryToString(IDictionary dictionary, int indent = 0)
		{
			if (dictionary == null)
				return "<null>";
			if (dictionary.Count == 0)
				return "<empty>";
			var padding = new string(' ', (indent + 1) * 2);
			var builder = new StringBuilder();
			builder.Append("{\n");
			foreach (DictionaryEntry entry in dictionary)
			{
				var nested = entry.Value as IDictionary;
				string value;
				if (nested != null)
					value = DictionaryToString(nested, indent + 1);
				else if (entry.Value is int || entry.Value is float)
					value = entry.Value.ToString();
				else
					value = string.Format("\"{0}\"", entry.Value);
				builder.AppendFormat("{0}{1} = {2}{3}", padding, entry.Key, value, nested == null ? "\n" : string.Empty);
			}
			builder.AppendFormat("{0}{1}\n", new string(' ', indent * 2), '}');
			return builder.ToString();
		}

		public static bool CheckiOSVersion(int major, int minor)
		{
			return true;
		}

		public static bool TryParseTime(string s, out int result)
		{
			bool success = false;
			result = 0;
			var components = s.Split(new[] { ' ' });
			foreach (var rawComponent in components)
			{
				var component = rawComponent.Trim();
				if (component.Length < 2)
					continue;
				var lastChar = component[component.Length - 1];
				switch (lastChar)
				{
					case 'd':
						{
							int num;
							if (!int.TryParse(component.Substring(0, component.Length - 1), out num))
								return false;
							result += num * 24 * 60 * 60;
							success = true;
							break;
						}
					case 'h':
						{
							int num;
							if (!int.TryParse(component.Substring(0, component.Length - 1), out num))
								return false;
							result += num * 60 * 60;
							success = true;
							break;
						}
					case 'm':
						{
							int num;
							if (!int.TryParse(component.Substring(0, component.Length - 1), out num))
								return false;
							result += num * 60;
							success = true;
							break;
						}
					case 's':
						{
							int num;
							if (!int.TryParse(component.Substring(0, component.Length - 1), out num))
								return false;
							result += num;
							success = true;
							break;
						}
				}
			}
			return success;
		}

		public static bool TryParseIntArray(string s, out int[] result)
		{
			result = null;
			var components = s.Trim().Split(new[] { ',', ' ' });
#if ASSERT
			if (components == null || components.Length == 0)
				throw new AssertionException();
#endif
			var arrayLength = 0;
			for (int i = 0; i < components.Length; ++i)
				if (!string.IsNullOrEmpty(components[i]))
					++arrayLength;
			if (arrayLength == 0)
				return true;

			int[] localResult = new int[arrayLength];
			arrayLength = 0;
			for (int i = 0; i < components.Length; ++i)
			{
				if (!string.IsNullOrEmpty(components[i]))
				{
					var component = components[i].Trim();
					// Remove '%' if present
					if (component[component.Length - 1] == '%')
						component = component.Substring(0, component.Length - 1);
					int num;
					if (!int.TryParse(component, out num))
						return false;
					localResult[arrayLength] = num;
					++arrayLength;
				}
			}
			result = localResult;
			return true;
		}

		public static bool TryParseCharArray(string s, out char[] result)
		{
			result = null;
			var components = s.Trim().Split(new[] { ',', ' ' });
#if ASSERT
			if (components == null || components.Length == 0)
				throw new AssertionException();
#endif
			var arrayLength = 0;
			for (int i = 0; i < components.Length; ++i)
				if (!string.IsNullOrEmpty(components[i]))
					++arrayLength;
			if (arrayLength == 0)
				return true;

			char[] localResult = new char[arrayLength];
			arrayLength = 0;
			for (int i = 0; i < components.Length; ++i)
			{
				if (!string.IsNullOrEmpty(components[i]))
				{
					char component;
					if (!char.TryParse(components[i].Trim(), out component))
						return false;
					localResult[arrayLength] = component;
					++arrayLength;
				}
			}
			result = localResult;
			return true;
		}

		public static bool TryParseFloatArray(string s, out float[] result)
		{
			result = null;
			var components = s.Trim().Split(new[] { ',', ' ' });
#if ASSERT
			if (components == null || components.Length == 0)
				throw new AssertionException();
#endif
			var arrayLength = 0;
			for (int i = 0; i < components.Length; ++i)
				if (!string.IsNullOrEmpty(components[i]))
					++arrayLength;
			if (arrayLength == 0)
				return true;

			float[] localResult = new float[arrayLength];
			arrayLength = 0;
			for (int i = 0; i < components.Length; ++i)
			{
				if (!string.IsNullOrEmpty(components[i]))
				{
					var component = components[i].Trim();
					// Remove '%' if present
					if (component[component.Length - 1] == '%')
						component = component.Substring(0, component.Length - 1);
					float num;
					if (!float.TryParse(component, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
						return false;
					localResult[arrayLength] = num;
					++arrayLength;
				}
			}
			result = localResult;
			return true;
		}

		public static IEnumerator<object> Timer(float time, Action onFinish)
		{
			yield return time;
			if (onFinish != null)
				onFinish();
		}

		public static IEnumerator<object> WaitTutorialAndTimer(float time, TutorialDialog dialog, Action onFinish)
		{
			if (dialog != null)
				while (!dialog.IsClosed)
					yield return null;
			yield return time;
			if (onFinish != null)
				onFinish();
		}

		public static IEnumerator<object> WaitMarkerPass(Widget ani, string marker, Action onFinish = null)
		{
			while (!HasAnimationPassedMarkerOrStopped(ani, marker))
				yield return null;
			if (onFinish != null)
				onFinish();
		}

		public static bool HasAnimationPassedMarkerOrStopped(Node node, string markerId)
		{
			var marker = node.Markers.TryFind(markerId);
			return marker != null && node.AnimationFrame >= marker.Frame || node.IsStopped;
		}

		public static IEnumerator<object> FadeOutAndKill(Widget widget, float time)
		{
			yield return FadeOut(widget, time);
			widget.Unlink();
		}

		public static IEnumerator<object> FadeOut(Widget widget, float time)
		{
			var color = widget.Color;
			var totalTime = time;
			UpdateHandler updateProc = delta => {
				time -= delta;
				widget.Color = color * Color4.FromFloats(1, 1, 1, (time / totalTime).Clamp(0, 1));
			};
			widget.Updating += updateProc;
			while (time > 0)
				yield return null;
			widget.Updating -= updateProc;
		}

		public static IEnumerator<object> FadeIn(Widget widget, float totalTime)
		{
			var color = widget.Color;
			widget.Color = color * Color4.FromFloats(1, 1, 1, 0);
			yield return FadeIn(widget, color, totalTime);
		}

		public static IEnumerator<object> FadeIn(Widget widget, Color4 color, float totalTime)
		{
			var time = 0f;
			UpdateHandler updateProc = delta => {
				time += delta;
				widget.Color = color * Color4.FromFloats(1, 1, 1, (time / totalTime).Clamp(0, 1));
			};
			widget.Updating += updateProc;
			while (time < totalTime)
				yield return null;
			widget.Updating -= updateProc;
		}

		public static IEnumerator<object> ScaleInOut(Widget widget, float time, float scale)
		{
			var initialScale = widget.Scale;
			var totalTime = time;
			UpdateHandler updateProc = delta => {
				time -= delta;
				widget.Scale = Mathf.Lerp(
					(Mathf.Sin(time / totalTime * Mathf.Pi)).Clamp(0f, 1f),
					initialScale,
					initialScale * scale);
			};
			widget.Updating += updateProc;
			while (time > 0)
				yield return null;
			widget.Updating -= updateProc;
		}

		public static IEnumerator<object> PrintTextTask(RichText textWidget, int charsPerSecond = 50)
		{
			var time = 0f;
			var total = textWidget.CalcNumCharacters();
			while (true)
			{
				var n = (int)(time * charsPerSecond);
				textWidget.MaxDisplayCharacters = n;
				if (n > total)
					break;
				yield return null;
				time += Lime.Task.Current.Delta;
			}
			textWidget.MaxDisplayCharacters = -1;
			yield return null;
		}

		public static float Spline(float t, float[] keys, float[] values)
		{
			if (keys.Length == 0 || keys.Length != values.Length)
				throw new Lime.Exception("Toolbox.Spline: invalid params");
			if (values.Length == 1)
				return values[0];

			var n = keys.Length - 1;
			if (t <= keys[0])
				return values[0];

			if (t >= keys[n])
				return values[n];

			if (n == 1)
				return Mathf.CatmullRomSpline(
					(t - keys[0]) / (keys[1] - keys[0]),
					values[0], values[0], values[1], values[1]);

			if (t <= keys[1])
				return Mathf.CatmullRomSpline(
					(t - keys[0]) / (keys[1] - keys[0]),
					values[0], values[0], values[1], values[2]);

			if (t >= keys[n - 1])
				return Mathf.CatmullRomSpline(
					(t - keys[n - 1]) / (keys[n] - keys[n - 1]),
					values[n - 2], values[n - 1], values[n], values[n]);

			for (int i = 2; i < n; i++)
				if (t < keys[i])
					return Mathf.CatmullRomSpline(
						(t - keys[i - 1]) / (keys[i] - keys[i - 1]),
						values[i - 2], values[i - 1], values[i], values[i + 1]);

			return values[n - 1];
		}

		public static float NormalizeRotation(float value)
		{
			while (value < 0)
				value += 360f;
			while (value >= 360)
				value -= 360f;
			return value;
		}

		public static float MoveAngleTo(float src, float dst, float step)
		{
			while (Math.Abs(dst - src) > 180)
				if (src < dst)
					src += 360;
				else
					src -= 360;
			if (src < dst)
				src = Math.Min(src + step, dst);
			else
				src = Math.Max(src - step, dst);
			return src;
		}

		private static float CalcRequiredScale(Vector2 containerSize, Vector2 itemSize, int numColumns, int numRows)
		{
			var scale = Vector2.One;
			var width = containerSize.X / numColumns;
			if (width < itemSize.X)
				scale.X = width / itemSize.X;
			var height = containerSize.Y / numRows;
			if (height < itemSize.Y)
				scale.Y = height / itemSize.Y;
			return Math.Min(scale.X, scale.Y);
		}

		private static float GetPreferredArrangementAndScale(Vector2 containerSize, Vector2 itemSize, int numItems, bool preferVertical, out int numColumns, out int numRows)
		{
			int optA = -1, optB = -1;
			float optScale = 0;
			for (int aValue = 1; aValue <= numItems; aValue++)
			{
				int bValue = numItems / aValue;
				if (bValue * aValue < numItems)
				{
					++bValue;
					if ((aValue - 1) * bValue >= numItems)
						continue;
				}
				float scale = CalcRequiredScale(containerSize, itemSize, bValue, aValue);
				if (!preferVertical && scale > optScale || preferVertical && scale >= optScale)
				{
					optScale = scale;
					optA = aValue;
					optB = bValue;
				}
			}
			numRows = optA;
			numColumns = optB;
			return optScale;
		}

		public static void ArrangeChildren(Widget root, bool preferVertical, float maxDistanceRatio = 0.18f)
		{
			var itemSize = Vector2.Zero;
			var remainedItems = 0;
			foreach (var button in root.Nodes.OfType<Widget>())
			{
				if (remainedItems == 0)
					itemSize = button.Size;
				++remainedItems;
			}
			if (remainedItems == 0)
				return;
			int dimA, dimB;
			float itemScale = GetPreferredArrangementAndScale(root.Size, itemSize, remainedItems, preferVertical, out dimB, out dimA);
			var availItemSize = itemSize * itemScale + itemSize * itemScale * maxDistanceRatio;
			var ySpace = root.Size.Y / dimA;
			var y = ySpace / 2;
			if (ySpace > availItemSize.Y)
			{
				ySpace = availItemSize.Y;
				y = (root.Size.Y - ySpace * dimA) / 2 + ySpace / 2;
			}
			var iterator = root.Nodes.OfType<Widget>().GetEnumerator();
			for (int i = 0; i < dimA; i++)
			{
				var count = Math.Min(remainedItems, dimB);
				var xSpace = root.Size.X / count;
				var x = xSpace / 2;
				if (xSpace > availItemSize.X)
				{
					xSpace = availItemSize.X;
					x = (root.Size.X - xSpace * count) / 2 + xSpace / 2;
				}
				for (int j = 0; j < count; j++)
				{
					if (!iterator.MoveNext())
					{
						System.Console.WriteLine("ArrangeChildren error!");
						return;
					}
					var widget = iterator.Current;
					widget.Position = new Vector2(x, y);
					widget.Scale = new Vector2(itemScale, itemScale);
					x += xSpace;
				}
				y += ySpace;
				remainedItems -= count;
			}
		}

		public static List<string> ReadStrings(Stream stream)
		{
			var strings = new List<string>();
			using (var reader = new StreamReader(stream))
				while (true)
				{
					var s = reader.ReadLine();
					if (s == null)
						break;
					strings.Add(s.Trim());
				}
			return strings;
		}

		public static string GetPlayerName()
		{
			if (The.SocialDatabase.AccessToken == null)
				return "[356]Player".Localize();
			return The.SocialDatabase.Me.Name;
		}

		public static string GetDeviceId()
		{
			return string.Empty;
		}

		public static DateTime DateTimeFromUnixTimeMilliseconds(long milliseconds)
		{
			DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long ticks = milliseconds * TimeSpan.TicksPerMillisecond;
			return new DateTime(origin.Ticks + ticks, DateTimeKind.Utc);
		}

		public static long DateTimeToUnixTimeMilliseconds(DateTime dateTime)
		{
			DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			TimeSpan diff = dateTime - origin;
			return (long)(diff.Ticks / TimeSpan.TicksPerMillisecond);
		}

		public static string GetRaveID()
		{
			if (The.SocialDatabase.Me.Id != null)
				return The.SocialDatabase.Me.Id;
			return String.Empty;
		}

		private static Vertex[] quadVertices = new Vertex[4];

		public static void DrawQuad(ITexture texture1, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4, Color4 color)
		{
			quadVertices[0] = new Vertex { Pos = a, Color = color, UV1 = uv1 };
			quadVertices[1] = new Vertex { Pos = b, Color = color, UV1 = uv2 };
			quadVertices[2] = new Vertex { Pos = c, Color = color, UV1 = uv3 };
			quadVertices[3] = new Vertex { Pos = d, Color = color, UV1 = uv4 };
			RendererWrapper.Current.DrawTriangleFan(texture1, null, quadVertices, quadVertices.Length);
		}

		public static void DrawQuad(ITexture texture1, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4, Color4 color1, Color4 color2, Color4 color3, Color4 color4)
		{
			quadVertices[0] = new Vertex { Pos = a, Color = color1, UV1 = uv1 };
			quadVertices[1] = new Vertex { Pos = b, Color = color2, UV1 = uv2 };
			quadVertices[2] = new Vertex { Pos = c, Color = color3, UV1 = uv3 };
			quadVertices[3] = new Vertex { Pos = d, Color = color4, UV1 = uv4 };
			RendererWrapper.Current.DrawTriangleFan(texture1, null, quadVertices, quadVertices.Length);
		}

		public static void DrawQuad(ITexture texture1, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color4 color)
		{
			DrawQuad(texture1, a, b, c, d, Vector2.Zero, Vector2.Right, Vector2.One, Vector2.Down, color);
		}

		public static void DrawQuad(Vector2 leftTop, Vector2 size, Color4 color)
		{
			DrawQuad(null, leftTop, leftTop + new Vector2(size.X, 0), leftTop + size, leftTop + new Vector2(0, size.Y), color);
		}

		public static void DrawQuad(float left, float top, float right, float bottom, Color4 color)
		{
			DrawQuad(null, new Vector2(left, top), new Vector2(right, top), new Vector2(right, bottom), new Vector2(left, bottom), color);
		}

		public static IntVector2[] PrimeDirections = {
			IntVector2.Right,
			IntVector2.Left,
			IntVector2.Up,
			IntVector2.Down};

		public static Random LogicRng = new Random();

		public static int RandomSingleResource()
		{
			return Mathf.RandomInt(LogicRng, 9000, 11000);
		}

		public static IntVector2 CeilingVector(Vector2 p)
		{
			return new IntVector2((int)Math.Ceiling(p.X), (int)Math.Ceiling(p.Y));
		}

		public static T Random<T>(this IList<T> list)
		{
			return list[Mathf.RandomInt(LogicRng, 0, list.Count - 1)];
		}

		public static T RandomOrDefault<T>(this IList<T> list)
		{
			if (!list.Any())
			{
				return default(T);
			}
			return list.Random();
		}

		public static void PropagateAnimation(Node root, string markerId)
		{
			if (!root.TryRunAnimation(markerId))
			{
				foreach (var child in root.Nodes)
				{
					PropagateAnimation(child, markerId);
				}
			}
		}

		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
		{
			return dict.GetValueOrDefault(key, default(TValue));
		}

		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue @default)
		{
			TValue result;
			if (!dict.TryGetValue(key, out result))
			{
				return @default;
			}
			return result;
		}

		public static T[] GetEnumValues<T>()
		{
			var type = typeof(T);
			Array enumValues;
			if (!enumValuesCache.TryGetValue(type, out enumValues))
			{
				enumValues = Enum.GetValues(type);
				enumValuesCache.Add(type, enumValues);
			}

			return (T[])enumValues;
		}

		public static T Last<T>(this IList<T> l)
		{
			return l[l.Count - 1];
		}

		private static Dictionary<Type, Array> enumValuesCache = new Dictionary<Type, Array>();

		public static IEnumerable<City> EnumerateCitiesInFlow()
		{
			foreach (City city in GetEnumValues<City>())
			{
				if (city.IsInFlow())
				{
					yield return city;
				}
			}
		}

		public static IEnumerable<City> EnumerateAvailableCities()
		{
			foreach (City city in GetEnumValues<City>())
			{
				if (city.IsAvailable())
				{
					yield return city;
				}
			}
		}

		public static IEnumerable<City> EnumerateAvailableCitiesInFlow()
		{
			foreach (City city in GetEnumValues<City>())
			{
				if (city.IsAvailable() && city.IsInFlow())
				{
					yield return city;
				}
			}
		}

		public static bool AllowContextSensitiveIAPs()
		{
			var v = The.Config.CoinContextSensitiveIAPs;
			if (v <= 0)
			{
				return false;
			}
			if (v == 1)
			{
				return true;
			}
			if (The.Progress.NumTransactions > 0)
			{
				return true;
			}
			var l = The.Progress.CalcTotalLevelsCompleted();
			var city = City.AndysRoom.Data(The.Progress);
			if (city.Levels.Count == l && l < v - 1)
			{
				return false;
			}
			return true;
		}

		public static bool TryParseEnum<T>(string valueToParse, out T returnValue) where T : struct
		{
			return Enum.TryParse(valueToParse, out returnValue);
		}

		public static bool TryParseEnum<T>(string valueToParse, bool ignoreCase, out T returnValue) where T : struct
		{
			return Enum.TryParse(valueToParse, ignoreCase, out returnValue);
		}

		public static bool TryParseResources(string value, ref int gold)
		{
			foreach (var part in value.Split(",".ToCharArray()))
			{
				if (!TryParseResource(part.Replace(" ", ""), "C", ref gold))
				{
					return false;
				}
			}
			return true;
		}

		private static bool TryParseResource(string s, string specifier, ref int amount)
		{
			if (s.EndsWith(specifier))
			{
				var amountPart = s.Substring(0, s.Length - specifier.Length);
				return int.TryParse(amountPart, out amount);
			}
			return false;
		}

		public static string WriteResources(int gold)
		{
			string result = null;
			if (gold > 0)
			{
				var part = string.Format("{0}C", gold);
				result = result != null ? result + ", " + part : part;
			}
			return result;
		}

		public static Sound PlayRandomVOFromFolder(string folder)
		{
			string bundlePath = SoundManager.GetVoiceLocation() + folder + "/";
			Sound sound = null;
			var defaultVO = Toolbox
			.RandomOrDefault(AssetBundle.Current
				.EnumerateFiles()
				.Where(path => path.StartsWith(bundlePath) && path.EndsWith(".sound"))
				.Select(path => folder + "/" + Path.GetFileNameWithoutExtension(path))
				.ToList());
			if (defaultVO != null)
			{
				sound = The.SoundManager.PlayVoice(defaultVO);
			}
			else
			{
				Lime.Logger.Write("Warning: no Greetings VOs found in " + bundlePath);
			}
			return sound;
		}
		
		public static void Apply(this List<ChestBonus> rewards, Statistics.Kontagent.Location location)
		{
			foreach (var r in rewards)
			{
				r.Apply(location, The.Progress);
			}
		}

		public static void AdjustForLength(this Node node, string text)
		{
			var length = text.Length.Clamp(1, 4);
			if (length == 1)
			{
				node.TryRunAnimation("OneDigit");
			}
			else if (length == 2)
			{
				node.TryRunAnimation("TwoDigits");
			}
			else if (length == 3)
			{
				node.TryRunAnimation("ThreeDigits");
			}
			else if (length == 4)
			{
				node.TryRunAnimation("FourDigits");
			}
		}

		public static IEnumerable<T> GetRandomSubsequence<T>(IEnumerable<T> items, int count)
		{
			var listA = items.ToList();
			while (listA.Count > 0 && count-- > 0)
			{
				var index = Mathf.RandomInt(listA.Count);
				yield return listA[index];
				listA.RemoveAt(index);
			}
		}

		public static Vector2 RandomInRectangle(Rectangle rectangle)
		{
			return new Vector2(
					Mathf.RandomFloat(rectangle.A.X, rectangle.B.X),
					Mathf.RandomFloat(rectangle.A.Y, rectangle.B.Y));
		}

		public static double Sqr(this double x)
		{
			return x * x;
		}

		public static bool IsBFGGiftingEnabled()
		{
			return The.Config.BFGGiftingEnabledGoogle != 0;
		}

		public static bool IsTuneDeeplinkEnabled()
		{
			return false;
		}

		public static Vector2 GetGlobalCenterEx(this Node node, Widget inSpaceOf)
		{
			var result = new Vector2();
			if (node is Widget)
				result = ((Widget)node).GlobalCenter;
			else
				throw new NotSupportedException();
			return result;
		}

		public static Vector2 GetGlobalCenterEx(this Node node)
		{
			return node.GetGlobalCenterEx(The.World);
		}

		public static string CalcNodePath(this Node node)
		{
			string path = "";
			Node n = node;
			while (n != null)
			{
				if (String.IsNullOrWhiteSpace(n.Id) && n.Parent != null) // compress index adress by substituting explicit string with index
				{
					int index = n.Parent.Nodes.IndexOf(n);
					path = "{" + index + "}/" + path;
				}
				else
					path = n.Id + "/" + path;
				n = n.Parent;
			}
			return path;
		}

		public static List<Node> FindEx(this Node node, string searchText)
		{
			if (searchText.Length == 0)
				return new List<Node>();

			List<Node> nodes = new List<Node>();
			// dirty recursive walk of node tree
			Action<Node> walker = null;
			walker = next => {
				try
				{
					if (next.Id != null && !next.Id.StartsWith("SKIP") && Regex.Match(next.CalcNodePath().ToLower(), searchText.ToLower()).Success)
						nodes.Add(next);
				}
				catch (System.Exception e)
				{
					Lime.Logger.Write(e.ToString());
					return;
				}

				for (int i = 0; i < next.Nodes.Count; i++)
				{
					var child = next.Nodes[i];
					if (child.Id != null && child.Id.StartsWith("SKIP"))
						continue;
					walker(child);
				}
			};
			walker(node);

			return nodes;
		}

		public static bool Permanently(this DateTime unlockedUntil)
		{
			return unlockedUntil == DateTime.MaxValue || unlockedUntil.Year >= 2500;
		}

		public static int CountEnum<T>()
		{
			return Enum.GetNames(typeof(T)).Length;
		}

		public static string LocalizeEx(string @case, string text, params object[] args)
		{
			return String.Format(LocalizeEx(@case, text), args);
		}

		public static string LocalizeEx(string @case, string text)
		{
			@case = @case.Trim();
			text = Localization.GetString(text);
			while (true)
			{
				var contextBegin = text.IndexOf("((");
				if (contextBegin == -1)
					return text;
				var contextEnd = text.IndexOf("))", contextBegin);
				if (contextEnd == -1)
					return text;
				var instances = text.Substring(contextBegin + "((".Length,
					contextEnd - contextBegin - "((".Length).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				bool found = false;
				foreach (var instance in instances)
				{
					var instanceParts = instance.Trim().Split(':');
					if (instanceParts.Length == 2)
					{
						found = instanceParts[0].Split(',').Any(k => String.Equals(k.Trim(), @case, StringComparison.OrdinalIgnoreCase));
						if (found)
						{
							var currentIndex = contextBegin - 1;
							while (currentIndex >= 0 && (Char.IsLetterOrDigit(text[currentIndex]) || text[currentIndex] == '-'))
								--currentIndex;
							text = text.Substring(0, currentIndex + 1) + instanceParts[1].Trim() + text.Substring(contextEnd + "))".Length);
							break;
						}
					}
				}
				if (!found)
					text = text.Remove(contextBegin, contextEnd + "))".Length - contextBegin);
			}
		}

		public static bool IsNaN(float value)
		{
			return float.IsNaN(value) || float.IsInfinity(value);
		}
		
		public static string FormatBytes(this long size)
		{
			if (size < 1024)
				return $"{size} bytes";
			if (size < 10 * 1024)
				return $"{size / 1024}.{(size - (size / 1024) * 1024) * 10 / 1024} Kb";
			if (size < 1024 * 1024)
				return $"{size / 1024} Kb";
			if (size < 10 * 1024 * 1024)
				return $"{size / (1024 * 1024)}.{(size - (size / (1024 * 1024)) * (1024 * 1024)) * 10 / (1024 * 1024)} Mb";
			if (size < 1024 * 1024 * 1024)
				return $"{size / (1024 * 1024)} Mb";
			if (size < 10 * (long)1024 * 1024 * 1024)
				return $"{size / (1024 * 1024 * 1024)}.{(size - (size / (1024 * 1024 * 1024)) * (1024 * 1024 * 1024)) * 10 / (1024 * 1024 * 1024)} Gb";
			return $"{size / (1024 * 1024 * 1024)} Gb";
		}
		public static void CreateListAndAdd<T>(ref List<T> list, T item)
		{
			if (list == null)
			{
				list = new List<T>();
			}
			list.Add(item);
		}

		public enum EtchTexture { Rex, ThumbUp, Idea, Gun, Exclamation, ExchangeMachine, Shuffle, IdeaExchangeMachine, ColorMachineRed }
		public static void SetEtchTexture(Widget etch, EtchTexture texture, bool animated = false)
		{
			var etchScreenMesh = etch.Find<Mesh3D>("Model3D/Screen");
			var etchTex = new SerializableTexture("Shell/Chars/Etch/EtchPics/" + texture);
			if (animated)
			{
				var etchScene = (Frame)Node.CreateFromAssetBundle("Shell/Chars/Etch/EtchScreen");
				foreach (Lime.Image etchTexNode in etchScene.Descendants.OfType<Image>())
				{
					if (etchTexNode.Id == "CustomTexture")
						etchTexNode.Texture = etchTex;
				}
				etchScene.TryRunAnimation("Show");
				var vp = (Viewport3D)etch.Descendants.OfType<Viewport3D>().First();
				vp.Updating += delta => etchScene.Update(delta);
				var presenter = SetSceneMaterialToMesh(etchScreenMesh, etchScene, null, Format.R8G8B8A8);
				vp.CompoundPresenter.Push(presenter);
				return;
			}
			SetMeshTexture(etchScreenMesh, etchTex);
		}

		private static SceneMaterialPresenter SetSceneMaterialToMesh(Mesh3D mesh, Widget scene, IntVector2? size = null, Format renderTextureFormat = Format.R8G8B8)
		{
			var commonMaterial = GetModelMaterial(mesh);
			return new SceneMaterialPresenter(commonMaterial, scene, size, renderTextureFormat);
		}

		private static void SetMeshTexture(Mesh3D mesh, ITexture texture)
		{
			var commonMaterial = GetModelMaterial(mesh);
			commonMaterial.DiffuseTexture = texture;
		}

		private static CommonMaterial GetModelMaterial(Mesh3D mesh)
		{
			var submesh = mesh.Submeshes[0];
			var mat = submesh.Material;
			if (mat != null)
			{
				if (mat is CommonMaterial)
					return (CommonMaterial)mat;
				if (mat is ReplaceableOnCloneMaterial)
				{
					var originalMaterial = (CommonMaterial)((ReplaceableOnCloneMaterial)mat).OriginalMaterial;
					submesh.Material = originalMaterial;
					return originalMaterial;
				}
			}

			throw new ArgumentException();
		}

		public static bool SafeContains<T>(this List<T> list, T item) 
		{
			return list != null && list.Contains(item);
		}

		public static float TriangleSpaceSquared(float a, float b, float c)
		{
			var p = (a + b + c) / 2;
			return p * (p - a) * (p - b) * (p - c);
		}

		public static float TriangleSpaceSquared(IntVector2 p1, IntVector2 p2, IntVector2 p3)
		{
			var ab = (p1 - p2).Length();
			var bc = (p2 - p3).Length();
			var ac = (p3 - p1).Length();

			return TriangleSpaceSquared(ab, bc, ac);
		}

		public static float Length(this IntVector2 vec)
		{
			return vec == IntVector2.Zero ? 0 : ((Vector2)vec).Length;
		}

		public static string ToBase64Sensible(byte[] inArray)
		{
#if ASSERT
			if (inArray == null)
				throw new ArgumentNullException("inArray");
#endif // ASSERT

			string base64 = Convert.ToBase64String(inArray);
			if (base64[base64.Length - 1] == '=')
			{
				if (base64[base64.Length - 2] == '=')
					return base64.Substring(0, base64.Length - 2);
				else
					return base64.Substring(0, base64.Length - 1);
			}
			return base64;
		}

		public static byte[] FromBase64Sensible(string s)
		{
#if ASSERT
			if (s == null)
				throw new ArgumentNullException("s");
#endif // ASSERT
			if (s.Length % 4 != 0)
				s += new string('=', 4 - s.Length % 4);
			return Convert.FromBase64String(s);
		}

		public static IntVector2 Sign(this IntVector2 vector)
		{
			return new IntVector2(Math.Sign(vector.X), Math.Sign(vector.Y));
		}

		public static void CutFramesAndShift(this Node node, int startFrame, int numFrames)
		{
			if (numFrames <= 0)
				return;
			var endFrame = startFrame + numFrames;
			foreach (var marker in node.Markers.ToArray())
				if (marker.Frame >= endFrame)
					marker.Frame -= numFrames;
				else if (marker.Frame > startFrame)
					node.Markers.Remove(marker);
			foreach (var subnode in node.Nodes)
				foreach (var animator in subnode.Animators)
					foreach (var key in animator.Keys.ToList())
						if (key.Frame >= endFrame)
							key.Frame -= numFrames;
						else if (key.Frame > startFrame)
							animator.Keys.Remove(key);
		}

		public static Vector2 Abs(this Vector2 vec)
		{
			return new Vector2(vec.X.Abs(), vec.Y.Abs());
		}

		public static int MaxComponent(this IntVector2 vec)
		{
			return Math.Max(vec.X, vec.Y);
		}

		public static bool IsNullOrEmpty<T>(this IList<T> list)
		{
			return (list == null || list.Count == 0);
		}

		public static bool ContainsAny<T>(this ICollection<T> list, IEnumerable<T> sequence)
		{
			if (list != null)
				foreach (var item in sequence)
					if (list.Contains(item))
						return true;
			return false;
		}

		public static IEnumerator<object> YieldUntilCanceledOrCompleted<T>(this Task<T> task)
		{
			while (!task.IsCanceled && !task.IsCompleted)
			{
				yield return null;
			}
		}

		public static IEnumerator<object> YieldUntilCanceledOrCompleted(this Task task)
		{
			while (!task.IsCanceled && !task.IsCompleted)
			{
				yield return null;
			}
		}

		public static void ResetFont(this Node node)
		{
			var text = node as IText;
			if (text != null)
			{
				text.Invalidate();
			}
		}

		public static bool IsInEditor()
		{
			return false;
		}

		public static Task ContinueWithStandard(this Task task, Action<Task> action)
		{
			return task.ContinueWith(action,
									 CancellationToken.None,
									 TaskContinuationOptions.ExecuteSynchronously,
									 TaskScheduler.FromCurrentSynchronizationContext());
		}
		
		public static Task ContinueWithStandard<T>(this Task<T> task, Action<Task<T>> action)
		{
			return task.ContinueWith(action,
									 CancellationToken.None,
									 TaskContinuationOptions.ExecuteSynchronously,
									 TaskScheduler.FromCurrentSynchronizationContext());
		}

		public static void AssimilateChildrenFixed(this ScrollView sv)
		{
			float minimalIndent = 0;
			float maximalIndent = sv.ProjectToScrollAxis(sv.Frame.Size);
			foreach (var subNode in sv.Frame.Nodes.ToArray())
				if (subNode != sv.Content)
				{
					subNode.Unlink();
					sv.Content.AddNode(subNode);
					var widget = subNode.AsWidget;
					if (widget != null)
					{
						minimalIndent = Math.Min(minimalIndent, sv.ProjectToScrollAxis(widget.Position + widget.Size * widget.Pivot));
						maximalIndent = Math.Max(maximalIndent, sv.ProjectToScrollAxis(widget.Position + widget.Size * (Vector2.One - widget.Pivot)));
					}
				}
			foreach (var subNode in sv.Content.Nodes)
			{
				var widget = subNode.AsWidget;
				if (widget != null)
					sv.SetProjectedPosition(widget, sv.ProjectToScrollAxis(widget.Position) - minimalIndent);
			}
			sv.SetProjectedPosition(sv.Content, minimalIndent);
			sv.SetProjectedSize(sv.Content, maximalIndent - minimalIndent);
		}

		/// <summary>
		/// Check, if video ad is ready to watch, or if the user is <see cref="Progress.IsUnderage"/> and <see cref="Config.UnderAgeGateRewardedVideos"/>.
		/// </summary>
		/// <returns>true if the user can watch a video and get a reward; false otherwise.</returns>
		public static bool IsAdVideoAvailable(VideoAdManager.VideoLocation location)
		{
			if (The.Progress.IsUnderage() && !The.Config.UnderAgeGateRewardedVideos)
			{
				return false;
			}
			if (VideoAdManager.IsAdReady(location))
			{
				return true;
			}
			return false;
		}

		public static void NextLifeTimeReduce(int curLives,
											  int curSecondsUntilNextLife,
											  int secondsToReduce,
											  out int newLives,
											  out int newSecondsUntilNextLife)
		{
			var maxLives = The.Progress.GetMaxLives();
			var timeLeft = curSecondsUntilNextLife - secondsToReduce;

			if (timeLeft >= 0)
			{
				newSecondsUntilNextLife = timeLeft;
				newLives = curLives;
			}
			else
			{
				var totalTimeLeft = (The.Progress.GetMaxLives() - curLives) * The.Config.LifeAddPeriod + curSecondsUntilNextLife;
				var remainTime = totalTimeLeft - secondsToReduce;
				if (remainTime > 0)
				{
					var timeCalcLeft = totalTimeLeft - secondsToReduce;
					newSecondsUntilNextLife = timeCalcLeft % The.Config.LifeAddPeriod;
					newLives = maxLives - (timeCalcLeft / The.Config.LifeAddPeriod);
				}
				else
				{
					newSecondsUntilNextLife = 0;
					newLives = maxLives;
				}
			}
		}
		
		public static void ForceFont(this SerializableCompoundFont font, string name)
		{
			font.FontNames.Remove(name);
			font.FontNames.Insert(0, name);
		}

		public static void StashPayload(GameScreen gameScreen = null)
		{
			if (SessionStash.Instance != null)
			{
				The.World.Tasks.Add(StashPayloadTask(gameScreen), null);
			}
		}

		public static IEnumerator<object> StashPayloadTask(GameScreen gameScreen)
		{
			var statGroup = new List<StatGroup>();
			statGroup.Add(new GroupStandard());
			yield return null;
			statGroup.Add(new GroupLocation(GameScreen.Instance));
			yield return null;
			statGroup.Add(new GroupUserStats(The.Progress));
			yield return null;
			statGroup.Add(new GroupBalances(null));
			yield return null;
			statGroup.Add(new GroupFlags());
			statGroup.Add(new GroupAbTest());
			yield return null;
			if (SessionStash.Instance != null)
			{
				SessionStash.Instance.Payload = statGroup.ToArray();
			}
		}

		public static void FireAddAbTest(ABTests test, ABTestGroup group)
		{
			Statistics.Kontagent.TryFireAddABTest(test, group);
		}

		public static IEnumerable<Node> EnumerateShadowsNodes(Node owner)
		{
			return owner.Descendants.Where(NodeIsShadow);
		}

		public static void ForEachShadowNode(this Node owner, Action<Node> action)
		{
			foreach (Node node in EnumerateShadowsNodes(owner))
			{
				action.Invoke(node);
			}
		}

		public static void ForEachShadowNodeSetVisible(this Node owner, bool value)
		{
			foreach (Node node in EnumerateShadowsNodes(owner))
			{
				ShadowNodeSetVisible(node, value);
			}
		}

		public static bool NodeIsShadow(Node node)
		{
			return node is FakeShadows || ((node.Components.Count > 0 && node.Components.Get<QualityRequirementsComponent>() is { } r ) &&  r.Shadows != QualityRequirements.Pass);
		}

		public static void ShadowNodeSetVisible(this Node shadow, bool value)
		{
			switch (shadow)
			{
				case Widget w:
					w.Visible = value;
					break;
				case Node3D n:
					n.Visible = value;
					break;
				default:
					throw new ArgumentException(nameof(shadow));
			}
		}

		public static void ShadowNodeSetColor(this Node shadow, Color4 value)
		{
			switch (shadow)
			{
				case Widget w:
					w.Color = value;
					break;
				case Node3D n:
					n.Color = value;
					break;
				default:
					throw new ArgumentException(nameof(shadow));
			}
		}

		public static bool ShadowNodeGetVisible(this Node shadow)
		{
			switch (shadow)
			{
				case Widget w:
					return w.Visible;
				case Node3D n:
					return n.Visible;
				default:
					throw new ArgumentException(nameof(shadow));
			}
		}

		public static Color4 ShadowNodeGetColor(this Node shadow)
		{
			switch (shadow)
			{
				case Widget w:
					return w.Color;
				case Node3D n:
					return n.Color;
				default:
					throw new ArgumentException(nameof(shadow));
			}
		}

		private static void DumpWidgetTree()
		{
		}
	}
}
