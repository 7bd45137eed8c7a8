// Stands in for MonoGame's effect compiler (mgfxc), which needs Windows' shader compiler: packs
// the GLSL shaders in Shaders/ into MonoGame's compiled effect format for the OpenGL profile,
// wrapped as the .xnb files that Content.Load<Effect> reads, with every technique and parameter
// that the game sets. The .xnb names the reader in stubs/PlaceholderEffects.
//
//     dotnet run --project stubs/EffectPacker -- 005_Crawlers/Content/Effects
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

static class EffectPacker
{
    const byte Scalar = 0, Vector = 1, Matrix = 2, Object = 3, Struct = 4;
    const byte Void = 0, Single = 3, Texture2D = 7;
    const byte Position = 0, Color = 1, BlendWeight = 7;

    class Param
    {
        public byte Class, Type, Rows, Columns;
        public string Name, Semantic = "";
        public Param[] Elements = new Param[0], Members = new Param[0];
    }

    static Param Value(string name, byte rows, byte columns, byte @class = Vector)
    {
        return new Param { Class = @class, Type = Single, Rows = rows, Columns = columns, Name = name };
    }

    static Param Float(string name) { return Value(name, 1, 1, Scalar); }
    static Param Float4(string name) { return Value(name, 1, 4); }
    static Param Float4x4(string name) { return Value(name, 4, 4, Matrix); }

    static Param Texture(string name, string semantic = "")
    {
        return new Param { Class = Object, Type = Texture2D, Name = name, Semantic = semantic };
    }

    static Param Array(Param element, int count)
    {
        Param array = new Param { Class = element.Class, Type = element.Type, Rows = element.Rows, Columns = element.Columns, Name = element.Name };
        array.Elements = Enumerable.Range(0, count).Select(i => new Param
        {
            Class = element.Class, Type = element.Type, Rows = element.Rows, Columns = element.Columns,
            Name = "", Members = element.Members,
        }).ToArray();
        return array;
    }

    static Param Structure(string name, params Param[] members)
    {
        return new Param { Class = Struct, Type = Void, Rows = 1, Columns = 1, Name = name, Members = members };
    }

    class Shader
    {
        public bool Vertex;
        public string File;
        public int[] ConstantBuffers = new int[0];
        public (string Name, byte Usage, byte Index)[] Attributes = new (string, byte, byte)[0];
        public (string Name, string Texture)[] Samplers = new (string, string)[0];
    }

    class EffectDescription
    {
        public string Name;
        public List<Param> Parameters = new List<Param>();
        public List<(string Name, string[] Parameters)> ConstantBuffers = new List<(string, string[])>();
        public List<Shader> Shaders = new List<Shader>();
        public List<(string Name, int VertexShader, int PixelShader)> Techniques = new List<(string, int, int)>();
    }

