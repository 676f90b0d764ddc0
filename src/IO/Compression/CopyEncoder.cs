using System.Runtime;
using System;

namespace BranoVex.IO.Compression
{
	/// <summary>
	/// CopyEncoder works like a "dummy encoder", it just copies the block as is (without any compression)
	/// </summary>
	internal class CopyEncoder
	{
		// we have to reserve space for 5 bytes for remaining empty space in buffer, when block is not the last block
		// this is safe enough, because remaining space in buffer is quite large 65k and we just reserve 5 bytes ...
		private const int PaddingSize = 5;
		/// <summary>
		/// The stored-block LEN field is 16 bits, so with the padding a block carries at most 65531
		/// bytes.
		/// </summary>
		private const int MaxUncompressedBlockSize = 65536;


		public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
		{
			int postedLen = 0;


			if (input != null)
			{
				// Limits the block to what fits in the output after the header padding. A null
				// input writes an empty block (LEN 0, NLEN 0xFFFF).
				postedLen = Math.Min(input.Count,
				                     (output.FreeBytes - PaddingSize - output.BitsInBuffer));
				if (postedLen > CopyEncoder.MaxUncompressedBlockSize - PaddingSize)
				{
					postedLen = CopyEncoder.MaxUncompressedBlockSize - PaddingSize;
				}

			}

			// Write the block
			if (isFinal)
			{
				// Three header bits: the final flag, then block type 00 for stored.
				output.WriteBits(3, 1);
			}
			else
			{
				output.WriteBits(3, 0);
			}
			output.FlushBits(); //since we just changed our position manually

			WriteLenNLen((ushort) postedLen, output);

			if ((input != null) && (postedLen > 0))
			{
				output.WriteBytes(input.Buffer, input.StartIndex, postedLen);
				input.ConsumeBytes(postedLen);
			}
		}


		void WriteLenNLen (ushort len, OutputBuffer output)
		{
			output.WriteUInt16(len);
			// NLEN is the one's complement of LEN, e.g. LEN 0x0005 gives NLEN 0xFFFA. The ushort
			// cast keeps the low 16 bits of the int result.
			var nlen = ~len;		// Use C# ~ operator
			output.WriteUInt16((ushort)nlen);
		}
	}
}
