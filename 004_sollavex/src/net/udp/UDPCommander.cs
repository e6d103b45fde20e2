using System;
using System.Linq;
using System.Net;

namespace sollavex.net.udp
{
    /// <summary>
    /// A client-server base class to:
    /// Listen for UDP data on a port, handle it and send responses.
    /// </summary>
    public class UDPCommander
        : IDisposable
    {
        private int m_listenport;
        private int m_sendport;
        private UDPPacketHandler m_packetreceived;
        private UDPListener.PacketSentHandler m_packetsent;
        private bool m_acceptlastsentmessage;
        private byte[] m_lastmessagesent;
        private bool m_enablebroadcast = true;
        private bool m_dontfragment;
        private int m_sendbuffersize;
        private int m_recvbuffersize;
        private int m_uploadbps;
        public UDPListener m_listener;
        /// <summary>
        /// Guards the listener, sends and receive dispatch; LockObj lets callers hold it across
        /// several sends.
        /// </summary>
        private object m_lock = new object();
        
        #region constructors
        /// <summary>
        /// default constructor
        /// </summary>
        public UDPCommander()
        {
            // With listen port 0, every Restart discards and recreates the listener.
            m_listenport = 0;
            m_sendport = 0;
        }
        /// <summary>
        /// ports constructor
        /// </summary>
        /// <param name="ilistenport">the port to listen on</param>
        /// <param name="isendport">the port to send on</param>
        public UDPCommander(int ilistenport, int isendport)
        {
            if (ilistenport < 0 || ilistenport > 65535)
                throw new ArgumentException("Port invalid", "ilistenport");
            if (isendport < 0 || isendport > 65535)
                throw new ArgumentException("Port invalid", "isendport");
            m_listenport = ilistenport;
            m_sendport = isendport;
        }
        /// <summary>
        /// port constructor
        /// </summary>
        /// <param name="ilistenport">the port to listen on</param>
        public UDPCommander(int ilistenport)
        {
            if (ilistenport < 0 || ilistenport > 65535)
                throw new ArgumentException("Port invalid", "ilistenport");
            m_listenport = ilistenport;
            m_sendport = ilistenport;
        }
        #endregion

        #region message send-back detection
        /// <summary>
        /// Determine if the byte array represents the last message sent
        /// </summary>
        /// <param name="bt">the byte array</param>
        private bool IsLastMessageSent(byte[] bt)
        {
            // Matches on exact length and content alone, not on sender, so an identical packet
            // from another host is also treated as our own echo.
            if(bt == null)
                throw new ArgumentNullException("bt");
            if (m_lastmessagesent == null)
                return false;
            if (m_lastmessagesent.Length != bt.Length)
                return false;
            for (int k = 0; k < m_lastmessagesent.Length; ++k)
            {
                if (m_lastmessagesent[k] != bt[k])
                    return false;
            }
            return true;
        }
        #endregion

        #region packet handling
        /// <summary>
        /// Define a delegate to handle a packet received
        /// </summary>
        public delegate void UDPPacketHandler(ReceivedPacketArgs ar);

        /// <summary>
        /// Raised when a new packet is received
        /// </summary>
        public event UDPPacketHandler PacketReceived
        {
            // Synchronized on an instance member locks this, not m_lock, so subscribing never
            // waits on a packet being handled.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_packetreceived += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_packetreceived -= value; }
        }

        public event UDPListener.PacketSentHandler PacketSent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_packetsent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_packetsent -= value; }
        }

        /// <summary>
        /// Accept last sent message as received message
        /// </summary>
        public bool AcceptLastSentMessage
        {
            get { return m_acceptlastsentmessage; }
            set { m_acceptlastsentmessage = value; }
        }

        /// <summary>
        /// Routes received packets to our handlers if any
        /// </summary>
        private void ReceivedPacketHandler(ReceivedPacketArgs ar)
        {
            // Subscribers run while m_lock is held, so sends from other threads wait for them; a
            // send from inside a handler re-enters the lock on the same thread. If a subscriber
            // throws, the exception is logged and the remaining handlers in the chain are skipped.
            lock (m_lock)
            {
                try
                {
                    //is this received data simply our last message sent? if so ignore it
                    if (!AcceptLastSentMessage && IsLastMessageSent(ar.Data))
                        return;

                    if (m_packetreceived != null)
                        m_packetreceived(ar);
                }
                catch (Exception xx)
                {
                    sollavex.sip.Log.E("ReceivedPacketHandler exception '{0}'", xx.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// true if started
        /// </summary>
        public bool Started
        {
            get { return (m_listener != null && m_listener.Started); }
        }

        /// <summary>
        /// Start the reader.
        /// </summary>
        public void Start(UDPPacketAccept pktaccept)
        {
            Restart(pktaccept);
        }

        /// <summary>
        /// stops the listener
        /// </summary>
        public void Stop()
        {
            // After Stop, Start creates a new listener because m_listener is null again.
            Dispose();
        }

        /// <summary>
        /// May be called if already started, with or without the same listen port. If the port matches then
        /// the same listener is used.
        /// </summary>
        /// <param name="pktaccept"></param>
        public void Restart(UDPPacketAccept pktaccept)
        {
            // The listener is kept only when the listen port is nonzero and equals its current
            // port. A kept listener also keeps its earlier PacketAccept and socket options, so
            // pktaccept and the option setters take effect only when a listener is created.
            lock (m_lock)
            {
                if (m_listener != null)
                {
                    //if the listen endpoint hasn't changed then leave it alone
                    if(m_listenport == 0 || m_listener.Port != m_listenport)
                    {
                        m_listener.StopListen();
                        m_listener.Dispose();
                        m_listener = null;
                    }
                }

                //recreate the listener
                if (m_listener == null)
                {
                    try
                    {
                        // Options are copied here once. If the constructor throws, m_listener
                        // stays null; if a later setter throws, a partly configured listener is
                        // kept.
                        m_listener = new UDPListener(m_listenport);
                        m_listener.PacketAccept = pktaccept;
                        m_listener.ReceivedPacket += new UDPListener.ReceivedPacketHandler(ReceivedPacketHandler);
                        m_listener.PacketSent += new UDPListener.PacketSentHandler(PacketSentHandler);
                        m_listener.DontFragment = m_dontfragment;
                        m_listener.EnableBroadcast = m_enablebroadcast;
                        m_listener.SendBufferSize = m_sendbuffersize;
                        m_listener.RecvBufferSize = m_recvbuffersize;
                        m_listener.UploadRateBps = m_uploadbps;
                    }
                    catch (Exception xx)
                    {
                        sollavex.sip.Log.E("Could not create listener. {0}", xx.Message);
                    }
                }
            }
        }

        private void PacketSentHandler(byte[] btadata, object state)
        {
            m_packetsent?.Invoke(btadata, state);
        }

        public void BroadcastPacket(byte[] bta, object state)
        {
            lock (m_lock)
                i_send(bta, IPAddress.Broadcast, state);
        }

        public void SendPacket(IPAddress ip, byte[] bta, object state)
        {
            lock (m_lock)
                i_send(bta, ip, state);
        }

        /// <summary>
        /// Only the latest non-empty message is remembered, so an echo of an earlier send gets
        /// through once another send follows; a null or empty send clears the record. The copy is
        /// taken before Send, so an echo arriving during the call is already recognized and the
        /// caller may reuse bta. While AcceptLastSentMessage is true the record is left unchanged.
        /// Sending before Start fails on the null listener and is only logged.
        /// </summary>
        private void i_send(byte[] bta, IPAddress ip, object state)
        {
            try
            {
                if (!AcceptLastSentMessage)
                {
                    //keep a copy of the last data message sent, in order to ignore receiving it back from our own broadcasts
                    if (bta == null || bta.Length <= 0)
                        m_lastmessagesent = null;
                    else
                    {
                        m_lastmessagesent = new byte[bta.Length];
                        Array.Copy(bta, m_lastmessagesent, bta.Length);
                    }
                }
                m_listener.Send(bta, new IPEndPoint(ip, m_sendport), state);
            }
            catch (Exception xx)
            {
                sollavex.sip.Log.E("i_rawsend exception '{0}'", xx.Message);
            }
        }

        /// <summary>
        /// Port to listen on
        /// </summary>
        public int ListenPort
        {
            // While a listener exists this reports the listener's port, not the configured value;
            // the setter takes effect only at the next Restart.
            get { return (m_listener != null) ? m_listener.Port : m_listenport; }
            set
            {
                if (value == m_listenport) return;
                if(value < 0 || value > 65535)
                    throw new ArgumentException("Invalid port.", "ListenPort");
                m_listenport = value;
            }
        }
        public int SendPort
        {
            get { return m_sendport; }
            set
            {
                if (value < 0 || value > 65535)
                    throw new ArgumentException("Invalid port.", "SendPort");
                // Read on every send, so a change applies to the next packet without a restart.
                m_sendport = value;
            }
        }
        /// <summary>
        /// Write-only; copied into a listener only when Restart creates one.
        /// </summary>
        public bool EnableBroadcast { set { m_enablebroadcast = value; } }
        public bool DontFragment { set { m_dontfragment = value; } }
        public int SendBufferSize { set { m_sendbuffersize = value; } }
        public int RecvBufferSize { set { m_recvbuffersize = value; } }
        public int UploadRateBps { set { m_uploadbps = value; } }
        public object LockObj { get { return m_lock; } }

        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                if (m_listener != null)
                {
                    m_listener.Dispose();
                    m_listener = null;
                }
            }
        }
    }
}
