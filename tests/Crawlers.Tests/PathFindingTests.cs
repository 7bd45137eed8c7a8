/*
 * Tests the A* search of TorlaVex.PathFinding on small text maps. MapNode turns map cells into
 * path nodes whose Expand offers the open cells beside them, Manhattan is the distance estimate,
 * and Search steps an AStarPath until it completes and then collects the path. One test checks the
 * length and first node of the shortest route around rock. The other checks that a walled-off goal
 * ends the search without it being found.
 */
using System;
using System.Collections.Generic;
using TorlaVex.PathFinding;
using Xunit;

namespace Crawlers.Tests
{
    public class PathFindingTests
    {
        /// <summary>A cell of a small map, where '#' is rock.</summary>
        class MapNode : IPathNode
        {
            public MapNode(string[] map, Dictionary<int, MapNode> nodes, int x, int y)
            {
                this.map = map; this.nodes = nodes; X = x; Y = y;
            }

            /// <summary>
            /// Offers the up to four side neighbours that lie inside the map and are not '#'. There
            /// are no diagonal moves, so each step changes X or Y by one.
            /// </summary>
            public void Expand(Path path, ICollection<IPathNode> expandedNodes)
            {
                foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                {
                    int x = X + dx, y = Y + dy;
                    if (y >= 0 && y < map.Length && x >= 0 && x < map[y].Length && map[y][x] != '#')
                        expandedNodes.Add(At(map, nodes, x, y));
                }
            }

            public static MapNode At(string[] map, Dictionary<int, MapNode> nodes, int x, int y)
            {
                // Nodes are shared through the dictionary, keyed as NodeID is, so a cell reached
                // twice gives the same object. The key y * 100 + x stays unique only while rows
                // are shorter than 100 cells.
                if (!nodes.TryGetValue(y * 100 + x, out MapNode node))
                    nodes[y * 100 + x] = node = new MapNode(map, nodes, x, y);
                return node;
            }

            public int NodeID { get { return Y * 100 + X; } }
            public readonly int X, Y;
            readonly string[] map;
            readonly Dictionary<int, MapNode> nodes;
        }

        static int Manhattan(ref IPathNode a, ref IPathNode b)
        {
            MapNode m = (MapNode)a, n = (MapNode)b;
            return Math.Abs(m.X - n.X) + Math.Abs(m.Y - n.Y);
        }

        static (AStarPath, List<IPathNode>) Search(string[] map, int sx, int sy, int gx, int gy)
        {
            var nodes = new Dictionary<int, MapNode>();
            var search = new AStarPath(Manhattan);
            search.Start(MapNode.At(map, nodes, sx, sy), MapNode.At(map, nodes, gx, gy));
            while (!search.Complete)
                search.Step();
            var path = new List<IPathNode>();
            search.GetPath(path);
            return (search, path);
        }

        [Fact]
        public void FindsTheShortestWayAroundRock()
        {
            string[] map =
            {
                ".....",
                ".###.",
                "...#.",
                "##.#.",
                ".....",
            };
            var (search, path) = Search(map, 0, 2, 4, 0);

            Assert.True(search.GoalFound);
            // From (0,2) up to the top row and along it: 2 + 4 steps, 7 cells.
            Assert.Equal(7, path.Count);
            // The first node of the path is the goal, (4, 0), so GetPath lists the route starting
            // from the goal end.
            Assert.Equal((4, 0), (((MapNode)path[0]).X, ((MapNode)path[0]).Y));
        }

        [Fact]
        public void ReportsNoRouteWhenTheGoalIsWalledOff()
        {
            string[] map =
            {
                "..#..",
                "..#..",
                "..#..",
            };
            // Column 2 is rock in every row, so nothing on the left side reaches (4, 2).
            var (search, _) = Search(map, 0, 0, 4, 2);

            Assert.True(search.Complete);
            Assert.False(search.GoalFound);

            string[] shutIn =
            {
                ".#..",
                "#...",
            };
            // The start's only neighbours inside the map, (1, 0) and (0, 1), are both rock, so the
            // search has nothing to expand from the start.
            Assert.False(Search(shutIn, 0, 0, 3, 1).Item1.GoalFound);
        }
    }
}
