/*
 * Checks how directory listings become FtpFileInfo objects, both from a live server and from
 * listing lines parsed offline. The live test fills a folder itself, then moves down and back up
 * with SetCurrentDirectory to confirm that listings and FullName follow the current directory. The
 * offline tests feed Unix, DOS, EPLF, VMS, MLSD and unrecognised lines to FtpFileInfo.Create,
 * FtpFileInfoCollection and FtpFileInfoListingStream. They compare the names, sizes, types and
 * times that come out. VMS entries can span two lines, so the collection and the stream must hold
 * a line until the next one arrives and still add it at the end.
 */
using System;
using System.Linq;
using Dalratra.IO;
using Dalratra.Net;
using Xunit;

namespace Dalratra.Tests.Ftp
{
	public class ListingTests : FtpTestBase
	{
		[Fact]
		public void ListsAFolderAndChangesDirectory()
		{
			Open();
			string home = Ftp.GetCurrentDirectory();
			Assert.EndsWith("/" + Folder, home);
			Upload("one.txt", "12345");
			Upload("two.log", "1");
			Ftp.CreateDirectory("sub");

			FtpFileInfoCollection items = (FtpFileInfoCollection)Ftp.ListDirectory();
			// A count of 3 only holds if the test folder starts empty, since exactly two files and
			// one folder are created above.
			Assert.Equal(3, items.Count);
			FtpFileInfo one = items["one.txt"];
			Assert.Equal(FtpFileOs.Unix, one.System);
			Assert.True(one.IsFile);
			Assert.Equal(5, one.Length);
			Assert.Equal(home + "/one.txt", one.FullName);
			Assert.Equal("-rw-r--r--", one.FilePermissions);
			// Each r or w in the owner, group and other triplets of "-rw-r--r--" sets one flag:
			// rw- gives OwnerRead and OwnerWrite, the first r-- GroupRead and the second r--
			// PublicRead.
			Assert.Equal(FtpFilePermissions.OwnerRead | FtpFilePermissions.OwnerWrite | FtpFilePermissions.GroupRead | FtpFilePermissions.PublicRead, one.FilePermissionsEnum);
			Assert.True(items["sub"].IsDirectory);
			// Of the three items only two.log matches the *.log mask.
			Assert.Single(Ftp.ListDirectory(new NameSearchCondition("*.log")).Cast<FtpFileInfo>());

			// The test does not rely on the order ListName returns, so the names are sorted before
			// comparing.
			Assert.Equal(new[] { "one.txt", "sub", "two.log" }, Ftp.ListName().OrderBy(n => n).ToArray());
			string[] raw = Ftp.ListRawName();
			Assert.Equal(3, raw.Length);
			// Raw LIST lines come back unparsed; the folder's line starts with the 'd' type
			// character and ends with its name.
			Assert.Contains(raw, l => l.StartsWith("d") && l.EndsWith(" sub"));

			Ftp.SetCurrentDirectory("sub");
			Assert.Equal(home + "/sub", Ftp.GetCurrentDirectory());
			Assert.Empty(Ftp.ListName());
			Ftp.SetCurrentDirectory("..");
			Assert.Equal(home, Ftp.GetCurrentDirectory());
			// The server refuses a missing absolute path with FtpException, and the listing after
			// it still resolves against home.
			Assert.Throws<FtpException>(() => Ftp.SetCurrentDirectory(home + "/missing"));
			Assert.Equal(home + "/one.txt", ((FtpFileInfoCollection)Ftp.ListDirectory())["one.txt"].FullName);
			// A wildcard character in the path is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => Ftp.SetCurrentDirectory("a*b"));
		}

