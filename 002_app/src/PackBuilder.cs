/*
 * Writes a pack archive straight to a file in two passes over the pack's records, skipping records
 * whose file is missing. The first pass updates each record's size and offset and builds the table
 * in memory, then writes the signature, version, count and inverted table. The second pass copies
 * each file's bytes in chunks and updates progress, then clears the pack's HasChanged flag.
 */
using System;
using System.Threading;
using System.IO;

namespace app
{
	/// <summary>
	/// PackBuilder does threaded writing of packfiles
	/// </summary>
	public class PackBuilder
	{
		Pack pack;
		public float progress = 0.0f;
		/// <summary>
		/// Chunk size in bytes for each read and write of file data.
		/// </summary>
		private const int _READSIZE = 16384;
		private byte[] signature = { 86, 51, 80, 65, 75, 0 };
		private byte version = 1;

		public PackBuilder( Pack p)
		{
			this.pack = p;
		}

		public void WritePack(FileInfo _fi)
		{
			MemoryStream mTable = new MemoryStream();
			BinaryWriter wTable = new BinaryWriter(mTable);
			FileStream fsNew = _fi.Create();
			BinaryWriter wPack = new BinaryWriter(fsNew);
			wPack.Write(signature);
			wPack.Write(version);
			int count = 0, ofs = 0, totalBytes = 0;
			foreach(PackRec pr in pack.PackFiles)
			{
				FileInfo fi = new FileInfo(pr.Filename);
				if(fi.Exists)
				{
					pr.fsize = (int)fi.Length;
					// Offsets count from the start of the data section, so files of 10 and 20
					// bytes get offsets 0 and 10.
					pr.fofs = ofs;
					wTable.Write(pr.FilenamePadded);
					wTable.Write(pr.fsize);
					wTable.Write(pr.fofs);
					wTable.Write((byte)pr.bExtractable);
					wTable.Write((byte)pr.bOverrides);
					count++;
					ofs += pr.fsize;
					totalBytes += pr.fsize;
				}
			}
			wTable.Close();
			wPack.Write(count);
			wPack.Write(pack.EncryptHeader(mTable.ToArray()));
			int bWritten = 0;
			// Skips a missing file, as the table loop does.
			for(int x = 0; x < pack.PackFiles.Count; x++)
			{
				PackRec pr = (PackRec)pack.PackFiles[x];
				FileInfo fi = new FileInfo(pr.Filename);
				if(!fi.Exists)
				{
					continue;
				}
				FileStream fs = fi.OpenRead();
				BinaryReader r = new BinaryReader(fs);
				int tbRead = pr.fsize;
				while(tbRead > 0)
				{
					if(tbRead > _READSIZE)
					{
						wPack.Write(r.ReadBytes(_READSIZE));
						tbRead -= _READSIZE;
						bWritten += _READSIZE;
					}
					else
					{
						wPack.Write(r.ReadBytes(tbRead));
						bWritten += tbRead;
						tbRead = 0;
					}
					// Fraction of data bytes written so far, from 0 to 1; after 16384 of 32768
					// bytes it is 0.5.
					progress = (float)bWritten / (float)totalBytes;
					Thread.Sleep(0);
				}
				r.Close();
				Thread.Sleep(0);
			}
			wPack.Close();
			pack.HasChanged = false;
		}
	}
}
