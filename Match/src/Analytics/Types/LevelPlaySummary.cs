/*
 * Holds the metrics of one level play as properties and turns them into three outputs. WriteToJSON
 * serializes them together with the level's saved text, and SendToServer posts that JSON from a
 * pool thread. SaveToTsvFileAsync appends one tab-separated row whose header and column order both
 * come from the static TsvMap. GetMedian folds many summaries into one whose [Median] ints are
 * averaged, and GetPropertyText renders a property as display text, pairing [Goal] properties with
 * the level's target and printing MedianText placeholders on such folded summaries. The static
 * Enabled flag gates TSV output for this type and for ComboSummary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Yuzu;

namespace Match.Analytics.Types
{
    public class LevelPlaySummary
    {
	    /// <summary>
	    /// The explicit values fix each result's number, and the TSV row prints the member name,
	    /// for example WinCheat.
	    /// </summary>
	    public enum Result
	    {
		    Win = 0,
		    Lose = 1,
		    WinCheat = 2,
		    LoseCheat = 3,
	    }

	    private static readonly string settingsFile;
	    /// <summary>
	    /// Built once at type initialization from the game server address.
	    /// </summary>
	    static readonly string serverUrl = Globals.GameServer + "/bc_sandbox/register.php";

	    /// <summary>
	    /// When false, both TSV writers return at once without touching the file.
	    /// </summary>
	    public static bool Enabled;
	    public static bool IsEnabledForBot;
	    public static int SummaryCounter = 0;
	    private static Dictionary<string, string> TsvMap;

		static LevelPlaySummary()
		{
			// Each key is a TSV column header and each value a public property name read by
			// reflection. A Dictionary enumerates Keys and Values in matching order, which keeps
			// header cells and row cells aligned. Every value must name an existing property, or
			// GetProperty returns null and the row write throws.
			TsvMap = new Dictionary<string, string>
	        {
				{"Author", "UserName"},
		        {"Attempt", "Attempt"},
		        {"Level", "LevelTitle"},
		        {"Difficulty", "Difficulty"},
		        {"Tier", "LevelTier"},
		        {"Result", "LevelResult"},
		        {"Coins", "Coins"},
		        {"Res1", "Resource1Score"},
		        {"Res2", "Resource2Score"},
		        {"Res3", "Resource3Score"},
		        {"Total Res1", "TotalResource1"},
		        {"Total Res2", "TotalResource2"},
		        {"Total Res3", "TotalResource3"},
		        {"Turns used", "TurnsUsed"},
		        {"Turns left", "TurnsLeft"},
		        {"Total moves", "TotalMoves"},
		        {"Elapsed time", "ElapsedTime"},
		        {"Time left", "TimeLeft"},
		        {"Real world elapsed time", "RealWorldElapsedTimeSeconds"},
				{"Total time", "TotalTime"},
		        {"Moves score", "MovesScore"},
		        {"Greedy Turn or Hammer", "OneTurnOrHammerToWin"},
		        {"Total Score", "Score"},
		        {"Tiles", "TileScore"},
		        {"Cornerstones", "CornerstoneScore"},
		        {"LinesHoriz", "EarnedHorizontalLines"},
		        {"LinesVert", "EarnedVerticalLines"},
		        {"Kites", "EarnedKites"},
		        {"AreaBombs", "EarnedBomb3x3Bonuses"},
		        {"Lightnings", "EarnedLightningBonuses"},
		        {"Shuffles", "ShufflesCount"},
		        {"Lack of moves", "LackOfMovesCount"},
		        {"ExtraTurns", "ExtraTurns"},
		        {"Remaining Goals", "RemainingGoals"},
		        {"Used boosters", "UsedBoosters"},
		        {"Initial goals", "InitialGoals"},
		        {"Goal completion", "GoalCompletion"},
		        {"Goal completion %", "GoalCompletionPercent"},
		        {"Director strategy", "DirectorStrategy"},
		        {"Director scenario", "DirectorScenario"},
		        {"AB Test Group", "ABTestGroup"},
		        {"Has Salt", "HasSalt"},
		        {"Is Hard", "IsHard"},
		        {"Timestamp", "Timestamp"},
	        };

		    settingsFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "spaceranger-levelplaysummary.xml");
		}

	    /// <summary>
	    /// Counts per booster type. UsedBoosters renders each entry as "Key: Value", joined by
	    /// comma and space.
	    /// </summary>
	    public Dictionary<PowerUpType, int> BoosterTracker = new Dictionary<PowerUpType, int>();

	    public static void SaveSettings()
	    {
	    }

	    public static void LoadSettings()
	    {
	    }

	    public LevelPlaySummary()
	    {
	    }

	    /// <summary>
	    /// Level is required because WriteToJSON and the goal lookups dereference it. The
	    /// parameterless constructor leaves it null for use by GetMedian and deserialization.
	    /// </summary>
	    public LevelPlaySummary(LevelInfo level)
		{
			if (level == null)
				throw new ArgumentNullException("level");

			MachineName = "Android " + Android.OS.Build.Brand + " " + Android.OS.Build.Device;
			UserName = Statistics.Kontagent.GetRaveId();
			Level = level;
		}

		/// <summary>
		/// Enumerates the collection once for Count and again for every [Median] property.
		/// </summary>
		public static LevelPlaySummary GetMedian(IEnumerable<LevelPlaySummary> collection)
		{
			var properties = typeof(LevelPlaySummary).GetProperties().Where(
				p => p.GetCustomAttributes(typeof(MedianAttribute), false).Length > 0).ToArray();
			// IsMedian makes GetPropertyText print each MedianText placeholder instead of the real
			// value.
			var medianSummary = new LevelPlaySummary { IsMedian = true };
			var count = collection.Count();

			foreach (var p in properties)
			{
				if (p.PropertyType == typeof(int))
				{
					double sum = 0;
					foreach (var lvl in collection)
						sum += (int)p.GetValue(lvl, null);

					// The result is the mean truncated toward zero: scores 10, 11 and 13 give 34 /
					// 3 = 11.33, stored as 11.
					var median = (int)(sum / count);
					p.SetValue(medianSummary, median, null);
				}
				else
				{
					// Any [Median] property that is not int stops the whole fold. Every one marked
					// here is int.
					throw new NotImplementedException("Unknown property type");
				}
			}

			return medianSummary;
		}
		
		/// <summary>
		/// Needs a non-null Level. It also overwrites BuildVersion, LevelGuid, LevelStamp and
		/// LevelData before serializing.
		/// </summary>
		public string WriteToJSON()
		{
			var levels = new List<LevelInfo>();
			levels.Add(Level);
			var resCodes = new Dictionary<int, int>();
			string data;
			using (var stream = new MemoryStream())
			{
				var streamWriter = new StreamWriter(stream);
				Level.SaveLevel(streamWriter);
				// Flushing pushes the buffered level text into the memory stream, and rewinding
				// lets the reader start from the first byte. Without both, data would come back
				// empty or partial.
				streamWriter.Flush();
				stream.Position = 0;
				using (var reader = new StreamReader(stream))
				{
					data = reader.ReadToEnd();
				}
				streamWriter.Dispose();
			}

			// Produces text like "1.2(345)" from the application's version and build number.
			BuildVersion = $"{The.Application.GetVersion()}({The.Application.GetBuildNumber()})";
			LevelGuid = Level.StatisticsKey.ToString();
			LevelStamp = Level.Hash;
			LevelData = data;

		    return YuzuWrapper.WriteObjectToString(this, YuzuWrapper.Format.JSON);
		}

	    /// <summary>
	    /// The JSON is built on the calling thread, so the snapshot reflects the current values.
	    /// Only the network post runs on the pool.
	    /// </summary>
	    public void SendToServer() {
		    // Send json results to the server
		    var json = WriteToJSON();
		    System.Threading.ThreadPool.QueueUserWorkItem(a => SendToServer(json, serverUrl));
	    }

	    public async Task SaveToTsvFileAsync()
	    {
		    if (!Enabled)
			    return;

		    // Only a null argument falls back to statistics.tsv. Rows are always appended and the
		    // file is never truncated.
		    var output = The.Application.CommandLineArguments.StatisticsFile ?? "statistics.tsv";

		    using (var writer = File.AppendText(output))
		    {
			    // The header is written only when the file is empty, so later calls add data rows
			    // under the same header.
			    if (writer.BaseStream.Length == 0)
				    await writer.WriteLineAsync(string.Join("\t", TsvMap.Keys));

			    var sb = new StringBuilder();
			    foreach (var propertyName in TsvMap.Values)
			    {
				    object value = GetType().GetProperty(propertyName).GetValue(this);
				    // An empty string becomes '-' so the cell is visible. A null string fails the
				    // type test and is appended as an empty cell.
				    if (value is string && string.IsNullOrEmpty((string)value))
					    value = '-';

				    // Timestamps are written in local time as day.month.year with 24-hour time.
				    // Other values use their default ToString, which gives enum names and
				    // True/False for bools.
				    if (value is DateTimeOffset)
					    sb.Append(((DateTimeOffset)value).LocalDateTime.ToString("dd.MM.yyyy HH:mm:ss"));
				    else
					    sb.Append(value);
				    // Each row ends with a trailing tab after its last cell.
				    sb.Append('\t');
			    }

			    await writer.WriteLineAsync(sb.ToString());
		    }
	    }

		/// <summary>
		/// Does nothing unless cheats are enabled. The response body, or the exception message on a
		/// non-Ok status, goes to the console.
		/// </summary>
		private static async void SendToServer(string json, string url)
	    {
		    if (!Match.Globals.CheatsEnabled)
			    return;

		    Lime.Logger.Write("Send level statistic to " + url);
		    var result = await The.HttpClient.PostString(url, json, System.Threading.CancellationToken.None);
		    if (result.Status == GameHttpClient.StatusCode.Ok)
		    {
			    System.Console.WriteLine(result.Value);
		    }
		    else
		    {
			    System.Console.WriteLine("Level statistics didn't sent: " + result.Exception.Message);
		    }
	    }
		
	    /// <summary>
	    /// Looks up the name in the [Goal] attribute in this order: a field on Level, a field on
	    /// this summary, a property on Level, then a property on this summary. The first match
	    /// wins. For example, TileScore's "TilesGoal" resolves to this summary's TilesGoal property
	    /// when Level has no member of that name. It throws if nothing matches or the attribute is
	    /// absent.
	    /// </summary>
	    private object GetGoalValue(PropertyInfo property)
		{
			var goal = property.GetCustomAttributes(typeof(GoalAttribute), false).FirstOrDefault() as GoalAttribute;
			if (goal != null)
			{
				var field = Level.GetType().GetField(goal.Value);
				if (field != null)
					return field.GetValue(Level);

				field = GetType().GetField(goal.Value);
				if (field != null)
					return field.GetValue(this);

				var prop = Level.GetType().GetProperty(goal.Value);
				if (prop != null)
					return prop.GetValue(Level, null);

				prop = GetType().GetProperty(goal.Value);
				if (prop != null)
					return prop.GetValue(this, null);

				throw new ArgumentException(string.Format("There is no field ot property '{0}' in the Level or this", goal.Value));
			}

			throw new InvalidOperationException("There is no Goal attribute");
		}

		/// <summary>
		/// Converts text into int, string, DateTime or DateTimeOffset properties. A malformed int
		/// throws from int.Parse, while a malformed date leaves the property unchanged. Any other
		/// property type throws.
		/// </summary>
		private void SetProperty(PropertyInfo property, string value)
		{
			if (property.PropertyType == typeof(int))
			{
				property.SetValue(this, int.Parse(value), null);
			}
			else if (property.PropertyType == typeof(string))
			{
				property.SetValue(this, value, null);
			}
			else if (property.PropertyType == typeof(DateTime))
			{
				DateTime dateResult;
				if (DateTime.TryParse(value, out dateResult))
					property.SetValue(this, dateResult, null);
			}
			else if (property.PropertyType == typeof(DateTimeOffset))
			{
				DateTimeOffset dateResult;
				if (DateTimeOffset.TryParse(value, out dateResult))
					property.SetValue(this, dateResult, null);
			}
			else
			{
				throw new NotImplementedException(
					string.Format("Not implemented SetProperty for type '{0}'", property.PropertyType.Name));
			}
		}

		/// <summary>
		/// The YuzuMember name is the key each property gets in the JSON built by WriteToJSON.
		/// </summary>
		[YuzuMember("buildversion")]
	    public string BuildVersion { get; set; }
	    [YuzuMember("levelguid")]
	    public string LevelGuid { get; set; }
	    [YuzuMember("levelstamp")]
	    public int LevelStamp { get; set; }
	    [YuzuMember("leveldata")]
	    public string LevelData { get; set; }
	    [YuzuMember("machinename")]
	    [TableColumn("Computer name")]
	    [MedianText("")]
	    public string MachineName { get; set; }
	    [YuzuMember("username")]
	    [TableColumn("Player name")]
	    [MedianText("")]
	    public string UserName { get; set; }
	    [TableColumn("Finish reasons")]
	    [MedianText("")]
	    public FinishReasonFlags FinishReasonsDescription { get; set; }
	    [YuzuMember("finishreasons")]
	    public int FinishReasons { get { return (int)FinishReasonsDescription; } set { FinishReasonsDescription = (FinishReasonFlags)value; } }
	    public LevelInfo Level { get; private set; }
	    [Goal("scoreGoal")]
	    [YuzuMember("score")]
		[TableColumn("Score")]
	    [Median()]
	    public int Score { get; set; }
	    [YuzuMember("oneturnorhammertowin")]
	    [TableColumn("OneTurnOrHammerToWin")]
	    public int OneTurnOrHammerToWin { get; set; }
	    [Goal("resource1Goal")]
		[YuzuMember("resource1score")]
		[TableColumn("Resource 1 score")]
		[Median()]
		public int Resource1Score { get; set; }
		[Goal("resource2Goal")]
		[YuzuMember("resource2score")]
		[TableColumn("Resource 2 score")]
		[Median()]
		public int Resource2Score { get; set; }
		[Goal("resource3Goal")]
		[YuzuMember("resource3score")]
		[TableColumn("Resource 3 score")]
		[Median()]
		public int Resource3Score { get; set; }
		[Goal("stones")]
		[YuzuMember("cornerstonescore")]
		[TableColumn("Cornerstones")]
		[Median()]
		public int CornerstoneScore { get; set; }
	    /// <summary>
	    /// The goal name matches the TilesGoal property below, which GetGoalValue can fall back to.
	    /// </summary>
	    [Goal("TilesGoal")]
		[YuzuMember("tilescore")]
		[TableColumn("Tiles")]
		[Median()]
		public int TileScore { get; set; }
		public int TilesGoal { get; set; }
		/// <summary>
		/// TurnsLeft and TurnsUsed are both shown against the level's turnLimit.
		/// </summary>
		[Goal("turnLimit")]
		[YuzuMember("turnsleft")]
		[TableColumn("Turns left")]
		[Median()]
		public int TurnsLeft { get; set; }
	    [YuzuMember("totalmoves")]
	    public int TotalMoves { get; set; }
	    public int TotalTime { get; set; }
	    [Goal("turnLimit")]
		[YuzuMember("turnsused")]
		[TableColumn("Turns")]
		[Median()]
		public int TurnsUsed { get; set; }
		[Goal("timeLimit")]
		[YuzuMember("elapsedtime")]
		[TableColumn("Elapsed time")]
		[Median()]
		public int ElapsedTime { get; set; }
		[YuzuMember("shuffles")]
		[TableColumn("Shuffles")]
		[Median()]
		public int ShufflesCount { get; set; }
		[YuzuMember("earnedlinearbonuses")]
		[TableColumn("Earned linear bonuses")]
		[Median()]
		public int EarnedLinearBonuses { get; set; }
		public int TotalSeenMarbles { get; set; }
		public int TotalDroppedMarbles { get; set; }
		public int TotalMarbleMatches { get; set; }
		public int TotalBoardSpaces { get; set; }
		public int TotalSeenBonuses { get; set; }
		public int UsedLineBonuses { get; set; }
		public int UsedKiteBonuses { get; set; }
		public int UsedBombBonuses { get; set; }
		public int UsedLightningBonuses { get; set; }
		public int CreatedLineBonuses { get; set; }
		public int CreatedKiteBonuses { get; set; }
		public int CreatedBombBonuses { get; set; }
		public int CreatedLightningBonuses { get; set; }
		[YuzuMember("earnedbombbonuses")]
		[TableColumn("Earned bomb 3x3 bonuses")]
		[Median()]
		public int EarnedBomb3x3Bonuses { get; set; }
		[YuzuMember("earnedlightningbonuses")]
		[Median()]
		public int EarnedLightningBonuses { get; set; }
		[YuzuMember("usedlightningonlightning")]
		[TableColumn("Used lightning on lightning")]
		[Median()]
		public int UsedLightningOnLightningBonus { get; set; }
		public int UsedLightningOnBonus { get; set; }
		[YuzuMember("usedbonusonmarble")]
		[TableColumn("Used bonus on marble")]
		[Median()]
		public int UsedBonusOnMarble { get; set; }
		[YuzuMember("usedbonusonbonus")]
		[TableColumn("Used bonus on bonus")]
		[Median()]
		public int UsedBonusOnBonus { get; set; }
		[YuzuMember("cheats")]
		[TableColumn("Cheats used")]
		[Median()]
		public int CheatsUsed { get; set; }
		[YuzuMember("boardstate")]
		public string BoardState { get; set; }
		[TableColumn("Date/Time")]
		[MedianText("")]
		public DateTimeOffset Timestamp { get; set; }

		public string LevelSerialized { get; private set; }
	    public bool IsMedian { get; private set; }

		/// <summary>
		/// A folded median summary returns the MedianText placeholder, or "null" if its text is
		/// null. Otherwise the value is read by reflection, with DateTime converted to local time.
		/// Timestamp is a DateTimeOffset, so it takes the plain branch.
		/// </summary>
		public string GetPropertyText(PropertyInfo property)
		{
			var attrs = property.GetCustomAttributes(typeof(MedianTextAttribute), false);
			var attr = attrs.FirstOrDefault() as MedianTextAttribute;
			if (IsMedian && attr != null)
				return attr.Text ?? "null";

			object value;
			if (property.PropertyType == typeof(DateTime))
			{
				var res = (DateTime)property.GetValue(this, null);
				value = res.ToLocalTime().ToString("dd/MM/yy H:mm:ss");
			}
			else
			{
				value = property.GetValue(this, null);
			}

			// Goal pairing only happens when Level is set. For example, Score 1200 with a goal of
			// 1500 gives "1200/1500", while a goal that parses as 0 gives just "1200". A goal that
			// is not an integer is still shown as "value/goal".
			if (property.GetCustomAttributes(typeof(GoalAttribute), false).FirstOrDefault() is GoalAttribute && Level != null)
			{
				var goal = GetGoalValue(property);
				int res;
				if (int.TryParse(goal.ToString(), out res))
				{
					if (res == 0)
						return value.ToString();

					return string.Format("{0}/{1}", value, goal);
				}

				return string.Format("{0}/{1}", value, goal);
	        }

	        // A null value renders as an empty string.
	        return (value == null ? "" : value.ToString()) ?? "";
        }

	    public int Attempt { get; set; }
	    public int Difficulty { get; set; }
	    public string LevelTitle { get; set; }
	    public int LevelTier { get; set; }
	    public Result LevelResult { get; set; }
	    public int Coins { get; set; }
		public int MovesScore { get; set; }
		[YuzuMember("remaininggoals")]
		public string RemainingGoals { get; set; }
		public int EarnedHorizontalLines { get; set; }
        public int EarnedVerticalLines { get; set; }
        public int EarnedKites { get; set; }
		[YuzuMember("usedboosters")]
		public string UsedBoosters
	    {
		    get
		    {
			    // An empty tracker yields an empty string. The TSV writer then shows it as '-'.
			    return string.Join(", ", BoosterTracker.Select(item => string.Format("{0}: {1}", item.Key, item.Value)));
		    }
	    }

		public int TotalResource1 { get; set; }
        public int TotalResource2 { get; set; }
        public int TotalResource3 { get; set; }
        public int ExtraTurns { get; set; }
        [YuzuMember("lackofmovescount")]
        public int LackOfMovesCount { get; set; }
        [YuzuMember("initialgoals")]
        public string InitialGoals { get; set; }
        [YuzuMember("goalcompletion")]
        public string GoalCompletion { get; set; }
        [YuzuMember("goalcompletionpercent")]
        public int GoalCompletionPercent { get; set; }
        public int TimeLeft { get; set; }
		/// <summary>
		/// Serialized under its own key. GameClockElapsedTimeSeconds below has no YuzuMember and is
		/// not in TsvMap.
		/// </summary>
		[YuzuMember("realworldelapsedtimeseconds")]
		public int RealWorldElapsedTimeSeconds { get; set; }
		public int GameClockElapsedTimeSeconds { get; set; }
	    public string DirectorStrategy { get; set; }
	    [YuzuMember("directorscenario")]
	    public string DirectorScenario { get; set; }
	    [YuzuMember("abtestgroup")]
	    public string ABTestGroup { get; set; }
	    /// <summary>
	    /// Unlike the other YuzuMember keys, these two keep their capitalized names in the JSON.
	    /// </summary>
	    [YuzuMember("HasSalt")]
	    public bool HasSalt { get; set; }
	    [YuzuMember("IsHard")]
		public bool IsHard { get; set; }
		public int TotalMatchAroundDamage { get; set; }

		public int RemovedGalantine { get; set; }

		public int RemovedGalantineEggs { get; set; }
    }
}
