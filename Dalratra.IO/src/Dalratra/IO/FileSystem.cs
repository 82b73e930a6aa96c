using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;
using System.Runtime.CompilerServices;
using Dalratra.Net;


namespace Dalratra.IO
{
    #region FileSystem

    /// <summary>
	///   Provides instance methods for the creating, copying, moving, and deletion
	///   of files and directories.
    ///
    ///   An asynchronous local or remote file system operation is done using
    ///   a number of individual steps.  Each step is a separate request or command.
    ///   Each command is initiated with a “Begin” + <i>Operation Name</i> call
    ///   and completed with an “End” + <i>Operation Name</i> call.  Completion
    ///   handlers are also available to further ease asynchronous
    ///   programming.
    ///
    ///   When no commands are in progress, the file system facility
    ///   is available for other commands.  <b>File</b> and <b>Directory</b> state data
    ///   is reported for local and remote file systems using <see cref="IFileInfo"/> and
    ///   <see cref="IDirectoryInfo"/> objects.
    ///
    /// </summary>
	[ToolboxItem(false)]
	public abstract partial class FileSystem : Component, IFileSystem
	{
        #region Fields
        private enum OperationState
        {
            Idle,
            Running,
            Canceling
        }

        private int activeThreadCount;
        internal long totalBytesTransferred;
        internal int filesTransferred;
        internal int totalFiles;
        internal long totalSize;
        private OperationState state;
        private int loopDepth;
        private int completedThreadCount;

        /// <summary>
        ///   Compares <see cref="IFileInfo"/> objects by size.
        /// </summary>
        public static IComparer<IFileInfo> FileSizeComparer;

        /// <summary>
        ///   Compares <see cref="IFileInfo"/> objects by content.
        /// </summary>
        public static IComparer<IFileInfo> FileContentComparer;

        /// <summary>
        ///   Compares <see cref="IFileInfo"/> objects by attributes.
        /// </summary>
        public static IComparer<IFileInfo> FileAttributesComparer;

        /// <summary>
        ///   Compares <see cref="IFileInfo"/> objects by name.
        /// </summary>
        public static IComparer<IFileInfo> FileNameComparer;

        /// <summary>
        ///   Compares <see cref="IFileInfo"/> objects by last write time.
        /// </summary>
        public static IComparer<IFileInfo> FileLastWriteTimeComparer;

        private ISynchronizeInvoke synchronizingObject;
        #endregion


        #region Abstract members
        protected abstract Exception ProcessException(Exception x);

        public abstract bool ChangeDirectoryBeforeListing { get; set; }

        public abstract bool ChangeDirectoryBeforeFileOperation { get; set; }

        public abstract char[] DirectorySeparators { get; }

        public abstract char[] InvalidPathChars { get; }

        public abstract string GetCurrentDirectory();

        public abstract void SetCurrentDirectory(string path);

        public abstract string NormalizePath(string path);

        public abstract CanGetStreamResult CanGetStreamForWriting { get; }

        public abstract CanGetStreamResult CanGetStreamForReading { get; }

        public abstract IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size);

        public abstract void CreateDirectory(string path);

        public abstract void DeleteDirectory(string path);

        public abstract IFileInfoCollection ListDirectory();

        public abstract IFileInfoCollection ListDirectory(SearchCondition searchCondition);

