/*
 * A 2D point pulled around a pivot. Each active Update turns a Force-long vector by the angle from
 * Position to the pivot, mirrors its X, adds it to Velocity and then adds Velocity to Position.
 * Both changes are per call, not scaled by time.
 */
using TorlaVex.Misc;
using Microsoft.Xna.Framework;

namespace Crawlers.SetPieces
{
    class LoadingOrbiter
    {
        private Vector2 position;
        private Vector2 velocity;
        private Vector2 pivot;

        public bool Active { get; set; }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        public Vector2 Pivot
        {
            get { return pivot; }
            set { pivot = value; }
        }
        public float Force { get; set; }

        public LoadingOrbiter()
        {
        }

        public void Update( float timeStep )
        {
            if ( !Active )
                return;

            Vector2 v = new Vector2( Force, 0 );
            
            float a = STMaths.CalculateAngle(Position, pivot);
            a = MathHelper.WrapAngle( a );
            v = STMaths.RotateVector2( ref v, a );
            v.X = -v.X;
            
            velocity += v;
            position += velocity;
        }

        public void Draw2D()
        {
        }
    }
}
