/*
 * Keeps a TCP listener and a table of connected clients keyed by their Guid. Start opens the
 * listener and begins an asynchronous accept handled by DoAcceptTcpClientCallback; Stop closes the
 * listener and stops every listed client. Clients remove themselves through DisconnectClient,
 * which is ignored during Stop so the table is not changed while Stop walks it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Collections;

namespace sollavex.net.common
{
    public abstract partial class NetServerBase<T> : INetServer, IEnumerable where T : INetClient, new()
    {
        /// <summary>
        /// SortedList keeps clients ordered by Guid, so each lookup is a binary search.
        /// </summary>
        private SortedList<Guid, T> m_clients = new SortedList<Guid, T>();
        private Boolean m_stopping = false;
        private Boolean m_started = false;
        private String m_ipaddress = null;
        private int m_port = 0;
        private TcpListener m_tcpl = null;

        public virtual bool Start(string sIPAddress, int iport)
        {
            m_ipaddress = sIPAddress;
            m_port = iport;
            // Clients left listed by an earlier Stop are dropped, and disconnects count again.
            m_stopping = false;
            m_clients.Clear();
            try
            {
                m_tcpl = new TcpListener(IPAddress.Parse(sIPAddress), iport);
                m_tcpl.Start();
                m_tcpl.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClientCallback), null);
            }
            catch (Exception ex)
            {
                // Parse or listener errors end here with false, and m_started is left as it was.
                return false;
            }

            m_started = true;
            return true;
        }

        public virtual bool Stop()
        {
            if (!m_started) { return false; }
            if (m_tcpl == null) { return false; }

            try
            {
                m_stopping = true;
                m_tcpl.Stop();
                foreach (T c in m_clients.Values) { c.Stop(); }
            }
            catch (Exception ex) { return false; }
            m_started = false;
            return true;
        }

        //access connections
        public T this[Guid guid]
        {
            get
            {
                T client;
                // An unknown id yields default(T), which is null when T is a class.
                if (!m_clients.TryGetValue(guid, out client)) { return default(T); }
                return client;
            }
        }
        public IEnumerator GetEnumerator()
        {
            return m_clients.Values.GetEnumerator();
        }
        public IList<T> Clients
        {
            // This is the list's live view of its values, not a copy.
            get { return m_clients.Values; }
        }
        public void DisconnectClient(Guid guid)
        {
            // Skipped while stopping, because Stop is enumerating m_clients and removing an entry
            // would break that loop.
            if (!m_stopping) { m_clients.Remove(guid); }
        }
        public string IPAddressOrHost
        {
            get { return m_ipaddress; }
        }
        public int Port
        {
            get { return m_port; }
        }
    }
}
