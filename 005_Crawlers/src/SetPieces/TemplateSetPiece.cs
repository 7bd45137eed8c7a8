/*
 * Empty set piece: its constructor only passes the world to the base, and its Begin and Update
 * overrides do nothing.
 */
using Microsoft.Xna.Framework;
using TalteNia;

namespace Crawlers.SetPieces {
    internal class TemplateSetPiece : SetPiece {

        public TemplateSetPiece(GameWorld world) : base(world) {
            
        }

        protected override void Begin() {
            
        }

        protected override void Update() {
            
        }

    }
}
