namespace BranoVex.IO.Compression
{
	/// <summary>
	/// The part of a byte array that is still to be encoded: Count bytes from StartIndex on.
	/// </summary>
	internal class DeflateInput
	{
		internal byte[] Buffer { get; set; }

		internal int StartIndex { get; set; }

		internal int Count { get; set; }

		internal void ConsumeBytes(int n)
		{
			StartIndex += n;
			Count -= n;
		}
	}
}
