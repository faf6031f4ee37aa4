/*
 * Holds a Yuzu-serialized list of level tier pack configs and an integer UnlockingLevel.
 */
using System.Collections.Generic;
using Yuzu;

namespace Match
{
    public class BranchConfig
    {
        [YuzuMember]
        public List<LevelTierPackConfig> Levels { get; } = new List<LevelTierPackConfig>();
        [YuzuMember]
        public int UnlockingLevel;
    }
}
