/*
 * Builds cell layouts for the menu backdrop, a fixed debug level, two random dungeon generators
 * and levels loaded from data. Each builder writes WorldCell states into the WorldGrid held by the
 * game state or IGridController. Most builders also place the queen and player, register power
 * cells and seeker spawn points, spawn seekers and finish with UpdateCellStatus. Shared helpers
 * stamp square areas, fill the grid, threshold Perlin noise to a target coverage, and grow random
 * rivers and paths. They also collect the reachable free cells around the lair, from which power
 * and spawns are drawn without reuse.
 */
using System;
using System.Collections.Generic;
using TorlaVex;
using TorlaVex.Misc;
using Microsoft.Xna.Framework;
using Crawlers.AI;
using CrawlersgameDataNS = CrawlersData;

namespace Crawlers
{
    class WorldGenerator
    {
        /// <summary>
        /// Lays two noise layers over the grid and opens a small pocket near the corner; it places
        /// no queen, player or seekers.
        /// </summary>
        static public void GenerateMainMenuWorld(GameWorld world, MainMenuGameStateObject gameState)
        {
            WorldGrid grid = gameState.WorldGrid;

            float waterCellStatePercent = 0.9f;
            int waterCellBorder = 3;
            float waterStatePersistance = 0.4f;
            float waterNoiseIncrement = 0.15f;

            float rockCellStatePercent = 0.3f;
            int rockCellBorder = 3;
            float rockStatePersistance = 0.4f;
            float rockNoiseIncrement = 0.05f;


            // By parameter position, this Water layer uses persistence 0.3, 3 octaves, noise
            // increment 0.4 and a target coverage of 5% to 20% of the grid.
            SetGridStateFromNoise(ref grid,
                WorldCell.CellState.Water,
                rockCellStatePercent,
                rockCellBorder,
                rockStatePersistance,
                rockNoiseIncrement,
                0.2f);

            // The Rock layer uses persistence 0.9, 3 octaves, increment 0.4 and 15% to 30%
            // coverage; running second, it overwrites water wherever both layers pass their
            // thresholds.
            SetGridStateFromNoise(ref grid,
                WorldCell.CellState.Rock,
                waterCellStatePercent,
                waterCellBorder,
                waterStatePersistance,
                waterNoiseIncrement,
                0.3f);

            // Leaves a 5x5 Earth square around cell (1,1) whose inner 3x3 is Empty, an open pocket
            // ringed by earth.
            SetAreaState(ref grid, 1, 1, 2, WorldCell.CellState.Earth);
            SetAreaState(ref grid, 1, 1, 1, WorldCell.CellState.Empty);


            grid.UpdateCellStatus();
        }

        /// <summary>
        /// Builds a hand-made test level: queen at cell (1,1), player at (2,2) with 2 power, one
        /// walled seeker pocket and 300 registered power cells scattered at random.
        /// </summary>
        static public void GenerateDebugWorld(GameWorld world, GameGameStateObject gameState)
        {
            WorldGrid grid = gameState.WorldGrid;

            Vector3 playerPos = Vector3.Zero;
            grid.GetCellCentre(1, 1, ref playerPos);
            gameState.SetQueenPosition(playerPos);

            // Vector3 is a struct, so the queen keeps the value it was given when this buffer is
            // reused for the player.
            grid.GetCellCentre(2, 2, ref playerPos);
            gameState.SetPlayerPosition(playerPos);
            gameState.Player.AddPower(2);

            for (int dx = 0; dx < 4; dx++)
            {
                for (int dy = 0; dy < 4; dy++)
                {
                    grid.SetCellState(dx, dy, WorldCell.CellState.Empty);
                }
            }
            grid.SetCellState(3, 4, WorldCell.CellState.Power);

            for (int y = 0; y < grid.Height; y++)
            {
                grid.SetCellState(3, y, WorldCell.CellState.Empty);
                grid.SetCellState(grid.Width - 3, y, WorldCell.CellState.Empty);
            }
            for (int x = 0; x < grid.Width; x++)
            {
                grid.SetCellState(x, 8, WorldCell.CellState.Empty);
                grid.SetCellState(x, grid.Height - 3, WorldCell.CellState.Empty);
            }

            // Sets every cell to Empty; the pockets below are carved into this open grid.
            FillWorld(ref grid, WorldCell.CellState.Empty);
            SetAreaState(ref grid, 1, 1, 2, WorldCell.CellState.Earth);
            SetAreaState(ref grid, 1, 1, 1, WorldCell.CellState.Empty);

            int seekerx = 14; int seekery = 2;
            // Concentric squares around (14,2): Earth out to 8 cells, a one-cell Water ring at 7,
            // an Earth ring at 6, and an Empty 11x11 core where the seeker spawns.
            SetAreaState(ref grid, seekerx, seekery, 8, WorldCell.CellState.Earth);
            SetAreaState(ref grid, seekerx, seekery, 7, WorldCell.CellState.Water);
            SetAreaState(ref grid, seekerx, seekery, 6, WorldCell.CellState.Earth);
            SetAreaState(ref grid, seekerx, seekery, 5, WorldCell.CellState.Empty);
            gameState.AddSeekerSpawnPoint(seekerx, seekery);
            grid.UpdateCellStatus();

            gameState.MaxSeekerNumber = 1;

            // Adds MaxSeekerNumber - 1 random spawn points besides the fixed one, so with one
            // seeker it adds none.
            for (int i = 0; i < gameState.MaxSeekerNumber - 1; i++)
            {
                int xi = STMaths.RandomInt(3, grid.Width);
                int yi = STMaths.RandomInt(3, grid.Height);
                grid.SetCellState(xi, yi, WorldCell.CellState.Empty);
                gameState.AddSeekerSpawnPoint(xi, yi);
            }

            for (int i = 0; i < gameState.MaxSeekerNumber; i++)
            {
                gameState.SpawnSeeker();
            }

            for (int i = 0; i < 300; i++)
            {
                int x = STMaths.RandomInt(3, grid.Width);
                int y = STMaths.RandomInt(3, grid.Height);
                // Draws again until the cell has no Water neighbour, so no pickup touches water;
                // it keeps drawing until such a cell comes up.
                while (grid.HasNeighbourWithState(x, y, WorldCell.CellState.Water, true))
                {
                    x = STMaths.RandomInt(3, grid.Width);
                    y = STMaths.RandomInt(3, grid.Height);
                }
                // The cell is set to Earth and registered with the game state as a power cell; the
                // same cell can be drawn more than once.
                grid.SetCellState(x, y, WorldCell.CellState.Earth);
                gameState.RegisterPowerCell(x, y);
            }

            // Again, for the spawn points and earth cells set since the first update.
            grid.UpdateCellStatus();
        }

