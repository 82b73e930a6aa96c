/*
 * Runs file and folder jobs against the live test server after Open: existence checks, file info,
 * timestamps, renames, deletes with and without masks, permissions, sizes, server time and raw
 * commands. Each test builds its own fixtures in the test folder with Upload and CreateDirectory.
 * Later steps depend on earlier ones; for example, the rename moves f.txt into d before the delete
 * and mask steps use d. One test overwrites private fields by reflection so that GetFileInfo must
 * find the file through the parent folder's listing.
 */
using System;
using System.Linq;
using System.Reflection;
using Dalratra.IO;
using Dalratra.Net;
using Dalratra.Security;
using Xunit;

namespace Dalratra.Tests.Ftp
{
	public class ServerJobTests : FtpTestBase
	{
		[Fact]
		public void CreatesRenamesInspectsAndDeletes()
		{
			Open();
			string home = Ftp.GetCurrentDirectory();
			Upload("f.txt", "hello");
			Ftp.CreateDirectory("d");
			Assert.True(Ftp.FileExists("f.txt"));
			// FileExists and DirectoryExists each answer false for an entry of the other kind, and
			// FileExists gives false for a missing name instead of throwing.
			Assert.False(Ftp.FileExists("d"));
			Assert.True(Ftp.DirectoryExists("d"));
			Assert.False(Ftp.DirectoryExists("f.txt"));
			Assert.False(Ftp.FileExists("none.txt"));

			IFileInfo info = Ftp.GetFileInfo("f.txt");
			Assert.True(info.IsFile);
			Assert.Equal(5, info.Length);
			Assert.True(Ftp.GetFileInfo("d").IsDirectory);
			// GetFileInfo returns null for a missing name instead of throwing.
			Assert.Null(Ftp.GetFileInfo("none.txt"));

			DateTime stamp = new DateTime(2020, 5, 6, 7, 8, 9);
			Ftp.SetLastWriteTime("f.txt", stamp);
			// The timestamp set with SetLastWriteTime must come back unchanged, to the second,
			// through GetLastWriteTime.
			Assert.Equal(stamp, Ftp.GetLastWriteTime("f.txt"));
			// A culture with another calendar (Thai Buddhist: 2020 is 2563) changes nothing.
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// The old culture is restored in finally, so a failure cannot leave th-TH on the
			// thread for later tests.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
			try
			{
				Ftp.SetLastWriteTime("f.txt", stamp.AddDays(1));
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(stamp.AddDays(1), Ftp.GetLastWriteTime("f.txt"));
			Assert.Equal(5, Ftp.GetFileLength("f.txt"));

			Ftp.Rename("f.txt", "d/g.txt");
			Assert.Equal("hello", Download("d/g.txt"));
			// f.txt no longer exists after the rename, so renaming it again fails with
			// FtpException.
			Assert.Throws<FtpException>(() => Ftp.Rename("f.txt", "h.txt"));
			Ftp.DeleteFile("d/g.txt");
			Assert.Empty(Ftp.ListName("d"));
			Assert.Throws<FtpException>(() => Ftp.DeleteFile("d/g.txt"));
			// An empty name is refused with ArgumentException, unlike the missing file above,
			// which gives FtpException.
			Assert.Throws<ArgumentException>(() => Ftp.DeleteFile(""));

			// Only the *.log files go, in every subfolder; then the whole tree.
			Upload("d/a.log", "1");
			Upload("d/a.txt", "1");
			Ftp.CreateDirectory("d/e");
			Upload("d/e/b.log", "1");
			// d holds a.log, a.txt and e/b.log; the mask removes the two .log files and leaves
			// only a.txt.
			Ftp.DeleteDirectory("d", true, "*.log");
			// The emptied subfolder goes too.
			Assert.Equal(new[] { "a.txt" }, Ftp.ListDirectory("d").Cast<FtpFileInfo>().Select(i => i.Name).ToArray());
			Ftp.DeleteDirectory("d", true);
			Assert.False(Ftp.DirectoryExists("d"));
			// The recursive delete leaves the current directory where it was.
			Assert.Equal(home, Ftp.GetCurrentDirectory());
		}

		[Fact]
		public void FileInfoFallsBackToTheParentListing()
		{
			Open();
			Upload("f.txt", "hello");
			// As on a server without MLST (vsftpd has none), MDTM and SIZE.
			foreach (string name in new[] { "dataChannelType", "dataStream" })
				typeof(FtpFileSystem).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Ftp, CommandProbeState.Closed);
			// GetField returns null for an unknown private field name, so renaming any of these
			// fields makes SetValue throw NullReferenceException instead of testing the fallback.
			typeof(FtpFileSystem).GetField("commandSupport", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Ftp, DataChannelMode.Default);
			// The length 5 must still be found through the parent folder's listing entry for
			// f.txt.
			Assert.Equal(5, Ftp.GetFileInfo("f.txt").Length);
			// A name absent from the parent listing yields null.
			Assert.Null(Ftp.GetFileInfo("none.txt"));
		}

