/*
 * A bomb that, once unpacked, polls its surroundings and detonates after a fuse delay. Every
 * proximityTime seconds Update checks for the queen, enemies and, optionally, the player within
 * sensorRadius, and any hit lights the fuse. Once lit, fuseTime counts down each frame, and BlowUp
 * kills everything within blastRadius, removes the bomb and excavates the grid. LightFuse can also
 * be called directly to skip the sensing stage.
 */
using System;
using TorlaVex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Crawlers
{
    /// <summary>
    /// Implements a deployable proxymity bomb.
    /// </summary>
    class ProxyBombDeployable : Deployable
    {
        protected int sensorRadius = 1;       
        protected int blastRadius = 1;
        /// <summary>
        /// Seconds; counted down in place once lit, so FuseTime reports the remaining delay rather
        /// than the starting one.
        /// </summary>
        protected float fuseTime = 0.5f;
        protected float proximityTime = 0.3f;

        /// <summary>
        /// When false the player can stand near the bomb without lighting it; queen and enemy
        /// checks always run.
        /// </summary>
        protected bool sensorPlayer;
        protected bool fuseLit;
        protected float timeSinceCheck;

        /// <summary>
        /// Builds a proxy bomb deployable.  The blast radius defaults to 1.
        /// </summary>
        /// <param name="world"></param>
        /// <param name="sensorRadius"></param>
        /// <param name="fuseLit"></param>
        /// <param name="fuseTime"></param>
        /// <param name="gameState"></param>
        public ProxyBombDeployable(GameWorld world, int sensorRadius, bool fuseLit, float fuseTime, GameGameStateObject gameState)
            : base(world, gameState)
        {
            this.sensorRadius = sensorRadius;            
            this.fuseLit = fuseLit;
            this.fuseTime = fuseTime;

            renderCommand = world.GetNewCubeRenderCommand();
        }

        public override void  Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A packed bomb neither senses nor burns down, but base.Update still runs.
            if (!packed)
            {
                if (!fuseLit)
                {
                    timeSinceCheck += elapsedTime;

                    // Polling happens on the first frame after proximityTime is exceeded, and the
                    // reset below discards any leftover time rather than carrying it over.
                    if (timeSinceCheck > proximityTime)
                    {
                        if (sensorPlayer)
                        {
                            // The checks don't short-circuit: a second hit in the same poll just
                            // sets fuseLit again.
                            bool inPlayerArea = gameGameState.IsPlayerInArea(XIndex, YIndex, sensorRadius);

                            if (inPlayerArea)
                            {
                                LightFuse();
                            }
                        }

                        bool inQueenArea = gameGameState.IsQueenInArea(XIndex, YIndex, sensorRadius);

                        if (inQueenArea)
                        {
                            LightFuse();
                        }

                        bool inEnemyArea = gameGameState.IsEnemyInArea(XIndex, YIndex, sensorRadius);

                        if (inEnemyArea)
                        {
                            LightFuse();
                        }

                        timeSinceCheck = 0;
                    }
                }
                else
                {
                    fuseTime -= elapsedTime;

                    // Example: fuseTime 0.5 with 0.2 s frames reaches -0.1 on the third lit frame,
                    // so the bomb explodes on that frame.
                    if (fuseTime <= 0)
                    {
                        BlowUp();
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Scales the cube by 10 before moving it to Position; scaling first keeps the
            // translation itself unscaled.
            Matrix deployableMatrix = Matrix.CreateScale(10) * Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);

            renderCommand.Colour = Color.SlateGray.ToVector4();
            renderCommand.World = deployableMatrix;
            world.AddRenderCommand(renderCommand);
        }

        public override void Draw2D()
        {
 	        base.Draw2D();
        }

        public void LightFuse()
        {
            fuseLit = true;
        }

        /// <summary>
        /// The blast uses blastRadius, which the constructor leaves at 1 unless the BlastRadius
        /// property changes it. Steps run in order: kill within the radius, drop the bomb from the
        /// dungeon objects, then clear the grid cells around it.
        /// </summary>
        private void BlowUp()
        {
            world.Console.Add(String.Format("Bomb Boom! {0} {1}", XIndex, YIndex));
            gameGameState.KillAllInArea(XIndex, YIndex, blastRadius);
            gameGameState.RemoveDungeonObject(this);
            gameState.WorldGrid.ExcavateArea(XIndex, YIndex, blastRadius);
        }

        #region Properties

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

        public int BlastRadius
        {
            get { return blastRadius; }
            set { blastRadius = value; }
        }

        public bool FuseLit
        {
            get { return fuseLit; }
            set { fuseLit = value; }
        }

        public float FuseTime
        {
            get { return fuseTime; }
            set { fuseTime = value; }
        }

        #endregion
    }
}
