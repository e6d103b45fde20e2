using System;
using sollavex.net.common;
using System.Collections.Generic;
using System.IO;

namespace sollavex.sip
{
#region SipPacketParser class

  /// <summary>
  /// Parses a SIP packet
  /// </summary>
  public class SipPacketParser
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
    private string m_sipheaderline = String.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="btapacket"></param>
    public SipPacketParser(byte[] btapacket)
    {
      Parse(btapacket);
    }


    // Parse a raw SIP request packet
    private void Parse( byte[] btapacket )
    {

      // The header list is cleared first, so a packet with no blank-line delimiter leaves the
      // parser with no headers, no dialogue, no URIs and no body.
      Headers.Clear();

      // Search for packet header delimiter
      int iHeaderLen = NetHelpers.IndexOf(btapacket, NetHelpers.StringToByteEncoding("\r\n\r\n"));
      // A packet with no "\r\n\r\n" is treated as not parsed: nothing is thrown, and every
      // property keeps its default.
      if (iHeaderLen < 0)
        return;

      // Advance past the headers and \r\n\r\n
      // to get just the packet header.  The rest
      // is the payload body.
      iHeaderLen += 4;

      // Turn the packet headers in to a string
      string sHdr = NetHelpers.ByteEncodingToString(btapacket, 0, iHeaderLen);

      // Parse each packet header
      using (StringReader sr = new StringReader(sHdr))
      {

        // The first line is always the SIP header
        string sipline = sr.ReadLine();
        // A bad first line throws out of the constructor, unlike bad header lines, which are
        // skipped below.
        ParseSIPHeader(sipline);

        // Now read each successive header
        while ((sipline = sr.ReadLine()) != null)
        {
          // An empty line ends the header block; the header string includes the blank line, so the
          // loop always stops here.
          if (String.IsNullOrEmpty(sipline)) // no more headers
            break;
          try
          {
            // A malformed header line is dropped, so one bad line does not discard the whole
            // packet.
            ParseHeaderLine(sipline);
          }
          catch (SipException) { }
        }

      }

      // Extract specific package header requests
      // for quick access.
      m_dialogue = SipDialogue.Parse(
        Headers[MIMEHeaderName.CSeq].Value,
        Headers[MIMEHeaderName.Call_ID].Value);

      // The header indexer creates an empty header when one is missing, so these lookups never
      // return null but can pass an empty value to the parse.
      m_from = SipUri.Parse(Headers[MIMEHeaderName.From].Value, true);

      m_to = SipUri.Parse(Headers[MIMEHeaderName.To].Value, true);

      m_contact = SipUri.Parse(Headers[MIMEHeaderName.Contact].Value, true);

      // Extract the packet body
      int ilen = btapacket.Length - iHeaderLen;
      // The body is left null when nothing follows the delimiter; for example, a 300-byte packet
      // whose header block ends at byte 300 has no body.
      if (ilen > 0)
      {
        m_body = new Byte[ilen];
        System.Array.Copy(btapacket, iHeaderLen, m_body, 0, ilen);
      }

    }

    /// <summary>
    /// SIP request
    /// </summary>
    public SipRequestTypes RequestType { get { return m_reqtype; } }
    /// <summary>
    /// Access packet headers
    /// </summary>
    public MimeHeaderList Headers { get { return m_mhl; } }
    /// <summary>
    /// SIP dialog for this session
    /// </summary>
    public SipDialogue Dialogue { get { return m_dialogue; } }
    /// <summary>
    /// From request
    /// </summary>
    public SipUri From { get { return m_from; } }
    /// <summary>
    /// To request
    /// </summary>
    public SipUri To { get { return m_to; } }
    /// <summary>
    /// Contact
    /// </summary>
    public SipUri Contact { get { return m_contact; } }
    /// <summary>
    /// The packet body which would be the actual request data
    /// </summary>
    public byte[] Body { get { return m_body; } }
    /// <summary>
    /// SIP response code
    /// </summary>
    public SipResponseCodes ResponseCode { get { return m_respcode; } }
    /// <summary>
    /// Indicates if this is a response
    /// </summary>
    public bool IsResponse { get { return m_bresponse; } }
    /// <summary>
    /// SIP header line
    /// </summary>
    public string SipHeaderLine { get { return m_sipheaderline; } }



    // Parse the SIP packet header
    private void ParseSIPHeader(string sline)
    {

      if (sline == null)
        throw new SipException( "No SIP header found." );

      // Save for later
      this.m_sipheaderline = sline;

      // The split is on single spaces, so a reason phrase such as "200 OK" or a double space only
      // affects parts after index 1 or 2.
      string[] sparts = sline.Split(' ');

      if ((sparts.Length >= 2) && (sparts[0] == "SIP/2.0"))
      {

        // SIP response header
        m_bresponse = true;
        Int32 i;
        // Only the numeric code is read; the reason phrase text is ignored.
        if (!Int32.TryParse(sparts[1], out i))
        {
          throw new SipException("Could not parse response code: {0}", sparts[1]);
        }
        // Codes outside the SipResponseCodes enum are rejected, even if they are numerically
        // valid.
        if (!Enum.IsDefined(typeof( SipResponseCodes ), i))
        {
          throw new SipException("Unknown SIP response code: {0}", i);
        }
        m_respcode = (SipResponseCodes)i;

      }

      else if ((sparts.Length >= 3) && (sparts[2] == "SIP/2.0"))
      {

        // Standard SIP request
        m_bresponse = false;
        m_reqtype = SipHelpers.TryParseRequestCommand(sparts[0]);

        if (m_reqtype == SipRequestTypes.UNKNOWN)
        {
          throw new SipException("Unknown request command: {0}", sparts[0]);
        }

        // The request URI is only checked, not kept; From, To and Contact come from the headers.
        SipUri uri = SipUri.Parse(sparts[1]);
        if (uri == null)
        {
          throw new SipException("Could not parse SIP URI in header: {0}", sparts[1]);
        }

      }
      else
      {
        throw new SipException( "Invalid SIP header: {0}", sline );
      }

    }


    // Add a packet header
    private void ParseHeaderLine(string sline)
    {
      string[] ssplit = sline.Split(":".ToCharArray(), 2);
      if (ssplit.Length != 2)
        throw new SipException("Invalid header line: {0}", sline);
      // Short header names are expanded to long ones, so a repeated header in either form adds
      // values to the same entry.
      Headers[SipHelpers.ToLongSipMimeHeader(ssplit[0].Trim())].Add(ssplit[1].Trim());
    }

    /// <summary>
    /// Dump the request/response in a list
    /// </summary>
    public List<string> DumpLogLines
    {
      get
      {
        List<string> slist = new List<string>();
        if (this.IsResponse)
        {
          // The code is written both as a number and as its enum name, for example "RESPONSE:200
          // OK".
          slist.Add( String.Format( "RESPONSE:{0} {1}", (int)ResponseCode, ResponseCode ) );
        } else
        {
          slist.Add(String.Format("REQUEST:{0}", RequestType));
        }
        slist.Add(this.m_sipheaderline);
        foreach( MimeHeader mh in Headers )
        {
          foreach (string sValue in mh)
          {
            slist.Add(String.Format("{0}: {1}", mh.HeaderName, sValue));
          }
        }
        if (Body != null)
        {
          slist.Add(String.Format("Body: {0}bytes", Body.Length));
        }
        return slist;
      }
    }

  }

#endregion

}
