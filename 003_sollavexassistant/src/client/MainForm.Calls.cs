/*
 * Call handling for the main window. MainForm_LoadCalls runs as a second Load handler: it fills
 * the history list and the speed dial, registers the global hotkey, and hooks message and modal
 * events that FormClosed unhooks. Every dial path ends in Dial, whether from the make-call dialog,
 * the hotkey via PreFilterMessage, or a speed dial double-click. Dial chooses the channel from
 * config at each call. The hotkey is released while any modal dialog is open and registered again
 * when the last one closes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;
using sollavex.win32;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Calls: the call log in the history list, dialling (make-call dialog, global hotkey, speed
    /// dial) by Dialing.Mode, and conferences.
    /// </summary>
    public partial class MainForm : IMessageFilter
    {
        /// <summary>
        /// The Win32 message posted to the thread when a registered hotkey is pressed.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        private Hotkey m_hotkey;
        /// <summary>
        /// Number of modal dialogs currently open on this thread.
        /// </summary>
        private int m_modals;

        private void MainForm_LoadCalls(object sender, EventArgs e)
        {
            // Incoming, outgoing and missed logs load in this order. Each reads on its own, so one
            // bad file does not stop the others.
            LoadHistory("catIn", CallHistory.InboundLogPath);
            LoadHistory("catOut", CallHistory.OutboundLogPath);
            LoadHistory("catMissed", CallHistory.MissedLogPath);
            ResourceHelpers.SetToolStripTextFromResource(IniFolder.UIRes["MainForm"], m_mnuSpeedDial);
            LoadSpeedDial();

            RegisterHotkey();
            // The filter lets PreFilterMessage see WM_HOTKEY before it is dispatched.
            Application.AddMessageFilter(this);
            Application.EnterThreadModal += OnEnterThreadModal;
            Application.LeaveThreadModal += OnLeaveThreadModal;
            Activated += delegate { if (TrayForm.Root != null) TrayForm.Root.SetIconNormal(); };
            FormClosed += delegate
            {
                Application.RemoveMessageFilter(this);
                Application.EnterThreadModal -= OnEnterThreadModal;
                Application.LeaveThreadModal -= OnLeaveThreadModal;
                m_hotkey.Dispose();
            };
        }

        /// <summary>
        /// The records of a call log file, newest first.
        /// </summary>
        private void LoadHistory(string scategory, string spath)
        {
            try
            {
                using (CallLogFile clf = CallHistory.OpenLogFile(spath))
                {
                    clf.ReverseEnumeration = true;
                    foreach (CallLogRecord clr in clf)
                        AddHistoryItem(scategory, clr, true);
                }
            }
            catch (Exception ex)
            {
                // Records added before the error stay in the list.
                Log.E("Error while reading call log {0}: {1}:{2}", spath, ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// Notifications.*: a new call ringing at the own extension shows a balloon and starts the
        /// configured program, as set; {number} in its parameters stands for the caller.
        /// </summary>
        private void NotifyMyCall(OPActiveConnection opac, OPNotificationType nt, SessionUserCtrl ctrl)
        {
            // Reacts only to a newly added connection that is ringing and whose source number
            // equals this session's own user.
            if (nt != OPNotificationType.Add || opac.Status != OPConStat.Ringing || ctrl._SIPSess == null || opac.SourceDN == null || opac.SourceDN.Number != ctrl._SIPSess.Conf._user)
                return;
            IniSection notif = IniFolder.Config["Notifications"];
            // The balloon and the program are switched separately, each by the value 1.
            if (notif["NotifyOnMyCall"].Int32 == 1 && TrayForm.Root != null)
                TrayForm.Root.BalloonTip(IniFolder.UIRes["TrayForm"]["txtMyCall"].Value.Replace("{number}", opac.ExternalParty), DateTime.Now.ToString(), "info", 10000);
            if (notif["NotifyExternalProgOnMyCall"].Int32 != 1)
                return;
            try
            {
                // The "using" disposes the process handle at once without waiting, and it accepts
                // the null Process.Start may return.
                using (Process.Start(notif["ExternalProgPath"].Value, notif["ExternalProgParams"].Value.Replace("{number}", opac.ExternalParty))) { }
            }
            catch (Exception ex)
            {
                Log.E("Notification program failed: {0}:{1}", ex.GetType().Name, ex.Message);
            }
        }

        #region Dialling

        /// <summary>
        /// Also called with null arguments by PreFilterMessage.
        /// </summary>
        private void btnMakeCall(object sender, EventArgs e)
        {
            using (MakeCallForm mcf = new MakeCallForm())
            {
                if (mcf.ShowDialog(this) == DialogResult.OK)
                    Dial(mcf.Number);
            }
        }

        /// <summary>
        /// Dials by Dialing.Mode: the phone system (PBX), a URL, a program or the VoIP phone;
        /// {number} in the URL and in the program's parameters stands for the number.
        /// </summary>
        public void Dial(string snumber)
        {
            IniSection dialing = IniFolder.Config["Dialing"];
            try
            {
                // An unset or unknown Mode falls to the phone system, which does nothing without a
                // primary session. Parameters "-dial {number}" with 301234 become "-dial 301234".
                // Errors are only logged.
                switch (dialing["Mode"].Value)
                {
                    case "URL":
                        using (Process.Start(dialing["MakeCallURL"].Value.Replace("{number}", snumber))) { }
                        break;
                    case "EXE":
                        using (Process.Start(dialing["ExternalProgPath"].Value, dialing["ExternalProgParams"].Value.Replace("{number}", snumber))) { }
                        break;
                    case "VoIPPhone":
                        VoipPhoneHandler.Dial(snumber);
                        break;
                    default:
                        if (_primarySess != null)
                            _primarySess.DoMakeCall(snumber, false, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.E("Make call to {0} failed: {1}:{2}", snumber, ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// Dialing.GlobalHotKey (F11 when unset) opens the make-call dialog from anywhere. It is
        /// given up while a modal dialog is open, so the configuration can try a key, and read
        /// again when the last one closes.
        /// </summary>
        private void RegisterHotkey()
        {
            // Disposing first keeps a single registration. The key is read from config on every
            // call, so a changed key takes effect here.
            if (m_hotkey != null)
                m_hotkey.Dispose();
            m_hotkey = new Hotkey();
            m_hotkey.FullKeyCode = (Keys)IniFolder.Config["Dialing"].Get("GlobalHotKey", (int)Keys.F11).Int32;
            try
            {
                m_hotkey.Enabled = true;
            }
            catch (HotkeyAlreadyInUseException)
            {
                // On conflict the hotkey stays disabled until the next registration.
                Log.W("Hotkey {0} is in use", m_hotkey.FullKeyCode);
            }
        }

        private void OnEnterThreadModal(object sender, EventArgs e)
        {
            // Postfix increment: only the first of nested dialogs disables the key. With two
            // dialogs, 0→1 disables it and 1→2 does nothing; on closing, 2→1 does nothing and 1→0
            // registers again.
            if (m_modals++ == 0)
                m_hotkey.Enabled = false;
        }

        private void OnLeaveThreadModal(object sender, EventArgs e)
        {
            if (--m_modals == 0)
                RegisterHotkey();
        }

        public bool PreFilterMessage(ref Message m)
        {
            // Returning true swallows the message. Any WM_HOTKEY opens the dialog, since only one
            // key is registered.
            if (m.Msg != WM_HOTKEY)
                return false;
            btnMakeCall(null, null);
            return true;
        }

        #endregion

        #region Conference

        /// <summary>
        /// Asks the phone system for a conference of the participants picked among the primary
        /// connection's extensions and typed numbers.
        /// </summary>
        private void btnConference(object sender, EventArgs e)
        {
            // Needs a primary session with a live SIP session. Otherwise the button does nothing.
            if (_primarySess == null || _primarySess._SIPSess == null)
                return;
            using (ConferenceSettings cs = new ConferenceSettings())
            {
                foreach (OPExtension ext in _primarySess.Extensions())
                    if (ext.Number != PrimaryUser)
                        cs.Add(1, ext.Number, ext.FullName, false);
                if (cs.ShowDialog(this) == DialogResult.OK)
                    SendToPrimary(new OPPBXCommand(OPPBXCommands.Conference, 0, PrimaryUser, null, cs.GetParticipantsStr(), false));
            }
        }

        #endregion

        #region Speed dial

        /// <summary>
        /// The entries of IniFolder.Data [SpeedDial]: number=name.
        /// </summary>
        private void LoadSpeedDial()
        {
            // Clearing first keeps a reload from duplicating rows. Key "301234" with value
            // "Office" shows "Office  301234", and an empty name shows just the number.
            m_lvSpeedDial.Items.Clear();
            foreach (IniValue entry in IniFolder.Data["SpeedDial"])
                m_lvSpeedDial.Items.Add(new ALVItem("text", (entry.Value + "  " + entry.Key).Trim(), "number", entry.Key, "name", entry.Value));
        }

        private void m_mnuSpeedDialAdd_Click(object sender, EventArgs e)
        {
            // A null item means a new entry.
            EditSpeedDial(null);
        }

        private void m_mnuSpeedDialEdit_Click(object sender, EventArgs e)
        {
            if (m_lvSpeedDial.SelectedItem != null)
                EditSpeedDial(m_lvSpeedDial.SelectedItem);
        }

        private void EditSpeedDial(ALVItem item)
        {
            using (SpeedDialEntryForm sdf = new SpeedDialEntryForm())
            {
                if (item != null)
                {
                    sdf.EntryName = (string)item["name"];
                    sdf.Number = (string)item["number"];
                }
                // Cancel returns before LoadSpeedDial, leaving data and list untouched.
                if (sdf.ShowDialog(this) != DialogResult.OK)
                    return;
                if (item != null)
                    IniFolder.Data["SpeedDial"][(string)item["number"]].Delete();
                IniFolder.Data["SpeedDial"][sdf.Number].Value = sdf.EntryName;
            }
            LoadSpeedDial();
        }

        private void m_lvSpeedDial_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Goes through Dial, so Dialing.Mode applies here too.
            if (m_lvSpeedDial.SelectedItem != null)
                Dial((string)m_lvSpeedDial.SelectedItem["number"]);
        }

        #endregion
    }
}
