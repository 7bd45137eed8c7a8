// Stands in for XACT's authoring tool, which runs only on Windows: writes the game's audio project
// as silent placeholder banks in the formats that MonoGame's AudioEngine (.xgs), SoundBank (.xsb)
// and WaveBank (.xwb) read. Every cue plays one short silent wave; the cue variables Pitch and
// CueVolume drive the sound's pitch and volume through RPC curves.
//
//     dotnet run --project stubs/XactBanks -- 005_Crawlers/Content/Audio
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

static class XactBanks
{
    const string WaveBankName = "Wave Bank";

    // (cue, category index, name of the cue variable that drives the sound, or null)
    static readonly (string Name, int Category, string Variable)[] Cues =
    {
        ("MenuSelect", 0, null), ("MenuMove", 0, null), ("Digging", 0, null), ("Collecting", 0, null),
        ("CollectionComplete", 0, null), ("Building", 0, null), ("PlayerDeath", 0, null),
        ("QueenAmbient", 0, null), ("QueenDeath", 0, null), ("SeekerAmbient", 0, null),
        ("SeekerDeath", 0, null), ("Growl", 0, "Pitch"), ("LevelComplete", 0, null),
        ("LevelFailed", 0, null), ("SeekingLight_BassLine", 1, "CueVolume"),
        ("SeekingLight_Strings", 1, "CueVolume"), ("SeekingLight_Drone", 1, "CueVolume"),
    };

    static readonly string[] Categories = { "Default", "Music" };

    // Cue-instance variables (flag 4); Pitch and CueVolume are public (flag 1), the two that
    // Cue.Apply3D sets are reserved (flag 8).
    static readonly (string Name, byte Flags, float Init, float Min, float Max)[] Variables =
    {
        ("Distance", 4 | 8, 0, 0, float.MaxValue), ("OrientationAngle", 4 | 8, 0, -180, 180),
        ("Pitch", 4 | 1, 0, -100, 100), ("CueVolume", 4 | 1, 100, 0, 100),
    };

    // (variable index, parameter: 0 volume in hundredths of a dB, 1 pitch in thousandths, points)
    static readonly (int Variable, ushort Parameter, (float Position, float Value)[] Points)[] Curves =
    {
        (2, 1, new[] { (-100f, -1000f), (100f, 1000f) }),
        (3, 0, new[] { (0f, -9600f), (100f, 0f) }),
    };

    const byte ZeroDecibels = 180;

