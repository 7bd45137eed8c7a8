using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Crawlers.World;
using Crawlers.Graphics;
using Crawlers.SetPieces;
using TorlaVex;
using TorlaVex.GameState;
using TorlaVex.Graphics;
using TorlaVex.Particles;
using TorlaVex.Input;
using TorlaVex.Misc;
using TorlaVex.Misc.GameTextBox;
using Crawlers.Audio;
using System.Collections.Generic;
using System;

namespace Crawlers
{
    class GameWorld : STGame
    {
        public enum GameState
        {
            Splash,
            Game,
            MainMenu,
            LevelEditor
        }

		public const string TITLE = "A Light Start";
        public const float SCALE_FACTOR = 10f;

        private Dictionary<GameState, CrawlersGameStateObject> gameStateObjects = new Dictionary<GameState, CrawlersGameStateObject>();
        private bool ShowSaveWarning;

        private CrawlersGameStateManager gameStateManager;
        private GameState gameState, nextGameState;

        
        private Rectangle screenRect;
        private Vector2 screenCentre;

        private string loadingText1, loadingText2;
        private Vector2 loadingText1Size, loadingText2Size;
        private RenderTarget2D sceneRenderTarget;

        private Dictionary<string, Effect> effects;
        private CrawlersSoundSystem soundSystem;
        private Dictionary<string, STParticleSystem> particles;

        private Dictionary<string, SetPiece> setPieces, setPiecesToAdd;
        private List<string> setPiecesToRemove;

        private Primitive cube, quad, sphere;

        private bool bloom;
        private RenderTarget2D bloomRenderTarget1, bloomRenderTarget2;
        private BloomSettings bloomSettings;

        private SpriteSheet controlsSpriteSheet;

        private LoadingOrbiter loadingOrbiter1, loadingOrbiter2;

        // render commands, split into opaque and alpha blended
        private List<RenderCommand> renderCommands = new List<RenderCommand>();
        private List<RenderCommand> alphaBlendedRenderCommands = new List<RenderCommand>();

        // text boxes
        private List<GameTextBox> textBoxes = new List<GameTextBox>();
        private int activeTextBox = -1;
   
        public GameWorld()
            : base()
        {
            
        }

        protected override void Initialize()
        {
            base.Initialize();

            // we don't need a console
            consoleAvailable = false;

            // initla player index
            PlayerIndex = -1;

            // display settings
            ControlsManager.useController = true;
            SetDisplaySettings(false, 1280, 720);

            // clear colour
            ClearColour = Color.Black;

            // draw a screen spanning overlay screen
            DrawOverlay = true;
            OverlayColour = Color.Black;

            // console
            console.SetPauseGame(true);

            // loading text
            LoadingText1 = "";
            LoadingText2 = "";

            // create game states
            gameStateObjects.Add(GameState.Splash, new SplashGameStateObject(this));
            gameStateObjects.Add(GameState.MainMenu, new MainMenuGameStateObject(this));
            gameStateObjects.Add(GameState.Game, new GameGameStateObject(this));
            gameStateObjects.Add(GameState.LevelEditor, new LevelEditorGameStateObject(this));

            // create and initialise gamestate manager
            gameStateManager = new CrawlersGameStateManager(this);

            // set transition times
            FadeTransition f1 = gameStateManager.Transition1 as FadeTransition;
            FadeTransition f2 = gameStateManager.Transition2 as FadeTransition;
            f1.FadeTime = 0.5f;
            f2.FadeTime = 0.5f;

            // set active game state
            gameState = GameState.Splash;
            // Begins with no outgoing state. nextGameState is left at its default, the first enum
            // value, which is Splash.
            gameStateManager.ChangeState(null, gameStateObjects[gameState]);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // exit game state manager
            gameStateManager.Exit();

            // make sure we unload the active game state
            STContentManager cm = Content as STContentManager;
            // Unloads the state that is current when exiting. If a transition is in progress, that
            // may still be the old state.
            gameStateObjects[gameState].Unload(ref cm);

            // show upgrade if we're in trial mode
            if (STGuide.IsTrial)
            {
                STGuide.ShowGamePurchase(this, ControlsManager.playerIndex);
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // replace the default content manager with our custom content manager
            STContentManager cm = new STContentManager(Services);
            cm.PreserveAssets = true;
            cm.RootDirectory = Content.RootDirectory;
            Content = cm;

            // our stats tracker
            StatsTracker = new StatsTracker(this);

            // our fonts
            SpriteFont cookies = Content.Load<SpriteFont>("Fonts/Cookies");
            fonts.Add("Loading", cookies);
            fonts.Add("Splash", cookies);
            fonts.Add("Menu", cookies);
            fonts.Add("TextBox", cookies);
            fonts.Add("Cookies", cookies);

            // our loading orbiters
            loadingOrbiter1 = new LoadingOrbiter();
            loadingOrbiter2 = new LoadingOrbiter();

            // clear colour
            ClearColour = Color.Black;
        }

        protected override void UnloadContent()
        {
            // Assets are released here as one batch rather than by each state.
            STContentManager cm = Content as STContentManager;
            cm.Unload();
        }

        #region public gameworld methods
        /// <summary>
        /// called from first gamestate (SplashGameState), after any buffer assets have loaded
        /// content that is in used by more than one gamestate is loaded here
        /// </summary>
        public void LoadSharedContent()
        {
            soundSystem = new CrawlersSoundSystem(this);
            soundSystem.Load("Content\\Audio\\DungeonAudio.xgs",
                             "Content\\Audio\\Sound Bank.xsb",
                             "Content\\Audio\\Wave Bank.xwb");
            soundSystem.Enabled = false;

            // shared textures
            textures.Add("TextBox", Content.Load<Texture2D>("Textures/TextBoxBackground"));
            textures.Add("Controls", Content.Load<Texture2D>("Textures/ControlsTileSet"));

            // effects
            effects = new Dictionary<string,Effect>();
            effects.Add("PointLight", Content.Load<Effect>("Effects/PointLight"));
            effects.Add("BloomCombine", Content.Load<Effect>("Effects/BloomCombine"));

            effects.Add("BloomExtract", Content.Load<Effect>("Effects/BloomExtract"));
            effects.Add("GaussianBlur", Content.Load<Effect>("Effects/GaussianBlur"));

            effects.Add("Draw2D", Content.Load<Effect>("Effects/Draw2D"));

            // screen rectangle
            screenRect = new Rectangle(0, 0,
                                       GraphicsDevice.PresentationParameters.BackBufferWidth,
                                       GraphicsDevice.PresentationParameters.BackBufferHeight);
            // Integer division, so an odd back buffer size gives a centre rounded down by half a
            // pixel.
            screenCentre = new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth / 2,
                                       GraphicsDevice.PresentationParameters.BackBufferHeight / 2);
            

            // our level manager
            LevelManager = new LevelManager(this);


            // create and initialise particle systems
            particles = new Dictionary<string, STParticleSystem>();

            // initialise text input
            textInput.Width = screenRect.Width / 2;
            textInput.Height = screenRect.Height / 10;
            textInput.SetPosition((screenRect.Width - textInput.Width) / 2,
                                  (screenRect.Height - textInput.Height) / 2);

            // create our setpieces
            CreateSetPieces();


            // create our primitives
            cube = PrimitiveFactory.CreateCube(GraphicsDevice, 1f);
            sphere = PrimitiveFactory.CreateSphere(GraphicsDevice, 1f, 10);
            quad = PrimitiveFactory.CreateQuad(GraphicsDevice, 1f);

            // our light system
            LightSystem = new LightSystem(this);

            // our loading orbiters
            loadingOrbiter1.Position = screenCentre - new Vector2(0f, screenRect.Height / 3f);
            loadingOrbiter1.Pivot = screenCentre;
            loadingOrbiter1.Force = 0.1f;
            loadingOrbiter1.Velocity = new Vector2(4f, 0f);
            loadingOrbiter1.Active = true;

            loadingOrbiter2.Position = screenCentre + new Vector2(0f, screenRect.Height / 3f);
            loadingOrbiter2.Pivot = screenCentre;
            loadingOrbiter2.Force = loadingOrbiter1.Force;
            loadingOrbiter2.Velocity = -loadingOrbiter1.Velocity;
            loadingOrbiter2.Active = true;

            // our own console commands
            AddConsoleCommands();

            // create render targets
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // The scene target has its own depth buffer because the 3D scene is drawn into it. The
            // bloom targets are half size with no depth, since they only carry full-screen quads.
            sceneRenderTarget = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false,
                                GraphicsDevice.DisplayMode.Format, pp.DepthStencilFormat);
            bloomRenderTarget1 = new RenderTarget2D(GraphicsDevice,
                                                   screenRect.Width / 2, screenRect.Height / 2, false,
                                                   pp.BackBufferFormat, DepthFormat.None);
            bloomRenderTarget2 = new RenderTarget2D(GraphicsDevice,
                                                   screenRect.Width / 2, screenRect.Height / 2, false,
                                                   pp.BackBufferFormat, DepthFormat.None);
            bloomSettings = BloomSettings.PresetSettings[0];

