/*
 * Runs either as a per-user tray application or as a short-lived command sender to an already
 * running instance. Main joins the arguments after "-cmd" into one tab-separated command. If the
 * per-user mutex already exists, or the arguments are the "username:... exit" form, Main forwards
 * the command over an IPC client channel to the OPIPCEvent singleton of the target user and shows
 * any non-OK reply. Otherwise it registers the per-user IPC server channel, configures logging
 * from the ini data and runs the message loop. The mutexes and server channel live in static
 * fields for the whole process.
 */
namespace sollavex.assistant.client;

using System;
using System.Runtime.Remoting; //Required for inter-process
using System.Runtime.Remoting.Channels; //communications.
using System.Runtime.Remoting.Channels.Ipc; //Used for the IPC channel.
using System.Security.Principal;
using System.Threading; //Threading namespace
using System.Windows.Forms;
using sollavex.assistant.controls; //sollavex Assistan controls
using sollavex.sip; //sollavex SIP
using sollavex.net.hlps;

static class Program
{
	/// <summary>
	/// Referenced for the process lifetime so the registered server channel stays reachable while
	/// the message loop runs.
	/// </summary>
	private static IpcServerChannel? s_serverchannel;
	/// <summary>
	/// Per-user mutex; its existence before this process started is what sends a run down the
	/// client path.
	/// </summary>
	private static Mutex? s_singleinstancemutex;
	/// <summary>
	/// Machine-wide mutex, requested with initial ownership; whether it already existed is never
	/// checked.
	/// </summary>
	private static Mutex? s_instancemutex;