        /// <summary>
        /// Counts reported back to the caller about the layout that was kept.
        /// </summary>
        public struct DungeonStats
        {
            public int PowerCells;
            public int ReachablePowerCells;
            public int WaterCells;
            public int RockCells;
            public int Iterations;
        }

        /// <summary>
        /// Retries random layouts until at least 80% of power cells can be reached from the queen,
        /// giving up after 11 attempts and keeping the last one. Each try refills the whole grid,
        /// and seekers are added only on the try that is kept.
        /// </summary>
        static public DungeonStats GenerateDungeon2(GameWorld world, IGridController gridController)
        {
            WorldGrid grid = gridController.WorldGrid;
            DungeonStats stats = new DungeonStats();

            int x, y;

            List<WorldCell.CellState> passableCells = new List<WorldCell.CellState>();
            CrawlersPath path = new CrawlersPath(world, grid);

            bool regenWorld = false;
            int iterations = 0;

            // Integer scale factor from grid area; e.g. 64x48 = 3072 cells gives 3.
            int wurstPercent = grid.Width * grid.Height / 1000;
            while (!regenWorld)
            {
                iterations++;
                passableCells.Clear();
                passableCells.Add(WorldCell.CellState.Earth);

                // Create simple level
                FillWorld(ref grid, WorldCell.CellState.Earth);

                // With a factor of 3 this gives 3 to 12 rock strands of up to 60 cells of travel,
                // each one or three cells wide, turning about 15% of steps each way.
                int amountOfMountains = STMaths.RandomInt(wurstPercent, wurstPercent * 4);
                for (int i = 0; i < amountOfMountains; i++)
                {
                    x = STMaths.RandomInt(0, grid.Width);
                    y = STMaths.RandomInt(0, grid.Height);

                    AddRiver(ref grid, x, y, 1, 2, 60, 0.15f, WorldCell.CellState.Rock);
                }

                // Water strands travel at most 20 cells and turn twice as often, giving short,
                // winding lakes.
                int amountOfLakes = STMaths.RandomInt(wurstPercent, wurstPercent * 4);
                for (int i = 0; i < amountOfLakes; i++)
                {
                    x = STMaths.RandomInt(0, grid.Width);
                    y = STMaths.RandomInt(0, grid.Height);

                    AddRiver(ref grid, x, y, 1, 2, 20, 0.3f, WorldCell.CellState.Water);
                }

                // Integer division halves the factor first: 3 gives bounds 30 and 50, while a
                // factor of 1 gives 0 for both.
                int amountOfPaths = STMaths.RandomInt(30 * (wurstPercent / 2), 50 * (wurstPercent / 2));
                for (int i = 0; i < amountOfPaths; i++)
                {
                    x = STMaths.RandomInt(0, grid.Width);
                    y = STMaths.RandomInt(0, grid.Height);

                    // With maxLength 1, AddRandomPath paints only its start cell, so each call
                    // leaves one Power cell at (x, y) whatever was there.
                    AddRandomPath(ref grid, x, y, 1, passableCells, WorldCell.CellState.Power);
                }

                // The 2-cell margin matches the 5x5 area changed around the queen just below.
                int queenX = STMaths.RandomInt(2, grid.Width - 2);
                int queenY = STMaths.RandomInt(2, grid.Height - 2);
                // Water within two cells becomes Earth and the inner 3x3 is emptied, so the lair
                // never starts flooded; the player is placed one cell to the queen's right.
                ReplaceAreaState(ref grid, queenX, queenY, 2, WorldCell.CellState.Water, WorldCell.CellState.Earth);
                SetAreaState(ref grid, queenX, queenY, 1, WorldCell.CellState.Empty);

                Vector3 position = Vector3.Zero;
                grid.GetCellCentre(queenX, queenY, ref position);
                gridController.SetQueenPosition(position);
                grid.GetCellCentre(queenX + 1, queenY, ref position);
                gridController.SetPlayerPosition(position);
                gridController.ReviveAll();

                // Clean-up pickups next to water, then calc stats
                List<WorldCell> power = new List<WorldCell>();
                List<WorldCell> rock = new List<WorldCell>();
                List<WorldCell> water = new List<WorldCell>();
                for (int i = 0; i < grid.Width; i++)
                {
                    for (int j = 0; j < grid.Height; j++)
                    {
                        WorldCell cell = grid.GetCell(i, j);
                        // Power cells touching water are turned back to Earth before counting, so
                        // the stats and the reachability test see only the pickups that remain.
                        if (cell.State == WorldCell.CellState.Power
                            && grid.HasNeighbourWithState(i, j, WorldCell.CellState.Water, true))
                        {
                            cell.State = WorldCell.CellState.Earth;
                        }

                        // Only Power reaches the break and the power.Add below; every other case
                        // uses continue to move on to the next cell.
                        switch (cell.State)
                        {
                            case WorldCell.CellState.Empty:
                                continue;
                            case WorldCell.CellState.Earth:
                                continue;
                            case WorldCell.CellState.Rock:
                                rock.Add(cell);
                                continue;
                            case WorldCell.CellState.Water:
                                water.Add(cell);
                                continue;
                            case WorldCell.CellState.Power:
                                break;
                            default:
                                continue;
                        }
                        power.Add(cell);
                    }
                }

                // Reachability is searched over Empty and Power cells; the same path object serves
                // every attempt.
                path.PassableStates.Add(WorldCell.CellState.Empty);
                path.PassableStates.Add(WorldCell.CellState.Power);
                int reachablePowerCells = 0;
                foreach (WorldCell cell in power)
                {
                    if (path.FindPath(queenX, queenY, cell.XIndex, cell.YIndex))
                    {
                        reachablePowerCells++;
                    }
                }
                stats.PowerCells = power.Count;
                stats.WaterCells = water.Count;
                stats.RockCells = rock.Count;
                stats.ReachablePowerCells = reachablePowerCells;
                stats.Iterations = iterations;

                regenWorld = true;
                // Accepts when the reachable fraction is at least 0.8; e.g. 8 of 10 passes and 7
                // of 10 fails. With no power cells the division is 0/0, which gives NaN, so the
                // comparison fails and another layout is tried.
                regenWorld = (float)reachablePowerCells / power.Count >= 0.8f ? regenWorld : false;

                // Seekers and their spawn points are placed only in the layout that is kept, the
                // accepted one or the last one tried.
                if (regenWorld || iterations > 10)
                {
                    gridController.MaxSeekerNumber = STMaths.RandomInt(1, 4);
                    int seekerSpawnPoints = STMaths.RandomInt(1, 5);
                    for (int i = 0; i < seekerSpawnPoints; i++)
                    {
                        // Each spawn point gets a 3x3 Earth block with an Empty centre, kept at
                        // least two cells from the low edges.
                        x = STMaths.RandomInt(2, grid.Width - 2);
                        y = STMaths.RandomInt(2, grid.Height - 2);
                        SetAreaState(ref grid, x, y, 1, WorldCell.CellState.Earth);
                        gridController.WorldGrid.SetCellState(x, y, WorldCell.CellState.Empty);
                        gridController.AddSeekerSpawnPoint(x, y);
                    }
                    for (int i = 0; i < gridController.MaxSeekerNumber; i++)
                    {
                        gridController.SpawnSeeker();
                    }
                }

                // After the 11th attempt the last layout is kept even if it failed the 80% test.
                if (iterations > 10)
                    break;
            }
            grid.HideUndiscoveredCells = true;

            grid.UpdateCellStatus();
            // The target is half the reachable power cells, truncated: 9 reachable gives 4.
            gridController.SetLevelTargets((int)(stats.ReachablePowerCells * 0.5f), 1);

            return stats;
        }
        /// <summary>
        /// Builds a level from two thresholded noise layers and turns the remaining open ground to
        /// Earth. It then picks a lair clear of water and rock. Power cells and seeker spawns are
        /// drawn from one shared list of reachable cells, so no cell gets both.
        /// </summary>
        static public DungeonStats GenerateDungeon(GameWorld world, IGridController gridController)
        {
            // Cleanup
            gridController.ClearSeekerSpawnPoints();
            gridController.ClearPowerCells();

            WorldGrid grid = gridController.WorldGrid;
            DungeonStats stats = new DungeonStats();


            int powerCellsRequired = STMaths.RandomInt(8, 15);

            float waterCellStatePercent = 0.9f;
            int waterCellBorder = 3;
            float waterStatePersistance = 0.4f;
            float waterNoiseIncrement = 0.15f;

            float rockCellStatePercent = 0.3f;
            int rockCellBorder = 3;
            float rockStatePersistance = 0.4f;
            float rockNoiseIncrement = 0.05f;

            int width = grid.Width;
            int height = grid.Height;

            List<WorldCell> powerCells = new List<WorldCell>();
            List<WorldCell> rockCells = new List<WorldCell>();
            List<WorldCell> waterCells = new List<WorldCell>();
            List<WorldCell> earthCells = new List<WorldCell>();
            List<WorldCell> emptyCells = new List<WorldCell>();

            FillWorld(ref grid, WorldCell.CellState.Empty);

            // Same parameter positions as the menu world: Water at 5% to 20% coverage, then Rock
            // at 15% to 30% over it.
            SetGridStateFromNoise(ref grid,
                WorldCell.CellState.Water,
                rockCellStatePercent,
                rockCellBorder,
                rockStatePersistance,
                rockNoiseIncrement,
                0.2f);

            SetGridStateFromNoise(ref grid,
                WorldCell.CellState.Rock,
                waterCellStatePercent,
                waterCellBorder,
                waterStatePersistance,
                waterNoiseIncrement,
                0.3f);

            // Cells still Empty after both layers become Earth and join the earth list, so no open
            // ground remains before the lair is cut.
            grid.GetCellsOfType(earthCells, rockCells, waterCells, powerCells, emptyCells);
            FillCells(emptyCells, WorldCell.CellState.Earth);
            earthCells.AddRange(emptyCells);
            emptyCells.Clear();

            // Set Lair position
            int x = 0, y = 0;
            bool lairPosValid = true;
            int iteration = 0;
            CrawlersPath path = new CrawlersPath(world, grid);

            // Draws random cells until the ring exactly two cells from the candidate holds no
            // Water or Rock; only that ring is checked, not the cells inside it. After 10001
            // attempts the last candidate is used even if it failed.
            do
            {
                iteration++;
                lairPosValid = true;
                x = STMaths.RandomInt(0, grid.Width);
                y = STMaths.RandomInt(0, grid.Height);

                // Check if rock or water is in a 2 cell radius around the lair
                for (int i = x - 2; i <= x + 2; i++)
                {
                    // The break leaves only this row loop; the column loop below still runs, and
                    // it can only clear lairPosValid.
                    if (grid[i, y - 2].State == WorldCell.CellState.Water
                        || grid[i, y - 2].State == WorldCell.CellState.Rock)
                    {
                        lairPosValid = false;
                        break;
                    }
                    if (grid[i, y + 2].State == WorldCell.CellState.Water
                        || grid[i, y + 2].State == WorldCell.CellState.Rock)
                    {
                        lairPosValid = false;
                        break;
                    }
                }
                for (int j = y - 2; j <= y + 2; j++)
                {
                    if (grid[x - 2, j].State == WorldCell.CellState.Water
                        || grid[x - 2, j].State == WorldCell.CellState.Rock)
                    {
                        lairPosValid = false;
                        break;
                    }
                    if (grid[x + 2, j].State == WorldCell.CellState.Water
                        || grid[x + 2, j].State == WorldCell.CellState.Rock)
                    {
                        lairPosValid = false;
                        break;
                    }
                }
            }
            while (!lairPosValid && iteration <= 10000);

            // The lair is a 3x3 Empty block; the queen sits at its centre and the player one row
            // further along y, still inside it.
            SetAreaState(ref grid, x, y, 1, WorldCell.CellState.Empty);
            Vector3 position = Vector3.Zero;
            grid.GetCellCentre(x, y, ref position);
            gridController.SetQueenPosition(position, true);
            grid.GetCellCentre(x, y + 1, ref position);
            gridController.SetPlayerPosition(position);


            gridController.ClearPowerCells();

            gridController.MaxSeekerNumber = STMaths.RandomInt(4, 9);
            gridController.ClearSeekerSpawnPoints();


            List<WorldCell> validCells = new List<WorldCell>();
            // validCells is computed once, after the lair is set, and shared: power placement
            // removes the cells it draws, so the seeker spawns below come only from what is left.
            CalculateValidCells(world, gridController, ref validCells);
            AddRandomPower(world, gridController, powerCellsRequired, ref validCells);
            AddRandomSeekerSpawns(world, gridController, gridController.MaxSeekerNumber, ref validCells);


            grid.GetCellsOfType(earthCells, rockCells, waterCells, powerCells, emptyCells);
            // Placement used only cells reachable from the lair, so every power cell counts as
            // reachable and all of them become the level target.
            stats.Iterations = 1;
            stats.PowerCells = powerCells.Count;
            stats.ReachablePowerCells = powerCells.Count;
            stats.RockCells = rockCells.Count;
            stats.WaterCells = waterCells.Count;

            gridController.SetLevelTargets(stats.ReachablePowerCells, 1);
            grid.UpdateCellStatus();
            return stats;
        }

