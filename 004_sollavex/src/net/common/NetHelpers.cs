/*
 * Static helpers for building a filename-friendly unique ID from a GUID, busy-waiting a number of
 * milliseconds, searching byte arrays for a prefix or sub-sequence, parsing ints with a fallback,
 * and converting between strings and bytes at one byte per char. The byte routines take an offset
 * and a length, so they can scan part of a buffer without copying it.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace sollavex.net.common
{
	public static class NetHelpers
	{
        /// <summary>
        /// Returns a UID string suitable for a filename, derived from a UUID and friends
        /// </summary>
        public static string NewUniqueID()
        {
            // A GUID is 16 bytes, so its Base64 text is 24 chars ending in two '=' pads. Dropping
            // the pads and turning '/' into '#' leaves a 22-char name, and '+' is kept.
            string s = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '=')
                    ; //eat
                else if (c == '/')
                    sb.Append('#'); //replace invalid filesystem char
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

		public static void HighPerformanceDelay(int waitms)
		{
            if (waitms <= 0)
                return;
			// Spins on the CPU, re-reading the stopwatch instead of sleeping the thread. Zero or
			// negative waits return at once.
			Stopwatch sw = Stopwatch.StartNew();
            do
            {
            } while (sw.ElapsedMilliseconds < waitms);
            sw.Stop();
            sw = null;
		}

        public static bool StartsWith(byte[] bta, byte[] btafind)
        {
            return StartsWith(bta, 0, bta.Length, btafind);
        }

        /// <summary>
        /// btalen is the count of bytes available from offset, and the needle must fit in it. An
        /// empty needle returns true.
        /// </summary>
        public static bool StartsWith(byte[] bta, int offset, int btalen, byte[] btafind)
        {
            if (btafind.Length > btalen)
                return false;

            for (int k = 0; k < btafind.Length; ++k, ++offset)
            {
                if (bta[offset] != btafind[k])
                    return false;
            }
            return true;
        }

        public static int IndexOf(byte[] bta, byte[] btafind) { return IndexOf(bta, 0, bta.Length, btafind); }

        public static int IndexOf(byte[] bta, int offset, int btalen, byte[] btafind)
        {
            if (btafind.Length > btalen)
                return -1;

            //find a group of n matching bytes; n = size of find group
            int nmax = btalen - btafind.Length + 1;
            // Tries each start position in the window. For example, btalen 10 with a 3-byte needle
            // tries 8 positions. The returned index counts from offset, not from the start of bta.
            for (int i = 0; i < nmax; ++i, ++offset)
            {
                //foreach of the sequence in the buffer, compare with the find group
                bool b = true;
                for (int j = 0; j < btafind.Length; ++j)
                {
                    if (bta[offset + j] != btafind[j])
                    {
                        b = false;
                        break;
                    }
                }
                if (b)
                    return i;   //position of first found; or -1 by default
            }
            return -1;
        }
        //function to convert string values to integral
        public static int GetValue(string svalue, int i32defaultval)
        {
            int i;
            if (Int32.TryParse(svalue, out i))
                return i;

            return i32defaultval;
        }

        public static string ByteEncodingToString(byte[] bta, int offset, int len)
        {
            StringBuilder sb = new StringBuilder();
            // Each byte becomes the char with the same code, so 0xE9 becomes 'é'. No text encoding
            // is applied.
            for (int i = 0; i < len; ++i)
                sb.Append((char)bta[offset + i]);
            return sb.ToString();
        }
        public static byte[] StringToByteEncoding(string str)
        {
            byte[] bta = new byte[str.Length];
            int i = 0;
            // Keeps only the low 8 bits of each char. For chars up to 255 this reverses
            // ByteEncodingToString.
            foreach (char c in str)
                bta[i++] = (byte)(c);
            return bta;
        }

    }
}
