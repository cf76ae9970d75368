using System;
using System.Collections;
using System.IO;

namespace app 
{
	/// <summary>
	/// Holds an archive's file table in memory. Records carry no data; contents are read from each
	/// record's file on disk when the archive is written.
	/// </summary>
	public class Pack
	{
		public FileInfo FileOnDisk;
		public int PackFileSize
		{
			get
			{
				int sum = 0;
				foreach(PackRec pr in PackFiles)
				{
					sum += pr.fsize;
				}
				return sum;
			}
		}
		public ArrayList PackFiles = new ArrayList();

		public bool HasChanged = false;

		public Pack()
		{

		}

		/// <summary>
		/// Create a new pack, not written to file
		/// </summary>
		public static Pack NewPack(string fname)
		{
			Pack pk = new Pack();
			pk.FileOnDisk = new FileInfo(fname);
			return pk;
		}

		/// <summary>
		/// Load pack from file
		/// </summary>
		public static Pack LoadPack(string fname)
		{
			Pack pk = new Pack();
			FileInfo fi = new FileInfo(fname);
			if(!fi.Exists)
			{
				return null;
			}
			pk.FileOnDisk = fi;
			FileStream fs = fi.OpenRead();
			BinaryReader r = new BinaryReader(fs);

			// check header V3PAK\0; with the version byte and the count it takes 11 bytes
			byte[] header = r.ReadBytes(4 + 2);
			if(fs.Length < 11 || header[0] != 'V' || header[1] != '3' || header[2] != 'P' || header[3] != 'A' || header[4] != 'K' || header[5] != 0)
			{
				r.Close();
				Errors.Error("File is not a verge3 packfile");
				return null;
			}

			// check file version
			byte v = r.ReadByte();
			if(v != 0x01)
			{
				r.Close();
				Errors.Error("File is not the correct version");
				return null;
			}

			// get number of files (4bytes)
			int sz = r.ReadInt32();
			// Each record needs 266 bytes, so a count larger than the remaining bytes divided by
			// 266 cannot fit and is rejected before allocating.
			if(sz < 0 || sz > (fs.Length - fs.Position) / 266)
			{
				r.Close();
				Errors.Error("File table of the packfile is not valid");
				return null;
			}

			// number of files * file record length, 
			// filename=256bytes, 
			// filesize=4bytes, 
			// file offset=4bytes
			// attrib1=1byte, 
			// attrib2=1byte
			// 256+4+4+1+1=266
			byte[] headerBytes = pk.DecryptHeader(r.ReadBytes(sz * 266));
			MemoryStream m = new MemoryStream(headerBytes);
			BinaryReader r2 = new BinaryReader(m);

			while(sz > 0)
			{
				byte[] filename = r2.ReadBytes(256);
				// Names stop at the first zero byte; each byte becomes one character, so only
				// single-byte names survive the round trip.
				string name = "";
				//char trim
				for(int x = 0; x < 256; x++)
				{
					byte b = filename[x];
					if(b == 0)
					{
						break;
					}
					name += (char)b;
				}
				int fsize = r2.ReadInt32();
				int fofs = r2.ReadInt32();
				byte bExtractable = r2.ReadByte();
				byte bOverrides = r2.ReadByte();
				// The stored name is resolved against the archive's folder; records that fail
				// verifyPackfile are dropped silently.
				pk.AddPackRec(Path.Combine(fi.DirectoryName, name), bExtractable, bOverrides, fsize, fofs);

				// loop
				sz--;
			}

			r.Close();
			r2.Close();

			// Reset after loading, because each AddPackRec call marks the pack as changed.
			pk.HasChanged = false;
			return pk;
		}

		public void rWrite(string fname)
		{
			FileOnDisk = new FileInfo(fname);
			rWrite();
		}
		public void rWrite()
		{
			if(FileOnDisk == null)
			{
				return;
			}
			byte[] packdata = rBuildPack();
			FileStream fs = FileOnDisk.Create();
			BinaryWriter w = new BinaryWriter(fs);
			w.Write(packdata);
			w.Close();
		}

