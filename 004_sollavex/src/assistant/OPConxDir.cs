/*
 * Direction flags for a connection; Both equals In and Out combined bitwise.
 */
namespace sollavex.assistant
{
    public enum OPConxDir : byte
    {
        None = 0x00, In = 0x01, Out = 0x02, Both = 0x03
    }
}
