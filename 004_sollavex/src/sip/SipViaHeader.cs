using System;
using System.Net;
using System.Text;

namespace sollavex.sip
{
  /// <summary>
  /// SIP VIA header class
  /// </summary>
  public class SipViaHeader : SipHeaderBase
  {

    /// <summary>
    /// Constructor
    /// </summary>
    public SipViaHeader(string svialine) : base( svialine )
    {
    }

    // Parse a SIP via line
    protected override void Parse(string svialine)
    {
      foreach( string sKV in svialine.Split(';') )
      {
        string sVal = sKV.Trim();
        // The "SIP/2.0/UDP host:port" part is stored under a pseudo-key so Build writes it first
        // again.
        if( sVal.StartsWith( "SIP/2.0/" ) )
        {
          // __HDR__ is a pseudo name
          this[ "__HDR__" ] = sVal;
        }
        else
        {
          string[] sHval = sVal.Split("=".ToCharArray(), 2);
          if (sHval.Length == 2)
          {
            this[sHval[0].Trim()] = sHval[1].Trim();
          }
          else if (!string.IsNullOrEmpty(sHval[0].Trim()))
          {
            this[sHval[0].Trim()] = null;
          }
        }
      }
    }
    
    // Build a SIP via line
    protected override string Build()
    {
      StringBuilder sb = new StringBuilder();
      foreach( string skey in m_keys )
      {
        if (sb.Length > 0)
          sb.Append(';');
        if (skey == "__HDR__")
        {
          sb.Append(m_cache[skey]);
        }
        else
        {
          if (m_cache[skey] == null)
          {
            sb.Append(skey);
          }
          else
          {
            sb.AppendFormat("{0}={1}", skey, m_cache[skey]);
          }
        }
      }
      return sb.ToString();
    }


  }

  /// <summary>
  /// SIP Via helpers
  /// </summary>
  public static class SipViaHelpers
  {

    /// <summary>
    /// Find the endpoint based on the SIP via header in a MIME headers list
    /// </summary>
    public static IPEndPoint GetEndPointFromVia(sollavex.sip.MimeHeaderList mhl)
    {

      if (!mhl.Contains(sollavex.sip.MIMEHeaderName.Via))
        return null;

      SipViaHeader sv = new SipViaHeader(mhl[sollavex.sip.MIMEHeaderName.Via].Value);

      // Via: SIP/2.0/UDP 203.0.113.14:5060;received=203.0.113.24;rport=30065;branch=z9hG4bK5cf5.a719528a.0

      IPAddress ip = null;
      int irecv = -1;

      // An rport with no value, or a non-numeric one, counts as missing.
      if( sv["rport"] != null )
      {
        if (!int.TryParse(sv["rport"], out irecv))
          irecv = -1;
      }
      if( sv["received"] != null )
      {
        if (!IPAddress.TryParse(sv["received"], out ip))
          ip = null;
      }

      // Both received and a numeric rport are needed; otherwise the caller must fall back to the
      // sent-by address.
      if ((ip == null) || (irecv == -1))
        return null;

      return new IPEndPoint(ip, irecv);
    }

    /// <summary>
    /// Update the SIP via header with the received IP/port
    /// </summary>
    public static void UpdateViaLine(sollavex.sip.MimeHeaderList mhl, string srecvip, int irecvport)
    {

      if (!mhl.Contains(sollavex.sip.MIMEHeaderName.Via))
        return;

      SipViaHeader sv = new SipViaHeader(mhl[sollavex.sip.MIMEHeaderName.Via].Value);

      // Via: SIP/2.0/UDP 203.0.113.14:5060;received=203.0.113.24;rport=30065;branch=z9hG4bK5cf5.a719528a.0

      if (sv.Contains("rport"))
      {
        // rport is filled in only when the sender asked for it with a bare flag, and an existing
        // value is never overwritten.
        if( sv["rport"] == null )
          sv["rport"] = irecvport.ToString();
      }
      // An existing received value is kept, not replaced.
      if (!sv.Contains("received"))
      {
        sv["received"] = srecvip;
      }

      // Only the first Via value is rewritten; other hops are left as they were.
      mhl[sollavex.sip.MIMEHeaderName.Via].Value = sv.ToString();

    }

    /// <summary>
    /// Create a new SIP VIA line
    /// </summary>
    public static string CreateNewViaLine(
      string sprotocol,
      string ssourceip,
      int isourceport,
      string sbranchid)
    {
      return string.Format( "SIP/2.0/{0} {1}:{2};rport;branch={3}",
        sprotocol,
        ssourceip,
        isourceport,
        sbranchid );
    }

    /// <summary>
    /// Encode the branch ID
    /// </summary>
    public static string EncodeBranchIDFromHeaders(sollavex.sip.MimeHeaderList mhl)
    {
      return EncodeBranchID(GetMD5FromHeaders(mhl));
    }

    /// <summary>
    /// Encode the branch ID
    /// </summary>
    public static string EncodeBranchID(byte[] bta)
    {
      
      if (bta == null)
        throw new ArgumentNullException();
      
      string s = Convert.ToBase64String(bta, Base64FormattingOptions.None);
      
      // Base64 '+' and '/' are mapped to '0' and '1', and padding is dropped, so the branch is a
      // plain token. For example, 16 MD5 bytes give 22 characters after the "z9hG4bK" prefix.
      return "z9hG4bK" + s.Replace('+', '0').Replace('/', '1').Replace("=","");
    }


    /// <summary>
    /// Get MD5 of the important headers
    /// </summary>
    public static byte[] GetMD5FromHeaders(sollavex.sip.MimeHeaderList mhl)
    {

      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      if (!string.IsNullOrEmpty(mhl.MainHeader))
        sb.AppendLine( mhl.MainHeader );

      foreach (MimeHeader mh in mhl)
      {
        // Via is left out of the hash, so adding or updating a Via does not change the branch.
        if (mh.Header == MIMEHeaderName.Via)
          continue;
        foreach( string s in mh )
        {
          // Short header names are used, matching the encoded packet, so the same headers always
          // hash the same way.
          sb.AppendFormat( "{0}: {1}", SipHelpers.ToShortSipMimeHeader(mh.HeaderName), s ).AppendLine();
        }
      }

      return Crypter.ComputeMD5(sb.ToString());

    }

  }

}