    [STAThread]
	private static void Main(string[] args)
	{
		//Handle fatal errors
		AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

		//Command
		string command = string.Empty;

		//Check args
		if (args.Length >= 2 && args[0] == "-cmd")
		{
			// Joins every argument after "-cmd" with tabs, e.g. "-cmd show main" gives
			// "show\tmain".
			for (int index = 1; index < args.Length; ++index)
			{
				//Add spaces?
				if (!string.IsNullOrEmpty(command))
				{
					command += "\t";
				}
				
				//Add arg
				command += args[index];
			}
		}

		// SingleInstanceCheck runs first on every start, so the mutexes are always attempted; the
		// "username:... exit" form takes the client path even when no other instance of this user
		// exists.
		if (!SingleInstanceCheck() || (args.Length == 3 && args[1].StartsWith("username:") && args[2] == "exit"))
		{
			if (!string.IsNullOrEmpty(command))
			{
				// Null marks a failed call and becomes the generic error text below.
				string response = null;

				try
				{
					//Create the remote object channel.
					var clientchannel = new IpcClientChannel();

					//https://stackoverflow.com/questions/15221767/uri-format-supplied-is-invalid-under-workgroup
					string username = Environment.UserName.Trim().ToLower();

					// The exit form targets another user's instance and sends only "exit" instead
					// of the joined command.
					if (args.Length == 3 && args[1].StartsWith("username:") && args[2] == "exit")
					{
						// Strips the prefix and quotes and lower-cases the name, e.g.
						// username:"Bob" gives "bob", matching the server's lower-cased port name.
						username = args[1].Replace("username:", string.Empty).Replace("\"", string.Empty).ToLower();
						command = args[2];
					}

					//Register the client channel and send the request.
					try
					{
						// A secured channel is tried first; the catch falls back to an unsecured
						// one.
						ChannelServices.RegisterChannel(clientchannel, true);
					}
					catch (RemotingException) //Mono: its IPC channel is not securable
					{
						ChannelServices.RegisterChannel(clientchannel, false);
					}
					// The port name matches the server's portName below for the same lower-cased
					// user, and the object URI matches the service registration.
					RemotingConfiguration.RegisterWellKnownClientType(typeof(OPIPCEvent), string.Format("ipc://IPC3CXAssClient_{0}/IPC3CXAssClientMethods", username));
					OPIPCEvent m2fevent = new OPIPCEvent();
					// The proxy call is executed by the OPIPCEvent singleton in the receiving
					// process.
					response = m2fevent.SendCommand(command);
				}
				catch (Exception ex)
				{
					Log.E("BRIVOLIA Assistant remote command failed: {0}:{1} - {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
					response = null;
				}

				if (response == null)
				{
					response = "ERR: Internal error.";
				}

				// Commands containing "exit" never show a dialog, whether they succeed or not.
				if (!response.StartsWith("OK") && !command.ToLower().Contains("exit"))
				{
					MsgBoxHlps.MsgBoxError("BRIVOLIA Assistant remote command failed.\r\n\r\n{0}", response);
				}
			}
		}
		else if (!string.IsNullOrEmpty(command))
		{
			//No running instance to receive the command
			if (!command.ToLower().Contains("exit"))
			{
				MsgBoxHlps.MsgBoxError("BRIVOLIA Assistant not running.");
			}
		}
		else
		{
			//
			//Server registration.
			//https://stackoverflow.com/questions/42028877/net-ipc-remotingconfiguration-how-can-anyone-access-ipcserverchannel-and-resu
			//https://docs.microsoft.com/en-us/previous-versions/dotnet/netframework-3.5/bb882594%28v%3Dvs.90%29#example
			System.Collections.IDictionary props = new System.Collections.Hashtable();
			// One port per user name, so each user's instance listens on its own channel.
			props["portName"] = string.Format("IPC3CXAssClient_{0}", Environment.UserName.Trim().ToLower());

			//The channel's owner may always connect; besides it, only administrators (the elevated updater sends "-cmd username:... exit" to every user's assistant)
			var admins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
			// Translating the well-known SID gives the group name in the machine's own language.
			var ntAccount = admins.Translate(typeof(NTAccount)) as NTAccount;
			props["authorizedGroup"] = ntAccount.Value;

			props["exclusiveAddressUse"] = false;

			//https://devblogs.microsoft.com/dotnet/net-framework-4-8-new-in-wcf/#remotingtypefilterlevel
			props["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

			s_serverchannel = new IpcServerChannel(props, null);
			try
			{
				ChannelServices.RegisterChannel(s_serverchannel, true);
			}
			catch (RemotingException) //Mono: its IPC channel is not securable
			{
				ChannelServices.RegisterChannel(s_serverchannel, false);
			}
			// Singleton mode makes one OPIPCEvent instance serve every incoming call.
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(OPIPCEvent), "IPC3CXAssClientMethods", WellKnownObjectMode.Singleton);

			//Initialize Log singleton
			Log.Logger = new Logger(true, true, @"BRIVOLIA Assistant\Logs");

			//Application settings folder
			data.IniFolder.UseApplicationData = true;
			// These ini settings must be in place before the first Config read below.
			data.IniFolder.ApplicationDataSubPath = @"BRIVOLIA Assistant\Data";
			data.IniFolder.UserAware = true;
			data.IniFolder.AutoCopyInitData = true;

			//Sets Log file level
			try
			{
				// Case-insensitive parse; a missing or unknown level falls into the catch and
				// disables logging.
				Log.Logger.LogLevel = (Logger.Level)Enum.Parse(typeof(Logger.Level), data.IniFolder.Config["Debug"]["Level"].Value, true);
			}
			catch
			{
				Log.Logger.LogLevel = Logger.Level.None;
			}

			//Sets Log file rotation size in KB, if value missing, zero or negative defaults to 5 MB
			//Sets Log file rotation keep old file only if value is 1
			long backsize = -1;
			// TryParse yields 0 on failure, so a missing or invalid value takes the default
			// branch.
			long.TryParse(data.IniFolder.Config["Debug"]["MaxFileSizeKB"].Value, out backsize);
			if (backsize > 0)
			{
				backsize *= 1024;
			}
			else
			{
				// E.g. "2048" gives 2097152 bytes, while "0", "-5" or an empty value give 5242880.
				backsize = 5242880;
			}
			Log.Logger.BackupMaxSizeBytes = backsize;
			// Only the exact text "1" enables keeping the old file.
			Log.Logger.KeepBackup = data.IniFolder.Config["Debug"]["KeepBackup"].Value.Equals("1") ? true : false;

			//Log file start separator
			Log.I("--- BRIVOLIA Assistant client started.");

			
			//Register custom serializable types
			OPGlobals.RegisterSerializableTypes();

			//Shared MsgBox caption
			MsgBoxHlps.Caption = data.IniFolder.UIRes["MainForm"]["Title"].Value;

			//Wait for at least one IPv4 network interface up
			IPV4Helpers.WaitForOneNetworkInterface(10000);

			//Form and tray created here
			Application.EnableVisualStyles();
			// Must run before any form is created.
			Application.SetCompatibleTextRenderingDefault(false);

			TrayForm trayapp = new TrayForm();

			// MainForm is only shown; the loop below ends when the tray form closes.
			new MainForm().Show();

			//Starts the Windows Message Loop for main thread
			Application.Run(trayapp);
		}
	}

	//Handle fatal errors (generate log dumps)
	private static void OnUnhandledException(object o, UnhandledExceptionEventArgs e)
	{
		Log.Logger.UnhandledExceptionDump((Exception)e.ExceptionObject);
	}

	/// <summary>
	/// Returns false only when the per-user mutex already existed; if creating it throws, the
	/// process is treated as the first instance.
	/// </summary>
	private static bool SingleInstanceCheck()
	{
		if (s_instancemutex == null)
		{
			try
			{
				s_instancemutex = new Mutex(true, "sollavex.assistant.client.running");
			}
			catch (Exception)
			{
				s_instancemutex = null;
			}
		}
		if (s_singleinstancemutex == null)
		{
			bool flag;
			try
			{
				// flag is true only when this call created the mutex.
				s_singleinstancemutex = new Mutex(true, string.Format("sollavex.assistant.client.{0}.running", Environment.UserName.Trim().ToLower()), out flag);
			}
			catch (Exception)
			{
				flag = false;
				s_singleinstancemutex = null;
			}
			if (s_singleinstancemutex != null && !flag)
			{
				return false;
			}
		}
		return true;
	}
}
