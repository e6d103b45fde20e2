/*
 * Runs a small dialog where the user types a number or a name and gets phone-book suggestions.
 * Each text change restarts a 500 ms timer, and when it fires with non-empty text a lookup is sent
 * under a fresh search id. OnPhoneBookEntryReceived then fills a drop-down list that sits at the
 * same spot as the text box, and it ignores entries tagged with an older search id. Picking an
 * entry copies its label into the text box and keeps the entry in the box's Tag, so NumberField
 * gives the entry's phone number for as long as the text still matches that label. The two flags
 * m_nohandletextchange and m_noselectedindexchanged stop the text box and the list from setting
 * off each other's handlers.
 */
namespace sollavex.assistant.client
{
    using System;
    using System.Windows.Forms;
    using sollavex.data;
    using sollavex.assistant.controls;
    using System.Drawing;
    using System.ComponentModel;
    using sollavex.sip;
    using sollavex.net.common;

    public class MakeCallForm : Form
    {
        private IContainer components = null;
        private Button m_btnOK;
        private Button m_btnCancel;
        /// <summary>
        /// Suggestion list: it is a drop-down list placed over the text box with tab stop off, so
        /// it is reached only through the arrow keys handled in m_txtNumber_KeyDown.
        /// </summary>
        private ComboBox m_cmbNumber;
        private TextBox m_txtNumber;
        /// <summary>
        /// Debounce timer: it is restarted on every edit and stops itself on its first tick.
        /// </summary>
        private Timer m_timerSearch;
        private Label m_lblNumber;

