// Writes the story levels (the tutorial and the ten stock levels) with the game's own level
// format, LevelData.Save:
//
//     dotnet run --project tools/StoryLevels -- 005_Crawlers/Content/StoryLevels
using System;
using System.IO;
using CrawlersData;
using State = CrawlersData.GridData.CellData.CellState;

static class StoryLevels
{
    /// <summary>
    /// The first argument is the output folder, with the current directory as the default.
    /// CreateDirectory succeeds even if the folder already exists, and each level name becomes the
    /// file name with ".lvl" added.
    /// </summary>
    static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : ".";
        Directory.CreateDirectory(folder);

        Save(folder, "A Light Start", Tutorial());
        Save(folder, "A Sea of Hope", SeaOfHope());
        Save(folder, "Bottleneck", Bottleneck());
        Save(folder, "Corridor", Corridor());
        Save(folder, "Dark Temple", DarkTemple());
        Save(folder, "De moat ion", Moat());
        Save(folder, "Four Corners", FourCorners());
        Save(folder, "River Crossing", RiverCrossing());
        Save(folder, "Rocky Pebbles", RockyPebbles());
        Save(folder, "Spiral", Spiral());
        Save(folder, "Water Race", WaterRace());
        return 0;
    }

    static void Save(string folder, string name, LevelData level)
    {
        // RequiredPower is counted from the final grid, so it matches however many power cells the
        // builder placed, including any that overwrote others.
        int power = 0;
        for (int x = 0; x < level.Grid.Width; x++)
            for (int y = 0; y < level.Grid.Height; y++)
                if (level.Grid[x, y].State == State.Power)
                    power++;
        level.RequiredPower = (byte)power;
        // File.Create replaces an existing file of the same name, so rerunning the tool overwrites
        // the levels.
        using (FileStream stream = File.Create(Path.Combine(folder, name + ".lvl")))
            LevelData.Save(stream, level);
    }

    /// <summary>Earth with a rock edge, the lair at (lairX, lairY) and one life costing one cell.</summary>
    static LevelData Level(int size, int lairX, int lairY, int maxSeekers)
    {
        // The whole square is first filled with rock, then the inside is refilled with earth,
        // leaving a one-cell rock border. For size 32, that puts rock at indices 0 and 31 and
        // earth from 1 to 30.
        LevelData level = new LevelData();
        level.Grid = new GridData();
        level.Grid.SetupNewGrid((byte)size, (byte)size, State.Earth);
        Fill(level, 0, 0, size - 1, size - 1, State.Rock);
        Fill(level, 1, 1, size - 2, size - 2, State.Earth);
        level.Lair = new CellIndexData((byte)lairX, (byte)lairY);
        level.PlayerReviveCost = 1;
        level.MaxSeekers = (byte)maxSeekers;
        level.NextLevelInfo.FilePath = "";
        return level;
    }

    static void Fill(LevelData level, int x0, int y0, int x1, int y1, State state)
    {
        // Both corners are inclusive, so Fill(1, 13, 30, 13) sets 30 cells in one row. Later fills
        // overwrite earlier ones, which makes the order of calls in each builder matter.
        for (int x = x0; x <= x1; x++)
            for (int y = y0; y <= y1; y++)
                level.Grid[x, y].State = state;
    }

    static void Power(LevelData level, params (int X, int Y)[] cells)
    {
        foreach (var c in cells)
            level.Grid[c.X, c.Y].State = State.Power;
    }

    /// <summary>A seeker spawn point in a dug-out pocket.</summary>
    static void Spawn(LevelData level, params (int X, int Y)[] cells)
    {
        foreach (var c in cells)
        {
            // Each spawn cell is cleared to Empty and also recorded in the level's spawn list.
            level.Grid[c.X, c.Y].State = State.Empty;
            level.SeekerSpawnPoints.Add(new CellIndexData((byte)c.X, (byte)c.Y));
        }
    }

    static LevelData Tutorial()
    {
        LevelData level = Level(24, 12, 12, 0);
        Power(level, (12, 8), (16, 12), (12, 17), (8, 12), (17, 17), (7, 7));

        // The text action is the first entry in Actions, so index 0 in the event's ActionIDs
        // refers to it. The event fires at level start, at most once.
        TextBoxActionData text = new TextBoxActionData();
        foreach (string page in new[]
        {
            "The queen needs light to live. Find her energy.",
            "Hold A and a direction to dig through the earth.",
            "Hold A on an energy cell to collect it.",
            "Carry it to the lair and drop it with X.",
            "Feed her every cell to finish the level.",
        })
            text.AddPage(new TextBoxActionData.Page(page));
        level.Actions.Add(text);
        EventData start = new EventData();
        start.Triggers = EventData.TRIGGER_LEVEL_START;
        start.MaxTriggerCount = 1;
        start.ActionIDs.Add(0);
        level.Events.Add(start);
        return level;
    }

    static LevelData SeaOfHope()
    {
        LevelData level = Level(32, 8, 16, 2);
        // Water covers x 18 to 30, then the earth island at x 22 to 26, y 12 to 19 is carved back;
        // the power cells at (24,15) and (24,16) sit on it.
        Fill(level, 18, 1, 30, 30, State.Water);
        Fill(level, 22, 12, 26, 19, State.Earth);
        Power(level, (4, 4), (12, 6), (4, 26), (13, 25), (15, 16), (24, 15), (24, 16));
        Spawn(level, (3, 16), (14, 2));
        return level;
    }

    static LevelData Bottleneck()
    {
        LevelData level = Level(32, 16, 24, 2);
        // A two-row rock band crosses the map, and x 15 to 16 is reopened as the only earth gap.
        Fill(level, 1, 12, 30, 13, State.Rock);
        Fill(level, 15, 12, 16, 13, State.Earth);
        Power(level, (4, 4), (10, 8), (16, 3), (22, 7), (27, 4), (6, 20), (26, 27));
        Spawn(level, (3, 3), (28, 9));
        return level;
    }

    static LevelData Corridor()
    {
        LevelData level = Level(32, 4, 16, 2);
        // Rock rows 13 and 19 frame an empty tunnel along row 16 from x 8 to 29. The spawn is at
        // its far end, and the lair is at x 4.
        Fill(level, 1, 13, 30, 13, State.Rock);
        Fill(level, 1, 19, 30, 19, State.Rock);
        Fill(level, 8, 16, 29, 16, State.Empty);
        Power(level, (10, 15), (14, 17), (18, 15), (22, 17), (26, 15), (29, 17));
        Spawn(level, (29, 16));
        return level;
    }

    static LevelData DarkTemple()
    {
        LevelData level = Level(32, 16, 27, 3);
        for (int ring = 0; ring < 3; ring++)
        {
            // Ring 0 gives a = 6, b = 25: walls on rows 4 and 23 and on columns 6 and 25. Rings 1
            // and 2 step 3 inwards. Each bottom wall (row b − 2) opens at x 15 on even rings and
            // at x 16 on odd rings, so the gaps do not line up.
            int a = 6 + ring * 3, b = 25 - ring * 3;
            Fill(level, a, a - 2, b, a - 2, State.Rock);
            Fill(level, a, b - 2, b, b - 2, State.Rock);
            Fill(level, a, a - 2, a, b - 2, State.Rock);
            Fill(level, b, a - 2, b, b - 2, State.Rock);
            level.Grid[15 + (ring % 2 == 0 ? 0 : 1), b - 2].State = State.Earth;
        }
        Power(level, (15, 13), (16, 13), (15, 10), (10, 14), (21, 14), (4, 4), (27, 4));
        Spawn(level, (2, 2), (29, 2), (15, 14));
        return level;
    }

    static LevelData Moat()
    {
        LevelData level = Level(32, 16, 16, 2);
        // Water fills 11 to 21, then earth refills 12 to 20, leaving a one-cell moat. Cell (16,21)
        // turns its bottom edge into an earth bridge.
        Fill(level, 11, 11, 21, 21, State.Water);
        Fill(level, 12, 12, 20, 20, State.Earth);
        Fill(level, 16, 21, 16, 21, State.Earth);
        Power(level, (18, 13), (4, 4), (27, 4), (4, 27), (27, 27), (16, 25));
        Spawn(level, (2, 16), (29, 16));
        return level;
    }

    static LevelData FourCorners()
    {
        LevelData level = Level(32, 16, 16, 3);
        Power(level, (3, 3), (4, 3), (3, 4), (28, 3), (27, 3), (28, 4), (3, 28), (4, 28), (3, 27), (28, 28), (27, 28), (28, 27));
        Spawn(level, (16, 3), (3, 16), (28, 16));
        return level;
    }

    static LevelData RiverCrossing()
    {
        LevelData level = Level(32, 7, 16, 2);
        // Water runs the full height in columns 16 to 18. Rock crosses it on rows 8 and 24, and an
        // earth bridge spans x 15 to 19 on row 16.
        Fill(level, 16, 1, 18, 30, State.Water);
        Fill(level, 16, 8, 18, 8, State.Rock);
        Fill(level, 16, 24, 18, 24, State.Rock);
        Fill(level, 15, 16, 19, 16, State.Earth);
        Power(level, (24, 5), (26, 14), (23, 20), (27, 27), (5, 4), (10, 26));
        Spawn(level, (28, 3), (28, 28));
        return level;
    }

    static LevelData RockyPebbles()
    {
        LevelData level = Level(32, 16, 16, 2);
        // The fixed seed makes each run place the same pebbles. Next(2, 30) yields 2 to 29, and
        // cells within 2 of (16,16) are skipped. Repeated picks mean fewer than 120 rocks, and
        // power cells placed afterwards overwrite any rock.
        Random random = new Random(7);
        for (int i = 0; i < 120; i++)
        {
            int x = random.Next(2, 30), y = random.Next(2, 30);
            if (Math.Abs(x - 16) > 2 || Math.Abs(y - 16) > 2)
                level.Grid[x, y].State = State.Rock;
        }
        Power(level, (5, 5), (26, 5), (5, 26), (26, 26), (16, 6), (16, 26), (6, 16), (26, 16));
        Spawn(level, (2, 2), (29, 29));
        return level;
    }

    static LevelData Spiral()
    {
        LevelData level = Level(32, 16, 16, 2);
        // Walls turning outwards from the lair, each arm longer than the last.
        int x = 13, y = 13, length = 6;
        int[] dx = { 1, 0, -1, 0 }, dy = { 0, 1, 0, -1 };
        for (int arm = 0; arm < 12; arm++, length += 2)
        {
            for (int i = 0; i < length; i++)
            {
                if (x > 0 && y > 0 && x < 31 && y < 31)
                    level.Grid[x, y].State = State.Rock;
                x += dx[arm % 4];
                y += dy[arm % 4];
            }
        }
        // Clears the 3 by 3 around the lair after the spiral has run.
        Fill(level, 15, 15, 17, 17, State.Earth);
        Power(level, (19, 14), (20, 20), (11, 21), (10, 10), (24, 8), (25, 24), (6, 26));
        Spawn(level, (2, 2), (29, 29));
        return level;
    }

    static LevelData WaterRace()
    {
        LevelData level = Level(32, 16, 26, 1);
        // Water fills rows 1 to 6 behind a rock wall on row 7. The only way through the wall is
        // earth at x 14 to 18.
        Fill(level, 1, 1, 30, 6, State.Water);
        Fill(level, 1, 7, 30, 7, State.Rock);
        Fill(level, 14, 7, 18, 7, State.Earth);
        Power(level, (8, 10), (12, 9), (16, 9), (20, 9), (24, 10), (16, 14), (6, 20), (26, 20));
        Spawn(level, (2, 29));
        return level;
    }
}
