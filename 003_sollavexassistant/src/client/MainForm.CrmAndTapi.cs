using System.Windows.Forms;

namespace sollavex.assistant.client
{
    /// <summary>
    /// The CRM program and the TAPI bridge, started with the main window and stopped when it closes.
    /// </summary>
    public partial class MainForm
    {
        private Timer m_tmrTapi;

        /// <summary>
        /// The TAPI client (without its native library it stays off), the timer that drops its
        /// call requests left unanswered, and the CRM program when CRM.Enabled.
        /// </summary>
        private void StartCrmAndTapi()
        {
            TCXTAPI.LoadTSPClient();
            m_tmrTapi = new Timer(components);
            m_tmrTapi.Interval = 1000;
            m_tmrTapi.Tick += delegate { TCXTAPI.TimerFuct(); };
            m_tmrTapi.Start();
            if (CRMnotifier.Root.IsCRMenabled())
                CRMnotifier.Root.RunCRM();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_tmrTapi.Stop();
            if (CRMnotifier.Root.CRMProcess != null)
                CRMnotifier.Root.StopCRM();
            base.OnFormClosed(e);
        }
    }
}
