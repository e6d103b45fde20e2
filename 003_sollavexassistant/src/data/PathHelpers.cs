using System;
using System.IO;

namespace sollavex.data
{
    public static class PathHelpers
    {
        /// <summary>
        /// A relative path such as ".\CRM\x.exe" is taken from the program's folder.
        /// </summary>
        public static string NormalizePath(string spath)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, spath));
        }
    }
}
