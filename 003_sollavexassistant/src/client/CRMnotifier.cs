/*
 * Starts, watches and stops an external CRM helper and forwards call-state changes to a separate
 * notifier executable as command-line arguments. RunCRM launches the helper and hooks its exit, so
 * that a timer relaunches it after a configurable pause while the CRM setting stays enabled.
 * StopCRM unhooks that handler before shutting the helper down, which keeps a deliberate stop from
 * triggering a relaunch. CallUpdate filters connection records for the local extension, remembers
 * the last record per call ID, and turns status transitions into start, connected and end
 * notifications. Each notification spawns a short-lived notifier process and does not wait for it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;

using sollavex.sip;
using sollavex.data;

#endregion

namespace sollavex.assistant.client
{

    public sealed class CRMnotifier
    {
        /// <summary>
        /// Set from the wizard first-run flag in CRMRegister; after a successful wizard launch it
        /// becomes 1.
        /// </summary>
        private static int CRMRunCount;
        static CRMnotifier s_singleton;

        /// <summary>
        /// The helper process this instance launched. It is null before the first launch and after
        /// StopCRM, and RunCRM replaces it.
        /// </summary>
        Process m_proc_crm;
        /// <summary>
        /// A pending relaunch timer. A non-null value blocks a second timer from being scheduled,
        /// and timer_Tick clears it.
        /// </summary>
        System.Threading.Timer _crmStartTimer;

        /// <summary>
        /// ANSI Win32 INI reader, exposed under a different managed name and used by GetKeyValue.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA")]
        static extern int GetKeyValueA(string strSection,
                                string strKeyName,
                                string strNull,
                                StringBuilder RetVal,
                                int nSize,
                                string strFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA")]
        static extern bool WritePrivateProfileString(string sectName,
                            string keyName, string str, string filePath);

        /// <summary>
        /// The last accepted record for each call ID. CallUpdate compares against it to detect
        /// transitions and removes the entry when the call ends. It also serves as the lock for
        /// CallUpdate.
        /// </summary>
        private Dictionary<int, OPActiveConnection> m_connections = new Dictionary<int, OPActiveConnection>();

        private CRMnotifier()
        {

        }

        /// <summary>
        /// Lazily created on first access, with no synchronisation around the null check.
        /// </summary>
        public static CRMnotifier Root
        {
            get
            {
                if (s_singleton == null)
                    s_singleton = new CRMnotifier();
                
                return s_singleton;
            }
        }

        /// <summary>
        /// Returns false when CRM is disabled or its files are missing, and true when the helper is
        /// already alive or was just started. A helper found running through the named mutex, but
        /// not owned here, is stopped first so only one instance remains.
        /// </summary>
        public bool RunCRM()
        {
            if (!IsCRMenabled() || !IsCRMavailable())
                return false;
            
            if (m_proc_crm != null && !m_proc_crm.HasExited)
                return true;

            if (IsCRMrunning())
                StopCRM();

            if (m_proc_crm != null)
                m_proc_crm.Dispose();
            m_proc_crm = new Process();
            m_proc_crm.StartInfo.FileName = CRMappPath;
            m_proc_crm.StartInfo.WorkingDirectory = Path.GetDirectoryName(CRMappPath);
            m_proc_crm.EnableRaisingEvents = true;

            // Process.Start returns false when no new process was started. In that case the method
            // looks for an existing process by name and tries to hook its exit, but still reports
            // failure.
            if (m_proc_crm.Start() == false)
            {
                try
                {
                    Process[] p = Process.GetProcessesByName("BRIVOLIA Assistant CRM");
                    if (p.Length > 0)
                        p[0].Exited += new EventHandler(crmProcess_Exited);
                }
                catch
                { 
                }                
                return false;
            } 
            
            // The handler is attached only after a successful start, so a failed launch never
            // schedules a relaunch.
            m_proc_crm.Exited += new EventHandler(crmProcess_Exited);
            // Waits up to 5 seconds for the helper's message loop to go idle before the caller
            // continues.
            m_proc_crm.WaitForInputIdle(5000);

            return true;
        }

        /// <summary>
        /// Runs when the helper exits. It schedules a one-shot relaunch only if CRM is still
        /// enabled and no timer is pending.
        /// </summary>
        void crmProcess_Exited(object sender, EventArgs e)
        {
            if (IniFolder.Config["CRM"]["Enabled"].Int32 == 1 &&
                 _crmStartTimer == null)
            {
                _crmStartTimer = new System.Threading.Timer(new System.Threading.TimerCallback(timer_Tick));
                // give some time for fully exit  crm process
                int timeoutSec = IniFolder.Config["Advanced"]["CRMRestTimeout"].Int32;
                // The setting is in seconds. For example, 3 becomes 3000 ms, while 0 or a negative
                // value falls back to 6000 ms. The period is Infinite, so the timer fires once.
                timeoutSec = (timeoutSec <= 0) ? 6000 : timeoutSec * 1000;
                _crmStartTimer.Change(timeoutSec, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// The sender is the timer itself, because a Timer built with only a callback passes itself
        /// as the state. Clearing the field first lets a later exit schedule a new timer.
        /// </summary>
        private void timer_Tick(object sender)
        {
            _crmStartTimer = null;
            try
            {
                (sender as System.Threading.Timer).Dispose();
            }
            catch
            { 
            }

            if (IniFolder.Config["CRM"]["Enabled"].Int32 == 1)
                RunCRM();
        }


        internal Process CRMProcess
        {
            get { return m_proc_crm; }
        }


        /// <summary>
        /// Asks the helper to close through the notifier menu command "E". It then waits 5 seconds
        /// for its own process before killing it, and finally polls the running mutex for up to 5
        /// seconds.
        /// </summary>
        public void StopCRM()
        {
            if (m_proc_crm == null)
            {
                if (IsCRMrunning())
                    CallCRMmenu("E");
            }
            else
            {
                // The Exited handler must be detached before the helper is asked to close;
                // otherwise crmProcess_Exited would schedule a relaunch.
                m_proc_crm.Exited -= crmProcess_Exited;
                CallCRMmenu("E");
                if (m_proc_crm.WaitForExit(5000) == false)
                    m_proc_crm.Kill();
                m_proc_crm.Dispose();
                m_proc_crm = null;
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Checks every 500 ms, so at most about ten checks are made. It returns early once the
            // mutex no longer exists, and never reports a timeout.
            while (sw.ElapsedMilliseconds < 5000)
            {
                if (IsCRMrunning() == false)
                    break;
                System.Threading.Thread.Sleep(500);
            } 
            sw.Stop();
        }

        /// <summary>
        /// The helper is treated as running exactly when a named mutex with this name exists. Any
        /// failure to open it, including a missing mutex, yields false.
        /// </summary>
        public bool IsCRMrunning()
        {
            try
            {
                System.Threading.Mutex.OpenExisting("BRIVOLIA.Assistant.CRM.Integration.Running").Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string CRMappPath { get { return PathHelpers.NormalizePath(@".\CRM\BRIVOLIA Assistant CRM.exe"); } }

        public string CRMnotifierPath { get { return PathHelpers.NormalizePath(@".\CRM\CallNotifier.exe"); } }

        /// <summary>
        /// All three must exist: the helper executable, the notifier executable, and a Plugins
        /// folder beside the helper.
        /// </summary>
        public bool IsCRMavailable()
        {
            if (File.Exists(CRMappPath) == false)
                return false;

            if (File.Exists(CRMnotifierPath) == false)
                return false;

            if (Directory.Exists(Path.Combine(Path.GetDirectoryName(CRMappPath), "Plugins")) == false)
                return false;

            return true;
        }

        public bool IsCRMenabled()
        {
            if (IniFolder.Config["CRM"]["Enabled"].Int32 != 1)
                return false;

            return true;
        }

        /// <summary>
        /// Runs the setup wizard from the CRM folder next to the given executable, waiting up to 10
        /// seconds. This happens only while the first-run flag is not 1. The flag is written only
        /// after a successful launch, so a failed launch is retried on the next call.
        /// </summary>
        public void CRMRegister(string ExecutablePath)
        {
            int.TryParse(IniFolder.Config["CRM"]["CRMWIZARDFIRSTRUN"].Value, out CRMRunCount);
            if (CRMRunCount != 1)
            {
                try
                {
                    Process clientProcess = Process.Start(Path.Combine(Path.GetDirectoryName(ExecutablePath), @"CRM\3CXCRMWizard.exe"));
                    clientProcess.WaitForExit(10000);

                    IniFolder.Config["CRM"]["CRMWIZARDFIRSTRUN"].Value = "1";
                    CRMRunCount = 1;
                }
                catch (Exception ex)
                {
                    Log.X(String.Format("An error occurred: while trying to start the following process {0}", Path.Combine(Path.GetDirectoryName(ExecutablePath), @"CRM\3CXCRMWizard.exe")));
                    Log.X("Exception: " + ex.Message);
                    Log.X("Ex stack trace:", ex.StackTrace);
                }
            } 
        }

        /// <summary>
        /// Reads one INI value through a 255-character buffer, with an empty default. Longer values
        /// come back truncated.
        /// </summary>
        static string GetKeyValue(string Section, string KeyName, string FileName)
        {
            try
            {
                StringBuilder temp = new StringBuilder(255);
                GetKeyValueA(Section, KeyName, string.Empty, temp, 255, FileName);
                return temp.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Ignores records that are null, have a non-positive call ID, belong to another source
        /// number, or are marked as barge-in. A record is treated as outbound dialling when it
        /// carries the "__MakeCall" marker itself, when its stored predecessor carried it, or when
        /// ExternalParty equals "MakeCall" in any case.
        /// </summary>
        public void CallUpdate(OPActiveConnection opac, OPNotificationType opnt, SIPClientSession sipsess)
        {
            if (!IsCRMenabled())
                return;

            if (!IsCRMavailable())
                return;

            lock (m_connections)
            {
                string src_sAddress = sipsess.Conf._user;

                if (opac == null)
                    return;

                if (opac.CallID <= 0)
                    return;

                if (opac.SourceDN == null || opac.SourceDN.Number != src_sAddress)
					return;

				if (opac.ExternalParty == "cm_barge_in")
					return;

                OPActiveConnection opcurr;
                if (m_connections.TryGetValue(opac.CallID, out opcurr) == false)
                    opcurr = null;

                OPConxDir conxDirection = opac.Direction;
                OPConStat conxStatus = opac.Status;
                // Because && binds tighter than ||, the test reads as "(predecessor exists and is
                // marked) or party is MakeCall". Copying the marker onto the new record keeps it
                // alive for later updates.
                if (opcurr != null && opcurr.GetAttachedDataParameter("__MakeCall") != null ||
                    0 == string.Compare(opac.ExternalParty, "MakeCall", true))
                    opac.SetAttachedDataParameter("__MakeCall", true);
                if (opac.GetAttachedDataParameter("__MakeCall") != null)
                {
                    if (conxStatus == OPConStat.Ringing)
                        conxStatus = OPConStat.Dialling;

                    conxDirection = OPConxDir.Out;
                }
                // The end notification uses the stored record's ExternalParty. A delete for a call
                // never seen before is ignored.
                if (opcurr != null && opnt == OPNotificationType.DeletedRecord)
                {
                    OnCallEnd(new CRMevent(conxDirection == OPConxDir.Out, opac.CallID, opcurr.ExternalParty));
                    m_connections.Remove(opac.CallID);
                    return;
                }

                if (opac.SourceDN == null)
                    return;

                if ((opac.SourceDN is OPExtension) == false)
                    return;

                OPExtension opExt = opac.SourceDN as OPExtension;                

                if (opnt == OPNotificationType.Add ||
                    opnt == OPNotificationType.Update)
                {

                    if (opExt.Number != src_sAddress)
                        return;

                    // Stored before the status checks, so the next update compares against this
                    // record.
                    m_connections[opac.CallID] = opac;
                    
                    // Ringing and Dialling notify only on the first record for a call ID.
                    // Connected notifies only when the previous record was not already Connected,
                    // so a call first seen as Connected produces no notification.
                    if (conxStatus == OPConStat.Ringing)
                    {
                        if (opcurr == null)
                            OnCallStarting(new CRMevent(false, opac.CallID, opac.ExternalParty));
                    }
                    else if (conxStatus == OPConStat.Dialling)
                    {
                        if (opcurr == null)
                            OnCallStarting(new CRMevent(true, opac.CallID, opac.ExternalParty));
                    }
                    else if (conxStatus == OPConStat.Connected)
                    {
                        if (opcurr != null && opcurr.Status != OPConStat.Connected)
                            OnCallConnected(new CRMevent(conxDirection == OPConxDir.Out, opac.CallID, opac.ExternalParty));
                    }

                    return;
                }
            }
        }

        void OnCallStarting(CRMevent e)
        {
            StringBuilder bSparams = new StringBuilder();
            // For example, an inbound call 42 from 5551234 becomes: /N:S /T:I /I:42 /C:"5551234".
            bSparams.AppendFormat("/N:S /T:{0} /I:{1}", e.Outbound ? "O" : "I", e.CallID);
            if (!String.IsNullOrEmpty(e.CallerID))
                bSparams.AppendFormat(" /C:{0}", QuoteArgument(e.CallerID));

            CallCRM(bSparams.ToString());
        }

        void OnCallConnected(CRMevent e)
        {
            StringBuilder bSparams = new StringBuilder();
            bSparams.AppendFormat("/N:C /T:{0} /I:{1}", e.Outbound ? "O" : "I", e.CallID);
            if (!String.IsNullOrEmpty(e.CallerID))
                bSparams.AppendFormat(" /C:{0}", QuoteArgument(e.CallerID));

            CallCRM(bSparams.ToString());
        }

        void OnCallEnd(CRMevent e)
        {
            StringBuilder bSparams = new StringBuilder();
            bSparams.AppendFormat("/N:E /T:{0} /I:{1}", e.Outbound ? "O" : "I", e.CallID);
            if (!String.IsNullOrEmpty(e.CallerID))
                bSparams.AppendFormat(" /C:{0}", QuoteArgument(e.CallerID));

            CallCRM(bSparams.ToString());            
        }

        /// <summary>
        /// Strips embedded double quotes and wraps the value in quotes. Trailing backslashes are
        /// doubled so the closing quote is not escaped; for example, ab\ becomes "ab\\".
        /// </summary>
        static string QuoteArgument(string value)
        {
            string s = value.Replace("\"", "");
            int trailing = s.Length - s.TrimEnd('\\').Length;
            return "\"" + s + new string('\\', trailing) + "\"";
        }

        public bool CallCRMmenu(string smenu)
        {
            return CallCRM(string.Format("/N:M /M:{0}", smenu)); 
        }

        /// <summary>
        /// Starts the notifier from its own folder and disposes the Process handle immediately
        /// without waiting. It returns false and logs the error when the start throws.
        /// </summary>
        bool CallCRM(string sparams)
        {
            string sFileName = CRMnotifierPath;
            string sWorkingDirectory = Path.GetDirectoryName(sFileName);
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo(sFileName, sparams);
				psi.WorkingDirectory = sWorkingDirectory;
				using (Process.Start(psi))
				{ }
				return true;
			}
			catch
			{
				Log.E("Error starting process {0} {1}", sFileName, sparams);
				return false;
			}
        }

    }

    /// <summary>
    /// Holds a call notification: the direction flag, the call ID, and the caller ID, which is
    /// omitted from the arguments when null or empty.
    /// </summary>
    public sealed class CRMevent
    {
        public bool Outbound;
        public int CallID;
        public string CallerID;

        public CRMevent()
        {
            // -1 marks an event with no call ID.
            CallID = -1;
            CallerID = null;
            Outbound = false;
        }

        public CRMevent(bool boutbound, int icallid, string scallerid)
        {
            Outbound = boutbound;
            CallID = icallid;
            CallerID = scallerid;
        }
    }

}
