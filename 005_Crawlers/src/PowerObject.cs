/*
 * Power that spins in place, can orbit another entity, and draws at a separately eased
 * drawPosition that trails its logical position. Update spins it and, when orbiting, moves the
 * goal onto the orbit path. It then closes 20% of the gap between drawPosition and that goal each
 * call. Draw adds a purple render command unless hidden. It starts hidden until Show,
 * SetOrbitTarget or a Power rise from zero turns drawing on.
 */
using System;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace Crawlers
{
	/// <summary>
	/// Represents power that can be picked up.
	/// </summary>
	class PowerObject : DungeonObject
	{
		private int power;
		private float spinSpeed;
		private float spinY;
		private float spinX;
		private Vector3 drawPosition;
		private bool orbiting;
		private DungeonEntity orbitTarget;
		private float orbitSpeed = (float)Math.PI;
		private float orbitAngle;
		private float orbitDistance = 12;
		private Vector3 orbitPosition = new Vector3();
		private float chaseSpeed = 0.2f;
		private bool draw;
		private bool hideWhenStopped;

		public PowerObject( GameWorld world, int power, GameGameStateObject gameState )
			: base( world, gameState )
		{
			this.power = power;
			renderCommand = world.GetNewPowerObjectRenderCommand();
			// A roll of 0.5 gives 2.25 degrees, about 0.039 radians, added on each update without
			// timeStep scaling.
			spinSpeed = ( STMaths.RandomFloat() + 0.5f ) * 2.25f / 180.0f * (float)Math.PI;

			if ( STMaths.RandomInt( 0, 2 ) == 0 )
				spinSpeed = -spinSpeed;
		}

		public override void Dispose()
		{
			base.Dispose();
			renderCommand.Dispose();
		}
	
		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );
			float timeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;

			spinY += spinSpeed;
			spinX += spinSpeed;

			spinY = MathHelper.WrapAngle( spinY );
			spinX = MathHelper.WrapAngle( spinX );

			Vector3 p = Position;

			if ( orbiting )
			{
				// Orbiting pins the logical position to the target, so the cell indices follow the
				// target, while the drawn pickup circles 12 units out at pi radians per second,
				// half a turn each second.
				Position = orbitTarget.Position;

				orbitAngle += orbitSpeed * timeStep;
				orbitAngle = MathHelper.WrapAngle( orbitAngle );

				Vector3 rot = new Vector3( 1, 0, 0 );
				STMaths.RotateYVector3( ref rot, orbitAngle );
				orbitPosition = rot * orbitDistance + Position;

				p = orbitPosition;
			}

			world.GetWorldRelativePosition( ref drawPosition, p );

			float moveX = ( p.X - drawPosition.X ) * chaseSpeed;

			if ( Math.Abs( drawPosition.X - p.X ) < moveX )
				drawPosition.X = p.X;
			else
				drawPosition.X += moveX;

			float moveZ = ( p.Z - drawPosition.Z ) * chaseSpeed;

			if ( Math.Abs( drawPosition.Z - p.Z ) < moveZ )
				drawPosition.Z = p.Z;
			else
				drawPosition.Z += moveZ;

			// Hides once both per-update steps fall below 0.001, meaning drawPosition has settled.
			if ( hideWhenStopped && Math.Abs( moveX ) < 0.001f && Math.Abs( moveZ ) < 0.001f )
				Hide();
		}
	
		public override void Draw( GameTime gameTime )
		{
			base.Draw( gameTime );

			if ( gameState.WorldGrid.IsCellHidden( XIndex, YIndex ) || !draw )
				return;

			// This local, named world, hides the field, hence this.world below. The pickup is
			// spun, scaled 10 times, then moved to drawPosition.
			Matrix world
				= Matrix.CreateRotationY( spinY ) * Matrix.CreateRotationX( spinX ) *
				Matrix.CreateScale( 10 ) *
					Matrix.CreateTranslation( drawPosition.X, drawPosition.Y, drawPosition.Z );

			renderCommand.Colour = Color.Purple.ToVector4();
			renderCommand.World = world;
			this.world.AddRenderCommand( renderCommand );
		}

		public void SetOrbitTarget( DungeonEntity target )
		{
			this.orbitTarget = target;
			// A null target stops orbiting but leaves visibility as it was.
			this.orbiting = orbitTarget != null;

			if ( orbiting )
			{
				Position = orbitTarget.Position;
				drawPosition = Position;
			}

			if ( target != null )
				Show();
		}

		public void HideWhenStopped()
		{
			hideWhenStopped = true;
		}

		public void Hide()
		{
			draw = false;
			hideWhenStopped = false;
		}

		public void Show()
		{
			draw = true;
			hideWhenStopped = false;
		}

		#region Accessors/Mutators

		public int Power
		{
			get { return power; }
			set 
			{
				// Raising power from zero makes the pickup visible again; the constructor sets the
				// field directly, so it does not show the pickup.
				if ( power == 0 && value > 0 )
					draw = true;

				power = value; 
			}
		}

		#endregion
	}
}
