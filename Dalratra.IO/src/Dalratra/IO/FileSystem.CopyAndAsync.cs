/*
 * Measures a directory by listing it and summing file lengths, and copies one file between two
 * FileSystem instances by choosing whether to write into a destination stream, read from a source
 * stream, or buffer the whole file in memory. Both copy directions rank the same
 * CanGetStreamForReading and CanGetStreamForWriting answers, and every stream they open is closed
 * in a finally block. The class also holds the progress and confirmation events, the cancel
 * request flag and the identity properties, which CopyMembersToOtherSystem carries over to another
 * instance. Each asynchronous operation validates its path, then dispatches through
 * BeginInvokeOperation with a method identifier that its End method must repeat. Its default
 * callback raises a Completed event, posted through SynchronizingObject when one is set.
 */
using System;
using System.Security.Permissions;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using Dalratra.Net;

namespace Dalratra.IO
{
    public abstract partial class FileSystem : Component, IFileSystem
    {
        /// <summary>
        /// Sums the lengths of file entries in the listing, for example two files of 100 and 50
        /// bytes give 150 and an empty listing gives 0. When recursively is true, each directory
        /// entry adds the result of a GetDirectorySize call on its combined path, always with
        /// recursion on.
        /// </summary>
        long GetDirectorySizeCore(String directoryPath, Boolean recursively, SearchCondition condition)
        {
            IFileInfoCollection list;
            // With ChangeDirectoryBeforeListing set, the listing is taken after moving the current
            // directory, so the call leaves the current directory at directoryPath as a side
            // effect.
            if (ChangeDirectoryBeforeListing)
            {
                SetCurrentDirectory(directoryPath);
                list = ListDirectory(condition, recursively);
            }
            else
            {
                list = ListDirectory(directoryPath, condition, recursively);
            }

            Int64 length = 0;
            foreach (IFileInfo item in list)
            {
                // Polled once per entry, so a pending cancel is checked before each item is added
                // to the total.
                CheckForCancelation();

                if (item.IsFile)
                {
                    length += item.Length;
                }
                else if (item.IsDirectory && recursively)
                {
                    // The child path is built from the path being measured plus the entry name,
                    // not from the entry's own full name. The recursion goes through
                    // GetDirectorySize rather than the Core method, so that wrapper runs again at
                    // every level.
                    String newPath = CombinePath(directoryPath, item.Name);
                    length += GetDirectorySize(newPath, true, condition);
                }
            }

            return length;
        }

        /// <summary>
        /// Passes null for the source file system and the source path that copy operations supply
        /// to the four-argument overload.
        /// </summary>
        public Int64 TransferDataFromStreamToFile(Stream source, String destinationFilePath)
        {
            return TransferDataFromStreamToFile(null, null, source, destinationFilePath);
        }

        /// <summary>
        /// Passes null for the destination file system and the destination file name that copy
        /// operations supply to the five-argument overload.
        /// </summary>
        public Int64 TransferDataFromFileToStream(String sourceFilePath, Int64 sourceFileSize, Stream destinationStream)
        {
            return TransferDataFromFileToStream(sourceFilePath, sourceFileSize, null, null, destinationStream);
        }

        /// <summary>
        /// The size comes from the IFileInfo, so the length is known up front instead of the -1
        /// that the path-only overload passes.
        /// </summary>
        public virtual Int64 CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, String destinationFileName)
        {
            //  In this method, we copy from the current file system directly to the destination file system
            //  using the specified file name. An important side effect is that in this method we don't handle 
            //  the TransferConfirm event.

            return this.CopyTo(sourceFile.FullName, sourceFile.Length, destinationFileSystem, destinationFileName);
        }

