/*
 * Tests SftpFileSystem connections through the SftpServer helper. The tests cover host-key checks,
 * password and key login, the order of state changes, refusal of a second Connect during or after
 * a first one, a session start against a socket that closes at once, argument checks, the licence
 * refusal, the reflected method table, and parsing of a version reply. Membership in the "Sftp"
 * collection keeps these tests from running in parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dalratra.IO;
using Dalratra.Licensing.Sftp;
using Dalratra.Net;
using Xunit;

namespace Dalratra.Tests.Sftp
{
	[Collection("Sftp")]
	public class SftpConnectTests
	{
		/// <summary>SHA-256 fingerprints of the test server's host keys, when its key folder is on this machine.</summary>
		static List<string> HostKeyFingerprints()
		{
			List<string> list = new List<string>();
			string dir = Environment.GetEnvironmentVariable("SSH_HOST_KEYS") ?? "/etc/ssh-test";
			if (!Directory.Exists(dir))
				return null;
			foreach (string file in Directory.GetFiles(dir, "ssh_host_*_key.pub"))
			{
				// The second space-separated field of a public key file is the base64 key blob
				// that gets hashed.
				byte[] blob = Convert.FromBase64String(File.ReadAllText(file).Split(' ')[1]);
				// The padding is trimmed so the string can equal seen.Fingerprint exactly, as the
				// assertion requires.
				list.Add(Convert.ToBase64String(SHA256.Create().ComputeHash(blob)).TrimEnd('='));
			}
			return list;
		}

		[Fact]
		public void ConnectChecksHostKeyAndLogsInWithPasswordOrKey()
		{
			SftpServer.Run(() =>
			{
				SftpFileSystem fs = SftpServer.Create();
				HostKeyVerifyingEventArgs seen = null;
				fs.HostKeyVerifying += (s, e) => seen = e;
				List<RemoteFileSystemState> states = new List<RemoteFileSystemState>();
				fs.StateChanged += (s, e) => states.Add(e.State);
				fs.Connect(SftpServer.Host, SftpServer.Port);
				Assert.True(fs.IsConnected);
				Assert.NotNull(seen);
				Assert.False(string.IsNullOrEmpty(seen.HostKeyType));
				List<string> fingerprints = HostKeyFingerprints();
				if (fingerprints != null)
					Assert.Contains(seen.Fingerprint, fingerprints);

				fs.Authenticate(SftpServer.User, SftpServer.Password);
				Assert.Equal(RemoteFileSystemState.Idle, fs.State);
				Assert.Equal(SftpServer.User, fs.UserName);
				Assert.StartsWith("/", fs.GetCurrentDirectory());
				Assert.True(fs.DirectoryExists(fs.GetCurrentDirectory()));
				fs.Disconnect();
				Assert.False(fs.IsConnected);
				Assert.Equal(RemoteFileSystemState.Disconnected, fs.State);
				// The full sequence of state changes, from Connecting through Connected and Idle
				// to Disconnected.
				Assert.Equal(new[] { RemoteFileSystemState.Connecting, RemoteFileSystemState.Connected, RemoteFileSystemState.Idle, RemoteFileSystemState.Disconnected }, states.ToArray());
				Assert.Throws<InvalidOperationException>(() => fs.GetCurrentDirectory());

				// The same instance connects again and logs in with the private key.
				fs.Connect(SftpServer.Host, SftpServer.Port);
				// A null password with a key path selects key login on the same, reconnected
				// instance.
				fs.Authenticate(SftpServer.User, null, SftpServer.Key, null);
				Assert.True(fs.DirectoryExists("."));
				fs.Disconnect();
			});
		}

		[Fact]
		public void RefusedHostKeyOrWrongPasswordFailWithSftpException()
		{
			SftpServer.Run(() =>
			{
				SftpFileSystem fs = SftpServer.Create();
				// Rejecting the host key fails Connect with ConnectionFailed and leaves the
				// instance disconnected.
				fs.HostKeyVerifying += (s, e) => e.Accept = false;
				SftpException refused = Assert.Throws<SftpException>(() => fs.Connect(SftpServer.Host, SftpServer.Port));
				Assert.Equal(SftpExceptionStatus.ConnectionFailed, refused.Status);
				Assert.False(fs.IsConnected);
				Assert.Equal(RemoteFileSystemState.Disconnected, fs.State);

				fs = SftpServer.Create();
				fs.Connect(SftpServer.Host, SftpServer.Port);
				// A wrong password drops the connection, so later calls are refused with
				// InvalidOperationException.
				Assert.Throws<SftpException>(() => fs.Authenticate(SftpServer.User, SftpServer.Password + "-wrong"));
				Assert.False(fs.IsConnected);
				Assert.Throws<InvalidOperationException>(() => fs.ListDirectory());

				// A closed port is a connection failure too.
				Assert.Throws<SftpException>(() => SftpServer.Create().Connect(SftpServer.Host, 1));
			});
		}

		[Fact]
		public void ConnectWhileConnectingOrConnectedIsRefusedAndKeepsTheSession()
		{
			SftpServer.Run(() =>
			{
				SftpFileSystem fs = SftpServer.Create();
				ManualResetEvent inHostKeyCheck = new ManualResetEvent(false);
				ManualResetEvent release = new ManualResetEvent(false);
				// The handler blocks the first Connect inside the host-key check, which holds it
				// in the Connecting state. The 30-second waits keep a failure from hanging.
				fs.HostKeyVerifying += (s, e) => { inHostKeyCheck.Set(); release.WaitOne(30000); };
				Exception error = null;
				Thread first = new Thread(() => { try { fs.Connect(SftpServer.Host, SftpServer.Port); } catch (Exception e) { error = e; } });
				first.Start();
				Assert.True(inHostKeyCheck.WaitOne(30000));

				// A second connect while the first is still running is refused and leaves it alone.
				Assert.Throws<InvalidOperationException>(() => fs.Connect(SftpServer.Host, SftpServer.Port));
				Assert.Throws<InvalidOperationException>(() => fs.Connect(SftpServer.Host, SftpServer.Port));
				Assert.Equal(RemoteFileSystemState.Connecting, fs.State);
				// Only after the refused attempts is the first Connect allowed to finish.
				release.Set();
				Assert.True(first.Join(30000));
				Assert.Null(error);
				Assert.True(fs.IsConnected);

				// Once connected, another connect is refused and the session stays up and usable.
				Assert.Throws<InvalidOperationException>(() => fs.Connect("localhost", 1));
				Assert.True(fs.IsConnected);
				Assert.Equal(new object[] { SftpServer.Host, SftpServer.Port }, fs.GetConnectionParameters());
				fs.Authenticate(SftpServer.User, SftpServer.Password);
				Assert.True(fs.DirectoryExists("."));
				fs.Disconnect();
			});
		}

		[Fact]
		public void FailedSessionStartLeavesTheInstanceUnconnected()
		{
			// The server end closes at once, so the SFTP session start fails; a second try is
			// not refused as already connected.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				SftpFileSystem fs = SftpServer.Create();
				for (int i = 0; i < 2; i++)
				{
					SessionChannel channel = new WebProxyEx().Connect();
					channel.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
					// The accept callback closes the socket at once, so the SFTP start on this
					// channel fails.
					listener.BeginAcceptSocket(ar => listener.EndAcceptSocket(ar).Close(), null);
					// Any failure except InvalidOperationException is accepted; the second pass
					// would be refused that way if the first had left the instance marked as
					// connected.
					Exception e = Assert.ThrowsAny<Exception>(() => fs.InitializeSession(channel));
					Assert.IsNotType<InvalidOperationException>(e);
					Assert.False(fs.IsConnected);
					Assert.Throws<InvalidOperationException>(() => fs.ListDirectory());
					channel.Close();
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void ConnectArgumentsAndLoginAreChecked()
		{
			SftpFileSystem fs = SftpServer.Create();
			// Ports out of range, blank or malformed host names, and a parameter array without a
			// port are refused; login and file calls before Connect are refused too.
			Assert.Throws<ArgumentOutOfRangeException>(() => fs.Connect("localhost", 0));
			Assert.Throws<ArgumentOutOfRangeException>(() => fs.Connect("localhost", 70000));
			Assert.Throws<ArgumentException>(() => fs.Connect("  ", 22));
			Assert.Throws<ArgumentException>(() => fs.Connect("bad host!", 22));
			Assert.Throws<ArgumentException>(() => fs.Connect(new object[] { "localhost" }));
			Assert.Throws<InvalidOperationException>(() => fs.Authenticate("user", "password"));
			Assert.Throws<InvalidOperationException>(() => fs.GetFileLength("a.txt"));
		}

		[Fact]
		public void ShippedLicenceKeysRefuse()
		{
			try
			{
				SftpServer.SetLicence(-1);
				DalratraLicenseException e = Assert.Throws<DalratraLicenseException>(() => new SftpFileSystem());
				Assert.Contains("expired", e.Message);
			}
			finally
			{
				// The state is restored in finally so that the other tests see the working licence
				// state even if this one fails.
				SftpServer.SetLicence(1);
			}
		}

		[Fact]
		public void ReflectedMethodShapesAllResolve()
		{
			// The Begin forms invoke these through reflection; a shape that matches no method is null.
			foreach (FieldInfo field in typeof(SftpMethods).GetFields(BindingFlags.Public | BindingFlags.Static))
				Assert.True(field.GetValue(null) != null, field.Name);
		}

		[Fact]
		public void MalformedVersionReplyIsAProtocolError()
		{
			// SSH_FXP_VERSION 3 with an extension name but no value: the value would run past the packet.
			byte[] packet = { 2, 0, 0, 0, 3, 0, 0, 0, 1, (byte)'x', 0, 0 };
			SftpException e = Assert.Throws<SftpException>(() => new VersionResponse(packet, 0, packet.Length, Encoding.UTF8));
			Assert.Equal(SftpExceptionStatus.InvalidResponse, e.Status);

			byte[] good = { 2, 0, 0, 0, 3, 0, 0, 0, 7, (byte)'n', (byte)'e', (byte)'w', (byte)'l', (byte)'i', (byte)'n', (byte)'e', 0, 0, 0, 1, 10 };
			// A well-formed reply parses to version 3 with one extension, whose value GetExtension
			// returns.
			VersionResponse version = new VersionResponse(good, 0, good.Length, Encoding.UTF8);
			Assert.Equal(3, version.Version);
			Assert.Equal("\n", version.GetExtension("newline"));
		}
	}
}
