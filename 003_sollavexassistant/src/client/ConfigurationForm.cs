/*
 * Loads the client settings into the dialog in ConfigurationForm_Load, keeps dependent controls
 * enabled or disabled through the CheckedChanged handlers, and writes everything back in
 * OKBtn_Click. OK validates in a fixed order (notification program, listener port, dialing
 * program, dialing URL, hotkey, refresh interval, park orbit); the first failure switches to the
 * matching tab where it does so, shows a message, focuses the field and returns with the dialog
 * still open. Only after every check passes are all values written and DialogResult set to OK.
 * mColorMap holds the color profiles: Load creates it, the color combos and button edit it in
 * memory, and OK saves it. Static fields cache the TS lookup and the wizard and phone first-run
 * markers for the whole process.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;

using sollavex.data;
using sollavex.sip;
using sollavex.win32;
using sollavex.net.hlps;
using sollavex.assistant.controls;

namespace sollavex.assistant.client
{
	public partial class ConfigurationForm : Form
	{
		/// <summary>
		/// -1 means not yet read; ISTS sets it to 1 or 0, and it stays -1 if reading throws, so the
		/// next call retries.
		/// </summary>
		private static int TS = -1; // is brivolia server
		/// <summary>
		/// -1 until OK first reads the CRMWIZARDFIRSTRUN marker; set to 1 once the wizard process
		/// has started.
		/// </summary>
		private static int CRMRunCount = -1; // only run the CRM wizard app once
		/// <summary>
		/// Set to 1 by PhoneFirstRun after it writes its marker; while it is any other value,
		/// PhoneFirstRun checks the ini again.
		/// </summary>
		private static int PhoneStartCount = -1; // only run the phone wizard app once

		/// <summary>
		/// Created in Load before the profile combo gets its items, because selecting a profile
		/// there fires the handlers that read this map.
		/// </summary>
		private ColorMap mColorMap;
		
		/// <summary>
		/// Win32 GetPrivateProfileStringA: copies the key's value, or strNull when the key is
		/// missing, into RetVal and returns the number of characters copied.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA")]
		private static extern int GetKeyValueA(string strSection,
            string strKeyName, string strNull, StringBuilder RetVal,
            int nSize,string strFileName);

		/// <summary>
		/// Win32 WritePrivateProfileStringA: writes keyName=str into the section and returns false
		/// on failure, which PhoneFirstRun ignores.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA")]
		private static extern bool WritePrivateProfileString(string sectName, string keyName, string str, string filePath);

		/// <summary>
		/// Settings are not read here; the Load event fills the controls.
		/// </summary>
		public ConfigurationForm()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Any exception from OKBtn_Click is rethrown; an UnauthorizedAccessException first shows a
		/// message and exits the application.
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
					TrayForm.Root.Exit(); //exit from here because there is no status notifier to exit
				}
				throw ex;
			}
		}

		/// <summary>
		/// Each validation failure returns without setting DialogResult, so the dialog stays open.
		/// The hotkey is written to config right after its checks, before the refresh and orbit
		/// checks run.
		/// </summary>
		private void OKBtn_Click()
		{
			IniSection rUI = IniFolder.UIRes["ConfigurationForm"];

			//validate external program:
			if (m_chkNotifyExternalProg.Checked)
			{
				// The trimmed text is written back, so File.Exists tests the trimmed path and that
				// same value is saved later.
				m_txtExternalProg.Text = m_txtExternalProg.Text.Trim();
				//check to see if we have a valid file name
				if (string.IsNullOrEmpty(m_txtExternalProg.Text))
				{
					m_tabControl.SelectedTab = m_tabOptions;
					MsgBoxHlps.MsgBoxError(rUI["errEmptyPath"].Value);
					m_txtExternalProg.Focus();
					return; // back to form
				}
				if (File.Exists(m_txtExternalProg.Text) == false)
				{
					m_tabControl.SelectedTab = m_tabOptions;
					MsgBoxHlps.MsgBoxError(rUI["errFileNotFound"].Value);
					m_txtExternalProg.Focus();
					return;// back to form
				}

				//check if we have a empty string as parameter
				m_txtProgParameters.Text = m_txtProgParameters.Text.Trim();
				if (string.IsNullOrEmpty(m_txtProgParameters.Text))
				{
					m_tabControl.SelectedTab = m_tabOptions;
					// Empty parameters are allowed only when the user confirms the warning;
					// declining returns to the form with the focus on that field.
					if (MsgBoxHlps.MsgBoxQuestionWarning(rUI["questionEmptyExternalProgParams"].Value)==false)
					{
						m_txtProgParameters.Focus();
						return;
					}
				}
			}

			// An empty port is accepted and saved as empty text. A non-empty one must parse and
			// lie in 0..65535; "70000" and "abc" are rejected, while "0" passes.
			int listenerPort = -1;
			m_txtClientPort.Text = m_txtClientPort.Text.Trim();
			if (string.IsNullOrEmpty(m_txtClientPort.Text) == false)
			{
				if (int.TryParse(m_txtClientPort.Text, out listenerPort) == false || listenerPort < 0 || listenerPort > 65535)
				{
					m_tabControl.SelectedTab = m_tabAdvanced;
					MsgBoxHlps.MsgBoxError(rUI["errInvalidPort"].Value);
					m_txtClientPort.Focus();
					return;
				}
			}

			//validate make call options
			if (m_radMakeCallEXE.Checked)
			{
				//check to see if we have a valid file name
				m_txtMCExternalProg.Text = m_txtMCExternalProg.Text.Trim();
				// The same empty-path and file-exists checks as for the notification program,
				// applied to the dialing program.
				if (string.IsNullOrEmpty(m_txtMCExternalProg.Text))
				{
					m_tabControl.SelectedTab = m_tabDialing;
					MsgBoxHlps.MsgBoxError(rUI["errEmptyPath"].Value);
					m_txtMCExternalProg.Focus();
					return; // back to form
				}
				if (File.Exists(m_txtMCExternalProg.Text) == false)
				{
					m_tabControl.SelectedTab = m_tabDialing;
					MsgBoxHlps.MsgBoxError(rUI["errFileNotFound"].Value);
					m_txtMCExternalProg.Focus();
					return;// back to form
				}

				m_txtMCProgParameters.Text = m_txtMCProgParameters.Text.Trim();
				// As above, empty dialing parameters need the user's confirmation.
				if (String.IsNullOrEmpty(m_txtMCProgParameters.Text))
				{
					m_tabControl.SelectedTab = m_tabDialing;
					if (MsgBoxHlps.MsgBoxQuestionWarning(rUI["questionEmptyExternalProgParams"].Value) == false)
					{
						m_txtMCProgParameters.Focus();
						return;
					}
				}
			}

			// The URL is only checked for being non-empty, not for its format.
			if (m_radMakeCallURL.Checked)
			{
				m_txtMakeCallURL.Text = m_txtMakeCallURL.Text.Trim();
				if (String.IsNullOrEmpty(m_txtMakeCallURL.Text))
				{
					m_tabControl.SelectedTab = m_tabDialing;
					MsgBoxHlps.MsgBoxError(rUI["errEmptyURL"].Value);
					m_txtMakeCallURL.Focus();
					return;
				}
			}

			//make sure we have a hotkey
			if (m_hkGlobalHotKey.Hotkey == Keys.None)
			{
				// Keys.None means no key is set; the modifiers alone do not count.
				m_tabControl.SelectedTab = m_tabDialing;
				MsgBoxHlps.MsgBoxError(rUI["errInvalidHotKey"].Value);
				m_hkGlobalHotKey.Focus();
				return;
			}

			//make sure we can register hotkey:
			using (Hotkey hotKey = new Hotkey())
			{
				// Records which modifier caused the refusal. Alt is tested before Shift, so a
				// combination with both reports "ALT", and the name replaces {key} in the message.
				string strForbiden = string.Empty;
				try
				{
					// The throwaway instance gets the full key code; setting Enabled tries to
					// register it, and a HotkeyAlreadyInUseException sends the user back to the
					// Dialing tab. The instance is disposed at the end of the using block.
					hotKey.FullKeyCode = m_hkGlobalHotKey.FullHotkey;

					if (hotKey.Alt)
						strForbiden = "ALT";
					else if (hotKey.Shift)
						strForbiden = "SHIFT";

					if (strForbiden != string.Empty)
						throw new HotkeyNotAllowedException();

					hotKey.Enabled = true;
				}
				catch (HotkeyAlreadyInUseException)
				{
					m_tabControl.SelectedTab = m_tabDialing;
					MsgBoxHlps.MsgBoxError(rUI["errHotKeyInUse"].Value);
					m_hkGlobalHotKey.Focus();
					return;
				}
				catch (HotkeyNotAllowedException)
				{
					MsgBoxHlps.MsgBoxError(rUI["errHotKeyNotAllowed"].Value.Replace("{key}", strForbiden));
					m_hkGlobalHotKey.Focus();
					return;
				}
			}
			//and save:
			IniFolder.Config["Dialing"]["GlobalHotKey"].Int32 = (int)m_hkGlobalHotKey.FullHotkey;

			//validate auto refresh inteval
			int nRefreshInterval = 0;
			// A non-numeric interval shows no error: force refresh is unchecked and 0 is saved.
			// For example "" gives disabled with 0; negative numbers parse and are kept.
			if (Int32.TryParse(m_txtAutoRefresh.Text, out nRefreshInterval) == false)
			{
				m_chkForceRefresh.Checked = false;
				nRefreshInterval = 0;
			}

			//validate CallPark Default orbit
			int temp;
			// The orbit is checked even when the box is disabled by the include-parking option.
			// "x" gives errInvOrbNo; "10" or "-1" gives errOrbOutRange; 0..9 passes.
			if (!int.TryParse(m_DefParkTextBox.Text.Trim(), out temp))
			{
				m_tabControl.SelectedTab = m_tabAdvanced;
				MsgBoxHlps.MsgBoxError(rUI["errInvOrbNo"].Value);
				m_DefParkTextBox.Focus();
				return;
			}
			if (temp < 0 || temp > 9)
			{
				m_tabControl.SelectedTab = m_tabAdvanced;
				MsgBoxHlps.MsgBoxError(rUI["errOrbOutRange"].Value);
				m_DefParkTextBox.Focus();
				return;
			}

			//and save settings:
			IniFolder.Config["Advanced"]["ForceRefreshEnabled"].Int32 = m_chkForceRefresh.Checked ? 1 : 0;
			IniFolder.Config["Advanced"]["ForceRefreshInterval"].Int32 = nRefreshInterval;
			
			IniFolder.Config["Notifications"]["NotifyOnMyCall"    ].Int32 = m_chkNotifyOnMyCall.Checked    ? 1 : 0;
			IniFolder.Config["Notifications"]["NotifyExternalProgOnMyCall"].Int32 = m_chkNotifyExternalProg.Checked ? 1 : 0;
			IniFolder.Config["Notifications"]["ExternalProgPath"  ].Value = m_txtExternalProg.Text;
			IniFolder.Config["Notifications"]["ExternalProgParams"].Value = m_txtProgParameters.Text;



			//Start the CRM Config wizard
			if (CRMRunCount == -1)
			{
				// The marker is read from config.ini. A missing key
				// returns an empty string, which fails to parse and leaves CRMRunCount at 0, so
				// the wizard stays eligible.
				int.TryParse(IniFolder.Config["CRM"]["CRMWIZARDFIRSTRUN"].Value, out CRMRunCount);
			}

			// The wizard starts only when the checkbox is enabled, CRM was not enabled in config,
			// the user has checked it now and the marker is not 1. So it runs on a switch from off
			// to on, and at most once while the marker is set.
			if (m_chkCRMintegration.Enabled && IniFolder.Config["CRM"]["Enabled"].Int32 != 1 && m_chkCRMintegration.Checked && CRMRunCount != 1)
			{
				try
				{
					// The wizard path is relative to the folder of the running executable.
					System.Diagnostics.Process.Start(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),"CRM\\Wizard.exe"));
					// Set only after Process.Start returns, so a launch that throws leaves the
					// marker unset and a later OK tries again.
					CRMRunCount = 1;
					IniFolder.Config["CRM"]["CRMWIZARDFIRSTRUN"].Value = "1";
				}
				catch (Exception e)
				{
					Log.E(string.Format("An error occurred: while trying to start the following process {0}", Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "CRM\\Wizard.exe")));
					Log.E("Exception: " + e.Message);
					Log.E("Ex stack trace:", e.StackTrace);
				}
			}

			IniFolder.Config["CRM"]["Enabled"].Int32 = m_chkCRMintegration.Checked ? 1 : 0;
			IniFolder.Config["Advanced"]["IncParking"].Int32 = m_chkIncParking.Checked ? 1 : 0;
			// int.Parse is given the same trimmed text that passed the TryParse and range checks
			// above.
			IniFolder.Config["Advanced"]["DefOrbit"].Int32 = int.Parse(m_DefParkTextBox.Text.Trim());

			//Start the BRIVOLIA Phone, it is enabled and the Softphone or the BRIVOLIA Phone was the active UI, and if this is a TS
			if (m_radMakeCallVoIPPhone.Enabled == true && IniFolder.Config["Dialing"]["Mode"].Value != "VoIPPhone" && m_radMakeCallVoIPPhone.Checked == true && ISTS() && PhoneFirstRun())
			{
				// Runs only when the VoIP option is enabled, the saved mode is not already
				// VoIPPhone, the VoIP radio is checked and ISTS is true. PhoneFirstRun comes last
				// in the && chain, so it is only called, and only writes its marker, when all the
				// other conditions hold.
				try
				{
					// start the Phone
					System.Diagnostics.Process.Start(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BRIVOLIAPhone.exe"));
				}
				catch (Exception e)
				{
					Log.E(string.Format("An error occurred: while trying to start the following process {0}", Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BRIVOLIAPhone.exe")));
					Log.E("Exception: " + e.Message);
					Log.E("Ex stack trace:", e.StackTrace);
				}
			}
				
			// The intercom flag is saved whatever the dialing mode, even though its checkbox is
			// enabled only in PBX mode.
			if (m_chkUseIntercom.Checked)
				IniFolder.Config["Dialing"]["UseIntercom"].Int32 = 1;
			else
				IniFolder.Config["Dialing"]["UseIntercom"].Int32 = 0;

			// The first checked radio wins, and PBX is the fallback, matching the default branch
			// of the switch in Load.
			if(m_radMakeCallURL.Checked) 
				IniFolder.Config["Dialing"]["Mode"].Value = "URL";
			else if (m_radMakeCallEXE.Checked)
				IniFolder.Config["Dialing"]["Mode"].Value = "EXE";
			else if (m_radMakeCallVoIPPhone.Checked)
				IniFolder.Config["Dialing"]["Mode"].Value = "VoIPPhone";
			else
				IniFolder.Config["Dialing"]["Mode"].Value = "PBX";

			// These texts are saved even when their mode is not selected, so they survive a change
			// of mode.
			IniFolder.Config["Dialing"]["MakeCallURL"      ].Value = m_txtMakeCallURL.Text;
			IniFolder.Config["Dialing"]["ExternalProgPath"  ].Value = m_txtMCExternalProg.Text;
			IniFolder.Config["Dialing"]["ExternalProgParams"].Value = m_txtMCProgParameters.Text;

			IniFolder.Config["Chat"]["Enable"] .Int32 = m_chkChatEnable.Checked ? 1 : 0;
			IniFolder.Config["Chat"]["PlaySounds"].Int32 = m_chkPlaySound.Checked ? 1 : 0;
			IniFolder.Config["Chat"]["BlockExtensions"].Value = m_txtBlockExtensions.Text.Trim();

			IniFolder.Config["View"]["AlwaysOnTop"   ].Int32 =  m_chkAlwaysOnTop.Checked  ? 1 : 0;
			// "ext", "fn", or "" when neither radio is checked; Load then leaves both unchecked.
			IniFolder.Config["View"]["ExtSort"].Value       = m_radExtSortExt.Checked ? "ext":m_radExtSortName.Checked ?"fn":"";
			IniFolder.Config["View"]["HideOnStartup"].Int32 = m_chkHideMainOnStart.Checked ? 1 : 0;

			// The defaults given to Get match those used in Load: 1 for my, external and parked
			// calls, 0 for internal.
			IniFolder.Config["CallFiltering"].Get("catMyCalls_Show", 1).Int32 = m_chkMyCallsShow.Checked     ? 1 : 0;
			IniFolder.Config["CallFiltering"].Get("catMyCalls_Group", 1).Int32 = m_chkMyCallsGroup.Checked    ? 1 : 0;
			IniFolder.Config["CallFiltering"].Get("catExternalCalls_Show", 1).Int32 = m_chkExternalCallsShow.Checked  ? 1 : 0;
			IniFolder.Config["CallFiltering"].Get("catExternalCalls_Group", 1).Int32 = m_chkExternalCallsGroup.Checked ? 1 : 0;
			IniFolder.Config["CallFiltering"].Get("catInternalCalls_Show", 0).Int32 = m_chkInternalCallsShow.Checked   ? 1 : 0;
			IniFolder.Config["CallFiltering"].Get("catInternalCalls_Group", 0).Int32 = m_chkInternalCallsGroup.Checked  ? 1 : 0;
			IniFolder.Config["CallFiltering"].Get("catParkedCalls_Show", 1).Int32 = m_chkParkedCallsShow.Checked ? 1 : 0;
			IniFolder.Config["CallFiltering"].Get("catParkedCalls_Group", 1).Int32 = m_chkParkedCallsGroup.Checked ? 1 : 0;

			// Saves the item's Data, which is the two-letter key from the Languages section.
			if(m_cmbLanguage.SelectedItem!=null)
				IniFolder.Config["Resources"]["Language"].Value = ((ComboDataItem<string>)m_cmbLanguage.SelectedItem).Data;

			//Listener IP
			IniFolder.Config["Listener"]["IP"].Value = m_cmbClientIP.SelectedIndex == 0 ? string.Empty : m_cmbClientIP.SelectedItem.ToString();
			// Index 0 of the IP combo is the auto-detect entry and is saved as empty text; other
			// entries are saved through ToString. The port text has already been trimmed.
			IniFolder.Config["Listener"]["Port"].Value = m_txtClientPort.Text;

			// Written as the strings "1" and "0", while Load reads this key back through Int32.
			IniFolder.Config["Advanced"]["HideMissedCallNotif"].Value = m_chkHideMissedCallNotif.Checked ? "1" : "0";

			// Color edits made in the dialog are written only here, before the selected scheme
			// index is saved; any error while saving the index is ignored.
			mColorMap.SaveAllProfiles();
			try
			{
				IniFolder.Config["Advanced"]["CurrentColorScheme"].Int32 = m_cmbColorProfiles.SelectedIndex;
			}
			catch { }

			// The dialog is hidden rather than closed, both here and on Cancel.
			DialogResult = DialogResult.OK;
			this.Hide();
		}

		/// <summary>
		/// Nothing is written to config here; edits stay only in the controls and in mColorMap.
		/// </summary>
		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			this.Hide();
		}

		/// <summary>
		/// Order matters: the combos are filled before the saved values select items, the enable
		/// handlers run after the checkboxes are set, and mColorMap exists before the profile index
		/// is set.
		/// </summary>
		private void ConfigurationForm_Load(object sender, EventArgs e)
		{
			//load the form size position and state from the ini
			FormStatePersist.LoadState(IniFolder.Data["uistate"], this);

			//set UI strings from resource
			IniSection rUI = IniFolder.UIRes["ConfigurationForm"];
			// rSL is read here but not used in this method.
			IniSection rSL = IniFolder.UIRes["CallFilteringCategories"];

			ResourceHelpers.SetTextFromResource(rUI, this);

			//populate list of languages
			foreach(IniValue lg in IniFolder.Config["Languages"])
			{
				// Language keys whose length is not 2 are deleted from the config and skipped;
				// "en" is kept, "eng" is removed.
				if (lg.Key.Length != 2)
				{
					lg.Delete();
					continue;
				}
				var cmb = new ComboDataItem<string>(lg.Value,lg.Key);
				m_cmbLanguage.Items.Add(cmb);

				// The current language is preselected; if none matches, the first item is selected
				// below.
				if (cmb.Data == IniFolder.Language)
					m_cmbLanguage.SelectedItem = cmb;
			}
			if (m_cmbLanguage.Items.Count > 0 && m_cmbLanguage.SelectedItem == null)
				m_cmbLanguage.SelectedIndex = 0;

			//Populate IP adresses
			IPAddress[] ipAddrs = IPV4Helpers.GetInterfaceAddresses(true);
			//first comes auto detect
			m_cmbClientIP.Items.Add(rUI["txtAutoDetect"].Value);
			// Index 0 is the auto-detect text, followed by one item per interface address; OK
			// relies on this order.
			foreach (IPAddress ip in ipAddrs)
			{
				m_cmbClientIP.Items.Add(ip);
			}
			m_cmbClientIP.SelectedIndex = 0;
			//and load settings
			m_chkNotifyOnMyCall.Checked     = IniFolder.Config["Notifications"]["NotifyOnMyCall"].Int32 == 1;
			m_chkNotifyExternalProg.Checked = IniFolder.Config["Notifications"]["NotifyExternalProgOnMyCall"].Int32 == 1;
			m_txtExternalProg.Text          = IniFolder.Config["Notifications"]["ExternalProgPath"].Value;
			m_txtProgParameters.Text        = IniFolder.Config["Notifications"]["ExternalProgParams"].Value;

			m_chkAlwaysOnTop.Checked = IniFolder.Config["View"]["AlwaysOnTop"].Int32 == 1;
			// A value other than "ext" or "fn" leaves both radios unchecked.
			m_radExtSortExt.Checked = IniFolder.Config["View"]["ExtSort"].Value == "ext";
			m_radExtSortName.Checked = IniFolder.Config["View"]["ExtSort"].Value == "fn";
			
			m_chkHideMainOnStart.Checked = IniFolder.Config["View"].Get("HideOnStartup", 1).Int32 == 1;

			m_chkForceRefresh.Checked  = IniFolder.Config["Advanced"]["ForceRefreshEnabled"].Int32 == 1;
			m_txtAutoRefresh.Text      = IniFolder.Config["Advanced"]["ForceRefreshInterval"].Int32.ToString();

			m_chkCRMintegration.Checked = IniFolder.Config["CRM"]["Enabled"].Int32 == 1;
			m_chkIncParking.Checked = IniFolder.Config["Advanced"]["IncParking"].Int32 == 1;
			m_DefParkTextBox.Text = IniFolder.Config["Advanced"]["DefOrbit"].Int32.ToString();

			m_chkMyCallsShow.Checked      = IniFolder.Config["CallFiltering"].Get("catMyCalls_Show",1).Int32 == 1;
			m_chkMyCallsGroup.Checked     = IniFolder.Config["CallFiltering"].Get("catMyCalls_Group",1).Int32 == 1;
			m_chkExternalCallsShow.Checked  = IniFolder.Config["CallFiltering"].Get("catExternalCalls_Show",1).Int32 == 1;
			m_chkExternalCallsGroup.Checked = IniFolder.Config["CallFiltering"].Get("catExternalCalls_Group",1).Int32 == 1;
			m_chkInternalCallsShow.Checked  = IniFolder.Config["CallFiltering"].Get("catInternalCalls_Show",0).Int32 == 1;
			m_chkInternalCallsGroup.Checked = IniFolder.Config["CallFiltering"].Get("catInternalCalls_Group",0).Int32 == 1;
			m_chkParkedCallsShow.Checked = IniFolder.Config["CallFiltering"].Get("catParkedCalls_Show", 1).Int32 == 1;
			m_chkParkedCallsGroup.Checked = IniFolder.Config["CallFiltering"].Get("catParkedCalls_Group", 1).Int32 == 1;

			
			// The VoIP radio can still end up checked below when the saved mode is VoIPPhone, even
			// while it is disabled.
			m_radMakeCallVoIPPhone.Enabled = VoipPhoneHandler.Root.Available;

			// An empty or unknown mode falls through to the default branch and selects PBX.
			switch(IniFolder.Config["Dialing"]["Mode"].Value)
			{
				case "PBX": 
				default:
					m_radMakeCallPBX.Checked = true;
					break;
				case "URL": 
					m_radMakeCallURL.Checked = true;
					break;
				case "EXE": 
					m_radMakeCallEXE.Checked = true;
					break;
				case "VoIPPhone": 
					m_radMakeCallVoIPPhone.Checked = true;
					break;
			}
			m_chkUseIntercom.Checked = IniFolder.Config["Dialing"].Get("UseIntercom",1).Int32 == 1;
			m_txtMakeCallURL.Text = IniFolder.Config["Dialing"]["MakeCallURL"].Value;
			m_txtMCExternalProg.Text = IniFolder.Config["Dialing"]["ExternalProgPath"].Value;
			m_txtMCProgParameters.Text = IniFolder.Config["Dialing"]["ExternalProgParams"].Value;

			// F11 is the default when no hotkey is stored.
			m_hkGlobalHotKey.FullHotkey = (Keys)IniFolder.Config["Dialing"].Get("GlobalHotKey", (int)Keys.F11).Int32;

			m_chkCRMintegration.Enabled = CRMnotifier.Root.IsCRMavailable();
			m_chkChatEnable.Checked = IniFolder.Config["Chat"]["Enable"].Int32 == 1;
			m_chkPlaySound.Checked = IniFolder.Config["Chat"]["PlaySounds"].Int32 == 1;
			m_txtBlockExtensions.Text = IniFolder.Config["Chat"]["BlockExtensions"].Value;

			m_chkHideMissedCallNotif.Checked = IniFolder.Config["Advanced"]["HideMissedCallNotif"].Int32 == 1;

			//forcefully call form update
			m_chkChatEnable_CheckedChanged(null,null);
			// Setting Checked fires CheckedChanged only when the value changes, so the handlers
			// are called directly to bring the enabled states in line with the loaded values. The
			// parking handler is not called here; setting that box to true fires it, and false
			// keeps the designer's enabled orbit box.
			m_chkNotifyExternalProg_CheckedChanged(null,null);
			m_chkForceRefresh_CheckedChanged(null,null);
			m_chkMyCallsShow_CheckedChanged(null,null);
			m_chkExternalCallsShow_CheckedChanged(null,null);
			m_chkInternalCallsShow_CheckedChanged(null,null);
			m_chkParkedCallsShow_CheckedChanged(null,null);
			m_radMakeCallPBX_CheckedChanged(null,null);
			m_radMakeCallEXE_CheckedChanged(null,null);
			m_radMakeCallURL_CheckedChanged(null,null);

			string cliIP = IniFolder.Config["Listener"]["IP"].Value;

			// A stored IP that no current interface has is added as a string item, so the saved
			// value is kept and shown.
			if (!string.IsNullOrEmpty(cliIP))
			{
				int nIndex = m_cmbClientIP.FindStringExact(cliIP);
				if (nIndex < 0)
				{
					nIndex = m_cmbClientIP.Items.Add(cliIP);
				}
					
				m_cmbClientIP.SelectedIndex = nIndex;
			}

			m_txtClientPort.Text = IniFolder.Config["Listener"]["Port"].Value;

			//load color settings
			mColorMap = new ColorMap();
			mColorMap.LoadAllProfiles();
			// Four profiles, indexes 0 to 3; the index is saved as CurrentColorScheme and passed
			// to mColorMap.
			m_cmbColorProfiles.Items.Add(rUI["txtDefaultColors"].Value);
			m_cmbColorProfiles.Items.Add(rUI["txtCustom1"].Value);
			m_cmbColorProfiles.Items.Add(rUI["txtCustom2"].Value);
			m_cmbColorProfiles.Items.Add(rUI["txtCustom3"].Value);


			// Falls back to profile 0 if reading the key throws.
			int colorScheme = 0;
			try { colorScheme = IniFolder.Config["Advanced"]["CurrentColorScheme"].Int32; }
			catch { }

			// Setting the index fires m_cmbColorProfiles_SelectedIndexChanged, which fills the
			// item combo and paints the color swatch.
			m_cmbColorProfiles.SelectedIndex = colorScheme;
		}

		/// <summary>
		/// Rebuilds the item list for the selected profile. A null profile leaves the list empty
		/// and the Set Color button unchanged.
		/// </summary>
		private void m_cmbColorProfiles_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_cmbColorItems.Items.Clear();
			Dictionary<string, Color> colorMap = mColorMap.GetProfile(m_cmbColorProfiles.SelectedIndex);

			if (colorMap == null)
				return;

			foreach (KeyValuePair<string, Color> item in colorMap)
			{
				m_cmbColorItems.Items.Add(new cmbColorItem(item.Key));
			}
			// Selecting item 0 fires m_cmbColorItems_SelectedIndexChanged, which paints the
			// swatch.
			m_cmbColorItems.SelectedIndex = 0;
			// Only the custom profiles 1 to 3 can be edited; profile 0 is read-only.
			m_btnSetColor.Enabled = !(m_cmbColorProfiles.SelectedIndex == 0);
		}

		private void m_cmbColorItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			ComboBox cmb = (ComboBox)sender;
			int selIndex = cmb.SelectedIndex;

			cmbColorItem cmbItem = (cmbColorItem)m_cmbColorItems.Items[selIndex];

			// Looks up the color by profile index and by the item's key, not by its display text.
			Color col = mColorMap.GetColorEntry(m_cmbColorProfiles.SelectedIndex, cmbItem.txtID);
			ChangeColorOnArea(col);
		}

		private void ChangeColorOnArea(Color col)
		{
			m_colorArea.BackColor = col;
		}

		/// <summary>
		/// A chosen color updates the swatch and the in-memory map; it reaches the config only when
		/// OK saves all profiles.
		/// </summary>
		private void m_btnSetColor_Click(object sender, EventArgs e)
		{
			using (ColorDialog colDial = new ColorDialog())
			{
				if (colDial.ShowDialog() == DialogResult.OK)
				{
					ChangeColorOnArea(colDial.Color);
					mColorMap.SetColorEntry(m_cmbColorProfiles.SelectedIndex, ((cmbColorItem)m_cmbColorItems.SelectedItem).txtID, colDial.Color);
				}
			}
		}

		private void m_chkNotifyExternalProg_CheckedChanged(object sender, EventArgs e)
		{
			m_panelExternalProg.Enabled = m_chkNotifyExternalProg.Checked;
		}
		/// <summary>
		/// The filter offers executables first, then all files. The dialog starts at the current
		/// path, and cancelling leaves the text as it was.
		/// </summary>
		private void m_btnBrowse_Click(object sender, EventArgs e)
		{
			IniSection rUI = IniFolder.UIRes["ConfigurationForm"];
			string filter  = string.Format("{0} (*.exe)|*.exe|{1} (*.*)|*.*", rUI["txtFilterExe"].Value, rUI["txtFilterAll"].Value);
			
			using (OpenFileDialog dlgOpenFile = new OpenFileDialog())
			{
				dlgOpenFile.AutoUpgradeEnabled = true;
				dlgOpenFile.CheckFileExists    = true;
				dlgOpenFile.CheckPathExists    = true;
				dlgOpenFile.FileName           = m_txtExternalProg.Text;
				dlgOpenFile.Filter             = filter;

				if (dlgOpenFile.ShowDialog(this) != DialogResult.OK)
					return;

				m_txtExternalProg.Text = dlgOpenFile.FileName;
			}
		}
		private void m_chkForceRefresh_CheckedChanged(object sender, EventArgs e)
		{
			m_txtAutoRefresh.Enabled = m_chkForceRefresh.Checked;
		}

		private void m_chkMyCallsShow_CheckedChanged(object sender, EventArgs e)
		{
			m_chkMyCallsGroup.Enabled = m_chkMyCallsShow.Checked;	
		}

		private void m_chkExternalCallsShow_CheckedChanged(object sender, EventArgs e)
		{
			m_chkExternalCallsGroup.Enabled = m_chkExternalCallsShow.Checked;
		}

		private void m_chkInternalCallsShow_CheckedChanged(object sender, EventArgs e)
		{
			m_chkInternalCallsGroup.Enabled = m_chkInternalCallsShow.Checked;
		}

		private void m_chkParkedCallsShow_CheckedChanged(object sender, EventArgs e)
		{
			m_chkParkedCallsGroup.Enabled = m_chkParkedCallsShow.Checked;
		}

		/// <summary>
		/// Same as m_btnBrowse_Click, but for the dialing program field.
		/// </summary>
		private void m_btnMCBrowse_Click(object sender, EventArgs e)
		{
			IniSection rUI = IniFolder.UIRes["ConfigurationForm"];
			string filter = string.Format("{0} (*.exe)|*.exe|{1} (*.*)|*.*", rUI["txtFilterExe"].Value, rUI["txtFilterAll"].Value);
			
			using (OpenFileDialog dlgOpenFile = new OpenFileDialog())
			{
				dlgOpenFile.AutoUpgradeEnabled = true;
				dlgOpenFile.CheckFileExists    = true;
				dlgOpenFile.CheckPathExists    = true;
				dlgOpenFile.FileName           = m_txtMCExternalProg.Text;
				dlgOpenFile.Filter             = filter;

				if (dlgOpenFile.ShowDialog(this) != DialogResult.OK)
					return;

				m_txtMCExternalProg.Text = dlgOpenFile.FileName;
			}
		}

		/// <summary>
		/// The intercom option only applies in PBX mode, so it is enabled only when that radio is
		/// checked.
		/// </summary>
		private void m_radMakeCallPBX_CheckedChanged(object sender, EventArgs e)
		{
			m_chkUseIntercom.Enabled = m_radMakeCallPBX.Checked;
		}
		private void m_radMakeCallEXE_CheckedChanged(object sender, EventArgs e)
		{
			m_panelMCExternalProg.Enabled = m_radMakeCallEXE.Checked;	
		}

		private void m_radMakeCallURL_CheckedChanged(object sender, EventArgs e)
		{
			m_txtMakeCallURL.Enabled = m_radMakeCallURL.Checked;
		}
		private void m_chkChatEnable_CheckedChanged(object sender, EventArgs e)
		{
			m_panelChat.Enabled = m_chkChatEnable.Checked;	
		}

		/// <summary>
		/// Inverted: including parking disables the default orbit label and box. For example,
		/// checked gives disabled.
		/// </summary>
		private void m_chkIncParking_CheckedChanged(object sender, EventArgs e)
		{
			bool indexEnable = !m_chkIncParking.Checked;
			m_defParkOrb.Enabled = indexEnable;
			m_DefParkTextBox.Enabled = indexEnable;
		}

		/// <summary>
		/// Combo item holding a color key; the display text is the resource "txt" plus the key, so
		/// key X shows the value of txtX.
		/// </summary>
		public class cmbColorItem
		{
			public string txt = null;
			public string txtID = null;
			public cmbColorItem(string hint)
			{
				txtID = hint;
				txt = IniFolder.UIRes["ConfigurationForm"]["txt" + txtID].Value;
			}
			public override string ToString()
			{
				return txt;
			}
		}

		/// <summary>
		/// Reads through a 255-character buffer, so a longer value is cut to 254 characters. A
		/// missing key or file gives "" because the default passed is "".
		/// </summary>
		public static string GetKeyValue(string Section, string KeyName, string FileName)
		{
			try
			{
				StringBuilder temp = new StringBuilder(255);
				GetKeyValueA(Section, KeyName, "", temp, 255, FileName);
				return temp.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Reads General/TS from the setup ini in the common application data folder on the first
		/// call only. True only when the trimmed value is "1"; a missing file caches 0; an
		/// exception leaves TS at -1 and returns false.
		/// </summary>
		public static Boolean ISTS()
		{
			if (TS == -1)
			{
				try
				{
					string IniPath6432 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "brivolia assistant\\Bin\\BRIVOLIACallAssistantSetup.ini");

					if (File.Exists(IniPath6432))
					{
						string TSStr = GetKeyValue("General", "TS", IniPath6432);

						TS = TSStr.Trim().Equals("1") ? 1 : 0;
					}
					else
					{
						//it was removed, so it is not brivolia server anymore (it allowed to switch for setup versions)
						TS = 0;
					}
				}
				catch (Exception ex)
				{
					Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
				}
			}

			//if 1 then brivolia server, all else: not server
			if (TS == 1) return true;
			return false;
		}

		/// <summary>
		/// Uses the current user name as the ini section. Returns true only the first time
		/// PHONEFIRSTRUN is not "1", and writes "1" at that point. After that, or when the ini is
		/// missing, it returns false.
		/// </summary>
		private static Boolean PhoneFirstRun()
		{
			if (PhoneStartCount != 1)
			{
				try
				{
					string IniPath = CheckForConfFile();

					if (File.Exists(IniPath))
					{
						string FirstRun = GetKeyValue(Environment.UserName, "PHONEFIRSTRUN", IniPath);

						if (!FirstRun.Trim().Equals("1"))
						{
							PhoneStartCount = 1;
							WritePrivateProfileString(Environment.UserName, "PHONEFIRSTRUN", "1", IniPath);

							return true;
						}
					}
				}
				catch (Exception ex)
				{
					Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
				}
			}

			return false;
		}

		/// <returns>BRIVOLIA call assistant setup ini file location</returns>
		private static string CheckForConfFile()
		{
			// The per-user copy is seeded from the common copy when it is missing. If neither
			// exists, the returned path does not exist and PhoneFirstRun returns false.
			string IniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "brivolia assistant\\Data\\BRIVOLIACallAssistantSetup.ini"); //appdata\\roaming

			string IniPath6432 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "brivolia assistant\\Bin\\BRIVOLIACallAssistantSetup.ini");

			if(!File.Exists(IniPath) && File.Exists(IniPath6432))
				File.Copy(IniPath6432, IniPath);

			return IniPath;
		}
	}
}
