using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;

namespace sollavex.assistant.client
{
    /// <summary>
    /// The main window. Closing it hides it to the tray; the program ends through TrayForm.Exit.
    /// </summary>
    public partial class MainForm : Form
    {
        private static MainForm s_root;

        /// <summary>
        /// Set by TrayForm.Exit(true) so that closing ends the window instead of hiding it.
        /// </summary>
        public bool AppExiting = false;

        /// <summary>
        /// Unregistered phone system: the TAPI bridge refuses requests until the phone system says
        /// otherwise.
        /// </summary>
        public bool FreeVersion = true;

        /// <summary>
        /// The view of the primary connection (General.Profile); its _SIPSess is null while it is not logged in.
        /// </summary>
        public SessionUserCtrl _primarySess;

        private Tunnel m_tunnel = new Tunnel();
        private TimeSpan m_timeoffset = TimeSpan.Zero;
        private Dictionary<string, string> m_updatespaths = new Dictionary<string, string>();
        private Dictionary<string, ALVItem> m_historycats = new Dictionary<string, ALVItem>();

        public MainForm()
        {
            s_root = this;
            InitializeComponent();
            OPIPCEvents.CommandEvent += OnIPCCommand;
        }

        public static MainForm Root
        {
            get { return s_root; }
        }

        public Tunnel Tunnel
        {
            get { return m_tunnel; }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            IniSection res = IniFolder.UIRes["MainForm"];
            FormStatePersist.LoadState(IniFolder.Data["uistate"], this);
            ResourceHelpers.SetTextFromResource(res, this);
            m_toolbar.AddButton(new AdvancedToolBarButton("btnConfig", ResImage(Properties.Resources.ConfigButton_24x24, "ConfigButton_24x24"), res["btnConfig"].Value, new EventHandler(btnConfig)));
            m_toolbar.AddButton(new AdvancedToolBarButton("btnConnections", ResImage(Properties.Resources.AvailableButton_24x24, "AvailableButton_24x24"), res["btnConnections"].Value, new EventHandler(btnConnections)));
            m_toolbar.AddButton(new AdvancedToolBarButton("btnMakeCall", ResImage(Properties.Resources.AnswerButton_24x24, "AnswerButton_24x24"), res["btnMakeCall"].Value, new EventHandler(btnMakeCall)));
            m_toolbar.AddButton(new AdvancedToolBarButton("btnConference", ResImage(Properties.Resources.barge_in_24x24, "barge_in_24x24"), res["btnConference"].Value, new EventHandler(btnConference)));
            m_toolbar.AddButton(new AdvancedToolBarButton("btnExit", ResImage(Properties.Resources.exit_24x24, "exit_24x24"), res["btnExit"].Value, delegate { TrayForm.Root.Exit(); }));
            foreach (string scat in new string[] { "catIn", "catOut", "catMissed" })
            {
                ALVItem cat = new ALVItem("text", res[scat].Value);
                cat.ShowExpandButton = true;
                m_lvHistory.Items.Add(cat);
                m_historycats[scat] = cat;
            }
            LoginProfiles();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!AppExiting && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            OPIPCEvents.CommandEvent -= OnIPCCommand;
            if (m_sip != null)
                m_sip.Dispose();
        }

        /// <summary>
        /// The toolbar caches button images by their Tag.
        /// </summary>
        private static Image ResImage(Bitmap bmp, string sname)
        {
            bmp.Tag = sname;
            return bmp;
        }

        #region Remote commands (IPC)

        /// <summary>
        /// Runs on a remoting thread: "exit" is answered at once and carried out on the UI thread.
        /// </summary>
        private string OnIPCCommand(string scommand)
        {
            Log.I("Remote command: {0}", scommand);
            if (scommand.Trim().Equals("exit", StringComparison.OrdinalIgnoreCase))
            {
                BeginInvoke(new MethodInvoker(delegate { TrayForm.Root.Exit(); }));
                return "OK";
            }
            return "ERR: Unknown command.";
        }

        #endregion

        #region Exit chain

        /// <summary>
        /// Step of TrayForm.Exit: the tunnel is left to stop, then TAPI closes, which exits the
        /// application (TCXTAPI.CloseApp) once no tunnel runs.
        /// </summary>
        public void SetTunnelCloseStat()
        {
            TCXTAPI.CloseTSPConnection();
        }

        #endregion

        #region Toolbar and tray commands

        public void StartCrm()
        {
            CRMnotifier.Root.RunCRM();
        }

        #endregion

        #region Sessions and phone system

        /// <summary>
        /// The primary connection uses its external host.
        /// </summary>
        public bool IsRemoteLocation()
        {
            return _primarySess != null && _primarySess._SIPSess != null && _primarySess._SIPSess.Conf._useExternalHost;
        }

        /// <summary>
        /// Phone system time to local time.
        /// </summary>
        public DateTime TimeSync(DateTime dt)
        {
            return dt + m_timeoffset;
        }

        /// <summary>
        /// Looks up the phone book of the primary connection; the entries carry sstateid.
        /// </summary>
        public void SendPhoneBookLookup(string stext, string sstateid, int imax, MakeCallForm mcf)
        {
            m_makecallform = mcf;
            SendToPrimary(new OPPhoneBookSearch(stext, sstateid, imax));
        }

        public bool PickupCMDTAPI(int icallid)
        {
            if (VoipPhoneHandler.CanUseVoIPPhoneToAnswer)
                return VoipPhoneHandler.Answer();
            return SendToPrimary(new OPPBXCommand(OPPBXCommands.Answer, icallid, PrimaryUser, null, null, false));
        }

        /// <summary>
        /// Drops the call; a pending call (icallid -1) by the connection of its first leg, if any.
        /// </summary>
        public void RejectCMDTAPI(int icallid, OPActiveConnection opac)
        {
            if (icallid < 0 && opac != null)
                icallid = opac.CallID;
            if (icallid >= 0)
                SendToPrimary(new OPPBXCommand(OPPBXCommands.Drop, icallid, PrimaryUser, null, null, false));
        }

        private string PrimaryUser
        {
            get { return _primarySess == null || _primarySess._SIPSess == null ? null : _primarySess._SIPSess.Conf._user; }
        }

        private bool SendToPrimary(object obj)
        {
            if (_primarySess == null || _primarySess._SIPSess == null)
                return false;
            _primarySess._SIPSess.SendSerializableObject(SipRequestTypes.OPERATION, obj);
            return true;
        }

        #endregion

        #region Updates

        public void SetUpdatesPath(string surl, string ssession)
        {
            m_updatespaths[ssession] = surl;
        }

        /// <summary>
        /// Automatic check of the updates offered to the session named in objsession.
        /// </summary>
        public void AutoCheckForUpd(object objsession)
        {
            string spath;
            if (m_updatespaths.TryGetValue((string)objsession, out spath))
                UpdateChecker.StartUpdates(true, spath);
        }

        #endregion

        #region Call history

        /// <summary>
        /// Shows a call of the call log under its category (catIn, catOut, catMissed): newest
        /// first, or appended when bappend (loading older records in order).
        /// </summary>
        public void AddHistoryItem(string scategory, CallLogRecord clr, bool bappend)
        {
            ALVItem item = new ALVItem("text", string.Format("{0:g}  {1}  {2}", clr.Time, clr.CallerID, clr.ConnectionName));
            if (bappend)
                m_historycats[scategory].SubItems.Add(item);
            else
                m_historycats[scategory].SubItems.Insert(0, item);
        }

        #endregion
    }
}
