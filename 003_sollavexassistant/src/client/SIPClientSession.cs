/*
 * Connects an assistant client's SIP session to the application's UI and configuration. The
 * session supplies the login password and checks each incoming serializable object. It rejects
 * some operations and drops stale active-connection events by sequence number, then queues the
 * rest for consumers under m_eventslock. Disconnect notices, update-path changes and update checks
 * are posted to the main form through BeginInvoke so they run on the form's thread. A static
 * last-host value, shared by all sessions, means an update check is posted only when the
 * destination changes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using sollavex.sip;
using sollavex.data;

namespace sollavex.assistant.client
{
    /// <summary>
    /// SIP session for Assistant Client.
    /// </summary>
    public class SIPClientSession : SIPSession
    {
        /// <summary>
        /// Every reader and writer of m_recvevents must lock this object, because objects are
        /// enqueued from the session's receive path.
        /// </summary>
        public Object m_eventslock = new object();
        public Queue<QueueEvent> m_recvevents = new Queue<QueueEvent>();
        /// <summary>
        /// Static, so shared by all sessions; because it starts empty, the first check always
        /// differs from the current host.
        /// </summary>
        private static string _oldHost = String.Empty;

        #region SIPSession
        public override void OnConstruct()
        {
            // Maps a source number to the last CSeq accepted for its active-connection events;
            // OnReceivedSerializableObject reads and updates it.
            mSeqTable = new Dictionary<string, long>();
        }
        

        public override void OnTerminate()
        {
            // The delegate is optional; when set, it is posted asynchronously to the main form's
            // thread with this session as its argument.
            if(Conf.dlgtServerDisconnected != null)
                MainForm.Root.BeginInvoke(Conf.dlgtServerDisconnected, new object[] { this });
            Log.I("OnTerminate: CID {0}", Dialogue.CallID);
        }

        public override string OnClientAuthorizing()
        {
            Log.I("OnClientAuthorizing: CID {0} {1}", SessionName, Dialogue.CallID);
            string pass;
            // A decryption exception and a null result both end as an empty password, so this
            // method never throws or returns null.
            try
            {
                pass = Crypter.RC2Decrypt(Conf._pin, Conf._user);
            }
            catch
            {
                pass = null;
            }

            if (pass == null)
                pass = string.Empty;

            return pass;
        }

        public override bool  OnReceivedSerializableObject(SipPacketParser spp, object obj)
        {
            //Перед простановкой в очередь проверяем пакеты на команды от Супервайзера
            //которые НЕ должны быть обработаны данным клиентом
            
            //Если нам послали какой-то чат и пришел запрет на использовании чатика
            if (spp.RequestType == SipRequestTypes.OPERATION &&
                obj is OPCustomOperation)
            {
                OPCustomOperation opcustom = obj as OPCustomOperation;

                // Only operations with this ID are checked; the "s" parameter is read as the
                // caller's number.
                if( opcustom.OperationID == 2 )
                {
                    String CallerDN = (String)opcustom.GetDataParameter("s");

                    // The throw stops processing before the object is queued or passed to the base
                    // class.
                    if( IniFolder.Config[ "Chat" ][ "Enable" ].Int32 != 1 || ChatForm.IsExtensionBlocked(CallerDN) )
                        throw new SipException( "Chat disabled or blocked." );
                }
            }

            // Update-URL notifications are acted on only when this session's name matches the
            // configured profile.
            if (spp.RequestType == SipRequestTypes.NOTIFY && obj is OPUpdatesURL &&
                Conf._client_session_name == sollavex.data.IniFolder.Config["General"]["Profile"].Value)
            {
                // Update URL is available - we are ready to check for updates
                MainForm.Root.BeginInvoke(new ParameterizedThreadStart(this.ChangeUpdatesPath), new object[] { obj });
            }


            //Если это не сообщения PhoneSystem то это информация для нас ставим в очередь
            if (obj is OPPhoneSystemEvent)
            {
                OPPhoneSystemEvent psevent = obj as OPPhoneSystemEvent;
                if( psevent.ConfObject is OPActiveConnection )
                {
                    
                    OPActiveConnection oppResponse = psevent.ConfObject as OPActiveConnection;

                    {
                        String SrcDN = "";

                        if (oppResponse.SourceDN != null)
                            SrcDN = oppResponse.SourceDN.Number;

                        // Events with no source number skip this filter. Example: with 10 stored
                        // for a number, an event with CSeq 9 returns false without being queued or
                        // reaching the base class, while 10 or 12 passes and becomes the stored
                        // value.
                        if (!String.IsNullOrEmpty(SrcDN) && mSeqTable != null)
                        {
                            long SrcSeq = 0;

                            if (mSeqTable.TryGetValue(SrcDN, out SrcSeq) == true)
                            {
                                if (spp.Dialogue.CSeq < SrcSeq)
                                {//Пакет устарел, выходим!
                                    return false;
                                }
                            }

                            mSeqTable[SrcDN] = spp.Dialogue.CSeq;
                        }
                    }
                }
            }

            // Every object that passed the checks above, of any type, is queued with its request
            // type and CSeq.
            lock (m_eventslock)
            {
                m_recvevents.Enqueue(new QueueEvent(spp.RequestType, spp.Dialogue.CSeq, obj));
            }

            return base.OnReceivedSerializableObject(spp, obj);
        }
        public void ChangeUpdatesPath(object obj)
        {
            OPUpdatesURL updObj = obj as OPUpdatesURL;
            // Builds the update address from the session's destination IP and the value the server
            // sent in UpdatesURL.
            string url = String.Format("http://{0}:{1}", DestinationIP.ToString(), updObj.UpdatesURL);

            MainForm.Root.SetUpdatesPath(url, SessionName);

            Log.I("Updates URL = {0}", updObj.UpdatesURL);
            if (!String.IsNullOrEmpty(url))
            {
                CheckForUpdates();
                return;
            }
        }

        public override void OnAuthorizationResult(bool bauthorized)
        {
            Log.I("OnAuthorizationResult: CID {0} {1} ", Dialogue.CallID, bauthorized);
            base.OnAuthorizationResult(bauthorized);
        }

        public override bool  OnReceivedResponse(SipRequestTypes srt, int sequence, SipResponseCodes respcode)
        {
            Log.I("OnReceivedResponse: CID {0} {1} {2} {3}", Dialogue.CallID, sequence, srt, respcode);

            // Operation responses confirm delivery for that sequence number; any code other than
            // OK is reported as failed.
            if (srt == SipRequestTypes.OPERATION)
                ChatForm.ConfirmDelivery(sequence, respcode != SipResponseCodes.OK);
            return base.OnReceivedResponse(srt, sequence, respcode);
        }

        public override void  OnStateChanged(SessionState oldstate, SessionState newstate)
        {
            Log.I("OnStateChanged: CID {0} {1} -> {2}", Dialogue.CallID, oldstate, newstate);
            base.OnStateChanged(oldstate, newstate);
        }
        #endregion
        /// <summary>
        /// Function checks for updates if
        ///  1. current profile is default profile
        ///  2. destination IP is different like at previous logon
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                // Only the session of the configured profile checks for updates.
                if (IniFolder.Config["General"]["Profile"].Value.Trim() != Conf._client_session_name)
                    return;

                // Takes the external or internal destination, depending on configuration, as the
                // current host.
                string dest_ip = Conf._useExternalHost ? Conf._destip_extern.ToString() : Conf._destip.ToString();
                if (dest_ip != _oldHost)
                {
                    _oldHost = dest_ip;
                    MainForm.Root.BeginInvoke(new ParameterizedThreadStart(MainForm.Root.AutoCheckForUpd), new object[] { SessionName });
                }

            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller never sees an exception from the
                // update check.
                Log.E(e.ToString());
            }
        }

    }
}