		[Fact]
		public void PermissionsSizesAndServerTime()
		{
			Open();
			Upload("a.txt", "12345");
			Upload("b.log", "12");
			Ftp.CreateDirectory("sub");
			Upload("sub/c.txt", "123");

			// The octal string "600" leaves only owner read and write, shown as "-rw-------".
			Ftp.SetFilePermissions("a.txt", "600");
			Assert.Equal("-rw-------", Ftp.ListDirectory().Cast<FtpFileInfo>().Single(i => i.Name == "a.txt").FilePermissions);
			Ftp.SetFilePermissions("a.txt", FtpFilePermissions.All);
			Assert.Equal(FtpFilePermissions.All, ((FtpFileInfoCollection)Ftp.ListDirectory())["a.txt"].FilePermissionsEnum);
			// The recursive call with mask "*.txt" changes a.txt and sub/c.txt to 640 but leaves
			// b.log as uploaded, -rw-r--r--.
			Ftp.SetMultipleFilesPermissions("", "640", true, "*.txt");
			FtpFileInfoCollection top = (FtpFileInfoCollection)Ftp.ListDirectory();
			Assert.Equal("-rw-r-----", top["a.txt"].FilePermissions);
			Assert.Equal("-rw-r--r--", top["b.log"].FilePermissions);
			Assert.Equal("-rw-r-----", ((FtpFileInfoCollection)Ftp.ListDirectory("sub"))["c.txt"].FilePermissions);
			// For a missing file the server's refusal comes back as FtpException.
			Assert.Throws<FtpException>(() => Ftp.SetFilePermissions("none.txt", 0x644));
			Assert.Throws<ArgumentOutOfRangeException>(() => Ftp.SetFilePermissions("a.txt", 0x999));

			// The recursive size is a.txt 5 + b.log 2 + sub/c.txt 3 = 10; without recursion
			// sub/c.txt drops out, giving 7; with the *.txt mask only 5 + 3 = 8 counts.
			Assert.Equal(10, Ftp.GetDirectorySize(".", true));
			Assert.Equal(7, Ftp.GetDirectorySize(".", false));
			Assert.Equal(8, Ftp.GetDirectorySize(".", true, "*.txt"));

			// The test server runs on this machine's clock.
			Assert.InRange(Math.Abs(Ftp.GetServerTimeDifference().TotalSeconds), 0, 2);
			// The three top-level names are a.txt, b.log and sub.
			Assert.Equal(3, Ftp.ListName().Length);
		}

		[Fact]
		public void RawCommandsKeepAliveAndClearCommandChannel()
		{
			Open(SecurityMode.Explicit);
			Ftp.SendCommand("SYST");
			FtpResponse reply = Ftp.ReadResponse();
			// 215 is the standard reply code to SYST, and its text must name UNIX.
			Assert.Equal(215, reply.Code);
			Assert.Contains("UNIX", reply.InfoText);
			Ftp.SendCommand("NOSUCHCOMMAND");
			// Dividing by 100 keeps the first digit, so any 5xx permanent-failure reply passes,
			// whichever exact code the server picks.
			Assert.Equal(5, Ftp.ReadResponse().Code / 100);
			Assert.Throws<ArgumentException>(() => Ftp.SendCommand(""));
			Ftp.KeepAlive();

			// vsftpd has no CCC: the refusal leaves the control channel secured and usable.
			FtpException refused = Assert.Throws<FtpException>(() => Ftp.ClearCommandChannel());
			Assert.Equal(500, refused.Response.Code);
			Assert.True(Ftp.IsConnectionSecured);
			Upload("after-ccc.txt", "still works");
			Assert.Equal("still works", Download("after-ccc.txt"));

			FtpFileSystem plain = NewFtp();
			plain.Connect(Host, Port);
			// On a connection without TLS, ClearCommandChannel throws InvalidOperationException
			// instead of an FtpException.
			Assert.Throws<InvalidOperationException>(() => plain.ClearCommandChannel());
			plain.Disconnect();
		}
	}
}
