/*
 * Defines small carriers for session traffic: a sent packet with its session and contact, a
 * received packet with its parse and creation time, and an outstanding request with a doubling
 * retransmission timer.
 */
using System;
using sollavex.net.udp;

namespace sollavex.sip
{
    public class SIPSentPacketEventArgs
    {
        public SIPSession Session;
		public SipUri	  ContactURI;
        public SipPacketBuilder Builder;

        public SIPSentPacketEventArgs(SIPSession sess, SipUri contacturi, SipPacketBuilder spb)
        {
            Session = sess;
            ContactURI = contacturi;
            Builder = spb;
        }
    }

    public class SIPReceivedPacket
    {
        public ReceivedPacketArgs Args;
        public SipPacketParser Parser;
        public bool SentTryingResponse = false;
        /// <summary>
        /// Set when this wrapper is created.
        /// </summary>
        public DateTime ReceivedTime = DateTime.Now;

        public SIPReceivedPacket(ReceivedPacketArgs ar, SipPacketParser spp)
        {
            Args = ar; Parser = spp;
        }
    }


    public class SIPRequest
    {
        public bool TryingReceived = false;

        private SipUri m_contacturi;
        private SipPacketBuilder m_spb;
        private DateTime m_expires = DateTime.Now;
        /// <summary>
        /// The constructor's ResetExpiry doubles this first, so the first expiry is 1 s. Each later
        /// ResetExpiry(true) gives 2, 4, 8, 16, 32 and then 64 s.
        /// </summary>
        private double m_expiryseconds = 0.5; //SEC
        public int Resends = -1;

        public SIPRequest(SipUri contacturi, SipPacketBuilder spb)
        {
            if (contacturi == null) throw new ArgumentNullException("contacturi");
            if (spb == null) throw new ArgumentNullException("spb");

            m_contacturi = contacturi;
            m_spb = spb;
            ResetExpiry();
        }

        public SipUri ContactUri
        {
            get { return m_contacturi; }
        }

        public SipPacketBuilder SPB
        {
            get { return m_spb; }
        }

        public SipRequestTypes RequestType
        {
            get { return m_spb.RequestType; }
        }

        public int CSeq
        {
            get { return m_spb.Dialogue.CSeq; }
        }

        public void ResetExpiry()
        {
            ResetExpiry(true);
        }

        /// <summary>
        /// ResetExpiry(false) restarts the timer with the current interval and does not back off.
        /// </summary>
        public void ResetExpiry(bool bnextexpiry)
        {
            if (bnextexpiry)
                m_expiryseconds *= 2;
            
            m_expires = System.DateTime.Now.AddSeconds(m_expiryseconds);
        }

        public bool CanResend
        {
            get 
            {
                // Resending stops once a Trying has been received, or once the reset that lifts
                // the interval from 32 to 64 s has happened.
                return (!TryingReceived) && (m_expiryseconds <= 32);
            }
        }

        public bool IsExpired
        {
            get { return System.DateTime.Now > m_expires; }
        }
    }
}
