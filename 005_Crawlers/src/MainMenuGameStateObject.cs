/*
 * Main menu game state. LoadState builds the title layout, a top-down DungeonCamera, the menu, a
 * generated 30 by 30 grid world and a wandering ChaseTarget light, with sound disabled until setup
 * ends. Until a player presses, only the title and the Press Start text are drawn. The first press
 * picks the player, shows the menu and requests a storage device. The chase light and camera
 * update every frame either way, and UnloadState tears down the grid, lights and sound cues.
 */
using System;
using TorlaVex;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Crawlers.UI;
using Crawlers.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Crawlers
{
	class MainMenuGameStateObject : GridGameStateObject
	{
		private DungeonCamera camera;
        private MainMenu mainMenu;
		private ChaseTarget chaseTarget;

        private string pressStartText = "Press Start";
        private Vector2 pressStartTextPosition;
        private Vector2 pressStartTextSize;

        private const byte ContentGroup = 2;

        private Vector2 titlePosition;
        private string titleTexture;

		public MainMenuGameStateObject( GameWorld world )
			: base( world )
		{
			
		}

		public override void LoadState( ref TorlaVex.STContentManager content )
		{
            world.SoundSystem.Enabled = false;
			
            world.LoadingText2 = "";

            // The title font is loaded once and kept in world.Fonts across later loads of this
            // state.
            if ( !world.Fonts.ContainsKey( "Title" ) )
            {
                SpriteFont titleFont = content.Load<SpriteFont>( "Fonts/Cookies72" );
                world.Fonts.Add( "Title", titleFont );
            }
            titleTexture = "Title";
            Vector2 titleSize = world.Fonts[ "Title" ].MeasureString( world.GameTitle );

            // Right-aligns the title with a margin of 10% of the safe width and places it 10%
            // down. A safe area at (64, 36) sized 1152 by 648 with a 500-wide title gives X = 1216
            // - 615.2 = 600.8 and Y = 100.8.
            titlePosition = world.TitleSafeLocation + world.TitleSafeSize;
            titlePosition.X -= titleSize.X + world.TitleSafeSize.X * 0.1f;
            titlePosition.Y = world.TitleSafeLocation.Y + world.TitleSafeSize.Y * 0.1f;

			// Looks straight down from 1500 units above the origin, with -Z as screen up.
			camera = new DungeonCamera( world, this, new Vector3( 0, 1500, 0 ), new Vector3( 0, 0, 0 ), new Vector3( 0, 0, -1 ) );
			world.Camera = camera;

			world.LightSystem.AmbientLightColour = new Vector4( 0.00f, 0.00f, 0, 1f );

            mainMenu = new MainMenu( world );
            mainMenu.InitialiseMainMenu();

			// The grid must exist before the ChaseTarget below, whose constructor reads the grid's
			// size.
			this.WorldGrid = new WorldGrid( world, this, 30, 30 );
			this.WorldGrid.HorizontalCellsToDraw = 25;
			this.WorldGrid.VerticalCellsToDraw = 15;
			// These values replace the 25 by 15 just set, so 50 by 50 cells are drawn.
			this.WorldGrid.HorizontalCellsToDraw = 50;
			this.WorldGrid.VerticalCellsToDraw = 50;
			this.WorldGrid.HideUndiscoveredCells = false;
			WorldGenerator.GenerateMainMenuWorld( world, this );
            world.WorldWidth = this.WorldGrid.Width * this.WorldGrid.CellSize;
            world.WorldHeight = this.WorldGrid.Height * this.WorldGrid.CellSize;

            // Height scales with cell size: a cell size of 100 gives 10 * 150 = 1500.
            camera.Y = ( this.WorldGrid.CellSize / 10 ) * 150;

			chaseTarget = new ChaseTarget( world, this );
			world.SetChaseTarget( chaseTarget );
			chaseTarget.FindNewTarget();

            // A PlayerIndex of zero or less means no player has pressed yet.
            if ( world.PlayerIndex <= 0 )
                UpdatePressStartText( pressStartText );

            AddConsoleCommands();

            world.SoundSystem.SetVolume( 1.0f );
            world.SoundSystem.Enabled = true;
		}

		public override void UnloadState( ref TorlaVex.STContentManager content )
		{
            world.LoadingText1 = "Loading";
            content.UnloadGroup( ContentGroup );
            RemoveConsoleCommands();

			camera = null;
            mainMenu = null;
			// Disposing the chase target removes its light before ClearPointLights is called for
			// the rest.
			this.WorldGrid.Dispose();
			this.WorldGrid = null;
			chaseTarget.Dispose();
			chaseTarget = null;
			world.LightSystem.ClearPointLights();
            world.SoundSystem.RemoveAllCues();
		}

		public override void UpdateState( Microsoft.Xna.Framework.GameTime time, float timeStep )
		{
            if ( world.PlayerIndex <= 0 )
            {
                // Polls every frame until some player presses; that press sets world.PlayerIndex
                // for the rest of the menu.
                world.PlayerIndex = ControlsManager.GetFirstPlayerPressed();

                if ( world.PlayerIndex > 0 )
                {
                    Cue selectCue = world.SoundSystem.GetCue( "MenuSelect" );
                    world.SoundSystem.PlayCue( ref selectCue );
                    mainMenu.ShowTopLevel();

                    world.RequestStorageDevice();
                }
            }

            if ( world.PlayerIndex > 0 && !STGuide.IsVisible )
            {
                mainMenu.Update( timeStep );

                if ( ControlsManager.IsUpPressed() )
                {
                    chaseTarget.FindNewTarget();
                }
                else if ( ControlsManager.IsDownPressed() )
                {
                    chaseTarget.FindNewTarget();
                }
            }

			// Runs even before a player is chosen, so the background keeps moving behind the Press
			// Start text.
			chaseTarget.Update( time );
            camera.Update( time );
            world.LightSystem.Update();
		}

		public override void DrawState( Microsoft.Xna.Framework.GameTime time, float timeStep )
		{
			// Light parameters are pushed to the PointLight effect before the grid draws with it.
			world.LightSystem.SetLightEffectParameters( world.Effects["PointLight"] );
			this.WorldGrid.Draw();
		}

		public override void Draw2DState( Microsoft.Xna.Framework.GameTime time, float timeStep )
		{
			world.SpriteBatch.Begin();

            // Title
            world.SpriteBatch.DrawString( world.Fonts["Title"], world.GameTitle, titlePosition, Color.White );

            if ( world.PlayerIndex <= 0 )
            {
                // "Press Start" text
                world.SpriteBatch.DrawString( world.Fonts["Menu"], pressStartText, pressStartTextPosition, Color.Green );
            }
            else
            {
                // Menus!!!!
                mainMenu.Draw();
            }

			world.SpriteBatch.End();
		}

		private void UpdatePressStartText( string text )
		{
			pressStartText = text;
			pressStartTextSize = world.Fonts[ "Menu" ].MeasureString( pressStartText );
            // Placed 10% in from the left of the safe area and 40% down.
            pressStartTextPosition = new Vector2( world.TitleSafeLocation.X + world.TitleSafeSize.X * 0.1f,
                world.TitleSafeLocation.Y + world.TitleSafeSize.Y * 0.4f );
		}

        private void AddConsoleCommands()
        {
            // Registered under a long and a short name; both are removed in UnloadState.
            world.Console.AddConsoleCommand( "CellsToDraw", CellsToDraw );
            world.Console.AddConsoleCommand( "ctd", CellsToDraw );
        }

        private void RemoveConsoleCommands()
        {
            world.Console.RemoveConsoleCommand( "CellsToDraw" );
            world.Console.RemoveConsoleCommand( "ctd" );
        }

        private void CellsToDraw( string[] args )
        {
            int x, y;

            // Needs two integer arguments. A zero or negative value leaves that axis unchanged, so
            // ctd 40 0 sets only the horizontal count. The current counts are printed in every
            // case.
            if ( args.Length > 1 && STTypeParser.IntTryParse( args[ 0 ], out x ) && STTypeParser.IntTryParse( args[ 1 ], out y ) )
            {
                if ( x > 0 )
                    WorldGrid.HorizontalCellsToDraw = x;

                if ( y > 0 )
                    WorldGrid.VerticalCellsToDraw = y;
            }

            world.Console.Add( string.Format( "Cells To Draw: h {0}, v {1} ", WorldGrid.HorizontalCellsToDraw,
                WorldGrid.VerticalCellsToDraw ) );
        }
	}

}
