using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Dalratra.IO;
using Dalratra.Net;
using Xunit;

namespace Dalratra.Tests.Ftp
{
	/// <summary>
	/// The FTP library's file jobs (issue 4) against the local test server.
	/// </summary>
	public class FileJobTests : FtpTestBase
	{
		private static MemoryStream Data(string text)
		{
			return new MemoryStream(Encoding.ASCII.GetBytes(text));
		}

		private static byte[] ReadAll(Stream s)
		{
			MemoryStream all = new MemoryStream();
			s.CopyTo(all);
			return all.ToArray();
		}

		// Job 6: vsftpd offers no MODE Z, so the compression streams round-trip here, and
		// ZlibCompressed falls back to stream mode against the server.
		[Fact]
		public void CompressionStreamsRoundTrip()
		{
			byte[] plain = Encoding.ASCII.GetBytes(new string('z', 20000) + "end");
			DeflateReadStream deflate = new DeflateReadStream(new MemoryStream(plain), -1);
			byte[] packed = ReadAll(deflate);
			Assert.Equal(plain.Length, deflate.BytesConsumed());
			Assert.True(packed.Length < 1000);
			Assert.Equal(new byte[] { 0x58, 0x85 }, new[] { packed[0], packed[1] });
			Assert.Equal(plain, ReadAll(new HeaderedDeflateStream(new MemoryStream(packed), System.IO.Compression.CompressionMode.Decompress, false)));
			// Both compressors end with the zlib trailer, the Adler-32 of the data.
			uint a = 1, b = 0;
			foreach (byte x in plain) { a = (a + x) % 65521; b = (b + a) % 65521; }
			byte[] adler = { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a };
			Assert.Equal(adler, packed.Skip(packed.Length - 4).ToArray());
			MemoryStream written = new MemoryStream();
			using (Stream z = new HeaderedDeflateStream(written, System.IO.Compression.CompressionMode.Compress, true))
				z.Write(plain, 0, plain.Length);
			byte[] writtenBytes = written.ToArray();
			Assert.Equal(adler, writtenBytes.Skip(writtenBytes.Length - 4).ToArray());
			Assert.Equal(plain, ReadAll(new HeaderedDeflateStream(new MemoryStream(writtenBytes), System.IO.Compression.CompressionMode.Decompress, false)));

			// A limit stops the compressor reading the source.
			DeflateReadStream part = new DeflateReadStream(new MemoryStream(plain), 100);
			byte[] partPacked = ReadAll(part);
			Assert.Equal(100, part.BytesConsumed());
			Assert.Equal(100, ReadAll(new HeaderedDeflateStream(new MemoryStream(partPacked), System.IO.Compression.CompressionMode.Decompress, false)).Length);

			// The mistake: data that is not deflate data. The .NET Framework's DeflateStream throws
			// InvalidDataException, turned into FtpException; mono's throws IOException instead.
			byte[] junk = { 0x58, 0x85, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
			Exception ex = Record.Exception(() => ReadAll(new HeaderedDeflateStream(new MemoryStream(junk), System.IO.Compression.CompressionMode.Decompress, false)));
			Assert.True(ex is IOException || ((FtpException)ex).Status == FtpExceptionStatus.InvalidResponse, ex.ToString());

			Open();
			System.Collections.Generic.List<string> commands = new System.Collections.Generic.List<string>();
			Ftp.CommandResponse += delegate(object s, CommandResponseEventArgs e) { if (e.Command != null) commands.Add(e.Command); };
			Ftp.TransferMode = FtpTransferMode.ZlibCompressed;
			Upload("z.txt", "zlib asked");
			Assert.Equal("zlib asked", Download("z.txt"));
			Assert.DoesNotContain("MODE Z", commands);
		}

		// Job 6: the download speed limit (ThrottledStream).
		[Fact]
		public void DownloadSpeedLimitSlowsTheTransfer()
		{
			Open();
			byte[] data = new byte[128 * 1024];
			new Random(1).NextBytes(data);
			Ftp.UploadFile(new MemoryStream(data), "big.bin");
			Assert.Throws<ArgumentOutOfRangeException>(() => Ftp.MaxDownloadSpeed = -1);
			Ftp.MaxDownloadSpeed = 64;
			MemoryStream got = new MemoryStream();
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			Ftp.DownloadFile("big.bin", got);
			watch.Stop();
			Assert.Equal(data, got.ToArray());
			// 128 KB at 64 KB/s in 16 KB chunks: about 1.75 s.
			Assert.InRange(watch.ElapsedMilliseconds, 1300, 10000);
			Ftp.MaxDownloadSpeed = 0;
			watch.Restart();
			Ftp.DownloadFile("big.bin", new MemoryStream());
			Assert.True(watch.ElapsedMilliseconds < 1300);
		}

		// Job 2, the FileSystem form of DownloadFiles (the other forms are in TransferTests).
		[Fact]
		public void DownloadFilesToAFileSystem()
		{
			Open();
			Upload("a.txt", "a");
			Upload("b.log", "bb");
			Upload("c.txt", "ccc");
			string dest = Path.Combine(Local, "fs");
			Directory.CreateDirectory(dest);
			Ftp.DownloadFiles(Ftp.GetCurrentDirectory(), new[] { "a.txt", "b.log" }, DiskFileSystem.Default, dest, new TransferOptions("*.txt", FileExistsResolveAction.OverwriteAll, false));
			// Only the named files come; the search pattern filters listings, not named files.
			Assert.Equal(new[] { "a.txt", "b.log" }, Array.ConvertAll(Directory.GetFiles(dest), Path.GetFileName).OrderBy(n => n).ToArray());
			Assert.Equal("a", File.ReadAllText(Path.Combine(dest, "a.txt")));
			// The mistake: a missing remote file in the list.
			FileOperationException ex = Assert.Throws<FileOperationException>(() => Ftp.DownloadFiles("", new[] { "none.txt" }, DiskFileSystem.Default, dest, new TransferOptions()));
			Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, ex.Status);
		}

		// Job 7: BeginUploadFile/EndUploadFile with the UploadFileCompleted event.
		[Fact]
		public void BeginUploadFileRaisesUploadFileCompleted()
		{
			Open();
			long sent = -1;
			object seenState = null;
			ManualResetEvent done = new ManualResetEvent(false);
			Ftp.UploadFileCompleted += delegate(object s, AsyncMethodCompletedEventArgs e)
			{
				seenState = e.AsyncResult.AsyncState;
				sent = Ftp.EndUploadFile(e.AsyncResult);
				done.Set();
			};
			Ftp.BeginUploadFile(Data("async data"), "async.txt", "my state");
			Assert.True(done.WaitOne(20000));
			Assert.Equal(10, sent);
			Assert.Equal("my state", seenState);
			Assert.Equal("async data", Download("async.txt"));

			// The mistake: an empty remote path is refused at once by Begin.
			Assert.Throws<ArgumentException>(() => Ftp.BeginUploadFile(Data("x"), ""));
			// A missing remote file fails the operation; End rethrows its FtpException.
			IAsyncResult ar = Ftp.BeginDownloadFile("missing.txt", new MemoryStream(), (AsyncCallback)null, null);
			Assert.True(ar.AsyncWaitHandle.WaitOne(20000));
			Assert.Throws<FtpException>(() => Ftp.EndDownloadFile(ar));
		}
	}
}
