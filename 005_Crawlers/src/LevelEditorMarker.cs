/*
 * Shows a level-editor marker as a queen or seeker model. The constructor picks the render command
 * and its tint from the marker type. Each Draw places that same command at the entity's position
 * and queues it with the world again. Dispose releases the command after the base entity is
 * disposed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Crawlers.Graphics;

namespace Crawlers {
    internal class LevelEditorMarker : DungeonEntity {
        private LevelEditorGameStateObject levelEditorStateObject;
        private RenderCommand renderCommand;

        public LevelEditorMarker(GameWorld world, LevelEditorGameStateObject stateObject, MarkerType markerType) : base(world, stateObject) {
            levelEditorStateObject = stateObject;
            Marker = markerType;

            if (Marker == MarkerType.Lair) {
                renderCommand = world.GetNewQueenRenderCommand();
                renderCommand.Colour = QueenCrawler.QUEEN_BASE_COLOUR.ToVector4();
            } else if (Marker == MarkerType.Seeker) {
                renderCommand = world.GetNewSeekerRenderCommand();
                renderCommand.Colour = SeekerCrawler.SEEKER_BASE_COLOUR.ToVector4();
            }
        }

        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);
            // XNA multiplies row vectors, so the model is first turned 270 degrees about Y, then
            // scaled by 30, then moved to Position.
            Matrix matrix = Matrix.CreateRotationY(MathHelper.ToRadians(270)) * Matrix.CreateScale(30) * Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);
            renderCommand.World = matrix;
            world.AddRenderCommand(renderCommand);
        }

        public override void Dispose() {
            base.Dispose();
            renderCommand.Dispose();
        }

        public override void Draw2D() {
            base.Draw2D();
        }

        public MarkerType Marker {get;private set;}

        public enum MarkerType {
            Lair,
            Seeker,
        }
    }
}
