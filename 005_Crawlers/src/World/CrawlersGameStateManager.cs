/*
 * Game state manager built with a FadeTransition for both transition arguments.
 */
using TorlaVex.GameState;

namespace Crawlers.World
{
    class CrawlersGameStateManager : GameStateManager
    {
        public CrawlersGameStateManager( GameWorld world )
            : base( world, new FadeTransition( world ), new FadeTransition( world ) ) { }
    }
}
