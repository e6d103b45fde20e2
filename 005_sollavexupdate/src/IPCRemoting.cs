using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using sollavex.assistant;
using sollavex.sip;
using sollavex.update;

namespace IPCRemoting
{
    /// <summary>
    /// The IPC link of mode 0: the elevated updater sends its commands to the unelevated
    /// "updaterServer" copy, which runs them as the logged in user.
    /// </summary>
    public static class IPCRemoting
    {
        const string PortName = "IPCsollavexUpdater";
        const string ObjectUri = "IPCsollavexUpdaterMethods";

        static OPIPCEvent s_client;

        public static OPIPCEvent RegisterClient()
        {
            IpcClientChannel channel = new IpcClientChannel();
            // Checked at run time: Mono's IPC channel is not securable and RegisterChannel(channel, true)
            // throws there.
            ChannelServices.RegisterChannel(channel, (object)channel is ISecurableChannel);
            RemotingConfiguration.RegisterWellKnownClientType(typeof(OPIPCEvent), string.Format("ipc://{0}/{1}", PortName, ObjectUri));
            return s_client = new OPIPCEvent();
        }

        /// <summary>
        /// Sends "command\targument" to the updaterServer copy.
        /// </summary>
        public static string SendCommand(this OPIPCEvent ipc, string command, string argument)
        {
            return ipc.SendCommand(command + "\t" + argument);
        }

        /// <summary>
        /// Ends the updaterServer copy; without a registered client (mode 1) there is none.
        /// </summary>
        public static void ForceStopServerProcess()
        {
            if (s_client == null)
                return;
            foreach (Process p in WMIFunctions.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
            {
                if (p.Id != Process.GetCurrentProcess().Id)
                    p.Kill();
            }
        }

        public static void RunServer()
        {
            IpcServerChannel channel = new IpcServerChannel(PortName);
            ChannelServices.RegisterChannel(channel, (object)channel is ISecurableChannel);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(OPIPCEvent), ObjectUri, WellKnownObjectMode.Singleton);
            OPIPCEvents.CommandEvent += OnCommand;
            Log.I("Updater server started");
            Thread.Sleep(Timeout.Infinite);
        }

        static string OnCommand(string scommand)
        {
            string[] cmd = scommand.Split('\t');
            Log.I("Updater server command: {0} {1}", cmd[0], cmd[1]);
            switch (cmd[0])
            {
                case "runApp":
                    AssistantUpdater.RunApp(cmd[1], "");
                    break;
                case "stopPhone":
                    AssistantUpdater.RunApp(cmd[1], "{0}", "close");
                    break;
                case "commit_vers":
                    AssistantUpdater.CommitAvVersion(cmd[1]);
                    break;
            }
            return "OK";
        }
    }
}
