/*
 * Builds SIP URIs and "Name: value" header lines, parses request method names, and maps seven SIP
 * header names between their long and one-letter compact forms. MIMEHeaderName gives each header
 * name one cached instance that compares without regard to case. That type serves both as the list
 * of known headers and as the key type of the compact-form tables. InitShortAndLong builds those
 * tables on first use, and they compare keys through MIMEHeaderName.CompareTo, so lookups ignore
 * case.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace sollavex.sip
{
	public static class SipHelpers
        {
            // sip:user@10.1.1.100:10001
            public static string ConstructSipUri(string suser, string shost)
            {
                return string.Format("sip:{0}@{1}", suser, shost);
            }

            /// <summary>
            /// e.g. ("u", "h", 5060) gives "sip:u@h:5060". This form always writes the port,
            /// whatever its value.
            /// </summary>
            public static string ConstructSipUri(string suser, string shost, int iport)
            {
                return string.Format("sip:{0}@{1}:{2}", suser, shost, iport.ToString());
            }

            /// <summary>
            /// Writes the compact name when one exists, e.g. Content_Length with ("{0}", 120) gives
            /// "l: 120", and the full name otherwise. The value is formatted once here and passed
            /// as an argument to "{0}", so braces in the result are not formatted a second time.
            /// </summary>
            public static string ConstructShortSipMimeHeader(MIMEHeaderName mhn, string sformat, params object[] prms)
            {
                return ConstructSipMimeHeader(ToShortSipMimeHeader(mhn), "{0}", string.Format(sformat, prms));
            }

            /// <summary>
            /// Like the compact form but always with the full name, e.g. "Content-Length: 120".
            /// </summary>
            public static string ConstructSipMimeHeader(MIMEHeaderName mhn, string sformat, params object[] prms)
            {
                return ConstructSipMimeHeader(mhn.ToString(), "{0}", string.Format(sformat, prms));
            }

            /// <summary>
            /// sformat always goes through string.Format, even with no prms, so literal braces in
            /// it must be doubled.
            /// </summary>
            public static string ConstructSipMimeHeader(string ssipmimeheader, string sformat, params object[] prms)
            {
                return String.Format("{0}: {1}", ssipmimeheader, string.Format(sformat, prms));
            }

            /// <summary>
            /// Parses ignoring case, so any letter case of a member name matches. A null, empty or
            /// unmatched name yields UNKNOWN instead of throwing.
            /// </summary>
            public static SipRequestTypes TryParseRequestCommand(String sstringsiprequest)
            {
                try
                {
                    return (SipRequestTypes)Enum.Parse(typeof(SipRequestTypes), sstringsiprequest, true);
                }
                catch
                {
                    return SipRequestTypes.UNKNOWN;
                }
            }

            /// <summary>
            /// Returns at once once both tables exist. It fills the long-to-short table first, then
            /// builds the inverse keyed by the one-letter name, with the canonical long name as
            /// value, e.g. "m" maps to "Contact".
            /// </summary>
            private static void InitShortAndLong()
            {
                if (s_long2short != null && s_short2long != null)
                {
                    return;
                }

                s_long2short = new SortedList<MIMEHeaderName, string>();
                s_short2long = new SortedList<MIMEHeaderName, string>();

                s_long2short.Add(MIMEHeaderName.Contact, "m");
                s_long2short.Add(MIMEHeaderName.Content_Encoding, "e");
                s_long2short.Add(MIMEHeaderName.Content_Length, "l");
                s_long2short.Add(MIMEHeaderName.Content_Type, "c");
                s_long2short.Add(MIMEHeaderName.From, "f");
                s_long2short.Add(MIMEHeaderName.Subject, "s");
                s_long2short.Add(MIMEHeaderName.To, "t");

                foreach (KeyValuePair<MIMEHeaderName, string> kvp in s_long2short)
                {
                    // Get turns each short letter into a MIMEHeaderName, so it is cached like any
                    // other header name.
                    s_short2long.Add(MIMEHeaderName.Get(kvp.Value), kvp.Key.ToString());
                }
            }

            public static string ToShortSipMimeHeader(MIMEHeaderName mhn)
            {
                return ToShortSipMimeHeader(mhn.ToString());
            }

            /// <summary>
            /// Unknown names come back unchanged, e.g. "Via" stays "Via", while "content-type"
            /// gives "c" because the lookup ignores case. Every name passed in is also added to the
            /// MIMEHeaderName cache.
            /// </summary>
            public static string ToShortSipMimeHeader(string slongmimehdr)
            {
                InitShortAndLong();

                string sshortmimehdr = null;

                if (!s_long2short.TryGetValue(MIMEHeaderName.Get(slongmimehdr), out sshortmimehdr))
                {
                    sshortmimehdr = slongmimehdr;
                }

                return sshortmimehdr;
            }

            /// <summary>
            /// Takes a compact name: "l" or "L" gives "Content-Length". Anything else, including a
            /// long name, comes back as passed.
            /// </summary>
            public static string ToLongSipMimeHeader(string slongmimehdr)
            {
                InitShortAndLong();

                string slongmimehdrval = null;

                if (!s_short2long.TryGetValue(MIMEHeaderName.Get(slongmimehdr), out slongmimehdrval))
                {
                    slongmimehdrval = slongmimehdr;
                }

                return slongmimehdrval;
            }

            /// <summary>
            /// Built lazily by InitShortAndLong and keyed by MIMEHeaderName, which sorts ignoring
            /// case.
            /// </summary>
            private static SortedList<MIMEHeaderName, string> s_long2short = null;
            private static SortedList<MIMEHeaderName, string> s_short2long = null;
        }

        /// <summary>
        /// Header name whose equality and ordering ignore case, with Get returning one shared
        /// instance per lower-cased name. The static properties are shortcuts to Get for common SIP
        /// header names.
        /// </summary>
        public class MIMEHeaderName : IComparable<MIMEHeaderName>, IEquatable<MIMEHeaderName>
        {
            //
            // Summary:
            //     The Accept HTTP Header.
            public static MIMEHeaderName Accept { get { return MIMEHeaderName.Get("Accept"); } }
            //
            // Summary:
            //     The Accept-Encoding HTTP Header.
            public static MIMEHeaderName Accept_Encoding { get { return MIMEHeaderName.Get("Accept-Encoding"); } }
            //
            // Summary:
            //     The Accept-Language HTTP Header.
            public static MIMEHeaderName Accept_Language { get { return MIMEHeaderName.Get("Accept-Language"); } }
            //
            // Summary:
            //     The Alert-Info HTTP Header.
            public static MIMEHeaderName Alert_Info { get { return MIMEHeaderName.Get("Alert-Info"); } }
            //
            // Summary:
            //     The Allow HTTP Header.
            public static MIMEHeaderName Allow { get { return MIMEHeaderName.Get("Allow"); } }
            //
            // Summary:
            //     The Authentication-Info HTTP Header.
            public static MIMEHeaderName Authentication_Info { get { return MIMEHeaderName.Get("Authentication-Info"); } }
            //
            // Summary:
            //     The Authorization HTTP Header.
            public static MIMEHeaderName Authorization { get { return MIMEHeaderName.Get("Authorization"); } }
            //
            // Summary:
            //     The Call-ID HTTP Header.
            public static MIMEHeaderName Call_ID { get { return MIMEHeaderName.Get("Call-ID"); } }
            //
            // Summary:
            //     The Call-Info HTTP Header.
            public static MIMEHeaderName Call_Info { get { return MIMEHeaderName.Get("Call-Info"); } }
            //
            // Summary:
            //     The Contact HTTP Header.
            public static MIMEHeaderName Contact { get { return MIMEHeaderName.Get("Contact"); } }
            //
            // Summary:
            //     The Content-Disposition HTTP Header.
            public static MIMEHeaderName Content_Disposition { get { return MIMEHeaderName.Get("Content-Disposition"); } }
            //
            // Summary:
            //     The Content-Encoding HTTP Header.
            public static MIMEHeaderName Content_Encoding { get { return MIMEHeaderName.Get("Content-Encoding"); } }
            //
            // Summary:
            //     The Content-Language HTTP Header.
            public static MIMEHeaderName Content_Language { get { return MIMEHeaderName.Get("Content-Language"); } }
            //
            // Summary:
            //     The Content-Length HTTP Header.
            public static MIMEHeaderName Content_Length { get { return MIMEHeaderName.Get("Content-Length"); } }
            //
            // Summary:
            //     The Content-Type HTTP Header.
            public static MIMEHeaderName Content_Type { get { return MIMEHeaderName.Get("Content-Type"); } }
            //
            // Summary:
            //     The Subject HTTP Header.
            public static MIMEHeaderName Subject { get { return MIMEHeaderName.Get("Subject"); } }
            //
            // Summary:
            //     The CSeq HTTP Header.
            public static MIMEHeaderName CSeq { get { return MIMEHeaderName.Get("CSeq"); } }
            //
            // Summary:
            //     The Date HTTP Header.
            public static MIMEHeaderName Date { get { return MIMEHeaderName.Get("Date"); } }
            //
            // Summary:
            //     The Error-Info HTTP Header.
            public static MIMEHeaderName Error_Info { get { return MIMEHeaderName.Get("Error-Info"); } }
            //
            // Summary:
            //     The Expires HTTP Header.
            public static MIMEHeaderName Expires { get { return MIMEHeaderName.Get("Expires"); } }
            //
            // Summary:
            //     The Event HTTP Header.
            public static MIMEHeaderName Event { get { return MIMEHeaderName.Get("Event"); } }
            //
            // Summary:
            //     The From HTTP Header.
            public static MIMEHeaderName From { get { return MIMEHeaderName.Get("From"); } }
            //
            // Summary:
            //     The To HTTP Header.
            public static MIMEHeaderName To { get { return MIMEHeaderName.Get("To"); } }
            //
            // Summary:
            //     The In-Reply-To HTTP Header.
            public static MIMEHeaderName In_Reply_To { get { return MIMEHeaderName.Get("In-Reply-To"); } }
            //
            // Summary:
            //     The Max-Forwards HTTP Header.
            public static MIMEHeaderName Max_Forwards { get { return MIMEHeaderName.Get("Max-Forwards"); } }
            //
            // Summary:
            //     The MIME-Version HTTP Header.
            public static MIMEHeaderName MIME_Version { get { return MIMEHeaderName.Get("MIME-Version"); } }
            //
            // Summary:
            //     The Min-Expires HTTP Header.
            public static MIMEHeaderName Min_Expires { get { return MIMEHeaderName.Get("Min-Expires"); } }
            //
            // Summary:
            //     The Organization HTTP Header.
            public static MIMEHeaderName Organization { get { return MIMEHeaderName.Get("Organization"); } }
            //
            // Summary:
            //     The Priority HTTP Header.
            public static MIMEHeaderName Priority { get { return MIMEHeaderName.Get("Priority"); } }
            //
            // Summary:
            //     The Proxy-Authenticate HTTP Header.
            public static MIMEHeaderName Proxy_Authenticate { get { return MIMEHeaderName.Get("Proxy-Authenticate"); } }
            //
            // Summary:
            //     The Proxy-Authorization HTTP Header.
            public static MIMEHeaderName Proxy_Authorization { get { return MIMEHeaderName.Get("Proxy-Authorization"); } }
            //
            // Summary:
            //     The Proxy-Require HTTP Header.
            public static MIMEHeaderName Proxy_Require { get { return MIMEHeaderName.Get("Proxy-Require"); } }
            //
            // Summary:
            //     The Record-Route HTTP Header.
            public static MIMEHeaderName Record_Route { get { return MIMEHeaderName.Get("Record-Route"); } }
            //
            // Summary:
            //     The Reply-To HTTP Header.
            public static MIMEHeaderName Reply_To { get { return MIMEHeaderName.Get("Reply-To"); } }
            //
            // Summary:
            //     The Route HTTP Header.
            public static MIMEHeaderName Route { get { return MIMEHeaderName.Get("Route"); } }
            //
            // Summary:
            //     The Subscription-State HTTP Header.
            public static MIMEHeaderName Subscription_State { get { return MIMEHeaderName.Get("Subscription-State"); } }
            //
            // Summary:
            //     The User-Agent HTTP Header.
            public static MIMEHeaderName User_Agent { get { return MIMEHeaderName.Get("User-Agent"); } }
            //
            // Summary:
            //     The Via HTTP Header.
            public static MIMEHeaderName Via { get { return MIMEHeaderName.Get("Via"); } }

            /// <summary>
            /// Looks up the lower-cased name and creates an instance on a miss, keeping the
            /// spelling of the first request. If Get("content-type") runs before Content_Type, both
            /// return an instance whose text is "content-type".
            /// </summary>
            public static MIMEHeaderName Get(string sheadername)
            {
                MIMEHeaderName c;

                string sheadernamelower = sheadername.ToLower();

                if (!s_cache.TryGetValue(sheadernamelower, out c))
                {
                    s_cache[sheadernamelower] = c = new MIMEHeaderName(sheadername);
                }

                return c;
            }

            /// <summary>
            /// Builds an instance outside the cache, so two instances can carry the same name;
            /// Equals and CompareTo still treat them as equal.
            /// </summary>
            internal MIMEHeaderName(string sheadername)
            {
                m_header = sheadername;
            }

            /// <summary>
            /// Orders by the text ignoring case, so "Via" and "VIA" compare as 0; other must not be
            /// null.
            /// </summary>
            public int CompareTo(MIMEHeaderName other)
            {
                return (string.Compare(this.ToString(), other.ToString(), true));
            }

            public override string ToString()
            {
                return m_header;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Objects that are not a MIMEHeaderName, including null, are never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is MIMEHeaderName))
                {
                    return false;
                }

                return Equals(obj as MIMEHeaderName);
            }

            /// <summary>
            /// Equal when the texts match ignoring case, e.g. "Call-ID" and "call-id".
            /// </summary>
            public bool Equals(MIMEHeaderName other)
            {
                if ((object)other == null)
                {
                    return false;
                }

                return string.Compare(this.ToString(), other.ToString(), true) == 0;
            }

            /// <summary>
            /// Two nulls are equal, and a null and an instance are not; otherwise Equals decides.
            /// </summary>
            public static bool operator == (MIMEHeaderName mhn1, MIMEHeaderName mhn2)
            {
                return ((object)mhn1 == null ? (object)mhn2 == null : mhn1.Equals(mhn2));
            }

            public static bool operator != (MIMEHeaderName mhn1, MIMEHeaderName mhn2)
            {
                return !(mhn1 == mhn2);
            }

            private string m_header;

            /// <summary>
            /// Keyed by the lower-cased name and shared by all callers for the life of the process.
            /// </summary>
            private static SortedList<string, MIMEHeaderName> s_cache = new SortedList<string, MIMEHeaderName>();
        }
}
