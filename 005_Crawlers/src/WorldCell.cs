/*
 * One cell of the world grid, also used as a path-finding node. It holds the cell's state, grid
 * indices, open-side flags and whether each neighbour is water. Setting any open-side flag
 * recomputes the water flags from the four neighbours, and the Draw properties combine both. The
 * relative-index methods map indices across the grid's wrapping edges. Expand asks the grid for
 * passable neighbours using the passable states carried in the path's tag. Node IDs come from a
 * static counter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using TorlaVex;
using TorlaVex.PathFinding;
using Crawlers.Graphics;
using Crawlers.AI;
using System.Collections.Generic;

namespace Crawlers
{
    /// <summary>
    /// A basic structure of the Cells used to make up the game world grid
    /// </summary>
    class WorldCell : IPathNode
    {
        #region Fields

        const int UP_SIDE_INDEX = 0;
        const int RIGHT_SIDE_INDEX = 3;
        const int BOTTOM_SIDE_INDEX = 4;
        const int LEFT_SIDE_INDEX = 1;
        const int TOP_SIDE_INDEX = 2;


        /// <summary>
        /// Count comes after the real states, so its value, 5, is the number of them.
        /// </summary>
        public enum CellState
        {
            Empty = 0,
            Earth,
            Rock,
            Water,
            Power,
            Count
        }

        private GameWorld world;

        private WorldGrid grid;

        /// <summary>
        /// New cells start as Earth; previousState holds Empty, the enum default, until State is
        /// first set.
        /// </summary>
        private CellState state = CellState.Earth;
        private CellState previousState;

        private int xIndex;
        private int yIndex;

        private Matrix worldMatrix;

        private DungeonObject cellObject;

        private bool leftOpen;
        private bool bottomOpen;
        private bool topOpen;
        private bool rightOpen;

        private bool alphaLeft;
        private bool alphaRight;
        private bool alphaTop;
        private bool alphaBottom;

        private bool isWet;

        bool discovered;

        Cue earthDugCue;
        Cue buildCompleteCue;

        #endregion

        #region Constructors

        public WorldCell(GameWorld world, WorldGrid grid, int xIndex, int yIndex)
        {
            // Pre-increment of a static counter: the first cell gets ID 1 and each later cell the
            // next integer; this class never resets it.
            NodeID = (++NodeIDS);

            this.world = world;
            this.grid = grid;
            // Stays Identity, as nothing else in this class assigns it.
            worldMatrix = Matrix.Identity;
        
            this.xIndex = xIndex;
            this.yIndex = yIndex;
        }

        ~WorldCell()
        {

        }

        #endregion

        #region Public Methods

        public bool HasOpenSide()
        {
            return leftOpen || rightOpen
                    || topOpen || bottomOpen;
        }

        /// <summary>
        /// Resets all four flags; a Water cell keeps them all false, and any other cell gets each
        /// flag set where that neighbour is Water. Runs only from the four open-side setters.
        /// </summary>
        private void UpdatePrimitive()
        {
            alphaLeft = false;
            alphaRight = false;
            alphaTop = false;
            alphaBottom = false;

            if (State != CellState.Water)
            {
                alphaLeft = grid.CellHasState(xIndex - 1, yIndex, CellState.Water);
                alphaRight = grid.CellHasState(xIndex + 1, yIndex, CellState.Water);
                alphaTop = grid.CellHasState(xIndex, yIndex - 1, CellState.Water);
                alphaBottom = grid.CellHasState(xIndex, yIndex + 1, CellState.Water);
            }
        }

        /// <summary>
        /// Handles the cells state change
        /// </summary>
        private void StateChanged()
        {
            if (previousState == CellState.Earth)
            {
                if (state == CellState.Empty)
                {
                    Vector3 worldPos = Vector3.Zero;
                    grid.GetCellCentre(xIndex, yIndex, ref worldPos);
                }
            }
            else if (previousState == CellState.Empty)
            {
                if (state == CellState.Earth)
                {
                    Vector3 worldPos = Vector3.Zero;
                    grid.GetCellCentre(xIndex, yIndex, ref worldPos);
                }
            }
        }

        /// <summary>
        /// Gets the Cells X Index relative to the given origin on the grid
        /// Wrapping cells around the edges of the world.  3 is before 1 with an origin of 2
        /// </summary>
        /// <param name="origin"></param>
        /// <returns></returns>
        public int GetRelativeXIndex(int origin)
        {
            // Example with width 10: origin 1 and xIndex 9 give 8 > 5, so -1 is returned and the
            // cell sits just left of the origin; origin 8 and xIndex 0 give -8 < -5, so 10 is
            // returned.
            int width = grid.Width;

            if (xIndex - origin > width / 2)
            {
                return xIndex - width;
            }
            else if (xIndex - origin < -(width / 2))
            {
                return xIndex + width;
            }
            else
            {
                return xIndex;
            }
        }

        /// <summary>
        /// Gets the Cells Y Index relative to the given origin on the grid
        /// Wrapping cells around the edges of the world.  3 is before 1 with an origin of 2
        /// </summary>
        /// <param name="origin"></param>
        /// <returns></returns>
        public int GetRelativeYIndex(int origin)
        {
            // Same rule as the X version, using the grid height.
            int height = grid.Height;

            if (yIndex - origin > height / 2)
            {
                return yIndex - height;
            }
            else if (yIndex - origin < -(height / 2))
            {
                return yIndex + height;
            }
            else
            {
                return yIndex;
            }
        }

        #endregion

        #region Accessor Methods

        public CellState State
        {
            get 
            { 
                return state; 
            }
            set 
            {
                // The old value is saved before overwriting, even when the new value is the same,
                // so StateChanged can compare both.
                previousState = state;
                state = value; 
                StateChanged();
            }
        }

        public int XIndex
        {
            get { return xIndex; }
            set { xIndex = value; }
        }

        public int YIndex
        {
            get { return yIndex; }
            set { yIndex = value; }
        }

        public WorldGrid WorldGrid
        {
            get { return grid; }
        }

        public Matrix World
        {
            get
            {
                return worldMatrix;
            }
        }

        /// <summary>
        /// Set by crawlers to a progress fraction while digging or building, and reset to 0 when
        /// the action ends.
        /// </summary>
        public float TintAmount{get;set;}

        public bool Highlighted{get;set;}

        public bool LeftOpen
        {
            get
            {
                return leftOpen;
            }
            set
            {
                leftOpen = value;
                UpdatePrimitive();
            }
        }

        public bool RightOpen
        {
            get
            {
                return rightOpen;
            }
            set
            {
                rightOpen = value;
                UpdatePrimitive();
            }
        }

        public bool TopOpen
        {
            get
            {
                return topOpen;
            }
            set
            {
                topOpen = value;
                UpdatePrimitive();
            }
        }

        public bool BottomOpen
        {
            get
            {
                return bottomOpen;
            }
            set
            {
                bottomOpen = value;
                UpdatePrimitive();
            }
        }

        public bool IsWet
        {
            get
            {
                return isWet;
            }
            set
            {
                isWet = value;
            }
        }

        public bool AlphaLeft
        {
            get
            {
                return alphaLeft;
            }
        }

        public bool AlphaTop
        {
            get
            {
                return alphaTop;
            }
        }

        public bool AlphaRight
        {
            get
            {
                return alphaRight;
            }
        }

        public bool AlphaBottom
        {
            get
            {
                return alphaBottom;
            }
        }

        public bool DrawLeft
        {
            get
            {
                // Drawn if this side is open, or if a non-water cell borders water on this side.
                return leftOpen || (state != CellState.Water && AlphaLeft);
            }
        }

        public bool DrawTop
        {
            get
            {
                return topOpen || (state != CellState.Water && AlphaTop);
            }
        }

        public bool DrawRight
        {
            get
            {
                return rightOpen || (state != CellState.Water && AlphaRight);
            }
        }

        public bool DrawBottom
        {
            get
            {
                return bottomOpen || (state != CellState.Water && AlphaBottom);
            }
        }

        public DungeonObject CellObject
        {
            get
            {
                return cellObject;
            }
            set
            {
                cellObject = value;
            }
        }

        public bool Discovered
        {
            get
            {
                return discovered;
            }
            set
            {
                discovered = value;
            }
        }

        public int NodeID
        {
            get;
            private set;
        }

        #endregion

        #region IPathNode Members


        public void Expand(Path path, ICollection<IPathNode> expandedNodes)
        {
            // path.Tag must hold a CrawlersPath; otherwise the as cast gives null and reading
            // PassableStates throws.
            CrawlersPath cPath = path.Tag as CrawlersPath;
            grid.GetPassableNeighbourCellAStarNodes(xIndex, yIndex, expandedNodes,
                cPath.PassableStates);
        }

        /// <summary>
        /// Shared by every WorldCell and incremented only in the constructor.
        /// </summary>
        private static int NodeIDS = 0;

        #endregion
    }
}
