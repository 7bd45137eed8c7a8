/*
 * Parses a tree of typed, optionally named tags from a big-endian stream. Load checks that the
 * first byte is the compound type and hands the reader to TagCompound, which reads type bytes
 * until a zero and lets ReadNamedTag pick the class for each. Every class reads its name through
 * the NamedTag constructor first and its value afterwards, so the stream is consumed strictly in
 * order. Lists and compounds recurse through ReadNamedTag.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QualaFen
{
	public class NamedBinaryTag
	{
		public static TagCompound Load(Stream stream)
		{
			// Tag data is big-endian, unlike the little-endian default used by Node.
			BinaryStreamReader reader = new BinaryStreamReader(stream) { BigEndian = true };
			byte tagType = reader.ReadByte();
			if (tagType != TagCompound.TAG_TYPE)
			{
				// A stream that does not start with a compound yields null instead of an
				// exception; the one byte read is already consumed.
				return null;
			}

			return new TagCompound(reader);
		}
	}

	public class NamedTag
	{
		/// <summary>
		/// List elements carry no name, so they pass named false and start directly with their
		/// value.
		/// </summary>
		public NamedTag(BinaryStreamReader reader, bool named = true)
		{
			if (!named)
				return;
			// The name is a signed 16-bit length followed by that many single-byte characters; a
			// negative length makes ReadString throw ArgumentOutOfRangeException.
			short nameLength = reader.ReadShort();
			Name = reader.ReadString(nameLength);
		}				  
		public byte TagType { get; private set; }
		public string Name { get; set; }

		public static NamedTag ReadNamedTag(BinaryStreamReader reader, byte tagType, bool named = true)
		{
			switch (tagType)
			{
				// Type 0 is the end marker; TagCompound stops before calling here, so null only
				// reaches a list whose element type is 0.
				case 0:
					return null;
				case TagByte.TAG_TYPE:
					return new TagByte(reader, named);
				case TagShort.TAG_TYPE:
					return new TagShort(reader, named);	
				case TagInt.TAG_TYPE:
					return new TagInt(reader, named);
				case TagLong.TAG_TYPE:
					return new TagLong(reader, named);	
				case TagFloat.TAG_TYPE:
					return new TagFloat(reader, named);
				case TagDouble.TAG_TYPE:
					return new TagDouble(reader, named);	
				case TagByteArray.TAG_TYPE:
					return new TagByteArray(reader, named);
				case TagString.TAG_TYPE:
					return new TagString(reader, named);	
				case TagList.TAG_TYPE:
					return new TagList(reader, named);
				case TagCompound.TAG_TYPE:
					return new TagCompound(reader, named);
					
			}
			// Unknown type bytes throw FormatException.
			throw new FormatException("Unrecognised  tag type "+tagType);
		}
	}
	internal class TagByte : NamedTag
	{
		public const byte TAG_TYPE = 0x01;

		public TagByte(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Value = reader.ReadByte();
		}
		public byte Value { get; private set; }
	}

	internal class TagShort : NamedTag
	{
		public const byte TAG_TYPE = 0x02;

		public TagShort(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Value = reader.ReadShort();
		}
		public short Value { get; private set; }
	}

	internal class TagInt : NamedTag
	{
		public const byte TAG_TYPE = 0x03;

		public TagInt(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Value = reader.ReadInt();
		}
		public int Value { get; private set; }
	}

	internal class TagLong : NamedTag
	{
		public const byte TAG_TYPE = 0x04;

		public TagLong(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Value = reader.ReadLong();
		}
		public long Value { get; private set; }
	}

	internal class TagFloat : NamedTag
	{
		public const byte TAG_TYPE = 0x05;

		public TagFloat(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Value = reader.ReadFloat();
		}
		public float Value { get; private set; }
	}

	internal class TagDouble : NamedTag
	{
		public const byte TAG_TYPE = 0x06;

		public TagDouble(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Value = reader.ReadDouble();
		}
		public double Value { get; private set; }
	}

	internal class TagByteArray : NamedTag
	{
		public const byte TAG_TYPE = 0x07;

		public TagByteArray(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			// A negative length from the stream makes ReadBytes throw ArgumentOutOfRangeException.
			Length = reader.ReadInt();
			Data = reader.ReadBytes(Length);
		}
		public int Length { get; private set; }
		public byte[] Data { get; private set; }
	}

	internal class TagString : NamedTag
	{
		public const byte TAG_TYPE = 0x08;

		public TagString(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Length = reader.ReadShort();
			Value = reader.ReadString(Length);
		}
		public short Length { get; private set; }
		public string Value { get; private set; }
	}

	internal class TagList : NamedTag
	{
		public const byte TAG_TYPE = 0x09;

		public TagList(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			// Every element shares this one type byte, read once before the 32-bit count.
			TagID = reader.ReadByte();
			Length = reader.ReadInt();
			Tags = new List<NamedTag>();
			// A count of zero or less reads no elements.
			for (int i = 0; i < Length; i++)
			{
				Tags.Add(NamedTag.ReadNamedTag(reader, TagID, false));	
			}
		}
		public byte TagID { get; private set;}
		public int Length { get; private set;}
		public List<NamedTag> Tags { get; private set;}
	}

	public class TagCompound : NamedTag
	{
		public const byte TAG_TYPE = 0x0A;

		public TagCompound(BinaryStreamReader reader, bool named = true) : base(reader, named)
		{
			Tags = new List<NamedTag>();
			bool done = false;
			// Children are read until a zero type byte; running out of stream first throws
			// EndOfStreamException.
			while (!done)
			{
				byte tagType = reader.ReadByte();
				if (tagType != 0)
				{
					Tags.Add(NamedTag.ReadNamedTag(reader, tagType));	
				}
				else
				{
					done = true;
				}
			}
				
		}
		public List<NamedTag> Tags { get; private set; }
	}
}
