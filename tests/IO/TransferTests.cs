/*
 * Tests copying between disk file systems through FileSystem.TransferFiles and the CopyTo and
 * CopyFrom members. Small DiskFileSystem subclasses stand in for changing directory before each
 * operation, for reporting symbolic links, and for refusing streams. Tree builds the same
 * four-file source for every test. Each test then checks the destination contents together with
 * the Progress, TransferConfirm and thread events, the cancellation flag and the exception
 * statuses raised for bad input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dalratra.IO;
using Xunit;

namespace Dalratra.Tests.IO
{
	public class TransferTests
	{
		/// <summary>
		/// The source holds a.txt (3 bytes), b.log (2 bytes), sub/c.txt and sub/deep/d.txt, so
		/// transfers cross two folder levels.
		/// </summary>
		static IoTemp Tree()
		{
			IoTemp t = new IoTemp();
			t.Write("src/a.txt", "aaa");
			t.Write("src/b.log", "bb");
			t.Write("src/sub/c.txt", "ccc");
			t.Write("src/sub/deep/d.txt", "dddd");
			return t;
		}

		[Fact]
		public void TransferFilesRecursiveWithConditionAndProgress()
		{
			using (IoTemp t = Tree())
			{
				DiskFileSystem src = new DiskFileSystem(), dst = new DiskFileSystem();
				List<TransferState> states = new List<TransferState>();
				// Progress is raised on the source system here, and the states are collected to
				// check the phases later.
				src.Progress += delegate(object s, FileSystemProgressEventArgs e) { states.Add(e.State); };
				// The *.txt condition filters files but the subfolders are still walked, so d.txt
				// is copied while b.log is left out.
				TransferOptions options = new TransferOptions(new NameSearchCondition("*.txt"), FileExistsResolveAction.OverwriteAll, false);

				// A null info array means the whole source folder.
				FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("dst"), options);

				Assert.Equal("aaa", File.ReadAllText(t.P("dst", "a.txt")));
				Assert.Equal("dddd", File.ReadAllText(t.P("dst", "sub", "deep", "d.txt")));
				Assert.True(File.Exists(t.P("dst", "sub", "c.txt")));
				Assert.False(File.Exists(t.P("dst", "b.log")));
				Assert.Contains(TransferState.BuildingDirectoryStructure, states);
				Assert.Contains(TransferState.DirectoryStructureBuilt, states);

				// The tree built first, without empty folders: the folders holding files are made.
				Directory.CreateDirectory(t.P("src", "empty"));
				options = new TransferOptions(true, true, false, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
				// Run on a task with a 30-second wait so that a hang fails the test instead of
				// blocking the run.
				Assert.True(Task.Run(() => FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("tree"), options)).Wait(30000), "transfer did not end");
				Assert.Equal("dddd", File.ReadAllText(t.P("tree", "sub", "deep", "d.txt")));
				Assert.True(File.Exists(t.P("tree", "b.log")));
				// The empty source folder holds no file, and with these options it is not
				// recreated.
				Assert.False(Directory.Exists(t.P("tree", "empty")));

				// Not recursive: only the top-level files; an explicit file list by name.
				options = new TransferOptions(true, false, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
				// With these options only top-level files are copied, so b.log arrives but no sub
				// folder is made.
				FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("flat"), options);
				Assert.True(File.Exists(t.P("flat", "b.log")));
				Assert.False(Directory.Exists(t.P("flat", "sub")));
				// The string-name overload copies just the listed entry; GetFiles checks that
				// named holds exactly that one file.
				FileSystem.TransferFiles(src, t.P("src"), new[] { "b.log" }, dst, t.P("named"), new TransferOptions(), 0, true);
				Assert.Equal(new[] { t.P("named", "b.log") }, Directory.GetFiles(t.P("named")));

				// Harmless mistakes: no options, a missing source folder or file.
				Assert.Throws<ArgumentNullException>(() => FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("x"), null));
				Assert.Throws<DirectoryNotFoundException>(() => FileSystem.TransferFiles(src, t.P("missing"), (IFileInfo[])null, dst, t.P("x"), new TransferOptions()));
				// An unknown name in the list gives a FileOperationException with the
				// FileOrDirectoryNotFound status rather than a plain IO exception.
				FileOperationException x = Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(src, t.P("src"), new[] { "nope.txt" }, dst, t.P("x"), new TransferOptions(), 0, true));
				Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, x.Status);

				// With threads, a call that fails before they start still ends its operation.
				Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(src, t.P("src"), new[] { "nope.txt" }, dst, t.P("x"), new TransferOptions(), 2, true));
				// The test expects a Cancel made while no transfer runs to leave IsCanceling
				// false.
				dst.Cancel();
				Assert.False(dst.IsCanceling());
			}
		}

		/// <summary>A disk file system that changes into the folder before each file operation.</summary>
		class CdDiskFileSystem : DiskFileSystem
		{
			/// <summary>
			/// Always reports true; the setter ignores the value so the behaviour cannot be
			/// switched off.
			/// </summary>
			public override bool ChangeDirectoryBeforeFileOperation { get { return true; } set { } }
		}

		[Fact]
		public void ChangingDirectoryDestinationKeepsFilesInTheirFolders()
		{
			using (IoTemp t = Tree())
			{
				// A folder is made in another parent between two files of the same folder.
				Directory.CreateDirectory(t.P("dst", "sub"));
				// The name list puts the nested folder sub/deep between two top-level files. With
				// the changing-directory destination, b.log must still land in dst itself and not
				// in the folder last entered, and the existing dst/sub must be reused.
				TransferOptions options = new TransferOptions(false, true, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
				FileSystem.TransferFiles(new DiskFileSystem(), t.P("src"), new[] { "a.txt", "sub/deep", "b.log" }, new CdDiskFileSystem(), t.P("dst"), options, 0, true);
				Assert.Equal("bb", File.ReadAllText(t.P("dst", "b.log")));
				Assert.Equal("dddd", File.ReadAllText(t.P("dst", "sub", "deep", "d.txt")));
			}
		}

		/// <summary>
		/// Transfers only a.txt onto an existing 3-byte "old" copy, answering every TransferConfirm
		/// with the given action. It returns the content left behind: "aaa" means the file was
		/// overwritten and "old" means it was skipped.
		/// </summary>
		static string RunExisting(FileExistsResolveAction action, TransferConfirmNextActions answer, List<TransferConfirmReason> reasons)
		{
			using (IoTemp t = Tree())
			{
				t.Write("dst/a.txt", "old");
				DiskFileSystem src = new DiskFileSystem(), dst = new DiskFileSystem();
				// TransferConfirm is raised on the destination system, and the handler's
				// NextAction decides what happens to the file.
				dst.TransferConfirm += delegate(object s, TransferConfirmEventArgs e) { reasons.Add(e.ConfirmReason); e.NextAction = answer; };
				TransferOptions options = new TransferOptions(true, true, true, "a.txt", action, SymlinksResolveAction.Skip, false);
				FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("dst"), options);
				return File.ReadAllText(t.P("dst", "a.txt"));
			}
		}

		[Fact]
		public void FileExistsActionsAndTransferConfirm()
		{
			List<TransferConfirmReason> reasons = new List<TransferConfirmReason>();
			Assert.Equal("old", RunExisting(FileExistsResolveAction.Confirm, TransferConfirmNextActions.Skip, reasons));
			Assert.Equal(new[] { TransferConfirmReason.FileAlreadyExists }, reasons.ToArray());
			Assert.Equal("aaa", RunExisting(FileExistsResolveAction.Confirm, TransferConfirmNextActions.Overwrite, reasons));
			// The reasons list is shared across runs, and only the Confirm runs add to it, which
			// is why its count is 2 further down.
			Assert.Equal("old", RunExisting(FileExistsResolveAction.SkipAll, 0, reasons));
			Assert.Equal("aaa", RunExisting(FileExistsResolveAction.OverwriteAll, 0, reasons));
			// Sizes are compared only: "old" and "aaa" are both 3 bytes, so the file is not
			// overwritten.
			Assert.Equal("old", RunExisting(FileExistsResolveAction.OverwriteFilesWithDifferentSizes, 0, reasons));
			Assert.Equal(2, reasons.Count);
			// Answering Cancel ends the transfer with a FileAlreadyExists status.
			FileOperationException x = Assert.Throws<FileOperationException>(() => RunExisting(FileExistsResolveAction.Confirm, TransferConfirmNextActions.Cancel, reasons));
			Assert.Equal(FileOperationExceptionStatus.FileAlreadyExists, x.Status);
		}

		/// <summary>A disk file system that reports names starting with "link" as symbolic links.</summary>
		class LinkDiskFileSystem : DiskFileSystem
		{
			/// <summary>
			/// Rebuilds the listing of the base system, replacing every entry whose name starts
			/// with "link" by a Link wrapper.
			/// </summary>
			public override IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool alwaysIncludeDirectories)
			{
				DiskFileInfoCollection list = new DiskFileInfoCollection();
				foreach (DiskFileInfo f in base.ListDirectory(path, searchCondition, alwaysIncludeDirectories))
					list.Add(f.Name.StartsWith("link") ? new Link(f) : f);
				return list;
			}
		}

		/// <summary>
		/// IFileInfo is re-implemented so that IsSymlink read through the interface returns true
		/// for the wrapped file.
		/// </summary>
		class Link : DiskFileInfo, IFileInfo
		{
			public Link(DiskFileInfo f) : base(new FileInfo(f.FullName)) { }
			bool IFileInfo.IsSymlink { get { return true; } }
		}

		/// <summary>
		/// Copies the tree with one extra file reported as a link and returns whether that link
		/// reached dst. The ordinary c.txt in the same folder must always be copied.
		/// </summary>
		static bool RunLink(SymlinksResolveAction action, TransferConfirmNextActions answer, List<TransferConfirmReason> reasons)
		{
			using (IoTemp t = Tree())
			{
				t.Write("src/sub/link1", "target");
				LinkDiskFileSystem src = new LinkDiskFileSystem();
				DiskFileSystem dst = new DiskFileSystem();
				// For links, the confirm event is raised on the source system.
				src.TransferConfirm += delegate(object s, TransferConfirmEventArgs e) { reasons.Add(e.ConfirmReason); e.NextAction = answer; };
				TransferOptions options = new TransferOptions(false, true, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, action, false);
				FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("dst"), options);
				Assert.True(File.Exists(t.P("dst", "sub", "c.txt")));
				return File.Exists(t.P("dst", "sub", "link1"));
			}
		}

		[Fact]
		public void SymlinkActions()
		{
			List<TransferConfirmReason> reasons = new List<TransferConfirmReason>();
			Assert.False(RunLink(SymlinksResolveAction.Skip, 0, reasons));
			Assert.True(RunLink(SymlinksResolveAction.Follow, 0, reasons));
			// Skip and Follow raise no confirm, so the list is still empty before the two Confirm
			// runs.
			Assert.Empty(reasons);
			Assert.False(RunLink(SymlinksResolveAction.Confirm, TransferConfirmNextActions.Skip, reasons));
			Assert.True(RunLink(SymlinksResolveAction.Confirm, TransferConfirmNextActions.FollowLink, reasons));
			Assert.Equal(new[] { TransferConfirmReason.SymlinkDetected, TransferConfirmReason.SymlinkDetected }, reasons.ToArray());
		}

		/// <summary>A disk file system that hands out no streams.</summary>
		class NoStreamDiskFileSystem : DiskFileSystem
		{
			/// <summary>
			/// Both directions refuse streams, which forces the copies below to take another path.
			/// </summary>
			public override CanGetStreamResult CanGetStreamForReading { get { return CanGetStreamResult.No; } }
			public override CanGetStreamResult CanGetStreamForWriting { get { return CanGetStreamResult.No; } }
		}

		[Fact]
		public void CopyToAndCopyFrom()
		{
			using (IoTemp t = Tree())
			{
				DiskFileSystem src = new DiskFileSystem(), dst = new DiskFileSystem();
				// CopyTo returns the bytes copied: a.txt holds "aaa", so 3.
				Assert.Equal(3, src.CopyTo(t.P("src", "a.txt"), dst, t.P("copy1.txt")));
				dst.CopyFrom(src, t.P("src", "sub", "c.txt"), t.P("copy2.txt"));
				src.CopyTo(src.GetFileInfo(t.P("src", "b.log")), dst, t.P("copy3.txt"));
				Assert.Equal("aaa", File.ReadAllText(t.P("copy1.txt")));
				Assert.Equal("ccc", File.ReadAllText(t.P("copy2.txt")));
				Assert.Equal("bb", File.ReadAllText(t.P("copy3.txt")));
				// A missing source file is reported as FileNotFoundException.
				Assert.Throws<FileNotFoundException>(() => src.CopyTo(t.P("src", "missing.txt"), dst, t.P("copy4.txt")));

				// Neither side hands out a stream: the copy goes through memory.
				NoStreamDiskFileSystem a = new NoStreamDiskFileSystem(), b = new NoStreamDiskFileSystem();
				Assert.Equal(3, a.CopyTo(t.P("src", "a.txt"), b, t.P("copy5.txt")));
				Assert.Equal(3, b.CopyFrom(a, t.P("src", "sub", "c.txt"), t.P("copy6.txt")));
				Assert.Equal("ccc", File.ReadAllText(t.P("copy6.txt")));
			}
		}

		[Fact]
		public void MultiThreadedTransferRaisesThreadEvents()
		{
			using (IoTemp t = Tree())
			{
				// Adds 20 files of 0 to 19 bytes, so the work can be spread over three threads.
				for (int i = 0; i < 20; i++)
					t.Write("src/many/f" + i + ".dat", new string('x', i));
				DiskFileSystem src = new DiskFileSystem(), dst = new DiskFileSystem();
				int threadEvents = 0;
				Exception error = null;
				ManualResetEvent done = new ManualResetEvent(false);
				// ThreadCompleted is raised from the workers, so the count uses Interlocked and
				// any last exception is kept to assert on later.
				src.ThreadCompleted += delegate(object s, ThreadCompletedEventArgs e) { Interlocked.Increment(ref threadEvents); if (e.LastException != null) error = e.LastException; };
				src.ThreadsCompleted += delegate(object s, ThreadsCompletedEventArgs e) { done.Set(); };

				// The test does not rely on this call having finished; it waits for
				// ThreadsCompleted before checking the destination.
				SourceDestinationFileSystemsPair[] pairs = FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("dst"), new TransferOptions(), 3, false);

				Assert.True(done.WaitOne(30000), "ThreadsCompleted not raised");
				Assert.Null(error);
				// One pair and one ThreadCompleted event are expected for each requested thread,
				// here 3.
				Assert.Equal(3, pairs.Length);
				Assert.Equal(3, threadEvents);
				Assert.Equal(20, Directory.GetFiles(t.P("dst", "many")).Length);
				Assert.Equal("dddd", File.ReadAllText(t.P("dst", "sub", "deep", "d.txt")));
			}
		}

		[Fact]
		public void CancelFromProgressStopsTheTransfer()
		{
			using (IoTemp t = Tree())
			{
				DiskFileSystem src = new DiskFileSystem(), dst = new DiskFileSystem();
				// Progress on the destination cancels once the folder structure is built, so the
				// transfer stops before any file is copied.
				FileSystemProgressEventHandler cancel = delegate(object s, FileSystemProgressEventArgs e) { if (e.State == TransferState.DirectoryStructureBuilt) dst.Cancel(); };
				dst.Progress += cancel;
				FileOperationException x = Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("dst"), new TransferOptions()));
				// The cancellation is reported with the OperationCanceled status, and afterwards
				// the flag is cleared. That lets the next transfer on the same dst run to the end
				// once the handler is removed.
				Assert.Equal(FileOperationExceptionStatus.OperationCanceled, x.Status);
				Assert.False(dst.IsCanceling());
				dst.Progress -= cancel;
				FileSystem.TransferFiles(src, t.P("src"), (IFileInfo[])null, dst, t.P("dst"), new TransferOptions());
				Assert.True(File.Exists(t.P("dst", "a.txt")));
			}
		}
	}
}
