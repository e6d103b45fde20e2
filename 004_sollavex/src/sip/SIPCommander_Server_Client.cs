/*
 * Keeps the commander's sessions in a list sorted by the session type's default ordering. Lookups,
 * inserts and removals therefore use binary search under one lock. Enumeration hands out a
 * snapshot, so callers may change the collection while walking it. The same class tracks SUBSCRIBE
 * rates per source address to decide blocking. LoginParams carries a client login's options from
 * SetLogin to its session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace sollavex.sip
{
    public class SIPSessionCollection<T> : System.Collections.IEnumerable where T : SIPSession, new()
    {
        private ISIPCommander m_sipcommander;
        private object m_lock_collection = new object();
        private List<T> m_sessions_collection = new List<T>();
        /// <summary>
        /// Statistics per source address. An entry is added on first lookup, and nothing in this
        /// class removes one.
        /// </summary>
        private Dictionary<IPAddress, DOSStats> mDOS = new Dictionary<IPAddress, DOSStats>();

        public SIPSessionCollection(ISIPCommander sipcommander)
        {
            m_sipcommander = sipcommander;
        }

        public void RemoveSession(T sipsess)
        {
            lock (m_lock_collection)
            {
                // BinarySearch uses T's default comparer, so the list must stay sorted by it.
                // Every insert in this class goes to ~index to keep that order.
                int idx = m_sessions_collection.BinarySearch(sipsess);
                if (idx >= 0)
                {
                    T ssessEnded = m_sessions_collection[idx];
                    // OnTerminate is called before the removal, while the collection lock is held.
                    ssessEnded.OnTerminate();
                    m_sessions_collection.RemoveAt(idx);
                    Log.I("Session {0} removed from collection", sipsess.Dialogue.CallID);
                }
                else
                    Log.I("Session {0} not found in collection", sipsess.Dialogue.CallID);
            }
        }

        public int Count
        {
            get
            {
                int cnt;
                lock (m_lock_collection)
                {
                    cnt = m_sessions_collection.Count;
                }
                return cnt;
            }
        }

        public T this[int idx]
        {
            get
            {
                T elem;
                lock (m_lock_collection)
                    elem = m_sessions_collection[idx];
                return elem;
            }
        }

        public T GetSession(SipDialogue sipdiag, bool bonlyexisting)
        {
            lock (m_lock_collection)
            {
                // A throwaway session that carries only the dialogue serves as the search key. For
                // lookups to match, the ordering must depend on the dialogue.
                T sesstmp = new T();
                sesstmp.m_dialogue = sipdiag;
                int index = m_sessions_collection.BinarySearch(sesstmp);
                if (index >= 0)
                    sesstmp = m_sessions_collection[index];
                else
                {
                    // With bonlyexisting set, the probe is discarded and null is returned.
                    // Otherwise the probe becomes the new session.
                    if (bonlyexisting)
                        return null;
                    if (sipdiag != null)
                        sesstmp.m_dialogue = new SipDialogue(0, SipRequestTypes.UNKNOWN, sipdiag.CallID);
                    sesstmp.m_sipcommander = m_sipcommander;
                    // ~index is the insertion point BinarySearch reports for a missing item, which
                    // keeps the list sorted. OnConstruct runs only after insertion, with the lock
                    // still held.
                    m_sessions_collection.Insert((~index), sesstmp);
                    sesstmp.OnConstruct();
                }

                return sesstmp;
            }
        }

        public T CreateSession(SipSessionTypes stype)
        {
            // Builds a session with an empty dialogue but does not add it. The caller must pass it
            // to AddSession.
            T sess = new T();
            sess.SessionType = stype;
            sess.m_sipcommander = m_sipcommander;
            sess.m_dialogue = new SipDialogue();
            sess.OnConstruct();
            return sess;
        }

        public bool AddSession(T sess)
        {
            lock (m_lock_collection)
            {
                if (sess.m_dialogue == null)
                    sess.m_dialogue = new SipDialogue();

                // Returns false without inserting when an equal session is already present.
                int index = m_sessions_collection.BinarySearch(sess);
                if (index >= 0)
                    return false;
                m_sessions_collection.Insert((~index), sess);
                return true;
            }       
        }

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            System.Collections.IEnumerator list;
            lock (m_lock_collection)
            {
                // Copies the list under the lock and enumerates the copy. Walkers can therefore
                // add or remove sessions mid-loop, and they see only the state at the start.
                List<T> list2 = new List<T>(m_sessions_collection.Count);
                list2.AddRange(m_sessions_collection);
                list = list2.GetEnumerator();
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Because this is a struct, every read from mDOS is a copy. Changes take effect only when
        /// written back.
        /// </summary>
        struct DOSStats
        {
            public IPAddress ipkey;
            public double subscribes;
            public DateTime firstSubscribeDT;
            public DateTime lastSubscribeDT;
            public DateTime unblockDT;
            public bool blocked;
        }

        public bool DOS_IsIPBlocked(IPEndPoint ep)
        {
            DOSStats stats;
            // An unknown address gets a new entry and reads as unblocked. This check does not
            // count an attempt.
            return DOS_findEP(ep, out stats) && DOS_ShouldBlock(stats);
        }

        bool DOS_findEP(IPEndPoint ep, out DOSStats stats)
        {
            if(!mDOS.TryGetValue(ep.Address, out stats))
            {
                stats.ipkey = ep.Address;
                stats.firstSubscribeDT = stats.lastSubscribeDT = DateTime.Now;
                stats.subscribes = 0;
                stats.blocked = false;
                mDOS.Add(ep.Address, stats);
            }
            return true;
        }

        bool DOS_ShouldBlock(DOSStats stats)
        {
            TimeSpan ts = DateTime.Now - stats.firstSubscribeDT;
            // The rate is attempts beyond the first two, per minute since the first attempt, plus
            // one minute. For example, 25 attempts after 0.5 min give 23 / 1.5 ≈ 15.3, which is
            // above 10, so the address is blocked. With no further attempts, 23 / 2.3 reaches 10
            // at 1.3 min and the address is unblocked.
            double rate = (stats.subscribes - 2) / (ts.TotalMinutes + 1);
            if (rate > 10 && !stats.blocked)
            {
                stats.blocked = true;
                Log.I("IP {2} blocked due to excessive subscr. attempts.  {0} / {1}", stats.subscribes, ts.TotalMinutes, stats.ipkey.ToString());
            }
            else if (rate <= 10 && stats.blocked)
            {
                stats.blocked = false;
                Log.I("IP {0} Unblocked.", stats.ipkey.ToString());
            }

            // Written back because stats is a copy of the stored entry.
            mDOS[stats.ipkey] = stats;

            return stats.blocked;
        }

        public bool DOS_IsBlockingSubscribe(IPEndPoint ep)
        {
            DOSStats stats;
            DOS_findEP(ep, out stats);
            // Records one attempt, then evaluates with that attempt included.
            stats.lastSubscribeDT = DateTime.Now;
            stats.subscribes += 1;
            return DOS_ShouldBlock(stats);
        }
    }

    public class LoginParams
    {
        public string _user;
        public string _pin;
        public string _event;
        public string _useragent;
        public string _client_session_name;

        public int _expires;

        public IPAddress _destip;
        public IPAddress _tunnelip;
        public IPAddress _destip_extern;

        public int _destport;
        public int _slaveport;
        public int _tunnelport;

        public bool _usetunnel;
        public bool _useprovisioning;
        public bool _useExternalHost = false;

        public string _tunnelpass;
        public string _dialPlanOwnPrefix;
        public string _provisioningURL;

        public int _bridgeID = 0;

        public sollavex.assistant.DelegateVoidSIPSession dlgtServerDisconnected;

        /// <summary>
        /// A field-by-field shallow copy. IP addresses and the delegate are shared with the
        /// original.
        /// </summary>
        public LoginParams Clone()
        {
            LoginParams lps = new LoginParams();
            lps._client_session_name = _client_session_name;
            lps._user = _user;
            lps._pin = _pin;
            lps._event = _event;
            lps._useragent = _useragent;
            lps._expires = _expires;
            lps._destip = _destip;
            lps._destip_extern = _destip_extern;
            lps._useExternalHost = _useExternalHost;
            lps._tunnelip = _tunnelip;
            lps._destport = _destport;
            lps._tunnelport = _tunnelport;
            lps._slaveport = _slaveport;
            lps._usetunnel = _usetunnel;
            lps._tunnelpass = _tunnelpass;
            lps._dialPlanOwnPrefix = _dialPlanOwnPrefix;
            lps._useprovisioning = _useprovisioning;
            lps._provisioningURL = _provisioningURL;
            lps._bridgeID = _bridgeID;
            lps.dlgtServerDisconnected = dlgtServerDisconnected;
            return lps;
        }

        public void Check()
        {
        }
    }
}
