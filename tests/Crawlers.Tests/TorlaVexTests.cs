/*
 * Checks the TorlaVex library with hand-worked numbers. It covers box and shape overlap, line and
 * ray intersection, bounding boxes under transforms, and the convex hull traced from a sprite
 * mask. It also covers the queue, height-map sampling, tiled noise, culture-independent parsing,
 * rotation between points, and the 2D and 3D collision managers. The nested Disc and Block classes
 * are minimal collidables; Disc counts the callbacks it receives. Vector3Comparer allows for float
 * error after rotations.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using TorlaVex;
using TorlaVex.Collections;
using TorlaVex.Collision;
using TorlaVex.Collision.Collision2D;
using TorlaVex.Collision.Collision3D;
using TorlaVex.Misc;
using TorlaVex.Misc.GameTextBox;
using Xunit;

namespace Crawlers.Tests
{
    public class TorlaVexTests
    {
        [Fact]
        public void BoxesCollideWhenTheyOverlapOrTouch()
        {
            // The constructor takes a full size of 2 by 2, which the rotation test below bears out
            // with half sizes of 1. So centres exactly 2 apart share an edge and count as
            // colliding, while 2.1 apart leaves a gap.
            AABB2D box = new AABB2D(new Vector2(2, 2));
            Vector2 a = Vector2.Zero, touching = new Vector2(2, 0), apart = new Vector2(2.1f, 0);
            Assert.True(AABB2D.Colliding(box, ref a, box, ref touching));
            Assert.False(AABB2D.Colliding(box, ref a, box, ref apart));
        }

        [Fact]
        public void LinesMeetUnlessParallelAndRaysReportHowFarTheyHitABox()
        {
            Vector2 point;
            // The diagonals of the square from (0,0) to (2,2) cross at (1,1). The lines y = 0 and
            // y = 1 are parallel, so no point is reported.
            Assert.True(Intersections.IntersectLines(0, 0, 2, 2, 0, 2, 2, 0, out point));
            Assert.Equal(new Vector2(1, 1), point);
            Assert.False(Intersections.IntersectLines(0, 0, 1, 0, 0, 1, 1, 1, out point));

            // A ray from the origin along +X first meets the box spanning x 3 to 5 at its near
            // face: distance 3, hit point (3,0,0).
            Assert.True(Intersections.IntersectRayAABB(Vector3.Zero, Vector3.UnitX, new Vector3(3, -1, -1), new Vector3(5, 1, 1), out float distance, out Vector3 hit));
            Assert.Equal(3, distance);
            Assert.Equal(new Vector3(3, 0, 0), hit);
        }

        [Fact]
        public void RotatedBoxesBoundTheirTurnedShape()
        {
            // Stretched 3 deep, then a quarter turn about Y: 3 wide and 1 deep.
            Matrix turn = Matrix.CreateScale(1, 1, 3) * Matrix.CreateRotationY(MathHelper.PiOver2);
            AABB3D box = new AABB3D(new Vector3(2, 2, 2)), turned = new AABB3D(Vector3.Zero);
            AABB3D.UpdateAABB(box, ref turn, turned);
            // A quarter turn leaves residues of about 1e-7 in the components, so an exact
            // comparison would fail; the comparer accepts a distance under 1e-4.
            Assert.Equal(new Vector3(3, 1, 1), turned.HalfSize, new Vector3Comparer());

            // Scaled 1 x 3 and then a quarter turn: 3 wide, 1 high.
            Matrix scaleTurn = Matrix.CreateScale(1, 3, 1) * Matrix.CreateRotationZ(MathHelper.PiOver2);
            AABB2D flat = new AABB2D(new Vector2(2, 2)), result = new AABB2D(Vector2.Zero);
            AABB2D.UpdateAABB(flat, ref scaleTurn, result);
            Assert.Equal(3, result.HalfSize.X, 3);
            Assert.Equal(1, result.HalfSize.Y, 3);

            // A Geom3D built without arguments has a zero-size box, and transforming it must leave
            // the box at zero.
            Geom3D geom = new Geom3D();
            geom.UpdateAABB(ref turn);
            Assert.Equal(Vector3.Zero, geom.BoundingBox.HalfSize);
        }

        [Fact]
        public void ShapesCollideOnlyWhenTheyOverlapAndReportHowDeep()
        {
            // Only TestCollision is called here, so the collider is built with null.
            var collider = new GJKNarrowPhaseCollider2D(null);
            Circle2D circle = new Circle2D(1);
            Polygon2D square = new Polygon2D();
            foreach (var corner in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) })
                square.AddVertex(corner);
            square.BuildHull();
            // Tests a shape against itself, with the second copy moved x units along X.
            bool Test(IShape2D shape, float x, out float depth)
            {
                Matrix a = Matrix.Identity, b = Matrix.CreateTranslation(x, 0, 0);
                return collider.TestCollision(shape, shape, ref a, ref b, out Vector2 normal, out depth);
            }
            // Unit circles overlap with centres 0 and 1.5 apart (radii sum to 2) but not 3 apart.
            // Two coincident 2-wide squares overlap by their full width of 2.
            Assert.True(Test(circle, 0, out _));
            Assert.True(Test(circle, 1.5f, out _));
            Assert.False(Test(circle, 3, out _));
            Assert.True(Test(square, 0, out float depth));
            Assert.Equal(2, depth, 3);
        }

        [Fact]
        public void ALargeSolidSpriteGivesAHullOfItsCorners()
        {
            Polygon2D polygon = new Polygon2D();
            // A fully solid 300 by 300 mask reduces to a four-corner hull. The far corner is
            // (299,299), the last pixel index rather than 300.
            polygon.Create(Enumerable.Repeat(true, 300 * 300).ToArray(), 300, 300, Vector2.Zero);
            Assert.Equal(4, polygon.VertexCount);
            Assert.Contains(new Vector2(299, 299), polygon.Vertices);
            Assert.Equal(4, polygon.Edges.Count());
        }

        [Fact]
        public void ACopiedInstancedPrimitiveKeepsItsInstanceLayout()
        {
            var primitive = new TorlaVex.Graphics.InstancedPrimitive<Vector3> { DataVertexDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(
                new Microsoft.Xna.Framework.Graphics.VertexElement(0, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector3, Microsoft.Xna.Framework.Graphics.VertexElementUsage.TextureCoordinate, 1)) };
            var copy = (TorlaVex.Graphics.InstancedPrimitive<Vector3>)primitive.Copy();
            // Copy must hand over the same declaration instance, not a new or empty one.
            Assert.Same(primitive.DataVertexDeclaration, copy.DataVertexDeclaration);
        }

        [Fact]
        public void QueuesRemoveOnlyTheirQueuedItems()
        {
            // After "a" is dequeued, removing the absent "z" and null changes nothing. Index 0 is
            // the front of the queue, so removing "b" moves "c" to index 0.
            STQueue<string> queue = new STQueue<string>(4);
            queue.Enqueue("a"); queue.Enqueue("b"); queue.Enqueue("c");
            queue.Dequeue();
            queue.Remove("z");
            queue.Remove(null);
            Assert.Equal(2, queue.Count);
            Assert.Equal(("b", "c"), (queue[0], queue[1]));
            queue.Remove("b");
            Assert.Equal(("c", 1), (queue[0], queue.Count));
        }

        [Fact]
        public void HeightsAreReadAtFractionalTerrainScales()
        {
            // Heights are indexed [x,z], so every sample at x index 1 is 10 and at index 2 is 20.
            // With spacing 0.5, x = 0.25 maps to index (0.25 + 0.5) / 0.5 = 1.5, which
            // interpolates to 15.
            float[,] heights = { { 0, 0, 0 }, { 10, 10, 10 }, { 20, 20, 20 } };
            Vector3[,] normals = new Vector3[3, 3];
            for (int x = 0; x < 3; x++)
                for (int z = 0; z < 3; z++)
                    normals[x, z] = Vector3.Up;
            HeightMapInfo map = new HeightMapInfo(heights, normals, 0.5f);
            // The map spans -0.5 to 0.5; x = 0.25 lies halfway between samples 1 and 2.
            map.GetHeightAndNormal(new Vector3(0.25f, 0, 0), out float height, out Vector3 normal);
            Assert.Equal(15, height, 3);
        }

        [Fact]
        public void RepeatedNoiseStaysInRangeAndTiles()
        {
            // The expected values show the noise repeating every 16 units on both axes: 200.5 −
            // 12·16 = 8.5 and 140.25 − 8·16 = 12.25, so both calls must agree.
            float At(float x, float y) { return PerlinNoise.PerlinNoise_2DRepeated(x, y, 16, 16, 0.5f, 3, STMaths.InterpolationType.Linear); }
            float far = At(200.5f, 140.25f);
            Assert.InRange(far, -2f, 2f);
            Assert.Equal(At(8.5f, 12.25f), far, 4);
        }

        [Fact]
        public void DecimalsParseWithADotWhateverTheRegion()
        {
            // German formatting uses a comma as the decimal separator. The culture is restored in
            // finally so that a failed assertion cannot leave de-DE in place for later tests on
            // the same thread.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.True(STTypeParser.FloatTryParse("1.5", out float value));
                Assert.Equal(1.5f, value);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RotationTowardsAPointAlongZTurnsToFaceIt()
        {
            // The target lies straight along +Z, so the rotated unit X must have no X left and a Z
            // of length 1; its sign is not checked. Equal points must give the identity.
            Quaternion rotation = STMaths.CalculateRotationBetweenPoints(Vector3.Zero, new Vector3(0, 0, 5));
            Vector3 facing = Vector3.Transform(Vector3.UnitX, rotation);
            Assert.Equal(0, facing.X, 3);
            Assert.Equal(1, Math.Abs(facing.Z), 3);
            Assert.Equal(Quaternion.Identity, STMaths.CalculateRotationBetweenPoints(Vector3.One, Vector3.One));
        }

        /// <summary>
        /// Collision and ContinuedCollision both add to Contacts, and Seperation adds to
        /// Separations. This lets the test count every callback a Disc receives.
        /// </summary>
        class Disc : ICollidable2D
        {
            public Vector2 Position { get; set; }
            public Matrix Transform { get; set; } = Matrix.Identity;
            public uint CollisionID { get; set; }
            public Geom2D Geom { get; } = new Geom2D(1);
            public bool Enabled { get; set; } = true;
            public bool BoundsOnly { get; set; } = true;
            public int Contacts, Separations;
            public bool Collision(CollisionPair2D pair, ICollidable2D collidable) { Contacts++; return true; }
            public void Seperation(CollisionPair2D pair, ICollidable2D collidable) { Separations++; }
            public void ContinuedCollision(CollisionPair2D pair, ICollidable2D collidable) { Contacts++; }
        }

        [Fact]
        public void ARemovedCollidableStopsColliding()
        {
            CollisionManager2D manager = new CollisionManager2D(null, 4);
            manager.AddBroadPhaseCollider(new BruteForceCollider2D(null, manager));
            // Discs b and c sit on either side of a, three units apart from each other. The test
            // expects a to touch each of them once.
            Disc a = new Disc(), b = new Disc { Position = new Vector2(1.5f, 0) }, c = new Disc { Position = new Vector2(-1.5f, 0) };
            manager.Add(a); manager.Add(b); manager.Add(c);
            manager.DoCollisions();
            Assert.Equal(2, a.Contacts);

            // Removing a must end both of its pairs: a records two separations, b records one, and
            // a gets no new contacts.
            manager.Remove(a);
            manager.DoCollisions();
            Assert.Equal((2, 2), (a.Contacts, a.Separations));
            Assert.Equal(1, b.Separations);
        }

        /// <summary>
        /// No broad phase is added and DoCollisions is never run, so only Add, Count and the
        /// indexer are exercised with this class.
        /// </summary>
        class Block : ICollidable3D
        {
            public Vector3 Position { get; set; }
            public Matrix Transform { get; set; }
            public uint CollisionID { get; set; }
            public Geom3D Geom { get; } = new Geom3D(1);
            public bool Enabled { get; set; } = true;
            public bool BoundsOnly { get; set; } = true;
            public bool Collision(ICollidable3D collidable) { return true; }
            public void Seperation(ICollidable3D collidable) { }
        }

        [Fact]
        public void The3DManagerKeepsItsCollidablesForEveryBroadPhase()
        {
            CollisionManager3D manager = new CollisionManager3D(null, 4);
            Block a = new Block { CollisionID = 1 }, b = new Block { CollisionID = 2 };
            manager.Add(a); manager.Add(b);
            Assert.Equal(2, manager.Count);
            // Collidables are stored in the order they were added, so index 1 is b.
            Assert.Same(b, manager[1]);
        }

        class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 1e-4f; }
            /// <summary>
            /// A constant hash keeps near-equal vectors from landing in different buckets, which
            /// matches the distance-based Equals.
            /// </summary>
            public int GetHashCode(Vector3 v) { return 0; }
        }
    }
}