            // create spritesheets
            controlsSpriteSheet = new SpriteSheet(this, textures["Controls"], new Vector2(64));

            // set title safe
            Rectangle r = GraphicsDevice.Viewport.TitleSafeArea;
            TitleSafeLocation = new Vector2(r.Location.X, r.Location.Y);
            TitleSafeSize = new Vector2(r.Width, r.Height);

            // log
            console.Add("Finished loading shared content");
        }

        protected override void UpdateWorld(GameTime gameTime)
        {
            float timeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // update stats
            StatsTracker.Update(timeStep);

            // game state manager
            if (gameStateManager.Active)
            {
                // loading orbiters are shown in during transitions
                loadingOrbiter1.Update(timeStep);
                loadingOrbiter2.Update(timeStep);

                gameStateManager.Update(gameTime, timeStep);

                // if the new state has kicked in, change active state
                if (gameState != nextGameState && gameStateManager.Phase == GameStateManager.ChangePhase.Transition2Out)
                {
                    gameState = nextGameState;
                }
            }
            else
            {
                // update sound system
                soundSystem.Update(timeStep);

                // update active game state
                gameStateObjects[gameState].Update(gameTime, timeStep);
            }
            

            // STGuide.IsVisible keeps the message from being requested again while a guide is
            // already on screen.
            if (ShowSaveWarning && !STGuide.IsVisible)
            {
                STGuide.ShowMessage(this, PlayerIndex >= 0 ? PlayerIndex : 0,
                                    "No storage device selected",
                                    "No storage device selected, saving is disabled",
                                    SaveWarningCallback);
            }
        }

