using System;

using TorlaVex.PathFinding;

namespace Crawlers.AI
{
    class Heuristics
    {
        /// <summary>
        /// Works only with WorldCell nodes; any other node type gives null here and fails on
        /// search.WorldGrid.
        /// </summary>
        public static int WorldCellStraightLineDistance(ref IPathNode searchNode, ref IPathNode goalNode)
        {
            WorldCell search = searchNode as WorldCell;
            WorldCell goal = goalNode as WorldCell;

            WorldGrid grid = search.WorldGrid;

            bool pass = grid.IsCellPassable(search.XIndex, search.YIndex);
            // The search cell's indices are mapped across the grid's wrap to lie nearest the goal,
            // and the squared gap is taken from those, e.g. a gap of 3 and 4 scores 25.
            int relX = search.GetRelativeXIndex(goal.XIndex);
            int relY = search.GetRelativeYIndex(goal.YIndex);

            double xDiff = Math.Pow(Math.Abs(relX - goal.XIndex), 2);
            double yDiff = Math.Pow(Math.Abs(relY - goal.YIndex), 2);

            // Squared distance with no square root, e.g. gaps of 3 and 4 give 25 rather than 5.
            int result = (int)Math.Round(xDiff + yDiff);

            return result;
        }

        /// <summary>
        /// A constant score that gives every node equal weight.
        /// </summary>
        public static int WorldCellOne(ref IPathNode searchNode, ref IPathNode goalNode)
        {
            return 1;
        }
    }
}
