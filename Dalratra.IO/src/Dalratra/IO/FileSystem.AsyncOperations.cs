using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using Dalratra;
using Dalratra.Net;

namespace Dalratra.IO {
	/// <summary>
	/// Provides methods for retrieving or modifying information from any operating system,
	/// by means of a given <see cref="FileSystemProvider"/> enumerator.
	/// </summary>
	public abstract partial class FileSystem: Component, IFileSystem {
		#region GetFileLength
		/// <summary>
		/// Raises the <see cref="GetFileLengthCompleted"/> event.
		/// </summary>
		protected virtual void OnGetFileLengthCompleted(IAsyncResult asyncResult) {
			// The delegate field is read once into a local, so a handler removed on another thread
			// between the check and the call cannot make it null.
			EventHandler<AsyncMethodCompletedEventArgs> handler = GetFileLengthCompleted;
			if(handler != null) {
				if(synchronizingObject != null) {
					// BeginInvoke queues the handler on the synchronizing object's thread and
					// returns without waiting, so this callback never blocks on the UI thread and
					// handler exceptions are not seen here.
					synchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else {
					// Without a synchronizing object the handler runs on the thread that completed
					// the operation, so handlers touching UI controls must marshal themselves.
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins an asynchronous operation to retrieve the specified file's size from the host as an <see cref="Int64"/>.
		/// </summary>
		/// <param name="remotePath">The remote path to retrieve the size for.</param>
		/// <param name="callback">An optional, asynchronous delegate that is invoked when the method completes.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginGetFileLength(String remotePath, AsyncCallback callback, Object state) {
			// Validation runs before any work is queued, so a bad path throws on the calling
			// thread instead of surfacing from the End call.
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// The path travels inside an object array whose order must match what the
			// GetFileLength method id expects on the worker side.
			return BeginInvokeOperation(callback, state, FileSystemMethods.GetFileLengthMethod, new Object[] { remotePath });
		}
		
		/// <summary>
		/// Begins an asynchronous operation to retrieve the specified file's size from the host as an <see cref="Int64"/>.
		/// </summary>
		/// <param name="remotePath">The remote path to retrieve the size for.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginGetFileLength(String remotePath, Object state) {
			// Passing the event-raising method as the callback is what makes
			// GetFileLengthCompleted fire; the overload taking an explicit callback raises no
			// event unless that callback does so.
			return BeginGetFileLength(remotePath, new AsyncCallback(OnGetFileLengthCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to retrieve the specified file's size from the host as an <see cref="Int64"/>.
		/// </summary>
		/// <param name="remotePath">The remote path to retrieve the size for.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginGetFileLength(String remotePath) {
			return BeginGetFileLength(remotePath, new AsyncCallback(OnGetFileLengthCompleted), null);
		}
		
		/// <summary>
		/// Ends an asynchronous operation to retrieve the specified file's size from the host as an <see cref="Int64"/>.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> obtained from the corresponding begin operation.</param>
		/// <returns>The size of the file as an <see cref="Int64"/>.</returns>
		public Int64 EndGetFileLength(IAsyncResult asyncResult) {
			// The cast assumes the GetFileLength method produced a boxed Int64; the method id must
			// match the one used at Begin.
			return (Int64) EndInvokeOperation(asyncResult, FileSystemMethods.GetFileLengthMethod);
		}
		#endregion
		#region GetFileInfo
		/// <summary>
		/// Occurs after <see cref="BeginGetFileInfo(String)"/>, <see cref="BeginGetFileInfo(String, Object)"/> or <see cref="BeginGetFileInfo(String, AsyncCallback, Object)"/> has been completed.
		/// </summary>
		[Description("Occurs after a BeginGetFileInfo call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetFileInfoCompleted {
			// Synchronized locks on the instance, so adds and removes from different threads
			// cannot lose a handler through a racing read-modify-write.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				getFileInfoCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				getFileInfoCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="GetFileInfoCompleted"/> event.
		/// </summary>
		protected virtual void OnGetFileInfoCompleted(IAsyncResult asyncResult) {
			EventHandler<AsyncMethodCompletedEventArgs> handler = getFileInfoCompleted;
			if(handler != null) {
				if(synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else {
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins an asynchronous operation to retrieve the specified file's information.
		/// </summary>
		/// <param name="remotePath">The remote path to retrieve information about.</param>
		/// <param name="callback">An optional, asynchronous delegate that is invoked when the method completes.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginGetFileInfo(String remotePath, AsyncCallback callback, Object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// The completion event fires only through the overloads that pass
			// OnGetFileInfoCompleted as the callback.
			return BeginInvokeOperation(callback, state, FileSystemMethods.GetFileInfoMethod, new Object[] { remotePath });
		}
		
		/// <summary>
		/// Begins an asynchronous operation to retrieve the specified file's information.
		/// </summary>
		/// <param name="remotePath">The remote path to retrieve information about.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginGetFileInfo(String remotePath, Object state) {
			return BeginGetFileInfo(remotePath, new AsyncCallback(OnGetFileInfoCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to retrieve the specified file's information.
		/// </summary>
		/// <param name="remotePath">The remote path to retrieve information about.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginGetFileInfo(String remotePath) {
			return BeginGetFileInfo(remotePath, new AsyncCallback(OnGetFileInfoCompleted), null);
		}
		
		/// <summary>
		/// Ends an asynchronous operation to retrieve the specified file's information.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> obtained from the corresponding begin operation.</param>
		/// <returns>An <see cref="IFileInfo"/> instance containing the file's information.</returns>
		public IFileInfo EndGetFileInfo(IAsyncResult asyncResult) {
			// The result is cast to IFileInfo, so it must come from a GetFileInfo operation.
			return (IFileInfo) EndInvokeOperation(asyncResult, FileSystemMethods.GetFileInfoMethod);
		}
		#endregion
		#region ListDirectory
		/// <summary>
		/// Occurs after <see cref="BeginListDirectory()"/>, <see cref="BeginListDirectory(Object)"/>, <see cref="BeginListDirectory(String)"/>, <see cref="BeginListDirectory(String, Object)"/> or <see cref="BeginListDirectory(String, AsyncCallback, Object)"/> has been completed.
		/// </summary>
		[Description("Occurs after a BeginListDirectory call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ListDirectoryCompleted {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				listDirectoryCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				listDirectoryCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="ListDirectoryCompleted"/> event.
		/// </summary>
		protected virtual void OnListDirectoryCompleted(IAsyncResult asyncResult) {
			EventHandler<AsyncMethodCompletedEventArgs> handler = listDirectoryCompleted;
			if(handler != null) {
				if(synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else {
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory to list.</param>
		/// <param name="callback">An optional, asynchronous delegate that is invoked when the method completes.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListDirectory(String path, AsyncCallback callback, Object state) {
			// No path validation is done, since a null path means the current directory. The two
			// extra arguments, null and false, are fixed here and are part of the argument order
			// the ListDirectory method id expects.
			return BeginInvokeOperation(callback, state, FileSystemMethods.ListDirectoryMethod, new Object[] { path, null, false });
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory to list.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListDirectory(String path, Object state) {
			return BeginListDirectory(path, new AsyncCallback(OnListDirectoryCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory to list.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListDirectory(String path) {
			return BeginListDirectory(path, new AsyncCallback(OnListDirectoryCompleted), null);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the current directory.
		/// </summary>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListDirectory(Object state) {
			// A null path lists the current directory, as the other parameterless overloads do.
			return BeginListDirectory(null, new AsyncCallback(OnListDirectoryCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the current directory.
		/// </summary>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListDirectory() {
			return BeginListDirectory(null, new AsyncCallback(OnListDirectoryCompleted), null);
		}
		
		/// <summary>
		/// Ends an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> obtained from the corresponding begin operation.</param>
		/// <returns>An <see cref="IFileInfoCollection"/> containing information about the files in the specified directory.</returns>
		public IFileInfoCollection EndListDirectory(IAsyncResult asyncResult) {
			// Passing the ListDirectory id lets the End call match the result to the operation it
			// came from before the cast.
			return (IFileInfoCollection) EndInvokeOperation(asyncResult, FileSystemMethods.ListDirectoryMethod);
		}
		#endregion
		#region ListName
		/// <summary>
		/// Occurs after <see cref="BeginListName(String)"/>, <see cref="BeginListName(String, Object)"/> or <see cref="BeginListName(String, AsyncCallback, Object)"/> has been completed.
		/// </summary>
		[Description("Occurs after a BeginListName call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ListNameCompleted {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				listNameCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				listNameCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="ListNameCompleted"/> event.
		/// </summary>
		protected virtual void OnListNameCompleted(IAsyncResult asyncResult) {
			EventHandler<AsyncMethodCompletedEventArgs> handler = listNameCompleted;
			if(handler != null) {
				if(synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else {
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory to list.</param>
		/// <param name="callback">An optional, asynchronous delegate that is invoked when the method completes.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListName(String path, AsyncCallback callback, Object state) {
			// Unlike the single-file operations, the path is not validated because it is optional.
			return BeginInvokeOperation(callback, state, FileSystemMethods.ListNameMethod, new Object[] { path });
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory to list.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListName(String path, Object state) {
			return BeginListName(path, new AsyncCallback(OnListNameCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory to list.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListName(String path) {
			return BeginListName(path, new AsyncCallback(OnListNameCompleted), null);
		}
		
		/// <summary>
		/// Ends an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> obtained from the corresponding begin operation.</param>
		/// <returns>A <see cref="String"/> array containing the names of the files and directories in the specified directory.</returns>
		public String[] EndListName(IAsyncResult asyncResult) {
			// The result is cast to a String array of names, so the asyncResult must come from
			// BeginListName.
			return (String[]) EndInvokeOperation(asyncResult, FileSystemMethods.ListNameMethod);
		}
		#endregion
		#region ListRawName
		/// <summary>
		/// Occurs after <see cref="BeginListRawName(String)"/>, <see cref="BeginListRawName(String, Object)"/> or <see cref="BeginListRawName(String, AsyncCallback, Object)"/> has been completed.
		/// </summary>
		[Description("Occurs after a BeginListRawName call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ListRawNameCompleted {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				listRawNameCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				listRawNameCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="ListRawNameCompleted"/> event.
		/// </summary>
		protected virtual void OnListRawNameCompleted(IAsyncResult asyncResult) {
			EventHandler<AsyncMethodCompletedEventArgs> handler = listRawNameCompleted;
			if(handler != null) {
				if(synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else {
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory.</param>
		/// <param name="callback">An optional, asynchronous delegate that is invoked when the method completes.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListRawName(String path, AsyncCallback callback, Object state) {
			// The path is not validated here; it is passed as the only argument for ListRawName.
			return BeginInvokeOperation(callback, state, FileSystemMethods.ListRawNameMethod, new Object[] { path });
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListRawName(String path, Object state) {
			return BeginListRawName(path, new AsyncCallback(OnListRawNameCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="path">An optional path to a directory.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginListRawName(String path) {
			return BeginListRawName(path, new AsyncCallback(OnListRawNameCompleted), null);
		}
		
		/// <summary>
		/// Ends an asynchronous operation to list the contents of the specified directory.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> obtained from the corresponding begin operation.</param>
		/// <returns>A <see cref="String"/> array containing the raw information of the files and directories in the specified directory.</returns>
		public String[] EndListRawName(IAsyncResult asyncResult) {
			// The returned strings are raw listing lines, not parsed names, and come from the
			// ListRawName operation.
			return (String[]) EndInvokeOperation(asyncResult, FileSystemMethods.ListRawNameMethod);
		}
		#endregion
		#region Rename
		/// <summary>
		/// Occurs after <see cref="BeginRename(String, String)"/>, <see cref="BeginRename(String, String, Object)"/> or <see cref="BeginRename(String, String, AsyncCallback, Object)"/> has been completed.
		/// </summary>
		[Description("Occurs after a BeginRename call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> RenameCompleted {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				renameCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				renameCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="RenameCompleted"/> event.
		/// </summary>
		protected virtual void OnRenameCompleted(IAsyncResult asyncResult) {
			EventHandler<AsyncMethodCompletedEventArgs> handler = renameCompleted;
			if(handler != null) {
				if(synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else {
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins an asynchronous operation to rename the specified remote path.
		/// </summary>
		/// <param name="fromPath">The remote path to rename.</param>
		/// <param name="toPath">The new path to use.</param>
		/// <param name="callback">An optional, asynchronous delegate that is invoked when the method completes.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginRename(String fromPath, String toPath, AsyncCallback callback, Object state) {
			// Both paths are checked before anything is queued, source first, so a bad source is
			// reported even when the target is also bad.
			FileSystemPath.ValidateRemotePath(fromPath, "fromPath");
			FileSystemPath.ValidateRemotePath(toPath, "toPath");
			// Source then target order in the array must match what the Rename method id expects.
			return BeginInvokeOperation(callback, state, FileSystemMethods.RenameMethod, new Object[] { fromPath, toPath });
		}
		
		/// <summary>
		/// Begins an asynchronous operation to rename the specified remote path.
		/// </summary>
		/// <param name="fromPath">The remote path to rename.</param>
		/// <param name="toPath">The new path to use.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginRename(String fromPath, String toPath, Object state) {
			return BeginRename(fromPath, toPath, new AsyncCallback(OnRenameCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to rename the specified remote path.
		/// </summary>
		/// <param name="fromPath">The remote path to rename.</param>
		/// <param name="toPath">The new path to use.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginRename(String fromPath, String toPath) {
			return BeginRename(fromPath, toPath, new AsyncCallback(OnRenameCompleted), null);
		}
		
		/// <summary>
		/// Ends an asynchronous operation to rename the specified remote path.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> obtained from the corresponding begin operation.</param>
		public void EndRename(IAsyncResult asyncResult) {
			// The result is discarded, but the End call is still needed to complete the operation
			// and surface any error it raised.
			EndInvokeOperation(asyncResult, FileSystemMethods.RenameMethod);
		}
		#endregion
		#region SetLastWriteTime
		/// <summary>
		/// Occurs after <see cref="BeginSetLastWriteTime(String, DateTime)"/>, <see cref="BeginSetLastWriteTime(String, DateTime, Object)"/> or <see cref="BeginSetLastWriteTime(String, DateTime, AsyncCallback, Object)"/> has been completed.
		/// </summary>
		[Description("Occurs after a BeginSetLastWriteTime call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> SetLastWriteTimeCompleted {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				setLastWriteTimeCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				setLastWriteTimeCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="SetLastWriteTimeCompleted"/> event.
		/// </summary>
		protected virtual void OnSetLastWriteTimeCompleted(IAsyncResult asyncResult) {
			EventHandler<AsyncMethodCompletedEventArgs> handler = setLastWriteTimeCompleted;
			if(handler != null) {
				if(synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else {
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}
		
		/// <summary>
		/// Begins an asynchronous operation to set the specified remote path's last modification time.
		/// </summary>
		/// <param name="remotePath">The remote path to change the date/time for.</param>
		/// <param name="newDateTime">The new date/time value.</param>
		/// <param name="callback">An optional, asynchronous delegate that is invoked when the method completes.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginSetLastWriteTime(String remotePath, DateTime newDateTime, AsyncCallback callback, Object state) {
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// The DateTime is boxed into the argument array after the path, in the order the
			// SetLastWriteTime method id expects.
			return BeginInvokeOperation(callback, state, FileSystemMethods.SetLastWriteTimeMethod, new Object[] { remotePath, newDateTime });
		}
		
		/// <summary>
		/// Begins an asynchronous operation to set the specified remote path's last modification time.
		/// </summary>
		/// <param name="remotePath">The remote path to change the date/time for.</param>
		/// <param name="newDateTime">The new date/time value.</param>
		/// <param name="state">A user specified state object that can be retrieved when the operation completes.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginSetLastWriteTime(String remotePath, DateTime newDateTime, Object state) {
			return BeginSetLastWriteTime(remotePath, newDateTime, new AsyncCallback(OnSetLastWriteTimeCompleted), state);
		}
		
		/// <summary>
		/// Begins an asynchronous operation to set the specified remote path's last modification time.
		/// </summary>
		/// <param name="remotePath">The remote path to change the date/time for.</param>
		/// <param name="newDateTime">The new date/time value.</param>
		/// <returns>An <see cref="IAsyncResult"/>, that represents the status of the asynchronous operation.</returns>
		public IAsyncResult BeginSetLastWriteTime(String remotePath, DateTime newDateTime) {
			return BeginSetLastWriteTime(remotePath, newDateTime, new AsyncCallback(OnSetLastWriteTimeCompleted), null);
		}
		
		/// <summary>
		/// Ends an asynchronous operation to set the specified remote path's last modification time.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> obtained from the corresponding begin operation.</param>
		public void EndSetLastWriteTime(IAsyncResult asyncResult) {
			// Like EndRename, this returns nothing but must still be called to observe failures.
			EndInvokeOperation(asyncResult, FileSystemMethods.SetLastWriteTimeMethod);
		}
		#endregion
		
		#region ThreadsCompleted event
		/// <summary>
		/// Occurs after all threads used to upload or download files have been completed.
		/// </summary>
		[Description("Occurs after all threads used to upload or download files have been completed.")]
		public event ThreadsCompletedEventHandler ThreadsCompleted {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				threadsCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				threadsCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="ThreadsCompleted"/> event.
		/// </summary>
		/// <param name="e">An <see cref="ThreadsCompletedEventArgs"/> that contains event information.</param>
		protected virtual void OnThreadsCompleted(ThreadsCompletedEventArgs e) {
			// Unlike the completion events, ThreadsCompleted is raised directly on the calling
			// thread and ignores the synchronizing object.
			ThreadsCompletedEventHandler handler = threadsCompleted;
			if(handler != null) {
				handler(this, e);
			}
		}
		#endregion
		#region ThreadCompleted event
		/// <summary>
		/// Occurs after the thread using this class instance has been completed.
		/// </summary>
		[Description("Occurs after the thread using this class instance has been completed.")]
		public event ThreadCompletedEventHandler ThreadCompleted {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				threadCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				threadCompleted -= value;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="ThreadCompleted"/> event.
		/// </summary>
		/// <param name="e">An <see cref="ThreadCompletedEventArgs"/> that contains event information.</param>
		protected virtual void OnThreadCompleted(ThreadCompletedEventArgs e) {
			// ThreadCompleted is also raised without marshalling, so handlers run on whichever
			// thread calls this method.
			ThreadCompletedEventHandler handler = threadCompleted;
			if(handler != null) {
				handler(this, e);
			}
		}
		#endregion
		#region SynchronizingObject property
		/// <summary>
		/// Gets or sets the object used to marshal event-handler calls when they are rised.
		/// </summary>
		[Category("Behavior"), DefaultValue(null), Description("Specifies the object used to marshal event-handler calls when they are rised.")]
		public ISynchronizeInvoke SynchronizingObject {
			get {
				// In design mode with no object set, the designer host's root component is adopted
				// when it implements ISynchronizeInvoke, so handlers dropped on a form are
				// marshalled to that form without explicit setup. The found object is stored in
				// the field, so later reads return it even after leaving this branch, and the
				// lookup runs only while the field is still null.
				if(synchronizingObject == null && DesignMode) {
					// GetService returns null when the component is not sited, so the host is
					// checked before use.
					IDesignerHost host = (IDesignerHost) GetService(typeof(IDesignerHost));
					if(host != null) {
						Object value = host.RootComponent;
						if(value is ISynchronizeInvoke) {
							synchronizingObject = (ISynchronizeInvoke) value;
						}
					}
				}
				return synchronizingObject;
			}
			set {
				// Setting null makes the completion methods call handlers directly on whichever
				// thread completes the operation.
				synchronizingObject = value;
			}
		}
		#endregion
	}
}
