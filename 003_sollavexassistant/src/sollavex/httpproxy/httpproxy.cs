/*
 * Serves a minimal HTTP exchange per TCP client. HttpProxy accepts connections and owns two
 * events. Each HttpConnection reads the request in 64-byte chunks into a memory stream until the
 * blank line after the headers plus any Content-Length body has arrived. It then passes the raw
 * bytes to ClientRequestReceivedEvent, whose handler returns a state object. A later DataReadySend
 * call supplies the response stream, which is written back in 8 KB asynchronous chunks. At the
 * end, EndSendResponseEvent receives that stream and state, and the connection stops.
 */
namespace sollavex.httpproxy;

using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using sollavex.assistant.controls; //sollavex Assistant controls
using sollavex.sip; //sollavex SIP
using sollavex.net.common;

public class HttpProxy : NetServerBase<HttpConnection>
{
	public HttpProxy()
	{
	}

	public bool Start()
	{
		// Listens on all IPv4 interfaces at port 80.
		return Start("0.0.0.0", 80);
	}

	public bool Start(string sIPAddress)
	{
		return Start(sIPAddress, 80);
	}

	/// <summary>
	/// Returning false closes the connection; objstate comes back unchanged in
	/// EndSendResponseEvent.
	/// </summary>
	public delegate bool ClientRequestReceivedDelegate(byte[] btarequest, Guid clientguid, out object objstate);

	public event ClientRequestReceivedDelegate ClientRequestReceivedEvent;

	public delegate void EndSendResponseDelegate(Stream strm, object objstate);

	public event EndSendResponseDelegate EndSendResponseEvent;

	internal bool OnClientRequestReceived(byte[] btarequest, Guid clientguid, out object objstate)
	{
		objstate = null;
		// With no subscriber every request is refused and its connection closed.
		if (ClientRequestReceivedEvent == null)
		{
			return false;
		}
		// With several subscribers only the last handler's return value counts.
		return ClientRequestReceivedEvent(btarequest, clientguid, out objstate);
	}

	internal void OnEndSendResponse(Stream strm, object objstate)
	{
		EndSendResponseEvent?.Invoke(strm, objstate);
	}
}

public class HttpConnection : NetClientBase<HttpProxy>
{
	private const int cns_SendBuffer = 8192;

	/// <summary>
	/// Bytes allowed while a request is still incomplete.
	/// </summary>
	private const int cns_RecvLimit = 10240;

	private int m_totalbytesread;

	private MemoryStream m_msreq;

	private Stream m_sendstream;

	private object m_objstate;

	private bool m_readingcontents;

	private byte[] m_sendbta = new byte[cns_SendBuffer];

	/// <summary>
	/// -1 means no usable Content-Length has been seen.
	/// </summary>
	private int m_readcontentbytes = -1;

	public HttpConnection()
	{
		Log.I("New HTTP Connection: {0}", ID.ToString());
	}

	public override void Start()
	{
		StartWaitRequest();
	}

	private bool DoSendResponse()
	{
		if (m_sendstream == null)
		{
			return false;
		}

		// An empty response stream ends the exchange at once, without any write.
		int cnt = m_sendstream.Read(m_sendbta, 0, cns_SendBuffer);

		if (cnt == 0)
		{
			m_srv.OnEndSendResponse(m_sendstream, m_objstate);

			m_sendstream.Dispose();

			m_sendstream = null;

			Stop();

			return false;
		}

		// Each completed write continues in ReadySendCallback, which reads and writes the next
		// chunk until the stream is exhausted.
		m_tcpc.GetStream().BeginWrite(m_sendbta, 0, cnt, new AsyncCallback(ReadySendCallback), null);

		return true;
	}

	public void ReadySendCallback(IAsyncResult ar)
	{
		try
		{
			m_tcpc.GetStream().EndWrite(ar);

			int cnt = m_sendstream.Read(m_sendbta, 0, cns_SendBuffer);

			if (cnt == 0)
			{
				Thread.Sleep(1);
				Thread.Sleep(0);

				m_srv.OnEndSendResponse(m_sendstream, m_objstate);

				m_sendstream = null;

				Stop();
			}
			else
			{
				m_tcpc.GetStream().BeginWrite(m_sendbta, 0, cnt, new AsyncCallback(ReadySendCallback), null);
			}
		}
		catch (Exception)
		{
			// The end event fires here only if the stream was still assigned, so one exchange
			// raises it only once.
			if (m_sendstream != null)
			{
				m_srv.OnEndSendResponse(m_sendstream, m_objstate);

				m_sendstream.Dispose();

				m_sendstream = null;
			}

			Stop();
		}
	}

