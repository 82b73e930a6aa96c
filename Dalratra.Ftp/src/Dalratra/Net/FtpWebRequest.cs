/*
 * Adapts the FTP file system to the WebRequest model: a request logs in to the URI's host and
 * port, then hands back an upload stream or a download response for the URI's unescaped path and
 * query. The synchronous GetRequestStream and GetResponse do the work. The Begin/End pairs give
 * the matching FtpMethodCache entry to a ControlConnection, which serves as the IAsyncResult, and
 * map its outcome back to a stream, a response or a WebException. The fileSystem and
 * pendingOperation fields mark an operation in progress. They are guarded by lock (this), the same
 * monitor that the synchronized event accessors use, and file-system events are re-raised with the
 * request as sender.
 */
using System;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using Dalratra.IO;

namespace Dalratra.Net
{
    public class FtpWebRequest : System.Net.WebRequest
    {
        /// <summary>
        /// Shared instance returned by Creator; each Create call builds a fresh FtpWebRequest for
        /// the given URI.
        /// </summary>
        private static readonly System.Net.IWebRequestCreate creator = new FtpWebRequestFactory();
        private class FtpWebRequestFactory : System.Net.IWebRequestCreate
        {
            public System.Net.WebRequest Create(Uri uri)
            {
                return new FtpWebRequest(uri);
            }
        }
        /// <summary>
        /// Set by a Begin method and cleared by the matching End method. While it is non-null,
        /// setters that call EnsureNotPending are blocked and Abort can act.
        /// </summary>
        private ControlConnection pendingOperation;
        /// <summary>
        /// Defaults to an FtpProxy; Login applies the proxy only if it is an FtpProxy.
        /// </summary>
        private System.Net.IWebProxy proxy = new FtpProxy();
        private string contentType;
        private System.Net.NetworkCredential credentials;
        /// <summary>
        /// Created for each operation by GetRequestStream or GetResponse, and while it is non-null
        /// another operation is refused. It is cleared on failure, by Abort and by the End methods,
        /// but it stays set after a synchronous success.
        /// </summary>
        private FtpFileSystem fileSystem;
        private System.Net.WebHeaderCollection headers;
        private readonly ClientCertificate tlsSettings = new ClientCertificate();
        /// <summary>
        /// Chosen by the Method setter; Download by default.
        /// </summary>
        private TransferDirection direction;
        private SecurityMode security;
        /// <summary>
        /// In milliseconds, as in WebRequest; -1 means no limit, and the constructor starts it at
        /// 60000.
        /// </summary>
        private int timeout;
        private readonly Uri requestUri;
        private enum TransferDirection
        {
            Download = 0,
            Upload = 1,
        }
        internal FtpWebRequest(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            headers = new System.Net.WebHeaderCollection();
            direction = TransferDirection.Download;
            requestUri = uri;
            timeout = 60000;
        }
        /// <summary>
        /// The lock is re-entrant, so setters that already hold lock (this) can call this without
        /// blocking.
        /// </summary>
        private void EnsureNotPending()
        {
            lock (this)
            {
                if (pendingOperation != null)
                    throw new InvalidOperationException("Cannot set the property while operation is pending.");
            }
        }
        /// <summary>
        /// Requires fileSystem to be set. Connects with the URI's host and port, this request's TLS
        /// settings and its security mode, then authenticates and switches to binary transfers.
        /// </summary>
        private void Login()
        {
            string username, password;
            // The request's timeout is copied to the file system only when no asynchronous
            // operation is pending.
            if (pendingOperation == null)
                fileSystem.Timeout = Timeout;
            if (proxy is FtpProxy)
                fileSystem.Proxy = (FtpProxy)proxy;
            fileSystem.ConnectCore(requestUri.Host, requestUri.Port, tlsSettings, security);
            if (credentials != null)
            {
                username = credentials.UserName;
                password = credentials.Password;
            }
            else
            {
                username = "anonymous";
                password = "guest";
            }
            fileSystem.Authenticate(username, password);
            fileSystem.TransferType = FtpTransferType.Binary;
        }
        #region Public
        /// <summary>
        /// Acts only on an asynchronous operation that still holds a file system; a synchronous
        /// call has no pendingOperation, so this returns at once. The field is detached under the
        /// lock and Cancel runs after the lock is released.
        /// </summary>
        public override void Abort()
        {
            FtpFileSystem fs;
            lock (this)
            {
                if (pendingOperation == null || fileSystem == null)
                    return;
                fs = fileSystem;
                fileSystem = null;
            }
            fs.Cancel();
        }
        public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            // A request runs one operation at a time: this fails if a Begin is pending or a file
            // system is still held, and it fails for a download verb.
            lock (this)
            {
                if (pendingOperation != null || fileSystem != null)
                    throw new InvalidOperationException("Previous operation has not finished yet.");
                if (direction != TransferDirection.Upload)
                    throw new System.Net.ProtocolViolationException("Cannot send data with this verb-type.");
                // The ControlConnection is created and begun under the lock, so pendingOperation
                // is set before any competing call can check it. The caller must pass it back to
                // EndGetRequestStream.
                pendingOperation = new ControlConnection(this, FtpMethodCache.WebRequestGetRequestStream,
                    callback, state, new object[0]);
                pendingOperation.Begin();
                return pendingOperation;
            }
        }
        public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            lock (this)
            {
                if (pendingOperation != null || fileSystem != null)
                    throw new InvalidOperationException("Previous operation has not finished yet.");
                pendingOperation = new ControlConnection(this, FtpMethodCache.WebRequestGetResponse,
                    callback, state, new object[0]);
                pendingOperation.Begin();
                return pendingOperation;
            }
        }
        /// <summary>
        /// Creates and wires a new file system under the lock, then logs in and opens the upload
        /// stream outside the lock. The FtpStreamWrapper returned is given both the stream and the
        /// file system.
        /// </summary>
        public override System.IO.Stream GetRequestStream()
        {
            System.IO.Stream uploadStream;
            System.IO.Stream result;
            lock (this)
            {
                if (fileSystem != null)
                    throw new InvalidOperationException("Previous operation has not finished yet.");
                if (direction != TransferDirection.Upload)
                    throw new System.Net.ProtocolViolationException("Cannot send data with this verb-type.");
                fileSystem = new FtpFileSystem();
                fileSystem.CommandResponse += new CommandResponseEventHandler(OnCommandResponse);
                fileSystem.Progress += new FileSystemProgressEventHandler(OnProgress);
                fileSystem.StateChanged += new RemoteFileSystemStateChangedEventHandler(OnStateChanged);
            }
            uploadStream = null;
            try
            {
                try
                {
                    Login();
                    uploadStream = fileSystem.GetUploadStream(Uri.UnescapeDataString(requestUri.PathAndQuery));
                    result = new FtpStreamWrapper(uploadStream, fileSystem);
                }
                catch (FtpException ftpException)
                {
                    // ToWebException converts FTP failures. Any other failure becomes a
                    // WebException with status ConnectFailure that keeps the message and holds the
                    // original as its inner exception.
                    throw ftpException.ToWebException();
                }
                catch (Exception ex)
                {
                    throw new System.Net.WebException(ex.Message, ex,
                        System.Net.WebExceptionStatus.ConnectFailure, null);
                }
            }
            finally
            {
                // A null stream means Login or GetUploadStream failed. The file system is then
                // disposed and the field cleared so the request can be tried again. On success the
                // field stays set, so a second call on the same request throws.
                if (uploadStream == null)
                {
                    lock (this)
                    {
                        if (fileSystem != null)
                        {
                            fileSystem.Dispose();
                            fileSystem = null;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// For a download, logs in and returns an FtpWebResponse over an FtpStreamWrapper of the
        /// download stream. Failure handling and cleanup match GetRequestStream.
        /// </summary>
        public override System.Net.WebResponse GetResponse()
        {
            System.IO.Stream downloadStream;
            System.Net.WebResponse result;
            lock (this)
            {
                // An upload's data goes through the request stream, so the response is an empty
                // read-only stream and no connection is made. This branch returns before the
                // fileSystem check, so it also works after a successful GetRequestStream.
                if (direction == TransferDirection.Upload)
                    return new FtpWebResponse(new MemoryStream(new byte[0], false), requestUri);
                if (fileSystem != null)
                    throw new InvalidOperationException("Previous operation has not finished yet.");
                fileSystem = new FtpFileSystem();
                fileSystem.CommandResponse += new CommandResponseEventHandler(OnCommandResponse);
                fileSystem.Progress += new FileSystemProgressEventHandler(OnProgress);
                fileSystem.StateChanged += new RemoteFileSystemStateChangedEventHandler(OnStateChanged);
            }
            downloadStream = null;
            try
            {
                try
                {
                    Login();
                    downloadStream = fileSystem.GetDownloadStream(Uri.UnescapeDataString(requestUri.PathAndQuery));
                    result = new FtpWebResponse(new FtpStreamWrapper(downloadStream, fileSystem), requestUri);
                }
                catch (FtpException ftpException)
                {
                    throw ftpException.ToWebException();
                }
                catch (Exception ex)
                {
                    throw new System.Net.WebException(ex.Message, ex,
                        System.Net.WebExceptionStatus.ConnectFailure, null);
                }
            }
            finally
            {
                if (downloadStream == null)
                {
                    lock (this)
                    {
                        if (fileSystem != null)
                        {
                            fileSystem.Dispose();
                            fileSystem = null;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Not supported in either direction; both accessors throw NotSupportedException.
        /// </summary>
        public override long ContentLength
        {
            get
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "FtpWebRequest does not support {0}.", "ContentLength"));
            }
            set
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "FtpWebRequest does not support {0}.", "ContentLength"));
            }
        }
        public override string ContentType
        {
            get
            {
                return contentType;
            }
            set
            {
                contentType = value;
            }
        }
        /// <summary>
        /// Can be passed to WebRequest.RegisterPrefix so that WebRequest.Create builds this type
        /// for that prefix.
        /// </summary>
        public static System.Net.IWebRequestCreate Creator
        {
            get
            {
                return creator;
            }
        }
        /// <summary>
        /// Only a NetworkCredential or null is accepted, and null makes Login use anonymous/guest.
        /// </summary>
        public override System.Net.ICredentials Credentials
        {
            get
            {
                return credentials;
            }
            set
            {
                lock (this)
                {
                    var creds = value as System.Net.NetworkCredential;
                    // The type is checked before the pending check, so a wrong credential type
                    // throws NotSupportedException even while an operation is pending.
                    if (value != null && creds == null)
                    {
                        throw new NotSupportedException("Unsupported credential type.");
                    }
                    EnsureNotPending();
                    credentials = creds;
                }
            }
        }
        public override System.IO.Stream EndGetRequestStream(IAsyncResult asyncResult)
        {
            object objectResult;
            Exception exceptionResult;
            var ar = asyncResult as ControlConnection;
            // Only the current pendingOperation is accepted, so a result from another request, or
            // one already ended, throws ArgumentException.
            if (ar == null || ar != pendingOperation)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.",
                    "GetRequestStream"));
            }
            // End yields either the upload stream wrapper or an Exception.
            objectResult = ar.End(this, FtpMethodCache.WebRequestGetRequestStream);
            // Both fields are cleared whatever the outcome, so the request can start a new
            // operation. On success the file system was already handed to the returned stream
            // wrapper.
            lock (this)
            {
                pendingOperation = null;
                fileSystem = null;
            }
            exceptionResult = objectResult as Exception;
            if (exceptionResult != null)
            {
                // GetRequestStream has already wrapped the failure in a WebException; an FTP error
                // in it gets the same mapping as in the synchronous form. Any other failure, such
                // as a cancellation by Abort, is reported as RequestCanceled.
                var ftpException = exceptionResult.InnerException as FtpException;
                if (ftpException != null)
                    throw ftpException.ToWebException();
                throw new System.Net.WebException("Asynchronous call exception.", exceptionResult,
                    System.Net.WebExceptionStatus.RequestCanceled, null);
            }
            return (FtpStreamWrapper)objectResult;
        }
        public override System.Net.WebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            object objectResult;
            Exception exceptionResult;
            var ar = asyncResult as ControlConnection;
            if (ar == null || ar != pendingOperation)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.",
                    "GetResponse"));
            }
            objectResult = ar.End(this, FtpMethodCache.WebRequestGetResponse);
            lock (this)
            {
                pendingOperation = null;
                fileSystem = null;
            }
            // Errors map as in EndGetRequestStream: an inner FtpException becomes its own
            // WebException, and anything else becomes a RequestCanceled WebException.
            exceptionResult = objectResult as Exception;
            if (exceptionResult != null)
            {
                var ftpException = exceptionResult.InnerException as FtpException;
                if (ftpException != null)
                    throw ftpException.ToWebException();
                throw new System.Net.WebException("Asynchronous call exception.", exceptionResult,
                    System.Net.WebExceptionStatus.RequestCanceled, null);
            }
            return (FtpWebResponse)objectResult;
        }
        /// <summary>
        /// Not supported; reading it throws NotSupportedException.
        /// </summary>
        public override System.Net.WebHeaderCollection Headers
        {
            get
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "FtpWebRequest does not support {0}.", "Headers"));
            }
        }
        public override string Method
        {
            // Reports the direction, not the verb that was set: after "RETR" or "GET" it returns
            // "DOWNLOAD", and after "STOR" or "PUT" it returns "UPLOAD".
            get
            {
                return direction.ToString().ToUpper();
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                lock (this)
                {
                    // Upper-casing makes verbs match case-insensitively, so "stor" selects upload.
                    // A pending operation is checked first, and an unknown verb throws and leaves
                    // direction unchanged.
                    var val = value.ToUpper();
                    EnsureNotPending();
                    if (val == "RETR")
                        direction = TransferDirection.Download;
                    else if (val == "PUT")
                        direction = TransferDirection.Upload;
                    else if (val == "GET")
                        direction = TransferDirection.Download;
                    else if (val == "STOR")
                        direction = TransferDirection.Upload;
                    else
                    {
                        throw new ArgumentException("Unsupported verb-type: " + value + ".");
                    }
                }
            }
        }
        /// <summary>
        /// Always false; the setter ignores its value.
        /// </summary>
        public override bool PreAuthenticate
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        /// <summary>
        /// Null is rejected. Other IWebProxy types are stored, but Login passes only an FtpProxy to
        /// the file system.
        /// </summary>
        public override System.Net.IWebProxy Proxy
        {
            get
            {
                return proxy;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                proxy = value;
            }
        }
        public override Uri RequestUri
        {
            get
            {
                return requestUri;
            }
        }
        /// <summary>
        /// Passed to ConnectCore by Login together with the TLS settings.
        /// </summary>
        public SecurityMode Security
        {
            get
            {
                return security;
            }
            set
            {
                security = value;
            }
        }
        public override int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                // Values below -1 throw. Otherwise -1 and 0 become -1, 1 to 999 are raised to
                // 1000, and larger values are kept: 0 gives -1, 250 gives 1000 and 30000 stays
                // 30000.
                if (value < -1)
                    throw new ArgumentOutOfRangeException("value", value, "Timeout is out of range of valid values.");
                if (value < 1)
                    value = -1;
                else if (value < 1000)
                    value = 1000;
                timeout = value;
            }
        }
        #endregion
        #region Events
        public event CommandResponseEventHandler CommandResponse
        {
            // Synchronized accessors lock the request itself, the same monitor as lock (this) in
            // the operation methods.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                commandResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                commandResponse -= value;
            }
        }
        private CommandResponseEventHandler commandResponse;
        /// <summary>
        /// Subscribed to the file system's event when an operation starts; it re-raises the event
        /// with the request as sender.
        /// </summary>
        protected virtual void OnCommandResponse(object sender, CommandResponseEventArgs e)
        {
            if (commandResponse != null)
            {
                commandResponse(this, e);
            }
        }
        public event RemoteFileSystemStateChangedEventHandler StateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                stateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                stateChanged -= value;
            }
        }
        private RemoteFileSystemStateChangedEventHandler stateChanged;
        /// <summary>
        /// Re-raises the file system's state changes with the request as sender.
        /// </summary>
        protected virtual void OnStateChanged(object sender, RemoteFileSystemStateChangedEventArgs e)
        {
            if (stateChanged != null)
            {
                stateChanged(this, e);
            }
        }
        public event FileSystemProgressEventHandler Progress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                progress += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                progress -= value;
            }
        }
        private FileSystemProgressEventHandler progress;
        /// <summary>
        /// Re-raises the file system's transfer progress with the request as sender.
        /// </summary>
        protected virtual void OnProgress(object sender, FileSystemProgressEventArgs e)
        {
            if (progress != null)
            {
                progress(this, e);
            }
        }
        #endregion
    }
}
