namespace sollavex.assistant.client
{
    /// <summary>
    /// Work items of the TAPI thread (TCXTAPI.TapiThread).
    /// </summary>
    public enum TapiCmd
    {
        MAKECALL,
        CALLCONNECTED,
        CALLDROPPED,
        STOPTAPI
    }
}
