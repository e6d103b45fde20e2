/*
 * Runs one side of a SIP-style session over UDP, either as a client that subscribes and
 * authenticates or as a server that answers that subscription. Outgoing requests get a CSeq per
 * request type and go into a pending table; CheckResendRequests transmits and retries them inside
 * a sliding window. Payloads may be LZO-compressed, RC2-encrypted and split into 900-byte chunks.
 * ProcessIncomingPacket is the entry for received packets: responses are matched to pending
 * requests by CSeq, and requests are buffered and handed to OnReceivedRequest strictly in CSeq
 * order. Subclasses add behaviour through the virtual On* hooks, and the commander sends the
 * packets and terminates sessions.
 */
using System;
using sollavex.net.hlps;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using sollavex.net.udp;

namespace sollavex.sip
{
	/// <summary>
	/// Holds per-session state (dialogue, CSeq counters, crypt key, expiry, pending and buffered
	/// packets). Sessions compare by their dialogue, so they can be kept in sorted collections.
	/// </summary>
	public abstract class SIPSession : IComparable
	{
		#region internal fields

		#region __INT_HELPER____

		/// <summary>
		/// Hands out a copy made under the dialogue lock, so callers cannot change the live
		/// dialogue that SendPacket advances.
		/// </summary>
		public SipDialogue Dialogue
		{
			get
			{
				lock ( m_lock_dialog )
				{
					return new SipDialogue( m_dialogue );
				}
			}
		}

		/// <summary>
		/// Returns the live dialogue instance for use inside this assembly, such as CompareTo;
		/// unlike Dialogue, changes made through it reach the session.
		/// </summary>
		internal SipDialogue i_Dialogue
		{
			get
			{
				lock ( m_lock_dialog )
				{
					return m_dialogue;
				}
			}
		}

		public ISIPCommander SipCommander
		{
			get
			{
				return m_sipcommander;
			}
		}

		/// <summary>
		/// Called after ProcessIncomingPacket has matched the response to a pending request.
		/// SUBSCRIBE responses drive the client handshake. A BYE response ends the session and
		/// returns at once. A NOTIFY response while Connecting completes the server side of the
		/// handshake, because the server's first NOTIFY is the handshake verification object. Any
		/// response can end an expired session.
		/// </summary>
		public virtual bool OnReceivedResponse( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			// A response that lacks From, To, Contact or dialogue is logged and dropped without
			// any state change.
			if ( spp.From == null || spp.To == null || spp.Contact == null || spp.Dialogue == null )
			{
				Log.E( "Received bad response. {0}:{1}", spp.Contact != null ? spp.Contact.ToString() : "", spp.Dialogue != null ? spp.Dialogue.CallID : "" );
				return false;
			}

			if ( spp.Dialogue.RequestType == SipRequestTypes.SUBSCRIBE )
			{
				this.HandleSubscribeResponse( ipa, spp );
			}
			else if ( spp.Dialogue.RequestType == SipRequestTypes.BYE )
			{
				this.HandleByeResponse( ipa, spp );
				return true;
			}
			else if ( spp.Dialogue.RequestType == SipRequestTypes.NOTIFY && this.State == SessionState.Connecting )
			{
				ChangeState( SessionState.Connected );
			}

			if ( this.IsExpired )
			{
				m_sipcommander.TerminateSession( this );
			}
			return true;
		}

		/// <summary>
		/// Buffers received requests by CSeq key and releases them in sequence. Passing null
		/// arguments only drains requests that are already buffered, which is how
		/// CheckResendRequests calls it. The whole step, including the OnReceivedRequest callbacks,
		/// runs under the m_recvrequests lock.
		/// </summary>
		internal void ProcessReceivedRequests( ReceivedPacketArgs ar, SipPacketParser spp )
		{
			lock ( m_recvrequests )
			{
				int seq = 1;

				if ( ar != null && spp != null )
				{
					seq = GetExpectedRequestCSeq( spp.Dialogue.RequestType );

					if ( spp.From == null || spp.To == null || spp.Contact == null || spp.Dialogue == null )
					{
						Log.E( "Received bad request. {0}:{1}", spp.Contact != null ? spp.Contact.ToString() : "", spp.Dialogue.CallID );
						SendPacket( spp.Contact, CreateResponse( spp, SipResponseCodes.Bad_Request ) );
					}
					else if ( this.m_recvrequests.ContainsKey( spp.Dialogue.CSeqReqType ) )
					{
						// A key that is already buffered means a retransmission; it is answered
						// with OK and not stored again.
						Log.I(
							"RejectDuplicateRequest:CSEQ:{0},RESP:{1},FROM:{2} : {3}:{4}",
							spp.Dialogue.CSeqReqType,
							spp.Dialogue.RequestType.ToString(),
							spp.From != null ? spp.From.ToString() : "?", spp.Contact.ToString(), spp.Dialogue.CallID );
						SendPacket( spp.Contact, CreateResponse( spp, SipResponseCodes.OK ) );
					}
					else if ( spp.Dialogue.CSeq >= seq )
					{
						Log.X(
							"Received, Adding request: {0}",
							spp.Dialogue.CSeq );
						m_recvrequests[spp.Dialogue.CSeqReqType] = new SIPReceivedPacket( ar, spp );
					}
					else
					{
						// its already been processes but we didnt get ack.
						SendPacket( spp.Contact, CreateResponse( spp, SipResponseCodes.OK ) );
						Log.X(
							"Received, not request: {0} expected {1} , Rquesttype ={2}, sess={3}",
							spp.Dialogue.CSeq, seq, spp.Dialogue.RequestType, spp.Dialogue.CallID
							);
					}
				}

				// Keys are collected and removed after the loop because the sorted list cannot
				// change while it is being enumerated.
				List<string> removekeys = new List<string>();
				foreach ( SIPReceivedPacket srp in m_recvrequests.Values )
				{
					SipRequestTypes srt = srp.Parser.Dialogue.RequestType;
					seq = GetExpectedRequestCSeq( srt );

					// Processing stops at the first gap in the key order. BYE passes regardless of
					// its CSeq, so a session can always be closed.
					if ( srp.Parser.Dialogue.CSeq != seq && srt != SipRequestTypes.BYE )
						break;

					// The expected CSeq advances before the callback runs, so a request that comes
					// back during the callback is treated as already processed.
					SetExpectedRequestCSeq( srt, seq + 1 );
					removekeys.Add( srp.Parser.Dialogue.CSeqReqType );
					Log.X(
						"Processing request CSEQ:{0} SESS:{1} user:{2}", srp.Parser.Dialogue.CSeqReqType, srp.Parser.Dialogue.CallID, srp.Parser.From.ToString() );

					OnReceivedRequest( srp.Args, srp.Parser );
				}

				foreach ( string skey in removekeys )
				{
					m_recvrequests.Remove( skey );
				}
			}
		}

		/// <summary>
		/// Before dispatching by type, reads the peer's Subscription-State header. A timeout moves
		/// the session to SessionTimeout. A client with AutoResubscribe sends a fresh authorized
		/// SUBSCRIBE once fewer than 20 seconds remain. Every other request type goes to the data
		/// handler.
		/// </summary>
		public virtual bool OnReceivedRequest( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			int expires = ParseSubscriptionState( spp.Headers[MIMEHeaderName.Subscription_State].Value );
			if ( expires == -1 )
			{
				Log.X( "Timeout in Subscription-State. CID:{0} ", Dialogue.CallID );
				ChangeState( SessionState.SessionTimeout );
			}
			else if ( expires > -1 && this.SessionType == SipSessionTypes.ClientSession && this.AutoResubscribe )
			{
				if ( expires < 20 ) // time left to expire the session.
				{
					Log.X( "CID:{0} Re-subscribing on near timeout...", Dialogue.CallID );
					ChangeState( SessionState.Connecting );
					this.SendAuthorizingSubscribe();
				}
			}

			if ( spp.RequestType == SipRequestTypes.SUBSCRIBE )
			{
				this.HandleSubscribeRequest( ipa, spp );
				return true;
			}
			else if ( spp.RequestType == SipRequestTypes.BYE )
			{
				this.HandleByeRequest( ipa, spp );
				return true;
			}
			else
			{
				this.HandleDataRequest( ipa, spp );
				return true;
			}
		}