        /// <summary>
        /// Collects candidate cells for pickups and spawns: cells connected to the lair through
        /// Earth, minus the lair area, anything that is not Earth or Empty, cells beside Water or
        /// Power, and cells the path search cannot link to the lair.
        /// </summary>
        static void CalculateValidCells(GameWorld world, IGridController gridController, ref List<WorldCell> validCells)
        {
            WorldGrid grid = gridController.WorldGrid;
            CrawlersPath path = new CrawlersPath(world, grid);

            int lairX, lairY;
            gridController.GetLairIndices(out lairX, out lairY);

            path.PassableStates.Add(WorldCell.CellState.Earth);
            // Earth is added to the grid's passable states only for the connectivity scan and
            // removed again at the end.
            grid.PassableStates.Add(WorldCell.CellState.Earth);
            grid.GetConnectedCells(lairX, lairY, ref validCells);
            for (int i = 0; i < validCells.Count; i++)
            {
                WorldCell cell = validCells[i];

                // remove cells in lair area
                if (grid.IsInArea(lairX, lairY, 1, cell.XIndex, cell.YIndex))
                {
                    // RemoveAt(i--) steps the index back so the cell that slides into slot i is
                    // still checked; e.g. removing at 3 sets i to 2, and the loop's increment
                    // returns to 3.
                    validCells.RemoveAt(i--);
                    continue;
                }
                if (cell.State != WorldCell.CellState.Earth && cell.State != WorldCell.CellState.Empty)
                {
                    validCells.RemoveAt(i--);
                    continue;
                }
                // Cells beside Water or Power are dropped, keeping new pickups away from water and
                // from power cells already on the grid.
                if (grid.HasNeighbourWithState(cell.XIndex, cell.YIndex, WorldCell.CellState.Water, false)
                    || grid.HasNeighbourWithState(cell.XIndex, cell.YIndex, WorldCell.CellState.Power, false))
                {
                    validCells.RemoveAt(i--);
                    continue;
                }

                // remove cells that are unreachable from origin
                if (!path.FindGoal(cell.XIndex, cell.YIndex, lairX, lairY))
                {
                    validCells.RemoveAt(i--);
                    continue;
                }
            }
            grid.PassableStates.Remove(WorldCell.CellState.Earth);
        }
        /// <summary>
        /// This overload first computes a fresh candidate list from the current grid.
        /// </summary>
        static public void AddRandomPower(GameWorld world, IGridController gridController, int powerCellsRequired)
        {
            List<WorldCell> validCells = new List<WorldCell>();
            CalculateValidCells(world, gridController, ref validCells);

            AddRandomPower(world, gridController, powerCellsRequired, ref validCells);
        }
        static public void AddRandomPower(GameWorld world, IGridController gridController, int powerCellsRequired, ref List<WorldCell> validCells)
        {
            WorldGrid grid = gridController.WorldGrid;

            STGame.console.Add("power required: " + powerCellsRequired);
            // When there are no more candidates than required, every candidate becomes power;
            // otherwise cells are drawn at random without replacement.
            if (validCells.Count <= powerCellsRequired)
            {
                // Use all available cells
                foreach (WorldCell cell in validCells)
                {
                    grid.SetCellState(cell.XIndex, cell.YIndex, WorldCell.CellState.Power);
                    gridController.RegisterPowerCell(cell.XIndex, cell.YIndex);
                }
                // Every candidate is now power, so none is left for a later placement.
                validCells.Clear();
            }
            else {
                // Each draw removes its cell whether or not CanAddPower accepts it, so a rejection
                // leaves fewer pickups than required; e.g. 20 candidates and 12 required leave 8
                // in the list.
                for (int l = 0; l < powerCellsRequired; l++)
                {
                    int selectx = STMaths.RandomInt(0, validCells.Count);

                    WorldCell cell = validCells[selectx];
                    validCells.RemoveAt(selectx);
                    if (gridController.CanAddPower(cell.XIndex, cell.YIndex))
                    {
                        grid.SetCellState(cell.XIndex, cell.YIndex, WorldCell.CellState.Power);
                        gridController.RegisterPowerCell(cell.XIndex, cell.YIndex);
                    }
                }
            }
        }

