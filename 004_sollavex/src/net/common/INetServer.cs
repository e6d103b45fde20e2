/*
 * Contract for a TCP listener that starts on an address and port, accepts clients through a
 * callback and drops them by id.
 */
using System;

namespace sollavex.net.common
{
    public interface INetServer
    {
        bool Start(string sIPAddress, int iport);
        bool Stop();

        void DisconnectClient(Guid guid);
        void DoAcceptTcpClientCallback(IAsyncResult ar);

        String IPAddressOrHost { get; }
        int Port { get; }
    }
}
