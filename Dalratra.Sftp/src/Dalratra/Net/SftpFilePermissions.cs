using System;

namespace Dalratra.Net {
    /// <summary>
    /// Indicates specific permissions assigned to users for a file.
    /// </summary>
    [Flags]
    public enum SftpFilePermissions : int {
        /// <summary>
        /// Bit layout follows the Unix mode octal digits: bits 0 to 2 others, 3 to 5 group, 6 to 8
        /// owner, 9 to 11 special. For example, 0755 is
        /// OwnerRead|OwnerWrite|OwnerExecute|GroupRead|GroupExecute|OthersRead|OthersExecute = 493.
        /// </summary>
        OthersExecute = 1 << 0,
        OthersWrite = 1 << 1,
        OthersRead = 1 << 2,
        GroupExecute = 1 << 3,
        GroupWrite = 1 << 4,
        GroupRead = 1 << 5,
        OwnerExecute = 1 << 6,
        OwnerWrite = 1 << 7,
        OwnerRead = 1 << 8,
        Sticky = 1 << 9,
        SetGid = 1 << 10,
        SetUid = 1 << 11
    }

}
