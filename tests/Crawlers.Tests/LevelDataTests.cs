using System.IO;
using CrawlersData;
using Xunit;

namespace Crawlers.Tests
{
    public class LevelDataTests
    {
        [Fact]
        public void SavedLevelLoadsBackTheSame()
        {
            LevelData level = new LevelData();
            level.Grid = new GridData();
            level.Grid.SetupNewGrid(6, 4, GridData.CellData.CellState.Earth);
            level.Grid[2, 3].State = GridData.CellData.CellState.Power;
            level.Lair = new CellIndexData(1, 1);
            level.RequiredPower = 5;
            level.PlayerReviveCost = 2;
            level.MaxSeekers = 3;
            level.SeekerSpawnPoints.Add(new CellIndexData(5, 3));
            level.NextLevelInfo.FilePath = "Spiral";

            MemoryStream stream = new MemoryStream();
            LevelData.Save(stream, level);
            stream.Position = 0;
            LevelData loaded = LevelData.Load(stream);

            Assert.Equal((byte)6, loaded.Grid.Width);
            Assert.Equal(GridData.CellData.CellState.Power, loaded.Grid[2, 3].State);
            Assert.Equal(GridData.CellData.CellState.Earth, loaded.Grid[3, 2].State);
            Assert.Equal((1, 1), (loaded.Lair.X, loaded.Lair.Y));
            Assert.Equal(new byte[] { 5, 2, 3 }, new[] { loaded.RequiredPower, loaded.PlayerReviveCost, loaded.MaxSeekers });
            Assert.Equal((byte)5, loaded.SeekerSpawnPoints[0].X);
            Assert.Equal("Spiral", loaded.NextLevelInfo.FilePath);
        }
    }
}
