/*
 * Presents a stream handed over by FtpWebRequest as a WebResponse with a fixed binary content
 * type.
 */
using System;
using System.Globalization;
using System.Net;
using System.IO;

namespace Dalratra.Net
{
    /// <summary>
    /// All public members of this class are thread-safe.
    /// </summary>
    public class FtpWebResponse : System.Net.WebResponse
    {
        private readonly System.IO.Stream stream;
        private readonly System.Uri uri;
        private readonly WebHeaderCollection headers = new WebHeaderCollection();
        internal FtpWebResponse(System.IO.Stream stream, Uri uri)
        {
            // The headers hold only this entry, added once here, which matches the ContentType
            // getter.
            headers.Add("Content-type", "binary/octet-stream");
            this.uri = uri;
            this.stream = stream;
        }
        public override void Close()
        {
            // Closes the wrapped stream, which for a download is the FtpStreamWrapper around the
            // transfer.
            stream.Close();
        }
        /// <summary>
        /// The length is not available, so reading it throws NotSupportedException.
        /// </summary>
        public override long ContentLength
        {
            get
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "FtpWebRequest does not support {0}.", "ContentLength"));
            }
        }
        public override string ContentType
        {
            get
            {
                // Constant, not read back from the header collection.
                return "binary/octet-stream";
            }
        }
        public override WebHeaderCollection Headers
        {
            get
            {
                return headers;
            }
        }
        public override System.IO.Stream GetResponseStream()
        {
            return stream;
        }
        public override Uri ResponseUri
        {
            get
            {
                return uri;
            }
        }
    }
}