    /// <summary>
    /// Unlike XACT's build tool, which compiles a .xap project and its recorded wave files, this
    /// reads no input and writes the same three banks from the tables above every time, into the
    /// folder given as the first argument or else the current folder.
    /// </summary>
    static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : ".";
        Directory.CreateDirectory(folder);
        uint[] curveOffsets;
        File.WriteAllBytes(Path.Combine(folder, "DungeonAudio.xgs"), GlobalSettings(out curveOffsets));
        File.WriteAllBytes(Path.Combine(folder, "Sound Bank.xsb"), SoundBank(curveOffsets));
        File.WriteAllBytes(Path.Combine(folder, "Wave Bank.xwb"), WaveBank());
        return 0;
    }

    static byte[] GlobalSettings(out uint[] curveOffsets)
    {
        var w = new Writer();
        w.U32(0x46534758); // "XGSF"
        w.U16(46); w.U16(42); w.U16(0); w.U32(0); w.U32(0); w.U8(1);
        w.U16((ushort)Categories.Length); w.U16((ushort)Variables.Length);
        w.U16(0); w.U16(0);
        w.U16((ushort)Curves.Length); w.U16(0); w.U16(0);
        int categoriesAt = w.Slot(), variablesAt = w.Slot();
        w.U32(0); w.U32(0); w.U32(0); w.U32(0);
        int categoryNamesAt = w.Slot(), variableNamesAt = w.Slot(), curvesAt = w.Slot();
        w.U32(0); w.U32(0);

        w.Fill(categoriesAt);
        foreach (string _ in Categories)
        {
            w.U8(255); w.U16(0); w.U16(0); w.U8(0); w.U16(0xFFFF); w.U8(ZeroDecibels); w.U8(2);
        }
        w.Fill(variablesAt);
        foreach (var v in Variables)
        {
            w.U8(v.Flags); w.F32(v.Init); w.F32(v.Min); w.F32(v.Max);
        }
        w.Fill(categoryNamesAt);
        foreach (string name in Categories) w.Text(name);
        w.Fill(variableNamesAt);
        foreach (var v in Variables) w.Text(v.Name);
        w.Fill(curvesAt);
        curveOffsets = new uint[Curves.Length];
        for (int i = 0; i < Curves.Length; i++)
        {
            curveOffsets[i] = (uint)w.Position;
            w.U16((ushort)Curves[i].Variable); w.U8((byte)Curves[i].Points.Length); w.U16(Curves[i].Parameter);
            foreach (var p in Curves[i].Points)
            {
                w.F32(p.Position); w.F32(p.Value); w.U8(0);
            }
        }
        return w.ToArray();
    }

    static byte[] SoundBank(uint[] curveOffsets)
    {
        var w = new Writer();
        w.U32(0x4B424453); // "SDBK"
        w.U16(46); w.U16(43); w.U16(0); w.U32(0); w.U32(0); w.U8(1);
        w.U16((ushort)Cues.Length); w.U16(0); w.U16(0xFFFF); w.U16((ushort)Cues.Length);
        w.U8(1); w.U16((ushort)Cues.Length);
        byte[] names = Encoding.UTF8.GetBytes(string.Join("\0", Array.ConvertAll(Cues, c => c.Name)) + "\0");
        w.U16((ushort)names.Length); w.U16(0);
        int simpleCuesAt = w.Slot();
        w.U32(0xFFFFFFFF);
        int namesAt = w.Slot();
        w.U32(0); w.U32(0xFFFFFFFF); w.U32(0);
        int waveBanksAt = w.Slot();
        w.U32(0xFFFFFFFF); w.U32(0xFFFFFFFF); w.U32(0);

        w.Fill(waveBanksAt);
        w.Bytes(Encoding.UTF8.GetBytes(WaveBankName.PadRight(64, '\0')));
        w.Fill(namesAt);
        w.Bytes(names);

        w.Fill(simpleCuesAt);
        var soundSlots = new int[Cues.Length];
        for (int i = 0; i < Cues.Length; i++)
        {
            w.U8(4);
            soundSlots[i] = w.Slot();
        }
        for (int i = 0; i < Cues.Length; i++)
        {
            w.Fill(soundSlots[i]);
            int curve = Cues[i].Variable == null ? -1 : Array.FindIndex(Curves, c => Variables[c.Variable].Name == Cues[i].Variable);
            w.U8((byte)(curve < 0 ? 0 : 2));
            w.U16((ushort)Cues[i].Category); w.U8(ZeroDecibels); w.U16(0); w.U8(0); w.U16(0);
            w.U16(0); w.U8(0); // track 0 of wave bank 0
            if (curve >= 0)
            {
                w.U16(2 + 1 + 4); w.U8(1); w.U32(curveOffsets[curve]);
            }
        }
        return w.ToArray();
    }

    static byte[] WaveBank()
    {
        const int Rate = 22050, Channels = 1, BlockAlign = 2;
        // The one wave is 22050 / 10 * 2 = 4410 zero bytes, a tenth of a second of 16-bit mono at
        // 22050 Hz, and every cue points at it as track 0.
        byte[] silence = new byte[Rate / 10 * BlockAlign];

        var w = new Writer();
        w.U32(0x444E4257); // "WBND"
        w.U32(46); w.U32(44);
        var segments = new int[5];
        for (int i = 0; i < 5; i++)
        {
            segments[i] = w.Slot();
            w.U32(0);
        }

        w.Fill(segments[0]);
        int bankStart = w.Position;
        w.U32(0); w.U32(1);
        w.Bytes(Encoding.UTF8.GetBytes(WaveBankName.PadRight(64, '\0')));
        w.U32(24); w.U32(0); w.U32(4);
        w.SetU32(segments[0] + 4, (uint)(w.Position - bankStart));

        w.Fill(segments[1]);
        int format = 0 | (Channels << 2) | (Rate << 5) | (BlockAlign << 23) | (1 << 31);
        w.U32(0); w.U32((uint)format); w.U32(0); w.U32((uint)silence.Length); w.U32(0); w.U32(0);
        w.SetU32(segments[1] + 4, 24);

        w.Fill(segments[4]);
        w.Bytes(silence);
        w.SetU32(segments[4] + 4, (uint)silence.Length);
        return w.ToArray();
    }

    /// <summary>Little-endian writer whose offset slots are filled in once their target is known.</summary>
    class Writer
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public Writer() { writer = new BinaryWriter(stream); }

        public int Position { get { return (int)stream.Position; } }
        public void U8(byte v) { writer.Write(v); }
        public void U16(ushort v) { writer.Write(v); }
        public void U32(uint v) { writer.Write(v); }
        public void F32(float v) { writer.Write(v); }
        public void Bytes(byte[] v) { writer.Write(v); }
        public void Text(string v) { writer.Write(Encoding.UTF8.GetBytes(v + "\0")); }

        public int Slot()
        {
            int at = Position;
            U32(0);
            return at;
        }

        public void Fill(int slot) { SetU32(slot, (uint)Position); }

        public void SetU32(int at, uint value)
        {
            long here = stream.Position;
            stream.Position = at;
            writer.Write(value);
            stream.Position = here;
        }

        public byte[] ToArray() { return stream.ToArray(); }
    }
}
