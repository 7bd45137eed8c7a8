/*
 * Top-down camera with four modes, chosen through the public methods. Free moves by controller
 * input, Follow snaps to an entity, Chase eases toward an entity, and Focus eases toward a grid
 * cell's centre. Each Update moves the camera for its mode, wraps the position into the grid and
 * moves the sound listener. In Free mode it also shifts the cell highlight from the previous
 * position to the new one. The camera's own point light is switched on only when
 * StopFollowingTarget returns it to Free mode.
 */
using System;
using TorlaVex;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;
using Microsoft.Xna.Framework.Graphics;
using Crawlers.Graphics;
using Crawlers.Audio;

namespace Crawlers
{
    class DungeonCamera : Camera
    {
        public enum CameraMode { Free, Follow, Chase, Focus }

        private GameWorld world;
        private GridGameStateObject gameState;
        /// <summary>
        /// Starts as Free, the first enum value, while the light stays off until
        /// StopFollowingTarget is called.
        /// </summary>
        private CameraMode mode;

        public Vector3 PreviousPosition { get; set; }
        private DungeonEntity target;
        private float chaseSpeed = 0.1f;
        private int focusX;
        private int focusY;
        private PointLight light;

        private float cameraMoveSpeed;

        public DungeonCamera( GameWorld world, GridGameStateObject gameState, Vector3 position, Vector3 target, Vector3 up )
            : base( world, position, target, up)
        {
            this.world = world;
            this.gameState = gameState;
            PreviousPosition = position;
            cameraMoveSpeed = 300;
            light = world.LightSystem.CreateNewPointLight();
            light.On = false;
            light.Colour = Color.White;
            light.Falloff = 0.8f;
            light.Tag = "Camera";
        }

        public override void Update( GameTime gameTime )
        {
            float timeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Captured before any movement, so the Free-mode highlight can be cleared from the
            // cell the camera just left.
            PreviousPosition = cameraPosition;

            if ( mode == CameraMode.Follow )
            {
                this.X = target.Position.X;
                this.Z = target.Position.Z;
            }
            else if ( mode == CameraMode.Free )
            {
                float cameraSpeedModifier = ControlsManager.CameraSpeedModifier();

                Vector2 move = new Vector2();
                ControlsManager.GetCameraMovement( ref move );

                // At 300 units per second with a modifier of 1, a movement of 1 held for 0.5
                // seconds moves 150 units.
                X += move.X * cameraMoveSpeed * cameraSpeedModifier * timeStep;
                Z += move.Y * cameraMoveSpeed * cameraSpeedModifier * timeStep;

                // update light position
                light.SetPosition( cameraPosition );
                light.Y = 100;
            }
            else if ( mode == CameraMode.Chase || mode == CameraMode.Focus )
            {
                Vector3 pos;

                if ( mode == CameraMode.Chase )
                    pos = target.Position;
                else
                {
                    pos = Vector3.Zero;
                    gameState.WorldGrid.GetCellCentre( focusX, focusY, ref pos );
                }

                // Converts the goal into the camera's frame before easing, whereas Follow mode
                // copies the target's coordinates directly.
                world.GetCameraRelativePosition( ref pos );

                // Closes chaseSpeed of the gap each update: with 0.1 and a gap of 50, the camera
                // moves 5.
                float moveX = ( pos.X - X ) * chaseSpeed;

                if ( Math.Abs( X - pos.X ) < moveX )
                    X = pos.X;
                else
                    X += moveX;

                float moveZ = ( pos.Z - Z ) * chaseSpeed;

                if ( Math.Abs( Z - pos.Z ) < moveZ )
                    Z = pos.Z;
                else
                    Z += moveZ;
            }

            // Wrapping happens before the listener and the highlight use the position.
            gameState.WorldGrid.WrapPosition( ref cameraPosition );

            // update the listener position so that sounds can be moved
            CrawlersSoundSystem ss = world.SoundSystem;
            ss.SetListenerLocation( cameraPosition, CameraUp );

            if ( mode == CameraMode.Free )
            {
                gameState.WorldGrid.SetCellHighlighted( PreviousPosition, false );
                gameState.WorldGrid.SetCellHighlighted( CameraPosition, true );
            }

            base.Update( gameTime );
        }

        /// <summary>
        /// target must be non-null before the next Update, which reads target.Position.
        /// </summary>
        public void FollowTarget( DungeonEntity target )
        {
            this.target = target;
            ChangeMode( CameraMode.Follow );
            light.On = false;
        }

        public void StopFollowingTarget()
        {
            ChangeMode( CameraMode.Free );
            light.On = true;
        }

        public bool HasFollowTarget()
        {
            return mode == CameraMode.Follow;
        }

        public void ChaseTarget( DungeonEntity target )
        {
            this.target = target;
            ChangeMode( CameraMode.Chase );
            light.On = false;
        }

        public void FocusOnCell( int x, int y )
        {
            focusX = x;
            focusY = y;

            ChangeMode( CameraMode.Focus );
            light.On = false;
        }

        private void ChangeMode( CameraMode mode )
        {
            this.mode = mode;

            if ( mode != CameraMode.Free )
            {
                // Leaving Free mode clears the highlight at the current position, since only
                // Free-mode updates move it.
                gameState.WorldGrid.SetCellHighlighted( CameraPosition, false );
            }
        }

        public CameraMode Mode
        {
            get { return mode; }
        }

        public float ChaseSpeed
        {
            get { return chaseSpeed; }
            set { chaseSpeed = value; }
        }
    }
}
