/*
 * Models the directory numbers of a phone system and the live calls and change events around them.
 * OPDN holds the fields every number shares, plus a sorted group list. Each subclass calls the
 * base Serialize or Deserialize first and then handles its own fields, so the base layout always
 * comes first. OPActiveConnection links up to three OPDN objects to one call, and
 * OPPhoneSystemEvent wraps an arbitrary object with a notification type.
 */
using System;
using System.Collections.Generic;
using sollavex.sip;

namespace sollavex.assistant
{
	public class OPDN : ITCXSerializable
	{

		public string Number = string.Empty;
		public string Name = string.Empty;
		public bool Registered = false;
		/// <summary>
		/// Kept sorted so that GetGroupByName and SetGroup can binary-search it; adding to the list
		/// directly without sorting breaks those lookups.
		/// </summary>
		public List<OPGroup> Groups;
        public int VoiceMailTotal = 0;
        public int VoiceMailNew = 0;
		public string Mobile = string.Empty;
		public bool Hiden = false;

		public OPDN()
		{

		}

		public OPGroup GetGroupByName(string sgroupname)
		{

			if (Groups == null)
			{
				return null;
			}

			// Searches with a new OPGroup built from the name, so a match depends on how OPGroup
			// compares two instances.
			int index = Groups.BinarySearch(new OPGroup(sgroupname));

			if (index < 0)
            {
                return null; 
            }

            return Groups[index];
		}

		public void SetGroup(OPGroup opg)
		{

			if (Groups == null)
			{
				Groups = new List<OPGroup>();
			}

			// A negative result is the bitwise complement of the insertion point; for example, -3
			// means insert at index 2, which keeps the order. A non-negative index replaces the
			// equal entry instead of adding a duplicate.
			int index = Groups.BinarySearch(opg);

			if (index < 0)
			{
				Groups.Insert(~index, opg);
			}
			else
			{
				Groups[index] = opg;
			}
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			Number = sr.ReadString();
			Name = sr.ReadString();
			Registered = sr.ReadBoolean();
			Groups = sr.ReadList<OPGroup>();
			VoiceMailTotal = sr.ReadOptimizedInt();
            VoiceMailNew = sr.ReadOptimizedInt();
			Mobile = sr.ReadString();
			Hiden = sr.ReadBoolean();
			// The list read from the wire is sorted so that the binary searches work even if the
			// sender's order differed.
			if (Groups != null)
			{
				Groups.Sort();
			}
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(Number);
			sw.Write(Name);
			sw.Write(Registered);
			sw.Write<OPGroup>(Groups);
			sw.WriteOptimizedInt(VoiceMailTotal);
            sw.WriteOptimizedInt(VoiceMailNew);
			sw.Write(Mobile);
			sw.Write(Hiden);
		}

	#endregion

	}

	/// <summary>
	/// Adds a last name, queue and user status, and a profile name after the base fields; both
	/// statuses travel as single bytes.
	/// </summary>
	public class OPExtension : OPDN, ITCXSerializable
	{

		public string LastName = string.Empty;

		public OPQueueStatus QueueStatus;
		public OPUserStatus UserStatus;

		public string CurentProfileName = string.Empty;

		public OPExtension()
		{

		}

		public string FullName
		{
			get
			{
				// Trim drops the joining space when a part is empty; for example, Name "Ann" with
				// an empty LastName gives "Ann".
				return string.Format("{0} {1}", Name, LastName).Trim();
			}
		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
			LastName = sr.ReadString();
			QueueStatus = (OPQueueStatus)sr.ReadByte();
			UserStatus = (OPUserStatus)sr.ReadByte();
			CurentProfileName = sr.ReadString();
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
			sw.Write(LastName);
			sw.Write((byte)QueueStatus);
			sw.Write((byte)UserStatus);
			sw.Write(CurentProfileName);
		}

	#endregion

	}

	/// <summary>
	/// Adds the external number, the outbound caller ID and a direction byte after the base fields.
	/// </summary>
	public class OPExternalLine : OPDN, ITCXSerializable
	{

		public string ExternalNumber = string.Empty;
		public string OutboundCallerID = string.Empty;
		public OPConxDir Direction;

		public OPExternalLine()
		{

		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
			ExternalNumber = sr.ReadString();
			OutboundCallerID = sr.ReadString();
			Direction = (OPConxDir)sr.ReadByte();
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
			sw.Write(ExternalNumber);
			sw.Write(OutboundCallerID);
			sw.Write((byte)Direction);
		}

	#endregion
	}


	/// <summary>
	/// Writes the base fields and then a member list of OPDN entries, which may stay null.
	/// </summary>
	public class OPQueue : OPDN, ITCXSerializable
	{
		public List<OPDN> Members;

		public OPQueue()
		{

		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
			Members = sr.ReadList<OPDN>();
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
			sw.Write<OPDN>(Members);
		}

	#endregion
	}

