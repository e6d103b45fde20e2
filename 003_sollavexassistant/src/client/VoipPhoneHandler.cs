using System;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;


namespace sollavex.assistant.client
{
    /// <summary>
    /// This class manages the communication and control of a running instance of BRIVOLIA VoIP phone
    /// application. 
    /// 
    /// It is a singleton, so to use it please write <code>VoipPhoneHandler.Root.YourMethod()</code>
    /// </summary>
    public sealed class VoipPhoneHandler
    {
        private static VoipPhoneHandler s_singleton = null;
        private string m_eventname;
        private string m_sexepath;

        /// <summary>
        /// This holds an easy to use property of whether the VoIPPhone is running, registered and can be used to answer and
        /// generally control the state of a call.
        /// </summary>
        public static bool CanUseVoIPPhoneToAnswer
        {
            get
            {
                // Available is evaluated first, so the config and the wait handle are not read
                // when no executable was found.
                return VoipPhoneHandler.Root.Available && VoipPhoneHandler.Root.Enabled && VoipPhoneHandler.Root.Status == VoipPhoneStatus.Registered;
            }
        }
        /// <summary>
        /// Pickup a call via VoIP phone
        /// </summary>
        /// <returns>true if command was sent</returns>
        public static bool Answer()
        {
            return Root.Call("answer popup-off");
        }
        /// <summary>
        /// Reconnect with BRIVOLIAPhone..
        /// This might cause a temporary disconnect of BRIVOLIAPhone and re-registration at the BRIVOLIA Phone System
        /// </summary>
        /// <returns>true if command was sent</returns>
        public static bool Reconnect()
        {
            return Root.Call("reconnect");
        }
        /// <summary>
        /// Dials the given number using the phone
        /// </summary>
        /// <param name="snumber">The number that should be dialed</param>
        /// <returns>true if command was sent</returns>
        public static bool Dial(string snumber)
        {
            return Root.Call("dial:{0} popup-off", snumber);
        }
        /// <summary>
        /// Minimizes the BRIVOLIA phone taskbar, with a popup of the dial toolbar
        /// Equivalent to the double click behavior
        /// </summary>
        /// <param name="bpopup">State of popup. true if it should popup</param>
        /// <returns>true if command was sent</returns>
        public static bool Minimize(bool bpopup)
        {
            return Root.Call("minimize popup-{0}", bpopup ? "on" : "off");
        }

        private VoipPhoneHandler()
        {
        }
        /// <summary>
        /// This is the singleton of the VoipPhoneHandler
        /// </summary>
        public static VoipPhoneHandler Root
        {
            get
            {
                // The instance is created on first access and reused afterwards, so cached paths
                // and names live for the whole process.
                if (s_singleton == null)
                {
                    s_singleton = new VoipPhoneHandler();
                }
                return s_singleton;
            }
        }
        /// <summary>
        /// Name of the BRIVOLIA wait handle that is signaled while the phone is registered
        /// </summary>
        private string EventName
        {
            get
            {
                if (m_eventname == null)
                {
                    // The handle name depends on the Windows user name, so each user's phone is
                    // seen separately. The name is built once and then cached.
                    m_eventname = string.Format("3cxvp_{0}_registered", Environment.UserName);
                }
                return m_eventname;
            }
        }
        /// <summary>
        /// Stops BRIVOLIA Phone by executing BRIVOLIAPhone.exe with the close command
        /// </summary>
        public void StopPhone()
        {
            Call("close");
        }
        /// <summary>
        /// Returns the status of the registration of BRIVOLIAPhone by checking its registration wait handle
        /// </summary>
        public VoipPhoneStatus Status
        {
            get
            {
                try
                {
                    using (EventWaitHandle wh = EventWaitHandle.OpenExisting(EventName))
                    {
                        // A 1 ms wait only samples whether the handle is signaled right now,
                        // without blocking the caller.
                        if (wh.WaitOne(1))
                            return VoipPhoneStatus.Registered;
                        else
                            return VoipPhoneStatus.NotRegistered;
                    }
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    return VoipPhoneStatus.Stopped;
                }
                catch
                {
                    return VoipPhoneStatus.Error;
                }
            }
        }
        /// <summary>
        /// Full path of the phone executable, or null/empty if it is not available
        /// </summary>
        public string ExecutablePath
        {
            get
            {
                if (m_sexepath == null)
                {
                    // A missing value reads as "FALSE". Anything other than exactly "TRUE" makes
                    // the phone count as unavailable.
                    string sphone = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BRIVOLIA\BRIVOLIA Assistant", "Phone", "FALSE");
                    if ( sphone!= "TRUE") // we don't support 3xphone
                    {
                        m_sexepath = null;
                        // The cache stays null on this path, so the registry is read again on
                        // every access.
                        return "";
                    }

                    String regpath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BRIVOLIA\BRIVOLIA Assistant", "InstallPath", String.Empty);
                    if (!String.IsNullOrEmpty(regpath))
                    {
                        m_sexepath = Path.Combine(regpath, "BRIVOLIAPhone.exe");
                    }

                    // Lookup order is the install path from the registry, then the Program Files
                    // folder, then a path relative to the current location. The first file that
                    // exists wins.
                    if (String.IsNullOrEmpty(m_sexepath) || !File.Exists(m_sexepath))
                    {
                        m_sexepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"BRIVOLIAPhone\BRIVOLIAPhone.exe");
                    }

                    if (String.IsNullOrEmpty(m_sexepath) || !File.Exists(m_sexepath))
                    {
                        m_sexepath = sollavex.data.PathHelpers.NormalizePath(@".\3CXPhone.exe");
                    }
                    if (String.IsNullOrEmpty(m_sexepath) || !File.Exists(m_sexepath))
                    {
                        // Null here means no candidate exists, and the null is kept in the cache.
                        // Each later read repeats the lookup.
                        m_sexepath = null;
                    }
                }

                return m_sexepath;
            }
        }

