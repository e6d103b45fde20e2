/*
 * Keeps one connection per enabled profile in step with the configuration and feeds what arrives
 * on each connection into that profile's view. LoginProfiles builds the SIP stack, drops the views
 * of profiles that are gone and starts a login for each enabled profile. m_sessions is keyed by
 * profile section, which is also the session name given at login, so the stack's sessions, the
 * callback and the timer all find the same view. The timer is switched on by LoginProfiles, binds
 * new sessions to their views, and drains each session's received queue through Dispatch.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.net.hlps;
using sollavex.sip;

namespace sollavex.assistant.client
{
    /// <summary>
    /// The connections: one SIP stack, a login and a session view for each enabled profile, and
    /// the UI timer that hands on what the sessions received.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// One stack serves every profile; LoginProfiles replaces it and the form disposes it when
        /// it closes.
        /// </summary>
        private SIPCommander<SIPClientSession> m_sip;
        /// <summary>
        /// The "IP:Port" the current stack was started with.
        /// </summary>
        private string m_listener;
        // by profile section
        private Dictionary<string, SessionUserCtrl> m_sessions = new Dictionary<string, SessionUserCtrl>();
        /// <summary>
        /// Phone book entries go only to this form, and only while it is not disposed.
        /// </summary>
        private MakeCallForm m_makecallform;

        /// <summary>
        /// (Re)starts the SIP stack when the Listener settings changed, ends the connections of
        /// removed or disabled profiles and logs in every enabled CfgProfile_* profile again.
        /// </summary>
        public void LoginProfiles()
        {
            IniSection lsn = IniFolder.Config["Listener"];
            // The stack is rebuilt only when the joined text changes: with IP empty and Port 5060
            // it is ":5060", so setting Port to 5061 gives ":5061" and a new stack, while leaving
            // both unchanged keeps the stack.
            if (m_sip == null || m_listener != lsn["IP"].Value + ":" + lsn["Port"].Value)
            {
                // The old stack is disposed before the new one is created and started, so two
                // stacks never run at once.
                if (m_sip != null)
                    m_sip.Dispose();
                m_listener = lsn["IP"].Value + ":" + lsn["Port"].Value;
                m_sip = new SIPCommander<SIPClientSession>(lsn["Port"].Int32);
                // An empty IP listens on every interface; text that is not an address makes
                // IPAddress.Parse throw.
                m_sip.ListenerIP = string.IsNullOrEmpty(lsn["IP"].Value) ? IPAddress.Any : IPAddress.Parse(lsn["IP"].Value);
                m_sip.Start();
            }

            List<IniSection> profiles = new List<IniSection>();
            // The prefix match ignores case and needs Enabled set to 1, so "cfgprofile_2" with
            // Enabled 0 is left out and its connection is ended below.
            foreach (IniSection prof in IniFolder.Config)
                if (prof.Section.StartsWith("CfgProfile_", StringComparison.InvariantCultureIgnoreCase) && prof["Enabled"].Int32 == 1)
                    profiles.Add(prof);
            // The keys are copied first because entries are removed inside the loop.
            foreach (string sname in new List<string>(m_sessions.Keys))
            {
                if (profiles.Exists(p => p.Section == sname))
                    continue;
                // Ends only that profile's sessions; the view's parent panel is removed and
                // disposed with it.
                m_sip.EndClientSessionsWithName(sname);
                m_pnlSessions.Controls.Remove(m_sessions[sname].Parent);
                m_sessions[sname].Parent.Dispose();
                m_sessions.Remove(sname);
            }

            // Stays null when General.Profile names no enabled profile.
            _primarySess = null;
            foreach (IniSection prof in profiles)
            {
                SessionUserCtrl ctrl;
                // A new profile gets a rounded panel docked at the top that holds a fresh view;
                // BringToFront sets the panel's place in the docking order.
                if (!m_sessions.TryGetValue(prof.Section, out ctrl))
                {
                    OPRoundBorderPanel pnl = new OPRoundBorderPanel();
                    pnl.Dock = DockStyle.Top;
                    pnl.Height = 240;
                    pnl.Padding = new Padding(6, 24, 6, 6);
                    m_sessions[prof.Section] = ctrl = new SessionUserCtrl();
                    ctrl.Dock = DockStyle.Fill;
                    pnl.Controls.Add(ctrl);
                    m_pnlSessions.Controls.Add(pnl);
                    pnl.BringToFront();
                }
                // The title is set on every call, so a renamed profile shows its new Name.
                ctrl.Parent.Text = prof["Name"].Value;
                if (prof.Section == IniFolder.Config["General"]["Profile"].Value)
                    _primarySess = ctrl;

                // The parameters are rebuilt from the profile on every call, so every enabled
                // profile logs in again with its current settings.
                LoginParams lp = new LoginParams();
                lp._client_session_name = prof.Section;
                lp._user = prof["AuthExtension"].Value;
                lp._pin = prof["AuthPIN"].Value;
                lp._destip = IPV4Helpers.IPFromHostOrIP(prof["ServerHost"].Value);
                lp._destip_extern = string.IsNullOrEmpty(prof["ServerHostExtern"].Value) ? null : IPV4Helpers.IPFromHostOrIP(prof["ServerHostExtern"].Value);
                lp._useExternalHost = prof["UseExternalHost"].Int32 == 1;
                lp._dialPlanOwnPrefix = prof["DialPlanPrefix"].Value;
                lp._event = "Assistant";
                lp._useragent = "BRIVOLIA Assistant";
                lp._expires = 300;
                // Called when a session of this login ends.
                lp.dlgtServerDisconnected = OnServerDisconnected;
                Relogin(ctrl, lp);
            }
            // Switched on only once m_sip exists, because the tick enumerates its sessions.
            m_tmrSessions.Enabled = true;
        }

        /// <summary>
        /// Clearing _SIPSess and LoggedIn lets the tick bind the next session, and lets a failure
        /// before connecting count as a refused login.
        /// </summary>
        private void Relogin(SessionUserCtrl ctrl, LoginParams lp)
        {
            ctrl._SIPSess = null;
            ctrl.LoggedIn = false;
            ctrl.ShowState("stConnecting");
            m_sip.SetLogin(lp);
        }

        /// <summary>
        /// A session ended (UI thread). Unless the assistant ended it, a refused login is shown as
        /// such; anything else is a lost server: the connection logs in again.
        /// </summary>
        private void OnServerDisconnected(SIPSession sess)
        {
            SessionUserCtrl ctrl;
            // Ignored as well: a session without a name, one whose profile is no longer in
            // m_sessions, or an old session when the view already holds a different one.
            if (!sess.AutoResubscribe || sess.SessionName == null || !m_sessions.TryGetValue(sess.SessionName, out ctrl) || (ctrl._SIPSess != null && ctrl._SIPSess != sess))
                return;
            ctrl.Clear();
            TrayForm.Root.SetIconError();
            // LoggedIn is set only by the tick after Connected, so a session that disconnects
            // before that is shown as refused and is not retried.
            if (!ctrl.LoggedIn && sess.State == SessionState.Disconnected)
            {
                ctrl._SIPSess = null;
                ctrl.ShowState("stRefused");
                return;
            }
            // Logs in again with a copy of that session's own parameters rather than the settings
            // read from the configuration.
            Relogin(ctrl, sess.Conf.Clone());
            ctrl.ShowState("stDisconnected");
        }

        private void m_tmrSessions_Tick(object sender, EventArgs e)
        {
            foreach (SIPClientSession sess in m_sip.Sessions)
            {
                SessionUserCtrl ctrl;
                // Relies on the order of SessionState: any state up to Connected counts as live,
                // and a view takes only a session it does not already hold.
                if (sess.State <= SessionState.Connected && sess.SessionName != null && m_sessions.TryGetValue(sess.SessionName, out ctrl) && ctrl._SIPSess != sess && sess.AutoResubscribe)
                {
                    ctrl.Clear();
                    ctrl._SIPSess = sess;
                }
            }
            // Stays true only if every view is logged in, and also when there are no profiles.
            bool ballin = true;
            foreach (SessionUserCtrl ctrl in m_sessions.Values)
            {
                SIPClientSession sess = ctrl._SIPSess;
                if (sess != null && sess.State == SessionState.Connected)
                {
                    ctrl.LoggedIn = true;
                    ctrl.ShowState("stConnected");
                }
                ballin &= ctrl.LoggedIn;
                // The whole queue is drained, but m_eventslock is held only while dequeuing, so
                // Dispatch runs outside the lock.
                while (sess != null)
                {
                    QueueEvent qe;
                    lock (sess.m_eventslock)
                    {
                        if (sess.m_recvevents.Count == 0)
                            break;
                        qe = sess.m_recvevents.Dequeue();
                    }
                    Dispatch(qe.Data, ctrl);
                }
                // Runs on every tick, whether or not any events arrived.
                ctrl.UpdateDurations();
            }
            if (ballin)
                TrayForm.Root.ClearIconError();
        }

        /// <summary>
        /// The first matching type wins; objects of any other type are ignored.
        /// </summary>
        private void Dispatch(object obj, SessionUserCtrl ctrl)
        {
            OPPhoneSystemEvent opse = obj as OPPhoneSystemEvent;
            if (opse != null && opse.ConfObject is OPActiveConnection)
            {
                ctrl.UpdateCall(opse.NotifyType, opse.RecID, (OPActiveConnection)opse.ConfObject);
                OnCallEvent(opse, ctrl);
            }
            else if (opse != null && opse.ConfObject is OPDN)
                ctrl.UpdateDN(opse.NotifyType, opse.RecID, (OPDN)opse.ConfObject);
            else if (obj is OPGlobalParameters && ((OPGlobalParameters)obj).NamedParameters != null)
            {
                // A key that arrives again overwrites the value stored under it.
                foreach (KeyValuePair<string, string> kv in ((OPGlobalParameters)obj).NamedParameters)
                    ctrl.GlobalParams[kv.Key] = kv.Value;
            }
            else if (obj is OPTimeSync)
                m_timeoffset = DateTime.UtcNow - ((OPTimeSync)obj).ServerUTCTime;
            else if (obj is OPFileBlock)
                ServerFileRequest.Root.OnFileBlock((OPFileBlock)obj);
            else if (obj is OPPhoneBookEntry && m_makecallform != null && !m_makecallform.IsDisposed)
                m_makecallform.OnPhoneBookEntryReceived((OPPhoneBookEntry)obj);
            else if (obj is OPCustomOperation)
                OnCustomOperation((OPCustomOperation)obj, ctrl);
        }

        /// <summary>
        /// The consumers of call events: call history, CRM and TAPI.
        /// </summary>
        private void OnCallEvent(OPPhoneSystemEvent opse, SessionUserCtrl ctrl)
        {
            // Every consumer gets the same connection and notify type, in this order.
            OPActiveConnection opac = (OPActiveConnection)opse.ConfObject;
            CallHistory.Root.CallUpdate(opac, opse.NotifyType, ctrl);
            CRMnotifier.Root.CallUpdate(opac, opse.NotifyType, ctrl._SIPSess);
            TCXTAPI.HandleCalls(opse, opac, ctrl._SIPSess);
            NotifyMyCall(opac, opse.NotifyType, ctrl);
        }

        /// <summary>
        /// Operations of the phone system or of other extensions (chat, Browse2URL).
        /// </summary>
        private void OnCustomOperation(OPCustomOperation opcop, SessionUserCtrl ctrl)
        {
            Log.I("Custom operation {0} on {1}", opcop.OperationID, ctrl._SIPSess.SessionName);
            // Only id 2 is chat; any other id goes to Browse2URL.
            if (opcop.OperationID == 2)
                ChatForm.ShowMessage(opcop, ctrl._SIPSess);
            else
                Utilities.Browse2URL(opcop, ctrl._SIPSess);
        }
    }
}
