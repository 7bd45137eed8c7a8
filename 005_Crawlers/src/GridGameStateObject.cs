/*
 * Game state that owns the world grid, with a no-op water hook for subclasses.
 */
namespace Crawlers
{
	class GridGameStateObject : CrawlersGameStateObject
	{
		private WorldGrid grid;

		public GridGameStateObject( GameWorld world )
			: base( world )
		{ }
		
		public virtual void PowerConsumedByWater( int x, int y ) { }

        /// <summary>
        /// Shifts relX and relY by one grid width or height so they lie within half a grid of the
        /// base: with width 30, base 2 and relX 28, relX becomes -2.
        /// </summary>
        public void GetRelativeGridIndices( int baseX, int baseY, ref int relX, ref int relY )
        {
            if ( relX - baseX > WorldGrid.Width / 2 )
                relX += -WorldGrid.Width;
            else if ( relX - baseX < -( WorldGrid.Width / 2 ) )
                relX += WorldGrid.Width;
    
            if ( relY - baseY > WorldGrid.Height / 2 )
                relY += -WorldGrid.Height;
            else if ( relY - baseY < -( WorldGrid.Height / 2 ) )
                relY += WorldGrid.Height;
        }

		#region Accessors/Mutators

		public WorldGrid WorldGrid
		{
			get { return grid; }
			set { grid = value; }
		}

		#endregion
	}
}
