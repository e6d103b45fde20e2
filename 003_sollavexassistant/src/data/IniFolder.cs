using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace sollavex.data
{
    /// <summary>
    /// One Windows INI file of the data folder. Reads see the file as it is on disk (it is loaded
    /// again when another writer changed it) and every write saves the file at once.
    /// </summary>
    public class IniFolder : IEnumerable
    {
        public static bool UseApplicationData;
        public static string ApplicationDataSubPath = "Data";
        public static bool UserAware;
        public static bool AutoCopyInitData;

        private static string s_folder;
        private static IniFolder s_config, s_uires, s_data;

        private readonly string m_path;
        private List<KeyValuePair<string, List<string[]>>> m_sections = new List<KeyValuePair<string, List<string[]>>>();
        private DateTime m_stamp = DateTime.MinValue;
        private long m_length = -1;

        public IniFolder(string sfullpath)
        {
            m_path = sfullpath;
        }

        public static IniFolder Config
        {
            get { return s_config ?? (s_config = new IniFolder(Path.Combine(Folder, "config.ini"))); }
        }

        /// <summary>
        /// UI strings of the language set in config.ini [Resources] Language.
        /// </summary>
        public static IniFolder UIRes
        {
            get
            {
                string spath = Path.Combine(Folder, "lang_" + Language + ".ini");
                if (s_uires == null || s_uires.FullPath != spath)
                    s_uires = new IniFolder(spath);
                return s_uires;
            }
        }

        public static IniFolder Data
        {
            get { return s_data ?? (s_data = new IniFolder(Path.Combine(Folder, "userdata.ini"))); }
        }

        public static string Language
        {
            get
            {
                string slang = Config["Resources"]["Language"].Value;
                return string.IsNullOrEmpty(slang) ? "en" : slang;
            }
        }

        /// <summary>
        /// The Data folder beside the exe, or its copy in the application data folder.
        /// </summary>
        private static string Folder
        {
            get
            {
                if (s_folder != null)
                    return s_folder;
                string sinit = PathHelpers.NormalizePath("." + Path.DirectorySeparatorChar + "Data");
                if (!UseApplicationData)
                    return s_folder = sinit;
                string sfolder = Path.Combine(Environment.GetFolderPath(UserAware ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData), ApplicationDataSubPath);
                Directory.CreateDirectory(sfolder);
                if (AutoCopyInitData && Directory.Exists(sinit))
                {
                    foreach (string sfile in Directory.GetFiles(sinit))
                    {
                        string sdest = Path.Combine(sfolder, Path.GetFileName(sfile));
                        if (!File.Exists(sdest))
                            File.Copy(sfile, sdest);
                    }
                }
                return s_folder = sfolder;
            }
        }

        public string FullPath
        {
            get { return m_path; }
        }

        public IniSection this[string ssection]
        {
            get { return new IniSection(this, ssection); }
        }

        /// <summary>
        /// Null when the file has no such section.
        /// </summary>
        public IniSection Find(string ssection)
        {
            lock (this)
            {
                Load();
                return FindSection(ssection) == null ? null : new IniSection(this, ssection);
            }
        }

        public IEnumerator GetEnumerator()
        {
            List<IniSection> list = new List<IniSection>();
            lock (this)
            {
                Load();
                foreach (KeyValuePair<string, List<string[]>> sec in m_sections)
                    list.Add(new IniSection(this, sec.Key));
            }
            return list.GetEnumerator();
        }

        internal List<string> Keys(string ssection)
        {
            List<string> list = new List<string>();
            lock (this)
            {
                Load();
                List<string[]> keys = FindSection(ssection);
                if (keys != null)
                    foreach (string[] kv in keys)
                        list.Add(kv[0]);
            }
            return list;
        }

        internal string Read(string ssection, string skey)
        {
            lock (this)
            {
                Load();
                string[] kv = FindKey(FindSection(ssection), skey);
                return kv == null ? null : kv[1];
            }
        }

        /// <summary>
        /// A null key removes the section, a null value removes the key.
        /// </summary>
        internal void Write(string ssection, string skey, string svalue)
        {
            lock (this)
            {
                Load();
                List<string[]> keys = FindSection(ssection);
                if (skey == null)
                {
                    m_sections.RemoveAll(s => string.Equals(s.Key, ssection, StringComparison.OrdinalIgnoreCase));
                }
                else if (svalue == null)
                {
                    if (keys != null)
                        keys.Remove(FindKey(keys, skey));
                }
                else
                {
                    if (keys == null)
                        m_sections.Add(new KeyValuePair<string, List<string[]>>(ssection, keys = new List<string[]>()));
                    string[] kv = FindKey(keys, skey);
                    if (kv == null)
                        keys.Add(new string[] { skey, svalue });
                    else
                        kv[1] = svalue;
                }
                Save();
            }
        }

        private List<string[]> FindSection(string ssection)
        {
            foreach (KeyValuePair<string, List<string[]>> sec in m_sections)
                if (string.Equals(sec.Key, ssection, StringComparison.OrdinalIgnoreCase))
                    return sec.Value;
            return null;
        }

        private static string[] FindKey(List<string[]> keys, string skey)
        {
            if (keys != null)
                foreach (string[] kv in keys)
                    if (string.Equals(kv[0], skey, StringComparison.OrdinalIgnoreCase))
                        return kv;
            return null;
        }

        private void Load()
        {
            FileInfo fi = new FileInfo(m_path);
            if (!fi.Exists)
            {
                m_sections.Clear();
                m_length = -1;
                return;
            }
            if (fi.LastWriteTimeUtc == m_stamp && fi.Length == m_length)
                return;
            m_stamp = fi.LastWriteTimeUtc;
            m_length = fi.Length;
            m_sections.Clear();
            List<string[]> keys = null;
            foreach (string sraw in File.ReadAllLines(m_path, Encoding.Default))
            {
                string sline = sraw.Trim();
                if (sline.StartsWith("[") && sline.EndsWith("]"))
                {
                    string sname = sline.Substring(1, sline.Length - 2).Trim();
                    keys = FindSection(sname);
                    if (keys == null)
                        m_sections.Add(new KeyValuePair<string, List<string[]>>(sname, keys = new List<string[]>()));
                    continue;
                }
                int ipos = sline.IndexOf('=');
                if (keys == null || ipos <= 0 || sline.StartsWith(";"))
                    continue;
                string skey = sline.Substring(0, ipos).Trim();
                if (FindKey(keys, skey) == null)
                    keys.Add(new string[] { skey, sline.Substring(ipos + 1).Trim() });
            }
        }

        private void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, List<string[]>> sec in m_sections)
            {
                sb.Append('[').Append(sec.Key).Append("]\r\n");
                foreach (string[] kv in sec.Value)
                    sb.Append(kv[0]).Append('=').Append(kv[1]).Append("\r\n");
                sb.Append("\r\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllBytes(m_path, Encoding.Default.GetBytes(sb.ToString()));
            FileInfo fi = new FileInfo(m_path);
            m_stamp = fi.LastWriteTimeUtc;
            m_length = fi.Length;
        }
    }
}
