/*
 * Base for timed sequences. Start resets the clock and calls Begin, and Update accumulates
 * SetPieceTime before calling the protected Update hook. Stop calls End only if the piece was
 * active.
 */
using Microsoft.Xna.Framework;
using TorlaVex;
using Microsoft.Xna.Framework.Graphics;

namespace Crawlers.SetPieces
{
    class SetPiece
    {
        protected GameWorld world;
        internal bool Active { get; private set; }
        internal float SetPieceTime { get; private set; }
        internal object Tag { get; set; }
        protected float timeStep;

        public SetPiece( GameWorld world )
        {
            this.world = world;
        }

        public void Start()
        {
            SetPieceTime = 0;
            Active = true;
            Begin();
        }

        public void Stop()
        {
            if ( !Active )
                return;

            Active = false;
            SetPieceTime = 0;
            End();
        }

        public void Update( float timeStep )
        {
            // Stored before the hook runs, so subclasses can read the current frame's step.
            this.timeStep = timeStep;
            SetPieceTime += timeStep;
            Update();
        }

        protected virtual void Update() { }
        protected virtual void Begin() { }
        protected virtual void End() { }
    }
}
