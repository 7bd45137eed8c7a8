/*
 * One of the ornaments that circle a queen crawler. Each update turns it a little further round
 * the queen at orbitDistance, spins it about its own Y axis and pulses its size. Its position is
 * recomputed from the queen's current Position on every update, so it follows her as she moves.
 */
using TorlaVex;
using TorlaVex.Graphics;
using TorlaVex.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Crawlers.Graphics;

namespace Crawlers
{
    class QueenProng : DungeonEntity
    {
        private QueenCrawler queen;

        private RenderCommand renderCommand;

        private float orbitSpeed, orbitDistance, orbitAngle;

        private float spinSpeed, currentRotation;


        private float scaleValue;
        private float scaleOffset;
        private float scaleSpeed;

        public QueenProng(GameWorld world, GridGameStateObject gameState, QueenCrawler queen, float orbitDistance, int prongIndex, int totalProngs)
            : base(world, gameState)
        {
            this.queen = queen;

            this.orbitDistance = orbitDistance;

            // Orbits at π/4 rad/s, a full circle in 8 seconds, and spins at π/2 rad/s; the size
            // pulse also runs at π/2 rad/s, a 4-second cycle.
            orbitSpeed = MathHelper.PiOver2 / 2;
            spinSpeed = MathHelper.PiOver2;
            scaleValue = STMaths.RandomFloat() * 2 - 1;
            scaleSpeed = MathHelper.PiOver2;

            renderCommand = world.GetNewQueenProngRenderCommand();

            // Spaces the prongs evenly: with 6 prongs, index 2 starts at 2π/6 * 2 ≈ 2.09 rad.
            orbitAngle = MathHelper.TwoPi / totalProngs;
            orbitAngle *= prongIndex;

            // Sets Position before the first Update, so a prong drawn straight away is already
            // placed.
            UpdateProngPosition();
        }

        public override void Dispose()
        {
            base.Dispose();

            renderCommand.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            orbitAngle += orbitSpeed * dt;
            // WrapAngle keeps each angle between -π and π, so the values never grow without bound.
            orbitAngle = MathHelper.WrapAngle(orbitAngle);

            UpdateProngPosition();

            currentRotation += spinSpeed * dt;
            currentRotation = MathHelper.WrapAngle(currentRotation);


            scaleValue += scaleSpeed * dt;
            scaleValue = MathHelper.WrapAngle(scaleValue);

            // A scale factor of 1 ± 0.3, so Draw scales the model between 7 and 13.
            scaleOffset = STMaths.Sin(scaleValue) * 0.3f;
        }

        public override void Draw(GameTime timeStep)
        {
            if (gameState.WorldGrid.IsCellHidden(XIndex, YIndex))
            {
                return;
            }

            Color c = QueenCrawler.QUEEN_BASE_COLOUR;

            Matrix mat = Matrix.CreateRotationY(currentRotation) *
                            Matrix.CreateScale((1 + scaleOffset) * 10) *
                            Matrix.CreateTranslation(Position.X,
                                                            Position.Y,
                                                            Position.Z);

            renderCommand.World = mat;
            renderCommand.Colour = c.ToVector4();

            world.AddRenderCommand(renderCommand);
        }

        private void UpdateProngPosition()
        {
            Vector3 offset = new Vector3(1, 0, 0);
            STMaths.RotateYVector3(ref offset, orbitAngle);

            // Uses the queen's Position without the float offset the queen adds when she is drawn.
            Position = offset * orbitDistance + queen.Position;
        }
    }
}
