using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Lime;

namespace Match
{
	/// <summary>
	/// One level (one tier of a tier pack): goals, limits and options, then the board.
	/// The text form is one "field: value" line per option that differs from its default, the
	/// field name being the key, followed by the board as LogicBoard saves it (optional
	/// "(Size ...)" header, separator, "|...|" rows, separator, trailer lines). The level ends
	/// with an empty line, the end of the text or a following "Tier" header.
	/// </summary>
	public class LevelInfo
	{
		public Guid StatisticsKey;
		public bool IsHard;
		public int difficulty;
		public int directorStrategy;

		public int turnLimit;
		public int timeLimit;
		public int scoreGoal;
		public int resource1Goal;
		public int resource2Goal;
		public int resource3Goal;
		/// <summary>
		/// Marble kinds are saved 1-based, as digits of <see cref="items"/>; see
		/// <see cref="TransformSavedItemKind"/>. Zero means no marble goal.
		/// </summary>
		public int MarbleKindGoal;
		public int MarbleCountGoal;
		public int MarbleKindGoal2;
		public int MarbleCountGoal2;
		public int LineBonusGoal;
		public int BombBonusGoal;
		public int KiteBonusGoal;
		public int LightningBonusGoal;
		public int TrashGoal;
		public int ObstacleGoal;
		public int WaffleGoal;
		public int IceGoal;
		public int WallGoal;
		public bool SandGoal;
		public bool DesertGoal;

		/// <summary>
		/// Marbles that may spawn, one character a kind as PlayBoard.SetAllowedItems reads them.
		/// </summary>
		public string items;
		public int trashPeriod;
		public SpawnControl spawnControl;
		public string Cornerstone;
		public int stones;
		public int stoneInterval;
		public int blockerBombs;
		public int blockerBombInterval;
		public int blockerBombCapacity;
		public int tornados;
		public int mysteryBagPeriod;
		/// <summary>
		/// Null leaves the board to take the spawns unlocked by the player's progress.
		/// </summary>
		public MysteryBagSpawnSet mysteryBagSpawns;
		public int scoreMultiplier = 1;
		public int extraBoards;
		public string tutorials1;
		public string tutorials2;
		public bool levelBoostersDisabled;
		public bool noMusic;
		public int hold1stLongboardAreaForMoves;
		public bool isLongboardPreviewSkipped;

		private string board = "";

		public bool IsKbLevel { get; set; }
		public bool IsBranchLevel { get; set; }
		public string FileName { get; set; }

		/// <summary>
		/// Stable over runs: a hash of the level's saved text.
		/// </summary>
		public int Hash
		{
			get
			{
				var text = SaveToString();
				unchecked {
					uint hash = 2166136261;
					foreach (var c in text) {
						hash = (hash ^ c) * 16777619;
					}
					return (int)hash;
				}
			}
		}

		public int NumNonResourceMarbles
		{
			get
			{
				if (string.IsNullOrEmpty(items)) {
					return 0;
				}
				return items.Select(PlayBoard.CharToItem).Distinct().Count(kind => new Item { kind = kind }.IsNotResourceMarble);
			}
		}

		public static ItemKind TransformSavedItemKind(int savedKind)
		{
			return ItemKind.ItemMarble1 + (savedKind - 1);
		}

		private static IEnumerable<FieldInfo> SavedFields =>
			typeof(LevelInfo).GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken);

		public static LevelInfo LoadLevel(Stream stream)
		{
			using (var reader = new StreamReader(stream)) {
				return LoadLevelAndFinish(reader);
			}
		}

		public static LevelInfo LoadLevel(string text)
		{
			using (var reader = new StringReader(text)) {
				return LoadLevelAndFinish(reader);
			}
		}

		private static LevelInfo LoadLevelAndFinish(TextReader reader)
		{
			var info = new LevelInfo();
			info.LoadLevel(reader);
			info.OnLoad();
			return info;
		}

		/// <summary>
		/// Reads one level body. The reader is left on the line after the level, so a following
		/// "Tier" header is not consumed.
		/// </summary>
		public void LoadLevel(TextReader reader)
		{
			var boardText = new StringBuilder();
			var lineNum = 0;
			while (true) {
				if (boardText.Length > 0 && reader.Peek() == 'T') {
					break;
				}
				var line = reader.ReadLine();
				if (line == null) {
					break;
				}
				lineNum++;
				if (boardText.Length > 0) {
					if (line.Length == 0) {
						break;
					}
					boardText.AppendLine(line);
				} else if (line.Length == 0 || line.StartsWith("//")) {
					continue;
				} else if (line[0] == ' ' || line[0] == '(') {
					boardText.AppendLine(line);
				} else {
					ReadField(line, lineNum);
				}
			}
			board = boardText.ToString();
		}

