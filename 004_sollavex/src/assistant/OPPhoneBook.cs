/*
 * Two phone book messages: a search holding a term, a state ID and a result limit, and an entry
 * holding a state ID, first and last name, and phone number. Both serialize their fields in
 * declaration order.
 */
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPPhoneBookSearch : ITCXSerializable
		{
		public string SearchTerm = string.Empty;
		public string StateID = string.Empty;
		/// <summary>
		/// The limit of 1 holds only for parameterless instances until assignment or Deserialize
		/// replaces it.
		/// </summary>
		public int MaxResults = 1;

		public OPPhoneBookSearch()
		{
		}

		public OPPhoneBookSearch(string ssearchterm, string sstateid, int imaxresults)
		{
			SearchTerm = ssearchterm;
			MaxResults = imaxresults;
			StateID = sstateid;
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			SearchTerm = sr.ReadString();
			StateID = sr.ReadString();
			MaxResults = sr.ReadOptimizedInt();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(SearchTerm);
			sw.Write(StateID);
			sw.WriteOptimizedInt(MaxResults);
		}

	#endregion
	}

	public class OPPhoneBookEntry : ITCXSerializable
	{
		public string StateID = string.Empty;
		public string FirstName = string.Empty;
		public string LastName = string.Empty;
		public string PhoneNumber = string.Empty;

		public OPPhoneBookEntry()
		{
		}

		/// <summary>
		/// StateID is not a parameter here and stays empty until it is assigned or read by
		/// Deserialize.
		/// </summary>
		public OPPhoneBookEntry(string sfirstname, string slastname, string sphonenumber)
		{
			FirstName = sfirstname;
			LastName = slastname;
			PhoneNumber = sphonenumber;
		}


		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{

			StateID = sr.ReadString();
			FirstName = sr.ReadString();
			LastName = sr.ReadString();
			PhoneNumber = sr.ReadString();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(StateID);
			sw.Write(FirstName);
			sw.Write(LastName);
			sw.Write(PhoneNumber);
		}

	#endregion
	}
}
