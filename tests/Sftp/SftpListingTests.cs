/*
 * Checks the listing and path queries of SftpFileSystem against a folder that
 * SftpServer.WithFolder passes to the test. The test uploads two small files, makes a subfolder
 * and, when the folder is visible locally, adds a symbolic link through the ln command. It then
 * compares the full listing with the name-only, raw-name and masked listings, checks the
 * existence, length and time queries, and moves the current directory around. Every expected count
 * depends on whether the link was made, so the test passes either way.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Dalratra.IO;
using Dalratra.Net;
using Xunit;

namespace Dalratra.Tests.Sftp
{
	[Collection("Sftp")]
	public class SftpListingTests
	{
		/// <summary>
		/// The content's ASCII bytes go up unchanged, so the file length equals the string length:
		/// "12345" gives the 5 that is checked below.
		/// </summary>
		static void Put(SftpFileSystem fs, string remotePath, string content)
		{
			fs.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes(content)), remotePath, 0, -1);
		}

		[Fact]
		public void ListInfoExistsLengthTimeDirectoryAndSymlink()
		{
			SftpServer.WithFolder((fs, folder) =>
			{
				Put(fs, folder + "/a.txt", "12345");
				Put(fs, folder + "/b.log", "xy");
				fs.CreateDirectory(folder + "/sub");

				// On this machine the server's files are local: add a symbolic link to a.txt.
				bool link = Directory.Exists(folder) && Process.Start("ln", "-s a.txt " + folder + "/link").WaitForExit(10000);

				int listed = 0;
				// Listing fires once per entry, so the counter must end equal to the collection's
				// count.
				fs.Listing += (s, e) => listed++;
				IFileInfoCollection all = fs.ListDirectory(folder);
				// With the link the entries are a.txt, b.log, link and sub. Without it, only the
				// first two files and sub.
				Assert.Equal(link ? 4 : 3, all.Count);
				Assert.Equal(all.Count, listed);
				SftpFileInfo a = ((SftpFileInfoCollection)all)["a.txt"];
				Assert.True(a.IsFile);
				Assert.Equal(5, a.Length);
				Assert.Equal(folder + "/a.txt", a.FullName);
				Assert.StartsWith("-rw", a.LongName);
				Assert.True(((SftpFileInfoCollection)all)["sub"].IsDirectory);

				string[] names = link ? new[] { "a.txt", "b.log", "link", "sub" } : new[] { "a.txt", "b.log", "sub" };
				// The server's order is not assumed. An ordinal sort puts the names in the order
				// of the expected array.
				Assert.Equal(names, fs.ListName(folder).OrderBy(n => n, StringComparer.Ordinal));
				Assert.Equal(all.Count, fs.ListRawName(folder).Length);
				Assert.Single(fs.ListDirectory(folder, new NameSearchCondition("*.txt")));
				// With the third argument true, the same mask yields two entries, against the
				// single a.txt match without it.
				Assert.Equal(2, fs.ListDirectory(folder, new NameSearchCondition("*.txt"), true).Count);

				Assert.True(fs.FileExists(folder + "/a.txt"));
				Assert.False(fs.FileExists(folder + "/sub"));
				Assert.False(fs.FileExists(folder + "/none"));
				Assert.True(fs.DirectoryExists(folder + "/sub"));
				Assert.False(fs.DirectoryExists(folder + "/a.txt"));
				Assert.Equal(2, fs.GetFileLength(folder + "/b.log"));
				// A wide ten-minute window lets the check pass despite small clock differences
				// between client and server.
				Assert.True(Math.Abs((fs.GetLastWriteTime(folder + "/a.txt") - DateTime.Now).TotalMinutes) < 10);
				SftpException missing = Assert.Throws<SftpException>(() => fs.GetFileLength(folder + "/none"));
				Assert.Equal(SftpErrorCode.NoSuchFile, missing.Code);

				// Relative paths follow the current directory.
				fs.SetCurrentDirectory(folder);
				Assert.Equal(folder, fs.GetCurrentDirectory());
				// With no argument, ListDirectory lists the current directory set just above.
				Assert.Equal(all.Count, fs.ListDirectory().Count);
				Assert.Equal(5, fs.GetFileLength("a.txt"));
				fs.SetCurrentDirectory("sub");
				Assert.Equal(folder + "/sub", fs.GetCurrentDirectory());
				fs.SetCurrentDirectory("..");
				Assert.Equal(folder, fs.GetCurrentDirectory());
				// The current directory cannot be set to a file or to a missing path. Both calls
				// throw.
				Assert.Throws<SftpException>(() => fs.SetCurrentDirectory("a.txt"));
				Assert.Throws<SftpException>(() => fs.SetCurrentDirectory("none"));

				// GetSymlinkPath returns the resolved path, so "sub/.." folds back to the folder
				// itself.
				Assert.Equal(folder, fs.GetSymlinkPath(folder + "/sub/.."));
				if (link)
				{
					IFileInfo info = fs.GetFileInfo(folder + "/link");
					Assert.True(info.IsSymlink);
					Assert.StartsWith("l", ((SftpFileInfo)info).LongName);
					// The relative name resolves against the current directory, and the link
					// resolves to its target file, whose length is read through the link.
					Assert.Equal(folder + "/a.txt", fs.GetSymlinkPath("link"));
					Assert.Equal(5, fs.GetFileLength("link"));
				}
			});
		}
	}
}
