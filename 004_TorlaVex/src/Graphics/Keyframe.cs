using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace TorlaVex.Graphics
{
    public class Keyframe
    {
        public Keyframe(int bone, float time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        /// <summary>
        /// The content serializer needs a parameterless constructor. It then fills the properties
        /// through their private setters.
        /// </summary>
        private Keyframe()
        {
        }

        /// <summary>
        /// Gets the index of the target bone that is animated by this keyframe.
        /// </summary>
        [ContentSerializer]
        public int Bone
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the time in seconds of this keyframe.
        /// </summary>
        [ContentSerializer]
        public float Time
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the bone transform for this keyframe.
        /// </summary>
        [ContentSerializer]
        public Matrix Transform
        {
            get;
            private set;
        }
    }
}
