/*
 * Pairs a group name with an OPRights value and a member list, serialized in that order with the
 * rights as an int. Instances order by name so that sorted lists can binary-search them.
 */
using System;
using System.Collections.Generic;
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPGroupRights : ITCXSerializable, IComparable<OPGroupRights>
		{

		public string GroupName = string.Empty;
		public OPRights Rights;

		public List<string> Members;

		public OPGroupRights()
		{
		}

		public OPGroupRights(string sgroupname)
		{
			GroupName = sgroupname;
		}

		public void AddMember(string smember)
		{
			if (Members == null)
			{
				Members = new List<string>();
			}

			Members.Add(smember);
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			GroupName = sr.ReadString();
			Rights = (OPRights)sr.ReadOptimizedInt();
			Members = sr.ReadList<string>();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(GroupName);
			sw.WriteOptimizedInt((int)Rights);
			sw.Write<string>(Members);
		}

	#endregion

		#region IComparable<OPGroupRights> Members

		/// <summary>
		/// Compares names ignoring case, so "Sales" and "sales" are equal; a null other sorts after
		/// this instance.
		/// </summary>
		public int CompareTo(OPGroupRights other)
		{
			if (other == null)
			{
				return -1;
			}

			return string.Compare(GroupName, other.GroupName, true);
		}

	#endregion
	}
}
