/*
 * Declares helper enums, a cell snapshot struct and callback delegates nested in the partial
 * PlayBoard class.
 */
using Lime;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Yuzu;

namespace Match
{
	public partial class PlayBoard : Board
	{
		private enum CellScoreType
		{
			Cell,
			VerticalWall,
			HorizontalWall,
		}

		private enum ItemColorSelectionWay
		{
			Worst,
			Bad,
			BadExcludingWorst,
			Best,
		}

		public enum MatchType
		{
			Horizontal,
			Vertical,
			Square,
		}

		public enum MoveType
		{
			HorizontalSwap,
			VerticalSwap,
			DoubleTap,
		}

		/// <summary>
		/// Groups a cell's item, state and fall-related values in one value type; teleports is a
		/// list reference, so copies of the struct share the same list.
		/// </summary>
		private struct SavedCellState
		{
			public Item item;
			public CellState state;
			public float timer;
			public int sideFall;
			public Direction currentFallSource;
			public List<IntVector2> teleports;
		}

		private enum SetFallingStateAniMode
		{
			Default,
			Force,
			None,
		}

		/// <summary>
		/// None is -1, so the other members take 0 to 8 in the order listed, from GoalBonusSpawn
		/// through Regular; reordering them changes their numeric values.
		/// </summary>
		public enum SwapPriority
		{
			None = -1,
			GoalBonusSpawn,
			LightningSpawn,
			BombSpawn,
			LineSpawn,
			KiteSpawn,
			GoalAchieving,
			DoubleBonusOrLightningFire,
			SingleBonusFire,
			Regular,
		}

		public delegate bool CollectedResourceCallback(Item item, IntVector2? spawnsBonusAt, bool silent);
		public delegate void TimeBonusActivatedCallback(Vector2 pos);
	}
}
