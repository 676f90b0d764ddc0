/*
 * Checks that CopyEncoder, asked for a final block, writes the whole input as a deflate stream
 * that .NET's DeflateStream inflates back to the same bytes, and that it consumes all of the
 * input.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using BranoVex.IO.Compression;
using Xunit;

namespace Zallezo.Tests
{
    public class CopyEncoderTests
    {
        [Fact]
        public void FinalStoredBlockInflatesToTheInput()
        {
            byte[] text = Encoding.UTF8.GetBytes("Zallezo stores this block as it is.");
            DeflateInput input = new DeflateInput { Buffer = text, StartIndex = 0, Count = text.Length };
            byte[] buffer = new byte[256];
            OutputBuffer output = new OutputBuffer(buffer);

            new CopyEncoder().GetBlock(input, output, true);

            // Only the first BytesWritten bytes form the stream; the rest of the 256 byte buffer
            // stays zero and is left out.
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(buffer, 0, output.BytesWritten), CompressionMode.Decompress))
            using (MemoryStream inflated = new MemoryStream())
            {
                inflate.CopyTo(inflated);
                Assert.Equal(text, inflated.ToArray());
            }
            Assert.Equal(0, input.Count);
        }
    }
}
