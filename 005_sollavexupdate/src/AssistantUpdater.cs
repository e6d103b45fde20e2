/*
 * Runs a client update from a small progress form: once the form loads, a thread-pool worker
 * checks the command-line arguments, shuts down running assistant clients and phone processes, and
 * copies files from per-user store folders under the roaming application-data Temp area into the
 * client directory. Before each file is overwritten, the existing copy is saved into a rollback
 * folder. On any exception the worker disables automatic update in config.ini, removes the tapi
 * store and copies the saved files back. In every outcome it then tries to restart the assistant
 * client, stops the IPC server process and closes the form. The worker reaches the UI only through
 * Invoke with the delegates declared on the class, and shares m_clientdir, _rollBackPath and
 * ipcClient across its steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.Security.AccessControl;
using System.Collections;
using Microsoft.Win32;
using IPCRemoting;
using System.Drawing;
using System.Runtime.Remoting;
using sollavex.assistant;
using sollavex.sip;
namespace sollavex.update
{
    /// <summary>
    /// The form is fixed-size, top-most and has no control box, so the user cannot close it; it
    /// closes only when the worker invokes CloseApplication.
    /// </summary>
    public class AssistantUpdater : Form
    {
        /// <summary>
        /// Default total wait in milliseconds for WaitForMutexToEnd. It polls once a second, so
        /// this allows about 25 checks.
        /// </summary>
        static int AssistantWaitTimeout = 25000;
        /// <summary>
        /// Milliseconds CloseOtherAssists waits for each client process to exit before calling Kill
        /// on it.
        /// </summary>
        static int AssistantTimeoutBefKill = 7000;
        /// <summary>
        /// Process name without extension. It is also used to build the client exe path and the
        /// running-mutex names, e.g. "sollavex.assistant.client.user1.running".
        /// </summary>
        static string AssistantProcName = "sollavex.assistant.client";

        /// <summary>
        /// Store name of the folder that receives the pre-update copies of overwritten files.
        /// </summary>
        static string RollBackName = @"RollBack";
        /// <summary>
        /// Store name compared case-insensitively. Both the update and the rollback hand a store or
        /// folder with this name to TAPIUpdate instead of plain copying.
        /// </summary>
        static string TapiName = "tapi";
        /// <summary>
        /// Store names ending in this text, and destination folders with this name, make the code
        /// check IsOutLookRunning.
        /// </summary>
        static string CRMName = "crm";
        static string Title = "BRIVOLIA Call Assistant Updater";

        /// <summary>
        /// Lets the worker thread set the status label on the UI thread through Invoke.
        /// </summary>
        private delegate void SetStatusDlg(string status);

        /// <summary>
        /// Used with Invoke so the worker thread blocks until the user dismisses the message box.
        /// </summary>
        delegate DialogResult ShowMessageDlg(string msg, string title, MessageBoxButtons btn, MessageBoxIcon icon);

        delegate void CloseAppDlg();

        /// <summary>
        /// Thrown when a tapi or crm update meets a running process reported by IsOutLookRunning;
        /// StartUpdating catches it to show its own message before rolling back.
        /// </summary>
        class OutLookException : Exception
        {
            public OutLookException()
            { }
        }

        /// <summary>
        /// Returns the event handle as a number, or 0 when the event cannot be opened;
        /// WaitForEventNull treats 0 as "event gone".
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern UInt32 OpenEvent(UInt32 dwDesiredAccess, Boolean bInheritHandle, String lpName);
        [DllImport("kernel32", SetLastError = true)]
        internal static extern Boolean CloseHandle(IntPtr hObject);

        #region P/Invoke

        /// <summary>
        /// ANSI INI reader, wrapped by GetKeyValue.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA")]
        private static extern int GetKeyValueA(string strSection, string strKeyName, string strNull, StringBuilder RetVal, int nSize, string strFileName);
        /// <summary>
        /// ANSI INI writer used by CheckUpdateAutoUpdate; its result is not checked.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA")]
        private static extern bool WritePrivateProfileString(string sectName,
                                                                  string keyName,
                                                                  string str,
                                                                  string filePath);
        #endregion

        private IContainer components;
        private ProgressBar progressBar;
        private Label titleLabel;
        /// <summary>
        /// Client installation directory taken from args[3]; it is the target for both the copies
        /// and the rollback.
        /// </summary>
        private string m_clientdir = null;
        /// <summary>
        /// Stays empty until the rollback store is resolved; while it is empty, the catch block in
        /// StartUpdating skips the rollback.
        /// </summary>
        private string _rollBackPath = string.Empty;
        /// <summary>
        /// Lowercased so CheckExeAndStop never kills processes that share this updater's own file
        /// name.
        /// </summary>
        private string _appName = string.Empty;
        /// <summary>
        /// Set only in IPC mode (args[1] is "0"). It stays null otherwise, and every SendCommand is
        /// then skipped.
        /// </summary>
        private OPIPCEvent ipcClient = null;
        private string[] _args = null;
        /// <summary>
        /// Updater Client Constructor 
        /// </summary>
        /// <param name="args">
        /// 1st Arg Mandatory: The logged in user on BRIVOLIA Assistant. 
        /// 2nd Arg Mandatory: 0 if the updater server is contacted over IPC, any other value otherwise
        /// 3rd Arg Mandatory: The installed call assistant version to commit after a successfull update, or 0. 
        /// 4th Arg Mandatory: The ClientDirectory (Call assistant client directory)
        /// the rest of the arguments are storenames carrying the update files 
        /// </param>
        public AssistantUpdater(string[] args) 
        {
            InitializeComponent();
            this.Text = Title;
            this.titleLabel.Text = "Updating...";
            _args = args;
            // Lowercased to match the lowercased file-name comparison in CheckExeAndStop.
            _appName = Path.GetFileName(Application.ExecutablePath).ToLower();            
        }

        #region Dialog Stuff

        private void SetStatus(string status)
        {
            this.titleLabel.Text = status;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.titleLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 35);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(257, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 0;
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new System.Drawing.Point(12, 9);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(257, 23);
            this.titleLabel.TabIndex = 1;
            this.titleLabel.Text = "label1";
            this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PrgrDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(281, 67);
            this.ControlBox = false;
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrgrDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrgrDialog";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion
        protected override void OnLoad(EventArgs e)
        {
            // The update runs off the UI thread so the marquee bar keeps animating. Every UI
            // change from the worker goes through Invoke, which needs the form's handle; the
            // handle exists by the time OnLoad runs.
            ThreadPool.QueueUserWorkItem(new WaitCallback(StartUpdating), _args);
       
            base.OnLoad(e);
        }
       
        /// <summary>
        /// Called only through Invoke at the end of StartUpdating.
        /// </summary>
        private void CloseApplication()
        {
            this.Close();
        }

        /// <summary>
        /// Steps run in a fixed order: validate the arguments, stop the clients and phones, reset
        /// the rollback folder, copy the stores, then commit the version. Files can only be
        /// replaced after the processes holding them have stopped. A return from inside the try
        /// still runs the finally block, which restarts the client and closes the form.
        /// </summary>
        private void StartUpdating(object state)
        {
            this.Invoke(new SetStatusDlg(SetStatus), "Start Updating...");

            
            Log.I("Start update Procedure");

            bool isGuiMode = false;
            bool inError = false;
            bool isPluginsPatch = false;
            String sclientpath = String.Empty;
            String loggedUser = String.Empty;
            string[] args = null;
            try
            {
                
                args = state as string[];

                // Lowercased because CloseOtherAssists compares it with lowercased process owners
                // and GetFolderFromStore substitutes it into a lowercased path.
                loggedUser = args[0].Trim().ToLower();

                // Any value other than "0" selects GUI mode: no IPC client is created, and the
                // client is later restarted directly with RunApp.
                isGuiMode = args[1].Equals("0") ? false : true;
                
                if (!isGuiMode)
                {
                    // Registered first so that stopping the phone, committing the version and
                    // restarting the client can send commands to the updater server.
                    ipcClient = IPCRemoting.IPCRemoting.RegisterClient();
                }

                // The client directory is checked before anything is stopped, so bad arguments
                // leave running clients untouched.
                m_clientdir = args[3];
                if (!Directory.Exists(m_clientdir))
                {
                    Log.I("Invalid Arguments. Closing updater");
                    this.Invoke(new ShowMessageDlg(ShowMessage), "The provided argmunts are invalid. The upadter process will stop", Title, MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                    // _rollBackPath is still empty here, so the finally block only restarts the
                    // client and closes the form.
                    return;
                }
                // The client exe must exist in the client directory, because it is used both to
                // send exit commands and to restart the client.
                sclientpath = Path.Combine(args[3], AssistantProcName + ".exe");
                if (!File.Exists(sclientpath))
                {
                    Log.I("The path to assistant client is invalid or the path to exe is missing. Closing updater");
                    this.Invoke(new ShowMessageDlg(ShowMessage), "Invalid Arguments. The assistant client path is incorrect",
                                       Title, MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                    return;
                }

                this.Invoke(new SetStatusDlg(SetStatus), "Closing Assistant clients...");


                Log.I("Closing the main assistant client");
                //Close the assitant which the updater was called from
                RunApp(sclientpath, "{0}", "-cmd exit");
                // Waits up to AssistantWaitTimeout for the running mutex named after the account
                // that runs this updater, not after args[0]. The timeout ends silently.
                // CloseOtherAssists then returns false only when an exception escapes its
                // per-process loop.
                WaitForMutexToEnd(string.Format("sollavex.assistant.client.{0}.running", Environment.UserName.Trim().ToLower()));
         
                // Close any other assistant if running
                if (!CloseOtherAssists(sclientpath, loggedUser))
                {
                    Log.E("There are Assistant clients still running which could not be closed. Stopping the upate procedure");
                    this.Invoke(new ShowMessageDlg(ShowMessage), "Some of the Assistant client instances could not be stopped. Please stop this instaces and try again",
                                         Title, MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                    return;
                }

                this.Invoke(new SetStatusDlg(SetStatus), "Closing Voip Phone...");


                // args[0] is passed trimmed but not lowercased; CloseAllVoipPhones compares user
                // names case-insensitively itself.
                Log.I("Closing voip phone");
                //
                // Close all voip phones
                //
                CloseAllVoipPhones(Path.Combine(args[3], "BRIVOLIAPhone.exe"), args[0].Trim());

                this.Invoke(new SetStatusDlg(SetStatus), "Start Updating...");
                Log.I("Start updating");

                // Resolves the RollBack store inside the logged user's Temp area, which may belong
                // to another account (see GetFolderFromStore).
                _rollBackPath = GetFolderFromStore(RollBackName, loggedUser);
                // Delete earlier rollback files
                try
                {
                    // Clearing leftovers means a later rollback restores only files saved during
                    // this run. Failures here are ignored and the update continues.
                    if (Directory.Exists(_rollBackPath))
                        Directory.Delete(_rollBackPath, true);
                    //Create RollBack Dir
                    Directory.CreateDirectory(_rollBackPath);
                }
                catch
                {

                }
                // When args[4] is "PluginsPatch" and matching store folders exist, the stores come
                // from a folder scan and the remaining arguments are ignored. Otherwise every
                // argument from index 4 on is a store name, e.g.
                // {"user1","0","0",dir,"appfolder_bin","tapi"} yields appfolder_bin and tapi.
                List<String> stores = CheckPluginPatch(args, loggedUser);
                if (stores == null)
                {
                    stores = new List<string>();
                    for (int i = 4; i < args.Length; i++)
                    {
                        stores.Add(args[i]);
                    }
                }
                else
                {
                    isPluginsPatch = true;
                }
                //
                // Iterate all the files and move them to the call assistant folder
                //
                for (int i = 0; i < stores.Count; i++)
                {
                    // An exception from any store, including OutLookException, stops the loop and
                    // leads to rollback. A false return (no underscore, missing store folder) is
                    // ignored.
                    UpdateCopyFiles(stores[i], loggedUser);
                }

                // args[2] equal to "0" means there is no version to commit. Otherwise the version
                // is written locally and, in IPC mode, also sent as "commit_vers"; failures of the
                // IPC send are ignored.
                this.Invoke(new SetStatusDlg(SetStatus), "Committing new version...");
                // Commit the version if it is sent by the call assistant
                if (!args[2].Equals("0"))
                {
                    //Updater called by call assitant, go update it as well
                    CommitAvVersion(args[2]);
                    if (ipcClient != null)
                    {
                        try
                        {
                            ipcClient.SendCommand("commit_vers", args[2]);
                        }
                        catch
                        {

                        }
                    }
                }
                //Wait for operation to complete
                Thread.Sleep(1000);

            }
            catch (Exception e)
            {
                // Both branches show a message first. After that, auto-update is disabled, the
                // tapi store is removed and the rollback runs.
                if (e is OutLookException)
                {
                    Log.E(String.Format(@"The following Outlook exception was thrown
                                    Error: {0} \r\n Stack Trace: {1}", e.Message, e.StackTrace));

                    this.Invoke(new ShowMessageDlg(ShowMessage), "The update could not be completed because Microsoft Outlook is running. Please close Microsoft Outlook and update by going to Help > Updates in the BRIVOLIA Assistant menu",
                                        "BRIVOLIA Updater", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Log.E(String.Format(@"An error occurred while Updating the call assistant
                                    Error: {0} \r\n Stack Trace: {1}", e.Message, e.StackTrace));

                    this.Invoke(new ShowMessageDlg(ShowMessage), "The update procedure failed. For more information check the log file brivoLiaUpdaterClient.log in the Logs folder.\r\n Press OK button to restore your system to the previous state.",
                                        "BRIVOLIA Updater", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // args can be null if the exception happened before it was set. The empty string
                // then limits CheckAndClearAutoUp to the current account's config.ini.
                CheckAndClearAutoUp(args != null && args.Length > 0 ? args[0].Trim().ToLower() : string.Empty);

                if (args != null && args.Length > 0)
                {
                    // Removes the logged user's tapi store folder, whatever stage the failure
                    // happened at.
                    CheckAndDelTapiDir(args[0].Trim().ToLower());
                }
                
                //Rollback
                if (_rollBackPath != String.Empty)
                {
                    // The rollback runs only after the rollback path was set, i.e. after argument
                    // checks and client shutdown succeeded.
                    this.Invoke(new SetStatusDlg(SetStatus), "RollingBack...");
                    if (!RollBackFiles(_rollBackPath))
                    {
                        // Keeping inError true stops the finally block from deleting the rollback
                        // folder, so the saved files stay on disk.
                        inError = true;
                        this.Invoke(new ShowMessageDlg(ShowMessage), "The RollBack procedure had failed.\r\nPlease Contact BRIVOLIA Support for more info.",
                                                         Title, MessageBoxButtons.OK, MessageBoxIcon.Error);                        
                    }
                }
            }
            finally
            {
                // For a plugins patch, the plugin store and the registry Build value are handled
                // whether the update succeeded or failed.
                if (isPluginsPatch)
                {
                    ClearPluginsPatch(loggedUser, args[2]);
                }

                // try to start the assistant client
                if (!isGuiMode)
                {
                    // In IPC mode the server is asked to start the client in the user's session,
                    // with a direct launch as fallback; in GUI mode the client is started directly
                    // with no arguments.
                    RunAssistAsUser(sclientpath);
                }
                else
                {
                    RunApp(sclientpath, "");                    
                }
                Log.I("Close Updater Client");
                //Delete RollBack Files
                if (!inError)
                {
                    // Reached after a successful update or a successful rollback. Deletion errors,
                    // including an empty path, are swallowed.
                    try
                    {
                        Directory.Delete(_rollBackPath, true);
                    }
                    catch
                    {
                    }
                }
                this.Invoke(new SetStatusDlg(SetStatus), "Closing...");
                // The IPC server process is stopped in both modes, and the form is then closed on
                // the UI thread.
                IPCRemoting.IPCRemoting.ForceStopServerProcess();
                this.Invoke(new CloseAppDlg(CloseApplication));
            }
        }
        /// <summary>
        /// Each step has its own try, so a failure deleting the plugin store does not skip the
        /// registry write. OpenSubKey returns null for a missing key; the resulting exception, like
        /// a write refused under LocalMachine, is only logged.
        /// </summary>
        private void ClearPluginsPatch(String loggedOnUser, String version)
        {
            try
            {
                String mfolder = GetFolderFromStore("ClientUpdates_CRM_Plugins", loggedOnUser);
                if (Directory.Exists(mfolder))
                    Directory.Delete(mfolder, true);
            }
            catch (Exception ex)
            {
                Log.E("An error occurred while deleting the plugins directory {0} \r\n Stack: {1}", ex.Message, ex.StackTrace);
            }
            //
            // Clear the installation registry key which was packed with the plugin update
            //
            try
            {
                Microsoft.Win32.RegistryKey assistantKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\BRIVOLIA\\BRIVOLIA Assistant", true);
                assistantKey.SetValue("Build", "9");
            }
            catch (Exception ex)
            {
                Log.E("An error occurred while writing the version registry key {0} \r\n Stack: {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// An empty store name makes GetFolderFromStore return the Temp path with a trailing
        /// separator, and Directory.GetParent of such a path yields the Temp folder itself. Only
        /// ClientUpdates_ folders with at least one top-level file are listed, by folder name. The
        /// method returns null when args[4] is not "PluginsPatch" or no folder qualifies.
        /// </summary>
        private List<String> CheckPluginPatch(String[] args, String loggedOnUser)
        {
            List<String> stores = null;
            if (args.Length > 4)
            { 
                if (args[4].Equals("PluginsPatch"))
                {
                    String tempFolder = GetFolderFromStore(String.Empty, loggedOnUser);
                    DirectoryInfo tempDir = Directory.GetParent(tempFolder);

                    foreach (DirectoryInfo storeDir in tempDir.GetDirectories())
                    {
                        if (storeDir.Name.StartsWith("ClientUpdates_") && storeDir.GetFiles().Length > 0)
                        {
                            if (stores == null)
                            {
                                stores = new List<string>();
                            }
                            stores.Add(storeDir.Name);
                        }
                    }
                }
            }
            return stores;
        }

        /// <summary>
        /// Errors are logged only, so the rest of the failure handling continues.
        /// </summary>
        private void CheckAndDelTapiDir(string loggedInUser)
        {
            try
            {
                string mfolder = GetFolderFromStore(TapiName, loggedInUser);
                if (Directory.Exists(mfolder))
                {
                    Directory.Delete(mfolder, true);
                }
            }
            catch (Exception ex)
            {
                Log.E("An error occurred while deleting the tapi dir {0} \r\n Stack: {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// After sending runApp, it waits 3 s and asks WMI for client processes. If none exist for
        /// any user, or if sending failed with any exception other than InvalidOperationException,
        /// the client is launched directly from this process.
        /// </summary>
        private void RunAssistAsUser(String sclientpath)
        {
            Log.I("Start Call assistant");

            this.Invoke(new SetStatusDlg(SetStatus), "Starting Call Assistant...");

            try
            {
                Log.I("Sending command to Updater server to start the call assistant on the logged in user");
                if (ipcClient != null)
                {
                    ipcClient.SendCommand("runApp", sclientpath);
                }
                Log.I("Command Completed successfully");
                Thread.Sleep(3000);
                Process[] clients = WMIFunctions.GetProcessesByName(AssistantProcName);
                if (clients.Length == 0)
                {
                    Log.I("Call Assistant could not be started on the logged user");
                    Log.I("Start call assistant on administrator user");
                    RunApp(sclientpath, "");
                }
            }
            catch (Exception ex)
            {
                Log.E(String.Format("The following error appeared while trying to start the Assistant Client: Error: {0} \r\n Stack Trace: {1} ", ex.Message, ex.StackTrace));
                if (!(ex is System.InvalidOperationException))
                {
                    Log.X("Start assistant on the administrator user");
                    RunApp(sclientpath, "");
                }
            }
        }
        /// <summary>
        /// A 'Police' function to try to rollback the updates files made just in case the update was not completed successfully.
        /// </summary>
        private bool RollBackFiles(string rollBackDir)
        {
            // Returns false without touching any files when the rollback folder is missing.
            // Otherwise the result reflects the error flag collected across the whole tree walk by
            // RollBackDir.
            if (!Directory.Exists(rollBackDir))
                return false;
            string[] subdirs = Directory.GetDirectories(rollBackDir);
            bool error = false;
            RollBackDir(rollBackDir, m_clientdir, rollBackDir, ref error);

            if (error)
            {
                this.Invoke(new ShowMessageDlg(ShowMessage), "RollBack procedure failed. Please contact the BRIVOLIA Support.",
                                    Title, MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }
            return !error;
        }
        /// <summary>
        /// Copies the files of this rollback directory back to the install directory
        /// </summary>
        public void RollBackDir(string baseRollBackPath, string baseInstPath, string curDirPath, ref bool error)
        {
            // The whole tree is walked under the same two base paths, and per-file and per-folder
            // errors set error without stopping the walk. The install path of each file is found
            // by text replacement: rollback C:\t\RollBack with file C:\t\RollBack\bin\a.dll maps
            // to m_clientdir\bin\a.dll.
            string[] files = Directory.GetFiles(curDirPath);
            if (files != null)
            {
                foreach (string fileName in files)
                {
                    try
                    {
                        // Replace is case-sensitive and replaces every occurrence; the second
                        // Replace collapses doubled separators.
                        string targetPath = fileName.Replace(baseRollBackPath, baseInstPath).Replace(@"\\", @"\");
                        Log.I(String.Format("Rolling back file {0}", targetPath));
                        CheckAndCrDir(Path.GetDirectoryName(targetPath));
                        File.Copy(fileName, targetPath, true);
                    }
                    catch (Exception ex)
                    {
                        Log.E(string.Format("An error appeared while copying file: {0}", fileName));
                        Log.E(String.Format("The following error appeared while copying file: Error: {0} \r\n Stack Trace: {1} ", ex.Message, ex.StackTrace));
                        error = true;
                    }
                }
            }
            string[] dirs = Directory.GetDirectories(curDirPath);
            if (dirs != null)
            {
                foreach (string dir in dirs)
                {
                    try
                    {
                        // Only a tapi folder directly under the rollback root is handed to
                        // TAPIUpdate; a deeper folder named tapi is copied back like any other.
                        if (Path.GetDirectoryName(dir) == baseRollBackPath
                            && Path.GetFileName(dir).ToLower().Equals(TapiName))
                        {
                            TAPIUpdate.RollBackTapi(dir, m_clientdir, ref error);
                        }
                        else
                        {
                            RollBackDir(baseRollBackPath, baseInstPath, dir, ref error);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.E("Error while copying directory: " + dir);
                        Log.E(String.Format("Error: {0} \r\n Stack Trace: {1} ", ex.Message, ex.StackTrace));
                        error = true;
                    }
                }
            }
        }

        /// <summary>
        /// The form is passed as owner, so the dialog stays in front of this top-most window.
        /// </summary>
        private DialogResult ShowMessage(string msg, string title, MessageBoxButtons btn, MessageBoxIcon icon)
        {
            return MessageBox.Show(this, msg, title, btn, icon);
        }

        
        public string GetFolderFromStore(string sstorename, string loggedInUser)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (loggedInUser != Environment.UserName.ToLower())
            {
                folder = folder.Trim().ToLower().Replace(Environment.UserName.ToLower(), loggedInUser);
            }
            return Path.Combine(folder, String.Format(@"BRIVOLIA Assistant\Temp\{0}", sstorename));
        }
        public void WaitForMutexToEnd(string smutex, params int[] waitTimeoutArr)
        {
            // An optional first argument overrides AssistantWaitTimeout. The loop polls once a
            // second and returns as soon as OpenExisting reports that no such mutex exists. The
            // handle is disposed at once so it does not keep the mutex alive. On timeout it
            // returns silently, and other exceptions from OpenExisting reach the caller.
            int waitTimeout = waitTimeoutArr.Length > 0 ? waitTimeoutArr[0] : AssistantWaitTimeout;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (sw.ElapsedMilliseconds < waitTimeout)
            {
                try
                {
                    using (Mutex m = Mutex.OpenExisting(smutex))
                    {
                    }
                    Thread.Sleep(1000);
                    Thread.Sleep(0);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    return;
                }
            }
            sw.Stop();
        }
        public static void WaitForEventNull(string eventname)
        {
            // Same polling pattern as WaitForMutexToEnd, fixed at 10 s. OpenEvent returning 0 for
            // any reason, not only a missing event, ends the wait.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds < 10000)
            {
                try
                {
                    uint result = OpenEvent(0, false, eventname);
                    if (result == 0)
                        return;
                    // The handle opened to look is closed, so it does not keep the event alive.
                    CloseHandle((IntPtr)result);
                    Thread.Sleep(1000);
                    Thread.Sleep(0);
                }
                catch (Exception e) when (e is WaitHandleCannotBeOpenedException || e is DllNotFoundException)
                {
                    return;
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Runs a new app, using the specified app path and command formatter plus the parameters specified
        /// </summary>
        /// <param name="spath"></param>
        /// <param name="scommandlineformat"></param>
        /// <param name="prms"></param>
        public static bool RunApp(string spath, string scommandlineformat, params object[] prms)
        {
            // The format is filled with prms, e.g. "-cmd username:\"{0}\" exit" with user1 gives
            // -cmd username:"user1" exit. WaitForInputIdle throws InvalidOperationException for a
            // process without a message loop, so such a start reports false even though the
            // process runs. Failures sleep 1 s before returning.
            try
            {
                using (Process p = Process.Start(spath, String.Format(scommandlineformat, prms)))
                {
                    p.WaitForInputIdle(5000);
                }
                return true;
            }
            catch
            {
                Thread.Sleep(1000);
                return false;
            }
        }

        /// <summary>
        /// Closes other instances of the call assistants
        /// </summary>
        private bool CloseOtherAssists(String sclientpath, String loggedInUser)
        {
            
            // Owners are read by WMI, with a second lookup if the first returns empty. Only
            // clients owned by loggedInUser receive the exit command and the mutex wait. Every
            // client found, whatever its owner, gets AssistantTimeoutBefKill ms to exit and is
            // then killed. An exception from Kill escapes to the outer catch, which returns false
            // and skips the remaining processes.
            try
            {
                String puser = string.Empty;
                String cmdLine = string.Empty;
                Process[] allProcesses = WMIFunctions.GetProcessesByName(AssistantProcName);
                foreach (Process p in allProcesses)
                {
                    try
                    {
                        WMIFunctions.ExGetProcessInfoByPID(p.Id, out puser, out cmdLine);
                        Log.I("Closing assistant from user: {0}", puser);

                        if (puser == String.Empty)
                        {
                            WMIFunctions.GetProcessInfoByPID(p.Id, out puser, out cmdLine);
                        }
                        if (puser.ToLower() == loggedInUser)
                        {
                            RunApp(sclientpath, "-cmd username:\"{0}\" exit", puser);

                            String mutexName = String.Format("{0}.{1}.running", AssistantProcName, puser);

                            WaitForMutexToEnd(mutexName, AssistantWaitTimeout);
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.E(String.Format("The following error appeared closing the assistant: Error: {0} \r\n Stack Trace: {1} ",
                                   ex.Message, ex.StackTrace));
                        Log.I("Trying to kill the process if it cannot be stopped normally");
                    }

                    // SpinUntil polls HasExited for up to 7000 ms.
                    if (!SpinWait.SpinUntil(() => p.HasExited, AssistantTimeoutBefKill))
                    {
                        Log.I("The process could not be stopped normally. Killing the assistant from user: {0}", puser);
                        p.Kill();
                    }
                
                }
                
            }
            catch (Exception ex)
            {
                Log.E(String.Format("The following error appeared while closing the assistants from other users: Error: {0} \r\n Stack Trace: {1} ",
                                   ex.Message, ex.StackTrace));
                Log.I("Some assistant clients could not be stopped.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The polite close runs only when the phone exe exists; the kill loop afterwards runs
        /// regardless. The first Kill that throws is logged, and any later processes are left
        /// running.
        /// </summary>
        private void CloseAllVoipPhones(String sphonepath, String loggedOnUser)
        {
            //Try nice first

            if (File.Exists(sphonepath))
            {
                // Closes the current account's phone, then waits up to 10 s for that account's
                // registered event to disappear.
                RunApp(sphonepath, "{0}", "close");
                WaitForEventNull(String.Format("3cxvp_{0}_registered", Environment.UserName));
                if (loggedOnUser.ToLower() != Environment.UserName.Trim().ToLower())
                {
                    //a different user run the updater so try to close his phone also
                    if (ipcClient != null)
                    {
                        try
                        {
                           ipcClient.SendCommand("stopPhone", sphonepath);
                           WaitForEventNull(String.Format("3cxvp_{0}_registered", loggedOnUser));
                        }
                        catch (Exception ex)
                        {
                            Log.E("An error occurred while sending command to stop phone Error: {0} \r\n Stack: {1}", ex.Message, ex.StackTrace);
                        }
                    }
                }
            }

            try
            {
                Process[] ps = Process.GetProcessesByName("BRIVOLIAPhone");
                foreach (Process p in ps)
                {
                    p.Kill();
                    p.WaitForExit();

                }
            }
            catch (Exception ex)
            {
                Log.E("An error occurred while killing voip phone Error: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Copies the update files to the call assisstant folder
        /// </summary>
        /// <param name="sstorename">
        /// The store folder name - It's an encoded form of the folder to copy in the call assistant folder
        ///  for example:
        /// if the folder is Folder1\Folder2\Folder3 then the store will be called appfolder_Folder1_Folder2_Folder3
        /// </param>
        /// <param name="loggedOnUser">The user whose store folders carry the update files</param>
        private bool UpdateCopyFiles(string sstorename, string loggedOnUser)
        {
            // The tapi store is handed entirely to TAPIUpdate, and its result is returned. Other
            // stores decode the destination from the text after the first underscore, with
            // underscores turned into backslashes: ClientUpdates_CRM_Plugins copies
            // Temp\ClientUpdates_CRM_Plugins into m_clientdir\CRM\Plugins. Only top-level files
            // are copied. A first pass defers failing non-exe files, and a second pass without a
            // waiting list retries them and throws on the final failure.
            try
            {
                if (sstorename.ToLower().Equals(TapiName))
                {
                    if (IsOutLookRunning())
                    {
                        throw new OutLookException(); 
                    }
                    this.Invoke(new SetStatusDlg(SetStatus), "Updating TAPI driver...");
                    Log.I("Start Tapi update");
                    return TAPIUpdate.HandleTapiUpdate(m_clientdir,
                                    GetFolderFromStore(sstorename, loggedOnUser),
                                    Path.Combine(_rollBackPath, TapiName));
                }
                else
                {
                    //This is a crm update
                    if (sstorename.ToLower().EndsWith(CRMName) 
                        && IsOutLookRunning())
                    {
                        throw new OutLookException();
                    }
                }
                this.Invoke(new SetStatusDlg(SetStatus), String.Format("Updating Directory {0}...", sstorename));
                
                // A store name without an underscore has no destination, so nothing is copied.
                int pos = sstorename.IndexOf('_');
                if (pos < 0)
                    return false;
             
                string srcStore = GetFolderFromStore(sstorename, loggedOnUser);

                String ssubdir = sstorename.Substring(pos + 1).Replace('_', '\\');
                string dstDir = Path.Combine(m_clientdir, ssubdir);

                Log.I("Start browsing directory: {0}", srcStore);
                if (!Directory.Exists(srcStore))
                {
                    return false;
                }
                if (!Directory.Exists(dstDir))
                {
                    CheckAndCrDir(dstDir);
                }
                string[] files = Directory.GetFiles(srcStore);
                List<String> waitingLst = new List<string>();
                //
                // Iterate through main directory files and copy them
                //
                
                UpdateFiles(files, dstDir, ssubdir, waitingLst);
                
                if (waitingLst.Count > 0)
                {
                    //Iterate again to try to update files that could not be updated in the first iteration
                    UpdateFiles(waitingLst.ToArray(), dstDir, ssubdir, null);               
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Each file gets up to 10 s of attempts. Every attempt first saves the current destination
        /// file under _rollBackPath\subDir, then overwrites it. After a failed attempt,
        /// CheckExeAndStop kills processes with the file's name before the next try. On success the
        /// source file is deleted (errors ignored), so a retry pass sees only the files still
        /// pending.
        /// </summary>
        private void UpdateFiles(String[] sfiles, String sdstdir, String subDir, List<String> waitingLst)
        {
            Exception exinner = null;
            Stopwatch sw = new Stopwatch();
            bool movedToWaitList;

            foreach (string fileName in sfiles)
            {
                string currentFile = Path.Combine(sdstdir, Path.GetFileName(fileName));
                exinner = null;
                movedToWaitList = false;
                sw.Reset();
                sw.Start();
                while (sw.ElapsedMilliseconds < 10000)
                {
                    try
                    {
                        if (exinner != null)
                        {
                            // exinner is non-null only when the previous attempt failed.
                            CheckExeAndStop(fileName);
                        }
                        Log.I("Copying file: {0}", currentFile);

                        CopyRollBackFile(currentFile, Path.Combine(Path.Combine(_rollBackPath, subDir),
                                                    Path.GetFileName(fileName)));

                        File.Copy(fileName, currentFile, true);

                        exinner = null;
                    }
                    catch (Exception ex)
                    {                      
                        // Only in the first pass (list given) does a non-.exe file give up at
                        // once; .exe files and second-pass files retry once a second. The
                        // extension test is case-sensitive.
                        if (waitingLst != null && Path.GetExtension(fileName) != ".exe")
                        {
                            //The file will be moved into the waiting list
                            //and will try again later - less chances for fail
                            movedToWaitList = true;
                            Log.I("Put file in waiting list : {0}", fileName);
                            
                            waitingLst.Add(fileName);
                            break;
                        }
                        exinner = ex;
                        Thread.Sleep(1000);
                        Thread.Sleep(0);
                        continue;
                    }
                    // Reached only after a successful copy.
                    break;
                }
                sw.Stop();
                if (!movedToWaitList)
                {
                    if (exinner != null)
                    {
                        // On timeout, a destination folder named crm together with a running
                        // process reported by IsOutLookRunning turns the failure into
                        // OutLookException; otherwise the last copy error is thrown.
                        if (Path.GetFileName(Path.GetDirectoryName(currentFile)).ToLower().Equals(CRMName)
                            && IsOutLookRunning())
                        {
                            throw new OutLookException();
                        }
                        else
                        {
                            throw exinner;
                        }
                    }
                    Log.I("Deleting the src file: {0}", fileName);
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Any process whose name matches counts, whichever account owns it.
        /// </summary>
        private Boolean IsOutLookRunning()
        {
            try
            {
                Process[] ps = Process.GetProcessesByName("outlook");
                if (ps.Length > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.E("An error occurred while checking for outlook process Error: {0} \r\n Stack: {1}", ex.Message, ex.StackTrace);
                //Prefer exception, and do not proceed with the copying
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs only for .exe files not named like this updater. It kills every process of that
        /// name except the current one and waits for each to exit. Replace removes every ".exe"
        /// occurrence in the name.
        /// </summary>
        private void CheckExeAndStop(String fileName)
        {
            try
            {
                if (Path.GetExtension(fileName) == ".exe" 
                    && Path.GetFileName(fileName).ToLower() != _appName)
                {
                    string procName = Path.GetFileName(fileName).Replace(".exe", String.Empty);
                    Process[] pProcess = Process.GetProcessesByName(procName);

                    foreach (Process prc in pProcess)
                    {
                        if (prc.Id != Process.GetCurrentProcess().Id)
                        {
                            prc.Kill();
                            prc.WaitForExit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.E("An error occurred while stopping an exe on copy: Error: {0} \r\n Stack: {1}", ex.Message, ex.StackTrace);
                Log.I("Ignore error. It will be thrown when the file will be copied");
                //continue and let the original copyfile to succeed or throw the proper error
            }
        }

        /// <summary>
        /// Nothing is saved when the destination does not yet exist, so a file that is new in this
        /// update has no copy for rollback to restore. Save errors are logged and the copy goes
        /// ahead.
        /// </summary>
        private void CopyRollBackFile(String srcFile, String destFile)
        {
            try
            {
                CheckAndCrDir(Path.GetDirectoryName(destFile));
                if (File.Exists(srcFile))
                {                    
                    Log.I("Start copying the file to be rolled back");
                    File.Copy(srcFile, destFile, true);

                    Log.I("Copying the original file: {0}", srcFile);
                    Log.I("To rollback file: {0}", destFile);
                }

            }
            //Ignore Exceptions on rollback files
            catch (Exception e)
            {
                Log.E(String.Format(@"An error occurred copying the rollback file
                                    Error: {0} \r\n Stack Trace: {1}", e.Message, e.StackTrace));
                Log.I("Rollback file ignored. Passing to the next stage");
            }
        }

        /// <summary>
        /// Removes every occurrence of basePath and trims separators at both ends, e.g. ("C:\a",
        /// "C:\a\b\c.txt") gives "b\c.txt".
        /// </summary>
        private string GetRelativePath(string basePath, string fullPath)
        {
            string relPath = fullPath.Replace(basePath, String.Empty);
            return relPath.TrimStart('/', '\\').TrimEnd('/', '\\');
        }

        /// <summary>
        /// Recurses up to the first existing ancestor, then creates the missing folders from the
        /// top down. An empty or blank path creates nothing.
        /// </summary>
        public static void CheckAndCrDir(string dirPath)
        {
            if (dirPath.Trim() == string.Empty)
            {
                return;
            }

            if (!Directory.Exists(dirPath))
            {
                CheckAndCrDir(Path.GetDirectoryName(dirPath));
                Directory.CreateDirectory(dirPath);
                Log.I("Creating directory: {0}", dirPath);
            }
        }
        /// <summary>
        /// Opening with FileMode.Create truncates any existing file. An open failure, e.g. a
        /// missing bin folder, reaches StartUpdating's catch and triggers rollback. Encryption or
        /// write errors are only logged, which can leave the file empty.
        /// </summary>
        public static void CommitAvVersion(string avVers)
        {
            string appdir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            FileStream fs = File.Open(Path.Combine(appdir, "brivolia assistant" + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "instPackage.bin"), FileMode.Create);
            try
            {
                Byte[] abVers = System.Text.Encoding.ASCII.GetBytes(avVers);
                abVers = Crypter.RC2Encrypt(abVers, "1234");
                fs.Write(abVers, 0, abVers.Length);
                
            }
            catch(Exception ex)
            {
                Log.E("An error occurred while writing the updated version. Error: {0} \r\n Stack: {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Uses a 255-character buffer and an empty default, so a missing key or file reads as ""
        /// and longer values are cut short.
        /// </summary>
        public static string GetKeyValue(string Section, string KeyName, string FileName)
        {
            try
            {
                StringBuilder sRetVal = new StringBuilder(255);
                GetKeyValueA(Section, KeyName, string.Empty, sRetVal, 255, FileName);
                return sRetVal.ToString();
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// The current account's config.ini is always processed. The logged user's file is
        /// processed too when it is a different, non-empty user, using the same path substitution
        /// as GetFolderFromStore.
        /// </summary>
        private void CheckAndClearAutoUp(string loggedInUser)
        {
            try
            {
                
                string iniFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                CheckUpdateAutoUpdate(Path.Combine(iniFile, @"BRIVOLIA Assistant\data\config.ini"));

                if (loggedInUser != string.Empty && loggedInUser != Environment.UserName.ToLower())
                {
                    iniFile = iniFile.Trim().ToLower().Replace(Environment.UserName.ToLower(), loggedInUser);
                
                    CheckUpdateAutoUpdate(Path.Combine(iniFile, @"BRIVOLIA Assistant\data\config.ini"));

                }
            }
            catch (System.Exception exc)
            {
                Log.E("An exception occurred while checking for auto update Error: {0} \r\n Stack: {1}", exc.Message, exc.StackTrace);
            }
        }

        /// <summary>
        /// Only specific values are flipped: AutomaticUpdate "1" becomes "0", and
        /// AutoUpdateDisabled "0" becomes "1". Missing keys read as "" and are left as they are.
        /// </summary>
        private void CheckUpdateAutoUpdate(string filePath)
        {
            try
            {
                string strVal = GetKeyValue("MainForm", "AutomaticUpdate", filePath).Trim();
                if(strVal.Equals("1"))
                {
                    WritePrivateProfileString("MainForm", "AutomaticUpdate", "0", filePath);
                }
                strVal = GetKeyValue("MainForm", "AutoUpdateDisabled", filePath).Trim();
                if(strVal.Equals("0"))
                {
                    WritePrivateProfileString("MainForm", "AutoUpdateDisabled", "1", filePath);
                }

            }
            catch (System.Exception exc)
            {
                Log.E("An exception occurred while updating the ini file Error: {0} \r\n Stack: {1}", exc.Message, exc.StackTrace);
            }

        }


    }
}
