// Stand-in for the maker's SSH core library (not the maker's code): the event arguments and options
// of the SSH session; SftpClientSession fills them from SSH.NET 2025.1.0's events.
using System;

namespace Dalratra.Net
{
	/// <summary>
	/// The banner the server sends before authentication.
	/// </summary>
	public class BannerEventArgs : EventArgs
	{
		private readonly string banner;

		public BannerEventArgs(string banner)
		{
			this.banner = banner;
		}

		public string Banner
		{
			get { return banner; }
		}
	}

	public delegate void BannerEventHandler(object sender, BannerEventArgs e);

	/// <summary>
	/// The server's host key, seen during the key exchange. Setting Accept to false refuses the key
	/// and the connection fails.
	/// </summary>
	public class HostKeyVerifyingEventArgs : EventArgs
	{
		private readonly string hostKeyType;
		private readonly string fingerprint;
		private bool accept = true;

		public HostKeyVerifyingEventArgs(string hostKeyType, string fingerprint)
		{
			this.hostKeyType = hostKeyType;
			this.fingerprint = fingerprint;
		}

		/// <summary>The key's algorithm name, e.g. "ssh-ed25519".</summary>
		public string HostKeyType
		{
			get { return hostKeyType; }
		}

		/// <summary>The SHA-256 fingerprint, base64 without padding (as ssh-keygen -l shows after "SHA256:").</summary>
		public string Fingerprint
		{
			get { return fingerprint; }
		}

		public bool Accept
		{
			get { return accept; }
			set { accept = value; }
		}
	}

	public delegate void HostKeyVerifyingEventHandler(object sender, HostKeyVerifyingEventArgs e);

	/// <summary>
	/// The server asks for a new password during password authentication; set NewPassword to give one.
	/// </summary>
	public class PasswordChangeRequestEventArgs : EventArgs
	{
		private readonly string userName;
		private string newPassword;

		public PasswordChangeRequestEventArgs(string userName)
		{
			this.userName = userName;
		}

		public string UserName
		{
			get { return userName; }
		}

		public string NewPassword
		{
			get { return newPassword; }
			set { newPassword = value; }
		}
	}

	public delegate void PasswordChangeRequestEventHandler(object sender, PasswordChangeRequestEventArgs e);

	/// <summary>
	/// Options of the SSH connection.
	/// </summary>
	internal class ConnectOptions
	{
		private bool enableCompression = true;

		public bool EnableCompression
		{
			get { return enableCompression; }
			set { enableCompression = value; }
		}
	}
}
