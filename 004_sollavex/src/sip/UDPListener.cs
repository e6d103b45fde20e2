/*
 * Wraps a UdpClient in a polled loop: Init binds the socket, then each Iteration call moves
 * waiting datagrams into a received list and flushes per-destination send queues. Incoming
 * datagrams are kept or dropped by the accept mode and by whether the sender is one of this
 * machine's addresses. Send only enqueues under a lock on the queue list, and Iteration sends from
 * those queues later. Settings such as buffer sizes must be set before Init, which is the only
 * place they are applied. After more than 20 counted exceptions, Iteration does nothing until 10
 * seconds have passed since the last recorded one.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using sollavex.net.udp;

#endregion

namespace sollavex.sip
{
    public class UDPListener : IDisposable
    {
        /// <summary>
        /// Filter mode checked against every received datagram in isIncomingIPAcceptable.
        /// </summary>
        private UDPPacketAccept m_udppktaccept;
        /// <summary>
        /// Unicast addresses of every network interface, filled once, used to mark a sender as
        /// local.
        /// </summary>
        private readonly List<IPAddress> m_localiplist = new List<IPAddress>();
        /// <summary>
        /// Counts receive and send exceptions; Iteration resets it to 0 once it is above 20 and 10
        /// seconds have passed since dtLastException.
        /// </summary>
        private int exception_count;
        /// <summary>
        /// Receive buffer
        /// </summary>
        private List<ReceivedPacketArgs> m_received_packets;

        private DateTime dtLastException = DateTime.Now;

        /// <summary>
        /// One FIFO queue per destination, keyed by an "address:port" string; Send adds keys and
        /// Iteration removes a key once its queue is empty.
        /// </summary>
        private readonly SortedList<string, Queue<UDPSendPacket>> m_sendqueues =
            new SortedList<string, Queue<UDPSendPacket>>();

        public UDPListener(int iport) : this(IPAddress.Any, iport)
        {
        }

        /// <summary>
        /// One queued outgoing datagram: its payload, destination and a caller value.
        /// </summary>
        private class UDPSendPacket
        {
            public Byte[] Data;
            public IPEndPoint EndPoint;
            public object State;

            public UDPSendPacket(Byte[] btadata, IPEndPoint ipep, object objstate)
            {
                Data = btadata;
                EndPoint = ipep;
                State = objstate;
            }
        }

        /// <summary>
        /// Port assigned on this side.
        /// </summary>
        private int m_listenport;

        private bool m_dontfragment;

        private int m_sendbuffersize;

        private int m_recvbuffersize;

        private int m_uploadbps;

        private IPEndPoint m_ipep;

        private UdpClient m_udpc;

        /// <summary>
        /// No socket is opened here; the ListenPort setter rejects ports outside 0 to 65535, and
        /// with port 0 the system picks one during Init.
        /// </summary>
        public UDPListener(IPAddress ip, int iport)
        {
            ListenPort = iport;
            m_ipep = new IPEndPoint(ip, iport);
            GatherLocalIPs();
        }

        public int Port
        {
            get
            {
                int retval;
                // Locked because Init rewrites Port from another call path.
                lock (m_ipep)
                    retval = m_ipep.Port;
                return retval;
            }
        }

        public UDPPacketAccept PacketAccept
        {
            get { return m_udppktaccept; }
            set { m_udppktaccept = value; }
        }

        private void GatherLocalIPs()
        {
            // Stops a second call from adding every address twice.
            if (m_localiplist.Count > 0) return;
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var f in adapters)
            {
                var props = f.GetIPProperties();
                foreach (var a in props.UnicastAddresses)
                    m_localiplist.Add(a.Address);
            }
        }

        private bool IsLocalAddress(IPAddress ip)
        {
            foreach (var ipl in m_localiplist)
                // Manage multiple interfaces
                if (ipl.Equals(ip))
                    return true;
            return false;
        }

        public void StopListen()
        {
            Dispose();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// True from Init until Close sets the client back to null.
        /// </summary>
        public bool Started
        {
            get { return m_udpc != null; }
        }

        public void Init()
        {
            m_udpc = new UdpClient(m_ipep);

            m_udpc.DontFragment = m_dontfragment;

            // Receive and send calls give up after 1000 ms each.
            m_udpc.Client.ReceiveTimeout = 1000; //ms
            m_udpc.Client.SendTimeout = 1000; //ms

            // A size of zero or less keeps the socket's default buffer size.
            if (m_sendbuffersize > 0)
                m_udpc.Client.SendBufferSize = m_sendbuffersize;
            if (m_recvbuffersize > 0)
                m_udpc.Client.ReceiveBufferSize = m_recvbuffersize;

            // http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.iocontrol(VS.80).aspx

            const uint IOC_IN = 0x80000000;
            const uint IOC_VENDOR = 0x18000000;
            const uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
            // On Windows this turns off connection-reset reporting on the UDP socket, so a send to
            // a closed port does not make later receives throw.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) // Windows-only control code; throws elsewhere
            m_udpc.Client.IOControl(unchecked((int)SIO_UDP_CONNRESET), new[] { Convert.ToByte(false) }, null);

            // Update actual port listen
            lock (m_ipep)
                m_ipep.Port = ((IPEndPoint)m_udpc.Client.LocalEndPoint).Port;

            // A new list replaces any earlier one, so packets not taken before a second Init are
            // no longer reachable through GetReceivedPackets.
            m_received_packets = new List<ReceivedPacketArgs>();
        }


        /// <summary>
        /// Returns null and logs the error if construction throws, for example for a port of 70000;
        /// the socket is not opened, so the caller must still call Init.
        /// </summary>
        public static UDPListener CreateNewListener(int port)
        {
            UDPListener udpsocketlisten = null;
            try
            {
                udpsocketlisten = new UDPListener(port);

                // Default value; can be changed later
                udpsocketlisten.DontFragment = false;
                // 4096 * 1024 = 4,194,304 bytes, applied to the socket only when Init runs.
                udpsocketlisten.RecvBufferSize = 4096 * 1024;
                udpsocketlisten.SendBufferSize = 4096 * 1024;
                udpsocketlisten.UploadRateBps = 1024 * 1024;

                Log.I("Listening on UDP " + port);
            }
            catch (Exception e)
            {
                Log.E(e.ToString());
            }
            return udpsocketlisten;
        }

        /// <summary>
        /// Decides whether a packet received would be accepted or not
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="blocal"></param>
        private bool isIncomingIPAcceptable(IPEndPoint ep, bool blocal)
        {
            // For example, with AcceptLocalOnly a datagram from an address not found on any local
            // interface returns false; any other mode lets everything through.
            if (m_udppktaccept == UDPPacketAccept.AcceptRemoteOnly && blocal
                || m_udppktaccept == UDPPacketAccept.AcceptLocalOnly && !blocal
                || m_udppktaccept == UDPPacketAccept.AcceptLoopbackOnly && !IPAddress.IsLoopback(ep.Address))
                return false;
            return true;
        }

        public void Iteration()
        {
            // Once Close has run, packets still queued are dropped instead of sent.
            if (m_udpc == null)
            {
                // Clear any previously blocked packets.
                m_sendqueues.Clear();
                return;
            }

            // With 21 exceptions and the last one 4 seconds ago the method returns at once; after
            // 10 seconds the count starts again from 0.
            if (exception_count > 20)
            {
                if (dtLastException.AddSeconds(10) > DateTime.Now)
                    return;
                exception_count = 0;
            }

            UDPSendPacket pkt = null;

            // Available greater than 0 means Receive returns without waiting, so this loop drains
            // everything already buffered.
            while (m_udpc.Available > 0)
            {
                IPEndPoint ep = null;
                try
                {
                    var data = m_udpc.Receive(ref ep);
                    if (data != null && ep != null)
                    {
                        var blocal = IsLocalAddress(ep.Address);
                        if (!isIncomingIPAcceptable(ep, blocal))
                            continue;

                        // Packets pile up here until the caller takes or clears them through
                        // GetReceivedPackets.
                        m_received_packets.Add(new ReceivedPacketArgs(ep, data, blocal));
                    }
                }
                catch (Exception e)
                {
                    Log.E("{0}: {1} - {2}", e.GetType().Name, e.Message, e.StackTrace);
                    exception_count++;
                    if (exception_count > 20)
                        break; //while
                    dtLastException = DateTime.Now;
                }
            }

            var i_fail = 0;
            // The index is adjusted by hand because RemoveAt shifts later queues down.
            for (var iq = 0; iq < m_sendqueues.Count; iq++)
                // Loop between each send key endpoint
            {
                lock (m_sendqueues)
                {
                    var ipackets = 0;
                    var ipktsbytes = 0;
                    while (m_sendqueues.Values[iq].Count > 0)
                    {
                        // Peek leaves the packet at the head, so a failed or partial send is
                        // retried on a later Iteration.
                        pkt = m_sendqueues.Values[iq].Peek();
                        if (pkt != null)
                            try
                            {
                                var i_rawbytessend = 0;
                                try
                                {
                                    i_rawbytessend = m_udpc.Send(pkt.Data, pkt.Data.Length, pkt.EndPoint);
                                }
                                catch (Exception e)
                                {
                                    Log.E(e.ToString());
                                    // The packet stays queued and the loop moves on to the next
                                    // destination.
                                    break;
                                }
                                if (pkt.Data.Length == i_rawbytessend)
                                    m_sendqueues.Values[iq].Dequeue();
                                else
                                    break;

                                ipktsbytes += i_rawbytessend;
                                // Caps each destination per Iteration: with three 3000-byte
                                // packets the total reaches 9000 after the third one, which is
                                // already dequeued, and the loop stops there.
                                if (ipktsbytes > 8192)
                                    break;
                                ipackets++;
                                i_fail++;
                                Log.I(" - UDP sent {0} bytes to {1} : {2}", pkt.Data.Length, pkt.EndPoint.ToString(),
                                      i_rawbytessend);
                            }
                            catch (Exception e)
                            {
                                Log.E("Exception {0}: {1} - {2}", e.GetType().Name, e.Message, e.StackTrace);
                                exception_count++;
                                if (exception_count > 20)
                                    break;
                                dtLastException = DateTime.Now;
                            }
                    }
                    if (ipackets > 0 || ipktsbytes > 0)
                        Log.X("SendQueue[{0}] - pakets sent: {1} , bytes {2} *****", m_sendqueues.Keys[iq], ipackets,
                              ipktsbytes);

                    if (m_sendqueues.Values[iq].Count == 0)
                    {
                        // All packages to this end point have been sent, remove the key.
                        m_sendqueues.RemoveAt(iq);
                        // Steps back so the queue that slid into this index is not skipped.
                        iq--;
                    }
                }
                if (i_fail > 200)
                {
                    i_fail = 0;
                    // Sleep(0) gives up the rest of the time slice to other ready threads.
                    Thread.Sleep(0); // Get more packets from the stack
                }
            }
        }

        public void Close()
        {
            if (m_udpc != null)
                m_udpc.Close();
            m_udpc = null;
        }

        public List<ReceivedPacketArgs> GetReceivedPackets
        {
            // Returns the live list itself, the same one Iteration appends to.
            get { return m_received_packets; }
        }

        /// <summary>
        /// Returns false without queuing if Init has not run or the payload is empty; a null
        /// payload throws inside the try and is logged, returning false.
        /// </summary>
        public bool Send(byte[] btadata, IPEndPoint destinationipep, object state)
        {
            try
            {
                if (m_udpc == null)
                    return false;

                if (btadata.Length <= 0)
                    return false;

                lock (m_sendqueues)
                {
                    var endp = String.Format("{0}:{1}", destinationipep.Address.ToString(), destinationipep.Port);

                    if (!m_sendqueues.ContainsKey(endp))
                        m_sendqueues[endp] = new Queue<UDPSendPacket>();

                    m_sendqueues[endp].Enqueue(new UDPSendPacket(btadata, destinationipep, state));
                }

                return true;
            }
            catch (Exception e)
            {
                Log.E("i_rawsend exception '{0}'", e.Message);
            }
            return false;
        }

        public int ListenPort
        {
            get
            {
                // Once started, this reports the bound port, which differs from the stored value
                // when 0 was requested.
                if (Started)
                    return Port;
                return m_listenport;
            }
            set
            {
                if (value < 0 || value > UInt16.MaxValue)
                    throw new ArgumentException("Invalid port.", "ListenPort");
                m_listenport = value;
            }
        }

        public bool DontFragment
        {
            // Write-only settings like this one are read only by Init, so setting them afterwards
            // has no effect on the open socket.
            set { m_dontfragment = value; }
        }

        public int SendBufferSize
        {
            set { m_sendbuffersize = value; }
        }

        public int RecvBufferSize
        {
            set { m_recvbuffersize = value; }
        }

        public int UploadRateBps
        {
            set { m_uploadbps = value; }
        }
    }
}
