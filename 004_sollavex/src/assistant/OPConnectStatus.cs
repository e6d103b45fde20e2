namespace sollavex.assistant
{
    /// <summary>
    /// Byte-sized call state; Unknown is 0 so a default value means no state.
    /// </summary>
    public enum OPConnectStatus : byte
    {
        Unknown = 0, Connected = 1, Dialling = 2, Ringing = 3
    }
}
