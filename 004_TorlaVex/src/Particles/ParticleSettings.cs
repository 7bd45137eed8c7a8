/*
 * Data-only description of a particle effect, loaded through the XNA content pipeline. It holds
 * the texture name, particle cap, lifetime, velocity, colour, size and rotation ranges with their
 * defaults, and a blend state. Only the blend state needs custom handling, and it is read and
 * written as a short name through a private helper property.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace TorlaVex.Particles
{
    /// <summary>
    /// Settings class controls the appearance and animation of a particle
    /// system. All unknown number are random between min and max settings
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName;
              
        public int MaxParticles = 100;
      
        /// <summary>
        /// The default lifetime is one second.
        /// </summary>
        public System.TimeSpan Duration = System.TimeSpan.FromSeconds(1);

        public float DurationRandomness = 0;
                     
        public float EmitterVelocitySensitivity = 1;
      
        public float MinHorizontalVelocity = 0; 
        
        public float MaxHorizontalVelocity = 0; 
       
        public float MinVerticalVelocity = 0;
        
        public float MaxVerticalVelocity = 0;

        public Vector3 Gravity = new Vector3(0, 0, 0);

        public float EndVelocity = 1;
        
        public Color MinColor = Color.White;
        
        public Color MaxColor = Color.White;
        
        public float MinStartSize = 100;

        public float MaxStartSize = 100;

        public float MinEndSize = 100;

        public float MaxEndSize = 100;

        public float MinRotateSpeed = 0;

        public float MaxRotateSpeed = 0; 

        /// <summary>
        /// This attribute makes the content serializer handle the private property under the
        /// element name BlendState, in place of the ignored field below.
        /// </summary>
        [ContentSerializer(ElementName = "BlendState")]
        string BlendStateSerializationHelper
        {
            get
            {
                // Strips the "BlendState." prefix from the state's name to produce the short form.
                return BlendState.Name.Replace("BlendState.", string.Empty);
            }

            set
            {
                // Only these three names are accepted; any other value, including a custom state's
                // name, throws ArgumentException.
                switch (value)
                {
                    case "AlphaBlend":
                        BlendState = BlendState.AlphaBlend;
                        break;
                    case "Additive":
                        BlendState = BlendState.Additive;
                        break;
                    case "NonPremultiplied":
                        BlendState = BlendState.NonPremultiplied;
                        break;
                    default:
                        throw new System.ArgumentException("Unknown blend state " + value);
                }
            }
        }

        // Serialized through BlendStateSerializationHelper
        [ContentSerializerIgnore]
        public BlendState BlendState = BlendState.NonPremultiplied;       
    }
}
