using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Dalratra.Licensing.Sftp;
using Dalratra.Net;
using Xunit;

namespace Dalratra.Tests.Sftp
{
	/// <summary>The local SSH test server (.ci/ssh-server.sh) and helpers for one test.</summary>
	internal static class SftpServer
	{
		public static readonly string Host = Env("SSH_HOST", "127.0.0.1");
		public static readonly int Port = int.Parse(Env("SSH_PORT", "2222"));
		public static readonly string User = Env("SSH_USER", "sshtest");
		public static readonly string Password = Env("SSH_PASS", "sshtest");
		public static readonly string Key = Env("SSH_KEY", "/etc/ssh-test/sshtest_rsa");

		static string Env(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		/// <summary>Sets the licence manager's cached check result (test code only).</summary>
		public static void SetLicence(int result)
		{
			typeof(DalratraLicenseManager).GetField("keyCheckedResult", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, result);
		}

		public static SftpFileSystem Create()
		{
			SetLicence(1);
			SftpFileSystem fs = new SftpFileSystem();
			fs.Timeout = 15000;
			return fs;
		}

		public static SftpFileSystem Login()
		{
			SftpFileSystem fs = Create();
			fs.Connect(Host, Port);
			fs.Authenticate(User, Password);
			return fs;
		}

		/// <summary>Makes a fresh remote folder under the home directory and returns its path.</summary>
		public static string NewFolder(SftpFileSystem fs)
		{
			string path = fs.CombinePath(fs.GetCurrentDirectory(), "t" + Guid.NewGuid().ToString("N").Substring(0, 12));
			fs.CreateDirectory(path);
			return path;
		}

		/// <summary>Runs a test body on its own thread so that a stuck call fails the test instead of hanging.</summary>
		public static void Run(Action body)
		{
			Exception error = null;
			Thread thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
			thread.IsBackground = true;
			thread.Start();
			Assert.True(thread.Join(120000), "test did not finish within 2 minutes");
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Logs in, makes a fresh remote folder, runs the body, then removes the folder and disconnects.</summary>
		public static void WithFolder(Action<SftpFileSystem, string> body)
		{
			Run(() =>
			{
				SftpFileSystem fs = Login();
				try
				{
					string folder = NewFolder(fs);
					try { body(fs, folder); }
					finally { try { fs.DeleteDirectory(folder, true); } catch (Exception) { } }
				}
				finally
				{
					fs.Disconnect();
				}
			});
		}
	}

	/// <summary>A local temp folder, deleted on Dispose.</summary>
	internal sealed class LocalTemp : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "dalratra-sftp-" + Guid.NewGuid().ToString("N"));

		public LocalTemp() { Directory.CreateDirectory(Root); }

		public string P(string relative) { return Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar)); }

		public string Write(string relative, string content)
		{
			string p = P(relative);
			Directory.CreateDirectory(Path.GetDirectoryName(p));
			File.WriteAllText(p, content);
			return p;
		}

		public void Dispose()
		{
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}
}
