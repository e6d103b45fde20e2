namespace sollavex.assistant.client
{
	partial class ConferenceSettings
	{
		private System.ComponentModel.IContainer components = null;
		public System.Windows.Forms.Button m_btnOK;
		public System.Windows.Forms.Button m_btnCancel;
		public System.Windows.Forms.Label m_lblParticipants;
		public System.Windows.Forms.Label m_lblAvailableExt;
		public System.Windows.Forms.ListBox lbxParticipants;
		public System.Windows.Forms.ListBox lbxAvailable;
		public System.Windows.Forms.Button m_btnAddParticipant;
		public System.Windows.Forms.Button m_btnRemoveParticipant;
		private System.Windows.Forms.TextBox m_txtExternalNums;
		private System.Windows.Forms.Label m_lblExternalNums;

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
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_lblParticipants = new System.Windows.Forms.Label();
			this.m_lblAvailableExt = new System.Windows.Forms.Label();
			this.lbxParticipants = new System.Windows.Forms.ListBox();
			this.lbxAvailable = new System.Windows.Forms.ListBox();
			this.m_btnAddParticipant = new System.Windows.Forms.Button();
			this.m_btnRemoveParticipant = new System.Windows.Forms.Button();
			this.m_txtExternalNums = new System.Windows.Forms.TextBox();
			this.m_lblExternalNums = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(196, 307);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(83, 23);
			this.m_btnOK.TabIndex = 0;
			this.m_btnOK.Text = "btnOK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(294, 307);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(81, 23);
			this.m_btnCancel.TabIndex = 1;
			this.m_btnCancel.Text = "btnCancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			// 
			// m_lblParticipants
			// 
			this.m_lblParticipants.Location = new System.Drawing.Point(202, 8);
			this.m_lblParticipants.Name = "m_lblParticipants";
			this.m_lblParticipants.Size = new System.Drawing.Size(173, 20);
			this.m_lblParticipants.TabIndex = 8;
			this.m_lblParticipants.Text = "lblParticipants";
			// 
			// m_lblAvailableExt
			// 
			this.m_lblAvailableExt.Location = new System.Drawing.Point(12, 8);
			this.m_lblAvailableExt.Name = "m_lblAvailableExt";
			this.m_lblAvailableExt.Size = new System.Drawing.Size(173, 20);
			this.m_lblAvailableExt.TabIndex = 10;
			this.m_lblAvailableExt.Text = "Available Extensions";
			// 
			// lbxParticipants
			// 
			this.lbxParticipants.FormattingEnabled = true;
			this.lbxParticipants.Location = new System.Drawing.Point(205, 31);
			this.lbxParticipants.Name = "lbxParticipants";
			this.lbxParticipants.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lbxParticipants.Size = new System.Drawing.Size(170, 225);
			this.lbxParticipants.TabIndex = 11;
			// 
			// lbxAvailable
			// 
			this.lbxAvailable.FormattingEnabled = true;
			this.lbxAvailable.Location = new System.Drawing.Point(15, 31);
			this.lbxAvailable.Name = "lbxAvailable";
			this.lbxAvailable.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lbxAvailable.Size = new System.Drawing.Size(170, 134);
			this.lbxAvailable.TabIndex = 12;
			// 
			// m_btnAddParticipant
			// 
			this.m_btnAddParticipant.Location = new System.Drawing.Point(23, 269);
			this.m_btnAddParticipant.Name = "m_btnAddParticipant";
			this.m_btnAddParticipant.Size = new System.Drawing.Size(150, 23);
			this.m_btnAddParticipant.TabIndex = 13;
			this.m_btnAddParticipant.Text = "btnAddParticipant";
			this.m_btnAddParticipant.UseVisualStyleBackColor = true;
			this.m_btnAddParticipant.Click += new System.EventHandler(this.btnAddParticipant_Click);
			// 
			// m_btnRemoveParticipant
			// 
			this.m_btnRemoveParticipant.Location = new System.Drawing.Point(214, 269);
			this.m_btnRemoveParticipant.Name = "m_btnRemoveParticipant";
			this.m_btnRemoveParticipant.Size = new System.Drawing.Size(150, 23);
			this.m_btnRemoveParticipant.TabIndex = 14;
			this.m_btnRemoveParticipant.Text = "btnRemoveParticipant";
			this.m_btnRemoveParticipant.UseVisualStyleBackColor = true;
			this.m_btnRemoveParticipant.Click += new System.EventHandler(this.btnRemoveParticipant_Click);
			// 
			// m_txtExternalNums
			// 
			this.m_txtExternalNums.AcceptsReturn = true;
			this.m_txtExternalNums.Location = new System.Drawing.Point(15, 196);
			this.m_txtExternalNums.Multiline = true;
			this.m_txtExternalNums.Name = "m_txtExternalNums";
			this.m_txtExternalNums.Size = new System.Drawing.Size(170, 60);
			this.m_txtExternalNums.TabIndex = 15;
			// 
			// m_lblExternalNums
			// 
			this.m_lblExternalNums.AutoSize = true;
			this.m_lblExternalNums.Location = new System.Drawing.Point(15, 177);
			this.m_lblExternalNums.Name = "m_lblExternalNums";
			this.m_lblExternalNums.Size = new System.Drawing.Size(82, 13);
			this.m_lblExternalNums.TabIndex = 16;
			this.m_lblExternalNums.Text = "lblExternalNums";
			// 
			// ConferenceSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(387, 342);
			this.Controls.Add(this.m_lblExternalNums);
			this.Controls.Add(this.m_txtExternalNums);
			this.Controls.Add(this.m_btnRemoveParticipant);
			this.Controls.Add(this.m_btnAddParticipant);
			this.Controls.Add(this.lbxAvailable);
			this.Controls.Add(this.lbxParticipants);
			this.Controls.Add(this.m_lblAvailableExt);
			this.Controls.Add(this.m_lblParticipants);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ConferenceSettings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Conference Settings";
			this.Load += new System.EventHandler(this.ConferenceSettings_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
