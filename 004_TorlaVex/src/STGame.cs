/*
 * Base game that derived games extend through UpdateWorld and DrawWorld. Initialize adds gamer
 * services and input components. LoadContent creates storage, the debug console with its commands,
 * render states, the sprite batch, a debug font and a generated white texture. Each Update handles
 * F1 for the console and updates the console. It then runs UpdateWorld unless the console pauses
 * the game or text input is active, updates text input, and samples FPS and memory about once a
 * second. Draw applies the stored render states, clears, draws the world and components, then
 * draws text input and the console in their own SpriteBatch passes on top. The console lives in a
 * static field, so every STGame shares whichever was created last.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TorlaVex.Misc;

namespace TorlaVex
{
    public class STGame : Game
    {
        /// <summary>
        /// Shared by every instance; assigned in LoadContent and returned by the Console property.
        /// </summary>
        public static STConsole console;


        protected GraphicsDeviceManager graphics;
        protected SpriteBatch spriteBatch;

        protected FileSystem.StorageManager storageManager;

        protected Input.InputManager inputManager;

        protected Misc.TextInput textInput;

        protected Color clearColour = Color.CornflowerBlue;

        protected Dictionary<string, SpriteFont> fonts;
        protected Dictionary<string, Texture2D> textures;

        /// <summary>
        /// Controls F1 toggling, FPS sampling and console drawing; the console is still updated
        /// each frame either way.
        /// </summary>
        protected bool consoleAvailable = true;

        /// <summary>
        /// Frame count per second, sampled in Update once at least 1000 ms have built up.
        /// </summary>
        private uint fps;
        private int totalFrameTime;
        private uint frameCount;
        private uint usedMemory;

        private Vector2 titleSafeLocation = Vector2.Zero;
        private Vector2 titleSafeSize = Vector2.Zero;

        

        public STGame()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            Components.Add(new GamerServicesComponent(this));

            fonts = new Dictionary<string, SpriteFont>();
            textures = new Dictionary<string, Texture2D>();

            inputManager = new Input.InputManager(this, 4);
            Components.Add(inputManager);

            // In XNA, Game.Initialize calls LoadContent. The dictionaries and the input manager
            // must therefore exist before this call.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Cached once here; later display changes do not refresh these values.
            titleSafeLocation.X = GraphicsDevice.Viewport.TitleSafeArea.X;
            titleSafeLocation.Y = GraphicsDevice.Viewport.TitleSafeArea.Y;

            titleSafeSize.X = GraphicsDevice.Viewport.TitleSafeArea.Width;
            titleSafeSize.Y = GraphicsDevice.Viewport.TitleSafeArea.Height;

            storageManager = new FileSystem.StorageManager(this);

            console = new STConsole(this, true);
            AddConsoleCommands();
            // A new console starts shown, so this toggle leaves it hidden until F1 is pressed.
            console.ToggleConsole();

            // Done before any Draw, which applies these states every frame.
            Initialise3DRenderStates();

            spriteBatch = new SpriteBatch(GraphicsDevice);

            SpriteFont debugFont = Content.Load<SpriteFont>("Fonts\\CourierNew");
            fonts.Add("CourierNew", debugFont);

            // One small white texture serves as the console background, the command line
            // background and the cursor; tints are applied at draw time.
            Texture2D whiteSquare = Graphics.TextureGenerator.CreateRectangleTexture(graphics.GraphicsDevice, 16, 16, 0, 0, 0, Color.White, Color.White);
            textures.Add("WhiteSquare", whiteSquare);

            console.Background = textures["WhiteSquare"];
            console.CommandLine.Background = textures["WhiteSquare"];
            console.CommandLine.Cursor = textures["WhiteSquare"];

            textInput = new TextInput(this);
        }

        protected override void UnloadContent()
        {
            // Only the generated texture is disposed here.
            textures["WhiteSquare"].Dispose();
        }

        protected override void Update(GameTime gameTime)
        {
            if (consoleAvailable)
            {
                if (Input.InputManager.WasKeyPressed(Keys.F1))
                {
                    console.ToggleConsole();
                }
            }

            // The console's own Update returns at once when the console is hidden.
            console.Update(gameTime);

            // The world is frozen while a pausing console is visible, and also while text input is
            // active.
            if (console.ConsolePause && console.IsConsoleVisible())
            {
                // Paused
            }
            else
            {
                if (!textInput.Active)
                {
                    UpdateWorld(gameTime);
                }
            }

            if (textInput.Active)
            {
                textInput.Update(gameTime);
            }

            if (consoleAvailable)
            {
                // Adds the whole-millisecond part of each step. With 16 ms steps, the 63rd frame
                // brings the total to 1008, so fps becomes 63 and 8 ms carry over.
                int elapsedMilliseconds = gameTime.ElapsedGameTime.Milliseconds;
                totalFrameTime += elapsedMilliseconds;
                ++frameCount;
                if (elapsedMilliseconds > 0 && totalFrameTime >= 1000)
                {
                    fps = frameCount;
                    frameCount = 0;
                    totalFrameTime -= 1000;

                    // Managed memory in kilobytes, read without forcing a collection.
                    usedMemory = (uint)GC.GetTotalMemory(false) / 1024;
                }
            }

            // Updates the registered components, including the input manager.
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // SpriteBatch changes the device's blend, depth and rasterizer states. Reapplying them
            // each frame keeps the last frame's overlay passes from affecting the 3D world.
            Set3DRenderStates();

            GraphicsDevice.Clear(clearColour);

            DrawWorld(gameTime);

            // Components draw after the world and before the overlays.
            base.Draw(gameTime);

            if (textInput.Active)
            {
                spriteBatch.Begin();
                textInput.Draw(spriteBatch);
                spriteBatch.End();
            }

            if (consoleAvailable)
            {
                // The console draws last so it sits on top, inside the Begin/End its Draw relies
                // on.
                spriteBatch.Begin();
                console.Draw();
                spriteBatch.End();
            }

            
        }

        protected virtual void UpdateWorld(GameTime gameTime)
        {
        }

        protected virtual void DrawWorld(GameTime gameTime)
        {
        }


        #region Console Commands
        private void AddConsoleCommands()
        {
            // The console lower-cases names, so "Exit" can be typed as "exit". The short aliases
            // share the same delegate.
            STConsole.Command command = new STConsole.Command(Exit);
            Console.AddConsoleCommand("Exit", command, "Exits the current game");

            command = new STConsole.Command(PrintDisplayResolution);
            Console.AddConsoleCommand("PrintDisplayResolution", command, "Lists all supported display resolutions");
            Console.AddConsoleCommand("DRes", command, "See \"PrintDisplayResolution\"");

            command = new STConsole.Command(PrintSupportedDisplaySettings);
            Console.AddConsoleCommand("PrintSupportedDisplaySettings", command, "Lists all supported display settings");
            Console.AddConsoleCommand("SDSets", command, "See \"PrintSupportedDisplaySettings\"");

            command = new STConsole.Command(ToggleFullScreen);
            Console.AddConsoleCommand("ToggleFullScreen", command, "Toggles whether game is in full screen mode");

            command = new STConsole.Command(FixedTimeStep);
            Console.AddConsoleCommand("FixedTimeStep", command, "Toggles whether game runs with a fixed time step");

            command = new STConsole.Command(VSync);
            Console.AddConsoleCommand("VSync", command, "Toggles whether game draws sync with vertical retrace");

            command = new STConsole.Command(DisplayMemory);
            Console.AddConsoleCommand("DisplayMemory", command, "Display total managed memory used");
            Console.AddConsoleCommand("dm", command, "See \"DisplayMemory\"");

            command = new STConsole.Command(GarbageCollect);
            Console.AddConsoleCommand("GarbageCollect", new STConsole.Command(GarbageCollect), "Forces garnage collection");

        }

        public void FixedTimeStep(string[] args)
        {
            bool value;
            // With an argument that parses, the setting is changed; either way the current value
            // is printed, so the bare command acts as a query.
            if (args.Length > 0 && STTypeParser.BoolTryParse(args[0], out value))
                IsFixedTimeStep = value;

            console.Add(string.Format("FixedTimeStep {0}", IsFixedTimeStep));
        }

        public void VSync(string[] args)
        {
            bool value;
            if (args.Length > 0 && STTypeParser.BoolTryParse(args[0], out value))
                graphics.SynchronizeWithVerticalRetrace = value;

            console.Add(string.Format("VSync {0}", graphics.SynchronizeWithVerticalRetrace));
        }

        public void PrintDisplayResolution(string[] args)
        {
            // Reports the viewport size, not the full display mode.
            console.Add(string.Format("Display Resolution: {0} x {1}", graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height));
        }

        public void PrintSupportedDisplaySettings(string[] args)
        {

            foreach (DisplayMode dMode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                Console.Add(string.Format("res: {0} x {1}, tsa: x:{2} y:{3} w:{4} h:{5}",
                    dMode.Width, dMode.Height, dMode.TitleSafeArea.X, dMode.TitleSafeArea.Y, dMode.TitleSafeArea.Width, dMode.TitleSafeArea.Height));
            }
        }

        public void ToggleFullScreen(string[] args)
        {
            graphics.ToggleFullScreen();
        }

        public void Exit(string[] args)
        {
            this.Exit();
        }

        public void DisplayMemory(string[] args)
        {
            uint memoryBytes = (uint)GC.GetTotalMemory(false);
            // Integer division rounds down: 3,000,000 bytes gives 2 MB.
            uint memoryMb = memoryBytes / 1048576;

          console.Add(string.Format("memory: {0}(mb), {1}", memoryMb, memoryBytes));
        }

        public void GarbageCollect(string[] args)
        {
            GC.Collect();
            console.Add("GC.Collect called");
        }
        #endregion

        #region Render States

        private RasterizerState rasterizerState;
        private DepthStencilState depthStencilState;
        private BlendState blendState;
        private SamplerState samplerStates0;

        /// <summary>
        /// Creates the state objects once for Set3DRenderStates to reapply; derived games may
        /// override this.
        /// </summary>
        public virtual void Initialise3DRenderStates()
        {
            rasterizerState = new RasterizerState();
            depthStencilState = new DepthStencilState();
            blendState = new BlendState();
            samplerStates0 = new SamplerState();

            // Back faces are culled, with counter-clockwise winding treated as the back.
            rasterizerState.CullMode = CullMode.CullCounterClockwiseFace;
            depthStencilState.DepthBufferEnable = true;

            // Standard alpha blending: result = source × sourceAlpha + destination × (1 −
            // sourceAlpha), for both colour and alpha.
            blendState.AlphaBlendFunction = BlendFunction.Add;
            blendState.AlphaSourceBlend = Blend.SourceAlpha;
            blendState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
            blendState.ColorSourceBlend = Blend.SourceAlpha;
            blendState.ColorDestinationBlend = Blend.InverseSourceAlpha;

            samplerStates0.AddressU = TextureAddressMode.Clamp;
            samplerStates0.AddressV = TextureAddressMode.Clamp;
            samplerStates0.Filter = TextureFilter.Linear;
            samplerStates0.MipMapLevelOfDetailBias = 0;
            // Clamped, linearly filtered sampling that allows only the most detailed mip level.
            samplerStates0.MaxMipLevel = 0;
        }

        /// <summary>
        /// A wireframe state with no culling. It is public for other code to apply; it is never set
        /// here.
        /// </summary>
        public  RasterizerState WireFrameState = new RasterizerState
        {
            CullMode = CullMode.None,
            FillMode = FillMode.WireFrame
        };

        public virtual void Set3DRenderStates()
        {
            GraphicsDevice.RasterizerState = rasterizerState;
            GraphicsDevice.DepthStencilState = depthStencilState;
            GraphicsDevice.BlendState = blendState;
            GraphicsDevice.SamplerStates[0] = samplerStates0;
        }

        #endregion

        #region Transform Coordinates

        public Vector2 TransformToScreenCoords(Vector3 worldPosition, Camera camera)
        {
            Vector4 clipSpaceCoords;
            // XNA uses row vectors, so the point is multiplied by View and then Projection to
            // reach clip space.
            clipSpaceCoords = Vector4.Transform(worldPosition,camera.View*camera.Projection);

            // The perspective divide gives normalised coordinates from −1 to 1. It is skipped when
            // W is 0, which leaves the raw clip values.
            if (clipSpaceCoords.W != 0)
            {
                clipSpaceCoords.X /= clipSpaceCoords.W;
                clipSpaceCoords.Y /= clipSpaceCoords.W;
                clipSpaceCoords.Z /= clipSpaceCoords.W;
            }

            // Maps −1..1 to pixels and flips Y because screen Y grows downward. With an 800x600
            // back buffer, (0.5, 0.5) maps to (600, 150).
            Vector2 screenCoords =
                    new Vector2(((clipSpaceCoords.X *
                    GraphicsDevice.PresentationParameters.BackBufferWidth) / 2.0f) +
                    (GraphicsDevice.PresentationParameters.BackBufferWidth / 2),
                    (-(clipSpaceCoords.Y *
                    GraphicsDevice.PresentationParameters.BackBufferHeight) / 2.0f) +
                    (GraphicsDevice.PresentationParameters.BackBufferHeight / 2));

            return screenCoords;
        }
        #endregion

        #region Display

        public void SetDisplaySettings(bool fullscreen, int width, int height)
        {
            // The display changes only if it is supported. The console is then fitted to the new
            // viewport.
            if (AreDisplaySettingsSupported(fullscreen, width, height))
            {
                graphics.PreferredBackBufferWidth = width;
                graphics.PreferredBackBufferHeight = height;
                graphics.IsFullScreen = fullscreen;
                graphics.ApplyChanges();
                console.UpdateConsoleSize();
            }
            else
            {
                console.Add("Display settings not supported");
            }
        }

        public bool AreDisplaySettingsSupported(bool fullscreen, int width, int height)
        {
            // A window may be any size up to the current desktop mode. Full screen needs an exact
            // match with a supported mode, so on a 1920x1080 desktop a 1280x720 window is
            // accepted.
            if (!fullscreen)
            {
                if (width <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width && height <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height)
                    return true;
            }
            else
            {
                foreach (DisplayMode dMode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
                {
                    if (dMode.Width == width && dMode.Height == height)
                        return true;
                }
            }

            return false;
        }

        #endregion

        #region Properties

        public virtual string GameTitle
        {
            get
            {
                return "STGame";

            }
        }

        public virtual string StorageContainerName
        {
            get
            {
                // By default the storage container is named after the game title.
                return GameTitle;
            }
        }

        public Color ClearColour
        {
            get
            {
                return clearColour;
            }
            set
            {
                clearColour = value;
            }
        }

        public SpriteBatch SpriteBatch
        {
            get
            {
                return spriteBatch;
            }
        }

        public Dictionary<string, Texture2D> Textures
        {
            get
            {
                return textures;
            }
        }

        public Dictionary<string, SpriteFont> Fonts
        {
            get
            {
                return fonts;
            }
        }

        public SpriteFont DebugFont
        {
            get
            {
                // Throws KeyNotFoundException until LoadContent has added the font.
                return fonts["CourierNew"];
            }
        }

        public STConsole Console
        {
            get
            {
                return console;
            }
        }

        public FileSystem.StorageManager StorageManager
        {
            get
            {
                return storageManager;
            }
        }

        public TextInput TextInput
        {
            get
            {
                return textInput;
            }
        }

        public uint FrameCount
        {
            get
            {
                // Frames since the last one-second sample, not since the game started; it resets
                // each time fps is taken.
                return frameCount;
            }
        }

        public Vector2 TitleSafeLocation
        {
            get
            {
                return titleSafeLocation;
            }
            protected set
            {
                titleSafeLocation = value;
            }
        }

        public Vector2 TitleSafeSize
        {
            get
            {
                return titleSafeSize;
            }
            protected set
            {
                titleSafeSize = value;
            }
        }

        #endregion
    }
}
