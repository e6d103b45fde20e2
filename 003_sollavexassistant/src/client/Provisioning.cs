/*
 * Downloads provisioning XML for a profile, either from a URL on a thread-pool thread or from a
 * one-time local file, and writes the extension, PIN, server, tunnel and provisioning-link
 * settings into the shared IniFolder.Config store. DownloadProvisioningFile creates an instance,
 * marks it running and queues ProvisioningWork, which fetches the XML, keeps a copy on disk
 * through SaveProvFile and passes it to ApplyProvisioningXml. The caller polls mbRunning, result
 * and exception on the returned instance to learn the outcome. A second, callback-driven download
 * path (AsyncRequest, RespCallback, ReadCallback) reads a response in chunks into memory and
 * drives DownloadProgressForm on the UI thread through MainForm.Root.Invoke.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using sollavex.data;
using sollavex.sip;
using System.Xml;
using System.Diagnostics;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Instances exist only through Create, so every one carries a URL and a target profile name
    /// before any work runs.
    /// </summary>
    class Provisioning
    {
        /// <summary>
        /// Source URL for the download; it is also the name source for the cached copy written by
        /// SaveProvFile.
        /// </summary>
        public string _provURL = String.Empty;
        /// <summary>
        /// Section name in IniFolder.Config that receives the provisioned values.
        /// </summary>
        public string _profileName = String.Empty;
        /// <summary>
        /// Chunk size, in bytes, for each asynchronous read of the response stream.
        /// </summary>
        private const int BUFFER_SIZE = 1448;
        /// <summary>
        /// Delegate types that let the worker threads marshal progress updates and dialog show/hide
        /// calls onto the UI thread via Invoke.
        /// </summary>
        public delegate void SetProgressVal(int pos, int max);
        public delegate void ShowHideProgressDlg();
        /// <summary>
        /// Holds the exception from a failed download so the caller can inspect it after mbRunning
        /// turns false.
        /// </summary>
        public System.Exception exception;
        /// <summary>
        /// True from just before the work item is queued until ProvisioningWork finishes, on
        /// success and on failure alike.
        /// </summary>
        public bool mbRunning;

        /// <summary>
        /// Empty while the download is running or if the response had zero length; "success" after
        /// the XML was applied, otherwise one of the "err..." codes set in ProvisioningWork.
        /// </summary>
        public string result = "";

        private Provisioning()
        {
        }

        public static Provisioning Create(string provURL, string profile)
        {
            Provisioning wf = new Provisioning();

            wf._provURL = provURL;
            wf._profileName = profile;

            return wf;
        }

        /// <summary>
        /// Returns null without starting anything when ConfigurationForm.ISTS() is true or the URL
        /// is null or empty. mbRunning is set before queuing, so a caller that polls right away
        /// never sees false before the worker has begun.
        /// </summary>
        public static Provisioning DownloadProvisioningFile(string fileURL, string profile)
        {
            if (ConfigurationForm.ISTS() ||
                String.IsNullOrEmpty(fileURL)) return null;

            Provisioning wf = Create(fileURL, profile);

            wf.mbRunning = true;
            ThreadPool.QueueUserWorkItem(wf.ProvisioningWork, wf);

            return wf;
        }

        /// <summary>
        /// Runs only when InstallationProvisioning.xml exists under the application-data folder;
        /// the file is deleted afterwards even if applying it failed, so it is consumed exactly
        /// once.
        /// </summary>
        public static void InstalationProvisioning()
        {
            string s = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            s = Path.Combine(s, "BRIVOLIA Assistant\\Data\\InstallationProvisioning.xml");

            if (File.Exists(s))
            {
                Log.I("Auto provisioning from local file");

                try
                {
                    string profName = "";
                    // Reuses the first profile section already marked LocallyProvisioned, so
                    // repeated installs overwrite one profile instead of adding new ones.
                    foreach (IniSection sec in IniFolder.Config)
                        if (sec.Section.StartsWith("CfgProfile_", StringComparison.InvariantCultureIgnoreCase) && sec["LocallyProvisioned"].Int32 == 1)
                        {
                            profName = sec.Section;
                            break;
                        }
                    if (profName == "")
                    {
                        // Picks the first unused name: if CfgProfile_P001 and CfgProfile_P002
                        // exist, the loop stops at CfgProfile_P003.
                        int n = 1;
                        profName = string.Format("CfgProfile_P{0:000}", n);
                        while (IniFolder.Config.Find(profName) != null)
                        {
                            n++;
                            profName = string.Format("CfgProfile_P{0:000}", n);
                        }

                        // A new profile starts with provisioning and the external host off and an
                        // empty dial prefix and URL, so keys the XML leaves out have defined
                        // values.
                        IniFolder.Config[profName]["DialPlanPrefix"].Value = "";
                        IniFolder.Config[profName]["UseProvisioning"].Int32 = 0;
                        IniFolder.Config[profName]["ProvisioningURL"].Value = "";
                        IniFolder.Config[profName]["UseExternalHost"].Int32 = 0;
                    }

                    StreamReader sr = new StreamReader(s);

                    string result = sr.ReadToEnd();
                    sr.Close();

                    ApplyProvisioningXml(result, profName);

                    IniFolder.Config[profName]["LocallyProvisioned"].Int32 = 1;
                    IniFolder.Config[profName]["Name"].Value = String.Format("Auto Provisioned {0}", DateTime.Now.ToString());
                    IniFolder.Config[profName]["Enabled"].Int32 = 1;
                    // ProvisioningURL may have just been set from the XML's ProvLink node;
                    // provisioning is switched on only when that link is non-empty.
                    IniFolder.Config[profName]["UseProvisioning"].Int32 = (String.IsNullOrEmpty(IniFolder.Config[profName]["ProvisioningURL"].Value) ? 0 : 1);
                    IniFolder.Config["General"]["Profile"].Value = profName;
                }
                catch (Exception ex) { Log.E("{0},{1}", ex.Message, ex.StackTrace); }
                Log.I("Auto provisioning finished");
                File.Delete(s);
            }
        }

        // Executed in some Thread
        private void ProvisioningWork(Object obj)
        {
            // obj is the same instance that DownloadProvisioningFile queued, so wf and this refer
            // to one object.
            Provisioning wf;
            HttpWebRequest webRequest = null;
            HttpWebResponse webresponse = null;

            if (((obj == null) || (obj.GetType() != typeof(Provisioning))))
                return;

            wf = (Provisioning)(obj);

            try
            {
                wf.mbRunning = true;
                webRequest = (HttpWebRequest)WebRequest.Create(wf._provURL);
                // The configured value is in seconds: the default of 10 gives a 10000 ms timeout.
                webRequest.Timeout = 1000 * IniFolder.Config["Advanced"].Get("ProvisioningTimeout", 10).Int32;
                webresponse = (HttpWebResponse)webRequest.GetResponse();

                // ContentLength is -1 when the server sends no length, so that case is still read;
                // only an explicit zero length skips applying and leaves result empty.
                if (webresponse.ContentLength != 0)
                {
                    StreamReader sr = new StreamReader(webresponse.GetResponseStream());

                    string result = sr.ReadToEnd();
                    sr.Close();
                    try
                    {
                        // Failing to write the cached copy is ignored so it cannot stop the
                        // settings from being applied.
                        SaveProvFile(wf._provURL, result);
                    }
                    catch { }

                    ApplyProvisioningXml(result, wf._profileName);
                    this.result = "success";
                }
            }
            catch (System.Exception ex)
            {
                wf.mbRunning = false;
                exception = ex;

                // Maps the failure to a short code: a timeout, an HTTP 404, a WebException with no
                // response at all (for example, no connection), or anything else.
                if (ex is WebException)
                {
                    WebException wex = ex as WebException;
                    if (wex.Status == WebExceptionStatus.Timeout)
                        wf.result = "errTimeout";
                    else if (wex.Response is HttpWebResponse && (wex.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound)
                        wf.result = "errNotFound";
                    else if ((ex as WebException).Response == null)
                        result = "errUnreachable";
                    else
                        result = "errOtherException";
                }
                else if (ex is UnauthorizedAccessException)
                    result = "errUnauthorized";
                else
                    result = "errOtherException";

                Log.E("An error occurred while making the web request: err mess: {0}", ex.Message);
                Log.X("Ex stack trace: {0}", ex.StackTrace);
            }
            finally
            {
                if (webresponse != null)
                    webresponse.Close();
            }

            // Reached after both success and a handled exception, so polling callers always see
            // the worker end.
            wf.mbRunning = false;
        }

        /// <summary>
        /// Required nodes Extension, VMAILPIN, PBXLocalAddr, UseTunnel, TunnelPort and TunnelPass
        /// throw a NullReferenceException when absent, which ends the method partway;
        /// PBXPublicAddr, AssPhoneIntegration and ProvLink are optional. The returned total is
        /// always 0.
        /// </summary>
        private static int ApplyProvisioningXml(string provxml, string profname)
        {
            int total = 0;

            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // document.
            doc.XmlResolver = null;
            doc.LoadXml(provxml);

            IniFolder.Config[profname]["AuthExtension"].Value = doc.SelectSingleNode("/tconfig/Extension").InnerText;
            // The PIN is stored as Crypter.RC2Encrypt output, with the extension text passed as
            // the second argument.
            IniFolder.Config[profname]["AuthPIN"].Value = Crypter.RC2Encrypt(doc.SelectSingleNode("/tconfig/VMAILPIN").InnerText, doc.SelectSingleNode("/tconfig/Extension").InnerText);

            string addr = "";
            string pb_server_addr = doc.SelectSingleNode("/tconfig/PBXLocalAddr").InnerText;
            string[] tokens = pb_server_addr.Split(':');
            if (tokens.Length > 0)
                addr = tokens[0];

            IniFolder.Config[profname]["ServerHost"].Value = addr;
            try
            {
                addr = "";
                pb_server_addr = doc.SelectSingleNode("/tconfig/PBXPublicAddr").InnerText;
                tokens = pb_server_addr.Split(':');

                if (tokens.Length > 0)
                    addr = tokens[0];

                IniFolder.Config[profname]["ServerHostExtern"].Value = addr;
            }
            catch { }

            try
            {
                // Only the exact text "1" switches the global Dialing mode to VoIPPhone; any other
                // value leaves the existing mode unchanged.
                bool ipPhone = doc.SelectSingleNode("/tconfig/AssPhoneIntegration").InnerText == "1";
                if (ipPhone)
                    IniFolder.Config["Dialing"]["Mode"].Value = "VoIPPhone";
            }
            catch { }
            IniFolder.Config[profname]["TunnelEnable"].Value = doc.SelectSingleNode("/tconfig/UseTunnel").InnerText;
            IniFolder.Config[profname]["TunnelPort"].Value = doc.SelectSingleNode("/tconfig/TunnelPort").InnerText;
            IniFolder.Config[profname]["TunnelPassword"].Value = doc.SelectSingleNode("/tconfig/TunnelPass").InnerText;

            XmlNode provurl = doc.SelectSingleNode("/tconfig/ProvLink");
            if (provurl != null)
                IniFolder.Config[profname]["ProvisioningURL"].Value = provurl.InnerText;

            return total;
        }

        /// <summary>
        /// The cached file is named after the last URL path segment, e.g. a URL ending in
        /// "/prov/ext101.xml" is saved as ext101.xml in the Data folder, overwriting any earlier
        /// copy.
        /// </summary>
        private static void SaveProvFile(string url, string provxml)
        {
            string fname = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            fname = Path.Combine(fname, "BRIVOLIA Assistant\\Data");
            fname = Path.Combine(fname, Path.GetFileName(url));

            StreamWriter sw = new StreamWriter(fname);
            sw.Write(provxml);
            sw.Close();
        }

        /// <summary>
        /// Starts the chunked download: shows the progress dialog on the UI thread, then
        /// RespCallback runs on a worker thread when the response headers arrive.
        /// </summary>
        private void AsyncRequest(string reqLink)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(reqLink);
                WebRequestState state = new WebRequestState(BUFFER_SIZE);
                state.Request = request;
                MainForm.Root.Invoke(new ShowHideProgressDlg(ShowProgress));
                request.BeginGetResponse(new AsyncCallback(RespCallback), state);
            }
            catch (Exception exception)
            {
                Log.E("Stack trace: {0}", exception.StackTrace);
            }
        }

        /// <summary>
        /// Records the response and its length, then starts the first read; every later read is
        /// chained from ReadCallback.
        /// </summary>
        private void RespCallback(IAsyncResult asyncResult)
        {
            try
            {
                WebRequestState state = (WebRequestState)asyncResult.AsyncState;
                WebRequest request = state.Request;

                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                state.Response = response;
                state.totalBytes = state.Response.ContentLength;

                Stream streamResponse = state.Response.GetResponseStream();
                state.streamResponse = streamResponse;
                streamResponse.BeginRead(state.bufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallback), state);
            }
            catch (Exception exception)
            {
                Log.E("Stack trace: {0}", exception.StackTrace);
            }
        }

        /// <summary>
        /// Each completed read appends the chunk to the in-memory stream, reports progress and
        /// starts the next read; a zero-byte read marks the end of the stream and triggers cleanup.
        /// </summary>
        private void ReadCallback(IAsyncResult asyncResult)
        {
            try
            {
                WebRequestState state = (WebRequestState)asyncResult.AsyncState;
                Stream streamResponse = state.streamResponse;
                int bytesRead = streamResponse.EndRead(asyncResult);

                if (bytesRead > 0)
                {
                    state.bytesRead += bytesRead;
                    state.OutStream.Write(state.bufferRead, 0, bytesRead);
                    // totalBytes is cast to int and is -1 when the server sends no Content-Length,
                    // so the progress maximum then has no real meaning.
                    MainForm.Root.Invoke(new SetProgressVal(SetProgressValue), state.bytesRead, (int)state.totalBytes);

                    streamResponse.BeginRead(state.bufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallback), state);
                }
                else
                {
                    // End of stream: closes the network stream and response, releases the buffered
                    // data and hides the progress dialog.
                    streamResponse.Close();
                    state.Response.Close();

                    state.OutStream.Seek(0, SeekOrigin.Begin);
                    state.OutStream.Close();
                    state.OutStream.Dispose();
                    state.bufferRead = null;
                    MainForm.Root.Invoke(new ShowHideProgressDlg(HideProgress));
                }
            }
            catch (Exception exception)
            {
                Log.E("Stack trace: {0}", exception.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke from ReadCallback.
        /// </summary>
        private void SetProgressValue(int pos, int max)
        {
            DownloadProgressForm.SetProgress(pos, max);
        }

        private void HideProgress()
        {
            DownloadProgressForm.HideProgressForm();
        }

        private void ShowProgress()
        {
            DownloadProgressForm.ShowProgressForm();
        }


        // Holds state information for each asynchronous WebRequest.
        internal class WebRequestState
        {
            /// <summary>
            /// Running count of bytes received, passed as the progress position.
            /// </summary>
            public int bytesRead;
            /// <summary>
            /// Copied from ContentLength; -1 when the length is unknown.
            /// </summary>
            public long totalBytes;
            public Stream streamResponse;
            public byte[] bufferRead;
            /// <summary>
            /// Memory stream that collects every chunk read from the response.
            /// </summary>
            public System.IO.Stream _outStream;
            private HttpWebRequest _request;
            private HttpWebResponse _response;
            public HttpWebRequest Request
            {
                get { return _request; }
                set { _request = value; }
            }
            public HttpWebResponse Response
            {
                get { return _response; }
                set { _response = value; }
            }
            public Stream OutStream { get { return _outStream; } }

            /// <summary>
            /// Allocates the read buffer at buffSize bytes (BUFFER_SIZE in this class) and a fresh
            /// memory stream for each request.
            /// </summary>
            public WebRequestState(int buffSize)
            {
                bytesRead = 0;
                bufferRead = new byte[buffSize];
                streamResponse = null;
                _outStream = new MemoryStream();
            }
        }  // end class WebRequestState
    }  // end class Provisioning
}
