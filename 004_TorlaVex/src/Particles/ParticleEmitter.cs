/*
 * Emits particles at a steady rate along the path an object moved between Update calls, carrying
 * unspent time over to the next call. Each particle is placed by interpolating between the old and
 * new positions.
 */
using System;
using Microsoft.Xna.Framework;

namespace TorlaVex.Particles
{
    public class ParticleEmitter
    {
        STParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;

        public ParticleEmitter(STParticleSystem particleSystem,
            float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            // At 10 particles per second this is 0.1 s; at 0 it becomes infinity, so nothing is
            // emitted.
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
            this.previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
            {
                throw new ArgumentNullException("gameTime");
            }

            float timeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // If no time has passed, no particles are emitted
            if (timeStep > 0)
            {
                Vector3 velocity = (newPosition - this.previousPosition) / timeStep;

                velocity = Vector3.Zero;

                float t = this.timeLeftOver + timeStep;
                float currentTime = -this.timeLeftOver;
                // At 0.1 s spacing, with 0.05 s left over and a 0.16 s step, particles fall at mu
                // 0.3125 and 0.9375, and 0.01 s carries over.
                while (t > this.timeBetweenParticles)
                {
                    currentTime += this.timeBetweenParticles;
                    t -= this.timeBetweenParticles;

                    float mu = currentTime / timeStep;
                    Vector3 position = Vector3.Lerp(this.previousPosition, newPosition, mu);

                    this.particleSystem.AddParticle(position, velocity);
                }

                // Save any leftover time so we'll emit the right
                // number of particles next frame.
                this.timeLeftOver = t;
            }

            // Updated even when no time passed, so the next interpolation starts from here.
            this.previousPosition = newPosition;
        }
    }
}
