// Stand-in for the miniLZO library the SIP stack calls (not part of this project): LZO1X through
// the IronCompress package. The original length leads the block, as LZO needs it to decompress.
using System;
using IronCompress;

namespace compression.lzo
{
	public static class MiniLZO
	{
		private static readonly Iron s_iron = new Iron();

		public static byte[] Compress(byte[] src)
		{
			using (IronCompressResult r = s_iron.Compress(Codec.LZO, src))
			{
				Span<byte> data = r.AsSpan();
				byte[] dst = new byte[4 + data.Length];
				BitConverter.GetBytes(src.Length).CopyTo(dst, 0);
				data.CopyTo(new Span<byte>(dst, 4, data.Length));
				return dst;
			}
		}

		public static byte[] Decompress(byte[] src)
		{
			using (IronCompressResult r = s_iron.Decompress(Codec.LZO, new ReadOnlySpan<byte>(src, 4, src.Length - 4), BitConverter.ToInt32(src, 0)))
			{
				return r.AsSpan().ToArray();
			}
		}
	}
}
