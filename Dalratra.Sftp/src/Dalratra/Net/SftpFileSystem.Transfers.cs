using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Dalratra.IO;

namespace Dalratra.Net
{
	public partial class SftpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region Transfers

		/// <summary>
		/// Uploads a whole local file, replacing the remote one.
		/// </summary>
		public long UploadFile(string localPath, string remotePath)
		{
			return UploadFileInternal(SftpOpenFlags.Truncate, null, remotePath, localPath, 0, 0, -1);
		}

		/// <summary>
		/// Writes the source stream to the remote file from remoteOffset on; a seekable stream is
		/// read from the same offset, so a partly uploaded copy is completed. A length of -1 sends
		/// everything up to the end of the stream.
		/// </summary>
		public long UploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
		{
			if (sourceStream == null)
				throw new ArgumentNullException("sourceStream");
			return UploadFileInternal(SftpOpenFlags.None, null, remotePath, null, null, sourceStream, remoteOffset, remoteOffset, length);
		}

		/// <summary>
		/// Writes the local file from localOffset on to the remote file at remoteOffset.
		/// </summary>
		public long UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
		{
			return UploadFileInternal(SftpOpenFlags.None, null, remotePath, localPath, remoteOffset, localOffset, length);
		}

		private long UploadFileInternal(SftpOpenFlags flags, object state, string remotePath, string localPath, long remoteOffset, long localOffset, long length)
		{
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			using (FileStream source = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				if (localOffset > 0)
					source.Seek(localOffset, SeekOrigin.Begin);
				return UploadFileInternal(flags, state, remotePath, DiskFileSystem.Default, localPath, source, remoteOffset, 0, length);
			}
		}

		/// <summary>
		/// Opens the remote file for writing (created if missing, plus the given flags) and sends
		/// the stream in blocks of UploadBlockSize, keeping up to UploadBlocks writes in flight.
		/// A positive sourceOffset moves a seekable stream there first; otherwise reading starts at
		/// the stream's position. Returns the number of bytes sent.
		/// </summary>
		private long UploadFileInternal(SftpOpenFlags flags, object state, string destinationFilePath, FileSystem sourceFileSystem, string sourceFilePath, Stream source, long destinationOffset, long sourceOffset, long length)
		{
			FileSystemPath.ValidateRemotePath(destinationFilePath, "destinationFilePath");
			if (source == null)
				throw new ArgumentNullException("source");

			PendingOperation operation = StartOperation(state);
			try
			{
				int blocks, blockSize;
				lock (syncRoot)
				{
					blocks = uploadBlocks;
					blockSize = uploadBlockSize;
				}
				SftpSession session = GetSession(ref destinationFilePath);
				if (sourceOffset > 0 && source.CanSeek)
					source.Seek(sourceOffset, SeekOrigin.Begin);

				SftpHandle handle = session.OpenFile(destinationFilePath, SftpOpenFlags.Write | SftpOpenFlags.Create | flags, true);
				Queue<uint> pending = new Queue<uint>();
				byte[] buffer = new byte[blockSize];
				long total = 0;
				bool done = false;
				try
				{
					while (length < 0 || total < length)
					{
						CheckCanceled(operation);
						int count = ReadBlock(source, buffer, length < 0 ? blockSize : (int)Math.Min(blockSize, length - total));
						if (count == 0)
							break;
						if (pending.Count >= blocks)
							session.EndWrite(pending.Dequeue());
						// The request is serialized before BeginWrite returns, so the buffer can be
						// refilled at once.
						pending.Enqueue(session.BeginWrite(handle, destinationOffset + total, buffer, 0, count));
						total += count;
					}
					while (pending.Count > 0)
						session.EndWrite(pending.Dequeue());
					done = true;
				}
				finally
				{
					if (!done)
						DrainReplies(session, pending, false);
					CloseHandle(session, handle, !done);
				}
				return total;
			}
			catch (SocketException exc) { throw ProcessException(exc); }
			catch (SshException exc) { throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}
			finally
			{
				EndOperation(operation);
			}
		}

		/// <summary>
		/// Downloads into a local file opened with the given mode, writing from localOffset on.
		/// </summary>
		private long DownloadFileInternal(FileMode mode, object state, string remotePath, long remoteSize, string localPath, long remoteOffset, long localOffset, long length)
		{
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			using (FileStream destination = new FileStream(localPath, mode, FileAccess.Write, FileShare.Read))
			{
				if (localOffset > 0)
					destination.Seek(localOffset, SeekOrigin.Begin);
				return DownloadFileInternal(state, remotePath, remoteSize, DiskFileSystem.Default, localPath, destination, remoteOffset, length);
			}
		}

