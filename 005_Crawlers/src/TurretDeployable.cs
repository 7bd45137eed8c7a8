/*
 * A deployed turret that, while unpacked, scans every checkTime seconds for crawlers in passable
 * line of sight within sensorRadius of its cell. It kills each crawler found and spends one charge
 * per kill. When its charges reach zero, it removes itself from the game state. It is drawn as a
 * dark green cube scaled by 10 at its position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace Crawlers
{
    class TurretDeployable : Deployable
    {
        protected bool sensorPlayer;
        private List<DungeonCrawler> crawlersInRange;
        protected int charges;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        protected int sensorRadius = 1;
        protected float checkTime = 0.3f;
        protected float timeSinceCheck;

        public TurretDeployable(GameWorld world, int sensorRadius, int charges, GameGameStateObject gameState)
            : base(world, gameState)
        {
            this.sensorRadius = sensorRadius;
            this.charges = charges;
            this.crawlersInRange = new List<DungeonCrawler>();

            renderCommand = world.GetNewCubeRenderCommand();
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (!packed)
            {
                // The timer only advances while unpacked, and it is reset to 0 rather than
                // reduced, so any overshoot past checkTime is dropped.
                timeSinceCheck += elapsed;
                if (timeSinceCheck > checkTime)
                {
                    timeSinceCheck = 0;
                    // The same list is cleared and refilled by reference on each scan, so no new
                    // list is created per check.
                    crawlersInRange.Clear();
                    gameGameState.GetCrawlersInPassableLineofSight(XIndex, YIndex, sensorRadius, ref crawlersInRange);

                    foreach (DungeonCrawler crawler in crawlersInRange)
                    {
                        gameGameState.KillEnemy(crawler);
                        // With 3 charges, the third kill leaves 0 and removes the turret. If
                        // charges is 0 at the first kill, nothing is decremented, but the zero
                        // test still removes the turret after that one kill. A negative count is
                        // never decremented and never reaches zero.
                        if (charges > 0)
                        {
                            charges--;
                        }
                        if (charges == 0)
                        {
                            gameGameState.RemoveDungeonObject(this);
                            // Leaving the loop spares any remaining crawlers in this scan;
                            // base.Update still runs after the removal.
                            break;
                        }
                    }
                }
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // Scaling comes before translation, so the cube is scaled about its own origin and
            // then moved to Position.
            Matrix m = Matrix.CreateScale(10) * Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);
            renderCommand.Colour = Color.DarkGreen.ToVector4();
            renderCommand.World = m;
            world.AddRenderCommand(renderCommand);
        }
        public override void Draw2D()
        {
            base.Draw2D();
        }
        public bool SensorPlayer
        {
            get { return sensorPlayer; }
            set { sensorPlayer = value; }
        }
        public int SensorRadius
        {
            get { return sensorRadius; }
            set { sensorRadius = value; }
        }
        public int Charges
        {
            get { return charges; }
            set { charges = value; }
        }
    }
}
