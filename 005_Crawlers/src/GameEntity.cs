/*
 * Keeps a second reference to the game state, typed as GameGameStateObject, for subclasses.
 */
using Microsoft.Xna.Framework;

namespace Crawlers
{
    class GameEntity : DungeonEntity
    {
        protected GameGameStateObject gameGameState;

        public GameEntity( GameWorld world, GameGameStateObject gameState )
            : base( world, gameState )
        {
            this.gameGameState = gameState;
        }
    }
}
