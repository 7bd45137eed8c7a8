/*
 * Writes values to a stream in the byte order chosen by BigEndian, mirroring BinaryStreamReader.
 * Each numeric overload takes BitConverter's host-order bytes, reverses them when needed, and
 * writes them in one call.
 */
using System;
using System.IO;

namespace QualaFen
{
	public class BinaryStreamWriter
	{
		private Stream stream;

		/// <summary>
		/// False by default, which writes little-endian output.
		/// </summary>
		public bool BigEndian { get; set; }

		public BinaryStreamWriter(Stream stream)
		{
			this.stream = stream;
		}

		public void Write(byte data)
		{
			stream.WriteByte(data);
		}

		public void Write(byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		public void Write(short data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(ushort data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(int data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(uint data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);

		}

		public void Write(long data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(ulong data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(float data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(double data)
		{
			byte[] buffer = BitConverter.GetBytes(data);
			EnsureBufferEndianess(ref buffer);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(bool data)
		{
			// A bool is one byte, 1 for true and 0 for false, and needs no reordering.
			byte[] buffer = BitConverter.GetBytes(data);
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(string data)
		{
			// One byte per character with no length prefix, so whoever reads it must learn the
			// length elsewhere; each char is cast to a byte, keeping only its low eight bits.
			byte[] buffer = new byte[data.Length];
			int i = 0;
			foreach (char c in data)
			{
				buffer[i++] = (byte)c;
			}
			stream.Write(buffer, 0, buffer.Length);
		}


		private void EnsureBufferEndianess(ref byte[] buffer)
		{
			// Same rule as the reader: the whole array is reversed when host order and BigEndian
			// disagree.
			if ((BitConverter.IsLittleEndian == false && BigEndian == false) ||
				(BitConverter.IsLittleEndian == true && BigEndian == true))
				Array.Reverse(buffer);
		}
	}
}
