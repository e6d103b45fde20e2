namespace sollavex.assistant.client
{
    partial class MainForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_toolbar = new sollavex.assistant.controls.AdvancedToolBar();
            this.m_pnlSessions = new System.Windows.Forms.Panel();
            this.m_tmrSessions = new System.Windows.Forms.Timer(this.components);
            this.m_pnlHistory = new sollavex.assistant.controls.OPRoundBorderPanel();
            this.m_lvHistory = new sollavex.assistant.controls.AdvancedListView();
            this.m_pnlSpeedDial = new sollavex.assistant.controls.OPRoundBorderPanel();
            this.m_lvSpeedDial = new sollavex.assistant.controls.AdvancedListView();
            this.m_mnuSpeedDial = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_mnuSpeedDialAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.m_mnuSpeedDialEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.m_pnlHistory.SuspendLayout();
            this.m_pnlSpeedDial.SuspendLayout();
            this.m_mnuSpeedDial.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolbar
            // 
            this.m_toolbar.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_toolbar.ImageSize = new System.Drawing.Size(24, 24);
            this.m_toolbar.Name = "m_toolbar";
            this.m_toolbar.Size = new System.Drawing.Size(320, 64);
            this.m_toolbar.WrapButtons = true;
            this.m_toolbar.TabIndex = 0;
            // 
            // m_pnlSessions
            // 
            this.m_pnlSessions.AutoScroll = true;
            this.m_pnlSessions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_pnlSessions.Name = "m_pnlSessions";
            this.m_pnlSessions.TabIndex = 2;
            // 
            // m_tmrSessions
            // 
            this.m_tmrSessions.Interval = 200;
            this.m_tmrSessions.Tick += new System.EventHandler(this.m_tmrSessions_Tick);
            // 
            // m_pnlHistory
            // 
            this.m_pnlHistory.Controls.Add(this.m_lvHistory);
            this.m_pnlHistory.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_pnlHistory.Size = new System.Drawing.Size(340, 180);
            this.m_pnlHistory.Name = "m_pnlHistory";
            this.m_pnlHistory.Padding = new System.Windows.Forms.Padding(6, 24, 6, 6);
            this.m_pnlHistory.TabIndex = 1;
            this.m_pnlHistory.Text = "pnlHistory";
            // 
            // m_lvHistory
            // 
            this.m_lvHistory.BackColor = System.Drawing.Color.White;
            this.m_lvHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lvHistory.ItemBorder = false;
            this.m_lvHistory.MinItemHeight = 16;
            this.m_lvHistory.Name = "m_lvHistory";
            this.m_lvHistory.TabIndex = 0;
            this.m_lvHistory.AddTextTag("text");
            // 
            // m_pnlSpeedDial
            // 
            this.m_pnlSpeedDial.Controls.Add(this.m_lvSpeedDial);
            this.m_pnlSpeedDial.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_pnlSpeedDial.Size = new System.Drawing.Size(340, 120);
            this.m_pnlSpeedDial.Name = "m_pnlSpeedDial";
            this.m_pnlSpeedDial.Padding = new System.Windows.Forms.Padding(6, 24, 6, 6);
            this.m_pnlSpeedDial.TabIndex = 3;
            this.m_pnlSpeedDial.Text = "pnlSpeedDial";
            // 
            // m_lvSpeedDial
            // 
            this.m_lvSpeedDial.BackColor = System.Drawing.Color.White;
            this.m_lvSpeedDial.ContextMenuStrip = this.m_mnuSpeedDial;
            this.m_lvSpeedDial.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lvSpeedDial.ItemBorder = false;
            this.m_lvSpeedDial.MinItemHeight = 16;
            this.m_lvSpeedDial.Name = "m_lvSpeedDial";
            this.m_lvSpeedDial.TabIndex = 0;
            this.m_lvSpeedDial.AddTextTag("text");
            this.m_lvSpeedDial.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.m_lvSpeedDial_MouseDoubleClick);
            // 
            // m_mnuSpeedDial
            // 
            this.m_mnuSpeedDial.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.m_mnuSpeedDialAdd,
                this.m_mnuSpeedDialEdit});
            this.m_mnuSpeedDial.Name = "m_mnuSpeedDial";
            // 
            // m_mnuSpeedDialAdd
            // 
            this.m_mnuSpeedDialAdd.Name = "m_mnuSpeedDialAdd";
            this.m_mnuSpeedDialAdd.Text = "mnuSpeedDialAdd";
            this.m_mnuSpeedDialAdd.Click += new System.EventHandler(this.m_mnuSpeedDialAdd_Click);
            // 
            // m_mnuSpeedDialEdit
            // 
            this.m_mnuSpeedDialEdit.Name = "m_mnuSpeedDialEdit";
            this.m_mnuSpeedDialEdit.Text = "mnuSpeedDialEdit";
            this.m_mnuSpeedDialEdit.Click += new System.EventHandler(this.m_mnuSpeedDialEdit_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 640);
            this.Controls.Add(this.m_pnlSessions);
            this.Controls.Add(this.m_pnlSpeedDial);
            this.Controls.Add(this.m_pnlHistory);
            this.Controls.Add(this.m_toolbar);
            this.Name = "MainForm";
            this.Padding = new System.Windows.Forms.Padding(4);
            this.Text = "Title";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Load += new System.EventHandler(this.MainForm_LoadCalls);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.m_pnlHistory.ResumeLayout(false);
            this.m_pnlSpeedDial.ResumeLayout(false);
            this.m_mnuSpeedDial.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private sollavex.assistant.controls.AdvancedToolBar m_toolbar;
        private sollavex.assistant.controls.OPRoundBorderPanel m_pnlHistory;
        private System.Windows.Forms.Panel m_pnlSessions;
        private System.Windows.Forms.Timer m_tmrSessions;
        private sollavex.assistant.controls.AdvancedListView m_lvHistory;
        private sollavex.assistant.controls.OPRoundBorderPanel m_pnlSpeedDial;
        private sollavex.assistant.controls.AdvancedListView m_lvSpeedDial;
        private System.Windows.Forms.ContextMenuStrip m_mnuSpeedDial;
        private System.Windows.Forms.ToolStripMenuItem m_mnuSpeedDialAdd;
        private System.Windows.Forms.ToolStripMenuItem m_mnuSpeedDialEdit;
    }
}
