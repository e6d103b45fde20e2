/*
 * Applies the main window's own settings and runs provisioning around the login of the connection
 * profiles. OnLoad provisions from the installation file, lets the base load run, then applies the
 * settings, starts CRM and TAPI, and starts any URL downloads. ProvisionProfiles queues downloads
 * in m_provisionings, and a 200 ms timer polls them. When none is still running, the timer hides
 * the progress form, logs the profiles in and reports errors. The configuration and connection
 * dialogs apply their changes only when closed with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using sollavex.assistant.controls;
using sollavex.data;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Configuration and connections: the settings the main window holds itself (always on top,
    /// hide on start, colours, language, CRM) and the provisioning of the connection profiles.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Downloads in progress. ProvisionProfiles fills it, and the timer tick empties it once
        /// none is running.
        /// </summary>
        private List<Provisioning> m_provisionings = new List<Provisioning>();
        private Timer m_tmrProvisioning;

        /// <summary>
        /// Provisions from the local installation file before MainForm_Load logs the profiles in,
        /// then from the URL of each profile that uses provisioning.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Provisioning.InstalationProvisioning();
            // base.OnLoad raises Load, so installation provisioning must already be done when the
            // profiles log in.
            base.OnLoad(e);
            ApplyConfig();
            StartCrmAndTapi();
            ProvisionProfiles();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The default of 1 hides the window at startup unless HideOnStartup is set otherwise.
            if (IniFolder.Config["View"].Get("HideOnStartup", 1).Int32 == 1)
                Hide();
        }

        public void btnConfig(object sender, EventArgs e)
        {
            using (ConfigurationForm cf = new ConfigurationForm())
            {
                cf.TopMost = IniFolder.Config["View"]["AlwaysOnTop"].Int32 == 1;
                if (cf.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            ApplyConfig();
            if (CRMnotifier.Root.IsCRMenabled())
                CRMnotifier.Root.RunCRM();
            else if (CRMnotifier.Root.CRMProcess != null)
                CRMnotifier.Root.StopCRM();
            IniSection lsn = IniFolder.Config["Listener"];
            if (m_listener != lsn["IP"].Value + ":" + lsn["Port"].Value)
                LoginProfiles();
        }

        private void btnConnections(object sender, EventArgs e)
        {
            using (ConnectionsForm cf = new ConnectionsForm())
            {
                cf.TopMost = IniFolder.Config["View"]["AlwaysOnTop"].Int32 == 1;
                if (cf.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            // When provisioning starts, the timer logs the profiles in after the downloads finish.
            // Logging in here as well would log them in twice.
            if (!ProvisionProfiles())
                LoginProfiles();
        }

        /// <summary>
        /// Always on top, the colour scheme (Utilities.SCHEME_COLORS in ColorMap order) and the
        /// texts of the language in use.
        /// </summary>
        private void ApplyConfig()
        {
            TopMost = IniFolder.Config["View"]["AlwaysOnTop"].Int32 == 1;

            ColorMap cmap = new ColorMap();
            cmap.LoadAllProfiles();
            // If the scheme index has no profile, scheme 0 is used.
            Dictionary<string, Color> colors = cmap.GetProfile(IniFolder.Config["Advanced"]["CurrentColorScheme"].Int32) ?? cmap.GetProfile(0);
            // Colours are copied in the dictionary's enumeration order, so SCHEME_COLORS must hold
            // at least as many entries.
            colors.Values.CopyTo(Utilities.SCHEME_COLORS, 0);
            m_toolbar.BackColor = colors["MenuBG"];
            BackColor = colors["WindowBG1"];
            m_lvHistory.BackColor = colors["CallBG"];
            m_lvHistory.ForeColor = colors["CallTXT"];

            IniSection res = IniFolder.UIRes["MainForm"];
            MsgBoxHlps.Caption = res["Title"].Value;
            ResourceHelpers.SetTextFromResource(res, this);
            foreach (AdvancedToolBarButton btn in m_toolbar)
                btn.Text = res[btn.Name].Value;
            foreach (KeyValuePair<string, ALVItem> cat in m_historycats)
                cat.Value["text"] = res[cat.Key].Value;
            if (TrayForm.Root != null)
                TrayForm.Root.LoadLanguage();
        }

        /// <summary>
        /// Downloads the provisioning file of each enabled profile that uses provisioning, with the
        /// progress form shown; when all are done the sessions log in again. False when none.
        /// </summary>
        private bool ProvisionProfiles()
        {
            foreach (IniSection prof in IniFolder.Config)
            {
                if (prof.Section.StartsWith("CfgProfile_", StringComparison.InvariantCultureIgnoreCase) && prof["Enabled"].Int32 == 1 && prof["UseProvisioning"].Int32 == 1)
                {
                    Provisioning prov = Provisioning.DownloadProvisioningFile(prof["ProvisioningURL"].Value, prof.Section);
                    // A profile whose download did not start is not counted and shows no progress.
                    if (prov == null)
                        continue;
                    m_provisionings.Add(prov);
                    DownloadProgressForm.ShowProgressForm();
                    DownloadProgressForm.SetFileName(prov._provURL);
                }
            }
            // False tells the caller that no timer will log the profiles in.
            if (m_provisionings.Count == 0)
                return false;
            // The timer is created once, so the Tick handler is attached only once, however often
            // provisioning runs.
            if (m_tmrProvisioning == null)
            {
                m_tmrProvisioning = new Timer();
                m_tmrProvisioning.Interval = 200;
                m_tmrProvisioning.Tick += new EventHandler(m_tmrProvisioning_Tick);
            }
            m_tmrProvisioning.Start();
            return true;
        }

        private void m_tmrProvisioning_Tick(object sender, EventArgs e)
        {
            // The tick waits until every download has finished.
            if (m_provisionings.Exists(p => p.mbRunning))
                return;
            m_tmrProvisioning.Stop();
            DownloadProgressForm.HideProgressForm();
            // The list is copied and cleared so that a later ProvisionProfiles starts empty.
            // Errors are shown only after the login.
            List<Provisioning> done = new List<Provisioning>(m_provisionings);
            m_provisionings.Clear();
            LoginProfiles();
            foreach (Provisioning prov in done)
                if (prov.result.StartsWith("err"))
                    MsgBoxHlps.MsgBoxError(IniFolder.UIRes["Provisioning"][prov.result].Value);
        }
    }
}