    static IEnumerable<EffectDescription> Effects()
    {
        var point = new EffectDescription { Name = "PointLight" };
        point.Parameters.AddRange(new[]
        {
            Float4x4("World"), Float4x4("View"), Float4x4("Projection"), Float4("MaterialColour"),
            Float4("ambientLightColour"),
            Array(Structure("lights", Float4("position"), Float("falloff"), Float("maxRange"), Float4("colour")), 3),
            Array(Float4("lights.position"), 3), Array(Float4("lights.falloff"), 3),
            Array(Float4("lights.maxRange"), 3), Array(Float4("lights.colour"), 3),
            Float("worldCellSize"), Float("worldGridWidth"), Float("worldGridHeight"), Array(Float("vertexOffsets"), 100),
        });
        point.ConstantBuffers.Add(("vs_uniforms_vec4", new[] { "World", "View", "Projection", "MaterialColour" }));
        point.ConstantBuffers.Add(("ps_uniforms_vec4", new[] { "ambientLightColour", "lights.position", "lights.falloff", "lights.maxRange", "lights.colour" }));
        point.Shaders.Add(new Shader { Vertex = true, File = "PointLight.vs.glsl", ConstantBuffers = new[] { 0 }, Attributes = new[] { ("vs_v0", Position, (byte)0) } });
        point.Shaders.Add(new Shader
        {
            Vertex = true, File = "PointLightInstancing.vs.glsl", ConstantBuffers = new[] { 0 },
            Attributes = new[]
            {
                ("vs_v0", Position, (byte)0), ("vs_v1", BlendWeight, (byte)0), ("vs_v2", BlendWeight, (byte)1),
                ("vs_v3", BlendWeight, (byte)2), ("vs_v4", BlendWeight, (byte)3), ("vs_v5", Color, (byte)0),
            },
        });
        point.Shaders.Add(new Shader { File = "PointLight.ps.glsl", ConstantBuffers = new[] { 1 } });
        point.Techniques.Add(("PointLight", 0, 2));
        point.Techniques.Add(("PointLightWorldGridInstancing", 1, 2));
        yield return point;

        yield return SpriteEffect("Draw2D", new[] { Float("alpha") });
        yield return SpriteEffect("BloomExtract", new[] { Float("BloomThreshold") });
        yield return SpriteEffect("GaussianBlur", new[] { Array(Float("SampleWeights"), 15), Array(Value("SampleOffsets", 1, 2), 15) });
        yield return SpriteEffect("BloomCombine",
            new[] { Float("BloomIntensity"), Float("BaseIntensity"), Float("BloomSaturation"), Float("BaseSaturation") },
            Texture("BaseTexture", "s1"));
    }

    /// <summary>A pixel shader for SpriteBatch, with its texture on sampler 0 and optionally one more.</summary>
    static EffectDescription SpriteEffect(string name, Param[] constants, Param secondTexture = null)
    {
        var effect = new EffectDescription { Name = name };
        effect.Parameters.Add(Texture("Texture"));
        effect.Parameters.AddRange(constants);
        effect.ConstantBuffers.Add(("ps_uniforms_vec4", constants.Select(p => p.Name).ToArray()));
        var shader = new Shader { File = name + ".ps.glsl", ConstantBuffers = new[] { 0 }, Samplers = new[] { ("ps_s0", "Texture") } };
        if (secondTexture != null)
        {
            effect.Parameters.Add(secondTexture);
            shader.Samplers = shader.Samplers.Append(("ps_s1", secondTexture.Name)).ToArray();
        }
        effect.Shaders.Add(shader);
        effect.Techniques.Add((name, -1, 0));
        return effect;
    }

    static int Main(string[] args)
    {
        string output = args.Length > 0 ? args[0] : ".";
        string shaders = Path.Combine(Path.GetDirectoryName(SourceFile()), "Shaders");
        Directory.CreateDirectory(output);
        foreach (EffectDescription effect in Effects())
        {
            byte[] code = Pack(effect, shaders);
            File.WriteAllBytes(Path.Combine(output, effect.Name + ".xnb"), Xnb(code));
        }
        return 0;
    }

    static string SourceFile([CallerFilePath] string path = "") { return path; }

    const int Signature = 0x5846474D; // "MGFX"

    static byte[] Pack(EffectDescription effect, string shaderFolder)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        int Index(string parameter) => effect.Parameters.FindIndex(p => p.Name == parameter);

        w.Write(effect.ConstantBuffers.Count);
        foreach (var buffer in effect.ConstantBuffers)
        {
            int offset = 0;
            var placed = new List<(int Index, int Offset)>();
            foreach (string name in buffer.Parameters)
            {
                placed.Add((Index(name), offset));
                offset += Registers(effect.Parameters[Index(name)]) * 16;
            }
            w.Write(buffer.Name);
            w.Write((short)offset);
            w.Write(placed.Count);
            foreach (var p in placed)
            {
                w.Write(p.Index);
                w.Write((ushort)p.Offset);
            }
        }

