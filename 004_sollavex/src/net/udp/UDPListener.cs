/*
 * Wraps a UdpClient into a polled listener that hands received datagrams to subscribers and sends
 * outgoing datagrams through per-destination queues. A caller sets the options, calls Init to bind
 * the socket, then calls Iteration repeatedly. Each Iteration first drains every datagram already
 * waiting, filters it by source address according to PacketAccept and raises ReceivedPacket. It
 * then flushes all queued sends and raises PacketSent for each one. Send only enqueues, so
 * delivery happens on the next Iteration, and because Send and Iteration both lock the queue list,
 * Send may be called from other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollavex.sip;

using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace sollavex.net.udp
{
    public class UDPListener : IDisposable
    {
        #region UDPListener

        #region Queue UDP Packet
        /// <summary>
        /// One queued outgoing datagram; State is opaque to this class and is handed back unchanged
        /// through PacketSent.
        /// </summary>
        private class UDPSendPacket
        {
            public byte[] Data;
            public IPEndPoint EndPoint;
            public object State;

            public UDPSendPacket(byte[] btadata, IPEndPoint ipep, object objstate)
            {
                Data = btadata;
                EndPoint = ipep;
                State = objstate;
            }
        }

        private SortedList<string, Queue<UDPSendPacket>> m_sendqueues = new SortedList<string, Queue<UDPSendPacket>>();

        #endregion

        #region Private Members

        private UDPPacketAccept m_udppktaccept;
        private ReceivedPacketHandler _receivedpacket;
        private PacketSentHandler _packetsenthandler;
        private bool m_dontfragment;
        private int m_sendbuffersize;
        private int m_recvbuffersize;
        private int m_uploadbps;
        private IPEndPoint m_ipep;
        private UdpClient m_udpc;
        /// <summary>
        /// Filled once from every interface's unicast addresses and used only to classify a sender
        /// as local.
        /// </summary>
        private List<IPAddress> m_localiplist = new List<IPAddress>();
        private bool m_enablebroadcast = true;

        #endregion

        #region Public Members

        public UDPListener(int iport) : this(IPAddress.Any, iport) { }
        /// <summary>
        /// Port 0 lets the operating system choose; Init writes the chosen port back into m_ipep.
        /// </summary>
        public UDPListener(IPAddress ip, int iport)
        {
            m_ipep = new IPEndPoint(ip, iport);
            GatherLocalIPs();
        }

        public int Port
        {
            // Locked because Init updates the port on this same endpoint object.
            get { lock (m_ipep) { return m_ipep.Port; } }
        }

        public UDPPacketAccept PacketAccept
        {
            set { m_udppktaccept = value; }
            get { return m_udppktaccept; }
        }

        #endregion

        #region Local IP Addresses

        private void GatherLocalIPs()
        {
            // This guard makes the interface scan run only once per instance.
            if (m_localiplist.Count > 0)
            {
                return;
            }
            NetworkInterface[] ifaces = NetworkInterface.GetAllNetworkInterfaces();
            IPInterfaceProperties p;
            foreach (NetworkInterface iface in ifaces)
            {
                p = iface.GetIPProperties();
                foreach (IPAddressInformation x in p.UnicastAddresses)
                {
                    m_localiplist.Add(x.Address);
                }
            }
        }

        /// <summary>
        /// Linear scan with value equality, so an address counts as local only if the same address
        /// in the same family appears in the list.
        /// </summary>
        private bool IsLocalAddress(IPAddress ip)
        {
            foreach (IPAddress x in m_localiplist)
            {
                if (x.Equals(ip)) return true;
            }
            return false;
        }

        #endregion

        #region Our Events

        public event ReceivedPacketHandler ReceivedPacket
        {
            // Synchronized accessors lock on this instance, so concurrent subscribe and
            // unsubscribe calls do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _receivedpacket = (ReceivedPacketHandler)Delegate.Combine(_receivedpacket, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _receivedpacket = (ReceivedPacketHandler)Delegate.Remove(_receivedpacket, value); }
        }

        public event PacketSentHandler PacketSent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _packetsenthandler = (PacketSentHandler)Delegate.Combine(_packetsenthandler, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _packetsenthandler = (PacketSentHandler)Delegate.Remove(_packetsenthandler, value); }
        }

        #endregion

        #region Delegates

        public delegate void PacketSentHandler(byte[] btadata, object state);
        public delegate void ReceivedPacketHandler(ReceivedPacketArgs ar);

        #endregion

        public void StopListen()
        {
            Dispose();
        }

        public void Dispose()
        {
        }

        public bool Started
        {
            get { return (m_udpc != null); }
        }

        #region Setup/Init

        /// <summary>
        /// Must run before Iteration or Send, and options set afterwards do not reach the socket;
        /// the UdpClient constructor throws if the endpoint cannot be bound.
        /// </summary>
        public void Init()
        {
            m_udpc = new UdpClient(m_ipep);
            m_udpc.DontFragment = m_dontfragment;
            m_udpc.EnableBroadcast = m_enablebroadcast;

            // Defaults are 64 KiB buffers and one-second timeouts; the buffer defaults are
            // replaced below only by positive values from SendBufferSize or RecvBufferSize.
            m_udpc.Client.SendBufferSize = 64 * 1024;
            m_udpc.Client.ReceiveBufferSize = 64 * 1024;
            m_udpc.Client.ReceiveTimeout = 1000;
            m_udpc.Client.SendTimeout = 1000;

            if (m_sendbuffersize > 0)
            {
                m_udpc.Client.SendBufferSize = m_sendbuffersize;
            }
            if (m_recvbuffersize > 0)
            {
                m_udpc.Client.ReceiveBufferSize = m_recvbuffersize;
            }

            // Passing false for this control through IOControl stops Windows from reporting an
            // ICMP port-unreachable reply as an error on the next Receive; the call is
            // Windows-specific.
            uint SIO_UDP_CONNRESET = 2147483648U | 402653184U | 12;
            m_udpc.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[1] { Convert.ToByte(false) }, null);

            lock (m_ipep)
            {
                // Reads back the port actually bound, so Port reports the real value when 0 was
                // requested.
                m_ipep.Port = (m_udpc.Client.LocalEndPoint as IPEndPoint).Port;
            }
        }

        #endregion

        #region Send/Recv Packets
        /// <summary>
        /// The receive loop checks Available before each Receive, so it never waits for new data
        /// and stops once the socket's buffer is empty.
        /// </summary>
        public void Iteration()
        {
            UDPSendPacket p = null;
            IPEndPoint ipep;
            byte[] btapkt;
            int d;
            int sent;
            
            // receive if/when we can
            while (m_udpc.Available > 0)
            {
                ipep = null;
                try
                {
                    // Receive fills ipep with the sender; a failure is logged and that datagram is
                    // skipped.
                    btapkt = m_udpc.Receive(ref ipep);
                }
                catch (Exception e)
                {
                    Log.E("{0}: {1} - {2}", e.GetType().Name, e.Message, e.StackTrace);
                    btapkt = null;
                }
                if (btapkt != null && ipep != null)
                {
                    try
                    {
                        ProcessPacket(ipep, btapkt);
                    }
                    catch (Exception exx)
                    {
                        Log.E("{0}: {1} - {2}", exx.GetType().Name, exx.Message, exx.StackTrace);
                    }
                }
            }
            // send if/when we can
            if (m_sendqueues.Count > 0)
            {
                // Counts sends across queues, but the check below runs only after a whole queue is
                // drained, so one queue holding 500 packets is sent in full before the first
                // yield.
                sent = 0;
                // send as many queued packets as we can
                for (int qn = 0; qn < (int)m_sendqueues.Count; qn++)
                {
                    // The lock is taken per queue rather than around the whole loop, so Send can
                    // enqueue between queues.
                    lock (m_sendqueues)
                    {
                        while (m_sendqueues.Values[qn].Count > 0)
                        {
                            p = m_sendqueues.Values[qn].Dequeue();
                            if (p != null)
                            {
                                try
                                {
                                    d = m_udpc.Send(p.Data, p.Data.Length, p.EndPoint);
                                    sent++;
                                    Log.I(" - UDP sent {0} bytes to {1} : {2}", p.Data.Length, p.EndPoint.ToString(), d);
                                    if (_packetsenthandler != null)
                                    {
                                        // Raised on the polling thread while the queue lock is
                                        // held; a handler that calls Send for the same destination
                                        // adds to the queue being drained, so that packet also
                                        // goes out in this pass.
                                        _packetsenthandler(p.Data, p.State);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.E("Exception {0}: {1} - {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                                }
                            }
                        }
                    }
                    // if we sent more than 200 packets, yield to
                    // give other threads a chance to run
                    if (sent > 200)
                    {
                        sent = 0;
                        Thread.Sleep(0);
                    }
                }
            }
        }

        /// <summary>
        /// After Close, Started is false and Send returns false until Init is called again.
        /// </summary>
        public void Close()
        {
            if (m_udpc != null)
            {
                m_udpc.Close();
            }
            m_udpc = null;
        }

        private void ProcessPacket(IPEndPoint ipep, byte[] btpkt)
        {
            // Starts as accept, so any PacketAccept value not listed in the switch lets every
            // packet through.
            bool f = true;
            if (btpkt != null)
            {

                // Computed once and passed to subscribers whether or not the filter uses it.
                bool isLocalPkt = IsLocalAddress(ipep.Address);

                // what sort of addresses are we accepting packets from?
                switch (m_udppktaccept)
                {
                    case UDPPacketAccept.AcceptRemoteOnly:
                        // only process packets from outside this host
                        if (isLocalPkt)
                        {
                            f = false;
                        }
                        break;
                    case UDPPacketAccept.AcceptLocalOnly:
                        // only process packets from inside this host
                        if (!isLocalPkt)
                        {
                            f = false;
                        }
                        break;
                    // Checks the loopback range directly instead of using the local-address list.
                    case UDPPacketAccept.AcceptLoopbackOnly:
                        // only process loop back packets from inside this host
                        if (!IPAddress.IsLoopback(ipep.Address))
                        {
                            f = false;
                        }
                        break;
                }

                // pass the packet to handler method
                if (f && _receivedpacket != null)
                {
                    try
                    {
                        // create parameter to pass info to the callbacks
                        _receivedpacket(new ReceivedPacketArgs(ipep, btpkt, isLocalPkt));
                    }
                    catch (Exception exz) // unhandled exception in the callback, not good
                    {
                        Log.E("Unhandled exception: {0}", exz.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true once the packet is queued, not once it is sent; returns false if Init has
        /// not run or the payload is empty.
        /// </summary>
        public bool Send(byte[] btadata, IPEndPoint destinationipep, object state)
        {
            if (m_udpc == null)
            {
                return false;
            }
            else if (btadata.Length <= 0)
            {
                return false;
            }
            else
            {
                string ip_port;
                lock (m_sendqueues)
                {
                    // we do need to QoS schedule the sending, otherwise the whole process halts if the 
                    // remote destination is too busy (ie: it is not reading the packets we are sending)
                    // to it.
                    ip_port = string.Format("{0}:{1}", destinationipep.Address.ToString(), destinationipep.Port);
                    if (!m_sendqueues.ContainsKey(ip_port))
                    {
                        m_sendqueues[ip_port] = new Queue<UDPSendPacket>();
                    }
                    m_sendqueues[ip_port].Enqueue(new UDPSendPacket(btadata, destinationipep, state));
                }
                return true;
            }
        }

        #endregion

        #endregion

        #region Setters

        /// <summary>
        /// These values take effect only when Init next runs.
        /// </summary>
        public bool EnableBroadcast { set { m_enablebroadcast = value; } }
        public bool DontFragment { set { m_dontfragment = value; } }
        public int SendBufferSize { set { m_sendbuffersize = value; } }
        public int RecvBufferSize { set { m_recvbuffersize = value; } }
        public int UploadRateBps { set { m_uploadbps = value; } }

        #endregion
    }
}