	/// <summary>
	/// Uses the same layout as OPQueue: the base fields, then an OPDN member list.
	/// </summary>
	public class OPRingGroup : OPDN, ITCXSerializable
	{
		public List<OPDN> Members;

		public OPRingGroup()
		{

		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
			Members = sr.ReadList<OPDN>();
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
			sw.Write<OPDN>(Members);
		}

	#endregion
	}

	/// <summary>
	/// This and the following number types add no fields; their overrides only forward to OPDN, so
	/// they differ from a plain OPDN only by type.
	/// </summary>
	public class OPIVR : OPDN, ITCXSerializable
	{
		public OPIVR()
		{

		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);

		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
		}

	#endregion
	}


	public class OPParkExtension : OPDN, ITCXSerializable
	{

		public OPParkExtension()
		{

		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
		}

	#endregion
	}

	public class OPSpecialMenu : OPDN, ITCXSerializable
	{

		public OPSpecialMenu()
		{

		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
		}

	#endregion
	}

	public class OPConferencePlaceExtension : OPDN, ITCXSerializable
	{

		public OPConferencePlaceExtension()
		{

		}


		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
		}

	#endregion
	}

	public class OPFaxExtension : OPDN, ITCXSerializable
	{

		public OPFaxExtension()
		{

		}

		#region ITCXSerializable Members

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
		}

	#endregion
	}


	public class OPActiveConnection : ITCXSerializable
	{

		public int CallID;
		public OPDN ParentDN;
		public OPDN SourceDN;
		public OPDN ConnectedDN;
		public string ExternalParty = string.Empty;
		public OPConxDir Direction;
		public OPConStat Status;

		public DateTime LastChangeTime = new DateTime(0);

		public SortedList<string, object> AttachedData;

		public OPActiveConnection()
		{

		}

		/// <summary>
		/// Copies by assignment, so the DN objects and the AttachedData list become shared with
		/// other rather than duplicated. Changing one connection's attached data changes the
		/// other's, and a null other throws NullReferenceException.
		/// </summary>
		public void CopyFrom(OPActiveConnection other)
		{

			CallID = other.CallID;

			ParentDN = other.ParentDN;

			SourceDN = other.SourceDN;

			ConnectedDN = other.ConnectedDN;

			ExternalParty = other.ExternalParty;

			Direction = other.Direction;

			Status = other.Status;

			LastChangeTime = other.LastChangeTime;

			AttachedData = other.AttachedData;
		}

		/// <summary>
		/// Returns null for both a missing list and a missing name, so a stored null looks the same
		/// as an absent entry.
		/// </summary>
		public object GetAttachedDataParameter(string sname)
		{
			if (AttachedData == null)
			{
				return null;
			}

			object oparam;

			if (!AttachedData.TryGetValue(sname, out oparam))
			{
				return null;
			}

			return oparam;
		}

		public void SetAttachedDataParameter(string sname, object obj)
		{
			if (AttachedData == null)
			{
				AttachedData = new SortedList<string, object>();
			}

			AttachedData[sname] = obj;
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			CallID = sr.ReadOptimizedInt();
			// The DN fields go through ReadObject and WriteObject, and each result is cast to
			// OPDN, so a non-null object written there must be an OPDN or a subclass of it.
			ParentDN = (OPDN)sr.ReadObject();
			SourceDN = (OPDN)sr.ReadObject();
			ConnectedDN = (OPDN)sr.ReadObject();
			ExternalParty = sr.ReadString();
			Direction = (OPConxDir)sr.ReadByte();
			Status = (OPConStat)sr.ReadByte();
			LastChangeTime = sr.ReadDateTime();
			AttachedData = sr.ReadSortedList<string, object>();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.WriteOptimizedInt(CallID);
			sw.WriteObject(ParentDN);
			sw.WriteObject(SourceDN);
			sw.WriteObject(ConnectedDN);
			sw.Write(ExternalParty);
			sw.Write((byte)Direction);
			sw.Write((byte)Status);
			sw.Write(LastChangeTime);
			sw.Write<string, object>(AttachedData);
		}

	#endregion
	}

	public class OPPhoneSystemEvent : ITCXSerializable
	{

		public OPNotificationType NotifyType;
		public int RecID;

		public string EntityName = string.Empty;

		/// <summary>
		/// Typed only as object and sent through WriteObject; readers must cast it to the type they
		/// expect.
		/// </summary>
		public object ConfObject;

		public OPPhoneSystemEvent()
		{
		}

		~OPPhoneSystemEvent()
		{

			ConfObject = null;

		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			// The record ID comes before the notification type, the reverse of the declaration
			// order, and Serialize uses that same order.
			RecID = sr.ReadOptimizedInt();
			NotifyType = (OPNotificationType)sr.ReadByte();
			ConfObject = sr.ReadObject();
			EntityName = sr.ReadString();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.WriteOptimizedInt(RecID);
			sw.Write((byte)NotifyType);
			sw.WriteObject(ConfObject);
			sw.Write(EntityName);
		}

	#endregion
	}
}
