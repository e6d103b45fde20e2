/*
 * Contract for one accepted TCP connection, bound by Init, then run and ended by Start and Stop.
 */
using System;
using System.Net.Sockets;

namespace sollavex.net.common
{
    public interface INetClient
    {
        Guid Init(TcpClient tcpc, INetServer tcpserver);

        void Start();
        void Stop();
    }
}
