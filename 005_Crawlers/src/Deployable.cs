/*
 * A dungeon object that starts packed and can be picked up only while packed. Unpack clears the
 * flag, and nothing in the class sets it back. Update and Draw defer to the base class, and Draw2D
 * draws nothing.
 */
using TorlaVex;
using Microsoft.Xna.Framework;

namespace Crawlers
{
    class Deployable : DungeonObject
    {
        protected bool packed = true;

        public Deployable(GameWorld world, GameGameStateObject gameState)
            : base(world, gameState)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        public override void Draw2D()
        {
        }

        public void Unpack()
        {
            packed = false;
        }

        public override bool CanBePickedUp()
        {
            return packed;
        }
    }
}
