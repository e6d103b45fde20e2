/*
 * A remotable object whose SendCommand forwards the text to OPIPCEvents and returns null when no
 * handler is subscribed.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;



namespace sollavex.assistant
{
	public class OPIPCEvent : MarshalByRefObject
	{

		public OPIPCEvent()
		{
		}

		public string SendCommand(string scommand)
		{
			return OPIPCEvents.CallCommandHandler(scommand);
		}
	}
}
