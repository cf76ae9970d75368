/*
 * Runs Program.Main in-process with console output and error captured, against a fresh temporary
 * folder holding a pack path and two small files in its "d" subfolder. The tests check the list
 * output after new, add and remove, the refusal of files outside the pack's folder, and exit codes
 * and messages for errors. They also check that Pack.rWrite and PackBuilder.WritePack produce
 * identical bytes and skip a deleted source file, and that rejected pack files load as null.
 */
using System;
using System.IO;
using System.Text;
using app;
using Xunit;

namespace tests
{
	/// <summary>
	/// The commands and the pack writers, on files made in a temporary folder that is not the current one
	/// </summary>
	public class AppTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder, which
		/// Dispose deletes with everything in it.
		/// </summary>
		string dir = Directory.CreateTempSubdirectory().FullName;
		string pack;

		public AppTests()
		{
			// The pack lies inside d, so files under d count as being in the pack's folder.
			pack = InPack("game.vpk");
			// Creating d/sub also creates d, which must exist before a.txt is written.
			Directory.CreateDirectory(InPack("sub"));
			File.WriteAllText(InPack("a.txt"), "hello");
			File.WriteAllText(InPack("sub/b.txt"), "sub file");
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		string InPack(string name)
		{
			return Path.Combine(dir, "d", name);
		}

		/// <summary>
		/// Both streams go to one writer, so output holds error messages too; the console is left
		/// redirected afterwards.
		/// </summary>
		static int Run(out string output, params string[] args)
		{
			StringWriter sw = new StringWriter();
			Console.SetOut(sw);
			Console.SetError(sw);
			int code = Program.Main(args);
			output = sw.ToString();
			return code;
		}

		[Fact]
		public void NewThenListGivesNamesSizesAndFlagsBack()
		{
			Assert.Equal(0, Run(out _, "new", pack, "-x", InPack("a.txt"), "-o", InPack("sub/b.txt")));
			Assert.Equal(0, Run(out string list, "list", pack));
			// "hello" is 5 bytes at offset 0, and "sub file" is 8 bytes at offset 0 + 5 = 5,
			// making 13 in all; -x given before a.txt still holds for b.txt.
			Assert.Contains("0  a.txt  size 5  offset 0  extractable 1  overrides 0", list);
			Assert.Contains("1  sub/b.txt  size 8  offset 5  extractable 1  overrides 1", list);
			Assert.Contains("2 files, 13 bytes", list);
		}

		[Fact]
		public void AddPutsFilesIntoTheArchive()
		{
			Run(out _, "new", pack, InPack("a.txt"));
			Assert.Equal(0, Run(out _, "add", pack, "-o", InPack("sub/b.txt")));
			Run(out string list, "list", pack);
			// The added file's offset 5 follows a.txt's 5 bytes, and it is not extractable because
			// the add command has no -x.
			Assert.Contains("1  sub/b.txt  size 8  offset 5  extractable 0  overrides 1", list);
		}

		[Fact]
		public void RemoveRenumbersTheIds()
		{
			Run(out _, "new", pack, InPack("a.txt"), InPack("sub/b.txt"));
			Assert.Equal(0, Run(out _, "remove", pack, "0"));
			Run(out string list, "list", pack);
			// After ID 0 is removed, b.txt becomes ID 0 and its data moves to offset 0.
			Assert.Contains("0  sub/b.txt  size 8  offset 0", list);
			Assert.Contains("1 files, 8 bytes", list);
		}

		[Fact]
		public void FilesOutsideThePacksFolderAreRefusedAndTheOthersGoIn()
		{
			string outside = Path.Combine(dir, "out.txt");
			// The folder dx begins with the same text as the pack's folder d but is not inside it,
			// so it must still be refused.
			string sibling = Path.Combine(dir, "dx", "c.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(sibling));
			File.WriteAllText(outside, "out");
			File.WriteAllText(sibling, "sibling");
			// Three arguments are refused (outside, sibling and the pack itself), yet the exit
			// code is 0, and only a.txt's 5 bytes go in.
			Assert.Equal(0, Run(out string output, "new", pack, outside, InPack("a.txt"), sibling, pack));
			Assert.Contains("Not added: " + outside, output);
			Assert.Contains("Not added: " + sibling, output);
			Assert.Contains("Not added: " + pack, output);
			Run(out string list, "list", pack);
			Assert.Contains("1 files, 5 bytes", list);
		}

		[Fact]
		public void ErrorsGiveAMessageAndANonZeroExit()
		{
			// The cases are: no arguments gives 2, an unknown command gives 2, listing a pack not
			// yet written gives 1, and removing ID 1 from a one-file pack gives 1.
			Assert.Equal(2, Run(out string output));
			Assert.Contains("usage", output);
			Assert.Equal(2, Run(out _, "pack", pack));
			Assert.Equal(1, Run(out output, "list", pack));
			Assert.Contains("Cannot load pack", output);
			Run(out _, "new", pack, InPack("a.txt"));
			Assert.Equal(1, Run(out output, "remove", pack, "1"));
			Assert.Contains("No file with that ID", output);
		}

		[Fact]
		public void BothWritersSkipAFileGoneFromDisk()
		{
			Pack pk = Pack.NewPack(pack);
			File.WriteAllText(InPack("gone.txt"), "gone");
			pk.AddPackRec(InPack("a.txt"), 1, 0, 0, 0);
			pk.AddPackRec(InPack("gone.txt"), 0, 0, 0, 0);
			pk.AddPackRec(InPack("sub/b.txt"), 0, 1, 0, 0);
			// The file is deleted after its record was added but before either writer runs.
			File.Delete(InPack("gone.txt"));
			pk.rWrite();
			// a source file still open from the write would refuse this
			File.Open(InPack("a.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			PackBuilder pb = new PackBuilder(pk);
			pb.WritePack(new FileInfo(InPack("built.vpk")));
			byte[] written = File.ReadAllBytes(pack);
			Assert.Equal(written, File.ReadAllBytes(InPack("built.vpk")));
			Assert.Equal(1f, pb.progress);
			Pack loaded = Pack.LoadPack(pack);
			Assert.Equal(2, loaded.PackFiles.Count);
			PackRec b = (PackRec)loaded.PackFiles[1];
			// The gone file is skipped, so b.txt is the second record at offset 5, and its data
			// starts at byte 11 + 2 * 266 + 5 = 548.
			Assert.Equal(("sub/b.txt", 8, 5), (b.FilenameRelative, b.fsize, b.fofs));
			// signature, version and count take 11 bytes, then 266 a record, then the data
			Assert.Equal("sub file", Encoding.ASCII.GetString(written, 11 + 2 * 266 + b.fofs, b.fsize));
		}

		[Fact]
		public void ARejectedPackIsNullAndCanBeWrittenOver()
		{
			// Each array, the empty one included, is written as the pack file and must make
			// LoadPack return null.
			byte[][] rejected = {
				new byte[0],
				new byte[] { 86, 51, 80, 65, 75, 0, 1 },
				new byte[] { 86, 51, 80, 65, 75, 0, 2, 0, 0, 0, 0 },
				new byte[] { 86, 51, 80, 65, 75, 0, 1, 1, 0, 0, 0 },
			};
			foreach(byte[] bytes in rejected)
			{
				File.WriteAllBytes(pack, bytes);
				Assert.Null(Pack.LoadPack(pack));
				// Writing a new pack over the rejected file must still succeed.
				Pack.NewPack(pack).rWrite();
			}
		}
	}
}
