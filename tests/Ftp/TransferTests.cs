/*
 * Moves data between local files or streams and the live test server through the transfer calls of
 * FtpFileSystem: whole uploads and downloads in every mode, resumed transfers, unique names,
 * upload and download streams, transfer types and folder trees. Local files are made with
 * LocalFile under Local, and server files are checked with Download or GetFileLength. The calls
 * return the number of bytes actually sent or received, which is how the resume tests show how
 * much was skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalratra.IO;
using Dalratra.Net;
using Dalratra.Security;
using Xunit;

namespace Dalratra.Tests.Ftp
{
	public class TransferTests : FtpTestBase
	{
		/// <summary>
		/// Each row pairs passive or active data connections with a security mode; together the
		/// rows cover both directions without TLS and one direction per TLS mode.
		/// </summary>
		[Theory]
		[InlineData(true, SecurityMode.None)]
		[InlineData(false, SecurityMode.None)]
		[InlineData(true, SecurityMode.Explicit)]
		[InlineData(false, SecurityMode.Implicit)]
		public void UploadsAndDownloadsFilesInPassiveAndActiveMode(bool passive, SecurityMode mode)
		{
			Open(mode);
			Ftp.Passive = passive;
			List<TransferState> states = new List<TransferState>();
			// Every progress state is collected, so the assertions can check that Uploading,
			// Completed and Downloading each appeared at least once.
			Ftp.Progress += delegate(object s, FileSystemProgressEventArgs e) { states.Add(e.State); };

			string local = LocalFile("up.bin", new string('x', 100000));
			// The return value is the byte count uploaded, 100000 for the 100000 'x' characters.
			Assert.Equal(100000, Ftp.UploadFile(local, "up.bin"));
			Assert.Contains(TransferState.Uploading, states);
			Assert.Contains(TransferState.Completed, states);
			Assert.Equal(100000, Ftp.GetFileLength("up.bin"));

			string back = Path.Combine(Local, "back.bin");
			Assert.Equal(100000, Ftp.DownloadFile("up.bin", back));
			Assert.Equal(File.ReadAllText(local), File.ReadAllText(back));
			Assert.Contains(TransferState.Downloading, states);

			// AppendFile returns the 3 bytes of "end", and the file then ends with an 'x' from the
			// upload followed by "end".
			Assert.Equal(3, Ftp.AppendFile(new MemoryStream(Encoding.ASCII.GetBytes("end")), "up.bin"));
			Assert.EndsWith("xend", Download("up.bin"));

			Assert.Throws<ArgumentException>(() => Ftp.UploadFile(local, ""));
			FtpException missing = Assert.Throws<FtpException>(() => Ftp.DownloadFile("missing.bin", back));
			// A missing remote file yields the server's 550 reply on the exception.
			Assert.Equal(550, missing.Response.Code);
		}

		[Fact]
		public void ResumesUploadsAndDownloads()
		{
			Open();
			string local = LocalFile("r.txt", "0123456789");
			// Nothing on the server yet: the whole file is sent.
			Assert.Equal(10, Ftp.ResumeUploadFile(local, "r.txt"));
			// Once the server copy is as long as the local one, nothing is sent and 0 is returned.
			Assert.Equal(0, Ftp.ResumeUploadFile(local, "r.txt"));
			Upload("r.txt", "0123");
			// With "0123" already on the server, only the remaining 6 bytes, "456789", are sent.
			Assert.Equal(6, Ftp.ResumeUploadFile(new MemoryStream(Encoding.ASCII.GetBytes("0123456789")), "r.txt"));
			Assert.Equal("0123456789", Download("r.txt"));
			// A 2-byte local file is shorter than the 10 bytes on the server, which
			// ResumeUploadFile reports as -1.
			Assert.Equal(-1, Ftp.ResumeUploadFile(LocalFile("short.txt", "01"), "r.txt"));
			MemoryStream tail = new MemoryStream();
			// Reading the 10-byte r.txt from offset 4 with a count of -1 copies to the end, so
			// "456789" arrives.
			Ftp.TransferDataFromFileToStream("r.txt", 10, 4, null, null, tail, -1);
			Assert.Equal("456789", Encoding.ASCII.GetString(tail.ToArray()));

			string partial = LocalFile("d.txt", "012");
			// The local "012" holds 3 of the 10 bytes, so 7 are downloaded and appended.
			Assert.Equal(7, Ftp.ResumeDownloadFile("r.txt", partial));
			Assert.Equal("0123456789", File.ReadAllText(partial));
			Assert.Equal(0, Ftp.ResumeDownloadFile("r.txt", partial));
			File.WriteAllText(partial, "0123456789abc");
			// A 13-byte local file is longer than the server's 10 bytes, which gives -1.
			Assert.Equal(-1, Ftp.ResumeDownloadFile("r.txt", partial));
			Assert.Throws<FtpException>(() => Ftp.ResumeDownloadFile("none.txt", partial));
		}

		[Fact]
		public void UniqueUploadsStreamsAndTransferTypes()
		{
			Open();
			// UploadUniqueFile returns the name the server chose, which is then downloaded to
			// check the content.
			string unique = Ftp.UploadUniqueFile(new MemoryStream(Encoding.ASCII.GetBytes("u")));
			Assert.Equal("u", Download(unique));

			// "line1\nline2\n" is 12 bytes, two lines of five letters plus a newline each, which
			// matches the count written.
			using (Stream up = Ftp.GetUploadStream("s.txt"))
				up.Write(Encoding.ASCII.GetBytes("line1\nline2\n"), 0, 12);
			using (StreamReader down = new StreamReader(Ftp.GetDownloadStream("s.txt")))
			{
				// The open stream holds the connection: a second one is refused before it sends
				// anything.
				Assert.Equal(FtpExceptionStatus.NotFinished, Assert.Throws<FtpException>(() => Ftp.GetDownloadStream("s.txt")).Status);
				Assert.Equal("line1\nline2\n", down.ReadToEnd());
			}
			// SeekOrigin.End with -6 starts 6 bytes before the end of the 12-byte file, so only
			// "line2\n" is read.
			using (Stream tail = Ftp.GetDownloadStream("s.txt", SeekOrigin.End, -6))
				Assert.Equal("line2\n", new StreamReader(tail).ReadToEnd());
			// A negative offset from the beginning is refused with FtpException.
			Assert.Throws<FtpException>(() => Ftp.GetDownloadStream("s.txt", SeekOrigin.Begin, -1));

			// The test server does no ASCII conversion, so only the TYPE commands are checked.
			List<string> commands = new List<string>();
			Ftp.CommandResponse += delegate(object s, CommandResponseEventArgs e) { if (e.Command != null) commands.Add(e.Command); };
			Ftp.TransferType = FtpTransferType.Ascii;
			Assert.Equal("line1\nline2\n", Download("s.txt"));
			Ftp.TransferType = FtpTransferType.Binary;
			Download("s.txt");
			Assert.Equal(new[] { "TYPE A", "TYPE I" }, commands.FindAll(c => c.StartsWith("TYPE")).ToArray());
		}

		[Fact]
		public void TransfersWholeFolders()
		{
			Open();
			LocalFile("src/a.txt", "a");
			LocalFile("src/b.log", "bb");
			LocalFile("src/deep/c.txt", "ccc");
			Ftp.CreateDirectory("up");
			Ftp.UploadFiles(Path.Combine(Local, "src"), "up");
			// The uploaded files a, bb and ccc sum to 1 + 2 + 3 = 6 bytes over the whole tree.
			Assert.Equal(6, Ftp.GetDirectorySize("up", true));

			Ftp.DownloadFiles("up", Path.Combine(Local, "all"));
			Assert.Equal("ccc", File.ReadAllText(Path.Combine(Local, "all", "deep", "c.txt")));

			// The "*.txt" condition copies a.txt but skips b.log.
			Ftp.DownloadFiles("up", Path.Combine(Local, "txt"), new TransferOptions("*.txt", FileExistsResolveAction.OverwriteAll, false));
			Assert.True(File.Exists(Path.Combine(Local, "txt", "a.txt")));
			Assert.False(File.Exists(Path.Combine(Local, "txt", "b.log")));

			Ftp.CreateDirectory("copy");
			Ftp.UploadFiles(DiskFileSystem.Default, Path.Combine(Local, "src"), new[] { "a.txt", "b.log" }, "copy", new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false));
			// Only the listed a.txt and b.log are uploaded into copy, so its non-recursive size is
			// 1 + 2 = 3.
			Assert.Equal(3, Ftp.GetDirectorySize("copy", false));
			// ThrowsAny accepts any exception type for a missing remote folder.
			Assert.ThrowsAny<Exception>(() => Ftp.DownloadFiles("no-such-dir", Path.Combine(Local, "x")));
		}
	}
}
