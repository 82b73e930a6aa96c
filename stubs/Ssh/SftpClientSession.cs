// Stand-in for the maker's SSH core library (not the maker's code): the SSH client session, handing
// on to SSH.NET 2025.1.0's SshClient. SSH.NET connects and authenticates in one call, so Connect runs
// that call on a worker thread and holds it inside the host-key event (after the server's
// identification and host key, before authentication) until Authenticate supplies the user name
// and credentials; both then finish on the same TCP connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Dalratra.SecureShell;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Dalratra.Net
{
	internal class SftpClientSession
	{
		// SSH.NET keeps these internal: the user name and methods are set once Authenticate is
		// called, the session gives channels and the socket.
		private static readonly FieldInfo UserNameField = typeof(ConnectionInfo).GetField("<Username>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly FieldInfo MethodsField = typeof(ConnectionInfo).GetField("<AuthenticationMethods>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly PropertyInfo SessionProperty = typeof(BaseClient).GetProperty("Session", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly FieldInfo SocketField = typeof(Session).GetField("_socket", BindingFlags.Instance | BindingFlags.NonPublic);

		private const string PendingUserName = "?";

		private readonly SessionChannel channel;
		private readonly ManualResetEvent hostKeyChecked = new ManualResetEvent(false);
		private readonly ManualResetEvent credentialsGiven = new ManualResetEvent(false);
		private readonly ManualResetEvent closing = new ManualResetEvent(false);
		private readonly ManualResetEvent finished = new ManualResetEvent(false);
		private SshClient client;
		private ConnectionInfo connectionInfo;
		private Exception connectError;
		private bool hostKeyAccepted;
		private int timeout = 60000;
		private BannerEventHandler banner;
		private HostKeyVerifyingEventHandler hostKeyVerifying;
		private PasswordChangeRequestEventHandler passwordChangeRequest;

		public SftpClientSession(SessionChannel channel)
		{
			this.channel = channel;
		}

		public ConnectOptions Options { get; set; }

		/// <summary>Milliseconds; Int32.MaxValue means no timeout.</summary>
		public int Timeout
		{
			get { return timeout; }
			set
			{
				timeout = value;
				if (connectionInfo != null && credentialsGiven.WaitOne(0))
					connectionInfo.Timeout = ToTimeSpan(value);
			}
		}

		public string RemoteHost
		{
			get { return channel.Host; }
		}

		public string RemoteHostKeyType { get; private set; }

		public string RemoteHostKeyFingerprint { get; private set; }

		/// <summary>The server's identification line, e.g. "SSH-2.0-OpenSSH_9.2p1 Debian-2+deb12u3".</summary>
		public string ServerIdentifier { get; private set; }

		/// <summary>The socket of the SSH connection.</summary>
		public Socket Socket
		{
			get
			{
				object session = client == null ? null : SessionProperty.GetValue(client, null);
				return session == null ? null : (Socket)SocketField.GetValue(session);
			}
		}

		public void OnAuthenticationBanner(BannerEventHandler h)
		{
			banner += h;
		}

		public void OnHostKeyVerifying(HostKeyVerifyingEventHandler h)
		{
			hostKeyVerifying += h;
		}

		public void OnPasswordChangeRequest(PasswordChangeRequestEventHandler h)
		{
			passwordChangeRequest += h;
		}

		/// <summary>
		/// Connects, reads the server's identification and checks its host key (HostKeyVerifying);
		/// returns before authentication.
		/// </summary>
		public void Connect()
		{
			connectionInfo = channel.CreateConnectionInfo(PendingUserName, new NoneAuthenticationMethod(PendingUserName));
			connectionInfo.Timeout = ToTimeSpan(timeout);
			if (Options != null && !Options.EnableCompression)
			{
				foreach (string name in new List<string>(connectionInfo.CompressionAlgorithms.Keys))
				{
					if (name != "none")
						connectionInfo.CompressionAlgorithms.Remove(name);
				}
			}
			connectionInfo.AuthenticationBanner += OnBannerReceived;

			client = new SshClient(connectionInfo);
			client.ServerIdentificationReceived += OnServerIdentificationReceived;
			client.HostKeyReceived += OnHostKeyReceived;

			Thread thread = new Thread(RunConnect);
			thread.IsBackground = true;
			thread.Name = "SSH connect";
			thread.Start();

			int signalled = WaitHandle.WaitAny(new WaitHandle[] { hostKeyChecked, finished }, timeout);
			if (signalled == WaitHandle.WaitTimeout)
			{
				Disconnect();
				throw new SshException("Connection timed out.", SshExceptionStatus.Timeout);
			}
			if (!hostKeyAccepted)
			{
				finished.WaitOne(timeout);
				Disconnect();
				if (signalled == 0)
					throw new SshException("The server's host key was rejected.", SshExceptionStatus.ConnectionFailed);
				throw SshException.Wrap(connectError);
			}
		}

		/// <summary>
		/// Logs in with a password and/or a private key (a key file path or the key text) and its
		/// passphrase.
		/// </summary>
		public void Authenticate(string userName, string password, string privateKey, string passphrase)
		{
			if (!hostKeyAccepted)
				throw new InvalidOperationException("Not connected to the server.");
			if (credentialsGiven.WaitOne(0))
				throw new InvalidOperationException("Already authenticated to the server.");

			List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
			try
			{
				if (privateKey != null)
					methods.Add(new PrivateKeyAuthenticationMethod(userName, LoadKey(privateKey, passphrase)));
			}
			catch (Exception e)
			{
				throw SshException.Wrap(e);
			}
			if (password != null)
			{
				PasswordAuthenticationMethod method = new PasswordAuthenticationMethod(userName, password);
				method.PasswordExpired += OnPasswordExpired;
				methods.Add(method);
			}

			UserNameField.SetValue(connectionInfo, userName);
			MethodsField.SetValue(connectionInfo, methods.ToArray());
			credentialsGiven.Set();

			if (!finished.WaitOne(timeout))
			{
				Disconnect();
				throw new SshException("Authentication timed out.", SshExceptionStatus.Timeout);
			}
			if (connectError != null)
			{
				Disconnect();
				throw SshException.Wrap(connectError);
			}
		}

		/// <summary>
		/// Opens a session channel; AddSubsystem then starts e.g. "sftp" on it.
		/// </summary>
		public ShellChannel CreateChannel()
		{
			if (client == null || !client.IsConnected)
				throw new SshException("Not connected to the server.", SshExceptionStatus.ConnectionClosed);
			return new ShellChannel(this, SessionProperty.GetValue(client, null));
		}

		/// <summary>
		/// Runs a remote command (e.g. SCP's "scp -t") on a new exec channel.
		/// </summary>
		public CommandChannel CreateCommandChannel(string command)
		{
			return new CommandChannel(client, command);
		}

		public void Disconnect()
		{
			closing.Set();
			SshClient c = Interlocked.Exchange(ref client, null);
			if (c == null)
				return;
			try
			{
				c.Disconnect();
			}
			finally
			{
				c.Dispose();
				finished.WaitOne(1000);
			}
		}

		internal static TimeSpan ToTimeSpan(int milliseconds)
		{
			return milliseconds == int.MaxValue || milliseconds < 0 ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(milliseconds);
		}

		private static PrivateKeyFile LoadKey(string privateKey, string passphrase)
		{
			if (File.Exists(privateKey))
				return passphrase == null ? new PrivateKeyFile(privateKey) : new PrivateKeyFile(privateKey, passphrase);
			return new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(privateKey)), passphrase);
		}

		private void RunConnect()
		{
			try
			{
				client.Connect();
			}
			catch (Exception e)
			{
				connectError = e;
			}
			finally
			{
				finished.Set();
			}
		}

		private void OnServerIdentificationReceived(object sender, SshIdentificationEventArgs e)
		{
			ServerIdentifier = e.SshIdentification.ToString();
			// The key exchange that follows waits with this timeout; it is held in the host-key
			// event until Authenticate, so it must not run out meanwhile.
			connectionInfo.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
		}

		private void OnHostKeyReceived(object sender, HostKeyEventArgs e)
		{
			// A later key exchange (re-keying) must show the same key.
			if (hostKeyChecked.WaitOne(0))
			{
				e.CanTrust = e.FingerPrintSHA256 == RemoteHostKeyFingerprint;
				return;
			}

			RemoteHostKeyType = e.HostKeyName;
			RemoteHostKeyFingerprint = e.FingerPrintSHA256;
			HostKeyVerifyingEventArgs args = new HostKeyVerifyingEventArgs(e.HostKeyName, e.FingerPrintSHA256);
			if (hostKeyVerifying != null)
				hostKeyVerifying(this, args);

			hostKeyAccepted = args.Accept;
			e.CanTrust = args.Accept;
			hostKeyChecked.Set();
			if (!args.Accept)
				return;

			WaitHandle.WaitAny(new WaitHandle[] { credentialsGiven, closing });
			if (closing.WaitOne(0))
				e.CanTrust = false;
			connectionInfo.Timeout = ToTimeSpan(timeout);
		}

		private void OnBannerReceived(object sender, AuthenticationBannerEventArgs e)
		{
			if (banner != null)
				banner(this, new BannerEventArgs(e.BannerMessage));
		}

		private void OnPasswordExpired(object sender, AuthenticationPasswordChangeEventArgs e)
		{
			PasswordChangeRequestEventArgs args = new PasswordChangeRequestEventArgs(e.Username);
			if (passwordChangeRequest != null)
				passwordChangeRequest(this, args);
			if (args.NewPassword != null)
				e.NewPassword = Encoding.UTF8.GetBytes(args.NewPassword);
		}
	}
}
