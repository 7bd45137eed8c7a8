/*
 * Keeps a wrapping width-by-height grid of WorldCell objects: it changes cell states, spreads
 * water through open cells on a timer, answers passability, digging and line-of-sight queries, and
 * turns the cells near the camera into instanced quads for drawing. Index lookups go through
 * GetCell, which wraps out-of-range indices to the opposite edge, so the neighbours of an edge
 * cell lie on the far side. SetCellState is the hub for state changes. It refreshes the
 * neighbours' open sides, queues the cell in updateCells for flooding and recomputes wetness,
 * while Update drains that queue once per flood period. Changes also record cells in changedCells,
 * which DrawToMapView paints and then clears, while Draw rebuilds both instance lists from scratch
 * each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TorlaVex;
using TorlaVex.PathFinding;
using TorlaVex.Collections;
using TorlaVex.Graphics;
using TorlaVex.Input;
using TorlaVex.Misc;

namespace Crawlers
{
    /// <summary>
    /// Owns the cell grid and the GPU resources built in SetUpCells. Dispose disposes the base quad
    /// and sets the grids and lists to null, so grid methods called after it reach null fields.
    /// </summary>
    class WorldGrid : IDisposable
    {
        GameWorld world;
        /// <summary>
        /// Receives the PowerConsumedByWater call when SetCellState turns a Power cell into Water.
        /// </summary>
        GridGameStateObject gameState;
        /// <summary>
        /// Cell storage, filled once in SetUpCells and read through GetCell so that indices wrap.
        /// </summary>
        GridList<WorldCell> cells;
        int width;
        int height;
        /// <summary>
        /// Side lengths of the window of cells drawn around the camera in Draw and Draw2D. With 20
        /// by 20 the window covers 400 cells, and cells past the grid edge wrap, so the grid
        /// repeats on screen.
        /// </summary>
        int hCellsToDraw = 20;
        int vCellsToDraw = 20;

        /// <summary>
        /// Cells whose look has changed since the last DrawToMapView. Each cell sits at its own
        /// index, so marking a cell twice still leaves one entry.
        /// </summary>
        GridList<WorldCell> changedCells;
        /// <summary>
        /// Flood queue of cells to act on at the next flood tick, keyed by index so a cell is held
        /// at most once. CheckForRequiredCellUpdate fills it, and Update and RemoveWater empty it.
        /// </summary>
        GridList<WorldCell> updateCells;
        /// <summary>
        /// Receives the contents of updateCells through SetGrid at each flood tick. The loop in
        /// Update walks this grid while SetCellState queues new cells into updateCells for the
        /// following tick.
        /// </summary>
        GridList<WorldCell> updateCellsPrev;
        /// <summary>
        /// When true, Power cells go to the blended instance list. When false, they are drawn in
        /// the opaque list like every other state.
        /// </summary>
        public bool DrawAlpha { get; set; }

        /// <summary>
        /// World units per cell edge, set to 40 in the constructor. A world position's X maps to
        /// the X index and its Z to the Y index, by dividing by this value and truncating.
        /// </summary>
        float cellSize;

        /// <summary>
        /// When true, Draw skips undiscovered cells and the map view colours them black. Set it
        /// through HideUndiscoveredCells so the map is repainted.
        /// </summary>
        bool hideUndiscoveredCells = true;

        /// <summary>
        /// States a walker may stand on, starting as Empty and Power. FillCells replaces this list
        /// while its search runs.
        /// </summary>
        List<WorldCell.CellState> passableStates;
        /// <summary>
        /// States that count as open. Water floods into cells in these states, and a neighbour in
        /// one of them sets the side-open flag facing it.
        /// </summary>
        List<WorldCell.CellState> openStates;
        /// <summary>
        /// When true, IsCellPassable ignores adjacent water. FillCells sets it for its search and
        /// restores it afterwards.
        /// </summary>
        public bool WetNeighbourPassable { get; set; }

        private List<WorldCell> emptyCells = new List<WorldCell>();
        private List<WorldCell> earthCells = new List<WorldCell>();
        private List<WorldCell> rockCells = new List<WorldCell>();
        private List<WorldCell> waterCells = new List<WorldCell>();
        private List<WorldCell> powerCells = new List<WorldCell>();

        int cellRenderCommandsSize = 10;
        float basePerlin;

        // Basic shape.

        public Primitive basePrimitiveQuad;

        // Cube.

        public Color TintColour { get; set; }
        /// <summary>
        /// Opaque pass that draws cellInstancePrimitive with the PointLight instancing technique.
        /// </summary>
        private Crawlers.Graphics.RenderCommand cellRenderCommand;

        /// <summary>
        /// Per-instance layout for the shader. The four matrix rows go in BlendWeight 0 to 3 at
        /// offsets 0, 16, 32 and 48, the colour goes in Color 0 at offset 64, and the side and
        /// the two indices in TextureCoordinate 1 at offset 80. The offsets
        /// follow the field order of CellInstanceData, so reordering those fields means changing
        /// these offsets too.
        /// </summary>
        static VertexDeclaration cellTransformVertexDeclaration = new VertexDeclaration(
                                                        new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight,  0),
                                                        new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight,  1),
                                                        new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight,  2),
                                                        new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight,  3),
                                                        new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                                                        new VertexElement(80, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate,  1));
        /// <summary>
        /// One instance of the unit quad: its whole world transform, its colour, which face it is
        /// and the cell's indices, laid out to match cellTransformVertexDeclaration. That is 92
        /// bytes per instance: 64 for the matrix, 16 for the colour and three 4-byte floats.
        /// </summary>
        struct CellInstanceData
        {
            /// <summary>
            /// Full world transform per instance. Both render commands use an identity World, so
            /// this alone places the quad.
            /// </summary>
            public Matrix transform;
            public Vector4 colour;
            /// <summary>
            /// Face code written in Draw: 0 for the flat face, 1 for the left wall, 3 for the right
            /// wall, 2 for the top wall and 4 for the bottom wall.
            /// </summary>
            public float side;
            /// <summary>
            /// Cell index plus one, as written in Draw, so the first column arrives as 1 rather
            /// than 0. zIndex below works the same way for the Y index.
            /// </summary>
            public float xIndex;
            public float zIndex;
        };

        /// <summary>
        /// Scratch instance reused for every quad in Draw. Because it is a struct, each Add
        /// receives its own copy, so later edits do not change instances already added.
        /// </summary>
        CellInstanceData cellData = new CellInstanceData();

        /// <summary>
        /// Built with room for width * height instances in SetUpCells. Its InstanceData is cleared
        /// and rebuilt on every Draw.
        /// </summary>
        private InstancedPrimitive<CellInstanceData> cellInstancePrimitive;

        /// <summary>
        /// Blended pass for Power cells. It uses no depth state and non-premultiplied blending, and
        /// Draw submits it after the opaque command.
        /// </summary>
        private Crawlers.Graphics.RenderCommand alphaCellRenderCommand;
        /// <summary>
        /// Instances for the blended pass, cleared and rebuilt on every Draw like the opaque list.
        /// </summary>
        private InstancedPrimitive<CellInstanceData> alphaCellInstancePrimitive;

        /// <summary>
        /// Seconds since the last flood tick. When a tick fires it is reset to zero rather than
        /// reduced, so any time beyond the period is dropped.
        /// </summary>
        private float timeSinceLastWaterFlood;

        /// <summary>
        /// Flood ticks per second. Update fires a tick once the timer passes 1 / frequency, so 2 Hz
        /// ticks after more than 0.5 s. At 0 the threshold becomes infinity and no tick fires, and
        /// when the value is negative CheckForRequiredCellUpdate queues nothing.
        /// </summary>
        private float waterFloodFrequency = 1.0f; // Hz

        /// <summary>
        /// The state lists and the three grids must exist before SetUpCells runs, because
        /// SetUpCells marks every cell changed through changedCells and uses world for the graphics
        /// device and effects.
        /// </summary>
        public WorldGrid(GameWorld world, GridGameStateObject gameState, int width, int height)
        {
            this.world = world;
            this.gameState = gameState;

            cellSize = 40.0f;
            
            this.width = width;
            this.height = height;

            updateCells = new GridList<WorldCell>(width, height);
            updateCellsPrev = new GridList<WorldCell>(width, height);

            // Must be created before SetUpCells below, which records every new cell here.
            changedCells = new GridList<WorldCell>(width, height);

            passableStates = new List<WorldCell.CellState>();
            passableStates.Add(WorldCell.CellState.Empty);
            passableStates.Add(WorldCell.CellState.Power);

            openStates = new List<WorldCell.CellState>();
            openStates.Add(WorldCell.CellState.Empty);
            openStates.Add(WorldCell.CellState.Power);

            this.TintColour = Color.White;

            // Builds the cells, the instanced primitives and the render commands, and writes the
            // shader constants.
            SetUpCells(width, height);

            DrawAlpha = true;
        }

        ~WorldGrid()
        {

        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the shared quad and drops every collection. Any later call that reaches
        /// GetCell, the flood queue or the change grid finds a null field.
        /// </summary>
        public void Dispose()
        {
            basePrimitiveQuad.Dispose();

            cells.Clear();
            cells = null;

            changedCells = null;
            updateCells = null;
            updateCellsPrev = null;

            emptyCells = null;
            earthCells = null;
            rockCells = null;
            waterCells = null;
            powerCells = null;
        }

        #endregion

        /// <summary>
        /// Samples three octaves of 2D Perlin noise with persistence 0.5 and linear interpolation.
        /// SetUpCells calls it at integer points 0 to 9 on each axis to fill the shader's
        /// vertexOffsets table.
        /// </summary>
        private float Get2DNoise(float x, float y)
        {
            float persistence = 0.5f;
            int octaves = 3;

            float noise = PerlinNoise.PerlinNoise_2DRepeated(
                x,
                y,
                cellRenderCommandsSize,
                cellRenderCommandsSize,
                persistence,
                octaves,
                STMaths.InterpolationType.Linear);

            return noise;
        }

        /// <summary>
        /// Advances the flood timer and, on a tick, handles every queued cell once. A Water cell
        /// turns each open orthogonal neighbour into Water, and a queued open cell becomes Water
        /// itself. Each change goes through SetCellState, which queues the new water for the next
        /// tick, so water spreads one cell per tick. At 1 Hz, an Empty cell dug beside water is
        /// queued at once, turns to Water at the next tick, and its open neighbours follow one tick
        /// after that.
        /// </summary>
        public void Update(GameTime timeStep)
        {
            timeSinceLastWaterFlood += (float)timeStep.ElapsedGameTime.TotalSeconds;
            bool floodWater = false;
            if (timeSinceLastWaterFlood > 1.0f / waterFloodFrequency)
            {
                floodWater = true;
                timeSinceLastWaterFlood = 0.0f;
            }

            if (floodWater == true)
            {
                updateCellsPrev.Clear();
                updateCellsPrev.SetGrid(updateCells);
                // Emptying the live queue here lets the SetCellState calls in the loop below
                // collect the cells for the next tick.
                updateCells.Clear();

                // Walks the whole grid using the snapshot's own size. Entries are null where
                // nothing was queued.
                for (int i = 0; i < updateCellsPrev.Width; i++)
                {
                    for (int j = 0; j < updateCellsPrev.Height; j++)
                    {
                        WorldCell currentCell = updateCellsPrev[i, j];

                        if (currentCell != null)
                        {
                            // A cell may have changed after it was queued, so its current state,
                            // not the reason it was queued, decides what happens. A cell that has
                            // since become Earth or Rock is simply dropped.
                            if (currentCell.State == WorldCell.CellState.Water)
                            {
                                FloodOpenNeighbours(currentCell.XIndex, currentCell.YIndex);
                            }
                            else if (IsOpenState(currentCell.State))
                            {
                                SetCellState(currentCell.XIndex, currentCell.YIndex, WorldCell.CellState.Water);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both instance lists each frame for the window of cells centred on the camera,
        /// then submits the two render commands. Each shown cell adds a flat quad, at height 0 for
        /// solid cells and one cell size lower for Empty ones, which form the floor. Each non-Empty
        /// cell also adds up to four wall quads where its Draw flags are set. Power cells go to the
        /// blended list while DrawAlpha is on, with an extra opaque floor quad beneath them.
        /// </summary>
        public void Draw()
        {
            cellInstancePrimitive.InstanceData.Clear();
            alphaCellInstancePrimitive.InstanceData.Clear();
            {
                // Truncating division, then half the window: camera X 400 with cell size 40 gives
                // 10 - 10 = 0, so columns 0 to 19 are drawn. Indices are not clamped. GetCell
                // wraps them while the quad is placed at the raw index, so the grid repeats past
                // its edges.
                int firstXIndex = (int)(world.Camera.CameraPosition.X / cellSize) - hCellsToDraw / 2;
                int firstZIndex = (int)(world.Camera.CameraPosition.Z / cellSize) - vCellsToDraw / 2;

                // Scales the unit quad up to cell size. In XNA's row-vector order, scale *
                // translation scales first and then moves.
                Matrix scale = Matrix.CreateScale(cellSize);

                for (int x = firstXIndex; x < firstXIndex + hCellsToDraw; x++)
                {
                    for (int z = firstZIndex; z < firstZIndex + vCellsToDraw; z++)
                    {
                        WorldCell cell = GetCell(x, z);

                        if (hideUndiscoveredCells == false || cell.Discovered == true)
                        {
                            // Cell centre in world space at the raw loop index: x = 2 with cell
                            // size 40 gives 2 * 40 + 20 = 100.
                            Matrix translation = Matrix.CreateTranslation(x * cellSize + cellSize / 2.0f, 0, z * cellSize + cellSize / 2.0f);

                            if (cell.State == WorldCell.CellState.Empty)
                            {
                                // M42 is the Y term of the translation. Lowering Empty cells by
                                // one cell size makes them the floor.
                                translation.M42 = -cellSize;
                            }

                            Vector4 colour = GetCellColour(cell).ToVector4();

                            cellData.transform = scale * translation;
                            cellData.colour = colour;
                            // The shader gets the wrapped indices plus one, while the transform
                            // above uses the raw loop index.
                            cellData.xIndex = cell.XIndex + 1;
                            cellData.zIndex = cell.YIndex + 1;
                            // Reset to the flat-face code because cellData still holds the wall
                            // code from the previous cell.
                            cellData.side = 0;
                            if (IsCellAlpha(cell) == true)
                            {
                                // The translucent top face goes to the blended list. An opaque
                                // floor quad in the Empty colour is then added below it, so the
                                // floor shows through.
                                alphaCellInstancePrimitive.InstanceData.Add(cellData);

                                translation.M42 = -cellSize;
                                Color color = GetCellBaseColour(WorldCell.CellState.Empty, false);
                                GetCellModifiedColour(cell, ref color);

                                cellData.transform = scale * translation;
                                cellData.colour = color.ToVector4();
                                cellInstancePrimitive.InstanceData.Add(cellData);
                                // Restored so the wall quads below use the raised position. Power
                                // cells are never Empty, so M42 was 0 before.
                                translation.M42 = 0.0f;
                            }
                            else
                            {
                                cellInstancePrimitive.InstanceData.Add(cellData);
                            }

                            // Empty cells are floor only and get no walls.
                            if (cell.State != WorldCell.CellState.Empty)
                            {
                                if (cell.DrawLeft == true)
                                {
                                    // Each wall is the same quad rotated before the scale and
                                    // move, so it turns about the quad's own origin and then lands
                                    // at the cell centre like the flat face.
                                    Matrix leftTranslation = Matrix.CreateRotationZ(MathHelper.PiOver2) * scale * translation;
                                    cellData.transform = leftTranslation;
                                    cellData.colour = colour;
                                    cellData.side = 1;
                                    if (IsCellAlpha(cell) == true)
                                    {
                                        alphaCellInstancePrimitive.InstanceData.Add(cellData);
                                    }
                                    else
                                    {
                                        cellInstancePrimitive.InstanceData.Add(cellData);
                                    } 
                                }

                                if (cell.DrawRight == true)
                                {
                                    Matrix rightTranslation = Matrix.CreateRotationY(MathHelper.Pi) * Matrix.CreateRotationZ(-MathHelper.PiOver2) * scale * translation;
                                    cellData.transform = rightTranslation;
                                    cellData.colour = colour;
                                    cellData.side = 3;
                                    if (IsCellAlpha(cell) == true)
                                    {
                                        alphaCellInstancePrimitive.InstanceData.Add(cellData);
                                    }
                                    else
                                    {
                                        cellInstancePrimitive.InstanceData.Add(cellData);
                                    }
                                }

                                if (cell.DrawTop == true)
                                {
                                    Matrix topTranslation = Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateRotationX(-MathHelper.PiOver2) * scale * translation;
                                    cellData.transform = topTranslation;
                                    cellData.colour = colour;
                                    cellData.side = 2;
                                    if (IsCellAlpha(cell) == true)
                                    {
                                        alphaCellInstancePrimitive.InstanceData.Add(cellData);
                                    }
                                    else
                                    {
                                        cellInstancePrimitive.InstanceData.Add(cellData);
                                    }
                                }

                                if (cell.DrawBottom == true)
                                {
                                    Matrix bottomTranslation = Matrix.CreateRotationY(-MathHelper.PiOver2) * Matrix.CreateRotationX(MathHelper.PiOver2) * scale * translation;
                                    cellData.transform = bottomTranslation;
                                    cellData.colour = colour;
                                    cellData.side = 4;
                                    if (IsCellAlpha(cell) == true)
                                    {
                                        alphaCellInstancePrimitive.InstanceData.Add(cellData);
                                    }
                                    else
                                    {
                                        cellInstancePrimitive.InstanceData.Add(cellData);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Both commands are submitted every frame, the opaque one first, even when a list is
            // empty.
            world.AddRenderCommand(cellRenderCommand);
            world.AddRenderCommand(alphaCellRenderCommand);
        }

        /// <summary>
        /// Debug overlay. While DebugDraw is on and P is held, it prints each drawn cell's raw loop
        /// indices at its projected centre, so cells past the grid edge show negative or too-large
        /// numbers.
        /// </summary>
        public void Draw2D()
        {
            if (world.DebugDraw == true)
            {
                if (InputManager.IsKeyHeld(Keys.P) == true)
                {
                    int firstXIndex = (int)(world.Camera.CameraPosition.X / cellSize) - hCellsToDraw / 2;
                    int firstZIndex = (int)(world.Camera.CameraPosition.Z / cellSize) - vCellsToDraw / 2;

                    for (int x = firstXIndex; x < firstXIndex + hCellsToDraw; x++)
                    {
                        for (int z = firstZIndex; z < firstZIndex + vCellsToDraw; z++)
                        {
                            Vector3 translation = new Vector3(x * cellSize + cellSize / 2.0f, 0, z * cellSize + cellSize / 2.0f);
                            Vector2 screenPos = world.TransformToScreenCoords(translation);
                            
                            world.SpriteBatch.DrawString(world.DebugFont,
                                string.Format("{0} {1}", x, z),
                                screenPos,
                                Color.White);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints every cell recorded in changedCells into the map view and clears the set, so each
        /// change is painted once. Alpha is forced to 255 before the modifiers, so Power's
        /// translucent base colour appears opaque on the map. Hidden cells appear black, changed
        /// only by a highlight or a tint.
        /// </summary>
        public void DrawToMapView(MapView mapView)
        {
            if (changedCells.Count > 0)
            {
                // Draw only changed cells.
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        WorldCell cell = changedCells[i, j];

                        if (cell != null)
                        {
                            Color color = GetCellBaseColour(cell);
                            color.A = 255;
                            GetCellModifiedColour(cell, ref color);

                            mapView.DrawCell(cell.XIndex, cell.YIndex, color);
                        }
                    }
                }

                changedCells.Clear();
            }
        }

        /// <summary>
        /// Full colour used in Draw: the state's base colour followed by the modifiers.
        /// </summary>
        private Color GetCellColour(WorldCell cell)
        {
            Color color = GetCellBaseColour(cell.State, cell.Discovered);
            GetCellModifiedColour(cell, ref color);

            return color;
        }

        private Color GetCellBaseColour(WorldCell cell)
        {
            return GetCellBaseColour(cell.State, cell.Discovered);
        }

        /// <summary>
        /// Undiscovered cells are black while hiding is on. Multiplying a Color by a float scales
        /// alpha too, so Power's alpha falls to about 204 and Water's to about 127. That lowered
        /// alpha is what makes Power faces translucent in the blended pass.
        /// </summary>
        private Color GetCellBaseColour(WorldCell.CellState state, bool discovered)
        {
            Color color = Color.White;
            if (hideUndiscoveredCells == false || discovered == true)
            {
                switch (state)
                {
                    case WorldCell.CellState.Earth:
                        color = Color.Brown;
                        break;
                    case WorldCell.CellState.Power:
                        color = Color.Purple;
                        color *= 0.8f;
                        break;
                    case WorldCell.CellState.Rock:
                        color = Color.Gray;
                        break;
                    case WorldCell.CellState.Water:
                        color = Color.Blue;
                        color *= 0.5f;
                        break;
                    case WorldCell.CellState.Empty:
                        color = Color.Brown;
                        // Byte arithmetic on Brown, which is 165, 42, 42, gives 195, 72, 72 for
                        // Empty, a lighter floor brown. No channel passes 255.
                        color.R += 30;
                        color.G += 30;
                        color.B += 30;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                color = Color.Black;
            }
            return color;
        }

        /// <summary>
        /// Applies the overlays in a fixed order, each blending from the previous result. First
        /// gold at 10% for a cell with an open side and black at 10% for a wet one, both only when
        /// the cell may be shown. Then white at 30% for a highlight, and last TintColour weighted
        /// by TintAmount. The black step leaves 90% of each channel, so 200 becomes 180.
        /// </summary>
        private void GetCellModifiedColour(WorldCell cell, ref Color color)
        {
            if (cell.Discovered == true || hideUndiscoveredCells == false)
            {
                if (cell.HasOpenSide() == true)
                {
                    color = Color.Lerp(color, Color.Gold, 0.1f);
                }

                if (cell.IsWet == true)
                {
                    color = Color.Lerp(color, Color.Black, 0.1f);
                }
            }

            if (cell.Highlighted == true)
            {
                color = Color.Lerp(color, Color.White, 0.3f);
            }

            // TintAmount is the Lerp weight, so 1 gives TintColour outright, and zero or less
            // skips the tint.
            if (cell.TintAmount > 0.0f)
            {
                color = Color.Lerp(color, TintColour, cell.TintAmount);
            }
        }

        /// <summary>
        /// Creates every cell, clears its open flags and marks it changed, so the first
        /// DrawToMapView paints the whole map. It then builds the shared quad, the two instanced
        /// primitives and their render commands, and writes the grid constants and the noise table
        /// into the PointLight effect.
        /// </summary>
        private void SetUpCells(int width, int height)
        {
            // Offsets so repeats are not noticed.
            basePerlin = STMaths.RandomFloat() * 256;
            basePerlin %= cellRenderCommandsSize;
            basePerlin = 0;

            cells = new GridList<WorldCell>(width, height);

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    WorldCell cell = new WorldCell(world, this, i, j);

                    cells.Add(cell, i, j);
                }
            }
            
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    WorldCell cell = cells[i, j];

                    // Open flags start false. SetCellState and UpdateCellStatus later recompute
                    // them from the neighbours' states.
                    cell.LeftOpen = false;
                    cell.BottomOpen = false;
                    cell.TopOpen = false;
                    cell.RightOpen = false;

                    SetCellChanged(i, j);
                }
            }

            // One unit quad shared by both instanced primitives. Dispose disposes it.
            basePrimitiveQuad = PrimitiveFactory.CreateQuad(world.GraphicsDevice, 1);

            // Room for one instance per grid cell.
            cellInstancePrimitive = new InstancedPrimitive<CellInstanceData>(basePrimitiveQuad, width * height);
            cellInstancePrimitive.DataVertexDeclaration = cellTransformVertexDeclaration;
            alphaCellInstancePrimitive = new InstancedPrimitive<CellInstanceData>(basePrimitiveQuad, width * height);
            alphaCellInstancePrimitive.DataVertexDeclaration = cellTransformVertexDeclaration;

            cellRenderCommand = new Crawlers.Graphics.RenderCommand();
            cellRenderCommand.Material = new Material();
            cellRenderCommand.World = Matrix.Identity;
            cellRenderCommand.Primitives.Add(cellInstancePrimitive);
            cellRenderCommand.EffectName = "PointLight";
            cellRenderCommand.Technique = "PointLightWorldGridInstancing";
            cellRenderCommand.SetDrawAllPrimitives(true);
            cellRenderCommand.OffsetWorld = false;

            alphaCellRenderCommand = new Crawlers.Graphics.RenderCommand();
            alphaCellRenderCommand.Material = new Material();
            alphaCellRenderCommand.Material.DepthStencilState = DepthStencilState.None;
            alphaCellRenderCommand.Material.BlendState = BlendState.NonPremultiplied;
            alphaCellRenderCommand.World = Matrix.Identity;
            alphaCellRenderCommand.Primitives.Add(alphaCellInstancePrimitive);
            alphaCellRenderCommand.EffectName = "PointLight";
            alphaCellRenderCommand.Technique = "PointLightWorldGridInstancing";
            alphaCellRenderCommand.SetDrawAllPrimitives(true);
            alphaCellRenderCommand.OffsetWorld = false;
            alphaCellRenderCommand.Colour = Color.Transparent.ToVector4();

            // The cell size and grid size are written to this effect only here, so a later
            // CellSize change does not reach the shader.
            Effect effect = world.Effects["PointLight"];

            // Generate perlin noise for vertex offsets.

            basePerlin = STMaths.RandomFloat() * 256;
            // Offsets so repeats are not noticed.
            basePerlin %= cellRenderCommandsSize;
            basePerlin = 0;

            // Step of one between samples, so the 10 by 10 table holds noise at integer points 0
            // to 9 on each axis.
            float increment = 1 / 1.0f;
            float xOffset = basePerlin;
            float yOffset = basePerlin;

            effect.Parameters["worldCellSize"].SetValue(cellSize);
            effect.Parameters["worldGridWidth"].SetValue(Width);
            effect.Parameters["worldGridHeight"].SetValue(Height);

            EffectParameter vertexOffsets = effect.Parameters["vertexOffsets"];

            for (int i = 0; i < 10; i++)
            {
                xOffset = i * increment + basePerlin;

                for (int j = 0; j < 10; j++)
                {
                    yOffset = j * increment + basePerlin;

                    float noise = Get2DNoise(xOffset, yOffset);

                    // Element index i + j * 10, so sample (3, 2) goes to element 23.
                    vertexOffsets.Elements[i + j * 10].SetValue(noise);
                }
            }
        }

        /// <summary>
        /// The path for state changes that keeps the neighbourhood consistent. It reports Power
        /// lost to Water, stores the state, marks the cell changed, refreshes its four neighbours'
        /// open flags, queues the cell for flooding if needed and recomputes wetness for the cell
        /// and its neighbours. RemoveWater sets State directly and repeats part of this bookkeeping
        /// itself.
        /// </summary>
        public void SetCellState(int x, int y, WorldCell.CellState newState)
        {
            // Add power to digger.
            WorldCell cell = GetCell(x, y);
            // Checked before the state is overwritten, since afterwards the old Power state is
            // gone.
            if (cell.State == WorldCell.CellState.Power && newState == WorldCell.CellState.Water)
            {
                gameState.PowerConsumedByWater(x, y);
            }

            GetCell(x, y).State = newState;

            SetCellChanged(x, y);
            // A cell's own open flags depend on its neighbours, not on itself, so only the
            // neighbours need refreshing.
            UpdateNeighbourOpenStatus(x, y);

            CheckForRequiredCellUpdate(x, y, newState);

            UpdateCellWetStatus(x, y);
        }

        /// <summary>
        /// Recomputes open flags, the flood queue and wetness across the whole grid, for states
        /// that were set without SetCellState. Each cell also refreshes its neighbours, so every
        /// cell is touched several times per pass.
        /// </summary>
        public void UpdateCellStatus()
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    UpdateNeighbourOpenStatus(i, j);
                    CheckForRequiredCellUpdate(i, j, GetCell(i, j).State);
                    UpdateCellWetStatus(i, j);
                }
            }
        }

        /// <summary>
        /// Queues a cell in updateCells when flooding has work to do there: a Water cell with an
        /// open orthogonal neighbour, or an open cell with Water beside it or on itself. Indices
        /// are wrapped first because updateCells is indexed directly, not through GetCell. Nothing
        /// is queued while the flood frequency is negative.
        /// </summary>
        private void CheckForRequiredCellUpdate(int x, int y, WorldCell.CellState state)
        {
            if (waterFloodFrequency >= 0.0f)
            {
                if (state == WorldCell.CellState.Water)
                {
                    WrapIndices(ref x, ref y);

                    if (HasOpenNeighbour(x, y) == true)
                    {
                        updateCells[x, y] = GetCell(x, y);
                    }
                }
                else if (IsOpenState(state) == true)
                {
                    WrapIndices(ref x, ref y);

                    if (HasNeighbourWithState(x, y, WorldCell.CellState.Water, true) == true)
                    {
                        updateCells[x, y] = GetCell(x, y);
                    }
                }
            }
        }

        public WorldCell.CellState GetCellState(int x, int y)
        {
            return GetCell(x, y).State;
        }

        public WorldCell.CellState GetCellState(Vector3 position)
        {
            // Truncating division, so X values from -39 to 39 with cell size 40 all give column 0.
            // X = -50 gives -1, which GetCell wraps to the last column.
            int xIndex = (int)(position.X / cellSize);
            int yIndex = (int)(position.Z / cellSize);

            return GetCellState(xIndex, yIndex);
        }

        public void SetCellState(Vector3 position, WorldCell.CellState newState)
        {
            int xIndex = (int)(position.X / cellSize);
            int yIndex = (int)(position.Z / cellSize);

            SetCellState(xIndex, yIndex, newState);
        }

        public bool CellHasState(int x, int y, WorldCell.CellState state)
        {
            return GetCell(x, y).State == state;
        }

        public void FillCells(Vector3 position, WorldCell.CellState state)
        {
            int xIndex = (int)(position.X / cellSize);
            int yIndex = (int)(position.Z / cellSize);

            FillCells(xIndex, yIndex, state);
        }

        /// <summary>
        /// Fills cells with a new state.
        /// Allows filling enclosed water/power with a new cell state.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="state"></param>
        public void FillCells(int x, int y, WorldCell.CellState state)
        {
            List<WorldCell> connectedCells = new List<WorldCell>();

            WorldCell currentcell = GetCell(x, y);

            // The search below relies on IsCellPassable, so the passable list is swapped for one
            // holding only the start cell's state, and adjacent water is allowed. The region found
            // is every cell in that state reachable by orthogonal steps, across grid edges. Both
            // settings are restored after the fill.
            bool previousWetNeighbourPassable = WetNeighbourPassable;
            List<WorldCell.CellState> prevPassableStates = passableStates;
            passableStates = new List<WorldCell.CellState>();
            passableStates.Add(currentcell.State);
            WetNeighbourPassable = true;

            // The region is collected before any state changes, so changing cells below cannot
            // alter which cells are filled. It always includes the start cell, since the start
            // cell's state is in the list.
            GetConnectedCells(x, y, ref connectedCells);

            // Fill new state.
            foreach (WorldCell connectedCell in connectedCells)
            {
                // Each change goes through SetCellState, so wetness and flood queues along the
                // region's border are refreshed as well.
                SetCellState(connectedCell.XIndex, connectedCell.YIndex, state);
            }

            passableStates = prevPassableStates;
            WetNeighbourPassable = previousWetNeighbourPassable;
        }

        /// <summary>
        /// Appends to connectedCells every cell reachable from (x, y) by orthogonal steps over
        /// cells that pass IsCellPassable, the start included. The caller's list is not cleared
        /// first, and if the start cell is impassable nothing is added.
        /// </summary>
        public void GetConnectedCells(int x, int y, ref List<WorldCell> connectedCells)
        {
            WorldCell currentCell = GetCell(x, y);

            Queue<WorldCell> openList = new Queue<WorldCell>();
            List<WorldCell> deadList = new List<WorldCell>(); // -- unused.

            ExpandPassableCells(currentCell, ref openList, ref connectedCells, ref deadList);
        }

        /// <summary>
        /// Creates the per-search lookup tables, one flag per cell, and seeds the queue with the
        /// start cell.
        /// </summary>
        private void ExpandPassableCells(WorldCell startCell, ref Queue<WorldCell> openList, ref List<WorldCell> closedList, ref List<WorldCell> deadList)
        {
            STIndexedTable<bool> openListCheck = new STIndexedTable<bool>(Width, Height);
            STIndexedTable<bool> closedListCheck = new STIndexedTable<bool>(Width, Height);

            openList.Enqueue(startCell);
            openListCheck[startCell.XIndex, startCell.YIndex] = true;

            ExpandPassableCells(ref openList, ref closedList, ref deadList, ref openListCheck, ref closedListCheck);
        }

        /// <summary>
        /// Breadth-first search. The two tables record which cells are waiting and which have been
        /// accepted, so each check is a direct lookup instead of a list search, and no cell is
        /// queued while it is waiting or once it is accepted. Passable cells go to closedList and
        /// enqueue their four neighbours. Impassable cells go to deadList and spread no further.
        /// </summary>
        private void ExpandPassableCells(ref Queue<WorldCell> openList,
                                         ref List<WorldCell> closedList,
                                         ref List<WorldCell> deadList,
                                         ref STIndexedTable<bool> openListCheck,
                                         ref STIndexedTable<bool> closedListCheck)
        {
            while (openList.Count > 0)
            {
                WorldCell currentCell = openList.Dequeue();
                // Cleared on dequeue. Only the passable branch below marks a cell closed.
                openListCheck[currentCell.XIndex, currentCell.YIndex] = false;

                if (IsCellPassable(currentCell.XIndex, currentCell.YIndex) == true)
                {
                    closedList.Add(currentCell);
                    closedListCheck[currentCell.XIndex, currentCell.YIndex] = true;

                    // GetCell wraps, so edge cells connect to the opposite edge, and the table
                    // lookups below use the wrapped indices.
                    WorldCell leftCell = GetCell(currentCell.XIndex - 1, currentCell.YIndex);
                    WorldCell rightCell = GetCell(currentCell.XIndex + 1, currentCell.YIndex);
                    WorldCell upCell = GetCell(currentCell.XIndex, currentCell.YIndex - 1);
                    WorldCell downCell = GetCell(currentCell.XIndex, currentCell.YIndex + 1);

                    if (openListCheck[leftCell.XIndex, leftCell.YIndex] == false && closedListCheck[leftCell.XIndex, leftCell.YIndex] == false)
                    {
                        openList.Enqueue(leftCell);
                        openListCheck[leftCell.XIndex, leftCell.YIndex] = true;
                    }

                    if (openListCheck[rightCell.XIndex, rightCell.YIndex] == false && closedListCheck[rightCell.XIndex, rightCell.YIndex] == false)
                    {
                        openList.Enqueue(rightCell);
                        openListCheck[rightCell.XIndex, rightCell.YIndex] = true;
                    }

                    if (openListCheck[upCell.XIndex, upCell.YIndex] == false && closedListCheck[upCell.XIndex, upCell.YIndex] == false)
                    {
                        openList.Enqueue(upCell);
                        openListCheck[upCell.XIndex, upCell.YIndex] = true;
                    }

                    if (openListCheck[downCell.XIndex, downCell.YIndex] == false && closedListCheck[downCell.XIndex, downCell.YIndex] == false)
                    {
                        openList.Enqueue(downCell);
                        openListCheck[downCell.XIndex, downCell.YIndex] = true;
                    }
                }
                else
                {
                    deadList.Add(currentCell);
                }
            }
        }

        /// <summary>
        /// Top means y - 1 and bottom means y + 1. A side is open when the neighbour on that side
        /// is in an open state, whatever the cell's own state.
        /// </summary>
        private void UpdateCellOpenStatus(int x, int y)
        {
            WorldCell cell = GetCell(x, y);

            cell.LeftOpen = IsCellInOpenState(x - 1, y);
            cell.RightOpen = IsCellInOpenState(x + 1, y);
            cell.TopOpen = IsCellInOpenState(x, y - 1);
            cell.BottomOpen = IsCellInOpenState(x, y + 1);
        }

        /// <summary>
        /// True when any of the four orthogonal neighbours is in an open state. Indices wrap.
        /// </summary>
        private bool HasOpenNeighbour(int x, int y)
        {
            bool neighbourOpen = IsCellInOpenState(x - 1, y);
            neighbourOpen |= IsCellInOpenState(x + 1, y);
            neighbourOpen |= IsCellInOpenState(x, y - 1);
            neighbourOpen |= IsCellInOpenState(x, y + 1);

            return neighbourOpen;
        }

        private bool IsCellInOpenState(int x, int y)
        {
            return IsOpenState(GetCell(x, y).State);
        }

        private bool IsOpenState(WorldCell.CellState cellState)
        {
            return openStates.Contains(cellState);
        }

        /// <summary>
        /// A state change at (x, y) affects the side facing it on each of the four neighbours, so
        /// those four cells' flags are recomputed.
        /// </summary>
        private void UpdateNeighbourOpenStatus(int x, int y)
        {
            UpdateCellOpenStatus(x - 1, y);
            UpdateCellOpenStatus(x + 1, y);
            UpdateCellOpenStatus(x, y - 1);
            UpdateCellOpenStatus(x, y + 1);
        }

        /// <summary>
        /// A cell is wet when it or an orthogonal neighbour is Water, because HasNeighbourWithState
        /// includes the centre cell. A change at (x, y) can only affect that cell and its four
        /// neighbours, so just those five are updated, and each is marked changed.
        /// </summary>
        private void UpdateCellWetStatus(int x, int y)
        {
            // If the current cell is water, then all neighbours are wet.
            if (GetCell(x, y).State == WorldCell.CellState.Water)
            {
                SetCellWet(x, y, true);
                SetCellWet(x - 1, y, true);
                SetCellWet(x + 1, y, true);
                SetCellWet(x, y - 1, true);
                SetCellWet(x, y + 1, true);
            }
            else
            {
                // A neighbour that is Water itself stays wet here, because the centre counts in
                // HasNeighbourWithState.
                SetCellWet(x, y, HasNeighbourWithState(x, y, WorldCell.CellState.Water, true));
                SetCellWet(x - 1, y, HasNeighbourWithState(x - 1, y, WorldCell.CellState.Water, true));
                SetCellWet(x + 1, y, HasNeighbourWithState(x + 1, y, WorldCell.CellState.Water, true));
                SetCellWet(x, y - 1, HasNeighbourWithState(x, y - 1, WorldCell.CellState.Water, true));
                SetCellWet(x, y + 1, HasNeighbourWithState(x, y + 1, WorldCell.CellState.Water, true));
            }
        }

        private void SetCellWet(int x, int y, bool wet)
        {
            GetCell(x, y).IsWet = wet;

            SetCellChanged(x, y);
        }

        /// <summary>
        /// Scans the 3 by 3 block centred on (x, y), the centre included. With ignoreDiagonals, the
        /// test x == currentX || y == currentY keeps the centre and the four orthogonal cells, five
        /// in all; without it, all nine are checked. A cell in neighbourState therefore always
        /// reports a match. Indices wrap through the indexer.
        /// </summary>
        public bool HasNeighbourWithState(int x, int y, WorldCell.CellState neighbourState, bool ignoreDiagonals)
        {
            for (int currentX = x - 1; currentX <= x + 1; currentX++)
            {
                for (int currentY = y - 1; currentY <= y + 1; currentY++)
                {
                    if (ignoreDiagonals == false ||
                        x == currentX ||
                        y == currentY)
                    {
                        if (this[currentX, currentY].State == neighbourState)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Turns each open orthogonal neighbour of a Water cell into Water. Each goes through
        /// SetCellState, which queues it for the next tick if it can spread further.
        /// </summary>
        private void FloodOpenNeighbours(int x, int y)
        {
            // Left.
            if (IsOpenState(GetCell(x - 1, y).State) == true)
            {
                SetCellState(x - 1, y, WorldCell.CellState.Water);
            }

            // Right.
            if (IsOpenState(GetCell(x + 1, y).State) == true)
            {
                SetCellState(x + 1, y, WorldCell.CellState.Water);
            }

            // Up.
            if (IsOpenState(GetCell(x, y - 1).State) == true)
            {
                SetCellState(x, y - 1, WorldCell.CellState.Water);
            }

            // Down.
            if (IsOpenState(GetCell(x, y + 1).State) == true)
            {
                SetCellState(x, y + 1, WorldCell.CellState.Water);
            }
        }

        public void RemoveWater(Vector3 position)
        {
            int xIndex = (int)(position.X / cellSize);
            int yIndex = (int)(position.Z / cellSize);

            RemoveWater(xIndex, yIndex);
        }

        /// <summary>
        /// Recursively removes all connected water.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void RemoveWater(int x, int y)
        {
            List<WorldCell> cleanedCells = new List<WorldCell>();

            RemoveWater(x, y, ref cleanedCells);
        }

        /// <summary>
        /// Depth-first removal of connected Water. Each cell is emptied by setting State directly,
        /// so no power callback is made and the cell is not queued again. The method then does the
        /// neighbour, change and wetness bookkeeping itself. The queue entries of the cell and of
        /// all four neighbours are cleared, even open neighbours waiting to become Water, so the
        /// next tick does not reflood the cleared area.
        /// </summary>
        private void RemoveWater(int x, int y, ref List<WorldCell> cleanedCells)
        {
            // Indices past an edge wrap round, as GetCell does, before they index the flood queue.
            WrapIndices(ref x, ref y);

            // Get cell.
            WorldCell cell = GetCell(x, y);

            // Stops at cells already cleared and at any cell that is not Water, so the surrounding
            // non-water cells bound the region.
            if (cleanedCells.Contains(cell) == true)
            {
                // Cell has already been cleaned, return.
                return;
            }
            else if (cell.State != WorldCell.CellState.Water)
            {
                // Cell isn't water.
                return;
            }

            // Clean off cell, and drop it from the flood queue.
            cell.State = WorldCell.CellState.Empty;
            updateCells[x, y] = null;
            SetCellChanged(x, y);
            UpdateNeighbourOpenStatus(x, y);
            UpdateCellWetStatus(x, y);

            cleanedCells.Add(cell);

            // Clean off neighbours.
            // Left.
            int wrappedX = WrapXIndex(x - 1);
            updateCells[wrappedX, y] = null;
            RemoveWater(wrappedX, y, ref cleanedCells);

            // Right.
            wrappedX = WrapXIndex(x + 1);
            updateCells[wrappedX, y] = null;
            RemoveWater(wrappedX, y, ref cleanedCells);

            // Up.
            int wrappedY = WrapYIndex(y - 1);
            updateCells[x, wrappedY] = null;
            RemoveWater(x, wrappedY, ref cleanedCells);

            // Down.
            wrappedY = WrapYIndex(y + 1);
            updateCells[x, wrappedY] = null;
            RemoveWater(x, wrappedY, ref cleanedCells);
        }

        #region Excavation.
        /// <summary>
        /// Digs the square of side 2 * border + 1 around (x, y), so border 1 covers 9 cells. Earth
        /// becomes Empty through SetCellState, and other states are left as they are. Every cell in
        /// the square, dug or not, loses its dungeon object, because GetDungeonObject empties the
        /// slot and the result is dropped here.
        /// </summary>
        public void ExcavateArea(int x, int y, int border)
        {
            for (int currentX = x - border; currentX <= x + border; currentX++)
            {
                for (int currentY = y - border; currentY <= y + border; currentY++)
                {
                    // Excavate if cell is diggable.
                    if (IsCellDiggable(currentX, currentY) == true)
                    {
                        SetCellState(currentX, currentY, WorldCell.CellState.Empty);
                    }

                    // Grab dungeon object if found whilst digging.
                    GetDungeonObject(currentX, currentY);
                }
            }
        }
        #endregion

        #region Passability.
        /// <summary>
        /// Uses the grid's current passableStates, which FillCells replaces while it runs.
        /// </summary>
        public bool IsCellPassable(int x, int y)
        {
            return IsCellPassable(x, y, passableStates);
        }

        /// <summary>
        /// The cell's state must be in the list. After that, adjacent water matters only when
        /// WetNeighbourPassable is false and Water is not itself in the list. With the default list
        /// of Empty and Power and WetNeighbourPassable false, an Empty cell beside Water is
        /// impassable, while one with no orthogonal Water is passable. A Water centre has already
        /// returned above, so the last test only concerns neighbours.
        /// </summary>
        public bool IsCellPassable(int x, int y, ICollection<WorldCell.CellState> passableStates)
        {
            WorldCell cell = GetCell(x, y);

            if (passableStates.Contains(cell.State) == false)
            {
                // Cell is explicitly not passable.
                return false;
            }
            
            // If we can pass through water then cell is passable.
            if (WetNeighbourPassable == true)
            {
                return true;
            }

            if (passableStates.Contains(WorldCell.CellState.Water) == true)
            {
                // We should catch being wet if we are passing through water.
                return true;
            }

            // We can't pass through water, so if we are wet then were not passable.
            return HasNeighbourWithState(x, y, WorldCell.CellState.Water, true) == false;
        }

        /// <summary>
        /// Rock is the only fixed state.
        /// </summary>
        public bool IsCellFixed(int x, int y)
        {
            return GetCell(x, y).State == WorldCell.CellState.Rock;   
        }

        public bool IsCellAlpha(int x, int y)
        {
            return IsCellAlpha(GetCell(x, y));
        }

        /// <summary>
        /// Only Power cells, and only while DrawAlpha is on, go to the blended pass.
        /// </summary>
        public bool IsCellAlpha(WorldCell cell)
        {
            return DrawAlpha == true && cell.State == WorldCell.CellState.Power;
        }
        #endregion

        #region DiggableCells.
        /// <summary>
        /// Earth is the only diggable state.
        /// </summary>
        public bool IsCellDiggable(int x, int y)
        {
            return GetCell(x, y).State == WorldCell.CellState.Earth;
        }

        public bool IsCellDiscovered(int x, int y)
        {
            return GetCell(x, y).Discovered;
        }

        /// <summary>
        /// Hidden means undiscovered while hiding is on. With hiding off, no cell is hidden.
        /// </summary>
        public bool IsCellHidden(int x, int y)
        {
            return !IsCellDiscovered(x, y) && hideUndiscoveredCells == true;
        }

        public bool IsCellCollectable(int x, int y)
        {
            return GetCell(x, y).State == WorldCell.CellState.Power;
        }

        /// <summary>
        /// Every cell is worth 1, whatever its index.
        /// </summary>
        public int GetCellCollectValue(int x, int y)
        {
            return 1;
        }

        /// <summary>
        /// Returns 0.5 for Earth and -1 for any other state.
        /// </summary>
        public float GetCellDigDifficulty(int x, int y)
        {
            WorldCell.CellState state = GetCell(x, y).State;

            // If it's an earth cell.
            if (state == WorldCell.CellState.Earth)
            {
                return 0.5f;
            }

            return -1;
        }

        /// <summary>
        /// Marks the cell changed so the map view repaints it with or without the highlight.
        /// </summary>
        public void SetCellHighlighted(int x, int y, bool highlighted)
        {
            WorldCell cell = GetCell(x, y);
            cell.Highlighted = highlighted;

            SetCellChanged(x, y);
        }

        public void SetCellHighlighted(Vector3 position, bool highlighted)
        {
            int xIndex = (int)(position.X / cellSize);
            int yIndex = (int)(position.Z / cellSize);

            SetCellHighlighted(xIndex, yIndex, highlighted);
        }
        #endregion // Diggable Cells.

        /// <summary>
        /// Writes only X and Z and leaves Y as the caller had it. Cell (2, 3) with cell size 40
        /// gives X 100 and Z 140. It always returns true and does not wrap, so out-of-range indices
        /// give positions outside the grid.
        /// </summary>
        public bool GetCellCentre(int x, int y, ref Vector3 centre)
        {
            centre.X = x * CellSize + CellSize / 2.0f;
            centre.Z = y * CellSize + CellSize / 2.0f;

            return true;
        }

        /// <summary>
        /// Starts from Vector3.Zero, so the returned Y is 0.
        /// </summary>
        public Vector3 GetCellCentre(int x, int y)
        {
            Vector3 centre = Vector3.Zero;
            GetCellCentre(x, y, ref centre);

            return centre;
        }

        /// <summary>
        /// Appends the four orthogonal neighbours without clearing the list.
        /// </summary>
        public void GetNeighbourCells(int x, int y, ref List<WorldCell> neighbourCells)
        {
            GetNeighbourCells(x, y, ref neighbourCells, true);
        }
        /// <summary>
        /// Adds left, right, up and down, then the four diagonals when asked. Indices wrap, so on a
        /// grid narrower than 3 cells the same cell can be added more than once.
        /// </summary>
        public void GetNeighbourCells(int x, int y, ref List<WorldCell> neighbourCells, bool ignoreDiagonals)
        {
            neighbourCells.Add(GetCell(x - 1, y));
            neighbourCells.Add(GetCell(x + 1, y));
            neighbourCells.Add(GetCell(x, y - 1));
            neighbourCells.Add(GetCell(x, y + 1));

            if (ignoreDiagonals == false)
            {
                neighbourCells.Add(GetCell(x - 1, y - 1));
                neighbourCells.Add(GetCell(x + 1, y - 1));
                neighbourCells.Add(GetCell(x - 1, y + 1));
                neighbourCells.Add(GetCell(x + 1, y + 1));
            }
        }

        /// <summary>
        /// True only if every cell in the square of side 2 * border + 1 around (x, y) passes
        /// IsCellPassable. It returns at the first failure, and border 0 checks just the one cell.
        /// </summary>
        public bool IsAreaPassable(int x, int y, int border)
        {
            for (int i = -border; i <= border; i++)
            {
                for (int j = -border; j <= border; j++)
                {
                    if (IsCellPassable(x - i, y - j) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if the x and y cell is within the area.
        /// </summary>
        /// <param name="areaX"></param>
        /// <param name="areaY"></param>
        /// <param name="border"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool IsInArea(int areaX, int areaY, int border, int x, int y)
        {
            // Compares the wrapped area cells with x and y as given, so (x, y) must already be in
            // range. With width 20, area (0, 0) with border 1 contains (19, 0) but never (-1, 0).
            for (int i = -border; i <= border; i++)
            {
                for (int j = -border; j <= border; j++)
                {
                    WorldCell cell = GetCell(areaX - i, areaY - j);
                    if (cell.XIndex == x && cell.YIndex == y)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the flag on the square around (x, y) and marks each cell changed so the map view
        /// repaints it. Indices wrap.
        /// </summary>
        public void SetAreaDiscoverd(int x, int y, int border, bool discovered)
        {
            for (int i = -border; i <= border; i++)
            {
                for (int j = -border; j <= border; j++)
                {
                    GetCell(x + i, y + j).Discovered = discovered;

                    SetCellChanged(x + i, y + j);
                }
            }
        }

        #region Cell Objects.
        public bool AddDungeonObject(Vector3 position, DungeonObject dungeonObject)
        {
            int x, y;
            GetIndexAtPosition(position, out x, out y);

            return AddDungeonObject(x, y, dungeonObject);
        }

        /// <summary>
        /// Returns false and leaves the existing object in place when the cell already holds one.
        /// </summary>
        public bool AddDungeonObject(int x, int y, DungeonObject dungeonObject)
        {
            if (GetCell(x, y).CellObject != null)
            {
                return false;
            }

            GetCell(x, y).CellObject = dungeonObject;

            SetCellChanged(x, y);

            return true;
        }

        public DungeonObject GetDungeonObject(Vector3 position)
        {
            int x, y;
            GetIndexAtPosition(position, out x, out y);

            return GetDungeonObject(x, y);
        }

        /// <summary>
        /// Takes the object: it returns whatever was there, possibly null, and empties the slot.
        /// The cell is not marked changed.
        /// </summary>
        public DungeonObject GetDungeonObject(int x, int y)
        {
            DungeonObject dungeonObject = PeekDungeonObject(x, y);

            GetCell(x, y).CellObject = null;

            return dungeonObject;
        }

        public DungeonObject PeekDungeonObject(Vector3 position)
        {
            int x, y;
            GetIndexAtPosition(position, out x, out y);

            return PeekDungeonObject(x, y);
        }

        /// <summary>
        /// Reads the object without removing it.
        /// </summary>
        public DungeonObject PeekDungeonObject(int x, int y)
        {
            DungeonObject dungeonObject = GetCell(x, y).CellObject;

            return dungeonObject;
        }

        public bool CellHasDungeonObject(Vector3 position)
        {
            int x, y;
            GetIndexAtPosition(position, out x, out y);

            return CellHasDungeonObject(x, y);
        }

        public bool CellHasDungeonObject(int x, int y)
        {
            return !(GetCell(x, y).CellObject == null);
        }
        #endregion

        #region Cell Update Tracking.
        /// <summary>
        /// Records the cell at its wrapped index, so (-1, 0) and (width - 1, 0) mark the same slot.
        /// Add fills an empty slot and Set replaces an existing entry, so a cell is recorded only
        /// once.
        /// </summary>
        public void SetCellChanged(int x, int y)
        {
            WorldCell cell = GetCell(x, y);

            if (changedCells[cell.XIndex, cell.YIndex] == null)
            {
                changedCells.Add(cell, cell.XIndex, cell.YIndex);
            }
            else
            {
                changedCells.Set(cell, cell.XIndex, cell.YIndex);
            }
        }

        /// <summary>
        /// Marks the square of side 2 * border + 1 around (x, y). Indices wrap through
        /// SetCellChanged.
        /// </summary>
        public void SetAreaChanged(int x, int y, int border)
        {
            for (int i = -border; i <= border; i++)
            {
                for (int j = -border; j <= border; j++)
                {
                    SetCellChanged(x + i, y + j);
                }
            }
        }

        /// <summary>
        /// Puts every cell in the change set. The HideUndiscoveredCells setter calls this so the
        /// whole map view is repainted.
        /// </summary>
        public void SetAllCellsAsChanged()
        {
            for (int i = 0; i < cells.Width; i++)
            {
                for (int j = 0; j < cells.Height; j++)
                {
                    changedCells.Set(GetCell(i, j), i, j);
                }
            }
        }
        #endregion

        #region Neighbour cell expansions.
        /// <summary>
        /// Orthogonal neighbours a digger can move into: cells passable now, or Earth that can be
        /// dug. Appends to expandedNodes without clearing it.
        /// </summary>
        public void GetDiggerableNeighbourCellAStarNodes(int x, int y, ref List<IPathNode> expandedNodes)
        {
            if ((IsCellPassable(x - 1, y) || IsCellDiggable(x - 1, y)))
            {
                expandedNodes.Add(GetCell(x - 1, y));
            }
            if ((IsCellPassable(x + 1, y) || IsCellDiggable(x + 1, y)))
            {
                expandedNodes.Add(GetCell(x + 1, y));
            }
            if ((IsCellPassable(x, y - 1) || IsCellDiggable(x, y - 1)))
            {
                expandedNodes.Add(GetCell(x, y - 1));
            }
            if ((IsCellPassable(x, y + 1) || IsCellDiggable(x, y + 1)))
            {
                expandedNodes.Add(GetCell(x, y + 1));
            }
        }

        /// <summary>
        /// Like GetPassableNeighbourCells, but with a caller-chosen list of passable states.
        /// WetNeighbourPassable still applies.
        /// </summary>
        public void GetPassableNeighbourCellAStarNodes(int x, int y, ICollection<IPathNode> expandedNodes, ICollection<WorldCell.CellState> passableStates)
        {
            if (IsCellPassable(x - 1, y, passableStates))
            {
                expandedNodes.Add(GetCell(x - 1, y));
            }
            if (IsCellPassable(x + 1, y, passableStates))
            {
                expandedNodes.Add(GetCell(x + 1, y));
            }
            if (IsCellPassable(x, y - 1, passableStates))
            {
                expandedNodes.Add(GetCell(x, y - 1));
            }
            if (IsCellPassable(x, y + 1, passableStates))
            {
                expandedNodes.Add(GetCell(x, y + 1));
            }
        }

        /// <summary>
        /// Orthogonal neighbours passable under the grid's current rules, appended to the list.
        /// </summary>
        public void GetPassableNeighbourCells(int x, int y, ref List<WorldCell> passableCells)
        {
            if (IsCellPassable(x - 1, y))
            {
                passableCells.Add(GetCell(x - 1, y));
            }
            if (IsCellPassable(x + 1, y))
            {
                passableCells.Add(GetCell(x + 1, y));
            }
            if (IsCellPassable(x, y - 1))
            {
                passableCells.Add(GetCell(x, y - 1));
            }
            if (IsCellPassable(x, y + 1))
            {
                passableCells.Add(GetCell(x, y + 1));
            }
        }

        /// <summary>
        /// Orthogonal Earth neighbours, appended to the list.
        /// </summary>
        public void GetDiggerableNeighbourCells(int x, int y, ref List<WorldCell> diggerableCells)
        {
            if (IsCellDiggable(x - 1, y))
            {
                diggerableCells.Add(GetCell(x - 1, y));
            }
            if (IsCellDiggable(x + 1, y))
            {
                diggerableCells.Add(GetCell(x + 1, y));
            }
            if (IsCellDiggable(x, y - 1))
            {
                diggerableCells.Add(GetCell(x, y - 1));
            }
            if (IsCellDiggable(x, y + 1))
            {
                diggerableCells.Add(GetCell(x, y + 1));
            }
        }
        #endregion

        /// <summary>
        /// Walks Bresenham's line from (x1, y1) to (x2, y2), both ends included. It fails at the
        /// first impassable cell, or at a diagonal step whose two side cells are both impassable.
        /// Indices are raw, so the line takes the direct path rather than the short way across a
        /// wrapped edge. From (0, 0) to (2, 1), err starts at 1, and the walk visits (0, 0) and (1,
        /// 0), then steps diagonally to (2, 1), checking (1, 1) and (2, 0).
        /// </summary>
        public bool HasPassableLineOfSight(int x1, int y1, int x2, int y2)
        {
            WorldCell lastCell = null;
            // The previous step's raw indices, compared with the raw x1, y1 so a step across the
            // grid's wrap is still seen as diagonal.
            int lastX = 0, lastY = 0;

            int dx = Math.Abs(x2 - x1);
            int dy = Math.Abs(y2 - y1);
            int sx, sy;
            if (x1 < x2)
            {
                sx = 1;
            }
            else
            {
                sx = -1;
            }
            if (y1 < y2)
            {
                sy = 1;
            }
            else
            {
                sy = -1;
            }

            // Error term of the integer line walk. One iteration can step both axes, which is how
            // diagonal moves arise.
            int err = dx - dy;

            while (true)
            {
                // Every cell on the line, the start included, must be passable.
                if (IsCellPassable(x1, y1) == true)
                {
                    WorldCell centreCell = this[x1, y1];

                    // Diagonal steps are blocked when both adjacent cells are impassable.

                    // (0, 0) -> (1, 0), (0, 1)
                    // (2, 2) -> (0, 2), (2, 0)
                    // (2, 0) -> (0, 0), (2, 2)
                    // (0, 2) -> (2, 2), (0, 0)

                    if (lastCell != null)
                    {
                        // A diagonal step has moved one cell along each axis since the last cell.
                        // The two cells checked are those on either side of the corner it cuts.
                        if (x1 == lastX - 1)
                        {
                            if (y1 == lastY - 1)
                            {
                                if (IsCellPassable(x1 + 1, y1) == false && IsCellPassable(x1, y1 + 1) == false)
                                {
                                    return false;
                                }
                            }
                            else if (y1 == lastY + 1)
                            {
                                if (IsCellPassable(x1 + 1, y1) == false && IsCellPassable(x1, y1 - 1) == false)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (x1 == lastX + 1)
                        {
                            if (y1 == lastY - 1)
                            {
                                if (IsCellPassable(x1 - 1, y1) == false && IsCellPassable(x1, y1 + 1) == false)
                                {
                                    return false;
                                }
                            }
                            else if (y1 == lastY + 1)
                            {
                                if (IsCellPassable(x1 - 1, y1) == false && IsCellPassable(x1, y1 - 1) == false)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    lastCell = centreCell;
                    lastX = x1;
                    lastY = y1;
                }
                else
                {
                    return false;
                }

                // Checked after the passability test, so the end cell must also be passable.
                if (x1 == x2 && y1 == y2)
                {
                    break;
                }

                // The doubled error decides the step: x advances when e2 > -dy, y when e2 < dx,
                // and both on a diagonal.
                int e2 = 2 * err;
                if (e2 > -dy)
                {
                    err = err - dy;

                    x1 = x1 + sx;
                }

                if (e2 < dx)
                {
                    err = err + dx;

                    y1 = y1 + sy;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a cell using the supplied X and Y indices.
        /// </summary>
        /// <param name="x">The X index of the cell to get.</param>
        /// <param name="y">The Y index of the cell to get.</param>
        /// <returns>The cell at the X Y index.</returns>
        public WorldCell GetCell(int x, int y)
        {
            // Wrapping first lets any integer through: with width 20, -1 gives 19 and 25 gives 5.
            WrapIndices(ref x, ref y);

            return cells[x, y];
        }

        /// <summary>
        /// Truncates and then wraps, so positions outside the world map onto the grid.
        /// </summary>
        public WorldCell GetCell(Vector3 position)
        {
            int x, y;
            GetCellIndices(position, out x, out y);
            WrapIndices(ref x, ref y);

            return cells[x, y];
        }

        public void GetCellIndices(Vector3 position, out int x, out int y)
        {
            x = (int)(position.X / CellSize);
            y = (int)(position.Z / CellSize);
        }

        /// <summary>
        /// Sorts every cell into the list for its state. The lists are appended to, not cleared,
        /// and cells in any other state are left out.
        /// </summary>
        public void GetCellsOfType(List<WorldCell> earthCells, List<WorldCell> rockCells, List<WorldCell> waterCells, List<WorldCell> powerCells, List<WorldCell> emptyCells)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    WorldCell cell = this[i, j];

                    switch (cell.State)
                    {
                        case WorldCell.CellState.Empty:
                            emptyCells.Add(cell);
                            break;
                        case WorldCell.CellState.Earth:
                            earthCells.Add(cell);
                            break;
                        case WorldCell.CellState.Power:
                            powerCells.Add(cell);
                            break;
                        case WorldCell.CellState.Rock:
                            rockCells.Add(cell);
                            break;
                        case WorldCell.CellState.Water:
                            waterCells.Add(cell);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the cells in the given state by scanning the whole grid on each call.
        /// </summary>
        public int GetCellsOfType(WorldCell.CellState requiredState)
        {
            int numberFound = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    WorldCell cell = this[i, j];

                    if (cell.State == requiredState)
                    {
                        numberFound++;
                    }
                }
            }

            return numberFound;
        }

        /// <summary>
        /// Moves x2 or y2 by one grid width or height when that brings it closer to (x1, y1),
        /// giving the shortest displacement on the wrapping grid. With width 20, x1 = 1 and x2 = 18
        /// differ by 17, more than 10, so x2 becomes -2, three steps to the left. A difference of
        /// exactly half the size is left unchanged.
        /// </summary>
        public void GetRelativeIndices(int x1, int y1, ref int x2, ref int y2)
        {
            // Width.
            if (x2 - x1 > Width / 2)
            {
                // Negative relative.
                x2 = x2 + (-Width);
            }
            else if (x2 - x1 < -(Width / 2))
            {
                // Positive relative.
                x2 = x2 + (Width);
            }

            // Height.
            if (y2 - y1 > Height / 2)
            {
                // Negative relative.
                y2 = y2 + (-Height);
                return;
            }
            else if (y2 - y1 < -(Height / 2))
            {
                // Positive relative.
                y2 = y2 + (Height);
            }
        }

        /// <summary>
        /// Wraps both indices into range, as GetCell does before indexing.
        /// </summary>
        public void WrapIndices(ref int x, ref int y)
        {
            x = WrapXIndex(x);
            y = WrapYIndex(y);
        }

        /// <summary>
        /// Negative values are raised by enough whole widths to become non-negative before the
        /// modulo. With width 20, -1 becomes -1 + 20 = 19, and -20 becomes -20 + 40 = 20, which the
        /// modulo turns into 0.
        /// </summary>
        public int WrapXIndex(int x)
        {
            if (x < 0)
            {
                x += (Math.Abs(x) / Width + 1) * Width;
            }

            return x % Width;
        }

        public int WrapYIndex(int y)
        {
            if (y < 0)
            {
                y += (Math.Abs(y) / Height + 1) * Height;
            }

            return y % Height;
        }

        /// <summary>
        /// Wraps X and Z into the world extent of Width * cellSize by Height * cellSize, leaving Y
        /// untouched. Only one extent is added to a negative value, and float % keeps the sign, so
        /// the result is in range for inputs from minus one extent upwards. With an 800-unit
        /// extent, -10 becomes 790.
        /// </summary>
        public void WrapPosition(ref Vector3 position)
        {
            float width = Width * cellSize;
            float height = Height * cellSize;

            float x = position.X;
            float z = position.Z;

            if (x < 0)
            {
                x += width;
            }
            x %= width;

            if (z < 0)
            {
                z += height;
            }
            z %= height;

            position.X = x;
            position.Z = z;
        }

        /// <summary>
        /// The same truncating division as GetCellIndices, with no wrapping. The callers pass the
        /// result on to methods that wrap through GetCell.
        /// </summary>
        public void GetIndexAtPosition(Vector3 position, out int x, out int y)
        {
            x = (int)(position.X / cellSize);
            y = (int)(position.Z / cellSize);
        }

        /// <summary>
        /// Read-only wrapped access, the same as GetCell.
        /// </summary>
        public WorldCell this[int xIndex, int yIndex]
        {
            get { return GetCell(xIndex, yIndex);}
        }

        #region Properties.
        /// <summary>
        /// Changes later index and position maths. The effect's worldCellSize keeps the value
        /// written in SetUpCells.
        /// </summary>
        public float CellSize
        {
            get { return cellSize; }
            set { cellSize = value; }
        }

        public int HorizontalCellsToDraw
        {
            get { return hCellsToDraw; }
            set { hCellsToDraw = value; }
        }

        public int VerticalCellsToDraw
        {
            get { return vCellsToDraw; }
            set { vCellsToDraw = value; }
        }

        /// <summary>
        /// Read by Update for the tick period and by CheckForRequiredCellUpdate, which stops
        /// queueing below zero.
        /// </summary>
        public float WaterFloodFrequency
        {
            get { return waterFloodFrequency; }
            set { waterFloodFrequency = value; }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Marks every cell changed only when the value actually changes, so the map view repaints
        /// the cells being hidden or revealed.
        /// </summary>
        public bool HideUndiscoveredCells
        {
            get { return hideUndiscoveredCells; }
            set
            {
                if (hideUndiscoveredCells != value)
                {
                    SetAllCellsAsChanged();
                }

                hideUndiscoveredCells = value;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so edits to it change IsCellPassable at once.
        /// </summary>
        public List<WorldCell.CellState> PassableStates
        {
            get { return passableStates; }
            set { passableStates = value; }
        }

        public List<WorldCell.CellState> OpenStates
        {
            get { return openStates; }
            set { openStates = value; }
        }
        #endregion
    }
}
