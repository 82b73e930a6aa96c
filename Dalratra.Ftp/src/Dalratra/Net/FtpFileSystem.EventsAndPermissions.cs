using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Dalratra.IO;
using Dalratra.Security;

namespace Dalratra.Net
{
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region Events

		[Description("Occurs when a command is sent to the server or a response is received.")]
		public event CommandResponseEventHandler CommandResponse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { commandResponseHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { commandResponseHandler -= value; }
		}

		[Description("Occurs when the state of the connection changes.")]
		public event RemoteFileSystemStateChangedEventHandler StateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { stateChangedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { stateChangedHandler -= value; }
		}

		[Description("Occurs when the server's certificate has been received; the handler decides whether it is accepted.")]
		public event CertificateReceivedEventHandler CertificateReceived
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { certificateReceivedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { certificateReceivedHandler -= value; }
		}

		[Description("Occurs when the server asks for a client certificate.")]
		public event CertificateRequiredEventHandler CertificateRequired
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { certificateRequiredHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { certificateRequiredHandler -= value; }
		}

		/// <summary>
		/// Raises CommandResponse on the calling thread; the control channel waits for the handlers.
		/// </summary>
		protected virtual void OnCommandResponse(CommandResponseEventArgs e)
		{
			CommandResponseEventHandler handler = commandResponseHandler;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Raises StateChanged; with a SynchronizingObject the handlers are posted to its thread.
		/// </summary>
		protected virtual void OnStateChanged(RemoteFileSystemStateChangedEventArgs e)
		{
			RemoteFileSystemStateChangedEventHandler handler = stateChangedHandler;
			if (handler == null)
				return;
			if (SynchronizingObject != null)
			{
				SynchronizingObject.BeginInvoke(handler, new object[] { this, e });
				return;
			}
			handler(this, e);
		}

		/// <summary>
		/// Raises CertificateReceived on the calling thread, because the TLS handshake waits for the
		/// handlers' decision.
		/// </summary>
		protected virtual void OnCertificateReceived(object sender, CertificateReceivedEventArgs e)
		{
			CertificateReceivedEventHandler handler = certificateReceivedHandler;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Raises CertificateRequired on the calling thread, because the TLS handshake waits for the
		/// certificate the handlers give.
		/// </summary>
		protected virtual void OnCertificateRequired(object sender, CertificateRequiredEventArgs e)
		{
			CertificateRequiredEventHandler handler = certificateRequiredHandler;
			if (handler != null)
				handler(this, e);
		}

		#endregion

		#region Permissions and server time

		/// <summary>
		/// Sets the permissions of a remote file or directory with SITE CHMOD.
		/// </summary>
		/// <param name="remotePath">The remote file or directory.</param>
		/// <param name="mode">The mode in octal digits, such as "644".</param>
		public void SetFilePermissions(string remotePath, string mode)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if (mode == null)
				throw new ArgumentNullException("mode");
			if (mode.Length == 0)
				throw new ArgumentException("Mode cannot be empty.", "mode");

			ExecuteCommand("SITE CHMOD " + mode + " " + remotePath);
		}

		/// <summary>
		/// Sets the permissions of a remote file or directory; one hex digit per class, so
		/// OwnerRead | OwnerWrite | GroupRead | PublicRead is mode 644.
		/// </summary>
		public void SetFilePermissions(string remotePath, FtpFilePermissions permissions)
		{
			SetFilePermissions(remotePath, FormatMode((int)permissions));
		}

		/// <summary>
		/// Sets the permissions of a remote file or directory; mode is read like the
		/// FtpFilePermissions flags, so 0x644 is mode 644.
		/// </summary>
		public void SetFilePermissions(string remotePath, int mode)
		{
			SetFilePermissions(remotePath, FormatMode(mode));
		}

		/// <summary>
		/// Sets the permissions of the files in a remote directory whose names match fileMask, and
		/// with recursive set, of those in its subdirectories too.
		/// </summary>
		public void SetMultipleFilesPermissions(string remoteDirectory, string mode, bool recursive, string fileMask)
		{
			FileSystemPath.ValidateRemotePathCanBeEmpty(remoteDirectory, "remoteDirectory");
			if (mode == null)
				throw new ArgumentNullException("mode");
			NameSearchCondition condition = new NameSearchCondition(fileMask == null ? "*" : fileMask);

			foreach (FtpFileInfo item in (FtpFileInfoCollection)ListDirectory(remoteDirectory))
			{
				string path = FileSystemPath.Combine(remoteDirectory, item.Name);
				if (item.IsDirectory)
				{
					if (recursive)
						SetMultipleFilesPermissions(path, mode, true, fileMask);
				}
				else if (item.Matches(condition))
					SetFilePermissions(path, mode);
			}
		}

		public void SetMultipleFilesPermissions(string remoteDirectory, FtpFilePermissions permissions, bool recursive, string fileMask)
		{
			SetMultipleFilesPermissions(remoteDirectory, FormatMode((int)permissions), recursive, fileMask);
		}

		public void SetMultipleFilesPermissions(string remoteDirectory, int mode, bool recursive, string fileMask)
		{
			SetMultipleFilesPermissions(remoteDirectory, FormatMode(mode), recursive, fileMask);
		}

		private static string FormatMode(int mode)
		{
			if (mode < 0 || mode > (int)FtpFilePermissions.All || (mode & ~(int)FtpFilePermissions.All) != 0)
				throw new ArgumentOutOfRangeException("mode", mode, "Argument is out of range of valid values.");
			return Convert.ToString(mode, 16).PadLeft(3, '0');
		}

		/// <summary>
		/// Returns how far the server's clock is ahead of this computer's (negative when behind),
		/// to the second. An empty file is uploaded with STOU to the current directory, its
		/// modification time read with MDTM and the file deleted.
		/// </summary>
		public TimeSpan GetServerTimeDifference()
		{
			string name = UploadUniqueFile(new MemoryStream(new byte[0], false));
			DateTime clientTime = DateTime.UtcNow;
			try
			{
				// MDTM reports UTC (RFC 3659).
				DateTime serverTime = GetLastWriteTime(name);
				return TimeSpan.FromSeconds(Math.Round((serverTime - clientTime).TotalSeconds));
			}
			finally
			{
				DeleteFile(name);
			}
		}

		#endregion

		#region FileSystem members

		public override CanGetStreamResult CanGetStreamForReading
		{
			get { return CanGetStreamResult.TargetFirst; }
		}

		public override CanGetStreamResult CanGetStreamForWriting
		{
			get { return CanGetStreamResult.TargetFirst; }
		}

		public override char[] DirectorySeparators
		{
			get { return (char[])FileSystemPath.PathSeparators.Clone(); }
		}

		public override char[] InvalidPathChars
		{
			get { return (char[])FileSystemPath.RemoteInvalidChars.Clone(); }
		}

		public override string CombinePath(string path1, string path2)
		{
			return FileSystemPath.Combine(path1, path2);
		}

		public override string NormalizePath(string path)
		{
			return FileSystemPath.NormalizePath(path);
		}

		public override string GetDirectoryName(string path)
		{
			return FileSystemPath.GetRemoteDirectoryName(path);
		}

		public override string GetFileName(string path)
		{
			return FileSystemPath.GetRemoteFileName(path);
		}

		public override bool IsPathRooted(string path)
		{
			return FileSystemPath.IsPathRooted(path);
		}

		protected override void ValidatePath(string path, string paramName)
		{
			FileSystemPath.ValidateRemotePath(path, paramName);
		}

		protected override void ValidatePathCanBeEmpty(string path, string paramName)
		{
			FileSystemPath.ValidateRemotePathCanBeEmpty(path, paramName);
		}

		/// <summary>
		/// Describes a remote item from its path, attributes and size, without asking the server.
		/// </summary>
		public override IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size)
		{
			FtpFileType type = (attrs & FileAttributes.Directory) != 0 ? FtpFileType.Directory : FtpFileType.File;
			return new FtpFileInfo(this, path, GetFileName(path), size, type, DateTime.MinValue, null, null, null, null);
		}