        /// <summary>
        /// Updated on every text change to ParseNumber(NumberField), and replaced by NumberField
        /// when OK succeeds.
        /// </summary>
        string m_snumber = String.Empty;
        /// <summary>
        /// Id of the latest lookup; any entry whose StateID differs is dropped.
        /// </summary>
        string m_searchid = String.Empty;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton maps Enter to m_btnOK_Click and CancelButton maps Escape to Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.m_cmbNumber = new ComboBox();
            this.m_txtNumber = new TextBox();
            this.m_timerSearch = new Timer(this.components);
            this.m_lblNumber = new Label();
            this.SuspendLayout();
            // 
            // m_btnOK
            // 
            this.m_btnOK.Location = new Point(90, 83);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new Size(75, 23);
            this.m_btnOK.TabIndex = 2;
            this.m_btnOK.Text = "btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new Point(171, 83);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new Size(75, 23);
            this.m_btnCancel.TabIndex = 3;
            this.m_btnCancel.Text = "btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new EventHandler(this.m_btnCancel_Click);
            // 
            // m_cmbNumber
            // 
            this.m_cmbNumber.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_cmbNumber.FormattingEnabled = true;
            this.m_cmbNumber.Location = new Point(12, 47);
            this.m_cmbNumber.MaxDropDownItems = 10;
            this.m_cmbNumber.Name = "m_cmbNumber";
            this.m_cmbNumber.Size = new Size(312, 21);
            this.m_cmbNumber.TabIndex = 1;
            this.m_cmbNumber.TabStop = false;
            this.m_cmbNumber.SelectedIndexChanged += new EventHandler(this.m_cmbNumber_SelectedIndexChanged);
            // 
            // m_txtNumber
            // 
            this.m_txtNumber.AcceptsReturn = true;
            this.m_txtNumber.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_txtNumber.Location = new Point(12, 47);
            this.m_txtNumber.Name = "m_txtNumber";
            this.m_txtNumber.Size = new Size(312, 22);
            this.m_txtNumber.TabIndex = 0;
            this.m_txtNumber.TextChanged += new EventHandler(this.m_txtNumber_TextChanged);
            this.m_txtNumber.KeyDown += new KeyEventHandler(this.m_txtNumber_KeyDown);
            // 
            // m_timerSearch
            // 
            this.m_timerSearch.Interval = 500;
            this.m_timerSearch.Tick += new EventHandler(this.m_timerSearch_Tick);
            // 
            // m_lblNumber
            // 
            this.m_lblNumber.Location = new Point(12, 9);
            this.m_lblNumber.Name = "m_lblNumber";
            this.m_lblNumber.Size = new Size(312, 35);
            this.m_lblNumber.TabIndex = 4;
            this.m_lblNumber.Text = "lblNumber";
            this.m_lblNumber.TextAlign = ContentAlignment.BottomLeft;
            // 
            // MakeCallForm
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new Size(336, 120);
            this.Controls.Add(this.m_lblNumber);
            this.Controls.Add(this.m_txtNumber);
            this.Controls.Add(this.m_cmbNumber);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MakeCallForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "MakeCallForm";
            this.Load += new EventHandler(this.MakeCallForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public MakeCallForm()
        {
            InitializeComponent();
        }

        public string Number
        {
            get { return m_snumber; }
            set { m_snumber = value; }
        }

        /// <summary>
        /// When the list is open, OK or Enter first takes the selected entry into the text box,
        /// with change handling off so no new search starts. With nothing selected it only closes
        /// the list and the dialog stays open.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {          
            if (m_cmbNumber.DroppedDown)
            {
                if (m_cmbNumber.SelectedIndex >= 0)
                {
                    m_nohandletextchange = true;
                    ComboDataItem<OPPhoneBookEntry> item = (m_cmbNumber.SelectedItem) as ComboDataItem<OPPhoneBookEntry>;
                    m_txtNumber.Text = item.Name;
                    m_txtNumber.Tag = item;
                    m_nohandletextchange = false;
                    m_cmbNumber.DroppedDown = false;
                }
                else
                {
                    m_cmbNumber.DroppedDown = false;
                    return;
                }
            }
            
            // Assigning the trimmed text raises TextChanged when it differs, and that recomputes
            // Number.
            m_txtNumber.Text = m_txtNumber.Text.Trim();
            if (String.IsNullOrEmpty(m_txtNumber.Text))
            {
                IniSection resDict = IniFolder.UIRes["MakeCallForm"];
                MsgBoxHlps.MsgBoxError(resDict["errNoNumber"].Value);
                m_txtNumber.Focus();
                return;
            }

            if (String.IsNullOrEmpty(Number))
            {
                IniSection resDict = IniFolder.UIRes["MakeCallForm"];
                MsgBoxHlps.MsgBoxError(resDict["errInvalidNumber"].Value);
                m_txtNumber.Focus();
                return;
            }

            // here, the Number variable is %NUMBERFIELD% parsed
            m_snumber = NumberField;

            // Hide keeps the form undisposed, so Number stays readable after the dialog ends.
            DialogResult = DialogResult.OK;
            Hide();
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        /// <summary>
        /// Saved window state and localized texts are applied before the text box is prefilled.
        /// Setting the text raises TextChanged, which starts the timer, so a prefilled number is
        /// searched as well.
        /// </summary>
        private void MakeCallForm_Load(object sender, EventArgs e)
        {
            IniSection res = IniFolder.UIRes["MakeCallForm"];

            FormStatePersist.LoadState(IniFolder.Data["uistate"], this);
            ResourceHelpers.SetTextFromResource(res, this);

            m_txtNumber.Text = Number;
            m_txtNumber.SelectAll();
        }

        /// <summary>
        /// Returns its input unchanged; it is the step applied to the text on every edit.
        /// </summary>
        public static String ParseNumber(String snumber)
        {
            return snumber;
        }

        /// <summary>
        /// Called once per found entry. The first entry of a new search clears the old items, and
        /// the typed text is saved and put back around that clear.
        /// </summary>
        public void OnPhoneBookEntryReceived(OPPhoneBookEntry oppbe)
        {
            if (oppbe.StateID != m_searchid)
                return;

            if (m_newsearch)
            {
                string str = m_txtNumber.Text;
                m_cmbNumber.Items.Clear();
                m_newsearch = false;
                m_txtNumber.Text = str;
            }

            // The first entry to arrive opens the list and selects item 0 with the selection
            // handler muted, so the text being typed is not overwritten.
            bool bPop = false;
            if (!m_cmbNumber.DroppedDown)
            {
                m_cmbNumber.DroppedDown = true;
                Cursor.Current = Cursors.Default;
                bPop = true;
            }

            // With FirstName "Ann", LastName "Lee" and PhoneNumber "123" the label is "Ann Lee -
            // 123". With both names empty it is just "123".
            string sstring = String.Format("{0} {1}", oppbe.FirstName, oppbe.LastName).Trim();
            if (String.IsNullOrEmpty(sstring))
                sstring = oppbe.PhoneNumber.Trim();
            else
                sstring += " - " + oppbe.PhoneNumber.Trim();

            m_cmbNumber.Items.Add(new ComboDataItem<OPPhoneBookEntry>(sstring, oppbe));
            if (bPop)
            {
                m_noselectedindexchanged = true;
                m_cmbNumber.SelectedIndex = 0;
                m_noselectedindexchanged = false;
            }
        }

        /// <summary>
        /// Example: after picking "Ann Lee - 123" this returns "123". Once the user edits the text
        /// so it no longer matches the label, it returns the trimmed text.
        /// </summary>
        private string NumberField
        {
            get
            {
                string str = null;
                if ((m_txtNumber.Tag != null)
                    && (m_txtNumber.Tag is ComboDataItem<OPPhoneBookEntry>)
                    && ((m_txtNumber.Tag as ComboDataItem<OPPhoneBookEntry>).Name.Trim() == m_txtNumber.Text.Trim()))
                {
                    str = (m_txtNumber.Tag as ComboDataItem<OPPhoneBookEntry>).Data.PhoneNumber;
                }
                if (str == null)
                {
                    str = m_txtNumber.Text.Trim();
                }
                return str;

            }
        }

        /// <summary>
        /// A new id makes results from earlier lookups be ignored, and m_newsearch makes the first
        /// new entry clear the list.
        /// </summary>
        private void InvokeSearch()
        {
            m_searchid = NetHelpers.NewUniqueID();
            m_newsearch = true;
            m_cmbNumber.DroppedDown = false;
            MainForm.Root.SendPhoneBookLookup(NumberField, m_searchid, 10, this);
        }

        bool m_newsearch = false;

        private bool m_nohandletextchange = false;
        private bool m_noselectedindexchanged = false;

        /// <summary>
        /// Number is refreshed even while handling is muted. Otherwise the timer restarts, so a
        /// search runs 500 ms after the last keystroke.
        /// </summary>
        private void m_txtNumber_TextChanged(object sender, EventArgs e)
        {
            Number = ParseNumber(NumberField);
            if (m_nohandletextchange)
                return;

            if (m_timerSearch.Enabled)
            {
                m_timerSearch.Stop();
                m_timerSearch.Enabled = false;
            }
            m_timerSearch.Enabled = true;
            m_timerSearch.Start();
        }

        /// <summary>
        /// Copies the chosen entry into the text box and selects all of it, muting TextChanged so
        /// no search follows.
        /// </summary>
        private void m_cmbNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_noselectedindexchanged)
                return;

