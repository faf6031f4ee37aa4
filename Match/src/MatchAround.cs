/*
 * Holds the table of match-around shapes and the logic for one multi-cell obstacle that blocks its
 * cells until it has been hit enough times. Assigning Id looks up the config and may preset the
 * hits needed. UpdateVisual then builds the widget, counts its stage animations, fills in the hit
 * count if it is still unset and blocks the covered cells. Each Hit from a new damage reason
 * lowers the remaining hits, plays the next stage and adds score. At zero the instance completes,
 * frees its cells with a falling delay and leaves the board's list unless DontAutoRemove is set.
 */
using System;
using System.Collections.Generic;
using Lime;
using System.Linq;
using Newtonsoft.Json;

namespace Match
{
	public class NewMatchAroundConfig
	{
		public string Id;
		public int Width;
		public int Height;
		public string WidgetIdOrPath;
		public Func<int, string> GetStageAnimation;
		public string Icon;
		public float ReleaseTimeout;
		public int HitsToShowInGoal;
		
		/// <summary>
		/// Yields offsets with x in the outer loop and y in the inner one: a 2 by 2 shape gives
		/// (0,0), (0,1), (1,0), (1,1).
		/// </summary>
		public IEnumerable<IntVector2> Cells()
		{
			for (int x = 0; x < Width; x++) {
				for (int y = 0; y < Height; y++) {
					yield return new IntVector2(x, y);	
				}
			}
		}

		public static NewMatchAroundConfig Get(string id)
		{
			var result = TryGet(id);
			if (result == null) {
				throw new Lime.Exception("No match-around config for {0}", id);
			}
			return result;
		}
		
		/// <summary>
		/// Linear search that returns the first entry whose Id equals the argument; a null id
		/// matches the final entry, whose null widget path sends UpdateVisual to the board's legacy
		/// widget.
		/// </summary>
		public static NewMatchAroundConfig TryGet(string id)
		{
			foreach (var c in Items) {
				if (c.Id == id) {
					return c;
				}
			}
			return null;
		}
		
