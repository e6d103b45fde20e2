using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace sollavex.sip
{

  #region MimeHeader class

  /// <summary>
  /// An MIME header in a header list
  /// </summary>
  public class MimeHeader : IEnumerable
  {
    private MIMEHeaderName m_header;
    private List<string> m_values = new List<string>();

    /// <summary>
    /// Factory
    /// </summary>
    /// <param name="mhn">MIME header name</param>
    internal MimeHeader(MIMEHeaderName mhn)
    {
      m_header = mhn;
    }

    /// <summary>
    /// The MIME header
    /// </summary>
    public MIMEHeaderName Header
    {
      get
      {
        return m_header;
      }
    }
    /// <summary>
    /// MIME header name as string
    /// </summary>
    public string HeaderName
    {
      get
      {
        return m_header.ToString();
      }
    }
    /// <summary>
    /// Get/set MIME header value
    /// </summary>
    public string Value
    {
      get
      {
        // With no values, the getter returns an empty string, not null.
        if (m_values.Count > 0)
          return m_values[0];
        return String.Empty;
      }
      set
      {
        // The setter only replaces the first value; any further values are kept.
        if (m_values.Count <= 0)
          m_values.Add( value );
        else
          m_values[0] = value;
      }
    }

    /// <summary>
    /// Get/set the value as an Int32
    /// </summary>
    public Int32 Int32
    {
      get
      {
        // A missing or non-numeric value reads as 0, so 0 cannot be told apart from "absent".
        if (m_values.Count > 0)
        {
          Int32 i;
          if (System.Int32.TryParse(m_values[0], out i))
            return i;
          else
            return 0;
        }
        return 0;
      }
      set
      {
        if (m_values.Count <= 0)
          m_values.Add(value.ToString());
        else
          m_values[0] = value.ToString();
      }
    }

    /// <summary>
    /// Get/set the value as an Int64
    /// </summary>
    public Int64 Int64
    {
      get
      {
        if (m_values.Count > 0)
        {
          Int64 i;
          if (System.Int64.TryParse(m_values[0], out i))
            return i;
          else
            return 0;
        }
        return 0;
      }
      set
      {
        if (m_values.Count <= 0)
          m_values.Add(value.ToString());
        else
          m_values[0] = value.ToString();
      }
    }

    /// <summary>
    /// Clear all header values
    /// </summary>
    public void Clear()
    {
      m_values.Clear();
    }

    /// <summary>
    /// The number of elements
    /// </summary>
    public int Count
    {
      get
      {
        return m_values.Count;
      }
    }

    /// <summary>
    /// Get/set a header by its index
    /// </summary>
    public string this[int idx]
    {
      get
      {
        return m_values[idx];
      }
      set
      {
        m_values[idx] = value;
      }
    }

    /// <summary>
    /// Add a new value
    /// </summary>
    /// <param name="svalue">Value to add</param>
    public void Add(string svalue)
    {
      m_values.Add(svalue);
    }

    /// <summary>
    /// Remove a header by its index number
    /// </summary>
    public void RemoveAt(int idx)
    {
      m_values.RemoveAt(idx);
    }

    /// <summary>
    /// Copy all the values from another MIME header into this on
    /// </summary>
    public void CopyFrom( MimeHeader mh)
    {
      foreach (string sValue in mh)
      {
        Add(sValue);
      }
    }

    /// <summary>
    /// Reverse the order of the values in this MIME header
    /// </summary>
    public void ReverseOrder()
    {
      m_values.Reverse();
    }

    /// <summary>
    /// Get an enumerator
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return m_values.GetEnumerator();
    }

  }

  #endregion


  /// <summary>
  /// Represents all the MIME headers in a SIP packet
  /// </summary>
  public class MimeHeaderList : IEnumerable
  {
    private List<MimeHeader> m_headers = new List<MimeHeader>();
    /// <summary>
    /// m_headers holds the output order; m_cache maps a name to the same object. Every add or
    /// remove must update both.
    /// </summary>
    private SortedList<MIMEHeaderName, MimeHeader> m_cache = new SortedList<MIMEHeaderName, MimeHeader>();

    // Get/create a MIME header
    private MimeHeader Get(MIMEHeaderName mhn, bool bcreateifmissing)
    {
      return Get(mhn, bcreateifmissing, -1);
    }

    // Get/create a MIME header in the list
    private MimeHeader Get(MIMEHeaderName mhn, bool bcreateifmissing, int insertidx)
    {

      MimeHeader mh;
      // Each name has at most one MimeHeader; repeated headers are stored as several values inside
      // it.
      if (!m_cache.TryGetValue(mhn, out mh))
      {
        if (!bcreateifmissing)
          return null;
        mh = new MimeHeader(mhn);
        m_cache[mhn] = mh;
        if (insertidx < 0)
          m_headers.Add(mh);
        else
          m_headers.Insert(insertidx, mh);
      }
      else
      {
        // An existing header is moved rather than duplicated when given an insert index.
        if ((insertidx >= 0) && (m_headers.IndexOf(mh) != insertidx))
        {
          m_headers.Remove(mh);
          m_headers.Insert(insertidx, mh);
        }
      }
      return mh;
    }

    /// <summary>
    /// MIME Header that is the first part of the SIP packet payload body
    /// </summary>
    public string MainHeader = string.Empty;

    /// <summary>
    /// Clear the headers
    /// </summary>
    public void Clear()
    {
      m_headers.Clear();
      m_cache.Clear();
    }

    /// <summary>
    /// The number of elements
    /// </summary>
    public int Count
    {
      get
      {
        return m_headers.Count;
      }
    }

    /// <summary>
    /// Get a SIP MIME header by its index number
    /// </summary>
    public MimeHeader this[int idx]
    {
      get
      {
        return m_headers[idx];
      }
    }

    /// <summary>
    /// Get a SIP MIME header by its name such as CSeq or Seq (will create it if it does not exist)
    /// </summary>
    public MimeHeader this[string sheader]
    {
      get
      {
        // Reading through the indexer creates the header. Use Contains to test for a header
        // without adding it.
        return Get(MIMEHeaderName.Get(sheader), true);
      }
    }

    /// <summary>
    /// Get a SIP mime header by its header type (will create it if it does not exist)
    /// </summary>
    public MimeHeader this[MIMEHeaderName mhn]
    {
      get
      {
        return Get(mhn, true);
      }
    }

    /// <summary>
    /// Check if the header given the string name exists in this list
    /// </summary>
    public bool Contains(string sheader)
    {
      return m_cache.ContainsKey(MIMEHeaderName.Get(sheader));
    }

    /// <summary>
    /// Check if the header given the header type exists in this list
    /// </summary>
    public bool Contains(MIMEHeaderName mhn)
    {
      return m_cache.ContainsKey(mhn);
    }

    /// <summary>
    /// Insert a MIME header into the list by its string name
    /// </summary>
    public MimeHeader Insert(int idx, string sheader)
    {
      return Get(MIMEHeaderName.Get(sheader), true, idx);
    }

    /// <summary>
    /// insert a MIME header into the list by its MIME Header type
    /// </summary>
    public MimeHeader Insert(int idx, MIMEHeaderName mhn)
    {
      return Get(mhn, true, idx);
    }

    /// <summary>
    /// Remove a MIME header by its string name
    /// </summary>
    public void Remove(string sheader)
    {
      Remove( MIMEHeaderName.Get(sheader) );
    }

    /// <summary>
    /// Remove a MIME header by its header type
    /// </summary>
    public void Remove(MIMEHeaderName mhn)
    {
      // The lookup does not create, so removing a missing header does nothing.
      MimeHeader mh = Get(mhn, false);
      if (mh == null)
        return;
      m_headers.Remove(mh);
      m_cache.Remove(mhn);
    }

    /// <summary>
    /// Remove a MIME headr by index inot the list
    /// </summary>
    public void RemoveAt(int idx)
    {
      Remove(m_headers[idx].Header);
    }

    /// <summary>
    /// Get a client enumerator
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return m_headers.GetEnumerator();
    }





    /// <summary>
    /// Nice utility function that parses out MIME headers from a string -- not the full SIP packet with the SIP headers
    /// </summary>
    /// <param name="sheaders">Text containing the MIME headers</param>
    /// <param name="bparsemainheader">If true, the first line in sheaders will be the MainHeader</param>
    /// <returns>MimeHeaderList containing the MIME headers</returns>
    public static MimeHeaderList ParseHeadersString(string sheaders, bool bparsemainheader)
    {
      MimeHeaderList mhl = new MimeHeaderList();
      using (System.IO.StringReader sr = new System.IO.StringReader(sheaders))
      {
        string sLine;
        while ((sLine = sr.ReadLine()) != null)
        {
          // Parsing stops at the first empty line, so anything after the header block is ignored.
          if (String.IsNullOrEmpty(sLine)) // no more lines
            break;
          // The first line
          if (bparsemainheader)
          {
            mhl.MainHeader = sLine;
            bparsemainheader = false;
          }
          else
          {
            // Lines without a colon are silently skipped; values keep any further colons, for
            // example "sip:a@b:5060".
            string[] sSplit = sLine.Split(":".ToCharArray(), 2);
            if (sSplit.Length == 2)
            {
              mhl[sSplit[0].Trim()].Add(sSplit[1].Trim());
            }
          }
        }
      }
      return mhl;
    }

    /// <summary>
    /// Nice utility function that takes the MIME headers in the list and builds a string out
    /// </summary>
    /// <returns>String containing all the MIME headers in the list</returns>
    public string GenerateHeadersString()
    {
      StringBuilder sb = new StringBuilder();
      if (!String.IsNullOrEmpty(MainHeader))
        sb.AppendFormat("{0}\r\n", MainHeader);
      foreach (MimeHeader mh in this)
      {
        foreach (String sValue in mh)
        {
          sb.AppendFormat("{0}: {1}\r\n", mh.HeaderName, sValue);
        }
      }
      sb.Append("\r\n");
      return sb.ToString();
    }

  }

}
