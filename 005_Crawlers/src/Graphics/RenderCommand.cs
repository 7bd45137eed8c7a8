/*
 * Holds a set of primitives together with the effect name, technique, world matrix, colour and
 * material used to draw them, and disposes each primitive in Dispose. Draw does nothing if the
 * named effect is not loaded. Otherwise it sets the effect's parameters and render states and
 * draws only the primitives whose matching DrawPrimitives flag is true.
 */
using System;
using System.Collections.Generic;
using TorlaVex.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Crawlers.Graphics
{
    class RenderCommand : IDisposable
    {
        public RenderCommand()
        {
            Colour = Color.White.ToVector4();
            Primitives = new List<Primitive>();
            DrawPrimitives = new List<bool>();
            OffsetWorld = true;
        }

        public void Dispose()
        {
            foreach (Primitive prim in Primitives)
            {
                prim.Dispose();
            }
        }

        public List<Primitive> Primitives { get; set; }
        public List<bool> DrawPrimitives { get; set; }
        public Material Material { get; set; }
        public string EffectName { get; set; }
        public string Technique { get; set; }
        public Matrix World { get; set; }
        public Vector4 Colour { get; set; }
        public bool OffsetWorld { get; set; }

        public void Draw(GameWorld world)
        {
            if (!world.Effects.ContainsKey(EffectName)) return;

            Effect effect = world.Effects[EffectName];
            effect.CurrentTechnique = effect.Techniques[Technique];
            // World is copied into a local because SetWorldMatrix takes a ref argument, and a
            // property cannot be passed by ref.
            Matrix worldMatrix = World;
            world.SetWorldMatrix(ref worldMatrix, effect, OffsetWorld);
            
            if (EffectName == "PointLight")
            {
                effect.Parameters["MaterialColour"].SetValue(Colour);
            }
            else
            {
                effect.Parameters["TextureEnabled"].SetValue(false);
                effect.Parameters["Colour"].SetValue(Colour);
            }

            Material.SetMaterialRenderStates(effect.GraphicsDevice);

            // Stopping at the shorter list means a primitive without a flag is skipped rather than
            // causing a throw. SetDrawAllPrimitives rebuilds the flags so they match Primitives
            // one for one.
            for (int i = 0; i < DrawPrimitives.Count && i < Primitives.Count; i ++)
            {
                if (DrawPrimitives[i])
                {
                    Primitives[i].Draw(effect);
                }
            }
        }

        public void SetDrawAllPrimitives(bool draw)
        {
            DrawPrimitives.Clear();
            for (int i = 0; i < Primitives.Count; i++)
            {
                DrawPrimitives.Add(draw);
            }
        }

        /// <summary>
        /// Fills the copy through Primitive.Copy and copies each primitive's flag, so
        /// DrawPrimitives must have at least as many entries as Primitives. The copy gets a new
        /// Material rather than this command's, and OffsetWorld keeps the constructor's value of
        /// true.
        /// </summary>
        public RenderCommand CopyPrimitives()
        {
            RenderCommand command = new RenderCommand();
            for (int i = 0; i < Primitives.Count; i++)
            {
                command.Primitives.Add(Primitives[i].Copy());
                command.DrawPrimitives.Add(DrawPrimitives[i]);
            }
            command.Material = new Material();
            command.EffectName = EffectName;
            command.Technique = Technique;
            command.World = World;
            command.Colour = Colour;
            return command;
        }
    }
}
