using System.Collections.Generic;
using Lime;
using Orange;
using Serialization = System.Runtime.Serialization;
using Yuzu;
using static Match.PlaysetModel;

namespace Match
{
    /// <summary>
    /// this is an imitation of additional package.
    /// so, there is package unit = Playset.
    /// it's described in 2 parts: PlaysetConfig and ItemConfig.
    /// It's like this idea: "Manifest of package and all items of package"
    /// </summary>
    public class PlaysetItem
    {
        public PlaysetConfig PlaysetConfig;
        public ItemConfig ItemConfig;
    }

    public class PlaysetReward
    {
        /// <summary>
        /// Holds the candidate items; the player receives only NumberOfItemsUserShouldReceive of
        /// them.
        /// </summary>
        public List<PlaysetItem> Items;// reward contains item, which is not own
        public int NumberOfItemsUserShouldReceive;
    }

    public class ProgressReward
    {
        public City City;
        public int Level;
        public bool Completion;
    }
}
