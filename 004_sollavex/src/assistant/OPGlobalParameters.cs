/*
 * Holds a string-to-string map of named settings and sends it as one sorted list; NamedParameters
 * stays null until it is assigned or read from the wire.
 */
using System.Collections.Generic;
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPGlobalParameters : ITCXSerializable
		{
		public SortedList<string, string> NamedParameters;

		public OPGlobalParameters()
		{
		}

		#region ITCXSerializable Members

		public void Deserialize(SerializationReader sr)
		{
			NamedParameters = sr.ReadSortedList<string, string>();
		}

		public void Serialize(SerializationWriter sw)
		{
			sw.Write<string, string>(NamedParameters);
		}

	#endregion
	}
}
