/*
 * Shows a single shared, non-modal download progress window with a file-name label and a progress
 * bar. ShowProgressForm creates it on first use and resets the bar, and SetFileName and
 * SetProgress update it. HideProgressForm only hides it, so the same instance is reused, and the
 * setters do nothing before the first show.
 */
namespace sollavex.assistant.client {
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    using sollavex.sip;
    using sollavex.assistant.controls;
    using sollavex.data;

    public class DownloadProgressForm : System.Windows.Forms.Form {
        /// <summary>
        /// Created lazily and only hidden here, never closed, so later calls reuse this one
        /// instance.
        /// </summary>
        private static DownloadProgressForm s_singletonform = null;

        private DownloadProgressForm() {
            InitializeComponent();
        }

        public static void ShowProgressForm() {
            if (s_singletonform == null) {
                s_singletonform = new DownloadProgressForm();
            }
            s_singletonform.CenterToScreen();
            s_singletonform.Show();
            // Resets the bar to 0 of 100 on every show, so a new download does not start from the
            // previous position.
            s_singletonform.m_progBar.Maximum = 100;
            s_singletonform.m_progBar.Value = 0;
        }
        public static void HideProgressForm() {
            if (s_singletonform != null) {
                s_singletonform.Hide();
            }
        }
        public static void SetFileName(String sfilename) {
            if (s_singletonform != null) {
                s_singletonform.m_lblFile.Text = sfilename;
            }
        }
        public static void SetProgress(int pos, int maxval) {
            if (s_singletonform != null) {
                // Maximum is set before Value so that a position above the old maximum is
                // accepted; pos must still lie between the bar's minimum and maxval, or the Value
                // setter throws.
                s_singletonform.m_progBar.Maximum = maxval;
                s_singletonform.m_progBar.Value = pos;
            }
        }

        private void DownloadProgressForm_Load(object sender, System.EventArgs e) {
            // Runs at the first Show, restoring the saved window state before loading text from
            // resources.
            FormStatePersist.LoadState(IniFolder.Data["uistate"], this);
            ResourceHelpers.SetTextFromResource(IniFolder.UIRes["DownloadProgressForm"], this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar m_progBar;
        private System.Windows.Forms.Label m_lblFile;

        private void InitializeComponent() {
            this.m_progBar = new System.Windows.Forms.ProgressBar();
            this.m_lblFile = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_progBar
            // 
            this.m_progBar.Location = new System.Drawing.Point(12, 31);
            this.m_progBar.Name = "m_progBar";
            this.m_progBar.Size = new System.Drawing.Size(340, 14);
            this.m_progBar.TabIndex = 0;
            // 
            // m_lblFile
            // 
            this.m_lblFile.Location = new System.Drawing.Point(12, 7);
            this.m_lblFile.Name = "m_lblFile";
            this.m_lblFile.Size = new System.Drawing.Size(340, 21);
            this.m_lblFile.TabIndex = 1;
            this.m_lblFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DownloadProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 76);
            this.ControlBox = false;
            this.Controls.Add(this.m_lblFile);
            this.Controls.Add(this.m_progBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadProgressForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DownloadProgressForm";
            this.Load += new System.EventHandler(this.DownloadProgressForm_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
