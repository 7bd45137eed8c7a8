/*
 * Holds a line segment as two settable end points and gives the unit vector from Start toward End.
 */
using System;
using Microsoft.Xna.Framework;
using TorlaVex.Geometry;

namespace TorlaVex.Geometry
{
    public class Segment
    {
        public Vector3 Start
        {
            get;
            set;
        }

        public Vector3 End
        {
            get;
            set;
        }

        public Segment(Vector3 start, Vector3 end)
        {
            this.Start = start;
            this.End = end;
        }

        public Vector3 GetDirection()
        {
            // The direction is worked out again on each call, so changes to Start or End take
            // effect at once.
            Vector3 direction = End - Start;
            direction.Normalize();
            return direction;
        }
    }
}
