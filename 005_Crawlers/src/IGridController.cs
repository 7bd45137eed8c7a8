/*
 * Operations a level uses to set up and drive the grid: player and queen positions, seeker spawn
 * points and spawning, power cells and level targets, reviving, lair lookup, the seeker cap and
 * access to the WorldGrid.
 */
using Microsoft.Xna.Framework;

namespace Crawlers
{
    interface IGridController
    {
        void SetPlayerPosition(Vector3 playerPosition);
        void SetQueenPosition(Vector3 queenPosition);
        void SetQueenPosition(Vector3 queenPosition, bool setAsLiar);
        void SpawnSeeker();

        bool CanAddSeekerSpawnPoint(int x, int y);
        void AddSeekerSpawnPoint(int x, int y);
        void ClearSeekerSpawnPoints();

        void SetLevelTargets(int targetPower, int playerReviveCost);
        bool CanAddPower(int x, int y);
        void RegisterPowerCell(int x, int y);
        void ClearPowerCells();

        void ReviveAll();

        void GetLairIndices(out int lairX, out int lairY);

        int MaxSeekerNumber { get; set; }
        WorldGrid WorldGrid { get; }
    }
}
