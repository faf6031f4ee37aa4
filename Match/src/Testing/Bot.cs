/*
 * Plays the current level automatically by brute force. Once the board settles, it saves the
 * position into SavedCheckpoint and measures it with CalculateMoveMetrics. It then plays each
 * found move as a test turn, scores the settled result with CalcTurnMerits, and restores the
 * checkpoint before trying the next move. After every move has been scored, one is picked
 * according to BotConfig.Strength and played as the real turn. All state is static and shared:
 * Start or RunBatch set it up, Update must run every frame and OnBoardUpdate on board updates for
 * play to advance, and GsLevelCompleted ends each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lime;
using Match.Analytics.Types;
using Match.ScreensAndDialogs.GameScreen;
using Toolbox = Match.Toolbox;

namespace Match.Testing
{
	public static class Bot
	{
		/// <summary>
		/// Multipliers for the move-scoring terms, each starting at 1. LoadBotConfig overwrites any
		/// public field whose name exactly matches a config line, so renaming a field quietly
		/// detaches it from existing config files.
		/// </summary>
		public class BotConfig
		{
			/// <summary>
			/// Target strictness of the move choice in OnBoardUpdate. At 1 the highest-weighted
			/// move is always chosen, and lower values let weaker moves through. On boards with a
			/// modified fall direction, GravityRate is added with a cap of 1: BotStrength 0.6 and
			/// GravityRate 0.3 give 0.9. It reads the static board, so it has meaning only while a
			/// run is set up.
			/// </summary>
			public double Strength
			{
				get
				{
					if (board.haveModifiedFallDirection) 
					{
						return Math.Min(1.0, BotStrength + Bot.Config.GravityRate);
					}
					return BotStrength;
				}
			}

			public double DropWeight = 1;

			public double MatchAroundWeight = 1;

			public double TilesWeight = 1;

			public double HiddenObjectWeight = 1;

			public double MarbleWeight = 1;

			/// <summary>
			/// Used only while an uncompleted Score goal exists; otherwise score gains are scaled
			/// by a fixed 0.001.
			/// </summary>
			public double ScoreWeight = 1;

			public double TimeWeight = 1;

			/// <summary>
			/// Like the four Cleaver pair weights after it and KiteVsKite, this is replaced by 1 in
			/// CalcTurnMerits when gs.TurnsLeft is 0.
			/// </summary>
			public double CleaverCountWeight = 1;

			public double CleaverVsCleaver = 1;

			public double CleaverVsAreaBombWeight = 1;

			public double CleaverVsLineSwap = 1;

			public double CleaverVsKite = 1;

			public double AreaBombWeight = 1;

			public double AreaBombVsAreaBombSwap = 1;

			public double AreaBombVsLineSwap = 1;

			public double AreaBombVsKiteSwap = 1;

			public double LinesWeight = 1;

			public double LineVsKiteSwap = 1;

			public double LineVsLineSwap = 1;

			public double KiteWeight = 1;

			public double KiteVsKite = 1;

			public double ButterWeight = 1;

			public double EggsWeight = 1;

			public double TimedMarblesWeight = 1;

			public double AllBlockersWeight = 1;

			public double BreakableWalls = 1;

			public double ObstacleWeight = 1;

			/// <summary>
			/// Applied in full only while an uncompleted Trash goal exists; otherwise half of it is
			/// used.
			/// </summary>
			public double TrashWeight = 1;

			/// <summary>
			/// Base for the Strength property; a config line can set this field but not Strength
			/// itself.
			/// </summary>
			public double BotStrength = 1;

			/// <summary>
			/// Extra factor on bonus-creation terms while an uncompleted goal asks for that bonus
			/// kind, and on progress of an open BonusLightning goal.
			/// </summary>
			public double BonusInGoal = 1;

			/// <summary>
			/// Seconds taken off the saved time limit every time LoadCheckpoint restores the board,
			/// so each search costs the clock one move's time.
			/// </summary>
			public double TimeForOneMove = 1;

			public double WafflesWeight = 1;

			/// <summary>
			/// Rewards moves after which more cells hold an item.
			/// </summary>
			public double BoardFillingWeight = 1;

			/// <summary>
			/// Added to BotStrength by Strength on boards whose fall direction is modified.
			/// </summary>
			public double GravityRate = 1;

			public double WalkersWeight = 1;

			/// <summary>
			/// Flat amount added for each goal that a test move newly completes.
			/// </summary>
			public double GoalCompleted = 1;
		}

		/// <summary>
		/// Counts taken from one board state. CalcTurnMerits compares the counts after a test move
		/// with lastTurnMetrics, taken before the search, and rewards only changes in the
		/// favourable direction. Bonus, pair, filling and walker counts should rise; hit-point,
		/// blocker and distance counts should fall.
		/// </summary>
		private class BoardMetrics
		{
			public int LightningCount { get; set; } = 0;

			/// <summary>
			/// Pair counters hold adjacent bonus pairs that could be swapped together; each pair is
			/// counted once because the scan looks only right and down from a bonus.
			/// </summary>
			public int LightningVsKite { get; set; } = 0;

			public int LightningVsLightning { get; set; } = 0;

			public int LightningVsAreaBombSwapCount { get; set; } = 0;

			public int LightningVsLineSwapCount { get; set; } = 0;

			public int AreaBombs { get; set; } = 0;

			public int AreaBombVsAreaBombSwapCount { get; set; } = 0;

			public int AreaBombVsLineSwapCount { get; set; } = 0;

			public int AreaBombVsKiteSwapCount { get; set; } = 0;

			public int Lines { get; set; } = 0;

			public int LineVsKiteSwapCount { get; set; } = 0;

			public int LineVsLineSwapCount { get; set; } = 0;

			public int Kites { get; set; } = 0;

			public int KiteVsKite { get; set; } = 0;

			public int TimedMarbles { get; set; } = 0;

			public int Blocker { get; set; } = 0;

			public int WallScore { get; set; } = 0;

			/// <summary>
			/// Sum of path costs from every cornerstone to its target, as computed by
			/// ClearWayToCornerstoneTarget.
			/// </summary>
			public int CornerStone { get; set; } = 0;

			public int Tile { get; set; } = 0;

			public int MatchAroundCount { get; set; } = 0;

			public int HiddenObjectCount { get; set; } = 0;

			/// <summary>
			/// Unbuttered cells, excluding deep desert; stays 0 until at least one cell holds
			/// butter.
			/// </summary>
			public int CellsWithoutButter { get; set; } = 0;

			public int Eggs { get; set; } = 0;

			/// <summary>
			/// Set when any cornerstone has no path to a target; CalcTurnMerits then scores the
			/// move as 0.
			/// </summary>
			public bool AnyDropInDeadLock { get; set; } = false;

			public int Waffles { get; set; } = 0;

			public int BoardFilling { get; set; } = 0;

			public int WalkersSumOffset { get; set; } = 0;
		}

		/// <summary>
		/// Board state that SaveCheckpoint writes and LoadCheckpoint writes back, so that every
		/// test move starts from the same position. One instance, SavedCheckpoint, is reused for
		/// every search in a run.
		/// </summary>
		public class TurnCheckpoint
		{
			public Cell[,] SavedCells;

			public int[,] SavedTornadoCells;

			public List<Item> SavedBombs = new List<Item>();

			public int BombCounter;

			public int StoneCounter;

			public int StoneSpawnCounter;

			public int DesertCounter;

			public bool DesertDestroy;

			public bool SandDestroy;

			public int ExplodedKites;

			public int ExplodedLineBombs;

			public int ExplodedAreaBombs;

			public int ExplodedLightningBombs;

			public int RemovedTrashCount;

			public int RemovedObstacleCount;

			public int RemovedWaffleCount;

			public int[] MatchedMarbles;

			public int RandomSeedGlobalRng;

			public int RandomSeedLogicRng;

			public int MaxSwappingPairs;

			public float TimeLimit;

			public int CurrentScore;

			public int CurrentTurn;

			public BaffleWallsBoard Walls;

			public List<PlayBoard.Tornado> SavedTornadoes = new List<PlayBoard.Tornado>();

			public List<MatchAround> SavedMatchArounds;

			public List<HiddenObject> SavedHiddenObjects;

			/// <summary>
			/// One entry per board path: the path encoded by WalkerHelper, plus its walkers'
			/// graphic ids in walker order.
			/// </summary>
			public List<Tuple<string, List<string>>> SavedPaths;

			/// <summary>
			/// Per goal, the type, the count passed from goal.Current() and the completion flag at
			/// checkpoint time; looked up by type with FirstOrDefault.
			/// </summary>
			public List<BoardGoal> SavedGoals = new List<BoardGoal>();

			/// <summary>
			/// Waffle fill counts keyed by cell position, restored onto the cell clones by
			/// LoadCheckpoint.
			/// </summary>
			public Dictionary<Vector2, Waffle> Waffles;

			public int RemovedEggs;

			/// <summary>
			/// Only seeds the checkpoint. SavedCells and SavedTornadoes start as references to the
			/// live board's collections until SaveCheckpoint replaces them. Walls is allocated here
			/// with the board's size because SaveCheckpoint copies into it and never reallocates
			/// it.
			/// </summary>
			public TurnCheckpoint(PlayBoard board)
			{
				RandomSeedLogicRng = currentBatchLevelTry;
				RandomSeedGlobalRng = currentBatchLevelTry;
				SavedCells = board.Cells;
				SavedTornadoes = board.tornados;
				SavedMatchArounds = new List<MatchAround>(board.MatchArounds);
				SavedHiddenObjects = new List<HiddenObject>(board.HiddenObjects);
				SavedPaths = new List<Tuple<string, List<string>>>();
				Walls = new BaffleWallsBoard(board.Width, board.Height);
			}
		}

		/// <summary>
		/// One scored candidate. Cell is the left or top cell of the move, and BackMove marks a
		/// swap performed from the other cell of the pair.
		/// </summary>
		private struct BestMove
		{
			public double Weight;
			public IntVector2 Cell;
			public PlayBoard.MoveType Type;
			public bool BackMove;
		}

		public enum TryResults
		{
			Win,
			Lose,
			None
		}

		public enum TurnStateType
		{
			TestTurn,
			RealTurn,
			None
		}

		public static BotConfig Config = new BotConfig();
		/// <summary>
		/// TestTurn while a probe move is settling, RealTurn after the chosen move is played;
		/// IsFieldReady reads it through MadeTestTurn and MadeRealTurn.
		/// </summary>
		private static TurnStateType turnState = TurnStateType.None;

		private const string ReportPath = "./bot_log.txt";

		private static List<NameValuePair<LevelInfo>> levelList;

		private static Func<LevelInfo, string, GameScreen> openGameScreenFunc;

		private static int currentLevelIndex;

		private static PlayBoard board;

		private static GameScreen gs;

		/// <summary>
		/// Level name mapped to (wins, losses); RunBatch sets every listed level to zeros.
		/// </summary>
		private static Dictionary<string, Tuple<int, int>> winRateStats = new Dictionary<string, Tuple<int, int>>();

		private static GameScreen gameScreenInstance;

		private static int batchTriesPerLevel;

		/// <summary>
		/// Starts equal to batchTriesPerLevel so that the first Update of a batch rolls over onto
		/// level index 0.
		/// </summary>
		private static int currentBatchLevelTry;

		private static DateTime batchRunStartDateTime;

		/// <summary>
		/// All four neighbours, used to count missing neighbours for hit-point and hole checks.
		/// </summary>
		private static readonly IntVector2[] directions = new IntVector2[]
		{
			IntVector2.Up,
			IntVector2.Down,
			IntVector2.Left,
			IntVector2.Right
		};

		/// <summary>
		/// Only down and right, so each adjacent pair is visited from exactly one of its two cells.
		/// </summary>
		private static readonly IntVector2[] moveDirections = new IntVector2[]
		{
			IntVector2.Down,
			IntVector2.Right
		};

		/// <summary>
		/// Moves still to be tested in the current search; always consumed from the end.
		/// </summary>
		private static List<PlayBoard.FoundMove> foundMoves;

		public static bool TurboMode = true;

		/// <summary>
		/// With the next field, counts real moves that left board.TurnsMade unchanged, to detect a
		/// stalled move finder.
		/// </summary>
		private static int lastTimeTurnsMade = 0;

		private static int lastTimeTurnsMadeTheSameCount = 0;

		/// <summary>
		/// Scored test moves of the current search; cleared after the real move is played.
		/// </summary>
		private static List<BestMove> movesResults;

		/// <summary>
		/// Metrics of the position before the current search; every test result is compared against
		/// them.
		/// </summary>
		private static BoardMetrics lastTurnMetrics = new BoardMetrics();

		/// <summary>
		/// True while the test just played was the back-direction swap of a bonus pair, which keeps
		/// the move queued for its forward test.
		/// </summary>
		private static bool bonusBackMove = false;

		/// <summary>
		/// Cells with no playable neighbour, collected once per run from the starting layout.
		/// </summary>
		private static List<Cell> cellsInHoles;

		public static bool IsCheckingEconomy = false;

		/// <summary>
		/// One-based level index mapped to the Resource1 score of each won try while
		/// IsCheckingEconomy is set.
		/// </summary>
		public static Dictionary<int, List<int>> EconomyCheckResults = new Dictionary<int, List<int>>();

		public static TurnCheckpoint SavedCheckpoint;

		/// <summary>
		/// A last result other than Lose lowers the selection threshold by 0.2 on boards with more
		/// than one hidden object.
		/// </summary>
		public static TryResults LastTryResult = TryResults.None;

		/// <summary>
		/// When false, spawning is blocked during test turns so that refills cannot change what a
		/// test measures.
		/// </summary>
		public static bool SpawnModeOn = false;

		public static bool Running = false;
		private static bool _logging = false;

		public static bool IsBotTestActive = false;

		private static bool frameSkipMode;

		/// <summary>
		/// Ratio of the chosen weight to the best weight for each real move in the run; its average
		/// steers later choices toward Strength.
		/// </summary>
		public static List<double> DynamicWeight;

		public static bool BatchRunning { get; private set; }

		public static bool Logging
		{
			get
			{
				return _logging;
			}
			set
			{
				_logging = value;
			}
		}

		/// <summary>
		/// Turning the mode off restores particles and the default animation engine. Turning it on
		/// here does not install the fast engine; ToggleFrameSkipMode does that.
		/// </summary>
		public static bool FrameSkipMode
		{
			get
			{
				return frameSkipMode;
			}
			set
			{
				frameSkipMode = value;
				if (!value)
				{
					ReturnToNormalEngine();
				}
			}
		}

		/// <summary>
		/// Coroutine form of switching frame-skip off; it yields once after the switch.
		/// </summary>
		public static IEnumerator<object> TurnOffFrameSkipModeTask()
		{
			FrameSkipMode = false;
			yield return null;
		}

		public static void UpdateGameScreenInstance(GameScreen gameScreen)
		{
			gameScreenInstance = gameScreen;
		}
		public static bool MadeRealTurn
		{
			get { return Running && turnState == TurnStateType.RealTurn; }
		}

		public static bool MadeTestTurn
		{
			get { return Running && turnState == TurnStateType.TestTurn; }
		}

		/// <summary>
		/// True only in turbo mode with a bot run active, frame-skip on and the game screen as the
		/// top dialog.
		/// </summary>
		public static bool IsHitTestDetectionCanBeDisabled
		{
			get { return TurboMode && Running && FrameSkipMode && Dialog.Top is GameScreen; }
		}

		/// <summary>
		/// Writes to the console only while Logging is on.
		/// </summary>
		private static void Message(string text)
		{
			if (!Logging)
			{
				return;
			}
			Console.WriteLine("[bot] {0}", text);
		}

		/// <summary>
		/// Needs gs to be set beforehand by Start or by the batch path in Update. It attaches the
		/// completion handler, switches the board to fast configuration, and resets all per-run
		/// search state.
		/// </summary>
		private static void OnStartRun()
		{
			// If play summaries are on but not for the bot, the summary is switched on the screen;
			// otherwise the summary is tagged with the user name "Bot".
			if (LevelPlaySummary.Enabled && !LevelPlaySummary.IsEnabledForBot)
			{
				gs.SwitchLevelPlaySummaryEnabled();
			}
			else
			{
				gs.LevelPlaySummary.UserName = "Bot";
			}
			// Detaching before attaching keeps the handler attached once even when a run restarts
			// on the same screen.
			gs.LevelCompleted -= GsLevelCompleted;
			gs.LevelCompleted += GsLevelCompleted;

			board = gs.board;
			board.ConfigFast();
			// Match tips are always suppressed while the bot plays.
			board.SuppressMatchTipsFunc = delegate { return true; };
			SavedCheckpoint = new TurnCheckpoint(board);
			foundMoves = new List<PlayBoard.FoundMove>();
			movesResults = new List<BestMove>();
			bonusBackMove = false;
			cellsInHoles = BoardCellsInHoles(board.Cells);
			DynamicWeight = new List<double>();
		}

		/// <summary>
		/// Records the outcome and ends the run. In a batch, the next Update sees Running false and
		/// opens the next try.
		/// </summary>
		static void GsLevelCompleted(object sender, LevelCompleteArgs e)
		{
			if (e.IsWon)
			{
				if (IsCheckingEconomy)
				{
					// Results are keyed by one-based level index and collect one entry per won
					// try.
					if (!EconomyCheckResults.Keys.Contains(gs.levelIdentity.Index + 1))
					{
						EconomyCheckResults.Add(gs.levelIdentity.Index + 1, new List<int>());
					}

					EconomyCheckResults[gs.levelIdentity.Index + 1].Add(gs.GetResourceScore(ResourceType.Resource1));
				}
				if (BatchRunning)
				{
					// Relies on RunBatch having created an entry for every level name in the list.
					string levelName = levelList[currentLevelIndex].Name;
					Tuple<int, int> stats = winRateStats[levelName];
					winRateStats[levelName] = new Tuple<int, int>(stats.Item1 + 1, stats.Item2);
				}
				Message("won");
				LastTryResult = TryResults.Win;
			}

			if (e.IsLose)
			{
				if (BatchRunning)
				{
					string levelName = levelList[currentLevelIndex].Name;
					Tuple<int, int> stats = winRateStats[levelName];
					winRateStats[levelName] = new Tuple<int, int>(stats.Item1, stats.Item2 + 1);
				}
				Message("lost");
				LastTryResult = TryResults.Lose;
			}

			Running = false;
			OnStopRun();
		}

		/// <summary>
		/// Logs the final score, resources, turns, tiles, butter, stones, shuffles and time of the
		/// run; nothing appears unless Logging is on.
		/// </summary>
		private static void OnStopRunMessages()
		{
			if (gs.levelIdentity != null)
			{
				Message(string.Format("Name: {0}-{1} tier {2}", gs.City, gs.levelIdentity.Index + 1, gs.Tier + 1));
			}
			Message("Difficulty_level: -" + gs.previousAttempts);
			Message("Statistics Key: {0}".Format(gs.Info.StatisticsKey));
			Message("score: {0}/{1}, res1: {2}/{3}, res2: {4}/{5}, res3: {6}/{7}".Format(gs.GetScore(), gs.Info.scoreGoal, gs.GetResourceScore(ResourceType.Resource1), gs.Info.resource1Goal, gs.GetResourceScore(ResourceType.Resource2), gs.Info.resource2Goal, gs.GetResourceScore(ResourceType.Resource3), gs.Info.resource3Goal));
			if (gs.Info.scoreGoal != 0)
			{
				if ((gs.GetScore() / gs.Info.scoreGoal) >= 2f) { Message("Twice+ more Score"); }
			}
			if (gs.GetResourceScore(ResourceType.Resource1) != 0)
			{
				if (gs.Info.resource1Goal != 0)
				{
					if ((gs.GetResourceScore(ResourceType.Resource1) / gs.Info.resource1Goal) >= 2f) { Message("Twice+ more Res1"); }
				}
			}
			if (gs.GetResourceScore(ResourceType.Resource2) != 0)
			{
				if (gs.Info.resource2Goal != 0)
				{
					if ((gs.GetResourceScore(ResourceType.Resource2) / gs.Info.resource2Goal) >= 2f) { Message("Twice+ more Res2"); }
				}
			}
			if (gs.GetResourceScore(ResourceType.Resource3) != 0)
			{
				if (gs.Info.resource3Goal != 0)
				{
					if ((gs.GetResourceScore(ResourceType.Resource3) / gs.Info.resource3Goal) >= 2f) { Message("Twice+ more Res3"); }
				}
			}
			if (gs.GetResourceScore(ResourceType.Resource1) >= 3000 || gs.GetResourceScore(ResourceType.Resource2) >= 3000 || gs.GetResourceScore(ResourceType.Resource3) >= 3000)
			{
				Message("[WARNING]:Too much resources");
			}
			Message("Turns: {0}/{1}".Format(gs.GetTurnLimit() - gs.GetTurnsLeft(), gs.GetTurnLimit()));
			// Warns when at least half the turns were left: limit 30 with 15 left gives 2, which
			// is logged.
			if (gs.GetTurnLimit() != 0 && gs.GetTurnsLeft() != 0)
			{
				if ((gs.GetTurnLimit() / gs.GetTurnsLeft()) <= 2f) { Message("Too much TurnLimit"); }
			}
			Message("Tiles: {0}/{1}".Format(gs.GetCleanedTiles(), gs.GetClearTilesGoal()));
			Message("butter: {0}/{1}".Format(gs.GetTilesFilledWithButter(), gs.GetButterGoal()));
			Message("Stones: {0}/{1}".Format(gs.GetDeliveredStones(), gs.GetDeliverStoneGoal()));
			Message("Reshuffle Count: {0}".Format(gs.LevelPlaySummary.ShufflesCount));
			if (gs.Info.timeLimit > 0)
			{
				Message("Time: {0}/{1}".Format(gs.timeLimit, gs.Info.timeLimit));
			}
		}

		/// <summary>
		/// Drops the screen and board references. In a batch, it rewrites the stats file after
		/// every try with cumulative counts; the name comes from the batch start time, so one batch
		/// keeps one file.
		/// </summary>
		private static void OnStopRun()
		{
			if (gs != null)
			{
				OnStopRunMessages();
			}
			gs = null;
			board = null;
			if (BatchRunning)
			{
				using (var swt = File.CreateText(batchRunStartDateTime.ToString("yyyyMMdd-hhmmss-") + "batch_stats.txt"))
				{
					foreach (var wp in winRateStats)
					{
						float w = wp.Value.Item1;
						float l = wp.Value.Item2;
						swt.WriteLine("{0}, win: {1}, fail: {2}, total: {3}, winrate: {4}", wp.Key, w, l, w + l, w / (w + l));
					}
				}
			}
		}

		/// <summary>
		/// Also clears the batch inputs and statistics; it runs once the last level has used all
		/// its tries.
		/// </summary>
		private static void OnStopBatchRun()
		{
			OnStopRun();
			openGameScreenFunc = null;
			levelList = null;
			winRateStats.Clear();
		}

		/// <summary>
		/// Loads weights from BotConfig.txt when it exists; otherwise every weight keeps its
		/// default of 1.
		/// </summary>
		public static void Init()
		{
			if (CfgManager.ConfigFileExists("BotConfig.txt", false))
			{
				using (Stream stream = CfgManager.OpenConfigFileRead("BotConfig.txt", true))
				{
					LoadBotConfig(stream);
				}
			}
			else
			{
				Console.WriteLine("Error: botconfig.txt doesn't exist. All weights = 1");
			}
			SpawnModeOn = false;
		}

		/// <summary>
		/// Reads lines such as "KiteWeight: 2.5 // more kites". Text after "//" is dropped, blank
		/// lines are skipped, the line splits at the first colon, and the value must parse as a
		/// double. That example sets KiteWeight to 2.5.
		/// </summary>
		private static void LoadBotConfig(Stream stream) // This parser handles only double numbers
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                for (; ; )
                {
                    string str = reader.ReadLine();
                    if (str == null)
                        break;

                    int idx = str.IndexOf("//");
                    if (idx >= 0)
                        str = str.Substring(0, idx);
                    str = str.Trim();

                    if (str.Length == 0)
                        continue;

                    var arr = str.Split(new char[] { ':' }, 2);
                    if (arr.Length != 2)
                    {
                        Console.WriteLine("Config syntax error in line  ({0})", str);
                        continue;
                    }

                    string fieldName = arr[0].Trim();

                    double doubleVal;
                    if (double.TryParse(arr[1].Trim(), out doubleVal))
                    {
                        // Config value is numeric (double)
                        var field = Config.GetType().GetField(fieldName);
                        if (field != null)
                            field.SetValue(Config, doubleVal);
                    }
                    else
                    {
                        // double.TryParse leaves doubleVal at 0 on failure, so the message always
                        // shows 0 as the value.
                        Console.WriteLine("Line ({0}) has wrong value ({1})", str, doubleVal);
                        continue;
                    }
                }
            }
        }

		/// <summary>
		/// Prefers the screen held by the bot levels dialog and falls back to the one registered
		/// through UpdateGameScreenInstance.
		/// </summary>
		private static GameScreen ReachGameScreen()
		{
			if (LevelsBotDialog.Instance != null && LevelsBotDialog.Instance.GameScreen != null)
			{
				return LevelsBotDialog.Instance.GameScreen;
			} 
			else
			{
				return gameScreenInstance;
			}
		}

		/// <summary>
		/// Does nothing while a run or batch is active. Without a reachable screen, Running stays
		/// false and no state is set up.
		/// </summary>
		public static void Start()
		{
			if (Running || BatchRunning)
			{
				return;
			}
			gs = ReachGameScreen();
			Running = gs != null;
			if (!Running)
			{
				return;
			}
			OnStartRun();
		}

		public static void Stop()
		{
			Running = false;
			if (FrameSkipMode)
			{
				ToggleFrameSkipMode();
			}
			OnStopRun();
		}

		public static void Update(float dt)
		{
			if (The.Window.Input.WasKeyPressed(Key.I))
			{
				ToggleFrameSkipMode();
			}
			if (!Bot.Running && !BatchRunning && The.Window.Input.WasKeyPressed(Key.Y))
			{
				Start();
				return;
			}
			if (Bot.Running && The.Window.Input.WasKeyPressed(Key.Y))
			{
				Stop();
			}
			if (BatchRunning && !Running)
			{
				// With 3 tries per level, the try counter runs 0, 1, 2 on a level; the fourth
				// increment resets it to 0 and moves to the next level. A value of 0 or 1 plays
				// each level once, and an empty list ends the batch on the first frame.
				if (++currentBatchLevelTry >= batchTriesPerLevel)
				{
					currentBatchLevelTry = 0;
					if (++currentLevelIndex == levelList.Count)
					{
						// No levels left to run in batch run so we are done here
						BatchRunning = false;
						OnStopBatchRun();
						return;
					}
				}
				gs = openGameScreenFunc(levelList[currentLevelIndex].Value, levelList[currentLevelIndex].Name);
				Running = true;
				OnStartRun();
			}
		}

		/// <summary>
		/// Frame-skip can be turned on only while a run is active. On, it disables particles and
		/// installs the fast-forward animation engine; off, it restores both.
		/// </summary>
		public static void ToggleFrameSkipMode()
		{
			FrameSkipMode = !FrameSkipMode && Running;
			if (FrameSkipMode)
			{
				ParticleEmitter.GloballyEnabled = false;
				DefaultAnimationEngine.Instance = new FastForwardAnimationEngine();
			}
			else
			{
				ParticleEmitter.GloballyEnabled = true;
				DefaultAnimationEngine.Instance = new DefaultAnimationEngine();
			}
		}

		public static void ReturnToNormalEngine()
		{
			ParticleEmitter.GloballyEnabled = true;
			DefaultAnimationEngine.Instance = new DefaultAnimationEngine();
		}

		/// <summary>
		/// Prepares a batch but starts nothing itself; Update opens the first level on the next
		/// frame. It aborts with an alert when the last available city has a bundle that fails to
		/// attach.
		/// </summary>
		public static void RunBatch(List<NameValuePair<LevelInfo>> levels, Func<LevelInfo, string, GameScreen> openGameScreen, int TriesPerLevel)
		{
			City lastCity = Toolbox.EnumerateAvailableCities().Last();
			if (lastCity.GetMeta().Bundle != null && 
			              !lastCity.GetMeta().Bundle.Attach()) {
				new AlertDialog("Please download {0} assets first".Format(lastCity.Id()));
				return;
			}
			batchRunStartDateTime = DateTime.Now;
			levelList = levels;
			openGameScreenFunc = openGameScreen;
			// Index -1 with the try counter at the limit makes the first Update roll over to level
			// 0, try 0.
			currentLevelIndex = -1;
			currentBatchLevelTry = TriesPerLevel;
			Running = false;
			BatchRunning = true;
			batchTriesPerLevel = TriesPerLevel;
			foreach (var l in levelList)
			{
				winRateStats[l.Name] = new Tuple<int, int>(0, 0);
			}
		}


		private static void WriteBoardState()
		{
			board.SaveToString();
		}

		/// <summary>
		/// Returns true only when the board is fully settled: no spawn delay, no turn processing
		/// and no cell busy. In frame-skip mode it also strips item widgets on non-longboards as a
		/// side effect.
		/// </summary>
		private static bool IsFieldReady(Cell[,] cells)
		{
			if (board.blockSpawnTimer > 0 || board.processingTurn)
			{
				return false;
			}
			// After a real move completes a longboard area's local goals, it waits while further
			// areas remain, so the search runs on the next area.
			if (board.IsLongboard && gs.GetAreAllLongboardLocalGoalsComplete() && MadeRealTurn &&
				board.CurrentLongboardAreaIndex < board.LongboardActiveAreas.Count() - 1)
			{
				return false;
			}
			if (!MadeTestTurn && board.movesFinder.FoundMoves.Count == 0)
			{
				if (!board.IsLongboard || !gs.GetAreAllLongboardLocalGoalsComplete())
				{
					return false; // Current move found not by a bot
				}
			}
			for (int i = 0; i < board.Width; i++)
			{
				for (int j = 0; j < board.Height; j++)
				{
					if (cells[i, j] != null && cells[i, j].Item != null)
					{
						if (FrameSkipMode && cells[i, j].Item.widget != null // Delete item widgets in fast forward mode for it does not get in the way and prevent HitTest optimization
							&& !board.IsLongboard // Long board have trouble with clearing but it has no idle FF delay, so fast forward mode does not affect such boards
						)
						{
							cells[i, j].Item.widget.Unlink();
							cells[i, j].Item.widget = null;
						}
						if (cells[i, j].Item != null)
						{
							if (cells[i, j].Item.blockerBombCollectedItems != cells[i, j].Item.blockerBombProgress ||
								cells[i, j].state != CellState.Normal || cells[i, j].Item.autoDestroyTimer > 0 // its for overcooked bombs
							)
							{
								return false;
							}
							if (cells[i, j].lockedFromFallingTimer > 0 || // This is for longboards for now
								cells[i, j].DamagePending) // Cells cant be damaged if there is a blocker that has not been spawned yet
							{
								return false;
							}
						}
						// Beyond the checks above, any item that still has a widget, except a
						// blocker bomb, keeps the board not ready.
						if ((cells[i, j].Item.widget != null && cells[i, j].Item.kind != ItemKind.ItemBlockerBombKind) ||
							(cells[i, j].state != CellState.Normal ||
							(cells[i, j].lockedFromFallingTimer > 0 ||
							cells[i, j].Item.blockerBombCollectedItems != cells[i, j].Item.blockerBombProgress)))
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Follows gravity from a cornerstone to a cornerstone target, adding 1 plus the blocker
		/// weight for each cell left behind. For a cornerstone two cells above its target, with an
		/// unblocked start cell and an Obstacle2 cell between, the cost is 1 + 3 = 4. It fails on
		/// an unbreakable wall in the fall direction or when the fall leaves the board.
		/// </summary>
		private static bool ClearWayToCornerstoneTarget(Cell[,] cells, int x, int y, out int wayLength, LogicBoard.WallDetectionMode mode)
		{
			wayLength = 0;
			Cell cell = cells[x, y];
			while (!cell.cornerstoneTarget)
			{
				wayLength += BlockerWeight(cell.blocked) + 1;
				Cell nextCell = GetNextByGravityCell(cells, new IntVector2(cell.X, cell.Y));

				// A teleport jumps straight to its target cell without a wall check.
				if (cell.teleportTarget != LogicBoard.InvalidCell)
				{
					cell = cells[cell.teleportTarget.X, cell.teleportTarget.Y];
				}
				else if (nextCell != null)
				{
					if (board.IsWallOnDirection(cell.X, cell.Y, cell.FallDirection, mode))
					{
						return false;
					}
					cell = nextCell;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when the neighbour in the cell's fall direction is outside the board or a
		/// hole.
		/// </summary>
		private static Cell GetNextByGravityCell(Cell[,] cells, IntVector2 cell)
		{
			IntVector2 vector = cell + DirectionHelpers.ToIntVector(cells[cell.X, cell.Y].FallDirection);
			if (!IsValidCell(cells, vector.X, vector.Y))
			{
				return null;
			}
			return cells[vector.X, vector.Y];
		}

		/// <summary>
		/// Remaining layers of a blocker, from 1 to 4; every other blocker, including Empty, counts
		/// 0.
		/// </summary>
		private static int BlockerWeight(CellBlocker blocker)
		{
			switch (blocker) {
				case CellBlocker.Desert:
				case CellBlocker.Chain:
				case CellBlocker.Obstacle1:
				case CellBlocker.Sticker1:
				case CellBlocker.IceCube1:
				case CellBlocker.Galantine1:
				case CellBlocker.Galantine1Egg:
				case CellBlocker.Waffle1:
					return 1;
				case CellBlocker.Obstacle2:
				case CellBlocker.IceCube2:
				case CellBlocker.Galantine2:
				case CellBlocker.Galantine2Egg:
				case CellBlocker.DoubleChain:
				case CellBlocker.Waffle2:
					return 2;
				case CellBlocker.Obstacle3:
				case CellBlocker.Sticker3:
				case CellBlocker.IceCube3:
				case CellBlocker.Galantine3:
				case CellBlocker.Galantine3Egg:
				case CellBlocker.Waffle3:
					return 3;
				case CellBlocker.Waffle4:
					return 4;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Builds the metrics of the given cells in a single pass. Null cells and cells locked by a
		/// longboard are skipped. Board-wide totals such as hidden objects, walls, waffles and
		/// walker offsets are added after the loop.
		/// </summary>
		private static BoardMetrics CalculateMoveMetrics(Cell[,] cells)
		{
			var metrics = new BoardMetrics();
			int unbuttered = 0;
			int buttered = 0;
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					Cell cell = cells[x, y];

					if (cell == null || cell.isLockedByLongboard) continue;

					{
						metrics.Blocker += BlockerWeight(cell.blocked);

						metrics.Tile += GetTileHitPoints(cells, cell);

						if (cell.IsGalantineEgg)
						{
							metrics.Eggs += cell.GetGalantineHitPoints();
						}

						if (!cell.isLockedByLongboard)
						{
							if (cell.hasButter)
							{
								buttered++;
							}
							else
							{
								if (cell.blocked != CellBlocker.DeepDesert)
								{
									unbuttered++;
								}
							}
						}

						if (cell.Item != null)
						{
							metrics.BoardFilling++;
							// Counts only timed marbles that still have turns left and are not
							// already set to self-destruct.
							if (cell.Item.turnLimit > 0 && cell.Item.turnsLeft > 0 && cell.Item.autoDestroyTimer == 0)
							{
								metrics.TimedMarbles++;
							}
							if (cell.Item.kind == ItemKind.ItemCornerstoneKind)
							{
								int wayLength;
								if (ClearWayToCornerstoneTarget(cells, x, y, out wayLength, LogicBoard.WallDetectionMode.OnlyUnbreakable))
								{
									metrics.CornerStone += wayLength;
								}
								else
								{
									// Cornerstone is in deadlock
									metrics.AnyDropInDeadLock = true;
								}

							}
							// Bonuses under any blocker are ignored. Each bonus looks at its right
							// and lower neighbours, so a kite above an area bomb raises
							// AreaBombVsKiteSwapCount once, from the kite's side.
							if (cell.Item.kind == ItemKind.Kite && cell.blocked == CellBlocker.Empty)
							{
								metrics.Kites++;
								foreach (var dir in moveDirections)
								{
									Cell adjacentCell = board.GetCellSafe(x + dir.X, y + dir.Y);
									if (adjacentCell != null && adjacentCell.Item != null && adjacentCell.blocked == CellBlocker.Empty)
									{
										if (adjacentCell.Item.kind == ItemKind.Kite)
										{
											metrics.KiteVsKite++;
										}
										if (adjacentCell.Item.kind == ItemKind.AreaBomb)
										{
											metrics.AreaBombVsKiteSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.HorizontalBomb || adjacentCell.Item.kind == ItemKind.VerticalBomb)
										{
											metrics.LineVsKiteSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.ItemFlashBombKind)
										{
											metrics.LightningVsKite++;
										}
									}
								}
							}
							if (cell.Item.kind == ItemKind.AreaBomb && cell.blocked == CellBlocker.Empty)
							{
								metrics.AreaBombs++;
								foreach (var dir in moveDirections)
								{
									Cell adjacentCell = board.GetCellSafe(x + dir.X, y + dir.Y);
									if (adjacentCell != null && adjacentCell.Item != null && adjacentCell.blocked == CellBlocker.Empty)
									{
										if (adjacentCell.Item.kind == ItemKind.Kite)
										{
											metrics.AreaBombVsKiteSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.AreaBomb)
										{
											metrics.AreaBombVsAreaBombSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.HorizontalBomb || adjacentCell.Item.kind == ItemKind.VerticalBomb)
										{
											metrics.AreaBombVsLineSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.ItemFlashBombKind)
										{
											metrics.LightningVsAreaBombSwapCount++;
										}
									}
								}
							}
							if (cell.Item.IsLineBonus && cell.blocked == CellBlocker.Empty)
							{
								metrics.Lines++;
								foreach (var dir in moveDirections)
								{
									Cell adjacentCell = board.GetCellSafe(x + dir.X, y + dir.Y);
									if (adjacentCell != null && adjacentCell.Item != null && adjacentCell.blocked == CellBlocker.Empty)
									{
										if (adjacentCell.Item.kind == ItemKind.Kite)
										{
											metrics.LineVsKiteSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.AreaBomb)
										{
											metrics.AreaBombVsLineSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.HorizontalBomb || adjacentCell.Item.kind == ItemKind.VerticalBomb)
										{
											metrics.LineVsLineSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.ItemFlashBombKind)
										{
											metrics.LightningVsLineSwapCount++;
										}
									}
								}
							}
							if (cell.Item.kind == ItemKind.ItemFlashBombKind && cell.blocked == CellBlocker.Empty)
							{
								metrics.LightningCount++;
								foreach (var dir in moveDirections)
								{
									Cell adjacentCell = board.GetCellSafe(x + dir.X, y + dir.Y);
									if (adjacentCell != null && adjacentCell.Item != null && adjacentCell.blocked == CellBlocker.Empty)
									{
										if (adjacentCell.Item.kind == ItemKind.Kite)
										{
											metrics.LightningVsKite++;
										}
										if (adjacentCell.Item.kind == ItemKind.AreaBomb)
										{
											metrics.LightningVsAreaBombSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.HorizontalBomb || adjacentCell.Item.kind == ItemKind.VerticalBomb)
										{
											metrics.LightningVsLineSwapCount++;
										}
										if (adjacentCell.Item.kind == ItemKind.ItemFlashBombKind)
										{
											metrics.LightningVsLightning++;
										}
									}
								}
							}
						}
					}
				}
			}
			// Sum of every walker's offset along its path; CalcTurnMerits rewards moves that
			// increase it.
			metrics.WalkersSumOffset = board.Paths.SelectMany(p => p.Walkers).Sum(w => w.CurrentOffset);
			metrics.HiddenObjectCount = gs.GetHiddenObjectHitPoints();
			metrics.MatchAroundCount = gs.board.NumSpecialWalls();
			metrics.WallScore = GetBrokenWallsScore(board.BaffleWalls);
			metrics.Waffles = gs.GetWafflesHitPoints();
			// Butter progress counts only once some cell is buttered, so a board without butter
			// scores 0 here.
			metrics.CellsWithoutButter = buttered > 0 ? unbuttered : 0;
			return metrics;
		}

		/// <summary>
		/// Collects cells whose four neighbours are all off the board or null.
		/// </summary>
		private static List<Cell> BoardCellsInHoles(Cell[,] cells)
		{
			List<Cell> placesInHoles = new List<Cell>();
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					Cell cell = cells[x, y];
					if (cell != null && !IsValidCell(cells, x - 1, y) && !IsValidCell(cells, x + 1, y) && !IsValidCell(cells, x, y - 1) && !IsValidCell(cells, x, y + 1))
					{
						placesInHoles.Add(cell);
					}
				}
			}
			return placesInHoles;
		}

		/// <summary>
		/// Adds the numeric value of every horizontal and vertical wall slot; a lower total after a
		/// move means walls were damaged, which CalcTurnMerits rewards.
		/// </summary>
		private static int GetBrokenWallsScore(BaffleWallsBoard w)
		{
			int wallScore = 0;
			var array = w.horizontalWalls;
			int upperY = array.GetUpperBound(0);
			int upperX = array.GetUpperBound(1);
			for (int i = array.GetLowerBound(0); i <= upperY; i++)
			{
				for (int j = array.GetLowerBound(1); j <= upperX; j++)
				{
					var value = array[i, j];
					wallScore += (int)value;
				}
			}

			array = w.verticalWalls;
			upperX = array.GetUpperBound(0);
			upperY = array.GetUpperBound(1);
			for (int i = array.GetLowerBound(0); i <= upperX; i++)
			{
				for (int j = array.GetLowerBound(1); j <= upperY; j++)
				{
					var value = array[i, j];
					wallScore += (int)value;
				}
			}
			return wallScore;
		}

		/// <summary>
		/// Steps the bot once per settled board. On an empty queue it starts a search; after a test
		/// move it scores the result and restores the checkpoint; once the queue is used up it
		/// plays the chosen real move; otherwise it plays the next test move. One test move is
		/// evaluated per settled update.
		/// </summary>
		public static void OnBoardUpdate(float delta, Cell[,] cells)
		{
			// Bot started
			if (!IsFieldReady(board.Cells) || !board.IsFieldStatic2() || board.IsProcessingTurn() || board.IsLockedByGameScreenAnimation || board.LockedByGameScreen)
			{
				return;
			}
			// A new search saves the checkpoint and baseline metrics before listing moves, so
			// every test starts from, and is compared against, the same position.
			if (!foundMoves.Any())
			{
				OnBeginTurnSearch();
				foundMoves.AddRange(board.FindAllMoves());

				if (board.IsLongboard)
				{
					// On longboards, moves whose left or top cell is locked by the board are
					// dropped.
					foundMoves = foundMoves.Where(n => !board.Cells[n.leftTop.X, n.leftTop.Y].isLockedByLongboard).ToList();
				}
			}
			else
			{
				// Scoring must read the settled board before LoadCheckpoint overwrites it;
				// CalcTurnMerits also dequeues the tested move.
				movesResults.Add(CalcTurnMerits(cells));
				LoadCheckpoint(SavedCheckpoint, cells);
			}

			// When the finder returns nothing and no results exist, the next settled update simply
			// starts a new search.
			if (!foundMoves.Any() && !movesResults.Any())
			{
				return; // Nothing to move
			}

			if (!foundMoves.Any())
			{
				turnState = TurnStateType.RealTurn; // finding better move

				double highestWeight;
				// With more than one hidden object and no loss last try, the threshold is lowered
				// by 0.2.
				if (LastTryResult != TryResults.Lose && board.NumHiddenObjects() > 1)
				{
					highestWeight = Config.Strength - 0.2;
				}
				else { highestWeight = Config.Strength; }
				var maxWeight = movesResults.OrderByDescending(move => move.Weight).First();
				var minWeight = movesResults.OrderByDescending(move => move.Weight).Last();
				// The threshold lies a fraction (1 - strength) of the weight range below the best
				// weight. Weights 2, 5 and 10 at strength 0.75 give 10 - 8 × 0.25 = 8. At strength
				// 1 the threshold equals the best weight.
				double currentRestriction = Math.Max(minWeight.Weight, maxWeight.Weight - (maxWeight.Weight - minWeight.Weight) * (1 - highestWeight));

				var topMoves = movesResults.Where(move => move.Weight >= currentRestriction).OrderByDescending(move => move.Weight);
				var botMoves = movesResults.Where(move => move.Weight <= currentRestriction).OrderByDescending(move => move.Weight);

				// botMove is the lowest weight at or above the threshold, and topMove the highest
				// at or below it. In the example these are 10 and 5; a weight equal to the
				// threshold falls in both.
				var botMove = topMoves.Last();
				var topMove = botMoves.First();

				BestMove bestMove;

				// Without history, the candidate nearer the threshold wins: 10 is 2 away and 5 is
				// 3 away, so 10 is played. With history, an average ratio already at or above
				// strength takes the weaker candidate, and otherwise the stronger one.
				if (!DynamicWeight.Any())
				{
					if (Math.Abs(botMove.Weight - currentRestriction) <= Math.Abs(topMove.Weight - currentRestriction))
					{
						bestMove = botMove;
					}
					else
					{
						bestMove = topMove;
					}
				}
				else if (DynamicWeight.Sum() / DynamicWeight.Count() >= highestWeight)
				{
					bestMove = topMove;
				}
				else
				{
					bestMove = botMove;
				}

				// The ratio is stored for later averaging. It is not stored when the best weight
				// is 0.
				if (maxWeight.Weight != 0)
				{
					// Choosing 5 when the best is 10 stores 0.5.
					DynamicWeight.Add(bestMove.Weight/maxWeight.Weight);
				}

				// Test turns suppress losing; it is lifted so the real move can end the level.
				gs.SetSuppressLosing(false);
				string direction = bestMove.BackMove ? "Back" : "Forward";
				Message("REAL MOVE {0} at : ({1},{2}) has weight: {3} | {4}".Format(SavedCheckpoint.CurrentTurn, bestMove.Cell.X, bestMove.Cell.Y, bestMove.Weight, direction));
				Message("------------------------------------------------------------------------------------------");
				MakeMove(bestMove);
				movesResults.Clear();

				// After five real moves in a row without TurnsMade changing, the board's move
				// finder is re-run.
				int currentTurnMade = board.TurnsMade;
				if (lastTimeTurnsMade == currentTurnMade)
				{
					lastTimeTurnsMadeTheSameCount++;
					if (lastTimeTurnsMadeTheSameCount >= 5)
					{
						board.movesFinder.FindAllMoves(); // Attempt to restart movefinder
					}
				}
				else
				{
					lastTimeTurnsMadeTheSameCount = 0;
				}
				lastTimeTurnsMade = currentTurnMade;
				return;
			}
			// Spawn is blocked and losing is suppressed so a probe cannot refill the board or end
			// the level.
			turnState = TurnStateType.TestTurn; // then testing this move
			if (!SpawnModeOn)
			{
				board.BlockSpawn(true);
			}

			gs.SetSuppressLosing(true);
			bool horizontal = foundMoves.Last().type == PlayBoard.MoveType.HorizontalSwap;
			// For a bonus pair, the first pass plays the back swap and keeps the move queued. The
			// next pass flips the flag to false and plays the forward swap, so such a move gets
			// two results.
			bonusBackMove = !bonusBackMove && BackMoveAvalable(foundMoves.Last().leftTop, horizontal);
			MakeMove(foundMoves.Last(), bonusBackMove);
		}

		/// <summary>
		/// In bounds and not a hole.
		/// </summary>
		public static bool IsValidCell(Cell[,] cells, int x, int y)
		{
			return x >= 0 && x < board.Width && y >= 0 && y < board.Height && cells[x, y] != null;
		}

		/// <summary>
		/// Armour plus one for sand, multiplied by one plus the number of missing neighbours.
		/// Armour 2 with sand in a corner with two missing neighbours gives (2 + 1) × 3 = 9.
		/// </summary>
		private static int GetTileHitPoints(Cell[,] cells, Cell cell)
		{
			int result = 0;
			if (cell.armour > 0 || cell.sand)
			{
				int countMultiplier = 1;
				foreach (IntVector2 vector in directions)
				{
					countMultiplier = IsValidCell(cells, cell.X + vector.X, cell.Y + vector.Y) ? countMultiplier : countMultiplier + 1;
				}
				result += (cell.armour + (cell.sand ? 1 : 0)) * countMultiplier;
			}
			return result;
		}

		private static int GetMatchAroundHitPoints(Board board)
		{
			int thisIsWrong = 0;
			Cell[,] cells = board.Cells;
			foreach (MatchAround matchAround in board.MatchArounds)
			{
				thisIsWrong += matchAround.HitRemains;
				foreach (IntVector2 vector in matchAround.Cells)
				{
					foreach (IntVector2 dir in directions)
					{
						if (!IsValidCell(cells, vector.X + dir.X, vector.Y + dir.Y))
						{
							thisIsWrong++;
						}
					}
				}
			}
			return thisIsWrong;
		}

		private static double GetKiteRate()
		{
			int cellShieldsCount = 0;
			foreach (Cell cellInHole in cellsInHoles)
			{
				cellShieldsCount += cellInHole.armour;
				if (cellInHole.IsGalantineEgg)
				{
					cellShieldsCount += cellInHole.GetGalantineHitPoints();
				}
				cellShieldsCount += (cellInHole.sand ? 1 : 0);
			}

			var tempResult = CalcRank(gs.GetEggsHitPoints() + gs.GetTilesHitPoints() - cellShieldsCount, cellShieldsCount);

			if (tempResult > 1)
				return tempResult * 6;
			else
				return 1;
		}

		/// <summary>
		/// Compares two double values.
		/// </summary>
		/// <param name="lastTurnValue">Last turn value.</param>
		/// <param name="currentTurnValue">Current turn value.</param>
		/// <returns>Returns the ratio of the larger number to the smallest. If any of values is zero, method will return the larger numver. If both values are zero method will return zero.</returns>
		private static double CalcRank(double lastTurnValue, double currentTurnValue)
		{
			// Never below 1 when both values are nonzero: 4 and 6 give 1.5, while 0 and 3 give 3.
			return (lastTurnValue == 0 || currentTurnValue == 0) ? Math.Max(currentTurnValue, lastTurnValue) : (double)((decimal)Math.Max(currentTurnValue, lastTurnValue) / (decimal)Math.Min(currentTurnValue, lastTurnValue));
		}

		/// <summary>
		/// Adds one term per improved metric, each a CalcRank ratio times its config weight. Gains
		/// compare the new count with the old, losses the old with the new, so only improvements
		/// add. The move's entry is then built, and the move is dequeued unless its forward swap is
		/// still due.
		/// </summary>
		private static BestMove CalcTurnMerits(Cell[,] cells)
		{
			BoardMetrics currentTurnMetrics = CalculateMoveMetrics(cells);
			double result = 0;
			double lastResult = 0;
			// tf is 1, so the "* tf" and integer "(1 / tf)" factors below leave every term
			// unchanged.
			int tf = 1; // TimeRule factor
			if (currentTurnMetrics.LightningCount > lastTurnMetrics.LightningCount)
			{
				lastResult = result;
				// With no turns left, the configured pair weights are replaced by 1.
				result += CalcRank(lastTurnMetrics.LightningCount, currentTurnMetrics.LightningCount) * (gs.TurnsLeft == 0 ? 1 : Config.CleaverCountWeight) * (gs.Goals.Where(goal => goal.Type == GoalType.BonusLightning && !goal.IsCompleted).Any() ? Config.BonusInGoal : 1);
				Message("LightningCount weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.LightningCount - lastTurnMetrics.LightningCount, result));
			}
			if (currentTurnMetrics.LightningVsLightning > lastTurnMetrics.LightningVsLightning)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.LightningVsLightning, currentTurnMetrics.LightningVsLightning) * (gs.TurnsLeft == 0 ? 1 : Config.CleaverVsCleaver);
				Message("LightningVsLightning weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.LightningVsLightning - lastTurnMetrics.LightningVsLightning, result));
			}
			if (currentTurnMetrics.LightningVsAreaBombSwapCount > lastTurnMetrics.LightningVsAreaBombSwapCount)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.LightningVsAreaBombSwapCount, currentTurnMetrics.LightningVsAreaBombSwapCount) * (gs.TurnsLeft == 0 ? 1 : Config.CleaverVsAreaBombWeight) * (1 / tf);
				Message("LightningVsAreaBombSwapCount weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.LightningVsAreaBombSwapCount - lastTurnMetrics.LightningVsAreaBombSwapCount, result));
			}
			if (currentTurnMetrics.LightningVsLineSwapCount > lastTurnMetrics.LightningVsLineSwapCount)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.LightningVsLineSwapCount, currentTurnMetrics.LightningVsLineSwapCount) * (gs.TurnsLeft == 0 ? 1 : Config.CleaverVsLineSwap) * (1 / tf);
				Message("LightningVsLineSwapCount weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.LightningVsLineSwapCount - lastTurnMetrics.LightningVsLineSwapCount, result));
			}
			if (currentTurnMetrics.LightningVsKite > lastTurnMetrics.LightningVsKite)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.LightningVsKite, currentTurnMetrics.LightningVsKite) * (gs.TurnsLeft == 0 ? 1 : Config.CleaverVsKite) * tf;
				Message("LightningVsKite weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.LightningVsKite - lastTurnMetrics.LightningVsKite, result));
			}
			if (currentTurnMetrics.AreaBombs > lastTurnMetrics.AreaBombs)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.AreaBombs, currentTurnMetrics.AreaBombs) * Config.AreaBombWeight * (1 / tf) * (gs.Goals.Where(goal => goal.Type == GoalType.BonusBomb && !goal.IsCompleted).Any() ? Config.BonusInGoal : 1);
				Message("AreaBombs weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.AreaBombs - lastTurnMetrics.AreaBombs, result));
			}
			if (currentTurnMetrics.AreaBombVsAreaBombSwapCount > lastTurnMetrics.AreaBombVsAreaBombSwapCount)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.AreaBombVsAreaBombSwapCount, currentTurnMetrics.AreaBombVsAreaBombSwapCount) * Config.AreaBombVsAreaBombSwap * (1 / tf);
				Message("AreaBombVsAreaBomb weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.AreaBombVsAreaBombSwapCount - lastTurnMetrics.AreaBombVsAreaBombSwapCount, result));
			}
			if (currentTurnMetrics.AreaBombVsLineSwapCount > lastTurnMetrics.AreaBombVsLineSwapCount)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.AreaBombVsLineSwapCount, currentTurnMetrics.AreaBombVsLineSwapCount) * Config.AreaBombVsLineSwap * (1 / tf);
				Message("AreaBombVsLine weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.AreaBombVsLineSwapCount - lastTurnMetrics.AreaBombVsLineSwapCount, result));
			}
			if (currentTurnMetrics.AreaBombVsKiteSwapCount > lastTurnMetrics.AreaBombVsKiteSwapCount)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.AreaBombVsKiteSwapCount, currentTurnMetrics.AreaBombVsKiteSwapCount) * Config.AreaBombVsKiteSwap * (1 / tf);
				Message("AreaBombVsKite weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.AreaBombVsKiteSwapCount - lastTurnMetrics.AreaBombVsKiteSwapCount, result));
			}
			if (currentTurnMetrics.Lines > lastTurnMetrics.Lines)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.Lines, currentTurnMetrics.Lines) * Config.LinesWeight * (1 / tf) * (gs.Goals.Where(goal => goal.Type == GoalType.BonusLine && !goal.IsCompleted).Any() ? Config.BonusInGoal : 1);
				Message("Lines weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.Lines - lastTurnMetrics.Lines, result));
			}
			if (currentTurnMetrics.LineVsLineSwapCount > lastTurnMetrics.LineVsLineSwapCount)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.LineVsLineSwapCount, currentTurnMetrics.LineVsLineSwapCount) * Config.LineVsLineSwap * (1 / tf);
				Message("LineVsLine weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.LineVsLineSwapCount - lastTurnMetrics.LineVsLineSwapCount, result));
			}
			if (currentTurnMetrics.LineVsKiteSwapCount > lastTurnMetrics.LineVsKiteSwapCount)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.LineVsKiteSwapCount, currentTurnMetrics.LineVsKiteSwapCount) * Config.LineVsKiteSwap * (1 / tf);
				Message("LineVsKite weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.LineVsKiteSwapCount - lastTurnMetrics.LineVsKiteSwapCount, result));
			}
			if (currentTurnMetrics.Kites > lastTurnMetrics.Kites)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.Kites, currentTurnMetrics.Kites) * Config.KiteWeight * tf * (gs.Goals.Where(goal => goal.Type == GoalType.BonusKite && !goal.IsCompleted).Any() ? Config.BonusInGoal : 1);
				Message("Kites weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.Kites - lastTurnMetrics.Kites, result));
			}
			if (currentTurnMetrics.KiteVsKite > lastTurnMetrics.KiteVsKite)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.KiteVsKite, currentTurnMetrics.KiteVsKite) * (gs.TurnsLeft == 0 ? 1 : Config.KiteVsKite) * tf;
				Message("KiteVsKite weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.KiteVsKite - lastTurnMetrics.KiteVsKite, result));
			}
			// Score gains count fully only while an uncompleted Score goal exists.
			if (board.Score > SavedCheckpoint.CurrentScore)
			{
				lastResult = result;
				if (gs.Goals.Where(goal => goal.Type == GoalType.Score && !goal.IsCompleted).Any())
				{
					result += CalcRank(SavedCheckpoint.CurrentScore, board.Score) * Config.ScoreWeight;
					Message("Score weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, board.Score - SavedCheckpoint.CurrentScore, result));
				}
				else
				{
					result += CalcRank(SavedCheckpoint.CurrentScore, board.Score) * 0.001;
					Message("Score weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, board.Score - SavedCheckpoint.CurrentScore, result));
				}
			}
			// Goal progress is measured by comparing goal.Current() with the Target of the saved
			// goal of the same type, which SaveCheckpoint built from goal.Current().
			foreach (var goal in gs.Goals.Where(g => g.IsGenericMarbleGoal || (g.IsResourceGoal && !g.IsCompleted)))
			{
				var prevGoal = SavedCheckpoint.SavedGoals.FirstOrDefault(g => g.Type == goal.Type);
				if (prevGoal != null)
				{
					int prevTurn = prevGoal.Target;
					int currentTurn = goal.Current();
					if (currentTurn > prevTurn)
					{
						lastResult = result;
						result += CalcRank(prevTurn, currentTurn) * Config.MarbleWeight;
						Message("Marble {0} weight: {1} | by dif: {2} | currentweight: {3}".Format(goal.Type, result - lastResult, currentTurn - prevTurn, result));
					}
				}
			}
			// For counts that should fall, CalcRank gets the new value first: a cornerstone
			// distance from 8 down to 6 adds 8 / 6 × DropWeight.
			if (currentTurnMetrics.CornerStone < lastTurnMetrics.CornerStone)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.CornerStone, lastTurnMetrics.CornerStone) * Config.DropWeight;
				Message("CornerStone weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.CornerStone - currentTurnMetrics.CornerStone, result));
			}
			if (currentTurnMetrics.MatchAroundCount < lastTurnMetrics.MatchAroundCount)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.MatchAroundCount, lastTurnMetrics.MatchAroundCount) * Config.MatchAroundWeight;
				Message("MatchAround weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.MatchAroundCount - currentTurnMetrics.MatchAroundCount, result));
			}
			// Tile damage earns weight only while an uncompleted Tile goal exists.
			if (gs.Goals.Where(goal => goal.Type == GoalType.Tile && !goal.IsCompleted).Any())
			{
				if (currentTurnMetrics.Tile < lastTurnMetrics.Tile)
				{
					lastResult = result;
					result += CalcRank(currentTurnMetrics.Tile, lastTurnMetrics.Tile) * Config.TilesWeight;
					Message("Tile weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.Tile - currentTurnMetrics.Tile, result));
				}
			}
			if (currentTurnMetrics.HiddenObjectCount < lastTurnMetrics.HiddenObjectCount)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.HiddenObjectCount, lastTurnMetrics.HiddenObjectCount) * Config.HiddenObjectWeight;
				Message("HiddenObject weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.HiddenObjectCount - currentTurnMetrics.HiddenObjectCount, result));
			}
			// Butter progress is added without a log message.
			if (currentTurnMetrics.CellsWithoutButter < lastTurnMetrics.CellsWithoutButter)
			{
				result += CalcRank(currentTurnMetrics.CellsWithoutButter, lastTurnMetrics.CellsWithoutButter) * Config.ButterWeight;
			}
			if (currentTurnMetrics.Eggs < lastTurnMetrics.Eggs)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.Eggs, lastTurnMetrics.Eggs) * Config.EggsWeight;
				Message("UFO weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.Eggs - currentTurnMetrics.Eggs, result));
			}
			if (currentTurnMetrics.Blocker < lastTurnMetrics.Blocker)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.Blocker, lastTurnMetrics.Blocker) * Config.AllBlockersWeight;
				Message("Blocker weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.Blocker - currentTurnMetrics.Blocker, result));
			}
			if (currentTurnMetrics.WallScore < lastTurnMetrics.WallScore)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.WallScore, lastTurnMetrics.WallScore) * Config.BreakableWalls;
				Message("WallScore weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.WallScore - currentTurnMetrics.WallScore, result));
			}
			if (board.RemovedObstacleCount > SavedCheckpoint.RemovedObstacleCount)
			{
				lastResult = result;
				result += CalcRank(SavedCheckpoint.RemovedObstacleCount, board.RemovedObstacleCount) * Config.ObstacleWeight;
				Message("RemovedObstacle weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, board.RemovedObstacleCount - SavedCheckpoint.RemovedObstacleCount, result));
			}
			// Trash removal always counts, but at half weight when no Trash goal is open.
			if (board.RemovedTrashCount > SavedCheckpoint.RemovedTrashCount)
			{
				lastResult = result;
				if (gs.Goals.Where(goal => goal.Type == GoalType.Trash && !goal.IsCompleted).Any())
				{
					result += CalcRank(SavedCheckpoint.RemovedTrashCount, board.RemovedTrashCount) * Config.TrashWeight;
					Message("RemovedTrash weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, board.RemovedTrashCount - SavedCheckpoint.RemovedTrashCount, result));
				}
				else
				{
					result += CalcRank(SavedCheckpoint.RemovedTrashCount, board.RemovedTrashCount) * (Config.TrashWeight / 2d);
					Message("RemovedTrash weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, board.RemovedTrashCount - SavedCheckpoint.RemovedTrashCount, result));
				}
			}
			if (currentTurnMetrics.Waffles < lastTurnMetrics.Waffles)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.Waffles, lastTurnMetrics.Waffles) * Config.WafflesWeight;
				Message("Waffles weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, lastTurnMetrics.Waffles - currentTurnMetrics.Waffles, result));
			}
			if (currentTurnMetrics.BoardFilling > lastTurnMetrics.BoardFilling)
			{
				lastResult = result;
				result += CalcRank(lastTurnMetrics.BoardFilling, currentTurnMetrics.BoardFilling) * Config.BoardFillingWeight;
				Message("BoardFill weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.BoardFilling - lastTurnMetrics.BoardFilling, result));
			}
			// Super extra bonus if goal is done!
			foreach (var goal in gs.Goals)
			{
				// Progress on an open BonusLightning goal is rewarded again here, on top of the
				// LightningCount term.
				if (goal.Type == GoalType.BonusLightning && !goal.IsCompleted)
				{
					int currentTurn = goal.Current();
					int prevTurn = SavedCheckpoint.SavedGoals.FirstOrDefault(g => g.Type == goal.Type).Target;
					if (currentTurn > prevTurn)
					{
						lastResult = result;
						result += CalcRank(prevTurn, currentTurn) * Config.BonusInGoal;
						Message("Goal {0} Completion weight: {1} | by dif: {2} | currentweight: {3}".Format(goal.Type, result - lastResult, currentTurn - prevTurn, result));
					}
				}
				// Goals that were open at the checkpoint and are complete now add the flat
				// GoalCompleted amount.
				if (goal.IsCompleted && !SavedCheckpoint.SavedGoals.FirstOrDefault(g => g.Type == goal.Type).IsCompleted)
				{
					lastResult = result;
					result += Config.GoalCompleted;
					Message("Goal {0} Completion weight: {1} | currentweight: {2}".Format(goal.Type, result - lastResult, result));
				}
			}
			if (currentTurnMetrics.WalkersSumOffset > lastTurnMetrics.WalkersSumOffset)
			{
				lastResult = result;
				result += CalcRank(currentTurnMetrics.WalkersSumOffset, lastTurnMetrics.WalkersSumOffset) * Config.WalkersWeight;
				Message("Walkers weight: {0} | by dif: {1} | currentweight: {2}".Format(result - lastResult, currentTurnMetrics.WalkersSumOffset - lastTurnMetrics.WalkersSumOffset, result));
			}

			// A move that leaves any cornerstone without a path to a target is worth nothing,
			// whatever else it achieved.
			if (currentTurnMetrics.AnyDropInDeadLock) result = 0;

			string direction = bonusBackMove ? "Back" : "Forward";
			Message("Test Move {0} at : ({1},{2}) has weight: {3} | {4}".Format(SavedCheckpoint.CurrentTurn, foundMoves.Last().leftTop.X, foundMoves.Last().leftTop.Y, result, direction));
			if (result == 0)
			{
				Message("ERROR! Current move has weight = 0");
			}

			var resultMove = new BestMove
			{
				Cell = foundMoves.Last().leftTop,
				Type = foundMoves.Last().type,
				Weight = result,
				BackMove = bonusBackMove
			};

			// When this test completed a longboard area that is not the last, the queue and
			// results are emptied. OnBoardUpdate then adds this move back as the only result, so
			// it is chosen and replayed as the real move.
			if (board.IsLongboard && gs.GetAreAllLongboardLocalGoalsComplete() &&
				board.CurrentLongboardAreaIndex < board.LongboardActiveAreas.Count() - 1)
			{
				foundMoves.Clear();
				movesResults.Clear();
				bonusBackMove = false;
			}

			if (!bonusBackMove && foundMoves.Count > 0)
			{
				foundMoves.Remove(foundMoves.Last());
			}

			return resultMove;
		}

		/// <summary>
		/// Must run before the search's first test move; its checkpoint and baseline are reused for
		/// every test in the search.
		/// </summary>
		private static void OnBeginTurnSearch()
		{
			SaveCheckpoint(SavedCheckpoint, board.Cells);
			lastTurnMetrics = CalculateMoveMetrics(board.Cells);
		}

		/// <summary>
		/// True when both cells of the swap, the left or top cell and its right or lower neighbour,
		/// hold an area or line bomb. The neighbour must also be playable.
		/// </summary>
		private static bool BackMoveAvalable(IntVector2 firstCellVector, bool direction)
		{
			Func<Cell, bool> IsBackBonus = delegate (Cell cell)
			{
				return cell != null && cell.Item != null && (cell.Item.kind == ItemKind.AreaBomb || cell.Item.kind == ItemKind.HorizontalBomb || cell.Item.kind == ItemKind.VerticalBomb);
			};
			IntVector2 vector = direction ? IntVector2.Right : IntVector2.Down;
			IntVector2 cellVector2 = (firstCellVector + vector);
			return IsCellNice(board.Cells, cellVector2) && IsBackBonus(board.Cells[firstCellVector.X, firstCellVector.Y]) && IsBackBonus(board.Cells[cellVector2.X, cellVector2.Y]);
		}

		/// <summary>
		/// The forward swap moves the left or top cell right or down. When that cell is empty, or a
		/// back move is asked for, the neighbour is selected and swapped left or up instead.
		/// </summary>
		private static void SelectAndSwap(IntVector2 vector, bool direction, bool backMove)
		{
			IntVector2 vector2 = direction ? IntVector2.Right : IntVector2.Down;
			if (board.Cells[vector.X, vector.Y].Item != null && !backMove)
			{
				board.SelectCell(vector);
				board.TrySwap(vector, vector2.X, vector2.Y);
				return;
			}
			IntVector2 vector3 = direction ? IntVector2.Left : IntVector2.Up;
			board.SelectCell(vector + vector2);
			board.TrySwap(vector + vector2, vector3.X, vector3.Y);
		}

		/// <summary>
		/// Double-tap moves act on a single cell; all other moves are swaps.
		/// </summary>
		private static void MakeMove(BestMove bestMove)
		{
			if (bestMove.Type == PlayBoard.MoveType.DoubleTap)
			{
				board.PerformDoubleTap(board.GetCell(bestMove.Cell));
				return;
			}

			SelectAndSwap(bestMove.Cell, bestMove.Type == PlayBoard.MoveType.HorizontalSwap, bestMove.BackMove);
		}

		/// <summary>
		/// Wraps a found move so test and real moves share one path; the weight stays 0.
		/// </summary>
		private static void MakeMove(PlayBoard.FoundMove move, bool backMove)
		{
			MakeMove(new BestMove { Cell = move.leftTop, Type = move.type, BackMove = backMove });
		}

		/// <summary>
		/// In bounds, holding an item and not locked by a longboard.
		/// </summary>
		private static bool IsCellNice(Cell[,] cells, IntVector2 v)
		{
			if (v.X < 0 || v.Y < 0 || v.X > board.Width - 1 || v.Y > board.Height - 1)
			{
				return false;
			}
			Cell cell = cells[v.X, v.Y];
			return cell != null && cell.Item != null && !cell.isLockedByLongboard;
		}

		/// <summary>
		/// Also replaces the bot's static board and screen references, because the private overload
		/// reads them.
		/// </summary>
		public static void SaveCheckpoint(TurnCheckpoint b, PlayBoard playBoard, GameScreen gameScreen)
		{
			gs = gameScreen;
			board = playBoard;
			SaveCheckpoint(b, playBoard.Cells);
		}

		/// <summary>
		/// Copies the board into the checkpoint. Cells, items, bombs, match arounds and hidden
		/// objects are cloned; tornadoes and waffles are copied field by field. Later play on the
		/// live board cannot alter the saved position.
		/// </summary>
		private static void SaveCheckpoint(TurnCheckpoint b, Cell[,] cells)
		{
			b.Waffles = new Dictionary<Vector2, Waffle>();
			b.SavedBombs = new List<Item>();
			foreach (Item bomb in board.blockerBombs) 
			{
				b.SavedBombs.Add(bomb.Clone(null));
			}
			b.SavedTornadoes = new List<PlayBoard.Tornado>();
			// Tornado copies keep position and motion but no widget; LoadCheckpoint creates fresh
			// widgets.
			foreach (PlayBoard.Tornado tornado in board.tornados)
			{
				PlayBoard.Tornado tor = new PlayBoard.Tornado {
						currentCell = tornado.currentCell,
						previousCell = tornado.previousCell,
						moving = tornado.moving,
						moveSource = tornado.moveSource,
						moveTarget = tornado.moveTarget,
						moveTime = tornado.moveTime
				};
				b.SavedTornadoes.Add(tor);
			}
			b.SavedMatchArounds = new List<MatchAround>();
			foreach (MatchAround match in board.MatchArounds) 
			{
				b.SavedMatchArounds.Add(match.Clone());
			}
			b.SavedHiddenObjects = new List<HiddenObject>();
			foreach (HiddenObject hidden in board.HiddenObjects) 
			{
				b.SavedHiddenObjects.Add(hidden.Clone());
			}
			// Paths are saved as encoded strings plus walker graphic ids, and LoadCheckpoint
			// decodes them the same way.
			b.SavedPaths = board.Paths.Select(p => new Tuple<string, List<string>>(WalkerHelper.Encode(p, board), p.Walkers.Select(w => w.Graphic.Id).ToList())).ToList();

			// Copies into the arrays allocated by the TurnCheckpoint constructor, so the board
			// must keep the size it had then.
			Array.Copy(board.BaffleWalls.horizontalWalls, b.Walls.horizontalWalls, board.BaffleWalls.horizontalWalls.Length);
			Array.Copy(board.BaffleWalls.verticalWalls, b.Walls.verticalWalls, board.BaffleWalls.verticalWalls.Length);

			b.SavedCells = new Cell[board.Width, board.Height];
			b.SavedTornadoCells = new int[board.Width, board.Height];
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					if (cells[x, y] != null)
					{
						b.SavedTornadoCells[x,y] = cells[x, y].blockedByTornado;
						b.SavedCells[x, y] = cells[x, y].Clone();
						if (cells[x, y].IsWaffle && !b.Waffles.ContainsKey(new Vector2(x, y)))
						{
							b.Waffles.Add(new Vector2(x, y), new Waffle {
									NumFilledCells = cells[x, y].waffle.NumFilledCells,
									NumTotalCells = cells[x, y].waffle.NumTotalCells
							});
						}
						if (cells[x, y].Item != null)
						{
							b.SavedCells[x, y].Item = new Item();
							b.SavedCells[x, y].Item = cells[x, y].Item.Clone();
							// The bomb's position in board.blockerBombs is found by reference, and
							// the saved list slot is replaced by the cell's cloned item. The saved
							// cell and saved list thus share one object, which LoadCheckpoint's
							// reference search depends on.
							if (cells[x, y].Item.kind == ItemKind.ItemBlockerBombKind)
							{
								int count = 0;
								bool condition = false;
								foreach (Item bomb in board.blockerBombs) {
									if (cells[x, y].Item == bomb) 
									{
										condition = true;
										break;
									}
									if (!condition) {
										count++;
									}
								}
								b.SavedBombs[count] = b.SavedCells[x, y].Item;
							}
						}
					}
				}
			}
			b.MatchedMarbles = (int[]) board.MatchedMarbles.Clone();
			b.RemovedEggs = board.RemovedEggs;
			b.BombCounter = board.SpawnMoreBlockerBomb;
			b.StoneCounter = board.SpawnMoreStones;
			b.DesertCounter = board.deepDesertTurns;
			b.DesertDestroy = board.desertPieceDestroyed;
			b.SandDestroy = board.sandPieceDestroyed;
			b.StoneSpawnCounter = board.stoneSpawnCounter;
			b.ExplodedKites = board.ExplodedKites;
			b.ExplodedLineBombs = board.ExplodedLineBombs;
			b.ExplodedAreaBombs = board.ExplodedAreaBombs;
			b.ExplodedLightningBombs = board.ExplodedLightningBombs;
			b.RemovedTrashCount = board.RemovedTrashCount;
			b.RemovedWaffleCount = board.RemovedWafflesCount;
			b.RemovedObstacleCount = board.RemovedObstacleCount;
			b.TimeLimit = gs.timeLimit;
			b.MaxSwappingPairs = board.MaxSwappingPairs;
			b.CurrentScore = board.Score;
			b.CurrentTurn = board.TurnsMade;
			b.SavedGoals.Clear();
			// Each goal is stored with its type, the value of goal.Current() and its completion,
			// for the comparisons in CalcTurnMerits and for LoadCheckpoint.
			foreach (var goal in gs.Goals)
			{
				BoardGoal bGoal = new BoardGoal(goal.Type, goal.Current()) 
				{
					IsCompleted = goal.IsCompleted
				};
				b.SavedGoals.Add(bGoal);
			}
		}

		/// <summary>
		/// Rebuilds the live board from the checkpoint. Widgets of tornadoes, blocker bombs and ice
		/// are disposed and re-created, cells and items are replaced by fresh clones, and counters,
		/// walls, match arounds, hidden objects, paths and goal flags are restored. The saved copy
		/// is never handed out directly, so it stays reusable for the next test.
		/// </summary>
		public static void LoadCheckpoint(TurnCheckpoint b, Cell[,] cells)
		{
			// The list is refilled with clones, and the blocker-bomb loop below then swaps in the
			// items placed on cells.
			board.blockerBombs = new List<Item>();
			if (b.SavedBombs != null)
			{
				foreach (Item bomb in b.SavedBombs) 
				{
					board.blockerBombs.Add(bomb.Clone(null));
				}
			}
			Array.Copy(b.Walls.horizontalWalls, board.BaffleWalls.horizontalWalls, board.BaffleWalls.horizontalWalls.Length);
			Array.Copy(b.Walls.verticalWalls, board.BaffleWalls.verticalWalls, board.BaffleWalls.verticalWalls.Length);
			// Old tornado widgets are disposed before the list is replaced.
			foreach (var oldTornado in board.tornados)
			{
				if (oldTornado.widget != null)
				{
					oldTornado.widget.UnlinkAndDispose();
				}
			}
			board.tornados = new List<PlayBoard.Tornado>();
			foreach (var tornado in b.SavedTornadoes)
			{
				PlayBoard.Tornado tor = new PlayBoard.Tornado {
						currentCell = tornado.currentCell,
						previousCell = tornado.previousCell,
						moving = tornado.moving,
						moveSource = tornado.moveSource,
						moveTarget = tornado.moveTarget,
						moveTime = tornado.moveTime,
						widget = board.BoardAnimsFrame.FindNode("Tornado").Clone() as Widget
				};

				if (tor.widget != null)
				{
					tor.widget.Position = board.CellCenter(tor.currentCell);
					tor.widget.RunAnimation("Run");
					board.overlays.AddNode(tor.widget);
				}
				board.tornados.Add(tor);
			}
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					Cell cell;
					// Blocker-bomb widgets and ice visuals of the cells about to be replaced are
					// disposed first.
					if (cells[x, y] != null && cells[x, y].Item != null && cells[x, y].Item.kind == ItemKind.ItemBlockerBombKind)
					{
						if (cells[x, y].Item.widget != null)
						{
							cells[x, y].Item.widget.UnlinkAndDispose();
							cells[x, y].Item.widget = null;
						}
					}
					if (cells[x, y] != null && cells[x, y].iceVisual != null)
					{
						cells[x, y].iceVisual.UnlinkAndDispose();
						cells[x, y].iceVisual = null;
					}
					// Cells whose saved entry is null are left untouched.
					if (b.SavedCells[x, y] != null)
					{
						cells[x, y] = b.SavedCells[x, y].Clone();
						if (cells[x, y].Item != null && cells[x, y].Item.bonusWidget != null)
						{
							cells[x, y].Item.bonusWidget.Unlink();
						}
						if (b.SavedCells[x, y].IsWaffle && b.Waffles.ContainsKey(new Vector2(x, y)))
						{
							cells[x, y].waffle.NumFilledCells = b.Waffles[new Vector2(x, y)].NumFilledCells;
							cells[x, y].waffle.NumTotalCells = b.Waffles[new Vector2(x, y)].NumTotalCells;
						}
						if (b.SavedCells[x, y].Item != null)
						{
							cells[x, y].Item = new Item();
							cells[x, y].Item = b.SavedCells[x, y].Item.Clone();
							// The bomb's index is found in SavedBombs by reference. The live cell
							// item is placed at that index so the board's bomb list and the cell
							// share one object, and a new widget is built.
							if (b.SavedCells[x, y].Item.kind == ItemKind.ItemBlockerBombKind)
							{
								int count = 0;
								bool condition = false;
								foreach (Item bomb in b.SavedBombs)
								{
									if (b.SavedCells[x, y].Item == bomb)
									{
										condition = true;
										break;
									}
									if (!condition)
									{
										count++;
									}
								}
								board.blockerBombs[count] = cells[x, y].Item;
								cells[x, y].Item.widget = board.CreateEffect("BlockerBomb", BoardLayer.AnimatedItems);
								cells[x, y].Item.widget.RunAnimation("Def");
								board.Colorize(cells[x, y].Item.widget, cells[x, y].Item.blockerBombBasisItemKind, 1f);
								// Fill shows collected over capacity: 3 of 6 gives 0.5.
								Toolbox.SetProgressBar(cells[x, y].Item.widget["FillGroup"], "Start", "End", (double)cells[x, y].Item.blockerBombCollectedItems / (double)board.BlockerBombCapacity);
							}
							// Kite widgets are disposed on restore.
							if (cells[x, y] != null && cells[x, y] != null && cells[x, y].Item != null && cells[x, y].Item.kind == ItemKind.Kite && cells[x, y].Item.widget != null)
							{
								cells[x, y].Item.widget.UnlinkAndDispose();
								cells[x, y].Item.widget = null;
							}
						}
					}
					cell = cells[x, y];
					// Ice visuals are re-created only outside frame-skip mode, with the animation
					// chosen by the remaining ice level.
					if (cell != null && cell.IsIce && !FrameSkipMode)
					{
						cell.iceVisual = board.CreateEffect("IceCube", BoardLayer.Ice);
						if (cell.iceVisual != null)
						{
							cell.iceVisual.Position = board.CellCenter(x, y);
							if (cell.blocked == CellBlocker.IceCube1)
							{
								cell.iceVisual["Cube"].RunAnimation("Level01");
							}
							else if (cell.blocked == CellBlocker.IceCube2)
							{
								cell.iceVisual["Cube"].RunAnimation("Level02");
							}
							else if (cell.blocked == CellBlocker.IceCube3)
							{
								cell.iceVisual["Cube"].RunAnimation("Level03");
							}
							cell.iceVisual.RunAnimation("Shown");
						}
					}
					if (cells[x, y] != null && b.SavedTornadoCells != null)
					{
						cells[x, y].blockedByTornado = b.SavedTornadoCells[x, y];
					}
				}
			}
			if (board.IsLongboard && board.HaveCornerstonesOnBoard() && !FrameSkipMode)
			{
				board.ShowCornerstoneTargets();
			}
			board.InitSpawns();
			board.InitDeepDeserts();
			board.MatchedMarbles = (int[]) b.MatchedMarbles.Clone();
			board.RemovedEggs = b.RemovedEggs;
			board.SpawnMoreBlockerBomb = b.BombCounter;
			board.SpawnMoreStones = b.StoneCounter;
			board.deepDesertTurns = b.DesertCounter;
			board.desertPieceDestroyed = b.DesertDestroy;
			board.sandPieceDestroyed = b.SandDestroy;
			board.stoneSpawnCounter = b.StoneSpawnCounter;
			board.ExplodedKites = b.ExplodedKites;
			board.ExplodedLineBombs = b.ExplodedLineBombs;
			board.ExplodedAreaBombs = b.ExplodedAreaBombs;
			board.ExplodedLightningBombs = b.ExplodedLightningBombs;
			board.RemovedWafflesCount = b.RemovedWaffleCount;
			board.RemovedTrashCount = b.RemovedTrashCount;
			board.RemovedObstacleCount = b.RemovedObstacleCount;
			// Every restore starts from the saved time minus TimeForOneMove: 60 seconds saved with
			// 1 per move gives 59, however many tests ran.
			gs.timeLimit = b.TimeLimit - (float)Config.TimeForOneMove;
			board.MaxSwappingPairs = b.MaxSwappingPairs;
			board.TurnsMade = b.CurrentTurn;
			board.Score = b.CurrentScore;
			// Current match-around visuals are removed before the clones are added and drawn.
			foreach (MatchAround matchAround in board.MatchArounds)
			{
				matchAround.Remove(board, true);
			}
			board.MatchArounds.Clear();
			foreach (MatchAround matchAround2 in b.SavedMatchArounds)
			{
				MatchAround matchAround3 = matchAround2.Clone();
				board.MatchArounds.Add(matchAround3);
				matchAround3.UpdateVisual(board, false);
				matchAround3.UpdateVisualPosition(board);
			}
			board.HiddenObjects.Clear();
			foreach (HiddenObject hiddenObject in b.SavedHiddenObjects)
			{
				HiddenObject hiddenObject2 = hiddenObject.Clone();
				board.HiddenObjects.Add(hiddenObject2);
			}
			// Walker graphics are reassigned by index, so the decoded path must have as many
			// walkers as ids were saved.
			board.Paths = b.SavedPaths.Select(p =>
                                              {
                                                  var path = WalkerHelper.Decode(p.Item1, board);
                                                  for (int i = 0; i < path.Walkers.Count; i++)
                                                      board.SetWalkerGraphic(path.Walkers[i], p.Item2[i]);
                                                  return path;
                                              }).ToList();
			// Completion flags come from the saved goal of the same type; goals open again reset
			// their view animation to Normal.
			foreach (var goal in gs.Goals)
			{
				var tempGoal = b.SavedGoals.FirstOrDefault(g => g.Type == goal.Type);
				goal.IsCompleted = tempGoal.IsCompleted;
				if (!goal.IsCompleted && goal.View != null)
				{
					goal.View["GoalGroup"].RunAnimation("Normal");
				}
				goal.Update();
			}
			// Fall sources are recomputed once all cells are back in place.
			board.UpdateFallSources();
		}
	}
}
