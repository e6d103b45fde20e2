/*
 * A fixed-length record file used as an indexed, growable list of call-log records. The record
 * count is worked out from the file length when the file is opened and is then kept up to date by
 * Add, Clear and RemoveAt. Every read or write first moves the stream to index times RecordLength.
 * The file stays open and unshared until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sollavex.sip;

namespace sollavex.assistant.client
{
	public class CallLogFile : IDisposable, System.Collections.IEnumerable
	{
		FileStream m_fs = null;
        /// <summary>
        /// Whole records only: if RecordLength were 64, a 200-byte file would give 3, and its last
        /// 8 bytes would be ignored.
        /// </summary>
        int m_count;

        /// <summary>
        /// When true, enumeration yields the newest (last appended) record first.
        /// </summary>
        public bool ReverseEnumeration;

		public CallLogFile (string spath)
		{
			// Opened with FileShare.None, so other opens of the same path are shut out while this
			// object is alive.
			m_fs = FileHelpers.WaitOpenFile (spath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 5000);
			m_count = (int)(m_fs.Length / CallLogRecord.RecordLength);
		}
        public int Count
        {
            get { return m_count; }
        }

		public CallLogRecord this[int idx]
		{
			get
			{
				if (idx < 0 || idx >= Count)
					throw new ArgumentOutOfRangeException ();
				m_fs.Position = idx * CallLogRecord.RecordLength;
				// Each access builds a new record from the stream rather than returning a cached
				// one.
				return new CallLogRecord (m_fs);
			}
            set
            {
                if (idx < 0 || idx >= Count)
                    throw new ArgumentOutOfRangeException();
                SetPositionAtIndex(idx);
                // overwrite
                value.ToStream(m_fs);
            }
		}

		public void Add (CallLogRecord clr)
		{
            // Appending always seeks to the end first, because an earlier indexed read leaves the
            // position in the middle.
            m_fs.Seek(0, SeekOrigin.End);
            clr.ToStream(m_fs);
            m_count++;
		}

        void SetPositionAtIndex(int idx)
        {
            m_fs.Position = idx * CallLogRecord.RecordLength;
        }

		public void Clear ()
		{
            m_fs.SetLength(0);
            m_count = 0;
		}

		public void RemoveAt (int idx)
		{
			if (idx < 0 || idx >= Count)
				throw new ArgumentOutOfRangeException ();
			// The later records close the gap, so every index after idx drops by one.
			StreamHelpers.RemoveSpaceFromStream (
				m_fs, idx * CallLogRecord.RecordLength, CallLogRecord.RecordLength);
            m_count--;
		}

		#region IDisposable Members

		public void Dispose ()
		{
			if (m_fs != null)
				m_fs.Dispose ();
			m_fs = null;
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// The enumerator reads through the indexer, so it needs the file to stay open while
		/// enumerating.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator ()
		{
            if (ReverseEnumeration)
            {
                for (int i = Count-1; i >= 0; --i)
                {
                    yield return this[i];
                }
            }
            else
            {
                for (int i = 0; i < Count; ++i)
                {
                    yield return this[i];
                }
            }
		}

		#endregion
	}
}
