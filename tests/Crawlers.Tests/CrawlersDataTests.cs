/*
 * Checks that LevelData.Load reads a level in each version of the binary format from 0 to 3,
 * refuses a newer version, and that a level written by LevelData.Save comes back with its grid,
 * settings and every kind of action and event. LoadVersion writes a level field by field in the
 * order the loader expects for the version it is given. The first test therefore fails if Load
 * skips or adds a field for any version.
 */
using System.IO;
using CrawlersData;
using QualaFen;
using Xunit;
using State = CrawlersData.GridData.CellData.CellState;

namespace Crawlers.Tests
{
    public class CrawlersDataTests
    {
        /// <summary>A level as each version of the format wrote it.</summary>
        static LevelData LoadVersion(ushort version)
        {
            // The version goes first. The fields after it follow in load order, and those that
            // only later versions carry are guarded by the same comparisons that the assertions
            // use.
            MemoryStream stream = new MemoryStream();
            BinaryStreamWriter w = new BinaryStreamWriter(stream);
            w.Write(version);
            new CellIndexData(2, 3).Save(w);
            w.Write((byte)4); w.Write((byte)1); w.Write((byte)2); w.Write(0u);
            // One seeker spawn point, (5, 6); the test checks its Y of 6.
            w.Write((byte)1); new CellIndexData(5, 6).Save(w);
            GridData grid = new GridData();
            // An 8 by 8 earth grid with a single power cell at (1, 1), which the test reads back.
            grid.SetupNewGrid(8, 8, State.Earth);
            grid[1, 1].State = State.Power;
            grid.Save(w);
            w.Write((byte)1); w.Write(EventData.TRIGGER_LEVEL_START); w.Write((byte)1); w.Write(new byte[] { 0 });
            // Only version 3 carries this ushort after the event. The test expects it back as a
            // MaxTriggerCount of 2, and 0 for the earlier versions, where it is absent.
            if (version == 3)
                w.Write((ushort)2);
            w.Write((byte)1); new ConsoleOutputActionData("hello").Save(w);
            w.Write((byte)0);
            // NextLevelInfo starts at version 1 and regions at version 2. So the test expects a
            // null FilePath for version 0 and no regions below version 2.
            if (version >= 1)
                new NextLevelInfoData { FilePath = "Next" }.Save(w);
            if (version >= 2)
            {
                w.Write((byte)1);
                new RegionData { Position = new CellIndexData(1, 2), Width = 3, Height = 4 }.Save(w);
            }
            // Rewinds so that Load starts at the version field.
            stream.Position = 0;
            return LevelData.Load(stream);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void LoadsEveryVersionOfTheFormat(ushort version)
        {
            LevelData level = LoadVersion(version);
            Assert.Equal((2, 3), (level.Lair.X, level.Lair.Y));
            Assert.Equal((byte)6, level.SeekerSpawnPoints[0].Y);
            Assert.Equal(State.Power, level.Grid[1, 1].State);
            Assert.Equal(EventData.TRIGGER_LEVEL_START, level.Events[0].Triggers);
            Assert.Equal(version == 3 ? 2 : 0, level.Events[0].MaxTriggerCount);
            Assert.Equal("hello", ((ConsoleOutputActionData)level.Actions[0]).Output);
            Assert.Equal(version >= 1 ? "Next" : null, level.NextLevelInfo.FilePath);
            Assert.Equal(version >= 2 ? 1 : 0, level.Regions.Count);
        }

        [Fact]
        public void RefusesANewerVersion()
        {
            // The stream holds only a version field of 4, one above the newest version that
            // LoadVersion builds, and Load must throw LevelLoadException for it.
            MemoryStream stream = new MemoryStream(new byte[] { 4, 0 });
            Assert.Throws<LevelLoadException>(() => LevelData.Load(stream));
        }

        [Fact]
        public void ASavedLevelLoadsBackWithEveryActionAndEventKind()
        {
            LevelData level = new LevelData();
            level.Grid = new GridData();
            level.Grid.SetupNewGrid(6, 4, State.Earth);
            level.Grid[2, 3].State = State.Power;
            level.Lair = new CellIndexData(1, 1);
            level.RequiredPower = 5;
            level.PlayerReviveCost = 2;
            level.MaxSeekers = 3;
            level.SeekerSpawnPoints.Add(new CellIndexData(5, 3));
            level.NextLevelInfo.FilePath = "Spiral";
            TextBoxActionData text = new TextBoxActionData();
            text.AddPage(new TextBoxActionData.Page("one"));
            // Index 5 lies past the end of a one-page box. The assertions below expect this page
            // back as the second one, pages[1], with a count of 2.
            text[5] = new TextBoxActionData.Page("two");
            level.Actions.Add(new ConsoleOutputActionData("out"));
            level.Actions.Add(text);
            level.Actions.Add(new ChangeGridActionData { StartIndex = new CellIndexData(0, 1), EndIndex = new CellIndexData(2, 3), State = State.Water });
            level.Actions.Add(new TimerActionData { Time = 2.5f });
            level.Actions.Add(new SetPieceActionData { SetPieceKey = "LevelStart" });
            level.Events.Add(new DistanceCheckEventData { Triggers = EventData.TRIGGER_DISTANCE_CHECK, Distance = 3, Crawler1 = 0, XIndex1 = 7, YIndex1 = 8, Crawler2 = 1 });
            level.SetPieces.Add(new SetPieceData { Key = "Intro" });
            level.SetPieces[0].Actions.Add(4);

            MemoryStream stream = new MemoryStream();
            LevelData.Save(stream, level);
            stream.Position = 0;
            LevelData loaded = LevelData.Load(stream);

            Assert.Equal((byte)6, loaded.Grid.Width);
            Assert.Equal(State.Power, loaded.Grid[2, 3].State);
            // (3, 2) is the power cell's coordinates swapped, so this catches X and Y being
            // exchanged on save or load.
            Assert.Equal(State.Earth, loaded.Grid[3, 2].State);
            Assert.Equal((1, 1), (loaded.Lair.X, loaded.Lair.Y));
            // The three byte settings are compared as one array, in the order they were set.
            Assert.Equal(new byte[] { 5, 2, 3 }, new[] { loaded.RequiredPower, loaded.PlayerReviveCost, loaded.MaxSeekers });
            Assert.Equal((byte)5, loaded.SeekerSpawnPoints[0].X);
            Assert.Equal("Spiral", loaded.NextLevelInfo.FilePath);
            Assert.Equal("out", ((ConsoleOutputActionData)loaded.Actions[0]).Output);
            TextBoxActionData pages = (TextBoxActionData)loaded.Actions[1];
            Assert.Equal(2, pages.Count);
            Assert.Equal("two", pages[1].PageText);
            ChangeGridActionData change = (ChangeGridActionData)loaded.Actions[2];
            Assert.Equal((0, 1, 2, 3, State.Water), (change.StartIndex.X, change.StartIndex.Y, change.EndIndex.X, change.EndIndex.Y, change.State));
            Assert.Equal(2.5f, ((TimerActionData)loaded.Actions[3]).Time);
            Assert.Equal("LevelStart", ((SetPieceActionData)loaded.Actions[4]).SetPieceKey);
            DistanceCheckEventData distance = (DistanceCheckEventData)loaded.Events[0];
            Assert.Equal((3f, 7, 8, 1), (distance.Distance, distance.XIndex1, distance.YIndex1, distance.Crawler2));
            Assert.Equal("Intro", loaded.SetPieces[0].Key);
            Assert.Equal(4, loaded.SetPieces[0].Actions[0]);
        }
    }
}