        public abstract IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories);

        public abstract IFileInfoCollection ListDirectory(string path);

        public abstract IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition);

        public abstract IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool alwaysIncludeDirectories);

        public abstract string[] ListName();

        public abstract string[] ListName(string path);

        public abstract string[] ListRawName();

        public abstract string[] ListRawName(string path);

        public abstract bool DirectoryExists(string directoryPath);

        protected abstract void ValidatePath(string path, string paramName);

        protected abstract void ValidatePathCanBeEmpty(string path, string paramName);

        public abstract string CombinePath(string path1, string path2);

        public abstract string GetDirectoryName(string path);

        public abstract string GetFileName(string path);

        public abstract bool IsPathRooted(string path);

        public abstract bool FileExists(string filePath);

        public abstract void Rename(string path, string newPath);

        public abstract void SetLastWriteTime(string path, DateTime lastWriteTime);

        public abstract DateTime GetLastWriteTime(string path);

        public abstract long GetFileLength(string filePath);

        public abstract long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourcePath, Stream source, long sourceOffset, string destinationFilePath, long destinationOffset, long length);

        public abstract long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourcePath, Stream source, string destinationFilePath);

        public abstract long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, long sourceOffset, IFileSystem destinationFileSystem, string destinationPath, Stream destinationStream, long length);

        public abstract long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, IFileSystem destinationFileSystem, string destinationPath, Stream destinationStream);

        public abstract Stream GetStreamForWriting(string filePath);

        public abstract Stream GetStreamForReading(string filePath);

        public abstract IFileInfo GetFileInfo(string path);

        public abstract void DeleteFile(string path);

        public abstract FileSystemFeatures FileSystemFeatures { get; }

        public abstract IFileSystem Clone();
        #endregion


        #region Asynchronous method invocation
        /// <summary>
        ///   Starts the asynchronous invocation of <paramref name="method"/>
        ///   with the given arguments.
        /// </summary>
        internal virtual IAsyncResult BeginInvokeOperation(AsyncCallback callback, object state, MethodInfo method, params object[] args)
        {
            // A null argument array is replaced with a one-element array.
            if (args == null)
                args = new object[1];

            // The async result owns the started invocation. The matching End call must pass back
            // this same object.
            FileSystemAsyncResult asyncResult = new FileSystemAsyncResult(this, method, callback, state, args);
            asyncResult.Start();
            return asyncResult;
        }


        /// <summary>
        ///   Completes the asynchronous invocation of <paramref name="method"/>
        ///   and returns its result.
        /// </summary>
        internal virtual object EndInvokeOperation(IAsyncResult asyncResult, MethodBase method)
        {
            FileSystemAsyncResult fileSystemAsyncResult = asyncResult as FileSystemAsyncResult;
            MethodInfo methodInfo = method as MethodInfo;

            // This rejects results that did not come from BeginInvokeOperation, or a method that is
            // not a MethodInfo. method.Name is used in the message, so method itself must not be
            // null.
            if (fileSystemAsyncResult == null || methodInfo == null)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.",
                    method.Name), "asyncResult");

            // Failures are carried as the result value: an Exception result is rethrown instead of
            // returned.
            object result = fileSystemAsyncResult.GetResult(this, methodInfo);
            Exception exception = result as Exception;
            if (exception == null)
                return result;

            FileOperationException fileOperationException = exception as FileOperationException;
            // FileOperationException passes through unchanged, while any other exception is
            // wrapped with status AsyncCallError and kept as the inner exception.
            if (fileOperationException != null)
                throw fileOperationException;

            throw new FileOperationException("Asynchronous call exception.", exception, FileOperationExceptionStatus.AsyncCallError);
        }
        #endregion


        #region GetDirectorySize
        /// <summary>
        ///   Occurs when an asynchronous operation completes its processing.  Each
        ///   async operation has its own event handler.
        /// </summary>
        /// <remarks>
        ///   This event will occur after a BeginGetDirectorySize call has been
        ///   completed.
        /// </remarks>
        /// <seealso cref="BeginGetDirectorySize(string, bool, SearchCondition, object)">BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions, object state)</seealso>
        /// <seealso cref="EndGetDirectorySize">EndGetDirectorySize(IAsyncResult)</seealso>
        [Description("Occurs after a BeginGetDirectorySize call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> GetDirectorySizeCompleted;


        /// <summary>
        ///   Raises the <see cref="GetDirectorySizeCompleted"/> event.
        /// </summary>
        /// <param name="asyncResult"> The <see cref="IAsyncResult"/> object that
        ///   represents the asynchronous operation. </param>
        protected virtual void OnGetDirectorySizeCompleted(IAsyncResult asyncResult)
        {
            // When a synchronizing object is set, the handler is queued to its thread with
            // BeginInvoke and does not block the worker. Otherwise it runs on the thread that
            // completed the operation.
            EventHandler<AsyncMethodCompletedEventArgs> handler = GetDirectorySizeCompleted;
            if (handler != null)
            {
                if (synchronizingObject != null)
                {
                    synchronizingObject.BeginInvoke(handler, new object[2]{this, new AsyncMethodCompletedEventArgs(asyncResult)});
                    return;
                }

                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        ///   Initiates asynchronous calculation of the size of the directory
        ///   specified using the <paramref name="path"/> and
        ///   <paramref name="recursive"/> parameters.  The long integer value
        ///   resulting from this calculation in bytes is obtained using the
        ///   <see cref="EndGetDirectorySize">EndGetDirectorySize</see> method.
        /// </summary>
        /// <param name="path"> Local path to the directory to calculate size. </param>
        ///
        /// <param name="recursive"> Specifies whether to include subdirectories
        ///   in the size calculation.  <see langword="true"/> to include
        ///   subdirectories; otherwise, <see langword="false"/>. </param>
        ///
        /// <param name="searchConditions"> Defines conditions for matching
        ///   certain <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/>
        ///   objects in the local file system.  An object can implement
        ///   conditions based on filename or the <see cref="IFileInfo"/>
        ///   and <see cref="IDirectoryInfo"/> structures.  If
        ///   <paramref name="searchConditions"/> is not <see langword="null"/>
        ///   the conditions must be met for objects to be included in the
        ///   calculation.  Objects not meeting conditions are always excluded.
        ///   Directories that are excluded will not be enumerated recursively.
        ///
        ///   <para> Use the
        ///   <see cref="Dalratra.IO.SearchCondition.And"/>
        ///  method to combine <see cref="SearchCondition"/> objects to refine
        ///   local to remote mirroring operations.  File system providers need
        ///   only include various predefined conditions for use with this method. </para>
        /// </param>
        ///
        /// <param name="callback"> The <see cref="AsyncCallback"/> delegate. </param>
        /// <param name="state"> Used to track status information. </param>
        ///
        /// <returns> An <see cref="IAsyncResult"/> that reference the pending call. </returns>
        ///
        /// <seealso cref="AsyncCallback"/>
        /// <seealso cref="EndGetDirectorySize">EndGetDirectorySize(IAsyncResult)</seealso>
        /// <seealso cref="FileSystem.GetDirectorySize(string, bool, SearchCondition)">FileSystem.GetDirectorySize(string path, bool recursive, SearchCondition searchConditions)</seealso>
        public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions, AsyncCallback callback, object state)
        {
            // The size path may be empty, unlike the delete path, which uses the non-empty
            // validation.
            FileSystemPath.ValidateRemotePathCanBeEmpty(path, "path");

            return BeginInvokeOperation(callback, state, FileSystemMethods.GetDirectorySizeMethod, path, recursive, searchConditions);
        }

        /// <summary>
        ///   This overload registers an event handler to report status
        /// </summary>
        ///
        /// <param name="path"> Local path to the directory to calculate size. </param>
        /// <param name="recursive"> Specifies whether to include subdirectories
        ///   in the size calculation.  <see langword="true"/> to include
        ///   subdirectories; otherwise, <see langword="false"/>. </param>
        /// <param name="searchConditions"> Defines conditions for matching
        ///   certain <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/>
        ///   objects in the local file system.  An object can implement
        ///   conditions based on filename or the <see cref="IFileInfo"/>
        ///   and <see cref="IDirectoryInfo"/> structures.  If
        ///   <paramref name="searchConditions"/> is not <see langword="null"/>
        ///   the conditions must be met for objects to be included in the
        ///   calculation.  Objects not meeting conditions are always excluded.
        ///   Directories that are excluded will not be enumerated recursively.
        ///
        ///   <para> Use the
        ///   <see cref="Dalratra.IO.SearchCondition.And"/>
        ///  method to combine <see cref="SearchCondition"/> objects to refine
        ///   local to remote mirroring operations.  File system providers need
        ///   only include various predefined conditions for use with this method. </para>
        /// </param>
        /// <param name="state"> Used to track and provide transfer accounting info. </param>
        /// <returns> An <see cref="IAsyncResult"/> that represents one or
        ///   more asynchronous requests. </returns>
        /// <seealso cref="EndGetDirectorySize">EndGetDirectorySize(IAsyncResult)</seealso>
        public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions, object state)
        {
            return BeginGetDirectorySize(path, recursive, searchConditions, new AsyncCallback(OnGetDirectorySizeCompleted), state);
        }


        /// <summary>
        ///   This overload requires no callbacks or additonal state information.
        /// </summary>
        /// <param name="path"> Local path to the directory to calculate size. </param>
        /// <param name="recursive"> Specifies whether to include subdirectories
        ///   in the size calculation.  <see langword="true"/> to include
        ///   subdirectories; otherwise, <see langword="false"/>. </param>
        /// <param name="searchConditions"> Defines conditions for matching
        ///   certain <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/>
        ///   objects in the local file system.  An object can implement
        ///   conditions based on filename or the <see cref="IFileInfo"/>
        ///   and <see cref="IDirectoryInfo"/> structures.  If
        ///   <paramref name="searchConditions"/> is not <see langword="null"/>
        ///   the conditions must be met for objects to be included in the
        ///   calculation.  Objects not meeting conditions are always excluded.
        ///   Directories that are excluded will not be enumerated recursively.
        ///
        ///   <para> Use the
        ///   <see cref="Dalratra.IO.SearchCondition.And"/>
        ///  method to combine <see cref="SearchCondition"/> objects to refine
        ///   local to remote mirroring operations.  File system providers need
        ///   only include various predefined conditions for use with this method. </para>
        /// </param>
        /// <returns> An <see cref="IAsyncResult"/> that represents one or more
        ///   asynchronous requests. </returns>
        /// <seealso cref="EndGetDirectorySize">EndGetDirectorySize(IAsyncResult)</seealso>
        public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions)
        {
            return BeginGetDirectorySize(path, recursive, searchConditions, new AsyncCallback(OnGetDirectorySizeCompleted), null);
        }


        /// <summary>
        ///   Completes the asynchronous calculation of the size of a directory
        ///   started with a BeginGetDirectorySize call.
        /// </summary>
        /// <param name="asyncResult"> An <see cref="IAsyncResult"/> that references
        ///   the pending call. </param>
        /// <returns> Total size of all files contained within the directory in bytes. </returns>
        /// <seealso cref="FileSystem.GetDirectorySize(string, bool)">GetDirectorySize(string path, bool recursive)</seealso>
        /// <seealso cref="GetDirectorySizeCompleted">GetDirectorySizeCompleted</seealso>
        public long EndGetDirectorySize(IAsyncResult asyncResult)
        {
            // The cast assumes the invoked method yields a long; it is reached only when no
            // exception was returned.
            return (long)EndInvokeOperation(asyncResult, FileSystemMethods.GetDirectorySizeMethod);
        }
        #endregion GetDirectorySize


        #region DeleteDirectory
        /// <summary>
        ///   Occurs when an asynchronous operation completes its processing.  Each
        ///   async operation has its own event handler.
        /// </summary>
        /// <remarks> This event will occur after a BeginDeleteDirectory call has
        ///   been completed. </remarks>
        /// <seealso cref="BeginDeleteDirectory(string, object)">BeginDeleteDirectory(string path, object state)</seealso>
        /// <seealso cref="EndDeleteDirectory">EndDeleteDirectory(IAsyncResult)</seealso>
        [Description("Occurs after a BeginDeleteDirectory call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DeleteDirectoryCompleted;


        /// <summary>
        ///   Raises the <see cref="DeleteDirectoryCompleted"/> event.
        /// </summary>
        /// <param name="asyncResult"> The <see cref="IAsyncResult"/> object that
        ///   represents the asynchronous operation. </param>
        protected virtual void OnDeleteDirectoryCompleted(IAsyncResult asyncResult)
        {
            // The same dispatch rules as OnGetDirectorySizeCompleted apply: marshal through the
            // synchronizing object if one is set, else invoke inline.
            EventHandler<AsyncMethodCompletedEventArgs> handler = DeleteDirectoryCompleted;
            if (handler != null)
            {
                if (synchronizingObject != null)
                {
                    synchronizingObject.BeginInvoke(handler, new object[2]{this, new AsyncMethodCompletedEventArgs(asyncResult)});
                    return;
                }

                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        ///   Initiates asynchronous deletion of the directory specified using the
        ///   <paramref name="path"/> and <paramref name="recursive"/> parameters.
        /// </summary>
        /// <param name="path"> Local path to the directory to be deleted.
        ///
        ///   <para> The directory specified by <paramref name="path"/> must be
        ///   empty, unless <paramref name="recursive"/> is <see langword="true"/>;
        ///   otherwise, <see cref="FileOperationException"/> exception is raised. </para>
        /// </param>
        ///
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories.
        ///
        ///   <para><see langword="true"/> to recursively delete; otherwise,
        ///   <see langword="false"/>. </para>
        /// </param>
        ///
        /// <param name="searchConditions"> Defines conditions for matching certain
        ///   <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/> objects.
        ///   An object can implement conditions based on filename or the
        ///   <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/> structures.
        ///   If <paramref name="searchConditions"/> is not <see langword="null"/>
        ///   the conditions must be met for objects to be deleted.
        ///   Objects not meeting conditions are always ignored.
        ///
        ///   <para> Use the
        ///   <see cref="SearchConditionExtensions.And"/>
        ///  method to combine <see cref="SearchCondition"/> objects to refine
        ///   local to remote mirroring operations.  File system providers need
        ///   only include various predefined conditions for use with this method. </para>
        /// </param>
        ///
        /// <param name="callback"> The <see cref="AsyncCallback"/> delegate. </param>
        /// <param name="state"> Used to track status information. </param>
        /// <returns> An <see cref="IAsyncResult"/> that references the pending call. </returns>
        /// <seealso cref="AsyncCallback"/>
        /// <seealso cref="EndDeleteDirectory">EndDeleteDirectory(IAsyncResult)</seealso>
        /// <seealso cref="FileSystem.DeleteDirectory(string, bool, SearchCondition)">DeleteDirectory(string path, bool recursive, SearchCondition searchConditions)</seealso>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, SearchCondition searchConditions, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(path, "path");

            return BeginInvokeOperation(callback, state, FileSystemMethods.DeleteDirectoryMethod, path, recursive, searchConditions);
        }


        /// <summary>
        ///   This overload registers an event handler to report status.
        /// </summary>
        /// <param name="path"> Local path to the directory to be deleted.
        ///
        ///   <para> The directory specified by <paramref name="path"/> must be
        ///   empty, unless <paramref name="recursive"/> is <see langword="true"/>;
        ///   otherwise, <see cref="FileOperationException"/> exception is raised. </para>
        /// </param>
        ///
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories.
        ///
        ///   <para><see langword="true"/> to recursively delete; otherwise,
        ///   <see langword="false"/>. </para>
        /// </param>
        ///
        /// <param name="searchConditions"> Defines conditions for matching certain
        ///   <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/> objects.
        ///   An object can implement conditions based on filename or the
        ///   <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/> structures.
        ///   If <paramref name="searchConditions"/> is not <see langword="null"/>
        ///   the conditions must be met for objects to be deleted.
        ///   Objects not meeting conditions are always ignored.
        ///
        ///   <para> Use the
        ///   <see cref="SearchConditionExtensions.And"/>
        ///  method to combine <see cref="SearchCondition"/> objects to refine
        ///   local to remote mirroring operations.  File system providers need
        ///   only include various predefined conditions for use with this method. </para>
        /// </param>
        ///
        /// <param name="state"> Used to track and provide transfer accounting info. </param>
        ///
        /// <returns> An <see cref="IAsyncResult"/> that represents one or
        ///   more asynchronous requests. </returns>
        /// <seealso cref="EndDeleteDirectory">EndDeleteDirectory(IAsyncResult)</seealso>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, SearchCondition searchConditions, object state)
        {
            return BeginDeleteDirectory(path, recursive, searchConditions, new AsyncCallback(OnDeleteDirectoryCompleted), state);
        }


        /// <summary>
        ///   This overload requires no callbacks or additonal state information.
        /// </summary>
        ///
        /// <param name="path"> Local path to the directory to be deleted.
        ///
        ///   <para> The directory specified by <paramref name="path"/> must be
        ///   empty, unless <paramref name="recursive"/> is <see langword="true"/>;
        ///   otherwise, <see cref="FileOperationException"/> exception is raised. </para>
        /// </param>
        ///
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories.
        ///
        ///   <para><see langword="true"/> to recursively delete; otherwise,
        ///   <see langword="false"/>. </para>
        /// </param>
        ///
        /// <param name="searchConditions"> Defines conditions for matching certain
        ///   <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/> objects.
        ///   An object can implement conditions based on filename or the
        ///   <see cref="IFileInfo"/> and <see cref="IDirectoryInfo"/> structures.
        ///   If <paramref name="searchConditions"/> is not <see langword="null"/>
        ///   the conditions must be met for objects to be deleted.
        ///   Objects not meeting conditions are always ignored.
        ///
        ///   <para> Use the
        ///   <see cref="SearchConditionExtensions.And"/>
        ///  method to combine <see cref="SearchCondition"/> objects to refine
        ///   local to remote mirroring operations.  File system providers need
        ///   only include various predefined conditions for use with this method. </para>
        /// </param>
        /// <returns> An <see cref="IAsyncResult"/> that represents one or more
        ///   asynchronous requests. </returns>
        /// <seealso cref="EndDeleteDirectory">EndDeleteDirectory(IAsyncResult)</seealso>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, SearchCondition searchConditions)
        {
            return BeginDeleteDirectory(path, recursive, searchConditions, new AsyncCallback(OnDeleteDirectoryCompleted), null);
        }


        /// <summary>
        ///   Initiates asynchronous deletion of the directory specified using the
        ///   <paramref name="path"/> and <paramref name="recursive"/> parameters
        ///   without search conditions.
        /// </summary>
        /// <param name="path"> Local path to the directory to be deleted. </param>
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories. </param>
        /// <param name="callback"> The <see cref="AsyncCallback"/> delegate. </param>
        /// <param name="state"> Used to track status information. </param>
        /// <returns> An <see cref="IAsyncResult"/> that references the pending call. </returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(path, "path");

            return BeginInvokeOperation(callback, state, FileSystemMethods.DeleteDirectoryMethod, path, recursive, null);
        }


        /// <summary>
        ///   This overload registers an event handler to report status.
        /// </summary>
        /// <param name="path"> Local path to the directory to be deleted.
        ///
        ///   <para> The directory specified by <paramref name="path"/> must be
        ///   empty, unless <paramref name="recursive"/> is <see langword="true"/>;
        ///   otherwise, <see cref="FileOperationException"/> exception is raised. </para>
        /// </param>
        ///
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories.
        ///
        ///   <para><see langword="true"/> to recursively delete; otherwise,
        ///   <see langword="false"/>. </para>
        /// </param>
        ///
        /// <param name="state"> Used to track and provide transfer accounting info. </param>
        ///
        /// <returns> An <see cref="IAsyncResult"/> that represents one or
        ///   more asynchronous requests. </returns>
        /// <seealso cref="EndDeleteDirectory">EndDeleteDirectory(IAsyncResult)</seealso>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, object state)
        {
            return BeginDeleteDirectory(path, recursive, new AsyncCallback(OnDeleteDirectoryCompleted), state);
        }


        /// <summary>
        ///   This overload requires no callbacks or additonal state information.
        /// </summary>
        ///
        /// <param name="path"> Local path to the directory to be deleted.
        ///
        ///   <para> The directory specified by <paramref name="path"/> must be
        ///   empty, unless <paramref name="recursive"/> is <see langword="true"/>;
        ///   otherwise, <see cref="FileOperationException"/> exception is raised. </para>
        /// </param>
        ///
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories.
        ///
        ///   <para><see langword="true"/> to recursively delete; otherwise,
        ///   <see langword="false"/>. </para>
        /// </param>
        ///
        /// <returns> An <see cref="IAsyncResult"/> that represents one or
        ///   more asynchronous requests. </returns>
        /// <seealso cref="EndDeleteDirectory">EndDeleteDirectory(IAsyncResult)</seealso>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive)
        {
            return BeginDeleteDirectory(path, recursive, (SearchCondition)null);
        }

        /// <summary>
        ///   This overload is used to delete the remote directory without giving
        ///   the local folder hierarchy (when synchronizing files).
        ///   This overload always asserts recursive=false because an empty (unmatched)
        ///   local path does not specify confirmation to recursively delete
        ///   the remote directory and all of its matched contents.
        /// </summary>
        /// <param name="remotePath"> Local path to the remote directory to be deleted. </param>
        /// <param name="callback"> The <see cref="AsyncCallback"/> delegate. </param>
        /// <param name="state"> Used to track status information. </param>
        /// <returns> An <see cref="IAsyncResult"/> that represents one or
        ///   more asynchronous requests. </returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // Recursion is forced off here, so only an empty remote directory can be removed
            // through these overloads.
            return BeginInvokeOperation(callback, state, FileSystemMethods.DeleteDirectoryMethod, remotePath, false, null);
        }


        /// <summary>
        ///   This overload is used to delete the remote directory without giving
        ///   the local folder hierarchy (when synchronizing files).
        ///   This overload always asserts recursive=false because an empty (unmatched)
        ///   local path does not specify confirmation to recursively delete
        ///   the remote directory and all of its matched contents.
        /// </summary>
        /// <param name="remotePath"> Local path to the remote directory to be deleted. </param>
        /// <param name="state"> Used to track and provide transfer accounting info. </param>
        ///
        /// <returns> An <see cref="IAsyncResult"/> that represents one or
        ///   more asynchronous requests. </returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath, object state)
        {
            return BeginDeleteDirectory(remotePath, new AsyncCallback(OnDeleteDirectoryCompleted), state);
        }


        /// <summary>
        ///   This overload is used to delete the remote directory without giving
        ///   the local folder hierarchy (when synchronizing files).
        ///   This overload always asserts recursive=false because an empty (unmatched)
        ///   local path does not specify confirmation to recursively delete
        ///   the remote directory and all of its matched contents.
        /// </summary>
        /// <param name="remotePath"> Local path to the remote directory to be deleted. </param>
        ///
        /// <returns> An <see cref="IAsyncResult"/> that represents one or
        ///   more asynchronous requests. </returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath)
        {
            return BeginDeleteDirectory(remotePath, new AsyncCallback(OnDeleteDirectoryCompleted), null);
        }


        /// <summary>
        ///   Completes the asynchronous deletion of a directory started with a
        ///   BeginDeleteDirectory call.
        /// </summary>
        /// <param name="asyncResult"> <see cref="IAsyncResult"/> that references
        ///   the pending call. </param>
        /// <seealso cref="FileSystem.DeleteDirectory(string, bool, SearchCondition)">DeleteDirectory(string path, bool recursive, SearchCondition searchConditions)</seealso>
        /// <seealso cref="DeleteDirectoryCompleted">DeleteDirectoryCompleted event</seealso>
        public void EndDeleteDirectory(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, FileSystemMethods.DeleteDirectoryMethod);
        }
        #endregion DeleteDirectory


		#region Logic for synchronous operations
		/// <summary>
		/// Marks the component busy and tracks nesting, so that nested synchronous operations leave
		/// it Running until the outermost one ends.
		/// </summary>
		protected void BeginLoop()
		{
			state = OperationState.Running;
			loopDepth++;
		}


		protected void EndLoop()
		{
			// Each BeginLoop needs exactly one EndLoop; an unmatched call leaves the state stuck
			// or the depth negative.
			loopDepth--;
			if(loopDepth == 0)
				state = OperationState.Idle;
		}


		protected void CheckForCancelation()
		{
			// This converts a cancel request into an exception, so callers inside the loop unwind
			// through their finally blocks.
			if(IsCanceling())
				throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);
		}
		#endregion


        #region DeleteDirectory synchronous overloads
		/// <summary>
		///   Deletes the specified directory and, if indicated, any subdirectories
		///   and files in the directory.
        ///
        ///   <para> A relative <paramref name="path"/> parameter is combined
        ///   with the current directory. </para>
		/// </summary>
        /// <param name="path"> Local path to the directory to be deleted. </param>
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories.
        ///   <see langword="true"/> to recursively delete; otherwise,
        ///   <see langword="false"/>. </param>
        public void DeleteDirectory(string path, bool recursive)
        {
            DeleteDirectory(path, recursive, true, null);
        }


        /// <summary>
        ///   Deletes the specified directory and, if indicated, any subdirectories
        ///   and files in the directory.
        ///   <para> A relative <paramref name="path"/> parameter is combined
        ///   with the current directory. </para>
        /// </summary>
        /// <param name="path"> Local path to the directory to be deleted. </param>
        ///
        /// <param name="recursive"> Specifies whether to recursively delete a
        ///   directory and all of its files and subdirectories.
        ///   <see langword="true"/> to recursively delete; otherwise,
        ///   <see langword="false"/>. </param>
        ///
        /// <param name="searchCondition"> <see cref="SearchCondition"/> object
        ///   defining a set of predicates for matching remote <see cref="IDirectoryInfo"/>
        ///   and <see cref="IFileInfo"/> objects. </param>
        /// <seealso cref="DeleteFile">DeleteFile(string path)</seealso>
        public void DeleteDirectory(string path, bool recursive, SearchCondition searchCondition)
        {
            DeleteDirectory(path, recursive, true, searchCondition);
        }


        /// <summary>
        ///   Deletes the specified directory and, if indicated, any subdirectories and files in the directory.
        ///   <para> A relative <paramref name="path"/> parameter is combined
        ///   with the current directory. </para>
        /// </summary>
        /// <param name="path"> Local path to the directory to be deleted. </param>
        /// <param name="recursive">
        ///   <see langword="true"/> to remove directories and subdirectories only
        ///   if they are empty or if searchPattern defines matches for lower-level
        ///   directories; otherwise, <see langword="false"/>.
        ///
        ///   <para> If a file in a low-level directory is not matched by
        ///   <paramref name="searchPattern"/>, the low-level directory will not
        ///   be deleted. </para>
        /// </param>
        ///
        /// <param name="searchPattern">
        ///   Wildcard string of wildcards to define a set of predicates for selecting
        ///   which <see cref="IDirectoryInfo"/> and <see cref="IFileInfo"/>
        ///   objects to remove from the parent directory.  To define a
        ///   search pattern and use other condtions, use
        ///   <see cref="DeleteDirectory(string,bool,SearchCondition)"/>.
        /// </param>
        public void DeleteDirectory(string path, bool recursive, string searchPattern)
        {
            // A null pattern means no filtering; otherwise it is wrapped as a name condition.
            DeleteDirectory(path, recursive, true,
                            searchPattern != null ? new NameSearchCondition(searchPattern) : null);
        }


		/// <summary>
		///   Deletes the specified directory and, if indicated, any subdirectories
        ///   and files in the directory.
        ///
        ///   <para> A relative <paramref name="path"/> parameter is combined
        ///   with the current directory. </para>
        /// </summary>
        /// <param name="path"> Local path to the directory to be deleted. </param>
        ///
        /// <param name="recursive">
        ///   <see langword="true"/> to recursively delete a directory
        ///   and all of its files and contained subdirectories;
        ///   otherwise, <see langword="false"/>.
        /// </param>
        ///
        /// <param name="deleteEmptyDirectory"> Specifies whether to delete the
        ///   current directory if no file system objects remain in the containing
        ///   directory.  If <see langword="false"/>, the directory specified by
        ///   the <paramref name="path"/> parameter is not deleted.
        /// </param>
        ///
        /// <param name="searchCondition"> <see cref="SearchCondition"/> object
        ///   defining a set of predicates for matching remote
        ///   <see cref="IDirectoryInfo"/> and <see cref="IFileInfo"/> objects.
        /// </param>
        /// <seealso cref="DeleteFile">DeleteFile(string path)</seealso>
		public virtual void DeleteDirectory(string path, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
		{
			// Runs the delete synchronously: a relative path is made absolute against the current
			// directory, the recursive helper does the work, and the nesting depth stays balanced.
			// If either change-directory mode is on, the current directory is captured first so it
			// can be restored afterwards.
			ValidatePathCanBeEmpty(path, "path");
			string oldDirectory = null;

			// Only needed when a change-directory mode is on; otherwise the current directory is
			// read below only to resolve a relative path.
			if(ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
				oldDirectory = GetCurrentDirectory();

			// A relative path is made absolute before recursion, because the helper changes the
			// current directory as it descends. Resolving later would combine against the wrong
			// directory.
			if(!IsPathRooted(path))
			{
				if(oldDirectory == null)
					oldDirectory = GetCurrentDirectory();
				path = CombinePath(oldDirectory, path);
			}

			// BeginLoop and EndLoop are paired through finally, so the depth counter returns to
			// its prior value even when the helper throws.
			BeginLoop();
			try
			{
				// The boolean result of the helper is dropped here; the public overload reports
				// nothing about partial deletion.
				DeleteDirectory(oldDirectory, path, recursive, deleteEmptyDirectory, searchCondition);
			}
			catch
			{
				// On failure the working directory is put back on a best-effort basis, and a
				// failure to restore is swallowed. The original exception is then rethrown.
				if(ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
					try{ SetCurrentDirectory(oldDirectory);}
					catch{}
				throw;
			}
			finally
			{
				EndLoop();
			}
		}


        /// <summary>
        ///   Helper function for <see cref="DeleteDirectory(string,bool,bool,SearchCondition)"/>.
        /// </summary>
        /// <param name="oldDirectory"> Name of the previous directory to return to. </param>
        /// <param name="path"> Local remote path of the directory to be deleted. </param>
        /// <param name="recursive"> <see langword="true"/> to recursively delete a directory
        ///   and all of its files and contained subdirectories;
        ///   otherwise, <see langword="false"/>. </param>
        /// <param name="deleteEmptyDirectory"> Specifies whether to delete the
        ///   current directory if no file system objects remain in the containing
        ///   directory. </param>
        /// <param name="searchCondition"> <see cref="SearchCondition"/> object
        ///   defining a set of predicates for matching local remote directory
        ///   structures. </param>
        /// <returns> <see langword="true"/> if all nested objects are deleted,
        ///   otherwise <see langword="false"/>. </returns>
		bool DeleteDirectory(string oldDirectory, string path, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
		{
			// Deletes matching files, and recursive subdirectories when asked, then removes the
			// directory itself if every listed entry was deleted. It returns true only when the
			// directory's whole listing was deleted, which lets a parent count a subdirectory as a
			// removed entry.
			IFileInfoCollection files;
            bool returnedToOldDirectory = false;
			// In change-directory modes the listing is taken from inside the directory, so later
			// file deletes can use bare names.
			if(ChangeDirectoryBeforeListing || ChangeDirectoryBeforeFileOperation)
			{
				SetCurrentDirectory(path);
				files = ListDirectory();
			}
			else
			{
				files = ListDirectory(path);
			}

            // This counts files and subdirectories that were fully removed. It is compared against
            // files.Count to decide whether the directory is now empty.
            int count = 0;				// The number of objects deleted

            foreach(IFileInfo file in files)
            {
                // Cancelation is checked once per entry; a throw here leaves the entries already
                // processed deleted.
                CheckForCancelation();

                string remotePath = CombinePath(path, file.Name);

                if(file.IsDirectory)
                {
                    // A subdirectory counts as removed only if its own recursive call deleted it
                    // completely. Without recursion, subdirectories are never counted, so a
                    // directory that has any subdirectory is never deleted. The search condition
                    // is not applied to directories themselves, only passed down to their files.
                    // The parent path is passed as the old directory, so the recursive call
                    // restores the working directory to this level.
                    if(recursive && DeleteDirectory(path, remotePath, true, deleteEmptyDirectory, searchCondition))
                        count++;
                    continue;
                }

                // A file rejected by the condition is left in place and is not counted, so its
                // directory will not be removed.
                if(searchCondition != null && !searchCondition.Matches(file))
                    continue;

                // Each file deletion is announced first, and a handler may set Skip to keep the
                // file. A skipped file is not counted, so its directory survives.
                FileSystemProgressEventArgs fileProgress = new FileSystemProgressEventArgs(null, TransferState.DeletingFile, 0, 0, this, remotePath, null, null, null, 0, 0, 0, null);
                OnProgress(fileProgress);
                if(fileProgress.Skip)
                    continue;

                // In change-directory modes the current directory is this directory, so the bare
                // file name is enough.
                if(ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                {
                    DeleteFile(file.Name);
                }
                else
                {
                    DeleteFile(remotePath);
                }
                count++;
            }

            // This compares against the full listing, filtered entries included. For example, 5
            // entries with 4 deleted gives false, and the directory and every ancestor are kept.
            bool deleted = count == files.Count;

            // With deleteEmptyDirectory false, a fully emptied directory is kept but true is still
            // returned, so each parent still counts it as deleted.
            if(deleted && deleteEmptyDirectory)
            {
                // The directory removal is also announced and can be skipped. A skip returns
                // false, so the parent keeps itself too.
                FileSystemProgressEventArgs directoryProgress = new FileSystemProgressEventArgs(null, TransferState.DeletingDirectory, 0, 0, this, path, null, null, null, 0, 0, 0, null);
                OnProgress(directoryProgress);
                deleted = !directoryProgress.Skip;

                if(!directoryProgress.Skip)
                {
                    // A directory cannot be removed while it is the working directory in
                    // change-directory mode. The code moves to the parent first and deletes by
                    // name.
                    if(ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                    {
                        string parentDirectory = GetDirectoryName(path);
                        SetCurrentDirectory(parentDirectory);
                        // If the parent is already the directory to return to, the restore at the
                        // end is not needed.
                        returnedToOldDirectory = parentDirectory == oldDirectory;
                        DeleteDirectory(GetFileName(path));
                    }
                    else
                    {
                        DeleteDirectory(path);
                    }
                }
            }

            // This runs only on the normal path; exceptions skip it, and the public overload's
            // catch restores the directory instead.
            if(!returnedToOldDirectory && oldDirectory != null &&
               (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing))
                SetCurrentDirectory(oldDirectory);

            return deleted;
		}
        #endregion DeleteDirectory synchronous overloads


        #region GetDirectorySize synchronous overloads
		/// <summary>
		///   Returns the size of the specified directory, including
		///   the size of its subdirectories and their contents.
		/// </summary>
		/// <param name="directoryPath">
		///   The path of the directory to get information for. This can be an
		///   absolute or relative path. If the path is relative then the path
		///   is taken relative to the current working directory.
		/// </param>
		/// <returns> Size of the directory in bytes. </returns>
		public long GetDirectorySize(string directoryPath)
		{
			return GetDirectorySize(directoryPath, true, (SearchCondition)null);
		}


		/// <summary>
		///   Returns the size of the specified directory, optionally including
		///   the size of its subdirectories and their contents.
		/// </summary>
		/// <param name="directoryPath">
		///   The path of the directory to get information for. This can be an
		///   absolute or relative path.
		///   If the path is relative then the path is taken relative to the
		///   current working directory.
		/// </param>
        /// <param name="recursive"> <see langword="true"/> to include files in
        ///   subdirectores. </param>
		/// <returns> Size of the directory in bytes. </returns>
		public virtual long GetDirectorySize(string directoryPath, bool recursive)
		{
			return GetDirectorySize(directoryPath, recursive, (SearchCondition)null);
		}


		/// <summary>
		///   Returns the size of the specified directory, optionally including
        ///   the size of its subdirectories and their contents.
        /// </summary>
		/// <param name="directoryPath">
		///   The path of the directory to get information for.
        ///     This can be an absolute or relative path. If the path is relative then
        ///     the path is taken relative to the current working directory.
        /// </param>
        /// <param name="recursive"> Set to <see langword="true"/> to include files in
        ///   subdirectores. </param>
        /// <param name="searchPattern"> Wildcard string that defines a set of matching
        ///   files. </param>
        /// <returns> Size of a directory and its subdirectories in bytes. </returns>
        public virtual long GetDirectorySize(string directoryPath, bool recursive, string searchPattern)
        {
            // A null pattern means all files; otherwise it is wrapped as a name condition.
            return GetDirectorySize(directoryPath, recursive,
                                    searchPattern != null ? new NameSearchCondition(searchPattern) : null);
        }


		/// <summary>
		///   Returns the size of the specified directory, optionally including
		///   the size of its subdirectories and their contents.
		/// </summary>
		/// <param name="directoryPath">
		///   The path of the directory to get information for.
		///   This can be an absolute or relative path. If the path is relative then
		///   the path is taken relative to the current working directory.
		/// </param>
        /// <param name="recursive"> Set to <see langword="true"/> to include files in
        ///   subdirectores. </param>
        /// <param name="searchConditions"> Defines conditions for matching <see cref="IDirectoryInfo"/>
        ///   and <see cref="IFileInfo"/> objects. </param>
		/// <returns> Size of the directory in bytes. </returns>
		public virtual long GetDirectorySize(string directoryPath, bool recursive, SearchCondition searchConditions)
		{
            // Mirrors the delete setup. The current directory is captured when either
            // change-directory mode is on, and it is used to make a relative path absolute.
            ValidatePathCanBeEmpty(directoryPath, "directoryPath");
			string oldDirectory = null;
			if(ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
				oldDirectory = GetCurrentDirectory();

			if(!IsPathRooted(directoryPath))
			{
				if(oldDirectory == null)
					oldDirectory = GetCurrentDirectory();
				directoryPath = CombinePath(oldDirectory, directoryPath);
			}

			BeginLoop();
			try
			{
				return GetDirectorySizeCore(directoryPath, recursive, searchConditions);
			}
			finally
			{
				// The directory is restored only for ChangeDirectoryBeforeListing, even though it
				// was captured for either mode. If the path was rooted and only the file-operation
				// mode is on, oldDirectory is null here. The restore runs whether the core call
				// returns or throws.
				if(ChangeDirectoryBeforeListing)
					SetCurrentDirectory(oldDirectory);
				EndLoop();
			}
		}
        #endregion GetDirectorySize
	}
    #endregion
}
