namespace BranoVex.IO.Compression
{
	/// <summary>
	/// Writes a deflate stream into a byte array: bits go out least significant first, bytes and 16 bit values as they are.
	/// </summary>
	internal class OutputBuffer
	{
		private readonly byte[] buffer;
		private int position;
		private uint bits;
		private int bitCount;

		internal OutputBuffer(byte[] buffer)
		{
			this.buffer = buffer;
		}

		/// <summary>the bytes written so far</summary>
		internal int BytesWritten
		{
			get { return position; }
		}

		internal int FreeBytes
		{
			get { return buffer.Length - position; }
		}

		/// <summary>the bytes that the bits not yet written will take</summary>
		internal int BitsInBuffer
		{
			get { return (bitCount + 7) / 8; }
		}

		internal void WriteBits(int n, uint value)
		{
			bits |= value << bitCount;
			bitCount += n;
			while (bitCount >= 8)
			{
				buffer[position++] = (byte)bits;
				bits >>= 8;
				bitCount -= 8;
			}
		}

		/// <summary>writes the bits left over, padded with zeros to a whole byte</summary>
		internal void FlushBits()
		{
			if (bitCount > 0)
			{
				buffer[position++] = (byte)bits;
			}
			bits = 0;
			bitCount = 0;
		}

		internal void WriteUInt16(ushort value)
		{
			buffer[position++] = (byte)value;
			buffer[position++] = (byte)(value >> 8);
		}

		internal void WriteBytes(byte[] source, int offset, int count)
		{
			System.Array.Copy(source, offset, buffer, position, count);
			position += count;
		}
	}
}
