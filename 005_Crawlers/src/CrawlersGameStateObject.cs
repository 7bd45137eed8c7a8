using TorlaVex;
using TorlaVex.GameState;

namespace Crawlers
{
    /// <summary>
    /// Basic state object. Conatins reference to the GameWorld
    /// </summary>
	class CrawlersGameStateObject : GameStateObject
	{
		/// <summary>
		/// Same object as the base's game reference, kept typed as GameWorld so subclasses reach
		/// its game-specific members without casting.
		/// </summary>
		protected GameWorld world;

		public CrawlersGameStateObject( GameWorld world )
            : base(world)
		{
			this.world = world;
		}

	}
}
