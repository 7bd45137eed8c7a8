/*
 * Reads fixed-size numbers, booleans, raw byte blocks and one-byte-per-character strings from a
 * stream. Each numeric read fills the shared scratch buffer through ReadFully, reorders it with
 * EnsureBufferEndianess, then decodes it with BitConverter, so BigEndian must be set before the
 * reads it should affect. A short read ends in EndOfStreamException rather than a partial value.
 */
using System;
using System.IO;
using System.Text;

namespace QualaFen
{
	public class BinaryStreamReader
	{
		private const int BOOL_SIZE = 1;
		private const int SHORT_SIZE = 2;
		private const int INT_SIZE = 4;
		private const int LONG_SIZE = 8;
		private const int FLOAT_SIZE = 4;
		private const int DOUBLE_SIZE = 8;

		private Stream stream;
		/// <summary>
		/// Scratch space for every fixed-size read; eight bytes fits the largest type, and each
		/// read overwrites it.
		/// </summary>
		private byte[] buffer=new byte[8];

		/// <summary>
		/// False by default, meaning little-endian input.
		/// </summary>
		public bool BigEndian { get; set; }

		public BinaryStreamReader(Stream stream)
		{
			this.stream = stream;
		}

		public byte ReadByte()
		{
			int value = stream.ReadByte();
			if (value < 0)
				throw new EndOfStreamException();
			return (byte)value;
		}

		public byte[] ReadBytes(int count)
		{
			EnsureAvailable(count);
			if (stream.CanSeek)
			{
				byte[] data = new byte[count];
				ReadFully(data, count);
				return data;
			}
			// A non-seekable stream cannot report its length, so the data is gathered in chunks of
			// at most 4096 bytes instead of allocating count bytes up front; for count 10000 the
			// reads ask for 4096, 4096, then 1808 bytes.
			using (MemoryStream data = new MemoryStream())
			{
				byte[] chunk = new byte[Math.Min(count, 4096)];
				int remaining = count;
				while (remaining > 0)
				{
					int read = stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
					if (read <= 0)
						throw new EndOfStreamException();
					data.Write(chunk, 0, read);
					remaining -= read;
				}
				return data.ToArray();
			}
		}

		public bool ReadBool()
		{
			ReadFully(buffer, BOOL_SIZE);
			// Any non-zero byte decodes as true.
			return BitConverter.ToBoolean(buffer, 0);
		}

		public short ReadShort()
		{
			ReadFully(buffer, SHORT_SIZE);
			EnsureBufferEndianess(SHORT_SIZE);
			return BitConverter.ToInt16(buffer, 0);
		}

		public ushort ReadUShort()
		{
			ReadFully(buffer, SHORT_SIZE);
			EnsureBufferEndianess(SHORT_SIZE);
			return BitConverter.ToUInt16(buffer, 0);
		}

		public int ReadInt()
		{
			ReadFully(buffer, INT_SIZE);
			EnsureBufferEndianess(INT_SIZE);
			return BitConverter.ToInt32(buffer, 0);
		}

		public uint ReadUInt()
		{
			ReadFully(buffer, INT_SIZE);
			EnsureBufferEndianess(INT_SIZE);
			return BitConverter.ToUInt32(buffer, 0);
		}

		public long ReadLong()
		{
			ReadFully(buffer, LONG_SIZE);
			EnsureBufferEndianess(LONG_SIZE);
			return BitConverter.ToInt64(buffer, 0);
		}

		public ulong ReadULong()
		{
			ReadFully(buffer, LONG_SIZE);
			EnsureBufferEndianess(LONG_SIZE);
			return BitConverter.ToUInt64(buffer, 0);
		}

		public float ReadFloat()
		{
			ReadFully(buffer, FLOAT_SIZE);
			EnsureBufferEndianess(FLOAT_SIZE);
			return BitConverter.ToSingle(buffer, 0);
		}

		public double ReadDouble()
		{
			ReadFully(buffer, DOUBLE_SIZE);
			EnsureBufferEndianess(DOUBLE_SIZE);
			return BitConverter.ToDouble(buffer, 0);
		}

		public string ReadString()
		{
			// The one-byte prefix limits strings read this way to 255 characters.
			int length=ReadByte();
			return ReadString(length);
		}

		public string ReadString(int length)
		{
			EnsureAvailable(length);
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < length; i++)
			{
				int value = stream.ReadByte();
				if (value < 0)
					throw new EndOfStreamException();
				// Each byte becomes the char with the same code, 0 to 255, with no text decoding.
				builder.Append((char)value);
			}
			return builder.ToString();
		}

		private void EnsureAvailable(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			// Non-seekable streams skip this check and fail later inside the read loops instead.
			if (stream.CanSeek && count > stream.Length - stream.Position)
				throw new EndOfStreamException();
		}

		private void ReadFully(byte[] target, int count)
		{
			int offset = 0;
			while (offset < count)
			{
				// Stream.Read may return fewer bytes than asked, so the loop continues at the new
				// offset until count bytes arrive.
				int read = stream.Read(target, offset, count - offset);
				if (read <= 0)
					throw new EndOfStreamException();
				offset += read;
			}
		}

		private void EnsureBufferEndianess(int typeSize)
		{
			// Reverses when host order differs from the requested order: with BigEndian true on a
			// little-endian host, bytes 00 01 become 01 00 and ToInt16 yields 1.
			if ((BitConverter.IsLittleEndian == false && BigEndian == false) ||
				(BitConverter.IsLittleEndian == true && BigEndian == true))
				Array.Reverse(buffer, 0, typeSize);
		}
	}
}