		/// <summary>
		/// Uploads length bytes (-1 for the rest) from the current position of source to the
		/// remote file, starting at destinationOffset.
		/// </summary>
		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourcePath, Stream source, long sourceOffset, string destinationFilePath, long destinationOffset, long length)
		{
			return StoreRemoteFile("STOR", destinationFilePath, sourceFileSystem as FileSystem, sourcePath, source, destinationOffset, sourceOffset, length).Length;
		}

		/// <summary>
		/// Uploads source from its current position to the remote file.
		/// </summary>
		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourcePath, Stream source, string destinationFilePath)
		{
			return StoreRemoteFile("STOR", destinationFilePath, sourceFileSystem as FileSystem, sourcePath, source, 0L, source.CanSeek ? source.Position : 0L, -1L).Length;
		}

		#endregion

		#region IRemoteFileSystem members

		/// <summary>
		/// Server, port and security mode of the last Connect, in the form Connect(object[])
		/// takes.
		/// </summary>
		public object[] GetConnectionParameters()
		{
			if (connectionParameters != null)
				return connectionParameters;
			return new object[] { hostName, remotePort };
		}

		/// <summary>
		/// User name, password and account of the last Authenticate, in the form
		/// Authenticate(object[]) takes.
		/// </summary>
		public object[] GetAuthenticationParameters()
		{
			return authParameters;
		}

		#endregion
	}
}