		public bool verifyPackfile(string fname)
		{
			// packfile cannot be in itself, or in app itself, or be in another directory
			FileInfo fi = new FileInfo(fname);
			if(fi.FullName.ToLower() == FileOnDisk.FullName.ToLower() || fi.FullName.ToLower() == Global.ModuleFileName.ToLower())
			{
				return false;
			}
			// Guards the Substring and the separator check below from running past the end of a
			// path no longer than the folder.
			if(fi.FullName.Length <= FileOnDisk.Directory.FullName.Length)
			{
				return false;
			}
			// it can only be in this packfile's directory, or a subdirectory
			if(fi.FullName.Substring(0, FileOnDisk.Directory.FullName.Length).ToLower() != FileOnDisk.Directory.FullName.ToLower())
			{
				return false;
			}
			// a folder whose name only begins with this one's is not a subdirectory
			if(!FileOnDisk.Directory.FullName.EndsWith(Path.DirectorySeparatorChar) && fi.FullName[FileOnDisk.Directory.FullName.Length] != Path.DirectorySeparatorChar)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Expects a path already accepted by verifyPackfile; a shorter path makes Substring throw.
		/// </summary>
		public string getRelativeFilename(string fname)
		{
			string basedir = FileOnDisk.Directory.FullName;
			// path separator
			if(basedir.EndsWith("\\"))
			{
				// file = C:\blah\some.file
				// dir = C:\blah\
				return fname.Substring(basedir.Length);
			}
			else
			{
				// file = C:\blah\some.file
				// dir = C:\blah
				return fname.Substring(basedir.Length + 1);
			}
		}

		public int AddPackRec(string fname, int bExtractable, int bOverrides, int fsize, int fofs)
		{
			PackRec pr = new PackRec();
			FileInfo fi = new FileInfo(fname);
			if(!verifyPackfile(fi.FullName))
			{
				return -1;
			}
			pr.FilenameRelative = getRelativeFilename(fi.FullName);
			pr.Filename = fi.FullName;
			pr.bExtractable = bExtractable;
			pr.bOverrides = bOverrides;
			pr.fsize = fsize;
			pr.fofs = fofs;
			
			// The size on disk overrides the given size; the given size is kept only for files
			// that do not exist.
			if(fi.Exists)
			{
				pr.fsize = (int)fi.Length;
			}
			HasChanged = true;
			// ID equals the list index; DoID restores this after a removal.
			return pr.ID = PackFiles.Add(pr);
		}

		private void DoID()
		{
			int x = 0;
			foreach(PackRec pr in PackFiles)
			{
				pr.ID = x;
				x++;
			}
		}

		public void RemovePackRec(int index)
		{
			PackFiles.RemoveAt(index);
			HasChanged = true;
			DoID();
		}

		public byte[] DecryptHeader(byte[] header)
		{
			byte[] rbuf = new byte[header.Length];
			for(int x = 0; x < header.Length; x++)
			{
				// Inverting every bit is its own inverse, so this and EncryptHeader are
				// interchangeable.
				rbuf[x] = (byte)~header[x];
			}
			return rbuf;
		}

		public byte[] EncryptHeader(byte[] header)
		{
			byte[] rbuf = new byte[header.Length];
			for(int x = 0; x < header.Length; x++)
			{
				rbuf[x] = (byte)~header[x];
			}
			return rbuf;
		}

		public void SetFile(string fname)
		{
			FileInfo fi = new FileInfo(fname);
			FileOnDisk = fi;
		}

		public byte[] rBuildPack()
		{
			MemoryStream mTable = new MemoryStream();
			BinaryWriter wTable = new BinaryWriter(mTable);
			MemoryStream mData = new MemoryStream();
			BinaryWriter wData = new BinaryWriter(mData);
			MemoryStream mPack = new MemoryStream();
			BinaryWriter wPack = new BinaryWriter(mPack);
			byte[] sig = { 86, 51, 80, 65, 75, 0 };
			byte version = 1;
			wPack.Write(sig);
			wPack.Write(version);
			int count = 0;
			// Records whose file is missing are skipped, so the count is written after the table
			// is built.
			foreach(PackRec pr in PackFiles)
			{
				FileInfo fi = new FileInfo(pr.Filename);
				if(fi.Exists)
				{
					pr.fsize = (int)fi.Length;
					// Offsets count from the start of the data block, not from the start of the
					// archive.
					pr.fofs = (int)mData.Length;
					FileStream fs = fi.OpenRead();
					BinaryReader r = new BinaryReader(fs);
					wData.Write(r.ReadBytes(pr.fsize));
					r.Close();
					wTable.Write(pr.FilenamePadded);
					wTable.Write(pr.fsize);
					wTable.Write(pr.fofs);
					wTable.Write((byte)pr.bExtractable);
					wTable.Write((byte)pr.bOverrides);
					count++;
				}
			}
			wTable.Close();
			wData.Close();
			
			wPack.Write(count);
			wPack.Write(EncryptHeader(mTable.ToArray()));
			wPack.Write(mData.ToArray());
			HasChanged = false;
			return mPack.ToArray();
		}
    }
}
