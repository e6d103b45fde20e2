namespace sollavex.assistant.client
{
	partial class ConfigurationForm
	{
		private System.ComponentModel.IContainer components = null;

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
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_tabAdvanced = new System.Windows.Forms.TabPage();
			this.m_grpCallParking = new System.Windows.Forms.GroupBox();
			this.m_chkIncParking = new System.Windows.Forms.CheckBox();
			this.m_DefParkTextBox = new System.Windows.Forms.TextBox();
			this.m_defParkOrb = new System.Windows.Forms.Label();
			this.m_groupColors = new System.Windows.Forms.GroupBox();
			this.m_colorArea = new System.Windows.Forms.Label();
			this.m_lblCustomizeColors = new System.Windows.Forms.Label();
			this.m_lblColorSchemeInUse = new System.Windows.Forms.Label();
			this.m_btnSetColor = new System.Windows.Forms.Button();
			this.m_cmbColorProfiles = new System.Windows.Forms.ComboBox();
			this.m_cmbColorItems = new System.Windows.Forms.ComboBox();
			this.m_grpOptions = new System.Windows.Forms.GroupBox();
			this.m_cmbClientIP = new System.Windows.Forms.ComboBox();
			this.m_chkHideMissedCallNotif = new System.Windows.Forms.CheckBox();
			this.m_lblClientIP = new System.Windows.Forms.Label();
			this.m_txtClientPort = new System.Windows.Forms.TextBox();
			this.m_lblClientPort = new System.Windows.Forms.Label();
			this.m_txtAutoRefresh = new System.Windows.Forms.TextBox();
			this.m_chkForceRefresh = new System.Windows.Forms.CheckBox();
			this.m_grpLanguage = new System.Windows.Forms.GroupBox();
			this.m_cmbLanguage = new System.Windows.Forms.ComboBox();
			this.m_lblLanguage = new System.Windows.Forms.Label();
			this.m_tabCallFiltering = new System.Windows.Forms.TabPage();
			this.m_grpCalls = new System.Windows.Forms.GroupBox();
			this.m_chkParkedCallsGroup = new System.Windows.Forms.CheckBox();
			this.m_chkMyCallsShow = new System.Windows.Forms.CheckBox();
			this.m_chkParkedCallsShow = new System.Windows.Forms.CheckBox();
			this.m_chkMyCallsGroup = new System.Windows.Forms.CheckBox();
			this.m_chkExternalCallsShow = new System.Windows.Forms.CheckBox();
			this.m_chkExternalCallsGroup = new System.Windows.Forms.CheckBox();
			this.m_chkInternalCallsGroup = new System.Windows.Forms.CheckBox();
			this.m_chkInternalCallsShow = new System.Windows.Forms.CheckBox();
			this.m_tabOptions = new System.Windows.Forms.TabPage();
			this.m_grpView = new System.Windows.Forms.GroupBox();
			this.m_chkHideMainOnStart = new System.Windows.Forms.CheckBox();
			this.m_radExtSortName = new System.Windows.Forms.RadioButton();
			this.m_radExtSortExt = new System.Windows.Forms.RadioButton();
			this.m_chkAlwaysOnTop = new System.Windows.Forms.CheckBox();
			this.m_grpNotifications = new System.Windows.Forms.GroupBox();
			this.m_chkCRMintegration = new System.Windows.Forms.CheckBox();
			this.m_panelExternalProg = new System.Windows.Forms.Panel();
			this.m_txtProgParameters = new System.Windows.Forms.TextBox();
			this.m_lblProgParameters = new System.Windows.Forms.Label();
			this.m_btnBrowse = new System.Windows.Forms.Button();
			this.m_txtExternalProg = new System.Windows.Forms.TextBox();
			this.m_lblExternalProg = new System.Windows.Forms.Label();
			this.m_chkNotifyExternalProg = new System.Windows.Forms.CheckBox();
			this.m_chkNotifyOnMyCall = new System.Windows.Forms.CheckBox();
			this.m_tabControl = new System.Windows.Forms.TabControl();
			this.m_tabDialing = new System.Windows.Forms.TabPage();
			this.m_grpLaunchCall = new System.Windows.Forms.GroupBox();
			this.m_chkUseIntercom = new System.Windows.Forms.CheckBox();
			this.m_radMakeCallPBX = new System.Windows.Forms.RadioButton();
			this.m_radMakeCallURL = new System.Windows.Forms.RadioButton();
			this.m_radMakeCallVoIPPhone = new System.Windows.Forms.RadioButton();
			this.m_radMakeCallEXE = new System.Windows.Forms.RadioButton();
			this.m_txtMakeCallURL = new System.Windows.Forms.TextBox();
			this.m_panelMCExternalProg = new System.Windows.Forms.Panel();
			this.m_txtMCProgParameters = new System.Windows.Forms.TextBox();
			this.m_lblMCProgParameters = new System.Windows.Forms.Label();
			this.m_btnMCBrowse = new System.Windows.Forms.Button();
			this.m_txtMCExternalProg = new System.Windows.Forms.TextBox();
			this.m_lblMCExternalProg = new System.Windows.Forms.Label();
			this.m_hkGlobalHotKey = new sollavex.assistant.controls.HotkeyControl();
			this.m_lblGlobalHotKey = new System.Windows.Forms.Label();
			this.m_tabChat = new System.Windows.Forms.TabPage();
			this.m_panelChat = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.m_lblBlockExtensionsHelp = new System.Windows.Forms.Label();
			this.m_txtBlockExtensions = new System.Windows.Forms.TextBox();
			this.m_lblBlockExtensions = new System.Windows.Forms.Label();
			this.m_chkPlaySound = new System.Windows.Forms.CheckBox();
			this.m_chkChatEnable = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.m_tabAdvanced.SuspendLayout();
			this.m_grpCallParking.SuspendLayout();
			this.m_groupColors.SuspendLayout();
			this.m_grpOptions.SuspendLayout();
			this.m_grpLanguage.SuspendLayout();
			this.m_tabCallFiltering.SuspendLayout();
			this.m_grpCalls.SuspendLayout();
			this.m_tabOptions.SuspendLayout();
			this.m_grpView.SuspendLayout();
			this.m_grpNotifications.SuspendLayout();
			this.m_panelExternalProg.SuspendLayout();
			this.m_tabControl.SuspendLayout();
			this.m_tabDialing.SuspendLayout();
			this.m_grpLaunchCall.SuspendLayout();
			this.m_panelMCExternalProg.SuspendLayout();
			this.m_tabChat.SuspendLayout();
			this.m_panelChat.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(346, 496);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 2;
			this.m_btnCancel.Text = "btnCancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// 
			// m_btnOK
			// 
			this.m_btnOK.Location = new System.Drawing.Point(258, 496);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 1;
			this.m_btnOK.Text = "btnOK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			// 
			// m_tabAdvanced
			// 
			this.m_tabAdvanced.Controls.Add(this.m_grpCallParking);
			this.m_tabAdvanced.Controls.Add(this.m_groupColors);
			this.m_tabAdvanced.Controls.Add(this.m_grpOptions);
			this.m_tabAdvanced.Location = new System.Drawing.Point(4, 22);
			this.m_tabAdvanced.Name = "m_tabAdvanced";
			this.m_tabAdvanced.Padding = new System.Windows.Forms.Padding(3);
			this.m_tabAdvanced.Size = new System.Drawing.Size(405, 452);
			this.m_tabAdvanced.TabIndex = 3;
			this.m_tabAdvanced.Text = "tabAdvanced";
			this.m_tabAdvanced.UseVisualStyleBackColor = true;
			// 
			// m_grpCallParking
			// 
			this.m_grpCallParking.Controls.Add(this.m_chkIncParking);
			this.m_grpCallParking.Controls.Add(this.m_DefParkTextBox);
			this.m_grpCallParking.Controls.Add(this.m_defParkOrb);
			this.m_grpCallParking.Location = new System.Drawing.Point(6, 158);
			this.m_grpCallParking.Name = "m_grpCallParking";
			this.m_grpCallParking.Size = new System.Drawing.Size(390, 82);
			this.m_grpCallParking.TabIndex = 1;
			this.m_grpCallParking.TabStop = false;
			this.m_grpCallParking.Text = "grpCallParking";
			// 
			// m_chkIncParking
			// 
			this.m_chkIncParking.Location = new System.Drawing.Point(16, 28);
			this.m_chkIncParking.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkIncParking.Name = "m_chkIncParking";
			this.m_chkIncParking.Size = new System.Drawing.Size(361, 20);
			this.m_chkIncParking.TabIndex = 0;
			this.m_chkIncParking.Text = "chkIncParking";
			this.m_chkIncParking.UseVisualStyleBackColor = true;
			this.m_chkIncParking.CheckedChanged += new System.EventHandler(this.m_chkIncParking_CheckedChanged);
			// 
			// m_DefParkTextBox
			// 
			this.m_DefParkTextBox.Location = new System.Drawing.Point(307, 51);
			this.m_DefParkTextBox.Name = "m_DefParkTextBox";
			this.m_DefParkTextBox.Size = new System.Drawing.Size(58, 20);
			this.m_DefParkTextBox.TabIndex = 2;
			// 
			// m_defParkOrb
			// 
			this.m_defParkOrb.Location = new System.Drawing.Point(13, 54);
			this.m_defParkOrb.Name = "m_defParkOrb";
			this.m_defParkOrb.Size = new System.Drawing.Size(264, 17);
			this.m_defParkOrb.TabIndex = 1;
			this.m_defParkOrb.Text = "defParkOrb";
			// 
			// m_groupColors
			// 
			this.m_groupColors.Controls.Add(this.m_colorArea);
			this.m_groupColors.Controls.Add(this.m_lblCustomizeColors);
			this.m_groupColors.Controls.Add(this.m_lblColorSchemeInUse);
			this.m_groupColors.Controls.Add(this.m_btnSetColor);
			this.m_groupColors.Controls.Add(this.m_cmbColorProfiles);
			this.m_groupColors.Controls.Add(this.m_cmbColorItems);
			this.m_groupColors.Location = new System.Drawing.Point(6, 246);
			this.m_groupColors.Name = "m_groupColors";
			this.m_groupColors.Size = new System.Drawing.Size(390, 132);
			this.m_groupColors.TabIndex = 2;
			this.m_groupColors.TabStop = false;
			this.m_groupColors.Text = "groupColors";
			// 
			// m_colorArea
			// 
			this.m_colorArea.Location = new System.Drawing.Point(310, 85);
			this.m_colorArea.Name = "m_colorArea";
			this.m_colorArea.Size = new System.Drawing.Size(61, 21);
			this.m_colorArea.TabIndex = 5;
			// 
			// m_lblCustomizeColors
			// 
			this.m_lblCustomizeColors.AutoSize = true;
			this.m_lblCustomizeColors.Location = new System.Drawing.Point(16, 69);
			this.m_lblCustomizeColors.Name = "m_lblCustomizeColors";
			this.m_lblCustomizeColors.Size = new System.Drawing.Size(94, 13);
			this.m_lblCustomizeColors.TabIndex = 2;
			this.m_lblCustomizeColors.Text = "lblCustomizeColors";
			// 
			// m_lblColorSchemeInUse
			// 
			this.m_lblColorSchemeInUse.AutoSize = true;
			this.m_lblColorSchemeInUse.Location = new System.Drawing.Point(16, 20);
			this.m_lblColorSchemeInUse.Name = "m_lblColorSchemeInUse";
			this.m_lblColorSchemeInUse.Size = new System.Drawing.Size(108, 13);
			this.m_lblColorSchemeInUse.TabIndex = 0;
			this.m_lblColorSchemeInUse.Text = "lblColorSchemeInUse";
			// 
			// m_btnSetColor
			// 
			this.m_btnSetColor.Location = new System.Drawing.Point(212, 85);
			this.m_btnSetColor.Name = "m_btnSetColor";
			this.m_btnSetColor.Size = new System.Drawing.Size(84, 21);
			this.m_btnSetColor.TabIndex = 4;
			this.m_btnSetColor.Text = "btnSetColor";
			this.m_btnSetColor.UseVisualStyleBackColor = true;
			this.m_btnSetColor.Click += new System.EventHandler(this.m_btnSetColor_Click);
			// 
			// m_cmbColorProfiles
			// 
			this.m_cmbColorProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cmbColorProfiles.FormattingEnabled = true;
			this.m_cmbColorProfiles.Location = new System.Drawing.Point(16, 36);
			this.m_cmbColorProfiles.Name = "m_cmbColorProfiles";
			this.m_cmbColorProfiles.Size = new System.Drawing.Size(190, 21);
			this.m_cmbColorProfiles.TabIndex = 1;
			this.m_cmbColorProfiles.SelectedIndexChanged += new System.EventHandler(this.m_cmbColorProfiles_SelectedIndexChanged);
			// 
			// m_cmbColorItems
			// 
			this.m_cmbColorItems.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cmbColorItems.FormattingEnabled = true;
			this.m_cmbColorItems.Location = new System.Drawing.Point(16, 85);
			this.m_cmbColorItems.Name = "m_cmbColorItems";
			this.m_cmbColorItems.Size = new System.Drawing.Size(190, 21);
			this.m_cmbColorItems.TabIndex = 3;
			this.m_cmbColorItems.SelectedIndexChanged += new System.EventHandler(this.m_cmbColorItems_SelectedIndexChanged);
			// 
			// m_grpOptions
			// 
			this.m_grpOptions.Controls.Add(this.m_cmbClientIP);
			this.m_grpOptions.Controls.Add(this.m_chkHideMissedCallNotif);
			this.m_grpOptions.Controls.Add(this.m_lblClientIP);
			this.m_grpOptions.Controls.Add(this.m_txtClientPort);
			this.m_grpOptions.Controls.Add(this.m_lblClientPort);
			this.m_grpOptions.Controls.Add(this.m_txtAutoRefresh);
			this.m_grpOptions.Controls.Add(this.m_chkForceRefresh);
			this.m_grpOptions.Location = new System.Drawing.Point(6, 19);
			this.m_grpOptions.Name = "m_grpOptions";
			this.m_grpOptions.Size = new System.Drawing.Size(390, 133);
			this.m_grpOptions.TabIndex = 0;
			this.m_grpOptions.TabStop = false;
			this.m_grpOptions.Text = "grpOptions";
			// 
			// m_cmbClientIP
			// 
			this.m_cmbClientIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cmbClientIP.FormattingEnabled = true;
			this.m_cmbClientIP.Location = new System.Drawing.Point(226, 76);
			this.m_cmbClientIP.Name = "m_cmbClientIP";
			this.m_cmbClientIP.Size = new System.Drawing.Size(148, 21);
			this.m_cmbClientIP.TabIndex = 4;
			// 
			// m_chkHideMissedCallNotif
			// 
			this.m_chkHideMissedCallNotif.Location = new System.Drawing.Point(16, 47);
			this.m_chkHideMissedCallNotif.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkHideMissedCallNotif.Name = "m_chkHideMissedCallNotif";
			this.m_chkHideMissedCallNotif.Size = new System.Drawing.Size(297, 20);
			this.m_chkHideMissedCallNotif.TabIndex = 2;
			this.m_chkHideMissedCallNotif.Text = "chkHideMissedCallNotif";
			this.m_chkHideMissedCallNotif.UseVisualStyleBackColor = true;
			// 
			// m_lblClientIP
			// 
			this.m_lblClientIP.Location = new System.Drawing.Point(13, 76);
			this.m_lblClientIP.Name = "m_lblClientIP";
			this.m_lblClientIP.Size = new System.Drawing.Size(207, 17);
			this.m_lblClientIP.TabIndex = 3;
			this.m_lblClientIP.Text = "lblClientIP";
			// 
			// m_txtClientPort
			// 
			this.m_txtClientPort.Location = new System.Drawing.Point(226, 102);
			this.m_txtClientPort.Name = "m_txtClientPort";
			this.m_txtClientPort.Size = new System.Drawing.Size(148, 20);
			this.m_txtClientPort.TabIndex = 6;
			// 
			// m_lblClientPort
			// 
			this.m_lblClientPort.Location = new System.Drawing.Point(13, 105);
			this.m_lblClientPort.Name = "m_lblClientPort";
			this.m_lblClientPort.Size = new System.Drawing.Size(207, 17);
			this.m_lblClientPort.TabIndex = 5;
			this.m_lblClientPort.Text = "lblClientPort";
			// 
			// m_txtAutoRefresh
			// 
			this.m_txtAutoRefresh.Location = new System.Drawing.Point(316, 24);
			this.m_txtAutoRefresh.Name = "m_txtAutoRefresh";
			this.m_txtAutoRefresh.Size = new System.Drawing.Size(58, 20);
			this.m_txtAutoRefresh.TabIndex = 1;
			// 
			// m_chkForceRefresh
			// 
			this.m_chkForceRefresh.Location = new System.Drawing.Point(16, 25);
			this.m_chkForceRefresh.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkForceRefresh.Name = "m_chkForceRefresh";
			this.m_chkForceRefresh.Size = new System.Drawing.Size(297, 20);
			this.m_chkForceRefresh.TabIndex = 0;
			this.m_chkForceRefresh.Text = "chkForceRefresh";
			this.m_chkForceRefresh.UseVisualStyleBackColor = true;
			this.m_chkForceRefresh.CheckedChanged += new System.EventHandler(this.m_chkForceRefresh_CheckedChanged);
			// 
			// m_grpLanguage
			// 
			this.m_grpLanguage.Controls.Add(this.m_cmbLanguage);
			this.m_grpLanguage.Controls.Add(this.m_lblLanguage);
			this.m_grpLanguage.Location = new System.Drawing.Point(6, 323);
			this.m_grpLanguage.Name = "m_grpLanguage";
			this.m_grpLanguage.Size = new System.Drawing.Size(390, 67);
			this.m_grpLanguage.TabIndex = 2;
			this.m_grpLanguage.TabStop = false;
			this.m_grpLanguage.Text = "grpLanguage";
			// 
			// m_cmbLanguage
			// 
			this.m_cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cmbLanguage.FormattingEnabled = true;
			this.m_cmbLanguage.Location = new System.Drawing.Point(226, 25);
			this.m_cmbLanguage.Name = "m_cmbLanguage";
			this.m_cmbLanguage.Size = new System.Drawing.Size(148, 21);
			this.m_cmbLanguage.TabIndex = 1;
			// 
			// m_lblLanguage
			// 
			this.m_lblLanguage.Location = new System.Drawing.Point(13, 28);
			this.m_lblLanguage.Name = "m_lblLanguage";
			this.m_lblLanguage.Size = new System.Drawing.Size(207, 17);
			this.m_lblLanguage.TabIndex = 0;
			this.m_lblLanguage.Text = "lblLanguage";
			// 
			// m_tabCallFiltering
			// 
			this.m_tabCallFiltering.Controls.Add(this.m_grpCalls);
			this.m_tabCallFiltering.Location = new System.Drawing.Point(4, 22);
			this.m_tabCallFiltering.Name = "m_tabCallFiltering";
			this.m_tabCallFiltering.Padding = new System.Windows.Forms.Padding(3);
			this.m_tabCallFiltering.Size = new System.Drawing.Size(405, 452);
			this.m_tabCallFiltering.TabIndex = 1;
			this.m_tabCallFiltering.Text = "tabCallFiltering";
			this.m_tabCallFiltering.UseVisualStyleBackColor = true;
			// 
			// m_grpCalls
			// 
			this.m_grpCalls.Controls.Add(this.m_chkParkedCallsGroup);
			this.m_grpCalls.Controls.Add(this.m_chkMyCallsShow);
			this.m_grpCalls.Controls.Add(this.m_chkParkedCallsShow);
			this.m_grpCalls.Controls.Add(this.m_chkMyCallsGroup);
			this.m_grpCalls.Controls.Add(this.m_chkExternalCallsShow);
			this.m_grpCalls.Controls.Add(this.m_chkExternalCallsGroup);
			this.m_grpCalls.Controls.Add(this.m_chkInternalCallsGroup);
			this.m_grpCalls.Controls.Add(this.m_chkInternalCallsShow);
			this.m_grpCalls.Location = new System.Drawing.Point(6, 6);
			this.m_grpCalls.Name = "m_grpCalls";
			this.m_grpCalls.Size = new System.Drawing.Size(390, 200);
			this.m_grpCalls.TabIndex = 0;
			this.m_grpCalls.TabStop = false;
			this.m_grpCalls.Text = "grpCalls";
			// 
			// m_chkParkedCallsGroup
			// 
			this.m_chkParkedCallsGroup.Location = new System.Drawing.Point(33, 168);
			this.m_chkParkedCallsGroup.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkParkedCallsGroup.Name = "m_chkParkedCallsGroup";
			this.m_chkParkedCallsGroup.Size = new System.Drawing.Size(341, 20);
			this.m_chkParkedCallsGroup.TabIndex = 9;
			this.m_chkParkedCallsGroup.Text = "chkParkedCallsGroup";
			this.m_chkParkedCallsGroup.UseVisualStyleBackColor = true;
			// 
			// m_chkMyCallsShow
			// 
			this.m_chkMyCallsShow.Location = new System.Drawing.Point(13, 20);
			this.m_chkMyCallsShow.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkMyCallsShow.Name = "m_chkMyCallsShow";
			this.m_chkMyCallsShow.Size = new System.Drawing.Size(361, 20);
			this.m_chkMyCallsShow.TabIndex = 0;
			this.m_chkMyCallsShow.Text = "chkMyCallsShow";
			this.m_chkMyCallsShow.UseVisualStyleBackColor = true;
			this.m_chkMyCallsShow.CheckedChanged += new System.EventHandler(this.m_chkMyCallsShow_CheckedChanged);
			// 
			// m_chkParkedCallsShow
			// 
			this.m_chkParkedCallsShow.Location = new System.Drawing.Point(13, 148);
			this.m_chkParkedCallsShow.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkParkedCallsShow.Name = "m_chkParkedCallsShow";
			this.m_chkParkedCallsShow.Size = new System.Drawing.Size(361, 20);
			this.m_chkParkedCallsShow.TabIndex = 8;
			this.m_chkParkedCallsShow.Text = "chkParkedCallsShow";
			this.m_chkParkedCallsShow.UseVisualStyleBackColor = true;
			this.m_chkParkedCallsShow.CheckedChanged += new System.EventHandler(this.m_chkParkedCallsShow_CheckedChanged);
			// 
			// m_chkMyCallsGroup
			// 
			this.m_chkMyCallsGroup.Location = new System.Drawing.Point(33, 40);
			this.m_chkMyCallsGroup.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkMyCallsGroup.Name = "m_chkMyCallsGroup";
			this.m_chkMyCallsGroup.Size = new System.Drawing.Size(341, 20);
			this.m_chkMyCallsGroup.TabIndex = 1;
			this.m_chkMyCallsGroup.Text = "chkMyCallsGroup";
			this.m_chkMyCallsGroup.UseVisualStyleBackColor = true;
			// 
			// m_chkExternalCallsShow
			// 
			this.m_chkExternalCallsShow.Location = new System.Drawing.Point(13, 64);
			this.m_chkExternalCallsShow.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkExternalCallsShow.Name = "m_chkExternalCallsShow";
			this.m_chkExternalCallsShow.Size = new System.Drawing.Size(361, 20);
			this.m_chkExternalCallsShow.TabIndex = 2;
			this.m_chkExternalCallsShow.Text = "chkExternalCallsShow";
			this.m_chkExternalCallsShow.UseVisualStyleBackColor = true;
			this.m_chkExternalCallsShow.CheckedChanged += new System.EventHandler(this.m_chkExternalCallsShow_CheckedChanged);
			// 
			// m_chkExternalCallsGroup
			// 
			this.m_chkExternalCallsGroup.Location = new System.Drawing.Point(33, 84);
			this.m_chkExternalCallsGroup.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkExternalCallsGroup.Name = "m_chkExternalCallsGroup";
			this.m_chkExternalCallsGroup.Size = new System.Drawing.Size(341, 20);
			this.m_chkExternalCallsGroup.TabIndex = 3;
			this.m_chkExternalCallsGroup.Text = "chkExternalCallsGroup";
			this.m_chkExternalCallsGroup.UseVisualStyleBackColor = true;
			// 
			// m_chkInternalCallsGroup
			// 
			this.m_chkInternalCallsGroup.Location = new System.Drawing.Point(33, 128);
			this.m_chkInternalCallsGroup.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkInternalCallsGroup.Name = "m_chkInternalCallsGroup";
			this.m_chkInternalCallsGroup.Size = new System.Drawing.Size(341, 20);
			this.m_chkInternalCallsGroup.TabIndex = 5;
			this.m_chkInternalCallsGroup.Text = "chkInternalCallsGroup";
			this.m_chkInternalCallsGroup.UseVisualStyleBackColor = true;
			// 
			// m_chkInternalCallsShow
			// 
			this.m_chkInternalCallsShow.Location = new System.Drawing.Point(13, 108);
			this.m_chkInternalCallsShow.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkInternalCallsShow.Name = "m_chkInternalCallsShow";
			this.m_chkInternalCallsShow.Size = new System.Drawing.Size(361, 20);
			this.m_chkInternalCallsShow.TabIndex = 4;
			this.m_chkInternalCallsShow.Text = "chkInternalCallsShow";
			this.m_chkInternalCallsShow.UseVisualStyleBackColor = true;
			this.m_chkInternalCallsShow.CheckedChanged += new System.EventHandler(this.m_chkInternalCallsShow_CheckedChanged);
			// 
			// m_tabOptions
			// 
			this.m_tabOptions.Controls.Add(this.m_grpView);
			this.m_tabOptions.Controls.Add(this.m_grpNotifications);
			this.m_tabOptions.Controls.Add(this.m_grpLanguage);
			this.m_tabOptions.Location = new System.Drawing.Point(4, 22);
			this.m_tabOptions.Name = "m_tabOptions";
			this.m_tabOptions.Padding = new System.Windows.Forms.Padding(3);
			this.m_tabOptions.Size = new System.Drawing.Size(405, 452);
			this.m_tabOptions.TabIndex = 2;
			this.m_tabOptions.Text = "tabOptions";
			this.m_tabOptions.UseVisualStyleBackColor = true;
			// 
			// m_grpView
			// 
			this.m_grpView.Controls.Add(this.m_chkHideMainOnStart);
			this.m_grpView.Controls.Add(this.m_radExtSortName);
			this.m_grpView.Controls.Add(this.m_radExtSortExt);
			this.m_grpView.Controls.Add(this.m_chkAlwaysOnTop);
			this.m_grpView.Location = new System.Drawing.Point(6, 210);
			this.m_grpView.Name = "m_grpView";
			this.m_grpView.Size = new System.Drawing.Size(390, 107);
			this.m_grpView.TabIndex = 1;
			this.m_grpView.TabStop = false;
			this.m_grpView.Text = "grpView";
			// 
			// m_chkHideMainOnStart
			// 
			this.m_chkHideMainOnStart.Location = new System.Drawing.Point(13, 36);
			this.m_chkHideMainOnStart.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkHideMainOnStart.Name = "m_chkHideMainOnStart";
			this.m_chkHideMainOnStart.Size = new System.Drawing.Size(361, 20);
			this.m_chkHideMainOnStart.TabIndex = 1;
			this.m_chkHideMainOnStart.Text = "chkHideMainOnStart";
			this.m_chkHideMainOnStart.UseVisualStyleBackColor = true;
			// 
			// m_radExtSortName
			// 
			this.m_radExtSortName.Location = new System.Drawing.Point(13, 76);
			this.m_radExtSortName.Margin = new System.Windows.Forms.Padding(0);
			this.m_radExtSortName.Name = "m_radExtSortName";
			this.m_radExtSortName.Size = new System.Drawing.Size(361, 20);
			this.m_radExtSortName.TabIndex = 3;
			this.m_radExtSortName.TabStop = true;
			this.m_radExtSortName.Text = "radExtSortName";
			this.m_radExtSortName.UseVisualStyleBackColor = true;
			// 
			// m_radExtSortExt
			// 
			this.m_radExtSortExt.Location = new System.Drawing.Point(13, 56);
			this.m_radExtSortExt.Margin = new System.Windows.Forms.Padding(0);
			this.m_radExtSortExt.Name = "m_radExtSortExt";
			this.m_radExtSortExt.Size = new System.Drawing.Size(361, 20);
			this.m_radExtSortExt.TabIndex = 2;
			this.m_radExtSortExt.TabStop = true;
			this.m_radExtSortExt.Text = "radExtSortExt";
			this.m_radExtSortExt.UseVisualStyleBackColor = true;
			// 
			// m_chkAlwaysOnTop
			// 
			this.m_chkAlwaysOnTop.Location = new System.Drawing.Point(13, 16);
			this.m_chkAlwaysOnTop.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkAlwaysOnTop.Name = "m_chkAlwaysOnTop";
			this.m_chkAlwaysOnTop.Size = new System.Drawing.Size(361, 20);
			this.m_chkAlwaysOnTop.TabIndex = 0;
			this.m_chkAlwaysOnTop.Text = "chkAlwaysOnTop";
			this.m_chkAlwaysOnTop.UseVisualStyleBackColor = true;
			// 
			// m_grpNotifications
			// 
			this.m_grpNotifications.Controls.Add(this.m_chkCRMintegration);
			this.m_grpNotifications.Controls.Add(this.m_panelExternalProg);
			this.m_grpNotifications.Controls.Add(this.m_chkNotifyExternalProg);
			this.m_grpNotifications.Controls.Add(this.m_chkNotifyOnMyCall);
			this.m_grpNotifications.Location = new System.Drawing.Point(6, 6);
			this.m_grpNotifications.Name = "m_grpNotifications";
			this.m_grpNotifications.Size = new System.Drawing.Size(390, 198);
			this.m_grpNotifications.TabIndex = 0;
			this.m_grpNotifications.TabStop = false;
			this.m_grpNotifications.Text = "grpNotifications";
			// 
			// m_chkCRMintegration
			// 
			this.m_chkCRMintegration.Location = new System.Drawing.Point(13, 168);
			this.m_chkCRMintegration.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkCRMintegration.Name = "m_chkCRMintegration";
			this.m_chkCRMintegration.Size = new System.Drawing.Size(361, 20);
			this.m_chkCRMintegration.TabIndex = 2;
			this.m_chkCRMintegration.Text = "chkCRMintegration";
			this.m_chkCRMintegration.UseVisualStyleBackColor = true;
			// 
			// m_panelExternalProg
			// 
			this.m_panelExternalProg.Controls.Add(this.m_txtProgParameters);
			this.m_panelExternalProg.Controls.Add(this.m_lblProgParameters);
			this.m_panelExternalProg.Controls.Add(this.m_btnBrowse);
			this.m_panelExternalProg.Controls.Add(this.m_txtExternalProg);
			this.m_panelExternalProg.Controls.Add(this.m_lblExternalProg);
			this.m_panelExternalProg.Location = new System.Drawing.Point(13, 63);
			this.m_panelExternalProg.Name = "m_panelExternalProg";
			this.m_panelExternalProg.Size = new System.Drawing.Size(361, 102);
			this.m_panelExternalProg.TabIndex = 0;
			// 
			// m_txtProgParameters
			// 
			this.m_txtProgParameters.Location = new System.Drawing.Point(18, 66);
			this.m_txtProgParameters.Name = "m_txtProgParameters";
			this.m_txtProgParameters.Size = new System.Drawing.Size(304, 20);
			this.m_txtProgParameters.TabIndex = 3;
			// 
			// m_lblProgParameters
			// 
			this.m_lblProgParameters.Location = new System.Drawing.Point(4, 47);
			this.m_lblProgParameters.Name = "m_lblProgParameters";
			this.m_lblProgParameters.Size = new System.Drawing.Size(354, 16);
			this.m_lblProgParameters.TabIndex = 2;
			this.m_lblProgParameters.Text = "lblProgParameters";
			// 
			// m_btnBrowse
			// 
			this.m_btnBrowse.Location = new System.Drawing.Point(328, 21);
			this.m_btnBrowse.Name = "m_btnBrowse";
			this.m_btnBrowse.Size = new System.Drawing.Size(30, 23);
			this.m_btnBrowse.TabIndex = 2;
			this.m_btnBrowse.Text = "...";
			this.m_btnBrowse.UseVisualStyleBackColor = true;
			this.m_btnBrowse.Click += new System.EventHandler(this.m_btnBrowse_Click);
			// 
			// m_txtExternalProg
			// 
			this.m_txtExternalProg.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.m_txtExternalProg.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.m_txtExternalProg.Location = new System.Drawing.Point(18, 23);
			this.m_txtExternalProg.Name = "m_txtExternalProg";
			this.m_txtExternalProg.Size = new System.Drawing.Size(304, 20);
			this.m_txtExternalProg.TabIndex = 1;
			// 
			// m_lblExternalProg
			// 
			this.m_lblExternalProg.Location = new System.Drawing.Point(4, 4);
			this.m_lblExternalProg.Name = "m_lblExternalProg";
			this.m_lblExternalProg.Size = new System.Drawing.Size(354, 16);
			this.m_lblExternalProg.TabIndex = 0;
			this.m_lblExternalProg.Text = "lblExternalProg";
			// 
			// m_chkNotifyExternalProg
			// 
			this.m_chkNotifyExternalProg.Location = new System.Drawing.Point(13, 40);
			this.m_chkNotifyExternalProg.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkNotifyExternalProg.Name = "m_chkNotifyExternalProg";
			this.m_chkNotifyExternalProg.Size = new System.Drawing.Size(361, 20);
			this.m_chkNotifyExternalProg.TabIndex = 1;
			this.m_chkNotifyExternalProg.Text = "chkNotifyExternalProg";
			this.m_chkNotifyExternalProg.UseVisualStyleBackColor = true;
			this.m_chkNotifyExternalProg.CheckedChanged += new System.EventHandler(this.m_chkNotifyExternalProg_CheckedChanged);
			// 
			// m_chkNotifyOnMyCall
			// 
			this.m_chkNotifyOnMyCall.Location = new System.Drawing.Point(13, 20);
			this.m_chkNotifyOnMyCall.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkNotifyOnMyCall.Name = "m_chkNotifyOnMyCall";
			this.m_chkNotifyOnMyCall.Size = new System.Drawing.Size(361, 20);
			this.m_chkNotifyOnMyCall.TabIndex = 0;
			this.m_chkNotifyOnMyCall.Text = "chkNotifyOnMyCall";
			this.m_chkNotifyOnMyCall.UseVisualStyleBackColor = true;
			// 
			// m_tabControl
			// 
			this.m_tabControl.Controls.Add(this.m_tabOptions);
			this.m_tabControl.Controls.Add(this.m_tabCallFiltering);
			this.m_tabControl.Controls.Add(this.m_tabDialing);
			this.m_tabControl.Controls.Add(this.m_tabChat);
			this.m_tabControl.Controls.Add(this.m_tabAdvanced);
			this.m_tabControl.Location = new System.Drawing.Point(12, 12);
			this.m_tabControl.Name = "m_tabControl";
			this.m_tabControl.SelectedIndex = 0;
			this.m_tabControl.Size = new System.Drawing.Size(413, 478);
			this.m_tabControl.TabIndex = 0;
			// 
			// m_tabDialing
			// 
			this.m_tabDialing.Controls.Add(this.m_grpLaunchCall);
			this.m_tabDialing.Controls.Add(this.m_hkGlobalHotKey);
			this.m_tabDialing.Controls.Add(this.m_lblGlobalHotKey);
			this.m_tabDialing.Location = new System.Drawing.Point(4, 22);
			this.m_tabDialing.Name = "m_tabDialing";
			this.m_tabDialing.Size = new System.Drawing.Size(405, 452);
			this.m_tabDialing.TabIndex = 4;
			this.m_tabDialing.Text = "tabDialing";
			this.m_tabDialing.UseVisualStyleBackColor = true;
			// 
			// m_grpLaunchCall
			// 
			this.m_grpLaunchCall.Controls.Add(this.m_chkUseIntercom);
			this.m_grpLaunchCall.Controls.Add(this.m_radMakeCallPBX);
			this.m_grpLaunchCall.Controls.Add(this.m_radMakeCallURL);
			this.m_grpLaunchCall.Controls.Add(this.m_radMakeCallVoIPPhone);
			this.m_grpLaunchCall.Controls.Add(this.m_radMakeCallEXE);
			this.m_grpLaunchCall.Controls.Add(this.m_txtMakeCallURL);
			this.m_grpLaunchCall.Controls.Add(this.m_panelMCExternalProg);
			this.m_grpLaunchCall.Location = new System.Drawing.Point(21, 72);
			this.m_grpLaunchCall.Name = "m_grpLaunchCall";
			this.m_grpLaunchCall.Size = new System.Drawing.Size(361, 283);
			this.m_grpLaunchCall.TabIndex = 2;
			this.m_grpLaunchCall.TabStop = false;
			this.m_grpLaunchCall.Text = "grpLaunchCall";
			// 
			// m_chkUseIntercom
			// 
			this.m_chkUseIntercom.AutoSize = true;
			this.m_chkUseIntercom.Checked = true;
			this.m_chkUseIntercom.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_chkUseIntercom.Location = new System.Drawing.Point(29, 48);
			this.m_chkUseIntercom.Name = "m_chkUseIntercom";
			this.m_chkUseIntercom.Size = new System.Drawing.Size(104, 17);
			this.m_chkUseIntercom.TabIndex = 5;
			this.m_chkUseIntercom.Text = "chkUseIntercom";
			this.m_chkUseIntercom.UseVisualStyleBackColor = true;
			// 
			// m_radMakeCallPBX
			// 
			this.m_radMakeCallPBX.Checked = true;
			this.m_radMakeCallPBX.Location = new System.Drawing.Point(11, 25);
			this.m_radMakeCallPBX.Margin = new System.Windows.Forms.Padding(0);
			this.m_radMakeCallPBX.Name = "m_radMakeCallPBX";
			this.m_radMakeCallPBX.Size = new System.Drawing.Size(322, 20);
			this.m_radMakeCallPBX.TabIndex = 0;
			this.m_radMakeCallPBX.TabStop = true;
			this.m_radMakeCallPBX.Text = "radMakeCallPBX";
			this.m_radMakeCallPBX.UseVisualStyleBackColor = true;
			this.m_radMakeCallPBX.CheckedChanged += new System.EventHandler(this.m_radMakeCallPBX_CheckedChanged);
			// 
			// m_radMakeCallURL
			// 
			this.m_radMakeCallURL.Location = new System.Drawing.Point(11, 88);
			this.m_radMakeCallURL.Margin = new System.Windows.Forms.Padding(0);
			this.m_radMakeCallURL.Name = "m_radMakeCallURL";
			this.m_radMakeCallURL.Size = new System.Drawing.Size(322, 20);
			this.m_radMakeCallURL.TabIndex = 2;
			this.m_radMakeCallURL.Text = "radMakeCallURL";
			this.m_radMakeCallURL.UseVisualStyleBackColor = true;
			this.m_radMakeCallURL.CheckedChanged += new System.EventHandler(this.m_radMakeCallURL_CheckedChanged);
			// 
			// m_radMakeCallVoIPPhone
			// 
			this.m_radMakeCallVoIPPhone.Location = new System.Drawing.Point(11, 68);
			this.m_radMakeCallVoIPPhone.Margin = new System.Windows.Forms.Padding(0);
			this.m_radMakeCallVoIPPhone.Name = "m_radMakeCallVoIPPhone";
			this.m_radMakeCallVoIPPhone.Size = new System.Drawing.Size(322, 20);
			this.m_radMakeCallVoIPPhone.TabIndex = 1;
			this.m_radMakeCallVoIPPhone.Text = "radMakeCallVoIPPhone";
			this.m_radMakeCallVoIPPhone.UseVisualStyleBackColor = true;
			// 
			// m_radMakeCallEXE
			// 
			this.m_radMakeCallEXE.Location = new System.Drawing.Point(11, 135);
			this.m_radMakeCallEXE.Margin = new System.Windows.Forms.Padding(0);
			this.m_radMakeCallEXE.Name = "m_radMakeCallEXE";
			this.m_radMakeCallEXE.Size = new System.Drawing.Size(327, 20);
			this.m_radMakeCallEXE.TabIndex = 4;
			this.m_radMakeCallEXE.Text = "radMakeCallEXE";
			this.m_radMakeCallEXE.UseVisualStyleBackColor = true;
			this.m_radMakeCallEXE.CheckedChanged += new System.EventHandler(this.m_radMakeCallEXE_CheckedChanged);
			// 
			// m_txtMakeCallURL
			// 
			this.m_txtMakeCallURL.Location = new System.Drawing.Point(29, 111);
			this.m_txtMakeCallURL.Name = "m_txtMakeCallURL";
			this.m_txtMakeCallURL.Size = new System.Drawing.Size(304, 20);
			this.m_txtMakeCallURL.TabIndex = 3;
			// 
			// m_panelMCExternalProg
			// 
			this.m_panelMCExternalProg.Controls.Add(this.m_txtMCProgParameters);
			this.m_panelMCExternalProg.Controls.Add(this.m_lblMCProgParameters);
			this.m_panelMCExternalProg.Controls.Add(this.m_btnMCBrowse);
			this.m_panelMCExternalProg.Controls.Add(this.m_txtMCExternalProg);
			this.m_panelMCExternalProg.Controls.Add(this.m_lblMCExternalProg);
			this.m_panelMCExternalProg.Location = new System.Drawing.Point(6, 168);
			this.m_panelMCExternalProg.Name = "m_panelMCExternalProg";
			this.m_panelMCExternalProg.Size = new System.Drawing.Size(345, 102);
			this.m_panelMCExternalProg.TabIndex = 4;
			// 
			// m_txtMCProgParameters
			// 
			this.m_txtMCProgParameters.Location = new System.Drawing.Point(18, 66);
			this.m_txtMCProgParameters.Name = "m_txtMCProgParameters";
			this.m_txtMCProgParameters.Size = new System.Drawing.Size(278, 20);
			this.m_txtMCProgParameters.TabIndex = 0;
			// 
			// m_lblMCProgParameters
			// 
			this.m_lblMCProgParameters.Location = new System.Drawing.Point(4, 47);
			this.m_lblMCProgParameters.Name = "m_lblMCProgParameters";
			this.m_lblMCProgParameters.Size = new System.Drawing.Size(338, 16);
			this.m_lblMCProgParameters.TabIndex = 4;
			this.m_lblMCProgParameters.Text = "lblMCProgParameters";
			// 
			// m_btnMCBrowse
			// 
			this.m_btnMCBrowse.Location = new System.Drawing.Point(303, 21);
			this.m_btnMCBrowse.Name = "m_btnMCBrowse";
			this.m_btnMCBrowse.Size = new System.Drawing.Size(30, 23);
			this.m_btnMCBrowse.TabIndex = 3;
			this.m_btnMCBrowse.Text = "...";
			this.m_btnMCBrowse.UseVisualStyleBackColor = true;
			this.m_btnMCBrowse.Click += new System.EventHandler(this.m_btnMCBrowse_Click);
			// 
			// m_txtMCExternalProg
			// 
			this.m_txtMCExternalProg.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.m_txtMCExternalProg.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.m_txtMCExternalProg.Location = new System.Drawing.Point(18, 23);
			this.m_txtMCExternalProg.Name = "m_txtMCExternalProg";
			this.m_txtMCExternalProg.Size = new System.Drawing.Size(278, 20);
			this.m_txtMCExternalProg.TabIndex = 2;
			// 
			// m_lblMCExternalProg
			// 
			this.m_lblMCExternalProg.Location = new System.Drawing.Point(4, 4);
			this.m_lblMCExternalProg.Name = "m_lblMCExternalProg";
			this.m_lblMCExternalProg.Size = new System.Drawing.Size(292, 16);
			this.m_lblMCExternalProg.TabIndex = 0;
			this.m_lblMCExternalProg.Text = "lblMCExternalProg";
			// 
			// m_hkGlobalHotKey
			// 
			this.m_hkGlobalHotKey.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.m_hkGlobalHotKey.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.m_hkGlobalHotKey.FullHotkey = System.Windows.Forms.Keys.None;
			this.m_hkGlobalHotKey.Hotkey = System.Windows.Forms.Keys.None;
			this.m_hkGlobalHotKey.HotkeyModifiers = System.Windows.Forms.Keys.None;
			this.m_hkGlobalHotKey.Location = new System.Drawing.Point(32, 35);
			this.m_hkGlobalHotKey.Name = "m_hkGlobalHotKey";
			this.m_hkGlobalHotKey.Size = new System.Drawing.Size(304, 20);
			this.m_hkGlobalHotKey.TabIndex = 1;
			this.m_hkGlobalHotKey.Text = "None";
			// 
			// m_lblGlobalHotKey
			// 
			this.m_lblGlobalHotKey.Location = new System.Drawing.Point(18, 16);
			this.m_lblGlobalHotKey.Name = "m_lblGlobalHotKey";
			this.m_lblGlobalHotKey.Size = new System.Drawing.Size(354, 16);
			this.m_lblGlobalHotKey.TabIndex = 0;
			this.m_lblGlobalHotKey.Text = "lblGlobalHotKey";
			// 
			// m_tabChat
			// 
			this.m_tabChat.Controls.Add(this.m_panelChat);
			this.m_tabChat.Controls.Add(this.m_chkChatEnable);
			this.m_tabChat.Location = new System.Drawing.Point(4, 22);
			this.m_tabChat.Name = "m_tabChat";
			this.m_tabChat.Padding = new System.Windows.Forms.Padding(3);
			this.m_tabChat.Size = new System.Drawing.Size(405, 452);
			this.m_tabChat.TabIndex = 5;
			this.m_tabChat.Text = "tabChat";
			this.m_tabChat.UseVisualStyleBackColor = true;
			// 
			// m_panelChat
			// 
			this.m_panelChat.Controls.Add(this.pictureBox1);
			this.m_panelChat.Controls.Add(this.m_lblBlockExtensionsHelp);
			this.m_panelChat.Controls.Add(this.m_txtBlockExtensions);
			this.m_panelChat.Controls.Add(this.m_lblBlockExtensions);
			this.m_panelChat.Controls.Add(this.m_chkPlaySound);
			this.m_panelChat.Location = new System.Drawing.Point(6, 51);
			this.m_panelChat.Name = "m_panelChat";
			this.m_panelChat.Size = new System.Drawing.Size(390, 278);
			this.m_panelChat.TabIndex = 1;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::sollavex.assistant.client.Properties.Resources.information_v2_24x24;
			this.pictureBox1.Location = new System.Drawing.Point(24, 71);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(24, 24);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 12;
			this.pictureBox1.TabStop = false;
			// 
			// m_lblBlockExtensionsHelp
			// 
			this.m_lblBlockExtensionsHelp.Location = new System.Drawing.Point(54, 71);
			this.m_lblBlockExtensionsHelp.Name = "m_lblBlockExtensionsHelp";
			this.m_lblBlockExtensionsHelp.Size = new System.Drawing.Size(310, 32);
			this.m_lblBlockExtensionsHelp.TabIndex = 3;
			this.m_lblBlockExtensionsHelp.Text = "lblBlockExtensions";
			// 
			// m_txtBlockExtensions
			// 
			this.m_txtBlockExtensions.Location = new System.Drawing.Point(24, 48);
			this.m_txtBlockExtensions.Name = "m_txtBlockExtensions";
			this.m_txtBlockExtensions.Size = new System.Drawing.Size(340, 20);
			this.m_txtBlockExtensions.TabIndex = 2;
			// 
			// m_lblBlockExtensions
			// 
			this.m_lblBlockExtensions.Location = new System.Drawing.Point(10, 29);
			this.m_lblBlockExtensions.Name = "m_lblBlockExtensions";
			this.m_lblBlockExtensions.Size = new System.Drawing.Size(354, 16);
			this.m_lblBlockExtensions.TabIndex = 1;
			this.m_lblBlockExtensions.Text = "lblBlockExtensions";
			// 
			// m_chkPlaySound
			// 
			this.m_chkPlaySound.Location = new System.Drawing.Point(13, 0);
			this.m_chkPlaySound.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkPlaySound.Name = "m_chkPlaySound";
			this.m_chkPlaySound.Size = new System.Drawing.Size(361, 20);
			this.m_chkPlaySound.TabIndex = 0;
			this.m_chkPlaySound.Text = "chkPlaySound";
			this.m_chkPlaySound.UseVisualStyleBackColor = true;
			// 
			// m_chkChatEnable
			// 
			this.m_chkChatEnable.Location = new System.Drawing.Point(19, 26);
			this.m_chkChatEnable.Margin = new System.Windows.Forms.Padding(0);
			this.m_chkChatEnable.Name = "m_chkChatEnable";
			this.m_chkChatEnable.Size = new System.Drawing.Size(361, 20);
			this.m_chkChatEnable.TabIndex = 0;
			this.m_chkChatEnable.Text = "chkChatEnable";
			this.m_chkChatEnable.UseVisualStyleBackColor = true;
			this.m_chkChatEnable.CheckedChanged += new System.EventHandler(this.m_chkChatEnable_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(354, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "lblMCExternalProg";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(18, 66);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(304, 20);
			this.textBox1.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 47);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(354, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "lblMCProgParameters";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(328, 21);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(30, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "...";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// textBox2
			// 
			this.textBox2.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.textBox2.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.textBox2.Location = new System.Drawing.Point(18, 23);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(304, 20);
			this.textBox2.TabIndex = 1;
			// 
			// ConfigurationForm
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(430, 531);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigurationForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ConfigurationForm";
			this.Load += new System.EventHandler(this.ConfigurationForm_Load);
			this.m_tabAdvanced.ResumeLayout(false);
			this.m_grpCallParking.ResumeLayout(false);
			this.m_grpCallParking.PerformLayout();
			this.m_groupColors.ResumeLayout(false);
			this.m_groupColors.PerformLayout();
			this.m_grpOptions.ResumeLayout(false);
			this.m_grpOptions.PerformLayout();
			this.m_grpLanguage.ResumeLayout(false);
			this.m_tabCallFiltering.ResumeLayout(false);
			this.m_grpCalls.ResumeLayout(false);
			this.m_tabOptions.ResumeLayout(false);
			this.m_grpView.ResumeLayout(false);
			this.m_grpNotifications.ResumeLayout(false);
			this.m_panelExternalProg.ResumeLayout(false);
			this.m_panelExternalProg.PerformLayout();
			this.m_tabControl.ResumeLayout(false);
			this.m_tabDialing.ResumeLayout(false);
			this.m_tabDialing.PerformLayout();
			this.m_grpLaunchCall.ResumeLayout(false);
			this.m_grpLaunchCall.PerformLayout();
			this.m_panelMCExternalProg.ResumeLayout(false);
			this.m_panelMCExternalProg.PerformLayout();
			this.m_tabChat.ResumeLayout(false);
			this.m_panelChat.ResumeLayout(false);
			this.m_panelChat.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.TabPage m_tabAdvanced;
		private System.Windows.Forms.TabPage m_tabCallFiltering;
		private System.Windows.Forms.TabPage m_tabOptions;
		private System.Windows.Forms.GroupBox m_grpNotifications;
		private System.Windows.Forms.Panel m_panelExternalProg;
		private System.Windows.Forms.TextBox m_txtProgParameters;
		private System.Windows.Forms.Label m_lblProgParameters;
		private System.Windows.Forms.Button m_btnBrowse;
		private System.Windows.Forms.TextBox m_txtExternalProg;
		private System.Windows.Forms.Label m_lblExternalProg;
		private System.Windows.Forms.CheckBox m_chkNotifyExternalProg;
		private System.Windows.Forms.CheckBox m_chkNotifyOnMyCall;
		private System.Windows.Forms.TabControl m_tabControl;
		private System.Windows.Forms.GroupBox m_grpOptions;
		private System.Windows.Forms.TextBox m_txtAutoRefresh;
		private System.Windows.Forms.CheckBox m_chkForceRefresh;
		private System.Windows.Forms.CheckBox m_chkCRMintegration;
		private System.Windows.Forms.GroupBox m_grpLanguage;
		private System.Windows.Forms.ComboBox m_cmbLanguage;
		private System.Windows.Forms.Label m_lblLanguage;
		private System.Windows.Forms.CheckBox m_chkInternalCallsGroup;
		private System.Windows.Forms.CheckBox m_chkInternalCallsShow;
		private System.Windows.Forms.CheckBox m_chkExternalCallsGroup;
		private System.Windows.Forms.CheckBox m_chkExternalCallsShow;
		private System.Windows.Forms.CheckBox m_chkMyCallsGroup;
		private System.Windows.Forms.CheckBox m_chkMyCallsShow;
		private System.Windows.Forms.GroupBox m_grpCalls;
		private System.Windows.Forms.CheckBox m_chkParkedCallsGroup;
		private System.Windows.Forms.CheckBox m_chkParkedCallsShow;
		private System.Windows.Forms.TabPage m_tabDialing;
		private System.Windows.Forms.TextBox m_txtMakeCallURL;
		private System.Windows.Forms.RadioButton m_radMakeCallVoIPPhone;
		private System.Windows.Forms.RadioButton m_radMakeCallEXE;
		private System.Windows.Forms.RadioButton m_radMakeCallURL;
		private System.Windows.Forms.RadioButton m_radMakeCallPBX;
		private System.Windows.Forms.Panel m_panelMCExternalProg;
		private System.Windows.Forms.TextBox m_txtMCProgParameters;
		private System.Windows.Forms.Label m_lblMCProgParameters;
		private System.Windows.Forms.Button m_btnMCBrowse;
		private System.Windows.Forms.TextBox m_txtMCExternalProg;
		private System.Windows.Forms.Label m_lblMCExternalProg;
		private System.Windows.Forms.TabPage m_tabChat;
		private System.Windows.Forms.CheckBox m_chkPlaySound;
		private System.Windows.Forms.CheckBox m_chkChatEnable;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Panel m_panelChat;
		private System.Windows.Forms.Label m_lblBlockExtensionsHelp;
		private System.Windows.Forms.TextBox m_txtBlockExtensions;
		private System.Windows.Forms.Label m_lblBlockExtensions;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox m_grpView;
		private System.Windows.Forms.CheckBox m_chkHideMainOnStart;
		private System.Windows.Forms.RadioButton m_radExtSortName;
		private System.Windows.Forms.RadioButton m_radExtSortExt;
		private System.Windows.Forms.CheckBox m_chkAlwaysOnTop;
		private sollavex.assistant.controls.HotkeyControl m_hkGlobalHotKey;
		private System.Windows.Forms.Label m_lblGlobalHotKey;
		private System.Windows.Forms.TextBox m_DefParkTextBox;
		private System.Windows.Forms.Label m_defParkOrb;
		private System.Windows.Forms.CheckBox m_chkIncParking;
		private System.Windows.Forms.ComboBox m_cmbClientIP;
		private System.Windows.Forms.Label m_lblClientIP;
		private System.Windows.Forms.TextBox m_txtClientPort;
		private System.Windows.Forms.Label m_lblClientPort;
		private System.Windows.Forms.GroupBox m_groupColors;
		private System.Windows.Forms.ComboBox m_cmbColorItems;
		private System.Windows.Forms.ComboBox m_cmbColorProfiles;
		private System.Windows.Forms.Button m_btnSetColor;
		private System.Windows.Forms.CheckBox m_chkHideMissedCallNotif;
		private System.Windows.Forms.Label m_lblColorSchemeInUse;
		private System.Windows.Forms.Label m_lblCustomizeColors;
		private System.Windows.Forms.Label m_colorArea;
		private System.Windows.Forms.GroupBox m_grpCallParking;
		private System.Windows.Forms.GroupBox m_grpLaunchCall;
		private System.Windows.Forms.CheckBox m_chkUseIntercom;
	}
}
