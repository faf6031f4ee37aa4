/*
 * Holds the user-stats and location stat groups kept for a level, with all members serialized
 * through Yuzu.
 */
namespace Match.Statistics
{
    using Match.ScreensAndDialogs.GameScreen;

    using Yuzu;

    [YuzuAll(YuzuItemKind.Any)]
    public class LevelStash
    {
        public GroupUserStats UserStats { get; set; }
        public GroupLocation LocationStats { get; set; }
    }
}
