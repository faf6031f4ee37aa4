/*
 * Bit flags recording how a level ended: one win bit, several loss bits and Abort. No member takes
 * bit 10, so Abort is 1<<11, which is 2048.
 */
using Match.Analytics.Types;

namespace Match
{
	namespace Analytics.Types
	{
		[System.Flags]
		public enum FinishReasonFlags
		{
			None = 0,
			Win               = 1<<0,
			Lose_TimeBomb     = 1<<1,
			Lose_OutOfMoves   = 1<<2,
			Lose_TilesFail    = 1<<3,
			Lose_SouvenirGoalFail = 1<<4,
			Lose_ScoreGoalFail = 1<<5,
			Lose_ResourceGoalFail = 1<<6,
			Lose_OutOfTime    = 1<<7,
			Lose_ButterFail   = 1<<8,
			Lose_SandFail     = 1<<9,
			Abort = 1<<11,
			}
	}
}
