/*
 * Maps one number to a list of OPGroupRights kept sorted by case-insensitive group name, so
 * lookups and updates use binary search. Deserialize re-sorts the list it reads to restore that
 * order.
 */
using System;
using System.Collections.Generic;
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPUserGroupRights : ITCXSerializable, IComparable<OPUserGroupRights>
		{

		public string Number = string.Empty;
		public List<OPGroupRights> GroupRights;

		public OPUserGroupRights()
		{
		}

		public OPUserGroupRights(string snumber)
		{
			Number = snumber;
		}

		public OPGroupRights GetGroupByName(string sgroupname)
		{

			if (GroupRights == null)
			{
				return null;
			}

			// The probe holds only the name; since CompareTo ignores case, looking up "sales"
			// finds an entry stored as "Sales".
			int index = GroupRights.BinarySearch(new OPGroupRights(sgroupname));

			if (index < 0)
			{
				return null;
			}

			return GroupRights[index];
		}

		public void SetGroup(OPGroupRights opgr)
		{

			if (GroupRights == null)
			{
				GroupRights = new List<OPGroupRights>();
			}

			// A match replaces the stored entry, so the list never holds two names that differ
			// only in case; otherwise ~index is the sorted insertion point.
			int index = GroupRights.BinarySearch(opgr);

			if (index < 0)
			{
				GroupRights.Insert(~index, opgr);
			}
			else
			{
				GroupRights[index] = opgr;
			}
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			Number = sr.ReadString();
			GroupRights = sr.ReadList<OPGroupRights>();
			if (GroupRights != null)
			{
				GroupRights.Sort();
			}
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(Number);
			sw.Write<OPGroupRights>(GroupRights);
		}

	#endregion

		#region IComparable<OPUserGroupRights> Members

		public int CompareTo(OPUserGroupRights other)
		{
			if (other == null)
			{
				return -1;
			}

			return string.Compare(Number, other.Number, true);
		}

	#endregion
	}
}
