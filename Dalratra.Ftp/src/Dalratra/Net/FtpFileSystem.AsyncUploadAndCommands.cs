using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dalratra.Net {
    /// <summary>Provides a component that allows you to transfer files and directories directly from your application using the FTP/SSL protocol.</summary>
    public partial class FtpFileSystem : Dalratra.IO.FileSystem, Dalratra.IO.IRemoteFileSystem {

        /// <summary>
        /// Starts an operation only when no other is running. The caller blocks here, polling,
        /// until CanStartOperation allows a start. The loop ends only by returning a started
        /// operation or by throwing.
        /// </summary>
        internal override IAsyncResult BeginInvokeOperation(AsyncCallback asyncCallback, Object stateObject, MethodInfo executeMethod, params Object[] args) {
            IAsyncResult result;

            // A params call with no extra arguments already gets an empty array. Only an explicit
            // null reaches this branch, and it is turned into a one-element array holding null so
            // the operation always receives an array.
            if (args == null) {
                args = new object[1];
            }

            // Each pass takes the lock, checks state, and either starts the operation or releases
            // the lock and sleeps. Waiting callers are not queued in order; whichever pass finds
            // the slot free first wins.
            while (true) {
                lock (syncLock) {
                    // This is checked on every pass, inside the lock. If the object is disposed
                    // while a caller is waiting for another operation to finish, that caller stops
                    // waiting and gets ObjectDisposedException instead of starting work on a
                    // disposed connection.
                    if (connectionState == Dalratra.IO.RemoteFileSystemState.Disposed) {
                        throw new ObjectDisposedException("FtpFileSystem", "Ftp object was disposed.");
                    }

                    // The start decision and the assignment of activeOperation below happen under
                    // the same lock. Two threads can therefore never both see a free slot and both
                    // start an operation.
                    if (CanStartOperation()) {
                        // Create and execute operation
                        try {
                            // activeOperation is set before Execute runs. Any caller that takes
                            // the lock from here on sees an operation in progress, even while
                            // Execute is still working.
                            activeOperation = new ControlConnection(this, executeMethod, asyncCallback, stateObject, args);
                            // Execute runs while syncLock is held. Other Begin callers stay
                            // blocked on the lock for as long as it takes, not just until the slot
                            // is claimed.
                            activeOperation.Execute();
                            result = activeOperation;
                        }
                        catch {
                            activeOperation = null;
                            throw;
                        }

                        // Returning leaves the lock block, which releases syncLock. The
                        // IAsyncResult handed back is the same object kept in activeOperation, and
                        // End compares against it.
                        return result;
                    }
                }

                // Cease CPU usage while another operation is running
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Public End methods come through here. They all pass false for disposeAsyncOperation.
        /// </summary>
        internal override Object EndInvokeOperation(IAsyncResult asyncResult, MethodBase method) {
            return EndInvokeOperationCore(asyncResult, method, false);
        }

        /// <summary>
        /// Waits for the operation, frees the slot for the next Begin call, and then turns a
        /// failure result into an exception. The slot is freed before any throw, so a failed
        /// operation does not block later operations.
        /// </summary>
        private Object EndInvokeOperationCore(IAsyncResult asyncResult, MethodBase method, bool disposeAsyncOperation) {
            ControlConnection operation;
            MethodInfo mi;
            Object result;
            FtpException ex;
            Exception asyncOpException;

            // A null asyncResult, or one of another type, gives a null operation here. It is
            // reported below as ArgumentException, not ArgumentNullException.
            operation = asyncResult as ControlConnection;
            // A MethodBase that is not a MethodInfo, such as a constructor, is rejected by the
            // same check.
            mi = method as MethodInfo;

            // Verify correct AsyncOperation
            if (operation == null || mi == null || (activeOperation != null && operation != activeOperation)) {
                throw new ArgumentException(String.Format("The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.", method.Name), "asyncResult");
            }

            // This waits for the result while activeOperation still points at this operation. New
            // Begin calls keep waiting until the result has been collected and the slot is cleared
            // below.
            result = operation.End(this, mi);

            // The slot and the cancel flag are reset together under the lock. A cancel requested
            // for this operation therefore cannot carry over to the next one, and a waiting Begin
            // sees both values already reset when it gets the lock.
            lock (syncLock) {
                activeOperation = null;
                // Without this reset, a cancel aimed at a finished operation would still be set
                // when the next operation starts.
                cancelRequested = false;
            }

            // Failures come back as the result value, not as a thrown exception. Any Exception
            // object returned as a result is treated as a failure, never as data.
            asyncOpException = result as Exception;

            if (asyncOpException != null) {
                ex = asyncOpException as FtpException;
                if (ex != null) {
                    // An FtpException is rethrown as the same object, so its status is kept.
                    // Throwing it with "throw ex" gives it a stack trace that starts here, inside
                    // End.
                    throw ex;
                }

                // Any other exception is wrapped, with AsyncCallError as the status and the
                // original kept as the inner exception. Callers of End only ever see FtpException
                // for an operation failure.
                throw new FtpException("Asynchronous call exception.", asyncOpException, FtpExceptionStatus.AsyncCallError);
            }

            // A null result is passed through unchanged. An End method that casts to a value type,
            // such as long, would then throw on unboxing.
            return result;
        }

        #region GetUploadStream methods

        /// <summary>
        /// Begins an asynchronous operation to get a <see cref="Stream"/> object that can be used to write the data to file.
        /// </summary>
        /// <param name="remotePath">The name of the file on the remote host where the file is to be uploaded.  The file must not already exist.</param>
        /// <param name="origin">A <see cref="SeekOrigin"/> value indicating the reference point used to obtain the new position within the destination file.</param>
        /// <param name="offset">A byte offset relative to the origin parameter. A positive number moves the file position forward, a negative number moves it backward.</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The remotePath is null reference.</exception>
        /// <exception cref="ArgumentException">The remotePath or localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginGetUploadStream(string remotePath, SeekOrigin origin, long offset, AsyncCallback callback, object state) {
            // The path is checked before the operation is queued. An invalid path fails at once in
            // Begin, does not wait for a running operation, and never takes the slot.
            Dalratra.IO.FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // The arguments are passed positionally as remotePath, origin, offset. Their order and
            // types must match the parameters of the method that GetUploadStream refers to,
            // because ControlConnection invokes it with this array.
            return BeginInvokeOperation(callback, state, FtpMethodCache.GetUploadStream, remotePath, origin, offset);
        }

        /// <summary>
        /// Ends an asynchronous operation to get a <see cref="Stream"/> object that can be used to write the data to file.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation to end.</param>
        /// <returns>The <see cref="Stream"/> object that can be used to write the data to file.</returns>
        /// <exception cref="ArgumentNullException">The asyncResult is null reference.</exception>
        /// <exception cref="ArgumentException">The asyncResult parameter was not returned by a call to the BeginGetUploadStream method or method called on the asyncResult parameter was not BeginGetUploadStream.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public Stream EndGetUploadStream(IAsyncResult asyncResult) {
            // The result must be a Stream or null; any other type makes this cast throw
            // InvalidCastException.
            return (Stream)EndInvokeOperationCore(asyncResult, FtpMethodCache.GetUploadStream, true);
        }

        #endregion

        #region KeepAlive methods

        /// <summary>Occurs after a BeginKeepAlive call has been completed.</summary>
        [Description("Occurs after a BeginKeepAlive call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> KeepAliveCompleted {
            // MethodImplOptions.Synchronized locks on this instance for the add and remove. This
            // is a different lock from syncLock, so changing subscriptions never waits for a
            // running operation.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                keepAliveCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                keepAliveCompletedHandler -= value;
            }
        }

        /// <devdoc>
        /// <para>Invokes the method that handles the <see cref='KeepAliveCompleted'/> event.</para>
        /// </devdoc>
        /// <param name="asyncResult">The IAsyncResult object.</param>
        protected virtual void OnKeepAliveCompleted(IAsyncResult asyncResult) {
            // Invokes the delegates.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.keepAliveCompletedHandler;
            if (handler != null) {
                // With a SynchronizingObject, the handlers are posted through BeginInvoke and this
                // method returns at once. The handlers run later on that object's thread, and
                // exceptions they throw do not reach this method. Without one, the handlers run on
                // whichever thread completes the operation.
                if (SynchronizingObject != null) {
                    // Each handler receives the sender and event args in this order, to match the
                    // EventHandler signature.
                    SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                    return;
                }
                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to send command KEEP ALIVE to the remote FTP server (if supports this command).
        /// </summary>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginKeepAlive(AsyncCallback callback, object state) {
            // No operation arguments are given, so the params array is empty. Like every Begin
            // call, this blocks until no other operation is running.
            return BeginInvokeOperation(callback, state, FtpMethodCache.KeepAlive);
        }

        /// <summary>
        /// Begins an asynchronous operation to send command KEEP ALIVE to the remote FTP server (if supports this command).
        /// </summary>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginKeepAlive(object state) {
            // OnKeepAliveCompleted becomes the AsyncCallback, so the completion event is raised
            // through it. An overload that takes its own callback raises no event unless that
            // callback does so.
            return BeginKeepAlive(OnKeepAliveCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to send command KEEP ALIVE to the remote FTP server (if supports this command).
        /// </summary>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginKeepAlive() {
            // The state passed is null, so AsyncMethodCompletedEventArgs carries an IAsyncResult
            // whose AsyncState is null.
            return BeginKeepAlive(OnKeepAliveCompleted, null);
        }

        /// <summary>
        /// Ends a pending asynchronous operation to send command KEEP ALIVE to the remote FTP server (if supports this command).
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation to end.</param>
        /// <exception cref="ArgumentNullException">The asyncResult is null reference.</exception>
        /// <exception cref="ArgumentException">The asyncResult parameter was not returned by a call to the BeginKeepAlive method or method called on the asyncResult parameter was not BeginKeepAlive.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public void EndKeepAlive(IAsyncResult asyncResult) {
            // Any return value is discarded, but a failure still surfaces as an exception from
            // EndInvokeOperation.
            EndInvokeOperation(asyncResult, FtpMethodCache.KeepAlive);
        }

        #endregion

        #region Authenticate methods

        /// <summary>Occurs after a BeginAuthenticate call has been completed.</summary>
        [Description("Occurs after a BeginAuthenticate call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> AuthenticateCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                authenticateCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                authenticateCompletedHandler -= value;
            }
        }

        /// <devdoc>
        /// <para>Invokes the method that handles the <see cref='AuthenticateCompleted'/> event.</para>
        /// </devdoc>
        /// <param name="asyncResult">The IAsyncResult object.</param>
        protected virtual void OnAuthenticateCompleted(IAsyncResult asyncResult) {
            // Invokes the delegates.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.authenticateCompletedHandler;
            if (handler != null) {
                // Same dispatch rule as the other completion events: handlers are posted to the
                // SynchronizingObject when one is set, and called directly otherwise.
                if (SynchronizingObject != null) {
                    SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                    return;
                }
                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to try login user to the remote FTP server.
        /// </summary>
        /// <param name="userName">Login user name.</param>
        /// <param name="password">Password for login user.</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginAuthenticate(string userName, string password, AsyncCallback callback, object state) {
            // userName and password are not checked here. Null or empty values go into the
            // operation as they are, and any rejection comes from the operation or the server,
            // reported by End.
            return BeginInvokeOperation(callback, state, FtpMethodCache.Authenticate, userName, password);
        }

        /// <summary>
        /// Begins an asynchronous operation to try login user to the remote FTP server.
        /// </summary>
        /// <param name="userName">Login user name.</param>
        /// <param name="password">Password for login user.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginAuthenticate(string userName, string password, object state) {
            // This routes completion through OnAuthenticateCompleted, so subscribers to
            // AuthenticateCompleted are told when the login attempt ends.
            return BeginAuthenticate(userName, password, OnAuthenticateCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to try login user to the remote FTP server.
        /// </summary>
        /// <param name="userName">Login user name.</param>
        /// <param name="password">Password for login user.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginAuthenticate(string userName, string password) {
            return BeginAuthenticate(userName, password, OnAuthenticateCompleted, null);
        }

        /// <summary>
        /// Ends a pending asynchronous operation to try login user to the remote FTP server.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation to end.</param>
        /// <exception cref="ArgumentNullException">The asyncResult is null reference.</exception>
        /// <exception cref="ArgumentException">The asyncResult parameter was not returned by a call to the BeginAuthenticate method or method called on the asyncResult parameter was not BeginAuthenticate.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public void EndAuthenticate(IAsyncResult asyncResult) {
            // A failed login shows up here as an FtpException, not as a return value.
            EndInvokeOperation(asyncResult, FtpMethodCache.Authenticate);
        }

        #endregion

        #region UploadFile methods

        /// <summary>Occurs after a BeginUploadFile call has been completed.</summary>
        [Description("Occurs after a BeginUploadFile call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> UploadFileCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                uploadFileCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                uploadFileCompletedHandler -= value;
            }
        }

        /// <devdoc>
        /// <para>Invokes the method that handles the <see cref='UploadFileCompleted'/> event.</para>
        /// </devdoc>
        /// <param name="asyncResult">The IAsyncResult object.</param>
        protected virtual void OnUploadFileCompleted(IAsyncResult asyncResult) {
            // Invokes the delegates.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.uploadFileCompletedHandler;
            if (handler != null) {
                // Same dispatch rule: handlers are posted when SynchronizingObject is set, and
                // called directly otherwise.
                if (SynchronizingObject != null) {
                    SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                    return;
                }
                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentException">The remotePath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, AsyncCallback callback, object state) {
            // The stream is checked before the path. When both are invalid, the null-stream error
            // is the one reported.
            if (sourceStream == null) {
                throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
            }
            Dalratra.IO.FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // 0 and -1 mean: write from the start of the remote file (offset 0) and send the whole
            // stream (length -1 means no limit).
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFileFromStream, sourceStream, remotePath, 0, -1);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentException">The remotePath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, object state) {
            // This routes completion through OnUploadFileCompleted, which raises
            // UploadFileCompleted.
            return BeginUploadFile(sourceStream, remotePath, OnUploadFileCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentException">The remotePath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath) {
            return BeginUploadFile(sourceStream, remotePath, OnUploadFileCompleted, null);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentException">The remotePath or localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(string localPath, string remotePath, AsyncCallback callback, object state) {
            // Here the local path is validated before the remote path. The overload at 475 checks
            // them in the opposite order, so which error appears first depends on the overload
            // used.
            Dalratra.IO.FileSystemPath.ValidateLocalPath(localPath, "localPath");
            Dalratra.IO.FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // 0, 0, -1 means: read from the start of the local file, write at the start of the
            // remote file, and send all remaining data.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFileFromPath, localPath, remotePath, 0, 0, -1);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentException">The remotePath or localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(string localPath, string remotePath, object state) {
            return BeginUploadFile(localPath, remotePath, OnUploadFileCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentException">The remotePath or localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(string localPath, string remotePath) {
            return BeginUploadFile(localPath, remotePath, OnUploadFileCompleted, null);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="remoteOffset">Used for resume upload file. Position where the writing in the remote file starts. Offset is 0-based.</param>
        /// <param name="length">Length of data (bytes) to be uploaded. If not specified (-1), all data from offset to end of file will be uploaded.</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value of the remoteOffset or length parameter is negative.</exception>
        /// <exception cref="ArgumentException">The remotePath argument is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, AsyncCallback callback, object state) {
            // The null check comes first, so a null stream is reported as ArgumentNullException
            // rather than any offset error.
            if (sourceStream == null) {
                throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
            }
            Dalratra.IO.FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
            // Offset 0 is valid and means writing starts at the beginning of the remote file.
            if (remoteOffset < 0) {
                throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }
            // -1 is the only negative value allowed, and it means "to the end". For example,
            // length -1 sends everything, 0 is accepted, and -2 throws.
            if (length < -1) {
                throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
            }

            // The arguments must stay in this order, because the operation takes stream, path,
            // offset and length by position.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFileFromStream, sourceStream, remotePath, remoteOffset, length);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="remoteOffset">Used for resume upload file. Position where the writing in the remote file starts. Offset is 0-based.</param>
        /// <param name="length">Length of data (bytes) to be uploaded. If not specified (-1), all data from offset to end of file will be uploaded.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value of the remoteOffset or length parameter is negative.</exception>
        /// <exception cref="ArgumentException">The remotePath argument is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, object state) {
            // The state is forwarded, and OnUploadFileCompleted becomes the callback.
            return BeginUploadFile(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="remoteOffset">Used for resume upload file. Position where the writing in the remote file starts. Offset is 0-based.</param>
        /// <param name="length">Length of data (bytes) to be uploaded. If not specified (-1), all data from offset to end of file will be uploaded.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value of the remoteOffset or length parameter is negative.</exception>
        /// <exception cref="ArgumentException">The remotePath argument is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length) {
            return BeginUploadFile(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, null);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="localOffset">Used for resume upload file. Position in the file from where the upload starts. Offset is 0-based.</param>
        /// <param name="remoteOffset">Used for resume upload file. Position where the writing in the remote file starts. Offset is 0-based.</param>
        /// <param name="length">Length of data (bytes) to be uploaded. If not specified (-1), all data from offset to end of file will be uploaded.</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value of the localOffset, remoteOffset or length parameter is negative.</exception>
        /// <exception cref="ArgumentException">The remotePath or localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, AsyncCallback callback, object state) {
            // Both paths are validated before any offset, so a bad path is reported ahead of a bad
            // offset.
            Dalratra.IO.FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
            Dalratra.IO.FileSystemPath.ValidateLocalPath(localPath, "localPath");

            // Offset 0 means the upload starts at the first byte of the local file.
            if (localOffset < 0) {
                throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");
            }
            if (remoteOffset < 0) {
                throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }
            // -1 is the sentinel for "all data from the offset to the end". For example,
            // localOffset 100 with length -1 sends from byte 100 to the end of the file.
            if (length < -1) {
                throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
            }

            // The five values go in positionally: local path, remote path, local offset, remote
            // offset, length.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFileFromPath, localPath, remotePath, localOffset, remoteOffset, length);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="localOffset">Used for resume upload file. Position in the file from where the upload starts. Offset is 0-based.</param>
        /// <param name="remoteOffset">Used for resume upload file. Position where the writing in the remote file starts. Offset is 0-based.</param>
        /// <param name="length">Length of data (bytes) to be uploaded. If not specified (-1), all data from offset to end of file will be uploaded.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value of the localOffset, remoteOffset or length parameter is negative.</exception>
        /// <exception cref="ArgumentException">The remotePath or localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object state) {
            return BeginUploadFile(localPath, remotePath, localOffset, remoteOffset, length, OnUploadFileCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="remotePath">The name of the file on the remote host.</param>
        /// <param name="localOffset">Used for resume upload file. Position in the file from where the upload starts. Offset is 0-based.</param>
        /// <param name="remoteOffset">Used for resume upload file. Position where the writing in the remote file starts. Offset is 0-based.</param>
        /// <param name="length">Length of data (bytes) to be uploaded. If not specified (-1), all data from offset to end of file will be uploaded.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath or the remotePath is null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The value of the localOffset, remoteOffset or length parameter is negative.</exception>
        /// <exception cref="ArgumentException">The remotePath or localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length) {
            return BeginUploadFile(localPath, remotePath, localOffset, remoteOffset, length, OnUploadFileCompleted, null);
        }

        /// <summary>
        /// Ends a pending asynchronous operation to upload file to remote FTP server.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation to end.</param>
        /// <returns>Number of bytes transferred to or FROM target file.</returns>
        /// <exception cref="ArgumentNullException">The asyncResult is null reference.</exception>
        /// <exception cref="ArgumentException">The asyncResult parameter was not returned by a call to the BeginUploadFile method or method called on the asyncResult parameter was not BeginUploadFile.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public long EndUploadFile(IAsyncResult asyncResult) {
            // Stream-based and path-based uploads both end through the UploadFileFromPath entry.
            // The result must be a boxed long, because a null or another type makes this cast
            // throw.
            return (long)EndInvokeOperation(asyncResult, FtpMethodCache.UploadFileFromPath);
        }

        #endregion

        #region UploadUniqueFile methods

        /// <summary>Occurs after a BeginUploadUniqueFile call has been completed.</summary>
        [Description("Occurs after a BeginUploadUniqueFile call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> UploadUniqueFileCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                uploadUniqueFileCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                uploadUniqueFileCompletedHandler -= value;
            }
        }

        /// <devdoc>
        /// <para>Invokes the method that handles the <see cref='UploadUniqueFileCompleted'/> event.</para>
        /// </devdoc>
        /// <param name="asyncResult">The IAsyncResult object.</param>
        protected virtual void OnUploadUniqueFileCompleted(IAsyncResult asyncResult) {
            // Invokes the delegates.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.uploadUniqueFileCompletedHandler;
            if (handler != null) {
                // Same dispatch rule: handlers are posted when SynchronizingObject is set, and
                // called directly otherwise.
                if (SynchronizingObject != null) {
                    SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                    return;
                }
                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to upload unique file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream is null reference.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadUniqueFile(Stream sourceStream, AsyncCallback callback, object state) {
            // No remote path is taken or checked, so the stream is the only input validated here.
            if (sourceStream == null) {
                throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
            }

            // Only the stream is passed, with no offset or length, so the whole stream is the
            // source.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadUniqueFileFromStream, sourceStream);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload unique file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream is null reference.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadUniqueFile(Stream sourceStream, object state) {
            return BeginUploadUniqueFile(sourceStream, OnUploadUniqueFileCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload unique file to remote FTP server FROM StreamSource.
        /// </summary>
        /// <param name="sourceStream">Source file (Stream).</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The sourceStream is null reference.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadUniqueFile(Stream sourceStream) {
            return BeginUploadUniqueFile(sourceStream, OnUploadUniqueFileCompleted, null);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload unique file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath is null reference.</exception>
        /// <exception cref="ArgumentException">The localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadUniqueFile(string localPath, AsyncCallback callback, object state) {
            // Only the local path is validated. There is no remote name to check.
            Dalratra.IO.FileSystemPath.ValidateLocalPath(localPath, "localPath");
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadUniqueFileFromPath, localPath);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload unique file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath is null reference.</exception>
        /// <exception cref="ArgumentException">The localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadUniqueFile(string localPath, object state) {
            return BeginUploadUniqueFile(localPath, OnUploadUniqueFileCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to upload unique file to remote FTP server.
        /// </summary>
        /// <param name="localPath">Full path to the local file to be uploaded.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The localPath is null reference.</exception>
        /// <exception cref="ArgumentException">The localPath is an empty string ("") or contains only white space.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginUploadUniqueFile(string localPath) {
            return BeginUploadUniqueFile(localPath, OnUploadUniqueFileCompleted, null);
        }

        /// <summary>
        /// Ends a pending asynchronous operation to upload unique file to remote FTP server.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation to end.</param>
        /// <returns>An unique file name.</returns>
        /// <exception cref="ArgumentNullException">The asyncResult is null reference.</exception>
        /// <exception cref="ArgumentException">The asyncResult parameter was not returned by a call to the BeginUploadUniqueFile method or method called on the asyncResult parameter was not BeginUploadUniqueFile.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public string EndUploadUniqueFile(IAsyncResult asyncResult) {
            // The result is cast to string. A null result passes through as null.
            return (string)EndInvokeOperation(asyncResult, FtpMethodCache.UploadUniqueFileFromPath);
        }

        #endregion

        #region ReadResponse methods

        /// <summary>Occurs after a BeginReadResponse call has been completed.</summary>
        [Description("Occurs after a BeginReadResponse call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> ReadResponseCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                readResponseCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                readResponseCompletedHandler -= value;
            }
        }

        /// <devdoc>
        /// <para>Invokes the method that handles the <see cref='ReadResponseCompleted'/> event.</para>
        /// </devdoc>
        /// <param name="asyncResult">The IAsyncResult object.</param>
        protected virtual void OnReadResponseCompleted(IAsyncResult asyncResult) {
            // Invokes the delegates.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.readResponseCompletedHandler;
            if (handler != null) {
                // Same dispatch rule: handlers are posted when SynchronizingObject is set, and
                // called directly otherwise.
                if (SynchronizingObject != null) {
                    SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                    return;
                }
                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to read incoming FTP response from remote FTP server.
        /// </summary>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginReadResponse(AsyncCallback callback, object state) {
            // This takes the operation slot like any other call, so it waits for a running
            // operation to finish before reading.
            return BeginInvokeOperation(callback, state, FtpMethodCache.ReadResponse);
        }

        /// <summary>
        /// Begins an asynchronous operation to read incoming FTP response from remote FTP server.
        /// </summary>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginReadResponse(object state) {
            return BeginReadResponse(OnReadResponseCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to read incoming FTP response from remote FTP server.
        /// </summary>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginReadResponse() {
            return BeginReadResponse(OnReadResponseCompleted, null);
        }

        /// <summary>
        /// Ends a pending asynchronous operation to read incoming FTP response from remote FTP server.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation to end.</param>
        /// <returns>FTP response.</returns>
        /// <exception cref="ArgumentNullException">The asyncResult is null reference.</exception>
        /// <exception cref="ArgumentException">The asyncResult parameter was not returned by a call to the BeginReadResponse method or method called on the asyncResult parameter was not BeginReadResponse.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public FtpResponse EndReadResponse(IAsyncResult asyncResult) {
            // The result must be an FtpResponse or null, otherwise this cast throws.
            return (FtpResponse)EndInvokeOperation(asyncResult, FtpMethodCache.ReadResponse);
        }

        #endregion

        #region SendCommand methods

        /// <summary>Occurs after a BeginSendCommand call has been completed.</summary>
        [Description("Occurs after a BeginSendCommand call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> SendCommandCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                sendCommandCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                sendCommandCompletedHandler -= value;
            }
        }

        /// <devdoc>
        /// <para>Invokes the method that handles the <see cref='SendCommandCompleted'/> event.</para>
        /// </devdoc>
        /// <param name="asyncResult">The IAsyncResult object.</param>
        protected virtual void OnSendCommandCompleted(IAsyncResult asyncResult) {
            // Invokes the delegates.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.sendCommandCompletedHandler;
            if (handler != null) {
                // Same dispatch rule: handlers are posted when SynchronizingObject is set, and
                // called directly otherwise.
                if (SynchronizingObject != null) {
                    SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                    return;
                }
                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to send command to remote FTP server.
        /// </summary>
        /// <param name="command">The command for FTP Server (without CRLF).</param>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The command is a null reference.</exception>
        /// <exception cref="ArgumentException">The command is an empty string.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginSendCommand(string command, AsyncCallback callback, object state) {
            // Null is reported separately from an empty string, so each case gets its own
            // exception type.
            if (command == null) {
                throw new ArgumentNullException("command");
            }
            // Only a zero-length string is rejected. Whitespace-only commands, or commands that
            // contain CRLF, pass through to the operation.
            if (command.Length == 0) {
                throw new ArgumentException("Command has zero length.", "command");
            }

            // The command goes to the operation unchanged, as the single argument.
            return BeginInvokeOperation(callback, state, FtpMethodCache.SendCommand, command);
        }

        /// <summary>
        /// Begins an asynchronous operation to send command to remote FTP server.
        /// </summary>
        /// <param name="command">The command for FTP Server (without CRLF).</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The command is a null reference.</exception>
        /// <exception cref="ArgumentException">The command is an empty string.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginSendCommand(string command, object state) {
            return BeginSendCommand(command, OnSendCommandCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to send command to remote FTP server.
        /// </summary>
        /// <param name="command">The command for FTP Server (without CRLF).</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">The command is a null reference.</exception>
        /// <exception cref="ArgumentException">The command is an empty string.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginSendCommand(string command) {
            return BeginSendCommand(command, OnSendCommandCompleted, null);
        }

        /// <summary>
        /// Ends a pending asynchronous operation to send command to remote FTP server.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation to end.</param>
        /// <exception cref="ArgumentNullException">The asyncResult is null reference.</exception>
        /// <exception cref="ArgumentException">The asyncResult parameter was not returned by a call to the BeginSendCommand method or method called on the asyncResult parameter was not BeginSendCommand.</exception>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public void EndSendCommand(IAsyncResult asyncResult) {
            // Any reply is discarded. Only a failure surfaces, as an FtpException.
            EndInvokeOperation(asyncResult, FtpMethodCache.SendCommand);
        }

        #endregion

        #region ClearCommandChannel methods

        /// <summary>Occurs after a BeginClearCommandChannel call has been completed.</summary>
        [Description("Occurs after a BeginClearCommandChannel call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> ClearCommandChannelCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                clearCommandChannelCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                clearCommandChannelCompletedHandler -= value;
            }
        }

        /// <devdoc>
        /// <para>Invokes the method that handles the <see cref='ClearCommandChannelCompleted'/> event.</para>
        /// </devdoc>
        /// <param name="asyncResult">The IAsyncResult object.</param>
        protected virtual void OnClearCommandChannelCompleted(IAsyncResult asyncResult) {
            // Invokes the delegates.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.clearCommandChannelCompletedHandler;
            if (handler != null) {
                // Same dispatch rule: handlers are posted when SynchronizingObject is set, and
                // called directly otherwise.
                if (SynchronizingObject != null) {
                    SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                    return;
                }
                handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to clear command channel (if supports). In cleared command channel are all commands non-encrypted.
        /// </summary>
        /// <param name="callback">An <see cref="AsyncCallback"/> delegate to be called when the asynchronous operation is complete.</param>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginClearCommandChannel(AsyncCallback callback, object state) {
            // No arguments are passed. The operation still waits for the single operation slot
            // before it starts.
            return BeginInvokeOperation(callback, state, FtpMethodCache.ClearCommandChannel);
        }

        /// <summary>
        /// Begins an asynchronous operation to clear command channel (if supports). In cleared command channel are all commands non-encrypted.
        /// </summary>
        /// <param name="state">Any additional state information that may be needed.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginClearCommandChannel(object state) {
            return BeginClearCommandChannel(OnClearCommandChannelCompleted, state);
        }

        /// <summary>
        /// Begins an asynchronous operation to clear command channel (if supports). In cleared command channel are all commands non-encrypted.
        /// </summary>
        /// <returns>An <see cref="IAsyncResult"/> object that can be used to wait asynchronously for the result of the asynchronous operation.</returns>
        /// <exception cref="FtpException">The connection is broken or FTP command was not executed correctly.</exception>
        public IAsyncResult BeginClearCommandChannel() {
            return BeginClearCommandChannel(OnClearCommandChannelCompleted, null);
        }

        #endregion

    }
}
