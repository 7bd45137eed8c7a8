using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TorlaVex.Physics
{
    /// <summary>
    /// Rigid body state: position, orientation, and linear and angular momentum. Velocities and the
    /// world-space inverse inertia are derived from these in ComputeDerivedQuanties.
    /// </summary>
    public class Body
    {
        public CollisionEventHandler OnCollision;
        public SeperationEventHandler OnSeperation;

        #region Varables and Properties

        // Control
        private bool enabled;

        // Local
        private uint bodyID;
        private float mass;
        private float inverseMass;
        private Matrix inertiaTensorBody;
        private Matrix inverseInertiaTensorBody;

        // Transform
        private Vector3 position;
        private Quaternion orientation;

        // State
        private Vector3 linearMomentum;
        private Vector3 angularMomentum;

        // Derived
        private Matrix orientationMatrix;
        private Vector3 linearVelocity;
        private Vector3 angularVelocity;
        private Matrix inverseInertiaTensorWorld;
        private Quaternion halfOAV;

        // Computed
        private Vector3 force;
        private Vector3 torque;

        // Flags
        private bool positionChanged = true;
        /// <summary>
        /// Both flags start true so the collision code builds bounds on the first frame. Every
        /// setter raises them again, and Update clears them.
        /// </summary>
        private bool orientationChanged = true;

        public uint BodyID
        {
            get { return bodyID; }
        }

        /// <summary>
        /// The setters of X, Y and Z raise the same flag, so changing one component counts as a
        /// move.
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                positionChanged = true;
            }
        }

        public float X
        {
            get { return position.X; }
            set
            {
                position.X = value;
                positionChanged = true;
            }
        }

        public float Y
        {
            get { return position.Y; }
            set
            {
                position.Y = value;
                positionChanged = true;
            }
        }

        public float Z
        {
            get { return position.Z; }
            set
            {
                position.Z = value;
                positionChanged = true;
            }
        }

        public Quaternion Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                orientationChanged = true;
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public float Mass
        {
            get { return mass; }
            set {
                // Zero or negative mass is replaced by 1, so inverseMass is never a division by
                // zero. For example, Mass = 4 gives inverseMass 0.25, and Mass = -2 gives mass 1
                // and inverseMass 1.
                mass = value > 0 ? value : 1;
                inverseMass = 1 / mass;
            }
        }

        // Used by the collision code to tell if it needs to recalculate BB
        public bool PositionChanged
        {
            get { return positionChanged; }
        }

        // Used by the collision code to tell if it needs to recalculate BB
        public bool OrientationChanged
        {
            get { return orientationChanged; }
        }

        #endregion

        /// <summary>
        /// Order matters here. The inverse inertia and inverseMass must exist before
        /// ComputeDerivedQuanties reads them. The transform and momenta must be set first too.
        /// </summary>
        public Body(uint id)
        {
            bodyID = id;

            // Start with identit inertia tensor - will get recalculated in CalculateInertiaTensor()
            inertiaTensorBody = Matrix.Identity;

            // Calculate the inertia - this will set these two variables
            CalculateInertiaTensor();

            // Set mass to something deafault and vaid, this will update the inverseMass
            Mass = 1;

            // Transform
            position = Vector3.Zero;
            orientation = Quaternion.Identity;

            // State
            linearMomentum = Vector3.Zero;
            angularMomentum = Vector3.Zero;

            // Derived
            ComputeDerivedQuanties();
        }

        // Called every frame from World
        public void Update(GameTime gameTime)
        {
            // Clears the flags for next time - this means probably the next frame
            positionChanged = orientationChanged = false;
        }

        public Matrix GetWorldMatrix()
        {
            // Rotation is applied before translation, because XNA matrices multiply row vectors
            // left to right.
            return Matrix.CreateFromQuaternion(orientation) * Matrix.CreateTranslation(position);
        }

        private void CalculateInertiaTensor()
        {
            // Recomputes the inverse from the body-space tensor. The identity tensor set in the
            // constructor inverts to the identity.
            Matrix.Invert(ref this.inertiaTensorBody, out this.inverseInertiaTensorBody);
        }

        private void ComputeDerivedQuanties()
        {
            // Calculate tranform matrices
            Matrix.CreateFromQuaternion(ref this.orientation,
                out this.orientationMatrix);

            // Calculate inverse inertia tensor in world space
            Matrix transpose;
            Matrix.Transpose(ref this.orientationMatrix, out transpose);
            // R * I⁻¹ * Rᵀ rotates the body-space inverse inertia into world space. For a rotation
            // matrix, the transpose is its inverse.
            this.inverseInertiaTensorWorld =
                this.orientationMatrix * this.inverseInertiaTensorBody *
                transpose;

            // Calculate linear velocity
            this.linearVelocity = this.inverseMass * this.linearMomentum;

            // Calculate angular velocity
            Vector3.Transform(ref this.angularMomentum,
                ref this.inverseInertiaTensorWorld,
                out this.angularVelocity);

            // Calculate orientation update quaternion: half of the pure quaternion of the angular
            // velocity times the orientation.
            this.halfOAV = new Quaternion(this.angularVelocity, 0) * this.orientation;
            Quaternion.Multiply(ref this.halfOAV, 0.5f, out this.halfOAV);
        }

        private void ComputeForceAndTorque(float timeStep)
        {
        }

        public delegate bool CollisionEventHandler(Body body);
        public delegate void SeperationEventHandler(Body body);
    }
}
