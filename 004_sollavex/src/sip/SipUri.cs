/*
 * Holds a SIP URI as user, host and optional port. It is parsed from text with one of two regular
 * expressions and turned back into text through SipHelpers.ConstructSipUri. A port of -1, the
 * default, or any value outside 1 to 65535 means no port, both for IsValidPort and for ToString.
 */
using System.Text.RegularExpressions;
using System.Net;

namespace sollavex.sip
{
	public class SipUri
        {
            /// <summary>
            /// Host is the address text of the endpoint, and the port is taken from it.
            /// </summary>
            public SipUri(string suser, IPEndPoint ipep)
            {
                m_user = suser;
                m_host = ipep.Address.ToString();
                m_port = ipep.Port;
            }

            /// <summary>
            /// Leaves the port at -1, so ToString writes no port.
            /// </summary>
            public SipUri(string suser, string shost)
            {
                m_user = suser;
                m_host = shost;
            }

            public SipUri(string suser, string shost, int iport)
            {
                m_user = suser;
                m_host = shost;
                m_port = iport;
            }

            /// <summary>
            /// Anchored form: the whole string must be one URI. The host stops at ':', space or
            /// '&gt;', and the port is digits only.
            /// </summary>
            private readonly static Regex m_sipurirgx = new Regex("^sip:(?<user>[^@]+)@(?<host>[^: >]+)(:(?<port>\\d+))?$",
                RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // "sip:(?<user>[^@]+)@(?<host>[^: >]+)(:(?<port>\\d+))?"
            private readonly static Regex m_sipurirgx_lookup = new Regex("sip:(?<user>[^@]+)@(?<host>[^: >]+)(:(?<port>\\d+))?",
                RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Compiled);

            public static SipUri Parse(string ssipuri)
            {
                return Parse(ssipuri, false);
            }

            /// <summary>
            /// With blookup, the unanchored pattern finds the first URI inside longer text:
            /// "&lt;sip:100@h:5060&gt;;tag=1" gives user "100", host "h" and port 5060. The
            /// anchored pattern rejects that text, and null is returned. A run of digits too large
            /// for an int makes int.Parse throw.
            /// </summary>
            public static SipUri Parse(string ssipuri, bool blookup)
            {
                Match m = blookup ? m_sipurirgx_lookup.Match(ssipuri) : m_sipurirgx.Match(ssipuri);

                if (!m.Success)
                {
                    return null;
                }

                if (m.Groups["port"] != null && !string.IsNullOrEmpty(m.Groups["port"].Value))
                {
                    return new SipUri(m.Groups["user"].Value, m.Groups["host"].Value, int.Parse(m.Groups["port"].Value));
                }
                else
                {
                    return new SipUri(m.Groups["user"].Value, m.Groups["host"].Value);
                }
            }

            public string User { get { return m_user; } set { m_user = value; } }
            public string Host { get { return m_host; } set { m_host = value; } }
            public int Port { get { return m_port; } set { m_port = value; } }
            public bool IsValidPort { get { return m_port > 0 && m_port < 65536; } }

            /// <summary>
            /// Port 0 with user "u" and host "h" gives "sip:u@h".
            /// </summary>
            public override string ToString()
            {
                if (m_port > 0 && m_port < 65536)
                {
                    return SipHelpers.ConstructSipUri(m_user, m_host, m_port);
                }
                else
                {
                    return SipHelpers.ConstructSipUri(m_user, m_host);
                }
            }

            private string m_user = string.Empty;
            private string m_host = string.Empty;
            private int m_port = -1;
        }
    
}