		/// <summary>
		/// Returns the expires seconds for an active subscription, -1 for a subscription terminated
		/// by timeout, and -2 for anything else, including an empty header or a parse failure.
		/// Examples: "active; expires=30" gives 30. "terminated; reason=timeout" gives -1 because
		/// both "active" and "expires" are missing, so the first test compares -1 with -1 and
		/// fails.
		/// </summary>
		private int ParseSubscriptionState( string ssubstate )
		{
			int retvalue = -2;
			try
			{
				if ( !( string.IsNullOrEmpty( ssubstate ) ) )
				{
					ssubstate = ssubstate.Trim().ToLower();
					// The IndexOf comparison only asks that "expires" appear after "active"; when
					// "active" is missing its -1 still compares lower.
					if ( ssubstate.IndexOf( "active" ) < ssubstate.IndexOf( "expires" ) )
					{
						Regex re = new Regex(
							@"expires\s*=\s*(?<seconds>\d+)",
							RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline
							);

						Match m = re.Match( ssubstate );
						if ( m.Success && m.Groups["seconds"] != null && !( string.IsNullOrEmpty( m.Groups["seconds"].Value ) ) )
						{
							retvalue = int.Parse( m.Groups["seconds"].Value );
						}
					}
					else if ( ssubstate.IndexOf( "terminated" ) < ssubstate.IndexOf( "reason" ) && ssubstate.IndexOf( "reason" ) < ssubstate.IndexOf( "timeout" ) )
					{
						retvalue = -1;
					}
				}
			}
			catch
			{
				// Ignore.
			}

			return retvalue;
		}

		/// <summary>
		/// Builds the client SUBSCRIBE by hand instead of through CreateRequest. It carries
		/// User-Agent, an Authentication_Info value (a fixed string encrypted with the call ID as
		/// key) and the configured Expires. It does nothing for a server session and marks any
		/// other session as a client.
		/// </summary>
		internal void SendAuthorizingSubscribe()
		{
			if ( m_sessiontype == SipSessionTypes.ServerSession )
				return;

			m_sessiontype = SipSessionTypes.ClientSession; // lock to client.

			SipPacketBuilder spb = new SipPacketBuilder();

			spb.RequestType = SipRequestTypes.SUBSCRIBE;
			if ( SipCommander.ListenerIP == null || SipCommander.ListenerIP == IPAddress.None )
				throw new SipException( "ListenerIP not set" );

			string shost = SipCommander.ListenerIP.ToString();
			// A wildcard or loopback listener address cannot be reached by the peer, so the local
			// address that routes toward the destination goes into From/Contact.
			if ( shost == "0.0.0.0" || shost == "127.0.0.1" )
			{
				shost = IPV4Helpers.GetBestAddressForDestinationIP( DestinationIP ).ToString();
			}

			SipUri fromuri = new SipUri( User, shost, m_sipcommander.ListenerPort );

			spb.From = fromuri;
			spb.To = new SipUri( User, DestinationIP.ToString(), DestinationPort );
			spb.Contact = fromuri;

			spb.Headers[MIMEHeaderName.User_Agent].Value = UserAgent;

			spb.Headers[MIMEHeaderName.Authentication_Info].Value = Crypter.RC2Encrypt( "3CXCA:8.0,PROTO:2.0", m_dialogue.CallID );
			spb.Headers[MIMEHeaderName.Expires].Value = ExpiryPeriod.ToString();

			// Sets the local expiry to the same period it requests, so the client has an expiry
			// before any answer arrives.
			SetExpires( ExpiryPeriod );

			// Proxy-Authorization is added only in the second round, after a 407 response has
			// supplied the key and set ClientAuthorization. It carries the subclass's
			// OnClientAuthorizing string encrypted with that key.
			if ( !string.IsNullOrEmpty( m_cryptkey ) && m_state == SessionState.ClientAuthorization )
			{
				// authenticate
				spb.Headers[MIMEHeaderName.Proxy_Authorization].Value = Crypter.RC2Encrypt(
					this.OnClientAuthorizing(),
					m_cryptkey
					);
			}
			SendPacket( spb.To, spb );
		}

