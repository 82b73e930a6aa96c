// the enumeration for the type of sshv2 SFTP server which is being connected to
internal enum SftpServerVendor : int {
    /// <summary>
    /// Zero, the default value of the enum, so an unset field reads as Unknown.
    /// </summary>
    Unknown = 0,

    // constant regarding open-ssh daemon (OpenSSH)
    OpenSsh = 1,

    GlobalScape = 2,

    WeOnlyDo1 = 3,

    WeOnlyDo2 = 4,

    ShellFtp = 5,

    BitVise = 6,

    WsFtp = 7,

    CoreFtp = 8,

    JScape = 9,

    ModSftp = 10,
}
