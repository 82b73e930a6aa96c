using System;

namespace Dalratra.Net {
    /// <summary>
    /// Indicates a type of remote file system item.
    /// </summary>
    [Flags]
    public enum SftpFileType : int {
        /// <summary>
        /// Types are bit patterns over bits 13 to 15, not single flags. Symlink (0xA000) includes
        /// the bits of File and CharacterDevice, so HasFlag(File) is also true for a symlink;
        /// compare the masked value for equality instead.
        /// </summary>
        Unknown = 0,
        File = 1 << 15,
        Directory = 1 << 14,
        Symlink = (1 << 15) | (1 << 13),
        Socket = (1 << 15) | (1 << 14),
        CharacterDevice = 1 << 13,
        BlockDevice = (1 << 14) | (1 << 13)
    }
}
