using System.Collections;
using System.Collections.Generic;

namespace sollavex.data
{
    /// <summary>
    /// A section of an IniFolder; it exists in the file once a value is written to it.
    /// </summary>
    public class IniSection : IEnumerable
    {
        private readonly IniFolder m_folder;
        private readonly string m_section;

        internal IniSection(IniFolder folder, string ssection)
        {
            m_folder = folder;
            m_section = ssection;
        }

        public string Section
        {
            get { return m_section; }
        }

        internal IniFolder Folder
        {
            get { return m_folder; }
        }

        public IniValue this[string skey]
        {
            get { return new IniValue(this, skey, string.Empty); }
        }

        /// <summary>
        /// The value reads the given default while the key is missing.
        /// </summary>
        public IniValue Get(string skey, object defval)
        {
            return new IniValue(this, skey, defval.ToString());
        }

        public void Delete()
        {
            m_folder.Write(m_section, null, null);
        }

        public IEnumerator GetEnumerator()
        {
            List<IniValue> list = new List<IniValue>();
            foreach (string skey in m_folder.Keys(m_section))
                list.Add(this[skey]);
            return list.GetEnumerator();
        }
    }
}
