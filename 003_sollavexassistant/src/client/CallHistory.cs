/*
 * Turns connection notifications for the user's own extension into call-history entries.
 * CallUpdate is the only entry point. Under a lock, it caches each connection by call ID on Add or
 * Update and copies the dialled party and a make-call flag from the cached copy into each newer
 * one. When a DeletedRecord arrives for a cached call, it picks missed, inbound or outbound from
 * the cached status and the direction. Each Log method appends one record to its own binary file,
 * then adds it to the main window's history, and missed calls may also raise a tray notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sollavex.sip;

namespace sollavex.assistant.client
{
    public sealed class CallHistory
    {
        /// <summary>
        /// Created on the first read of Root and then shared, so both dictionaries below keep their
        /// contents across all sessions that report to it.
        /// </summary>
        static CallHistory s_singleton;

        /// <summary>
        /// Last connection seen per call ID; it is written on Add or Update and removed on
        /// DeletedRecord. It also serves as the lock object for CallUpdate.
        /// </summary>
        Dictionary<int, OPActiveConnection> m_connections = new Dictionary<int,OPActiveConnection>();
        /// <summary>
        /// Call IDs whose external party was a queue or ring group while dialling, so a later
        /// unanswered end is not logged as missed.
        /// </summary>
        Dictionary<int, bool> m_GroupCallIDs = new Dictionary<int, bool>();
        private CallHistory()
        { }

        static public CallHistory Root
        {
            // Two threads reaching the null check together could each build an instance; only the
            // one stored last is kept.
            get { if (s_singleton == null) s_singleton = new CallHistory(); return s_singleton; }
        }

        /// <summary>
        /// ctrl may be null, but then sipSess stays null and the method returns before logging or
        /// caching anything.
        /// </summary>
        public void CallUpdate(OPActiveConnection opac, OPNotificationType opnt, SessionUserCtrl ctrl)
        {
            SIPClientSession sipSess = null;
            // Suffix shown with each logged call, e.g. a parent titled "Office" gives "@Office";
            // it is empty when there is no control or parent.
            string connName = "";
            if (ctrl != null)
            {
                sipSess = ctrl._SIPSess;
                if (ctrl.Parent != null)
                    connName = "@" + ctrl.Parent.Text;
            }
            lock (m_connections)
            {
                // Calls with no connection, a non-positive ID or no source are dropped before any
                // state is read or changed.
                if (opac == null) return;
                if (opac.CallID <= 0) return;
                if (opac.SourceDN == null) return;
                bool bIsGroupCall = false;
                if (!string.IsNullOrEmpty(opac.ExternalParty))
                {
                    bIsGroupCall = IsGroupParty(opac.ExternalParty, ctrl);
                    // Only the Dialling stage records the call as a group call; a group party seen
                    // at any other status is not stored.
                    if (bIsGroupCall && opac.Status == OPConStat.Dialling)
                    {
                        m_GroupCallIDs[opac.CallID] = bIsGroupCall;
                    }
                }

                OPActiveConnection opacExisting;
                if (!m_connections.TryGetValue(opac.CallID, out opacExisting))
                {
                    opacExisting = null;
                }

                // A barge-in leg returns before caching, so it never replaces the stored call and
                // never produces a log entry.
                if (opac.ExternalParty == "cm_barge_in") return;

                // tag existing connection if external line
                if (opac.SourceDN is OPExternalLine)
                {
                    // A leg from an external line only updates the cached connection's party
                    // (compared ignoring case); it is never cached itself and stops at the
                    // own-extension check.
                    if (opacExisting != null)
                    {
                        // check attached params
                        if ((opacExisting.GetAttachedDataParameter("__extParty") == null) ||
                            (string.Compare(opac.ExternalParty, (string)opacExisting.GetAttachedDataParameter("__extParty"), true) != 0))
                        {
                            opacExisting.SetAttachedDataParameter("__extParty", opac.ExternalParty);
                        }
                    }
                }
                // From here on only the user's own extension matters; events for other extensions
                // or without a SIP session stop here.
                if (!(opac.SourceDN is OPExtension) || sipSess == null) return;
                string ownExt = sipSess.Conf._user;
                if (opac.SourceDN.Number != ownExt) return;

                OPConxDir dir = opac.Direction;
                OPConStat stat = opac.Status;
                // With no cached copy the previous status counts as Disconnected, which never
                // selects the missed-call branch.
                OPConStat estat = (opacExisting == null) ? OPConStat.Disconnected : opacExisting.Status;

                // check for make call, where stored connection information is different (has prefix etc.)
                if ((opacExisting != null) && (opacExisting.GetAttachedDataParameter("__extParty") != null))
                {
                    // The cached party is copied forward so that later updates, whose
                    // ExternalParty may just read "MakeCall", keep the number that was actually
                    // dialled.
                    if (opac.GetAttachedDataParameter("__extParty") == null)
                    {
                        opac.SetAttachedDataParameter("__extParty", opacExisting.GetAttachedDataParameter("__extParty"));
                    }
                }
                else if ((opac.GetAttachedDataParameter("__extParty") == null) && (string.Compare(opac.ExternalParty, "MakeCall", true) != 0))
                {
                    // With no cached party, the current ExternalParty becomes the party, except
                    // for the "MakeCall" placeholder.
                    opac.SetAttachedDataParameter("__extParty", opac.ExternalParty);
                }

                // sets to outbound in all cases if make call, allows to use outcalls queues
                string cperson = (string)opac.GetAttachedDataParameter("__extParty");
                string callerID = sipSess.Conf._dialPlanOwnPrefix;
                if (!string.IsNullOrEmpty(callerID))
                {
                    // With an own-prefix of "9" and party "123", the caller ID becomes "<9>123";
                    // with no prefix it is the party alone.
                    callerID = "<" + callerID + ">" + cperson;
                }
                else
                {
                    callerID = cperson;
                }
                // Once the make-call flag is on the cached copy it is copied to every later
                // update, so the call stays marked for its whole life.
                if (((opacExisting != null) && (opacExisting.GetAttachedDataParameter("__MakeCall") != null)) ||
                    (string.Compare(opac.ExternalParty, "MakeCall", true) == 0))
                {
                    opac.SetAttachedDataParameter("__MakeCall", true);
                }
                // Make-call connections count as outbound, and their Ringing status counts as
                // Dialling, so they are never logged as missed.
                if (opac.GetAttachedDataParameter("__MakeCall") != null)
                {
                    if (stat == OPConStat.Ringing) stat = OPConStat.Dialling;
                    dir = OPConxDir.Out;
                }

                // detect direction change on queues 
                if ((opacExisting != null) && (opacExisting.ConnectedDN is OPQueue) && (opacExisting.GetAttachedDataParameter("__opq") != null))
                {
                    // When a cached queue call carries the "__opq" tag it is forgotten. A
                    // DeletedRecord then logs nothing, and an Add or Update starts a fresh cache
                    // entry.
                    opacExisting = null;
                }

                // log or write call data
                if ((opacExisting != null) && (opnt == OPNotificationType.DeletedRecord))
                {
                    // Still Ringing at deletion means it was never answered; group and queue calls
                    // ("__opq") are left out of the missed log.
                    if (estat == OPConStat.Ringing)
                    {
                        bIsGroupCall = m_GroupCallIDs.ContainsKey(opacExisting.CallID) ||
                            opacExisting.AttachedData.ContainsKey("__opq");
                        if (!bIsGroupCall && !string.IsNullOrEmpty(cperson) &&
                            (string.Compare(cperson, "MakeCall", true) != 0))
                        {
                            LogMissedCall(opacExisting.CallID, callerID, connName);
                        }
                    }
                    else if (dir == OPConxDir.In)
                    {
                        if (!string.IsNullOrEmpty(cperson) &&
                            (string.Compare(cperson, "MakeCall", true) != 0))
                        {
                            // The duration is now minus the cached last-change time after
                            // MainForm's TimeSync. The direction is the possibly overridden one
                            // from the current notification.
                            LogInboundCall(opacExisting.CallID, callerID,
                                DateTime.Now - MainForm.Root.TimeSync(opacExisting.LastChangeTime), connName);
                        }
                    }
                    else if (dir == OPConxDir.Out)
                    {
                        if (!string.IsNullOrEmpty(cperson) &&
                            (string.Compare(cperson, "MakeCall", true) != 0))
                        {
                            LogOutboundCall(opacExisting.CallID, callerID,
                                DateTime.Now - MainForm.Root.TimeSync(opacExisting.LastChangeTime), connName);
                        }
                    }
                    // Both entries are removed after any deletion, whether or not a log line was
                    // written, so a reused call ID starts clean.
                    m_GroupCallIDs.Remove(opacExisting.CallID);
                    m_connections.Remove(opac.CallID);
                    return;
                }

                if (opac.SourceDN == null)
                    return;
                // ignore proxied calls (CloudPro)
                if ((opnt == OPNotificationType.Update) | (opnt == OPNotificationType.Add))
                {
                    // An Add or Update overwrites the cache by call ID, so a repeated Add for one
                    // call leaves only the newest copy.
                    if (opac.SourceDN.Number != ownExt) return;
                    // cache (also used for proto ringing, so there is
                    // no double ringing)
                    m_connections[opac.CallID] = opac;
                }
            }
        }

        /// <summary>
        /// Matches the party exactly against the semicolon-separated QUEUES and RINGGROUPS lists.
        /// Any exception, such as from a null list in FindExtInList, is swallowed and the result
        /// stays false.
        /// </summary>
        private bool IsGroupParty(string ext, SessionUserCtrl ctrl)
        {
            bool retval = false;
            if (ctrl != null && ctrl.GlobalParams != null)
            {
                try
                {
                    string qs = ctrl.GlobalParams["QUEUES"];
                    string rgs = ctrl.GlobalParams["RINGGROUPS"];
                    if (FindExtInList(qs, ext) || FindExtInList(rgs, ext))
                    {
                        retval = true;
                    }
                }
                catch { }
            }
            return retval;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; for "100;200", "200" matches but " 200" does not.
        /// </summary>
        private bool FindExtInList(string list, string party)
        {
            foreach (string st in list.Split(';'))
            {
                if (st == party) return true;
            }
            return false;
        }

        /// <summary>
        /// The record is added to the UI history even if writing the file fails; the using block
        /// closes the file after each append.
        /// </summary>
        void LogOutboundCall(int icallid, string scallerid, TimeSpan tsduration, string connName)
        {
            CallLogRecord clr = new CallLogRecord (icallid, tsduration, scallerid, connName);
            try
            {
                using (CallLogFile clf = OpenLogFile (OutboundLogPath))
					clf.Add(clr);
            }
            catch (Exception e)
            {
                Log.E("Error while writing out log {0}:{1} - {2}", e.GetType().Name, e.Message, e.StackTrace);
            }
            MainForm.Root.AddHistoryItem("catOut", clr, false);
		}

        void LogInboundCall(int icallid, string scallerid, TimeSpan tsduration, string connName)
        {
            CallLogRecord clr = new CallLogRecord (icallid, tsduration, scallerid, connName);
            try
            {
                using (CallLogFile clf = OpenLogFile (InboundLogPath))
					clf.Add(clr);		
            }
            catch (Exception e)
            {
                Log.E("Error while writing in log {0}:{1} - {2}", e.GetType().Name, e.Message, e.StackTrace);
            }
            MainForm.Root.AddHistoryItem("catIn", clr, false);
		}

        void LogMissedCall(int icallid, string scallerid, string connName)
        {
            // Missed calls are stored with a zero duration.
            CallLogRecord clr = new CallLogRecord (icallid, TimeSpan.FromTicks(0), scallerid, connName);
            try
            {
                using (CallLogFile clf = OpenLogFile (MissedLogPath))
					clf.Add(clr);
            }
            catch (Exception e)
            {
                Log.E("Error while writing miss log {0}:{1} - {2}", e.GetType().Name, e.Message, e.StackTrace);
            }
            MainForm.Root.AddHistoryItem("catMissed", clr, false);
            // Only the exact value "1" hides the tray notice and the missed-call icon; any other
            // value shows them.
            var skipNotif = sollavex.data.IniFolder.Config["Advanced"]["HideMissedCallNotif"].Value == "1";
            if (skipNotif == false)
            {
                TrayForm.Root.InformMissedCall(clr.CallerID, clr.Time);
                TrayForm.Root.SetIconMissed();
            }
        }

        /// <summary>
        /// The returned file holds the path exclusively until it is disposed, so callers must
        /// dispose it (the Log methods use using).
        /// </summary>
        public static CallLogFile OpenLogFile(string spath)
        {
            return new CallLogFile(spath);
        }

        /// <summary>
        /// Each category has its own file under the roaming application-data folder, built anew on
        /// each read.
        /// </summary>
        public static string OutboundLogPath 
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant\\Logs\\calls_out.bin"); }
        }
        public static string InboundLogPath 
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant\\Logs\\calls_in.bin"); }
        }
        public static string MissedLogPath
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant\\Logs\\calls_miss.bin"); }
        }
    }
}
