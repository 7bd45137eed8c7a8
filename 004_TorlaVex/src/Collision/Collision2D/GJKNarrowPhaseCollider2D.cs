using System;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace TorlaVex.Collision.Collision2D
{
    /// <summary>
    /// Narrow phase overlap test using GJK on the Minkowski difference of the two shapes; on
    /// overlap it runs an expanding-polygon pass to get the contact normal and depth. The simplex
    /// polygon is reused between calls, so one instance must not test two pairs at the same time.
    /// </summary>
    public class GJKNarrowPhaseCollider2D : INarrowPhaseCollider2D
    {
        //A reference to the collisuon manager for the game
        //needed to get back the broad phase managerr
        CollisionManager2D collisionManager;

        //The simplex that will be used to test for overlap
        //we use a polygon to be able to access the vertices
        //by index
        Polygon2D simplex = new Polygon2D();

        public GJKNarrowPhaseCollider2D(CollisionManager2D collisionManager)
        {
            this.collisionManager = collisionManager;
        }

        /// <summary>
        /// The narrow phase collision testinng method specialized to use
        /// GJK algorithm
        /// </summary>
        /// <param name="pair">The Pair to check</param>
        /// <returns> True if the shapes are colliding, false otherwise</returns>
        public bool TestCollision(ref CollisionPair2D pair)
        {
            //get the two shapes positions of the shapes
            Matrix transform1 = pair.Collidable1.Transform;
            // The transforms are copied into locals because the inner test takes them by ref.
            Matrix transform2 = pair.Collidable2.Transform;

            Vector2 normal;
            float penetration;

            //test for collision
            bool colliding = TestCollision(pair.Collidable1.Geom.Shape,
                pair.Collidable2.Geom.Shape, ref transform1, ref transform2,
                out normal, out penetration);

            //if theere was a collision, we set the normal and
            //penetration depth into the colldidable pair structure
            pair.Normal = normal;
            // Normal and penetration are written even when there is no overlap; in that case they
            // hold the defaults (1, 0) and 0.
            pair.Penetration = penetration;

            return colliding;
        }

        #region GJK Algorithm
        /// <summary>
        /// Tests for collision between two shapes uusing hte GJK collision test. 
        /// This returns not only if they are colliding, but also the normal and 
        /// penetration depth if they are colliding
        /// </summary>
        /// <param name="shape1">The first shape</param>
        /// <param name="shape2">The Second shape</param>
        /// <param name="transform1">The shape1 trannsformation</param>
        /// <param name="transform2">The shape2's transform</param>
        /// <param name="normal">If there's a collision, the collision normal</param>
        /// <param name="dis">If there's a collision, the collision penetration</param>
        /// <returns>True if the shapes are colliding, false otherwise</returns>
        public bool TestCollision(IShape2D shape1, IShape2D shape2,
                    ref Matrix transform1, ref Matrix transform2, out Vector2 normal, out float dis)
        {
            // Out parameters must be assigned on every path, so the no-overlap exits report the +X
            // axis and zero depth.
            normal = new Vector2(1, 0);
            dis = 0f;

            //get the difference between the two positions
            Vector3 diff = transform1.Translation
                        - transform2.Translation;

            //clear the smiplex from the last intersection check
            simplex.Clear();

            //add the first point into the simplex
            Vector2 dir = new Vector2(diff.X, diff.Y);
            // The first support point is taken along the centre-to-centre offset. If both
            // translations are equal this direction is zero, so any axis is taken instead.
            if (dir == Vector2.Zero)
                dir = Vector2.UnitX;
            simplex.AddVertex(Support(shape1, shape2, ref transform1,
                ref transform2, dir));

            //negate the directiOn for the next point
            Vector2.Negate(ref dir, out dir);

            //start looping while trying to close in on the origin
            //we need to cap out at some number of iterations to make
            //sure we dont get stuck in a loop. If the simplex deosnt contain ORIGIN
            //by then, we just assume theres no collision. 
            int maxIterations = 100;
            // The cap bounds the loop when float error keeps the simplex from settling. Reaching
            // it is reported as no overlap.
            for (int iterationNumber = 0; iterationNumber < maxIterations;
                    iterationNumber++)
            {
                //calculate a new point in the direction of the ORIGIN
                Vector2 newPoint = Support(shape1, shape2, ref transform1,
                    ref transform2, dir);

                //if the projection of this position onto the direction 
                //isnt pUsh away from the origin, we're not gonna get any
                //closer to thre ORIGIN, guarenteed, so were done! NO INTERSECTION
                if (Vector2.Dot(newPoint, dir) <= 0)
                {
                    // The new support point did not pass the origin along dir, so the Minkowski
                    // difference cannot contain the origin.
                    return false;
                }

                //we made it through both! add the new point to the
                //simplex and keep going...
                simplex.AddVertex(newPoint);

                //now we make a call to CheckSimplexAndUpdateDirection,
                //which will check if the entire shape AND updates our simplex
                //and direction for the next step.
                if (CheckSimplexAndUpdateDirection(simplex, ref dir))
                {
                    //GJK gives us the closest two verticees on the simplex to the origin
                    //ennough for a boolean yes/no on collision, BUT
                    //we need the actual distance of penetration for this frame and 
                    //what to move the shape back out of collision. Better do another 
                    //call to get the penetration
                    GetSimplexPenetration(shape1, shape2,
                        ref transform1, ref transform2, simplex, out normal, out dis);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if a given simplex contains a point, and also updates the simplex
        /// to its next step, and the next direction we need to test collisions along.
        /// Similar to DoSimplex from perils
        /// </summary>
        /// <param name="simplex">Poly of current verticces we're testing</param>
        /// <param name="dir">In/Out Param, inputs the CURRENT direction, but will
        /// also edit it when it updates it's directions</param>
        /// <returns>True if the simplex contains the orign point, 
        /// false otherwise</returns>
        private bool CheckSimplexAndUpdateDirection(Polygon2D simplex, ref Vector2 dir)
        {
            //get the number of vertices in the simplex
            int vertexCount = simplex.VertexCount;

            // Line case: b is the newest point and c the oldest. The new search direction is the
            // edge perpendicular, turned to face the origin.
            if (vertexCount == 2)
            {
                //2 VERTS ON THE SIMPLEX . . . LINE
                Vector2 b = simplex[simplex.VertexCount - 1];
                Vector2 c = simplex[0];

                Vector2 ac = c - b;
                Vector2 a0 = -b;
                Vector2 triple = ac;
                STMaths.Perp(ref triple);

                // flip Perp if == v
                // In 2d if the dot = 0, the perpendicular is already in the backward (v) direction
                float dot = Vector2.Dot(triple, a0);
                if (dot == 0.0f)
                {
                    dir = triple;
                    return false; // not found yet
                }

                // This reduces dot to its sign, +1 or -1.
                dot /= Math.Abs(dot);
                dir = triple*dot;

                return false; // not found yet
            }

            // Triangle case: b is the newest point and c, d the older ones. Each edge through b
            // has a perpendicular oriented with the current dir; if the origin lies outside that
            // edge, the vertex not on the edge is dropped and the search continues along its
            // normal.
            if (vertexCount == 3)
            {   //3 VERTS ON THE SIMPLEX TRIANGLE (n = 3)
                Vector2 b = simplex[2];
                Vector2 c = simplex[1];
                Vector2 d = simplex[0];

                Vector2 bc = c - b;

                Vector2 b0 = -b;

                Vector2 triple = bc;
                STMaths.Perp(ref triple);

                // flip Perp if == v
                // In 2d if the dot = 0, the perpendicular is already in the backward (v) direction
                float dot = Vector2.Dot(dir, triple);
                dot /= Math.Abs(dot);
                triple *= dot;

                dot = Vector2.Dot(triple, b0);
                // The origin is outside edge bc, so the oldest vertex d at index 0 is dropped.
                if (dot > 0.0f)
                {
                    //remove a
                    simplex.RemoveVertex(0);

                    dir = triple;
                    return false; // not found yet
                }

                Vector2 bd = d - b;

                Vector2 tripleBD = bd;
                STMaths.Perp(ref tripleBD);

                // flip tripleBD if == v
                dot = Vector2.Dot(dir, tripleBD);
                dot /= Math.Abs(dot);
                tripleBD *= dot;

                dot = Vector2.Dot(tripleBD, b0);
                // The origin is outside edge bd, so c at index 1 is dropped, leaving d and b.
                if (dot > 0.0f)
                {
                    //remove c
                    simplex.RemoveVertex(1);

                    dir = tripleBD;
                    return false; // not found yet
                }
                // found it now!
                return true;
            }

            // Any other vertex count never reports containment.
            return false;
        }

        /// <summary>
        /// Support function, projects a shape in a given direction and picks the 
        /// furthest point in that direction
        /// </summary>
        /// <param name="shape1">The first shape</param>
        /// <param name="shape2">The Second shape</param>
        /// <param name="transform1">The shape1 trannsformation</param>
        /// <param name="transform2">The shape2's transform</param>
        /// <param name="dir">direction to test in</param>
        /// <returns>the furthest point on the minkowski difference (A-B)
        /// along the flipped direction (B-A), which functions the same as
        /// a direction of (A-B), but saves time due to order of operations so
        /// were not reordering the shapes when testing against eachother</returns>
        private Vector2 Support(IShape2D shape1, IShape2D shape2,
            ref Matrix transform1, ref Matrix transform2,
            Vector2 dir)
        {
            //transform the direction into the shapes local space
            Matrix tInverse1, tInverse2;
            // The transforms are inverted on every support call, so GJK pays two matrix inversions
            // per iteration.
            Matrix.Invert(ref transform1, out tInverse1);
            Matrix.Invert(ref transform2, out tInverse2);

            // The translation row is zeroed so that only the rotation and scale apply to a
            // direction; a direction must not be offset.
            tInverse1.M41 = 0;
            tInverse1.M42 = 0;

            tInverse2.M41 = 0;
            tInverse2.M42 = 0;

            // Shapes such as Circle2D take a unit direction.
            Vector2 localDir = Vector2.Normalize(Vector2.Transform(dir, tInverse1));

            //find the further point in the given direction
            Vector2 p1 = shape1.GetFurthestPoint(ref localDir);

            //transform the direction inot the second shapes local space
            Vector2.Negate(ref dir, out dir);
            // shape2 is searched along -dir, so the result p1 - p2 is the furthest point of the
            // Minkowski difference A - B along dir.
            localDir = Vector2.Normalize(Vector2.Transform(dir, tInverse2));

            //find the further point in the oppsite direction
            Vector2 p2 = shape2.GetFurthestPoint(ref localDir);

            //tranfosrm both points into world space
            p1 = Vector2.Transform(p1, transform1);
            p2 = Vector2.Transform(p2, transform2);

            //return the difference
            return p1 - p2;
        }

        /// <summary>
        /// Gets the penetration normal and the distance of this collision
        /// </summary>
        /// <param name="shape1">The first shape</param>
        /// <param name="shape2">The Second shape</param>
        /// <param name="transform1">The shape1 trannsformation</param>
        /// <param name="transform2">The shape2's transform</param>
        /// <param name="simplex">The simplex, which is a polygon of 3 points</param>
        /// <param name="normal">The final penetration normal</param>
        /// <param name="dis">The final penetration distance</param>
        private void GetSimplexPenetration(IShape2D shape1,
             IShape2D shape2, ref Matrix transform1, ref Matrix transform2,
             Polygon2D simplex, out Vector2 normal, out float dis)
        {
            Vector2 p;
            Edge e;
            do
            {
                //Get the closest edge to the orgin in the simplex
                GetClosetSimplexEdge(simplex, out e);

                Vector2 dir = -e.normal;

                //add the next point with the normal
                p = Support(shape1, shape2, ref transform1,
                    ref transform2, dir);

                //check the for the distance of p to the edge
                float dist = Vector2.Dot(e.normal, p);
                // The edge cannot be pushed further out than this tolerance, so it is taken as the
                // contact face. The comparison is signed, so a support point closer than the edge
                // also ends the search.
                if (Math.Abs(dist) - Math.Abs(e.distance) < .0001f)
                {
                    //If the distance is the same for p and the edge, then we know we have
                    //the final penetration
                    normal = e.normal;
                    dis = e.distance;
                    return;
                }
                else
                {
                    //If there are still move edges in the shape to test, then we insert
                    //the new point into the simplex to help shrink the shape
                    simplex.InsertVertex(e.vertex1Index + 1, p);
                }

                //loop while the check for a close edge continues getting closer to
                //the origin. otherwhise it exits thinking it's reached its shrink limit
            } while (simplex.VertexCount <= (shape1.MaxPointCount +
                shape2.MaxPointCount));

            // This fallback runs only once the polygon has outgrown the combined point count of
            // both shapes; it returns the closest edge found in the last pass.
            normal = e.normal;
            dis = e.distance;
        }

        /// <summary>
        /// Gets the closest simplex edge to the origin
        /// </summary>
        /// <param name="simplex">The simplex to search</param>
        /// <param name="closest">The closest edge found</param>
        private void GetClosetSimplexEdge(Polygon2D simplex, out Edge closest)
        {
            // Starting at MaxValue means the first edge always wins, provided the simplex has at
            // least one vertex.
            closest = new Edge();
            closest.distance = Single.MaxValue;

            for (int i = 0; i < simplex.VertexCount; i++)
            {
                //Get the current and the next vertex
                Vector2 p1 = simplex[i];
                // The modulo wraps the last vertex back to index 0, so the closing edge is also
                // tested.
                Vector2 p2 = simplex[(i + 1) % simplex.VertexCount];

                //get the vector pointing at the origin
                Vector2 o = -p1;

                //get the distance from the one vertex to the other
                Vector2 p1ToP2 = p2 - p1;

                //get the perpendicular, and flip if needed
                Vector2 triple = p1ToP2;
                STMaths.Perp(ref triple);
                float dot = Vector2.Dot(o, triple);
                //if the inverted dot product would be negative (making the perpendicular vector point away from the ORIGIN).
                //then we preserve the magnitude of the perpendicular vector but invert the sign, causingi it to point towards the ORIGIN 
                //When a vector points towards the ORIGIN, it allows for the correct normal to be consistently found for a polygon,
                //regardless of its winding order or orientation
                dot = dot / Math.Abs(dot);
                // After the division, dot is +1, -1 or NaN. Only a definite sign flips the
                // perpendicular; with NaN the unflipped perpendicular is kept.
                if (dot < -1e-45f ||
                    dot > Single.Epsilon) //Epsilon = smallest positive value a float can hold
                    triple *= dot;

                // The perpendicular must be normalized so the projection below is a true distance.
                // A degenerate edge with zero length gives NaN here.
                triple.Normalize();

                //project the vector towards the ORIGIN onto the normal
                //get the shortest distance of the point to the edge
                float d = Vector2.Dot(triple, o); 

                //if the distance is less than the current distance
                //then, we set this edge as the closest found
                if (d < closest.distance)
                {
                    closest.distance = d;
                    closest.normal = triple;
                    closest.vertex1Index = i;
                }
            }
        }

        /// <summary>
        /// The point on an edge closest to the origin
        /// </summary>
        private struct Edge
        {
            /// <summary>
            /// Distance from the origin to the edge along its normal.
            /// </summary>
            public float distance;
            public Vector2 normal;
            /// <summary>
            /// Index of the edge's first vertex; the edge runs to the next index, wrapping around.
            /// </summary>
            public int vertex1Index;
        }

        #endregion

    }
}
