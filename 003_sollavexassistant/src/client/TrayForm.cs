/*
 * Hosts the tray icon and its menu on a form that hides itself once shown. The first instance is
 * published as Root. The icon switches among normal, missed-call and error images, and
 * m_missedunseen records an unseen missed call so that clearing an error can show the right image.
 * Leaving the program takes two steps: Exit() starts closing the tunnel on the main form and arms
 * a timer, and the timer's tick calls Exit(true), which closes and disposes the main form and then
 * this form. Left clicks on the icon and clicks on a balloon bring the main form forward.
 */
namespace sollavex.assistant.client
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    using sollavex.sip;
    using sollavex.assistant.controls;
    using sollavex.data;

    public class TrayForm : Form
    {
        private IContainer components = null;
        private NotifyIcon m_trayIcon;
        private ContextMenuStrip m_mnuStripTray;
        private ToolStripMenuItem m_mnuTrayExit;
        private ToolStripMenuItem m_mnutrayConfiguration;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem m_mnutrayCRMConfig;

        /// <summary>
        /// Set by the first constructed instance only; later instances leave it unchanged.
        /// </summary>
        private static TrayForm s_singleton = null;

        
        public static TrayForm Root {
            get { return s_singleton; }
        }

        Icon m_icon_normal = null;
        Icon m_icon_missed = null;
        Icon m_icon_error = null;
        /// <summary>
        /// Set by SetIconMissed and cleared by SetIconNormal; SetIconError leaves it as it is.
        /// </summary>
        bool m_missedunseen = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TrayForm));
            this.m_trayIcon = new NotifyIcon(this.components);
            this.m_mnuStripTray = new ContextMenuStrip(this.components);
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.m_mnutrayConfiguration = new ToolStripMenuItem();
            this.m_mnutrayCRMConfig = new ToolStripMenuItem();
            this.m_mnuTrayExit = new ToolStripMenuItem();
            this.m_mnuStripTray.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_trayIcon
            // 
            this.m_trayIcon.ContextMenuStrip = this.m_mnuStripTray;
            this.m_trayIcon.Icon = ((Icon)(resources.GetObject("m_trayIcon.Icon")));
            this.m_trayIcon.Text = "BRIVOLIA Assistant";
            this.m_trayIcon.Visible = true;
            this.m_trayIcon.BalloonTipClicked += new EventHandler(this.m_trayIcon_BalloonTipClicked);
            this.m_trayIcon.MouseDown += new MouseEventHandler(this.m_trayIcon_MouseDown);
            // 
            // m_mnuStripTray
            // 
            this.m_mnuStripTray.Items.AddRange(new ToolStripItem[] {
                this.m_mnutrayCRMConfig,
                this.m_mnutrayConfiguration,
                this.toolStripSeparator1,
                this.m_mnuTrayExit});
            this.m_mnuStripTray.Name = "m_mnuStripTray";
            this.m_mnuStripTray.Size = new Size(202, 70);
            this.m_mnuStripTray.Opening += new CancelEventHandler(this.m_mnuStripTray_Opening);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(198, 6);
            // 
            // m_mnutrayConfiguration
            // 
            this.m_mnutrayConfiguration.Image = ((Image)(resources.GetObject("m_mnutrayConfiguration.Image")));
            this.m_mnutrayConfiguration.ImageScaling = ToolStripItemImageScaling.None;
            this.m_mnutrayConfiguration.Name = "m_mnutrayConfiguration";
            this.m_mnutrayConfiguration.Size = new Size(201, 30);
            this.m_mnutrayConfiguration.Text = "mnutrayConfiguration";
            this.m_mnutrayConfiguration.Click += new EventHandler(this.m_mnutrayConfiguration_Click);
            // 
            // m_mnutrayCRMConfig
            // 
            this.m_mnutrayCRMConfig.Image = global::sollavex.assistant.client.Properties.Resources.CRM_MissedCalls_24x24;
            this.m_mnutrayCRMConfig.ImageScaling = ToolStripItemImageScaling.None;
            this.m_mnutrayCRMConfig.Name = "m_mnutrayCRMConfig";
            this.m_mnutrayCRMConfig.Size = new Size(201, 30);
            this.m_mnutrayCRMConfig.Text = "mnutrayCRMConfig";
            this.m_mnutrayCRMConfig.Click += new EventHandler(this.m_mnutrayCRMConfig_Click);
            // 
            // m_mnuTrayExit
            // 
            this.m_mnuTrayExit.Image = ((Image)(resources.GetObject("m_mnuTrayExit.Image")));
            this.m_mnuTrayExit.ImageScaling = ToolStripItemImageScaling.None;
            this.m_mnuTrayExit.Name = "m_mnuTrayExit";
            this.m_mnuTrayExit.Size = new Size(201, 30);
            this.m_mnuTrayExit.Text = "mnutrayExit";
            this.m_mnuTrayExit.Click += new EventHandler(this.m_mnuTrayExit_Click);
            // 
            // TrayForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(217, 80);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrayForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "TrayForm";
            this.WindowState = FormWindowState.Minimized;
            this.Shown += new EventHandler(this.TrayForm_Shown);
            this.m_mnuStripTray.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The normal icon comes from the same resource the designer gives the tray icon.
        /// </summary>
        public TrayForm()
        {
            if (s_singleton == null)
                s_singleton = this;

            InitializeComponent();

            LoadLanguage();

            ComponentResourceManager res = new ComponentResourceManager(typeof(TrayForm));
            m_icon_normal = (Icon)res.GetObject("m_trayIcon.Icon");
            m_icon_missed = (Icon)res.GetObject("m_trayIcon_Missed.Icon");
            m_icon_error = (Icon)res.GetObject("m_trayIcon_Error.Icon");
        }

        public void LoadLanguage()
        {
            IniSection res = IniFolder.UIRes["TrayForm"];
            ResourceHelpers.SetToolStripTextFromResource(res, m_mnuStripTray);
        }

        /// <summary>
        /// When both '&lt;' and '&gt;' occur, only the text after the first '&gt;' is kept, so
        /// "&lt;x&gt;123" becomes "123". The title comes from the resource text with {number}
        /// replaced, the body is the time, and 30000 ms is passed as the balloon timeout.
        /// </summary>
        public void InformMissedCall(string snumber, DateTime dt)
        { 
            int pos1 = snumber.IndexOf('<');
            int pos2 = snumber.IndexOf('>');
            if (pos1 > -1 && pos2 > -1)
            {
                snumber = snumber.Substring(pos2 + 1);
            }
            BalloonTip(
                IniFolder.UIRes["TrayForm"]["txtMissedCall"].Value.Replace("{number}",snumber),
                dt.ToString(),
                "info", 30000);
        }
        /// <summary>
        /// sicon "info", "warn" or "error" selects the matching icon and any other value shows
        /// none. An empty title or text is shown as "???".
        /// </summary>
        public void BalloonTip(string stitle, string stext, string sicon, int mstimeout)
        {
            ToolTipIcon tooltipicon = ToolTipIcon.None;
            if (sicon == "info") tooltipicon = ToolTipIcon.Info;
            else if (sicon == "warn") tooltipicon = ToolTipIcon.Warning;
            else if (sicon == "error") tooltipicon = ToolTipIcon.Error;

            if (String.IsNullOrEmpty(stitle)) stitle = "???";
            if (String.IsNullOrEmpty(stext)) stext = "???";

            m_trayIcon.ShowBalloonTip(mstimeout, stitle, stext, tooltipicon);
        }

        public void SetIconNormal()
        {
            m_missedunseen = false;
            m_trayIcon.Icon = m_icon_normal;
        }
        public void SetIconMissed()
        {
            m_missedunseen = true;
            m_trayIcon.Icon = m_icon_missed;
        }
        public void SetIconError()
        {
            m_trayIcon.Icon = m_icon_error;
        }
        /// <summary>
        /// The connections are logged in again: the error icon gives way to the missed icon while a
        /// missed call is unseen, else to the normal one.
        /// </summary>
        public void ClearIconError()
        {
            if (m_trayIcon.Icon == m_icon_error)
                m_trayIcon.Icon = m_missedunseen ? m_icon_missed : m_icon_normal;
        }

        /// <summary>
        /// Called with no argument, it sets the wait cursor, disables the menu, starts the tunnel
        /// close and arms a timer. TunnExitTimeout is in seconds (5 gives 5000 ms), and a value of
        /// 0 or less gives 20000 ms. Called with any argument, even false, it sets AppExiting
        /// before closing the main form and then closes this form.
        /// </summary>
        public void Exit(params bool[] ignoreTunnel)
        {
            if (ignoreTunnel.Length == 0)
            {
                // set wait cursor
                MainForm.Root.Cursor = Cursors.WaitCursor;

                // disable the menu
                m_mnuStripTray.Enabled = false;

                Log.X("Start waiting for the tunnel stop");
                Timer timer  = new Timer();
                int timeout = IniFolder.Config["Advanced"]["TunnExitTimeout"].Int32;
                timer.Interval = ((timeout <= 0) ? 20000: timeout*1000);
                timer.Tick += new System.EventHandler(timer_Tick);
                MainForm.Root.SetTunnelCloseStat();
                timer.Start();
                return;
            }

            if (MainForm.Root == null)
                return;

            if (MainForm.Root != null && !MainForm.Root.IsDisposed)
            {
                MainForm.Root.AppExiting = true;
                MainForm.Root.Close();
                MainForm.Root.Dispose();
            }

            Close();
        }

        /// <summary>
        /// timeout closing tunnel
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            // The timer ends the first step of Exit by calling it with an argument.
            Log.X("Tunnel could not be stopped in the specified timeout. Abort tunnel stop and exit the process");
            Exit(true);
        }

        private void m_mnuTrayExit_Click(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Only the left button acts; the right button is left to the context menu.
        /// </summary>
        private void m_trayIcon_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (MainForm.Root == null)
                    return;

                MainForm.Root.Show();
                MainForm.Root.Activate();
                if (MainForm.Root.WindowState == FormWindowState.Minimized)
                    MainForm.Root.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Hides the form as soon as it is shown; the designer already starts it minimized and
        /// keeps it off the taskbar.
        /// </summary>
        private void TrayForm_Shown(object sender, EventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Checked each time the menu opens: the CRM item is enabled only when CRM is enabled,
        /// available and running.
        /// </summary>
        private void m_mnuStripTray_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool bcrmavailable = CRMnotifier.Root.IsCRMenabled() 
                && CRMnotifier.Root.IsCRMavailable() 
                && CRMnotifier.Root.IsCRMrunning();
            m_mnutrayCRMConfig.Enabled = bcrmavailable;
        }

        private void m_mnutrayConfiguration_Click(object sender, EventArgs e)
        {
            if (MainForm.Root == null) return;
            MainForm.Root.btnConfig(null, null);
        }

        private void m_mnutrayCRMConfig_Click(object sender, EventArgs e)
        {
            MainForm.Root.StartCrm();
        }

        /// <summary>
        /// Does the same as a left click on the tray icon.
        /// </summary>
        private void m_trayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            if (MainForm.Root == null)
                return;

            MainForm.Root.Show();
            MainForm.Root.Activate();
            if (MainForm.Root.WindowState == FormWindowState.Minimized)
                MainForm.Root.WindowState = FormWindowState.Normal;
        }
    }
}