        public bool Available
        {
            get
            {
                return !string.IsNullOrEmpty(ExecutablePath);
            }
        }
        public bool Enabled
        {
            get
            {
                // The comparison is exact and case-sensitive; any other dialing mode disables the
                // phone.
                return (sollavex.data.IniFolder.Config["Dialing"]["Mode"].Value == "VoIPPhone");
            }
        }

        /// <summary>
        /// Waits until the status changes to something different then the given status.
        /// This is useful for example to wait until the registration takes place.
        /// </summary>
        /// <param name="vps">The status that should be different</param>
        /// <param name="mstimeout">The timeout in millisecond</param>
        /// <returns>true if status turned different within the time, false if timeout occurred</returns>
        public bool WaitUntilNotStatus(VoipPhoneStatus vps, int mstimeout)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Polls about every 10 ms. The timeout is only checked while the status is still
            // unchanged, so a timeout of zero or less still samples the status once.
            while (Status == vps)
            {
                if (sw.ElapsedMilliseconds >= mstimeout)
                    return false;
                Thread.Sleep(10);
                Thread.Sleep(0);
            }
            return true;
        }
        /// <summary>
        /// Waits until the required status is set, or the time out passes.
        /// </summary>
        /// <param name="vps">The status that should become active</param>
        /// <param name="mstimeout">The timeout in msec</param>
        /// <returns>true if status reached within the time, false if timeout occurs</returns>
        public bool WaitForStatus(VoipPhoneStatus vps,int mstimeout)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (Status != vps)
            {
                if (sw.ElapsedMilliseconds >= mstimeout)
                    return false;
                Thread.Sleep(10);
                Thread.Sleep(0);
            }
            return true;
        }
        /// <summary>
        /// Starts the VoipPhone in the background and waits until it is registered (up to a time out time)
        /// </summary>
        /// <returns>true if phone is registered, false if phone could not be registered</returns>
        public bool StartAndRegister()
        {
            // The phone is launched only when it is Stopped. From NotRegistered or Error the
            // method just waits, up to 10 seconds, for registration.
            if ( Status == VoipPhoneStatus.Stopped )
                Call("minimize popup-off");
            if (!WaitForStatus(VoipPhoneStatus.Registered, 10000))
                return false;
            return true;
        }

        /// <summary>
        /// Starts the command line for this VoipPhone in the background
        /// </summary>
        /// <returns>true if the command was sent, false if it was not</returns>
        public bool Call(string scommandlineformat, params object[] prms)
        {
            // A missing executable shows an error dialog, so any command, Answer and Dial
            // included, can show UI to the user.
            if (String.IsNullOrEmpty(ExecutablePath))
            {
                sollavex.assistant.controls.MsgBoxHlps.MsgBoxError(sollavex.data.IniFolder.UIRes["MainForm"]["errVoIPPhoneNotFound"].Value);
                return false;
            }
            try
            {

                // The process name is the executable's file name without ".exe", so
                // "BRIVOLIAPhone.exe" is looked up as "BRIVOLIAPhone". No matching process means
                // this call is the one that launches the phone.
                Process[] prvs = Process.GetProcessesByName(Path.GetFileName(ExecutablePath).Replace(".exe", string.Empty));
                bool bLoadedNow = (prvs.Length == 0);
                // The command line is built with String.Format, so a format with no placeholders
                // and no arguments is passed through unchanged.
                using (Process p = Process.Start(ExecutablePath, String.Format(scommandlineformat, prms)))
                {
                    // The wait for input idle happens only when this call launched the phone,
                    // giving it up to 5 seconds to come up. When an instance was already running,
                    // the call returns without that wait.
                    if (bLoadedNow)
                        p.WaitForInputIdle(5000);
                }
                return true;
            }
            catch (Exception e)
            {
                // Start failures are logged, not shown, and reported as false.
                sollavex.sip.Log.E("{0}:{1} {2}",e.GetType().Name,e.Message,e.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Describes the status of the softphone according to our knowledge about it
        /// </summary>
        public enum VoipPhoneStatus
        {
            Error,
            Stopped,
            Registered,
            NotRegistered
        }
    }
}
