using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace sollavex.update
{
    /// <summary>
    /// Owner and command line of a process through WMI (Win32_Process). Mono has no WMI: there
    /// they come from /proc.
    /// </summary>
    static class WMIFunctions
    {
        static readonly bool s_noWmi = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Reads the process's own WMI object; leaves the user empty where WMI is missing.
        /// </summary>
        public static void ExGetProcessInfoByPID(int pid, out string user, out string cmdLine)
        {
            user = cmdLine = string.Empty;
            if (s_noWmi)
                return;
            using (ManagementObject mo = new ManagementObject(string.Format("Win32_Process.Handle='{0}'", pid)))
            {
                GetOwner(mo, ref user, ref cmdLine);
            }
        }

        public static void GetProcessInfoByPID(int pid, out string user, out string cmdLine)
        {
            user = cmdLine = string.Empty;
            if (s_noWmi)
            {
                // A process that has ended since it was listed has no /proc entry: it gets empty values.
                try
                {
                    cmdLine = File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' ').Trim();
                    string uid = Array.Find(File.ReadAllLines("/proc/" + pid + "/status"), l => l.StartsWith("Uid:")).Split('\t')[1];
                    user = Array.Find(File.ReadAllLines("/etc/passwd"), l => l.Split(':')[2] == uid).Split(':')[0];
                }
                catch (DirectoryNotFoundException)
                {
                    cmdLine = string.Empty;
                }
                return;
            }
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + pid))
            {
                foreach (ManagementObject mo in mos.Get())
                    GetOwner(mo, ref user, ref cmdLine);
            }
        }

        static void GetOwner(ManagementObject mo, ref string user, ref string cmdLine)
        {
            string[] owner = new string[2];
            if (Convert.ToInt32(mo.InvokeMethod("GetOwner", owner)) == 0)
                user = owner[0];
            cmdLine = Convert.ToString(mo["CommandLine"]);
        }

        /// <summary>
        /// Process.GetProcessesByName; under Mono every program is named after the runtime, so
        /// one started as "mono name.exe" is found by its command line.
        /// </summary>
        public static Process[] GetProcessesByName(string name)
        {
            if (!s_noWmi)
                return Process.GetProcessesByName(name);
            return Array.FindAll(Process.GetProcesses(), p =>
            {
                try
                {
                    string[] args = File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0');
                    return Path.GetFileName(args[0]).StartsWith("mono")
                        && Array.Exists(args, a => Path.GetFileName(a.Replace('\\', '/')).Equals(name + ".exe", StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    return false;
                }
            });
        }
    }
}