        static public void AddRandomSeekerSpawns(GameWorld world, IGridController gridController, int seekerSpawnPoints)
        {
            List<WorldCell> validCells = new List<WorldCell>();
            CalculateValidCells(world, gridController, ref validCells);

            AddRandomSeekerSpawns(world, gridController, seekerSpawnPoints, ref validCells);
        }
        /// <summary>
        /// Spawn cells are set to Empty. Afterwards MaxSeekerNumber seekers are spawned, which need
        /// not equal the number of spawn points added.
        /// </summary>
        static public void AddRandomSeekerSpawns(GameWorld world, IGridController gridController, int seekerSpawnPoints, ref List<WorldCell> validCells)
        {
            WorldGrid grid = gridController.WorldGrid;

            STGame.console.Add("seekerSpawnPoints: " + seekerSpawnPoints);
            STGame.console.Add("MaxSeekerNumber: " + gridController.MaxSeekerNumber);

            if (validCells.Count <= seekerSpawnPoints)
            {
                // Use all available cells if there's a low amount of available cells
                foreach (WorldCell cell in validCells)
                {
                    gridController.AddSeekerSpawnPoint(cell.XIndex, cell.YIndex);
                    grid.SetCellState(cell.XIndex, cell.YIndex, WorldCell.CellState.Empty);
                }
            }
            else
            {
                // Select as many random cells from the list as seeker spawns required
                for (int i = 0; i < seekerSpawnPoints; i++)
                {
                    int selectx = STMaths.RandomInt(0, validCells.Count);
                    WorldCell cell = validCells[selectx];
                    validCells.RemoveAt(selectx);
                    if (gridController.CanAddSeekerSpawnPoint(cell.XIndex, cell.YIndex))
                    {
                        gridController.AddSeekerSpawnPoint(cell.XIndex, cell.YIndex);
                        grid.SetCellState(cell.XIndex, cell.YIndex, WorldCell.CellState.Empty);
                    }
                }
            }
            for (int i = 0; i < gridController.MaxSeekerNumber; i++)
            {
                gridController.SpawnSeeker();
            }
        }