            m_nohandletextchange = true;
            ComboDataItem<OPPhoneBookEntry> item = (m_cmbNumber.SelectedItem) as ComboDataItem<OPPhoneBookEntry>;
            if (item != null)
            {
                m_txtNumber.Text = item.Name;
                m_txtNumber.Tag = item;
                m_txtNumber.SelectionStart = 0;
                m_txtNumber.SelectionLength = m_txtNumber.Text.Length;
            }
            m_nohandletextchange = false;
        }

        /// <summary>
        /// While the list is open, Down and Up move the selection and stop at the ends, and the
        /// first press picks item 0. The key is marked handled so the caret does not move, and the
        /// selection change fills the text box.
        /// </summary>
        private void m_txtNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_cmbNumber.DroppedDown)
            {
                if (e.KeyCode == Keys.Down)
                {
                    int n = m_cmbNumber.SelectedIndex;
                    
                    if (m_cmbNumber.Items.Count > 0)
                    {
                        if (n < 0)
                        {
                            m_cmbNumber.SelectedIndex = 0;
                        }
                        else if (n < m_cmbNumber.Items.Count - 1)
                        {
                            m_cmbNumber.SelectedIndex = n + 1;
                        }
                    }
                    e.Handled = true;
                    return;
                }

                if (e.KeyCode == Keys.Up)
                {
                    int n = m_cmbNumber.SelectedIndex;
                    
                    if (m_cmbNumber.Items.Count > 0)
                    {
                        if (n < 0)
                        {
                            m_cmbNumber.SelectedIndex = 0;
                        }
                        else if (n > 0)
                        {
                            m_cmbNumber.SelectedIndex = n - 1;
                        }
                    }
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Empty text only closes the list instead of searching.
        /// </summary>
        private void m_timerSearch_Tick(object sender, EventArgs e)
        {
            m_timerSearch.Stop();
            m_timerSearch.Enabled = false;

            if (String.IsNullOrEmpty(m_txtNumber.Text))
            {
                m_cmbNumber.DroppedDown = false;
                return;
            }

            InvokeSearch();
        }
    }
}
