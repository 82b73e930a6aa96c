using System;
using System.IO;
using Dalratra.IO;

namespace Dalratra.Tests.IO
{
	/// <summary>A temp folder for one test, deleted on Dispose.</summary>
	internal sealed class IoTemp : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "dalratra-io-" + Guid.NewGuid().ToString("N"));

		public IoTemp() { Directory.CreateDirectory(Root); }

		public string P(params string[] parts)
		{
			string p = Root;
			foreach (string part in parts) p = Path.Combine(p, part);
			return p;
		}

		/// <summary>Writes a file (creating its folder) and returns its full path.</summary>
		public string Write(string relative, string content)
		{
			string p = P(relative.Split('/'));
			Directory.CreateDirectory(Path.GetDirectoryName(p));
			File.WriteAllText(p, content);
			return p;
		}

		public void Dispose()
		{
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}

		public static DiskFileInfo Info(string path)
		{
			return Directory.Exists(path) ? new DiskFileInfo(new DirectoryInfo(path)) : new DiskFileInfo(new FileInfo(path));
		}
	}
}
