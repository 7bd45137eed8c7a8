#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
#endregion

namespace TorlaVex.Graphics
{
    /// <summary>
    /// Represents a named collection of animation keyframes that describes a
    /// complete animation.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(float duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
            
        }

        /// <summary>
        /// The private constructor and private setters let the content serializer create and fill a
        /// clip when it is loaded as content.
        /// </summary>
        private AnimationClip()
        {
        }

        /// <summary>
        /// Gets or sets the length of the animation clip.
        /// </summary>
        [ContentSerializer]
        public float Duration { get; private set; }        

        /// <summary>
        /// Gets or sets the list of keyframes in the animation.
        /// </summary>
        [ContentSerializer]
        public List<Keyframe> Keyframes { get; private set; }
    }
}
