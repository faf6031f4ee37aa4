/*
 * Gives timed breaking of walls on a grid. BreakList holds positions with countdowns and hands
 * each expired position to ExecuteCallback. BaffleWallsBoard owns vertical and horizontal wall
 * grids, one break list for each, and a per-cell wave timer grid that reports cells as their
 * timers run out.
 */
using Lime;
using System;
using System.Collections.Generic;

namespace Match
{
    public static class BreakTypeExtensions
    {
        public static bool IsLineVertical(this BreakType type)
        {
            return type == BreakType.LineVerticalUp || type == BreakType.LineVerticalDown || type == BreakType.LineVerticalCenter;
        }

        public static bool IsLineHorizontal(this BreakType type)
        {
            return type == BreakType.LineHorizontalLeft || type == BreakType.LineHorizontalRight || type == BreakType.LineHorizontalCenter;
        }

        /// <summary>
        /// True for any of the six vertical or horizontal line kinds.
        /// </summary>
        public static bool IsLine(this BreakType type)
        {
            return IsLineVertical(type) || IsLineHorizontal(type);
        }
    }

    public class BreakList
    {
        private class ListItem
        {
            public IntVector2 Position;
            public float timer;
        }

        private List<ListItem> list = new List<ListItem>();

        //add new break with a timer
        public void Add(IntVector2 position, float time)
        {
            list.Add(new ListItem { Position = position, timer = time });
        }

        //subtract the delta time and excute when it arrives 0
        public void Execute(float delta)
        {
            // Walks backwards so that RemoveAt(i) only shifts entries that have already been
            // visited.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                list[i].timer -= delta;
                if (list[i].timer <= 0)
                {
                    var pos = list[i].Position;
                    // The entry is removed before the callback runs. Anything the callback adds
                    // goes to the end, above i, so it is first counted down on the next Execute
                    // call.
                    list.RemoveAt(i);
                    // ExecuteCallback must be assigned before any timer expires; a null delegate
                    // throws here.
                    ExecuteCallback(pos);
                }
            }
        }

        public bool IsEmpty()
        {
            return list.Count == 0;
        }

        public Action<IntVector2> ExecuteCallback;

    }

    public class BaffleWallsBoard
    {
        public Wall[,] verticalWalls;
        public Wall[,] horizontalWalls;

        public BreakList verticalBreakList = new BreakList();
        public BreakList horizontalBreakList = new BreakList();

        public bool AreBreakListsEmpty()
        {
            return verticalBreakList.IsEmpty() && horizontalBreakList.IsEmpty();
        }

        public void ExecuteBreakLists(float delta)
        {
            // Within one tick, horizontal breaks fire before vertical ones.
            horizontalBreakList.Execute(delta);
            verticalBreakList.Execute(delta);
        }

        public bool CallbacksInitialized;

        public BaffleWallsBoard(int width, int height)
        {
            this.width = width;
            this.height = height;
            verticalWalls = new Wall[width, height];
            horizontalWalls = new Wall[width, height];
            waveTimers = new float[width, height];
        }

        /// <summary>
        /// Yields each cell whose timer crosses from positive to zero or below during this call.
        /// Cells already at zero or below are idle and skipped, so each arming is reported once.
        /// Example: timer 0.1 with delta 0.05 is yielded on the second call. The decrement is lazy:
        /// cells after the point where enumeration stops are not updated.
        /// </summary>
        public IEnumerable<IntVector2> UpdateWave(float delta)
        {
            var width = waveTimers.GetLength(0);
            var height = waveTimers.GetLength(1);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (waveTimers[x, y] > 0)
                    {
                        waveTimers[x, y] -= delta;
                        if (waveTimers[x, y] <= 0)
                            yield return new IntVector2(x, y);
                    }
                }
            }
        }

        public float[,] waveTimers;
        int width;
        int height;

        /// <summary>
        /// Goes column by column. For each cell it yields the vertical wall, then the horizontal
        /// wall.
        /// </summary>
        public IEnumerable<Wall> Enumerate()
        {
            for (var x = 0; x < width; ++x)
            {
                for (var y = 0; y < height; ++y)
                {
                    yield return verticalWalls[x, y];
                    yield return horizontalWalls[x, y];
                }
            }
        }
    }
}
