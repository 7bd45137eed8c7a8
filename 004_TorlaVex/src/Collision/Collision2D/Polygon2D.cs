/*
 * Builds a convex collision outline from pixel data. The Create overloads turn each fully opaque
 * pixel into a vertex, offset so that origin becomes (0,0), and then call BuildHull. BuildHull
 * grows the hull from the leftmost and rightmost points by splitting edges until no vertex lies
 * outside. It then replaces the vertex list with the hull vertices only, remaps the edges onto it,
 * and stores the bounds and centre. Any vertex edit clears hullComplete, so a caller can tell that
 * the stored edges and bounds no longer match the vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Graphics;

namespace TorlaVex.Collision.Collision2D
{
    public class Polygon2D : IShape2D
    {
        #region Declarations

        /// <summary>
        /// Edge between two entries of the vertex list.
        /// </summary>
        public struct IndexEdge
        {
            /// <summary>
            /// Index into the vertex list. After a successful BuildHull it refers to the reduced
            /// hull list.
            /// </summary>
            public int StartIndex;
            public int EndIndex;

            public IndexEdge(int startIndex, int endIndex)
            {
                StartIndex = startIndex;
                EndIndex = endIndex;
            }
        }

        #endregion

        //Used if the hull has ben built
        private bool hullComplete = false;

        /// <summary>
        /// Midpoint of the bounding box, which is not necessarily the average of the vertices.
        /// </summary>
        private Vector2 centre;
        /// <summary>
        /// Bounds are set only by a BuildHull call that gets past the edge count check. Until then
        /// both stay at (0,0).
        /// </summary>
        private Vector2 maxVert;
        private Vector2 minVert;
        /// <summary>
        /// Replaced by a new list when a hull is built, so any reference taken earlier through
        /// Vertices keeps the old points.
        /// </summary>
        private List<Vector2> vertices = new List<Vector2>();
        private List<IndexEdge> edges = new List<IndexEdge>();


        #region Constructors

        public Polygon2D()
        {
        }

        public Polygon2D(Texture2D texture, Vector2 origin)
        {
            // Vertices are appended to any that are already present. None of the Create overloads
            // clear the list first.
            this.Create(texture, origin);
        }

        public Polygon2D(SpriteSheet spriteSheet, int frameIndex, Vector2 origin)
        {
            this.Create(spriteSheet, frameIndex, origin);
        }

        #endregion

        #region Methods

        public void Clear()
        {
            this.hullComplete = false;
            this.vertices.Clear();
            this.edges.Clear();
        }

        public void AddVertex(Vector2 vertex)
        {
            this.hullComplete = false;
            this.vertices.Add(vertex);
        }

        public void InsertVertex(int index, Vector2 vertex)
        {
            this.hullComplete = false;
            this.vertices.Insert(index, vertex);
        }

        public void RemoveVertex(Vector2 vertex)
        {
            this.hullComplete = false;
            this.vertices.Remove(vertex);
        }

        public void RemoveVertex(int index)
        {
            this.hullComplete = false;
            this.vertices.RemoveAt(index);
        }

        public void Create(Texture2D texture, Vector2 origin)
        {
            // GetData fills this array row by row, so the pixel at (x,y) is at x + y * Width.
            Color[] texMask = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(texMask);

            bool[] collisionMask = new bool[texture.Width * texture.Height];

            for (int i = 0; i < texMask.Length; i++)
            {
                // Only a pixel that is completely opaque becomes solid. A pixel with alpha 254 is
                // left out.
                collisionMask[i] = (texMask[i].A == 255);
            }

            this.Create(collisionMask, texture.Width, texture.Height, origin);
        }

        public void Create(SpriteSheet spriteSheet, int frameIndex, Vector2 origin)
        {
            Texture2D texture = spriteSheet.Texture;
            Color[] texMask = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(texMask);

            int framesX = spriteSheet.XFrames;
            int framesY = spriteSheet.YFrames;

            int X = 0;
            int Y = 0;

            if (frameIndex < framesX * framesY)
            {
                // Frames are numbered row by row. With 4 frames across, index 6 gives column 2 and
                // row 1, so X = 2 * FrameWidth and Y = FrameHeight.
                int frameX = frameIndex % framesX;
                int frameY = frameIndex / framesX;

                X = spriteSheet.FrameWidth * frameX;
                Y = spriteSheet.FrameHeight * frameY;
            }
            else //Couldn't build
            {
                // An index past the last frame returns here. No vertices are added and BuildHull
                // is not called, so the previous hull state stays as it was.
                return;
            }

            for (int y = Y; y < Y + spriteSheet.FrameHeight; y++)
            {
                for (int x = X; x < X + spriteSheet.FrameWidth; x++)
                {
                    // Reads from the whole sheet texture, while the vertex below is made relative
                    // to the frame's top-left corner minus origin.
                    int tx = x + y * texture.Width;
                    if (texMask[tx].A == 255)
                    {
                        this.AddVertex(new Vector2(x - X - origin.X, y - Y - origin.Y));
                    }
                }
            }

            this.BuildHull();
        }

        public void Create(bool[] collisionMask, int width, int height, Vector2 origin)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Uses the same row-major layout as the texture data. The mask must hold at
                    // least width * height entries.
                    if (collisionMask[x + y * width])
                    {
                        this.AddVertex(new Vector2(x - origin.X, y - origin.Y));
                    }
                }
            }

            this.BuildHull();
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Texture2D point)
        {
            foreach (Vector2 v in vertices)
            {
                // Draws a 4 by 4 marker centred on each vertex, shifted by position. The -2 offset
                // centres the marker.
                spriteBatch.Draw(point, new Rectangle((int)(v.X + position.X - 2), (int)(v.Y + position.Y - 2), 4, 4), Color.White);
            }
        }

        /// <summary>
        /// Attempts to build the collision hull of this polygon.
        /// </summary>
        /// <returns>True if the hull was successfully built</returns>
        public bool BuildHull()
        {
            // Cleared first, so any early false return leaves the polygon marked as not built.
            hullComplete = false;

            //If no vertices return false
            if (this.vertices.Count == 0)
            {
                return false;
            }

            this.edges.Clear();

            IndexEdge edgeToDraw;
            Vector2 dir;

            //Temporary list of indices, since they are removed as we iterate
            List<int> availableIndices = new List<int>();
            int currentIndex;
            // availableIndices starts as 0..n-1, so a vertex index can also be used as a position
            // in this list. Used vertices are marked with -1 rather than removed, which keeps
            // every position valid.
            for (currentIndex = 0; currentIndex < this.vertices.Count; currentIndex++)
            {
                availableIndices.Add(currentIndex);
            }

            // The starting pair is the furthest point along -X and the furthest point along +X.
            // The two opposite edges between them form a closed loop that is then split outward.
            dir = new Vector2(-1, 0);
            int furthestPoint = Intersections.GetFurthestPoint(this.vertices, availableIndices, ref dir);
            Vector2.Negate(ref dir, out dir);
            int furthestVertex = Intersections.GetFurthestPoint(this.vertices, availableIndices, ref dir);

            this.edges.Add(new IndexEdge(furthestPoint, furthestVertex));
            this.edges.Add(new IndexEdge(furthestVertex, furthestPoint));

            availableIndices[furthestPoint] = -1;
            availableIndices[furthestVertex] = -1;

            bool testEdges = true;
            int j;
            Vector2 edgeRoot;
            while (testEdges)
            {
                testEdges = false;

                for (j = 0; j < edges.Count; j++)
                {
                    edgeToDraw = edges[j];
                    edgeRoot = vertices[edgeToDraw.StartIndex];

                    dir = vertices[edgeToDraw.EndIndex] - edgeRoot;
                    
                    // The perpendicular of the edge is the direction searched for a vertex beyond
                    // that edge.
                    STMaths.Perp(ref dir);

                    furthestPoint = edgeToDraw.StartIndex;
                    furthestVertex = Intersections.GetFurthestPoint(this.vertices, availableIndices, ref dir);

                    //Do the check
                    if (furthestVertex >= 0 &&
                        Vector2.Dot(dir, vertices[furthestVertex] - edgeRoot) > 0)
                    {
                        // Edge (s,e) is replaced by (s,v) and (v,e), so each hull vertex starts
                        // exactly one edge. The dictionary Add below relies on that.
                        edges.Add(new IndexEdge(furthestPoint, furthestVertex));

                        availableIndices[furthestVertex] = -1;
                        furthestPoint = furthestVertex;
                        furthestVertex = edgeToDraw.EndIndex;

                        edges.Add(new IndexEdge(furthestPoint, furthestVertex));

                        testEdges = true;

                        // The new edges were appended at the end. Removing the split edge moves
                        // the next one down into position j, and j-- makes the loop visit that
                        // position again.
                        edges.RemoveAt(j--);
                    }
                }
            }

            // Fewer than three edges means nothing split the first two edges. This happens with a
            // single vertex or when every vertex lies on one line.
            if (this.edges.Count < 3)
            {
                return false;
            }

            Dictionary<int,int> indexDict = new Dictionary<int,int>();
            //Every vertex is our edge, and calculate the maximum and minimum points
            List<Vector2> finalVerts = new List<Vector2>();
            this.maxVert = new Vector2(Single.MinValue);
            this.minVert = new Vector2(Single.MaxValue);

            Vector2 tempVector;

            foreach (IndexEdge edge in this.edges)
            {
                tempVector = vertices[edge.StartIndex];

                maxVert.X = Math.Max(tempVector.X,maxVert.X);
                maxVert.Y = Math.Max(tempVector.Y,maxVert.Y);
                minVert.X = Math.Min(tempVector.X,minVert.X);
                minVert.Y = Math.Min(tempVector.Y,minVert.Y);

                // Maps each old vertex index to its position in the new list. The new vertex order
                // follows the edge list, not the order around the hull.
                indexDict.Add(edge.StartIndex, finalVerts.Count);
                finalVerts.Add(tempVector);
            }

            // Set the centre
            centre = ((this.maxVert - this.minVert) / 2) + this.minVert;

            IndexEdge useEdge;
            //Remap edge indices onto the final vertex list
            for (j = 0; j < edges.Count; j++)
            {
                useEdge = edges[j];
                
                useEdge.StartIndex = indexDict[useEdge.StartIndex];
                useEdge.EndIndex = indexDict[useEdge.EndIndex];

                edges[j] = useEdge;
            }

            // Vertices that were not on the hull are discarded at this point, so this polygon's
            // own pixel points are no longer available.
            this.vertices = finalVerts;

            this.hullComplete = true;

            // Records how many vertices the hull kept.
            MaxPointCount = this.vertices.Count;

            return true;
        }

        /// <summary>
        /// 
        /// Returns the furthest vertex from this polygon along the direction specified.
        /// Useful for determining other collision types.
        /// 
        /// </summary>
        /// <param name="dir">A normalised vector pointing along the desired axis.</param>
        /// <returns>The point on the polygon furthest away along the given direction.</returns>
        public Vector2 GetFurthestPoint(ref Vector2 dir)
        {
            // Searches the current vertex list, which after a successful BuildHull holds the hull
            // points only.
            int furthestPoint = Intersections.GetFurthestPoint(this.vertices, ref dir);

            return this.vertices[furthestPoint];
        }

        public bool Intersects(Ray2D ray)
        {
            return false;
        }

        public AABB2D GetAABB()
        {
            // Uses the bounds from the last hull that got past the edge count check. For example,
            // min (-2,0) and max (4,6) give a size of (6,6). The returned box has no position.
            Vector2 size = MaxVert - MinVert;

            return new AABB2D(size);
        }

        #endregion

        #region Properties

        public int VertexCount
        {
            get
            {
                return this.vertices.Count;
            }
        }

        public int EdgeCount
        {
            get
            {
                return this.edges.Count;
            }
        }

        public bool HullComplete
        {
            get
            {
                return this.hullComplete;
            }
        }

        public IEnumerable<Vector2> Vertices
        {
            get
            {
                // Returns the live list rather than a copy.
                return this.vertices;
            }
        }

        public IEnumerable<IndexEdge> Edges
        {
            get
            {
                return this.edges;
            }
        }

        /// <summary>
        /// Indexes the current list, so the same index refers to a different point before and after
        /// BuildHull.
        /// </summary>
        public Vector2 this[int index]
        {
            get
            {
                return this.vertices[index];
            }
        }

        public Vector2 MaxVert
        {
            get
            {
                return maxVert;
            }
        }

        public Vector2 MinVert
        {
            get
            {
                return minVert;
            }
        }

        public Vector2 Centre
        {
            get
            {
                return centre;
            }
        }

        public int MaxPointCount { get; set; }

        #endregion
    }
}
