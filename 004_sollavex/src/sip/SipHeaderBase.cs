using System;
using System.Collections.Generic;

namespace sollavex.sip
{
  /// <summary>
  /// Base class for SIP headers
  /// </summary>
  public abstract class SipHeaderBase : System.Collections.IEnumerable
  {
    /// <summary>
    /// Parse the sheaderline SIP header and populates this class
    /// </summary>
    // sheaderline is Via, etc
    protected abstract void Parse(string sheaderline);
    /// <summary>
    /// Build the header line and return it
    /// </summary>
    protected abstract string Build();

    // List of keys
    protected List<string> m_keys = new List<string>();
    // Cache string
    protected SortedList<string, string> m_cache = new SortedList<string, string>();

    /// <summary>
    /// Constructor
    /// </summary>
    public SipHeaderBase(string sheaderline)
    {
      // Parse is virtual and runs before the derived constructor body, so a subclass's field
      // initializers have run, but its constructor code has not.
      Parse(sheaderline);
    }

    /// <summary>
    /// ToString
    /// </summary>
    public override string ToString()
    {
      return Build();
    }

    // Get a key value
    protected string Get(string skey)
    {
      string s;
      if (!m_cache.TryGetValue(skey, out s))
      {
        return null;
      }
      return s;
    }

    // Set a key
    protected string Set(string skey, string svalue, int insertidx)
    {

      // m_keys keeps parameter order for Build, and m_cache keeps the values. A key in m_keys
      // always has an entry in m_cache.
      int idx = m_keys.IndexOf(skey);
      if (idx < 0)
      {
        // Add new key
        if (insertidx < 0)
          m_keys.Add(skey);
        else
          m_keys.Insert(insertidx, skey);
      }
      else
      {
        // Modify key
        if ((insertidx >= 0) && (idx != insertidx))
        {
          m_keys.Remove(skey);
          m_keys.Insert(insertidx, skey);
        }
      }

      // A null value marks a flag parameter with no "=", such as "lr" or "rport".
      m_cache[skey] = svalue;
      return svalue;

    }

    /// <summary>
    /// Clear all header values
    /// </summary>
    public void Clear()
    {
      m_keys.Clear();
      m_cache.Clear();
    }

    /// <summary>
    /// The number of elements
    /// </summary>
    public int Count
    {
      get
      {
        return m_keys.Count;
      }
    }

    /// <summary>
    /// Get a parameter by its index number
    /// </summary>
    public string this[int idx]
    {
      get
      {
        return m_cache[m_keys[idx]];
      }
    }

    /// <summary>
    /// Get a parameter by its key name
    /// </summary>
    public string this[string skey]
    {
      get
      {
        // A missing key and a flag key both return null; use Contains to tell them apart.
        return Get(skey);
      }
      set
      {
        Set(skey, value, -1);
      }
    }

    /// <summary>
    /// Check if a parameter key exists
    /// </summary>
    public bool Contains(string skey)
    {
      return m_cache.ContainsKey(skey);
    }

    /// <summary>
    /// Insert a value, and set its index
    /// </summary>
    public void Insert(int idx, string skey, string svalue)
    {
      Set(skey, svalue, idx);
    }

    /// <summary>
    /// Remove a parameter by its key name
    /// </summary>
    public void Remove(string skey)
    {
      m_keys.Remove(skey);
      m_cache.Remove(skey);
    }

    /// <summary>
    /// Remove a paramater by its index number
    /// </summary>
    public void RemoveAt(int idx)
    {
      Remove(m_keys[idx]);
    }

    /// <summary>
    /// Get an enumerator
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
      return m_keys.GetEnumerator();
    }

  }

}
