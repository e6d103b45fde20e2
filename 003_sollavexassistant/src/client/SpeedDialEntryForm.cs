/*
 * A modal dialog for entering or editing one speed-dial entry: callers set and read Number and
 * EntryName, which map straight to the two text boxes. OK trims both fields, rejects an empty
 * number or one with other characters than digits, #, *, -, +, parentheses and spaces, and only
 * then hides the form with DialogResult.OK. Cancel hides it with DialogResult.Cancel.
 */
namespace sollavex.assistant.client {
    using System;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using sollavex.assistant.controls;
    using sollavex.data;

    public class SpeedDialEntryForm : Form {
        private Button m_btnCancel;
        private Button m_btnOK;
        private IContainer components;
        private Label m_lblName;
        private Label m_lblNumber;
        private TextBox m_txtName;
        private TextBox m_txtNumber;

        public SpeedDialEntryForm() {
            this.components = null;
            this.InitializeComponent();
        }

        /// <summary>
        /// The form is hidden, not disposed, so the caller can still read both properties
        /// afterwards.
        /// </summary>
        private void m_btnCancel_Click(object sender, EventArgs e) {
            base.DialogResult = DialogResult.Cancel;
            base.Hide();
        }

        private void m_btnOK_Click(object sender, EventArgs e) {
            // Trimming writes back into the boxes, so the properties return trimmed text, and a
            // number of only spaces becomes empty and fails the next check.
            this.m_txtName.Text = this.m_txtName.Text.Trim();
            this.m_txtNumber.Text = this.m_txtNumber.Text.Trim();
            if (string.IsNullOrEmpty(this.m_txtNumber.Text)) {
                MsgBoxHlps.MsgBoxError(IniFolder.UIRes["SpeedDialEntryForm"]["errNoNumber"].Value);
                this.m_txtNumber.Focus();
                return;
            }
            // Example: "+1 (555) 123-4567" matches; "555x12" fails on the x.
            Regex numberPattern = new Regex("^[\\d#*\\-+() ]+$");
            if (!string.IsNullOrEmpty(this.Number) && !numberPattern.IsMatch(this.m_txtNumber.Text)) {
                MsgBoxHlps.MsgBoxError(IniFolder.UIRes["SpeedDialEntryForm"]["errInvalidNumber"].Value);
                // DialogResult stays unset, so the dialog stays open and the user can correct the
                // number.
                this.m_txtNumber.Focus();
                return;
            }
            base.DialogResult = DialogResult.OK;
            base.Hide();
        }

        private void SpeedDialEntryForm_Load(object sender, EventArgs e) {
            // The saved window state is restored first, then the captions are set from the form's
            // resource section.
            FormStatePersist.LoadState(IniFolder.Data["uistate"], this);
            ResourceHelpers.SetTextFromResource(IniFolder.UIRes["SpeedDialEntryForm"], this);
        }

        protected override void Dispose(bool disposing) {
            if ((disposing && (this.components != null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.m_txtNumber = new TextBox();
            this.m_txtName = new TextBox();
            this.m_lblName = new Label();
            this.m_lblNumber = new Label();
            base.SuspendLayout();
            this.m_btnOK.Location = new System.Drawing.Point(45, 123);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 4;
            this.m_btnOK.Text = "btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new EventHandler(this.m_btnOK_Click);
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(126, 123);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 5;
            this.m_btnCancel.Text = "btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new EventHandler(this.m_btnCancel_Click);
            this.m_txtNumber.Location = new System.Drawing.Point(12, 38);
            this.m_txtNumber.Name = "m_txtNumber";
            this.m_txtNumber.Size = new System.Drawing.Size(222, 20);
            this.m_txtNumber.TabIndex = 1;
            this.m_txtName.Location = new System.Drawing.Point(12, 82);
            this.m_txtName.Name = "m_txtName";
            this.m_txtName.Size = new System.Drawing.Size(222, 20);
            this.m_txtName.TabIndex = 3;
            this.m_lblName.AutoSize = true;
            this.m_lblName.Location = new System.Drawing.Point(9, 66);
            this.m_lblName.Name = "m_lblName";
            this.m_lblName.Size = new System.Drawing.Size(45, 13);
            this.m_lblName.TabIndex = 2;
            this.m_lblName.Text = "lblName";
            this.m_lblNumber.AutoSize = true;
            this.m_lblNumber.Location = new System.Drawing.Point(9, 22);
            this.m_lblNumber.Name = "m_lblNumber";
            this.m_lblNumber.Size = new System.Drawing.Size(54, 13);
            this.m_lblNumber.TabIndex = 0;
            this.m_lblNumber.Text = "lblNumber";
            this.AcceptButton = this.m_btnOK;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            base.ClientSize = new System.Drawing.Size(246, 157);
            base.Controls.Add(this.m_lblNumber);
            base.Controls.Add(this.m_lblName);
            base.Controls.Add(this.m_txtName);
            base.Controls.Add(this.m_txtNumber);
            base.Controls.Add(this.m_btnOK);
            base.Controls.Add(this.m_btnCancel);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SpeedDialEntryForm";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "SpeedDialEntryForm";
            base.Load += new EventHandler(this.SpeedDialEntryForm_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public string EntryName {
            get {
                return this.m_txtName.Text;
            }
            set {
                this.m_txtName.Text = value;
            }
        }

        /// <summary>
        /// Setting this does no validation; only the OK handler checks the number.
        /// </summary>
        public string Number {
            get {
                return this.m_txtNumber.Text;
            }
            set {
                this.m_txtNumber.Text = value;
            }
        }
    }
}