		/// <summary>
		/// Each row gives a listing line and the system, name, length, type and local time expected
		/// from it; a null time skips the time check. The DOS "09:05PM" must become 21:05 and
		/// "12:00AM" 00:00, and the two-digit years 99 and 21 become 1999 and 2021. The symlink
		/// name drops " -&gt; target", and 3000000000 exceeds int.MaxValue, so lengths must be
		/// long.
		/// </summary>
		[Theory]
		[InlineData("-rw-r--r--    1 1000     1000         1234 Mar 05  2019 notes.txt", FtpFileOs.Unix, "notes.txt", 1234L, FtpFileType.File, "2019-03-05 00:00")]
		[InlineData("drwxr-xr-x   2 owner group  4096 Jan  2 10:30 my dir", FtpFileOs.Unix, "my dir", 4096L, FtpFileType.Directory, null)]
		[InlineData("lrwxrwxrwx 1 root root 7 Feb 29 2016 link -> target", FtpFileOs.Unix, "link", 7L, FtpFileType.Symlink, "2016-02-29 00:00")]
		[InlineData("04-27-21  09:05PM                 2048 report.doc", FtpFileOs.Dos, "report.doc", 2048L, FtpFileType.File, "2021-04-27 21:05")]
		[InlineData("12-01-99  12:00AM       <DIR>          old", FtpFileOs.Dos, "old", 0L, FtpFileType.Directory, "1999-12-01 00:00")]
		[InlineData("+i8388621.29609,m824255902,/,\tdev", FtpFileOs.EpLf, "dev", 0L, FtpFileType.Directory, null)]
		[InlineData("+r,s1024,\tfile.bin", FtpFileOs.EpLf, "file.bin", 1024L, FtpFileType.File, null)]
		[InlineData("+r,s3000000000,\tbig.iso", FtpFileOs.EpLf, "big.iso", 3000000000L, FtpFileType.File, null)]
		[InlineData("04-27-21  12:30                 2048 noon.txt", FtpFileOs.Dos, "noon.txt", 2048L, FtpFileType.File, "2021-04-27 12:30")]
		[InlineData("DATA.DIR;1                1  1-JAN-2020 08:15:00 [GROUP,OWNER] (RWED,RWED,RE,)", FtpFileOs.Vms, "DATA", 512L, FtpFileType.Directory, "2020-01-01 08:15")]
		[InlineData("type=file;size=42;modify=20200102030405; a b.txt", FtpFileOs.Mlsd, "a b.txt", 42L, FtpFileType.File, null)]
		[InlineData("plainname", FtpFileOs.Unknown, "plainname", 0L, FtpFileType.File, null)]
		public void ParsesListingFormats(string line, FtpFileOs os, string name, long length, FtpFileType type, string time)
		{
			// MLSD fact lines are parsed as MLSD only when the command says so; every other row is
			// passed as LIST output, and the expected system differs by row.
			FtpListingCommand command = os == FtpFileOs.Mlsd ? FtpListingCommand.Mlsd : FtpListingCommand.List;
			// A null first argument shows that parsing a single line works without a connected
			// file system.
			FtpFileInfo info = FtpFileInfo.Create(null, line, command);
			Assert.Equal(os, info.System);
			Assert.Equal(name, info.Name);
			Assert.Equal(length, info.Length);
			Assert.Equal(type, info.FileType);
			if (time != null)
				Assert.Equal(time, info.LastWriteTime.ToString("yyyy-MM-dd HH:mm"));
		}

		[Fact]
		public void ParsesMlsdListingsAndMlstReplies()
		{
			FtpFileInfoCollection items = new FtpFileInfoCollection(new[] {
				"type=cdir;modify=20200101000000; .",
				"type=dir;modify=20200101000000; docs",
				"type=file;size=10;modify=20200101000000;UNIX.mode=0644; readme",
				"type=OS.unix=slink:/x;size=1; weird",
			}, FtpListingCommand.Mlsd);
			// The cdir entry "." and the entry typed as an OS.unix slink are left out, so only
			// docs and readme remain, in that order.
			Assert.Equal(new[] { "docs", "readme" }, items.Cast<FtpFileInfo>().Select(i => i.Name).ToArray());
			Assert.True(items["docs"].IsDirectory);
			Assert.Equal(10, items["readme"].Length);

			string reply = "250-Listing /pub/Data.txt\r\n type=file;size=99;modify=20210203040506; /pub/Data.txt\r\n250 End\r\n";
			// The MLST reply wraps the fact line between 250 lines and indents it with a space;
			// the returned facts are what ParseFactType and Create read below.
			string facts = FtpResponseParser.ParseMlstResponse(reply);
			Assert.Equal("file", FtpListingParser.ParseFactType(facts));
			FtpFileInfo info = FtpFileInfo.Create(null, facts, FtpListingCommand.Mlsd);
			// The expected name and path are lower-case forms of "/pub/Data.txt" as sent in the
			// reply.
			Assert.Equal("data.txt", info.Name);
			Assert.Equal("/pub/data.txt", info.FullName);
			Assert.Equal(99, info.Length);
			// The modify fact is read as UTC, so 2021-02-03 04:05:06 UTC is compared after
			// conversion to local time.
			Assert.Equal(new DateTime(2021, 2, 3, 4, 5, 6, DateTimeKind.Utc).ToLocalTime(), info.LastWriteTime);
		}

		[Fact]
		public void VmsEntriesMaySpanTwoLines()
		{
			// The first line holds only the name and version, and the indented second line carries
			// size, date, owner and protection, so both must merge into one entry.
			FtpFileInfoCollection items = new FtpFileInfoCollection(new[] {
				"LONGFILENAME.TXT;2",
				"                  4  5-FEB-2019 10:11:12 [G,O] (RWED,RWED,RE,)",
			});
			Assert.Equal(1, items.Count);
			Assert.Equal("LONGFILENAME.TXT", items[0].Name);
			// The size column 4 counts 512-byte blocks: 4 × 512 = 2048 bytes, just as the single
			// VMS block above gives 512.
			Assert.Equal(2048, items[0].Length);

			// A line held for a second line that never comes is still added at the end.
			Assert.Equal(2, new FtpFileInfoCollection(new[] { "a.txt", "LAST.TXT;3" }).Count);
			// The stream variant gets bytes with a CRLF between the two lines and none after the
			// last, so the held final line is only handled when Close is called.
			FtpFileInfoListingStream listing = new FtpFileInfoListingStream(NewFtp(), null, false, null, null, FtpListingCommand.List);
			byte[] data = System.Text.Encoding.ASCII.GetBytes("a.txt\r\nLAST.TXT;3");
			listing.Write(data, 0, data.Length);
			listing.Close();
			// GetResult is read after Close, once the held line has been added.
			Assert.Equal(2, listing.GetResult().Count);
		}
	}
}