		/// <summary>
		/// GetStageAnimation maps a stage number to a marker name, with stage 0 as the resting
		/// state; the Generic4 to Generic6 entries reuse "Hit" for every stage up to their hit
		/// count and return null beyond it.
		/// </summary>
		public static NewMatchAroundConfig[] Items = {
			new NewMatchAroundConfig {
				Id = "PeasVert",
				Width = 1, Height = 3, 
				WidgetIdOrPath = "PeasMatchAround_Vertical",
				GetStageAnimation = stage => stage == 0 ? "0" : $"Show_{stage}",
				Icon = "Shell/Board/Items/PeasMatchAround/Vertical/VerticalPeaMiddle",
				ReleaseTimeout = 1.8f
			},
			new NewMatchAroundConfig {
				Id = "PeasHorz",
				Width = 3, Height = 1, 
				WidgetIdOrPath = "PeasMatchAround_Horizontal",
				GetStageAnimation = stage => stage == 0 ? "0" : $"Show_{stage}",
				Icon = "Shell/Board/Items/PeasMatchAround/Vertical/VerticalPeaMiddle",
				ReleaseTimeout = 1.8f
			},
			new NewMatchAroundConfig {
				Id = "Generic",
				Width = 2, Height = 2, 
				WidgetIdOrPath = "Shell/Board/MatchARoundGeneric",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Shell/Board/ma_def_icon",
				ReleaseTimeout = 1.0f,
				HitsToShowInGoal = 3
			},
			new NewMatchAroundConfig { // example for hits-in-goal mark
				Id = "Generic4",
				Width = 2, Height = 2, 
				WidgetIdOrPath = "Shell/Board/MatchARoundGeneric04",
				GetStageAnimation = stage =>
				stage == 0 ? "0" :
				stage <= 4 ? "Hit" :
				null, 
				Icon = "Shell/Board/ma_def_icon",
				ReleaseTimeout = 1.0f,
				HitsToShowInGoal = 4
			},
			
			new NewMatchAroundConfig { // LITE-3270 five
				Id = "Generic5",
				Width = 2, Height = 2, 
				WidgetIdOrPath = "Shell/Board/MatchARoundGeneric05",
				GetStageAnimation = stage => 
				stage == 0 ? "0" :
				stage <= 5 ? "Hit" :
				null,
				Icon = "Shell/Board/ma_def_icon",
				ReleaseTimeout = 1.0f,
				HitsToShowInGoal = 5
			},

			new NewMatchAroundConfig { // LITE-3270 six
				Id = "Generic6",
				Width = 2, Height = 2, 
				WidgetIdOrPath = "Shell/Board/MatchARoundGeneric06",
				GetStageAnimation = stage => 
				stage == 0 ? "0" :
				stage <= 6 ? "Hit" :
				null,
				Icon = "Shell/Board/ma_def_icon",
				ReleaseTimeout = 1.0f,
				HitsToShowInGoal = 6
			},

			new NewMatchAroundConfig {
				Id = "Caps",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/01AndysRoom/01AndysRoomKB02MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/01AndysRoom/Data/KB02/icon",
				ReleaseTimeout = 0.7f,
				HitsToShowInGoal = 3
			},
			new NewMatchAroundConfig {
				Id = "SocksGreen",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/01AndysRoom/01AndysRoomKB03MatchAroundGreen",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/01AndysRoom/Data/KB03/icon",
				ReleaseTimeout = 0.7f
			},
			new NewMatchAroundConfig {
				Id = "SocksRed",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/01AndysRoom/01AndysRoomKB03MatchAroundRed",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/01AndysRoom/Data/KB03/icon",
				ReleaseTimeout = 0.7f
			},
			new NewMatchAroundConfig {
				Id = "SocksYellow",
				Width = 2,
				Height = 2,
				WidgetIdOrPath = "Game/Locations/01AndysRoom/01AndysRoomKB03MatchAroundYellow",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/01AndysRoom/Data/KB03/icon",
				ReleaseTimeout = 0.7f
			},
			new NewMatchAroundConfig {
				Id = "LGM_tied",
				Width = 2, 
				Height = 2, 
				WidgetIdOrPath = "Game/Locations/Bonus01_GrandCanyon/Bonus01_GrandCanyonKB01MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/Bonus01_GrandCanyon/Data/CornerStones/KB01Drop",
				ReleaseTimeout = 1.4f
			},
			new NewMatchAroundConfig {
				Id = "Drawings",
				Width = 2,
				Height = 2,
				WidgetIdOrPath = "Game/Locations/01AndysRoom/01AndysRoomKB04MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/01AndysRoom/Data/CornerStones/KB04Drop",
				ReleaseTimeout = 0.7f,
				HitsToShowInGoal = 3
			},
			new NewMatchAroundConfig {
				Id = "Etch",
				Width = 4,
				Height = 3,
				WidgetIdOrPath = "Game/Locations/02PlanetPizza/02PlanetPizzaKB01MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/02PlanetPizza/Data/CornerStones/KB01Drop",
				ReleaseTimeout = 1.4f
			},
			new NewMatchAroundConfig {
				Id = "Car_tied",
				Width = 2, 
				Height = 2, 
				WidgetIdOrPath = "Game/Locations/Bonus01_GrandCanyon/Bonus01_GrandCanyonKB05MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/Bonus01_GrandCanyon/Data/CornerStones/KB05Drop",
				ReleaseTimeout = 1.6f
			},
			new NewMatchAroundConfig {
				Id = "HammWithMoney",
				Width = 2, 
				Height = 2, 
				WidgetIdOrPath = "Game/Locations/Bonus01_GrandCanyon/Bonus01_GrandCanyonKB06MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/Bonus01_GrandCanyon/Data/CornerStones/KB06Drop",
				ReleaseTimeout = 0.75f,
				HitsToShowInGoal = 3
			},
			new NewMatchAroundConfig {
				Id = "Puzzle",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/03BonniesRoom/01BonniesRoomKB04MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/03BonniesRoom/Data/KB04/Puzzle_Piece_4",
				ReleaseTimeout = 0.7f,
				HitsToShowInGoal = 4
			},
			new NewMatchAroundConfig {
				Id = "Lamp3",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/03BonniesRoom/03BonniesRoomKB03MatchAround_3",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/03BonniesRoom/Data/KB03/Lamp_1", 
				ReleaseTimeout = 1.0f,
				HitsToShowInGoal = 3
			},
			new NewMatchAroundConfig {
				Id = "Lamp5",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/03BonniesRoom/03BonniesRoomKB03MatchAround_5",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/03BonniesRoom/Data/KB03/Lamp_1", 
				ReleaseTimeout = 1.0f,
				HitsToShowInGoal = 5
			},
			new NewMatchAroundConfig {
				Id = "SlinkyGrass",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/04AndysBackyard/04AndysBackyardKB02MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/04AndysBackyard/Data/KB02/Icon", 
				ReleaseTimeout = 1.4f
			},
			new NewMatchAroundConfig {
				Id = "SpaceStone",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/Bonus02_SpaceStation/Bonus02_SpaceStationKB01MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/Bonus02_SpaceStation/Data/KB01/Icon", 
				ReleaseTimeout = 1.0f,
				HitsToShowInGoal = 4
			},
			new NewMatchAroundConfig {
				Id = "Switches",
				Width = 2, 
				Height = 2,
				WidgetIdOrPath = "Game/Locations/Bonus02_SpaceStation/Bonus02_SpaceStationKB06MatchAround",
				GetStageAnimation = stage => stage.ToString(),
				Icon = "Game/Locations/Bonus02_SpaceStation/Data/KB06/Icon", 
				ReleaseTimeout = 1.6f
			},
			new NewMatchAroundConfig {
				Id = null, 
				Width = 2,
				Height = 2,
				WidgetIdOrPath = null,
				GetStageAnimation = stage => stage.ToString(),
				Icon = null,
				ReleaseTimeout = 1.0f
			},
		};
	}

