/*
 * Reads back the tagged stream SerializationWriter produces, one call per written value. ReadTag
 * turns the leading byte into an ObjType. Each typed reader accepts only NullType, its own empty
 * tag and its own full tag, and throws InvalidDataException on any other. ReadObject handles every
 * tag and calls itself for list items and for ITCXSerializable objects. Nothing marks where a
 * field ends, so fields must be read in the order, and with the kind of call, they were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace sollavex.sip
{
	/// <summary>
	/// Reads what SerializationWriter wrote, value by value, without reading ahead, so ReadObject
	/// can be called in a loop until the stream's end.
	/// </summary>
	public class SerializationReader : BinaryReader
	{
		public SerializationReader(Stream stream) : base(stream)
		{
		}

		public static SerializationReader GetReader(Stream stream)
		{
			return new SerializationReader(stream);
		}

		private ObjType ReadTag()
		{
			return (ObjType)base.ReadByte();
		}

		public int ReadOptimizedInt()
		{
			return Read7BitEncodedInt();
		}

		/// <summary>
		/// This override means every string read through this class expects a tag first. A plain
		/// length-prefixed string is read only through base.ReadString, as in ReadString(tag) and
		/// ReadType.
		/// </summary>
		public override string ReadString()
		{
			return ReadString(ReadTag());
		}

		private string ReadString(ObjType tag)
		{
			switch (tag)
			{
				case ObjType.NullType: return null;
				case ObjType.StringTypeEmpty: return string.Empty;
				case ObjType.StringType: return base.ReadString();
				default: throw new InvalidDataException("String expected, found tag " + tag);
			}
		}

		public byte[] ReadByteArray()
		{
			return ReadByteArray(ReadTag());
		}

		private byte[] ReadByteArray(ObjType tag)
		{
			switch (tag)
			{
				case ObjType.NullType: return null;
				case ObjType.ByteArrayTypeEmpty: return new byte[0];
				case ObjType.ByteArrayType: return ReadBytes(ReadOptimizedInt());
				default: throw new InvalidDataException("Byte array expected, found tag " + tag);
			}
		}

		/// <summary>
		/// FromBinary undoes DateTime.ToBinary and so restores Kind. ReadDateTimeRaw pairs with
		/// WriteDateTimeRaw, which stores only Ticks, so its result always has Kind Unspecified.
		/// </summary>
		public DateTime ReadDateTime()
		{
			return DateTime.FromBinary(ReadInt64());
		}

		public DateTime ReadDateTimeRaw()
		{
			return new DateTime(ReadInt64());
		}

		public List<T> ReadList<T>()
		{
			ObjType tag = ReadTag();
			if (tag == ObjType.NullType) return null;
			List<T> list = new List<T>();
			if (tag == ObjType.GenericsListTypeEmpty) return list;
			if (tag != ObjType.GenericsListType) throw new InvalidDataException("List expected, found tag " + tag);
			// The loop counts down from the stored count, so zero or a negative count adds
			// nothing. Each item is cast to T, and a boxed value of another type throws
			// InvalidCastException (an Int32 item read into a List<long>, for example).
			for (int i = ReadOptimizedInt(); i > 0; i--)
			{
				list.Add((T)ReadObject());
			}
			return list;
		}

		public SortedList<K, V> ReadSortedList<K, V>()
		{
			ObjType tag = ReadTag();
			if (tag == ObjType.NullType) return null;
			SortedList<K, V> list = new SortedList<K, V>();
			if (tag == ObjType.GenericsSortedListTypeEmpty) return list;
			if (tag != ObjType.GenericsSortedListType) throw new InvalidDataException("Sorted list expected, found tag " + tag);
			for (int i = ReadOptimizedInt(); i > 0; i--)
			{
				// The key is read before its value, matching the writer. A repeated key makes
				// SortedList.Add throw ArgumentException.
				K key = (K)ReadObject();
				list.Add(key, (V)ReadObject());
			}
			return list;
		}

		public object ReadObject()
		{
			ObjType tag = ReadTag();
			switch (tag)
			{
				case ObjType.NullType: return null;
				case ObjType.StringType:
				case ObjType.StringTypeEmpty: return ReadString(tag);
				case ObjType.ByteArrayType:
				case ObjType.ByteArrayTypeEmpty: return ReadByteArray(tag);
				case ObjType.BoolTypeTrue: return true;
				case ObjType.BoolTypeFalse: return false;
				case ObjType.ByteType: return base.ReadByte();
				case ObjType.SByteType: return ReadSByte();
				case ObjType.CharType: return ReadChar();
				case ObjType.Int16Type: return ReadInt16();
				case ObjType.UInt16Type: return ReadUInt16();
				case ObjType.Int32Type: return ReadInt32();
				case ObjType.UInt32Type: return ReadUInt32();
				case ObjType.Int64Type: return ReadInt64();
				case ObjType.UInt64Type: return ReadUInt64();
				case ObjType.SingleType: return ReadSingle();
				case ObjType.DoubleType: return ReadDouble();
				case ObjType.DecimalType: return ReadDecimal();
				case ObjType.DateTimeType: return ReadDateTime();
				case ObjType.CharArrayTypeEmpty: return new char[0];
				case ObjType.CharArrayType: return ReadChars(ReadOptimizedInt());
				case ObjType.TypeType:
				case ObjType.TypeTypeUID: return ReadType(tag);
				case ObjType.SOLLAVEXSerializableType:
					// The object's type comes first, under its own uid or name tag, and its fields
					// follow. Activator is called with nonPublic true, so a private parameterless
					// constructor is enough. The new object then reads its own fields from this
					// same reader.
					Type st = ReadType(ReadTag());
					if (!typeof(ITCXSerializable).IsAssignableFrom(st)) throw new InvalidDataException("Not serializable: " + st);
					ITCXSerializable obj = (ITCXSerializable)Activator.CreateInstance(st, true);
					obj.Deserialize(this);
					return obj;
				// The formatter reads from BaseStream right after the tag, where the writer,
				// having flushed, began its output.
				case ObjType.OtherType: return new BinaryFormatter { Binder = new ProtocolTypesBinder() }.Deserialize(BaseStream);
				default: throw new InvalidDataException("Unknown tag " + tag);
			}
		}

		private Type ReadType(ObjType tag)
		{
			// Type.GetType with throwOnError true throws for an unknown name rather than returning
			// null, so the null check below can only fire on the uid path.
			Type type = tag == ObjType.TypeTypeUID ? SerializationGlobals.TypeFromUID(ReadOptimizedInt()) : Type.GetType(base.ReadString(), true);
			if (type == null) throw new InvalidDataException("Unknown type");
			return type;
		}
	}
}
