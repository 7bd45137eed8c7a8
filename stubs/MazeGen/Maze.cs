// Stand-in for the outside maze generator (MazeGen) that the level editor's GenMaze command uses:
// a depth-first (recursive backtracker) maze on a Width x Height grid of cells, where the
// passages run through the odd coordinates and everything else starts as wall.
using System;
using System.Collections.Generic;

namespace MazeGen
{
    public class Maze
    {
        public enum CellState { Wall, Path }

        public Maze(int width, int height)
        {
            Width = width;
            Height = height;
            cells = new CellState[width, height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public CellState this[int x, int y] { get { return cells[x, y]; } }

        /// <summary>Carves the passages; with fixedSeed the same size gives the same maze.</summary>
        public void GenerateMaze(bool fixedSeed)
        {
            Random random = fixedSeed ? new Random(0) : new Random();
            Array.Clear(cells, 0, cells.Length);
            if (Width < 2 || Height < 2)
                return;

            Stack<Point> stack = new Stack<Point>();
            cells[1, 1] = CellState.Path;
            stack.Push(new Point(1, 1));
            List<Point> next = new List<Point>(4);
            while (stack.Count > 0)
            {
                Point p = stack.Peek();
                next.Clear();
                foreach (Point d in Steps)
                {
                    int x = p.X + d.X * 2, y = p.Y + d.Y * 2;
                    if (x > 0 && y > 0 && x < Width - 1 && y < Height - 1 && cells[x, y] == CellState.Wall)
                        next.Add(d);
                }
                if (next.Count == 0)
                {
                    stack.Pop();
                    continue;
                }
                Point step = next[random.Next(next.Count)];
                cells[p.X + step.X, p.Y + step.Y] = CellState.Path;
                cells[p.X + step.X * 2, p.Y + step.Y * 2] = CellState.Path;
                stack.Push(new Point(p.X + step.X * 2, p.Y + step.Y * 2));
            }
        }

        static readonly Point[] Steps = { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) };

        readonly CellState[,] cells;

        struct Point
        {
            public Point(int x, int y) { X = x; Y = y; }
            public readonly int X, Y;
        }
    }
}
