namespace Dalratra.Net {
    /// <summary>
    /// Indicates the type of transfer mode used to transfer files.
    /// </summary>
    public enum SftpTransferMode : int {
        /// <summary>
        /// Binary is 0, so it is the default value of this enum.
        /// </summary>
        Binary,
        Ascii
    }
}
