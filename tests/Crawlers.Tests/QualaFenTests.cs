/*
 * Checks the QualaFen serialisers by round trips through in-memory streams. The binary reader and
 * writer are tested with each primitive in both byte orders. The Node test saves and reloads a
 * small tree. The NamedBinaryTag test hand-writes a tagged compound and checks the parsed names,
 * values and nesting, along with the null and error results for bad input.
 */
using System;
using System.IO;
using QualaFen;
using Xunit;

namespace Crawlers.Tests
{
    public class QualaFenTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StreamsReadBackWhatTheyWriteInEitherByteOrder(bool bigEndian)
        {
            MemoryStream stream = new MemoryStream();
            BinaryStreamWriter writer = new BinaryStreamWriter(stream) { BigEndian = bigEndian };
            // The first value written is the short -2, which is 0xFFFE. Big-endian order puts 0xFF
            // first and little-endian order puts 0xFE first, and the byte check relies on this.
            writer.Write((short)-2); writer.Write((ushort)65000); writer.Write(-70000); writer.Write(4000000000u);
            writer.Write(-5L); writer.Write(1.5f); writer.Write(2.25); writer.Write(true); writer.Write("abc");
            byte[] bytes = stream.ToArray();
            Assert.Equal(bigEndian ? 0xFF : 0xFE, bytes[0]);

            BinaryStreamReader reader = new BinaryStreamReader(new MemoryStream(bytes)) { BigEndian = bigEndian };
            Assert.Equal(-2, reader.ReadShort());
            Assert.Equal(65000, reader.ReadUShort());
            Assert.Equal(-70000, reader.ReadInt());
            Assert.Equal(4000000000u, reader.ReadUInt());
            Assert.Equal(-5L, reader.ReadLong());
            Assert.Equal(1.5f, reader.ReadFloat());
            Assert.Equal(2.25, reader.ReadDouble());
            Assert.True(reader.ReadBool());
            // The string is read back by a fixed count of 3 characters, so Write(string) adds no
            // length prefix.
            Assert.Equal("abc", reader.ReadString(3));
            // Every byte has been read by this point, so one more int runs past the end.
            Assert.Throws<EndOfStreamException>(() => reader.ReadInt());
        }

        [Fact]
        public void NodeTreesSaveAndLoad()
        {
            Node root = new Node(1);
            root.AddChild(new StringNode(2) { Value = "light" });
            root.AddChild(new IntNode(3) { Value = 42 });
            MemoryStream stream = new MemoryStream();
            Node.Save(stream, root);
            stream.Position = 0;

            // The loaded root keeps its ID and both children, and the child values show up in its
            // ToString text.
            Node loaded = Node.Load(stream);
            Assert.Equal(1, loaded.ID);
            Assert.Equal(2, loaded.ChildCount);
            Assert.Contains("value: \"light\"", loaded.ToString());
            Assert.Contains("42", loaded.ToString());
        }

        [Fact]
        public void NamedBinaryTagsReadACompoundOfTags()
        {
            MemoryStream stream = new MemoryStream();
            BinaryStreamWriter w = new BinaryStreamWriter(stream) { BigEndian = true };
            // Each name is a big-endian short length followed by the raw characters, and the
            // title's string value is written the same way.
            void Name(string name) { w.Write((short)name.Length); w.Write(name); }
            // Each tag is a type byte, a name and then its payload. The byte array carries a count
            // of 3. The list carries an element type byte and a count of 2 before its two bytes, 7
            // and 9.
            w.Write((byte)0x0A); Name("level");
            w.Write((byte)0x03); Name("size"); w.Write(32);
            w.Write((byte)0x08); Name("title"); Name("Spiral");
            w.Write((byte)0x07); Name("cells"); w.Write(3); w.Write(new byte[] { 1, 2, 3 });
            w.Write((byte)0x09); Name("flags"); w.Write((byte)0x01); w.Write(2);
            w.Write((byte)7); w.Write((byte)9);
            // A nested compound named "lair" holds a single short x of 5, and its own 0 byte
            // closes it before the final 0 byte closes the root.
            w.Write((byte)0x0A); Name("lair"); w.Write((byte)0x02); Name("x"); w.Write((short)5); w.Write((byte)0);
            w.Write((byte)0);
            stream.Position = 0;

            TagCompound root = NamedBinaryTag.Load(stream);
            Assert.Equal("level", root.Name);
            Assert.Equal(new[] { "size", "title", "cells", "flags", "lair" }, root.Tags.ConvertAll(t => t.Name));
            // Tag values and child lists are read by property name through reflection.
            object Get(NamedTag tag, string property) { return tag.GetType().GetProperty(property).GetValue(tag); }
            Assert.Equal("Spiral", Get(root.Tags[1], "Value"));
            Assert.Equal(2, ((System.Collections.IList)Get(root.Tags[3], "Tags")).Count);
            Assert.Single(((TagCompound)root.Tags[4]).Tags);

            // A stream holding only a 0x03 type byte yields null instead of a compound.
            Assert.Null(NamedBinaryTag.Load(new MemoryStream(new byte[] { 0x03 })));
            // This is a compound with an empty name whose child has type 0x0C, which the reader
            // rejects.
            MemoryStream unknown = new MemoryStream(new byte[] { 0x0A, 0, 0, 0x0C, 0, 0 });
            Assert.Throws<FormatException>(() => NamedBinaryTag.Load(unknown));
        }
    }
}
