/*
 * Lets the user manage connection profiles kept in INI config sections whose names start with
 * "CfgProfile_". On load, matching sections are read into ProfileData, an in-memory map from
 * section name to key/value pairs. The checked list box then gets one ProfileItem per profile,
 * checked when Enabled is "1", and the item named in General/Profile becomes the primary one. Add,
 * Remove, Edit and double-click change the list and ProfileData together. OK copies the list state
 * back into ProfileData and General/Profile and writes every profile to the config, while Cancel
 * only hides the form; removing a profile deletes its INI section at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using sollavex.assistant.controls;
using System.Collections.Generic;
using sollavex.assistant.client.Properties;
using sollavex.data;

namespace sollavex.assistant.client
{
    public partial class ConnectionsForm : Form
    {
        // Dictionary< profilename, Dictionary< ConfigItem, value>>
        private Dictionary<string, Dictionary<string, string>> ProfileData = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Pairs the name shown in the list with the INI section name that keys ProfileData, so
        /// renaming an item never changes which section it saves to.
        /// </summary>
        public class ProfileItem
        {
            public string ProfDisplayName;
            public string ProfInternalName;

            public ProfileItem(string display, string intern)
            {
                ProfDisplayName = display;
                ProfInternalName = intern;
            }

            //Overriding this function causes the control (which displays the object) to display the string returned by ToString
            public override string ToString()
            {
                return ProfDisplayName;
            }
        }

        /// <summary>
        /// The list box is created here, after InitializeComponent. Its rename event feeds
        /// ProfileNameEdited, a double-click opens the editor, and ItemCheck guards the primary
        /// item.
        /// </summary>
        public ConnectionsForm()
        {
            InitializeComponent();
            m_clbEnableConx = new EditableCheckedListBox();
            Controls.Add(m_clbEnableConx);
            m_clbEnableConx.FormattingEnabled = true;
            m_clbEnableConx.Location = new System.Drawing.Point(6, 12);
            m_clbEnableConx.Margin = new System.Windows.Forms.Padding(6);
            m_clbEnableConx.Name = "m_clbEnableConx";
            m_clbEnableConx.Size = new System.Drawing.Size(460, 250);
            m_clbEnableConx.TabIndex = 0;
            m_clbEnableConx.ItemUpdateEvent += ProfileNameEdited;
            m_clbEnableConx.DoubleClick += m_clbEnableConx_DoubleClick;
            m_clbEnableConx.ItemCheck +=new ItemCheckEventHandler(m_clbEnableConx_ItemCheck);
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so forcing NewValue back to Checked keeps the
        /// primary profile from being unchecked.
        /// </summary>
        private void m_clbEnableConx_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_clbEnableConx.mPrimaryProfileIndex == e.Index)
            {
                // not allowed to remove primary profile item
                e.NewValue = CheckState.Checked;
            }
        }

        /// <summary>
        /// On UnauthorizedAccessException the user is told and the application exits through
        /// TrayForm.Root.Exit; any exception is then rethrown.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                OKBtn_Click();
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException)
                {
                    MsgBoxHlps.MsgBoxInfo(IniFolder.UIRes["MainForm"]["unauthAccErr"].Value);
                    TrayForm.Root.Exit();
                }
                throw ex;
            }
        }

        /// <summary>
        /// ControlsToAllProf must run before SaveAllProfiles so that check states, names and the
        /// primary choice reach ProfileData and General/Profile before they are written.
        /// </summary>
        void OKBtn_Click()
        {
            ControlsToAllProf();
            SaveAllProfiles();
            DialogResult = DialogResult.OK;
            Hide();
        }

        void m_btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        /// <summary>
        /// Restores the saved window state and applies texts from the ConnectionsForm resource
        /// section before filling the list.
        /// </summary>
        void ConnectionsForm_Load(object sender, EventArgs e)
        {
            FormStatePersist.LoadState(IniFolder.Data["uistate"], this);
            IniSection uiR = IniFolder.UIRes["ConnectionsForm"];
            ResourceHelpers.SetTextFromResource(uiR, this);

            LoadAllProfiles();
            AllProfToControls();
            if (m_clbEnableConx.Items.Count <= 0)
            {
                // With a null sender, AddButton_Click creates a profile, opens the editor and then
                // runs the OK path, which saves and hides the form; the new item becomes primary.
                AddButton_Click(null, null);
                m_clbEnableConx.mPrimaryProfileIndex = 0;
            }
        }

        #region save and load Data Dictionary in GUI
        /// <summary>
        /// Every profile starts from this full key set, so SaveProfile writes all of these keys
        /// even when the INI section lacks some of them.
        /// </summary>
        private Dictionary<string, string> CreateEmptyProfile()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            // forms name mapping to INI file
            ret["Name"] = "New Connection";
            ret["Enabled"] = "0";
            ret["AuthExtension"] = "100";
            ret["AuthPIN"] = "";
            ret["ServerHost"] = "";
            ret["ServerHostExtern"] = "";
            ret["DialPlanPrefix"] = "";
            ret["UseProvisioning"] = "";
            ret["ProvisioningURL"] = "";
            ret["TunnelEnable"] = "0";
            ret["TunnelPassword"] = "abc";
            ret["TunnelPort"] = "5090";
            return ret;
        }

        private void CopyProfile(Dictionary<string, string> from, Dictionary<string, string> to)
        {
            foreach (KeyValuePair<string, string> p in from)
                to[p.Key] = p.Value;
        }

        /// <summary>
        /// Creates the default profile if the name is not yet known, then overlays the values found
        /// in its INI section. Keys missing from the section keep their defaults.
        /// </summary>
        private void LoadProfile(string profname)
        {
            Dictionary<string, string> data = null;
            if (!ProfileData.TryGetValue(profname, out data))
            {
                ProfileData[profname] = data = CreateEmptyProfile();
            }
            foreach (IniValue ini in IniFolder.Config[profname])
            {
                data[ini.Key] = ini.ToString();
            }
        }

        /// <summary>
        /// Only sections whose names start with "CfgProfile_" (case ignored) and whose Name is
        /// non-empty are loaded.
        /// </summary>
        private void LoadAllProfiles()
        {
            m_clbEnableConx.Items.Clear();
            foreach (IniSection ini in IniFolder.Config)
            {
                if(ini.Section.StartsWith("CfgProfile_",StringComparison.InvariantCultureIgnoreCase)
                    && !string.IsNullOrEmpty(ini["Name"].Value))
                {
                    LoadProfile(ini.Section);
                }
            }
        }

        /// <summary>
        /// Profiles with no list item (index -1) are skipped. Enabled comes from the checkbox, and
        /// every key in the profile's data is then written into its section.
        /// </summary>
        private void SaveProfile(string profname)
        {
            string ena = "0";
            int idx = findProfIdx(profname);
            if (idx < 0)
                return;
            if (m_clbEnableConx.GetItemChecked(idx))
                ena = "1";
            else
                ena = "0";
            IniFolder.Config[profname]["Enabled"].Value = ena;
            int pv = IniFolder.Config[profname]["UseProvisioning"].Int32;
            // When the stored UseProvisioning is 0 and the edited value is "1", UseExternalHost is
            // set to "0" before the keys are written.
            if (pv == 0 && ProfileData[profname]["UseProvisioning"] == "1")
                ProfileData[profname]["UseExternalHost"] = "0";
            foreach (KeyValuePair<string, string> p in ProfileData[profname])
            {
                IniFolder.Config[profname][p.Key].Value = p.Value;
            }
        }

        private void SaveAllProfiles()
        {
            foreach (string profname in ProfileData.Keys)
                SaveProfile(profname);
        }

        #endregion
        #region mapping between gui list items and internal profile data dictionary
        /// <summary>
        /// Linear search by section name. cnt is incremented before the compare, so the first item
        /// reports 0; -1 means not listed.
        /// </summary>
        int findProfIdx(string profname)
        {
            int cnt = -1;
            foreach (ProfileItem item in m_clbEnableConx.Items)
            {
                cnt++;
                if (item.ProfInternalName == profname)
                    return cnt;
            }
            return -1;
        }

        /// <summary>
        /// Items are added in ProfileData key order. mPrimaryProfileIndex is set only when a
        /// section name equals General/Profile, otherwise it keeps its previous value.
        /// </summary>
        private void AllProfToControls()
        {
            m_clbEnableConx.Items.Clear();
            string prim = IniFolder.Config["General"]["Profile"].Value;
            foreach (string profname in ProfileData.Keys)
            {
                string display = ProfileData[profname]["Name"];
                int idx = m_clbEnableConx.Items.Add(new ProfileItem(display, profname), ProfileData[profname]["Enabled"] == "1");
                if (profname == prim)
                    m_clbEnableConx.mPrimaryProfileIndex = idx;
            }
        }

        /// <summary>
        /// Copies each item's check state and display name into ProfileData, then picks the primary
        /// section name.
        /// </summary>
        private void ControlsToAllProf()
        {
            string ena;
            for (int idx = 0; idx < m_clbEnableConx.Items.Count; idx++)
            {
                string profname = ((ProfileItem)m_clbEnableConx.Items[idx]).ProfInternalName;
                if (m_clbEnableConx.GetItemChecked(idx))
                    ena = "1";
                else
                    ena = "0";
                ProfileData[profname]["Enabled"] = ena;
                ProfileData[profname]["Name"] = ((ProfileItem)m_clbEnableConx.Items[idx]).ProfDisplayName;
            }
            int primIdx = m_clbEnableConx.mPrimaryProfileIndex;
            string prim = "";
            // Without a primary, the last item is used: with 3 items an index of -1 becomes 2. An
            // empty list leaves prim as "".
            if (primIdx < 0)
            {
                primIdx = m_clbEnableConx.Items.Count - 1;
            }
            if (primIdx > -1)
            {
                prim = ((ProfileItem)m_clbEnableConx.Items[primIdx]).ProfInternalName;
            }
            IniFolder.Config["General"]["Profile"].Value = prim;
        }
        #endregion
        #region event for profile dlg and add remove buttons
        /// <summary>
        /// args carries the list index of the renamed item; indexes outside the list are ignored.
        /// </summary>
        private void ProfileNameEdited(object sender, object args)
        {
            int idx = (int)args;
            if (idx >= 0 && idx < m_clbEnableConx.Items.Count)
            {
                string profname = ((ProfileItem)m_clbEnableConx.Items[idx]).ProfInternalName;
                ProfileData[profname]["Name"] = ((ProfileItem)m_clbEnableConx.Items[idx]).ProfDisplayName;
            }
        }

        /// <summary>
        /// Passed with a null sender to mark calls coming from AddButton_Click, so a cancelled edit
        /// removes the new profile without asking.
        /// </summary>
        private class ProfileArgs : EventArgs
        {
            public int cmbIdx;
            public string profname;
        }
        
        /// <summary>
        /// Takes the first free number: if P001 and P002 exist, idx ends at 3, giving section
        /// CfgProfile_P003 and display name "New Connection 3".
        /// </summary>
        private void AddButton_Click(object sender, EventArgs e)
        {
            // add a profile
            int idx = 1;
            string profname = string.Format("CfgProfile_P{0:000}", idx);
            while (ProfileData.ContainsKey(profname))
            {
                idx++;
                profname = string.Format("CfgProfile_P{0:000}", idx);
            }
            string display = string.Format("New Connection {0}", idx);
            LoadProfile(profname);
            ProfileData[profname]["Name"] = display;
            // The new item is selected and checked so that EditButton_Click, which works on the
            // selected item, edits it.
            idx = m_clbEnableConx.Items.Add(new ProfileItem(display, profname), false);
            m_clbEnableConx.SelectedIndex = idx;
            m_clbEnableConx.SetItemChecked(idx, true);
            ProfileArgs pfargs = new ProfileArgs();
            pfargs.cmbIdx = idx;
            pfargs.profname = profname;
            EditButton_Click(null, pfargs);
            if (sender == null)
                OKBtn_Click();
        }

        /// <summary>
        /// Uses the index from ProfileArgs on calls made from code, otherwise the current
        /// selection. At least one item always stays.
        /// </summary>
        private void RemoveButton_Click(object sender, EventArgs e)
        {
            ProfileArgs profargs = null;
            if (sender == null && e is ProfileArgs)
            {
                profargs = e as ProfileArgs;
            }
            int idx;
            if (profargs != null)
            {
                idx = profargs.cmbIdx;
            }
            else
            {
                idx = m_clbEnableConx.SelectedIndex;
            }
            if (idx < 0) return;   // no selection, impossible
            if (m_clbEnableConx.Items.Count <= 1)
            {
                MsgBoxHlps.MsgBoxInfo("At least one connection is required");
                return; // must have at least one profile
            }
            string profname = ((ProfileItem)m_clbEnableConx.SelectedItem).ProfInternalName;
            string display = ((ProfileItem)m_clbEnableConx.SelectedItem).ProfDisplayName;
            string msg = string.Format("Permanently Delete {0}? (No cancelation possible)", display);
            // No confirmation is asked when called from a cancelled add.
            if (profargs != null || MsgBoxHlps.MsgBoxQuestion(msg))
            {
                m_clbEnableConx.Items.RemoveAt(idx);
                ProfileData.Remove(profname);
                IniFolder.Config[profname].Delete();
                // Keeps the primary pointing at the same item: primary 2 with item 1 removed
                // becomes 1; removing primary 0 gives -1, which resets to 0 while items remain.
                if (m_clbEnableConx.mPrimaryProfileIndex >= idx)
                {
                    m_clbEnableConx.mPrimaryProfileIndex--;
                    if (m_clbEnableConx.mPrimaryProfileIndex < 0
                        && m_clbEnableConx.Items.Count > 0)
                        m_clbEnableConx.mPrimaryProfileIndex = 0;
                }
                // Selection moves to the item before the removed one, clamped into 0..Count-1.
                idx--;
                if (idx < 0)
                    idx = 0;
                if (idx >= m_clbEnableConx.Items.Count)
                    idx = m_clbEnableConx.Items.Count - 1;
                m_clbEnableConx.SelectedIndex = idx;
            }
        }
        
        /// <summary>
        /// The editor works on a copy of the selected profile, so a cancelled edit leaves
        /// ProfileData untouched; it also gets the full ProfileData map and the section name.
        /// </summary>
        void EditButton_Click(object sender, EventArgs e)
        {
            EditConnectionForm epf = new EditConnectionForm();

            ProfileItem mitem = (ProfileItem)m_clbEnableConx.SelectedItem;
            if (mitem == null) return; // nothing selected, impossible
            // The editor stays on top when View/AlwaysOnTop is 1.
            epf.TopMost = IniFolder.Config["View"]["AlwaysOnTop"].Int32 == 1;

            Dictionary<string, string> temp = CreateEmptyProfile();
            CopyProfile(ProfileData[mitem.ProfInternalName], temp);
            epf._Data = temp;
            epf._AllProfData = ProfileData;
            epf._ProfInternalName = mitem.ProfInternalName;
            if (epf.ShowDialog() == DialogResult.OK)
            {
                // On OK the copy is written back and the item's display name updated; Refresh
                // redraws the list so the new name shows.
                CopyProfile(temp, ProfileData[mitem.ProfInternalName]);
                ((ProfileItem)m_clbEnableConx.SelectedItem).ProfDisplayName = epf._Data["Name"];
                m_clbEnableConx.Refresh();
            }
            else if(sender == null && e is ProfileArgs)
            {
                // A cancelled edit started by AddButton_Click removes the profile that was just
                // added.
                RemoveButton_Click(null, e);
            }
            epf.Dispose();
            BringToFront();
        }
        
        /// <summary>
        /// Null arguments make this an ordinary edit, so cancelling it never removes the profile.
        /// </summary>
        void m_clbEnableConx_DoubleClick(object sender, EventArgs e)
        {
            EditButton_Click(null, null);
        }
        #endregion
    }
}
