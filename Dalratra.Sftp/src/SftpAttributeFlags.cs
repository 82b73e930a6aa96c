using System;

// note: these are FLAGS, not BYTE constants
[Flags]
internal enum SftpAttributeFlags : uint {
    /// <summary>
    /// Sets bits 0 to 8 plus the top extended bit, i.e. every flag declared here: 0x1ff |
    /// 0x80000000.
    /// </summary>
    All = 0x800001ff,

    // Configures the flag necessary to describe the packet time property, or atime
    SSH_FILEXFER_ATTR_ACCESSTIME = 0x00000008,

    // Describes the "ACL/ace" (access control list) for the associated packet payload
    SSH_FILEXFER_ATTR_ACL = 0x00000040,

    /// <summary>
    /// Same bit as SSH_FILEXFER_ATTR_ACCESSTIME (0x8), so the two names cannot be told apart once
    /// combined or read back.
    /// </summary>
    SSH_FILEXFER_ATTR_ACMODTIME = 0x00000008,

    // Describes the creation time of a file or directory associated with the packet
    SSH_FILEXFER_ATTR_CREATETIME = 0x00000010,

    /// <summary>
    /// Top bit of the 32-bit mask; the type is uint so this value does not overflow into a negative
    /// number.
    /// </summary>
    SSH_FILEXFER_ATTR_EXTENDED = 0x80000000,

    SSH_FILEXFER_ATTR_MODIFYTIME = 0x00000020,

    SSH_FILEXFER_ATTR_OWNERGROUP = 0x00000080,

    // Describes the access permissions of an item if known for a packet (ls -la) format
    SSH_FILEXFER_ATTR_PERMISSIONS = 0x00000004,

    /// <summary>
    /// Supported = 0x1 | 0x2 | 0x4 | 0x8 | 0x10 | 0x20 | 0x80 = 0xBF; Supported4 drops UIDGID and
    /// ACCESSTIME, giving 0xB5.
    /// </summary>
    SSH_FILEXFER_ATTR_SIZE = 0x00000001,

    SSH_FILEXFER_ATTR_SUBSECOND_TIMES = 0x00000100,

    SSH_FILEXFER_ATTR_UIDGID = 0x00000002,

    Supported = SSH_FILEXFER_ATTR_SIZE | SSH_FILEXFER_ATTR_UIDGID | SSH_FILEXFER_ATTR_PERMISSIONS | SSH_FILEXFER_ATTR_ACCESSTIME | SSH_FILEXFER_ATTR_CREATETIME | SSH_FILEXFER_ATTR_MODIFYTIME | SSH_FILEXFER_ATTR_OWNERGROUP,

    Supported4 = SSH_FILEXFER_ATTR_SIZE | SSH_FILEXFER_ATTR_PERMISSIONS | SSH_FILEXFER_ATTR_CREATETIME | SSH_FILEXFER_ATTR_MODIFYTIME | SSH_FILEXFER_ATTR_OWNERGROUP
}
