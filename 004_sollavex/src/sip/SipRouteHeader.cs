using System;
using sollavex.net.hlps;
using System.Net;
using System.Text;

namespace sollavex.sip
{
  /// <summary>
  /// SIP Record-Route class
  /// </summary>
  public class SipRouteHeader : SipHeaderBase
  {

    /// <summary>
    /// Constructor
    /// </summary>
    public SipRouteHeader(string srouteline)
      : base(srouteline)
    {
    }

    // Parse a SIP Record-Route line
    // Record-Route: <sip:203.0.113.14:5060;transport=udp>;ftag=9d37758d
    //     ;nat=yes;lr=on;r2=on;xsnet=7;did=1c7.122e;xsgw=18
    protected override void Parse(string srouteline)
    {

      // Angle brackets are stripped, so Build never restores them.
      srouteline = srouteline.Replace("<", "").Replace(">", "");
      foreach (string sKV in srouteline.Split(';'))
      {
        string sVal = sKV.Trim();
        // The URI is stored under a pseudo-key so it keeps its position in the output. Parameters
        // inside the URI, such as transport, are split off as separate keys.
        if (sVal.StartsWith("sip:"))
        {
          // __URI__ is a pseudo name
          this["__URI__"] = sVal;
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

    // Build a SIP Record-Route header
    protected override string Build()
    {
      StringBuilder sb = new StringBuilder();
      foreach (string skey in m_keys)
      {
        if (sb.Length > 0)
          sb.Append(';');
        if (skey == "__URI__")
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
  /// SIP Record-Route helpers
  /// </summary>
  public static class SipRouteHelpers
  {

    /// <summary>
    /// Find the endpoint based on route header
    /// </summary>
    public static IPEndPoint GetEndPoint(sollavex.sip.MimeHeaderList mhl)
    {

      if (!mhl.Contains(sollavex.sip.MIMEHeaderName.Record_Route))
        return null;

      // Only the first Record-Route value is used.
      SipRouteHeader sr = new SipRouteHeader(mhl[sollavex.sip.MIMEHeaderName.Record_Route].Value);

      if (String.IsNullOrEmpty(sr["__URI__"]))
        return null;

      // A route URI without a user part is read as the contact URI is built.
      SipUri su = SipUri.Parse(sr["__URI__"]) ?? GetContactUri(mhl);
      if (su == null)
        return null;

      // Only a literal IP host yields an endpoint; host names return null.
      IPAddress ip = IPV4Helpers.CheckParseIP(su.Host);
      if (ip == null)
        return null;

      // Without a port the URI stands for SIP's default port 5060 (RFC 3261, 19.1.2).
      return new IPEndPoint( ip, su.IsValidPort ? su.Port : 5060 );
    }

    /// <summary>
    /// Get the contact URI based on the Record-Route header in a MimeHeaderList
    /// </summary>
    public static SipUri GetContactUri(sollavex.sip.MimeHeaderList mhl)
    {

      if (!mhl.Contains(sollavex.sip.MIMEHeaderName.Record_Route))
        return null;

      SipRouteHeader sr = new SipRouteHeader(mhl[sollavex.sip.MIMEHeaderName.Record_Route].Value);

      if (String.IsNullOrEmpty(sr["__URI__"]))
        return null;

      // "user" is used as the user part when the route has no user parameter.
      string user = String.IsNullOrEmpty(sr["user"]) ? "user" : sr["user"];
      string host = sr["__URI__"].Substring("sip:".Length);

      return sollavex.sip.SipUri.Parse(String.Format("sip:{0}@{1}", user, host));

    }

  }

}
