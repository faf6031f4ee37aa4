/*
 * Copies end-of-level board figures from the game screen's level play summary into the "board"
 * group: clock times, marble and bonus counts, kinds of match, and fail indicators. Only the
 * matched-marble total is read from the board itself.
 */
using System.Linq;
using Match.ScreensAndDialogs.GameScreen;

namespace Match.Statistics
{
    public class GroupBoard : StatGroup
    {
        public GroupBoard(GameScreen gs) : base("board")
        {
            Json["clock_wall_time"] = gs.LevelPlaySummary.RealWorldElapsedTimeSeconds;
            Json["clock_game_time"] = gs.LevelPlaySummary.GameClockElapsedTimeSeconds;
            Json["total_board_spaces"] = gs.LevelPlaySummary.TotalBoardSpaces;

            Json["total_marbles_dropped"] = gs.LevelPlaySummary.TotalDroppedMarbles;
            Json["total_marbles_seen"] = gs.LevelPlaySummary.TotalSeenMarbles;
            // Sums the matched counts for each kind, so 12, 7 and 3 give 22; an empty collection
            // gives 0.
            int total = gs.board.MatchedMarbles.Aggregate(0, (accumulated, n) => accumulated + n);
            Json["total_marbles_matched"] = total;

            Json["total_bonus_seen"] = gs.LevelPlaySummary.TotalSeenBonuses;
            // Matched bonuses are the sum of the four used-bonus counters: line, kite, bomb and
            // lightning.
            Json["total_bonus_matched"] = gs.LevelPlaySummary.UsedLineBonuses
                                          + gs.LevelPlaySummary.UsedKiteBonuses
                                          + gs.LevelPlaySummary.UsedBombBonuses
                                          + gs.LevelPlaySummary.UsedLightningBonuses;
            Json["marble_on_marble"] = gs.LevelPlaySummary.TotalMarbleMatches;
            Json["bonus_on_marble"] = gs.LevelPlaySummary.UsedBonusOnMarble;
            Json["bonus_on_bonus"] = gs.LevelPlaySummary.UsedBonusOnBonus;

            Json["total_limited_moves"] = gs.LevelPlaySummary.LackOfMovesCount;
            // The shuffle count is reported under the no-moves key.
            Json["total_no_moves"] = gs.GetNumShuffles();
            Json["near_miss_fail"] = gs.LevelPlaySummary.OneTurnOrHammerToWin;
        }
    }
}