		private void ReadField(string line, int lineNum)
		{
			var separator = line.IndexOf(':');
			if (separator < 0) {
				Console.WriteLine("Invalid level line {0} ({1})", lineNum, line);
				return;
			}
			var key = line.Substring(0, separator).Trim();
			var value = line.Substring(separator + 1).Trim();
			var field = typeof(LevelInfo).GetField(key, BindingFlags.Public | BindingFlags.Instance);
			if (field == null) {
				Console.WriteLine("Unknown level field \"{0}\" at line {1}", key, lineNum);
				return;
			}
			if (!TryParseValue(field.FieldType, value, out var result)) {
				Console.WriteLine("Invalid value for level field \"{0}\" at line {1} ({2})", key, lineNum, line);
				return;
			}
			field.SetValue(this, result);
		}

		private static bool TryParseValue(Type type, string value, out object result)
		{
			result = null;
			if (type == typeof(string)) {
				result = value;
				return true;
			}
			if (type == typeof(int)) {
				var ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i);
				result = i;
				return ok;
			}
			if (type == typeof(float)) {
				var ok = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f);
				result = f;
				return ok;
			}
			if (type == typeof(bool)) {
				if (value == "1" || value == "0") {
					result = value == "1";
					return true;
				}
				var ok = bool.TryParse(value, out var b);
				result = b;
				return ok;
			}
			if (type == typeof(Guid)) {
				var ok = Guid.TryParse(value, out var g);
				result = g;
				return ok;
			}
			if (type.IsEnum) {
				if (Enum.TryParse(type, value, true, out var e)) {
					result = e;
					return true;
				}
				return false;
			}
			if (type == typeof(MysteryBagSpawnSet)) {
				var ok = TryParseMysteryBagSpawns(value, out var set);
				result = set;
				return ok;
			}
			return false;
		}

		private static string FormatValue(object value)
		{
			switch (value) {
			case bool b:
				return b ? "true" : "false";
			case float f:
				return f.ToString("R", CultureInfo.InvariantCulture);
			case MysteryBagSpawnSet set:
				return FormatMysteryBagSpawns(set);
			case IFormattable formattable:
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			default:
				return value.ToString();
			}
		}

		/// <summary>
		/// "Blocker 1, Bonus 3, Chain 1, Kite 2.5": the blocker and bonus weights, then each bag
		/// with its weight.
		/// </summary>
		private static bool TryParseMysteryBagSpawns(string value, out MysteryBagSpawnSet result)
		{
			result = new MysteryBagSpawnSet();
			foreach (var entry in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
				var parts = entry.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length != 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var weight)) {
					return false;
				}
				if (parts[0] == "Blocker") {
					result.BlockerSpawnWeight = weight;
				} else if (parts[0] == "Bonus") {
					result.BonusSpawnWeight = weight;
				} else if (Enum.TryParse(parts[0], out MysteryBagSpawn bag)) {
					result.Spawns.Add(Tuple.Create(bag, weight));
				} else {
					return false;
				}
			}
			return true;
		}

		private static string FormatMysteryBagSpawns(MysteryBagSpawnSet set)
		{
			var parts = new List<string> {
				"Blocker " + FormatValue(set.BlockerSpawnWeight),
				"Bonus " + FormatValue(set.BonusSpawnWeight)
			};
			parts.AddRange(set.Spawns.Select(s => s.Item1 + " " + FormatValue(s.Item2)));
			return string.Join(", ", parts);
		}

		public void SaveLevel(TextWriter writer)
		{
			var defaults = new LevelInfo();
			foreach (var field in SavedFields) {
				var value = field.GetValue(this);
				if (value == null || value.Equals(field.GetValue(defaults))) {
					continue;
				}
				writer.WriteLine("{0}: {1}", field.Name, FormatValue(value));
			}
			writer.Write(board);
			if (board.Length > 0 && !board.EndsWith("\n")) {
				writer.WriteLine();
			}
			writer.WriteLine();
		}

		private string SaveToString()
		{
			using (var writer = new StringWriter()) {
				SaveLevel(writer);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Runs when a level has been read: a level saved without a statistics key gets a new one.
		/// </summary>
		public void OnLoad()
		{
			if (StatisticsKey == Guid.Empty) {
				StatisticsKey = Guid.NewGuid();
			}
		}

		/// <summary>
		/// Builds a new board of type T from the level. The setup action runs after the cells
		/// are read and before the board is created (filled), so it can set the allowed items
		/// and other options that creation uses.
		/// </summary>
		public T GetBoard<T>(int version = LogicBoard.LatestVersion, Action<T> setup = null, bool legacyMatchAroundValue = false)
			where T : LogicBoard
		{
			var result = NewBoard<T>(version);
			result.LoadFromString(board, createAfterLoad: false);
			setup?.Invoke(result);
			result.Create();
			return result;
		}

		/// <summary>
		/// GetBoard spread over frames; the board is in result.Value when the task ends.
		/// </summary>
		public IEnumerator<object> GetBoardTask<T>(TaskResult<T> result, int version, Action<T> setup = null, bool legacyMatchAroundValue = false)
			where T : LogicBoard
		{
			var newBoard = NewBoard<T>(version);
			yield return null;
			newBoard.LoadFromString(board, createAfterLoad: false);
			setup?.Invoke(newBoard);
			yield return null;
			newBoard.Create();
			result.Value = newBoard;
		}

		private static T NewBoard<T>(int version) where T : LogicBoard
		{
			return (T)Activator.CreateInstance(typeof(T), version);
		}
	}
}
