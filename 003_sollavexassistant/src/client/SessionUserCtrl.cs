using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;

namespace sollavex.assistant.client
{
    /// <summary>
    /// The view of one connection (SIP session) in the main window; its parent's text is the
    /// connection's name.
    /// </summary>
    public class SessionUserCtrl : UserControl
    {
        public SIPClientSession _SIPSess;

        /// <summary>
        /// Named parameters the phone system sent (e.g. QUEUES, RINGGROUPS: numbers separated by ';').
        /// </summary>
        public Dictionary<string, string> GlobalParams = new Dictionary<string, string>();

        /// <summary>
        /// The session reached Connected since its login was (re)started: a later disconnect is a
        /// lost server, not a refused login.
        /// </summary>
        public bool LoggedIn;

        private AdvancedListView m_lv = new AdvancedListView();
        private ALVItem m_state = new ALVItem("text", string.Empty);
        private ALVItem m_catDNs, m_catCalls;
        // by the RecID of the phone system's record
        private Dictionary<int, ALVItem> m_dns = new Dictionary<int, ALVItem>();
        private Dictionary<int, ALVItem> m_calls = new Dictionary<int, ALVItem>();

        public SessionUserCtrl()
        {
            IniSection res = IniFolder.UIRes["SessionUserCtrl"];
            m_lv.Dock = DockStyle.Fill;
            m_lv.BackColor = Color.White;
            m_lv.ItemBorder = false;
            m_lv.MinItemHeight = 16;
            m_lv.AddTextTag("text");
            m_catDNs = Category(res["catDNs"].Value, new ALVColumn("text", -65), new ALVColumn("st", -35));
            m_catCalls = Category(res["catCalls"].Value, new ALVColumn("text", -55), new ALVColumn("st", -25), new ALVColumn("dur", -20, StringAlignment.Far));
            m_lv.Items.Add(m_state);
            m_lv.Items.Add(m_catDNs);
            m_lv.Items.Add(m_catCalls);
            Controls.Add(m_lv);
        }

        private static ALVItem Category(string stext, params ALVColumn[] cols)
        {
            ALVItem cat = new ALVItem("text", stext);
            cat.ShowExpandButton = true;
            foreach (ALVColumn col in cols)
                cat.AddColumn(col);
            return cat;
        }

        /// <summary>
        /// Connection state, by its key in the SessionUserCtrl UI strings.
        /// </summary>
        public void ShowState(string skey)
        {
            m_state["text"] = IniFolder.UIRes["SessionUserCtrl"][skey].Value;
        }

        /// <summary>
        /// Forgets the phone system's records; a new login sends them all again.
        /// </summary>
        public void Clear()
        {
            m_dns.Clear();
            m_calls.Clear();
            m_catDNs.SubItems.Clear();
            m_catCalls.SubItems.Clear();
        }

        public void UpdateDN(OPNotificationType nt, int irecid, OPDN dn)
        {
            ALVItem item = Record(m_dns, m_catDNs, nt, irecid);
            if (item == null)
                return;
            item["dn"] = dn;
            OPExtension ext = dn as OPExtension;
            item["text"] = dn.Number + "  " + (ext != null ? ext.FullName : dn.Name);
            ShowDNState(item);
        }

        public void UpdateCall(OPNotificationType nt, int irecid, OPActiveConnection opac)
        {
            ALVItem item = Record(m_calls, m_catCalls, nt, irecid);
            if (item != null)
            {
                item["opac"] = opac;
                item["text"] = string.Format("{0} {1} {2}", opac.SourceDN?.Number, opac.Direction == OPConxDir.In ? "<-" : "->", opac.ExternalParty);
                item["cntime"] = MainForm.Root.TimeSync(opac.LastChangeTime);
                ConStatus cs = CallStatus(opac);
                item.Images("text", Utilities.GetStateImageFromState(cs));
                item["st"] = IniFolder.UIRes["SessionUserCtrl"][cs.ToString()].Value;
                Utilities.UpdateDuration(item);
            }
            foreach (ALVItem dnitem in m_dns.Values)
                if (((OPDN)dnitem["dn"]).Number == opac.SourceDN?.Number)
                    ShowDNState(dnitem);
        }

        /// <summary>
        /// The extensions the phone system sent.
        /// </summary>
        public List<OPExtension> Extensions()
        {
            List<OPExtension> list = new List<OPExtension>();
            foreach (ALVItem item in m_dns.Values)
                if (item["dn"] is OPExtension)
                    list.Add((OPExtension)item["dn"]);
            return list;
        }

        public void UpdateDurations()
        {
            foreach (ALVItem item in m_calls.Values)
                Utilities.UpdateDuration(item);
        }

        /// <summary>
        /// The item of the record, added when new; a deleted record's item is removed (null).
        /// </summary>
        private static ALVItem Record(Dictionary<int, ALVItem> items, ALVItem cat, OPNotificationType nt, int irecid)
        {
            ALVItem item;
            if (nt == OPNotificationType.DeletedRecord)
            {
                if (items.TryGetValue(irecid, out item))
                    cat.SubItems.Remove(item);
                items.Remove(irecid);
                return null;
            }
            if (!items.TryGetValue(irecid, out item))
            {
                items[irecid] = item = new ALVItem();
                cat.SubItems.Add(item);
            }
            return item;
        }

        /// <summary>
        /// An extension shows its call, else its profile; other DNs have no state.
        /// </summary>
        private void ShowDNState(ALVItem item)
        {
            OPDN dn = (OPDN)item["dn"];
            if (!(dn is OPExtension))
                return;
            ConStatus cs = dn.Registered ? (ConStatus)((int)ConStatus.ProfAvailable + (int)((OPExtension)dn).UserStatus) : ConStatus.NotRegistered;
            foreach (ALVItem call in m_calls.Values)
                if (((OPActiveConnection)call["opac"]).SourceDN.Number == dn.Number)
                    cs = CallStatus((OPActiveConnection)call["opac"]);
            item.Images("text", Utilities.GetStateImageFromState(cs));
            item["st"] = IniFolder.UIRes["SessionUserCtrl"][cs.ToString()].Value;
        }

        private static ConStatus CallStatus(OPActiveConnection opac)
        {
            switch (opac.Status)
            {
                case OPConStat.Ringing: return ConStatus.Ringing;
                case OPConStat.Dialling: return ConStatus.Calling;
                case OPConStat.Connected: return opac.ConnectedDN is OPExtension ? ConStatus.InternalCall : ConStatus.OnACall;
                default: return ConStatus.OtherCall;
            }
        }

        /// <summary>
        /// Asks the phone system to call the number from the session's extension. With baskuser
        /// the make-call dialog shows the number first and may change or cancel it; bvmbox calls
        /// into the number's voice mail.
        /// </summary>
        public void DoMakeCall(string snumber, bool baskuser, bool bvmbox)
        {
            if (baskuser)
            {
                using (MakeCallForm mcf = new MakeCallForm())
                {
                    mcf.Number = snumber;
                    if (mcf.ShowDialog(this) != DialogResult.OK)
                        return;
                    snumber = mcf.Number;
                }
            }
            if (_SIPSess == null)
                return;
            Log.I("Make call from {0} to {1}", _SIPSess.Conf._user, snumber);
            _SIPSess.SendSerializableObject(SipRequestTypes.OPERATION, new OPPBXCommand(OPPBXCommands.MakeCall, 0, _SIPSess.Conf._user, null, snumber, bvmbox));
        }
    }
}