        protected override void DrawWorld(GameTime gameTime)
        {
            float timeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // While a change is running, the scene is only rendered while the outgoing state fades
            // out (Transition1In) and the incoming one fades in (Transition2Out). In every other
            // phase the state is not drawn, so only the loading text or GUI and the overlay appear.
            if (gameStateManager.Active &&
                gameStateManager.Phase != GameStateManager.ChangePhase.Transition1In &&
                gameStateManager.Phase != GameStateManager.ChangePhase.Transition2Out)
            {
                // not one of those transitions, target the screen
                GraphicsDevice.SetRenderTarget(null);
            }
            else
            {
                // render the scene into the scene target
                GraphicsDevice.SetRenderTarget(sceneRenderTarget);

                GraphicsDevice.Clear(ClearColour);

                // clear it ready for this frames render commands
                ClearRenderCommands();

                // draw current game state
                gameStateObjects[gameState].Draw(gameTime, timeStep);

                // draw sorted render commands
                DrawAllRenderCommands();

                // post process
                if (bloom)
                {
                    DrawBloom();
                }

                // With bloom on, DrawBloom has already drawn the final image to the back buffer,
                // so the scene is only copied here when bloom is off.
                GraphicsDevice.SetRenderTarget(null);

                // draw scene
                if (!bloom)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(sceneRenderTarget, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
            }

            // loading
            if (gameStateManager.Active && gameStateManager.IsLoading())
            {
                SpriteFont loadingFont = fonts["Loading"];

                // draw loading text twice in different places
                spriteBatch.Begin();

                Vector2 pos1 = screenCentre - loadingText1Size / 2;
                Vector2 pos2 = screenCentre - loadingText2Size / 2;
                pos2.Y += 100;

                // draw
                spriteBatch.DrawString(loadingFont, loadingText1, pos1, Color.White);
                spriteBatch.DrawString(loadingFont, loadingText2, pos2, Color.White);

                // and draw the orbiters
                spriteBatch.DrawString(loadingFont, "+", loadingOrbiter1.Position, Color.White);
                spriteBatch.DrawString(loadingFont, "+", loadingOrbiter2.Position, Color.White);

                spriteBatch.End();
            }
            else
            {
                // draw GUI
                gameStateObjects[gameState].Draw2D(gameTime, timeStep);
            }

            if (DrawOverlay)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(textures["WhiteSquare"], screenRect, OverlayColour);
                spriteBatch.End();
            }
        }
        #endregion

        #region render methods
        public void ClearRenderCommands()
        {
            renderCommands.Clear();
            alphaBlendedRenderCommands.Clear();
        }
        /// <summary>
        /// Opaque commands are drawn first and blended ones last. Each list keeps the order its
        /// commands were added, with no depth sort.
        /// </summary>
        public void DrawAllRenderCommands()
        {
            // draw all render commands including not alpha blended and alpha blended
            foreach (RenderCommand command in renderCommands)
            {
                command.Draw(this);
            }

            foreach (RenderCommand command in alphaBlendedRenderCommands)
            {
                command.Draw(this);
            }
        }

        /// <summary>
        /// Downsamples bright parts of the scene into half-size targets, blurs them horizontally
        /// then vertically, and draws the combined result straight to the back buffer. It must run
        /// after the scene target has been filled.
        /// </summary>
        public void DrawBloom()
        {
            Effect bloomExtractEffect = Effects["BloomExtract"];
            Effect bloomCombineEffect = Effects["BloomCombine"];
            Effect blurEffect = Effects["GaussianBlur"];

            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(
                bloomSettings.BloomThreshold);

            DrawFullscreenQuad(sceneRenderTarget,
                               bloomRenderTarget1,
                               bloomExtractEffect);

            // Pass 1: draw the rectangle horizontally into renderTarget2, using renderTarget1 as the source.
            SetBlurEffectParameters(1.0f / bloomRenderTarget1.Width, 0);
            DrawFullscreenQuad(bloomRenderTarget1,
                               bloomRenderTarget2,
                               blurEffect);


            // Pass 2: draw renderTarget2 vertically back into renderTarget1, with scene as source.
            SetBlurEffectParameters(0, 1.0f / bloomRenderTarget1.Height);
            DrawFullscreenQuad(bloomRenderTarget2,
                               bloomRenderTarget1,
                               blurEffect);

            GraphicsDevice.SetRenderTarget(null);

            // Combine the original scene with the blurred image.
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;

            parameters["BloomIntensity"].SetValue(bloomSettings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(bloomSettings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(bloomSettings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(bloomSettings.BaseSaturation);

            // The combine effect reads the unblurred scene from sampler slot 1, whose clamp state
            // was set at the start of DrawBloom. The blurred image arrives through slot 0 from
            // SpriteBatch.
            GraphicsDevice.Textures[1] = sceneRenderTarget;

            Viewport viewport = GraphicsDevice.Viewport;

            DrawFullscreenQuad(bloomRenderTarget1,
                               viewport.Width, viewport.Height,
                               bloomCombineEffect);
        }

        /// <summary>
        /// Helper for drawing a texture into a render target, using
        /// the specified Bloom effect.
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget,
                                               Effect effect)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);

            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
        }


