/*
 * Fires the event when two tracked positions come within a set range of each other, checked on
 * every self-trigger tick. DoSelfTriggerCheck fills XIndex1/YIndex1 from a fixed grid cell, the
 * player, the queen, or each seeker in turn. CheckCrawler2 then resolves the second position the
 * same way and passes both through GetRelativeGridIndices. CheckIndices compares the squared gap
 * with Distance. With seekers on either side every pairing is tested, so one tick can trigger the
 * event several times.
 */
using System.Linq;

namespace Crawlers.Events
{
    /// <summary>
    /// Used to check if the distance between two crawlers is less then (or equal to?) some
    /// distance value.  So, "trigger this event if crawler one's distance from crawler two is
    /// less then n".
    /// </summary>
    class DistanceCheckEvent : GameEvent
    {        
        /// <summary>
        /// Selectors for Crawler1 and Crawler2; any value other than these three falls to the
        /// default branch, which means every seeker.
        /// </summary>
        public const int CRAWLER_GRID = 0;
        public const int CRAWLER_PLAYER = 1;
        public const int CRAWLER_QUEEN = 2;

        
        public DistanceCheckEvent(GameWorld world, EventManager manager, byte id)
            : base(world, manager, id)
        {
            SelfTriggered = true;
        }

        public override void DoSelfTriggerCheck(float timeStep)
        {
            PlayerCrawler player;
            QueenCrawler queen;

            switch (Crawler1)
            {
                // Grid mode keeps whatever XIndex1/YIndex1 already hold and treats them as a fixed
                // cell.
                case CRAWLER_GRID:
                    CheckCrawler2();
                    break;
                case CRAWLER_PLAYER:
                    player = manager.State.Player;
                    XIndex1 = player.XIndex;
                    YIndex1 = player.YIndex;
                    CheckCrawler2();
                    break;
                case CRAWLER_QUEEN:
                    queen = manager.State.Queen;
                    XIndex1 = queen.XIndex;
                    YIndex1 = queen.YIndex;
                    CheckCrawler2();
                    break;
                default:
                    // XIndex1/YIndex1 are overwritten for each seeker, so after the loop they hold
                    // the last seeker's cell.
                    foreach (SeekerCrawler enemy in manager.State.Seekers)
                    {
                        XIndex1 = enemy.XIndex;
                        YIndex1 = enemy.YIndex;
                        CheckCrawler2();
                    }
                    break;
            }
        }

        private void CheckCrawler2()
        {
            // Grid mode starts from the stored XIndex2/YIndex2; the other modes replace these with
            // a crawler's cell before conversion.
            int xIndex = XIndex2;
            int yIndex = YIndex2;

            PlayerCrawler player;
            QueenCrawler queen;

            switch (Crawler2)
            {

                case CRAWLER_GRID:
                    manager.State.GetRelativeGridIndices(XIndex1, YIndex1, ref xIndex, ref yIndex);
                    break;
                case CRAWLER_PLAYER:
                    player = manager.State.Player;
                    xIndex = player.XIndex;
                    yIndex = player.YIndex;
                    manager.State.GetRelativeGridIndices(XIndex1, YIndex1, ref xIndex, ref yIndex);
                    break;
                case CRAWLER_QUEEN:
                    queen = manager.State.Queen;
                    xIndex = queen.XIndex;
                    yIndex = queen.YIndex;
                    manager.State.GetRelativeGridIndices(XIndex1, YIndex1, ref xIndex, ref yIndex);
                    break;
                default:
                    foreach (SeekerCrawler enemy in manager.State.Seekers)
                    {
                        xIndex = enemy.XIndex;
                        yIndex = enemy.YIndex;
                        manager.State.GetRelativeGridIndices(XIndex1, YIndex1, ref xIndex, ref yIndex);
                        // Each seeker's converted cell is stored first because CheckIndices reads
                        // the properties, not these locals.
                        XIndex2 = xIndex;
                        YIndex2 = yIndex;
                        CheckIndices();
                    }
                    // Returns so the single check below doesn't run again with the last seeker.
                    return;
            }

            // The converted cell replaces XIndex2/YIndex2, so the next tick's grid mode starts
            // from this value.
            XIndex2 = xIndex;
            YIndex2 = yIndex;
            CheckIndices();

        }



        private void CheckIndices()
        {
            int x = XIndex1 - XIndex2;
            int y = YIndex1 - YIndex2;

            // The root is never taken, so Distance acts as a squared range: Distance 4 admits a
            // gap of (2,0) because 4 <= 4, but not (2,1), which gives 5.
            int distanceSquared = x * x + y * y;

            if (distanceSquared <= Distance)
            {
                manager.TriggerEvent(this);
            }
        }


        #region Properties

        public int XIndex1 { get; set; }
        public int YIndex1 { get; set; }
        public int XIndex2 { get; set; }
        public int YIndex2 { get; set; }
        public int Crawler1 { get; set; }
        public int Crawler2 { get; set; }
        public float Distance { get; set; }

        #endregion
    }
}
