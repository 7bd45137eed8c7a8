using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Graphics
{
    /// <summary>
    /// Holds the render states and lighting colours for one mesh. Only the three state objects are
    /// pushed to the device here; the colours are left to whoever draws.
    /// </summary>
    public class Material
    {
        public Material()
        {
            //default rasterior state for meshes rendering with fill mode and
            //counter clockwise culling
            RasterizerState = RasterizerState.CullCounterClockwise;
            //default blend state for renderting from the capability renderer, occludes 
            //objects that are behind other opaque objects in 3D space
            BlendState = BlendState.Opaque;
            //by default the depth stencil state enables depth testing and writing
            DepthStencilState = DepthStencilState.Default;

            //init defaults
            SpecularPower = 0.0f;

            // White ambient, specular and diffuse, with black emissive. A specular power of 0
            // leaves the highlight unshaped.
            AmbientColour = new Vector4( 1.0f );
            SpecularColour = new Vector4( 1.0f );
            DiffuseColour = new Vector4( 1.0f );
            EmissiveColour = new Vector4( 0.0f );

            TransparencyLevel = 0.0f;

            //by default objects will be realistically lit
            Lit = true;
        }

        //the update states method used to update new states bfore
        //setting them, good for things like twweens opacity or
        //colour change
        public virtual void UpdatelRenderStates()
        {

        }

        //this method is what sets states to device, currentlyu this is
        //raseterization, depth stencil and blend
        public virtual void SetMaterialRenderStates(GraphicsDevice device)
        {
            // These are the shared built-in state objects by default. XNA does not allow a state
            // object to be changed once it has been bound, so new settings need a new object.
            device.RasterizerState = RasterizerState;
            device.DepthStencilState = DepthStencilState;
            device.BlendState = BlendState;
        }




        //PROPERTIES
        public RasterizerState RasterizerState { get; set; }
        public DepthStencilState DepthStencilState { get; set; }
        public BlendState BlendState { get; set; }
        public float SpecularPower { get; set; }
        public Vector4 AmbientColour { get; set; }
        public Vector4 DiffuseColour { get; set; }
        public Vector4 SpecularColour { get; set; }
        public Vector4 EmissiveColour { get; set; }
        public float TransparencyLevel { get; set; }
        public Boolean Lit { get; set; }

    }
}
