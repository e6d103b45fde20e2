/*
 * Connection states of a call, stored in one byte; Unknown is the zero default.
 */
namespace sollavex.assistant
{
    public enum OPConStat : byte
    {
        Unknown = 0, Connected = 1, Dialling = 2, Ringing = 3, OnHold = 4, Disconnected = 5
    }
}
