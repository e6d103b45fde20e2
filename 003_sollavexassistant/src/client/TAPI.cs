/*
 * Bridges a telephony client driver to the assistant's PBX connection events. Outbound dial
 * requests from the driver arrive through the registered callbacks, are kept in _sPendingCalls
 * keyed by dialed number, and are placed through the primary session. Later PBX connection events
 * move each request through a first leg and a second leg, until its handle is bound to a PBX call
 * id in _sTapiCalls. Notifications back to the driver (connected, dropped, new call) are queued
 * under lockObject and sent by one background thread. That thread also runs the stop sequence, and
 * a timer-driven sweep drops requests whose first leg never came up.
 */
using System;
using System.Collections.Generic;
using sollavex.sip;
using sollavex.data;
using System.Diagnostics;
using RalroZa;
using System.Threading;

namespace sollavex.assistant.client
{
    /// <summary>
    /// Tracks one outbound request from the driver while it waits for its PBX legs, from the
    /// callback until it is bound to a PBX call or dropped.
    /// </summary>
    public class MakeCallData
    {
        /// <summary>
        /// Driver-side handle; this is the value sent back with CALLCONNECTED or CALLDROPPED.
        /// </summary>
        ulong _callHandle;
        /// <summary>
        /// Deadline checked by TimerFuct; it is ignored while _stopTimer is true.
        /// </summary>
        DateTime _expireTime;
        /// <summary>
        /// Record ids of first-leg connections seen as connected or ringing. The request is dropped
        /// only after the last of them is deleted.
        /// </summary>
        List<int> _activConIds = new List<int>();
        /// <summary>
        /// Most recent first-leg connection. OnCallDropped passes it to the form when the request
        /// has no PBX call id yet.
        /// </summary>
        OPActiveConnection _opac = null;
        bool _timeOut;
        /// <summary>
        /// Set while the first leg is ringing or connected, so the timeout sweep skips this
        /// request; going on hold clears it again.
        /// </summary>
        bool _stopTimer;
        /// <summary>
        /// Must be true before HandleSecondLeg will bind this request to a PBX call.
        /// </summary>
        bool _firstLegConn;
        public MakeCallData(ulong callHandle)
        {
            _callHandle = callHandle;
            // Uses the shared timeout, so with the default of 20 a request made at 10:00:00
            // expires at 10:00:20 unless its first leg comes up first.
            _expireTime = DateTime.Now.AddSeconds(TCXTAPI.CallTimeOutVal);
            _timeOut = true;
            _stopTimer = false;
            _firstLegConn = false;
            _opac = null;
        }
        public ulong CallHandle
        {
            get { return _callHandle; }
        }
        public DateTime ExpireTime
        {
            get { return _expireTime; }
            set { _expireTime = value; }
        }
        public bool FirstLegConn
        {
            get { return _firstLegConn; }
            set { _firstLegConn = value; }
        }
        public List<int> ActivConIds
        {
            get { return _activConIds; }
            set { _activConIds = value; }
        }
        public OPActiveConnection ActConn
        {
            get { return _opac; }
            set { _opac = value; }
        }
        public bool StopTimer
        {
            get { return _stopTimer; }
            set { _stopTimer = value; }
        }
        public bool TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }
    }
    /// <summary>
    /// Static hub that holds all driver-bridge state; all of its members are static.
    /// </summary>
    internal static class TCXTAPI
    {
        /// <summary>
        /// These fields keep the callback delegate instances referenced after registration, and the
        /// same instances are reused to marshal the callbacks onto the form's thread.
        /// </summary>
        private static RalroZaInterop_Callbacks.MakeOutboundCall delegateMOC;
        private static RalroZaInterop_Callbacks.CallAccepted delegateCA;
        private static RalroZaInterop_Callbacks.AnswerCall delegateAC;
        private static RalroZaInterop_Callbacks.CallDropped delegateCD;
        /// <summary>
        /// Public and read at construction time, so a change affects only requests created
        /// afterwards and holds reset afterwards.
        /// </summary>
        public static int CallTimeOutVal = 20;   //in seconds
        /// <summary>
        /// Stays 0 until CloseTSPConnection sets it to 1; it is then read with Interlocked by each
        /// driver callback, which refuses work once it is 1.
        /// </summary>
        private static long tapiStopping = 0;

        /// <summary>
        /// Used only to post AddTAPICall from the worker thread to the form's thread.
        /// </summary>
        private delegate void AddTapiCallDlg(OPActiveConnection opac, ulong handle);

        /// <summary>
        /// Guards _TAPIQueue between the enqueuing callers and the worker thread.
        /// </summary>
        private static Object lockObject = new Object();
        /// <summary>
        /// Commands for the worker thread, handled in arrival order, one per poll.
        /// </summary>
        private static Queue<TAPIQueueObj> _TAPIQueue = new Queue<TAPIQueueObj>();

        //key is the called number
        private static SortedList<string, MakeCallData> _sPendingCalls = new SortedList<string, MakeCallData>();

        //key is the PBX call id and value is the lists of call handles
        private static Dictionary<int, List<ulong>> _sTapiCalls = new Dictionary<int, List<ulong>>();

        /// <summary>
        /// Starts true and is cleared only after the listener starts, so a failed or skipped load
        /// leaves event handling and the timeout sweep inert.
        /// </summary>
        private static bool _sTapiLoadFailed = true;
        private static Thread _tapiTh;

        /// <summary>
        /// Loads the TSP Client
        /// </summary>
        public static void LoadTSPClient()
        {
            // The order matters: delegates are assigned before ListenerStart receives them, and
            // the worker thread starts only after the listener is up.
            try
            {
                //Check if another tsp client is started
                if (RalroZaInterop.IsOtherClientStarted())
                {
                    Log.X("Another tsp client is already loaded. The tsp client cannot be loaded");
                    // Leaves _sTapiLoadFailed true, so CloseTSPConnection later exits directly
                    // instead of queuing a stop.
                    return;
                }
                delegateMOC = OnMakeOutboundCall;
                delegateCA = OnCallAccepted;
                delegateAC = OnAnswerCall;
                delegateCD = OnCallDropped;

                Log.X("Start tapi lister");

                if (!RalroZaInterop.ListenerStart(delegateMOC, delegateCA, delegateAC, delegateCD))
                {
                    Log.X("Could not start listener. The tsp client stopped");
                    return;
                }

                Log.X("Tapi listener started");
                _sTapiLoadFailed = false;

                _tapiTh = new Thread(new ThreadStart(TapiThread));
                // Background, so this thread alone does not keep the process alive.
                _tapiTh.IsBackground = true;
                _tapiTh.Start();
            }
            catch (Exception ex)
            {
                Log.E("An error occurred while initializing the TAPI connection");
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes the TSP Client connection
        /// </summary>
        public static void CloseTSPConnection()
        {
            // With no worker thread running, nothing would dequeue STOPTAPI, so the app is closed
            // directly.
            if (_sTapiLoadFailed)
            {
                CloseApp();
                return;
            } 
            
            try
            {
                Log.X("Stop the tsp client connection");

                lock (lockObject)
                {
                    // STOPTAPI is handled only after the commands queued before it; anything
                    // queued later is never processed because the thread returns.
                    _TAPIQueue.Enqueue(new TAPIQueueObj(TapiCmd.STOPTAPI, 0));
                }

                // From here on, the driver callbacks refuse new calls, answers and drops.
                Interlocked.Exchange(ref tapiStopping, 1);
            }
            catch(Exception ex)
            {
                Log.E("An error occurred while closing the TAPI connection");
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Handle calls from TAPI client
        /// </summary>
        /// <param name="opse">OPP phone system event</param>
        /// <param name="opac">Active connection</param>
        /// <param name="sipsess">SIP client session</param>
        public static void HandleCalls(OPPhoneSystemEvent opse, OPActiveConnection opac, SIPClientSession sipsess)
        {
            if (_sTapiLoadFailed) return;

            try
            {
                Log.X("Handle Tapi call");
                // The user's own extension, compared against the connection's endpoints below.
                string sext = sipsess.Conf._user;

                // SourceDN is required here because the leg handlers and HandleConStat read
                // SourceDN.Number without checking it.
                if (opac.SourceDN == null) return;

                // The event is ignored only when the source, the external party and a present
                // connected DN all differ from the extension. A connection with no connected DN is
                // not filtered by that last test.
                if (!opac.SourceDN.Number.Equals(sext) && !opac.ExternalParty.Equals(sext) && (opac.ConnectedDN != null && !opac.ConnectedDN.Number.Equals(sext)))
                    return;

                //dialing through the VoIP phone
                if (IniFolder.Config["Dialing"]["Mode"].Value == "VoIPPhone")
                {
                    // Deleted records reach the leg handlers too, so a first leg hung up before
                    // its second leg drops the pending TAPI call.
                    if (_sPendingCalls.Count > 0)
                    {
                        // In this mode a connection with no connected party, or one marked
                        // MakeCall, is taken as the first leg of the oldest-keyed pending request.
                        if (opac.ConnectedDN == null || opac.ExternalParty.Equals("MakeCall"))
                        {
                            HandleFirstLeg(opse, opac);
                            return;
                        }
                        else if (opac.ConnectedDN != null)
                        {
                            // No return here, so a freshly bound handle falls through to
                            // HandleConStat. A connected event then reports CALLCONNECTED for it
                            // in the same pass.
                            HandleSecondLeg(opac, sext);
                        }
                    }
                }
                else
                {
                    // In the other mode, only the MakeCall marker identifies a first leg, and
                    // deleted records never reach the second-leg match.
                    if (_sPendingCalls.Count > 0)
                    {
                        //this is the first leg in second leg mode
                        if (opac.ExternalParty.Equals("MakeCall"))
                        {
                            HandleFirstLeg(opse, opac);
                            return;
                        }
                        else if (opse.NotifyType != OPNotificationType.DeletedRecord && opac.ConnectedDN != null)
                        {
                            HandleSecondLeg(opac, sext);
                        }
                    }
                }

                // Deleted records end here; their status is never passed to HandleConStat.
                if (opse.NotifyType == OPNotificationType.DeletedRecord)
                {
                    // Only deletions where the user is the source release the bound handles.
                    if (opac.SourceDN != null && opac.SourceDN.Number.Equals(sext))
                    {
                        DropTAPICall(opac);
                    }
                    return;
                } 

                HandleConStat(opac, sext);
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
            Log.X("Tapi call handled");
        }

        /// <summary>
        /// Handles connection status. 
        /// This must be used to determine wether the call has been answered or not
        /// </summary>
        private static void HandleConStat(OPActiveConnection opac, string sext)
        {
            // Maps the PBX connection status to a driver notification. Statuses other than
            // connected, ringing, on hold and disconnected are ignored.
            try
            {
                Log.X(string.Format("Handle TAPI connection type: {0} from: {1} to: {2}", opac.Status.ToString(), 
                    opac.SourceDN != null? opac.SourceDN.Number : "", (opac.ConnectedDN != null? opac.ConnectedDN.Number : opac.ExternalParty)));

                switch (opac.Status)
                {
                    case OPConStat.Connected:
                        // For example, call 42 is Connected and already has handle 7 bound, so
                        // this jumps to OnHold and sends CALLCONNECTED for 7. Without a binding,
                        // it is treated like Ringing.
                        if (_sTapiCalls.ContainsKey(opac.CallID))
                            goto case OPConStat.OnHold;
                        goto case OPConStat.Ringing;
                    case OPConStat.Ringing:
                        string number = string.Empty;

                        // Only connections the user originated toward another party are reported
                        // to the driver, so ringing, or connected with no handle bound yet, can
                        // queue a MAKECALL.
                        if (opac.SourceDN.Number.Equals(sext) && !opac.ExternalParty.Equals(sext))
                        {
                            number = opac.ExternalParty;
                            // Any direction other than Out is reported as inbound. The handle
                            // created for it is bound later by MakeTAPICall.
                            SendTAPICmd(number, opac.Direction != OPConxDir.Out, opac, TapiCmd.MAKECALL);
                        }
                        break;
                    case OPConStat.OnHold:
                        // Hold, and connected once bound, is reported to the driver as connected
                        // for every handle bound to this PBX call.
                        if (_sTapiCalls.ContainsKey(opac.CallID))
                        {
                            foreach (ulong callHndl in _sTapiCalls[opac.CallID])
                            {
                                SendTAPICmd(callHndl, TapiCmd.CALLCONNECTED);
                            }
                        }
                        break;
                    case OPConStat.Disconnected:
                        // Releases every handle bound to this PBX call id.
                        DropTAPICall(opac);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
            Log.X("TAPI connection handled");
        }

        /// <summary>
        /// Finds which pending request a second-leg connection belongs to, binds its handle to the
        /// PBX call id and removes it from pending. Returns true only when it bound one.
        /// </summary>
        private static bool HandleSecondLeg(OPActiveConnection opac, string sext)
        {
            string number = string.Empty;

            // When the user is the source, the dialed party is looked up first by connected DN,
            // then by external party. Otherwise the source itself is taken as the pending number.
            if (opac.SourceDN.Number.Equals(sext))
            {
                if (opac.ConnectedDN != null && _sPendingCalls.ContainsKey(opac.ConnectedDN.Number))
                {
                    number = opac.ConnectedDN.Number;
                }
                else if (_sPendingCalls.ContainsKey(opac.ExternalParty))
                {
                    number = opac.ExternalParty;
                }
            }
            else if (_sPendingCalls.ContainsKey(opac.SourceDN.Number))
            {
                number = opac.SourceDN.Number;
            }
            // number stays empty when no pending key matched. A match whose first leg has not
            // connected yet is left pending.
            if (number != string.Empty && _sPendingCalls[number].FirstLegConn)
            {
                //add the call handle to tapi calls               
                AddTAPICall(opac, _sPendingCalls[number].CallHandle);

                // Removing the entry ends the timeout and first-leg tracking; from now on the
                // handle is reached only through _sTapiCalls.
                _sPendingCalls.Remove(number);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the call handle to the TAPI calls of the PBX call
        /// </summary>
        private static void AddTAPICall(OPActiveConnection opac, ulong callHandle)
        {
            // Creates the per-call list lazily and skips duplicates. The same handle can be added
            // from HandleSecondLeg and from a MakeTAPICall posting.
            if (!_sTapiCalls.ContainsKey(opac.CallID))
            {
                _sTapiCalls[opac.CallID] = new List<ulong>();
            }

            if (!_sTapiCalls[opac.CallID].Contains(callHandle))
            {
                _sTapiCalls[opac.CallID].Add(callHandle);
            }
        }

        /// <summary>
        /// Drops the added TAPI call
        /// </summary>
        private static void DropTAPICall(OPActiveConnection opac)
        {
            if (_sTapiCalls.ContainsKey(opac.CallID))
            {
                foreach (ulong handle in _sTapiCalls[opac.CallID])
                {
                    SendTAPICmd(handle, TapiCmd.CALLDROPPED);
                }
                // The entry is removed after queuing the drops, so a later disconnect or deletion
                // for the same call sends nothing twice.
                _sTapiCalls.Remove(opac.CallID);
            }
        }

        /// <summary>
        /// Handle the outbound call coming from tsp client
        /// </summary>
        private static void HandleFirstLeg(OPPhoneSystemEvent opse, OPActiveConnection opac)
        {
            // Callers check Count > 0 first. Values[0] is the entry with the smallest number key
            // in sort order, which is not necessarily the oldest request.
            MakeCallData firstCall = _sPendingCalls.Values[0];

            //call dropped
            if (opse.NotifyType == OPNotificationType.DeletedRecord)
            {
                if (firstCall.ActivConIds.Contains(opse.RecID))
                {
                    // Suppose ids 11 and 12 are tracked and 11 is deleted: 12 remains, so the
                    // request stays. Deleting 12 then drops it.
                    firstCall.ActivConIds.Remove(opse.RecID);
                }
                if (firstCall.ActivConIds.Count > 0)
                {
                    return;
                }
                SendTAPICmd(firstCall.CallHandle, TapiCmd.CALLDROPPED);
                // Index 0 matches firstCall because nothing changes the list between the read and
                // here.
                _sPendingCalls.RemoveAt(0);
            }
            //on hold
            else if (opac.Status == OPConStat.OnHold)
            {
                // A held first leg gets a fresh full timeout and becomes eligible for the sweep
                // again.
                firstCall.ExpireTime = DateTime.Now.AddSeconds(TCXTAPI.CallTimeOutVal);
                firstCall.StopTimer = false;
            }
            //connected or ringing
            else if (opac.Status == OPConStat.Connected || opac.Status == OPConStat.Ringing)
            {
                if (!firstCall.ActivConIds.Contains(opse.RecID))
                {
                    firstCall.ActivConIds.Add(opse.RecID);
                }
                // A ringing or connected first leg suspends the timeout and arms the second-leg
                // match in HandleSecondLeg.
                firstCall.StopTimer = true;
                firstCall.FirstLegConn = true;
                firstCall.ActConn = opac;
            }
        }

        /// <summary>
        /// Check timeouts after sendcommand from timer
        /// </summary>
        public static void TimerFuct()
        {
            // Drops pending requests whose deadline passed while their timer was active.
            try
            {
                //if a load error occurs
                if (_sTapiLoadFailed) return;

                //remove expired calls
                if (_sPendingCalls.Count > 0)
                {
                    try
                    {
                        for (int i = 0; i < _sPendingCalls.Count; i++)
                        {
                            if (!_sPendingCalls.Values[i].StopTimer && _sPendingCalls.Values[i].ExpireTime < DateTime.Now)
                            {
                                SendTAPICmd(_sPendingCalls.Values[i].CallHandle, TapiCmd.CALLDROPPED);
                                _sPendingCalls.RemoveAt(i);
                                // Steps back because RemoveAt shifts the later entries down. With
                                // three entries, removing index 1 makes the old index 2 the next
                                // one checked.
                                i--;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.E("An exception occurred while checking the timeout call request from TAPI timer");
                        Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
        }

        #region Delegated Functions for TAPI

        /// <summary>
        /// Called when an outbound call is made
        /// </summary>
        /// <param name="ui64CallHandle">Call ID</param>
        /// <param name="sNumber">The destination number</param>
        /// <returns></returns>
        private static bool OnMakeOutboundCall(ulong ui64CallHandle, string sNumber)
        {
            // Driver callback for a new outbound request. Returning false refuses it; true means
            // the dial was sent through the primary session.
            try
            {
                //Application is stopping, accept no ore calls
                if (Interlocked.Read(ref TCXTAPI.tapiStopping) == 1) return false;

                // Spaces are removed before the number is used as the pending key. For example,
                // "555 12 34" and "5551234" map to the same entry.
                sNumber = sNumber.Replace(" ", string.Empty);

                if (MainForm.Root._primarySess == null) return false;

                if (MainForm.Root.FreeVersion) return false;

                if (MainForm.Root.InvokeRequired)
                {
                    // Re-enters this method synchronously on the form's thread and returns that
                    // run's result. The checks above then run a second time there.
                    return (bool)MainForm.Root.Invoke(delegateMOC, ui64CallHandle, sNumber);
                }

                Log.X(string.Format("Start making the outbound call to :{0}", sNumber));

                // Only one request per destination number can be pending. A second request to the
                // same number is refused with false.
                if (!_sPendingCalls.ContainsKey(sNumber))
                    _sPendingCalls.Add(sNumber, new MakeCallData(ui64CallHandle));
                else
                {
                    Log.X("[rejected] A call request came from a tapi client when the was another call in progress to the same destination {0}", ui64CallHandle);
                    return false;
                }

                //make an outgoing call
                SessionUserCtrl suc = MainForm.Root._primarySess;
                if (suc == null) return false;
                // The request is already in _sPendingCalls before this runs, so PBX events for the
                // dial can match it.
                suc.DoMakeCall(Utilities.StripOfStr(sNumber), false, false);

                Log.X(string.Format("Outbound call request has been sent for number :{0}", sNumber));
                return true;
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);

            }
            return false;
        }

        /// <summary>
        /// Answers incoming call
        /// </summary>
        /// <param name="ui64CallHandle">Call ID</param>
        /// <returns></returns>
        private static bool OnAnswerCall(ulong ui64CallHandle)
        {
            // Driver callback asking to answer a bound call. It looks up the PBX call id holding
            // the handle and asks the form to pick it up.
            try
            {
                //Application is stopping, do nothing
                if (Interlocked.Read(ref TCXTAPI.tapiStopping) == 1) return false;

                //App is unregistered, do nothing
                if (MainForm.Root.FreeVersion) return false;

                Log.X(string.Format("Pickup TAPI call: {0}", ui64CallHandle));
                //marshall function back to gtui thread
                if (MainForm.Root.InvokeRequired)
                {
                    // Runs the same method on the form's thread so that the lookup below and the
                    // pickup happen there.
                    return (bool)MainForm.Root.Invoke(delegateAC, ui64CallHandle);
                }

                //find the pbx call id for the relative tapi call handle
                try
                {
                    foreach (KeyValuePair<int, List<ulong>> pair in _sTapiCalls)
                    {
                        if (pair.Value.Contains(ui64CallHandle))
                        {
                            Log.X(string.Format("Pickup call TAPI using pbx id: {0}", pair.Key));
                            // Returns the form's result for the first PBX call whose list contains
                            // the handle; false if no list contains it.
                            return MainForm.Root.PickupCMDTAPI(pair.Key);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.E("An exception occurred while sending the On connected message from TAPI");
                    Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
            finally
            {
                // This log line runs on every exit path of the method.
                Log.X(string.Format("TAPI call picked up: {0}", ui64CallHandle));
            }
            return false;
        }

        /// <summary>
        /// Currently not implemented
        /// </summary>
        /// <param name="ui64CallHandle"></param>
        private static void OnCallAccepted(ulong ui64CallHandle)
        {
            Log.X("\"OnCallAccepted\" function is not implemented. The call HAndle associated with this function is: {0}", ui64CallHandle);
        }

        /// <summary>
        /// Drops Calls coming from tsp client
        /// </summary>
        /// <param name="ui64CallHandle">Call ID</param>
        private static void OnCallDropped(ulong ui64CallHandle)
        {
            // Driver callback asking to drop a call. Bound calls are rejected by PBX call id;
            // requests that are still pending are rejected through their stored first-leg
            // connection.
            try
            {
                //Application is stopping, do nothing
                if (Interlocked.Read(ref TCXTAPI.tapiStopping) == 1) return;

                //App is unregistered, do nothing
                if (MainForm.Root.FreeVersion) return;
                Log.X(string.Format("Drop TAPI call request: {0}", ui64CallHandle));
                //marshall function back to gtui thread
                if (MainForm.Root.InvokeRequired)
                {
                    MainForm.Root.Invoke(delegateCD, ui64CallHandle);
                }
                else
                {
                    try
                    {
                        bool findTapiCall = false;
                        //find the pbx call id and drop the call
                        foreach (KeyValuePair<int, List<ulong>> pair in _sTapiCalls)
                        {
                            if (pair.Value.Contains(ui64CallHandle))
                            {
                                findTapiCall = true;
                                Log.X(string.Format("Drop TAPI call using pbx id: {0}", pair.Key));
                                // Returns at the first match. The bound entry stays in
                                // _sTapiCalls.
                                MainForm.Root.RejectCMDTAPI(pair.Key, null);
                                return;
                            }
                        }

                        //drop the call from pending calls
                        if (!findTapiCall && _sPendingCalls.Count > 0)
                        {
                            string key = string.Empty;
                            foreach (KeyValuePair<string, MakeCallData> pair in _sPendingCalls)
                            {
                                if (pair.Value.CallHandle == ui64CallHandle)
                                {
                                    Log.X(string.Format("Drop TAPI call using pbx id: {0}", pair.Value.ActConn));
                                    // Passes -1 together with the stored connection instead of a
                                    // PBX call id. ActConn is still null if no first leg was ever
                                    // seen.
                                    MainForm.Root.RejectCMDTAPI(-1, pair.Value.ActConn);
                                    key = pair.Key;
                                    break;
                                }
                            }

                            // The key is removed after the enumeration has ended, not during it.
                            if (key != string.Empty)
                            {
                                _sPendingCalls.Remove(key);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.E("An exception occurred while sending the reject call message from TAPI");
                        Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                    }
                 }
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
            finally
            {
                Log.X(string.Format("TAPI call dropped id: {0}", ui64CallHandle));
            }
        }
        #endregion

        /// <summary>
        /// Passes Assistant call from the PBX to TAPI
        /// </summary>
        /// <param name="number">External/Assitant/Internal/Outbound call - outbound if bInbound is false</param>
        /// <param name="bInbound">Call direction</param>
        /// <param name="opac">Active connection</param>
        /// <returns></returns>
        private static ulong MakeTAPICall(string number, bool bInbound, OPActiveConnection opac)
        {
            // Asks the driver to create a call for a PBX connection. It returns the new handle, or
            // 0 when the provider is not listening, creation failed or an exception was thrown.
            ulong callHandle = 0;
            try
            {
                Log.X(string.Format("Make TAPI call to number: {0}, Inbound call: {1}", number, bInbound));
                //Check if the service is enabled
                if (!RalroZaInterop.IsTAPIServiceProviderListening())
                {
                    Log.X("BRIVOLIA TAPI Service Provider not listening. Please restart the assistant and try again");
                    return 0;
                }

                // Create the call
                callHandle = RalroZaInterop.CreateCall(bInbound, number);
                // A zero handle means failure; no binding is posted for it.
                if (callHandle == 0)
                {
                    Log.E("Could not create the call to tapi driver");
                }
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
            Log.X(string.Format("TAPI call made to number: {0}, Inbound call: {1}", number, bInbound));
            if (callHandle != 0)
            {
                // Posted to the form's thread rather than called here, so _sTapiCalls is not
                // changed from this worker thread.
                MainForm.Root.BeginInvoke(new AddTapiCallDlg(AddTAPICall), opac, callHandle);
            }
            return callHandle;
        }

        /// <summary>
        /// Handles calls to TAPI - connected
        /// </summary>
        private static void TAPICallConn(ulong callHandle)
        {
            // Tells the driver that the handle is connected. A false result from the driver is
            // logged and nothing is retried.
            try
            {
                Log.X(string.Format("Send TAPI call connected to: {0}", callHandle));
                if (!RalroZaInterop.CallConnected(callHandle))
                {
                    Log.E("Error while notifying TSP. Please check the tapi client");
                    return;
                }

                Log.X("TAPI call connected sent for call id: {0}", callHandle);
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Drops an incoming Assistant call from TAPI
        /// </summary>
        private static void TAPICallDroped(ulong callHandle)
        {
            // Tells the driver that the handle is dropped. Failures are logged only; the local
            // maps were already updated by the caller.
            try
            {
                Log.X(string.Format("Drop TAPI call with id: {0}", callHandle));
                if (!RalroZaInterop.DropCall(callHandle))
                {
                    Log.E("Error while notifying TSP on drop call. Please check the TAPI client");
                    return;
                }

                Log.X(string.Format("TAPI call dropped with id: {0}", callHandle));
            }
            catch (Exception ex)
            {
                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Handle-only commands (CALLCONNECTED, CALLDROPPED) leave the number and connection fields
        /// of the queue item empty.
        /// </summary>
        private static void SendTAPICmd(ulong callHandle, TapiCmd tapiCmd)
        {
            lock (lockObject)
            {
                _TAPIQueue.Enqueue(new TAPIQueueObj(tapiCmd, callHandle));
            }
        }

        /// <summary>
        /// Used for MAKECALL, which needs the number, direction and connection instead of a handle.
        /// </summary>
        private static void SendTAPICmd(string number, bool bInbound, OPActiveConnection opac, TapiCmd tapiCmd)
        {
            lock (lockObject)
            {
                _TAPIQueue.Enqueue(new TAPIQueueObj(tapiCmd, number, bInbound, opac));
            }
        }

        /// <summary>
        /// Handles TAPI Messages
        /// </summary>
        private static void TapiThread()
        {
            // Polls the queue every 100 ms. Because of the extra sleep after each command, five
            // queued drops take about half a second to send.
            while(true)
            {
                try
                {
                    // Count is read without the lock. This is the only Dequeue in the code, so a
                    // non-empty count still holds when the thread takes the lock.
                    if (_TAPIQueue.Count < 1)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    TAPIQueueObj tapiData;
                    lock (lockObject)
                    {
                        tapiData = _TAPIQueue.Dequeue();
                    }

                    switch (tapiData.TapiCommand)
                    {
                        case TapiCmd.CALLCONNECTED:
                            TAPICallConn(tapiData.TAPIHandle);
                            break;
                        case TapiCmd.CALLDROPPED:
                            TAPICallDroped(tapiData.TAPIHandle);
                            break;
                        case TapiCmd.MAKECALL:
                            MakeTAPICall(tapiData.Number, tapiData.IsInbound, tapiData.ActiveConn);                           
                            break;
                        case TapiCmd.STOPTAPI:
                            try
                            {
                                // The listener is stopped first; the app close is posted in
                                // finally, so it is requested even if the stop throws.
                                RalroZaInterop.ListenerStop();
                            }
                            catch(Exception ex)
                            {
                                Log.E("An error occurred on the TAPI thread");
                                Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                            }
                            finally
                            {
                                if (MainForm.Root != null)
                                {
                                    MainForm.Root.BeginInvoke(new ThreadStart(CloseApp));
                                }
                            }
                            Log.I("TAPI thread Stopped");
                            // Ends the thread; commands queued after STOPTAPI stay unprocessed.
                            return;
                    }
                }
                catch (Exception ex)
                {
                    Log.E("An error occurred on the TAPI thread");
                    Log.E("{0}: {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Closes the application
        /// </summary>
        private static void CloseApp()
        {
            Log.X("Exiting application after TAPI stop");
            // Exits through the tray form only while no tunnel is running; otherwise the process
            // keeps running after the stop.
            if (!MainForm.Root.Tunnel.IsTunnelRunning())
            {
                TrayForm.Root.Exit(true);
            }
        }
    }

    /// <summary>
    /// One worker-thread command. Which fields are set depends on the constructor used; the unset
    /// ones keep their default values.
    /// </summary>
    public class TAPIQueueObj
    {
        TapiCmd _tapiCmd;
        ulong _callHandle;
        string _number;
        bool _inbound;
        OPActiveConnection _opac;

        /// <summary>
        /// For handle commands: Number and ActiveConn stay null and IsInbound stays false.
        /// </summary>
        public TAPIQueueObj(TapiCmd tapicmd, ulong callHandle)
        {
            this._tapiCmd = tapicmd;
            this._callHandle = callHandle;
        }

        /// <summary>
        /// For MAKECALL: TAPIHandle stays 0 because the driver has not issued a handle yet.
        /// </summary>
        public TAPIQueueObj(TapiCmd tapicmd, string number, bool isInbound, OPActiveConnection opac)
        {
            this._tapiCmd = tapicmd;
            this._number = number;
            this._inbound = isInbound;
            this._opac = opac;
        }

        public TapiCmd TapiCommand
        {
            get { return _tapiCmd; }
        }

        public ulong TAPIHandle
        {
            get { return _callHandle; }
        }

        public string Number
        {
            get { return _number; }
        }

        public bool IsInbound
        {
            get { return _inbound; }
        }

        public OPActiveConnection ActiveConn
        {
            get { return _opac; }
        }
    }
}
