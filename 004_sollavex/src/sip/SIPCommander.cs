/*
 * Runs a SIP signalling stack over a UDP listener on one background worker thread. Start tears
 * down any earlier worker and listener, creates a new listener, then starts WorkThreadProc. Every
 * 10 ms the worker expires or renews sessions, pumps the transport, hands each received packet to
 * its session, flushes queued sends, drives keep-alives and resends, and runs logins queued by
 * SetLogin. Incoming requests are vetted before a session sees them, and a rejected request gets
 * an error response. Whole-collection walks are serialised by m_lock_sessions, while packet
 * parsing and session lookup are serialised by m_lock_commander.
 */
using System;
using sollavex.net.udp;
using sollavex.net.hlps;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace sollavex.sip
{
    public class SIPCommander<T> : ISIPCommander, IDisposable where T: SIPSession, new()
    {
        #region	FIELDS
        /// <summary>
        /// Static per closed generic type, so each distinct T has its own instance. Construct
        /// overwrites it, so the most recently constructed commander wins.
        /// </summary>
        private static SIPCommander<T> mInst = null;

        SIPSessionCollection<T>	m_sessions_commander;

		IPAddress		m_listenerip = IPAddress.None;
		int				m_listenerport;

        /// <summary>
        /// Created by Start or RestartTransport and cleared by Stop. While it is null the worker
        /// skips all session work.
        /// </summary>
        public UDPListener m_transport;

        Thread			m_workthread;
        

        /// <summary>
        /// The stopping side sets m_bStopThread and the worker polls it. Only the worker sets
        /// m_bexited, as its last step, and StopWorkThread spins on that flag.
        /// </summary>
        bool m_bStopThread;
        bool m_bexited;
        bool m_logpackets;
        bool m_enablecompression;
        bool m_enableencryption;
        bool m_singlesession;
        /// <summary>
        /// Counted in worker iterations of about 10 ms each, not in milliseconds. The default 400
        /// lets the worker drain sessions for roughly 4 s after a stop request, and StopWorkThread
        /// waits 100 iterations more before aborting.
        /// </summary>
        public int MaxGracePeriod = 400;
        int m_maxconsecutivepackets = 8;
        /// <summary>
        /// Counts datagrams that parsed but carried no dialogue. DebugListSessions reports the
        /// total.
        /// </summary>
        public int mBadPackets = 0;

        /// <summary>
        /// Held for whole-collection walks so that sweeps, lookups by name and ending sessions do
        /// not interleave. The collection itself only locks each individual call.
        /// </summary>
        object m_lock_sessions = new object();

        /// <summary>
        /// Serialises parsing, session lookup and request checks across incoming packets.
        /// </summary>
        object m_lock_commander = new object();

        /// <summary>
        /// Pending logins keyed by client session name. SetLogin fills it from any thread and the
        /// worker drains it, both under loginLock.
        /// </summary>
        Dictionary<string, LoginParams> mLoginPrms = new Dictionary<string, LoginParams>();
        readonly object loginLock = new object();

        int mSessionTimeoutSec = 91;
        int mKeepAliveInterval = 15;
        #endregion

        #region	CONSTRUCTOR
        public SIPCommander()
        {
            Construct();
        }

        public SIPCommander(int ilistenerport)
        {
            Construct();
            m_listenerport = ilistenerport;
        }


        /// <summary>
        /// Shared by both constructors. The collection gets a back-reference to this commander, and
        /// this instance becomes the static Inst.
        /// </summary>
        void Construct()
        {
            m_sessions_commander = new SIPSessionCollection<T>(this);
            SIPCommander<T>.Inst = this;
        }
        #endregion

        #region ISIPCommander Members
        public static ISIPCommander Inst
        {
            get { return mInst; }
            // The setter casts, so assigning an ISIPCommander that is not this exact
            // SIPCommander<T> throws InvalidCastException.
            set { mInst = (SIPCommander<T>)value; }
        }


        public SIPSessionCollection<T> Sessions
        {
            get { return m_sessions_commander; }
        }

        public IPAddress ListenerIP
        {
            get { return m_listenerip; }
            set { m_listenerip = value; }
        }
        
        public int ListenerPort
        {
            // Once the transport is started, its ListenPort is reported instead of the configured
            // m_listenerport.
            get 
            {
                if(m_transport != null && m_transport.Started)
                    return m_transport.ListenPort;
                return m_listenerport; 
            }
            set { m_listenerport = value; }
        }

        public void Start()
        {
            // Stopping first means a repeated Start replaces the worker and disposes the old
            // listener, so two never run at once.
            Stop();
            try
            {
                if (m_transport == null)
                {
                    m_transport = UDPListener.CreateNewListener(m_listenerport);
                }

                if (m_transport != null)
                {
                    // May throw away the listener just created and build another one when the
                    // first reports no usable listen port.
                    RestartTransport(UDPPacketAccept.AcceptAll);
                }
            }
            catch (System.Exception sexe)  
            {
                Log.E(sexe.ToString());
            }

            // The worker starts even if creating the listener threw. Its m_transport.Init call
            // then fails and is logged, and each iteration skips work while the transport is null.
            StartWorkThread();
        }

        public void Stop()
        {
            // The worker is stopped even when Start could not make a listener.
            StopWorkThread(5000);
            // Only a started listener is disposed. The reference is cleared in both cases, so the
            // next Start builds a new one.
            if (m_transport != null)
            {
                try
                {
                    if(m_transport.Started)
                        m_transport.Dispose();
                    m_transport = null;
                }
                catch (System.Exception sexe)  
                {
                    Log.E(sexe.ToString());
                }

            }
        }

        public void RestartTransport(UDPPacketAccept pktaccept)
        {
            if (m_transport != null)
            {
                // A listen port of 0, or one that differs from Port, is treated as unusable. The
                // listener is then stopped, disposed and rebuilt from m_listenerport.
                if (m_transport.ListenPort == 0 || m_transport.Port != m_transport.ListenPort)
                {
                    m_transport.StopListen();
                    m_transport.Dispose();
                    m_transport = null;
                }
            }
            if (m_transport == null)
                m_transport = UDPListener.CreateNewListener(m_listenerport);
        }


        public void TriggerThreadShutdown()
        {
            // Only raises the flag and does not wait, unlike Stop. The worker drains sessions and
            // exits on its own while the transport stays open.
            if (m_workthread == null)
                return;
            m_bStopThread = true;
        }

        private void StopWorkThread(int mstimeout)
        {
            if (m_workthread == null)
                return;

            try
            {
                m_bStopThread = true;
                // sleeptime counts 10 ms polls. With the default MaxGracePeriod of 400, the thread
                // is aborted on poll 501, about 5 s in, which outlasts the worker's own
                // 400-iteration drain.
                int sleeptime = 0;
                while (!m_bexited)
                {
                    if (sleeptime > MaxGracePeriod+100)
                    {
                        // Thread.Abort is used only when the worker has not set m_bexited within
                        // the allowance.
                        m_workthread.Abort();
                        break;
                    }
                    Thread.Sleep(10);
                    sleeptime++;
                }

                // Cleared even after an abort, so a later call returns at once.
                m_workthread = null;
            }
            catch (System.Exception sexe)  
            {
                Log.E(sexe.ToString());
            }
        }

        private void StartWorkThread()
        {
            try
            {
                // Both flags are reset before the thread starts, so StopWorkThread cannot see a
                // stale exit left by the previous worker.
                m_bStopThread = false;
                m_bexited = false;

                m_workthread = new Thread(new ThreadStart(WorkThreadProc));
                m_workthread.Start();
            }
            catch (System.Exception sexe)  
            {
                Log.E(sexe.ToString());
            }
        }

        public bool IsStackThreadAlive
        {
            // Reflects only the stop flag. It turns false as soon as a stop is requested, even
            // while the worker is still draining sessions.
            get { return !m_bStopThread; }
        }

        private void WorkThreadProc()
        { 
            Log.I("Worker thread started.");

            try
            {
                // Init runs on the worker thread before the loop. A failure is logged and the loop
                // still runs.
                m_transport.Init();
            }
            catch (System.Exception sexe)  
            {
                Log.E(sexe.ToString());
            }

            // A countdown that moves only after a stop request, so until then the loop runs
            // without end.
            int sleeptimelast = MaxGracePeriod;
            while (sleeptimelast> 0)
            {
                try
                {
                    if (m_bStopThread)
                    {
                        // True only on the first iteration after the stop request. Sessions are
                        // therefore asked to end once, and later iterations give them time to
                        // finish pending sends and receives.
                        if (sleeptimelast == MaxGracePeriod)
                        {
                            SafeEndAllSessions();
                            Log.I("Thread Exiting. Performing any pending send/receive's");
                        }

                        lock (m_lock_sessions)
                        {
                            // Once the collection is empty, the countdown is forced to 1. The
                            // decrement below then reaches 0, this iteration's work still runs,
                            // and the loop ends.
                            if (m_sessions_commander.Count == 0)
                                sleeptimelast = 1;
                        }
                        sleeptimelast -= 1;
                    }

                    const double debuginterval = 15;

                    // lastDebugSessionDT is static, so the 15 s listing interval is shared by
                    // every commander with the same T.
                    if ((DateTime.Now - lastDebugSessionDT).TotalSeconds > debuginterval)
                    {
                        lastDebugSessionDT = DateTime.Now;
                        DebugListSessions();
                    }

                    // Each iteration runs in this order: expire or renew sessions, call the
                    // OnIteration hook, receive and dispatch packets and flush lazy sends, check
                    // keep-alives and resends, then run the logins queued since the last pass.
                    if (m_transport != null)
                    {
                        KillOrRenewExpiredSessions();
                        OnIteration();
                        DoSendReceive();
                        AllSessionsOperations();
                        ExecuteClientLogin();
                    }

                    // This sleep sets the pace for every count measured in iterations, including
                    // MaxGracePeriod.
                    System.Threading.Thread.Sleep(10);
                }
                catch (System.Exception sexe)  
                {
                    // Exceptions are caught per iteration, so one failure never ends the loop or
                    // skips setting m_bexited.
                    Log.E(sexe.ToString());
                }
            }

            m_bexited = true;
        }

        /// <summary>
        /// Packets are processed synchronously on the worker thread, one at a time, in the order
        /// the transport collected them.
        /// </summary>
        private void DoSendReceive()
        {
            if (m_transport != null)
            {
                // Iteration lets the transport do its socket work. The packets it gathered are
                // then dispatched and the list is cleared, so none is handled twice.
                m_transport.Iteration();

                if (m_transport.GetReceivedPackets != null)
                {
                    foreach (ReceivedPacketArgs rpa in m_transport.GetReceivedPackets)
                        ProcessIncomingPacket(rpa);

                    m_transport.GetReceivedPackets.Clear();
                }

                DoLazySenders();
            }
        }


       

        #endregion

        /// <summary>
        /// Called once per worker iteration while a transport exists, after the expiry sweep and
        /// before packet handling. It is empty here and meant to be overridden.
        /// </summary>
        public virtual void OnIteration()
        {
        }


        public void AllSessionsOperations()
        {
            // Each session checks its own keep-alive and its outstanding requests for resending.
            lock (m_lock_sessions)
            {
                foreach (T sipsess in m_sessions_commander)
                {
                    sipsess.CheckKeepAlive();

                    sipsess.CheckResendRequests();
                }
            }
        }


        #region ISIPCommander Members
        /// <summary>
        /// The sweep relies on SessionState values being ordered, with Disconecting as the dividing
        /// state.
        /// </summary>
        public void KillOrRenewExpiredSessions()
        {
            string sfore="";
            lock (m_lock_sessions)
            {
                // Removing a session inside the loop is allowed because the collection enumerates
                // a snapshot copy.
                foreach (T session in m_sessions_commander)
                {
                    sfore = "";
                    try
                    {
                        // States past Disconecting, or Disconecting that has timed out, are
                        // removed. An earlier state that timed out is ended and marked
                        // SessionTimeout. Client sessions near or past expiry are renewed or
                        // ended. Other sessions are ended only once fully expired.
                        if (session.State > SessionState.Disconecting ||
                            (session.State == SessionState.Disconecting && session.HasTimedOut()))
                        {
                            m_sessions_commander.RemoveSession(session);
                        }
                        else if (session.HasTimedOut() && session.State < SessionState.Disconecting)
                        {
                            session.EndSession();
                            session.ChangeState(SessionState.SessionTimeout);
                        }
                        else if (session.SessionType == SipSessionTypes.ClientSession)
                        {
                            if (session.AutoResubscribe)
                            {
                                // Renewal starts before actual expiry: the same session goes back
                                // to Connecting and sends a new authorising SUBSCRIBE.
                                if (session.IsExpired || session.IsNearExpired)
                                {
                                    session.ChangeState(SessionState.Connecting);
                                    session.SendAuthorizingSubscribe();
                                }
                            }
                            else if (session.IsExpired || session.IsNearExpired)
                            {
                                session.EndSession();
                                session.ChangeState(SessionState.SessionExpired);
                            }
                        } else if (session.IsExpired && session.State < SessionState.Disconecting)
                        {
                            session.EndSession();
                            session.ChangeState(SessionState.SessionExpired);
                        }
                    }
                    catch (Exception e)
                    {
                        // The try is per session, so one failing session does not stop the sweep
                        // of the rest.
                        Log.E("logmsg before Exception [{0}]", sfore);
                        Log.E(e.ToString());
                    }
                }
            }
        }

        static DateTime lastDebugSessionDT = DateTime.Now;

        public void DebugListSessions()
        {
            Log.I(" - Bad Packets skiped =" + mBadPackets.ToString());
            Log.I(" - Session count=" + Sessions.Count.ToString());

            // Enumerates a snapshot, and each entry has its own try, so one failing session does
            // not cut the listing short.
            foreach (SIPSession ss in Sessions)
            {
                try
                {
                    string user = ss.User == null ? "(null)" : ss.User;
                    string desip = ss.DestinationIP == null ? "(null)" : ss.DestinationIP.ToString();
                    Log.I("     - " + user + "@" + desip + ":" + ss.UserAgent + " " + ss.DestinationPort + " " + ss.Dialogue.CallID + " " + ss.State + " " + ss.AutoResubscribe + ss.IsExpired + ss.IsNearExpired);

                    // Tunnel details are logged only when the session has login parameters with
                    // tunnelling on.
                    if (ss.Conf != null && ss.Conf._usetunnel)
                        Log.I("     - .. TunnelInfo(" + ss.Conf._slaveport + "->" + ss.Conf._tunnelip + ":" + ss.Conf._tunnelport + ")");
                }
                catch (Exception ex)
                {
                    Log.E(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Gives every session a chance to transmit queued output. It runs after incoming packets
        /// in each iteration.
        /// </summary>
        public void DoLazySenders()
        {
            lock (m_lock_sessions)
            {
                foreach (T ss in m_sessions_commander)
                {
                    ss.LazySendTransmit();
                }
            }
        }

        public bool LogPackets
        {
            get
            {
                return m_logpackets;
            }
            set
            {
                m_logpackets = value; 
            }
        }

        public bool EnableCompression
        {
            get {  return m_enablecompression; }
            set {  m_enablecompression = value; }
        }

        public bool EnableEncryption
        {
            get { return m_enableencryption; }
            set { m_enableencryption = value; }
        }

        public bool SingleSession
        {
            get { return m_singlesession; }
            set { m_singlesession = value; }
        }

        public int MaxConsecutivePackets
        {
            get { return m_maxconsecutivepackets; }
            set { m_maxconsecutivepackets = value; }
        }

        #endregion
        
        private SipPacketBuilder RejectPacket(SipPacketParser spp, SipResponseCodes src, SIPSession sipsess)
        {
            // Every logged field is guarded, so the log line cannot throw for a packet that lacks
            // a dialogue or a From header.
            Log.I("RejectOutOfSession:{3}:CSEQ:{0},RESP:{1},FROM:{2}", spp.Dialogue != null ? spp.Dialogue.CSeq.ToString() : "?", spp.Dialogue != null ? spp.Dialogue.RequestType.ToString() : "?", spp.From != null ? spp.From.ToString() : "?", spp.Dialogue != null ? spp.Dialogue.CallID : "?");
            SipPacketBuilder spb = new SipPacketBuilder();
            // The response mirrors the request: Via and the dialogue are copied, From and To are
            // swapped, and the request's To also becomes the Contact.
            spb.IsResponse = true;
            if (spp.Headers.Contains(MIMEHeaderName.Via))
                spb.Headers[MIMEHeaderName.Via].CopyFrom(spp.Headers[MIMEHeaderName.Via]);
            spb.Dialogue = new SipDialogue(spp.Dialogue);
            spb.Dialogue.RequestType = spp.RequestType;
            spb.Contact = spp.To;
            spb.From = spp.To;
            spb.To = spp.From;
            spb.ResponseCode = src;

            //Copy EVENT header if present
            if (spp.Headers.Contains(MIMEHeaderName.Event))
                spb.Headers[MIMEHeaderName.Event].Value = spp.Headers[MIMEHeaderName.Event].Value;

            // Sent only when a session exists, because the destination endpoint comes from it. For
            // a null session the builder is still built and returned, but nothing goes out.
            if (sipsess != null)
            {
                // The session updates its destination from the new Contact and returns the
                // endpoint to send to.
                System.Net.IPEndPoint ep = sipsess.UpdateDestinationEndpoint(spb.Contact, spb);
                SendPacket(spp.Contact, spb, null, ep);
            }
            return spb;
        }

        /// <summary>
        /// Returns OK when the request may reach a session, otherwise the code to reject it with.
        /// On success sipsess, passed by ref, holds the session to use, which may have been created
        /// here.
        /// </summary>
        private SipResponseCodes CheckRequestPacket(SipPacketParser spp, ref T sipsess)
        {
            if (spp.RequestType == SipRequestTypes.SUBSCRIBE)
            {
                // A SUBSCRIBE must carry an Authentication_Info value that, passed with the
                // Call-ID through Crypter.RC2Decrypt, equals a fixed marker string. Otherwise it
                // is refused as Forbidden.
                if (!spp.Headers.Contains(MIMEHeaderName.Authentication_Info))
                    return SipResponseCodes.Forbidden;

                // A SUBSCRIBE that carries Proxy_Authorization for a dialogue with no session is
                // refused.
                if (spp.Headers.Contains(MIMEHeaderName.Proxy_Authorization) && sipsess == null)
                {
                    if (spp.Headers.Contains(MIMEHeaderName.Proxy_Authorization))
                        return SipResponseCodes.Forbidden;
                }

                if (Crypter.RC2Decrypt(spp.Headers[MIMEHeaderName.Authentication_Info].Value, spp.Dialogue.CallID) != "3CXCA:8.0,PROTO:2.0")
                    return SipResponseCodes.Forbidden;

                // Only a SUBSCRIBE that passed the checks above may create a session for an
                // unknown dialogue.
                if (sipsess == null)
                    sipsess = m_sessions_commander.GetSession(spp.Dialogue, false);

                if (sipsess == null)
                {
                    Log.E("Error creating session: {0}", spp.Dialogue.CallID);
                    return SipResponseCodes.Internal_Server_Error;
                }
            }

            else if (sipsess == null)
            {
                // SingleSession is passed as bonlyexisting. With it off, another request creates a
                // session for an unknown dialogue. With it on, that request gets Not_Acceptable.
                sipsess = m_sessions_commander.GetSession(spp.Dialogue, m_singlesession);
                if (sipsess == null)
                    return SipResponseCodes.Not_Acceptable;
            }
            return SipResponseCodes.OK;
        }

        private void ProcessIncomingPacket(object stateinfo)
        {
            try
            {
                ReceivedPacketArgs pkt = (ReceivedPacketArgs)stateinfo;

                SipPacketParser spp = null;

                T sipsess = default(T);
                SipResponseCodes rcode;
                lock (m_lock_commander)
                {
                    try 
                    {
                        try
                        {
                            // A datagram the parser cannot read is dropped without being counted
                            // as a bad packet.
                            spp = new SipPacketParser(pkt.Data);
                        }
                        catch
                        {
                            return;
                        }

                        // A packet that parsed but has no dialogue is counted in mBadPackets and
                        // dropped.
                        if (spp.Dialogue == null)
                        {
                            mBadPackets++;
                            return;
                        }

                        if (LogPackets)
                        {
                            Log.X("-Received  ------------------------------------");
                            foreach (string sline in spp.DumpLogLines)
                                Log.X(sline);
                            Log.X(".");
                        }
                    }
                    catch (SipException sipexc)
                    {
                        Log.E("SipException: {0}", sipexc.Message);
                        return;
                    }
                    // This lookup only finds existing sessions. A response for an unknown dialogue
                    // therefore leaves sipsess null and is ignored below, while a request may
                    // still get a session from CheckRequestPacket.
                    sipsess = m_sessions_commander.GetSession(spp.Dialogue, true);

                    if (!spp.IsResponse)
                    {
                        rcode = CheckRequestPacket(spp, ref sipsess);
                        if (rcode != SipResponseCodes.OK)
                        {
                            RejectPacket(spp, rcode, sipsess);
                            return;
                        }
                    }

                }
                // The session handles the packet after m_lock_commander is released, so only
                // parsing, lookup and the checks are serialised.
                if (sipsess != null)
                    sipsess.ProcessIncomingPacket(pkt, spp);
            }
            catch (Exception e) 
            {
                Log.E("{0}: {1} - {2}", e.GetType().Name, e.Message, e.StackTrace);
            }
        }

        public void SendPacket(SipUri contacturi, SipPacketBuilder spb, object state, IPEndPoint destEP)
        {
            // Without a transport the call does nothing, and no error is raised.
            if (m_transport != null)
            {
                byte[] data = spb.EncodePacket();
                m_transport.Send(data, destEP, state);

                if (LogPackets)
                {
                    // Logging failures are swallowed, including a null destEP, so they never
                    // affect the send that has already happened.
                    try 
                    {
                        Log.X("--- Sending packet to {0}:{1}:{2}:{3}", destEP.Address.ToString(), destEP.Port, spb.Contact.ToString(), spb.Dialogue.CallID);
                        using (System.IO.StringReader sr = new System.IO.StringReader(spb.LastPacketEncoded))
                        {
                            string sline;
                            while ((sline = sr.ReadLine()) != null)
                                Log.X(sline);
                        }
                        Log.X(".");
                    }
                    catch { }
                }
            }
        }

        public void SafeEndAllSessions()
        {
            // Sessions are asked to end but stay in the collection. Removing them is left to
            // KillOrRenewExpiredSessions.
            try {
                Log.I("Ending All sessions..");
                lock (m_lock_sessions)
                {
                    foreach (T sipsess in m_sessions_commander)
                        SafeEndSession(sipsess);
                }
            }
            catch (System.Exception sexe)  
            {
                Log.E(sexe.ToString());
            }
        }

        public void KillAllSessions()
        {
            // Removes every session at once through RemoveSession, which calls OnTerminate,
            // without a graceful end.
            lock (m_lock_sessions)
            {
                foreach (T sipsess in m_sessions_commander)
                    TerminateSession(sipsess);
            }
        }

        public void SafeEndSession(SIPSession sipsess)
        {
            // AutoResubscribe is cleared first, so the expiry sweep ends this session instead of
            // renewing it.
            sipsess.AutoResubscribe = false;
            sipsess.EndSession();
        }

        public void TerminateSession(SIPSession sipsess)
        {
            m_sessions_commander.RemoveSession(sipsess as T);
        }

        public void Dispose()
        {
            Stop();
        }

        public void SetLogin(LoginParams newlogin)
        {
            lock (loginLock)
            {
                // Options are normalised in dependency order. External host needs _destip_extern,
                // the tunnel needs external host, a tunnel always targets the loopback address,
                // and external host without a tunnel sends to _destip_extern. Example: external
                // host on, _destip_extern null and tunnel on ends with both flags off and _destip
                // unchanged.
                if (newlogin._useExternalHost && newlogin._destip_extern == null)
                    newlogin._useExternalHost = false;

                if (!newlogin._useExternalHost)
                    newlogin._usetunnel = false;

                if (newlogin._usetunnel)
                    newlogin._tunnelip = IPV4Helpers.IPFromHostOrIP("127.0.0.1");

                if (newlogin._useExternalHost && !newlogin._usetunnel && newlogin._destip_extern != null)
                    newlogin._destip = newlogin._destip_extern;

                // Keyed by session name, so a second SetLogin for the same name before the
                // worker's next pass replaces the first. The caller's object is stored and
                // modified in place.
                this.mLoginPrms[newlogin._client_session_name] = newlogin;
            }
        }

        void ExecuteClientLogin()
        {
            lock (loginLock)
            {
                // Runs on the worker thread. The queue is cleared only after every login has run,
                // and SetLogin blocks on loginLock meanwhile.
                foreach (KeyValuePair<string, LoginParams> prm in this.mLoginPrms)
                {
                    DoLogin(prm.Value);
                }
                this.mLoginPrms.Clear();
            }
        }

        void DoLogin(LoginParams newlogin)
        {
            try {
                // Earlier sessions with the same name are ended gracefully. They remain in the
                // collection until the sweep removes them.
                EndClientSessionsWithName(newlogin._client_session_name);

                SipPacketBuilder spb = new SipPacketBuilder();

                spb.RequestType = SipRequestTypes.SUBSCRIBE;

                // CreateSession does not add the session. AddSession below does, after expiry,
                // state and Conf are set, and only then is the SUBSCRIBE sent.
                T sipsess = m_sessions_commander.CreateSession(SipSessionTypes.ClientSession);

                if (sipsess != null)
                {
                    sipsess.ExpiryPeriod = newlogin._expires;

                    sipsess.SetExpires(newlogin._expires);

                    sipsess.ChangeState(SessionState.Connecting);
                    sipsess.Conf = newlogin;
                    m_sessions_commander.AddSession(sipsess);
                    sipsess.SendAuthorizingSubscribe();
                }
            }
            catch (System.Exception sexe)  
            {
                Log.E(sexe.ToString());
            }
 
        }

        public int EndClientSessionsWithName(string name)
        {
            int cnt = 0;
            lock (m_lock_sessions)
            {
                foreach (T sipsess in m_sessions_commander)
                {
                    // Only sessions at or before Connected in state order are ended and counted.
                    // Sessions already disconnecting are left alone.
                    if (sipsess.SessionName == name &&
                        sipsess.State <= SessionState.Connected)
                    {
                        this.SafeEndSession(sipsess);
                        cnt++;
                    }
                }
            }
            return cnt;
        }

        public bool IsClientConnected(string name)
        {
            lock (m_lock_sessions)
            {
                foreach (T sipsess in m_sessions_commander)
                {
                    if (sipsess.State == SessionState.Connected &&
                        sipsess.SessionName == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsClientConnecting(string name)
        {
            lock (m_lock_sessions)
            {
                foreach (T sipsess in m_sessions_commander)
                {
                    // Connecting means strictly between SessionTimeout and Connected in
                    // SessionState order.
                    if (sipsess.State > SessionState.SessionTimeout &&
                        sipsess.State < SessionState.Connected &&
                        sipsess.SessionName == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public T FindClientSession(string sesname)
        {
            lock (m_lock_sessions)
            {
                // Returns the first session with that name in the collection's sorted order,
                // whatever its state, or null if none matches.
                foreach (T sipsess in m_sessions_commander)
                {
                    if (sipsess.SessionName == sesname)
                    {
                        return sipsess;
                    }
                }
            }
            return default(T);
        }

        public int SessionTimeout
        {
            get
            {
                return mSessionTimeoutSec;
            }
            set
            {
                mSessionTimeoutSec = value;
            }
        }

        public int KeepAliveInterval
        {
            get
            {
                return mKeepAliveInterval;
            }
            set
            {
                mKeepAliveInterval = value;
            }
        }
    }
}
