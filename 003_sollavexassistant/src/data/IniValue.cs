/*
 * A handle on one key of an IniSection that stores no value itself: every read and write goes
 * through the section's IniFolder, and a read falls back to the stored default whenever the folder
 * returns null.
 */
namespace sollavex.data
{
    public class IniValue
    {
        private readonly IniSection m_section;
        private readonly string m_key;
        private readonly string m_default;

        internal IniValue(IniSection section, string skey, string sdefault)
        {
            m_section = section;
            m_key = skey;
            m_default = sdefault;
        }

        public string Key
        {
            get { return m_key; }
        }

        /// <summary>
        /// The default ("" unless given to IniSection.Get) while the key is missing.
        /// </summary>
        public string Value
        {
            get { return m_section.Folder.Read(m_section.Section, m_key) ?? m_default; }
            // Null is written as an empty string, so assigning null keeps the key with an empty
            // value; only Delete passes null.
            set { m_section.Folder.Write(m_section.Section, m_key, value ?? string.Empty); }
        }

        /// <summary>
        /// 0 when the value is not a number.
        /// </summary>
        public int Int32
        {
            get
            {
                int ival;
                // TryParse leaves ival at 0 on failure, so "abc", "" and an overflowing
                // "99999999999" all read as 0.
                int.TryParse(Value, out ival);
                return ival;
            }
            set { Value = value.ToString(); }
        }

        public void Delete()
        {
            m_section.Folder.Write(m_section.Section, m_key, null);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