        public virtual Int64 CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, IFileInfo destinationFile)
        {
            //  In this last overload of the CopyTo method, we copy from the current file system directly 
            //  to the destination file system using the destination file's full name.
            //  An important side effect is that in this method we don't handle 
            //  the TransferConfirm event.

            return this.CopyTo(sourceFile.FullName, sourceFile.Length, destinationFileSystem, destinationFile.FullName);
        }

        /// <summary>
        /// Passes -1 in place of a size, the same value CopyFrom passes when no size is given.
        /// </summary>
        public virtual Int64 CopyTo(String sourceFilePath, FileSystem destinationFileSystem, String destinationFileName)
        {
            //  In this method, we copy from the current file system directly to the destination file system
            //  using the specified file name. An important side effect is that in this method we don't handle 
            //  the TransferConfirm event.

            return this.CopyTo(sourceFilePath, -1, destinationFileSystem, destinationFileName);
        }

        /// <summary>
        /// Runs on the source file system and picks a transfer direction in a fixed order: a
        /// destination that answers Yes for writing, then a source that answers Yes for reading,
        /// then the same two checks for TargetFirst, and finally a memory buffer. For example, a
        /// destination answering TargetFirst and a source answering Yes makes the copy read from
        /// the source stream. The returned value is whatever the chosen transfer method returns.
        /// </summary>
        public virtual Int64 CopyTo(String sourceFilePath, Int64 sourceFileSize, 
            FileSystem destinationFileSystem, String destinationFileName)
        {
            //  In this method, we copy from the current file system directly to the destination file system
            //  using the specified file name. An important side effect is that in this method we don't handle 
            //  the TransferConfirm event.

            Stream sourceStream;
            Stream destinationStream;
            Boolean writeToDestinationStream;

            if (destinationFileSystem.CanGetStreamForWriting == CanGetStreamResult.Yes)
            {
                writeToDestinationStream = true;
            }
            else if (this.CanGetStreamForReading == CanGetStreamResult.Yes)
            {
                writeToDestinationStream = false;
            }
            else if (destinationFileSystem.CanGetStreamForWriting == CanGetStreamResult.TargetFirst)
            {
                writeToDestinationStream = true;
            }
            else if (this.CanGetStreamForReading == CanGetStreamResult.TargetFirst)
            {
                writeToDestinationStream = false;
            }
            else
            {
                // Neither side can supply a stream, so the whole file is read into memory first
                // and memory use grows with the file size.
                MemoryStream memoryStream = new MemoryStream();

                //  The try...finally block here is to ensure the streams are closed.

                try
                {
                    this.TransferDataFromFileToStream(sourceFilePath, sourceFileSize, destinationFileSystem, destinationFileName, memoryStream);
                    // Writing left the position at the end of the buffer; without the rewind the
                    // destination would read zero bytes.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    return destinationFileSystem.TransferDataFromStreamToFile(this, sourceFilePath, memoryStream, destinationFileName);
                }
                finally
                {
                    // Closes the buffer even when either transfer throws.
                    memoryStream.Close();
                }
            }

            if (writeToDestinationStream)
            {
                // The destination opens the stream and this file system pushes the file into it.
                // The destination file system and name are still passed along to the transfer
                // method.
                destinationStream = destinationFileSystem.GetStreamForWriting(destinationFileName);

                //  The try...finally block here is to ensure the streams are closed.

                try
                {
                    return this.TransferDataFromFileToStream(sourceFilePath, sourceFileSize, destinationFileSystem, destinationFileName, destinationStream);
                }
                finally
                {
                    destinationStream.Close();
                }
            }

            // Reached only when writeToDestinationStream is false: the source stream is opened
            // here and the destination pulls from it.
            sourceStream = this.GetStreamForReading(sourceFilePath);

            //  The try...finally block here is to ensure the streams are closed.

            try
            {
                return destinationFileSystem.TransferDataFromStreamToFile(this, sourceFilePath, sourceStream, destinationFileName);
            }
            finally
            {
                sourceStream.Close();
            }
        }

        public virtual Int64 CopyFrom(FileSystem sourceFileSystem, String sourceFilePath, String destinationFilePath)
        {
            //  In this method, we copy from the source file system directly to the destination file system
            //  with the specified destination file path. An important side effect is that in this method we don't handle 
            //  the TransferConfirm event.

            return this.CopyFrom(sourceFileSystem, sourceFilePath, -1, destinationFilePath);
        }

        /// <summary>
        /// Mirror of CopyTo, run on the destination side, but its order prefers reading from the
        /// source before writing to this file system. If both answer Yes, CopyTo writes into the
        /// destination stream while CopyFrom reads from the source stream.
        /// </summary>
        public virtual Int64 CopyFrom(FileSystem sourceFileSystem, String sourceFilePath, 
            Int64 sourceFileSize, String destinationFilePath)
        {
            //  In this method, we copy from the source file system directly to the destination file system
            //  with the specified destination file path. An important side effect is that in this method we don't handle 
            //  the TransferConfirm event.

            Stream sourceStream;
            Stream destinationStream;
            Boolean readFromSourceStream;

            if (sourceFileSystem.CanGetStreamForReading == CanGetStreamResult.Yes)
            {
                readFromSourceStream = true;
            }
            else if (CanGetStreamForWriting == CanGetStreamResult.Yes)
            {
                readFromSourceStream = false;
            }
            else if (sourceFileSystem.CanGetStreamForReading == CanGetStreamResult.TargetFirst)
            {
                readFromSourceStream = true;
            }
            else if (CanGetStreamForWriting == CanGetStreamResult.TargetFirst)
            {
                readFromSourceStream = false;
            }
            else
            {
                // Fallback when neither side can supply a stream: the source fills an in-memory
                // buffer and this file system then writes the buffer to the destination path.
                MemoryStream memoryStream = new MemoryStream();

                //  The try...finally block here is to ensure the streams are closed.

                try
                {
                    sourceFileSystem.TransferDataFromFileToStream(sourceFilePath, sourceFileSize, this, destinationFilePath, memoryStream);
                    // Rewinds the buffer so the write starts at the first byte the source
                    // produced.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    return this.TransferDataFromStreamToFile(sourceFileSystem, sourceFilePath, memoryStream, destinationFilePath);
                }
                finally
                {
                    memoryStream.Close();
                }
            }

            if (readFromSourceStream)
            {
                // The source opens its stream and this file system pulls from it, receiving the
                // source file system and path along with the data.
                sourceStream = sourceFileSystem.GetStreamForReading(sourceFilePath);

                //  The try...finally block here is to ensure the streams are closed.

                try
                {
                    return this.TransferDataFromStreamToFile(sourceFileSystem, sourceFilePath, sourceStream, destinationFilePath);
                }
                finally
                {
                    sourceStream.Close();
                }
            }

            // Reached only when readFromSourceStream is false: this file system opens the
            // destination stream and the source pushes the file into it.
            destinationStream = this.GetStreamForWriting(destinationFilePath);

            //  The try...finally block here is to ensure the streams are closed.

            try
            {
                return sourceFileSystem.TransferDataFromFileToStream(sourceFilePath, sourceFileSize, this, destinationFilePath, destinationStream);
            }
            finally
            {
                destinationStream.Close();
            }
        }

        /// <summary>
        /// Makes dest report progress and confirmations through the same handlers and share the
        /// same transfer options and context, replacing whatever dest held. Delegates are
        /// immutable, so handlers added to either instance afterwards do not reach the other.
        /// </summary>
        protected void CopyMembersToOtherSystem(FileSystem dest)
        {
            dest.Progress = this.Progress;
            dest.lastProgressDate = this.lastProgressDate;
            dest.progressInterval = this.progressInterval;
            dest.TransferConfirm = this.TransferConfirm;
            dest.transferOptions = this.transferOptions;
            dest.transferContext = this.transferContext;
        }

        /// <summary>
        /// Synchronized on the event accessors makes adding and removing handlers run one at a time
        /// on this instance.
        /// </summary>
        [Description("Occurs when an issue has been detected such as file already exists, symlink detected or an error encountered while transferring files.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event TransferConfirmEventHandler TransferConfirm;
        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the null check and the call
        /// cannot cause a null call. The sender argument is not forwarded; handlers always receive
        /// this instance.
        /// </summary>
        protected virtual void OnTransferConfirm(object sender, TransferConfirmEventArgs e)
        {
            TransferConfirmEventHandler handler = TransferConfirm;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// A cancel request is recorded only while an operation runs (the state is not Idle); while
        /// Idle the call has no effect.
        /// </summary>
        public virtual void Cancel()
        {
            if (state != OperationState.Idle)
            {
                state = OperationState.Canceling;
            }
        }

        /// <summary>
        /// True only in the Canceling state that Cancel sets; Idle and any other state return
        /// false.
        /// </summary>
        public virtual bool IsCanceling()
        {
            return (this.state == OperationState.Canceling);
        }

        /// <summary>
        /// Hidden from the designer and from designer serialization; only code in this assembly can
        /// assign it through the internal setter.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Int32 UniqueId
        {
            get
            {
                return uniqueId;
            }
            
            internal set
            {
                uniqueId = value;
            }
        }

        /// <summary>
        /// Same visibility rules as UniqueId: read publicly, assigned only within this assembly.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Int32 ThreadId
        {
            get
            {
                return threadId;
            }
            internal set
            {
                threadId = value;
            }
        }

        [Description("Occurs when a block of data is sent or received.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event FileSystemProgressEventHandler Progress;
        /// <summary>
        /// Uses the same local-copy pattern as OnTransferConfirm, so the handler runs on the
        /// calling thread with this as sender.
        /// </summary>
        protected virtual void OnProgress(FileSystemProgressEventArgs e)
        {
            FileSystemProgressEventHandler handler = Progress;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Lets transfer code skip building progress arguments when nobody has subscribed.
        /// </summary>
        protected Boolean NeedProgression
        {
            get
            {
                return Progress != null;
            }
        }

        /// <summary>
        /// Returns whatever MethodTableValidator reports for the FileSystemMethods table.
        /// </summary>
        [ValidationEntry]
        internal static String ValidateMethods()
        {
            return MethodTableValidator.Validate(typeof(FileSystemMethods));
        }

        [Description("Occurs after a BeginCreateDirectory call has been completed.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<AsyncMethodCompletedEventArgs> CreateDirectoryCompleted;
        /// <summary>
        /// With a SynchronizingObject, BeginInvoke queues the handler on that object's thread and
        /// returns without waiting. Otherwise the handler runs on whichever thread invoked this
        /// callback.
        /// </summary>
        protected virtual void OnCreateDirectoryCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = CreateDirectoryCompleted;
            if (handler != null)
            {
                if (SynchronizingObject != null)
                    SynchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// The path is checked before dispatch, so a bad path throws on the caller's thread instead
        /// of surfacing later through the End call. Here the state parameter is the caller's object
        /// and hides the operation-state field that Cancel reads.
        /// </summary>
        public IAsyncResult BeginCreateDirectory(String remotePath, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, FileSystemMethods.CreateDirectoryMethod, remotePath);
        }

        public IAsyncResult BeginCreateDirectory(String remotePath, Object state)
        {
            // Supplying OnCreateDirectoryCompleted as the callback is what raises the
            // CreateDirectoryCompleted event when the operation finishes.
            return BeginCreateDirectory(remotePath, OnCreateDirectoryCompleted, state);
        }

        public IAsyncResult BeginCreateDirectory(String remotePath)
        {
            return BeginCreateDirectory(remotePath, OnCreateDirectoryCompleted, null);
        }

        /// <summary>
        /// Passes the same method identifier as BeginCreateDirectory, so the result is matched to
        /// the operation it came from.
        /// </summary>
        public void EndCreateDirectory(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, FileSystemMethods.CreateDirectoryMethod);
        }

        [Description("Occurs after a BeginSetCurrentDirectory call has been completed.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<AsyncMethodCompletedEventArgs> SetCurrentDirectoryCompleted;
        /// <summary>
        /// Same marshalling rule as OnCreateDirectoryCompleted: posted through SynchronizingObject
        /// when set, otherwise run directly.
        /// </summary>
        protected virtual void OnSetCurrentDirectoryCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = SetCurrentDirectoryCompleted;
            if (handler != null)
            {
                if (SynchronizingObject != null)
                    SynchronizingObject.BeginInvoke(handler, 
                        new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    handler(this, 
                        new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        public IAsyncResult BeginSetCurrentDirectory(String remotePath, AsyncCallback callback, Object state)
        {
            // Unlike the other Begin methods, this one accepts an empty path.
            FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, FileSystemMethods.SetCurrentDirectoryMethod, remotePath);
        }

        public IAsyncResult BeginSetCurrentDirectory(String remotePath, Object state)
        {
            return BeginSetCurrentDirectory(remotePath, OnSetCurrentDirectoryCompleted, state);
        }

        public IAsyncResult BeginSetCurrentDirectory(String remotePath)
        {
            return BeginSetCurrentDirectory(remotePath, OnSetCurrentDirectoryCompleted, null);
        }

        public void EndSetCurrentDirectory(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, FileSystemMethods.SetCurrentDirectoryMethod);
        }

        [Description("Occurs after a BeginDeleteFile call has been completed.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<AsyncMethodCompletedEventArgs> DeleteFileCompleted;
        /// <summary>
        /// Raises DeleteFileCompleted with the same SynchronizingObject marshalling as the other
        /// completion handlers.
        /// </summary>
        protected virtual void OnDeleteFileCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = DeleteFileCompleted;
            if (handler != null)
            {
                if (SynchronizingObject != null)
                    SynchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Validation runs before dispatch; the state parameter hides the operation-state field
        /// within this method.
        /// </summary>
        public IAsyncResult BeginDeleteFile(String remotePath, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, FileSystemMethods.DeleteFileMethod, remotePath);
        }

        public IAsyncResult BeginDeleteFile(String remotePath, Object state)
        {
            return BeginDeleteFile(remotePath, OnDeleteFileCompleted, state);
        }

        public IAsyncResult BeginDeleteFile(String remotePath)
        {
            return BeginDeleteFile(remotePath, OnDeleteFileCompleted, null);
        }

        public void EndDeleteFile(IAsyncResult asyncResult)
        {
            // Deletion yields no result, so the End call only completes the operation with the
            // matching method identifier.
            EndInvokeOperation(asyncResult, FileSystemMethods.DeleteFileMethod);
        }

        [Description("Occurs after a BeginDirectoryExists call has been completed.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<AsyncMethodCompletedEventArgs> DirectoryExistsCompleted;
        /// <summary>
        /// Raises DirectoryExistsCompleted; the Boolean answer is read through EndDirectoryExists
        /// from the args' async result.
        /// </summary>
        protected virtual void OnDirectoryExistsCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = DirectoryExistsCompleted;
            if (handler != null)
            {
                if (SynchronizingObject != null)
                    SynchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        public IAsyncResult BeginDirectoryExists(String remotePath, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, FileSystemMethods.DirectoryExistsMethod, remotePath);
        }

        public IAsyncResult BeginDirectoryExists(String remotePath, Object state)
        {
            return BeginDirectoryExists(remotePath, OnDirectoryExistsCompleted, state);
        }

        public IAsyncResult BeginDirectoryExists(String remotePath)
        {
            return BeginDirectoryExists(remotePath, OnDirectoryExistsCompleted, null);
        }

        public Boolean EndDirectoryExists(IAsyncResult asyncResult)
        {
            // The operation returns its answer as an object, so it is unboxed here to Boolean.
            return (Boolean)EndInvokeOperation(asyncResult, FileSystemMethods.DirectoryExistsMethod);
        }

        [Description("Occurs after a BeginFileExists call has been completed.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<AsyncMethodCompletedEventArgs> FileExistsCompleted;
        /// <summary>
        /// Same completion pattern, raising FileExistsCompleted.
        /// </summary>
        protected virtual void OnFileExistsCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = FileExistsCompleted;
            if (handler != null)
            {
                if (SynchronizingObject != null)
                    SynchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Checks the path before dispatch, so an invalid path throws synchronously.
        /// </summary>
        public IAsyncResult BeginFileExists(String remotePath, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, FileSystemMethods.FileExistsMethod, remotePath);
        }

        public IAsyncResult BeginFileExists(String remotePath, Object state)
        {
            return BeginFileExists(remotePath, OnFileExistsCompleted, state);
        }

        public IAsyncResult BeginFileExists(String remotePath)
        {
            return BeginFileExists(remotePath, OnFileExistsCompleted, null);
        }

        public Boolean EndFileExists(IAsyncResult asyncResult)
        {
            // Unboxes the Boolean answer for the FileExists operation.
            return (Boolean)EndInvokeOperation(asyncResult, FileSystemMethods.FileExistsMethod);
        }

        [Description("Occurs after a BeginGetLastWriteTime call has been completed.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<AsyncMethodCompletedEventArgs> GetLastWriteTimeCompleted;
        /// <summary>
        /// Same completion pattern, raising GetLastWriteTimeCompleted.
        /// </summary>
        protected virtual void OnGetLastWriteTimeCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = GetLastWriteTimeCompleted;
            if (handler != null)
            {
                if (SynchronizingObject != null)
                    SynchronizingObject.BeginInvoke(handler, new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Validates the path, then dispatches the last-write-time query under its own method
        /// identifier.
        /// </summary>
        public IAsyncResult BeginGetLastWriteTime(String remotePath, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, FileSystemMethods.GetLastWriteTimeMethod, remotePath);
        }

        public IAsyncResult BeginGetLastWriteTime(String remotePath, Object state)
        {
            return BeginGetLastWriteTime(remotePath, OnGetLastWriteTimeCompleted, state);
        }

        public IAsyncResult BeginGetLastWriteTime(String remotePath)
        {
            return BeginGetLastWriteTime(remotePath, OnGetLastWriteTimeCompleted, null);
        }

        public DateTime EndGetLastWriteTime(IAsyncResult asyncResult)
        {
            // The result is unboxed to DateTime, so the operation must have produced a DateTime
            // value.
            return (DateTime)EndInvokeOperation(asyncResult, FileSystemMethods.GetLastWriteTimeMethod);
        }

        /// <summary>
        /// Same synchronized-accessor event pattern as the other Completed events, described as
        /// firing after BeginGetFileLength completes.
        /// </summary>
        [Description("Occurs after a BeginGetFileLength call has been completed.")]
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<AsyncMethodCompletedEventArgs> GetFileLengthCompleted;
    }
}
