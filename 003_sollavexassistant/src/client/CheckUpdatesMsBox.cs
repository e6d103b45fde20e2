using sollavex.assistant.controls;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Asks whether the updates found are to be installed.
    /// </summary>
    public static class CheckUpdatesMsBox
    {
        public static bool ShowMessageBox(string smsg)
        {
            return MsgBoxHlps.MsgBoxQuestion(smsg);
        }
    }
}
