/*
 * Exercises the transfer and file-management operations of SftpFileSystem inside a server folder
 * from SftpServer.WithFolder, with local files kept in a LocalTemp directory. The tests cover
 * whole and resumed uploads and downloads in path and stream form, and the file-system streams.
 * They also cover copying folder trees both ways, creating, deleting and renaming, setting
 * permissions and times, and the asynchronous download with its completion event. Data gives
 * reproducible random bytes sized to span several pipelined blocks. Download reads a whole remote
 * file back so the tests can compare bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dalratra.IO;
using Dalratra.Net;
using Xunit;

namespace Dalratra.Tests.Sftp
{
	[Collection("Sftp")]
	public class SftpTransferTests
	{
		// Larger than the pipelined blocks (4 x 28672 bytes), with a short last block.
		static byte[] Data(int length)
		{
			byte[] data = new byte[length];
			// Seeding with the length gives the same bytes on every run. For example, 150000 bytes
			// is five full 28672-byte blocks (143360) plus a short block of 6640.
			new Random(length).NextBytes(data);
			return data;
		}

		static byte[] Download(SftpFileSystem fs, string remotePath)
		{
			MemoryStream stream = new MemoryStream();
			// The remote file's whole content is written into the MemoryStream, and its bytes are
			// returned for comparison.
			fs.TransferDataFromFileToStream(remotePath, -1, null, null, stream);
			return stream.ToArray();
		}

		[Fact]
		public void UploadDownloadAndResumeBothWays()
		{
			// The local temporary folder outlives the whole server block, so local paths stay
			// valid in every step.
			using (LocalTemp local = new LocalTemp())
			SftpServer.WithFolder((fs, folder) =>
			{
				byte[] data = Data(150000);
				string source = local.P("source.bin");
				File.WriteAllBytes(source, data);

				// Path form up, stream form down.
				Assert.Equal(data.Length, fs.UploadFile(source, folder + "/a.bin"));
				Assert.Equal(data.Length, fs.GetFileLength(folder + "/a.bin"));
				Assert.Equal(data, Download(fs, folder + "/a.bin"));

				// Stream form up, path form down (the local file is missing, so all of it comes).
				Assert.Equal(data.Length, fs.UploadFile(new MemoryStream(data), folder + "/b.bin", 0, -1));
				string target = local.P("b.bin");
				// The return value is the number of bytes moved. The target does not exist yet, so
				// it is all 150000.
				Assert.Equal(data.Length, fs.ResumeDownloadFile(folder + "/b.bin", target));
				Assert.Equal(data, File.ReadAllBytes(target));

				// Resume upload: the remote copy has the first 40000 bytes, the rest is appended.
				fs.UploadFile(source, folder + "/c.bin", 0, 0, 40000);
				Assert.Equal(40000, fs.GetFileLength(folder + "/c.bin"));
				// Only the missing tail goes up: 150000 - 40000 = 110000.
				Assert.Equal(data.Length - 40000, fs.ResumeUploadFile(source, folder + "/c.bin"));
				Assert.Equal(data, Download(fs, folder + "/c.bin"));
				// The remote copy is already complete, so nothing is sent and the result is 0.
				Assert.Equal(0, fs.ResumeUploadFile(source, folder + "/c.bin"));
				// d.bin does not exist, so resuming sends the whole stream.
				Assert.Equal(data.Length, fs.ResumeUploadFile(new MemoryStream(data), folder + "/d.bin"));
				fs.UploadFile(new MemoryStream(data, 0, 1000), folder + "/e.bin", 0, -1);
				Assert.Equal(data.Length - 1000, fs.ResumeUploadFile(new MemoryStream(data), folder + "/e.bin"));
				Assert.Equal(data, Download(fs, folder + "/e.bin"));
				// The local stream of 10 bytes is shorter than the 150000-byte remote file, and
				// the result is -1.
				Assert.Equal(-1, fs.ResumeUploadFile(new MemoryStream(data, 0, 10), folder + "/e.bin"));

				// Resume download: the local copy has the first 70000 bytes.
				string partial = local.P("partial.bin");
				File.WriteAllBytes(partial, data.Take(70000).ToArray());
				// The remote file is appended to the local copy from byte 70000 on: 150000 - 70000
				// = 80000 bytes.
				Assert.Equal(data.Length - 70000, fs.ResumeDownloadFile(folder + "/a.bin", partial));
				Assert.Equal(data, File.ReadAllBytes(partial));
				Assert.Equal(0, fs.ResumeDownloadFile(folder + "/a.bin", partial));
				// A missing remote file throws even when the local partial file exists.
				Assert.Throws<SftpException>(() => fs.ResumeDownloadFile(folder + "/none.bin", partial));

				// The file-system streams.
				using (Stream writer = fs.GetStreamForWriting(folder + "/f.bin"))
					writer.Write(data, 0, 50000);
				// The writer's using block has ended before this read starts. The read-back must
				// equal the first 50000 bytes.
				using (Stream reader = fs.GetStreamForReading(folder + "/f.bin"))
				{
					MemoryStream copy = new MemoryStream();
					reader.CopyTo(copy);
					Assert.Equal(data.Take(50000), copy.ToArray());
				}
			});
		}

		[Fact]
		public void UploadAndDownloadFolders()
		{
			using (LocalTemp local = new LocalTemp())
			SftpServer.WithFolder((fs, folder) =>
			{
				local.Write("up/a.txt", "a");
				local.Write("up/b.log", "bb");
				local.Write("up/sub/c.txt", "ccc");
				local.Write("up/sub/deep/d.txt", "dddd");

				// The folder's content goes into the remote folder, and back.
				fs.UploadFiles(local.P("up"), folder);
				Assert.Equal(4, fs.GetFileLength(folder + "/sub/deep/d.txt"));
				Assert.Equal(2, fs.GetFileLength(folder + "/b.log"));

				fs.DownloadFiles(folder, local.P("down"));
				Assert.Equal("ccc", File.ReadAllText(local.P("down/sub/c.txt")));
				Assert.Equal("dddd", File.ReadAllText(local.P("down/sub/deep/d.txt")));
				// All four files arrive in the same nested layout.
				Assert.Equal(4, Directory.GetFiles(local.P("down"), "*", SearchOption.AllDirectories).Length);

				// Only the files matching the pattern.
				fs.DownloadFiles(folder, local.P("txt"), "*.txt");
				string[] txt = Directory.GetFiles(local.P("txt"), "*", SearchOption.AllDirectories);
				Assert.Equal(3, txt.Length);
				Assert.True(txt.All(f => f.EndsWith(".txt")));
			});
		}

		[Fact]
		public void CreateDeleteAndRename()
		{
			SftpServer.WithFolder((fs, folder) =>
			{
				string x = folder + "/x";
				fs.CreateDirectory(x);
				Assert.True(fs.DirectoryExists(x));
				// Creating a directory that already exists throws.
				Assert.Throws<SftpException>(() => fs.CreateDirectory(x));
				fs.CreateDirectory(x + "/y");
				foreach (string name in new[] { "x/1.txt", "x/2.log", "x/y/3.txt" })
					fs.UploadFile(new MemoryStream(new byte[] { 1, 2, 3 }), folder + "/" + name, 0, -1);

				// Recursive delete with a mask: y loses its only file and goes, x keeps 2.log.
				fs.DeleteDirectory(x, true, "*.txt");
				Assert.False(fs.FileExists(x + "/1.txt"));
				Assert.False(fs.DirectoryExists(x + "/y"));
				Assert.True(fs.FileExists(x + "/2.log"));

				fs.Rename(x + "/2.log", x + "/renamed.log");
				Assert.False(fs.FileExists(x + "/2.log"));
				Assert.Equal(3, fs.GetFileLength(x + "/renamed.log"));
				fs.SetCurrentDirectory(folder);
				// Both names are resolved against the current directory. Renaming the folder moves
				// its file with it.
				fs.Rename("x", "z");
				Assert.True(fs.FileExists(folder + "/z/renamed.log"));

				// Without the recursive flag, deleting a directory that still holds a file throws.
				Assert.Throws<SftpException>(() => fs.DeleteDirectory("z"));
				fs.DeleteFile("z/renamed.log");
				// A second delete of the same file throws, because the file is gone.
				Assert.Throws<SftpException>(() => fs.DeleteFile("z/renamed.log"));
				fs.DeleteDirectory("z");
				Assert.False(fs.DirectoryExists("z"));

				fs.CreateDirectory("w");
				fs.UploadFile(new MemoryStream(new byte[10]), "w/f.bin", 0, -1);
				// A recursive delete without a mask removes the folder and its file. Nothing else
				// was left, so the listing below is empty.
				fs.DeleteDirectory("w", true);
				Assert.Empty(fs.ListDirectory());
			});
		}

		[Fact]
		public void AttributesPermissionsTimesAndServerTimeDifference()
		{
			SftpServer.WithFolder((fs, folder) =>
			{
				fs.CreateDirectory(folder + "/sub");
				foreach (string name in new[] { "a.txt", "b.log", "sub/c.txt" })
					fs.UploadFile(new MemoryStream(new byte[] { 1 }), folder + "/" + name, 0, -1);

				// The octal string "640" becomes owner read and write plus group read, which is
				// the flag set expected next.
				fs.SetFileAttributes(folder + "/a.txt", new SftpFileAttributes(Convert.ToUInt32("640", 8)));
				SftpFileInfo a = (SftpFileInfo)fs.GetFileInfo(folder + "/a.txt");
				Assert.Equal(SftpFilePermissions.OwnerRead | SftpFilePermissions.OwnerWrite | SftpFilePermissions.GroupRead, a.FilePermissions);

				// All files and folders below, then only the .txt files.
				fs.SetMultipleFilesAttributes(folder, new SftpFileAttributes(Convert.ToUInt32("700", 8)), true);
				foreach (string name in new[] { "a.txt", "b.log", "sub", "sub/c.txt" })
					Assert.Equal(Convert.ToInt32("700", 8), (int)((SftpFileInfo)fs.GetFileInfo(folder + "/" + name)).FilePermissions);
				// The mask narrows the change to the .txt files at every depth, so b.log and sub
				// keep 700.
				fs.SetMultipleFilesAttributes(folder, new SftpFileAttributes(Convert.ToUInt32("600", 8)), true, new NameSearchCondition("*.txt"));
				Assert.Equal(Convert.ToInt32("600", 8), (int)((SftpFileInfo)fs.GetFileInfo(folder + "/sub/c.txt")).FilePermissions);
				Assert.Equal(Convert.ToInt32("600", 8), (int)((SftpFileInfo)fs.GetFileInfo(folder + "/a.txt")).FilePermissions);
				Assert.Equal(Convert.ToInt32("700", 8), (int)((SftpFileInfo)fs.GetFileInfo(folder + "/b.log")).FilePermissions);
				Assert.Equal(Convert.ToInt32("700", 8), (int)((SftpFileInfo)fs.GetFileInfo(folder + "/sub")).FilePermissions);

				DateTime time = new DateTime(2020, 2, 3, 4, 5, 6, DateTimeKind.Local);
				// The access time is taken first, to show that setting the write time leaves it as
				// it was.
				DateTime accessed = fs.GetFileInfo(folder + "/b.log").LastAccessTime;
				fs.SetLastWriteTime(folder + "/b.log", time);
				Assert.Equal(time, fs.GetLastWriteTime(folder + "/b.log"));
				Assert.Equal(accessed, fs.GetFileInfo(folder + "/b.log").LastAccessTime);
				// Only LastWriteTime is set on these attributes, and the read-back must match it.
				SftpFileAttributes attributes = new SftpFileAttributes();
				attributes.LastWriteTime = time.AddDays(1);
				fs.SetFileAttributes(folder + "/a.txt", attributes);
				Assert.Equal(time.AddDays(1), fs.GetLastWriteTime(folder + "/a.txt"));
				Assert.Throws<SftpException>(() => fs.SetLastWriteTime(folder + "/none", time));

				fs.SetCurrentDirectory(folder);
				// The result must lie within ten minutes, and the message shows the actual value
				// on failure.
				TimeSpan difference = fs.GetServerTimeDifference();
				Assert.True(Math.Abs(difference.TotalMinutes) < 10, difference.ToString());
				// The count of three (a.txt, b.log, sub) checks that the folder holds nothing more
				// after the time-difference call.
				Assert.Equal(3, fs.ListDirectory().Count);
			});
		}

		[Fact]
		public void BeginEndDownloadWithCompletedEvent()
		{
			SftpServer.WithFolder((fs, folder) =>
			{
				byte[] data = Data(70000);
				fs.UploadFile(new MemoryStream(data), folder + "/a.bin", 0, -1);

				MemoryStream target = new MemoryStream();
				long length = -1;
				object state = null;
				ManualResetEvent completed = new ManualResetEvent(false);
				// The handler reads the state, calls EndDownloadFile for the length and signals
				// the test thread. So state and length are set before WaitOne returns.
				fs.DownloadFileCompleted += (s, e) =>
				{
					state = e.AsyncResult.AsyncState;
					length = fs.EndDownloadFile(e.AsyncResult);
					completed.Set();
				};
				// "state" is passed as the async state and must come back through
				// e.AsyncResult.AsyncState.
				fs.BeginDownloadFile(folder + "/a.bin", target, "state");
				Assert.True(completed.WaitOne(30000));
				Assert.Equal("state", state);
				Assert.Equal(data.Length, length);
				Assert.Equal(data, target.ToArray());

				// A failure comes back from End.
				IAsyncResult failed = fs.BeginDownloadFile(folder + "/none.bin", new MemoryStream(), null, null);
				Exception error = Assert.ThrowsAny<Exception>(() => fs.EndDownloadFile(failed));
				// The error is accepted either as an SftpException or as an exception whose
				// InnerException is one.
				Assert.IsType<SftpException>(error.InnerException ?? error);
			});
		}
	}
}
