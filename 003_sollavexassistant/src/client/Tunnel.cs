namespace sollavex.assistant.client
{
    /// <summary>
    /// The SIP tunnel of MainForm. The native tunnel library (TunnelConfig, TunnelStatDel) is not
    /// part of this project, so no tunnel is started and none runs.
    /// </summary>
    public class Tunnel
    {
        public bool IsTunnelRunning()
        {
            return false;
        }
    }
}
