/*
 * Tests the Begin/End asynchronous forms of DiskFileSystem on a temporary folder made by IoTemp.
 * Results are collected in three ways. A Completed event handler calls the matching End method and
 * sets a ManualResetEvent, the IAsyncResult wait handle is waited on, or Begin's result goes
 * straight to End. Each IAsyncResult may be ended once and only by its own End method. Argument
 * errors are thrown by Begin, while failures of the work itself come out of End.
 */
using System;
using System.IO;
using System.Threading;
using Dalratra.IO;
using Dalratra.Net;
using Dalratra.XFileSync;
using Xunit;

namespace Dalratra.Tests.IO
{
	public class AsyncTests
	{
		/// <summary>
		/// Every wait is bounded by 20000 ms, so a completion that never comes fails the test
		/// instead of hanging it.
		/// </summary>
		const int Timeout = 20000;

		[Fact]
		public void BeginEndFormsAndCompletedEvents()
		{
			using (IoTemp t = new IoTemp())
			{
				t.Write("d/a.txt", "12345");
				t.Write("d/s/b.txt", "123");
				DiskFileSystem fs = new DiskFileSystem();

				long size = -1;
				ManualResetEvent sized = new ManualResetEvent(false);
				// The handler runs when the work ends and reads the result with
				// EndGetDirectorySize before signalling the waiting test thread.
				fs.GetDirectorySizeCompleted += delegate(object s, AsyncMethodCompletedEventArgs e) { size = fs.EndGetDirectorySize(e.AsyncResult); sized.Set(); };
				fs.BeginGetDirectorySize(t.P("d"), true, null);
				Assert.True(sized.WaitOne(Timeout));
				// a.txt 5 + s/b.txt 3 = 8 bytes, counted recursively.
				Assert.Equal(8, size);

				long length = -1;
				ManualResetEvent measured = new ManualResetEvent(false);
				fs.GetFileLengthCompleted += delegate(object s, AsyncMethodCompletedEventArgs e) { length = fs.EndGetFileLength(e.AsyncResult); measured.Set(); };
				fs.BeginGetFileLength(t.P("d", "a.txt"));
				Assert.True(measured.WaitOne(Timeout));
				Assert.Equal(5, length);

				IAsyncResult ar = fs.BeginFileExists(t.P("d", "a.txt"), null, "state");
				Assert.True(ar.AsyncWaitHandle.WaitOne(Timeout));
				// The state object passed to Begin comes back as AsyncState.
				Assert.Equal("state", ar.AsyncState);
				Assert.True(fs.EndFileExists(ar));
				// A second End on the same result throws InvalidOperationException, and ending it
				// with another operation's End throws ArgumentException.
				Assert.Throws<InvalidOperationException>(() => fs.EndFileExists(ar));
				Assert.Throws<ArgumentException>(() => fs.EndDirectoryExists(ar));

				// d holds a.txt and folder s, so the listing has 2 entries.
				Assert.Equal(2, fs.EndListDirectory(fs.BeginListDirectory(t.P("d"), null, null)).Count);
				fs.EndCreateDirectory(fs.BeginCreateDirectory(t.P("d", "new"), null, null));
				Assert.True(Directory.Exists(t.P("d", "new")));

				Directory.CreateDirectory(t.P("copy"));
				ManualResetEvent synced = new ManualResetEvent(false);
				fs.QuickSynchronizeCompleted += delegate(object s, AsyncMethodCompletedEventArgs e) { fs.EndQuickSynchronize(e.AsyncResult); synced.Set(); };
				fs.BeginQuickSynchronize(new DiskFileSystem(), t.P("d"), t.P("copy"), true, new QuickSyncOptions());
				Assert.True(synced.WaitOne(Timeout));
				// The quick sync copies the subfolder too, so s/b.txt must appear under copy.
				Assert.True(File.Exists(t.P("copy", "s", "b.txt")));

				fs.EndDeleteDirectory(fs.BeginDeleteDirectory(t.P("d"), true, (SearchCondition)null, null, null));
				Assert.False(Directory.Exists(t.P("d")));
			}
		}

		[Fact]
		public void AsyncErrorsAreReported()
		{
			using (IoTemp t = new IoTemp())
			{
				DiskFileSystem fs = new DiskFileSystem();
				Assert.Throws<ArgumentNullException>(() => fs.BeginDeleteFile(null));
				Assert.Throws<ArgumentException>(() => fs.BeginGetFileInfo(" "));
				IAsyncResult ar = fs.BeginGetDirectorySize(t.P("missing"), true, null, null, null);
				// Begin does not report the missing folder; End throws FileOperationException with
				// AsyncCallError status, carrying the DirectoryNotFoundException inside.
				FileOperationException x = Assert.Throws<FileOperationException>(() => fs.EndGetDirectorySize(ar));
				Assert.Equal(FileOperationExceptionStatus.AsyncCallError, x.Status);
				Assert.IsType<DirectoryNotFoundException>(x.InnerException);
			}
		}
	}
}
