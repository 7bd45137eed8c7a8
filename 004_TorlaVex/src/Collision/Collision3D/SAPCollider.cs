/*
 * Finds candidate collision pairs by sweep and prune. Each registered collidable adds two extent
 * entries to each of three axis lists. DoCollisions recomputes the values of those entries from
 * position and bounding-box half size, sorts them, and sweeps each axis in turn to record which
 * bodies' intervals overlap. The three lists share the same Extent objects, so each axis must be
 * recomputed immediately before it is sorted and swept. A pair goes to the collision manager only
 * if it overlaps on X and on each enabled Y or Z axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace TorlaVex.Collision.Collision3D
{
    public class SAPCollider : IBroadPhaseCollider3D
    {
        STGame game;
        CollisionManager3D collisionManager;

        /// <summary>
        /// Keyed by CollisionID. Add throws on a duplicate ID and Remove throws on an ID that was
        /// never added, because both use the dictionary directly.
        /// </summary>
        Dictionary<uint, CollisionInfo> collisionInfo;

        /// <summary>
        /// Each list holds two entries per collidable, and all three lists hold the same Extent
        /// objects. Sorting one list leaves the order of the others alone, but recomputing values
        /// overwrites what the other axes stored.
        /// </summary>
        List<Extent> xExtents, yExtents, zExtents;
        STMaths.STCompare<Extent> extentCompare;
        /// <summary>
        /// Holds the intervals open at the current point of a sweep. It is reused for every axis
        /// and cleared before each pass.
        /// </summary>
        List<CollisionInfo> activeList = new List<CollisionInfo>();

        bool useYAxis = true;
        bool useZAxis = true;

        public SAPCollider(STGame game, CollisionManager3D collisionManager)
        {
            this.game = game;
            this.collisionManager = collisionManager;

            xExtents = new List<Extent>();
            yExtents = new List<Extent>();
            zExtents = new List<Extent>();

            extentCompare = new STMaths.STCompare<Extent>(CompareExtents);

            collisionInfo = new Dictionary<uint, CollisionInfo>();
        }

        public void DoCollisions()
        {
            activeList.Clear();
            CalculateXValues();
            STMaths.SelectionSort(xExtents, extentCompare);

            // The first time a body's CollisionInfo appears in the sorted list, its interval
            // opens; the second time, it closes. Example: A spans 0–4, B 2–6 and C 5–8, which
            // sorts to A0 B2 A4 C5 B6 C8. B pairs with A on entry, A then leaves, and C pairs with
            // B.
            for (int i = 0; i < xExtents.Count; i++)
            {
                CollisionInfo info = xExtents[i].Info;

                // Membership in activeList decides whether an entry opens or closes an interval,
                // not the extent's Type, so only the sorted order of the two values matters.
                if (activeList.Contains(info))
                    activeList.Remove(info);
                else
                {
                    // Clearing at entry is enough, because a body's list only gains members while
                    // it is active, and that starts here.
                    info.CollisionsX.Clear();

                    // A body that cannot collide is never made active, so it pairs with nothing on
                    // this axis. Its second extent lands in this branch again and only clears the
                    // list once more.
                    if (collisionManager.CanCollide(info.Collidable))
                    {
                        // The new entrant pairs with every interval still open, and the pair is
                        // recorded on both sides.
                        foreach (CollisionInfo i2 in activeList)
                        {
                            info.CollisionsX.Add(i2.Collidable);
                            i2.CollisionsX.Add(info.Collidable);
                        }

                        activeList.Add(info);
                    }
                }
            }

            // The Y and Z passes repeat the X sweep. When an axis is disabled, its lists keep
            // whatever they held last and are not read below.
            if (useYAxis)
            {
                activeList.Clear();
                // Values must be recomputed here, because the shared Extent objects still hold the
                // X values from the pass above.
                CalculateYValues();
                STMaths.SelectionSort(yExtents, extentCompare);

                for (int i = 0; i < yExtents.Count; i++)
                {
                    CollisionInfo info = yExtents[i].Info;

                    if (activeList.Contains(info))
                        activeList.Remove(info);
                    else
                    {
                        info.CollisionsY.Clear();
                        if (collisionManager.CanCollide(info.Collidable))
                        {
                            foreach (CollisionInfo i2 in activeList)
                            {
                                info.CollisionsY.Add(i2.Collidable);
                                i2.CollisionsY.Add(info.Collidable);
                            }

                            activeList.Add(info);
                        }
                    }
                }
            }

            if (useZAxis)
            {
                activeList.Clear();
                CalculateZValues();
                STMaths.SelectionSort(zExtents, extentCompare);

                for (int i = 0; i < zExtents.Count; i++)
                {
                    CollisionInfo info = zExtents[i].Info;

                    if (activeList.Contains(info))
                        activeList.Remove(info);
                    else
                    {
                        info.CollisionsZ.Clear();
                        if (collisionManager.CanCollide(info.Collidable))
                        {
                            foreach (CollisionInfo i2 in activeList)
                            {
                                info.CollisionsZ.Add(i2.Collidable);
                                i2.CollisionsZ.Add(info.Collidable);
                            }

                            activeList.Add(info);
                        }
                    }
                }
            }

            // Pairs come from the X overlaps, filtered by the other enabled axes. The overlap
            // lists are symmetric, so an overlapping pair is passed once from each body's side.
            foreach (KeyValuePair<uint, CollisionInfo> kvp in collisionInfo)
            {
                CollisionInfo info = kvp.Value;

                foreach (ICollidable3D collidable in info.CollisionsX)
                {
                    if (useZAxis && !info.CollisionsZ.Contains(collidable))
                        continue;

                    if (useYAxis && !info.CollisionsY.Contains(collidable))
                        continue;

                    collisionManager.RegisterBroadPhaseCollision(info.Collidable, collidable, false);
                }
            }
        }

        public void Add(ICollidable3D collidable)
        {
            CollisionInfo info = new CollisionInfo(collidable);

            // Both extents go into every axis list. Their values stay 0 until the next
            // DoCollisions recomputes them.
            collisionInfo.Add(collidable.CollisionID, info);
            xExtents.Add(info.MinExtent);
            xExtents.Add(info.MaxExtent);
            yExtents.Add(info.MinExtent);
            yExtents.Add(info.MaxExtent);
            zExtents.Add(info.MinExtent);
            zExtents.Add(info.MaxExtent);
        }

        public void Remove(ICollidable3D collidable)
        {
            // Looking up the info first gives the exact Extent objects that must be removed from
            // each list.
            CollisionInfo info = collisionInfo[collidable.CollisionID];

            xExtents.Remove(info.MinExtent);
            xExtents.Remove(info.MaxExtent);
            yExtents.Remove(info.MinExtent);
            yExtents.Remove(info.MaxExtent);
            zExtents.Remove(info.MinExtent);
            zExtents.Remove(info.MaxExtent);
            collisionInfo.Remove(collidable.CollisionID);
        }

        public void Clear()
        {
            collisionInfo.Clear();
            xExtents.Clear();
            yExtents.Clear();
            zExtents.Clear();
        }

        private int CompareExtents(Extent extent1, Extent extent2)
        {
            // Sorts ascending by the value last computed for the axis being sorted.
            return extent1.Value.CompareTo(extent2.Value);
        }

        private void CalculateXValues()
        {
            for (int i = 0; i < xExtents.Count; i++)
            {
                Extent extent = xExtents[i];

                // Example: a body at X 10 with a bounding-box half size of 2 gives 12 for the
                // Max-typed extent and 8 for the other.
                if (extent.Type == ExtentType.Max)
                    extent.Value = extent.Info.Collidable.Position.X + extent.Info.Collidable.Geom.BoundingBox.HalfSize.X;
                else
                    extent.Value = extent.Info.Collidable.Position.X - extent.Info.Collidable.Geom.BoundingBox.HalfSize.X;

                xExtents[i] = extent;
            }
        }

        private void CalculateYValues()
        {
            for (int i = 0; i < yExtents.Count; i++)
            {
                Extent extent = yExtents[i];

                if (extent.Type == ExtentType.Max)
                    extent.Value = extent.Info.Collidable.Position.Y + extent.Info.Collidable.Geom.BoundingBox.HalfSize.Y;
                else
                    extent.Value = extent.Info.Collidable.Position.Y - extent.Info.Collidable.Geom.BoundingBox.HalfSize.Y;

                yExtents[i] = extent;
            }
        }

        private void CalculateZValues()
        {
            for (int i = 0; i < zExtents.Count; i++)
            {
                Extent extent = zExtents[i];

                if (extent.Type == ExtentType.Max)
                    extent.Value = extent.Info.Collidable.Position.Z + extent.Info.Collidable.Geom.BoundingBox.HalfSize.Z;
                else
                    extent.Value = extent.Info.Collidable.Position.Z - extent.Info.Collidable.Geom.BoundingBox.HalfSize.Z;

                zExtents[i] = extent;
            }
        }

        public void PrintExtents()
        {
            PrintXExtents();
            PrintYExtents();
            PrintZExtents();
        }

        /// <summary>
        /// This debug output recomputes each value from the live position instead of reading Value,
        /// and lists entries in the order left by the last sort of that axis.
        /// </summary>
        public void PrintXExtents()
        {
            game.Console.Add("--------------------------------");
            game.Console.Add("-X Extents----------------------");
            game.Console.Add("--------------------------------");

            for (int i = 0; i < xExtents.Count; i++)
            {
                Extent extent = xExtents[i];
                float val = extent.Info.Collidable.Position.X;

                if (extent.Type == ExtentType.Max)
                    val += extent.Info.Collidable.Geom.BoundingBox.HalfSize.X;
                else
                    val -= extent.Info.Collidable.Geom.BoundingBox.HalfSize.X;

                game.Console.Add(string.Format("i:{0}, body:{1}, type:{2}, val:{3}", i, extent.Info.Collidable.CollisionID, extent.Type, val));
            }

            game.Console.Add("--------------------------------");
        }

        public void PrintYExtents()
        {
            game.Console.Add("--------------------------------");
            game.Console.Add("-Y Extents----------------------");
            game.Console.Add("--------------------------------");

            for (int i = 0; i < yExtents.Count; i++)
            {
                Extent extent = yExtents[i];
                float val = extent.Info.Collidable.Position.Y;

                if (extent.Type == ExtentType.Max)
                    val += extent.Info.Collidable.Geom.BoundingBox.HalfSize.Y;
                else
                    val -= extent.Info.Collidable.Geom.BoundingBox.HalfSize.Y;

                game.Console.Add(string.Format("i:{0}, body:{1}, type:{2}, val:{3}", i, extent.Info.Collidable.CollisionID, extent.Type, val));
            }

            game.Console.Add("--------------------------------");
        }

        public void PrintZExtents()
        {
            game.Console.Add("--------------------------------");
            game.Console.Add("-Z Extents----------------------");
            game.Console.Add("--------------------------------");

            for (int i = 0; i < zExtents.Count; i++)
            {
                Extent extent = zExtents[i];
                float val = extent.Info.Collidable.Position.Z;

                if (extent.Type == ExtentType.Max)
                    val += extent.Info.Collidable.Geom.BoundingBox.HalfSize.Z;
                else
                    val -= extent.Info.Collidable.Geom.BoundingBox.HalfSize.Z;

                game.Console.Add(string.Format("i:{0}, body:{1}, type:{2}, val:{3}", i, extent.Info.Collidable.CollisionID, extent.Type, val));
            }

            game.Console.Add("--------------------------------");
        }

        /// <summary>
        /// Turning an axis off drops it from the pair filter, so more pairs pass; X is always
        /// tested.
        /// </summary>
        public bool UseYAxis
        {
            get { return useYAxis; }
            set { useYAxis = value; }
        }

        public bool UseZAxis
        {
            get { return useZAxis; }
            set { useZAxis = value; }
        }

        enum ExtentType
        {
            Min,
            Max
        }

        /// <summary>
        /// Per-collidable sweep record: the body, the bodies it overlapped on each axis during the
        /// last DoCollisions, and its two extents of opposite Type.
        /// </summary>
        class CollisionInfo
        {
            public ICollidable3D Collidable;
            public List<ICollidable3D> CollisionsX, CollisionsY, CollisionsZ;
            public Extent MinExtent, MaxExtent;
            public CollisionInfo(ICollidable3D collidable)
            {
                Collidable = collidable;
                MinExtent = new Extent(this, ExtentType.Max);
                MaxExtent = new Extent(this, ExtentType.Min);
                CollisionsX = new List<ICollidable3D>();
                CollisionsY = new List<ICollidable3D>();
                CollisionsZ = new List<ICollidable3D>();
            }
        }

        /// <summary>
        /// One interval endpoint. Each axis pass overwrites Value, so it only holds meaning for the
        /// axis currently being swept.
        /// </summary>
        class Extent
        {
            public CollisionInfo Info;
            public ExtentType Type;
            public float Value;

            public Extent(CollisionInfo info, ExtentType type)
            {
                Info = info;
                Type = type;
                Value = 0.0f;
            }
        }
    }
}