	public class MatchAround
	{
		string id;
		/// <summary>
		/// NOTE: always assign Position
		/// </summary>
		public MatchAround(IntVector2 position)
		{
			Position = position;
		}

		public string Id 
		{ 
			get
			{
				return id;
			}
			set
			{
				SetId(value);
			}
		}
		public IntVector2 Position { get; }
		public int Stage { get; set; }
		public List<IntVector2> Cells { get; private set; }
		/// <summary>
		/// Number of stage markers that UpdateVisual found on the visual; zero until then.
		/// </summary>
		int stageCount;
		bool shouldReleaseAutoBreak;

		bool isCompleted;
		public bool IsCompleted
		{
			get
			{
				return isCompleted;
			}
			private set
			{
				// Completed and the sound fire only when the state actually changes.
				if (isCompleted != value)
				{
					isCompleted = value;
					Completed?.Invoke(this);
					The.SoundManager.PlaySound("MatchAroundRemove");
				}
			}
		}
		public event Action<MatchAround> Completed;
		public event Action OnHit;

		/// <summary>
		/// -1 means not yet known; it is set from HitsToShowInGoal when Id is assigned, otherwise
		/// from stageCount on the first UpdateVisual.
		/// </summary>
		int hitRemains = -1;

		/// <summary>
		/// Reasons already applied, so one damage source counts only once unless ignoreProcessing
		/// is passed.
		/// </summary>
		readonly List<DamageReason> damageReasons = new List<DamageReason>();

		public int LegacyHitCount = 5;
		// count to display
		public int Lives => Math.Max(hitRemains, stageCount);

		// count to destroy
		public int HitRemains => hitRemains;

		// count of frames in animation
		public int HitCount => stageCount;

		public bool DisplayHitsInGoal { get; private set; }

		public bool DontAutoRemove;

		Widget visual;
		public Widget Visual => visual;

		void SetId(string value)
		{
			id = value;

			var config = NewMatchAroundConfig.TryGet(id);
			// Only counts above 1 preset the remaining hits and show them in the goal; other
			// configs leave hitRemains for UpdateVisual.
			if (config.HitsToShowInGoal > 1) {
				DisplayHitsInGoal = true;
				hitRemains = config.HitsToShowInGoal;
			} else {
				DisplayHitsInGoal = false;
			}
		}
		
		public static List<IntVector2> CalcCells(MatchAround ma, Board board)
		{
			var config = NewMatchAroundConfig.Get(ma.Id);
			// Config offsets shifted by Position, e.g. a 2 by 2 shape at (4,6) covers (4,6),
			// (4,7), (5,6), (5,7).
			return config.Cells().Select(c => c + ma.Position).ToList();
		}

