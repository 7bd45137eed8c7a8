/*
 * Tracks whether two collidables touch and tells each of them only when that state changes.
 * InitArbiter binds the pair and clears its state. TestCollision then asks the collision manager
 * about this pair each time it runs: it calls Collision on both sides when they start overlapping
 * and Seperation when they stop. Reset reports a still-open contact as a separation before
 * dropping both references. Equals matches pairs by CollisionID in either order.
 */
using System;
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision3D
{
	public class CollisionPair3D
	{
		private STGame game;
		private CollisionManager3D collisionManager;

		private int index;
		private ICollidable3D collidable1;
		private ICollidable3D collidable2;

		private bool collision;
		/// <summary>
		/// Byte the manager may read and write; this class never reads it.
		/// </summary>
		private byte check;

		private bool boundsCheckRequired;

		public CollisionPair3D(STGame game, CollisionManager3D collisionManager)
		{
			this.game = game;
			this.collisionManager = collisionManager;
		}
		
		/// <summary>
		/// Must run before TestCollision or Equals, since both read the collidables set here.
		/// </summary>
		public void InitArbiter(int index, ICollidable3D collidable1, ICollidable3D collidable2)
		{
			this.index = index;
			this.collidable1 = collidable1;
			this.collidable2 = collidable2;

			collision = false;
			boundsCheckRequired = true;
			Normal = Vector3.Zero;
			Penetration = 0;
		}

		public bool TestCollision()
		{
			bool colliding = collisionManager.Colliding(this);

			// Fires only on the change from apart to touching, so a pair that keeps overlapping is
			// notified once, not on every test.
			if(colliding && !collision)
			{
				collision = true;

				collidable1.Collision(this.collidable2);
				collidable2.Collision(this.collidable1);
			}
			else
			{
				if(collision && !colliding)
				{
					//sep
					Seperate();
				}
			}

			return colliding;
		}

		public void Seperate()
		{
			if(collision)
			{
				collision = false;
				collidable1.Seperation(this.collidable2);
				collidable2.Seperation(this.collidable1);
			}
		}

		/// <summary>
		/// Sends Seperation first so neither side is left thinking the contact is still open once
		/// the pair is cleared.
		/// </summary>
		public void Reset()
		{
			if(collision)
			{
				collidable1.Seperation(this.collidable2);
				collidable2.Seperation(this.collidable1);
			}

			collidable1 = null;
			collidable2 = null;
			collision = false;
		}

		public override bool Equals(object obj)
		{
			if (obj is CollisionPair3D)
			{
				CollisionPair3D collisionPair = obj as CollisionPair3D;
				return Equals(collisionPair.collidable1, collisionPair.collidable2);
			}

			return false;
		}

		/// <summary>
		/// Order does not matter: with IDs 3 and 7 stored, both (3, 7) and (7, 3) return true.
		/// </summary>
		public bool Equals(ICollidable3D collidable1, ICollidable3D collidable2)
		{
			if ((collidable1.CollisionID == this.collidable1.CollisionID &&
			     collidable2.CollisionID == this.collidable2.CollisionID)
			    ||
			    (collidable1.CollisionID == this.collidable2.CollisionID &&
			     collidable2.CollisionID == this.collidable1.CollisionID))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#region Properties
		public int Index
		{
			get
			{
				return index;
			}
		}

		public byte Check
		{
			get
			{
				return check;
			}
			set
			{
				check = value;
			}
		}

		public ICollidable3D Collidable1
		{
			get
			{
				return collidable1;
			}
		}

		public ICollidable3D Collidable2
		{
			get
			{
				return collidable2;
			}
		}

		public bool Collision
		{
			get
			{
				return collision;
			}
		}

		public bool BoundsCheckRequired
		{
			get
			{
				return boundsCheckRequired;
			}
			set
			{
				boundsCheckRequired = value;
			}
		}

		public Vector3 Normal
		{
			get; set;
		}

		public float Penetration
		{
			get; set;
		}
		#endregion
	}
}
