/*
 * Checks a web location for a newer build, downloads the update archive, unpacks it into a
 * per-user temp folder and starts the external updater executable. A caller uses the static
 * StartUpdates, which keeps one shared instance and queues CheckForUpdates on the thread pool.
 * That method reads an XML manifest, compares build numbers in NeedsUpdate and, if the user or
 * config agrees, starts an async download. RespCallback and ReadCallback then chain reads into
 * memory. Once the download ends, CopyZipFromHttp extracts the files and collects their top-level
 * folder names, and CheckUpdateFilesReady launches the updater with them. The m_checkingupdates
 * flag blocks overlapping runs and is reset on every exit path.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;

using sollavex.sip;
using sollavex.data;
using sollavex.assistant.controls;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections;
using Microsoft.Win32;


namespace sollavex.assistant.client
{
    class UpdateChecker
    {

        /// <summary>
        /// Space-separated top-level folder names found in the archive, passed as the last updater
        /// arguments; cleared at the start of each run.
        /// </summary>
        private StringBuilder m_updatercommandline=new StringBuilder();
        /// <summary>
        /// Version text read from the manifest's svnversion node, later passed to the updater as
        /// the updated version.
        /// </summary>
        private string m_avVers = string.Empty;
        /// <summary>
        /// Chunk size for each asynchronous read of the download stream.
        /// </summary>
        const int BUFFER_SIZE = 1448;

        /// <summary>
        /// Runs on the download callback thread after extraction. It refreshes the updater copy in
        /// the temp folder, starts it with the install details and clears m_checkingupdates
        /// whatever happens.
        /// </summary>
        private void CheckUpdateFilesReady(string updatedVers)
        {
            // first copy the new sollavex.update if exists
            string filepath = PathHelpers.NormalizePath("." + Path.DirectorySeparatorChar + "sollavex.update.exe");
            // The updater is run from the temp folder that CopyZipFromHttp extracted into, not
            // from the install folder.
            string newUpdaterPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant" + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "sollavex.update.exe");
            if (File.Exists(filepath))
            {
                // Overwrites any older temp copy of the updater and puts the companion DLL next to
                // it so it can load there.
                File.Copy(filepath, newUpdaterPath, true);
                File.Copy(PathHelpers.NormalizePath("sollavex.dll"), Path.Combine(Path.GetDirectoryName(newUpdaterPath), "sollavex.dll"), true);
            }
            Process p = null;
            try
            {
                string path = PathHelpers.NormalizePath(".");
                if (path.Contains(" "))
                {
                    path = string.Format("\"{0}\"", path);
                }
                // The second updater argument: 1 when the process already has administrator
                // rights, 0 when elevation is requested through runas.
                int vistaType = 1;
                bool IsAdmin = UpdateChecker.IsAdmin();
                if (!IsAdmin)
                {
                    vistaType = 0;
                    try
                    {
                        // Without admin rights, a plain instance is started first with the
                        // "updaterServer" argument; if the elevated start below throws, the catch
                        // kills this instance.
                        p = Process.Start(newUpdaterPath, "updaterServer");
                    }
                    catch
                    {

                    }
                }
                // An empty version becomes "0" so the updater always gets a value in that argument
                // position.
                if (updatedVers == string.Empty)
                {
                    updatedVers = "0";
                }
                updatedVers = string.Format("\"{0}\"", updatedVers);
                // Example arguments: "user" 0 "2.1.345" "C:\Program Files\App" bin data. In order
                // these are the quoted user name, the admin flag, the quoted version, the install
                // path (quoted only if it holds a space) and the root folders. The Verb needs
                // UseShellExecute, and the empty using block releases the process handle without
                // waiting for the process.
                using (Process pr = Process.Start(new ProcessStartInfo()
                {
                    FileName = newUpdaterPath,
                    Arguments = string.Format("{0} {1} {2} {3} {4}",
                    string.Format("\"{0}\"", Environment.UserName.Trim()), vistaType,
                    updatedVers,path,
                    m_updatercommandline.ToString()),
                    UseShellExecute = true,
                    Verb = IsAdmin ? "" : "runas"
                }))
                {

                }
            }
            catch (Exception ex)
            {
                Log.E("{0}:{1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                // Shows the error through the main form's Invoke, because this code runs off the
                // UI thread.
                MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                    IniFolder.UIRes["MainForm"]["errAutoUpdateError"].Value, MessageBoxIcon.Error });
                
                if (p != null)
                {
                    try
                    {
                        p.Kill();
                        p.Dispose();
                    }
                    catch
                    {
                    }
                }
            }

            // Reached after success and after a handled failure alike, so a new check can start.
            m_checkingupdates = false;
        }

        /// <summary>
        /// Reports whether the current Windows identity is in the built-in Administrators role.
        /// </summary>
        public static bool IsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Target of UpdatePathDel, so the worker thread can read _upPath through the UI thread's
        /// Invoke.
        /// </summary>
        private string GetUpdatePath()
        {
            return _upPath;
        }

        private delegate string UpdatePathDel();

        /// <summary>
        /// Thread-pool entry point queued by StartChkFrUpdates; obj carries the boxed
        /// automaticUpdates flag. In automatic mode, "no update" and most errors stay silent, while
        /// manual checks always report the outcome.
        /// </summary>
        private void CheckForUpdates(object obj)
        {
            HttpWebRequest req = null;
            WebResponse resp = null;
            bool automaticUpdates = false;
            try
            {

                // A non-bool state object leaves automaticUpdates false, so the run behaves as a
                // manual check.
                if (obj.GetType() == typeof(bool))
                {
                    automaticUpdates = (bool)obj;
                }

                if (automaticUpdates)
                {
                    // Only automatic checks honour the AutoUpdateDisabled setting; a manual check
                    // runs anyway.
                    if (IniFolder.Config["MainForm"]["AutoUpdateDisabled"].Value.Equals("1")) { m_checkingupdates = false; return; }
                }

                

                string reqS = (string)MainForm.Root.Invoke(new UpdatePathDel(GetUpdatePath));

                req = (HttpWebRequest)WebRequest.Create(reqS);
                resp = req.GetResponse();
                // When the response has no positive ContentLength, the manifest is not read and
                // the run just ends by clearing the flag.
                if (resp.ContentLength > 0)
                {

                    // reading update xml.
                    string verres = "";

                    StreamReader sReadVers = new StreamReader(resp.GetResponseStream());

                    verres = sReadVers.ReadToEnd();
                    sReadVers.Close();

                    XmlDocument d = new XmlDocument();
                    XmlNode n = null;

                    // If the XML fails to parse, n stays null and m_avVers keeps whatever it held
                    // before; the resource_name lookup then finds nothing in the empty document.
                    try
                    {
                        d.LoadXml(verres);
                        n = d.SelectSingleNode("/assistantupdates/update/svnversion");
                    }
                    catch
                    {
                        n = null;
                    }

                    if (n != null)
                    {
                        m_avVers = n.InnerText;
                    }

                    string resname = "";
                    n = d.SelectSingleNode("/assistantupdates/update/resource_name");
                    if (n != null) resname = n.InnerText;


                    // NeedsUpdate returns true only when the manifest build is higher than the
                    // installed one.
                    if (!NeedsUpdate(m_avVers))
                    {
                        if (!automaticUpdates)
                        {
                            MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                           IniFolder.UIRes["MainForm"]["txtNoUpdates"].Value, MessageBoxIcon.Information});
                        }
                        m_checkingupdates = false;
                        return;
                    }


                    // The archive URL is the manifest URL with its file name swapped. For example
                    // ".../updates.xml" with resource_name "pkg.zip" becomes ".../pkg.zip".
                    // Replace acts on every occurrence of the file name in the URL.
                    string newUrl = reqS.Replace(Path.GetFileName(reqS), resname);

                    if (automaticUpdates)
                    {

                        // With AutomaticUpdate set to "1", downloading starts without asking;
                        // otherwise the user is asked, as in the manual branch.
                        if (IniFolder.Config["MainForm"]["AutomaticUpdate"].Value.Equals("1"))
                        {
                            AsyncRequest(newUrl);
                        }
                        else
                        {
                            if ((bool)MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                                IniFolder.UIRes["MainForm"]["txtNewUpdates"].Value, MessageBoxIcon.Question}))
                            {
                                AsyncRequest(newUrl);
                            }
                            else
                            {
                                m_checkingupdates = false;
                                return;
                            }
                        }

                    }
                    else
                    {
                        if ((bool)MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                IniFolder.UIRes["MainForm"]["txtNewUpdates"].Value, MessageBoxIcon.Question}))
                        {
                            AsyncRequest(newUrl);
                        }
                        else
                        {
                            m_checkingupdates = false;
                            return;
                        }
                    }
                }
                else
                    m_checkingupdates = false;

            }
            catch (Exception ex)
            {
                // A 404 means no update file exists at the location. A WebException without a
                // response is treated as no connection. Any other WebException falls through to
                // the generic logging below.
                WebException we = ex as WebException;
                if (we != null)
                {
                    if (we.Response is HttpWebResponse
                            && (we.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound)
                    {
                        // no file in the location
                        if (!automaticUpdates)
                        {
                            MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                              IniFolder.UIRes["MainForm"]["txtNoUpdates"].Value, MessageBoxIcon.Error});
                        }
                        m_checkingupdates = false;
                        return;
                    }
                    else if (we.Response == null)
                    {
                        // no internet connection
                        if (!automaticUpdates)
                        {
                            MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                              IniFolder.UIRes["MainForm"]["serverNotReached"].Value, MessageBoxIcon.Error});
                        }
                        m_checkingupdates = false;
                        return;
                    }
                }
                else if (ex is UnauthorizedAccessException)
                {
                    if (!automaticUpdates)
                    {
                        MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                              IniFolder.UIRes["MainForm"]["unauthAccErr"].Value, MessageBoxIcon.Error});
                    }
                    m_checkingupdates = false;
                    return;
                }

                Log.X("An error occurred while making the web request: err mess:", new object[] { ex.Message });
                Log.X("Ex stack trace:", new object[] { ex.StackTrace });

                m_checkingupdates = false;
                if (!automaticUpdates)
                {
                    MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                       string.Format("{0} : {1} \r\n{2}",
                                          IniFolder.UIRes["MainForm"]["errorUpdates"].Value,
                                            ex.Message,ex.StackTrace), MessageBoxIcon.Error});
                }
                return;
            }
            finally
            {
                // Closing the response here covers the normal path, the early returns and the
                // exception returns.
                if (resp != null)
                    resp.Close();
            }

        }

        /// <summary>
        /// Runs on the UI thread through Invoke. Only Question messages return the user's yes/no
        /// answer; Error and other icons always return true.
        /// </summary>
        private bool ShowMessageBox(string msg, MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    MsgBoxHlps.MsgBoxError(msg);
                    break;
                case MessageBoxIcon.Question:
                    {
                        // Turns literal backslash-r-backslash-n sequences in the resource text
                        // into real line breaks before showing the dialog.
                        return CheckUpdatesMsBox.ShowMessageBox(msg.Replace("\\r\\n", "\r\n"));
                    } 
                default:
                    MsgBoxHlps.MsgBoxInfo(msg);
                    break;
            }
            return true;
        }


        /// <summary>
        /// Works out the installed version and compares its build number with the available one.
        /// The version comes from the instPackage.bin file under the common application data
        /// folder, or else from the registry.
        /// </summary>
        bool NeedsUpdate(string availVers)
        {
            FileStream readb=null;
            try
            {
                string bindir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "brivolia assistant" + Path.DirectorySeparatorChar + "bin");
                CheckAndCrDir(bindir);
                // OpenOrCreate makes an empty file on first use, so the read below returns 0 and
                // the registry is used instead.
                readb = File.Open(Path.Combine(bindir, "instPackage.bin"), FileMode.OpenOrCreate);


                // At most the first 100 bytes of the file are read and decrypted as the version
                // text.
                byte[] data = new byte[readb.Length > 100 ? 100 : readb.Length];
                int dataread = readb.Read(data, 0, data.Length);
                string curvers = string.Empty;
                if (dataread == 0)
                {
                    curvers = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVOLIA\\BRIVOLIA Assistant", "Build", string.Empty);
                    // A missing or empty registry Build value counts as version "1", so any
                    // manifest build above 1 triggers an update.
                    if (string.IsNullOrEmpty(curvers)) curvers = "1";
                }
                else
                {
                    byte[] decrData = Crypter.RC2Decrypt(data, "1234");
                    curvers = System.Text.Encoding.ASCII.GetString(decrData);
                }
                if (curvers == string.Empty) return false;

                // Example: available "2.1.346" against current "2.1.345" compares 346 with 345, so
                // an update is needed. Equal or lower builds return false.
                if (GetBuildNumber(availVers) <= GetBuildNumber(curvers))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (readb != null)
                {
                    readb.Close();
                    readb.Dispose();
                }
            }

            return true;
        }

        int GetBuildNumber(string version)
        {
            //[maj].[min].[bld]-.(rev)
            //take the third part of the version string
            string[] splversion = version.Split('.');
            int buildNumber = 0;
            if (splversion.Length >= 3)
            {
                int.TryParse(splversion[2].Trim(), out buildNumber);
                return buildNumber;
            }
            else
            {
                Log.E("The version is invalid:{0}", version);
            }
            int.TryParse(splversion[0].Trim(), out buildNumber);
            return buildNumber;

        }

        /// <summary>
        /// Starts the non-blocking archive download. The progress dialog is shown on the UI thread
        /// before BeginGetResponse, so callbacks never update a dialog that is not yet shown.
        /// </summary>
        private void AsyncRequest(string reqLink)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(reqLink);
                WebRequestState state = new WebRequestState(BUFFER_SIZE);
                state.Request = req;

                MainForm.Root.Invoke(new ShowHideProgressDlg(ShowProgress));
                req.BeginGetResponse(new AsyncCallback(RespCallback), state);

            }
            catch (Exception ex)
            {
                m_checkingupdates = false;
                MainForm.Root.Invoke(new ShowHideProgressDlg(HideProgress));
                Log.E(string.Format("{0} : {1}", IniFolder.UIRes["MainForm"]["errorUpdates"].Value,
                          ex.Message), new object[] { });
                Log.E("Stack trace: ", new object[] { ex.StackTrace });

                MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), 
                                new object[] { 
                                    string.Format("{0} : {1} \r\n{2}", IniFolder.UIRes["MainForm"]["errorUpdates"].Value,
                                            ex.Message,IniFolder.UIRes["MainForm"]["abortedUpdates"].Value),
                                    MessageBoxIcon.Error});
            }
        }
        /// <summary>
        /// Carries one download between the async callbacks: the request and response, the shared
        /// read buffer, the running byte count, the expected length and an in-memory stream that
        /// gathers the whole archive.
        /// </summary>
        internal class WebRequestState
        {

            public int bytesRead;
            /// <summary>
            /// Taken from the response ContentLength and used as the maximum of the progress bar.
            /// </summary>
            public long totalBytes;
            public Stream streamResponse;
            public byte[] bufferRead;
            private HttpWebRequest _request;
            private HttpWebResponse _response;
            public Stream _outStream;

            public HttpWebRequest Request { get { return _request; } set { _request = value; } }
            public HttpWebResponse Response { get { return _response; } set { _response = value; } }
            public Stream OutStream { get { return _outStream; } }

            public WebRequestState(int buffSize)
            {
                this.bytesRead = 0;
                this.bufferRead = new byte[buffSize];
                this.streamResponse = null;
                // The whole archive is buffered in this MemoryStream before extraction starts.
                this._outStream = new MemoryStream();
            }
        }

        public delegate void SetProgressVal(int pos, int max);
        public delegate void ShowHideProgressDlg();

        /// <summary>
        /// Completes the response on a thread-pool thread and starts the first chunked read, which
        /// ReadCallback then keeps going.
        /// </summary>
        private void RespCallback(IAsyncResult asyncResult)
        {
            try
            {
                WebRequestState state = (WebRequestState)asyncResult.AsyncState;
                WebRequest webRequest = state.Request;
                HttpWebResponse resp = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);
                state.Response = resp;
                state.totalBytes = state.Response.ContentLength;

                Stream responseStream = state.Response.GetResponseStream();
                state.streamResponse = responseStream;
                responseStream.BeginRead(state.bufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallback), state);

                return;
            }
            catch (Exception ex)
            {
                m_checkingupdates = false;
                MainForm.Root.Invoke(new ShowHideProgressDlg(HideProgress));
                Log.E(string.Format("{0} : {1}", IniFolder.UIRes["MainForm"]["errorUpdates"].Value,
                          ex.Message), new object[] { });
                Log.E("Stack trace: ", new object[] { ex.StackTrace });

                MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                    string.Format("{0} : {1} \r\n{2}", IniFolder.UIRes["MainForm"]["errorUpdates"].Value,
                                            ex.Message,IniFolder.UIRes["MainForm"]["abortedUpdates"].Value),
                                    MessageBoxIcon.Error});
                return;
            }


        }

        /// <summary>
        /// Each call appends one chunk, updates progress on the UI thread and queues the next read
        /// into the same buffer. A zero-byte read marks the end of the stream and starts the
        /// finishing steps.
        /// </summary>
        private void ReadCallback(IAsyncResult asyncResult)
        {
            try
            {
                WebRequestState state = (WebRequestState)asyncResult.AsyncState;
                Stream responseStream = state.streamResponse;
                int read = responseStream.EndRead(asyncResult);
                if (read > 0)
                {
                    state.bytesRead += read;
                    state.OutStream.Write(state.bufferRead, 0, read);


                    MainForm.Root.Invoke(new SetProgressVal(SetProgressValue), new object[] { state.bytesRead, (int)state.totalBytes });

                    responseStream.BeginRead(state.bufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallback), state);

                    return;
                }
                else
                {

                    responseStream.Close();
                    state.Response.Close();
                    // Rewinds the buffered archive, because CopyZipFromHttp reads from the current
                    // position, which is at the end after writing.
                    state.OutStream.Seek(0, SeekOrigin.Begin);
                    CopyZipFromHttp(state.OutStream);
                    state.OutStream.Close();
                    state.OutStream.Dispose();
                    state.bufferRead = null;
                    MainForm.Root.Invoke(new ShowHideProgressDlg(HideProgress));

                    // Starts the updater on this callback thread only after extraction has
                    // finished and the dialog is hidden.
                    CheckUpdateFilesReady(m_avVers);
                    return;


                }
            }
            catch (Exception ex)
            {
                m_checkingupdates = false;
                MainForm.Root.Invoke(new ShowHideProgressDlg(HideProgress));
                Log.E(string.Format("{0} : {1}", IniFolder.UIRes["MainForm"]["errorUpdates"].Value,
                              ex.Message), new object[] { });
                Log.E("Stack trace: ", new object[] { ex.StackTrace });

                MainForm.Root.Invoke(new ShowMsgBox(ShowMessageBox), new object[] { 
                                        string.Format("{0} : {1} \r\n{2}", IniFolder.UIRes["MainForm"]["errorUpdates"].Value,
                                                ex.Message,IniFolder.UIRes["MainForm"]["abortedUpdates"].Value),
                                        MessageBoxIcon.Error});
                return;
            }

        }

        private void SetProgressValue(int pos, int max)
        {
            DownloadProgressForm.SetProgress(pos, max);
        }

        void HideProgress()
        {
            DownloadProgressForm.HideProgressForm();
        }
        void ShowProgress()
        {
            DownloadProgressForm.ShowProgressForm();
        }
        /// <summary>
        /// Extracts each archive entry under the per-user temp folder and records every distinct
        /// top-level folder name in m_updatercommandline. Any extraction failure is passed up to
        /// ReadCallback, which reports it and aborts the update.
        /// </summary>
        private void CopyZipFromHttp(Stream stream)
        {
            string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant" + Path.DirectorySeparatorChar + "Temp");
            List<string> roots = new List<string>();


            try
            {
                ZipInputStream s = new ZipInputStream(stream);
                ZipEntry theEntry = null;


                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Entries whose resolved path would leave the temp folder, such as "..\x.dll",
                    // are logged and skipped before any directory is created.
                    if ((theEntry.IsFile || theEntry.IsDirectory) && !IsInsideFolder(tempPath, theEntry.Name))
                    {
                        Log.W("Skipped archive entry outside the target folder: ", new object[] { theEntry.Name });
                        continue;
                    }
                    if (theEntry.IsFile)
                    {
                        try
                        {
                            string finalPath = Path.Combine(tempPath, theEntry.Name);
                            CheckAndCrDir(Path.GetDirectoryName(finalPath));
                            // WriteFile reads the ZipInputStream at its current entry, so it must
                            // be called right after GetNextEntry.
                            WriteFile(ref s, finalPath);
                        }
                        catch (Exception ex)
                        {
                            Log.W("An error occurred while unzipping the following file: ", new object[] { theEntry.Name });
                            Log.W("An error occurred: ", new object[] { ex.Message });
                            Log.W("Ex stack trace:", new object[] { ex.StackTrace });
                            throw;
                        }
                    }
                    else if (theEntry.IsDirectory)
                    {
                        string finalPath = Path.Combine(tempPath, theEntry.Name);
                        CheckAndCrDir(finalPath);
                    }
                    if (theEntry.IsFile || theEntry.IsDirectory)
                    {
                        // Example: "bin/app.dll" adds "bin". "readme.txt" has no separator and
                        // adds nothing. The roots list keeps each name from being added twice.
                        string root = GetRootDirName(theEntry.Name);
                        if (root != string.Empty && !roots.Contains(root))
                        {
                            roots.Add(root);
                            if (m_updatercommandline.Length > 0)
                            {
                                m_updatercommandline.Append(' ');
                            }
                            m_updatercommandline.Append(root);
                            Log.X("Received store info: {0}", new object[] { root });
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Resolves both paths to full form and checks a prefix, with case ignored. The base gets
        /// exactly one trailing separator, so a sibling such as "Temp2" does not match "Temp\". Any
        /// path error returns false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string entryName)
        {
            try
            {
                string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(baseDir, entryName));
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the text before the first separator, or empty when there is none. A backslash is
        /// searched first, so "a/b\c" gives "a/b".
        /// </summary>
        private string GetRootDirName(string dir)
        {
            int indx = dir.IndexOf("\\");
            if (indx == -1)
            {
                indx = dir.IndexOf("/");
                if (indx == -1) return string.Empty;
            }
            return dir.Substring(0, indx).Trim();
            
        }

        /// <summary>
        /// Creates missing parents first by recursion, which stops at the first ancestor that
        /// already exists.
        /// </summary>
        private void CheckAndCrDir(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                CheckAndCrDir(Directory.GetParent(dirPath).FullName);
                Directory.CreateDirectory(dirPath);

            }
        }

        /// <summary>
        /// Clears the root folder list and stores the manifest path, then returns early on the
        /// ConfigurationForm.ISTS() check, an empty path or a check already running. Otherwise it
        /// sets the busy flag before queuing the worker, so another call that comes before the
        /// worker starts is refused.
        /// </summary>
        private void StartChkFrUpdates(bool automaticUpdates, string updatePath)
        {
            m_updatercommandline.Length = 0;
            _upPath = updatePath;
            if (ConfigurationForm.ISTS()) return;
            if (string.IsNullOrEmpty(_upPath)) return;
            if (m_checkingupdates) return;

            m_checkingupdates = true;

            ThreadPool.QueueUserWorkItem(new WaitCallback(CheckForUpdates), automaticUpdates);

        }

        private delegate void CheckUpDlg();

        private string _upPath;

        bool m_checkingupdates = false;

        /// <summary>
        /// Returns true when no instance exists yet. Otherwise it needs no check in progress and a
        /// non-empty update path.
        /// </summary>
        internal static bool IsIdle(string updatePath)
        {
            if (_updater != null)
            {
                return (!_updater.m_checkingupdates && !string.IsNullOrEmpty(updatePath));
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the current zip entry in 2048-byte chunks. A Read result of 0 marks the end of
        /// that entry, not of the archive.
        /// </summary>
        private static void WriteFile(ref ZipInputStream s, string filePath)
        {
            try
            {
                FileStream streamWriter = File.Create(filePath);
                int size = 2048;
                byte[] data = new byte[2048];
                while (true)
                {
                    size = s.Read(data, 0, data.Length);
                    if (size > 0)
                    {
                        streamWriter.Write(data, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
                streamWriter.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shared instance created lazily by StartUpdates; IsIdle reads its busy flag.
        /// </summary>
        private static UpdateChecker _updater;

        private delegate bool ShowMsgBox(string msg, MessageBoxIcon icon);
        private delegate void StartUpdateDlg(bool auto);

        /// <summary>
        /// The entry point for callers. It reuses one instance so the busy flag and the collected
        /// folder names persist between calls.
        /// </summary>
        internal static void StartUpdates(bool automaticUpdates, string updatePath)
        {
            if (_updater == null)
            {
                _updater = new UpdateChecker();
            }
            _updater.StartChkFrUpdates(automaticUpdates, updatePath);
        }
    }
}
