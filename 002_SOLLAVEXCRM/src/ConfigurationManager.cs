/*
 * Serializable name and number pair exchanged by the contact lookups.
 */
using System.Collections.Generic;
using System.IO;

namespace SOLLAVEX.CRM
{
    /// <summary>
    /// Reads and writes one INI settings file ("[section]" lines, then "key=value" lines).
    /// </summary>
    public class ConfigurationManager
    {
        private string fileName;

        public ConfigurationManager(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Rereads the file on every call, so nothing is cached. Section names compare exactly, and
        /// the first "key=" line wins. Lines before any header count as section null. A missing
        /// file returns defaultValue.
        /// </summary>
        public string GetValue(string section, string key, string defaultValue)
        {
            lock (this)
            {
                string current = null;
                foreach (string line in File.Exists(fileName) ? File.ReadAllLines(fileName) : new string[0])
                {
                    string text = line.Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                        current = text.Substring(1, text.Length - 2);
                    else if (current == section && text.StartsWith(key + "="))
                        return text.Substring(key.Length + 1);
                }
                return defaultValue;
            }
        }

        public void SetValue(string section, string key, string value)
        {
            lock (this)
            {
                List<string> lines = new List<string>(File.Exists(fileName) ? File.ReadAllLines(fileName) : new string[0]);
                // When the section is missing, FindIndex gives -1, so the index becomes 0. That
                // triggers appending the header, and the scan then starts at the end of the file.
                int index = lines.FindIndex(line => line.Trim() == "[" + section + "]") + 1;
                if (index == 0)
                {
                    lines.Add("[" + section + "]");
                    index = lines.Count;
                }
                // The scan stops at the next header or at the key. A new key is therefore inserted
                // at the end of its section: with "[A]","x=1","[B]", setting A.y=2 yields
                // "[A]","x=1","y=2","[B]".
                while (index < lines.Count && !lines[index].Trim().StartsWith("[") && !lines[index].Trim().StartsWith(key + "="))
                    index++;
                if (index < lines.Count && lines[index].Trim().StartsWith(key + "="))
                    lines[index] = key + "=" + value;
                else
                    lines.Insert(index, key + "=" + value);
                // Rewrites the whole file, even when the value has not changed.
                File.WriteAllLines(fileName, lines.ToArray());
            }
        }
    }
}
