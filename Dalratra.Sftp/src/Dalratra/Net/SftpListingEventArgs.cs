using System;

namespace Dalratra.Net {
    /// <summary>
    /// Provides data for the Sftp.Listing event.
    /// </summary>
    [Serializable]
    public class SftpListingEventArgs : EventArgs {
        /// <summary>
        /// Both flags start false; the handler sets them and the caller reads them after raising
        /// the event.
        /// </summary>
        private bool _cancel;
        private bool _skip;
        private SftpFileInfo _file;
        private readonly string _rawdata;

        /// <summary>
        /// Initializes a new instance of the SftpListingEventArgs class.
        /// </summary>
        /// <param name="rawLine">Raw listing line.</param>
        /// <param name="item">Parsed item.</param>
        public SftpListingEventArgs(string rawLine, SftpFileInfo item) {
            // Kept as given and never changed, so RawData still shows the server's line even if
            // File is replaced.
            _rawdata = rawLine;
            // The item may be null and stays replaceable through File.
            _file = item;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current listing operation
        /// should be cancelled.
        /// </summary>
        public bool Cancel {
            get { return _cancel; }
            set { _cancel = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current file should be skipped.
        /// </summary>
        public bool Skip {
            get { return _skip; }
            set { _skip = value; }
        }

        /// <summary>
        /// Gets or sets the file, as parsed by the client.
        /// </summary>
        public SftpFileInfo File {
            get { return _file; }
            set { _file = value; }
        }

        /// <summary>
        /// Gets the raw data as sent by the SFTP server.
        /// </summary>
        public string RawData { get { return _rawdata; } }
    }

}
