/*
 * Builds and draws a flat gold ribbon along a grid path as a strip of quads, with two vertices for
 * each path cell. UpdateNodes drops the first cell and lays out up to pathLength vertex pairs
 * relative to the first remaining cell. It then fills the index list and flags the data for upload
 * under bufferLock. Draw runs only when at least two cells remain: it uploads flagged data through
 * UpdateBuffers under the same lock and places the strip at the first cell's centre. The vertex
 * and index buffers are created once in the constructor at full size and are only refilled after
 * that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaVex;
using TorlaVex.Graphics;
using TorlaVex.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Crawlers.Graphics;

namespace Crawlers
{
    class PathDisplay
    {
        private GameWorld world;
        private GridGameStateObject gameState;

        /// <summary>
        /// Holds pathLength * 2 vertices (20) for the object's whole life; UpdateNodes rewrites
        /// them in place by index and never adds or removes any.
        /// </summary>
        private List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
        /// <summary>
        /// Rebuilt on each UpdateNodes call, six indices for every quad between consecutive vertex
        /// pairs.
        /// </summary>
        private List<ushort> indices = new List<ushort>();

        /// <summary>
        /// Most cells the strip covers; cells beyond this are ignored, so 10 cells give at most 9
        /// quads.
        /// </summary>
        private int pathLength = 10;
        /// <summary>
        /// Cell whose centre becomes the strip's origin; every vertex position is an offset from
        /// it.
        /// </summary>
        private WorldCell firstNode;

        /// <summary>
        /// Half-width of the strip before the noise offset is added.
        /// </summary>
        private float pathWidth = 5;
        /// <summary>
        /// Distance between consecutive vertex pairs; UpdateNodes overwrites it with the grid cell
        /// size.
        /// </summary>
        private float pathStepSize = 1;

        /// <summary>
        /// Cells left after UpdateNodes drops the first one; Draw draws nothing while this is 0 or
        /// 1.
        /// </summary>
        private int nodesCount = 0;
        /// <summary>
        /// Triangles to draw, two per quad, so 3 segments give 6.
        /// </summary>
        private int primitiveCount = 0;

        /// <summary>
        /// Set by UpdateNodes when new data is ready and cleared only after a successful upload, so
        /// a failed upload is tried again on the next Draw.
        /// </summary>
        private bool updateBuffers = false;
        /// <summary>
        /// Guards the vertex and index lists, primitiveCount and updateBuffers while UpdateNodes
        /// writes them and UpdateBuffers reads them.
        /// </summary>
        private TorlaVex.Misc.ThreadLock bufferLock = new ThreadLock();

        private RenderCommand renderCommand;
        private DynamicVertexBuffer vertexBuffer;
        private DynamicIndexBuffer indexBuffer;

        public PathDisplay(GameWorld world, GridGameStateObject gameState)
        {
            this.world = world;
            this.gameState = gameState;

            // The render command and buffers must exist before Draw or UpdateBuffers touch them.
            CreateBuffers();
        }

        public void Draw()
        {
            // Also covers the time before the first UpdateNodes call, when firstNode is still
            // null.
            if (nodesCount <= 1)
            {
                return;
            }

            UpdateBuffers();

            Vector3 firstCellCentre = new Vector3();
            // Vertices are laid out relative to this cell, and the translation below puts the
            // strip's origin on it. Local x maps to world X and local y to world Z.
            gameState.WorldGrid.GetCellCentre(firstNode.XIndex, firstNode.YIndex, ref firstCellCentre);

            Matrix translateMat = Matrix.CreateScale(1);
            translateMat.M41 = firstCellCentre.X;
            // Lifts the flat strip 3 units on Y.
            translateMat.M42 = 3;
            translateMat.M43 = firstCellCentre.Z;

            renderCommand.World = translateMat;

            world.AddRenderCommand(renderCommand);
        }

        private void CreateBuffers()
        {
            renderCommand = new RenderCommand();

            Vector3 n = Vector3.Up;

            VertexPositionNormalTexture vpnt1;
            // Every position starts at the origin; UpdateNodes sets them before anything is drawn,
            // because Draw waits for at least two cells.
            for (int i = 0; i < pathLength; i++)
            {
                vpnt1 = new VertexPositionNormalTexture();
                vpnt1.Position = new Vector3();
                vpnt1.Normal = n;
                vertices.Add(vpnt1);

                vpnt1 = new VertexPositionNormalTexture();
                vpnt1.Position = new Vector3();
                vpnt1.Normal = n;
                vertices.Add(vpnt1);
            }

            // Dynamic buffer, so UpdateBuffers can overwrite it whenever the path changes.
            vertexBuffer = new DynamicVertexBuffer(world.GraphicsDevice, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices.ToArray());

            // Sized for pathLength segments of six indices each (60). UpdateNodes writes at most
            // (pathLength - 1) * 6 = 54. Sixteen-bit (ushort) indices, named by IndexElementSize:
            // MonoGame's constructor that takes the index type cannot measure it.
            indexBuffer = new DynamicIndexBuffer(world.GraphicsDevice, IndexElementSize.SixteenBits, pathLength * 6, BufferUsage.None);


            renderCommand.Primitives.Clear();

            Primitive p = new Primitive();
            p.VertexBuffer = vertexBuffer;
            p.VertexStart = 0; // vertex buffer offset to add to each element of the index buffer
            p.VertexCount = vertices.Count; // number of vertices in the vertex buffer
            p.IndexBuffer = indexBuffer;
            p.IndexStart = 0; // first index in the index buffer
            p.PrimitiveType = PrimitiveType.TriangleList;
            // Starts at 20 / 3 = 6; UpdateBuffers overwrites it with primitiveCount before the
            // first drawn frame.
            p.PrimitiveCount = vertices.Count / 3; // number of primitives in the index buffer

            renderCommand.Primitives.Add(p);

            renderCommand.World = Matrix.Identity;

            renderCommand.EffectName = "PointLight";
            renderCommand.Technique = "PointLight";
            renderCommand.Material = new Material();
            renderCommand.Colour = Color.Gold.ToVector4() * 0.95f;

            renderCommand.SetDrawAllPrimitives(true);
        }

        private void UpdateBuffers()
        {
            // Nothing has changed since the last upload, so the data on the device is left as it
            // is.
            if (updateBuffers == false)
            {
                return;
            }

            bufferLock.Lock();

            // The vertex count stays at the full 20; only primitiveCount limits how many triangles
            // are drawn.
            renderCommand.Primitives[0].VertexCount = vertices.Count;
            renderCommand.Primitives[0].PrimitiveCount = primitiveCount;

            try
            {
                // Copies are taken under the lock, so the upload sees one consistent build of the
                // path.
                VertexPositionNormalTexture[] v = vertices.ToArray();
                ushort[] u = indices.ToArray();

                if (u != null && vertices != null)
                {
                    vertexBuffer.SetData(v);
                    indexBuffer.SetData(u);

                    updateBuffers = false;
                }
            }
            catch (Exception e)
            {
                // Upload errors go to the in-game console in red instead of being thrown, and
                // updateBuffers stays set.
                STGame.console.Add(e.ToString(), Color.Red);
            }

            bufferLock.Unlock();
        }

        public void UpdateNodes(ref List<WorldCell> nodes)
        {
            // The caller sees this removal too, because the list object is shared; an empty list
            // throws here, so the list must hold at least one cell.
            nodes.RemoveAt(0); // Remove the first node (the current crawler position)
            nodesCount = nodes.Count;

            // With one cell or none left, the old buffers are kept, but Draw stops drawing them
            // because it checks nodesCount as well.
            if (nodesCount <= 1)
            {
                return;
            }

            // Taken before the index list and primitive count are reset, so the render thread
            // never uploads a half-built index set.
            bufferLock.Lock();
            indices.Clear();

            firstNode = nodes[0];

            // Consecutive cells are one step apart, so each vertex pair sits one cell size further
            // along the direction of travel.
            pathStepSize = gameState.WorldGrid.CellSize;

            VertexPositionNormalTexture vpnt1, vpnt2;

            WorldCell l, n, c;

            int index = 0;


            float x = 0;
            float y = 0;
            primitiveCount = 0;


            int dirX = 0;
            int dirY = 0;

            // i and index advance together and name the same cell; l and n are the cells before
            // and after it, or null at either end of the list.
            for (int i = 0; i < pathLength && i < nodes.Count; i++)
            {
                l = null;
                n = null;

                if (index > 0)
                {
                    l = nodes[index - 1];
                }

                if (index < nodes.Count - 1)
                {
                    n = nodes[index + 1];
                }

                c = nodes[index];

                // The noise value is sampled at the running local position and scaled by
                // pathWidth, then added to the half-width, so the width varies along the path.
                float offset = PerlinNoise.InterpolatedNoise_2D(x, y, STMaths.InterpolationType.Linear);
                offset *= pathWidth;

                vpnt1 = vertices[i * 2];
                vpnt2 = vertices[i * 2 + 1];

                // End cells have only one neighbour, so the direction comes from that neighbour
                // and the pair is placed straight across it. The last-cell case is reached only
                // when the list holds at most pathLength cells.
                if (l == null || n == null)
                {
                    if (l == null) // First cell
                    {
                        dirX = n.XIndex - c.XIndex;
                        dirY = n.YIndex - c.YIndex;
                    }
                    else // Last cell
                    {
                        dirX = c.XIndex - l.XIndex;
                        dirY = c.YIndex - l.YIndex;
                    }

                    AdjustDirection(ref dirX, ref dirY);

                    // The pair sits perpendicular to (dirX, dirY): moving along +x (1, 0) with
                    // half-width w puts vpnt1 at (x, y - w) and vpnt2 at (x, y + w), the same
                    // sides the straight middle case uses.
                    vpnt1.Position = new Vector3(x + (pathWidth + offset) * dirY,
                                                        0,
                                                        y + (pathWidth + offset) * -dirX);

                    vpnt2.Position = new Vector3(x + (pathWidth + offset) * -dirY,
                                                        0,
                                                        y + (pathWidth + offset) * dirX);
                }
                else
                {
                    // Middle cells take their direction from the next cell and the sign of the
                    // turn from the cells on both sides.
                    dirX = n.XIndex - c.XIndex;
                    dirY = n.YIndex - c.YIndex;

                    AdjustDirection(ref dirX, ref dirY);

                    int turn = CalculateTurn(l, c, n);

                    int x1 = 0, x2 = 0, y1 = 0, y2 = 0;

                    // Straight cells get the same perpendicular offsets as end cells. At a turn,
                    // both vertices also move along the other axis, which puts the pair on a
                    // diagonal: dirY = 1 with a left turn gives (x + w, y + w) and (x - w, y - w).
                    if (dirX == 0) // Up or down
                    {
                        if (turn == 0) // Straight
                        {
                            x1 = dirY;

                            x2 = -dirY;
                        }
                        else if(turn < 0) // Left
                        {
                            x1 = dirY;
                            y1 = dirY;

                            x2 = -dirY;
                            y2 = -dirY;
                        }
                        else // Right
                        {
                            x1 = dirY;
                            y1 = -dirY;

                            x2 = -dirY;
                            y2 = dirY;
                        }
                    }
                    else
                    {
                        if (turn == 0)
                        {
                            y1 = -dirX;

                            y2 = dirX;
                        }
                        else if (turn < 0)
                        {
                            x1 = dirX;
                            y1 = -dirX;

                            x2 = -dirX;
                            y2 = dirX;
                        }
                        else
                        {
                            x1 = -dirX;
                            y1 = -dirX;

                            x2 = dirX;
                            y2 = dirX;
                        }
                    }

                    vpnt1.Position = new Vector3(x + (pathWidth + offset) * x1,
                                                 0,
                                                 y + (pathWidth + offset) * y1);

                    vpnt2.Position = new Vector3(x + (pathWidth + offset) * x2,
                                                 0,
                                                 y + (pathWidth + offset) * y2);
                }

                vertices[i * 2] = vpnt1;
                vertices[i * 2 + 1] = vpnt2;

                // Two triangles join pair i (vertices 2i and 2i+1) to pair i+1 (vertices 2i+2 and
                // 2i+3). The last cell handled adds no quad, so n cells give n - 1 quads.
                if (i < pathLength - 1 && i < nodes.Count - 1)
                {
                    indices.Add((ushort)(i * 2));
                    indices.Add((ushort)(i * 2 + 2));
                    indices.Add((ushort)(i * 2 + 1));

                    indices.Add((ushort)(i * 2 + 1));
                    indices.Add((ushort)(i * 2 + 2));
                    indices.Add((ushort)(i * 2 + 3));

                    // The running position moves one cell along the current direction only when
                    // another cell follows, so the next pair lands on that cell.
                    x += pathStepSize * dirX;
                    y += pathStepSize * dirY;

                    primitiveCount += 2;
                }


                index++;
            }
            


            // Tells Draw to upload on its next call; the lock is released only after both lists
            // are complete.
            updateBuffers = true;
            bufferLock.Unlock();
        }

        // margins a direction between -1 and 1.
        private void AdjustDirection(ref int dirX, ref int dirY)
        {
            // A difference beyond one cell is treated as a step across the grid edge, and adding
            // or subtracting the grid size turns it back into one step. On a grid 64 wide, going
            // from x 63 to x 0 gives -63, and -63 + 64 = 1.
            if (dirX < -1)
            {
                dirX += gameState.WorldGrid.Width;
            }
            else if (dirX > 1)
            {
                dirX -= gameState.WorldGrid.Width;
            }

            if (dirY < -1)
            {
                dirY += gameState.WorldGrid.Height;
            }
            else if (dirY > 1)
            {
                dirY -= gameState.WorldGrid.Height;
            }
        }

        // Left turn -1, right turn 1, no turn 0
        private int CalculateTurn(WorldCell cell1, WorldCell cell2, WorldCell cell3)
        {
            // The neighbours' indices are first adjusted relative to cell2 by
            // GetRelativeGridIndices. The method then returns the 2D cross product of (cell2 -
            // cell1) and (cell3 - cell1), and UpdateNodes tests only its sign. If the adjusted
            // indices are (0, 0) and (1, 1) around cell2 at (1, 0), the result is 1 * 1 - 0 * 1 =
            // 1.
            int x1 = cell1.XIndex;
            int y1 = cell1.YIndex;
            int x3 = cell3.XIndex;
            int y3 = cell3.YIndex;

            gameState.GetRelativeGridIndices(cell2.XIndex, cell2.YIndex, ref x1, ref y1);
            gameState.GetRelativeGridIndices(cell2.XIndex, cell2.YIndex, ref x3, ref y3);

            return (cell2.XIndex - x1) * (y3 - y1) - (cell2.YIndex - y1) * (x3 - x1);
        }
    }
}
