/*
 * Choices for filtering UDP packets by sender: all, remote, local or loopback only.
 */
namespace sollavex.net.udp
{
    public enum UDPPacketAccept
    {
        AcceptAll, AcceptRemoteOnly, AcceptLocalOnly, AcceptLoopbackOnly
    }
}
