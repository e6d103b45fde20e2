/*
 * Defines the messages of a block-based file exchange between named stores. OPFileInfo captures
 * the name, size, times and version of a file on disk, and OPFileStoreInfo groups such entries
 * under a store name. OPFileRequest and its subclasses OPFileEnd and OPFileRequestBlocks name a
 * store, a file and a block size, while OPFileBlock carries one numbered slice of data with a
 * total count. Each type writes and reads its fields in one fixed order, and subclasses append
 * theirs after the base fields, so Serialize and Deserialize must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using sollavex.sip;

namespace sollavex.assistant
{
		public class OPFileRequestStoreInfo : ITCXSerializable
		{

		public string StoreName = string.Empty;

		public OPFileRequestStoreInfo()
		{
		}

		public OPFileRequestStoreInfo(string sstorename)
		{
			StoreName = sstorename;
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			StoreName = sr.ReadString();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(StoreName);
		}

	#endregion
	}


	public class OPFileRequestInfo : ITCXSerializable
	{

		public string StoreName = string.Empty;

		/// <summary>
		/// The file name travels as raw bytes rather than a string, so its encoding is left to
		/// whoever fills it.
		/// </summary>
		public byte[] FileName;

		public OPFileRequestInfo()
		{
		}

		public OPFileRequestInfo(string sstorename, byte[] btafilename)
		{
			StoreName = sstorename;
			FileName = btafilename;
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			StoreName = sr.ReadString();
			FileName = sr.ReadByteArray();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(StoreName);
			sw.Write(FileName);
		}

	#endregion
	}


	public class OPFileInfo : ITCXSerializable
	{

		public string FileName = string.Empty;
		public int FileMajorPart;
		public int FileMinorPart;
		public int FileBuildPart;
		public int FilePrivatePart;
		public int Length;

		public DateTime CreationTime = new DateTime(0);
		public DateTime LastAccessTime = new DateTime(0);
		public DateTime LastWriteTime = new DateTime(0);

		public OPFileInfo()
		{
		}

		/// <summary>
		/// Reads the size and times from the FileInfo and the four version numbers from the file's
		/// version resource. Only the name part of FullName is kept, so no directory is sent.
		/// FileVersionInfo.GetVersionInfo throws FileNotFoundException if the path does not exist.
		/// </summary>
		public OPFileInfo(FileInfo fi)
		{
			FileName = Path.GetFileName(fi.FullName);
			Length = (int)fi.Length;
			CreationTime = fi.CreationTime;
			LastAccessTime = fi.LastAccessTime;
			LastWriteTime = fi.LastWriteTime;

			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fi.FullName);
			FileMajorPart = fvi.FileMajorPart;
			FileMinorPart = fvi.FileMinorPart;
			FileBuildPart = fvi.FileBuildPart;
			FilePrivatePart = fvi.FilePrivatePart;
		}

		public string Version
		{
			get
			{
				return string.Format("{0}.{1}.{2}.{3}", FileMajorPart, FileMinorPart, FileBuildPart, FilePrivatePart);
			}
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			FileName = sr.ReadString();
			// Version parts are read as 16-bit unsigned values, matching the UInt16 casts in
			// Serialize, so each part travels in the range 0 to 65535.
			FileMajorPart = sr.ReadUInt16();
			FileMinorPart = sr.ReadUInt16();
			FileBuildPart = sr.ReadUInt16();
			FilePrivatePart = sr.ReadUInt16();
			Length = sr.ReadOptimizedInt();
			CreationTime = sr.ReadDateTime();
			LastAccessTime = sr.ReadDateTime();
			LastWriteTime = sr.ReadDateTime();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(FileName);
			sw.Write((UInt16)FileMajorPart);
			sw.Write((UInt16)FileMinorPart);
			sw.Write((UInt16)FileBuildPart);
			sw.Write((UInt16)FilePrivatePart);
			sw.WriteOptimizedInt(Length);
			sw.Write(CreationTime);
			sw.Write(LastAccessTime);
			sw.Write(LastWriteTime);
		}

#endregion
	}


	public class OPFileStoreInfo : ITCXSerializable
	{

		public string StoreName = string.Empty;
		public List<OPFileInfo> Files;

		public OPFileStoreInfo()
		{
		}

		public OPFileStoreInfo(string sstorename)
		{
			StoreName = sstorename;
		}

		/// <summary>
		/// Builds the entry from the file at spath, so the file must exist and be readable at call
		/// time.
		/// </summary>
		public void AddFileInfo(string spath)
		{
			AddFileInfo(new OPFileInfo(new FileInfo(spath)));
		}

		/// <summary>
		/// The Files list is created on the first add; a store with no files keeps Files null, and
		/// that null is passed as is to Serialize.
		/// </summary>
		public void AddFileInfo(OPFileInfo opfi)
		{
			if (Files == null)
			{
				Files = new List<OPFileInfo>();
			}

			Files.Add(opfi);
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			StoreName = sr.ReadString();
			Files = sr.ReadList<OPFileInfo>();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(StoreName);
			sw.Write<OPFileInfo>(Files);
		}

	#endregion
	}


	public class OPFileRequest : ITCXSerializable
	{

		public string StoreName = string.Empty;
		public byte[] FileName;
		public string FileID = string.Empty;
		public OPFileOptions Options;
		/// <summary>
		/// A block size of 512 applies only to instances from the parameterless constructor, and
		/// Deserialize overwrites it.
		/// </summary>
		public int FileBlockSize = 512;
		public SortedList<string, object> Fields;

		public OPFileRequest()
		{

		}

		public OPFileRequest(string sstorename, byte[] btafilename, string sfileid, OPFileOptions opts, int iblocksize)
		{
			StoreName = sstorename;
			FileName = btafilename;
			FileID = sfileid;
			Options = opts;
			FileBlockSize = iblocksize;
		}

		/// <summary>
		/// Returns null both when no field was ever set and when the name is missing, so a stored
		/// null value cannot be told apart from an absent one.
		/// </summary>
		public object GetFieldParameter(string sname)
		{
			if (Fields == null)
			{
				return null;
			}

			object oparam;

			if (!Fields.TryGetValue(sname, out oparam))
			{
				return null;
			}

			return oparam;
		}

		public void SetFieldParameter(string sname, object obj)
		{
			if (Fields == null)
			{
				Fields = new SortedList<string, object>();
			}

			Fields[sname] = obj;
		}

		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			StoreName = sr.ReadString();
			FileName = sr.ReadByteArray();
			FileID = sr.ReadString();
			// Options travels as an int and is cast back to OPFileOptions unchecked, so unknown
			// flag values pass through unchanged.
			Options = (OPFileOptions)sr.ReadOptimizedInt();
			FileBlockSize = sr.ReadOptimizedInt();
			Fields = sr.ReadSortedList<string, object>();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(StoreName);
			sw.Write(FileName);
			sw.Write(FileID);
			sw.WriteOptimizedInt((int)Options);
			sw.WriteOptimizedInt(FileBlockSize);
			sw.Write<string, object>(Fields);
		}

	#endregion
	}


	#region OPFileEnd
	public class OPFileEnd : OPFileRequest
	{
		public OPFileEnd()
		{
		}
		/// <summary>
		/// Passes OPFileOptions.None and a block size of 0, filling only the store, file name and
		/// file ID.
		/// </summary>
		public OPFileEnd(string sstorename, byte[] btafilename, string sfileid)
			: base(sstorename, btafilename, sfileid, OPFileOptions.None, 0)
		{
		}

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);
		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);
		}
	}
	#endregion

	public class OPFileRequestBlocks : OPFileRequest
	{

		public List<int> Blocks = new List<int>();

		public OPFileRequestBlocks()
		{

		}

		public OPFileRequestBlocks(string sstorename, byte[] btafilename, string sfileid, OPFileOptions opts, int iblocksize, params int[] iblocks)
			: base(sstorename, btafilename, sfileid, opts, iblocksize)
		{
			foreach (int index in iblocks)
			{
				Blocks.Add(index);
			}
		}

		public override void Deserialize(SerializationReader sr)
		{
			base.Deserialize(sr);

			// Blocks follow the base fields as a count and then that many indexes. Deserialize
			// appends to the existing list, so any blocks already held stay in front of the ones
			// read.
			int icount = sr.ReadOptimizedInt();

			for (int i = 0; i < icount; i++)
			{
				Blocks.Add(sr.ReadOptimizedInt());
			}

		}

		public override void Serialize(SerializationWriter sw)
		{
			base.Serialize(sw);

			sw.WriteOptimizedInt(Blocks.Count);

			foreach (int iblock in Blocks)
			{
				sw.WriteOptimizedInt(iblock);
			}
		}
	}

	/// <summary>
	/// One numbered slice of file data. Block and TotalBlocks are only copied here; nothing checks
	/// that Block is below TotalBlocks.
	/// </summary>
	public class OPFileBlock : ITCXSerializable
	{
		public string FileID = string.Empty;
		public int Block;
		public int TotalBlocks;
		public OPFileOptions Options;
		public byte[] Data;


		public OPFileBlock()
		{
		}

		public OPFileBlock(string sfileid, int iblock, int itotalblocks, OPFileOptions opts, byte[] btadata)
		{
			FileID = sfileid;
			Block = iblock;
			TotalBlocks = itotalblocks;
			Options = opts;
			Data = btadata;
		}


		#region ITCXSerializable Members

		public virtual void Deserialize(SerializationReader sr)
		{
			FileID = sr.ReadString();
			Block = sr.ReadOptimizedInt();
			TotalBlocks = sr.ReadOptimizedInt();
			Options = (OPFileOptions)sr.ReadOptimizedInt();
			Data = sr.ReadByteArray();
		}

		public virtual void Serialize(SerializationWriter sw)
		{
			sw.Write(FileID);
			sw.WriteOptimizedInt(Block);
			sw.WriteOptimizedInt(TotalBlocks);
			sw.WriteOptimizedInt((int)Options);
			sw.Write(Data);
		}

	#endregion
	}

}