        /// <summary>
        /// Rebuilds the grid from saved level data. The lair area is cleared and the queen and
        /// player are placed first. Every cell is then copied from the data, so the data decides
        /// the final state of the lair cells too.
        /// </summary>
        static public void SetGridFromLevelData(GameWorld world, IGridController gridController, CrawlersgameDataNS.LevelData levelData)
        {
            WorldGrid grid = gridController.WorldGrid;

            int totalPowerCells = 0;

            int lairX = levelData.Lair.X;
            int lairY = levelData.Lair.Y;
            SetAreaState(ref grid, lairX, lairY, 1, WorldCell.CellState.Empty);
            Vector3 position = Vector3.Zero;
            grid.GetCellCentre(lairX, lairY, ref position);
            gridController.SetQueenPosition(position, true);
            grid.GetCellCentre(lairX, lairY + 1, ref position);
            gridController.SetPlayerPosition(position);

            CrawlersgameDataNS.GridData gridData = levelData.Grid;
            for (int i = 0; i < grid.Width; i++)
            {
                for (int j = 0; j < grid.Height; j++)
                {
                    CrawlersgameDataNS.GridData.CellData cellData = gridData[i, j];
                    // Only Power falls through to the registration below; a state the switch does
                    // not list leaves the cell unchanged.
                    switch (cellData.State)
                    {
                        case CrawlersgameDataNS.GridData.CellData.CellState.Empty:
                            grid.SetCellState(i, j, WorldCell.CellState.Empty);
                            continue;
                        case CrawlersgameDataNS.GridData.CellData.CellState.Earth:
                            grid.SetCellState(i, j, WorldCell.CellState.Earth);
                            continue;
                        case CrawlersgameDataNS.GridData.CellData.CellState.Rock:
                            grid.SetCellState(i, j, WorldCell.CellState.Rock);
                            continue;
                        case CrawlersgameDataNS.GridData.CellData.CellState.Water:
                            grid.SetCellState(i, j, WorldCell.CellState.Water);
                            continue;
                        case CrawlersgameDataNS.GridData.CellData.CellState.Power:
                            break;
                        default:
                            continue;
                    }

                    grid.SetCellState(i, j, WorldCell.CellState.Power);
                    gridController.RegisterPowerCell(i, j);
                    totalPowerCells++;
                }
            }
            gridController.MaxSeekerNumber = levelData.MaxSeekers;
            foreach (CrawlersgameDataNS.CellIndexData seekerSpawn in levelData.SeekerSpawnPoints)
            {
                gridController.AddSeekerSpawnPoint(seekerSpawn.X, seekerSpawn.Y);
            }

            for (int i = 0; i < gridController.MaxSeekerNumber; i++)
            {
                gridController.SpawnSeeker();
            }
            // The target is every power cell found in the data.
            gridController.SetLevelTargets(totalPowerCells, 1);
            grid.UpdateCellStatus();
        }


