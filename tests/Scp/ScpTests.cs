/*
 * Tests ScpFileSystem against a real SSH server whose settings come from the environment. Each
 * call goes through a MethodInfo taken from ScpMethodCache and the Call helper. The constructor
 * makes a unique local temp folder and creates a remote folder through a separate SshClient shell,
 * and Dispose removes both. Every test body runs inside Run so that it is bounded in time, and the
 * licence state is written by reflection before each ScpFileSystem is built.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Dalratra.IO;
using Dalratra.Net;
using Renci.SshNet;
using Xunit;

namespace Dalratra.Tests.Scp
{
	/// <summary>
	/// ScpFileSystem against the local sshd (.ci/ssh-server.sh), called through ScpMethodCache's
	/// lookups. One class, so the tests (which set the licence state) run one after another.
	/// </summary>
	public class ScpTests : IDisposable
	{
		/// <summary>
		/// Each setting is read from an environment variable and falls back to a built-in default
		/// when unset or empty.
		/// </summary>
		static readonly string Host = Env("SSH_HOST", "127.0.0.1");
		static readonly int Port = int.Parse(Env("SSH_PORT", "2222"));
		static readonly string User = Env("SSH_USER", "sshtest");
		static readonly string Password = Env("SSH_PASS", "sshtest");
		static readonly string Key = Env("SSH_KEY", "/etc/ssh-test/sshtest_rsa");

		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets fresh local and remote
		/// folders.
		/// </summary>
		readonly string local = Path.Combine(Path.GetTempPath(), "scp" + Guid.NewGuid().ToString("N"));
		readonly string remote = "scp" + Guid.NewGuid().ToString("N").Substring(0, 12);
		/// <summary>
		/// A separate SSH session used to prepare and inspect the remote folder apart from the
		/// system under test.
		/// </summary>
		readonly SshClient shell;

		public ScpTests()
		{
			Directory.CreateDirectory(local);
			shell = new SshClient(Host, Port, User, Password);
			shell.Connect();
			shell.RunCommand("mkdir " + remote);
		}

		public void Dispose()
		{
			shell.RunCommand("rm -rf " + remote);
			shell.Dispose();
			Directory.Delete(local, true);
		}

		static string Env(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		/// <summary>Sets the Scp licence manager's cached result (test code only).</summary>
		static void SetLicence(int state)
		{
			// Writes the private static field "state" of the licence manager; every ScpFileSystem
			// built afterwards sees the new value.
			typeof(Dalratra.Licensing.Scp.DalratraLicenseManager).GetField("state", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, state);
		}

		/// <summary>
		/// A null method means a lookup in ScpMethodCache found no match. The inner exception of a
		/// TargetInvocationException is rethrown with its own stack, so Assert.Throws sees the real
		/// exception type.
		/// </summary>
		static object Call(MethodInfo method, ScpFileSystem fs, params object[] args)
		{
			Assert.NotNull(method);
			try
			{
				return method.Invoke(fs, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				// Throw never returns; the bare throw only gives the catch block an ending the
				// language accepts.
				throw;
			}
		}

		static ScpFileSystem Login()
		{
			SetLicence(1);
			ScpFileSystem fs = new ScpFileSystem();
			Call(ScpMethodCache.ConnectMethod, fs, Host, Port);
			Call(ScpMethodCache.AuthenticateWithCredentialsMethod, fs, User, Password, null, null);
			return fs;
		}

		/// <summary>Runs the body on its own thread so that a stuck call fails instead of hanging.</summary>
		static void Run(Action body)
		{
			Exception error = null;
			// The body's exception is caught on the worker thread and rethrown on the test thread
			// after Join. A background thread that is still stuck cannot keep the process alive.
			Thread thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
			thread.IsBackground = true;
			thread.Start();
			Assert.True(thread.Join(60000), "timed out");
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		string RemoteTree(string dir)
		{
			// find prints entries as "./name"; Substring(2) removes that prefix, and sorting makes
			// the joined list stable, for example "sub,sub/deep".
			string[] lines = shell.RunCommand("cd " + dir + " && find . -mindepth 1 | sort").Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			return string.Join(",", lines.Select(l => l.Substring(2)));
		}

		[Fact]
		public void ConnectAndAuthenticateWithPasswordAndKey()
		{
			Run(() =>
			{
				ScpFileSystem fs = Login();
				Call(ScpMethodCache.DisconnectMethod, fs);

				Call(ScpMethodCache.ConnectMethod, fs, Host, Port);
				Call(ScpMethodCache.AuthenticateWithKeyMethod, fs, User, Key, null);
				// Uploading an empty stream creates the remote file and reports 0 bytes.
				Assert.Equal(0L, Call(ScpMethodCache.UploadFileFromStreamMethod, fs, new MemoryStream(), remote + "/empty"));
				Call(ScpMethodCache.DisconnectMethod, fs);
			});
		}

		[Fact]
		public void AuthenticateRefusesMissingOrWrongCredentials()
		{
			Run(() =>
			{
				SetLicence(1);
				ScpFileSystem fs = new ScpFileSystem();
				// Authenticating before connecting, connecting twice, or uploading before login
				// are all refused with InvalidOperationException.
				Assert.Throws<InvalidOperationException>(() => Call(ScpMethodCache.AuthenticateWithCredentialsMethod, fs, User, Password, null, null));
				Call(ScpMethodCache.ConnectMethod, fs, Host, Port);
				Assert.Throws<InvalidOperationException>(() => Call(ScpMethodCache.ConnectMethod, fs, Host, Port));
				Assert.Throws<InvalidOperationException>(() => Call(ScpMethodCache.UploadFileFromPathMethod, fs, Key, remote + "/x"));
				// Calling the key login with a null key path is refused before any server
				// exchange.
				ArgumentException missing = Assert.Throws<ArgumentException>(() => Call(ScpMethodCache.AuthenticateWithKeyMethod, fs, User, null, null));
				Assert.Equal("Either private key or password must be specified.", missing.Message);

				// A wrong password surfaces as ScpException wrapping the SshException raised
				// underneath.
				ScpException wrong = Assert.Throws<ScpException>(() => Call(ScpMethodCache.AuthenticateWithCredentialsMethod, fs, User, "wrong", null, null));
				Assert.IsType<SshException>(wrong.InnerException);
				// A failed login ends the connection.
				Assert.Throws<InvalidOperationException>(() => Call(ScpMethodCache.AuthenticateWithCredentialsMethod, fs, User, Password, null, null));
			});
		}

		[Fact]
		public void ConnectionRefusedAndLicence()
		{
			Run(() =>
			{
				SetLicence(1);
				ScpFileSystem fs = new ScpFileSystem();
				// A closed port gives the ConnectionFailed status.
				ScpException refused = Assert.Throws<ScpException>(() => Call(ScpMethodCache.ConnectMethod, fs, Host, 1));
				Assert.Equal(ScpExceptionStatus.ConnectionFailed, refused.Status);

				// The constructor refuses under this licence state; the state is set back for the
				// tests that follow.
				SetLicence(-1);
				Assert.Throws<Dalratra.Licensing.Scp.DalratraLicenseException>(() => new ScpFileSystem());
				SetLicence(1);
			});
		}

		[Fact]
		public void UploadAndDownloadOneFile()
		{
			Run(() =>
			{
				byte[] data = new byte[100000];
				// A fixed seed makes the 100000 bytes the same on every run.
				new Random(5).NextBytes(data);
				string source = Path.Combine(local, "a.bin");
				File.WriteAllBytes(source, data);

				ScpFileSystem fs = Login();
				Assert.Equal(100000L, Call(ScpMethodCache.UploadFileFromPathMethod, fs, source, remote + "/a.bin"));
				Call(ScpMethodCache.UploadFileFromStreamMethod, fs, new MemoryStream(data), remote + "/b.bin");

				string target = Path.Combine(local, "a.copy");
				Assert.Equal(100000L, Call(ScpMethodCache.DownloadFileToPathMethod, fs, remote + "/a.bin", target));
				Assert.Equal(data, File.ReadAllBytes(target));
				MemoryStream copy = new MemoryStream();
				Call(ScpMethodCache.DownloadFileToStreamMethod, fs, remote + "/b.bin", copy);
				Assert.Equal(data, copy.ToArray());

				ScpException missing = Assert.Throws<ScpException>(() => Call(ScpMethodCache.DownloadFileToStreamMethod, fs, remote + "/none", new MemoryStream()));
				Assert.Equal(ScpExceptionStatus.OperationFailed, missing.Status);
				Assert.Contains("No such file", missing.Message);
				// A stream that cannot seek has no known length, so the stream upload refuses it.
				ArgumentException unknown = Assert.Throws<ArgumentException>(() => Call(ScpMethodCache.UploadFileFromStreamMethod, fs, new UnseekableStream(), remote + "/c.bin"));
				Assert.StartsWith("Unable to determine input stream length.", unknown.Message);
				Call(ScpMethodCache.DisconnectMethod, fs);
			});
		}

		[Fact]
		public void UploadFolderTrees()
		{
			Run(() =>
			{
				Directory.CreateDirectory(Path.Combine(local, "sub", "deep"));
				Directory.CreateDirectory(Path.Combine(local, "empty"));
				File.WriteAllText(Path.Combine(local, "one.txt"), "1");
				File.WriteAllText(Path.Combine(local, "two.log"), "2");
				File.WriteAllText(Path.Combine(local, "sub", "three.txt"), "3");
				File.WriteAllText(Path.Combine(local, "sub", "deep", "four.txt"), "4");

				ScpFileSystem fs = Login();
				// Default options copy everything, including the empty folder.
				Call(ScpMethodCache.UploadFilesWithOptionsMethod, fs, local, remote + "/all", new TransferOptions());
				Assert.Equal("empty,one.txt,sub,sub/deep,sub/deep/four.txt,sub/three.txt,two.log", RemoteTree(remote + "/all"));

				// The *.txt mask drops two.log, but the folders, even the empty one, are still
				// made.
				Call(ScpMethodCache.UploadFilesToDirectoryMethod, fs, local, remote + "/txt", "*.txt");
				Assert.Equal("empty,one.txt,sub,sub/deep,sub/deep/four.txt,sub/three.txt", RemoteTree(remote + "/txt"));

				TransferOptions flat = new TransferOptions(true, false, false, "*.*", FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
				// With these flat options, the listed folder sub contributes nothing and only
				// two.log arrives.
				Call(ScpMethodCache.UploadFilesFromArrayMethod, fs, local, new[] { "two.log", "sub" }, remote + "/names", flat);
				Assert.Equal("two.log", RemoteTree(remote + "/names"));

				TransferOptions noEmpty = new TransferOptions(true, true, false, "*.txt", FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
				// From the info list, the empty folder is not created, while sub is copied with
				// its *.txt files at every depth.
				IFileInfo[] infos = { DiskFileSystem.Default.GetFileInfo(Path.Combine(local, "sub")), DiskFileSystem.Default.GetFileInfo(Path.Combine(local, "empty")) };
				Call(ScpMethodCache.UploadFilesFromInfosMethod, fs, local, infos, remote + "/infos", noEmpty);
				Assert.Equal("sub,sub/deep,sub/deep/four.txt,sub/three.txt", RemoteTree(remote + "/infos"));
				Call(ScpMethodCache.DisconnectMethod, fs);
			});
		}

		/// <summary>A stream whose length is unknown.</summary>
		class UnseekableStream : MemoryStream
		{
			public override bool CanSeek
			{
				get { return false; }
			}
		}
	}
}
