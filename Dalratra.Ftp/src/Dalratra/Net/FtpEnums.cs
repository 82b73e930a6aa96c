/*
 * Declares the public value sets in which the FTP client's settings, listings, results and errors
 * are expressed. Most members carry explicit numbers, so their integer values stay the same if
 * members are reordered. FtpFilePermissions alone is a flags set whose members are meant to be
 * combined.
 */
using System;

namespace Dalratra.Net
{
    public enum FtpExceptionStatus
    {
        ConnectionFailed = 0,
        ConnectionClosed = 1,
        SocketError = 2,
        UnknownHost = 3,
        NotFinished = 4,
        ProtocolError = 5,
        ReceiveFailed = 6,
        UnknownError = 7,
        SendFailed = 8,
        InvalidResponse = 9,
        Timeout = 10,
        AsyncCallError = 11,
        OperationFailed = 12,
        LoginFailed = 13,
    }

    public enum FtpFileOs
    {
        Unknown = 0,
        Unix = 1,
        Dos = 2,
        EpLf = 3,
        Vms = 4,
        VmsError = 5,
        Custom = 6,
        Mlsd = 7,
        Ibm4690 = 8,
        Zos = 9,
    }

    /// <summary>
    /// Each class of user has its own hex digit, with execute, write and read as 1, 2 and 4 in it:
    /// public 0x1 to 0x4, group 0x10 to 0x40, owner 0x100 to 0x400. All is 1911 (0x777), the nine
    /// bits together. For example, OwnerRead|OwnerWrite|GroupRead|PublicRead is 1024+512+64+4 =
    /// 1604 (0x644).
    /// </summary>
    [Flags()]
    public enum FtpFilePermissions
    {
        GroupExecute = 16,
        GroupRead = 64,
        GroupWrite = 32,
        PublicExecute = 1,
        PublicRead = 4,
        PublicWrite = 2,
        OwnerExecute = 256,
        OwnerRead = 1024,
        OwnerWrite = 512,
        All = 1911,
    }

    public enum FtpFileType
    {
        File = 0,
        Directory = 1,
        Symlink = 2,
    }

    public enum FtpListingCommand
    {
        List = 0,
        Nlst = 1,
        Mlsd = 2,
    }

    public delegate void FtpListingEventHandler(object sender, FtpListingEventArgs e);

    public enum FtpProxyHttpConnectAuthMethod
    {
        Basic = 0,
        Ntlm = 1,
    }

    public enum FtpProxyType
    {
        None = 0,
        HttpConnect = 1,
        Socks4 = 2,
        Socks4A = 3,
        Socks5 = 4,
        Site = 5,
        User = 6,
        Open = 7,
    }

    /// <summary>
    /// The values do not follow declaration order: Stream is 1, ZlibCompressed is 2 and Block is 3.
    /// No member is 0, so default(FtpTransferMode) matches no named mode.
    /// </summary>
    public enum FtpTransferMode
    {
        Block = 3,
        Stream = 1,
        ZlibCompressed = 2,
    }

    public enum FtpTransferType
    {
        Ascii = 0,
        Binary = 1,
    }

    public enum ServerType
    {
        Unknown = 0,
        Xfb = 1,
        Zftp = 2,
        GlobalScape = 3,
        ConnectEnterpriseUnix = 4,
        WsFtp = 5,
        Nofeel = 6,
        FileZilla = 7,
        Servu = 8,
        VsFtpd = 9,
        VShell = 10,
        Gene6 = 11,
        MsFtp7 = 12,
        Tumbleweed = 13,
        MsFtp5 = 14,
        Cerberus = 15,
        EdiPubnet = 16,
    }
}
