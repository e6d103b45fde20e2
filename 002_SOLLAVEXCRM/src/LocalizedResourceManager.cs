using System;
using System.IO;

namespace SOLLAVEX.CRM
{
    /// <summary>
    /// UI strings by section and key, from the English strings file shipped beside the assemblies.
    /// </summary>
    public class LocalizedResourceManager
    {
        private static ConfigurationManager strings = new ConfigurationManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SOLLAVEXCRM.en.ini"));

        public static string GetString(string section, string key)
        {
            return strings.GetValue(section, key, "");
        }
    }
}
