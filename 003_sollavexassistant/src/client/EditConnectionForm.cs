/*
 * Edits one connection profile held as a string dictionary. The constructor builds a two-column
 * label/control table from s_keys. Load fills the controls from _Data, decrypting the PIN. OK
 * checks the name, then writes every key back into _Data. The caller must set _Data, _AllProfData
 * and _ProfInternalName before showing the form, and reads _Data once ShowDialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Edits one connection profile of ConnectionsForm in place (_Data); the PIN is kept
    /// RC2-encrypted with the extension as key, as the session reads it.
    /// </summary>
    public class EditConnectionForm : Form
    {
        /// <summary>
        /// Must be set before Load runs. It is changed in place only on OK.
        /// </summary>
        public Dictionary<string, string> _Data;
        /// <summary>
        /// Every profile by internal name, used only to keep display names unique.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> _AllProfData;
        /// <summary>
        /// Key of the profile being edited, so its own name does not count as taken.
        /// </summary>
        public string _ProfInternalName;

        /// <summary>
        /// This order sets the layout and is also the set of keys written back on OK.
        /// </summary>
        private static readonly string[] s_keys = { "Name", "AuthExtension", "AuthPIN", "ServerHost", "ServerHostExtern", "UseExternalHost", "DialPlanPrefix", "UseProvisioning", "ProvisioningURL", "TunnelEnable", "TunnelPort", "TunnelPassword" };
        private Dictionary<string, Control> m_boxes = new Dictionary<string, Control>();

        public EditConnectionForm()
        {
            TableLayoutPanel table = new TableLayoutPanel();
            table.ColumnCount = 2;
            table.AutoSize = true;
            table.Padding = new Padding(8);
            foreach (string skey in s_keys)
            {
                // Keys starting with "Use", plus TunnelEnable, become check boxes with an empty
                // label. Keys ending in PIN or Password get masked text boxes.
                bool bcheck = skey.StartsWith("Use") || skey == "TunnelEnable";
                table.Controls.Add(new Label { Text = bcheck ? "" : "lbl" + skey, AutoSize = true, Anchor = AnchorStyles.Left });
                m_boxes[skey] = bcheck ? (Control)new CheckBox { Text = "chk" + skey, AutoSize = true } : new TextBox { Width = 220, UseSystemPasswordChar = skey.EndsWith("PIN") || skey.EndsWith("Password") };
                table.Controls.Add(m_boxes[skey]);
            }
            Button btnok = new Button { Text = "btnOK" };
            // Only Cancel carries a DialogResult. OK sets it itself after validating, so a
            // rejected entry keeps the dialog open.
            Button btncancel = new Button { Text = "btnCancel", DialogResult = DialogResult.Cancel };
            btnok.Click += new EventHandler(m_btnOK_Click);
            table.Controls.Add(btnok);
            table.Controls.Add(btncancel);
            Controls.Add(table);
            AcceptButton = btnok;
            CancelButton = btncancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "EditConnectionForm";
            Text = "EditConnectionForm";
            Load += new EventHandler(EditConnectionForm_Load);
        }

        private void EditConnectionForm_Load(object sender, EventArgs e)
        {
            FormStatePersist.LoadState(IniFolder.Data["uistate"], this);
            ResourceHelpers.SetTextFromResource(IniFolder.UIRes["EditConnectionForm"], this);
            foreach (string skey in s_keys)
            {
                string sval;
                // A missing key leaves sval null, which gives an empty box or an unchecked check
                // box. Only "1" checks a box.
                _Data.TryGetValue(skey, out sval);
                if (m_boxes[skey] is CheckBox)
                    ((CheckBox)m_boxes[skey]).Checked = sval == "1";
                else
                    m_boxes[skey].Text = sval;
            }
            try
            {
                // Overwrites the ciphertext just loaded into the box. Any failure, including a
                // missing key, leaves the PIN empty.
                m_boxes["AuthPIN"].Text = Crypter.RC2Decrypt(_Data["AuthPIN"], _Data["AuthExtension"]);
            }
            catch
            {
                m_boxes["AuthPIN"].Text = string.Empty;
            }
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            string sname = m_boxes["Name"].Text.Trim();
            if (string.IsNullOrEmpty(sname))
            {
                MsgBoxHlps.MsgBoxError(IniFolder.UIRes["EditConnectionForm"]["errNoName"].Value);
                return;
            }
            foreach (KeyValuePair<string, Dictionary<string, string>> prof in _AllProfData)
            {
                // Names compare exactly and case-sensitively.
                if (prof.Key != _ProfInternalName && prof.Value["Name"] == sname)
                {
                    MsgBoxHlps.MsgBoxError(IniFolder.UIRes["EditConnectionForm"]["errNameInUse"].Value);
                    return;
                }
            }
            foreach (string skey in s_keys)
                _Data[skey] = m_boxes[skey] is CheckBox ? (((CheckBox)m_boxes[skey]).Checked ? "1" : "0") : m_boxes[skey].Text.Trim();
            // Encrypted with the extension just saved, so changing the extension re-keys the PIN.
            // The PIN text itself is not trimmed.
            _Data["AuthPIN"] = Crypter.RC2Encrypt(m_boxes["AuthPIN"].Text, _Data["AuthExtension"]);
            DialogResult = DialogResult.OK;
            Hide();
        }
    }
}
