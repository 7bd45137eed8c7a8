/*
 * Plays a sequence of frames taken from one sprite sheet. Frames are added one at a time with
 * AddFrame, or with GenerateFrames, which makes one frame per sheet cell. Update adds elapsed
 * time, scaled by AnimationSpeed, and moves to the next frame in a loop. DrawCurrentFrame passes
 * the current frame's cell index and the origin to SpriteSheet.DrawFrame. When centreOrigin is set
 * at construction, the origin stays at the frame centre and the Origin setter has no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Graphics
{
    public class SpriteAnimation
    {
        /// <summary>
        /// Pairs how long a frame stays up with the sheet cell it shows, so a cell can repeat or
        /// have its own duration.
        /// </summary>
        private struct AnimationFrame
        {
            public float frameTime;
            public int frameIndex;

            public AnimationFrame(float frameTime, int frameIndex)
            {
                this.frameTime      = frameTime;
                this.frameIndex     = frameIndex;
            }
        }

        public STGame Game { get; private set; }

        protected SpriteSheet spriteSheet;

        List<AnimationFrame> frames;

        protected int currentFrameIndex;

        /// <summary>
        /// The setter does no range check: DrawCurrentFrame skips an out-of-range index, but Update
        /// and CurrentFrameSpriteIndex index the list directly.
        /// </summary>
        public int CurrentFrameIndex
        {
            get
            {
                return currentFrameIndex;
            }
            set
            {
                currentFrameIndex = value;
            }
        }

        protected float animationTime;

        /// <summary>
        /// Time spent in the current frame, scaled by speed; any overshoot carries into the next
        /// frame.
        /// </summary>
        protected float currentFrameTime;

        protected float animationSpeed = 1.0f;

        protected Vector2 origin = Vector2.Zero;

        protected bool centreOrigin = true;

        public int CurrentFrameSpriteIndex
        {
            get
            {
                // Indexes the frame list directly, so this throws when no frames have been added.
                return frames[currentFrameIndex].frameIndex;
            }
        }
        
        public SpriteSheet SpriteSheet
        {
            get
            {
                return spriteSheet;
            }
        }

        /// <summary>
        /// This will speed up or slow down the animation (run time)
        /// </summary>
        public float AnimationSpeed
        {
            get
            {
                return animationSpeed;
            }
            set
            {
                animationSpeed = value;
            }
        }

        /// <summary>
        /// This is the origin of the sprite
        /// </summary>
        public Vector2 Origin
        {
            get
            {
                return origin;
            }
            set
            {
                // Writes are ignored while the origin is centred, which keeps it at half the frame
                // size.
                if (!centreOrigin)
                {
                    origin = value;
                }
            }
        }


        /// <summary>
        /// Constructor, create a SpriteAnimation
        /// </summary>
        /// <param name="game">The STGame</param>
        /// <param name="texture">The texture that contains all the sprites for the animation</param>
        /// <param name="frameSize">The size of each sprite</param>
        /// <param name="centreOrigin">Should the origin of the sprite be the centre</param>
        public SpriteAnimation(STGame game, Texture2D texture, Vector2 frameSize, bool centreOrigin)
        {
            this.Game = game;

            this.centreOrigin = centreOrigin;

            spriteSheet = new SpriteSheet(game, texture, frameSize);
            if (centreOrigin)
            {
                // For example, 64x32 frames give an origin of (32, 16).
                this.origin = new Vector2(frameSize.X / 2, frameSize.Y / 2);
            }

            frames = new List<AnimationFrame>();
        }


        public void Update(float timeStep)
        {
            // A speed of zero freezes the animation and skips the frame lookup below, so an empty
            // frame list is only reached when the speed is non-zero.
            if (animationSpeed != 0)
            {
                AnimationFrame currentFrame = frames[currentFrameIndex];

                currentFrameTime += animationSpeed * timeStep;

                // The comparison is strict, and the code moves at most one frame per call. With
                // frameTime 0.1 and 0.25 accumulated, one call leaves 0.15 on frame n+1. The next
                // call then moves on again.
                if (currentFrameTime > currentFrame.frameTime)
                {
                    currentFrameTime = currentFrameTime - currentFrame.frameTime;
                    // Wraps to the first frame: with 4 frames, index 3 goes to 0.
                    currentFrameIndex = (currentFrameIndex + 1) % frames.Count;
                }
            }
        }

        public void DrawCurrentFrame(Vector2 position, int width, int height,
            Color colour, float rotation, SpriteEffects effects, float depth)
        {
            // Drawing nothing when the index is past the list also covers an animation with no
            // frames.
            if (currentFrameIndex < frames.Count)
            {
                AnimationFrame currentFrame = frames[currentFrameIndex];
                spriteSheet.DrawFrame(currentFrame.frameIndex, position, width, height,
                    colour, rotation,
                    origin, effects, depth);
            }
        }

        public void AddFrame(float frameTime, int frameIndex)
        {
            frames.Add(new AnimationFrame(frameTime, frameIndex));
        }

        public void GenerateFrames(float frameTime)
        {
            // Replaces any frames added before. currentFrameIndex is not reset, so it may now be
            // past the new list.
            frames.Clear();

            // The cells are taken in index order, so a 4x2 sheet gives frames 0 to 7, all with the
            // same duration.
            int numFrames = spriteSheet.XFrames * spriteSheet.YFrames;
            for (int i = 0; i < numFrames; i++)
            {
                AddFrame(frameTime, i);
            }
        }
    }
}