        /// <summary>
        /// Turns a Perlin noise field into a layer of cellState covering between minStatePercent
        /// and maxStatePercent of the grid, by searching for a noise threshold.
        /// </summary>
        static void SetGridStateFromNoise(ref WorldGrid grid,
            WorldCell.CellState cellState,
            float statePersistance,
            int stateOctaves,
            float stateNoiseIncrement,
            float minStatePercent,
            float maxStatePercent)
        {
            float[,] noise = PerlinNoise.GenerateNoise(grid.Width, grid.Height, statePersistance, stateOctaves, stateNoiseIncrement, 10);
            float cMax = 0;
            float cMin = 1;

            for (int y = 0; y < grid.Height; y++)
            {
                for (int x = 0; x < grid.Width; x++)
                {
                    // Maps each value with (v + 1) / 2; the next loop rescales by the observed
                    // minimum and maximum so the field spans exactly 0 to 1.
                    noise[x, y] = (noise[x, y] + 1) / 2;
                    cMin = Math.Min(cMin, noise[x, y]);
                    cMax = Math.Max(cMax, noise[x, y]);
                }
            }
            for (int y = 0; y < grid.Height; y++)
            {
                for (int x = 0; x < grid.Width; x++)
                {
                    noise[x, y] = (noise[x, y] - cMin) / (cMax - cMin);
                }
            }


            int amountOfStateCells = 0;
            float statePercent = 0;
            float actualStatePercent = maxStatePercent;
            // Counting stops as soon as it passes this limit; e.g. a 1000-cell grid with a maximum
            // of 0.2 stops at 201 cells.
            int statePercentLimit = (int)(maxStatePercent * (grid.Height * grid.Width));
            bool done = false;

            // Increase state percent if too many cells are set to an unexpected state
            while (!done)
            {
                for (int y = 0; y < grid.Height; y++)
                {
                    for (int x = 0; x < grid.Width; x++)
                    {
                        float noiseVal = noise[x, y];
                        if (noiseVal <= actualStatePercent)
                            amountOfStateCells++;
                        if (amountOfStateCells > statePercentLimit)
                            break;
                    }
                    if (amountOfStateCells > statePercentLimit)
                        break;
                }

                // The threshold starts at maxStatePercent; too small a share raises it by half,
                // too large a share halves it. E.g. 250 matching cells of 1000 stop at 201, giving
                // 0.201 > 0.2, so the threshold drops from 0.2 to 0.1 and counting restarts.
                statePercent = (float)amountOfStateCells / (grid.Height * grid.Width);
                if (statePercent < minStatePercent)
                {
                    actualStatePercent += actualStatePercent * 0.5f;
                    amountOfStateCells = 0;
                }
                else if (statePercent > maxStatePercent)
                {
                    actualStatePercent -= actualStatePercent * 0.5f;
                    amountOfStateCells = 0;
                }
                else
                {
                    done = true;
                }
            }

            // Set all noise values which are below the statePercent to the chosen cellState
            for (int y = 0; y < grid.Height; y++)
            {
                for (int x = 0; x < grid.Width; x++)
                {
                    float noiseVal = noise[x, y];
                    if (noiseVal <= actualStatePercent)
                        grid[x, y].State = cellState;
                }
            }
        }

