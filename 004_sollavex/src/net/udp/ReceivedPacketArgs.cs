/*
 * An immutable holder for one received datagram: the sender endpoint, the payload array as given,
 * and a Local flag.
 */
using System.Net;

namespace sollavex.net.udp
{
    public class ReceivedPacketArgs
    {
        private IPEndPoint m_ipep;
        private byte[] m_data;
        private bool m_local;

        internal ReceivedPacketArgs(IPEndPoint ipep, byte[] btadata, bool blocal)
        {
            m_ipep = ipep;
            m_data = btadata;
            m_local = blocal;
        }
        public IPEndPoint EndPoint { get { return m_ipep; } }
        public byte[] Data { get { return m_data; } }
        public bool Local { get { return m_local; } }
    }
}
