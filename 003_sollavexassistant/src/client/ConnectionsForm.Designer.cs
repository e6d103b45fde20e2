namespace sollavex.assistant.client
{
    partial class ConnectionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_lblRightClick = new System.Windows.Forms.Label();
            this.m_RemoveButton = new System.Windows.Forms.Button();
            this.m_AddButton = new System.Windows.Forms.Button();
            this.m_EditButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(317, 295);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 2;
            this.m_btnCancel.Text = "btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // m_btnOK
            // 
            this.m_btnOK.Location = new System.Drawing.Point(236, 295);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 1;
            this.m_btnOK.Text = "btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_lblRightClick
            // 
            this.m_lblRightClick.Location = new System.Drawing.Point(9, 281);
            this.m_lblRightClick.Name = "m_lblRightClick";
            this.m_lblRightClick.Size = new System.Drawing.Size(208, 37);
            this.m_lblRightClick.TabIndex = 4;
            this.m_lblRightClick.Text = "lblRightClick";
            this.m_lblRightClick.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // m_RemoveButton
            // 
            this.m_RemoveButton.Location = new System.Drawing.Point(93, 246);
            this.m_RemoveButton.Name = "m_RemoveButton";
            this.m_RemoveButton.Size = new System.Drawing.Size(75, 23);
            this.m_RemoveButton.TabIndex = 3;
            this.m_RemoveButton.Text = "RemoveButton";
            this.m_RemoveButton.UseVisualStyleBackColor = true;
            this.m_RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // m_AddButton
            // 
            this.m_AddButton.Location = new System.Drawing.Point(12, 246);
            this.m_AddButton.Name = "m_AddButton";
            this.m_AddButton.Size = new System.Drawing.Size(75, 23);
            this.m_AddButton.TabIndex = 1;
            this.m_AddButton.Text = "AddButton";
            this.m_AddButton.UseVisualStyleBackColor = true;
            this.m_AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // m_EditButton
            // 
            this.m_EditButton.Location = new System.Drawing.Point(174, 246);
            this.m_EditButton.Name = "m_EditButton";
            this.m_EditButton.Size = new System.Drawing.Size(75, 23);
            this.m_EditButton.TabIndex = 5;
            this.m_EditButton.Text = "EditButton";
            this.m_EditButton.UseVisualStyleBackColor = true;
            this.m_EditButton.Click += new System.EventHandler(this.EditButton_Click);
            // 
            // ConnectionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(401, 322);
            this.Controls.Add(this.m_EditButton);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_lblRightClick);
            this.Controls.Add(this.m_RemoveButton);
            this.Controls.Add(this.m_AddButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ConnectionsForm";
            this.Load += new System.EventHandler(this.ConnectionsForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Label m_lblRightClick;
        private System.Windows.Forms.Button m_RemoveButton;
        private System.Windows.Forms.Button m_AddButton;
        private System.Windows.Forms.Button m_EditButton;
        private EditableCheckedListBox m_clbEnableConx;
    }
}
