/*
 * A Transition subclass that passes the GameWorld to the base constructor and also keeps it in a
 * field typed as GameWorld for subclasses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TorlaVex.Misc;
using TorlaVex.GameState;
using TorlaVex;

namespace Crawlers.World
{
    internal class CrawlersTransition : Transition
    {
        protected GameWorld world;

        //----------------------------------------------------------------------
        public CrawlersTransition(GameWorld world)
            : base(world)
        {
            this.world = world;
        }
    }
}
