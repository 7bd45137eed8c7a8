/*
 * Keeps the camera behind and above a moving target, facing the way the target faces. UpdateTarget
 * takes the target's pose and sets direction, position and up through the base setters. The new
 * view is built only when Camera.Update runs next.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex
{
	public class FollowCamera : Camera
	{
		protected Vector3 targetPosition;
		protected Vector3 targetForward;
		protected Vector3 targetUp;

		protected Vector3 targetCameraOffect;

		public FollowCamera(Game game, Vector3 position, Vector3 target, Vector3 up) : base(game, position, target, up)
		{
			targetCameraOffect = new Vector3(0, 10, 20);
        }
		
		public override void Initialize()
		{
			base.Initialize();
		}
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		public void UpdateTarget(Vector3 targetPosition, Vector3 targetForward, Vector3 targetUp)
		{
			this.targetPosition = targetPosition;
			this.targetForward = targetForward;

			// The base setter normalizes this, so the forward vector passed in need not have unit
			// length.
			CameraDirection = targetForward;

			// With offset (0, 10, 20), a target at the origin and forward (0, 0, -1), pos goes to
			// (0, 0, 20), then Y becomes 10. The side term is cross((0, 1, 0), (0, 0, 1)) = (1, 0,
			// 0), scaled by X = 0, so the camera ends at (0, 10, 20).
			Vector3 pos = targetPosition - (targetForward * targetCameraOffect.Z); 
			// Height is added to the target's world Y, not along targetUp, so the camera stays
			// above the target in world terms even when the target rolls.
			pos.Y = targetPosition.Y + targetCameraOffect.Y;
			pos += Vector3.Cross(targetUp, -targetForward) * targetCameraOffect.X;
			CameraPosition = pos;

			CameraUp = targetUp;

			rebuildView = true;
		}

		public Vector3 TargetCameraOffect
		{
			get
			{
				return targetCameraOffect;
			}
			set
			{
				targetCameraOffect = value;
			}
		}
	}
}
