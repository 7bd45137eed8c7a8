/*
 * Counts game events and elapsed time for the current level and for the whole session, and prints
 * both to the world's console. The event methods only raise level counters. LevelFailed,
 * LevelPassed and LevelQuit end the level and fold those counters into the totals through
 * CommitLevelStats, which then zeroes them. Update must run every frame for the timers, and
 * LevelStarted must come first for level time to advance.
 */
using Microsoft.Xna.Framework;

namespace Crawlers
{
    class StatsTracker
    {
        // Total Stats
        public double TotalTime { get; private set; }
        public double TotalLevelTime { get; private set; }
        public int LevelsPassed { get; private set; }
        public int LevelsFailed { get; private set; }
        public int CellsDug_Total { get; private set; }
        public int EnergyCollected_Total { get; private set; }
        public int PlayerDeath_Total { get; private set; }
        public int PlayerMoves_Total { get; private set; }
        public int QueenDeaths { get; private set; }

        // Level Stats
        public double LevelTime { get; private set; }
        public int CellsDug_Level { get; private set; }
        public int EnergyCollected_Level { get; private set; }
        public int PlayerDeath_Level { get; private set; }
        public int PlayerMoves_Level { get; private set; }

        /// <summary>
        /// Supplies the console that OutputStats writes to.
        /// </summary>
        GameWorld world;
        /// <summary>
        /// True from LevelStarted until the next level end; it gates level timing and the level
        /// section of OutputStats.
        /// </summary>
        bool inLevel;

        public StatsTracker(GameWorld world)
        {
            this.world = world;
        }

        public void Update(float timeStep)
        {
            // Total time always grows, level time only inside a level; e.g. three frames of 0.016
            // with one outside a level give TotalTime 0.048 and LevelTime 0.032.
            if (inLevel)
                LevelTime += timeStep;

            TotalTime += timeStep;
        }

        public void OutputStats()
        {
            world.Console.Add("---------------------------------------------");
            world.Console.Add("--- Stats -----------------------------------");
            world.Console.Add("---------------------------------------------");

            world.Console.Add("Total:");
            world.Console.Add(string.Format("Total time:          {0}", TotalTime));
            // Every second line is drawn green.
            world.Console.Add(string.Format("Total level time:    {0}", TotalLevelTime), Color.Green);
            world.Console.Add(string.Format("Cells dug:           {0}", CellsDug_Total));
            world.Console.Add(string.Format("Energy collected:    {0}", EnergyCollected_Total), Color.Green);
            world.Console.Add(string.Format("Player deaths:       {0}", PlayerDeath_Total));
            world.Console.Add(string.Format("Player moves:        {0}", PlayerMoves_Total), Color.Green);
            world.Console.Add(string.Format("Queen deaths:        {0}", QueenDeaths));

            // The totals leave out the running level until it is committed, so its figures are
            // printed separately while a level is in progress.
            if (inLevel)
            {
                world.Console.Add("Level:");
                world.Console.Add(string.Format("Level time:          {0}", LevelTime));
                world.Console.Add(string.Format("Cells dug:           {0}", CellsDug_Level), Color.Green);
                world.Console.Add(string.Format("Energy collected:    {0}", EnergyCollected_Level));
                world.Console.Add(string.Format("Player deaths:       {0}", PlayerDeath_Level), Color.Green);
                world.Console.Add(string.Format("Player moves:        {0}", PlayerMoves_Level));
            }
            world.Console.Add("---------------------------------------------");
        }

        /// <summary>
        /// Adds each level counter to its total and then resets it, so a second call straight after
        /// adds nothing.
        /// </summary>
        public void CommitLevelStats()
        {
            TotalLevelTime += LevelTime;
            CellsDug_Total += CellsDug_Level;
            EnergyCollected_Total += EnergyCollected_Level;
            PlayerDeath_Total += PlayerDeath_Level;
            PlayerMoves_Total += PlayerMoves_Level;

            LevelTime = 0;
            CellsDug_Level = 0;
            EnergyCollected_Level = 0;
            PlayerDeath_Level = 0;
            PlayerMoves_Level = 0;
        }



        /// <summary>
        /// Level counters keep counting even when no level is active; such events reach the totals
        /// at the next commit.
        /// </summary>
        public void CellDug()
        {
            CellsDug_Level++;
        }
        public void EnergyCollected(int amount)
        {
            EnergyCollected_Level += amount;
        }
        public void PlayerDeath()
        {
            PlayerDeath_Level++;
        }
        public void PlayerMoved()
        {
            PlayerMoves_Level++;
        }
        public void LevelStarted()
        {
            inLevel = true;
        }
        public void LevelFailed()
        {
            LevelsFailed++;
            inLevel = false;
            CommitLevelStats();
        }
        public void LevelPassed()
        {
            LevelsPassed++;
            inLevel = false;
            CommitLevelStats();
        }
        /// <summary>
        /// Ends the level like LevelPassed and LevelFailed but counts neither a pass nor a failure;
        /// the partial level's counters still reach the totals.
        /// </summary>
        public void LevelQuit()
        {
            inLevel = false;
            CommitLevelStats();
        }
    }
}