	private Regex m_contlenrgx = new Regex(@"content-length:\s*(?<bytes>\d+)\r\n", RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Multiline);

	private string GetRegExMatchValueString(Match mtch, string sgroupname)
	{
		if (mtch == null || !mtch.Success)
		{
			return string.Empty;
		}

		try
		{
			return mtch.Groups[sgroupname].Value.Trim() ?? string.Empty;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Receive buffer; every read fills at most these 64 bytes.
	/// </summary>
	private byte[] m_tempbta = new byte[64];

	public void ReadyRecvCallback(IAsyncResult ar)
	{
		try
		{
			int cnt = m_tcpc.GetStream().EndRead(ar);

			// A zero-byte read means the peer closed the connection.
			if (cnt == 0)
			{
				Log.X("Ended connection");

				Stop();

				return;
			}

			bool brecvdone = false;

			//Add read to buffer
			m_msreq.Write(m_tempbta, 0, cnt);

			if (m_readingcontents)
			{
				m_readcontentbytes -= cnt;

				if (m_readcontentbytes <= 0)
				{
					brecvdone = true;
				}
			}
			else
			{
				//Verify if headers are complete
				byte[] btareq = m_msreq.ToArray();

				int ihdr;

				// After adding 4, ihdr indexes the first body byte; e.g. a 100-byte buffer with
				// the terminator at 60 gives ihdr 64, so 36 body bytes are already here, and
				// Content-Length 50 leaves 14 to read.
				if ((ihdr = NetHelpers.IndexOf(btareq, NetHelpers.StringToByteEncoding("\r\n\r\n"))) >= 0)
				{
					ihdr += 4;

					long lastpos = m_msreq.Position;

					m_msreq.Position = 0;

					// Rescans the headers from the start; Position is restored afterwards so later
					// chunks append at the end.
					StreamReader sr = new StreamReader(m_msreq, Encoding.ASCII);

					string line;

					while ((line = sr.ReadLine()) != null)
					{
						if (line.StartsWith("Content-Length:", StringComparison.InvariantCultureIgnoreCase))
						{
							m_readcontentbytes = NetHelpers.GetValue(line.Substring("Content-Length:".Length).Trim(), -1);

							if (m_readcontentbytes >= 0)
							{
								m_readcontentbytes -= btareq.Length - ihdr;

								m_readingcontents = true;

								break;
							}
						}

						if (string.IsNullOrEmpty(line))
						{
							break;
						}
					}

					// No Content-Length, or a body already complete, finishes the request now.
					if (m_readcontentbytes <= 0)
					{
						brecvdone = true;
					}

					m_msreq.Position = lastpos;
				}
			}

			if (brecvdone)
			{
				//Request received

				byte[] btareq = m_msreq.ToArray();

				// m_objstate is kept for the end event after the response is sent.
				if (!m_srv.OnClientRequestReceived(btareq, base.ID, out m_objstate))
				{
					Stop();
				}

				// No read is queued, so the connection idles until DataReadySend supplies a
				// response.
				return;
			}
			else
			{
				//Continue receiving

				//Increment to a limit
				m_totalbytesread += cnt;

				// Only incomplete requests are counted, so anything beyond 10240 bytes without
				// finishing is dropped.
				if (m_totalbytesread > cns_RecvLimit)
				{
					Log.X("Request size exceeded limit");

					Stop();

					return;
				}

				ContinueWaitRequest();
			}
		}
		catch (Exception ex)
		{
			Log.E("{0}:{1} - {2}", ex.GetType().Name, ex.Message, ex.StackTrace);

			Stop();
		}
	}

	public bool DataReadySend(Stream strm)
	{
		// Sending runs on a pool thread; false means the work item could not be queued.
		return ThreadPool.QueueUserWorkItem(new WaitCallback(UWI_DataReadySend), strm);
	}

	private void UWI_DataReadySend(object state)
	{
		try
		{
			m_sendstream = (Stream)state;

			DoSendResponse();

			// Clears the counters only; m_msreq keeps the bytes already received.
			ResetProcess();
		}
		catch (Exception ex)
		{
			Log.E("{0}:{1} - {2}", ex.GetType().Name, ex.Message, ex.StackTrace);

			Stop();
		}
	}

	private void ResetProcess()
	{
		m_totalbytesread = 0;

		m_readingcontents = false;

		m_readcontentbytes = -1;
	}

	private void ContinueWaitRequest()
	{
		m_tcpc.GetStream().BeginRead(m_tempbta, 0, 64, new AsyncCallback(ReadyRecvCallback), this);
	}

	private void StartWaitRequest()
	{
		// A fresh buffer for each StartWaitRequest, which only Start calls.
		m_msreq = new MemoryStream();
		
		ContinueWaitRequest();
	}
}
