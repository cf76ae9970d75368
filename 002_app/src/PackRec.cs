using System;

namespace app
{
	/// <summary>
	/// One record of a pack's file table
	/// </summary>
	public class PackRec
	{
		public int ID;
		public string Filename;
		public string FilenameRelative;
		public int bExtractable;
		public int bOverrides;
		public int fsize;
		public int fofs;

		/// <summary>
		/// The relative name as the table's 256-byte field: one byte a character, zero-padded
		/// </summary>
		public byte[] FilenamePadded
		{
			get
			{
				byte[] padded = new byte[256];
				for(int x = 0; x < FilenameRelative.Length && x < 256; x++)
				{
					padded[x] = (byte)FilenameRelative[x];
				}
				return padded;
			}
		}
	}
}
