/*
 * Tests QuickSynchronize, which makes one disk folder mirror another, using a temporary tree that
 * Pair fills with differing contents in "one" and "two". Each test picks a comparer and a master
 * side, runs the sync, and then calls AssertMirrored to check that the other side matches. The
 * second test also reuses the tree to check how bad arguments are refused.
 */
using System;
using System.IO;
using Dalratra.IO;
using Dalratra.XFileSync;
using Xunit;

namespace Dalratra.Tests.IO
{
	public class QuickSyncTests
	{
		/// <summary>
		/// Both sides hold an identical same.txt. Side "one" has a 5-byte a.txt and sub/c.txt, and
		/// side "two" has a 3-byte a.txt, extra.txt and oldsub/x.txt. Whichever side is master, the
		/// copy must both gain and lose files to match it.
		/// </summary>
		static IoTemp Pair()
		{
			IoTemp t = new IoTemp();
			t.Write("one/a.txt", "new a");
			t.Write("one/same.txt", "same");
			t.Write("one/sub/c.txt", "ccc");
			t.Write("two/same.txt", "same");
			t.Write("two/a.txt", "old");
			t.Write("two/extra.txt", "extra");
			t.Write("two/oldsub/x.txt", "x");
			return t;
		}

		/// <summary>
		/// Passes only if a.txt has the same content on both sides, both trees hold the same number
		/// of files, and the last-write times of a.txt are within one second. The copy must
		/// therefore carry the master's time, not the time of the copy.
		/// </summary>
		static void AssertMirrored(string master, string copy)
		{
			Assert.Equal(File.ReadAllText(Path.Combine(master, "a.txt")), File.ReadAllText(Path.Combine(copy, "a.txt")));
			Assert.Equal(Directory.GetFiles(master, "*", SearchOption.AllDirectories).Length, Directory.GetFiles(copy, "*", SearchOption.AllDirectories).Length);
			TimeSpan skew = File.GetLastWriteTime(Path.Combine(master, "a.txt")) - File.GetLastWriteTime(Path.Combine(copy, "a.txt"));
			Assert.True(Math.Abs(skew.TotalSeconds) < 1);
		}

		[Fact]
		public void SourceAsMaster()
		{
			using (IoTemp t = Pair())
			{
				QuickSyncOptions options = new QuickSyncOptions();
				// A size-only comparer still sees a.txt as changed, because its 5 bytes differ
				// from the 3 bytes on the other side.
				options.Comparer = FileSystem.FileSizeComparer;
				// An old time set on the master lets AssertMirrored show that the time, not only
				// the content, reached "two".
				File.SetLastWriteTime(t.P("one", "a.txt"), new DateTime(2010, 1, 2, 3, 4, 5));
				// Passing true makes the calling side's path "one" the master, so extra.txt and
				// oldsub on "two" must be removed.
				new DiskFileSystem().QuickSynchronize(new DiskFileSystem(), t.P("one"), t.P("two"), true, options);

				AssertMirrored(t.P("one"), t.P("two"));
				Assert.Equal("ccc", File.ReadAllText(t.P("two", "sub", "c.txt")));
				Assert.False(File.Exists(t.P("two", "extra.txt")));
				Assert.False(Directory.Exists(t.P("two", "oldsub")));
				Assert.True(File.Exists(t.P("one", "a.txt")));
			}
		}

		[Fact]
		public void DestinationAsMasterAndBadArguments()
		{
			using (IoTemp t = Pair())
			{
				QuickSyncOptions options = new QuickSyncOptions();
				options.Comparer = FileSystem.FileContentComparer;
				// Passing false makes the second path "two" the master, so "one" is brought back
				// to the old content and loses sub.
				FileSystem.QuickSynchronize(new DiskFileSystem(), new DiskFileSystem(), t.P("one"), t.P("two"), false, options);

				AssertMirrored(t.P("two"), t.P("one"));
				Assert.Equal("old", File.ReadAllText(t.P("one", "a.txt")));
				Assert.Equal("x", File.ReadAllText(t.P("one", "oldsub", "x.txt")));
				Assert.False(Directory.Exists(t.P("one", "sub")));

				DiskFileSystem fs = new DiskFileSystem();
				// A null options object or a null path gives ArgumentNullException, and a missing
				// source folder gives DirectoryNotFoundException.
				Assert.Throws<ArgumentNullException>(() => fs.QuickSynchronize(fs, t.P("one"), t.P("two"), true, null));
				Assert.Throws<ArgumentNullException>(() => fs.QuickSynchronize(fs, null, t.P("two"), true, options));
				Assert.Throws<DirectoryNotFoundException>(() => fs.QuickSynchronize(fs, t.P("missing"), t.P("two"), true, options));
				// With valid paths but no comparer, the call fails as a FileOperationException
				// whose status is InvalidOperation.
				options.Comparer = null;
				FileOperationException x = Assert.Throws<FileOperationException>(() => fs.QuickSynchronize(fs, t.P("one"), t.P("two"), true, options));
				Assert.Equal(FileOperationExceptionStatus.InvalidOperation, x.Status);
			}
		}
	}
}