        w.Write(effect.Shaders.Count);
        foreach (Shader shader in effect.Shaders)
        {
            byte[] glsl = Encoding.ASCII.GetBytes(File.ReadAllText(Path.Combine(shaderFolder, shader.File)));
            w.Write(shader.Vertex);
            w.Write(glsl.Length);
            w.Write(glsl);
            w.Write((byte)shader.Samplers.Length);
            for (int i = 0; i < shader.Samplers.Length; i++)
            {
                w.Write((byte)0);       // 2D
                w.Write((byte)i);       // texture slot
                w.Write((byte)i);       // sampler slot
                w.Write(false);         // the device's sampler state
                w.Write(shader.Samplers[i].Name);
                w.Write((byte)Index(shader.Samplers[i].Texture));
            }
            w.Write((byte)shader.ConstantBuffers.Length);
            foreach (int buffer in shader.ConstantBuffers)
                w.Write((byte)buffer);
            w.Write((byte)shader.Attributes.Length);
            foreach (var attribute in shader.Attributes)
            {
                w.Write(attribute.Name);
                w.Write(attribute.Usage);
                w.Write(attribute.Index);
                w.Write((short)0);
            }
        }

        WriteParameters(w, effect.Parameters);

        w.Write(effect.Techniques.Count);
        foreach (var technique in effect.Techniques)
        {
            w.Write(technique.Name);
            w.Write(0);                 // annotations
            w.Write(1);                 // one pass
            w.Write("P0");
            w.Write(0);
            w.Write(technique.VertexShader);
            w.Write(technique.PixelShader);
            w.Write(false); w.Write(false); w.Write(false); // the device's blend, depth and rasterizer states
        }
        w.Write(Signature);

        byte[] body = stream.ToArray();
        var effectCode = new MemoryStream();
        var header = new BinaryWriter(effectCode);
        header.Write(Signature);
        header.Write((byte)10);         // format version
        header.Write((byte)0);          // OpenGL profile
        header.Write(BitConverter.ToInt32(System.Security.Cryptography.SHA256.HashData(body), 0));
        header.Write(body);
        return effectCode.ToArray();
    }

    /// <summary>Registers a parameter takes: one per element, row or matrix column.</summary>
    static int Registers(Param p)
    {
        if (p.Elements.Length > 0)
            return p.Elements.Sum(Registers);
        return p.Class == Matrix ? p.Columns : p.Rows;
    }

    static void WriteParameters(BinaryWriter w, IList<Param> parameters)
    {
        w.Write(parameters.Count);
        foreach (Param p in parameters)
        {
            w.Write(p.Class);
            w.Write(p.Type);
            w.Write(p.Name);
            w.Write(p.Semantic);
            w.Write(0);                 // annotations
            w.Write(p.Rows);
            w.Write(p.Columns);
            WriteParameters(w, p.Elements);
            WriteParameters(w, p.Members);
            if (p.Elements.Length == 0 && p.Members.Length == 0 && p.Type == Single)
            {
                // Every float parameter's initial value is zero here; mgfxc writes the defaults
                // declared in the effect's source.
                for (int i = 0; i < p.Rows * p.Columns; i++)
                    w.Write(0f);
            }
        }
    }

    /// <summary>An uncompressed DesktopGL .xnb holding the effect code for the placeholder reader.</summary>
    static byte[] Xnb(byte[] code)
    {
        var content = new MemoryStream();
        var w = new BinaryWriter(content);
        w.Write7BitEncodedInt(1);
        // Effects built by MonoGame's pipeline name its own
        // Microsoft.Xna.Framework.Content.EffectReader here; this file loads only where the Stubs
        // assembly's placeholder reader is present.
        w.Write("PlaceholderEffects.PlaceholderEffectReader, Stubs");
        w.Write(0);                     // reader version
        w.Write7BitEncodedInt(0);       // shared resources
        w.Write7BitEncodedInt(1);       // the asset, read by reader 1
        w.Write(code.Length);
        w.Write(code);

        var xnb = new MemoryStream();
        var x = new BinaryWriter(xnb);
        x.Write(Encoding.ASCII.GetBytes("XNBd"));
        x.Write((byte)5);
        x.Write((byte)0);
        x.Write(10 + (int)content.Length);
        x.Write(content.ToArray());
        return xnb.ToArray();
    }
}
