/*
 * Tests DiskFileSystem on a temporary folder from IoTemp. It covers listing with and without
 * masks, existence and info queries, timestamps, renames, the current directory, masked and full
 * deletes, byte-range copies between files and streams, path checks and directory sizes. The Names
 * helper turns a listing into an ordinally sorted list, so comparisons do not depend on the order
 * the disk returns. A stream that returns short reads checks that copying keeps going until the
 * requested length or the end of the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalratra.IO;
using Xunit;

namespace Dalratra.Tests.IO
{
	public class DiskFileSystemTests
	{
		/// <summary>
		/// Ordinal sorting gives the same order under every culture, e.g. "a.txt", "b.log", "sub".
		/// </summary>
		static List<string> Names(IFileInfoCollection list)
		{
			List<string> names = new List<string>();
			foreach (IFileInfo f in list) names.Add(f.Name);
			names.Sort(StringComparer.Ordinal);
			return names;
		}

		[Fact]
		public void ListCreateRenameInfoAndDelete()
		{
			using (IoTemp t = new IoTemp())
			{
				DiskFileSystem fs = new DiskFileSystem();
				fs.CreateDirectory(t.P("sub"));
				t.Write("a.txt", "12345");
				t.Write("b.log", "x");
				t.Write("sub/c.txt", "abc");
				t.Write("sub/d.tmp", "abc");

				Assert.Equal(new[] { "a.txt", "b.log", "sub" }, Names(fs.ListDirectory(t.Root)).ToArray());
				Assert.Equal(new[] { "a.txt" }, Names(fs.ListDirectory(t.Root, new NameSearchCondition("*.txt"))).ToArray());
				// Passing true keeps folders in the result even though "sub" does not match
				// "*.txt".
				Assert.Equal(new[] { "a.txt", "sub" }, Names(fs.ListDirectory(t.Root, new NameSearchCondition("*.txt"), true)).ToArray());

				Assert.True(fs.FileExists(t.P("a.txt")));
				Assert.False(fs.FileExists(t.P("sub")));
				Assert.True(fs.DirectoryExists(t.P("sub")));
				Assert.Equal(5, fs.GetFileLength(t.P("a.txt")));
				IFileInfo info = fs.GetFileInfo(t.P("a.txt"));
				Assert.True(info.IsFile);
				Assert.Equal(5, info.Length);
				Assert.True(fs.GetFileInfo(t.P("sub")).IsDirectory);
				// GetFileInfo returns null for a missing path.
				Assert.Null(fs.GetFileInfo(t.P("missing")));

				DateTime when = new DateTime(2020, 5, 6, 7, 8, 9);
				fs.SetLastWriteTime(t.P("a.txt"), when);
				Assert.Equal(when, fs.GetLastWriteTime(t.P("a.txt")));

				fs.Rename(t.P("a.txt"), t.P("renamed.txt"));
				Assert.True(fs.FileExists(t.P("renamed.txt")));
				fs.Rename(t.P("sub"), t.P("sub2"));
				Assert.True(fs.DirectoryExists(t.P("sub2")));

				string old = fs.GetCurrentDirectory();
				// The old current directory is restored in finally, so a failed assertion does not
				// leave it inside a folder that is deleted at the end.
				try
				{
					fs.SetCurrentDirectory(t.P("sub2"));
					Assert.Equal(Path.GetFullPath(t.P("sub2")), fs.GetCurrentDirectory());
					Assert.Equal(new[] { "c.txt", "d.tmp" }, Names(fs.ListDirectory()).ToArray());
					// Begin given only a state object lists the current directory and must return
					// the same two files as the synchronous call.
					Assert.Equal(new[] { "c.txt", "d.tmp" }, Names(fs.EndListDirectory(fs.BeginListDirectory((object)"s"))).ToArray());
				}
				finally { fs.SetCurrentDirectory(old); }

				// A mask deletes only the matching files and keeps the folder that still has some.
				fs.DeleteDirectory(t.P("sub2"), true, "*.tmp");
				Assert.Equal(new[] { "c.txt" }, Names(fs.ListDirectory(t.P("sub2"))).ToArray());

				fs.DeleteFile(t.P("b.log"));
				Assert.False(fs.FileExists(t.P("b.log")));

				fs.DeleteDirectory(t.Root, true);
				Assert.False(Directory.Exists(t.Root));
			}
		}

		/// <summary>A stream that hands out at most 100 bytes a read, as a socket or pipe may.</summary>
		class TrickleStream : MemoryStream
		{
			public TrickleStream(byte[] data) : base(data) { }
			/// <summary>
			/// Math.Min caps each read at 100 bytes, so copying the 20000-byte buffer takes 200
			/// reads.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 100)); }
		}

		[Fact]
		public void TransferDataKeepsToLengthOffsetAndShortReads()
		{
			using (IoTemp t = new IoTemp())
			{
				DiskFileSystem fs = new DiskFileSystem();
				byte[] data = new byte[20000];
				// The bytes vary with position, so data copied from the wrong offset shows up in
				// the comparisons below.
				for (int i = 0; i < data.Length; i++) data[i] = (byte)(i % 251);
				File.WriteAllBytes(t.P("big.bin"), data);

				// A range of 10000 bytes copies those 10000 bytes, either way.
				MemoryStream range = new MemoryStream();
				// From the 20000-byte file, 10000 bytes starting at offset 5 are copied, so the
				// first byte out equals data[5].
				Assert.Equal(10000, fs.TransferDataFromFileToStream(t.P("big.bin"), data.Length, 5, null, null, range, 10000));
				Assert.Equal(10000, range.Length);
				Assert.Equal(data[5], range.ToArray()[0]);
				Assert.Equal(10000, fs.TransferDataFromStreamToFile(null, null, new MemoryStream(data), 0, t.P("range.bin"), 0, 10000));
				Assert.Equal(10000, new FileInfo(t.P("range.bin")).Length);

				// The bytes go to the destination offset; short reads do not end the copy.
				t.Write("resume.txt", "0123456789");
				// The bytes 97 and 98 ('a' and 'b') replace positions 5 and 6, so "0123456789"
				// becomes "01234ab789" and the rest of the file stays.
				fs.TransferDataFromStreamToFile(null, null, new MemoryStream(new byte[] { 97, 98 }), 0, t.P("resume.txt"), 5, 2);
				Assert.Equal("01234ab789", File.ReadAllText(t.P("resume.txt")));
				fs.TransferDataFromStreamToFile(null, null, new TrickleStream(data), 0, t.P("trickle1.bin"), 0, data.Length);
				// Both overloads must copy all 20000 bytes even though each read returns at most
				// 100.
				fs.TransferDataFromStreamToFile(new TrickleStream(data), t.P("trickle2.bin"));
				Assert.Equal(data, File.ReadAllBytes(t.P("trickle1.bin")));
				Assert.Equal(data, File.ReadAllBytes(t.P("trickle2.bin")));
			}
		}

		[Fact]
		public void BadPathsAreRefused()
		{
			using (IoTemp t = new IoTemp())
			{
				DiskFileSystem fs = new DiskFileSystem();
				Assert.Throws<ArgumentNullException>(() => fs.DeleteDirectory(null, true));
				Assert.Throws<ArgumentNullException>(() => fs.GetDirectorySize(null));
				Assert.Throws<DirectoryNotFoundException>(() => fs.ListDirectory(t.P("missing")));
				// A missing folder is reported, not silently ignored.
				Assert.Throws<DirectoryNotFoundException>(() => fs.DeleteDirectory(t.P("missing"), true));
				t.Write("sub/keep.txt", "x");
				// Without the recursive flag, a folder that still holds a file is not deleted and
				// IOException is thrown.
				Assert.Throws<IOException>(() => fs.DeleteDirectory(t.P("sub")));
			}
		}

		[Fact]
		public void DirectorySizeCountsFilesRecursivelyAndByMask()
		{
			using (IoTemp t = new IoTemp())
			{
				DiskFileSystem fs = new DiskFileSystem();
				t.Write("a.txt", new string('a', 10));
				t.Write("b.log", new string('b', 5));
				t.Write("sub/c.txt", new string('c', 20));
				t.Write("sub/deep/d.log", new string('d', 7));

				// The default counts subfolders, so all four files add up: 10 + 5 + 20 + 7 = 42.
				Assert.Equal(42, fs.GetDirectorySize(t.Root));
				// Without recursion only the top-level files count: 10 + 5 = 15.
				Assert.Equal(15, fs.GetDirectorySize(t.Root, false));
				// The *.txt mask keeps a.txt 10 and sub/c.txt 20, giving 30.
				Assert.Equal(30, fs.GetDirectorySize(t.Root, true, "*.txt"));
				// Under sub only d.log, at 7 bytes, falls in the 0 to 9 size range; c.txt, at 20,
				// does not.
				Assert.Equal(7, fs.GetDirectorySize(t.P("sub"), true, new SizeSearchCondition(0, 9)));
				Assert.Throws<DirectoryNotFoundException>(() => fs.GetDirectorySize(t.P("missing")));
			}
		}
	}
}
