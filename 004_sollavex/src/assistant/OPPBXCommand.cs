/*
 * A read-only command message: the public constructor fixes the command, call ID, two DN strings,
 * a number and a voicemail flag, and the getters only expose them. Deserialize fills the fields in
 * the same order Serialize writes them.
 */
using sollavex.sip;

namespace sollavex.assistant
{
	public class OPPBXCommand : ITCXSerializable
	{

		private OPPBXCommands m_cmd;
		private int m_callid;
		private string m_dnsource;
		private string m_dndestination;
		private string m_number;
		private bool m_vmbox;

		/// <summary>
		/// Protected, so only subclasses can create an empty instance to fill through Deserialize.
		/// </summary>
		protected OPPBXCommand()
		{

		}

		public OPPBXCommand(OPPBXCommands cmd, int icallid, string sdnsource, string sdndestination, string snumber, bool bvmbox)
		{
			m_cmd = cmd;
			m_callid = icallid;
			m_dnsource = sdnsource;
			m_dndestination = sdndestination;
            m_number = snumber;
            m_vmbox = bvmbox;
		}

		public OPPBXCommands Command { get { return m_cmd; } }
		public int CallID { get { return m_callid; } }
		public string DNSource { get { return m_dnsource; } }
		public string DNDestination { get { return m_dndestination; } }
		public string Number { get { return m_number; } }
        public bool VMBox { get { return m_vmbox; } }


		#region ITCXSerializable Members

		public void Deserialize(SerializationReader sr)
		{
			m_cmd = (OPPBXCommands)(sr.ReadByte());
			m_callid = sr.ReadOptimizedInt();
			m_dnsource = sr.ReadString();
			m_dndestination = sr.ReadString();
            m_number = sr.ReadString();
            m_vmbox = sr.ReadBoolean();
		}

		public void Serialize(SerializationWriter sw)
		{
			// The command is written as a single byte, so OPPBXCommands values must fit in 0 to
			// 255 to survive the round trip.
			sw.Write((byte)m_cmd);
			sw.WriteOptimizedInt(m_callid);
			sw.Write(m_dnsource);
			sw.Write(m_dndestination);
			sw.Write(m_number);
			sw.Write(m_vmbox);
		}

		#endregion
	}

}
