/*
 * Writes values in the tagged binary format SerializationReader reads back. Null, empty and
 * non-empty strings, byte arrays, char arrays and lists each get a distinct ObjType tag, so an
 * empty value costs one byte and a length follows only when there are elements. WriteObject picks
 * the tag from the runtime type and recurses for list elements, while ITCXSerializable objects
 * write their own fields through this writer. GetWriter and ToArray go together: ToArray casts
 * BaseStream to MemoryStream and works only on such a writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace sollavex.sip
{
	/// <summary>
	/// Binary writer of ITCXSerializable objects: every value that may be null or of a subclass is
	/// preceded by an ObjType tag, plain values (byte, bool, UInt16...) are written as they are.
	/// </summary>
	public class SerializationWriter : BinaryWriter
	{
		public SerializationWriter(Stream stream) : base(stream)
		{
		}

		public static SerializationWriter GetWriter()
		{
			return new SerializationWriter(new MemoryStream());
		}

		public byte[] ToArray()
		{
			// Flush moves any pending output into the stream before the copy. MemoryStream.ToArray
			// returns every byte written, whatever the current Position.
			Flush();
			return ((MemoryStream)BaseStream).ToArray();
		}

		private void WriteTag(ObjType tag)
		{
			base.Write((byte)tag);
		}

		/// <summary>
		/// Each output byte carries 7 bits, lowest first, with the high bit set while more bytes
		/// follow. For example, 127 takes one byte, and 300 takes two (0xAC then 0x02).
		/// </summary>
		public void WriteOptimizedInt(int value)
		{
			Write7BitEncodedInt(value);
		}

		/// <summary>
		/// Because this overrides BinaryWriter.Write(string), every string written through this
		/// class gets a tag, including strings written inside Serialize. base.Write then adds
		/// BinaryWriter's own length prefix.
		/// </summary>
		public override void Write(string value)
		{
			if (value == null)
			{
				WriteTag(ObjType.NullType);
			}
			else if (value.Length == 0)
			{
				WriteTag(ObjType.StringTypeEmpty);
			}
			else
			{
				WriteTag(ObjType.StringType);
				base.Write(value);
			}
		}

		public override void Write(byte[] value)
		{
			if (value == null)
			{
				WriteTag(ObjType.NullType);
			}
			else if (value.Length == 0)
			{
				WriteTag(ObjType.ByteArrayTypeEmpty);
			}
			else
			{
				WriteTag(ObjType.ByteArrayType);
				WriteOptimizedInt(value.Length);
				base.Write(value, 0, value.Length);
			}
		}

		/// <summary>
		/// ToBinary keeps the Kind (local or UTC). WriteDateTimeRaw writes Ticks alone, so Kind is
		/// lost.
		/// </summary>
		public void Write(DateTime value)
		{
			base.Write(value.ToBinary());
		}

		public void WriteDateTimeRaw(DateTime value)
		{
			base.Write(value.Ticks);
		}

		public void Write<T>(List<T> list)
		{
			if (list == null)
			{
				WriteTag(ObjType.NullType);
				return;
			}
			// An empty list writes only its tag. The reader returns right there, without reading a
			// count.
			WriteTag(list.Count == 0 ? ObjType.GenericsListTypeEmpty : ObjType.GenericsListType);
			if (list.Count == 0) return;
			WriteOptimizedInt(list.Count);
			foreach (T item in list)
			{
				WriteObject(item);
			}
		}

		public void Write<K, V>(SortedList<K, V> list)
		{
			if (list == null)
			{
				WriteTag(ObjType.NullType);
				return;
			}
			WriteTag(list.Count == 0 ? ObjType.GenericsSortedListTypeEmpty : ObjType.GenericsSortedListType);
			if (list.Count == 0) return;
			WriteOptimizedInt(list.Count);
			foreach (KeyValuePair<K, V> pair in list)
			{
				// Pairs go out in the SortedList's key order, key before value, as ReadSortedList
				// expects.
				WriteObject(pair.Key);
				WriteObject(pair.Value);
			}
		}

		/// <summary>
		/// Writes any value with its tag; an ITCXSerializable keeps its own type (uid when
		/// registered, else its name), so a subclass is read back as itself.
		/// </summary>
		public void WriteObject(object value)
		{
			switch (value)
			{
				case null: WriteTag(ObjType.NullType); break;
				case string s: Write(s); break;
				case byte[] ba: Write(ba); break;
				case bool b: WriteTag(b ? ObjType.BoolTypeTrue : ObjType.BoolTypeFalse); break;
				case byte v: WriteTag(ObjType.ByteType); base.Write(v); break;
				case sbyte v: WriteTag(ObjType.SByteType); base.Write(v); break;
				case char v: WriteTag(ObjType.CharType); base.Write(v); break;
				case short v: WriteTag(ObjType.Int16Type); base.Write(v); break;
				case ushort v: WriteTag(ObjType.UInt16Type); base.Write(v); break;
				case int v: WriteTag(ObjType.Int32Type); base.Write(v); break;
				case uint v: WriteTag(ObjType.UInt32Type); base.Write(v); break;
				case long v: WriteTag(ObjType.Int64Type); base.Write(v); break;
				case ulong v: WriteTag(ObjType.UInt64Type); base.Write(v); break;
				case float v: WriteTag(ObjType.SingleType); base.Write(v); break;
				case double v: WriteTag(ObjType.DoubleType); base.Write(v); break;
				case decimal v: WriteTag(ObjType.DecimalType); base.Write(v); break;
				case DateTime v: WriteTag(ObjType.DateTimeType); Write(v); break;
				case char[] ca:
					WriteTag(ca.Length == 0 ? ObjType.CharArrayTypeEmpty : ObjType.CharArrayType);
					// The count written is in characters, not encoded bytes, which matches the
					// reader's ReadChars.
					if (ca.Length > 0) { WriteOptimizedInt(ca.Length); base.Write(ca); }
					break;
				case ITCXSerializable ser:
					WriteTag(ObjType.SOLLAVEXSerializableType);
					// WriteType emits its own uid or name tag, which is why the reader calls
					// ReadTag a second time here.
					WriteType(ser.GetType());
					ser.Serialize(this);
					break;
				case Type t: WriteType(t); break;
				default:
					WriteTag(ObjType.OtherType);
					// The flush must come first so that bytes still buffered by the writer land
					// before the formatter writes to the stream directly.
					Flush();
					new BinaryFormatter().Serialize(BaseStream, value);
					break;
			}
		}

		private void WriteType(Type type)
		{
			// A uid below zero falls back to the assembly-qualified name, written as a
			// length-prefixed string after the TypeType tag.
			int uid = SerializationGlobals.UIDFromType(type);
			if (uid >= 0)
			{
				WriteTag(ObjType.TypeTypeUID);
				WriteOptimizedInt(uid);
			}
			else
			{
				WriteTag(ObjType.TypeType);
				base.Write(type.AssemblyQualifiedName);
			}
		}
	}
}
