/*
 * Accept loop for the TCP listener: each finished accept starts the next one unless the server is
 * stopping, then wraps the new socket in a fresh T, stores it under the key Init returns, and
 * starts it.
 */
using System;
using System.Net.Sockets;

namespace sollavex.net.common
{
    public abstract partial class NetServerBase<T>
    {
        public void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            TcpClient tcpc;
            try
            {
                tcpc = m_tcpl.EndAcceptTcpClient(ar);
            }
            catch (Exception)
            {
                return; // listener stopped
            }
            if (!m_stopping)
            {
                m_tcpl.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClientCallback), null);
            }
            T client = new T();
            m_clients.Add(client.Init(tcpc, this), client);
            client.Start();
        }
    }
}
