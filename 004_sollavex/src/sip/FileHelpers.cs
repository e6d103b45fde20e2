/*
 * Opens a FileStream, retrying every 100 ms while the open fails with a plain IOException, such as
 * a sharing violation. Once the timeout is spent it throws TimeoutException carrying the last
 * IOException.
 */
using System;
using System.IO;
using System.Threading;

namespace sollavex.sip
{
	public static class FileHelpers
        {
            public static FileStream WaitOpenFile(string spath, FileMode mode, FileAccess access, FileShare share, int itimeoutms)
            {
                if (spath == null)
                {
                    throw new ArgumentNullException("spath");
                }

                if (itimeoutms <= 0)
                {
                    throw new ArgumentException("Invalid timeout value.");
                }

                Exception inner = null;

                // Counts retries after the first try: 250 ms gives 2, so three opens and about 200
                // ms of waiting. Anything below 100 ms gives 0, a single try.
                int attempts = (itimeoutms / 100);

                for (int i = 0; true; i++)
                {
                    try
                    {
                        return new FileStream(spath, mode, access, share);
                    }
                    catch (Exception ex)
                    {
                        // Exact type match, so derived types such as FileNotFoundException
                        // propagate at once instead of being retried.
                        if (ex.GetType().FullName == typeof(IOException).FullName)
                        {
                            inner = ex;
                        }
                        else
                        {
                            throw ex;
                        }
                    }

                    if (i >= attempts)
                    {
                        break;
                    }

                    // wait 100ms
                    Thread.Sleep(100);

                    Thread.Sleep(0);
                }

                throw new TimeoutException(string.Format("Timeout to open file: '{0}'", spath), inner);
            }
        }
}
