/*
 * Pairs a path's ordered cells with the walkers that travel along it.
 */
using System.Collections.Generic;
using Lime;

namespace Match
{
    public class WalkerPath
    {
        public List<IntVector2> Cells;
        public List<Walker> Walkers;
        public PathRenderOptions? LockedRenderOptions;
        public int GoalId;
    }
}
