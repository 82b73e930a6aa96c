using System;
using System.Collections.Generic;
using System.IO;

namespace Dalratra.IO
{
	/// <summary>
	/// Orders <see cref="IFileInfo"/> objects by <see cref="IFileInfo.Length"/>.
	/// </summary>
	internal class FileSizeComparerImpl : IComparer<IFileInfo>
	{
		public int Compare(IFileInfo x, IFileInfo y)
		{
			if (x == null || y == null)
				return (x == null ? 0 : 1) - (y == null ? 0 : 1);
			return x.Length.CompareTo(y.Length);
		}
	}

	/// <summary>
	/// Orders <see cref="IFileInfo"/> objects by <see cref="IFileInfo.Name"/> (ordinal).
	/// </summary>
	internal class FileNameComparerImpl : IComparer<IFileInfo>
	{
		public int Compare(IFileInfo x, IFileInfo y)
		{
			if (x == null || y == null)
				return (x == null ? 0 : 1) - (y == null ? 0 : 1);
			return string.CompareOrdinal(x.Name, y.Name);
		}
	}

	/// <summary>
	/// Orders <see cref="IFileInfo"/> objects by <see cref="IFileInfo.LastWriteTime"/>.
	/// </summary>
	internal class FileLastWriteTimeComparerImpl : IComparer<IFileInfo>
	{
		public int Compare(IFileInfo x, IFileInfo y)
		{
			if (x == null || y == null)
				return (x == null ? 0 : 1) - (y == null ? 0 : 1);
			return x.LastWriteTime.CompareTo(y.LastWriteTime);
		}
	}

	/// <summary>
	/// Orders <see cref="IFileInfo"/> objects by <see cref="IFileInfo.Attributes"/>.
	/// </summary>
	internal class FileAttributesComparerImpl : IComparer<IFileInfo>
	{
		public int Compare(IFileInfo x, IFileInfo y)
		{
			if (x == null || y == null)
				return (x == null ? 0 : 1) - (y == null ? 0 : 1);
			return ((int)x.Attributes).CompareTo((int)y.Attributes);
		}
	}

	/// <summary>
	/// Compares two files by size and then byte by byte, reading each through its own file system;
	/// returns 0 when the contents are equal.
	/// </summary>
	internal class FileContentComparerImpl : IComparer<IFileInfo>
	{
		public int Compare(IFileInfo x, IFileInfo y)
		{
			if (x == null || y == null)
				return (x == null ? 0 : 1) - (y == null ? 0 : 1);
			if (x.Length != y.Length || !x.IsFile || !y.IsFile)
				return x.Length.CompareTo(y.Length);

			Stream sx = x.FileSystem.GetStreamForReading(x.FullName);
			try
			{
				Stream sy = y.FileSystem.GetStreamForReading(y.FullName);
				try
				{
					byte[] bx = new byte[8192];
					byte[] by = new byte[8192];
					while (true)
					{
						int nx = ReadFull(sx, bx);
						int ny = ReadFull(sy, by);
						for (int i = 0; i < Math.Min(nx, ny); i++)
							if (bx[i] != by[i])
								return bx[i].CompareTo(by[i]);
						if (nx != ny)
							return nx.CompareTo(ny);
						if (nx == 0)
							return 0;
					}
				}
				finally
				{
					sy.Close();
				}
			}
			finally
			{
				sx.Close();
			}
		}

		private static int ReadFull(Stream stream, byte[] buffer)
		{
			int total = 0;
			int read;
			while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
				total += read;
			return total;
		}
	}
}
