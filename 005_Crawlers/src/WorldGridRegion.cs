/*
 * Stores a rectangle given as X, Y, Width and Height, together with a WorldGrid reference that is
 * kept but not read here.
 */
namespace Crawlers
{
	class WorldGridRegion
	{
		WorldGrid grid;

		public WorldGridRegion(WorldGrid grid, int x, int y, int width, int height)
		{
			this.grid = grid;
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}

		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
	}
}
