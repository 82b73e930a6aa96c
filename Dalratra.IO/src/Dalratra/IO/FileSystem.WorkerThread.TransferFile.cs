/*
 * Transfers one queued entry from the source file system to the destination for a worker thread.
 * Symbolic links are first skipped, confirmed with the handlers or resolved. A directory gets its
 * target folder created once. Unless the tree was built beforehand, the directory's listing is
 * also handed to the shared aggregate together with the directory. A file waits until its parent
 * folder is marked created, then decides whether to overwrite an existing target, copies,
 * optionally sets the write time and may delete the source. Failures raise TransferConfirm on both
 * file systems, and the chosen next action decides between retry, rename, skip and cancel.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

using Dalratra.Net;
using Dalratra.Net.Diagnostics;

namespace Dalratra.IO 
{
	/// <summary>
	/// Abstract base class for file system implementations.
	/// </summary>
	public abstract partial class FileSystem : Component, IFileSystem
	{
		private partial class WorkerThread
		{
			#region Transfer
			/// <summary>
			/// Returns true when the entry was transferred or skipped, or was stopped with
			/// OperationCanceled. Returns false when the error was stored in lastException. When
			/// ThreadId is -1, errors are rethrown instead.
			/// </summary>
			public Boolean TransferFile(FileSystem.Entry item) 
			{
				// This worker's SourceFileSystem and DestinationFileSystem are connected with the
				// options' parameters before any listing, lookup or copy.
				FileSystem.ConnectFileSystemForBulkOperations(this.SourceFileSystem, Context.Options.SrcConnectionParameters, Context.Options.SrcAuthenticationParameters);
				FileSystem.ConnectFileSystemForBulkOperations(this.DestinationFileSystem, Context.Options.DestConnectionParameters, Context.Options.DestAuthenticationParameters);

				#region Check if file is a symbolic link
				// The symlink section lies outside the try blocks below, so a
				// FileOperationException thrown here reaches the caller directly instead of being
				// stored in lastException.
				if (item.File.IsSymlink) 
				{
					// Any action other than Follow or Skip asks the handlers with FollowLink
					// proposed. Unless a handler picks Skip or Cancel, the code goes on to follow
					// the link.
					if (Context.Options.SymlinksResolveAction != SymlinksResolveAction.Follow) 
					{
						if (Context.Options.SymlinksResolveAction == SymlinksResolveAction.Skip) 
							return true;

						String _linkMsg = String.Format("Link '{0}' found.", item.File.FullName);

						TransferConfirmEventArgs _linkConfirmArgs = new TransferConfirmEventArgs(
							_linkMsg, this.SourceFileSystem, item.File, this.DestinationFileSystem, null,
							TransferConfirmNextActions.FollowLink, 
							TransferConfirmNextActions.FollowLink | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, 
							null, 
							TransferConfirmReason.SymlinkDetected);

						// The same args object goes to both handlers in turn, so the destination's
						// handler sees, and can override, what the source's handler chose.
						this.SourceFileSystem.OnTransferConfirm(this.SourceFileSystem, _linkConfirmArgs);
						this.DestinationFileSystem.OnTransferConfirm(this.DestinationFileSystem, _linkConfirmArgs);

						if (_linkConfirmArgs.NextAction == TransferConfirmNextActions.Skip) 
							return true;

						// Cancel was requested
						if (_linkConfirmArgs.NextAction == TransferConfirmNextActions.Cancel) 
							throw new FileOperationException(_linkMsg, FileOperationExceptionStatus.LinkDetected);
					}

					// Links can be followed only if the source file system resolves them
					if ((this.SourceFileSystem.FileSystemFeatures & Dalratra.IO.FileSystemFeatures.ResolveSymlink) == 0) 
						return true;

					// On success the loop runs once. It repeats only when a handler answers Retry
					// after GetFileInfo has failed.
					Boolean _followLink = true;

					while (_followLink) 
					{
						_followLink = false;
						String _srcName = item.File.FullName;

						try 
						{
							// item.File is replaced by the info fetched for the link's path. The
							// rest of the method works on that info, including its IsDirectory
							// flag.
							item.File = this.SourceFileSystem.GetFileInfo(_srcName);
						} 
						catch (System.Exception _xcp) 
						{
							NetTrace.WriteLine((TraceEventCache) null, this.SourceFileSystem, TraceEventType.Verbose, 0, String.Format("Error while following the link '{0}': {1}", _srcName, _xcp.Message), "FileSystem");

							String msg = String.Format("Link '{0}' not found.", _srcName);

							TransferConfirmEventArgs _tranConfirmArgs = new TransferConfirmEventArgs(
								msg, this.SourceFileSystem, item.File, this.DestinationFileSystem, 
								null, 
								TransferConfirmNextActions.Cancel, 
								TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, 
								_xcp, 
								TransferConfirmReason.LinkNotFound);

							this.SourceFileSystem.OnTransferConfirm(this.SourceFileSystem, _tranConfirmArgs);
							this.DestinationFileSystem.OnTransferConfirm(this.DestinationFileSystem, _tranConfirmArgs);

							if (_tranConfirmArgs.NextAction == TransferConfirmNextActions.Retry) 
							{
								_followLink = true;
								continue;
							}

							if (_tranConfirmArgs.NextAction == TransferConfirmNextActions.Cancel) 
								throw new FileOperationException(msg, _xcp, FileOperationExceptionStatus.LinkNotFound);

							// Skip, or any other action, leaves the link untransferred and reports
							// success.
							return true;
						}
					}
				}
				#endregion

				#region Directory transfer code
				if (item.File.IsDirectory) 
				{
					try 
					{
						IFileInfoCollection _infos = null;

						// When the tree was built beforehand, nothing is listed here, so _infos
						// stays null and the folder is created if CreateEmptyDirectory is set or
						// an entry of the tree lies beneath it.
						if (!Context.Options.BuildDirectoryTreeBeforeTransfer) 
						{
							// With ChangeDirectoryBeforeListing, the source folder is entered and
							// listed relative to itself. currentSourceDirectory is updated so
							// later copies know which folder is already current.
							if (!this.SourceFileSystem.ChangeDirectoryBeforeListing) 
							{
								_infos = this.SourceFileSystem.ListDirectory(item.File.FullName, Context.Options.SearchCondition, Context.Options.Recursive);
							} 
							else 
							{
								currentSourceDirectory = item.File.FullName;
								this.SourceFileSystem.SetCurrentDirectory(item.File.FullName);
								_infos = this.SourceFileSystem.ListDirectory(Context.Options.SearchCondition, Context.Options.Recursive);
							}
						}

						Boolean _skipped = false;

						// The listing above has already run. A non-recursive transfer stops here,
						// so no target folder is made for a subdirectory.
						if (!Context.Options.Recursive) 
							return true;

						// For example, with CreateEmptyDirectory off, a listed folder with zero
						// entries gets no target folder. With a prebuilt tree, it gets one only if
						// some aggregate entry has this item as its Parent.
						if (Context.Options.CreateEmptyDirectory || (_infos != null && _infos.Count > 0) || (_infos == null && Context.Aggregate.Exists(delegate(FileSystem.Entry e) { return e.Parent == item; }))) 
						{
							// The lock on the item keeps two workers from creating the same target
							// folder at once, and the Created flag makes the creation happen only once.
							lock (item) 
							{
								// Wait until the parent directory has been created
								if (item.Parent != null) 
								{
									// Polls every 20 ms with no time limit, while the lock on item
									// is held.
									while (!item.Parent.Created) 
										Thread.Sleep(20);
								}

								if (!item.Created) 
								{
									// The part of the source path after SourceDirectoryPath is
									// normalized for the destination and appended to
									// DestinationDirectoryPath. For example, with
									// SourceDirectoryPath "/src", "/src/docs".Substring(4) gives
									// "/docs".
									String _destName = Context.DestinationDirectoryPath + this.DestinationFileSystem.NormalizePath(item.File.FullName.Substring(Context.SourceDirectoryPath.Length));
									Boolean _retryOnError = true;

									while (_retryOnError) 
									{
										_retryOnError = false;

										try 
										{
											// A folder that already exists counts as created, so
											// running over an existing target tree does not fail
											// here.
											if (!this.DestinationFileSystem.DirectoryExists(_destName)) 
											{
												if (!this.DestinationFileSystem.ChangeDirectoryBeforeFileOperation) 
												{
													this.DestinationFileSystem.CreateDirectory(_destName);
												} 
												else 
												{
													String _dir, _name;
													FileSystemPath.SplitPath(_destName, out _dir, out _name);

													// SplitPath gives the parent and the leaf name, so
													// the folder is created by its name from within its
													// parent, which becomes the cached current folder.
													if (_dir.Length > 0 && _dir != currentDestinationDirectory) 
													{
														currentDestinationDirectory = _dir;
														this.DestinationFileSystem.SetCurrentDirectory(currentDestinationDirectory);
													}

													this.DestinationFileSystem.CreateDirectory(_name);
												}
											}

											// Setting Created releases any worker polling on this
											// folder as its parent.
											item.Created = true;
										} 
										catch (System.Exception exception) 
										{
											NetTrace.WriteLine((TraceEventCache) null, this.SourceFileSystem, TraceEventType.Verbose, 0, String.Format("Error while creating a new directory '{0}': {1}", _destName, exception.Message), "FileSystem");

											String msg = String.Format("Unable to create directory '{0}'.", _destName);

											// The proposed target is described as a directory of
											// length 0 for the handler to inspect.
											TransferConfirmEventArgs _confirmArgs = new TransferConfirmEventArgs(
												msg, this.SourceFileSystem, item.File, this.DestinationFileSystem, 
												this.DestinationFileSystem.CreateFileInfo(_destName, System.IO.FileAttributes.Directory, 0L), 
												TransferConfirmNextActions.Cancel, 
												TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, 
												exception, 
												TransferConfirmReason.CannotCreateDirectory);

											this.SourceFileSystem.OnTransferConfirm(this.SourceFileSystem, _confirmArgs);
											this.DestinationFileSystem.OnTransferConfirm(this.DestinationFileSystem, _confirmArgs);

											if (_confirmArgs.NextAction == TransferConfirmNextActions.Retry) 
											{
												_retryOnError = true;
												continue;
											}

											// Rename keeps the parent path, swaps the leaf for
											// NewName and tries creation again. _destName is
											// local, so entries below still build their targets
											// from the source path.
											if (_confirmArgs.NextAction == TransferConfirmNextActions.Rename) 
											{
												String _dir, _tmp;
												FileSystemPath.SplitPath(_destName, out _dir, out _tmp);
												_destName = this.DestinationFileSystem.CombinePath(_dir, _confirmArgs.NewName);
												_retryOnError = true;
												continue;
											}

											if (_confirmArgs.NextAction == TransferConfirmNextActions.Cancel) 
												throw new FileOperationException(msg, exception, FileOperationExceptionStatus.CannotCreateDirectory);

											// Any other action, such as Skip, marks the folder
											// skipped without setting Created, and its listing is
											// not passed on.
											_skipped = true;
										}
									}
								}
							}
						}

						if (_skipped || _infos == null || _infos.Count <= 0) 
							return true;

						// Locking Context.Aggregate serializes additions to the shared collection.
						// Each listed entry is handed to AggregateFile together with item.
						lock (Context.Aggregate) 
						{
							foreach (IFileInfo _info in _infos) 
							{
								if (Context.Options.Recursive || !_info.IsDirectory) 
									Context.AggregateFile(_info, item);
							}
						}
					} 
					catch (System.Exception exception) 
					{
						// Errors from listing or creation end here; the checks below decide
						// between rethrow, success and a stored failure.
						NetTrace.WriteLine((TraceEventCache) null, this, TraceEventType.Verbose, 0, "Error: " + exception.Message, "FileSystem");

						// If no error handling is required then rethrow back the exception 
						if (ThreadId == -1) 
							throw;

						// Ignore OperationCanceled exception
						FileOperationException _fileException = exception as FileOperationException;
						if (_fileException != null && _fileException.Status == FileOperationExceptionStatus.OperationCanceled) 
							return true;

						// The error is kept in lastException, and false tells the caller this
						// entry failed.
						lastException = exception;
						return false;
					}

					return true;
				}
				#endregion

				// Wait until the parent directory has been created
				if (item.Parent != null) 
				{
					// Files also wait for their parent folder's Created flag, so a copy does not
					// start before its target folder has been created or found.
					while (!item.Parent.Created) 
						Thread.Sleep(20);
				}

				#region Normal file transfer code
				try 
				{
					// The target path is built the same way as a folder's, from the part of the
					// source path below SourceDirectoryPath.
					String _destName = Context.DestinationDirectoryPath + this.DestinationFileSystem.NormalizePath(item.File.FullName.Substring(Context.SourceDirectoryPath.Length));
					IFileInfo _destFileInfo = null;
					// _retryOnError marks a pass that follows an error or a rename from the error
					// handler. On such a pass the lookup is skipped and the file is overwritten.
					Boolean _retryOnError = false;

					while (true) 
					{
						try 
						{
							// On the first pass _overwrite starts false, so a Confirm answer of
							// Skip, or any unhandled one, leaves the file skipped.
							Boolean _overwrite = _retryOnError;

							#region Find destination file
							if (!_retryOnError) 
							{
								// currentDestinationDirectory is set only here and in folder
								// creation, so a retry pass keeps whatever folder the first pass
								// made current.
								if (this.DestinationFileSystem.ChangeDirectoryBeforeFileOperation) 
								{
									String _destDir = this.DestinationFileSystem.GetDirectoryName(_destName);

									// currentDestinationDirectory caches the current destination folder, so
									// SetCurrentDirectory is called only when the folder changes
									// between files.
									if (_destDir != currentDestinationDirectory) 
									{
										currentDestinationDirectory = _destDir;

										if (currentDestinationDirectory.Length > 0) 
											this.DestinationFileSystem.SetCurrentDirectory(currentDestinationDirectory);
									}
								}

								// OverwriteAll needs no lookup of the target at all.
								if (Context.Options.FileExistsResolveAction == FileExistsResolveAction.OverwriteAll) 
								{
									_overwrite = true;
								} 
								else 
								{
									_destFileInfo = this.DestinationFileSystem.GetFileInfo(_destName);

									// A null result is taken to mean there is no existing target,
									// so the file is written.
									if (_destFileInfo == null) 
									{
										_overwrite = true;
									} 
									else 
									{
										switch (Context.Options.FileExistsResolveAction) 
										{
											case FileExistsResolveAction.Confirm: 
											{
												String msg = String.Format("File '{0}' already exists.", _destName);

												TransferConfirmEventArgs _confirmArgs = new TransferConfirmEventArgs(
													msg, 
													this.SourceFileSystem, item.File, this.DestinationFileSystem, 
													_destFileInfo, 
													TransferConfirmNextActions.Cancel, 
													TransferConfirmNextActions.Overwrite | TransferConfirmNextActions.CheckAndOverwriteFilesWithDifferentSizes | 
														TransferConfirmNextActions.CheckAndOverwriteOlderFiles | TransferConfirmNextActions.Rename | 
														TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, 
													null, 
													TransferConfirmReason.FileAlreadyExists);

												this.SourceFileSystem.OnTransferConfirm(this.SourceFileSystem, _confirmArgs);
												this.DestinationFileSystem.OnTransferConfirm(this.DestinationFileSystem, _confirmArgs);

												// Retry and Rename loop back with _retryOnError
												// still false, so the target is looked up again;
												// after Rename, the new name is looked up.
												if (_confirmArgs.NextAction == TransferConfirmNextActions.Retry) 
													continue;

												if (_confirmArgs.NextAction == TransferConfirmNextActions.Rename) 
												{
													String _dir, _tmp;
													FileSystemPath.SplitPath(_destName, out _dir, out _tmp);
													_destName = this.DestinationFileSystem.CombinePath(_dir, _confirmArgs.NewName);
													continue;
												}

												if (_confirmArgs.NextAction == TransferConfirmNextActions.Cancel) 
													throw new FileOperationException(msg, FileOperationExceptionStatus.FileAlreadyExists);

												// For CheckAndOverwriteOlderFiles, a target written
												// at 10:00 and a source written at 10:05 give an
												// overwrite. Equal times give a skip.
												if (_confirmArgs.NextAction == TransferConfirmNextActions.Overwrite) 
													_overwrite = true;
												else if (_confirmArgs.NextAction == TransferConfirmNextActions.CheckAndOverwriteFilesWithDifferentSizes) 
													_overwrite = _destFileInfo.Length != item.File.Length;
												else if (_confirmArgs.NextAction == TransferConfirmNextActions.CheckAndOverwriteOlderFiles) 
													_overwrite = !(_destFileInfo.LastWriteTime >= item.File.LastWriteTime);

												break;
											}
											case FileExistsResolveAction.SkipAll: 
											{
												_overwrite = false;
												break;
											}
											// OverwriteAll is handled before the lookup and never
											// gets here.
											case FileExistsResolveAction.OverwriteAll: 
											{
												_overwrite = true;
												break;
											}
											case FileExistsResolveAction.OverwriteOlderFiles: 
											{
												_overwrite = !(_destFileInfo.LastWriteTime >= item.File.LastWriteTime);
												break;
											}
											case FileExistsResolveAction.OverwriteFilesWithDifferentSizes: 
											{
												_overwrite = _destFileInfo.Length != item.File.Length;
												break;
											}
											case FileExistsResolveAction.CustomCompare: 
											{
												if (Context.Options.Comparer == null) 
													throw new ArgumentException("CustomCompare mode selected but the custom Comparer is null reference.");

												// Any nonzero result from the comparer, in either
												// direction, counts as a difference and the target
												// is overwritten.
												_overwrite = Context.Options.Comparer.Compare(item.File, _destFileInfo) != 0;
												break;
											}
											default: 
											{
												// A resolve action not listed above overwrites the
												// target.
												_overwrite = true;
												break;
											}
										}
									}
								}
							}
							#endregion

							if (!_overwrite) 
							{
								// Count this file as skipped
								MainSourceFileSystem.totalBytesTransferred += item.File.Length;
								MainDestinationFileSystem.totalBytesTransferred += item.File.Length;
								MainSourceFileSystem.filesTransferred++;
								MainDestinationFileSystem.filesTransferred++;

								FileSystemProgressEventArgs _skipArgs = new FileSystemProgressEventArgs(null, TransferState.FileSkipped, 0L, 0, this.SourceFileSystem, item.File.FullName, 
									this.DestinationFileSystem, _destName, null, 0L, 0L, item.File.Length, null);

								// Both main file systems raise FileSkipped with the file's length.
								// The break then leaves the loop, and the method returns true at
								// its end.
								MainSourceFileSystem.OnProgress(_skipArgs);
								MainDestinationFileSystem.OnProgress(_skipArgs);
								break;
							}

							#region Copy file
							// When the destination changes folder per operation, only the file
							// name is passed. The current folder was set during the lookup on the
							// first pass.
							String _destFile = this.DestinationFileSystem.ChangeDirectoryBeforeFileOperation ? this.DestinationFileSystem.GetFileName(_destName) : _destName;
							String _srcFile = item.File.FullName;

							if (this.SourceFileSystem.ChangeDirectoryBeforeFileOperation) 
							{
								String _srcDir = this.SourceFileSystem.GetDirectoryName(_srcFile);

								// currentSourceDirectory caches the current source folder in the same way. Once the
								// folder is entered, only the bare file name is passed on.
								if (_srcDir != currentSourceDirectory) 
								{
									currentSourceDirectory = _srcDir;

									if (currentSourceDirectory.Length > 0) 
										this.SourceFileSystem.SetCurrentDirectory(currentSourceDirectory);
								}

								// Once the source folder is current, the bare name is used both
								// for the copy and for a later delete.
								_srcFile = item.File.Name;
							}

							// The worker's own instances take the shared totals before CopyTo, so
							// counts they keep during the copy start from the job's progress so
							// far.
							this.SourceFileSystem.totalBytesTransferred = MainSourceFileSystem.totalBytesTransferred;
							this.SourceFileSystem.filesTransferred = MainSourceFileSystem.filesTransferred;
							this.DestinationFileSystem.totalBytesTransferred = MainDestinationFileSystem.totalBytesTransferred;
							this.DestinationFileSystem.filesTransferred = MainDestinationFileSystem.filesTransferred;
							this.SourceFileSystem.CopyTo(_srcFile, item.File.Length, this.DestinationFileSystem, _destFile);

							if (Context.Options.SetFileDateTime) 
								this.DestinationFileSystem.SetLastWriteTime(_destFile, item.File.LastWriteTime);

							// Totals rise only after the copy and the optional time setting
							// succeed. A failure before this point leaves them unchanged.
							MainSourceFileSystem.totalBytesTransferred += item.File.Length;
							MainDestinationFileSystem.totalBytesTransferred += item.File.Length;
							MainSourceFileSystem.filesTransferred++;
							MainDestinationFileSystem.filesTransferred++;
							#endregion

							#region Move file
							if (Context.Options.MoveFiles) 
							{
								FileSystemProgressEventArgs _deleteArgs = new FileSystemProgressEventArgs(null, TransferState.DeletingFile, 0L, 0, this.SourceFileSystem, item.File.FullName, 
									this.DestinationFileSystem, _destName, null, 0L, 0L, item.File.Length, null);

								// Only the main source raises DeletingFile. A handler that sets
								// Skip keeps the source file after it has been copied.
								MainSourceFileSystem.OnProgress(_deleteArgs);

								if (!_deleteArgs.Skip) 
									this.SourceFileSystem.DeleteFile(_srcFile);
							}
							#endregion

							return true;
						}  
						catch (System.Exception exception) 
						{
							NetTrace.WriteLine((TraceEventCache) null, this.SourceFileSystem, TraceEventType.Verbose, 0, String.Format("Error while transfer file '{0}': {1}", _destName, exception.Message), "FileSystem");

							// A FileOperationException, including a Cancel from the confirm step
							// above, is not asked about again and goes to the outer catch.
							if (exception is FileOperationException) 
								throw;

							String msg = String.Format("Unable to transfer file '{0}'.", _destName);

							// Without a looked-up target, as under OverwriteAll or on a retry
							// pass, a normal file info with the source's length is made for the
							// handler.
							IFileInfo _confirmDestInfo = _destFileInfo;
							if (_confirmDestInfo == null) 
								_confirmDestInfo = this.DestinationFileSystem.CreateFileInfo(_destName, System.IO.FileAttributes.Normal, item.File.Length);

							TransferConfirmEventArgs _confirmArgs = new TransferConfirmEventArgs(
								msg, this.SourceFileSystem, item.File, this.DestinationFileSystem, 
								_confirmDestInfo, 
								TransferConfirmNextActions.Cancel, 
								TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, 
								exception,
								TransferConfirmReason.FileTransferFailed);

							this.SourceFileSystem.OnTransferConfirm(this.SourceFileSystem, _confirmArgs);
							this.DestinationFileSystem.OnTransferConfirm(this.DestinationFileSystem, _confirmArgs);

							if (_confirmArgs.NextAction == TransferConfirmNextActions.Retry) 
							{
								// The next pass skips the lookup and forces an overwrite.
								_retryOnError = true;
								continue;
							}
						
							if (_confirmArgs.NextAction == TransferConfirmNextActions.Rename) 
							{
								// A relative NewName replaces only the leaf of the current target.
								// A rooted one replaces the whole path.
								if (!this.DestinationFileSystem.IsPathRooted(_confirmArgs.NewName)) 
								{
									String _dir, _tmp;
									FileSystemPath.SplitPath(_destName, out _dir, out _tmp);
									_destName = this.DestinationFileSystem.CombinePath(_dir, _confirmArgs.NewName);
								} 
								else 
								{
									_destName = _confirmArgs.NewName;
								}

								_retryOnError = true;
								continue;
							}

							// Thrown from inside the catch, this exception goes straight to the
							// outer catch rather than to the retry loop.
							if (_confirmArgs.NextAction == TransferConfirmNextActions.Cancel) 
								throw new FileOperationException(msg, exception, FileOperationExceptionStatus.TransferFailed);

							// Count this file as skipped
							MainSourceFileSystem.totalBytesTransferred += item.File.Length;
							MainDestinationFileSystem.totalBytesTransferred += item.File.Length;
							MainSourceFileSystem.filesTransferred++;
							MainDestinationFileSystem.filesTransferred++;

							FileSystemProgressEventArgs _skipArgs = new FileSystemProgressEventArgs(null, TransferState.FileSkipped, 0L, 0, this.SourceFileSystem, item.File.FullName, 
								this.DestinationFileSystem, _destName, null, 0L, 0L, item.File.Length, null);

							// Skip after a failure is counted and reported the same way as a
							// skipped existing file.
							MainSourceFileSystem.OnProgress(_skipArgs);
							MainDestinationFileSystem.OnProgress(_skipArgs);
							break;
						}
					}
				}
				catch (System.Exception exception) 
				{
					// Handled as for directories: with ThreadId -1 the error goes to the caller,
					// OperationCanceled counts as success, and anything else is stored with a
					// false result.
					NetTrace.WriteLine((TraceEventCache) null, this, TraceEventType.Verbose, 0, "Error: " + exception.Message, "FileSystem");

					// If no error handling is required then rethrow back the exception 
					if (ThreadId == -1) 
						throw;

					// Ignore OperationCanceled exception
					FileOperationException _fileException = exception as FileOperationException;
					if (_fileException != null && _fileException.Status == FileOperationExceptionStatus.OperationCanceled) 
						return true;

					lastException = exception;
					return false;
				}
				#endregion

				// Reached when a skip breaks out of the copy loop.
				return true;
			}
			#endregion
		}
	}
}
