/*
 * Base for entities placed on the wrapping world grid. Every position setter routes through
 * PositionUpdated, which wraps the position into the grid and recomputes the entity's cell
 * indices.
 */
using System;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace Crawlers
{
    class DungeonEntity : DrawableGameComponent, IDisposable
    {
        private int id;
        private Vector3 position = Vector3.Zero;
        private int xIndex;
        private int yIndex;

        protected GameWorld world;
        protected GridGameStateObject gameState;
        protected bool active = true;

        /// <summary>
        /// gameState.WorldGrid must be set before any position setter runs, because PositionUpdated
        /// reads it.
        /// </summary>
        public DungeonEntity( GameWorld world, GridGameStateObject gameState )
            : base(world)
        {
            this.world = world;
            this.gameState = gameState;           
        }

        public virtual void Dispose() { }

        public virtual void Draw2D() { }

        #region Accessors/Mutators

        private void PositionUpdated()
        {
            WorldGrid grid = gameState.WorldGrid;
            // Wrapping runs first, so the cell lookup always gets an in-grid position.
            grid.WrapPosition( ref position );
            grid.GetIndexAtPosition( position, out xIndex, out yIndex );
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; PositionUpdated(); }
        }

        /// <summary>
        /// Setting X, Y or Z alone re-wraps the whole vector, so reading X back can differ from the
        /// value written.
        /// </summary>
        public float X
        {
            get { return position.X; }
            set { position.X = value; PositionUpdated(); }
        }

        public float Y
        {
            get { return position.Y; }
            set { position.Y = value; PositionUpdated(); }
        }

        public float Z
        {
            get { return position.Z; }
            set { position.Z = value; PositionUpdated(); }
        }

        /// <summary>
        /// Read-only; refreshed only through the position setters.
        /// </summary>
        public int XIndex
        {
            get { return xIndex; }
        }

        public int YIndex
        {
            get { return yIndex; }
        }

        #endregion
    }
}
