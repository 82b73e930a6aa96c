using System;
using System.IO;
using System.Reflection;
using Dalratra.Net;
using Dalratra.Security;

namespace Dalratra.Tests.Ftp
{
	/// <summary>
	/// Settings of the local test FTP server (env vars with defaults) and a connected FtpFileSystem
	/// working in its own fresh remote folder. Each test disposes it.
	/// </summary>
	public abstract class FtpTestBase : IDisposable
	{
		public static readonly string Host = Env("FTP_HOST", "127.0.0.1");
		public static readonly int Port = int.Parse(Env("FTP_PORT", "2121"));
		public static readonly int ImplicitPort = int.Parse(Env("FTP_IMPLICIT_PORT", "9990"));
		public static readonly string User = Env("FTP_USER", "ftptest");
		public static readonly string Pass = Env("FTP_PASS", "ftptest");

		protected FtpFileSystem Ftp;
		protected string Folder;
		protected readonly string Local = Path.Combine(Path.GetTempPath(), "ftpt-" + Guid.NewGuid().ToString("N"));

		private static string Env(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		/// <summary>
		/// Test code only: sets the licence manager's cached result to "checked and valid".
		/// </summary>
		public static FtpFileSystem NewFtp()
		{
			typeof(Dalratra.Licensing.Ftp.DalratraLicenseManager)
				.GetField("keyCheckedResult", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
			FtpFileSystem ftp = new FtpFileSystem();
			ftp.Timeout = 15000;
			return ftp;
		}

		/// <summary>
		/// Connects, logs in (accepting the test server's self-signed certificate) and changes to
		/// a new empty remote folder.
		/// </summary>
		protected FtpFileSystem Open(SecurityMode mode = SecurityMode.None)
		{
			Ftp = NewFtp();
			Ftp.CertificateReceived += delegate(object s, CertificateReceivedEventArgs e) { e.Accept = true; };
			Ftp.Connect(Host, mode == SecurityMode.Implicit ? ImplicitPort : Port, mode);
			Ftp.Authenticate(User, Pass);
			Folder = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
			Ftp.CreateDirectory(Folder);
			Ftp.SetCurrentDirectory(Folder);
			Directory.CreateDirectory(Local);
			return Ftp;
		}

		protected string LocalFile(string name, string content)
		{
			string path = Path.Combine(Local, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		protected string Upload(string name, string content)
		{
			Ftp.UploadFile(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(content)), name);
			return name;
		}

		protected string Download(string name)
		{
			MemoryStream data = new MemoryStream();
			Ftp.DownloadFile(name, data);
			return System.Text.Encoding.ASCII.GetString(data.ToArray());
		}

		public virtual void Dispose()
		{
			if (Ftp != null)
			{
				try
				{
					if (Ftp.IsConnected && Folder != null)
					{
						Ftp.SetCurrentDirectory("..");
						Ftp.DeleteDirectory(Folder, true);
					}
					Ftp.Disconnect();
				}
				catch
				{
				}
				Ftp.Dispose();
			}
			if (Directory.Exists(Local))
				Directory.Delete(Local, true);
		}
	}
}
