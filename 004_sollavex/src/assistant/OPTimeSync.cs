/*
 * Carries the server clock both as UTC and as raw local time. Initializers stamp construction
 * time; Deserialize replaces both, reading the raw value first as Serialize writes it.
 */
using System;
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPTimeSync : ITCXSerializable
		{

		public DateTime ServerUTCTime = DateTime.Now.ToUniversalTime();
		public DateTime ServerRawLocalTime = DateTime.Now;

		public OPTimeSync()
		{

		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			ServerRawLocalTime = sr.ReadDateTimeRaw();
			ServerUTCTime = sr.ReadDateTime();
		}


		public virtual void Serialize(SerializationWriter sw)
		{
			sw.WriteDateTimeRaw(ServerRawLocalTime);
			sw.Write(ServerUTCTime);
		}


	#endregion
	}
}
