namespace Crawlers
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			// Run blocks until the game exits, and the using block then disposes the world.
			using (GameWorld game = new GameWorld())
			{
				game.Components.Add(new GamePadStandIn.KeyboardGamePad(game));
				game.Run();
			}
		}
	}
}
