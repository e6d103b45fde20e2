/*
 * Deletes count bytes at pos from a seekable, readable and writable stream. It copies the bytes
 * after the gap down in chunks of up to 8192, then shortens the stream and leaves the position at
 * pos.
 */
using System;
using System.IO;

namespace sollavex.sip
{
	public static class StreamHelpers
        {
            public static void RemoveSpaceFromStream(Stream strm, long pos, long count)
            {
                if (!strm.CanSeek)
                {
                    throw new ArgumentException("Stream does not support seeking.");
                }

                if (!strm.CanRead)
                {
                    throw new ArgumentException("Stream does not support reading.");
                }

                if (!strm.CanWrite)
                {
                    throw new ArgumentException("Stream does not support writing.");
                }

                long defbuflen = 8192;
                long cplen = 0;
                byte[] buf = new byte[defbuflen];

                // Each pass reads from p + count and writes at p. len runs from p to the end, so
                // the last chunk may ask for more than remains, and whatever lands past the new
                // end is cut by SetLength. Length 20, pos 5, count 3: one pass moves bytes 8-19 to
                // 5-16, then the length becomes 17 and the position 5.
                for (long p = pos; true; p += cplen)
                {
                    long len = (strm.Length - p);

                    if (len <= 0)
                    {
                        break;
                    }

                    if (len < defbuflen)
                    {
                        // Shrinks only for the final chunk.
                        defbuflen = len;
                    }

                    strm.Position = p + count;

                    strm.Read(buf, 0, (int)defbuflen);

                    strm.Position = p;

                    strm.Write(buf, 0, (int)defbuflen);

                    cplen = defbuflen;
                }

                strm.SetLength(strm.Length - count);
                strm.Position = pos;
            }
        }
}