        /// <summary>
        /// Sets the state directly on the listed cell objects, so the grid cells they refer to
        /// change.
        /// </summary>
        static void FillCells(List<WorldCell> cells, WorldCell.CellState state)
        {
            foreach (WorldCell cell in cells)
            {
                cell.State = state;
            }
        }

        static public void FillWorld(ref WorldGrid grid, WorldCell.CellState state)
        {
            for (int x = 0; x < grid.Width; x++)
            {
                for (int y = 0; y < grid.Height; y++)
                {
                    grid[x, y].State = state;
                }
            }
        }

        static public void SetAreaState(ref WorldGrid grid, Vector3 position, int border, WorldCell.CellState state)
        {
            int x, y;
            grid.GetCellIndices(position, out x, out y);
            SetAreaState(ref grid, x, y, border, state);
        }
        /// <summary>
        /// Stamps a square of side 2*border+1 centred on (x, y); border 0 touches only that cell,
        /// border 1 a 3x3 block.
        /// </summary>
        static public void SetAreaState(ref WorldGrid grid, int x, int y, int border, WorldCell.CellState state)
        {
            for (int xi = -border; xi <= border; xi++)
            {
                for (int yi = -border; yi <= border; yi++)
                {
                    grid[x + xi, y + yi].State = state;
                }
            }
        }
        /// <summary>
        /// Like SetAreaState, but changes only cells currently in oldState.
        /// </summary>
        static public void ReplaceAreaState(ref WorldGrid grid, int x, int y, int border, WorldCell.CellState oldState, WorldCell.CellState newState)
        {
            for (int xi = -border; xi <= border; xi++)
            {
                for (int yi = -border; yi <= border; yi++)
                {
                    if (grid[x + xi, y + yi].State == oldState)
                        grid[x + xi, y + yi].State = newState;
                }
            }
        }

        static public void SetLair(GameWorld world, IGridController gridController, Vector3 position)
        {
            int x, y;
            gridController.WorldGrid.GetCellIndices(position, out x, out y);
            SetLair(world, gridController, x, y);
        }
        /// <summary>
        /// Turns water within two cells of (x, y) to Earth, empties the 3x3 lair and moves the
        /// queen there, without placing the player.
        /// </summary>
        static public void SetLair(GameWorld world, IGridController gridController, int x, int y)
        {
            WorldGrid grid = gridController.WorldGrid;
            ReplaceAreaState(ref grid, x, y, 2, WorldCell.CellState.Water, WorldCell.CellState.Earth);
            SetAreaState(ref grid, x, y, 1, WorldCell.CellState.Empty);
            Vector3 position = Vector3.Zero;
            grid.GetCellCentre(x, y, ref position);
            gridController.SetQueenPosition(position);
            grid.UpdateCellStatus();
        }

