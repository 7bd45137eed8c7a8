/*
 * Wandering light for the main menu scene. The entity picks a random spot inside the grid, eases
 * toward it on each update and carries its point light along. Once close enough, it picks another
 * spot. The game state's WorldGrid must already exist at construction, because FindNewTarget reads
 * the grid's size.
 */
using System;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;
using Crawlers.Graphics;

namespace Crawlers
{
	class ChaseTarget : DungeonEntity
	{
		private float targetX;
		private float targetZ;
		private float speed = 0.01f;
		private PointLight light;
		private float minDistance = 10;

        public ChaseTarget( GameWorld world, MainMenuGameStateObject gameState )
            : base( world, gameState )
        {
			FindNewTarget();
            light = world.LightSystem.CreateNewPointLight();
			light.Position = new Vector4( 0, 100, 200, 0 );
            light.Colour = Color.White;
            light.Falloff = 0.8f;
			light.Tag = "ChaseTarget";
        }

        public override void Dispose()
        {
            world.LightSystem.RemovePointLight( light );
        }

		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );

			float distance = STMaths.DistanceSquared( targetX, targetZ, X, Z );

			if ( distance > minDistance )
			{
				// Each update moves 1% of the remaining gap, so the step shrinks as the entity
				// nears the target: 200 units away gives a step of 2.
				float moveX = ( targetX - X ) * speed;

				if ( Math.Abs( X - targetX ) < moveX )
					X = targetX;
				else
					X += moveX;

				float moveZ = ( targetZ - Z ) * speed;

				if ( Math.Abs( Z - targetZ ) < moveZ )
					Z = targetZ;
				else
					Z += moveZ;

				// The light's Y stays at the 100 set in the constructor; only X and Z track the
				// entity.
				light.X = X;
				light.Z = Z;
			}
			else
			{
				FindNewTarget();
			}
		}

		public void FindNewTarget()
		{
			targetX = STMaths.RandomFloat() * gameState.WorldGrid.Width * gameState.WorldGrid.CellSize;
			targetZ = STMaths.RandomFloat() * gameState.WorldGrid.Height * gameState.WorldGrid.CellSize;
		}

        public void Show()
        {
            light.On = true;
        }

        public void Hide()
        {
            light.On = false;
        }
	}
}
