using System.Collections.Generic;
using System.Windows.Forms;
using sollavex.sip;

namespace sollavex.assistant.client
{
    /// <summary>
    /// The view of one connection (SIP session) in the main window; its parent's text is the
    /// connection's name.
    /// </summary>
    public class SessionUserCtrl : UserControl
    {
        public SIPClientSession _SIPSess;

        /// <summary>
        /// Named parameters the phone system sent (e.g. QUEUES, RINGGROUPS: numbers separated by ';').
        /// </summary>
        public Dictionary<string, string> GlobalParams = new Dictionary<string, string>();

        /// <summary>
        /// Asks the phone system to call the number from the session's extension. With baskuser
        /// the make-call dialog shows the number first and may change or cancel it; bvmbox calls
        /// into the number's voice mail.
        /// </summary>
        public void DoMakeCall(string snumber, bool baskuser, bool bvmbox)
        {
            if (baskuser)
            {
                using (MakeCallForm mcf = new MakeCallForm())
                {
                    mcf.Number = snumber;
                    if (mcf.ShowDialog(this) != DialogResult.OK)
                        return;
                    snumber = mcf.Number;
                }
            }
            if (_SIPSess == null)
                return;
            Log.I("Make call from {0} to {1}", _SIPSess.Conf._user, snumber);
            _SIPSess.SendSerializableObject(SipRequestTypes.OPERATION, new OPPBXCommand(OPPBXCommands.MakeCall, 0, _SIPSess.Conf._user, null, snumber, bvmbox));
        }
    }
}