		/// <summary>
		/// Reads the remote file from sourceOffset on (length bytes, or to the end with -1) into the
		/// stream, keeping up to DownloadBlocks reads of DownloadBlockSize in flight. A short read
		/// drops the reads issued beyond it and continues right after the data received; an empty
		/// one is the end of the file. Returns the number of bytes received.
		/// </summary>
		private long DownloadFileInternal(object state, string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, string destinationFilePath, Stream destinationStream, long sourceOffset, long length)
		{
			FileSystemPath.ValidateRemotePath(sourceFilePath, "sourceFilePath");
			if (destinationStream == null)
				throw new ArgumentNullException("destinationStream");

			PendingOperation operation = StartOperation(state);
			try
			{
				int blocks, blockSize;
				lock (syncRoot)
				{
					blocks = downloadBlocks;
					blockSize = downloadBlockSize;
				}
				SftpSession session = GetSession(ref sourceFilePath);
				SftpHandle handle = session.OpenFile(sourceFilePath, SftpOpenFlags.Read, true);
				Queue<uint> pending = new Queue<uint>();
				Queue<int> sizes = new Queue<int>();
				long total = 0;
				long next = sourceOffset;
				bool endOfFile = false;
				bool done = false;
				try
				{
					while (true)
					{
						while (!endOfFile && pending.Count < blocks && (length < 0 || next - sourceOffset < length))
						{
							int size = length < 0 ? blockSize : (int)Math.Min(blockSize, length - (next - sourceOffset));
							pending.Enqueue(session.BeginRead(handle, next, size));
							sizes.Enqueue(size);
							next += size;
						}
						if (pending.Count == 0)
							break;

						CheckCanceled(operation);
						byte[] data = session.EndRead(pending.Dequeue());
						int wanted = sizes.Dequeue();
						destinationStream.Write(data, 0, data.Length);
						total += data.Length;
						if (data.Length < wanted)
						{
							DrainReplies(session, pending, true);
							sizes.Clear();
							endOfFile = data.Length == 0;
							next = sourceOffset + total;
						}
					}
					done = true;
				}
				finally
				{
					if (!done)
						DrainReplies(session, pending, true);
					CloseHandle(session, handle, !done);
				}
				return total;
			}
			catch (SocketException exc) { throw ProcessException(exc); }
			catch (SshException exc) { throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}
			finally
			{
				EndOperation(operation);
			}
		}

		/// <summary>
		/// Collects the replies of requests still in flight so none is left behind in the
		/// session; on a connection failure it stops at the first error.
		/// </summary>
		private static void DrainReplies(SftpSession session, Queue<uint> pending, bool reads)
		{
			try
			{
				while (pending.Count > 0)
				{
					uint id = pending.Dequeue();
					if (reads)
						session.EndRead(id);
					else
						session.EndWrite(id);
				}
			}
			catch (SftpException e)
			{
				if (e.Status != SftpExceptionStatus.OperationFailed)
					pending.Clear();
				else
					DrainReplies(session, pending, reads);
			}
			catch (Exception)
			{
				pending.Clear();
			}
		}

		/// <summary>
		/// Reads until the buffer holds count bytes or the stream ends.
		/// </summary>
		private static int ReadBlock(Stream source, byte[] buffer, int count)
		{
			int total = 0;
			while (total < count)
			{
				int read = source.Read(buffer, total, count - total);
				if (read <= 0)
					break;
				total += read;
			}
			return total;
		}

		private PendingOperation StartOperation(object state)
		{
			PendingOperation operation = new PendingOperation(state);
			lock (syncRoot)
			{
				operations.Add(operation);
			}
			return operation;
		}

		private void EndOperation(PendingOperation operation)
		{
			lock (syncRoot)
			{
				operations.Remove(operation);
			}
		}

		private static void CheckCanceled(PendingOperation operation)
		{
			if (operation.Canceled)
				throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);
		}

		/// <summary>
		/// Opens a remote file for writing (created or truncated) as a stream.
		/// </summary>
		private Stream GetUploadStream(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			SftpSession session = GetSession(ref remotePath);
			return new SftpFileStream(session, session.OpenFile(remotePath, SftpOpenFlags.Write | SftpOpenFlags.Create | SftpOpenFlags.Truncate, true), true);
		}

		/// <summary>
		/// Opens a remote file for reading as a stream.
		/// </summary>
		private Stream GetDownloadStream(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			SftpSession session = GetSession(ref remotePath);
			return new SftpFileStream(session, session.OpenFile(remotePath, SftpOpenFlags.Read, true), false);
		}

		#endregion
	}
}
