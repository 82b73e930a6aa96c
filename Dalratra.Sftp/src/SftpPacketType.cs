internal enum SftpPacketType : byte {
    // A generic response indicating whether the last request was successful
    SSH_FXP_STATUS = 101,

    // A response from reading a file handle object that contains the requested data
    SSH_FXP_DATA = 103,

    /// <summary>
    /// Reply to an SSH_FXP_EXTENDED request; replies sit at 101 and up while requests stay below
    /// 101.
    /// </summary>
    SSH_FXP_EXTENDED_REPLY = 201,

    // Contains the attributes (file, type, size, etc.) for a single requested item
    SSH_FXP_ATTRS = 105,

    // The actual protocol message for setting the block on requested file
    SSH_FXP_BLOCK = 22,

    // The actual protocol message for closing the given file or folder handle
    SSH_FXP_CLOSE = 4,

    /// <summary>
    /// Vendor-specific request; the request name travels in the payload.
    /// </summary>
    SSH_FXP_EXTENDED = 200,

    // The fstat packet; gets metadata about open file handles (not path names)
    SSH_FXP_FSTAT = 8,

    // The set file-handle stat structure; sets the metadata for a file handle
    SSH_FXP_FSETSTAT = 10,

    // A response from opening a file handle container object (such as a file or folder)
    SSH_FXP_HANDLE = 102,

    // The inital protocol message which starts a client-server connection process
    SSH_FXP_INIT = 1,

    /// <summary>
    /// Requests with values above 20 (LINK, BLOCK, UNBLOCK) follow the later numbering scheme,
    /// unlike those from 1 to 20.
    /// </summary>
    SSH_FXP_LINK = 21,

    /// <summary>
    /// Unlike SSH_FXP_STAT, this stats a symlink itself rather than its target.
    /// </summary>
    SSH_FXP_LSTAT = 7,

    // The make directory packet; requires a path name and file attributes as payload
    SSH_FXP_MKDIR = 14,

    // A listing / representation of a requested set of file paths and their attributes
    SSH_FXP_NAME = 104,

    /// <summary>
    /// The open file handle packet; the server answers with SSH_FXP_HANDLE on success or
    /// SSH_FXP_STATUS on failure.
    /// </summary>
    SSH_FXP_OPEN = 3,

    // The open folder handle packet; opens a handle to a directory container object
    SSH_FXP_OPENDIR = 11,

    // The packet to issue a read request on an open file handle for requested bytes
    SSH_FXP_READ = 5,

    // The packet to issue a directory read request for item listing
    SSH_FXP_READDIR = 12,

    // The read symbolic link packet; reads the symlink target path of a file of symlink
    SSH_FXP_READLINK = 19,

    // The real path request packet; yields an aboslute path of a given relative path
    SSH_FXP_REALPATH = 16,

    // A request to delete a file or item from its associated host file system
    SSH_FXP_REMOVE = 13,

    // A request to rename or move a file or folder item to a new file name/path object
    SSH_FXP_RENAME = 18,

    // A request to delete a directory container object (folder) from the file system
    SSH_FXP_RMDIR = 15,

    // A request to change file attributes for a provided file or path and its properties
    SSH_FXP_SETSTAT = 9,

    // A request to get attribute metatdata for a provided file/folder object and props
    SSH_FXP_STAT = 17,

    // A request to create a symbolic link (symlink) for a given file object in some path
    SSH_FXP_SYMLINK = 20,

    // A request to remove a block on a restricted object so another client may use it
    SSH_FXP_UNBLOCK = 23,

    /// <summary>
    /// The server reply to SSH_FXP_INIT that carries the protocol version it accepts.
    /// </summary>
    SSH_FXP_VERSION = 2,

    // A request to write from some input data stream (the packet body) to an open file
    SSH_FXP_WRITE = 6
}
