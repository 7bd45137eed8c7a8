/*
 * Wraps an XNA Model with a world matrix and draws it with a camera's view and projection. Draw
 * copies the absolute bone transforms once, then sets default lighting and the matrices on each
 * mesh effect before drawing that mesh.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex
{
    public class BasicModel
    {
        public BasicModel(Model model)
        {
            this.Model = model;
        }

        public void Draw(Camera camera)
        {
            var transforms = new Matrix[Model.Bones.Count];
            Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // The cast throws unless every mesh effect is a BasicEffect.
                    BasicEffect be = (BasicEffect)effect;

                    be.EnableDefaultLighting();
                    be.Projection = camera.Projection;
                    be.View = camera.View;
                    // The bone transform comes first, so each mesh is placed within the model and
                    // then moved by the model's world matrix.
                    be.World = transforms[mesh.ParentBone.Index]*GetWorld();
                }
                mesh.Draw();
            }
        }

        protected Matrix world= Matrix.Identity;
        public Matrix GetWorld()
        {
            return world;
        }

        public Matrix World
        {
            get
            {
                return world;
            }
            set
            {
                world = value;
            }
        }

        public Model Model { get; protected set; }
    }
}
