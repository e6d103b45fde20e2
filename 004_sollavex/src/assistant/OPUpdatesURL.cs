/*
 * Wraps a single updates address string, empty by default, and serializes only that string.
 */
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPUpdatesURL : ITCXSerializable
		{

		public string UpdatesURL = string.Empty;

		public OPUpdatesURL()
		{

		}

		public OPUpdatesURL(string sURL)
		{
			UpdatesURL = sURL;
		}


		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			UpdatesURL = sr.ReadString();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(UpdatesURL);
		}

	#endregion
	}
}
