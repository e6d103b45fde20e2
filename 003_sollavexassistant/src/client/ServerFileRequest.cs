/*
 * Tracks file downloads requested from a server and reassembles them from numbered blocks into
 * files under an application-data folder. CreateRequest registers a request keyed by a unique file
 * ID. OnFileBlock writes each incoming block at its offset into a temporary file and, once every
 * block has arrived, renames the file into place and optionally gunzips it. Callers block in
 * WaitOnRequest until the item is marked ready, then use the returned path. Every dictionary
 * access is locked on the request map; only the ready-flag polling runs outside it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Text;
using System.Threading;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.GZip;
using sollavex.data;
using sollavex.sip;
using sollavex.net.common;

#endregion

namespace sollavex.assistant.client
{
    public sealed class ServerFileRequest
    {
        static ServerFileRequest s_singleton;

        Dictionary<string, ServerFileRequestItem> m_requests = new Dictionary<string, ServerFileRequestItem>();

        private ServerFileRequest()
        {

        }

        public static ServerFileRequest Root
        {
            get
            {
                if (s_singleton == null)
                    s_singleton = new ServerFileRequest();

                return s_singleton;
            }
        }

        public OPFileRequest CreateRequest(string sstorename, byte[] btafilename, object objstate)
        {
            int iremotefileblocksize;
            lock (m_requests)
            {
                // The configured value, default 1, is incremented and clamped to 1..16, then
                // multiplied by 256. For example, the default gives 2 × 256 = 512 bytes, and 20
                // gives 21, clamped to 16, which is 4096 bytes.
                iremotefileblocksize = IniFolder.Config["Advanced"].Get("RequestFileBlockSize", 1).Int32;
                iremotefileblocksize++;
                if (iremotefileblocksize < 1) iremotefileblocksize = 1; else if (iremotefileblocksize > 16) iremotefileblocksize = 16;

                ServerFileRequestItem rRFI = new ServerFileRequestItem();
                // Every request made here asks for GZip-compressed data, which OnFileBlock
                // decompresses after assembly.
                rRFI.Request = new OPFileRequest(sstorename, btafilename, NetHelpers.NewUniqueID(), OPFileOptions.opGZipData, iremotefileblocksize * 256);
                rRFI.ObjState = objstate;
                m_requests.Add(rRFI.Request.FileID, rRFI);
                return rRFI.Request;
            }
        }

        public object GetObjState(string sfileid)
        {
            lock (m_requests)
            {
                ServerFileRequestItem rRFI;
                if (m_requests.TryGetValue(sfileid, out rRFI) == false)
                    return null;
                return rRFI.ObjState;
            }
        }

        public OPFileRequest GetRequest(string sfileid)
        {
            lock (m_requests)
            {
                ServerFileRequestItem rRFI;
                if (m_requests.TryGetValue(sfileid, out rRFI) == false)
                    return null;
                return rRFI.Request;
            }
        }

        /// <summary>
        /// Closes every request, which deletes their files, and empties the map. The argument is
        /// not used.
        /// </summary>
        public void CloseAllRequests(int ifileid)
        {
            lock (m_requests)
            {
                foreach (ServerFileRequestItem rRFI in m_requests.Values)
                    CloseRequest(rRFI);
                m_requests.Clear();
            }
        }

        public void CloseRequest(string sfileid)
        {
            lock (m_requests)
            {
                ServerFileRequestItem rRFI;
                if (m_requests.TryGetValue(sfileid, out rRFI) == false)
                    return;
                CloseRequest(rRFI);
                m_requests.Remove(sfileid);
            }
        }

        /// <summary>
        /// Closes any open stream, then deletes both the final and temporary files when their paths
        /// were computed.
        /// </summary>
        void CloseRequest(ServerFileRequestItem sfri)
        {
            if (sfri.OutStream != null)
            {
                sfri.OutStream.Close();
                sfri.OutStream.Dispose();
                sfri.OutStream = null;
            }

            if (sfri.FilePath != null)
                File.Delete(sfri.FilePath);

            if (sfri.TmpFilePath != null)
                File.Delete(sfri.TmpFilePath);
        }

        /// <summary>
        /// Returns null for an unknown ID or after the timeout; otherwise returns the final path
        /// once Ready is set. The lookup is locked, but the polling is not, so OnFileBlock can set
        /// Ready meanwhile.
        /// </summary>
        public string WaitOnRequest(string sfileid, int mstimeout)
        {
            ServerFileRequestItem rRFI;
            lock (m_requests)
            {
                if (m_requests.TryGetValue(sfileid, out rRFI) == false)
                    return null;
            }
            Stopwatch swTimeout = new Stopwatch();
            swTimeout.Start();
            while (rRFI.Ready == false)
            {
                if (swTimeout.ElapsedMilliseconds > mstimeout)
                    return null;
                Thread.Sleep(1);
                Thread.Sleep(0);
            }
            swTimeout.Stop();
            return GetRequestFilePath(rRFI);
        }

        public string GetFolderFromStore(string sstorename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), String.Format(@"BRIVOLIA Assistant\Temp\{0}", sstorename));
        }

        /// <summary>
        /// Builds a throwaway item that is never registered, only to compute where a store file
        /// would be placed. The store directory is created as a side effect.
        /// </summary>
        public string GetFilePathFromStore(string sstorename, byte[] btafilename)
        {
            ServerFileRequestItem rRFI;
            lock (m_requests)
            {
                rRFI = new ServerFileRequestItem();
                rRFI.Request = new OPFileRequest(sstorename, btafilename, "", OPFileOptions.None, 0);
                return GetRequestFilePath(rRFI);
            }
        }

        public string GetRequestFilePath(string sfileid)
        {
            ServerFileRequestItem rRFI;
            lock (m_requests)
            {
                if (m_requests.TryGetValue(sfileid, out rRFI) == false)
                    return null;
                return GetRequestFilePath(rRFI);
            }
        }

        /// <summary>
        /// Computed once and cached on the item. The "__HTTP__" store names the file after the file
        /// ID plus ".tmp"; other stores decode the requested name bytes as UTF-8. The temporary
        /// download path is the final path plus ".tmp.download".
        /// </summary>
        string GetRequestFilePath(ServerFileRequestItem sfri)
        {
            if (sfri.FilePath == null)
            {
                string strstoredir = GetFolderFromStore(sfri.Request.StoreName);
                if (!Directory.Exists(strstoredir))
                    Directory.CreateDirectory(strstoredir);
                string strramfilename = sfri.Request.StoreName == "__HTTP__" ?
                    String.Format("{0}.tmp", sfri.Request.FileID) :
					Encoding.UTF8.GetString(sfri.Request.FileName);
                sfri.FilePath = Path.Combine(strstoredir, strramfilename);
                sfri.TmpFilePath = sfri.FilePath + ".tmp.download";
            }
            return sfri.FilePath;
        }

        /// <summary>
        /// Return codes: -1 means the block was rejected or ignored, -2 means an empty terminator
        /// marked the request ready, a positive value is the count of blocks still missing, and 0
        /// means the file is complete.
        /// </summary>
        public int OnFileBlock(OPFileBlock opfb)
        {
            lock (m_requests)
            {
                ServerFileRequestItem rRFI;
                if (m_requests.TryGetValue(opfb.FileID, out rRFI) == false)
                    return -1;

                if (rRFI.Ready == true)
                    return -1;

                // A block with number 0, total 0 and no data ends the request without writing
                // anything.
                if (opfb.Block == 0 && opfb.TotalBlocks == 0 && opfb.Data == null)
                {
                    rRFI.Ready = true;
                    return -2;
                }

                if (opfb.TotalBlocks <= 0 || opfb.Data == null || opfb.Data.Length > rRFI.Request.FileBlockSize)
                    return -1;

                // The total count is fixed by the first accepted block, so later blocks that
                // disagree are rejected.
                if (rRFI.BlocksBitMap != null && opfb.TotalBlocks != rRFI.BlocksBitMap.Length)
                    return -1;

                if (opfb.Block < 0 || opfb.Block >= opfb.TotalBlocks)
                    return -1;

                if (rRFI.FilePath == null)
                    GetRequestFilePath(rRFI);

                if (rRFI.OutStream == null)
                    rRFI.OutStream = new FileStream(rRFI.TmpFilePath, FileMode.Create, FileAccess.Write);

                if (rRFI.BlocksBitMap == null)
                {
                    rRFI.BlocksBitMap = new BitArray(opfb.TotalBlocks);
                    Log.X("Receiving new file {0} ~{1} bytes @ {2} blocks", rRFI.Request.FileID, rRFI.Request.FileBlockSize * opfb.TotalBlocks, opfb.TotalBlocks);
                    rRFI.FirstBlockReceived = DateTime.Now;
                }

                // Duplicate blocks are rejected without rewriting the data.
                if (rRFI.BlocksBitMap[opfb.Block] == true)
                    return -1;

                // Offsets come from the fixed block size rather than from arrival order. For
                // example, block 3 at 512 bytes is written at 1536, so blocks may arrive in any
                // order.
                rRFI.OutStream.Position = (long)opfb.Block * rRFI.Request.FileBlockSize;
                rRFI.OutStream.Write(opfb.Data, 0, opfb.Data.Length);
                rRFI.BlocksBitMap[opfb.Block] = true;

                // Counts the unset bits by walking the whole bitmap on every block.
                int iblocksremaining = 0;
                foreach (bool bblock in rRFI.BlocksBitMap)
                {
                    if (bblock == false)
                        iblocksremaining++;
                }
                if (iblocksremaining > 0)
                    return iblocksremaining;

                rRFI.OutStream.Close();
                rRFI.OutStream.Dispose();
                rRFI.OutStream = null;
                rRFI.BlocksBitMap = null;

                if (File.Exists(rRFI.FilePath))
                    File.Delete(rRFI.FilePath);

                // Data is assembled in the temporary file and moved over any existing final file
                // only after all blocks have arrived.
                File.Move(rRFI.TmpFilePath, rRFI.FilePath);

                if ((rRFI.Request.Options & OPFileOptions.opGZipData) == OPFileOptions.opGZipData)
                {
                    string duncomp = rRFI.FilePath + ".tmp.decomp";
                    using (FileStream fsinunzip = new FileStream(rRFI.FilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (FileStream fsoutunzip = new FileStream(duncomp, FileMode.Create, FileAccess.Write))
                        {
                            try
                            {
                                using (GZipInputStream gzips = new GZipInputStream(fsinunzip))
                                {
                                    int size;
                                    byte[] writeData = new byte[256];
                                    while ((size = gzips.Read(writeData, 0, writeData.Length)) > 0)
                                        fsoutunzip.Write(writeData, 0, size);
                                }
                            }
                            catch
                            {
                                // If decompression throws, the GZip flag is cleared. The check
                                // below then discards the partial output and keeps the raw
                                // downloaded bytes as the final file.
                                rRFI.Request.Options &= ~OPFileOptions.opGZipData;
                            }
                        }
                    }

                    if ((rRFI.Request.Options & OPFileOptions.opGZipData) != OPFileOptions.opGZipData)
                        File.Delete(duncomp);
                    else
                    {
                        File.Delete(rRFI.FilePath);
                        File.Move(duncomp, rRFI.FilePath);
                    }
                }

                rRFI.Ready = true;
                Log.X("Received all blocks for file {0} : {1}", rRFI.Request.FileID, TimeSpan.FromTicks(DateTime.Now.Ticks - rRFI.FirstBlockReceived.Ticks).ToString());
                return 0;
            }
        }

        /// <summary>
        /// Per-request state. BlocksBitMap holds one bit per block; it is null until the first
        /// block arrives and is reset to null on completion. OutStream is open only while blocks
        /// are being received.
        /// </summary>
        class ServerFileRequestItem
        {
            public OPFileRequest Request;
            public BitArray BlocksBitMap;
            public FileStream OutStream;
            public String FilePath;
            public String TmpFilePath;
            public bool Ready;
            public DateTime RequestedTime = DateTime.Now;
            public DateTime FirstBlockReceived = DateTime.Now;

            public object ObjState;
        }

    }
}