		/// <summary>
		/// Serializes an object and sends it as one request, returning its CSeq, or -1 when the
		/// object was only queued or nothing was produced. Types implementing ITCXSerializable use
		/// the project's SerializationWriter ("-ito" content type). Other serializable types use
		/// BinaryFormatter ("-obj").
		/// </summary>
		public int SendSerializableObject( SipRequestTypes srt, object obj, params bool[] imediatesend )
		{
			if ( !( obj is ITCXSerializable ) && !( obj.GetType().IsSerializable ) )
				throw new ArgumentException( "Object is not serializable." );

			string scontenttype = null;
			byte[] btobj = null;
			using ( System.IO.MemoryStream memobj = new System.IO.MemoryStream() )
			{
				if ( obj is ITCXSerializable )
				{
					// The first optional flag forces an immediate send. Without it, NOTIFY objects
					// are batched through LazySendSerializableObject, except OPCustomOperation,
					// which is always sent at once.
					bool bserialize = ( imediatesend.Length > 0 && imediatesend[0] );
					if ( !bserialize && srt == SipRequestTypes.NOTIFY )
					{
						if ( ! ( obj is sollavex.assistant.OPCustomOperation ) ) // these need to be sent immediately - opcodes break like seqnumber in cache.
						{
							LazySendSerializableObject( srt, obj );
							return -1;
						}
					}

					SerializationWriter wr = SerializationWriter.GetWriter();
					wr.WriteObject( obj );

					byte[] btdata = wr.ToArray();
					memobj.Write( btdata, 0, btdata.Length );

					scontenttype = "bin/x-BRIVOLIA-ito";
				}
				else
				{
					BinaryFormatter bformat = new BinaryFormatter();
					bformat.Serialize( memobj, obj );
					scontenttype = "bin/x-BRIVOLIA-obj";
				}
				btobj = memobj.ToArray();
			}

			if ( ReferenceEquals( btobj, null ) ) return -1;
			if ( string.IsNullOrEmpty( scontenttype ) ) return -1;

			return this.SendRequest( srt, btobj, scontenttype );
		}
		object m_lock_lazysend = new object();
		/// <summary>
		/// Appends the object to a shared batch writer. Once the batch passes 800 bytes it goes out
		/// as a single NOTIFY and the writer is dropped, so the next call starts a new batch. A
		/// batch can go past 800 by the size of the last object written. The method always returns
		/// -1 because the CSeq of the eventual send is not known here.
		/// </summary>
		public int LazySendSerializableObject( SipRequestTypes srt, object obj )
		{
			lock ( m_lock_lazysend )
			{
				if ( ReferenceEquals( mSerializer, null ) )
				{
					mSerializer = SerializationWriter.GetWriter();
					mBinarizer = new BinaryFormatter();
					Log.X( "Lazy New serializer" );
				}

				mSerializer.WriteObject( obj );
				if ( mSerializer.BaseStream.Length > 800 )
				{
					Log.X( " Force LazyTransmit - mSerializer.length={2} [CID {0}:{1}]", this.Dialogue.CallID, this.Dialogue.CSeq, mSerializer.BaseStream.Length );
					SendRequest( SipRequestTypes.NOTIFY, mSerializer.ToArray(), "bin/x-BRIVOLIA-ito" );
					mSerializer = null;
					mLastLazySent = DateTime.Now;
				}
			}
			return -1;
		}
		private SerializationWriter mSerializer;
		private BinaryFormatter mBinarizer;
		private DateTime mLastLazySent;
		/// <summary>
		/// Flushes a pending batch once at least 500 ms have passed since the last batch send. It
		/// is meant to be called regularly so small batches below the size threshold are not held
		/// indefinitely.
		/// </summary>
		public void LazySendTransmit()
		{
			lock ( m_lock_lazysend )
			{
				double ms = ( DateTime.Now - mLastLazySent ).TotalMilliseconds;
				if ( ms > 500 && !ReferenceEquals( mSerializer, null ) && mSerializer.BaseStream.Length > 0 )
				{
					Log.X( " *     LazyTransmit - mSerializer.length={2} [CID {0}:{1}]", this.Dialogue.CallID, this.Dialogue.CSeq, mSerializer.BaseStream.Length );
					this.SendRequest( SipRequestTypes.NOTIFY, mSerializer.ToArray(), "bin/x-BRIVOLIA-ito" );
					mSerializer = null;
					mLastLazySent = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Sends raw bytes with the "-bin" content type, which the receiver hands to
		/// OnReceivedData.
		/// </summary>
		public int SendRequest(
			SipRequestTypes srt,
			byte[] btadata
			)
		{
			return this.SendRequest( srt, btadata, "bin/x-BRIVOLIA-bin" );
		}

		/// <summary>
		/// Queues a BYE and marks the session Disconecting. It also moves the last-receive time
		/// half a session timeout into the future, so HasTimedOut becomes true 1.5 timeouts later
		/// (90 s for a 60 s timeout) unless packets keep arriving.
		/// </summary>
		public void EndSession()
		{
			this.SendRequest( SipRequestTypes.BYE, null, null );
			this.ChangeState( SessionState.Disconecting );
			this.mLastRecvDT = DateTime.Now.AddSeconds( m_sipcommander.SessionTimeout / 2 );
		}

		/// <summary>
		/// Builds a request addressed to the destination, with From and Contact set to this host.
		/// It carries a Subscription-State header that tells the peer the remaining lease, which
		/// ParseSubscriptionState reads on the other side.
		/// </summary>
		public SipPacketBuilder CreateRequest( SipRequestTypes srt )
		{
			SipPacketBuilder spb = new SipPacketBuilder();

			spb.RequestType = srt;

			string shost;
			// With no usable listener address, the best local address for each destination is
			// looked up once and cached in m_ipcache. The method throws when no route exists.
			if ( m_sipcommander.ListenerIP == null || m_sipcommander.ListenerIP == IPAddress.None || m_sipcommander.ListenerIP.ToString() == "0.0.0.0" )
			{
				if ( !m_ipcache.TryGetValue( DestinationIP.ToString(), out shost ) )
				{
					IPAddress addr = IPV4Helpers.GetBestAddressForDestinationIP( DestinationIP );
					if ( ReferenceEquals( addr, null ) ) throw new SipException( "No destination" );

					shost = addr.ToString();
					m_ipcache.Add( DestinationIP.ToString(), shost );
				}
			}
			else
			{
				shost = m_sipcommander.ListenerIP.ToString();
			}

			spb.From = spb.Contact = new SipUri( User, shost, this.SipCommander.ListenerPort );
			spb.To = new SipUri( User, DestinationIP.ToString(), this.DestinationPort );

			if ( this.IsExpired )
			{
				spb.Headers[MIMEHeaderName.Subscription_State].Value = String.Format( "terminated; reason=timeout" );
			}
			else
			{
				spb.Headers[MIMEHeaderName.Subscription_State].Value = String.Format( "active; expires={0}", this.SecondsTillExpiry );
			}

			return spb;
		}

		/// <summary>
		/// Sends a request with an optional payload and returns its CSeq. It returns -1 when the
		/// state is outside Connecting..Connected and 0 when an exception was caught and logged.
		/// The payload is compressed first, and only when that makes it smaller, then encrypted.
		/// Each applied step adds a suffix ("-lzo", then "-rc2") to the content type, and the
		/// receiver undoes the steps in reverse order.
		/// </summary>
		private int SendRequest(
			SipRequestTypes srt,
			byte[] btadata,
			string scontenttype
			)
		{
			if ( m_state < SessionState.Connecting || m_state > SessionState.Connected )
			{
				return -1;
			}

			try
			{
				SipPacketBuilder spb = CreateRequest( srt );

				byte[] btcryptdata = null;
				if ( btadata != null && btadata.Length > 0 )
				{
					if ( m_sipcommander.EnableCompression )
					{
						byte[] btzipped = compression.lzo.MiniLZO.Compress( btadata );
						if (
							!ReferenceEquals( btzipped, null ) &&
							btzipped.Length > 0 &&
							btzipped.Length < btadata.Length

							)
						{
							scontenttype += "-lzo";
							btadata = btzipped;
						}
					}

					if ( m_sipcommander.EnableEncryption )
					{
						scontenttype += "-rc2";
						btcryptdata = Crypter.RC2Encrypt( btadata, this.m_cryptkey );
					}
					else
					{
						btcryptdata = btadata;
					}

					// Payloads over CHUNKSIZE are split. Each chunk is a separate request with its
					// own CSeq, and its Content-Type ends in "-Chunk<id>;<offset>;<size>;<total>".
					// Example: 2000 bytes with id 3 go out as ";0;900;2000", ";900;900;2000" and
					// ";1800;200;2000".
					if ( btcryptdata.Length > CHUNKSIZE )
					{
						// The chunk id is raised before use, so the first chunked message carries
						// id 1, the value ConstructChunk expects first.
						this.UniqueChunkID++;

						Log.X( "Chunking {0} data", btcryptdata.Length );

						for ( int i = 0; i < btcryptdata.Length; )
						{
							if ( spb == null )
								spb = this.CreateRequest( srt );

							spb.Headers[MIMEHeaderName.Content_Encoding].Value = "8bit";

							int sendsize = Math.Min( CHUNKSIZE, btcryptdata.Length - i );

							spb.Headers[MIMEHeaderName.Content_Type].Value = scontenttype + "-Chunk" + UniqueChunkID.ToString() + ";" + i.ToString() + ";" + sendsize.ToString() + ";" + btcryptdata.Length.ToString();

							// Each chunk after the first is a freshly built request, and it is
							// given its own Via line here.
							if ( i > 0 )
								spb.Headers[MIMEHeaderName.Via].Value = SipViaHelpers.CreateNewViaLine( "UDP", spb.From.Host, spb.From.Port, SipViaHelpers.EncodeBranchIDFromHeaders( spb.Headers ) );

							byte[] btchunk = new byte[sendsize];
							if ( !ReferenceEquals( btchunk, null ) )
								Array.Copy( btcryptdata, i, btchunk, 0, sendsize );

							spb.Body = btchunk;

							this.SendPacket( spb.To, spb );
							i += CHUNKSIZE;

							btchunk = null;

							// The builder is discarded only while more data remains, so after the
							// loop spb is the last chunk and its CSeq is returned.
							if ( i < btcryptdata.Length )
								spb = null;
						}
					}
					else
					{
						spb.Headers[MIMEHeaderName.Content_Type].Value = scontenttype;
						spb.Headers[MIMEHeaderName.Content_Encoding].Value = "8bit";
						spb.Body = btcryptdata;
						SendPacket( spb.To, spb );
					}
				}
				else
				{
					SendPacket( spb.To, spb );
				}

				return spb.Dialogue.CSeq;
			}
			catch ( Exception ex )
			{
				Log.E( ex.ToString() );
			}
			return 0;
		}
		#endregion
		#region mem
		/// <summary>
		/// Largest body per packet; ConstructChunk also uses it to count how many segments complete
		/// a message.
		/// </summary>
		private const int CHUNKSIZE = 900;
		/// <summary>
		/// Number of CSeqs past the lowest acknowledged response that CheckResendRequests may send
		/// before more responses arrive.
		/// </summary>
		private const int SENDER_WINDOW_SIZE = 12;
		internal SipDialogue m_dialogue;
		internal ISIPCommander m_sipcommander;
		private int UniqueChunkID;
		private byte[] chunkCollector;
		private int chunkorder;
		/// <summary>
		/// Endpoint taken from a verified SUBSCRIBE's Via; when set, UpdateDestinationEndpoint
		/// sends everything there.
		/// </summary>
		private IPEndPoint m_proxyip;
		/// <summary>
		/// Record-Route saved from the peer's SUBSCRIBE and copied into every later request that
		/// has no Route of its own.
		/// </summary>
		private MimeHeader m_route;
		internal SessionState m_state;
		private DateTime m_expires;
		private DateTime m_nearexpires;
		private SipSessionTypes m_sessiontype;
		/// <summary>
		/// Empty until the handshake supplies a key; HasCryptKey tests it, and RC2 encryption in
		/// both directions uses it.
		/// </summary>
		private string m_cryptkey = string.Empty;
		private DateTime mLastKeepAliveDT = DateTime.Now;
		private DateTime mLastRecvDT = DateTime.Now;
		private object m_lock_dialog = new object();
		/// <summary>
		/// Received requests waiting for earlier CSeqs, keyed by the parser's CSeqReqType string.
		/// </summary>
		private SortedList<string, SIPReceivedPacket> m_recvrequests = new SortedList<string, SIPReceivedPacket>();
		private DateTime m_lastprocessedrequest_time = DateTime.Now;
		#endregion
		// no lockno nothing;
		private byte[] ConstructChunk( SipPacketParser spp, out string err )
		{
			byte[] btroot = null;

			bool bfail = false;
			err = "";

			try
			{
				string schunkheader = spp.Headers[MIMEHeaderName.Content_Type].Value;

				int iChunkIDS = schunkheader.IndexOf( "-Chunk" ) + "-Chunk".Length;
				int iChunkOrderS = schunkheader.IndexOf( ';', iChunkIDS ) + 1;
				int iChunkDataSizeS = schunkheader.IndexOf( ';', iChunkOrderS + 1 ) + 1;
				int iChunkIDE = schunkheader.IndexOf( ';', iChunkDataSizeS + 1 ) + 1;


				int chunkid = Convert.ToInt32( schunkheader.Substring( iChunkIDS, iChunkOrderS - iChunkIDS - 1 ) );

				// Only chunks of the message currently being assembled are accepted. A later
				// message gets no answer, so the sender keeps retrying it until this one is
				// complete.
				if ( chunkid != expected_chunk_id )
				{
					err = "OutOfOrder";
					return null;
				}

				// The full header string identifies a segment, so a retransmitted segment returns
				// null with an empty err, and the caller acknowledges it again.
				if ( chunksegments.ContainsKey( schunkheader ) ) return null;
				chunksegments.Add( schunkheader, this.chunkorder ); this.chunkorder++;

				int iOrder = Convert.ToInt32( schunkheader.Substring( iChunkOrderS, iChunkDataSizeS - iChunkOrderS - 1 ) );
				int iSize = Convert.ToInt32( schunkheader.Substring( iChunkDataSizeS, iChunkIDE - iChunkDataSizeS - 1 ) );
				int iMax = Convert.ToInt32( schunkheader.Substring( iChunkIDE ) );

				Log.X( "Constructing chunk {0}, data {1} / {2}", chunkid, iOrder, iSize );

				if ( iChunkIDS < 0 ||
						iChunkOrderS < 0 ||
						iChunkDataSizeS < 0 ||
						iChunkIDE < 0 ||
						iOrder < 0 ||
						iOrder + iSize > iMax )
				{
					bfail = true;
				}
				else
				{
					if ( this.chunkCollector == null )
						this.chunkCollector = new Byte[iMax];

					Array.Copy( spp.Body, 0, chunkCollector, iOrder, iSize );

					// Completion is judged by count. Example: a 2000-byte total is complete after
					// 3 distinct segments, since 3 × 900 = 2700 ≥ 2000. The state is then reset
					// and the next id is expected.
					if ( chunksegments.Count * CHUNKSIZE >= iMax )
					{
						chunksegments.Clear();
						chunkorder = 0;
						expected_chunk_id++;
						btroot = this.chunkCollector;
						this.chunkCollector = null;
					}
				}
			}
			catch ( Exception ex )
			{
				Log.E( ex.ToString() );
				bfail = true;
			}

			if ( bfail ) throw new SipException( "Malformed chunk header" );
			return btroot;
		}
		/// <summary>
		/// Reassembly state for incoming chunks; it relies on requests being handled one at a time
		/// by ProcessReceivedRequests.
		/// </summary>
		int expected_chunk_id = 1; Dictionary<string, int> chunksegments = new Dictionary<string, int>(); // no lock, always procd serial
		/// <summary>
		/// Handles payload-bearing requests. It reassembles chunks, decrypts, decompresses and
		/// dispatches by base content type. Content types outside "bin/x-BRIVOLIA" get no response
		/// at all. A caught exception turns the final answer into 400 Bad Request.
		/// </summary>
		private void HandleDataRequest( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			if ( !spp.Headers[MIMEHeaderName.Content_Type].Value.StartsWith( "bin/x-BRIVOLIA" ) ) return;

			bool bresponse = true;
			try
			{
				if ( spp.Body == null ) throw new Exception( "No Body" );
				byte[] btadata = null;

				string scontenttype = spp.Headers[MIMEHeaderName.Content_Type].Value;
				if ( scontenttype.Contains( "-Chunk" ) )
				{
					string serr;
					btadata = this.ConstructChunk( spp, out serr );
					// An incomplete or repeated segment is acknowledged with OK. An out-of-order
					// one gets no reply, so the sender resends it.
					if ( btadata == null )
					{
						if ( string.IsNullOrEmpty( serr ) )
						{
							this.SendPacket( spp.Contact, CreateResponse( spp,
								SipResponseCodes.OK ) );
						}
						return;
					}

					// Decryption runs on the reassembled whole because the sender encrypted before
					// chunking.
					if ( scontenttype.Contains( "-rc2" ) )
					{
						btadata = Crypter.RC2Decrypt( btadata, m_cryptkey );
					}

				}
				else if ( scontenttype.Contains( "-rc2" ) )
				{
					btadata = Crypter.RC2Decrypt( spp.Body, m_cryptkey );
				}
				else
				{
					btadata = spp.Body;
				}

				if ( ReferenceEquals( btadata, null ) || btadata.Length == 0 ) throw new Exception( "btadata is null or empty" );
				if ( scontenttype.Contains( "-lzo" ) )
				{
					btadata = compression.lzo.MiniLZO.Decompress( btadata );
					if ( ReferenceEquals( btadata, null ) || btadata.Length == 0 ) throw new Exception( "btadata after decompression is null or empty" );
				}

				if ( scontenttype.StartsWith( "bin/x-BRIVOLIA-bin" ) )
				{
					// When OnReceivedData returns false, no response is sent.
					if ( !this.OnReceivedData( spp, btadata ) ) return;
				}
				else if ( scontenttype.StartsWith( "bin/x-BRIVOLIA-obj" ) || spp.Headers[MIMEHeaderName.Content_Type].Value.StartsWith( "bin/x-BRIVOLIA-ito" ) )
				{
					using ( System.IO.MemoryStream memobj = new System.IO.MemoryStream( btadata ) )
					{
						object o = null;
						if ( spp.Headers[MIMEHeaderName.Content_Type].Value.StartsWith( "bin/x-BRIVOLIA-ito" ) )
						{
							SerializationReader rd = SerializationReader.GetReader( memobj );

							// An "-ito" body may hold several objects from a lazy batch, so
							// objects are read until the stream ends. Each non-null object is
							// passed on, and the handler's result is not checked.
							while ( memobj.Position < memobj.Length )
							{
								o = rd.ReadObject();
								if ( o != null ) OnReceivedSerializableObject( spp, o );
							}
						}
						else
						{
							// A "-obj" body holds one BinaryFormatter object, read with
							// ProtocolTypesBinder as its binder. A false result from the handler
							// suppresses the response.
							BinaryFormatter bformat = new BinaryFormatter { Binder = new ProtocolTypesBinder() };
							o = bformat.Deserialize( memobj );
							if ( o != null && !this.OnReceivedSerializableObject( spp, o ) )
								return;
						}
					}
				}
				else
					return;
			}
			catch ( Exception ex )
			{
				Log.E( "CID:{3}  {0}: {1} - {2}", ex.GetType().Name, ex.Message, ex.StackTrace, Dialogue.CallID );
				bresponse = false;
			}

			SipPacketBuilder spb = CreateResponse( spp,
				bresponse ? SipResponseCodes.OK : SipResponseCodes.Bad_Request
				);

			SendPacket( spp.Contact, spb );
		}

		public bool AutoResubscribe
		{
			get
			{
				return m_autoresubscribe;
			}
			set
			{
				m_autoresubscribe = value;
			}
		}
		private bool m_autoresubscribe = true;

		/// <summary>
		/// The peer confirmed our BYE: the session is marked Disconnected and the commander removes
		/// it.
		/// </summary>
		private void HandleByeResponse( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			this.ChangeState( SessionState.Disconnected );
			Log.I( "Session '{0}' ended by response.", spp.Dialogue.CallID );
			m_sipcommander.TerminateSession( this );
		}

		/// <summary>
		/// Client handshake driver. 401 ends the session as unauthorized. 407 supplies the key in
		/// Proxy-Authenticate and triggers a second SUBSCRIBE carrying Proxy-Authorization. A 200
		/// answer to that second SUBSCRIBE adopts the server's Contact and Expires and connects.
		/// Any other answer disconnects.
		/// </summary>
		private void HandleSubscribeResponse( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			if ( SessionType == SipSessionTypes.ServerSession )
				return;

			if ( spp.ResponseCode == SipResponseCodes.Unauthorized )
			{
				this.ChangeState( SessionState.Disconnected );
				this.OnAuthorizationResult( false );
			}
			else if ( spp.ResponseCode == SipResponseCodes.Proxy_Authentication_Required )
			{
				// A 407 that arrives while the session is already in the
				// Disconecting..Disconnected range is ignored, so a closing session does not start
				// a new handshake.
				if ( m_state <= SessionState.Disconnected && m_state >= SessionState.Disconecting )
					return;

				string sauthstring = spp.Headers[MIMEHeaderName.Proxy_Authenticate].Value;
				if ( ReferenceEquals( sauthstring, null ) || string.IsNullOrEmpty( sauthstring ) ) return;

				this.m_cryptkey = sauthstring;
				this.ChangeState( SessionState.ClientAuthorization );
				this.SendAuthorizingSubscribe();
			}
			else if ( spp.ResponseCode == SipResponseCodes.OK && m_state == SessionState.ClientAuthorization )
			{
				this.DestinationIP = IPAddress.Parse( spp.Contact.Host );
				this.DestinationPort = spp.Contact.Port;

				int exp;
				if (
					!( string.IsNullOrEmpty( spp.Headers[MIMEHeaderName.Expires].Value ) ) &&
					int.TryParse( spp.Headers[MIMEHeaderName.Expires].Value, out exp )
					)
					SetExpires( exp );

				this.ChangeState( SessionState.Connected );
				this.OnAuthorizationResult( true );
			}
			else
			{
				this.ChangeState( SessionState.Disconnected );
			}
		}

		public bool HasCryptKey
		{
			get
			{
				return !string.IsNullOrEmpty( m_cryptkey );
			}
		}

		/// <summary>
		/// Returns the current key, or creates one if none exists yet.
		/// </summary>
		public string CryptKey
		{
			get
			{
				if ( HasCryptKey )
					return m_cryptkey;

				return NewCryptKey;
			}
		}

		/// <summary>
		/// Every read creates and stores a new key, replacing any earlier one: 16 random bytes
		/// written as 32 lowercase hex digits, since BitConverter's "0A-1B-…" form is stripped of
		/// dashes and lowered.
		/// </summary>
		public string NewCryptKey
		{
			get
			{
				byte[] btrandom = new byte[16];
				using ( RandomNumberGenerator rng = RandomNumberGenerator.Create() )
				{
					rng.GetBytes( btrandom );
				}
				return m_cryptkey = BitConverter.ToString( btrandom ).Replace( "-", "" ).ToLower();
			}
		}

		/// <summary>
		/// These properties only pass values to and from the shared Conf login parameters.
		/// </summary>
		public string User
		{
			get
			{
				return Conf._user;
			}
			set
			{
				Conf._user = value;
			}
		}

		public string Event
		{
			get
			{
				return Conf._event;
			}
			set
			{
				Conf._event = value;
			}
		}

		public string UserAgent
		{
			get
			{
				return Conf._useragent;
			}
			set
			{
				Conf._useragent = value;
			}
		}

		public string SessionName
		{
			get
			{
				return Conf._client_session_name;
			}
			set
			{
				Conf._client_session_name = value;
			}
		}

		public IPAddress DestinationIP
		{
			get
			{
				return Conf._destip;
			}
			set
			{
				Conf._destip = value;
			}
		}

		public int DestinationPort
		{
			get
			{
				return Conf._destport;
			}
			set
			{
				Conf._destport = value;
			}
		}

		public bool UseTunnel
		{
			get
			{
				return Conf._usetunnel;
			}
			set
			{
				Conf._usetunnel = value;
			}
		}

		public IPAddress TunnelIP
		{
			get
			{
				return Conf._tunnelip;
			}
			set
			{
				Conf._tunnelip = value;
			}
		}

		public int TunnelPort
		{
			get
			{
				return Conf._tunnelport;
			}
			set
			{
				Conf._tunnelport = value;
			}
		}

		public int SlavePort
		{
			get
			{
				return Conf._slaveport;
			}
			set
			{
				Conf._slaveport = value;
			}
		}

		public string TunnelPass
		{
			get
			{
				return Conf._tunnelpass;
			}
			set
			{
				Conf._tunnelpass = value;
			}
		}

		public int ExpiryPeriod
		{
			get
			{
				return Conf._expires;
			}
			set
			{
				Conf._expires = value;
			}
		}

		public string DialPlanPrefix
		{
			get
			{
				return Conf._dialPlanOwnPrefix;
			}
			set
			{
				Conf._dialPlanOwnPrefix = value;
			}
		}

		public LoginParams Conf = new LoginParams();

		#endregion
		#region __STATE__

		public SessionState State
		{
			get
			{
				return m_state;
			}
		}

		/// <summary>
		/// Does nothing when the state is unchanged, so OnStateChanged only sees real transitions.
		/// </summary>
		protected internal void ChangeState( SessionState newstate )
		{
			if ( m_state == newstate )
				return;

			SessionState oldstate = m_state;
			m_state = newstate;
			this.OnStateChanged(
				oldstate, newstate );
		}

		#endregion

		#region __EXPIRY__

		public DateTime Expires
		{
			get
			{
				return m_expires;
			}
		}

		public bool IsExpired
		{
			get
			{
				return DateTime.Now > m_expires;
			}
		}

		public bool IsNearExpired
		{
			get
			{
				return DateTime.Now > m_nearexpires;
			}
		}

		/// <summary>
		/// Sets the hard expiry and a near-expiry 20 seconds earlier. Example: 300 seconds puts the
		/// near-expiry 280 seconds from now.
		/// </summary>
		public void SetExpires( int iseconds )
		{
			m_expires = DateTime.Now.AddSeconds( iseconds );
			int inear = iseconds - 20;
			if ( iseconds < 0 ) iseconds = 0; // expire quickly
			m_nearexpires = DateTime.Now.AddSeconds( inear );
		}

		/// <summary>
		/// Whole seconds left, truncated; 0 once the expiry has passed. CreateRequest advertises
		/// this value to the peer.
		/// </summary>
		public int SecondsTillExpiry
		{
			get
			{
				DateTime currenttime = DateTime.Now;

				if ( m_expires <= currenttime ) return 0;

				int retval = (int)this.m_expires.Subtract( currenttime ).TotalSeconds;
				if ( retval < 0 ) retval = 0;
				return retval;
			}
		}

		#endregion

		#region __KEEP_ALIVE__

		/// <summary>
		/// A connected client sends an INFO keep-alive once nothing has arrived for
		/// KeepAliveInterval seconds, and at most once per interval. Any packet the peer sends back
		/// resets the receive clock.
		/// </summary>
		public void CheckKeepAlive()
		{
			if ( SessionType == SipSessionTypes.ServerSession || this.State != SessionState.Connected )
				return;

			if ( ( DateTime.Now - mLastRecvDT ).TotalSeconds >= m_sipcommander.KeepAliveInterval)
			{
				if ( ( DateTime.Now - this.mLastKeepAliveDT).TotalSeconds > this.m_sipcommander.KeepAliveInterval)
				{
					mLastKeepAliveDT = DateTime.Now;

					SendRequest( SipRequestTypes.INFO, Encoding.UTF8.GetBytes( "Cmd: Keep-Alive" ) );
				}
			}
		}

		#endregion

		#region __INCOMING_PROCESS__
		/// <summary>
		/// Local address chosen for each destination IP string, filled by CreateRequest.
		/// </summary>
		private SortedList<string, string> m_ipcache = new SortedList<string, string>();

		/// <summary>
		/// Entry point for packets of this session. Every packet refreshes the receive clock, even
		/// one discarded later. Responses must match a pending request by CSeq, and each match
		/// takes that request's resends back out of the resend weight. Requests get their Via
		/// updated with the real source endpoint and go to ordered processing.
		/// </summary>
		internal void ProcessIncomingPacket( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			this.mLastRecvDT = DateTime.Now;

			if ( spp.IsResponse )
			{
				SIPRequest req;
				lock ( m_requests ) // the big lock
				{

					if ( !m_requests.TryGetValue( spp.Dialogue.CSeq, out req ) )
					{
						Log.I( "DISCARD Response,CID:{3},CSEQ:{0},RESP:{1},FROM:{2}",
							spp.Dialogue.CSeq,
							spp.Dialogue.RequestType.ToString(),
							spp.From != null ? spp.From.ToString() : "?",
							this.Dialogue.CallID
							);
						return;
					}
					this.m_resentweight -= req.Resends;
					m_requests.Remove( spp.Dialogue.CSeq );
				}

				// The pending entry has already been removed here, even when a differing request
				// type drops the response.
				if ( req.RequestType != spp.Dialogue.RequestType ) return;

				this.OnReceivedResponse( ipa, spp );

				// The second overload updates the response window that limits sending in
				// CheckResendRequests.
				if ( spp.Dialogue != null )
					OnReceivedResponse(
						spp.Dialogue.RequestType,
						spp.Dialogue.CSeq, spp.ResponseCode );
			}
			else
			{
				if ( !m_sipcommander.IsStackThreadAlive ) return;

				SipViaHelpers.UpdateViaLine(
					spp.Headers,
					ipa.EndPoint.Address.ToString(),
					ipa.EndPoint.Port
					);

				this.ProcessReceivedRequests( ipa, spp );
			}
		}

		#endregion

		#region __TIMEOUT__
		/// <summary>
		/// True once no packet has arrived for more than the commander's SessionTimeout seconds.
		/// </summary>
		public bool HasTimedOut()
		{
			if ( ( DateTime.Now - this.mLastRecvDT ).TotalSeconds > this.m_sipcommander.SessionTimeout )
				return true;
			return false;
		}
		#endregion

		#region __SEND_PACKETS__

		/// <summary>
		/// Responses are sent at once. Requests get a new per-type CSeq, a copied Route and a place
		/// in m_requests; they are not sent here, because CheckResendRequests transmits them within
		/// the send window. A CSeq already pending is not replaced.
		/// </summary>
		protected void SendPacket( SipUri contacturi, SipPacketBuilder spb )
		{
			SIPSentPacketEventArgs spa = null;

			if ( !spb.IsResponse )
			{
				if ( m_route != null && !spb.Headers.Contains( MIMEHeaderName.Route ) )
				{
					// client sessions have a route.
					spb.Headers[MIMEHeaderName.Route].Clear();
					spb.Headers[MIMEHeaderName.Route].CopyFrom( m_route );
				}

				spb.Dialogue = new SipDialogue(
					this.GetNextCSeq( spb.RequestType ),
					spb.RequestType,
					m_dialogue.CallID
					);
				m_dialogue.NextSequence();

				spa = new SIPSentPacketEventArgs( this, contacturi, spb );
			}

			spb.Headers[MIMEHeaderName.Event].Value = this.Event;
			IPEndPoint destination;

			if ( !spb.IsResponse )
			{
				lock ( m_requests )
				{
					if ( !m_requests.ContainsKey( spb.Dialogue.CSeq ) )
					{
						Log.X( "  . . adding request  {0}  :  {1} {2}", spb.Dialogue.CallID, spb.RequestType, spb.Dialogue.CSeq );
						this.m_requests.Add( spb.Dialogue.CSeq, new SIPRequest( contacturi, spb ) );
					}
				}
			}
			else
			{
				destination = UpdateDestinationEndpoint( contacturi, spb );
				m_sipcommander.SendPacket( contacturi, spb, spa, destination );
			}
		}

		/// <summary>
		/// Chooses the target in order: the stored proxy endpoint, then the Via endpoint for
		/// responses, then TunnelIP:SlavePort in tunnel mode, and last the contact host, with port
		/// 9030 when the contact port is not valid. A request without Via gets its headers
		/// generated and a Via line added.
		/// </summary>
		public IPEndPoint UpdateDestinationEndpoint( SipUri contacturi, SipPacketBuilder spb )
		{
			IPEndPoint destination = null;
			IPEndPoint viaep = SipViaHelpers.GetEndPointFromVia( spb.Headers );
			if ( m_proxyip != null )
			{
				destination = m_proxyip;
			}
			else if ( spb.IsResponse && viaep != null )
			{
				// for server calls
				destination = viaep;
			}
			else if ( UseTunnel )
			{
				destination = new IPEndPoint( this.TunnelIP, this.SlavePort );
			}
			else
			{
				destination = new IPEndPoint(
					IPAddress.Parse( contacturi.Host ),
					contacturi.IsValidPort ? contacturi.Port : 9030
					);
			}

			if ( !spb.IsResponse && !spb.Headers.Contains( MIMEHeaderName.Via ) )
			{
				spb.GenerateHeaders();
				spb.Headers[MIMEHeaderName.Via].Value = SipViaHelpers.CreateNewViaLine(
					"UDP",
					spb.From.Host,
					spb.From.Port,
					SipViaHelpers.EncodeBranchIDFromHeaders( spb.Headers )
					);
			}

			return destination;
		}

		private Dictionary<SipRequestTypes, int> m_send_cseq = new Dictionary<SipRequestTypes, int>();
		/// <summary>
		/// Per-type counter that starts at 1. Example: two NOTIFYs get 1 and 2, and the first INFO
		/// still gets 1.
		/// </summary>
		public int GetNextCSeq( SipRequestTypes srt )
		{
			int seq = 1;
			if ( !m_send_cseq.TryGetValue( srt, out seq ) )
			{
				seq = 1;
			}
			m_send_cseq[srt] = seq + 1;
			return seq;
		}

		private Dictionary<SipRequestTypes, int> m_recv_cseq = new Dictionary<SipRequestTypes, int>();
		/// <summary>
		/// Next CSeq accepted from the peer for a request type; 1 before any request of that type
		/// was processed.
		/// </summary>
		public int GetExpectedRequestCSeq( SipRequestTypes srt )
		{
			int seq = 1;
			if ( !m_recv_cseq.TryGetValue( srt, out seq ) )
			{
				return 1;
			}
			return seq;
		}
		public void SetExpectedRequestCSeq( SipRequestTypes srt, int seq )
		{
			m_recv_cseq[srt] = seq;
		}

		private Dictionary<SipRequestTypes, SortedList<int, int>> m_cseq_response_window = new Dictionary<SipRequestTypes, SortedList<int, int>>();
		/// <summary>
		/// Lowest key in the type's response window, or -1 when no response has been seen.
		/// </summary>
		public int MinCSeqResponse( SipRequestTypes srt )
		{
			SortedList<int, int> windows = null;
			if ( m_cseq_response_window.TryGetValue( srt, out windows ) )
				if ( windows.Count > 0 )
					return windows.Keys[0];

			return -1;
		}
		/// <summary>
		/// Records an answered CSeq and drops the lowest key while the next key follows it
		/// directly. Example: after 3, then 5, the window holds [3,5]; adding 4 collapses it to
		/// [5]. The lowest key is thus the end of the first unbroken run.
		/// </summary>
		public void UpdResponseWindow( SipRequestTypes srt, int cseq )
		{
			Log.X( "Updating zINDOW {0} {1} - windowsCount ={2}", srt, cseq, m_cseq_response_window.Count );
			SortedList<int, int> windows = null;

			{
				if ( !m_cseq_response_window.TryGetValue( srt, out windows ) )
				{
					Log.X( " zWindow new sorted list" );
					windows = new SortedList<int, int>();
					m_cseq_response_window[srt] = windows;
				}

				windows[cseq] = cseq;
				Log.X( " zWindow responses count = {0}", windows.Count );

				while ( windows.Count > 1 && ( windows.Keys[1] == windows.Keys[0] + 1 ) )
				{
					Log.X( "WINDOW REMOVE {0} {1}", srt, windows.Keys[0] );
					windows.Remove( windows.Keys[0] );
				}
			}
		}

		DateTime m_nextresendcheck = DateTime.Now;
		public Dictionary<string, long> mSeqTable;
		private SortedList<int, SIPRequest> m_requests = new SortedList<int, SIPRequest>();
		/// <summary>
		/// Runs periodically to send queued requests and retry expired ones. Requests that cannot
		/// be retried are dropped, and a SUBSCRIBE among them ends the session as LoginTimeout. The
		/// method also watches a resend weight and ends a session that keeps resending. Packets go
		/// out outside the lock, and buffered received requests are drained at the end.
		/// </summary>
		internal void CheckResendRequests()
		{
			// Once past Connected, pending requests are discarded instead of sent.
			if ( m_state > SessionState.Connected )
			{
				lock ( m_requests )
					m_requests.Clear();

				return;
			}

			List<int> failedreqs = new List<int>();
			List<SIPRequest> resendlist = new List<SIPRequest>();

			lock ( m_requests )
			{
				SIPRequest subscribe = null;
				foreach ( KeyValuePair<int, SIPRequest> req in m_requests )
				{
					// A request with Resends of -1 is sent only while its CSeq is below the lowest
					// answered CSeq + SENDER_WINDOW_SIZE + 1. Example: with no responses yet the
					// bound is 12, so CSeqs 1–11 go out.
					if ( req.Value.Resends == -1 )
					{
						if ( req.Value.SPB.Dialogue.CSeq < MinCSeqResponse( req.Value.SPB.RequestType ) + SENDER_WINDOW_SIZE + 1 )
						{
							// got acks outside window, request outside window will resend himself as we are sending events :/
							req.Value.ResetExpiry( false );
							resendlist.Add( req.Value );
						}
					}
					else if ( req.Value.IsExpired )
					{
						if ( !req.Value.CanResend )
						{
							failedreqs.Add( req.Key );
							if ( req.Value.RequestType == SipRequestTypes.SUBSCRIBE )
							{
								subscribe = req.Value; break;
							}
							continue;
						}

						resendlist.Add( req.Value );
					}
				}
				if ( subscribe != null )
				{
					Log.I( "Session Login Timeout. SUBSCRIBE got no responses", subscribe.Resends );
					this.EndSession();
					this.ChangeState( SessionState.LoginTimeout );
				}
			}

			foreach ( SIPRequest req in resendlist )
			{
				req.ResetExpiry();

				Log.I( "(RE)SEND:CID:{3},CSEQ:{0},REQ:{1},TO:{2}, resends={4}",
					req.CSeq,
					req.RequestType.ToString(),
					req.ContactUri != null ? req.ContactUri.ToString() : "?",
					req.SPB.Dialogue.CallID, req.Resends + 1
					);

				// resend
				IPEndPoint destination = UpdateDestinationEndpoint( req.ContactUri, req.SPB );
				m_sipcommander.SendPacket( req.ContactUri, req.SPB, null, destination );

				// The weight grows by the new resend count, so a request resent three times adds
				// 1+2+3. A matching response subtracts its Resends.
				req.Resends++;
				m_resentweight += req.Resends; // = subscribe might do 3, its not a very importaint calculation.
			}

			bool bresend3ttimeout = false;

			// Every 10 seconds a weight of 30 or more ends the session. Otherwise the weight
			// decays by 30, never below 0.
			if ( DateTime.Now >= this.m_nextresendcheck )
			{
				if ( m_resentweight >= 30 )
				{
					Log.X( "Session {0} seems out of sync. Terminating session. Req.Count={1}", this.m_dialogue.CallID, m_requests.Count );
					bresend3ttimeout = true;
					m_resentweight = 0;
				}

				m_resentweight -= 30;
				if ( m_resentweight < 0 )
					m_resentweight = 0; // invalidated
				m_nextresendcheck = DateTime.Now.AddSeconds( 10 );
			}

			lock ( m_requests )
			{
				if ( bresend3ttimeout )
				{
					m_requests.Clear();
					this.EndSession();
				}
				else foreach ( int i in failedreqs )
					{
						m_requests.Remove( i );
					}
			}

			this.ProcessReceivedRequests( null, null );
		}
		int m_resentweight = 0;

		public int MaxExpires
		{
			get
			{
				return m_maxexpires;
			}
			set
			{
				m_maxexpires = value;
			}
		}
		private int m_maxexpires = 300;

		public SipSessionTypes SessionType
		{
			get
			{
				return m_sessiontype;
			}
			set
			{
				m_sessiontype = value;
			}
		}

		#endregion

		#region __SERVER_REQ__

		/// <summary>
		/// Answers OK before marking the session Disconnected and having the commander remove it.
		/// </summary>
		private void HandleByeRequest( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			SipPacketBuilder spb = CreateResponse( spp, SipResponseCodes.OK );
			SendPacket( spp.Contact, spb );
			this.ChangeState( SessionState.Disconnected );
			Log.I( "Session '{0}' ended by request.", spp.Dialogue.CallID );
			m_sipcommander.TerminateSession( this );
		}

		/// <summary>
		/// Server side of the handshake. The Expires header and an event accepted by OnAcceptEvent
		/// are required. Without a key or a Proxy-Authorization header, the server answers 407 with
		/// a fresh key. When the decrypted authorization passes OnServerAuthenticating, the server
		/// stores routing, answers 200 with the granted Expires, sends a verification NOTIFY and
		/// enters Connecting. Otherwise it answers 401.
		/// </summary>
		private void HandleSubscribeRequest( ReceivedPacketArgs ipa, SipPacketParser spp )
		{
			if ( SessionType == SipSessionTypes.ClientSession )
				return;

			UserAgent = spp.Headers[MIMEHeaderName.User_Agent].Value;

			int iexpires = HandleExpiresHeader( spp );

			SipPacketBuilder spb;

			if ( iexpires == -1 )
			{
				spb = CreateResponse( spp, SipResponseCodes.Bad_Request );
				SendPacket( spp.Contact, spb );
				return;
			}

			if ( string.IsNullOrEmpty( spp.Headers[MIMEHeaderName.Event].Value )
				||
				!OnAcceptEvent(
					spp.Contact,
					spp.Headers[MIMEHeaderName.Event].Value )
				)
			{
				spb = CreateResponse( spp, SipResponseCodes.Bad_Event );
				SendPacket( spp.Contact, spb );
				return;
			}

			m_sessiontype = SipSessionTypes.ServerSession;

			string scauth = spp.Headers[MIMEHeaderName.Proxy_Authorization].Value;
			if ( !HasCryptKey || string.IsNullOrEmpty( scauth ) )
			{
				ChangeState( SessionState.ServerAuthenticating );

				spb = CreateResponse( spp, SipResponseCodes.Proxy_Authentication_Required );
				spb.Headers[MIMEHeaderName.Proxy_Authenticate].Value = NewCryptKey;
				SendPacket( spp.Contact, spb );
			}
			else
			{
				// A fresh authenticated SUBSCRIBE on a connected session first drops the state to
				// Disconnected.
				if ( m_state == SessionState.Connected )
				{
					// one time login.
					ChangeState( SessionState.Disconnected );
				}

				this.User = spp.From.User;
				this.Event = spp.Headers[MIMEHeaderName.Event].Value;

				if ( this.OnServerAuthenticating( Crypter.RC2Decrypt( scauth, CryptKey ) ) )
				{
					IPEndPoint sotherep = null;

					if ( spp.Headers.Contains( MIMEHeaderName.Record_Route ) )
						this.m_route = spp.Headers[MIMEHeaderName.Record_Route];

					// When the SUBSCRIBE's headers give a Via endpoint, it becomes the destination
					// for all later packets, through UpdateDestinationEndpoint.
					if ( ( sotherep = SipViaHelpers.GetEndPointFromVia( spp.Headers ) ) != null )
					{
						m_proxyip = sotherep;
					}

					this.DestinationIP = IPAddress.Parse( spp.Contact.Host );
					this.DestinationPort = spp.Contact.Port;

					spb = CreateResponse( spp, SipResponseCodes.OK );
					spb.Headers[MIMEHeaderName.Expires].Value = iexpires.ToString();
					SendPacket( spp.Contact, spb );

					// validation message.
					sollavex.assistant.OPCustomOperation opco = new sollavex.assistant.OPCustomOperation( 4 );
					opco.SetDataParameter( "Verify Handshake", "Handshake" );
					this.SendSerializableObject( SipRequestTypes.NOTIFY, opco );

					ChangeState( SessionState.Connecting );
				}
				else
				{
					spb = CreateResponse( spp, SipResponseCodes.Unauthorized );
					SendPacket( spp.Contact, spb );
					ChangeState( SessionState.Disconnected );
				}
			}
		}

		/// <summary>
		/// Builds a response that copies the request's Via and dialogue and swaps From and To. It
		/// is flagged as a response, so SendPacket sends it immediately and leaves its CSeq alone.
		/// </summary>
		protected SipPacketBuilder CreateResponse( SipPacketParser spp, SipResponseCodes src )
		{
			SipPacketBuilder spb = new SipPacketBuilder();

			spb.IsResponse = true;

			if ( spp.Headers.Contains( MIMEHeaderName.Via ) )
				spb.Headers[MIMEHeaderName.Via].CopyFrom( spp.Headers[MIMEHeaderName.Via] );

			spb.Dialogue = new SipDialogue( spp.Dialogue );
			spb.Dialogue.RequestType = spp.RequestType;

			spb.Contact = spp.To;
			spb.From = spp.To;
			spb.To = spp.From;
			spb.ResponseCode = src;
			return spb;
		}

		/// <summary>
		/// Grants the requested lease capped at MaxExpires (default 300) and applies it locally.
		/// Example: 3600 becomes 300. Only a missing or empty header returns -1, because a failed
		/// TryParse sets retd to 0.
		/// </summary>
		private int HandleExpiresHeader( SipPacketParser spp )
		{
			int retd = -1;
			if ( !string.IsNullOrEmpty( spp.Headers[MIMEHeaderName.Expires].Value ) &&
					int.TryParse( spp.Headers[MIMEHeaderName.Expires].Value, out retd ) )
			{
				if ( retd > m_maxexpires )
					retd = m_maxexpires;

				SetExpires( retd );
			}
			return retd;
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Sessions order by their dialogue's own comparison. A null or non-session argument, or an
		/// exception, gives -1, and two sessions without dialogues compare equal.
		/// </summary>
		public int CompareTo( object obj )
		{
			try
			{
				if ( obj == null ) return -1;
				if ( !( obj is sollavex.sip.SIPSession ) ) return -1;
				SIPSession sOther = obj as SIPSession;

				SipDialogue sd1 = this.i_Dialogue;
				SipDialogue sd2 = sOther.i_Dialogue;

				if ( sd1 == null && sd2 == null ) return 0;
				if ( sd2 == null ) return -1;
				if ( sd1 == null ) return 1;
				return sd1.CompareTo( sd2 );
			}
			catch ( Exception ex )
			{
				Log.E( "{0}: {1} - {2}", ex.GetType().Name, ex.Message, ex.StackTrace );
				return -1;
			}
		}
		#endregion

		#region ctor
		public SIPSession()
		{
			// Starting the lazy-send clock here makes the first LazySendTransmit wait at least 500
			// ms.
			this.mLastLazySent = DateTime.Now;
		}
		#endregion

		#region __EVENTS_FOR_OVERRIDE_AND_RESPONSIVE_EXTENSION__
		public abstract void OnConstruct();
		public abstract void OnTerminate();

		public virtual string OnClientAuthorizing()
		{
			return string.Empty;
		}

		public virtual void OnAuthorizationResult( bool bauthorized )
		{
		}

		public virtual void OnStateChanged( SessionState oldstate, SessionState newstate )
		{
		}

		#region OnReceivedResponse
		/// <summary>
		/// Overrides should call this base method, because the window it updates is what lets
		/// CheckResendRequests send beyond the first window of CSeqs.
		/// </summary>
		public virtual bool OnReceivedResponse( SipRequestTypes srt, int sequence, SipResponseCodes respcode )
		{
			this.UpdResponseWindow( srt, sequence );
			return true;
		}

		/// <summary>
		/// Default rejects every event, so a server subclass must override this to accept
		/// subscriptions.
		/// </summary>
		public virtual bool OnAcceptEvent( SipUri senderuri, string sevent )
		{
			return false;
		}

		/// <summary>
		/// Default rejects every login; the argument is the client's authorization string after RC2
		/// decryption.
		/// </summary>
		public virtual bool OnServerAuthenticating( string sauthorizationstring )
		{
			return false;
		}

		public virtual bool OnReceivedData( SipPacketParser spp, byte[] btadata )
		{
			return true;
		}

		public virtual bool OnReceivedSerializableObject( SipPacketParser spp, object obj )
		{
			return true;
		}
		#endregion
		#endregion
	}
}
