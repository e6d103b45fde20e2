/*
 * Base for one server-side TCP connection: Init stores the socket and the owning server and
 * returns this client's id, and Stop closes the socket, then tells the server to drop this client
 * by that id.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace sollavex.net.common
{
    public abstract class NetClientBase<T> : IDisposable, INetClient where T : INetServer
    {
        protected TcpClient m_tcpc;
        private Guid m_guid = Guid.NewGuid();
        protected T m_srv = default(T);

        public NetClientBase() { }

        public Guid Init(TcpClient tcpc, INetServer netserver)
        {
            m_tcpc = tcpc;
            // Throws InvalidCastException if the server passed in is not a T.
            m_srv = (T)netserver;
            return m_guid;
        }
        public virtual void Close()
        {
            if (m_tcpc.Connected) { m_tcpc.GetStream().Close(); }
            m_tcpc.Close();
        }
        public void Dispose() { Close(); }
        public virtual void Stop()
        {
            Thread.Sleep(1);
            Thread.Sleep(0); ////go another thread
            Close();
            // Runs after Close; while the server itself is stopping, this call is ignored.
            m_srv.DisconnectClient(m_guid);
        }
        public Guid ID => m_guid;
        public abstract void Start();
    }
}