        /// <summary>
        /// Grows a strand from (x, y): each step stamps a square at the current size, may turn,
        /// then moves size cells in the facing direction until maxLength cells have been travelled.
        /// </summary>
        static public void AddRiver(ref WorldGrid grid, int x, int y, int minSize, int maxSize, int maxLength, float turnChance, WorldCell.CellState state)
        {
            if (maxLength == 0 || maxSize == 0)
                return;

            turnChance = turnChance > 1 ? 1 : turnChance;
            // The starting size is maxSize - minSize, e.g. 1 for the 1-to-2 strands used by
            // GenerateDungeon2.
            int size = maxSize - minSize;
            int direction = STMaths.RandomInt(0, 4);

            int cellX = x;
            int cellY = y;
            int dist = 0;
            while (dist < maxLength)
            {
                // A roll of 0 shrinks the size and a roll of 2 grows it, clamped to
                // minSize..maxSize; any other roll keeps it.
                int sizeChange = STMaths.RandomInt(0, 3);
                if (sizeChange == 0)
                    size = size - 1 < minSize ? minSize : size - 1;
                else if (sizeChange == 2)
                    size = size + 1 > maxSize ? maxSize : size + 1;

                // Size 2 stamps a 3x3 block; size 1 or less paints a single cell.
                if (size > 1)
                    SetAreaState(ref grid, cellX, cellY, size - 1, state);
                else
                    grid[cellX, cellY].State = state;

                // Given a new position to create next tile at
                int newCellX = cellX;
                int newCellY = cellY;


                int rollDirection = STMaths.RandomInt(0, 100);
                int turnPercent = (int)(turnChance * 100);
                int goStraightPercent = 100 - turnPercent;
                // With turnChance 0.15, turnPercent is 15 and goStraightPercent 85: rolls below 15
                // turn one way, rolls above 85 turn the other, and the rest go straight.
                if (rollDirection < turnPercent)
                {
                    direction = (direction + 1) % 4;
                }
                else if (rollDirection > goStraightPercent)
                {
                    direction = direction - 1 < 0 ? 3 : direction - 1;
                }

                int side = direction;
                // Directions are 0 for +x, 1 for -y, 2 for -x and 3 for +y; the step length equals
                // the current size, so wider strands move in larger jumps.
                switch (side)
                {
                    case 0:
                        newCellX += size;
                        break;
                    case 1:
                        newCellY -= size;
                        break;
                    case 2:
                        newCellX -= size;
                        break;
                    case 3:
                        newCellY += size;
                        break;
                }

                cellX = newCellX;
                cellY = newCellY;
                dist += size;
            }
        }

        /// <summary>
        /// Paints every cell of the path CrawlersPath finds between the two points with state.
        /// </summary>
        static public void AddPath(GameWorld world, GridGameStateObject gameState, int startX, int startY, int endX, int endY, List<WorldCell.CellState> passableStates, WorldCell.CellState state)
        {
            CrawlersPath path = new CrawlersPath(world, gameState.WorldGrid);
            path.FindPath(startX, startY, endX, endY);
            List<WorldCell> cells = path.PathCells;
            foreach (WorldCell cell in cells)
            {
                cell.State = state;
            }
        }
        /// <summary>
        /// Walks up to maxLength steps from (x, y), painting each visited cell and moving to a
        /// random neighbour that is passable under passableStates.
        /// </summary>
        static public void AddRandomPath(ref WorldGrid grid, int x, int y, int maxLength, List<WorldCell.CellState> passableStates, WorldCell.CellState state)
        {
            List<WorldCell.CellState> oldPassables = grid.PassableStates;
            // The caller's list replaces the grid's passable states for the walk, and the old list
            // is put back afterwards.
            grid.PassableStates = passableStates;

            int startX = x;
            int startY = y;
            int dist = 0;
            List<WorldCell> cells = new List<WorldCell>();
            while (dist < maxLength)
            {
                // Each cell is painted before the walk moves on, so the last cell stepped onto
                // stays unpainted; e.g. maxLength 3 paints three cells.
                grid[startX, startY].State = state;
                cells.Clear();
                grid.GetPassableNeighbourCells(startX, startY, ref cells);

                // With no passable neighbour the walk ends early; break leaves only the loop, so
                // the restore below still runs.
                if (cells.Count <= 0)
                    break;

                int selectCell = STMaths.RandomInt(0, cells.Count);
                WorldCell cell = cells[selectCell];
                startX = cell.XIndex;
                startY = cell.YIndex;
                dist++;
            }

            grid.PassableStates = oldPassables;
        }
    }
}
