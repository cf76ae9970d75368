/*
 * Parses the command line and runs one of four commands on a pack file. "new" builds a Pack from
 * the named files and writes it through a PackBuilder on a worker thread while the main thread
 * prints progress. "list", "add" and "remove" first load the existing pack, then print its table,
 * add files and rewrite when something changed, or drop one record by ID and rewrite. Exit code 2
 * means bad usage, 1 a pack that cannot be loaded or a bad ID, and 0 success; refused files only
 * produce a message.
 */
using System;
using System.Threading;

namespace app
{
	/// <summary>
	/// The program's start: does each typed command through Pack and PackBuilder
	/// </summary>
	public class Program
	{
		const string Usage = "usage: app new PACK [-x] [-o] FILE... | app list PACK | app add PACK [-x] [-o] FILE... | app remove PACK ID";

		public static int Main(string[] args)
		{
			if(args.Length < 2 || (args[0] != "new" && args[0] != "list" && args[0] != "add" && args[0] != "remove"))
			{
				Errors.Error(Usage);
				return 2;
			}
			if(args[0] == "new")
			{
				Pack pk = Pack.NewPack(args[1]);
				AddFiles(pk, args);
				PackBuilder pb = new PackBuilder(pk);
				// The write runs on its own thread so that the loop below can poll pb.progress
				// every 100 ms until Join succeeds.
				Thread worker = new Thread(() => pb.WritePack(pk.FileOnDisk));
				worker.Start();
				while(!worker.Join(100))
				{
					// The leading \r returns to the start of the line, so each figure overwrites
					// the last; P0 prints progress as a whole percentage.
					Console.Write("\rwriting {0:P0}", pb.progress);
				}
				Console.WriteLine("\rwritten {0}", pk.FileOnDisk.FullName);
				return 0;
			}
			Pack pack = Pack.LoadPack(args[1]);
			if(pack == null)
			{
				Errors.Error("Cannot load pack " + args[1]);
				return 1;
			}
			if(args[0] == "list")
			{
				foreach(PackRec pr in pack.PackFiles)
				{
					Console.WriteLine("{0}  {1}  size {2}  offset {3}  extractable {4}  overrides {5}", pr.ID, pr.FilenameRelative, pr.fsize, pr.fofs, pr.bExtractable, pr.bOverrides);
				}
				Console.WriteLine("{0} files, {1} bytes", pack.PackFiles.Count, pack.PackFileSize);
			}
			else if(args[0] == "add")
			{
				AddFiles(pack, args);
				// The pack is rewritten only when HasChanged reports a change, so an add whose
				// files were all refused leaves the file untouched.
				if(pack.HasChanged)
				{
					pack.rWrite();
				}
			}
			else
			{
				int id;
				// The ID must be a position in PackFiles, 0 to Count - 1; with two files, only 0
				// and 1 pass, and a missing or non-numeric ID fails too.
				if(args.Length != 3 || !int.TryParse(args[2], out id) || id < 0 || id >= pack.PackFiles.Count)
				{
					Errors.Error("No file with that ID in " + args[1] + "; " + Usage);
					return 1;
				}
				pack.RemovePackRec(id);
				pack.rWrite();
			}
			return 0;
		}

		/// <summary>
		/// Adds each FILE after the PACK argument; -x and -o set the flags of the files after them
		/// </summary>
		static void AddFiles(Pack pk, string[] args)
		{
			// Flags stick: once -x or -o is seen, it stays 1 for every later file and cannot be
			// turned off, so "-x a -o b" gives a only extractable and b both flags.
			int bExtractable = 0, bOverrides = 0;
			for(int x = 2; x < args.Length; x++)
			{
				if(args[x] == "-x")
				{
					bExtractable = 1;
				}
				else if(args[x] == "-o")
				{
					bOverrides = 1;
				}
				else if(pk.AddPackRec(args[x], bExtractable, bOverrides, 0, 0) < 0)
				{
					// A negative return from AddPackRec means refused; the remaining arguments are
					// still tried, and the exit code stays 0.
					Errors.Error("Not added: " + args[x] + " (a file must be in the pack's folder, and be neither the pack nor this program)");
				}
			}
		}
	}
}
