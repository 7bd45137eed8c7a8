namespace Crawlers
{
    /// <summary>
    /// The codes that DungeonCrawler keeps in currentDirection.
    /// </summary>
    public static class Direction
    {
        public const int Left = 0;
        public const int Up = 1;
        public const int Right = 2;
        public const int Down = 3;
    }
}
