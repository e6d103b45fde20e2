using System;
using System.Collections.Generic;
using System.Media;
using System.Windows.Forms;
using sollavex.assistant.controls;
using sollavex.data;
using sollavex.sip;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Chat with another extension, one window each: the chat operations it sent (OPCustomOperation
    /// id 2, sender "s", text "m") and the answers sent to it ("d"), marked delivered or not when
    /// the phone system answers. Closing the window hides it.
    /// </summary>
    public class ChatForm : Form
    {
        private static Dictionary<string, ChatForm> s_forms = new Dictionary<string, ChatForm>();
        // sent messages waiting for the phone system's answer, by sequence
        private static Dictionary<int, ChatForm> s_sent = new Dictionary<int, ChatForm>();

        private string m_ext;
        private SIPClientSession m_sess;
        // line of each sent message, by sequence
        private Dictionary<int, int> m_lines = new Dictionary<int, int>();
        private ListBox m_lstConversation;
        private Panel m_pnlMessage;
        private TextBox m_txtMessage;
        private Button m_btnSend;

        private ChatForm(string sext)
        {
            m_ext = sext;
            InitializeComponent();
            ResourceHelpers.SetTextFromResource(IniFolder.UIRes["ChatForm"], this);
            Text = Text.Replace("{number}", sext);
        }

        private void InitializeComponent()
        {
            m_lstConversation = new ListBox();
            m_pnlMessage = new Panel();
            m_txtMessage = new TextBox();
            m_btnSend = new Button();
            m_pnlMessage.SuspendLayout();
            SuspendLayout();
            m_lstConversation.Dock = DockStyle.Fill;
            m_lstConversation.HorizontalScrollbar = true;
            m_lstConversation.IntegralHeight = false;
            m_lstConversation.Name = "m_lstConversation";
            m_lstConversation.TabIndex = 1;
            m_txtMessage.Dock = DockStyle.Fill;
            m_txtMessage.Name = "m_txtMessage";
            m_txtMessage.TabIndex = 0;
            m_btnSend.Dock = DockStyle.Right;
            m_btnSend.Name = "m_btnSend";
            m_btnSend.Text = "btnSend";
            m_btnSend.Click += new EventHandler(m_btnSend_Click);
            m_pnlMessage.Controls.Add(m_txtMessage);
            m_pnlMessage.Controls.Add(m_btnSend);
            m_pnlMessage.Dock = DockStyle.Bottom;
            m_pnlMessage.Height = 24;
            m_pnlMessage.Name = "m_pnlMessage";
            AcceptButton = m_btnSend;
            ClientSize = new System.Drawing.Size(320, 260);
            Controls.Add(m_lstConversation);
            Controls.Add(m_pnlMessage);
            Name = "ChatForm";
            Text = "Title";
            m_pnlMessage.ResumeLayout(false);
            ResumeLayout(false);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// The extension is in the blocked list of the configuration (Chat, BlockExtensions:
        /// numbers separated by commas, semicolons or spaces).
        /// </summary>
        public static bool IsExtensionBlocked(string sext)
        {
            string[] blocked = IniFolder.Config["Chat"]["BlockExtensions"].Value.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return Array.IndexOf(blocked, sext) >= 0;
        }

        /// <summary>
        /// A chat operation the session let through (UI thread): shown in its sender's window,
        /// answered through the same session.
        /// </summary>
        public static void ShowMessage(OPCustomOperation opcop, SIPClientSession sess)
        {
            string sfrom = (string)opcop.GetDataParameter("s");
            ChatForm cf;
            if (!s_forms.TryGetValue(sfrom, out cf))
                s_forms[sfrom] = cf = new ChatForm(sfrom);
            cf.m_sess = sess;
            cf.AddLine(sfrom, (string)opcop.GetDataParameter("m"));
            cf.Show();
            // Mono's player spins for ever on a thread-pool thread where no sound device answers.
            if (IniFolder.Config["Chat"]["PlaySounds"].Int32 == 1 && Environment.OSVersion.Platform == PlatformID.Win32NT)
                SystemSounds.Asterisk.Play();
        }

        private int AddLine(string sfrom, string stext)
        {
            return m_lstConversation.Items.Add(string.Format("{0:t}  {1}: {2}", DateTime.Now, sfrom, stext));
        }

        private void m_btnSend_Click(object sender, EventArgs e)
        {
            string stext = m_txtMessage.Text.Trim();
            if (stext.Length == 0)
                return;
            OPCustomOperation opcop = new OPCustomOperation(2);
            opcop.SetDataParameter("s", m_sess.Conf._user);
            opcop.SetDataParameter("d", m_ext);
            opcop.SetDataParameter("m", stext);
            // the answer can come before the sequence is noted: ConfirmDelivery waits for the lock
            lock (s_sent)
            {
                int iseq = m_sess.SendSerializableObject(SipRequestTypes.OPERATION, opcop);
                int iline = AddLine(m_sess.Conf._user, stext + "  " + IniFolder.UIRes["ChatForm"][iseq < 0 ? "stFailed" : "stSending"].Value);
                if (iseq >= 0)
                {
                    s_sent[iseq] = this;
                    m_lines[iseq] = iline;
                }
            }
            m_txtMessage.Clear();
        }

        /// <summary>
        /// The phone system answered the operation sent with this sequence; PBX commands are sent
        /// as operations too, so sequences of other senders are left alone.
        /// </summary>
        public static void ConfirmDelivery(int isequence, bool bfailed)
        {
            ChatForm cf;
            lock (s_sent)
            {
                if (!s_sent.TryGetValue(isequence, out cf))
                    return;
                s_sent.Remove(isequence);
            }
            Log.I("Chat message {0} {1}", isequence, bfailed ? "not delivered" : "delivered");
            cf.BeginInvoke(new MethodInvoker(delegate
            {
                int iline = cf.m_lines[isequence];
                string sline = (string)cf.m_lstConversation.Items[iline];
                cf.m_lstConversation.Items[iline] = sline.Substring(0, sline.LastIndexOf("  ")) + "  " + IniFolder.UIRes["ChatForm"][bfailed ? "stFailed" : "stDelivered"].Value;
                cf.m_lines.Remove(isequence);
            }));
        }
    }
}
