using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex
{
	public class Camera : GameComponent
	{
		protected bool rebuildView;
		protected bool rebuildProjection;

		protected Vector3 cameraPosition;
		protected Vector3 cameraDirection;
		protected Vector3 cameraUp;
		protected Vector3 cameraTarget;

		protected float nearPlaneDistance = 1.0f;
		protected float farPlaneDistance = 3000.0f;

		/// <summary>
		/// Builds the projection in the constructor, so the game's GraphicsDevice must already
		/// exist.
		/// </summary>
		public Camera(Game game, Vector3 position, Vector3 target, Vector3 up) : base(game)
		{
			// Position is set before the target because SetCameraTarget derives the direction from
			// the current position.
			CameraPosition = position;
			SetCameraTarget(target);
			cameraUp = up;

			CreateProjection();
			CreateLookAt();
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// The view and World are rebuilt only here, so GetScreenRay depends on Update having run
		/// once after a view change.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if(rebuildProjection)
				CreateProjection();
			
			if(rebuildView)
			{
				CreateLookAt();
				World = Matrix.CreateWorld(cameraPosition, Vector3.Forward, cameraUp);
				rebuildView = false;
			}

			base.Update(gameTime);
		}

		protected virtual void CreateProjection()
		{
			// Aspect ratio is viewport width over height, e.g. 800x600 gives 1.333.
			Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 
			                                                  (float)Game.GraphicsDevice.Viewport.Width / Game.GraphicsDevice.Viewport.Height, 
			                                                  nearPlaneDistance, farPlaneDistance);
		}
		
		protected virtual void CreateLookAt()
		{
			View = Matrix.CreateLookAt(cameraPosition, cameraPosition + cameraDirection, cameraUp);
		}
		
		public void AdjustCameraYaw(float yaw)
		{
			// Yaw turns only the direction about the up vector, so up stays unchanged.
			cameraDirection = Vector3.Transform(cameraDirection, Matrix.CreateFromAxisAngle(cameraUp, yaw));
			rebuildView = true;
		}

		public void AdjustCameraPitch(float pitch)
		{
			// Direction and up turn about the same axis so that the angle between them is
			// preserved.
			// Normalized so the rotation only turns, even when up and direction are not at right
			// angles.
			Vector3 toAxis = Vector3.Normalize(Vector3.Cross(cameraUp, cameraDirection));

			cameraDirection = Vector3.Transform(cameraDirection, Matrix.CreateFromAxisAngle(toAxis, pitch));
			cameraUp = Vector3.Transform(cameraUp, Matrix.CreateFromAxisAngle(toAxis, pitch));
			rebuildView = true;
		}

		public void AdjustCameraRoll(float roll)
		{
			// Roll turns only the up vector about the view direction.
			cameraUp = Vector3.Transform(cameraUp, Matrix.CreateFromAxisAngle(cameraDirection, roll));
			rebuildView = true;
		}

		public void SetCameraDirection(Vector3 direction)
		{
			cameraDirection = direction;
			// A zero vector normalizes to NaN components.
			cameraDirection.Normalize();
			rebuildView = true;
		}

		public void SetCameraTarget(Vector3 target)
		{
			cameraTarget = target;
			// A target equal to the position gives a zero direction, which normalizes to NaN.
			cameraDirection = target - cameraPosition;
			cameraDirection.Normalize();
			rebuildView = true;
		}
		
		public void SetCameraTargetDistance(Vector3 target, float distance)
		{
			SetCameraTarget(target);
			// The camera stands distance back from the target, looking at it.
			cameraPosition = target - cameraDirection * distance;
		}

		public void SetCameraUp(Vector3 up)
		{
			cameraUp = up;
			rebuildView = true;
		}

		public void SetCameraPosition(Vector3 position)
		{
			cameraPosition = position;
			rebuildView = true;
		}

		public void SetFarPlaneDistance(float farPlaneDistance)
		{
			this.farPlaneDistance = farPlaneDistance;
			rebuildProjection = true;
		}
		
		public void SetNearPlaneDistance(float nearPlaneDistance)
		{
			this.nearPlaneDistance = nearPlaneDistance;
			rebuildProjection = true;
		}

		/// <summary>
		/// Returns the ray throuh the screen point. Use for picking.
		/// </summary>
		/// <returns>Ray.</returns>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public Vector3 GetScreenRay(int x, int y)
		{
			Vector3 worldMousePosition;
			Viewport viewport;

			viewport = Game.GraphicsDevice.Viewport;
			// Depth 0 unprojects to the near plane and depth 1 to the far plane; their normalized
			// difference is the pick direction.
			// The identity world matrix gives the ray in world space.
			worldMousePosition = viewport.Unproject(new Vector3(x, y, 0), Projection, View, Matrix.Identity);

			//compute the point on the far plane
			Vector3 farWorldMousePosition = Game.GraphicsDevice.Viewport.Unproject(new Vector3(x, y, 1), Projection, View, Matrix.Identity);

			return Vector3.Normalize((farWorldMousePosition - worldMousePosition));
		}

		public Vector3 GetWorldScreenPosition(int screenX, int screenY, float distanceFromCamera)
		{
			Vector3 direction = GetScreenRay(screenX, screenY);
			// For example, a distance of 10 gives the point 10 units along the pick direction from
			// the camera.
			return CameraPosition + (direction * distanceFromCamera);
		}

		#region Properties
		public Vector3 CameraPosition
		{
			get
			{
				return cameraPosition;
			}
			set
			{
				SetCameraPosition(value);
			}
		}

		public float X
		{
			get
			{
				return cameraPosition.X;
			}
			set
			{
				// Writes the field directly, then goes through SetCameraPosition so the view is
				// flagged for rebuild.
				cameraPosition.X = value;
				SetCameraPosition(cameraPosition);
			}
		}

		public float Y
		{
			get
			{
				return cameraPosition.Y;
			}
			set
			{
				cameraPosition.Y = value;
				SetCameraPosition(cameraPosition);
			}
		}

		public float Z
		{
			get
			{
				return cameraPosition.Z;
			}
			set
			{
				cameraPosition.Z = value;
				SetCameraPosition(cameraPosition);
			}
		}

		public Vector3 CameraDirection
		{
			get
			{
				return cameraDirection;
			}
			set
			{
				SetCameraDirection(value);
			}
		}

		public Vector3 CameraUp
		{
			get
			{
				return cameraUp;
			}
			set
			{
				SetCameraUp(value);
			}
		}

		public float NearPlaneDistance
		{
			get
			{
				return nearPlaneDistance;
			}
			set
			{
				SetNearPlaneDistance(value);
			}
		}

		public float FarPlaneDistance
		{
			get
			{
				return farPlaneDistance;
			}
			set
			{
				SetFarPlaneDistance(value);
			}
		}

		public Matrix View
		{
			get; protected set;
		}

		public Matrix Projection
		{
			get; protected set;
		}

		public Matrix World
		{
			get; protected set;
		}
		#endregion
	}
}
