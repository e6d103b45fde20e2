using System;
using System.Text;

namespace sollavex.sip
{
#region SipPacketBuilder class

  /// <summary>
  /// Creates a SIP packet
  /// </summary>
  public class SipPacketBuilder
  {

    private MimeHeaderList m_mhl = new MimeHeaderList();
    private SipRequestTypes m_reqtype;
    private SipDialogue m_dialogue;
    private SipUri m_from;
    private SipUri m_to;
    private SipUri m_contact;
    private byte[] m_body;
    private SipResponseCodes m_respcode;
    private bool m_bresponse;
    private string m_lastpacketencoded = String.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    public SipPacketBuilder()
    {
    }

    /// <summary>
    /// SIP request command
    /// </summary>
    public SipRequestTypes RequestType
    {
      get
      {
        return m_reqtype;
      }
      set
      {
        m_reqtype = value;
      }
    }
    /// <summary>
    /// Packet MIME headers
    /// </summary>
    public MimeHeaderList Headers { get { return m_mhl; } }
    /// <summary>
    /// SIP dialogue for this session
    /// </summary>
    public SipDialogue Dialogue
    {
      get
      {
        return m_dialogue;
      }
      set
      {
        m_dialogue = value;
      }
    }
    /// <summary>
    /// From request
    /// </summary>
    public SipUri From
    {
      get
      {
        return m_from;
      }
      set
      {
        m_from = value;
      }
    }
    /// <summary>
    /// To request
    /// </summary>
    public SipUri To
    {
      get
      {
        return m_to;
      }
      set
      {
        m_to = value;
      }
    }
    /// <summary>
    /// Contact
    /// </summary>
    public SipUri Contact
    {
      get
      {
        return m_contact;
      }
      set
      {
        m_contact = value;
      }
    }
    /// <summary>
    /// The packet body which would be the actual request data
    /// </summary>
    public byte[] Body
    {
      get
      {
        return m_body;
      }
      set
      {
        m_body = value;
      }
    }
    /// <summary>
    /// SIP response code
    /// </summary>
    public SipResponseCodes ResponseCode
    {
      get
      {
        return m_respcode;
      }
      set
      {
        m_respcode = value;
      }
    }
    /// <summary>
    /// Indicates if the packet is a response not a request
    /// </summary>
    public bool IsResponse
    {
      get
      {
        return m_bresponse;
      }
      set
      {
        m_bresponse = value;
      }
    }

    /// <summary>
    /// Generate headers
    /// </summary>
    public void GenerateHeaders()
    {
      if (m_dialogue == null)
        throw new SipException("Dialogue object is not set.");
      if (m_to == null)
        throw new SipException("To object is not set.");
      if (m_from == null)
        throw new SipException("From object is not set.");
      if (m_contact == null)
        throw new SipException("Contact object is not set.");

      // Ensure headers are in order
      Headers.Insert(0, MIMEHeaderName.Via);
      // Each Insert moves an existing header to the given slot, so these eight headers lead the
      // list in this order, and any other headers follow in their earlier order.
      Headers.Insert(1, MIMEHeaderName.Record_Route);
      Headers.Insert(2, MIMEHeaderName.Route);
      Headers.Insert(3, MIMEHeaderName.To);
      Headers.Insert(4, MIMEHeaderName.From);
      Headers.Insert(5, MIMEHeaderName.Contact);
      Headers.Insert(6, MIMEHeaderName.CSeq);
      Headers.Insert(7, MIMEHeaderName.Call_ID);

      if (IsResponse)
      {

        // SIP/2.0 200 OK
        Headers.MainHeader = string.Format(
          "SIP/2.0 {0} {1}",
          (int)m_respcode,
          m_respcode.ToString().Replace('_', ' '));
        // A response takes its request type from the dialogue; the builder's own RequestType is
        // only a fallback when the dialogue has none.
        if ((m_dialogue.RequestType == SipRequestTypes.UNKNOWN)
          && (m_reqtype != SipRequestTypes.UNKNOWN))
        {
          m_dialogue.RequestType = m_reqtype;
        }
        if (m_dialogue.RequestType == SipRequestTypes.UNKNOWN)
        {
          throw new SipException("Dialogue RequestType not set.");
        }

      } else
      {

        if (m_reqtype == SipRequestTypes.UNKNOWN)
        {
          throw new SipException("RequestType not set.");
        }

        // NOTIFY sip:user3@203.0.113.10:5060 SIP/2.0
        Headers.MainHeader = String.Format(
          "{0} {1} SIP/2.0",
          m_reqtype,
          m_to);

        // For requests, the builder's type always overwrites the dialogue's, so the CSeq written
        // next matches the first line.
        m_dialogue.RequestType = m_reqtype;

      }

      // To: user3 <sip:user3@203.0.113.10>
      Headers[MIMEHeaderName.To].Value = string.Format("{0} <{1}>",
        m_to.User,
        m_to);

      // From: cli <sip:cli@192.168.1.3:5060;transport=UDP>;tag=20F49B15-11F
      Headers[MIMEHeaderName.From].Value = string.Format("{0} <{1}>",
        m_from.User,
        m_from);

      // Contact: <sip:user1@203.0.113.20:25882;rinstance=01F6A756837FA336>
      Headers[MIMEHeaderName.Contact].Value = string.Format("<{0}>",
        m_contact);

      // CSeq: xxxx NOTIFY
      m_dialogue.SetHeaders( Headers );

      // Content-Length
      int ilen = 0;
      // A null body is encoded as Content-Length 0.
      if( m_body != null )
        ilen = m_body.Length;
      Headers[MIMEHeaderName.Content_Length].Value = string.Format( "{0}", ilen );

    }

    /// <summary>
    /// Access the last packet encoded which contains the MIME headers
    /// </summary>
    public string LastPacketEncoded
    {
      get
      {
        return m_lastpacketencoded;
      }
    }

    /// <summary>
    /// Encode the SIP packet and return a byte array
    /// </summary>
    public byte[] EncodePacket()
    {
      // Headers are regenerated on every encode, so changes to properties between calls are picked
      // up.
      GenerateHeaders();

      // Build the package based on rfc3261.txt
      StringBuilder sb = new StringBuilder();

      // Main header line
      if (!string.IsNullOrEmpty(Headers.MainHeader))
        sb.AppendFormat("{0}\r\n", Headers.MainHeader);

      foreach (MimeHeader mh in Headers)
      {
        foreach (String sValue in mh)
        {
          // Via: SIP/2.0/UDP 192.168.1.3:5060;rport;branch=z9hG4bK-524287-1---c60dce70610acd95
          sb.AppendFormat("{0}: {1}\r\n",
            SipHelpers.ToShortSipMimeHeader(mh.HeaderName), // need the short abbrev.. a must for naive SIP devices.
            sValue);
        }
      }

      // This text excludes the blank line that ends the headers, as well as the body.
      this.m_lastpacketencoded = sb.ToString();

      sb.Append("\r\n");

      string s = sb.ToString();
      // The header length is counted in UTF-8 bytes, not characters, so the body offset stays
      // correct when headers contain non-ASCII text.
      int ihdrlen = System.Text.UTF8Encoding.UTF8.GetByteCount(s);
      int ibodylen = (m_body != null) ? m_body.Length : 0;
      byte[] bta = new byte[ihdrlen + ibodylen];
      System.Text.UTF8Encoding.UTF8.GetBytes(s, 0, s.Length, bta, 0);
      if( m_body != null )
        Array.Copy(m_body, 0, bta, ihdrlen, ibodylen);

      return bta;

    }

  }

#endregion

}
