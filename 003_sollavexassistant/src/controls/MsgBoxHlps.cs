using System.Windows.Forms;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Message boxes under the program's shared caption.
    /// </summary>
    public static class MsgBoxHlps
    {
        public static string Caption = string.Empty;

        public static void MsgBoxError(string sformat, params object[] args)
        {
            MessageBox.Show(Format(sformat, args), Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void MsgBoxInfo(string sformat, params object[] args)
        {
            MessageBox.Show(Format(sformat, args), Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        public static bool MsgBoxQuestion(string smsg)
        {
            return MessageBox.Show(smsg, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static bool MsgBoxQuestionWarning(string smsg)
        {
            return MessageBox.Show(smsg, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// Without arguments the text is shown as it is, braces included.
        /// </summary>
        private static string Format(string sformat, object[] args)
        {
            return args.Length == 0 ? sformat : string.Format(sformat, args);
        }
    }
}
