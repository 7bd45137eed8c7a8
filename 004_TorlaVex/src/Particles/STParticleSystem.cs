using System;
using Microsoft.Xna.Framework;

namespace TorlaVex.Particles
{
    /// <summary>
    /// Holds up to settings.MaxParticles particles in a circular buffer; when it is full the
    /// oldest particle is replaced.
    /// </summary>
    public class STParticleSystem
    {
        public STParticleSystem(ParticleSettings settings)
        {
            this.settings = settings;
            // A MaxParticles of 0 makes the % in AddParticle divide by zero.
            particles = new ParticleVertex[settings.MaxParticles];
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            ParticleVertex particle = new ParticleVertex();
            particle.Position = position;
            particle.Velocity = velocity * settings.EmitterVelocitySensitivity;
            // Each channel is 0 to 254; Next's bound is exclusive.
            particle.Random = new Color((byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));
            particles[nextParticle] = particle;
            // With 4 slots, index 3 wraps to 0, so the fifth particle replaces the first.
            nextParticle = (nextParticle + 1) % particles.Length;
        }

        readonly ParticleSettings settings;
        readonly ParticleVertex[] particles;
        readonly Random random = new Random();
        int nextParticle;
    }
}