        /// <summary>
        /// Helper for drawing a texture into the current rendertarget, using
        /// the specified Bloom effect.
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, 
                                               int width, int height,
                                               Effect effect)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        private void SetBlurEffectParameters(float dx, float dy)
        {
            Effect effect = Effects["GaussianBlur"];

            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter = effect.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = effect.Parameters["SampleOffsets"];


            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];


            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);


            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }


            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }


            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        private float ComputeGaussian(float n)
        {
            float blurAmount = bloomSettings.BlurAmount;

            return (float)((1.0 / Math.Sqrt(2 * Math.PI * blurAmount)) *
                                    Math.Exp(-(n * n) / (2 * blurAmount * blurAmount)));
        }
        #endregion

        #region debug and console methods
        public void AddConsoleCommands()
        {
            console.AddConsoleCommand("DebugDraw", SetDebugDraw);
            console.AddConsoleCommand("AmbientLight", SetAmbientLighting);
            console.AddConsoleCommand("al", SetAmbientLighting);
            console.AddConsoleCommand("UseController", SetUseController);
            console.AddConsoleCommand("PrintStats", PrintStats);
            console.AddConsoleCommand("ThumbstickArc", SetThumbstickArc);
            console.AddConsoleCommand("NoDeathCost", SetNoDeathCost);
            console.AddConsoleCommand("SoundEnabled", SoundEnabled);
        }

        /// <summary>
        /// DebugDraw:0, toggles debug drawing, drawing bounding volumes for debugging
        /// </summary>
        private void SetDebugDraw(string[] args)
        {
            // This holds the current value, and is then overwritten by the parse result. A failed
            // parse also overwrites it.
            bool value = DebugDraw;

            if (args.Length > 0)
            {
                // set new value
                STTypeParser.BoolTryParse(args[0], out value);
                DebugDraw = value;
            }
            console.Add(string.Format("Debug draw: {0}", value));
        }

        private void SetAmbientLighting(string[] args)
        {
            // The three arguments are the red, green and blue parts, in that order.
            float r, g, b;
            if (args.Length > 2)
            {
                if (STTypeParser.FloatTryParse(args[0], out r) &&
                    STTypeParser.FloatTryParse(args[1], out g) &&
                    STTypeParser.FloatTryParse(args[2], out b))
                {
                    LightSystem.AmbientLightColour = new Vector4(r, g, b, 1f);
                }
            }
            console.Add(string.Format("AmbientLighting: r {0}, g {1}, b {2} ",
                                        LightSystem.AmbientLightColour.X,
                                        LightSystem.AmbientLightColour.Y,
                                        LightSystem.AmbientLightColour.Z));
        }

        private void SetUseController(string[] args)
        {
            if (args.Length > 0)
            {
                bool value;
                if(STTypeParser.BoolTryParse(args[0], out value))
                {
                    ControlsManager.useController = value;
                }
            }
            console.Add(string.Format("UseController: {0}",
                                        ControlsManager.useController));
        }

        private void PrintStats(string[] args)
        {
            StatsTracker.OutputStats();
        }

        private void SetThumbstickArc(string[] args)
        {
            if (args.Length > 0)
            {
                float value;
                if (STTypeParser.FloatTryParse(args[0], out value))
                {
                    // Typed in degrees, stored in radians, and printed back in degrees.
                    ControlsManager.thumbstickArc = MathHelper.ToRadians(value);
                }
            }
            console.Add(string.Format("ThumbstickArc: {0}",
                            MathHelper.ToDegrees(ControlsManager.thumbstickArc)));
        }

        private void SetNoDeathCost(string[] args)
        {
            // With no argument the setting toggles. With an argument, the parse result is used, so
            // a failed parse also changes the value.
            bool value = !Cheats.NoDeathCost;
            if (args.Length > 0)
            {
                // if we have a value, use it
                STTypeParser.BoolTryParse(args[0], out value);
            }
            Cheats.NoDeathCost = value;
                    
            console.Add(string.Format("NoDeathCost: {0}",
                            Cheats.NoDeathCost));
        }

        private void SoundEnabled(string[] args)
        {
            bool value = !soundSystem.Enabled;
            if (args.Length > 0)
            {
                // if we have a value, use it
                STTypeParser.BoolTryParse(args[0], out value);
            }
            soundSystem.Enabled = value;

            console.Add(string.Format("Sounds enabled: {0}",
                            soundSystem.Enabled));
        }

        #endregion

        #region helper methods/properties



        /// <summary>
        /// Moves x and z relative to x2 and z2 taking into account the world wrap around
        /// </summary>
        public void GetWorldRelativePosition(ref float x, ref float z, float x2, float z2)
        {
            if (x - x2 > WorldWidth / 2f)
            {
                x += -WorldWidth;
            }
            else if (x - x2 < -(WorldWidth / 2f))
            {
                x += WorldWidth;
            }
            if (z - z2 > WorldHeight / 2f)
            {
                z += -WorldHeight;
            } 
            else if (z - z2 < -(WorldHeight / 2f))
            {
                z += WorldHeight;
            }
        }

        public void GetWorldRelativePosition(ref Vector3 position, Vector3 position2)
        {
            float x = position.X;
            float z = position.Z;
            GetWorldRelativePosition(ref x, ref z, position2.X, position2.Z);
            position.X = x;
            position.Z = z;
        }

        /// <summary>
        /// Moves x and z relative to the camera taking into account the world wrap around
        /// </summary>
        public void GetCameraRelativePosition(ref float x, ref float z)
        {
            GetWorldRelativePosition(ref x, ref z, Camera.X, Camera.Z);
        }

        public void GetCameraRelativePosition(ref Vector3 position)
        {
            float x = position.X;
            float z = position.Z;
            GetCameraRelativePosition(ref x, ref z);
            position.X = x;
            position.Z = z;
        }

        public void GetCameraRelativePosition(ref Vector4 position)
        {
            float x = position.X;
            float z = position.Z;
            GetCameraRelativePosition(ref x, ref z);
            position.X = x;
            position.Z = z;
        }

        public void SetFollowTarget(DungeonEntity target)
        {
            Camera.FollowTarget(target);
        }
        public void SetChaseTarget(DungeonEntity target)
        {
            Camera.ChaseSpeed = 0.1f;
            Camera.ChaseTarget(target);
        }
        public void SetFastChaseTarget(DungeonEntity target)
        {
            Camera.ChaseSpeed = 0.2f;
            Camera.ChaseTarget(target);
        }
        public void StopFollowingTarget()
        {
            Camera.StopFollowingTarget();
        }

        /// <summary>
        /// Constructs our set pieces
        /// </summary>
        private void CreateSetPieces()
        {
            GameGameStateObject gameState = gameStateObjects[GameState.Game] as GameGameStateObject;

            // create set piece objects
            setPieces = new Dictionary<string, SetPiece>();
            setPiecesToAdd = new Dictionary<string, SetPiece>();
            setPiecesToRemove = new List<string>();


            // set pieces
            setPieces.Add("PlayerDeath", new PlayerDeathSetPiece(this, gameState));
            setPieces.Add("LevelStart", new LevelStartSetPiece(this, gameState));
            setPieces.Add("LevelComplete", new LevelCompleteSetPiece(this, gameState));
            setPieces.Add("LevelFailed", new LevelFailedSetPiece(this, gameState));

            // non-game set pieces
            setPieces.Add("FadeDown", new FadeDownSetPiece(this, Color.Black, 1.0f));
            setPieces.Add("FadeUp", new FadeUpSetPiece(this, Color.Black, 1.0f));
        }


        /// <summary>
        /// adds and removes set pieces from the set, this needs to be done outside
        /// the updating of the set pieces
        /// Should be called after physics ticks
        /// </summary>
        public void UpdateSetPieces(float timeStep)
        {
            // remove defunct set pieces
            foreach (string key in setPiecesToRemove)
            {
                setPieces.Remove(key);
            }
            setPiecesToRemove.Clear();

            // add new set pieces
            foreach (var element in setPiecesToAdd)
            {
                setPieces.Add(element.Key, element.Value);
            }
            setPiecesToAdd.Clear();

            // update set pieces
            foreach (var element in setPieces)
            {
                if (element.Value.Active)
                {
                    element.Value.Update(timeStep);
                }
            }
        }

        /// <summary>
        /// Startss a set piece
        /// </summary>
        /// <param name="key"></param>
        public void StartSetPiece(string key)
        {
            setPieces[key].Start();
        }
        /// <summary>
        /// Stops a set piece
        /// </summary>
        public void StopSetPiece(string key)
        {
            setPieces[key].Stop();
        }

        /// <summary>
        /// Checks if a set piece is active
        /// </summary>
        public bool IsSetPieceActive(string key)
        {
            return setPieces.ContainsKey(key) && setPieces[key].Active;
        }

        /// <summary>
        /// Allows an external class to add a set piece
        /// </summary>
        public void AddSetPiece(string name, SetPiece setPiece)
        {
            setPiecesToAdd.Add(name, setPiece);
        }

        /// <summary>
        /// Allows an external class to remove a set piece
        /// </summary>
        public void RemoveSetPiece(string name)
        {
            setPiecesToRemove.Add(name);
        }

        /// <summary>
        /// Only the first queued removal of the key is taken off. If the same key was queued twice,
        /// it is still removed.
        /// </summary>
        public void CancelSetPieceRemoval(string key)
        {
            if (setPiecesToRemove.Contains(key))
            {
                setPiecesToRemove.Remove(key);
            }
        }

        /// <summary>
        /// Stops all set pieces that are used in the game
        /// </summary>
        public void StopGameSetPieces()
        {
            setPieces["PlayerDeath"].Stop();
            setPieces["LevelStart"].Stop();
            setPieces["LevelComplete"].Stop();
            setPieces["LevelFailed"].Stop();
        }

        public bool DoesSetPieceExist(string key)
        {
            return setPieces.ContainsKey(key);
        }

        public void StartFadeUp(Color fadeColour, float fadeTime)
        {
            FadeUpSetPiece fadeUp = setPieces["FadeUp"] as FadeUpSetPiece;
            fadeUp.FadeColour = fadeColour;
            fadeUp.FadeTime = fadeTime;
            fadeUp.Start();
        }

        public void StartFadeDown(Color fadeColour, float fadeTime)
        {
            FadeDownSetPiece fadeDown = setPieces["FadeDown"] as FadeDownSetPiece;
            fadeDown.FadeColour = fadeColour;
            fadeDown.FadeTime = fadeTime;
            fadeDown.Start();
        }

        public void ChangeGameState(GameState newState)
        {
            // clear loading text
            LoadingText2 = "";

            // fade out of splash screen
            if (newState == GameState.Splash || gameState == GameState.Splash)
            {
                FadeTransition f1 = gameStateManager.Transition1 as FadeTransition;
                FadeTransition f2 = gameStateManager.Transition2 as FadeTransition;
                f1.FadeTime = 0.5f;
                f2.FadeTime = 0.5f;
            }
            else
            {
                FadeTransition f1 = gameStateManager.Transition1 as FadeTransition;
                FadeTransition f2 = gameStateManager.Transition2 as FadeTransition;
                f1.FadeTime = 0.5f;
                f2.FadeTime = 0.5f;
            }

            // The fade times above are set even when the call is then ignored. A request made
            // during a running transition is dropped, not queued.
            if (gameStateManager.Active)
            {
                // already transitioning
                return;
            }

            // set next game state
            nextGameState = newState;
            gameStateManager.ChangeState(gameStateObjects[gameState], gameStateObjects[newState]);
        }

        public bool IsChangingState()
        {
            return gameStateManager.Active;
        }

        public void ShowMainMenu()
        {
            ChangeGameState(GameState.MainMenu);
        }

        public void ShowLevelEditorNewLevel(string newLevelName)
        {
            LevelEditorGameStateObject levelEditor = gameStateObjects[GameState.LevelEditor] as LevelEditorGameStateObject;
            levelEditor.LevelName = newLevelName;
            levelEditor.LevelFilePath = "";
            ChangeGameState(GameState.LevelEditor);
        }

        public void ShowLevelEditor(string levelFilePath)
        {
            LevelEditorGameStateObject levelEditor = gameStateObjects[GameState.LevelEditor] as LevelEditorGameStateObject;
            levelEditor.LevelFilePath = levelFilePath;
            ChangeGameState(GameState.LevelEditor);
        }

        /// <summary>
        /// Clears progress and level settings, so the game state starts with no level file chosen.
        /// </summary>
        public void ShowGame()
        {
            // reset players progress
            PlayerProgress = null;

            GameGameStateObject gameData = gameStateObjects[GameState.Game] as GameGameStateObject;

            // clear game data settings
            gameData.LevelFilePath = null;
            gameData.StoryMode = false;
            gameData.LevelEditorLevel = false;
            gameData.ClearLevelData();

            ChangeGameState(GameState.Game);
        }

        public void ShowGame(string levelFilePath, bool storyLevel)
        {
            GameGameStateObject gameData = gameStateObjects[GameState.Game] as GameGameStateObject;
            gameData.LevelFilePath = levelFilePath;
            gameData.StoryMode = storyLevel;
            gameData.LevelEditorLevel = false;
            ChangeGameState(GameState.Game);
        }

        public void ShowGameLevelEditorPlay(string levelFilePath)
        {
            GameGameStateObject gameData = gameStateObjects[GameState.Game] as GameGameStateObject;
            gameData.LevelFilePath = levelFilePath;
            gameData.StoryMode = false;
            gameData.LevelEditorLevel = true;
            ChangeGameState(GameState.Game);
        }

        /// <summary>
        /// Restarts with the current level path and story flag. The level editor flag is reset to
        /// false.
        /// </summary>
        public void ShowGameRestart()
        {
            GameGameStateObject gameData = gameStateObjects[GameState.Game] as GameGameStateObject;
            ShowGame(gameData.LevelFilePath, gameData.StoryMode);
        }

        
        public void RequestStorageDevice()
        {
            if (!StorageManager.StorageDeviceReady &&
                !StorageManager.RequestingStorageDevice)
            {
                // we don't have a device, request one
                StorageManager.RequestStorageDevice(StorageDeviceCallback);
            }
        }
        /// <summary>
        /// Any storage outcome other than a device raises the flag that UpdateWorld turns into a
        /// message box. That message shows once per failed request, because the callback clears the
        /// flag.
        /// </summary>
        private void StorageDeviceCallback(IAsyncResult result)
        {
            if (StorageManager.HasStorageDevice)
            {
                // create any directories we need
                LevelManager.CreateRequiredDirectories();
                
            }
            else
            {
                ShowSaveWarning = true;
            }
        }

        private void SaveWarningCallback(IAsyncResult result)
        {
            ShowSaveWarning = false;
        }

        public void ShowTextInput(string title, string description, string defaultText, InputManager.KeyboardInputCallback callback)
        {
            InputManager.ShowKeyboard(ControlsManager.playerIndex, title, description, defaultText, callback);
        }
        public bool IsTextInputActive()
        {
            return InputManager.IsKeyboardShown();
        }
        public bool HasTextActiveReturned()
        {
            return InputManager.KeyboardInputFinished();
        }
        public string GetTextInput()
        {
            return InputManager.GetKeyboardInput();
        }

        /// <summary>
        /// When the last page is finished, the box is hidden and reset, and no box is left active.
        /// </summary>
        public void UpdateTextBoxes(GameTime gameTime)
        {
            // only 1 text box can be active at any time
            if (activeTextBox >= 0)
            {
                GameTextBox textBox = textBoxes[activeTextBox];
                textBox.Update(gameTime);

                if (textBox.FinishedLastPage())
                {
                    ResetTextBox(activeTextBox);
                    activeTextBox = -1;
                }
            }
        }
        public void DrawTextBox()
        {
            // only 1 text box can be active at any time
            if (activeTextBox >= 0)
            {
                textBoxes[activeTextBox].Draw();
            }
        }
        public void SetActiveTextBox(int index)
        {
            if (index >= 0 && index < textBoxes.Count)
            {
                activeTextBox = index;

                // reset and make text box visible
                GameTextBox textBox = textBoxes[activeTextBox];
                textBox.Reset();
                textBox.Visible = true;
            }
        }

        public void ResetTextBox(int index)
        {
            if (index >= 0 && index < textBoxes.Count)
            {
                GameTextBox textBox = textBoxes[index];
                textBox.Reset();
                textBox.Visible = false;
            }
        }

        public bool IsTextBoxActive(int index)
        {
            return activeTextBox == index;
        }

        /// <summary>
        /// The returned index is the handle used by SetActiveTextBox, ResetTextBox and
        /// IsTextBoxActive.
        /// </summary>
        public int AddTextBox(GameTextBox textBox)
        {
            textBoxes.Add(textBox);
            return textBoxes.Count - 1;
        }
        /// <summary>
        /// Indices returned by AddTextBox for later boxes shift down by one. activeTextBox follows
        /// its box, or becomes -1 when the active box is the one removed.
        /// </summary>
        public void RemoveTextBox(int index)
        {
            textBoxes.RemoveAt(index);
            if (activeTextBox == index)
                activeTextBox = -1;
            else if (activeTextBox > index)
                activeTextBox--;
        }
        public void RemoveAllTextBoxes()
        {
            activeTextBox = -1;
            textBoxes.Clear();
        }

        /// <summary>
        /// Splits text into runs of plain text and inline images. A token in angle brackets is
        /// either an integer, taken as a controls sprite sheet index, or a named token such as A,
        /// B, X, Y, LThumb or LTrigger. Names not listed, and NL, add nothing, so the marker is
        /// simply dropped. An unclosed "&lt;" makes the rest of the string plain text from the
        /// "&lt;" onward.
        /// </summary>
        public void CreateTextBoxPages(string text, ref PageBuilder pageBuilder)
        {
            // create text box pages, this allows for images to be inserted into the text e.g. <A> becomes an A button when using a controller
            int processedTo = 0;

            // where is the next page marker?
            int nextPageIndex = text.IndexOf("<");
            while (nextPageIndex >= 0)
            {
                // if the next page marker was not at the start, add any preceeding text to the last page
                if (nextPageIndex > processedTo)
                {
                    // Text between the last processed position and this "<" is added, so "Press
                    // <A> now" gives "Press ", an A image, then " now".
                    pageBuilder.AddText(text.Substring(processedTo, nextPageIndex - processedTo));
                }

                // find the end of the next page marker
                processedTo = text.IndexOf(">", nextPageIndex);

                // if we find a match, the next page should start from there
                if (processedTo >= 0)
                {
                    // equals token will either be the sprite index or the text that marks the end of the text box
                    string token = text.Substring(nextPageIndex + 1, processedTo - nextPageIndex - 1);

                    // is this a spritesheet entry?
                    int index;

                    if (STTypeParser.IntTryParse(token, out index))
                    {
                        // set sprite index
                        pageBuilder.AddSpriteSheet(controlsSpriteSheet, index);
                    }
                    else
                    {
                        // custom tokens
                        switch (token)
                        {
                            // new line marker, nothing to add
                            case "NL":
                                break;

                            case "A":
                                if (ControlsManager.useController)
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 7);
                                }
                                else
                                {
                                    // With the controller off, A is drawn as a 128x64 cut taken
                                    // from texture pixel (256,128) and shown at 128x64, twice the
                                    // width of a single 64x64 sprite cell.
                                    pageBuilder.AddTexture(
                                        textures["Controls"],
                                        new Rectangle(4 * 64, 2 * 64, 128, 64),
                                        new Vector2(2 * 64, 64),
                                        Color.White);
                                }
                                break;

                            case "B":
                                if (ControlsManager.useController)
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 9);
                                }
                                else
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 27);
                                }
                                break;

                            case "X":
                                if (ControlsManager.useController)
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 6);
                                }
                                else
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 25);
                                }
                                break;

                            case "Y":
                                if (ControlsManager.useController)
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 8);
                                }
                                else
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 27);
                                }
                                break;

                            case "LThumb":
                                if (ControlsManager.useController)
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 0);
                                }
                                else
                                {
                                    pageBuilder.AddSpriteSheet(controlsSpriteSheet, 17);
                                }
                                break;

                            case "LTrigger":
                                if (ControlsManager.useController)
                                {
                                    // The controller trigger icon is a 64x128 cut, two cells tall,
                                    // from pixel (448,128), shown at 64x128.
                                    pageBuilder.AddTexture(
                                        textures["Controls"],
                                        new Rectangle(7 * 64, 2 * 64, 64, 128),
                                        new Vector2(1 * 64, 2 * 64),
                                        Color.White);
                                }
                                else
                                {
                                    pageBuilder.AddTexture(
                                        textures["Controls"],
                                        new Rectangle(0 * 64, 3 * 64, 64, 64),
                                        new Vector2(64, 64),
                                        Color.White);
                                }
                                break;
                        }
                    }

                    // continue searching from the end of the page marker, this allows consecutive marker tokens
                    nextPageIndex = processedTo;
                }
                else
                {
                    // no closing marker, the rest is plain text
                    processedTo = nextPageIndex;
                    break;
                }

                // get next page 
                nextPageIndex = text.IndexOf("<", nextPageIndex);
                // processedTo points at the ">" here, so stepping one on makes the next text run
                // start after the marker. On the break path this line is skipped, so the unclosed
                // "<" stays in the text.
                processedTo++;
            }

            // if we haven't processed all the text, add it to the current page
            if (processedTo < text.Length)
            {
                pageBuilder.AddText(text.Substring(processedTo, text.Length - processedTo));
            }
        }


        /// <summary>
        /// Commands whose colour alpha is below 1 go to a separate list that DrawAllRenderCommands
        /// draws after every opaque command, so blended geometry is laid over what is already
        /// drawn.
        /// </summary>
        public void AddRenderCommand(RenderCommand command)
        {
            if (command.Colour.W < 1f)
            {
                alphaBlendedRenderCommands.Add(command);
            }
            else
            {
                renderCommands.Add(command);
            }
        }
        public RenderCommand GetNewCubeRenderCommand()
        {
            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(cube.Copy());
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }
        public RenderCommand GetNewQuadRenderCommand()
        {
            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(quad.Copy());
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }
        public RenderCommand GetNewSphereRenderCommand()
        {
            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(sphere.Copy());
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }


        public RenderCommand GetNewWorldCellRenderCommand()
        {
            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();

            // the primitives to render
            // water
            Primitive primitive;
            // Each face is a copy of the cube that draws two triangles from a different index
            // offset, six indices per face. The bottom face is left out.
            primitive = cube.Copy();
            primitive.IndexStart = 24;
            primitive.PrimitiveCount = 2;
            rc.Primitives.Add(primitive);
            // top
            primitive = cube.Copy();
            primitive.IndexStart = 18;
            primitive.PrimitiveCount = 2;
            rc.Primitives.Add(primitive);
            // left
            primitive = cube.Copy();
            primitive.IndexStart = 6;
            primitive.PrimitiveCount = 2;
            rc.Primitives.Add(primitive);
            // right
            primitive = cube.Copy();
            primitive.IndexStart = 12;
            primitive.PrimitiveCount = 2;
            rc.Primitives.Add(primitive);
            // front
            primitive = cube.Copy();
            primitive.IndexStart = 0;
            primitive.PrimitiveCount = 2;
            rc.Primitives.Add(primitive);
            

            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;

        }

        public RenderCommand GetNewSeekerRenderCommand()
        {
            Primitive primitive = GamePrimitiveGenerator.GenerateSeekerPrimitive(GraphicsDevice);

            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(primitive);
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }

        public RenderCommand GetNewPlayerRenderCommand()
        {
            Primitive primitive = GamePrimitiveGenerator.GeneratePlayerPrimitive(GraphicsDevice);

            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(primitive);
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }


        public RenderCommand GetNewQueenRenderCommand()
        {
            Primitive primitive = GamePrimitiveGenerator.GenerateQueenPrimitive(GraphicsDevice);

            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(primitive);
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }

        public RenderCommand GetNewQueenProngRenderCommand()
        {
            Primitive primitive = GamePrimitiveGenerator.GenerateQueenProngPrimitive(GraphicsDevice);

            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(primitive);
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }

        public RenderCommand GetNewPowerObjectRenderCommand()
        {
            Primitive primitive = GamePrimitiveGenerator.GeneratePowerObjectPrimitive(GraphicsDevice);

            RenderCommand rc = new RenderCommand();
            rc.EffectName = "PointLight";
            rc.Technique = "PointLight";
            rc.Material = new Material();
            rc.Primitives.Add(primitive);
            rc.SetDrawAllPrimitives(true);
            rc.World = Matrix.Identity;
            return rc;
        }

        // helpers for drawing with offsets for screen wrap
        public Vector2 TransformToScreenCoords(Vector3 worldPosition)
        {
            GetCameraRelativePosition(ref worldPosition);
            return base.TransformToScreenCoords(worldPosition, Camera);
        }
        /// <summary>
        /// Builds a translation-only matrix that applies the same half-world wrap rule as
        /// GetWorldRelativePosition to the world matrix's translation. The result is identity when
        /// no wrap is needed.
        /// </summary>
        public Matrix GetDrawOffsetMatrix(ref Matrix world)
        {
            Matrix offset = Matrix.Identity;
            if (world.Translation.X - Camera.X > WorldWidth / 2f)
            {
                offset.M41 = -WorldWidth;
            }
            else if (world.Translation.X - Camera.X < -(WorldWidth / 2f))
            {
                offset.M41 = WorldWidth;
            }


            if (world.Translation.Z - Camera.Z > WorldHeight / 2f)
            {
                offset.M43 = -WorldHeight;
            }
            else if (world.Translation.Z - Camera.Z < -(WorldHeight / 2f))
            {
                offset.M43 = WorldHeight;
            }
            return offset;
        }
        public void SetWorldMatrix(ref Matrix world, Effect effect, bool offsetWorld)
        {
            if (offsetWorld)
            {
                Matrix offset = GetDrawOffsetMatrix(ref world);

                if (effect is BasicEffect)
                {
                    // offset as well, applied after world so the wrap shift is in world space
                    effect.Parameters["WorldViewProj"].SetValue(world * offset * Camera.View * Camera.Projection);
                }
                else
                {
                    // The offset is applied after world, so the wrap shift is added in world
                    // space.
                    Matrix offsetWorldMatrix = world * offset;
                    effect.Parameters["Projection"].SetValue(Camera.Projection);
                    effect.Parameters["View"].SetValue(Camera.View);
                    effect.Parameters["World"].SetValue(offsetWorldMatrix);
                }
            }
            else
            {
                if (effect is BasicEffect)
                {
                    effect.Parameters["WorldViewProj"].SetValue(world * Camera.View * Camera.Projection);
                }
                else
                {
                    effect.Parameters["Projection"].SetValue(Camera.Projection);
                    effect.Parameters["View"].SetValue(Camera.View);
                    effect.Parameters["World"].SetValue(world);
                }
            }
        }
        #endregion

        #region properties
        public override string GameTitle
        {
            get { return TITLE; }
        }

        public override string StorageContainerName
        {
            get 
            {
                return GameTitle;
            }
        }

        public StatsTracker StatsTracker { private set; get; }

        // current player index
        public int PlayerIndex
        {
            get { return ControlsManager.playerIndex; }
            set { ControlsManager.playerIndex = value; }
        }
        // our camera
        public DungeonCamera Camera { set; get; }

        // world size, used for wrap around
        public float WorldWidth { set; get; }
        public float WorldHeight { set; get; }

        // our light system
        public LightSystem LightSystem { private set; get; }

        // overlay
        public bool DrawOverlay { set; get; }
        public Color OverlayColour { set; get; }


        public CrawlersSoundSystem SoundSystem 
        {
            get
            {
                return soundSystem;
            }
        }

        /// <summary>
        /// our screen rectangle
        /// </summary>
        public Rectangle ScreenRect
        {
            get
            {
                return screenRect;
            }
        }
        /// <summary>
        /// Our screen centre
        /// </summary>
        public Vector2 ScreenCentre
        {
            get
            {
                return screenCentre;
            }
        }
        /// <summary>
        /// Are we drawing debug stuff?
        /// </summary>
        public bool DebugDraw { private set; get; }
        /// <summary>
        /// Our effects
        /// </summary>
        public Dictionary<string, Effect> Effects
        {
            get { return effects; }
        }
        /// <summary>
        /// Our particle systems
        /// </summary>
        public Dictionary<string, STParticleSystem> ParticleSystems
        {
            get { return particles; }
        }
        /// <summary>
        /// Level manager that does saving and loading of levels
        /// </summary>
        public LevelManager LevelManager { private set; get; }
        /// <summary>
        /// Player's progress through the game, level index unlocked and player upgrades
        /// </summary>
        public PlayerProgress PlayerProgress { set; get; }

        public bool Bloom
        {
            get { return bloom; }
            set { bloom = value; }
        }

        public BloomSettings BloomSettings
        {
            get { return bloomSettings; }
            set { bloomSettings = value; }
        }

        /// <summary>
        /// Setting the text also re-measures it, which the loading screen uses to centre the text.
        /// This needs fonts["Loading"] to exist.
        /// </summary>
        public string LoadingText1
        {
            get { return loadingText1; }
            set
            {
                loadingText1 = value;
                loadingText1Size = fonts["Loading"].MeasureString(loadingText1);
            }
        }

        public string LoadingText2
        {
            get { return loadingText2; }
            set
            {
                loadingText2 = value;
                loadingText2Size = fonts["Loading"].MeasureString(loadingText2);
            }
        }
        #endregion
    }
}
