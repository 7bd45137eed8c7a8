/*
 * Base for pick-ups. It holds an in-use flag, a render command for subclasses to fill, and a
 * pick-up multiplier that defaults to 1 and only subclasses can change.
 */
using Crawlers.Graphics;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace Crawlers
{
    class DungeonObject : GameEntity
    {
        private bool inUse;
		protected RenderCommand renderCommand;
		protected float pickUpMultiplier = 1.0f;

        public DungeonObject( GameWorld world, GameGameStateObject gameState )
            :base( world, gameState )
        {

        }

		public virtual bool CanBePickedUp()
		{
			return true;
		}

		#region Accessors/Mutators

		public bool InUse
		{
			get { return inUse; }
			set { inUse = value; }
		}

		public float PickUpMultiplier
		{
			get { return pickUpMultiplier; }
		}

		#endregion
	}
}