		public void UpdateVisual(Board board, bool forceUpdate = false)
		{
			// A null Id uses the board's legacy widget, so without that widget there is nothing to
			// clone.
			if (Id == null && board.LegacyMatchAroundWidget == null) {
				Logger.Write("no board.MatchAroundWidget in UpdateVisual");
				return;
			}
			// Unless forced, an existing visual is kept and a completed instance gets no new one;
			// a forced call disposes the old widget first.
			if (!forceUpdate) {
				if (visual != null) { // already updated
					return;
				}
				if (IsCompleted) { // no more creations
					return;
				}
			}
			if (visual != null) {
				visual.UnlinkAndDispose();
			}
			var config = NewMatchAroundConfig.Get(Id);
			
			if (config.WidgetIdOrPath != null) {
 				visual = board.CreateMatchAroundGfx(config.WidgetIdOrPath);
			} else {
				visual = board.LegacyMatchAroundWidget.Clone<Widget>();
			}

			// calc stage count
			stageCount = 0;
			// Counts stages by probing the markers for stages 1, 2, 3 and so on until a lookup
			// finds nothing; a widget with markers "1" to "3" under the Generic mapping gives a
			// count of 3.
			while (visual.Markers.TryFind(config.GetStageAnimation(stageCount+1)) != null) {
				stageCount++;
			}
			// A config icon always replaces the board texture; otherwise the visual's Icon child
			// is used only if the board has no texture yet.
			if (config.Icon != null) {
				board.MatchAroundIconTexture = new SerializableTexture(config.Icon);
			} else if (board.MatchAroundIconTexture == null) {
				board.MatchAroundIconTexture = visual["Icon"].Texture;
			}

			// A preset from HitsToShowInGoal is kept here; only an unknown count takes the stage
			// count.
			if (hitRemains == -1) {
				hitRemains = stageCount;
			}
			UpdateCellsOnBoard(board);
			UpdateVisualPosition(board);
			board.widgets.AddNode(visual);
			visual.Layer = 19;
			// Frame-skip mode skips the animation; the widget is still created, placed and added.
			if (!Testing.Bot.FrameSkipMode) {
				visual.RunAnimation(config.GetStageAnimation(Stage));
			}
		}

		/// <summary>
		/// Blocks every covered cell that lies on the board and clears its item; coordinates off
		/// the board are skipped.
		/// </summary>
		public void UpdateCellsOnBoard(Board board)
		{
			Cells = CalcCells(this, board).ToList();
			foreach (var coords in Cells) {
				if (board.IsValidCell(coords)) {
					var cell = board.GetCell(coords);
					cell.blocked = CellBlocker.MatchAround; // disable cells
					cell.Item = null;
				}
			}
		}

		public bool Contains(int x, int y)
		{
			foreach(var point in Cells)
			{
				if (point.X == x && point.Y == y)
					return true;
			}
			return false;
		}
		
		public void UpdateVisualPosition(Board board)
		{
			if (visual != null) {
				visual.Position = CalcCenter(board);
			}
		}

		public void Hit(PlayBoard board, DamageReason damageReason, bool ignoreProcessing = false)
		{
			// A damage reason already seen is ignored unless ignoreProcessing is true, in which
			// case it is recorded again and counts.
			if (damageReasons.Contains(damageReason) && !ignoreProcessing) {
				return;
			}
			var config = NewMatchAroundConfig.Get(Id);
			damageReasons.Add(damageReason);

			shouldReleaseAutoBreak = true;
			// Remaining hits stop at 0. With 3 stages and 3 hits left, one hit leaves 2 and Stage
			// becomes 3 - 2 = 1, and that stage's animation plays.
			hitRemains = Math.Max(0, hitRemains - 1);
			Stage = stageCount - hitRemains;
			if (stageCount > 0 && !Testing.Bot.FrameSkipMode) {
				// An instance that has DontAutoRemove and is already completed keeps its current
				// animation.
				if (!DontAutoRemove || !IsCompleted) {
					visual.RunAnimation(config.GetStageAnimation(Stage));
				}
			}
			
			// OnHit fires before IsCompleted is updated, so the final hit raises OnHit and then
			// Completed.
			if (!IsCompleted) {
				OnHit?.Invoke();
			}

			IsCompleted = hitRemains == 0;

			foreach (var coords in Cells) {
				if (board.IsValidCell(coords)) {
					var cell = board.GetCell(coords);
					// On the last hit each cell is unblocked, kept from falling for at least
					// ReleaseTimeout seconds and marked dying, while the visual is raised above
					// the board.
					if (hitRemains == 0 && !DontAutoRemove) {
						cell.blocked = CellBlocker.None;
						cell.lockedFromFallingTimer = Mathf.Max(
							cell.lockedFromFallingTimer,
							config.ReleaseTimeout);
						cell.DyingMatchAround = true;

						if (visual != null) {
							visual.Layer = 39;
							// prevent descendants change animation
							foreach (var m in visual.Descendants) {
								m.Layer = 0;
							}
						}
					}
				}
			}
			// The visual is left in place so its last animation can play; Remove here only clears
			// the cell blockers again.
			if (IsCompleted && !DontAutoRemove) {
				board.MatchArounds.Remove(this);
				Remove(board, false);
			}
			// Score is added for every accepted hit, the completing one included.
			board.AddScoreGeneric(The.Config.HitMatchAroundScore, CalcCenter(board));
		}

