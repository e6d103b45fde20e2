using System;
using System.Windows.Forms;
using sollavex.data;
using sollavex.sip;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Chat with other extensions; so far only the checks the session makes on chat operations.
    /// </summary>
    public class ChatForm : Form
    {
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
        /// The phone system answered the chat operation sent with this sequence.
        /// </summary>
        public static void ConfirmDelivery(int isequence, bool bfailed)
        {
            Log.I("Chat message {0} {1}", isequence, bfailed ? "not delivered" : "delivered");
        }
    }
}
