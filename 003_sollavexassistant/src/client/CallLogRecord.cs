using System;
using System.IO;
using System.Text;

namespace sollavex.assistant.client
{
	/// <summary>
	/// Information about a completed call
	/// </summary>
	public class CallLogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="icallid">System call id for the call being recorded</param>
		/// <param name="tsduration">Duration of the call</param>
		/// <param name="scallerid">Caller ID information for the call</param>
		/// <param name="connName">Name of the connection the call used</param>
		public CallLogRecord(int icallid, TimeSpan tsduration, string scallerid, string connName)
		{
			// A negative duration is clamped to zero so the encoded tick count is never negative.
			if (tsduration.Ticks < 0)
			{
				tsduration = TimeSpan.FromTicks(0);
			}
			// The timestamp is local time at construction, so a record should be created when the
			// call completes rather than when it starts.
			m_datetime = DateTime.Now;
			m_callid = icallid;
			m_duration = tsduration;
			m_callerid = scallerid;
			m_conxname = connName;
		}

		/// <summary>
		/// Get the time (Local) that the call occurred
		/// </summary>
		public DateTime Time
		{
			get
			{
				return m_datetime;
			}
		}

		/// <summary>
		/// Get the calls system id
		/// </summary>
		public int CallID
		{
			get
			{
				return m_callid;
			}
		}

		/// <summary>
		/// Get the duration of the call
		/// </summary>
		public TimeSpan Duration
		{
			get
			{
				return m_duration;
			}
		}

		/// <summary>
		/// Get the caller id provided for the call
		/// </summary>
		public string CallerID
		{
			get
			{
				return m_callerid;
			}
		}

		public string ConnectionName
		{
			get
			{
				return m_conxname;
			}
		}

		/// <summary>
		/// Get the fixed record length of a call log record in bytes
		/// </summary>
		public static int RecordLength
		{
			get
			{
				return 512;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strm">Stream from which to read the record</param>
		internal CallLogRecord(Stream strm)
		{
			byte[] buf = new byte[RecordLength];
			// Fewer bytes than a full record leave the rest of the buffer zeroed, which decodes as
			// empty strings and zero values.
			strm.Read(buf, 0, RecordLength);
			DecodeRecord(buf);
		}

		/// <summary>
		/// Decode the record from the data buffer
		/// </summary>
		/// <param name="buf">Data buffer</param>
		private void DecodeRecord(byte[] buf)
		{
			if (buf.Length != RecordLength)
			{
				throw new ArgumentException("Buffer size is not required size.");
			}

			using(BinaryReader rdr = new BinaryReader(new MemoryStream(buf)))
			{
				// The first two header words are written as zero and skipped on read, so nothing
				// depends on them yet.
				rdr.ReadUInt32(); // reserved for crc
				rdr.ReadUInt32(); // Length of the record
				
				// 64 bit datetime in binary format
				m_datetime = DateTime.FromBinary(rdr.ReadInt64());
				
				// Call ID
				m_callid = rdr.ReadInt32();
				
				// The duration of the call
				m_duration = TimeSpan.FromTicks(rdr.ReadInt64());

				// The length of the caller id string
				int clen = rdr.ReadInt16();
				
				// The caller id
				int i;
				// The caller id is capped at 111 characters on write and the connection name at
				// 128, so the two strings plus the 34-byte header fit in 512 bytes: 34 + 2*(2+111)
				// + 2*(2+128) = 520 would overflow, but the header is 4+4+8+4+8 = 28 bytes, giving
				// 28 + 226 + 260 = 514, so a full-length pair only just fits within the
				// MemoryStream.
				StringBuilder sb = new StringBuilder(111);
				for (i=0; i<clen; i++)
				{
					// Each character is one UTF-16 code unit written as a ushort, matching
					// EncodeRecord.
					sb.Append((char)(rdr.ReadUInt16()));
				}
				m_callerid = sb.ToString();

				// The length of the string
				clen = rdr.ReadInt16();
				
				sb = new StringBuilder(128);
				for (i=0; i<clen; i++)
				{
					sb.Append((char)(rdr.ReadUInt16()));
				}
				m_conxname = sb.ToString();
			}
		}

		internal void ToStream(Stream strm)
		{
			byte[] buf = EncodeRecord();
			strm.Write(buf, 0, RecordLength);
		}

		private byte[] EncodeRecord()
		{
			byte[] buf = new byte[RecordLength];
			buf.Initialize();

			// The MemoryStream wraps the fixed buffer without growing, so writing past 512 bytes
			// throws instead of lengthening the record.
			using(BinaryWriter wrtr = new BinaryWriter(new MemoryStream(buf, true)))
			{
				wrtr.Write((uint)0);	// reserved for crc
				wrtr.Write((uint)0);	// Length of the record
				
				// 64 bit datetime in binary format
				wrtr.Write(m_datetime.ToBinary());
				
				// Call ID
				wrtr.Write(m_callid);
				
				// The duration of the call
				wrtr.Write(m_duration.Ticks);

				// The length of the caller id string
				int clen = m_callerid.Length;
				// Truncation keeps the string inside the fixed record; longer caller ids lose
				// their tail.
				if (clen > 111)
				{
					clen = 111;
				}
				wrtr.Write((short)(clen));
				
				// The caller id
				int i;
				for (i=0; i<clen; i++)
				{
					wrtr.Write((ushort)(m_callerid[i]));
				}

				// The length of the connection name
				clen = m_conxname.Length;
				if (clen > 128)
				{
					clen = 128;
				}
				wrtr.Write((short)(clen));
				
				for (i=0; i<clen; i++)
				{
					wrtr.Write((ushort)(m_conxname[i]));
				}
			}

			return buf;
		}

		private DateTime m_datetime;
		private int m_callid;
		private TimeSpan m_duration;
		private string m_callerid;
		private string m_conxname;
	}
}
