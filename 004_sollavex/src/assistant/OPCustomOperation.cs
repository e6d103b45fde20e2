/*
 * Carries an operation code plus an optional bag of named values. The wire order is the code byte,
 * then the sorted list. The list is created only by the first SetDataParameter call, which is why
 * GetDataParameter returns null when no list exists yet.
 */
using System.Collections.Generic;
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPCustomOperation : ITCXSerializable
		{
		public byte OperationID;
		public SortedList<string, object> Data;

		public OPCustomOperation()
		{
		}

		public OPCustomOperation(byte operationid)
		{
			OperationID = operationid;
		}

		public object GetDataParameter(string sname)
		{
			if (Data == null)
			{
				return null;
			}

			object oparam;

			if (!Data.TryGetValue(sname, out oparam))
			{
				return null;
			}

			return oparam;
		}

		public void SetDataParameter(string sname, object obj)
		{
			if (Data == null)
			{
				Data = new SortedList<string, object>();
			}

			Data[sname] = obj;
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			OperationID = sr.ReadByte();
			Data = sr.ReadSortedList<string, object>();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(OperationID);
			sw.Write<string, object>(Data);
		}

	#endregion
	}
}
