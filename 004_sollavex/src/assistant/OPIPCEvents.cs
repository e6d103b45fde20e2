using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;



namespace sollavex.assistant
{
	public static class OPIPCEvents
	{

		public delegate string CommandHandler(string scommand);

		public static event CommandHandler CommandEvent;

		public static string CallCommandHandler(string scommand)
		{

			// The event is read once and checked for null before invoking because invoking an empty
			// event would throw.
			var handler = CommandEvent;
			if (handler == null)
			{
				return null;
			}

			// With several handlers attached, only the last handler's return value is returned.
			return handler(scommand);
		}
	}
}
