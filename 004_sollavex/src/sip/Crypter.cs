/*
 * Converts bytes to and from lowercase hex text, hashes strings with MD5, and encrypts or decrypts
 * with RC2 in CBC mode. Both RC2 directions build their cipher through CreateAndPrepareRC2. That
 * method derives the key from the MD5 of the key string and uses a fixed IV, so any later call
 * with the same key string can decrypt earlier output. The string overloads wrap the byte
 * overloads: encryption goes UTF-8, then RC2, then hex, and decryption goes hex, then RC2, then
 * UTF-8. Cipher failures come back as null bytes or an empty string rather than as exceptions.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace sollavex.sip
{
	public static class Crypter
        {
            #region Encode/Decode Strings 

            /// <summary>
            /// Whole-array form; an empty array throws because the range overload rejects it.
            /// </summary>
            public static string ToHexString(byte[] bta)
            {
                return ToHexString(bta, 0, bta.Length);
            }

            /// <summary>
            /// Writes each byte as two lowercase hex digits, so {0x0A, 0xFF} becomes "0aff". The
            /// checks need a non-empty array and a start strictly inside it, so istart equal to
            /// bta.Length throws even when ilength is 0. A zero length at a valid start returns an
            /// empty string.
            /// </summary>
            public static string ToHexString(byte[] bta, int istart, int ilength)
            {
                if (bta == null || bta.Length <= 0)
                {
                    throw new System.ArgumentException("Input bytes cannot be null or empty.");
                }

                if (istart < 0 || istart >= bta.Length)
                {
                    throw new System.IndexOutOfRangeException("Start must be within length of input bytes array.");
                }

                if (ilength < 0 || ilength + istart > bta.Length)
                {
                    throw new System.IndexOutOfRangeException("Length value will make operation invalid.");
                }

                // Capacity is exact: two characters per byte.
                StringBuilder builder = new StringBuilder(ilength * 2);

                for (int i = istart; i < istart + ilength; i++)
                {
                    builder.Append(bta[i].ToString("x2"));
                }

                return builder.ToString();
            }

            /// <summary>
            /// Trims surrounding whitespace, then turns each pair of characters into one byte, so
            /// "0aff" gives {0x0A, 0xFF}. Upper and lower case digits both parse. A blank or
            /// odd-length string throws ArgumentException, and a non-hex pair makes byte.Parse
            /// throw FormatException.
            /// </summary>
            public static byte[] FromHexString(string shexstr)
            {
                shexstr = shexstr.Trim();

                if (string.IsNullOrEmpty(shexstr))
                {
                    throw new System.ArgumentException("Input hex string cannot be null or empty");
                }

                if (shexstr.Length % 2 != 0)
                {
                    throw new System.ArgumentException("Input hex string length must be divisible by 2.");
                }

                byte[] bta = new byte[shexstr.Length / 2];

                for (int i = 0; i < shexstr.Length; i += 2)
                {
                    bta[i / 2] = byte.Parse(shexstr.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                }

                return bta;
            }

            #endregion

            #region Hashing

            /// <summary>
            /// Hashes the ASCII bytes of the string, so each character outside ASCII is replaced by
            /// '?' before hashing; the result is always 16 bytes.
            /// </summary>
            public static byte[] ComputeMD5(string shash)
            {
                return new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(shash));
            }

            /// <summary>
            /// Returns the 16-byte MD5 as 32 lowercase hex characters; Logger uses this to name its
            /// mutex.
            /// </summary>
            public static string ComputeMD5Digest(string shash)
            {
                var bta = ComputeMD5(shash);

                return ToHexString(bta);
            }

            #endregion

            #region RC2

            /// <summary>
            /// Builds an RC2 instance whose key and IV depend only on the key string, so separate
            /// encrypt and decrypt calls with the same string agree.
            /// </summary>
            private static RC2 CreateAndPrepareRC2(string skey)
            {
                RC2 iv = RC2.Create();

                iv.Mode = CipherMode.CBC;

                // BlockSize is in bits, so RC2's 64-bit block gives an 8-byte IV. The key length
                // is the largest legal key size, in bytes.
                var blocksizebytes = iv.BlockSize / 8;
                var minkeysizebytes = iv.LegalKeySizes[0].MaxSize / 8;

                var ivkeybuf = new byte[blocksizebytes];
                var vectorkeybuf = new byte[minkeysizebytes];

                // Each IV byte is its index modulo 69; with an 8-byte block that is simply 0, 1,
                // ..., 7.
                for (int i = 0; i < blocksizebytes; i++)
                {
                    ivkeybuf[i] = (byte)(i % 69);
                }

                var md5key = ComputeMD5(skey);

                // The key is the MD5 digest of the key string, repeated cyclically to fill the
                // buffer. A 16-byte key takes the digest once; a longer key repeats it from the
                // start.
                for (int i = 0; i < minkeysizebytes; i++)
                {
                    vectorkeybuf[i] = md5key[i % md5key.Length];
                }

                iv.IV = ivkeybuf;
                iv.Key = vectorkeybuf;

                return iv;
            }

            /// <summary>
            /// Returns hex of the ciphertext, or string.Empty when the byte overload fails. With
            /// the default PKCS7 padding, a 5-byte UTF-8 input gives 8 bytes (16 hex characters),
            /// and an 8-byte input gains a full extra block, giving 16 bytes.
            /// </summary>
            public static string RC2Encrypt(string sdata, string skey)
            {
                var bta = RC2Encrypt(Encoding.UTF8.GetBytes(sdata), skey);

                if (bta == null)
                {
                    return string.Empty;
                }

                return ToHexString(bta);
            }

            /// <summary>
            /// A missing key throws. Any failure after that, including a null data array, is caught
            /// and turns into a null result.
            /// </summary>
            public static byte[] RC2Encrypt(byte[] btadata, string skey)
            {
                if (string.IsNullOrEmpty(skey))
                {
                    throw new System.ArgumentException("Key cannot be null or empty.");
                }

                try
                {
                    var iv = CreateAndPrepareRC2(skey);

                    MemoryStream memstrm = new MemoryStream();

                    CryptoStream crypstrm = new CryptoStream(memstrm, iv.CreateEncryptor(), CryptoStreamMode.Write);

                    crypstrm.Write(btadata, 0, btadata.Length);
                    // FlushFinalBlock pads and writes the last block; copying memstrm before it
                    // would miss that block.
                    crypstrm.FlushFinalBlock();

                    // GetBuffer returns the stream's internal array, which can be longer than the
                    // data, so only Length bytes are copied.
                    byte[] bays = new byte[memstrm.Length];
                    Array.Copy(memstrm.GetBuffer(), bays, memstrm.Length);

                    crypstrm.Close();
                    memstrm.Close();

                    return bays;
                }
                catch (System.Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// Expects the hex text produced by RC2Encrypt(string, string). FromHexString runs
            /// outside the byte overload's try, so blank, odd-length or non-hex input throws. Only
            /// a cipher failure yields the empty string.
            /// </summary>
            public static string RC2Decrypt(string sdata, string skey)
            {
                if (string.IsNullOrEmpty(skey))
                {
                    throw new System.ArgumentException("Data cannot be null or empty.");
                }

                var bta = RC2Decrypt(FromHexString(sdata), skey);

                if (bta == null)
                {
                    return string.Empty;
                }

                return Encoding.UTF8.GetString(bta);
            }

            /// <summary>
            /// Unlike encryption, null or empty data throws ArgumentException here. Errors while
            /// decrypting, such as a failed padding check, return null.
            /// </summary>
            public static byte[] RC2Decrypt(byte[] btadata, string skey)
            {
                if (string.IsNullOrEmpty(skey))
                {
                    throw new System.ArgumentException("Key cannot be null or empty.");
                }

                if (btadata == null || btadata.Length <= 0)
                {
                    throw new System.ArgumentException("Input bytes cannot be null or empty.");
                }

                try
                {
                    var cipher = CreateAndPrepareRC2(skey);

                    MemoryStream memstrm = new MemoryStream(btadata);

                    CryptoStream crypstrm = new CryptoStream(memstrm, cipher.CreateDecryptor(), CryptoStreamMode.Read);

                    MemoryStream mstrm = new MemoryStream();

                    int b = -1;

                    // Reading until -1 drains the decryptor. The CryptoStream strips the padding,
                    // so the result is shorter than the ciphertext by the padding length.
                    while ((b = crypstrm.ReadByte()) != -1)
                    {
                        mstrm.WriteByte((byte)b);
                    }

                    byte[] bays = new byte[mstrm.Length];
                    Array.Copy(mstrm.GetBuffer(), bays, mstrm.Length);

                    crypstrm.Close();
                    memstrm.Close();

                    return bays;
                }
                catch (System.Exception)
                {
                    // Callers get the same null for a wrong key as for corrupt input.
                    return null;
                }
            }

            #endregion
        }
}