		/// <summary>
		/// A running visual is disposed when its animation stops rather than cut off mid-play;
		/// cells are unblocked only where they lie on the board.
		/// </summary>
		public void Remove(LogicBoard board, bool shouldRemoveVisual = true)
		{
			if (visual != null && shouldRemoveVisual) {
				if (visual.IsRunning) {
					visual.AnimationStopped += () => visual.UnlinkAndDispose();
				} else {
					visual.UnlinkAndDispose();
				}
			}
			if (Cells != null) {
				foreach (var point in Cells) {
					if (board.IsValidCell(point)) {
						var cell = board.GetCell(point);
						if (cell != null) {
							cell.blocked = CellBlocker.None;
						}
					}
				}
			}
		}

		/// <summary>
		/// Delegates to the cell's own auto-break with the default break type.
		/// </summary>
		public void AutoBreak(Cell cell, float time, DamageReason damageReason)
		{
			cell.AutoBreak(time, damageReason, BreakType.Default);
		}

		public void RefreshState()
		{
			if (shouldReleaseAutoBreak) {
				shouldReleaseAutoBreak = false;
			}
		}

		/// <summary>
		/// Bounding box of the cells, each moved by its shake offset, centred and scaled to pixels:
		/// cells (2,3) to (3,4) with no shake give (2.5,3.5) + 0.5 = (3,4) cells, the shared corner
		/// of the block.
		/// </summary>
		public Vector2 CalcCenter(Board board)
		{
			Rectangle bb = new Rectangle(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
			foreach (var c in Cells) {
				var shakeOffset = board.GetPositionOffsetForShakeEffect(board.GetCellSafe(c));
				bb = bb.IncludingPoint((Vector2)c + shakeOffset);
			}
			return (bb.Center + Vector2.Half) * board.CellSize;
		}
		
		/// <summary>
		/// Extent of the bounding box of Cells: a 2 by 2 block at any position gives (2,2).
		/// </summary>
		public IntVector2 CalcSize()
		{
			var xmin = int.MaxValue;
			var xmax = int.MinValue;
			var ymin = int.MaxValue;
			var ymax = int.MinValue;
			foreach (var cell in Cells) {
				xmin = Math.Min(xmin, cell.X);
				xmax = Math.Max(xmax, cell.X);
				ymin = Math.Min(ymin, cell.Y);
				ymax = Math.Max(ymax, cell.Y);
			}
			return new IntVector2(xmax - xmin + 1, ymax - ymin + 1);
		}

		/// <summary>
		/// Shallow copy that drops the widget, so the clone gets its own on the next UpdateVisual;
		/// the cell list, the damage-reason list and the event handlers stay shared.
		/// </summary>
		public MatchAround Clone()
		{
			var c = (MatchAround)MemberwiseClone();
			c.visual = null;
			return c;
		}

		/// <summary>
		/// Builds the visual if it is missing, recentres it and sets only the vertical scale,
		/// keeping the horizontal one.
		/// </summary>
		public void UpdateVisualScale(Board board, float ratio)
		{
			UpdateVisual(board);
			UpdateVisualPosition(board);
			visual.Scale = new Vector2(visual.Scale.X, ratio);
		}

		public bool Contains(IntVector2 xy) {
			for (int i = 0; i < Cells.Count; ++i) {
				if (Cells[i] == xy) {
					return true;
				}
			}
			return false;
		}
	}
}
