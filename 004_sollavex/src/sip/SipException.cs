/*
 * Defines an exception whose message is built with string.Format, and a dialogue value that
 * carries a SIP CSeq number, request type and Call-ID. A dialogue is created with a fresh ID,
 * copied from another, or parsed from CSeq and Call-ID header text. SetHeaders writes it back into
 * a header list. Hashing, equality and ordering all use only the Call-ID, so dialogues that differ
 * only in sequence or request type count as equal. Ordering ignores case, while equality does not.
 */
using System;
using sollavex.net.common;

namespace sollavex.sip
{
    public class SipException : Exception
    {
        /// <summary>
        /// The message goes through string.Format, so a literal brace in smessage must be escaped
        /// as a doubled brace, or a FormatException is thrown.
        /// </summary>
        public SipException(string smessage, params object[] prms)
            : base(string.Format(smessage, prms))
        {
        }

        public SipException(Exception innerexception, string smessage, params object[] prms)
            : base(string.Format(smessage, prms), innerexception)
        {
        }
    }

    public class SipDialogue : IComparable<SipDialogue>, IEquatable<SipDialogue>
    {
        private int m_cseq;
        private string m_callid = String.Empty;
        private SipRequestTypes m_reqtype;

        public SipDialogue()
        {
            m_cseq = 0;
            m_callid = NetHelpers.NewUniqueID();
        }

        /// <summary>
        /// Copies all three fields. Each copy then keeps its own counter, so NextSequence on one
        /// leaves the other unchanged.
        /// </summary>
        public SipDialogue(SipDialogue sd)
        {
            m_cseq = sd.m_cseq;
            m_callid = sd.m_callid;
            m_reqtype = sd.m_reqtype;
        }

        internal SipDialogue(int icseq, SipRequestTypes reqtype, string scallid)
        {
            m_cseq = icseq;
            m_reqtype = reqtype;
            m_callid = scallid;
        }

        /// <summary>
        /// Takes the text before the first space as the sequence and the word after it as the
        /// request type. For "12 REGISTER" CSeq is 12. A missing or non-numeric number gives -1,
        /// and a missing word leaves UNKNOWN. A null scallid throws when trimmed.
        /// </summary>
        public static SipDialogue Parse(string scseq, string scallid)
        {
            int i = -1;
            SipRequestTypes reqtype = SipRequestTypes.UNKNOWN;

            if (!string.IsNullOrEmpty(scseq))
            {
                //
                // x REGISTER
                //
                string[] parts = scseq.Split(' ');
                if (parts.Length > 0)
                {
                    if (!Int32.TryParse(parts[0], out i))
                    {
                        i = -1;
                    }

                    if (parts.Length > 1)
                    {
                        reqtype = SipHelpers.TryParseRequestCommand(parts[1]);
                    }
                }
            }

            return new SipDialogue(i, reqtype, scallid.Trim());
        }

        public int CSeq
        {
            get
            {
                return m_cseq;
            }
        }

        public void NextSequence()
        {
            m_cseq++;
        }

        /// <summary>
        /// Pads the sequence to nine digits and appends the type name, so CSeq 42 gives "000000042"
        /// followed by the name.
        /// </summary>
        public string CSeqReqType
        {
            get
            {
                return string.Format("{0:000000000}{1}", m_cseq, m_reqtype);
            }
        }

        public string CallID
        {
            get
            {
                return m_callid;
            }
        }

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
        /// Stores reqtype on the object before formatting, so the change outlasts this call.
        /// </summary>
        public string ToString(SipRequestTypes reqtype)
        {
            RequestType = reqtype;
            return ToString();
        }

        /// <summary>
        /// Writes the "number type" form that Parse reads back.
        /// </summary>
        public void SetHeaders(MimeHeaderList mhl)
        {
            mhl[MIMEHeaderName.CSeq].Value = String.Format("{0} {1}", m_cseq, m_reqtype.ToString());
            mhl[MIMEHeaderName.Call_ID].Value = String.Format("{0}", m_callid);
        }

        #region IComparable, IEquatable

        /// <summary>
        /// A null argument returns -1, placing this dialogue before it.
        /// </summary>
        public int CompareTo(SipDialogue other)
        {
            if ((object)other == null)
            {
                return -1;
            }
            else
            {
                return String.Compare(m_callid, other.m_callid, true);
            }
        }

        public override int GetHashCode()
        {
            return m_callid == null ? 0 : m_callid.GetHashCode();
        }

        public override bool Equals(object other)
        {
            if (other is SipDialogue)
            {
                return this.Equals(other as SipDialogue);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(SipDialogue other)
        {
            if ((object)other == null) return false;
            return (this.m_callid == other.m_callid);
        }

        /// <summary>
        /// The casts to object keep the null checks from calling this operator again.
        /// </summary>
        public static bool operator ==(SipDialogue sd1, SipDialogue sd2)
        {
            if ((object)sd1 == null && (object)sd2 == null) return true;
            if ((object)sd1 == null || (object)sd2 == null) return false;
            return (sd1.m_callid == sd2.m_callid);
        }

        public static bool operator !=(SipDialogue sd1, SipDialogue sd2)
        {
            return !(sd1 == sd2);
        }

        #endregion
    }
}
