using System;
using System.Windows.Forms;
using sollavex.sip;

namespace sollavex.update
{
    static class Program
    {
        /// <summary>
        /// "updaterServer" starts the unelevated copy that serves the IPC commands of mode 0;
        /// any other arguments are those of AssistantUpdater.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Log.Logger = new Logger("brivoLiaUpdaterClient", true, true, @"BRIVOLIA Assistant\Logs") { LogLevel = Logger.Level.Xtra };
            if (args.Length > 0 && args[0] == "updaterServer")
            {
                IPCRemoting.IPCRemoting.RunServer();
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new AssistantUpdater(args));
        }
    }
}
