// Part of the stand-in for the game's effects (MonoGame's effect compiler needs Windows): the
// content reader named by the .xnb files that stubs/EffectPacker writes, and the effect it makes.
// Before each pass it does what XNA's effects did and MonoGame's don't: the members of an array of
// structures (lights[i].position, ...) reach the shader through the parameters "lights.position",
// ..., and a texture parameter whose semantic names a sampler register ("s1") takes the texture
// that the device holds there.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlaceholderEffects
{
    public class PlaceholderEffectReader : ContentTypeReader<Effect>
    {
        protected override Effect Read(ContentReader input, Effect existingInstance)
        {
            byte[] code = input.ReadBytes(input.ReadInt32());
            IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new PlaceholderEffect(service.GraphicsDevice, code) { Name = input.AssetName };
        }
    }

    public class PlaceholderEffect : Effect
    {
        public PlaceholderEffect(GraphicsDevice device, byte[] code) : base(device, code) { }

        protected override void OnApply()
        {
            foreach (EffectParameter parameter in Parameters)
            {
                if (parameter.ParameterType == EffectParameterType.Texture2D && parameter.Semantic.StartsWith("s"))
                    parameter.SetValue(GraphicsDevice.Textures[int.Parse(parameter.Semantic.Substring(1))]);
                else if (parameter.Elements.Count > 0 && parameter.Elements[0].StructureMembers.Count > 0)
                    FlattenMembers(parameter);
            }
        }

        void FlattenMembers(EffectParameter structures)
        {
            foreach (EffectParameter member in structures.Elements[0].StructureMembers)
            {
                EffectParameter flat = Parameters[structures.Name + "." + member.Name];
                if (flat == null)
                    continue;
                Vector4[] values = new Vector4[structures.Elements.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    float[] v = structures.Elements[i].StructureMembers[member.Name].GetValueSingleArray();
                    values[i] = new Vector4(v[0], v.Length > 1 ? v[1] : 0, v.Length > 2 ? v[2] : 0, v.Length > 3 ? v[3] : 0);
                }
                flat.SetValue(values);
            }
        }
    }
}
